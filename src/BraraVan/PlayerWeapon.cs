/*
 * Resolves a shot from the player or AI against a Shootable. Use spends ammo, rolls against
 * HitProb, spawns a ShootEffect at the nozzle, and passes either the weapon's damage or zero to
 * the target's GetShot. HitProb turns the distance in tiles, shortened by the player's distance
 * skill, into a base accuracy using minDistance, maxDistance and an AnimationCurve, then adds the
 * target's modifier and the accuracy skill. GetInfo reuses HitProb and the target's health to
 * build a hover text whose precision grows with the knowledge level. Ammo starts at startAmmo in
 * Awake and is capped at maxAmmo.
 */
using UnityEngine;

namespace BraraVan {

    public class PlayerWeapon : MonoBehaviour {
        [SerializeField]
        Transform lookingTrans;
        [SerializeField]
        Transform nozzleTrans;
        [SerializeField]
        ShootEffect shootEffect;

        // Shooting
        [SerializeField] AnimationCurve accuracyCurve;
        /// <summary>
        /// Below minDistance tiles accuracy is full, above maxDistance it is zero, and in between
        /// the curve is sampled on 0..1; with both defaults at 1.1 the curve range is empty, so
        /// only the two outer cases can occur.
        /// </summary>
        [SerializeField] float minDistance = 1.1f;
        [SerializeField] float maxDistance = 1.1f;
        [SerializeField] int damage = 1;

        // Visuals
        [SerializeField] int index;  // index in UI

        // Ammo
        [SerializeField] bool needsAmmo = true;
        [SerializeField] int startAmmo = 10;
        [SerializeField] int maxAmmo = 20;
        /// <summary>
        /// Current ammo: set from startAmmo in Awake, lowered by Use and raised by AddAmmo.
        /// </summary>
        int ammo;

        public int Index { get { return index; } }

        void Awake() {
            ammo = startAmmo;
        }

        // Adds up to max ammo. Returns amount added.
        public int AddAmmo(int add) {
            int before = ammo;
            // Only the upper bound is clamped, e.g. ammo 18, maxAmmo 20 and add 5 give 20, and 2
            // is returned.
            ammo = Mathf.Min(maxAmmo, ammo + add);
            return ammo - before;
        }

        public string GetAmmoText() {
            // Weapons that need no ammo show no counter; otherwise the text looks like "7/20".
            return needsAmmo ? ammo + "/" + maxAmmo : string.Empty;
        }

        // Called by player or AI. Ammo is subtracted here.
        public bool Use(Shootable target, Vector3 hitPos, Vector3 hitNrm, float time) {
            // An empty weapon fires nothing: no ammo is spent, no effect is spawned, GetShot is
            // not called, and false is returned.
            if (needsAmmo && ammo == 0) {
                Main.Inst.Console("Your weapon has no ammo!", Color.cyan, 8);
                Main.Inst.Message("No ammo!", Color.cyan, hitPos, 1.2f, 0);
                return false;
            }

            if (needsAmmo) {
                --ammo;
            }

            // Random.value lies in 0..1, so a probability of 0 never hits.
            bool isHit = HitProb(target) > Random.value;
            var shoot = Instantiate(shootEffect, nozzleTrans.position, Quaternion.identity);
            // A miss still draws the effect, but it is aimed at a random point 0.35 away from the
            // hit position instead of on it.
            shoot.Init(hitPos, Vector3.zero, time, isHit ? 0 : 0.35f);
            // Misses still call GetShot with zero damage, and that is how the target shows its
            // "Missed!" feedback.
            target.GetShot(isHit ? damage : 0, hitPos, hitNrm);
            return true;
        }

        /// <summary>
        /// A null target yields 0. Example: at 6 units with tileSize 2 and skillDistance 2,
        /// tileDist is 3 - 2.5 = 0.5, so accDist is 1; a modifier of -0.2 and skillAccuracy 3 then
        /// give 1.04, clamped to 1.
        /// </summary>
        float HitProb(Shootable target) {
            if (target == null) { return 0; }

            Vector3 delta = target.GetPos() - transform.position;
            // Each point of distance skill removes 1.25 tiles; a negative result simply keeps full
            // accuracy.
            float tileDist = delta.magnitude / Main.Inst.tileSize - Main.Inst.Player.skillDistance * 1.25f;

            float accDist = 1;
            if (tileDist > maxDistance) {
                accDist = 0;
            } else if (tileDist > minDistance) {
                accDist = accuracyCurve.Evaluate((tileDist - minDistance) / (maxDistance - minDistance));
            }

            // Each accuracy skill point adds 0.08, and the sum is clamped to 0..1.
            return Mathf.Clamp01(accDist + target.HitModifier + Main.Inst.Player.skillAccuracy * 0.08f);
        }

        public void LookAt(Vector3 pos) {
            lookingTrans.LookAt(pos);
        }

        public string GetInfo(int knowledge, Shootable target, RaycastHit hit) {
            if (target == null) {
                return string.Empty;
            }
            float prob = HitProb(target);
            float health = target.HealthFactor();

            string res = string.Empty;
            res += "hit chance: ";
            // Level 0 gives a three-way guess, level 1 five bands, level 2 a 20%-wide range, and
            // any other value an exact percentage.
            if (knowledge == 0) {
                if      (prob <= 0.1f) { res += "very unlikely"; }
                else if (prob > 0.9f) { res += "very likely"; }
                else { res += "not sure"; }
            }
            else if (knowledge == 1) {
                if (prob <= 0.1f) { res += "very unlikely"; }
                else if (prob > 0.9f) { res += "very likely"; }
                else if (prob > 0.7f) { res += "likely"; }
                else if (prob > 0.5f) { res += "so-so"; }
                else { res += "unlikely"; }
            }
            else if (knowledge == 2) {
                if (prob <= 0) { res += "0%"; }
                else if (prob >= 1) { res += "100%"; }
                else { res += (100 * (Mathf.Floor(prob / 0.2f) * 0.2f)).ToString("0") + "% - " + (100 * (Mathf.Ceil(prob / 0.2f) * 0.2f)).ToString("0") + "%"; }
            }
            else {  // 3
                // Rounds up to a whole percent, e.g. 0.431 becomes 44%.
                res += (Mathf.Ceil(prob / 0.01f)).ToString("0") + "%";
            }

            // Level 0 adds no condition line.
            if (knowledge == 0) {}
            else if (knowledge == 1) {
                res += "\ncondition: ";
                // health
                if      (health < 0.2f) { res += "very bad"; }
                else if (health > 0.8f) { res += "very good"; }
                else                    { res += "normal"; }
            }
            else if (knowledge == 2) {
                res += "\ncondition: ";
                if (health <= 0) { res += "0%"; }
                else if (health >= 1) { res += "100%"; }
                else { res += (100 * (Mathf.Floor(health / 0.2f) * 0.2f)).ToString("0") + "% - " + (100 * (Mathf.Ceil(health / 0.2f) * 0.2f)).ToString("0") + "%"; }
            }
            else {  // 3
                res += "\ncondition: ";
                // Shows raw health and its rounded-up share, e.g. "2/3 (67%)".
                res += target.GetHealthText() + " (" + (Mathf.Ceil(health / 0.01f)).ToString("0") + "%)";
            }

            var extraInfo = target.GetExtraInfo();
            // Extra info from subclasses is hidden at level 0 and whenever it is empty.
            if (knowledge > 0 && extraInfo != string.Empty) {
                res += "\n" + extraInfo;
            }

            return res;
        }
    }
}
