using System.Linq;
using System.Text.RegularExpressions;
using BraraVan.Base;
using BraraVan.Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraraVan.Tests
{
    /// <summary>
    /// Drives the game as the host does: its scenes, the engine's frame loop and typed commands.
    /// </summary>
    static class TestGame
    {
        public static Main TheMain => Main.Inst;
        public static Player ThePlayer => TheMain.Player;
        public static Level TheLevel => TheMain.Level;

        /// <summary>The title menu, then Start Game.</summary>
        public static string Start(int seed = 1)
        {
            Driver.Start(seed);
            return Play("click 600 440");
        }

        public static string Play(params string[] commands)
        {
            foreach (var c in commands)
                Assert.True(Driver.Play(c), c);
            return Driver.Screen();
        }

        public static T Get<T>(object target, string field) => (T)Scenes.Field(target, field).GetValue(target);

        /// <summary>The centre of a button or the point of an object as the screen lists it.</summary>
        public static string At(string screen, string name)
        {
            var m = Regex.Match(screen, "^\\[?" + Regex.Escape(name) + "\\]? at (\\d+),(\\d+)$", RegexOptions.Multiline);
            Assert.True(m.Success, name + " not on screen:\n" + screen);
            return m.Groups[1].Value + " " + m.Groups[2].Value;
        }

        /// <summary>Where a collider is on the screen, as a command's X Y.</summary>
        public static string At(Component c)
        {
            Assert.True(Driver.ScreenPoint(c.GetComponent<BoxCollider>(), out int x, out int y), c.name + " is not in view");
            return x + " " + y;
        }

        /// <summary>Turns the view with the right button to a direction: 0 north, 1 east, 2 south, 3 west.</summary>
        public static void Face(int dir, float pitch = 0f)
        {
            Vector3 f = ThePlayer.Cam.transform.forward;
            float yaw = Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg;
            float delta = Mathf.Repeat(dir * 90f - yaw + 180f, 360f) - 180f;
            float pitchNow = Get<float>(ThePlayer, "camPitch");
            Play($"look {delta / 5f} {(pitchNow - pitch) / 5f}");
        }

        public static Level.Tile Tile(Position3 offset) => TheLevel.GetTile(ThePlayer.waypoint.pos3 + offset);

        /// <summary>The first direction from the player whose tile has a waypoint, or -1.</summary>
        public static int FreeDirection() =>
            Enumerable.Range(0, 4).Where(i => Tile(Level.dirsPos3[i])?.wp != null && Tile(Level.dirsPos3[i]).wp.curSize == 0).DefaultIfEmpty(-1).First();

        public static Enemy[] Enemies => EngineHost.FindAll<Enemy>().ToArray();

        /// <summary>Sets an enemy down on a tile and turns it toward the player.</summary>
        public static Enemy PlaceEnemy(Enemy e, Level.Tile tile)
        {
            e.SetTile(tile);
            e.transform.LookAt(new Vector3(ThePlayer.transform.position.x, e.transform.position.y, ThePlayer.transform.position.z));
            return e;
        }

        public static Item GiveItem(int index)
        {
            var item = TheMain.GenerateItem(ThePlayer.transform.position, index);
            ThePlayer.PutDirectlyInInventory(item);
            return item;
        }

        public static int Health => Get<int>(ThePlayer, "health");

        /// <summary>A new enemy of a kind from Main's prefabs, joined to Main's turns as GenerateEnemy does.</summary>
        public static Enemy Spawn(int kind, Level.Tile tile)
        {
            var e = Object.Instantiate(Get<GameObject[]>(TheMain, "enemyPrefabs")[kind]).GetComponent<Enemy>();
            Get<System.Collections.Generic.List<Enemy>>(TheMain, "enemies").Add(e);
            e.SetTile(tile);
            // Start turns a new enemy a random way; it is turned toward the player after that.
            Play("sleep 0.1");
            return PlaceEnemy(e, tile);
        }

        /// <summary>Kills every enemy with the damage a bomb deals, and lets their removal run.</summary>
        public static void ClearEnemies()
        {
            foreach (var e in Enemies)
                e.GetShot(1000, e.transform.position, Vector3.up);
            Play("sleep 0.5");
        }

        /// <summary>Clicks the Drop button on the row of an inventory entry.</summary>
        public static string Drop(string screen, string entry) => Play("click 944 " + At(screen, entry).Split(' ')[1]);
    }
}
