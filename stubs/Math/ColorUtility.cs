// Stand-in for Unity's ColorUtility: parse "#RGB[A]"/"#RRGGBB[AA]"/colour names and format colours as hex.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public static class ColorUtility
    {
        static readonly Dictionary<string, Color32> Names = new Dictionary<string, Color32>
        {
            { "red", new Color32(255, 0, 0, 255) },
            { "green", new Color32(0, 128, 0, 255) },
            { "lime", new Color32(0, 255, 0, 255) },
            { "blue", new Color32(0, 0, 255, 255) },
            { "white", new Color32(255, 255, 255, 255) },
            { "black", new Color32(0, 0, 0, 255) },
            { "yellow", new Color32(255, 255, 0, 255) },
            { "cyan", new Color32(0, 255, 255, 255) },
            { "aqua", new Color32(0, 255, 255, 255) },
            { "magenta", new Color32(255, 0, 255, 255) },
            { "fuchsia", new Color32(255, 0, 255, 255) },
            { "gray", new Color32(128, 128, 128, 255) },
            { "grey", new Color32(128, 128, 128, 255) },
            { "orange", new Color32(255, 165, 0, 255) },
            { "clear", new Color32(0, 0, 0, 0) },
        };

        /// <summary>Hex forms need the leading '#'; names are case-insensitive. On failure color is default.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            if (string.IsNullOrEmpty(htmlString)) return false;
            if (htmlString[0] != '#')
            {
                if (!Names.TryGetValue(htmlString.Trim().ToLowerInvariant(), out var named)) return false;
                color = named;
                return true;
            }
            string hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                // Short form: each digit is doubled (#F80 == #FF8800).
                var expanded = new char[hex.Length * 2];
                for (int i = 0; i < hex.Length; i++) expanded[2 * i] = expanded[2 * i + 1] = hex[i];
                hex = new string(expanded);
            }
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

        /// <summary>"RRGGBBAA", uppercase, no '#'.</summary>
        public static string ToHtmlStringRGBA(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2");
        }
    }
}
