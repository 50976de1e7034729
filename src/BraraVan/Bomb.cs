/*
 * Holds one bomb's data: the waypoint it occupies, the scene object that shows it, and an integer
 * time count given when it is created.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using M = System.Math;
using Rnd = UnityEngine.Random;
using Text = UnityEngine.UI.Text;
using T = UnityEngine.Transform;

using BraraVan.Base;

namespace BraraVan {
    public class Bomb {
        public Waypoint<Position3> wp;
        public GameObject go;
        public int time;

        public Bomb(Waypoint<Position3> wp, GameObject go, int time) {
            this.wp = wp;
            this.go = go;
            this.time = time;
        }
    }
}
