using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using BraraVan.Base;

namespace BraraVan.Host
{
    /// <summary>
    /// The engine host's part: starts the engine on the menu, turns typed commands into input
    /// frames, lets the game settle and prints the screen as text.
    /// </summary>
    public static class Driver
    {
        /// <summary>At most 2 s of frames while a tween or a delayed call is pending.</summary>
        const int SettleFrames = 60;

        public static void Start(int seed)
        {
            Random.InitState(seed);
            EngineHost.SceneBuilder = Scenes.Build;
            EngineHost.Start("menu");
            Settle();
        }

        /// <summary>Plays one command; false when it is not known.</summary>
        public static bool Play(string command)
        {
            var parts = command.Trim().Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            var numbers = new float[System.Math.Max(2, parts.Length)];
            if (parts.Length == 0)
                return false;
            for (int i = 1; i < parts.Length; i++)
                if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i - 1]))
                    return false;
            float a = numbers[0], b = numbers[1];

            switch (parts[0])
            {
                case "w": Input.SetAxis("Vertical", 1f); break;
                case "s": Input.SetAxis("Vertical", -1f); break;
                case "d": Input.SetAxis("Horizontal", 1f); break;
                case "a": Input.SetAxis("Horizontal", -1f); break;
                case "space": Input.PressKey(KeyCode.Space); break;
                case "tab": Input.PressKey(KeyCode.Tab); break;
                case "i": Input.PressKey(KeyCode.I); break;
                case "esc": Input.PressKey(KeyCode.Escape); break;
                case "hover": Input.mousePosition = new Vector3(a, UnityEngine.Screen.height - b, 0f); break;
                case "click":
                    Input.mousePosition = new Vector3(a, UnityEngine.Screen.height - b, 0f);
                    Input.SetMouseButton(0, true);
                    EngineHost.Frame();
                    Input.SetMouseButton(0, false);
                    break;
                case "look":
                    Input.SetMouseButton(1, true);
                    Input.SetAxis("Mouse X", a);
                    Input.SetAxis("Mouse Y", b);
                    EngineHost.Frame();
                    Input.SetMouseButton(1, false);
                    break;
                case "sleep":
                    for (int i = 0; i < a / Time.deltaTime; i++) EngineHost.Frame();
                    break;
                default:
                    return false;
            }
            EngineHost.Frame();
            Settle();
            return true;
        }

        static void Settle()
        {
            int frames = 0;
            do EngineHost.Frame();
            while (EngineHost.Pending && ++frames < SettleFrames);
            // What the last delayed call changed is seen by the others in the next frame.
            EngineHost.Frame();
        }

        /// <summary>The texts of the last frame, then in the game the map around the player and the objects in view.</summary>
        public static string Screen()
        {
            var lines = new List<string>();
            var shown = new List<DrawnText>();
            foreach (var d in GUI.Drawn)
            {
                string text = Regex.Replace(d.text, "<.*?>", string.Empty).TrimEnd();
                // A shadow copy is the same text a few pixels beside one already shown.
                if (string.IsNullOrWhiteSpace(text) || shown.Any(s => s.text == text && Mathf.Abs(s.rect.x - d.rect.x) <= 6 && Mathf.Abs(s.rect.y - d.rect.y) <= 6))
                    continue;
                shown.Add(new DrawnText { text = text, rect = d.rect });
                lines.Add(d.button ? $"[{text}] at {Mathf.RoundToInt(d.rect.center.x)},{Mathf.RoundToInt(d.rect.center.y)}" : text);
            }
            var sb = new StringBuilder(string.Join("\n", lines)).AppendLine();
            if (EngineHost.CurrentScene == "game" && Main.Inst != null && Main.Inst.Player.waypoint != null)
                Map(sb);
            return sb.ToString();
        }

        static Position3 TileOf(Vector3 world) => Position3.RoundedVector(new Vector3(world.x, 0f, world.z) / Main.Inst.tileSize);

        static void Map(StringBuilder sb)
        {
            var level = Main.Inst.Level;
            var player = Main.Inst.Player;
            var items = EngineHost.FindAll<Item>().Select(i => TileOf(i.transform.position)).ToList();
            var portals = EngineHost.FindAll<Portal>().Where(p => p.tile != null).Select(p => p.tile.pos3).ToList();
            var at = player.waypoint.pos3;
            for (int z = 4; z >= -4; z--)
            {
                for (int x = -4; x <= 4; x++)
                {
                    var pos = at + new Position3(x, 0, z);
                    var tile = level.GetTile(pos);
                    sb.Append(pos == at ? '@'
                        : tile == null ? ' '
                        : tile.wp != null && tile.wp.curEnemies.Any(e => e != null) ? 'E'
                        : items.Contains(pos) ? 'i'
                        : portals.Contains(pos) ? 'O'
                        : tile.height > 0 ? '#' : '.');
                }
                sb.AppendLine();
            }
            Vector3 f = player.Cam.transform.forward;
            int facing = Mathf.RoundToInt(Mathf.Repeat(Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg, 360f) / 90f) % 4;
            sb.AppendLine("Facing " + new[] { "north", "east", "south", "west" }[facing]);

            int mask = LayerMask.GetMask("Enemy", "Item", "Circle");
            foreach (var c in EngineHost.FindAll<BoxCollider>().Where(c => c.enabled && (mask & 1 << c.gameObject.layer) != 0))
            {
                if (ScreenPoint(c, out int x, out int y))
                    sb.AppendLine($"{c.gameObject.name.Replace("(Clone)", string.Empty)} at {x},{y}");
            }
        }

        /// <summary>
        /// Where a click reaches a collider on the screen (origin top left): its centre, else the first point of a
        /// 3 x 3 x 3 grid over 0.8 of its box where it does, else its centre even so; false when that is not in view.
        /// </summary>
        public static bool ScreenPoint(BoxCollider c, out int x, out int y)
        {
            var cam = Main.Inst.Player.Cam;
            // i = 13 is the grid's centre, so the centre comes first.
            foreach (int i in Enumerable.Range(13, 27))
            {
                var offset = new Vector3(i % 3 - 1, i / 3 % 3 - 1, i / 9 % 3 - 1) * 0.4f;
                // As the player's cast: the first collider on the ray through the clicked pixel.
                if (InView(cam, c.transform.TransformPoint(c.center + Vector3.Scale(c.size, offset)), out x, out y)
                    && Physics.SphereCast(cam.ScreenPointToRay(new Vector3(x, UnityEngine.Screen.height - y, 0f)), 0.01f, out var hit, 1000f, ~0, QueryTriggerInteraction.Ignore)
                    && hit.collider == c)
                    return true;
            }
            return InView(cam, c.transform.TransformPoint(c.center), out x, out y);
        }

        static bool InView(Camera cam, Vector3 world, out int x, out int y)
        {
            Vector3 p = cam.WorldToScreenPoint(world);
            x = Mathf.RoundToInt(p.x);
            y = Mathf.RoundToInt(UnityEngine.Screen.height - p.y);
            return p.z > 0f && p.x >= 0f && p.x < UnityEngine.Screen.width && p.y > 0f && p.y <= UnityEngine.Screen.height;
        }
    }
}
