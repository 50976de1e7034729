/*
 * Extends a shootable so the killing shot also removes the wall from the level, after its world
 * position is converted to rounded tile coordinates on the ground plane.
 */
using UnityEngine;

namespace BraraVan {
    public class ShootableWall : Shootable {

        public override bool GetShot(int dmg, Vector3 hitPos, Vector3 hitNrm) {
            if (base.GetShot(dmg, hitPos, hitNrm)) {
                // Destroy the wall, and the shootable behind it
                var tilePos = BraraVan.Base.Position3.RoundedVector(new Vector3(transform.position.x / Main.Inst.tileSize, 0, transform.position.z / Main.Inst.tileSize));
                Main.Inst.Level.DestroyWall(tilePos, gameObject);
                return true;
            }
            return false;
        }
    }
}
