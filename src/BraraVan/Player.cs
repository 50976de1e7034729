/*
 * Controls the player on a turn-based grid. Each frame Update sphere-casts from the mouse to find
 * an item, a shootable or a direction button under the cursor. It turns clicks, held buttons and
 * axis input into shooting, collecting, waiting or moving. Every such action ends in Move, which
 * calls Main.Inst.Step and tweens to a tile, so each one spends a turn. Input is gated by flags
 * shared with Main.Inst (dead, showInventory, showSkills, stepping). The class also holds health,
 * the inventory, five skills capped at 3 and the current weapon, and draws the inventory and skill
 * panels.
 */
using System.Collections.Generic;
using MovementEffects;
using BraraVan.Base.Helpers;
using BraraVan.ImageEffects.Modified;
using UnityEngine;
using Colors = BraraVan.Base.Helpers.Colors;

namespace BraraVan
{
    public class Player : MonoBehaviour
    {
        [SerializeField] private AnimationCurve moveCurve = null;
        [SerializeField] private AnimationCurve moveRotCurve = null;
        /// <summary>
        /// Starting health. Each level of the max-health skill adds 2.
        /// </summary>
        [SerializeField] private int maxHealth = 8;
        /// <summary>
        /// Carry capacity. While the inventory holds more than this, Move refuses directional
        /// steps. Each carry skill level adds 3.
        /// </summary>
        [SerializeField] private int inventoryMaxSize = 5;
        [SerializeField] private Camera cam = null;
        [SerializeField] private Transform lookTransform = null;
        [SerializeField] private Transform circleTransform = null;
        [SerializeField] private ParticleSystem[] particles = null;
        /// <summary>
        /// Duration of the move tweens and of the turn passed to Main.Inst.Step. Weapon use gets
        /// half and collecting animates over 0.3 of it.
        /// </summary>
        [SerializeField] private float moveTime = 0.5f;
        [SerializeField] private float rotateSpeed = 5f;
        [SerializeField] private string[] missedByTexts = new[] { "Damn", "I missed", "Ugh", "F*ck" };
        [SerializeField] private string[] hitByTexts = new[] { "Haha!", "Got ya!", "Eat this!", "Take that!" };

        public float MoveTime { get { return moveTime; } }
        public Camera Cam { get { return cam; } }
        /// <summary>
        /// The grid node the player stands on. Move reads waypoint.pos3, so it must be assigned
        /// before the first move.
        /// </summary>
        public Base.Waypoint<Base.Position3> waypoint { get; set; }
        public ParticleSystem[] Particles { get { return particles; } }

        public PlayerWeapon curWeapon { get; private set; }
        public int skillAccuracy { get; set; }
        public int skillCarry { get; set; }
        public int skillDistance { get; set; }
        public int skillEstimate { get; set; }
        public int skillHealthMax { get; set; }

        private Vector3 lookTransLocStartPos;
        /// <summary>
        /// True when the left press began away from a direction button. In that case dragging with
        /// the left button looks around instead of moving.
        /// </summary>
        private bool lmbStartFree = false;
        private float camPitch = 0f;
        private RaycastHit hit;
        /// <summary>
        /// Previous frame's axis values. A move fires only while the axis holds or rises, so the
        /// axis easing back to zero after a release does not trigger steps.
        /// </summary>
        private float oldVert = 0f;
        private float oldHorz = 0f;
        private int health;
        /// <summary>
        /// Set when the mouse actually moved during a look drag. It stops the button release at the
        /// end of a drag from shooting or collecting.
        /// </summary>
        private bool looked = false;
        private List<Item> inventory;
        private Vector2 inventoryScrollPos;

        /// <summary>
        /// Each skill is capped at 3, and diff is the real increase. For example, carry at 2 with
        /// add 2 becomes min(3, 4) = 3, giving diff 1 and +3 capacity. Max health adds 2 to the
        /// maximum but only 1 to current health per level. Any other category leaves diff at 0 and
        /// reports no effect.
        /// </summary>
        public int AddSkill(Item.Category skill, int add = 1)
        {
            int oldValue = 0;
            int diff = 0;

            switch (skill)
            {
                case Item.Category.SkillAccuracy:
                    {
                        oldValue = skillAccuracy;
                        skillAccuracy = Mathf.Min(3, skillAccuracy + add);
                        diff = skillAccuracy - oldValue;
                        if (diff > 0) Main.Inst.Console("Increased accuracy!", Color.green);
                        break;
                    }
                case Item.Category.SkillCarry:
                    {
                        oldValue = skillCarry;
                        skillCarry = Mathf.Min(3, skillCarry + add);
                        diff = skillCarry - oldValue;
                        if (diff > 0)
                        {
                            inventoryMaxSize += 3 * diff;
                            Main.Inst.Console("Increased max weight!", Color.green);
                        }
                        break;
                    }
                case Item.Category.SkillDistance:
                    {
                        oldValue = skillDistance;
                        skillDistance = Mathf.Min(3, skillDistance + add);
                        diff = skillDistance - oldValue;
                        if (diff > 0) Main.Inst.Console("Increased shoot distance!", Color.green);
                        break;
                    }
                case Item.Category.SkillEstimate:
                    {
                        oldValue = skillEstimate;
                        skillEstimate = Mathf.Min(3, skillEstimate + add);
                        diff = skillEstimate - oldValue;
                        if (diff > 0) Main.Inst.Console("Increased estimate skill!", Color.green);
                        break;
                    }
                case Item.Category.SkillHealthMax:
                    {
                        oldValue = skillHealthMax;
                        skillHealthMax = Mathf.Min(3, skillHealthMax + add);
                        diff = skillHealthMax - oldValue;
                        if (diff > 0)
                        {
                            maxHealth += 2 * diff;
                            health += diff;
                            Main.Inst.Console("Increased max health!", Color.green);
                        }
                        break;
                    }
            }

            if (diff == 0) Main.Inst.Console("The syringe had no effect.", Color.cyan);
            return diff;
        }

        public string GetHealthText()
        {
            string healthText = "HEALTH: " + health + "/" + maxHealth + "\n";
            if (curWeapon != null) healthText += "AMMO: " + curWeapon.GetAmmoText() + "\n";
            string itemsText = "ITEMS: " + inventory.Count + "/" + inventoryMaxSize;
            // The red items line marks the same over-capacity state that blocks movement in Move.
            if (inventory.Count > inventoryMaxSize) itemsText = "<color=red>" + itemsText + "</color>";
            healthText += itemsText + "\n";
            return healthText;
        }

        public PlayerWeapon CreateNewWeapon(PlayerWeapon weaponPrefab)
        {
            // The current weapon is deactivated first, so a null prefab leaves the player unarmed.
            SetOldWeapon(null);
            if (weaponPrefab == null) return null;

            GameObject newObj = Instantiate(weaponPrefab.gameObject);
            newObj.transform.position = cam.transform.position;
            newObj.transform.rotation = cam.transform.rotation;
            // Parenting to the camera at its pose keeps the weapon following the view.
            newObj.transform.SetParent(cam.transform);
            curWeapon = newObj.GetComponent<PlayerWeapon>();

            return curWeapon;
        }

        /// <summary>
        /// Hides whatever weapon is active and shows the given, already existing instance instead.
        /// Null simply unequips.
        /// </summary>
        public void SetOldWeapon(PlayerWeapon weapon)
        {
            if (curWeapon != null)
            {
                curWeapon.gameObject.SetActive(false);
                curWeapon = null;
            }
            curWeapon = weapon;
            if (curWeapon != null) curWeapon.gameObject.SetActive(true);
        }

        public void DropWeapon(PlayerWeapon weapon)
        {
            if (weapon == null) return;
            // Only the equipped weapon is unequipped. Dropping any other weapon does nothing here.
            if (curWeapon == weapon) SetOldWeapon(null);
        }

        private void Awake()
        {
            health = maxHealth;
            lookTransLocStartPos = lookTransform.localPosition;
            // The list capacity is only an initial size; the list can grow past inventoryMaxSize.
            inventory = new List<Item>(inventoryMaxSize);
        }

        private void Update()
        {
            // The crosshair and cursor lock are reset before the dead check, so after death the
            // cursor stays free and the crosshair stays in its default state.
            Main.Inst.SetCrosshair(0); // reset crosshair to default state
            Cursor.lockState = CursorLockMode.None;

            if (Main.Inst.dead) return;

            // inventory
            if (Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.I))
            {
                Main.Inst.showInventory = !Main.Inst.showInventory;
                // Opening the inventory closes the skills panel. While either panel is open, the
                // return below blocks all world input.
                if (Main.Inst.showInventory) Main.Inst.showSkills = false;
            }
            if (Main.Inst.showInventory || Main.Inst.showSkills) return;

            // raycast
            Ray ray = cam.ScreenPointToRay(Input.mousePosition);
            // A thin sphere cast on all layers, ignoring triggers. When the pointer is over GUI,
            // it is treated as a miss so GUI clicks do not reach the world.
            bool success = Physics.SphereCast(ray, 0.01f, out hit, 1000f, ~0, QueryTriggerInteraction.Ignore);
            if (Main.Inst.overGUI) success = false;
            Item curItem = success ? hit.collider.GetComponent<Item>() : null;
            if (curItem != null) curItem.Hover();
            Shootable curShootable = success ? hit.collider.GetComponent<Shootable>() : null;
            if (curShootable != null) curShootable.Hover();
            ButtonDir curButtonDir = success ? hit.collider.GetComponent<ButtonDir>() : null;
            if (curButtonDir != null) curButtonDir.Hover();

            // The crosshair favors shootables over items when both could apply.
            Cursor.visible = false;
            if (curShootable != null)
            {
                Main.Inst.SetCrosshair(1);
            }
            else if (curItem != null)
            {
                Main.Inst.SetCrosshair(2);
            }

            // hot input vars
            bool leftDown = Input.GetMouseButtonDown(0);
            bool leftUp = Input.GetMouseButtonUp(0);
            bool leftHold = Input.GetMouseButton(0);
            bool rightUp = Input.GetMouseButtonUp(1);
            bool rightHold = Input.GetMouseButton(1);

            if (leftDown)
            {
                // A press on a direction button marks the press as not free. Holding it then keeps
                // moving that way instead of rotating the view.
                lmbStartFree = !(success && curButtonDir != null);
            }

            if (leftHold && !lmbStartFree)
            {
                if (success && curButtonDir != null)
                {
                    if (!Main.Inst.stepping)
                    {
                        // While held, the button moves once per turn because no move starts during
                        // stepping. Clearing leftHold stops the same frame from also turning the
                        // view.
                        curButtonDir.Move();
                    }
                    leftHold = false;
                }
            }

            // looking, look around
            if ((leftHold && lmbStartFree) || rightHold)
            {
                camPitch = Mathf.Clamp(camPitch - Input.GetAxis("Mouse Y") * rotateSpeed, -60f, 60f);
                lookTransform.localEulerAngles = new Vector3(camPitch, lookTransform.localEulerAngles.y, 0f);
                lookTransform.Rotate(0f, Input.GetAxis("Mouse X") * rotateSpeed, 0f, Space.World);
                // Mouse motion above 0.1 on either axis marks this press as a drag.
                if (Mathf.Abs(Input.GetAxis("Mouse X")) > 0.1f || Mathf.Abs(Input.GetAxis("Mouse Y")) > 0.1f) looked = true;
            }

            // lock/unlock cursor
            if (rightHold)
            {
                Cursor.lockState = CursorLockMode.Locked;
            }
            else
            {
                Cursor.lockState = CursorLockMode.None;
            }

            // shooting/collecting
            if (leftUp)
            {
                // A left release acts only if the press was not a look drag, or if the right
                // button is held, so aiming with right-hold still allows shooting.
                if (!looked || rightHold)
                {
                    if (curShootable != null)
                    {
                        Shoot(curShootable, hit.point, hit.normal);
                    }
                    else if (curItem != null)
                    {
                        Collect(curItem);
                    }
                }
            }

            // circle move
            circleTransform.localEulerAngles = new Vector3(circleTransform.localEulerAngles.x, -lookTransform.localEulerAngles.y, circleTransform.localEulerAngles.z);
            lookTransform.localPosition = lookTransLocStartPos + Vector3.up * Mathf.Sin(Time.time * 0.65f) * 0.12f;

            // wait
            if (Input.GetKey(KeyCode.Space))
            {
                Wait();
            }

            // moving forward/backward/left/right
            float vert = Input.GetAxis("Vertical");
            float horz = Input.GetAxis("Horizontal");
            if (Mathf.Abs(vert) > 0.1f || Mathf.Abs(horz) > 0.1f)
            {
                // Facing is flattened to the ground plane. A grid direction is taken when it is
                // within 35 degrees of the pressed facing. The four directions are 90 degrees
                // apart, so each pressed axis matches at most one of them, and a facing near 45
                // degrees matches none.
                Vector3 forward = lookTransform.forward; forward.y = 0f; forward.Normalize();
                Vector3 right = lookTransform.right; right.y = 0f; right.Normalize();
                for (int i = 0; i < 4; i++)
                {
                    if (vert > 0.1f && vert >= oldVert && Vector3.Angle(forward, Level.dirsVec3[i]) < 35f) Move(Level.dirsVec3[i]);
                    if (vert < -0.1f && vert <= oldVert && Vector3.Angle(-forward, Level.dirsVec3[i]) < 35f) Move(Level.dirsVec3[i]);
                    if (horz > 0.1f && horz >= oldHorz && Vector3.Angle(right, Level.dirsVec3[i]) < 35f) Move(Level.dirsVec3[i]);
                    if (horz < -0.1f && horz <= oldHorz && Vector3.Angle(-right, Level.dirsVec3[i]) < 35f) Move(Level.dirsVec3[i]);
                }
            }
            oldVert = vert;
            oldHorz = horz;

            // Releasing either button ends the drag, so the next click can act again.
            if (leftUp || rightUp)
            {
                looked = false;
            }

            Main.Inst.infoText = string.Empty;
            if (curWeapon != null)
            {
                // The weapon aims at the point 10 units along the mouse ray. Info text appears
                // only while a weapon is held, for the shootable or item under the cursor.
                curWeapon.LookAt(ray.GetPoint(10f));
                if (curShootable != null)
                {
                    Main.Inst.infoText = "<color=" + Colors.RGBToHex(Main.Inst.HightlightColorOuterShootable) + ">" + curWeapon.GetInfo(skillEstimate, curShootable, hit) + "</color>";
                }
                else if (curItem != null)
                {
                    Main.Inst.infoText = "<color=" + Colors.RGBToHex(Main.Inst.HightlightColorOuterItem) + ">" + curItem.GetInfo(skillEstimate, this.transform.position) + "</color>";
                }
            }
        }

        public void Shoot(Shootable shootable, Vector3 hitPos, Vector3 hitNrm)
        {
            if (Main.Inst.dead || Main.Inst.showInventory || Main.Inst.showSkills || Main.Inst.stepping || shootable == null || curWeapon == null) return;

            // Use gets half the move time. A shot spends a turn with full camera wobble, while a
            // failed use still spends a turn with half wobble.
            bool shot = curWeapon.Use(shootable, hitPos, hitNrm, moveTime * 0.5f);
            if (shot) Move(Vector3.zero); else Move(Vector3.zero, 0.5f);
        }

        public void Collect(Item item)
        {
            if (Main.Inst.dead || Main.Inst.showInventory || Main.Inst.showSkills || Main.Inst.stepping || item == null) return;
            // CanCollect receives the player's position, so whether the item is in reach is
            // decided by Item.
            if (!item.CanCollect(this.transform.position)) return;

            Vector3 startPos = item.transform.position;
            Vector3 startScale = item.transform.localScale;
            // The item flies to just below the camera and shrinks to 0.2 scale. It enters the
            // inventory only when the tween completes, after the message and the turn have already
            // happened.
            LeanTween
                .value(0f, 1f, moveTime * 0.3f)
                .setOnUpdate(f =>
                {
                    item.transform.position = Vector3.Lerp(startPos, Cam.transform.position - Vector3.up * 0.25f, f);
                    item.transform.localScale = Vector3.Lerp(startScale, Vector3.one * 0.2f, f);
                })
                .setOnComplete(() =>
                {
                    PutDirectlyInInventory(item);
                });

            Main.Inst.Console("You picked up " + item.Description.ToLower() + ".", Color.white);
            Move(Vector3.zero, 0.35f);
        }

        public void PutDirectlyInInventory(Item item, bool andUse = false)
        {
            item.gameObject.SetActive(false);
            // New items go to index 0, so the newest item is first, and andUse uses that slot.
            inventory.Insert(0, item);
            if (andUse) item.UseFromInventory(0);
        }

        public void Rotate(float x, float y)
        {
            // Unlike Move and Wait, turning the view is allowed during stepping.
            if (Main.Inst.dead || Main.Inst.showSkills || Main.Inst.showInventory) return;
            camPitch = Mathf.Clamp(camPitch + x, -60f, 60f);
            lookTransform.localEulerAngles = new Vector3(camPitch, lookTransform.localEulerAngles.y, 0f);
            lookTransform.Rotate(0f, y, 0f, Space.World);
        }

        public void Wait()
        {
            if (Main.Inst.dead || Main.Inst.showSkills || Main.Inst.showInventory || Main.Inst.stepping) return;
            Main.Inst.Console("You wait.", Color.white);
            // Waiting is a zero-direction Move, so it still advances a turn with reduced wobble.
            Move(Vector3.zero, 0.35f);
        }

        public void Move(Vector3 dir, float randomRotateStrength = 1f)
        {
            if (Main.Inst.dead || Main.Inst.showSkills || Main.Inst.showInventory || Main.Inst.stepping) return;
            // Being over capacity turns a directional move into a wait, but the turn is still
            // spent.
            if (dir.magnitude > 0.5f && inventory.Count > inventoryMaxSize)
            {
                Main.Inst.Console("Can't move, too heavy!", Color.cyan);
                dir = Vector3.zero;
            }

            Base.Position3 targetPos = waypoint.pos3 + Base.Position3.RoundedVector(dir);
            Level.Tile tile = Main.Inst.Level.GetTile(targetPos);
            // A missing tile, a tile without a waypoint, or an occupied waypoint (curSize above 0)
            // keeps the player on the current tile. The turn still advances.
            if ((tile == null) || (tile.wp == null) || (tile.wp.curSize > 0))
            {
                tile = Main.Inst.Level.GetTile(waypoint.pos3);
            }
            else
            {
                waypoint = tile.wp;
            }

            Main.Inst.Step(moveTime);
            LeanTween.move(this.gameObject, tile.worldPos, moveTime).setEase(moveCurve);
            // The camera tilts toward a random rotation by at most 3 degrees times the strength,
            // which is the small wobble each turn.
            LeanTween.rotateLocal(cam.gameObject, Quaternion.RotateTowards(Quaternion.identity, Random.rotationUniform, 3f * randomRotateStrength).eulerAngles, moveTime).setEase(moveRotCurve);
        }

        public void Damage(int damage, Vector3 origin, Shootable by)
        {
            // Zero or negative damage counts as a miss and leaves health unchanged.
            if (damage <= 0)
            {
                if (by != null) Main.Inst.Console(by.Description + " missed you.", Color.white);

                Main.Inst.Message(missedByTexts.GetRandomElement(), Color.magenta, origin + Random.onUnitSphere * 0.2f);
                return;
            }

            if (by != null) Main.Inst.Console(by.Description + " hit you!", Color.red);

            Main.Inst.Message(hitByTexts.GetRandomElement(), Color.magenta, origin + Random.onUnitSphere * 0.2f);
            Main.Inst.BloodOverlay();
            // Health is floored at 0, and reaching 0 triggers death.
            health = Mathf.Max(health - damage, 0);
            if (health <= 0)
            {
                Die();
            }
        }

        public void AddHealth(int h)
        {
            if (h <= 0) return;
            int oldHealth = health;
            // Healing is capped at maxHealth. For example, 7 of 8 healed by 3 becomes 8, so healed
            // is 1. At full health the result is 0 and the item reports no effect.
            health = Mathf.Min(health + h, maxHealth);
            int healed = health - oldHealth;
            if (healed == 0)
            {
                Main.Inst.Console("The item had no effect.", Color.cyan);
            }
            else
            {
                Main.Inst.Console("You were healed (+" + h + ")!", Color.green);
            }
        }

        private void Die()
        {
            Base.Music.Play(null, 0.4f, 3f);
            Main.Inst.Console("You were killed!", Color.red);
            // Setting dead makes every input guard in this class return early.
            Main.Inst.dead = true;
        }

        public void DropItemFromInventory(int index, bool destroy)
        {
            // Removal is deferred so the list is not changed while the DrawInventory loop in OnGUI
            // is still indexing it. The index is used as given at that later time.
            Timing.CallDelayed(0f, () =>
            {
                GameObject go = inventory[index].gameObject;
                if (destroy)
                {
                    inventory[index].OnDestroyFromInventory();
                    Destroy(go);
                }
                else
                {
                    inventory[index].OnDropFromInventory();
                    // Dropped items are handed to Main at the player's current waypoint, while
                    // destroyed items are removed from the scene.
                    Main.Inst.PutBackItem(go, waypoint);
                }
                inventory.RemoveAt(index);
            });
        }

        public void CloseInventory()
        {
            Main.Inst.showInventory = false;
        }

        public void DrawInventory(float sw, float sh)
        {
            float entryHeight = 65f;
            float buttonSpacing = 7f;
            Rect scrollRect = new Rect(sw * 0.5f - 450f, 130f, 900f, sh - 330f);
            GUI.Box(scrollRect, GUIContent.none);
            int len = inventory.Count;
            // The content height is 20 plus 65 per row plus 7 between rows. For 3 items that is 20
            // + 195 + 14 = 229.
            inventoryScrollPos = GUI.BeginScrollView(scrollRect, inventoryScrollPos, new Rect(10f, 10f, 850f, 20f + len * entryHeight + ((len - 1) * buttonSpacing)));

            // Row i sits at y = 20 + 72i. Clicking its label uses the item from that index.
            for (int i = inventory.Count - 1; i >= 0; i--)
            {
                Rect invEntryRect = new Rect(20f, 20f + ((entryHeight + buttonSpacing) * i), 690f, entryHeight);

                if (GUI.Button(invEntryRect, inventory[i].GetInventoryDesc()))
                {
                    inventory[i].UseFromInventory(i);
                }

                invEntryRect.x += buttonSpacing + invEntryRect.width;
                // The Drop button fills the rest of the 850 width: 850 - 690 - 7 = 153.
                invEntryRect.width = 850f - invEntryRect.width - buttonSpacing;
                if (GUI.Button(invEntryRect, "Drop"))
                {
                    Main.Inst.Console("You dropped " + inventory[i].Description.ToLower() + ".", Color.white);
                    DropItemFromInventory(i, destroy: false);
                }
            }

            GUI.EndScrollView();
        }

        public void DrawSkills(float sw, float sh, GUIStyle style)
        {
            float entryHeight = 55f;
            float buttonSpacing = 12f;
            // Five rows of 55 plus five gaps of 12 give 335. This block is centered vertically,
            // then shifted down 20.
            float skillsHeight = entryHeight * 5f + buttonSpacing * 5f;
            Rect skillRect = new Rect(sw * 0.5f - 400f, 20f + sh * 0.5f - skillsHeight * 0.5f, 800f, entryHeight);
            Rect boxRect = new Rect(skillRect);
            boxRect.x -= 12f;
            boxRect.width += 24f;
            boxRect.height += 8f;
            skillRect.x += 20f;
            // This changes the caller's style object, so the left alignment persists after this
            // call.
            style.alignment = TextAnchor.MiddleLeft;

            boxRect.y = skillRect.y - 4f;
            GUI.Box(boxRect, GUIContent.none);
            GUI.Label(skillRect, "Maximum Health", style);
            skillRect.y += entryHeight + buttonSpacing;

            boxRect.y = skillRect.y - 4f;
            GUI.Box(boxRect, GUIContent.none);
            GUI.Label(skillRect, "Maximum Carry Weight", style);
            skillRect.y += entryHeight + buttonSpacing;

            boxRect.y = skillRect.y - 4f;
            GUI.Box(boxRect, GUIContent.none);
            GUI.Label(skillRect, "Accuracy", style);
            skillRect.y += entryHeight + buttonSpacing;

            boxRect.y = skillRect.y - 4f;
            GUI.Box(boxRect, GUIContent.none);
            GUI.Label(skillRect, "Shoot Distance", style);
            skillRect.y += entryHeight + buttonSpacing;

            boxRect.y = skillRect.y - 4f;
            GUI.Box(boxRect, GUIContent.none);
            GUI.Label(skillRect, "Estimation", style);

            // The value column starts 690 units into the row and is 800 - 690 = 110 wide. It
            // starts again from the top row.
            skillRect.x += 690f;
            skillRect.width -= 690f;
            skillRect.y = 20f + sh * 0.5f - skillsHeight * 0.5f;
            GUI.Label(skillRect, skillHealthMax + "/3", style);
            skillRect.y += entryHeight + buttonSpacing;
            GUI.Label(skillRect, skillCarry + "/3", style);
            skillRect.y += entryHeight + buttonSpacing;
            GUI.Label(skillRect, skillAccuracy + "/3", style);
            skillRect.y += entryHeight + buttonSpacing;
            GUI.Label(skillRect, skillDistance + "/3", style);
            skillRect.y += entryHeight + buttonSpacing;
            GUI.Label(skillRect, skillEstimate + "/3", style);
        }

        public void SetFog(float distStart, float distEnd, Color color)
        {
            // Requires a GlobalFog component on this object or a child. It enables radial distance
            // fog between the given distances.
            GlobalFog f = this.gameObject.GetComponentInChildren<GlobalFog>();
            f.distanceFog = true;
            f.useRadialDistance = true;
            f.sceneStart = distStart;
            f.sceneEnd = distEnd;
            f.color = color;
        }
    }
}
