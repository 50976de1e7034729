/*
 * Spins its ring each frame and builds a new level when switching is allowed and the player stands
 * on this portal's tile waypoint.
 */
using UnityEngine;

namespace BraraVan {

    public class Portal : MonoBehaviour {
        [SerializeField]
        Transform ring;

        public Level.Tile tile { get; set; }

        void Update() {
            if (tile != null && Main.Inst.CanSwitchLevel() && tile.wp == Main.Inst.Player.waypoint) {
                Main.Inst.CreateLevel();
            }
            ring.Rotate(0, -80 * Time.deltaTime, 0);
        }
    }
}
