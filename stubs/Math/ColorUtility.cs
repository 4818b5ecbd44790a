// Stand-in for Unity's ColorUtility: parse "#RRGGBB[AA]" and format colours as hex.
using System.Globalization;

namespace UnityEngine
{
    public static class ColorUtility
    {
        /// <summary>Hex forms need the leading '#'. On failure color is default.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            if (string.IsNullOrEmpty(htmlString) || htmlString[0] != '#') return false;
            string hex = htmlString.Substring(1);
            if (hex.Length != 6 && hex.Length != 8) return false;
            if (!uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint v)) return false;
            if (hex.Length == 6) v = (v << 8) | 0xFF;
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }

        /// <summary>"RRGGBB", uppercase, no '#'.</summary>
        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
        }
    }
}
