/*
 * Stores one console message, with its color turned into a hex string and the absolute game time
 * at which it ends, which is the current Time.time plus the given duration.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using M = System.Math;
using Rnd = UnityEngine.Random;
using Text = UnityEngine.UI.Text;
using T = UnityEngine.Transform;

namespace BraraVan {
    public class ConsoleText {
        public float endTime;
        public string message;
        public string color;

        public ConsoleText(float time, string message, Color color) {
            endTime = Time.time + time;
            this.message = message;
            this.color = Base.Helpers.Colors.RGBToHex(color);
        }
    }
}
