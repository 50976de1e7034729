/*
 * An inventory item component whose behavior is chosen by its serialized Category. Awake attaches
 * the highlighter that Hover switches on. GetInfo and CanCollect decide by the looker's distance
 * measured in tile sizes. UseFromInventory applies the category's effect through Main.Inst's
 * player and console, then asks the player to drop the item with destroy set when it is used up.
 * Weapon items create their PlayerWeapon on first use and keep it in the weapon field, which
 * GetInventoryDesc and the drop hooks read.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using M = System.Math;
using Rnd = UnityEngine.Random;
using Text = UnityEngine.UI.Text;
using T = UnityEngine.Transform;

namespace BraraVan {
    public class Item : MonoBehaviour {
        public enum Category { Health, Fruit, Weapon, Bomb, Ammo, SkillEstimate, SkillCarry, SkillHealthMax, SkillAccuracy, SkillDistance }

        [SerializeField]
        Category category;
        public HighlightingSystem.Highlighter highlight { get; private set; }
        PlayerWeapon weapon;

        [SerializeField]
        float[] spawnProb = new float[] { 1f, 1, 1 };
        [SerializeField]
        string description = "An item";

        public string Description { get { return description; } }

        public float[] SpawnProb { get { return spawnProb; } }

        [SerializeField]
        int effectMin = 1, effectMax = 2;

        protected virtual void Awake() {
            highlight = gameObject.AddComponent<HighlightingSystem.Highlighter>();
            highlight.seeThrough = false;
        }

        public virtual string GetInventoryDesc() {
            // Only a weapon item that has been used at least once has a weapon; if it is the
            // equipped one, the text is upper-cased and shown in black.
            if (weapon != null) {
                string desc = description + " (" + weapon.GetAmmoText() + ")";
                if (Main.Inst.Player.curWeapon == weapon) {
                    desc = "<color=#000000>" + desc.ToUpper() + "</color>";
                }
                return desc;
            } else if (category == Category.Ammo) {
                // Shows the rounds left, which UseFromInventory lowers as they are loaded.
                return description + " (" + effectMax + ")";
            } else {
                return description;
            }
        }

        public virtual string GetInfo(int knowledge, Vector3 looker) {
            var dist = transform.position - looker;
            var dmag = dist.magnitude;

            // Beyond 1.5 tile sizes the item is not named. With tileSize 2, anything more than 3
            // units away reads as the generic text.
            if (dmag > Main.Inst.tileSize * 1.5f) {
                return "You see an item.";
            } else {
                return "You see " + description.ToLower() + ".";
            }
        }

        public virtual bool CanCollect(Vector3 looker) {
            var dist = transform.position - looker;
            var dmag = dist.magnitude;

            // Collecting needs the looker within three quarters of a tile size; otherwise a cyan
            // message is printed and false returned.
            if (dmag > Main.Inst.tileSize * 0.75f) {
                Main.Inst.Console("The item is too far away.", Color.cyan);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Destroying or dropping a weapon item also removes its weapon from the player.
        /// </summary>
        public virtual void OnDestroyFromInventory() {
            if (category == Category.Weapon) {
                Main.Inst.Player.DropWeapon(weapon);
            }
        }

        public virtual void OnDropFromInventory() {
            if (category == Category.Weapon) {
                Main.Inst.Player.DropWeapon(weapon);
            }
        }

        public virtual void UseFromInventory(int invIndex) {
            var destroy = false;
            var closeInv = false;
            var player = Main.Inst.Player;
            // Random.Range with ints excludes the maximum, so the defaults 1 and 2 always give 1.
            var amount = Rnd.Range(effectMin, effectMax);

            if (category == Category.Health) {
                player.AddHealth(amount);
                destroy = true;
            } else if (category == Category.Weapon) {
                Main.Inst.Console("You equipped " + description.ToLower() + ".", Color.white);
                // The first use builds the weapon from the prefab at index effectMin and caches
                // it; later uses re-equip the cached one. The item stays in the inventory either
                // way.
                if (weapon == null) {
                    weapon = player.CreateNewWeapon(Main.Inst.PlayerWeaponPrefabs[effectMin]);
                } else {
                    player.SetOldWeapon(weapon);
                }
            } else if (category == Category.Bomb) {
                Main.Inst.Console("You activated a bomb.", Color.white);
                // The item leaves the inventory without being destroyed, its GameObject is handed
                // to MakeBomb, and only this Item component is removed.
                player.DropItemFromInventory(invIndex, false);
                Main.Inst.MakeBomb(player.waypoint, gameObject);
                Destroy(this);
            } else if (category == Category.Ammo) {
                var w = player.curWeapon;
                // Ammo applies only to an equipped weapon whose Index equals effectMin. AddAmmo's
                // return value counts as the rounds used, so 10 rounds with 4 accepted leave
                // effectMax at 6. An unchanged count means the weapon took none, and 0 uses up the
                // item.
                if (w != null && w.Index == effectMin) {
                    var before = effectMax;
                    effectMax -= w.AddAmmo(effectMax);
                    if (before == effectMax) {
                        Main.Inst.Console("Weapon already full!", Color.cyan);
                    } else {
                        Main.Inst.Console("Reloaded weapon!", Color.green);
                        if (effectMax == 0) {
                            destroy = true;
                        }
                    }
                } else {
                    Main.Inst.Console("Equip right weapon!", Color.red);
                }
            } else if (category == Category.SkillAccuracy
                    || category == Category.SkillCarry
                    || category == Category.SkillDistance
                    || category == Category.SkillEstimate
                    || category == Category.SkillHealthMax) {
                player.AddSkill(category, 1);
                destroy = true;
            } else if (category == Category.Fruit) {
                var randomness = Rnd.value;
                // With effectMin 0 there is a 5% chance of a random skill; otherwise the player
                // gains 0 to 2 health, and 0 prints a message instead.
                if (effectMin == 0) {
                    if (randomness < 0.05f) {
                        destroy = true;
                        Main.Inst.RandomUpSkill();
                    } else {
                        destroy = true;
                        var health = Rnd.Range(0, 3);
                        if (health == 0) {
                            Main.Inst.Console("The fruit was tasty.", Color.white);
                        } else {
                            player.AddHealth(health);
                        }
                    }
                } else {
                    // Other fruit splits Rnd.value into quarters: poison for 1 or 2 damage, ammo
                    // for the equipped weapon, a bomb, or nothing.
                    if (randomness < 0.25f) {
                        destroy = true;
                        Main.Inst.Console("The fruit was poison!", Color.red);
                        Main.Inst.Player.Damage(Rnd.Range(1, 3), player.waypoint.worldPos, null);
                    } else if (randomness < 0.5f) {
                        destroy = true;
                        Main.Inst.Console("The fruit was ammo!", Color.white);
                        var w = player.curWeapon;
                        if (w != null) {
                            w.AddAmmo(1000);
                        }
                    } else if (randomness < 0.75f) {
                        // Like the Bomb category, this branch leaves destroy unset, because the
                        // item's GameObject becomes the bomb.
                        Main.Inst.Console("The fruit is a bomb!", Color.white);
                        player.DropItemFromInventory(invIndex, false);
                        Main.Inst.MakeBomb(player.waypoint, gameObject);
                        Destroy(this);
                    } else {
                        destroy = true;
                        Main.Inst.Console("The fruit was tasty.", Color.white);
                    }
                }
            }

            // Items that are used up are dropped with destroy set to true; equipping and ammo that
            // loads nothing keep the item.
            if (destroy) {
                player.DropItemFromInventory(invIndex, true);
            }

            if (closeInv) {
                player.CloseInventory();
            }
        }

        /// <summary>
        /// Besides this item's outline color, this also sets the static
        /// HighlightingBase.highlightColor to half of it.
        /// </summary>
        public void Hover() {
            highlight.On(Main.Inst.HightlightColorOuterItem);
            HighlightingSystem.HighlightingBase.highlightColor = Main.Inst.HightlightColorOuterItem * 0.5f;
        }
    }
}
