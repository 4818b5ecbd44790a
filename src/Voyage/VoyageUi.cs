/*
 * Builds Unity UI from code with static helpers that create RectTransform objects and attach
 * layout groups, images, TextMeshPro labels and buttons, all drawing on one shared palette.
 * Callers chain them: Rect makes a child object, Column or Row adds a layout, Size fixes its
 * height through a LayoutElement, and Label or Button fill it. Label reads the Body or Display
 * font at the moment it is called, so changing those fields later does not affect labels already
 * built. The rounded sprite is generated once on first use and shared by every rounded background.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace LordaTix.Voyage
{
    internal static class VoyageUi
    {
        /// <summary>
        /// Shared palette, parsed once when the class is first used.
        /// </summary>
        public static readonly Color Paper = Hex("F4F0E5");
        public static readonly Color Ink = Hex("193E43");
        public static readonly Color Muted = Hex("627975");
        public static readonly Color Teal = Hex("205C60");
        public static readonly Color Pale = Hex("E5E9DD");
        public static readonly Color Orange = Hex("B95D35");
        public static readonly Color Line = Hex("D6DBCF");

        /// <summary>
        /// Cache behind Rounded; null until the first rounded background is requested.
        /// </summary>
        private static Sprite rounded;
        public static TMP_FontAsset Body;
        public static TMP_FontAsset Display;

        public static Color Hex(string value)
        {
            // TrimStart lets callers pass a value with or without a leading '#'.
            ColorUtility.TryParseHtmlString("#" + value.TrimStart('#'), out var color);
            return color;
        }

        public static RectTransform Rect(string name, Transform parent)
        {
            var rt = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            // Passing false to SetParent keeps the new object's local layout instead of its world
            // position, so it sizes relative to its parent.
            rt.SetParent(parent, false);
            return rt;
        }

        public static void Fill(RectTransform rt, float left = 0, float bottom = 0, float right = 0, float top = 0)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(left, bottom);
            // The right and top offsets are negated so that all four arguments act as insets:
            // Fill(rt, 20, 6, 20, 6) leaves a 20-unit margin at each side and 6 units above and
            // below.
            rt.offsetMax = new Vector2(-right, -top);
        }

        public static Image Background(RectTransform rt, Color color, bool round = false)
        {
            var image = rt.gameObject.AddComponent<Image>();
            image.color = color;
            // Backgrounds are decorative and let clicks pass through; Button turns raycasting back
            // on for its own image.
            image.raycastTarget = false;
            if (round)
            {
                image.sprite = Rounded;
                image.type = Image.Type.Sliced;
            }
            return image;
        }

        public static Sprite Rounded
        {
            get
            {
                if (rounded != null) return rounded;
                var texture = new Texture2D(64, 64, TextureFormat.RGBA32, false);
                texture.name = "Northbound rounded card";
                texture.wrapMode = TextureWrapMode.Clamp;
                texture.filterMode = FilterMode.Bilinear;
                var pixels = new Color[64 * 64];
                for (var y = 0; y < 64; y++)
                    for (var x = 0; x < 64; x++)
                    {
                        // dx and dy measure how far a pixel lies outside the inner square 15..48.
                        // Pixel (0,0) is about 21.2 from it, so its alpha clamps to 0; pixel
                        // (15,15) is inside, so 15.5 clamps to 1. The half unit gives a one-pixel
                        // soft edge on the radius-15 corners.
                        var dx = Mathf.Max(15f - x, x - 48f, 0f);
                        var dy = Mathf.Max(15f - y, y - 48f, 0f);
                        var alpha = Mathf.Clamp01(15f - Mathf.Sqrt(dx * dx + dy * dy) + 0.5f);
                        pixels[y * 64 + x] = new Color(1, 1, 1, alpha);
                    }
                texture.SetPixels(pixels);
                texture.Apply();
                // The 16-pixel borders are the slice margins, so a Sliced image stretches only the
                // middle and keeps the corners round at any size.
                rounded = Sprite.Create(texture, new Rect(0, 0, 64, 64), new Vector2(.5f, .5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(16, 16, 16, 16));
                return rounded;
            }
        }

        public static VerticalLayoutGroup Stack(RectTransform rt, float spacing = 14, int padding = 0)
        {
            var layout = rt.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.spacing = spacing;
            layout.padding = new RectOffset(padding, padding, padding, padding);
            layout.childControlWidth = true;
            // Children fill the column's width but keep their preferred height, so the height set
            // through Size decides each row.
            layout.childControlHeight = true;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            return layout;
        }

        public static RectTransform Column(string name, Transform parent, float spacing = 12, int padding = 0)
        {
            var rt = Rect(name, parent);
            Stack(rt, spacing, padding);
            return rt;
        }

        public static RectTransform Row(string name, Transform parent, float spacing = 10)
        {
            var rt = Rect(name, parent);
            var layout = rt.gameObject.AddComponent<HorizontalLayoutGroup>();
            layout.spacing = spacing;
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            layout.childAlignment = TextAnchor.MiddleLeft;
            return rt;
        }

        public static void Size(RectTransform rt, float height, float width = -1)
        {
            // An existing LayoutElement is reused, so calling Size twice only updates the values.
            // Compared with == null, because in the editor a missing component is a fake null
            // object that ?? would keep.
            var element = rt.GetComponent<LayoutElement>();
            if (element == null) element = rt.gameObject.AddComponent<LayoutElement>();
            element.minHeight = height;
            element.preferredHeight = height;
            if (width >= 0)
            {
                element.minWidth = width;
                element.preferredWidth = width;
                element.flexibleWidth = 0;
            }
        }

        public static TextMeshProUGUI Label(Transform parent, string value, float size = 22, Color? color = null, bool display = false, float height = -1)
        {
            var rt = Rect("Text", parent);
            var text = rt.gameObject.AddComponent<TextMeshProUGUI>();
            text.font = display ? Display : Body;
            text.text = value;
            text.fontSize = size;
            text.color = color ?? Ink;
            text.textWrappingMode = TextWrappingModes.Normal;
            text.overflowMode = TextOverflowModes.Overflow;
            text.raycastTarget = false;
            text.richText = true;
            text.lineSpacing = 4;
            if (height >= 0) Size(rt, height);
            return text;
        }

        public static Button Button(Transform parent, string label, Action action, bool primary = false, float height = 58)
        {
            var rt = Rect(label, parent);
            // The object is named after the label text, and the whole button is given a fixed
            // height.
            Size(rt, height);
            var image = Background(rt, primary ? Teal : Color.white, true);
            image.raycastTarget = true;
            var button = rt.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            var colors = button.colors;
            // ColorTint multiplies these tints with the image colour, so a white normal tint
            // leaves a primary button on Teal and only the hover, press and disabled states darken
            // or fade it.
            colors.normalColor = Color.white;
            colors.highlightedColor = Hex("DDE7DD");
            colors.pressedColor = Hex("BACCC0");
            colors.disabledColor = new Color(1, 1, 1, .65f);
            button.colors = colors;
            button.transition = Selectable.Transition.ColorTint;

            var text = Label(rt, label, 24, primary ? Paper : Ink);
            // The label fills the button with 20-unit side and 6-unit vertical insets; auto-sizing
            // shrinks long text from 24 down to no smaller than 22.
            Fill(text.rectTransform, 20, 6, 20, 6);
            text.alignment = TextAlignmentOptions.MidlineLeft;
            text.enableAutoSizing = true;
            text.fontSizeMin = 22;
            text.fontSizeMax = 24;
            // The null-conditional call lets a button be built without an action.
            button.onClick.AddListener(() => action?.Invoke());
            return button;
        }

        public static void Rule(Transform parent)
        {
            var rt = Rect("Divider", parent);
            Background(rt, Line);
            Size(rt, 1);
        }

        public static void Space(Transform parent, float height)
        {
            var rt = Rect("Space", parent);
            Size(rt, height);
        }

        public static Color RoleColor(SentenceRole role)
        {
            switch (role)
            {
                case SentenceRole.Object: return Hex("145EAA");
                case SentenceRole.Subject: return Hex("7148A0");
                case SentenceRole.Verb: return Hex("B53D2C");
                case SentenceRole.Affix: return Hex("237047");
                // Any role without its own case, including values outside the enum, gets this
                // neutral colour.
                default: return Hex("4D605F");
            }
        }
    }
}
