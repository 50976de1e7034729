/*
 * Runs one play session of a turn-based dungeon game and draws its IMGUI overlay. Start calls
 * CreateLevel, which clears the previous dungeon, moves to the next dungeon index, normalizes
 * per-dungeon spawn weights, generates the level, places the player and sets the kill quota and
 * the exit portal. Each turn the player side calls Step, which plays the tracked particle effects,
 * counts down bombs, steps every enemy, and after the given time clears the stepping flag and
 * pauses the effects again. OnGUI scales everything to a virtual screen about 1200 units wide, and
 * Update reuses the scale and button rectangles from the last OnGUI to decide whether the mouse is
 * over the GUI. Awake publishes the instance as Inst, and the other methods are reached through
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using BraraVan.Base;
using BraraVan.Base.Helpers;
using MovementEffects;
using System.Linq;
using System.Text.RegularExpressions;
using BraraVan.Base.Helpers.Randomness;

namespace BraraVan
{
    public class Main : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so it is only valid once this component has awoken.
        /// </summary>
        public static Main Inst { get; private set; }
        /// <summary>
        /// World units per tile: items scatter up to 0.6 units (0.3 × 2) from a tile centre, and
        /// bomb item sweeps use half extents of 3 units (1.5 × 2).
        /// </summary>
        public readonly float tileSize = 2f;

        [SerializeField, Header("GUI")] private GUISkin skin;
        [SerializeField] private Texture[] crosshairs;
        [SerializeField] private Message msgPrefab;

        [SerializeField, Header("World")] private Player player;
        [SerializeField] private Level level;
        [SerializeField] private GameObject[] enemyPrefabs;
        [SerializeField] private PlayerWeapon[] playerWeaponPrefabs;
        [SerializeField] private Item[] itemPrefabs;
        /// <summary>
        /// Fog and ambient arrays are indexed by Level.curLevelType, not by dungeon.
        /// </summary>
        [SerializeField] private float[] fogStartDists, fogEndDists;
        [SerializeField] private Color[] fogColors, ambientColors;
        /// <summary>
        /// Indexed by dungeon. introTexts and musicTracks are read before the final-dungeon check
        /// in CreateLevel, so they need one entry more than the playable dungeons.
        /// </summary>
        [SerializeField] private float[] enemyKillPercentageForExit;
        [SerializeField] private string[] introTexts;
        [SerializeField] private AudioClip[] musicTracks;

        [SerializeField, Header("Stuff")] private GameObject explosionPrefab;
        [SerializeField] private GameObject shadowPrefab;
        [SerializeField] private GameObject portalPrefab;
        [SerializeField] private Color hightlightColorOuterShootable = Color.yellow, hightlightColorOuterItem = Color.white;

        private Transform enemyParent, itemParent;
        private List<Enemy> enemies = new List<Enemy>();
        private List<ParticleSystem> particleEffects = new List<ParticleSystem>();
        private List<ConsoleText> consoleTexts = new List<ConsoleText>();
        /// <summary>
        /// Pending bombs, counted down once per Step and removed when they explode.
        /// </summary>
        private List<Bomb> curBombs = new List<Bomb>();

        /// <summary>
        /// Rebuilt in OnGUI each frame and hit-tested in Update to set overGUI.
        /// </summary>
        private Rect btnWaitRect, btnInventoryRect, btnSkillsRect;
        private bool msgAlternate;
        public bool stepping { get; set; }

        private GUIStyle infoStyle;
        public string infoText { get; set; }
        public bool dead { get; set; }
        private float deadTimer;
        public bool showInventory { get; set; }
        public bool showSkills { get; set; }
        public bool overGUI { get; private set; }

        public Level Level => level;
        public Player Player => player;
        public Color HightlightColorOuterShootable => hightlightColorOuterShootable;
        public Color HightlightColorOuterItem => hightlightColorOuterItem;

        public PlayerWeapon[] PlayerWeaponPrefabs => playerWeaponPrefabs;

        //Gui stuff
        private float sw, sh;
        /// <summary>
        /// GUI scale factor. At 2400 px wide, 2400/1200 = 2 becomes sqrt(2) ≈ 1.41, giving a
        /// virtual width of about 1697. At 800 px the factor is 0.667 and the virtual width stays
        /// 1200.
        /// </summary>
        private float sfactor;

        private Texture curCrosshair;
        private Vector2 curCrosshairOffset;

        /// <summary>
        /// Starts at -1, so the first CreateLevel moves to 0. Reaching 3 ends the game as a win.
        /// </summary>
        public int dungeon { get; private set; }

        /// <summary>
        /// Normalized per dungeon in CreateLevel and consumed by Probabilities.GetRandomIndex.
        /// </summary>
        private float[] enemyProbabilities;
        private float[] itemProbabilities;

        /// <summary>
        /// Time until which a second ESC press quits. While it is in the future, the quit prompt
        /// replaces the end-screen text.
        /// </summary>
        private float exitTimer;
        private bool won;

        private void Awake()
        {
            // With -1, the first CreateLevel skips the cleanup branch.
            dungeon = -1;
            Inst = this;
            // The skin's label style is copied so that the many alignment changes in OnGUI do not
            // alter the shared style.
            infoStyle = new GUIStyle(skin.GetStyle("label"));
            infoStyle.alignment = TextAnchor.UpperCenter;

            QuickIMGUI.CreateInstance();

            HighlightingSystem.HighlightingBase.highlightColor = Inst.HightlightColorOuterShootable * 0.5f;
        }

        private void Start()
        {
            CreateLevel();
        }

        public void CreateLevel()
        {
            // Cleanup only runs once a dungeon has been built.
            if (dungeon >= 0)
            {
                level.ClearDungeon();
                RemoveAllEnemies();
                RemoveAllItemsInWorld();
                curBombs.Clear();
            }

            // Fresh parents for each level. RemoveAllEnemies destroys the previous enemy parent.
            itemParent = new GameObject("<ITEMS").transform;
            enemyParent = new GameObject("<ENEMIES").transform;

            dungeon++;

            // Text and music are started before the win check, so the final index also gets its
            // intro line and track.
            Console(introTexts[dungeon], Color.white);

            Music.Play(musicTracks[dungeon], 0.25f, 3f);

            // The fourth call sets both dead and won: OnGUI shows the win screen, and Update stops
            // after console expiry and the dead fade.
            if (dungeon == 3)
            {
                dead = true;
                won = true;
                return;
            }

            // Lets GeneratePortal place a portal for the new level.
            portalCreated = false;
            enemyProbabilities = new float[enemyPrefabs.Length];
            for (int i = 0; i < enemyProbabilities.Length; i++)
            {
                // Each enemy prefab contributes its SpawnProb entry for this dungeon as a weight.
                enemyProbabilities[i] = enemyPrefabs[i].GetComponent<Enemy>().SpawnProb[dungeon];
            }

            enemyProbabilities = Probabilities.Normalize(enemyProbabilities);

            itemProbabilities = new float[itemPrefabs.Length];
            for (int i = 0; i < itemProbabilities.Length; i++)
            {
                itemProbabilities[i] = itemPrefabs[i].SpawnProb[dungeon];
            }

            itemProbabilities = Probabilities.Normalize(itemProbabilities);

            // Prepare runs before Generate, and the start tile is only picked once the layout
            // exists.
            level.Prepare(dungeon);
            level.Generate(dungeon);
            Level.Tile start = level.GetRandomFreeTile(0, 0);
            GeneratePlayer(start);

            // The first dungeon grants item prefab 12 plus three random skill points. Every later
            // dungeon grants one point.
            if (dungeon == 0)
            {
                player.PutDirectlyInInventory(GenerateItem(null, 12), true);
                for (int i = 0; i < 3; i++)
                    RandomUpSkill();
            }
            else
                RandomUpSkill();

            // Counts whatever enemies are in the list once generation is done. For example, 7
            // enemies with a percentage of 0.5 gives CeilToInt(3.5) = 4 kills before the level can
            // be left.
            enemyMaxCount = enemies.Count;
            enemyExitCount = Mathf.CeilToInt(enemyKillPercentageForExit[dungeon] * enemyMaxCount);
            // The portal goes on the tile farthest from the player's start.
            GeneratePortal(level.GetFarthestTile(start));
        }

        public void RandomUpSkill()
        {
            // Random.Range with ints excludes the upper bound, so this picks one of the four
            // categories starting at SkillEstimate.
            player.AddSkill((Item.Category)Random.Range((int)Item.Category.SkillEstimate, (int)Item.Category.SkillEstimate + 4), 1);
        }

        /// <summary>
        /// Branch order matters: won beats dead (won also sets dead), then the inventory panel,
        /// then skills, then the normal HUD with the Wait button.
        /// </summary>
        void OnGUI()
        {
            GUI.skin = skin;

            sfactor = (Screen.width / 1200f);
            if (sfactor > 1f)
                sfactor = Mathf.Sqrt(sfactor);

            sw = Screen.width / sfactor;
            sh = Screen.height / sfactor;
            // Scales around the top-left corner, so every rectangle below is in virtual units of
            // sw × sh.
            GUIUtility.ScaleAroundPivot(new Vector2(sfactor, sfactor), Vector2.zero);

            if (won)
            {
                GUI.color = Color.magenta;
                GUI.DrawTexture(new Rect(0, 0, sw, sh), QuickIMGUI.texWhite);

                // The congratulation text is hidden while the ESC quit prompt is showing.
                if (exitTimer < Time.time)
                {
                    GUI.color = Color.black;
                    infoStyle.alignment = TextAnchor.MiddleCenter;
                    GUI.Label(new Rect(sw * 0.5f - 300, sh * 0.5f - 300, 600, 600), "CONGRATULATIONS!\nYou (somehow) escaped the alien planet!\n\nPress ESC to exit", infoStyle);
                }

                GUI.color = Color.white;
            }
            else if (dead)
            {
                // deadTimer rises from 0 to 1 over five seconds in Update, fading the screen and
                // the text in together.
                GUI.color = Color.black.WithAlpha(deadTimer);
                GUI.DrawTexture(new Rect(0, 0, sw, sh), QuickIMGUI.texWhite);

                if (exitTimer < Time.time)
                {
                    GUI.color = Color.white.WithAlpha(deadTimer);
                    infoStyle.alignment = TextAnchor.MiddleCenter;
                    GUI.Label(new Rect(sw * 0.5f - 300, sh * 0.5f - 300, 600, 600), "YOU ARE DEAD\n\nPress ESC to exit", infoStyle);
                }

                GUI.color = Color.white;
            }
            else if (showInventory)
            {
                GUI.color = Color.blue.WithAlpha(0.65f);
                GUI.DrawTexture(new Rect(0, 0, sw, sh), QuickIMGUI.texWhite);
                GUI.color = Color.white;

                player.DrawInventory(sw, sh);
            }
            else if (showSkills)
            {
                GUI.color = Color.magenta.WithAlpha(0.65f);
                GUI.DrawTexture(new Rect(0, 0, sw, sh), QuickIMGUI.texWhite);
                GUI.color = Color.white;

                player.DrawSkills(sw, sh, infoStyle);
            }
            else
            {
                infoStyle.alignment = TextAnchor.LowerRight;
                LabelWithShadow(new Rect(sw - 600 - 20, sh - 600 - 20, 600, 600), infoText, infoStyle);
                // Places the Wait button just left of the Skills button, at x = sw - 710.
                btnWaitRect = new Rect(sw - 200 - 290 - 20 - 200, 20, 180, 65);
                if (GUI.Button(btnWaitRect, "Wait"))
                {
                    Player.Wait();
                }
            }

            if (!dead)
            {
                LabelWithShadow(new Rect(30, 15, 400, 100), Player.GetHealthText(), "label");

                btnInventoryRect = new Rect(sw - 290, 20, 270, 65);
                // Opening one panel closes the other, so at most one is visible.
                if (GUI.Button(btnInventoryRect, (!showInventory ? "Inventory" : "Close")))
                {
                    showInventory = !showInventory;
                    if (showInventory)
                        showSkills = false;
                }

                btnSkillsRect = new Rect(sw - 290 - 220, 20, 200, 65);
                if (GUI.Button(btnSkillsRect, (!showSkills ? "Skills" : "Close")))
                {
                    showSkills = !showSkills;
                    if (showSkills)
                        showInventory = false;
                }

                infoStyle.alignment = TextAnchor.UpperRight;
                // enemyExitCount counts down with each RemoveEnemy and can drop below zero. Any
                // value of 0 or less switches the mission to finding the portal. A count of 1
                // drops the plural "s".
                LabelWithShadow(new Rect(0, btnInventoryRect.yMax + 15, sw - 15, 100), "Mission: " + (enemyExitCount <= 0 ? "Find the portal!" : $"Kill at least {enemyExitCount} alien{(enemyExitCount == 1 ? string.Empty : "s")}!"), infoStyle);
            }

            // Joins the live console entries oldest first, each wrapped in a rich-text color tag.
            string conText = string.Empty;
            for (int i = 0; i < consoleTexts.Count; i++)
            {
                if (i != 0)
                    conText += "\n";
                conText += $"<color={consoleTexts[i].color}>{consoleTexts[i].message}</color>";
            }

            infoStyle.alignment = TextAnchor.LowerLeft;
            LabelWithShadow(new Rect(15, sh - 600 - 20, 1200, 600), conText, infoStyle);

            // Drawn last (except the crosshair) so the quit prompt overlays every other screen
            // during the one-second ESC window.
            if (exitTimer > Time.time)
            {
                GUI.color = Color.black.WithAlpha(0.6f);
                GUI.DrawTexture(new Rect(0, 0, sw, sh), QuickIMGUI.texWhite);
                GUI.color = Color.white;

                infoStyle.alignment = TextAnchor.MiddleCenter;
                GUI.Label(new Rect(sw * 0.5f - 300, sh * 0.5f - 300, 600, 600), "Press ESC again to quit", infoStyle);
            }

            Vector3 crossPos = Input.mousePosition;
            // Converts the mouse position to virtual GUI units and flips y, because Input counts
            // from the bottom while GUI counts from the top.
            GUI.DrawTexture(new Rect(crossPos.x / sfactor - curCrosshairOffset.x, sh - Input.mousePosition.y / sfactor - curCrosshairOffset.y, 64, 64), curCrosshair);
        }

        /// <summary>
        /// Draws the text four times in black, offset 3 units toward each diagonal corner, then
        /// once on top in the caller's color.
        /// </summary>
        static void LabelWithShadow(Rect rect, string text, GUIStyle style)
        {
            var oldColor = GUI.color;
            var r = rect;
            // A non-greedy match removes every <...> tag, so color tags cannot override the black
            // shadow. The top label keeps the tags.
            var t = !string.IsNullOrEmpty(text) ? Regex.Replace(text, "<.*?>", string.Empty) : string.Empty;
            GUI.color = Color.black;

            r.x -= 3;
            r.y -= 3;
            GUI.Label(r, t, style);

            r.x += 6;
            GUI.Label(r, t, style);

            r.y += 6;
            GUI.Label(r, t, style);

            r.x -= 6;
            GUI.Label(r, t, style);

            GUI.color = oldColor;
            GUI.Label(rect, text, style);
        }

        //For the GUI crosshair
        public void SetCrosshair(int index)
        {
            // Over a button or panel the crosshair is forced to index 0. Only index 1 is shifted
            // by 32 so that its 64-unit texture is centred on the mouse.
            if (overGUI)
                index = 0;
            curCrosshair = crosshairs[index];
            if (index == 1)
                curCrosshairOffset = new Vector2(32, 32);
            else
                curCrosshairOffset = new Vector2(0, 0);

            // The system cursor is hidden because OnGUI draws the crosshair itself.
            Cursor.visible = false;
        }

        private void Update()
        {
            // The first ESC opens a one-second window, and a second press inside it loads the
            // "menu" scene.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (exitTimer < Time.time)
                {
                    exitTimer = Time.time + 1f;
                }
                else
                {
                    SceneManager.LoadScene("menu");
                }
            }

            overGUI = false;

            // Iterates backwards so that RemoveAt does not skip the following entry.
            for (int i = consoleTexts.Count - 1; i >= 0; i--)
            {
                if (Time.time > consoleTexts[i].endTime)
                {
                    consoleTexts.RemoveAt(i);
                }
            }

            // When dead, the GUI always counts as hovered and only the fade advances.
            if (dead)
            {
                overGUI = true;
                deadTimer = Mathf.Clamp01(deadTimer + (Time.deltaTime * 0.2f));
                return;
            }

            if (showInventory || showSkills)
            {
                overGUI = true;
                return;
            }

            //over shooting
            Vector2 mPos = Input.mousePosition;
            // Uses the sfactor and sh from the last OnGUI, so the mouse and the button rectangles
            // share the same coordinate space.
            mPos = new Vector2(mPos.x / sfactor, sh - (Input.mousePosition.y / sfactor));
            overGUI = btnWaitRect.Contains(mPos) || btnInventoryRect.Contains(mPos) || btnSkillsRect.Contains(mPos);
        }

        /// <summary>
        /// While stepping is true, CanSwitchLevel returns false. The particles play for the length
        /// of the step and are paused again in the delayed callback.
        /// </summary>
        public void Step(float time)
        {
            stepping = true;

            for (int i = particleEffects.Count - 1; i >= 0; i--)
            {
                var par = particleEffects[i];

                // Destroyed Unity objects compare equal to null and are dropped from the list
                // here.
                if (par == null)
                {
                    particleEffects.RemoveAt(i);
                    continue;
                }

                par.Play();
            }

            for (int i = curBombs.Count - 1; i >= 0; i--)
            {
                var bomb = curBombs[i];

                // A bomb made with time 3 shows "3...", "2...", "1..." on the next three steps and
                // explodes on the fourth, when time drops to -1.
                bomb.time--;
                if (bomb.time < 0)
                {
                    // The explosion hits a 3×3 block of tiles on the bomb's own layer (y offset
                    // 0).
                    Message("Boom!", Color.red, bomb.go.transform.position + (Vector3.up * 0.3f), 1f, 1f);

                    Console("A bomb exploded!", Color.red);

                    curBombs.RemoveAt(i);
                    Destroy(bomb.go);

                    explosionPrefab.GetComponent<Particler>().Instantiate(bomb.wp.worldPos);
                    for (int z = -1; z < 2; z++)
                    {
                        for (int x = -1; x < 2; x++)
                        {
                            Position3 t = bomb.wp.pos3 + new Position3(x, 0, z);
                            var tile = level.GetTile(t);

                            if (tile != null)
                            {
                                //Destroy wall, if any
                                if (tile.walls != null && tile.walls.Count > 0)
                                {
                                    // Only the first wall on a tile is shot, with 1000 damage.
                                    tile.walls[0].GetComponent<Shootable>().GetShot(1000, tile.walls[0].transform.position, Vector3.up);
                                }

                                if (tile.wp != null)
                                {
                                    //Enemies
                                    for (int j = tile.wp.curEnemies.Count - 1; j >= 0; j--)
                                    {
                                        if (tile.wp.curEnemies[j] == null)
                                            continue;
                                        tile.wp.curEnemies[j].GetShot(1000, tile.wp.curEnemies[j].transform.position, Vector3.up);
                                    }

                                    for (int j = tile.wp.nextEnemies.Count - 1; j >= 0; j--)
                                    {
                                        if (tile.wp.nextEnemies[j] == null)
                                            continue;
                                        tile.wp.nextEnemies[j].GetShot(1000, tile.wp.nextEnemies[j].transform.position, Vector3.up);
                                    }

                                    // The player is damaged only when standing on one of the nine
                                    // waypoints.
                                    if (player.waypoint == tile.wp)
                                    {
                                        player.Damage(1000, tile.wp.worldPos, null);
                                    }
                                }

                            }

                            //Destroy items, if any
                            Collider[] col = Physics.OverlapBox(bomb.wp.worldPos, Vector3.one * tileSize * 1.5f, Quaternion.identity, LayerMask.GetMask("Item"), QueryTriggerInteraction.Ignore);
                            foreach (var hit in col)
                            {
                                if (hit.GetComponent<Item>() != null)
                                    Destroy(hit.gameObject);
                            }
                        }
                    }
                }
                else
                {
                    // After the decrement, time + 1 is the count shown. A new 3-turn bomb shows
                    // "3...", and the fourth step is the "Boom!" branch.
                    Message(bomb.time + 1 + "...", Color.white, bomb.go.transform.position + (Vector3.up * 0.3f), 1f, 1f);

                    Console("A bomb ticked.", Color.white);
                }
            }

            for (int i = enemies.Count - 1; i >= 0; i--)
            {
                // Enemies move only after bombs have resolved in the same step.
                enemies[i].Step(time);
            }

            // After the step's duration, the stepping flag clears and the effects freeze until the
            // next Step.
            Timing.CallDelayed(time, () => {
                stepping = false;

                for (int i = particleEffects.Count - 1; i >= 0; i--)
                {
                    var par = particleEffects[i];

                    if(par == null)
                    {
                        particleEffects.RemoveAt(i);
                        continue;
                    }

                    par.Pause();
                }
            });
        }

        public bool CanSwitchLevel()
        {
            // Leaving a level requires that no step is in progress, that a player exists and that
            // the kill quota is met.
            return !stepping && player != null && enemyExitCount <= 0;
        }

        public void GenerateEnemy(List<Level.Tile> fromTiles)
        {
            Level.Tile from = null;
            int tries = 0;
            // Tiles with a height above 0 are rejected. After about fifty failed draws the spawn
            // is silently dropped.
            while (from == null || from.height > 0)
            {
                from = fromTiles != null ? fromTiles.GetRandomElement<Level.Tile>() : level.GetRandomFreeTile(0, 0);
                if(tries++ > 50)
                {
                    return;
                }
            }

            if (from == null)
            {
                return;
            }

            // The prefab is picked by the dungeon's normalized weights. The Enemy component may
            // sit on a child object.
            GameObject go = Instantiate(enemyPrefabs[Probabilities.GetRandomIndex(enemyProbabilities)]);
            go.transform.SetParent(enemyParent);
            Enemy e = go.GetComponentInChildren<Enemy>();
            e.SetTile(from);
            enemies.Add(e);

            CreateShadow(go.transform, 1.2f);
        }

        public void RemoveEnemy(Enemy e)
        {
            if (e == null)
                return;

            // Detaches the enemy from its tile before it leaves the list.
            e.SetTile(null);
            enemies.Remove(e);

            // Each non-null removal counts as one kill toward the exit quota.
            enemyExitCount--;
        }

        public Item GenerateItem(Vector3 pos, int index = -1)
        {
            // A negative index picks a prefab by weight. Otherwise that exact prefab index is
            // used.
            Item i = Instantiate(itemPrefabs[index < 0 ? Probabilities.GetRandomIndex(itemProbabilities) : index]);
            // Random horizontal direction scaled to 0.6 units, plus a lift of up to 0.02 units, so
            // items on one tile land in scattered spots.
            Vector3 offset = new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)).normalized * tileSize * 0.3f + Vector3.up * Random.value * 0.02f;
            i.transform.position = pos + offset;
            i.transform.Rotate(0, Random.value * 360f, 0, Space.Self);

            i.transform.SetParent(itemParent);

            CreateShadow(i.transform, 0.8f);

            return i;
        }

        public Item GenerateItem(List<Level.Tile> fromTiles, int index = -1)
        {
            Level.Tile from = null;
            int tries = 0;
            // Same tile search as GenerateEnemy, but returns null when no flat tile is found.
            while(from == null || from.height > 0)
            {
                from = fromTiles != null ? fromTiles.GetRandomElement<Level.Tile>() : level.GetRandomFreeTile(0, 0);
                if (tries++ > 50)
                {
                    return null;
                }
            }

            return GenerateItem(from.worldPos, index);
        }

        private void GeneratePlayer(Level.Tile start)
        {
            player.transform.position = start.worldPos;
            // The player object itself is reused across levels; only its position and waypoint
            // change here.
            player.waypoint = start.wp;

            RaycastHit hit = new RaycastHit();
            int dir = -1;
            float maxDis = 0f;
            // Sphere-casts along the four level directions from one unit above the player,
            // ignoring the Player and Circle layers. The player faces the direction with the
            // longest hit distance. If none is positive, dir stays -1 and the turn is -90 degrees.
            for (int i = 0; i < 4; i++)
            {
                hit.distance = 100000f;
                Physics.SphereCast(new Ray(player.transform.position + Vector3.up, Level.dirsVec3[i]), 0.2f, out hit, 10000f, ~LayerMask.GetMask("Player", "Circle"), QueryTriggerInteraction.Ignore);
                if (maxDis < hit.distance)
                {
                    dir = i;
                    maxDis = hit.distance;
                }
            }

            player.Rotate(0, dir * 90f);

            // The shadow follows the player's transform, so creating it on the first dungeon is
            // enough for every later level.
            if (dungeon == 0)
                CreateShadow(player.transform, 1.5f);

            particleEffects.Clear();
            // Of the player's three effects, only the one matching the level type is enabled and
            // tracked. It starts paused so that it only runs during Step.
            for (int i = 0; i < 3; i++)
            {
                var par = player.Particles[i];

                if (par == null)
                    continue;

                if (i != Level.curLevelType)
                {
                    par.gameObject.SetActive(false);
                }
                else
                {
                    par.gameObject.SetActive(true);
                    particleEffects.Add(par);
                    par.Pause();
                }
            }

            player.SetFog(fogStartDists[Level.curLevelType], fogEndDists[Level.curLevelType], fogColors[Level.curLevelType]);
            RenderSettings.ambientLight = ambientColors[Level.curLevelType];
        }

        private bool portalCreated;

        void GeneratePortal(Level.Tile start)
        {
            // Only one portal per level. CreateLevel resets the flag.
            if (portalCreated)
                return;
            
            // A null tile falls back to a random free tile.
            start = start != null ? start : level.GetRandomFreeTile(5, 5);

            var go = Instantiate(portalPrefab);

            go.transform.position = start.wp.worldPos;
            go.transform.SetParent(level.parent);

            var p = go.GetComponent<Portal>();
            p.tile = start;

            portalCreated = true;
        }

        private void RemoveAllEnemies()
        {
            // Destroying the parent also destroys every enemy object under it.
            Destroy(enemyParent.gameObject);
            enemies.Clear();
        }

        void RemoveAllItemsInWorld()
        {
            if (itemParent == null)
                return;

            var items = itemParent.GetComponentsInChildren<Item>();
            foreach (var item in items)
            {
                // Items that are inactive, disabled or already destroyed are left alone.
                if (item == null || !item.gameObject.activeSelf || !item.enabled)
                    continue;
                Destroy(item.gameObject);
            }
        }

        public void PutBackItem(GameObject item, Waypoint<Position3> wp)
        {
            if (item == null || wp == null)
                return;
            
            // Uses the same scatter as GenerateItem, and also resets the scale before showing the
            // item again.
            Vector3 offset = new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)).normalized * tileSize * 0.3f + Vector3.up * Random.value * 0.02f;

            item.transform.position = wp.worldPos + offset;
            item.transform.Rotate(0, Random.value * 360f, 0, Space.Self);
            item.transform.localScale = Vector3.one;

            item.SetActive(true);
        }

        public void Console(string msg, Color color, float time = 8f)
        {
            consoleTexts.Add(new ConsoleText(time, msg, color));

            // Only the five newest lines are kept. Update also removes each line once its endTime
            // has passed.
            while (consoleTexts.Count > 5)
                consoleTexts.RemoveAt(0);
        }

        public void Message(string msg, Color color, Vector3 pos, float size = 1f, float speed = 1f)
        {
            // The last argument alternates between 15 and -15 on successive calls.
            msgPrefab.CreateNew(msg, 1f, pos, color, size, 1.5f * speed, !msgAlternate ? 15f : -15f);
            msgAlternate = !msgAlternate;
        }

        /// <summary>
        /// enemyExitCount holds the kills still needed before the level can be left.
        /// </summary>
        private int enemyMaxCount, enemyExitCount;

        public void BloodOverlay()
        {
            float factor = 1f;
            // The closure reads factor by reference, so the tween's updates fade the red overlay
            // from opaque to clear over 0.3 seconds.
            System.Action gui = () =>
            {
                GUI.color = new Color(1, 0, 0, factor);

                GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), QuickIMGUI.texWhite);

                GUI.color = Color.white;
            };

            QuickIMGUI.Add(gui);
            LeanTween.value(1f, 0f, 0.3f).setOnUpdate((float f) => { factor = f; }).setOnComplete(() =>
            {
                // The overlay removes itself from QuickIMGUI once the tween finishes.
                QuickIMGUI.Remove(gui);
            });
        }

        public void MakeBomb(Waypoint<Position3> wp, GameObject go, int time = 3)
        {
            // Bombs without a visible object are ignored. The default of 3 gives three countdown
            // steps before the explosion.
            if (go == null)
                return;

            curBombs.Add(new Bomb(wp, go, time));
        }

        public void CreateShadow(Transform follow, float size = 1f)
        {
            // The shadow is not parented. FollowShadow tracks the target through its follow field.
            var instance = Instantiate(shadowPrefab);
            var s = instance.GetComponent<FollowShadow>();

            s.SetSize(size);
            s.follow = follow;
        }
    }
}
