// Stand-in for Unity's TextMeshPro (TMPro): text components for UI and world, font assets and settings, with rough text measuring.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1 }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196,
    }

    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }
    public enum TextWrappingModes { NoWrap = 0, Normal = 1 }

    /// <summary>A font: here only its name and the fallback list consulted for missing glyphs.</summary>
    public class TMP_FontAsset : ScriptableObject
    {
        public List<TMP_FontAsset> fallbackFontAssetTable = new List<TMP_FontAsset>();
    }

    public class TMP_Settings : ScriptableObject
    {
        static TMP_FontAsset defaultFont;

        /// <summary>The font new text components get: "LiberationSans SDF", as TextMeshPro's essentials ship.</summary>
        public static TMP_FontAsset defaultFontAsset
        {
            get
            {
                if (defaultFont == null)
                {
                    defaultFont = CreateInstance<TMP_FontAsset>();
                    defaultFont.name = "LiberationSans SDF";
                }
                return defaultFont;
            }
        }

        internal static void ResetDefaults() => defaultFont = null;
    }

    /// <summary>
    /// Text on a RectTransform. There are no glyphs here: sizes are measured roughly, each character 0.55 x fontSize
    /// wide (plus character spacing) and each line 1.2 x fontSize tall (plus line spacing), wrapping words to the
    /// rect's width when wrapping is on.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic, ILayoutSized
    {
        const float CharWidth = 0.55f, LineHeight = 1.2f;
        static readonly Regex Tag = new Regex(@"<[^<>]*>");

        string m_text = "";
        TMP_FontAsset m_font;
        float m_fontSize = 36f;

        public string text
        {
            get => m_text;
            set { value ??= ""; if (m_text == value) return; m_text = value; SetVerticesDirty(); }
        }

        public TMP_FontAsset font
        {
            get => m_font;
            set { m_font = value; SetVerticesDirty(); }
        }

        public float fontSize { get => m_fontSize; set { m_fontSize = value; SetVerticesDirty(); } }
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public FontStyles fontStyle { get; set; } = FontStyles.Normal;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public float characterSpacing { get; set; }
        public float lineSpacing { get; set; }
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
        public float outlineWidth { get; set; }
        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;
        public bool richText { get; set; } = true;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;

        /// <summary>The text as shown: rich-text tags removed when richText is on.</summary>
        internal string GetParsedText() => richText ? Tag.Replace(m_text, "") : m_text;

        /// <summary>Unwrapped width of the longest line.</summary>
        float ILayoutSized.preferredWidth => Measure(enableAutoSizing ? fontSizeMax : fontSize, 0f).x;

        /// <summary>Height of the lines, wrapped to the rect's width when wrapping is on.</summary>
        float ILayoutSized.preferredHeight
        {
            get
            {
                float width = textWrappingMode == TextWrappingModes.Normal && rectTransform != null ? rectTransform.rect.width : 0f;
                return Measure(enableAutoSizing ? fontSizeMax : fontSize, width).y;
            }
        }

        /// <summary>Width and height of the parsed text at a size, wrapping words at wrapWidth when it is positive.</summary>
        Vector2 Measure(float size, float wrapWidth)
        {
            string s = GetParsedText();
            if (s.Length == 0) return Vector2.zero;
            float advance = size * (CharWidth + characterSpacing / 100f);
            var lines = new List<float>();
            foreach (string line in s.Split('\n'))
            {
                if (wrapWidth <= 0f) { lines.Add(Width(line, advance)); continue; }
                float current = 0f;
                bool started = false;
                foreach (string word in line.Split(' '))
                {
                    float w = Width(word, advance);
                    float joined = started ? current + advance + w : w;
                    if (started && joined > wrapWidth + 0.01f) { lines.Add(current); current = w; }
                    else current = joined;
                    started = true;
                }
                lines.Add(current);
            }
            float widest = 0f;
            foreach (float w in lines) widest = Mathf.Max(widest, w);
            float height = lines.Count * LineHeight * size + (lines.Count - 1) * size * lineSpacing / 100f;
            return new Vector2(widest, height);
        }

        static float Width(string s, float advance)
        {
            float w = 0f;
            foreach (char _ in s) w += advance;
            return w;
        }
    }

    /// <summary>Text on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>A world-space label, placed by its Transform; sortingOrder orders it among sprites.</summary>
    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
    }
}
