// Stand-in for the outline-highlight library (HighlightingSystem): holds what is set, draws nothing.
using UnityEngine;

namespace HighlightingSystem
{
    public class Highlighter : MonoBehaviour
    {
        public bool seeThrough = true;

        public void On(Color color) { }
    }

    public class HighlightingBase : MonoBehaviour
    {
        public static Color highlightColor;
    }
}
