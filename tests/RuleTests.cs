/*
 * Checks the rules the game's jobs rest on, one at a time: template parsing, waypoint capacity,
 * pathfinding limits, weighted picks, info text by estimate level, skills, item effects, movement
 * blocking, bombs, the portal's kill quota, the escape timer and music. Most tests start a game
 * through TestGame. They then read and write fields by name to force a state, call the method
 * under test directly, and check return values, fields or the screen. Use and LastLine read item
 * results through the inventory and Main's message list.
 */
using System.Collections.Generic;
using System.Linq;
using BraraVan.Base;
using BraraVan.Base.Helpers;
using BraraVan.Base.Helpers.Randomness;
using BraraVan.Host;
using UnityEngine;
using Xunit;
using static BraraVan.Host.Scenes;
using static BraraVan.Tests.TestGame;

namespace BraraVan.Tests
{
    /// <summary>The rules the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void TemplatesParseIntoCellsAndSideMasks()
        {
            Start();
            // One text asset replaces the level's inner data. A header gives the name, then
            // probability, enemies min and max, and items min and max. For open, the blank line
            // and the ten-cell row still join its cells in order, 5 + 5 + 10 + 5 = 25, and the
            // next header line starts small.
            Set(TheLevel, "dataInner", new[] { new TextAsset("open  5 1 2 0 1\n1..2.\n.....\n\n..........\n3...4\n\nsmall 15 0 0 0 0\n.........................") });
            TheLevel.Prepare(0);
            var parts = Get<List<Level.TemplatePart>>(TheLevel, "templatePartsInner");
            Assert.Equal(2, parts.Count);
            var t = parts[0];
            Assert.Equal(new[] { 5, 1, 2, 0, 1 }, new[] { t.probability, t.enemiesMin, t.enemiesMax, t.itemsMin, t.itemsMax });
            Assert.Equal("1..2." + new string('.', 15) + "3...4", new string(t.data));
            // Side masks run top, right column from the top, bottom, left, with bit i set where
            // cell i is a dot. The top row 1..2. has dots at 1, 2 and 4, so 2 + 4 + 16 = 22, and
            // the right column ....4 gives 15. Each mirrored mask is the same side with its five
            // bits reversed, so 22 (10110) becomes 13 (01101) and 15 becomes 30.
            Assert.Equal(new short[] { 22, 15, 14, 14 }, t.sideBitmasks);
            Assert.Equal(new short[] { 13, 30, 14, 14 }, t.sideBitmasksMirrored);
            // Probabilities 5 and 15 are divided by their sum of 20, giving 0.25 and 0.75.
            Assert.Equal(new[] { 0.25f, 0.75f }, Get<float[]>(TheLevel, "partProbabilities"));
        }

        /// <summary>
        /// Unlike Spawn, this only instantiates the prefab; the enemy is not added to Main's enemy
        /// list or set on a tile.
        /// </summary>
        static Enemy NewEnemy(int kind) => Object.Instantiate(Get<GameObject[]>(TheMain, "enemyPrefabs")[kind]).GetComponent<Enemy>();

        /// <summary>
        /// The sums trace the crawler as 2 units and the spitter as 1. With 3 of 4 reserved by
        /// SetNext, the brute is refused. Add moves the crawler's 2 into curSize while the total
        /// with reservations stays 3. Remove drops the spitter's 1, and once the crawler is removed
        /// the empty waypoint takes the brute.
        /// </summary>
        [Fact]
        public void WaypointTakesFourSizeUnits()
        {
            Start();
            Enemy crawler = NewEnemy(0), spitter = NewEnemy(1), brute = NewEnemy(2);
            var wp = new Waypoint<Position3>(Position3.zero, Vector3.zero);
            Assert.True(wp.SetNext(crawler));
            Assert.True(wp.SetNext(spitter));
            Assert.False(wp.SetNext(brute));
            wp.Add(crawler);
            Assert.Equal(2, wp.curSize);
            Assert.Equal(3, wp.NextAndCurSize());
            wp.Remove(spitter);
            Assert.Equal(2, wp.NextAndCurSize());
            wp.Remove(crawler);
            Assert.Equal(0, wp.curSize);
            Assert.True(wp.SetNext(brute));
        }

        [Fact]
        public void PathfindingFindsShortestPathsWithinLimits()
        {
            // Waypoints 0 to 3 are linked both ways and 4 is left alone. A path lists both ends,
            // so 0 to 3 has four entries. The fourth argument limits steps: 0 to 3 needs 3, so a
            // limit of 2 fails.
            var wps = Enumerable.Range(0, 5).Select(i => new Waypoint<Position3>(new Position3(i, 0, 0), Vector3.zero)).ToArray();
            for (int i = 0; i < 3; i++)
            {
                wps[i].neighbours.Add(wps[i + 1]);
                wps[i + 1].neighbours.Add(wps[i]);
            }
            Assert.True(Pathfinding.Find(wps[0], wps[3], out var path));
            Assert.Equal(wps.Take(4), path);
            Assert.True(Pathfinding.Find(wps[0], wps[0], out path));
            Assert.Single(path);
            Assert.False(Pathfinding.Find(wps[0], wps[4], out path));
            Assert.False(Pathfinding.Find(wps[0], wps[3], out path, 2));
            Assert.True(Pathfinding.Find(wps[0], wps[3], out path, 3));

            // The fifth argument is the mover's size against four units per waypoint. Through
            // waypoint 1 at 3, size 2 makes 5 and is blocked, while size 1 makes 4 and passes. The
            // goal is not checked: waypoint 3 at 4 still takes size 1, and waypoint 1 is reached
            // with size 2.
            wps[1].curSize = 3;
            wps[3].curSize = 4;
            Assert.False(Pathfinding.Find(wps[0], wps[3], out path, 100, 2));
            Assert.True(Pathfinding.Find(wps[0], wps[3], out path, 100, 1));
            Assert.True(Pathfinding.Find(wps[0], wps[1], out path, 100, 2));
        }

        [Fact]
        public void ProbabilitiesNormalizeAndPickByShare()
        {
            // Weights 1, 0 and 3 are divided by their sum of 4. With the seed fixed, 4000 picks
            // never take the zero share and take index 0 near 0.25 x 4000 = 1000 times.
            Assert.Equal(new[] { 0.25f, 0f, 0.75f }, Probabilities.Normalize(new[] { 1f, 0f, 3f }));
            UnityEngine.Random.InitState(7);
            var picks = Enumerable.Range(0, 4000).Select(_ => Probabilities.GetRandomIndex(new[] { 0.25f, 0f, 0.75f })).ToList();
            Assert.DoesNotContain(1, picks);
            Assert.InRange(picks.Count(p => p == 0), 900, 1100);
        }

        /// <summary>
        /// Estimate levels 0 to 3 give finer text: words for the chance, then words for condition,
        /// then percentage bands, then exact values. With both aim skills at 0 and minDistance 2,
        /// the adjacent crawler reads a certain hit, shown as a plain 100% at level 2.
        /// </summary>
        [Fact]
        public void InfoTextGetsFinerWithTheEstimateSkill()
        {
            Start();
            ClearEnemies();
            ThePlayer.skillAccuracy = 0;
            ThePlayer.skillDistance = 0;
            var e = Spawn(0, Tile(Level.dirsPos3[FreeDirection()]));
            var w = ThePlayer.curWeapon;
            Set(w, "minDistance", 2f);
            Assert.Equal("hit chance: very likely", w.GetInfo(0, e, default));
            Assert.Equal("hit chance: very likely\ncondition: very good", w.GetInfo(1, e, default));
            Assert.Equal("hit chance: 100%\ncondition: 100%", w.GetInfo(2, e, default));

            // Between the distances the curve gives about 0.55; one hit leaves half the health.
            Set(w, "minDistance", 0f);
            Set(w, "maxDistance", 2f);
            // One point of damage takes the crawler to 1 of 2 and adds the detection line. Level 2
            // shows the 40% - 60% band for both the 0.55 chance and the 0.5 condition.
            e.GetShot(1, e.GetPos(), Vector3.up);
            Assert.Equal("hit chance: not sure", w.GetInfo(0, e, default));
            Assert.Equal("hit chance: so-so\ncondition: normal\nDETECTED YOU", w.GetInfo(1, e, default));
            Assert.Equal("hit chance: 40% - 60%\ncondition: 40% - 60%\nDETECTED YOU", w.GetInfo(2, e, default));
            Assert.Matches("^hit chance: 5\\d%\ncondition: 1/2 \\(5\\d%\\)\nDETECTED YOU$", w.GetInfo(3, e, default));

            // With maxDistance 0.5 the crawler is out of range and reads 0% at level 2.
            Set(w, "maxDistance", 0.5f);
            Assert.Equal("hit chance: very unlikely", w.GetInfo(0, e, default));
            Assert.StartsWith("hit chance: 0%", w.GetInfo(2, e, default));
            // Out of range, the accuracy skill alone gives 0.24.
            ThePlayer.skillAccuracy = 3;
            Assert.StartsWith("hit chance: unlikely\n", w.GetInfo(1, e, default));

            // An item four units away is named only as an item, even at estimate level 3.
            var far = TheMain.GenerateItem(ThePlayer.transform.position + Vector3.right * 4f, 0);
            Assert.Equal("You see an item.", far.GetInfo(3, ThePlayer.transform.position));
        }

        [Fact]
        public void SkillsCapAtThreeWithTheirEffects()
        {
            Start();
            // Both skills start at 0. Asking for 5 carry points grants the cap of 3, and each adds
            // 3 slots, so slots + 9. At the cap the grant is 0 and the syringe message is logged.
            // Each max-health point adds 2 to maxHealth and 1 to health, so 2 points give +4 and
            // +2. Health is not a skill, so it grants 0.
            ThePlayer.skillCarry = 0;
            ThePlayer.skillHealthMax = 0;
            int slots = Get<int>(ThePlayer, "inventoryMaxSize"), maxHealth = Get<int>(ThePlayer, "maxHealth"), health = Health;
            Assert.Equal(3, ThePlayer.AddSkill(Item.Category.SkillCarry, 5));
            Assert.Equal(slots + 9, Get<int>(ThePlayer, "inventoryMaxSize"));
            Assert.Equal(0, ThePlayer.AddSkill(Item.Category.SkillCarry));
            Assert.Equal("The syringe had no effect.", LastLine());
            Assert.Equal(2, ThePlayer.AddSkill(Item.Category.SkillHealthMax, 2));
            Assert.Equal(maxHealth + 4, Get<int>(ThePlayer, "maxHealth"));
            Assert.Equal(health + 2, Health);
            Assert.Equal(0, ThePlayer.AddSkill(Item.Category.Health));
        }

        static string LastLine() => Get<List<ConsoleText>>(TheMain, "consoleTexts").Last().message;

        /// <summary>
        /// Uses the item at its place in the inventory list, then runs 0.1 seconds of frames so the
        /// screen carries the result.
        /// </summary>
        static string Use(Item item)
        {
            var inventory = Get<List<Item>>(ThePlayer, "inventory");
            item.UseFromInventory(inventory.IndexOf(item));
            return Play("sleep 0.1");
        }

        [Fact]
        public void HealingAndSyringesAreUsedUp()
        {
            Start();
            Set(ThePlayer, "health", Get<int>(ThePlayer, "maxHealth"));
            Assert.Contains("The item had no effect.", Use(GiveItem(0)));

            // The estimate syringe, item kind 7, raises the skill from 0 to 1 and is destroyed
            // once used.
            ThePlayer.skillEstimate = 0;
            var syringe = GiveItem(7);
            Assert.Contains("Increased estimate skill!", Use(syringe));
            Assert.Equal(1, ThePlayer.skillEstimate);
            Assert.True(syringe == null);
        }

        [Fact]
        public void WeaponsEquipAndSwapBack()
        {
            Start();
            var pistol = ThePlayer.curWeapon;
            // Equipping the laser gun, item kind 6, deactivates the pistol's object. Using the
            // last inventory entry swaps the pistol back, and using the same laser-gun item again
            // restores the same weapon object with 5 of 10 rounds.
            var laserGun = GiveItem(6);
            Assert.Contains("You equipped a laser gun.", Use(laserGun));
            var laser = ThePlayer.curWeapon;
            Assert.Equal(1, laser.Index);
            Assert.False(pistol.gameObject.activeSelf);
            Use(Get<List<Item>>(ThePlayer, "inventory").Last());
            Assert.Same(pistol, ThePlayer.curWeapon);
            Use(laserGun);
            Assert.Same(laser, ThePlayer.curWeapon);
            Assert.Contains("[A LASER GUN (5/10)]", Play("tab"));
        }

        [Fact]
        public void AmmoReloadsOnlyTheRightWeapon()
        {
            Start();
            var bullets = GiveItem(4);
            // effectMax 6 is the stack of rounds. Against a full 20 nothing is used. At 18, two
            // rounds are loaded, leaving 6 - 2 = 4. At 0 the last 4 go in and the item is
            // destroyed. Item kind 5 fits another weapon and stays.
            Set(bullets, "effectMax", 6);
            Set(ThePlayer.curWeapon, "ammo", 20);
            Assert.Contains("Weapon already full!", Use(bullets));
            Set(ThePlayer.curWeapon, "ammo", 18);
            Assert.Contains("Reloaded weapon!", Use(bullets));
            Assert.Equal("Pistol bullets (4)", bullets.GetInventoryDesc());
            Set(ThePlayer.curWeapon, "ammo", 0);
            Use(bullets);
            Assert.True(bullets == null);

            var cells = GiveItem(5);
            Assert.Contains("Equip right weapon!", Use(cells));
            Assert.True(cells != null);
        }

        [Fact]
        public void FruitsHaveEachOutcome()
        {
            Start();
            var sweet = new HashSet<string>();
            var odd = new HashSet<string>();
            string[] sweetOutcomes = { "The fruit was tasty.", "You were healed", "Increased" }, oddOutcomes = { "The fruit was poison!", "The fruit was ammo!", "The fruit is a bomb!", "The fruit was tasty." };
            // Feeds both fruits for up to 300 rounds until every outcome is seen. The sweet fruit,
            // kind 1, is matched by message prefix, and the odd fruit, kind 2, is matched exactly.
            for (int i = 0; i < 300 && (sweet.Count < 3 || odd.Count < 4); i++)
            {
                // Health 5 and zero skills each round keep healing and skill gains possible, so
                // full health or capped skills cannot hide those outcomes.
                Set(ThePlayer, "health", 5);
                ThePlayer.skillAccuracy = ThePlayer.skillCarry = ThePlayer.skillEstimate = ThePlayer.skillHealthMax = 0;
                Use(GiveItem(1));
                sweet.UnionWith(sweetOutcomes.Where(o => LastLine().StartsWith(o)));
                Use(GiveItem(2));
                odd.UnionWith(oddOutcomes.Where(o => LastLine() == o));
                // Empties Main's list of current bombs so a bomb from an odd fruit is not carried
                // into later rounds.
                Get<List<Bomb>>(TheMain, "curBombs").Clear();
            }
            Assert.Equal(3, sweet.Count);
            Assert.Equal(4, odd.Count);
        }

        [Fact]
        public void MovesAreBlockedByWallsEnemiesAndWeight()
        {
            Start();
            ClearEnemies();
            // Three blockers in turn leave the player on the same waypoint: a neighbouring tile
            // with no waypoint, a kind-3 enemy on the free tile, and an inventory filled one past
            // inventoryMaxSize.
            int wall = Enumerable.Range(0, 4).First(i => Tile(Level.dirsPos3[i]).wp == null);
            var at = ThePlayer.waypoint;
            ThePlayer.Move(Level.dirsVec3[wall]);
            Play("sleep 0.1");
            Assert.Same(at, ThePlayer.waypoint);

            int free = FreeDirection();
            var e = Spawn(3, Tile(Level.dirsPos3[free]));
            ThePlayer.Move(Level.dirsVec3[free]);
            Play("sleep 0.1");
            Assert.Same(at, ThePlayer.waypoint);
            // Kills the blocking enemy and lets half a second of frames run its removal before the
            // weight check toward the same tile.
            e.GetShot(1000, e.transform.position, Vector3.up);
            Play("sleep 0.5");

            while (Get<List<Item>>(ThePlayer, "inventory").Count <= Get<int>(ThePlayer, "inventoryMaxSize"))
                GiveItem(0);
            ThePlayer.Move(Level.dirsVec3[free]);
            Assert.Contains("Can't move, too heavy!", Play("sleep 0.1"));
            Assert.Same(at, ThePlayer.waypoint);
        }

        [Fact]
        public void AnOuterWallShotDownIsWalledOffAgain()
        {
            Start();
            // Picks a height-1 tile whose wall name starts with Crystal and which has at least one
            // side with no tile. Shooting it down gives it a waypoint, creates tiles on all four
            // sides and links at least one neighbour.
            var outer = Get<Dictionary<Position3, Level.Tile>>(TheLevel, "allTilesByPos").Values
                .First(t => t.height == 1 && t.walls[0].name.StartsWith("Crystal") && Level.dirsPos3.Any(d => TheLevel.GetTile(t.pos3 + d) == null));
            outer.walls[0].GetComponent<Shootable>().GetShot(1000, outer.worldPos, Vector3.up);
            Assert.NotNull(outer.wp);
            foreach (var d in Level.dirsPos3)
                Assert.NotNull(TheLevel.GetTile(outer.pos3 + d));
            Assert.Contains(outer.wp.neighbours, n => n != null);
        }

        [Fact]
        public void BombHitsTheThreeByThreeTilesAroundIt()
        {
            Start();
            ClearEnemies();
            var center = ThePlayer.waypoint;
            int dir = FreeDirection();
            var near = Spawn(0, Tile(Level.dirsPos3[dir]));
            var ring = Get<Dictionary<Position3, Level.Tile>>(TheLevel, "allTilesByPos").Values
                .First(t => t.wp != null && System.Math.Max(System.Math.Abs(t.pos3.x - center.pos3.x), System.Math.Abs(t.pos3.z - center.pos3.z)) == 2);
            var far = Spawn(0, ring);
            var item = TheMain.GenerateItem(TheLevel.GetTile(center.pos3 + Level.dirsPos3[dir]).worldPos, 0);
            // The bomb made with 0 as its last argument goes off on the next wait. The crawler and
            // the item next to the player are destroyed, and the player on the bomb's tile dies.
            // The crawler two tiles away on x or z, just past the 3 by 3 square, survives.
            TheMain.MakeBomb(center, new GameObject("bomb"), 0);
            var s = Play("space");
            Assert.Contains("A bomb exploded!", s);
            Assert.True(near == null);
            Assert.True(far != null);
            Assert.True(item == null);
            Assert.True(TheMain.dead);
        }

        [Fact]
        public void ThePortalOpensAfterTheShareOfKills()
        {
            Start();
            int max = Get<int>(TheMain, "enemyMaxCount");
            // The kills needed are 30% of enemyMaxCount rounded up: for example, 10 enemies need
            // 3, and 7 need ceil(2.1) = 3. At 1 the mission drops the plural. At 0 the level can
            // be switched, but not while stepping is set.
            Assert.Equal(Mathf.CeilToInt(0.3f * max), Get<int>(TheMain, "enemyExitCount"));
            Set(TheMain, "enemyExitCount", 2);
            Assert.Contains("Mission: Kill at least 2 aliens!", Play("sleep 0.1"));
            TheMain.RemoveEnemy(Enemies[0]);
            Assert.Contains("Mission: Kill at least 1 alien!", Play("sleep 0.1"));
            Assert.False(TheMain.CanSwitchLevel());
            TheMain.RemoveEnemy(Enemies[1]);
            Assert.True(TheMain.CanSwitchLevel());
            TheMain.stepping = true;
            Assert.False(TheMain.CanSwitchLevel());
        }

        [Fact]
        public void TheSecondEscapeCountsWithinOneSecond()
        {
            Start();
            // After more than a second, the next esc only shows the prompt again and the game
            // scene stays.
            Play("esc", "sleep 1.2");
            Assert.Contains("Press ESC again to quit", Play("esc"));
            Assert.Equal("game", EngineHost.CurrentScene);
        }

        [Fact]
        public void AnAggressiveEnemyFollowsThePlayer()
        {
            Start();
            ClearEnemies();
            var tiles = Get<Dictionary<Position3, Level.Tile>>(TheLevel, "allTilesByPos").Values.Where(t => t.wp != null);
            // Picks a tile whose path to the player has four waypoints, three steps. The
            // zero-damage shot leaves the crawler unhurt, and after one wait its path to the
            // player has three entries, one step closer.
            var start = tiles.First(t => Pathfinding.Find(t.wp, ThePlayer.waypoint, out var p) && p.Length == 4);
            var e = Spawn(0, start);
            e.GetShot(0, e.transform.position, Vector3.up);
            Play("space");
            Assert.True(Pathfinding.Find(Get<Waypoint<Position3>>(e, "curWP"), ThePlayer.waypoint, out var path));
            Assert.Equal(3, path.Length);
        }

        [Fact]
        public void MusicFadesOverAndLivesOnAcrossScenes()
        {
            Start();
            var music = EngineHost.FindAll<Music>().Single();
            // At the start two audio sources play while the tracks fade. After 3.1 seconds only
            // the cave track is left, at 0.25 x 0.75 = 0.1875, matching the 75% music volume the
            // title menu starts at. Leaving to the menu keeps the same Music object, which ends on
            // the title track.
            Assert.Equal(2, music.GetComponentsInChildren<AudioSource>().Length);
            Play("sleep 3.1");
            var track = music.GetComponentsInChildren<AudioSource>().Single();
            Assert.Equal("cave", track.clip.name);
            Assert.Equal(0.25f * 0.75f, track.volume, 4);
            Play("esc", "esc", "sleep 3.1");
            Assert.Same(music, EngineHost.FindAll<Music>().Single());
            Assert.Equal("title", music.GetComponentsInChildren<AudioSource>().Single().clip.name);
        }
    }
}
