using UnityEngine;

namespace BraraVan.Base.Helpers
{
    public static class Colors
    {
        /// <summary>
        /// The colour as #RRGGBB for rich-text tags; alpha is left out.
        /// </summary>
        public static string RGBToHex(Color color)
        {
            return "#" + ToByte(color.r).ToString("X2") + ToByte(color.g).ToString("X2") + ToByte(color.b).ToString("X2");
        }

        public static Color WithAlpha(this Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }

        private static int ToByte(float channel)
        {
            return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f);
        }
    }
}
