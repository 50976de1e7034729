/*
 * Gives an object health, an accuracy modifier and feedback for hits, misses and destruction.
 * Awake fills health and attaches a Highlighter, which Hover turns on with the shared shootable
 * colour. GetShot lowers health without going below zero, writes console and floating messages,
 * spawns hit or destroy effects, and returns true when health is zero. Subclasses override GetShot
 * or GetExtraInfo to add behaviour.
 */
using UnityEngine;
using HighlightingSystem;

namespace BraraVan {
    public class Shootable : MonoBehaviour {
        [SerializeField]
        protected string description;
        [SerializeField]
        protected float hitModifier;
        [SerializeField]
        protected GameObject effectHit;
        [SerializeField]
        protected GameObject effectDestroy;
        [SerializeField]
        protected Transform effectPos;  // Can be null
        [SerializeField]
        protected string killVerb = "killed";

        [SerializeField]
        protected int maxHealth = 3;
        protected int health;

        public Highlighter highlight { get; private set; }  // Available for external control

        public float HitModifier { get { return hitModifier; } }
        public string Description { get { return description; } }

        public Vector3 GetPos() {
            return effectPos != null ? effectPos.position : transform.position;
        }

        public float HealthFactor() {
            // Health as a fraction, e.g. 2 of 3 gives 0.667.
            return health / (float)maxHealth;
        }

        public string GetHealthText() {
            return health + "/" + maxHealth;
        }

        public virtual string GetExtraInfo() {
            return string.Empty;
        }

        protected virtual void Awake() {
            health = maxHealth;
            highlight = gameObject.AddComponent<Highlighter>();
            highlight.seeThrough = false;
        }

        // Called by PlayerWeapon.cs, Returns true if destroyed
        public virtual bool GetShot(int dmg, Vector3 hitPos, Vector3 hitNrm) {
            var prevHealth = health;
            health = Mathf.Max(0, health - dmg);
            // Negative when damage landed, e.g. health 3 and dmg 1 give -1, shown as the floating
            // number; zero for a miss or for a target already at zero health.
            int hitHealth = health - prevHealth;
            var pos = GetPos();

            // Dynamic hit effect
            if (hitHealth < 0) {
                // On the killing shot the hit line is skipped, and the kill line below takes its
                // place.
                if (health != 0) {
                    Main.Inst.Console("You hit " + description.ToLower() + "!", Color.green, 8);
                }
                Main.Inst.Message(hitHealth.ToString(), Color.green, pos, 2, 2);

                // Static hit effect
                if (health != 0 && effectHit != null) {
                    var effectInst = Instantiate(effectHit, hitPos, Quaternion.LookRotation(hitNrm));
                    // Hit effects that carry a Particler follow the target instead of staying at
                    // the hit point.
                    if (effectInst.GetComponent<Base.Particler>() != null) {
                        effectInst.GetComponent<Base.Particler>().Follow(effectPos != null ? effectPos : transform, false);
                    }
                }
            }
            else {
                Main.Inst.Console("You missed " + description.ToLower() + ".", Color.cyan, 8);
                Main.Inst.Message("Missed!", Color.cyan, pos, 1.2f, 1.5f);
            }

            // Dynamic destroyed effect
            if (health == 0) {
                Main.Inst.Console("You " + killVerb + " " + description.ToLower() + "!", Color.green, 8);
                if (effectDestroy != null) {
                    Instantiate(effectDestroy, pos, Quaternion.identity);
                }
                return true;
            }

            return false;
        }

        // Highlight on hover
        public void Hover() {
            highlight.On(Main.Inst.HightlightColorOuterShootable);
            // Set on the type, not on this highlighter, at half the outer colour.
            HighlightingBase.highlightColor = Main.Inst.HightlightColorOuterShootable * 0.5f;
        }
    }
}
