/*
 * Plays each feature of the game end to end through the host's Driver. A test starts the title
 * menu or a new game with a seed. It sends typed commands (click, hover, look, key names, sleep)
 * through TestGame.Play and checks the text screen that comes back, along with game state read
 * from fields by name. TestGame's helpers find screen coordinates for buttons and colliders, turn
 * the view, and place enemies or items next to the player. Every test but the last starts its own
 * game, and parallel test runs are turned off for the assembly.
 */
using System.Linq;
using System.Text.RegularExpressions;
using BraraVan.Base;
using BraraVan.Base.Helpers;
using BraraVan.Host;
using UnityEngine;
using Xunit;
using static BraraVan.Host.Scenes;
using static BraraVan.Tests.TestGame;

namespace BraraVan.Tests
{
    /// <summary>One test for each job of the game, played through the host.</summary>
    public class JobTests
    {
        /// <summary>
        /// Help &amp; Credits has three pages, and Continue on the third leaves them, since the
        /// volume button must be found next. Each volume click steps the music by 25 points, 75 to
        /// 100 to 125 to 150 to 175, and the click after 175% wraps it to 0%.
        /// </summary>
        [Fact]
        public void TitleMenuPagesVolumeAndExit()
        {
            Driver.Start(1);
            var s = Driver.Screen();
            s = Play("click " + At(s, "Help & Credits"));
            Assert.Contains("1/3", s);
            s = Play("click " + At(s, "Continue"));
            Assert.Contains("2/3", s);
            s = Play("click " + At(s, "Continue"));
            Assert.Contains("3/3", s);
            s = Play("click " + At(s, "Continue"));
            s = Play("click " + At(s, "Music volume: 75%"));
            Assert.Contains("[Music volume: 100%]", s);
            // Clicks the labels 100, 125, 150 and 175 in turn; At fails the test if a label is
            // missing, so every step is checked on the way.
            for (int volume = 100; volume < 200; volume += 25)
                s = Play("click " + At(s, "Music volume: " + volume + "%"));
            Assert.Contains("[Music volume: 0%]", s);
            Play("click " + At(s, "Exit"));
            Assert.True(EngineHost.QuitRequested);
        }

        /// <summary>
        /// With seed 1 the HUD shows 10 of 20 rounds and one item carried. The three starting skill
        /// points are spread over the five skills, and the player stands on a tile of height 0. The
        /// floor holds enemies, at least one active item and exactly one portal.
        /// </summary>
        [Fact]
        public void NewGameBuildsTheFloorAndTheHud()
        {
            var s = Start();
            Assert.Equal("game", EngineHost.CurrentScene);
            Assert.Contains("You crashed into a cave", s);
            Assert.Contains("AMMO: 10/20", s);
            Assert.Matches("ITEMS: 1/\\d+", s);
            Assert.Matches("Mission: Kill at least \\d+ aliens?!", s);
            Assert.Contains("@", s);
            Assert.Equal(3, ThePlayer.skillAccuracy + ThePlayer.skillCarry + ThePlayer.skillDistance + ThePlayer.skillEstimate + ThePlayer.skillHealthMax);
            Assert.Equal(0, TheLevel.GetTile(ThePlayer.waypoint.pos3).height);
            Assert.NotEmpty(Enemies);
            Assert.Contains(EngineHost.FindAll<Item>(), i => i.gameObject.activeSelf);
            Assert.Single(EngineHost.FindAll<Portal>());
        }

        [Fact]
        public void MoveWithKeysAndDirectionButtons()
        {
            Start();
            // The buttons take the click even while the view faces a wall.
            int wall = System.Array.FindIndex(Level.dirsPos3, d => Tile(d) != null && Tile(d).wp == null);
            Assert.True(wall >= 0);
            Face(wall);
            int dir = FreeDirection();
            var before = ThePlayer.waypoint.pos3;
            // The button names are indexed by the same direction as dirsPos3, so the test expects
            // Forward, Right, Back and Left to step north, east, south and west even with the view
            // turned toward the wall.
            Play("click " + At(Driver.Screen(), new[] { "Forward", "Right", "Back", "Left" }[dir]));
            Assert.Equal(before + Level.dirsPos3[dir], ThePlayer.waypoint.pos3);

            Face(0);
            dir = FreeDirection();
            before = ThePlayer.waypoint.pos3;
            Play(new[] { "w", "d", "s", "a" }[dir]);
            Assert.Equal(before + Level.dirsPos3[dir], ThePlayer.waypoint.pos3);
            // The transform must already sit at the new waypoint's world position, so the step has
            // finished by the time Play returns.
            Assert.Equal(ThePlayer.waypoint.worldPos, ThePlayer.transform.position);
        }

        /// <summary>
        /// Face treats one look unit as 5 degrees: look 18 0 turns 90 degrees, north to east.
        /// Vertically it sends (current pitch - target) / 5, so look 0 -6 takes the pitch from 0 to
        /// 30.
        /// </summary>
        [Fact]
        public void LookAroundWithTheRightButton()
        {
            Start();
            Face(0);
            Assert.Contains("Facing north", Driver.Screen());
            var s = Play("look 18 0", "look 0 -6");
            Assert.Contains("Facing east", s);
            Assert.Equal(30f, Get<float>(ThePlayer, "camPitch"), 3);
        }

        /// <summary>
        /// Space and the Wait button each pass a turn and log their own line, so the message shows
        /// twice and the waypoint is unchanged.
        /// </summary>
        [Fact]
        public void WaitWithSpaceOrTheButton()
        {
            Start();
            var before = ThePlayer.waypoint.pos3;
            var s = Play("space");
            s = Play("click " + At(s, "Wait"));
            Assert.Equal(2, Regex.Matches(s, "You wait\\.").Count);
            Assert.Equal(before, ThePlayer.waypoint.pos3);
        }

        /// <summary>
        /// Estimate skill 3 gives exact figures: an adjacent crawler at full health reads 100% to
        /// hit and condition 2/2.
        /// </summary>
        [Fact]
        public void AimInfoShowsHitChanceAndWhatAnItemIs()
        {
            Start();
            int dir = FreeDirection();
            var e = Spawn(0, Tile(Level.dirsPos3[dir]));
            ThePlayer.skillEstimate = 3;
            Face(dir);
            var s = Play("hover " + At(e));
            Assert.Contains("hit chance: 100%", s);
            Assert.Contains("condition: 2/2 (100%)", s);

            var item = TheMain.GenerateItem(ThePlayer.transform.position, 0);
            // The medkit, item kind 0, is placed 0.6 units ahead in the faced direction, and the
            // pitch of 60 brings its collider on screen for At.
            item.transform.position = ThePlayer.transform.position + Level.dirsVec3[dir] * 0.6f;
            Face(dir, 60f);
            s = Play("hover " + At(item));
            Assert.Contains("You see a medkit.", s);
        }

        /// <summary>
        /// Ammo is zeroed to get the empty-weapon message, then refilled with AddAmmo(10), so one
        /// shot leaves 9 of 20. The crawler falls to two hits, and the kill lowers enemyExitCount,
        /// the kills the mission still asks for, by one.
        /// </summary>
        [Fact]
        public void ShootUsesAmmoHitsAndKills()
        {
            Start();
            int dir = FreeDirection();
            var e = Spawn(0, Tile(Level.dirsPos3[dir]));
            Face(dir);
            int exitCount = Get<int>(TheMain, "enemyExitCount");
            Set(ThePlayer.curWeapon, "ammo", 0);
            var s = Play("click " + At(e));
            Assert.Contains("Your weapon has no ammo!", s);

            ThePlayer.curWeapon.AddAmmo(10);
            s = Play("click " + At(e));
            Assert.Contains("You hit the crawler!", s);
            Assert.Contains("AMMO: 9/20", s);
            s = Play("click " + At(e));
            Assert.Contains("You killed the crawler!", s);
            // Unity's overloaded == makes a destroyed object compare equal to null.
            Assert.True(e == null);
            Assert.Equal(exitCount - 1, Get<int>(TheMain, "enemyExitCount"));
        }

        /// <summary>
        /// Shoots the first wall of the first neighbouring tile with height above 0 until its
        /// height reaches 0, giving up after 20 shots. The opened tile must then show its floor and
        /// list the player's waypoint as a neighbour, and the reverse.
        /// </summary>
        [Fact]
        public void ShootingDownAWallOpensTheFloor()
        {
            Start();
            ClearEnemies();
            int dir = Enumerable.Range(0, 4).First(i => Tile(Level.dirsPos3[i]).height > 0);
            var tile = Tile(Level.dirsPos3[dir]);
            Face(dir);
            for (int i = 0; i < 20 && tile.height > 0; i++)
                Play("click " + At(tile.walls[0].GetComponent<ShootableWall>()));
            Assert.Equal(0, tile.height);
            Assert.True(tile.floor.activeSelf);
            Assert.Contains(ThePlayer.waypoint, tile.wp.neighbours);
            Assert.Contains(tile.wp, ThePlayer.waypoint.neighbours);
        }

        [Fact]
        public void CollectAnItemOnYourTile()
        {
            // Seed 1386 and the fixed look, hover and move commands bring the player onto the
            // syringe's tile; the item is picked out as the one within 1 unit of the player.
            Start(1386);
            // The syringe lies on the player's tile, its centre behind the Left button.
            var s = Play("look 18 0", "hover 600 400", "w", "w", "look 0 -10", "look 18 0");
            var item = EngineHost.FindAll<Item>().Single(i => Vector3.Distance(i.transform.position, ThePlayer.transform.position) < 1f);
            // Picking it up raises the carried count from 1 to 2 and deactivates the object in the
            // world.
            s = Play("click " + At(s, "YellowSyringe"));
            Assert.Contains("You picked up a yellow syringe.", s);
            Assert.Matches("ITEMS: 2/", s);
            Assert.False(item.gameObject.activeSelf);

            int dir = FreeDirection();
            // An item on the neighbouring tile is out of reach, so the click only logs a message
            // and the item stays active.
            var far = TheMain.GenerateItem(Tile(Level.dirsPos3[dir]).worldPos, 0);
            Face(dir, 30f);
            s = Play("click " + At(far));
            Assert.Contains("The item is too far away.", s);
            Assert.True(far.gameObject.activeSelf);
        }

        [Fact]
        public void InventoryListsUsesAndDrops()
        {
            Start();
            GiveItem(0);
            GiveItem(1);
            // Health 1 gives the medkit something to heal.
            Set(ThePlayer, "health", 1);
            var s = Play("tab");
            Assert.Contains("[A PISTOL (10/20)]", s);
            s = Play("click " + At(s, "A medkit"));
            Assert.Contains("You were healed", s);
            Assert.True(Health > 1);
            Assert.DoesNotContain("[A medkit]", s);

            // Drop clicks at x 944 on the entry's row, and the fruit reappears as a world item
            // within 1 unit of the player.
            s = Drop(s, "A sweet fruit");
            Assert.Contains("You dropped a sweet fruit.", s);
            Assert.DoesNotContain("[A sweet fruit]", s);
            Assert.Contains(EngineHost.FindAll<Item>(), i => i.Description == "A sweet fruit" && Vector3.Distance(i.transform.position, ThePlayer.transform.position) < 1f);
        }

        [Fact]
        public void SkillsScreenShowsEachSkill()
        {
            var s = Start();
            s = Play("click " + At(s, "Skills"));
            foreach (var name in new[] { "Maximum Health", "Maximum Carry Weight", "Accuracy", "Shoot Distance", "Estimation" })
                Assert.Contains(name, s);
            Assert.Contains(ThePlayer.skillAccuracy + "/3", s);
            s = Play("click " + At(s, "Close"));
            Assert.DoesNotContain("Estimation", s);
        }

        /// <summary>
        /// Waits up to ten turns for the adjacent crawler to attack; afterwards it must face the
        /// player to within one degree.
        /// </summary>
        [Fact]
        public void EnemiesTurnDetectAndAttack()
        {
            Start();
            ClearEnemies();
            int dir = FreeDirection();
            var e = Spawn(0, Tile(Level.dirsPos3[dir]));
            int health = Health;
            string s = "";
            for (int i = 0; i < 10 && !s.Contains("hit you!"); i++)
                s = Play("space");
            Assert.Contains("The crawler hit you!", s);
            Assert.True(Health < health);
            Assert.Equal(0f, Vector3.Angle(e.transform.forward, ThePlayer.transform.position - e.transform.position), 1);

            // An enemy killed while its attack is under way neither fires nor deals damage.
            health = Health;
            // attackAccuracy 1 rules out a miss as the reason health is unchanged after the kill
            // and 1.5 seconds of frames.
            Set(e, "attackAccuracy", 1f);
            TheMain.Step(1f);
            e.GetShot(1000, e.transform.position, Vector3.up);
            Play("sleep 1.5");
            Assert.Equal(health, Health);
        }

        [Fact]
        public void BombCountsDownAndExplodesAround()
        {
            Start();
            ClearEnemies();
            // Looks through the eight surrounding tiles for a wall. i below 4 gives the four
            // sides, and i from 4 to 7 adds two neighbouring directions: for example, i = 4 gives
            // dirsPos3[0] + dirsPos3[1], north plus east.
            var wall = Enumerable.Range(0, 8).Select(i => Tile(Level.dirsPos3[i % 4] + (i < 4 ? Position3.zero : Level.dirsPos3[(i + 1) % 4])))
                .First(t => t != null && t.height > 0);
            int height = wall.height;
            // Item kind 3 is the bomb; it is armed from the inventory, and the second tab closes
            // the list.
            GiveItem(3);
            var s = Play("tab");
            s = Play("click " + At(s, "A bomb"), "tab");
            Assert.Contains("You activated a bomb.", s);
            // Three waits give three ticks with the player alive. The fourth sets the bomb off,
            // killing the player on its tile and lowering the wall by one.
            for (int i = 0; i < 3; i++)
                s = Play("space");
            Assert.Equal(3, Regex.Matches(s, "A bomb ticked\\.").Count);
            Assert.True(Health > 0);
            s = Play("space");
            Assert.Contains("A bomb exploded!", s);
            Assert.Contains("You were killed!", s);
            Assert.Equal(height - 1, wall.height);
        }

        [Fact]
        public void PortalLeadsThroughThreeFloorsToVictory()
        {
            // Seed 2 is used for all three floors. On each floor, clearing the enemies turns the
            // mission to finding the portal. The test then walks the pathfinder's route, facing
            // each step's direction and pressing w.
            Start(2);
            for (int floor = 0; floor < 3; floor++)
            {
                Assert.Equal(floor, TheMain.dungeon);
                ClearEnemies();
                Assert.Contains("Mission: Find the portal!", Driver.Screen());
                var portal = EngineHost.FindAll<Portal>().Single();
                Assert.True(Pathfinding.Find(ThePlayer.waypoint, portal.tile.wp, out var path));
                string s = null;
                for (int i = 1; i < path.Length; i++)
                {
                    // Picks the direction whose offset takes the previous waypoint to the next
                    // one.
                    Face(System.Array.FindIndex(Level.dirsPos3, d => path[i - 1].pos3 + d == path[i].pos3));
                    s = Play("w");
                }
                // The step onto the portal shows the next floor in its own screen.
                Assert.Contains(floor < 2 ? "Mission: Kill" : "CONGRATULATIONS!", s);
            }
        }

        [Fact]
        public void DeathShowsTheDeathScreenAndStopsInput()
        {
            // With health 1 a single crawler hit is fatal. A second of frames after the kill
            // brings up the death screen, and the movement keys then leave the waypoint unchanged.
            Start();
            ClearEnemies();
            int dir = FreeDirection();
            var e = Spawn(0, Tile(Level.dirsPos3[dir]));
            Set(ThePlayer, "health", 1);
            string s = "";
            for (int i = 0; i < 10 && !s.Contains("You were killed!"); i++)
                s = Play("space");
            s = Play("sleep 1");
            Assert.Contains("You were killed!", s);
            Assert.Contains("YOU ARE DEAD", s);
            var at = ThePlayer.waypoint;
            Play("w", "d", "s", "a");
            Assert.Equal(at, ThePlayer.waypoint);
        }

        [Fact]
        public void EscapeTwiceLeavesToTheMenu()
        {
            Start();
            var s = Play("esc");
            Assert.Contains("Press ESC again to quit", s);
            s = Play("esc");
            Assert.Equal("menu", EngineHost.CurrentScene);
            Assert.Contains("[Start Game]", s);
        }

        /// <summary>
        /// One wait takes the crash message off the log, and eight seconds of frames clear the wait
        /// line.
        /// </summary>
        [Fact]
        public void MessageLogKeepsFiveNewestLinesForEightSeconds()
        {
            var s = Start();
            Assert.Contains("You crashed into a cave", s);
            s = Play("space");
            Assert.DoesNotContain("You crashed into a cave", s);
            Assert.Contains("You wait.", s);
            s = Play("sleep 8");
            Assert.DoesNotContain("You wait.", s);

            int dir = FreeDirection();
            var e = Spawn(0, Tile(Level.dirsPos3[dir]));
            Face(dir);
            s = Play("click " + At(e));
            // The (?m) anchors match a line that reads just -1 after the hit; one second later it
            // is gone.
            Assert.Matches("(?m)^-1$", s);
            Assert.DoesNotMatch("(?m)^-1$", Play("sleep 1"));
        }

        [Fact]
        public void SoundConvertsBetweenVolumeAndDecibels()
        {
            // The expected values follow 20 log10(volume): 0.5 gives -6.0206 dB, and volume 0 is
            // held at -80 dB. The reverse is 10^(dB/20), so -80 dB gives 0.0001.
            Assert.Equal(0f, Sound.VolumeToDB(1f), 4);
            Assert.Equal(-6.0206f, Sound.VolumeToDB(0.5f), 3);
            Assert.Equal(-80f, Sound.VolumeToDB(0f));
            Assert.Equal(1f, Sound.DBToVolume(0f), 4);
            Assert.Equal(0.0001f, Sound.DBToVolume(-80f), 6);
        }
    }
}
