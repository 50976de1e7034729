// Stand-in for the game engine's immediate-mode GUI (UnityEngine): nothing is drawn; the texts
// of the frame are kept with their screen rects for the host to print, and a button answers
// true in the frame when the left mouse button is released inside it.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyle
    {
        public string name;
        public TextAnchor alignment;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            alignment = other.alignment;
        }

        public static implicit operator GUIStyle(string styleName) => GUI.skin.GetStyle(styleName);
    }

    public class GUISkin : Object
    {
        public GUIStyle[] customStyles = new GUIStyle[0];

        public GUIStyle GetStyle(string styleName) => customStyles.First(s => s.name == styleName);
    }

    public class GUIContent
    {
        public static GUIContent none => new GUIContent();
    }

    public class Texture : Object { }

    /// <summary>A text drawn in the frame, at its rect on the screen (origin top left).</summary>
    public struct DrawnText
    {
        public string text;
        public Rect rect;
        public bool button;
    }

    public static class GUI
    {
        static Vector2 scale, offset;
        static readonly Stack<(Vector2 offset, Rect clip)> scrolls = new Stack<(Vector2, Rect)>();

        public static GUISkin skin { get; set; }
        public static Color color { get; set; }
        public static List<DrawnText> Drawn { get; } = new List<DrawnText>();

        internal static void BeginFrame() => Drawn.Clear();

        internal static void BeginCall()
        {
            scale = new Vector2(1, 1);
            offset = Vector2.zero;
            color = Color.white;
            scrolls.Clear();
        }

        internal static void ScaleAroundPivot(Vector2 s, Vector2 pivot)
        {
            offset = offset + new Vector2(scale.x * pivot.x * (1 - s.x), scale.y * pivot.y * (1 - s.y));
            scale = new Vector2(scale.x * s.x, scale.y * s.y);
        }

        /// <summary>The rect on the screen, or null when a scroll view clips it away; a shown text is kept.</summary>
        static Rect? Record(Rect r, string text, bool button)
        {
            r = ToLocalOfScrolls(r);
            if (!scrolls.All(s => r.y + r.height > s.clip.y && r.y < s.clip.yMax))
                return null;
            var screen = new Rect(r.x * scale.x + offset.x, r.y * scale.y + offset.y, r.width * scale.x, r.height * scale.y);
            if (!string.IsNullOrEmpty(text))
                Drawn.Add(new DrawnText { text = text, rect = screen, button = button });
            return screen;
        }

        static Rect ToLocalOfScrolls(Rect r)
        {
            foreach (var s in scrolls) { r.x += s.offset.x; r.y += s.offset.y; }
            return r;
        }

        public static void Label(Rect position, string text) => Record(position, text, false);

        public static void Label(Rect position, string text, GUIStyle style) => Record(position, text, false);

        public static void Box(Rect position, GUIContent content) { }

        public static void DrawTexture(Rect position, Texture image) { }

        public static bool Button(Rect position, string text)
        {
            Rect? screen = Record(position, text, true);
            var mouse = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            return screen.HasValue && Input.GetMouseButtonUp(0) && screen.Value.Contains(mouse);
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            scrolls.Push((new Vector2(position.x - scrollPosition.x, position.y - scrollPosition.y), ToLocalOfScrolls(position)));
            return scrollPosition;
        }

        public static void EndScrollView() => scrolls.Pop();
    }

    public static class GUIUtility
    {
        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint) => GUI.ScaleAroundPivot(scale, pivotPoint);
    }
}
