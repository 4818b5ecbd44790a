/*
 * Supplies every color the game draws with. Theme-driven properties read the single active
 * CosmeticTheme on each access, so callers always get the current theme's colors. The first theme
 * from ThemeCatalog is active until ApplyTheme or PickRandomTheme replaces it. Derived colors are
 * computed from theme fields by brightness scaling, alpha reduction or HSV adjustment. The HUD,
 * text and UI surface colors are fixed constants that do not follow the theme.
 */
using UnityEngine;
using LordaTix.Cosmetics;

namespace LordaTix.Core
{
    /// <summary>
    /// Single source of truth for game colors. Theme-dependent colors read from the active
    /// CosmeticTheme, which can be switched at runtime.
    /// </summary>
    public static class LordaTixPalette
    {
        /// <summary>
        /// The static initializer picks element zero, so the catalog must return at least one theme
        /// before this class is first used.
        /// </summary>
        private static CosmeticTheme _active = ThemeCatalog.GetThemes()[0];

        public static CosmeticTheme ActiveTheme => _active;

        /// <summary>Subscribe to react to live theme switches.</summary>
        public static event System.Action OnThemeChanged;

        public static void ApplyTheme(CosmeticTheme theme)
        {
            // The theme is stored before the camera check, so a scene with no camera tagged
            // MainCamera still switches colors and still raises OnThemeChanged. Only the camera
            // background is left unchanged.
            _active = theme;
            if (Camera.main != null)
            {
                Camera.main.backgroundColor = theme.backgroundColor;
            }

            // Listeners run after the camera update, so they already see the new ActiveTheme.
            OnThemeChanged?.Invoke();
        }

        public static void PickRandomTheme()
        {
            var themes = ThemeCatalog.GetThemes();
            // Random.Range with int arguments excludes the upper bound, so every index from zero
            // to Length minus one can be chosen, including the theme already active.
            ApplyTheme(themes[Random.Range(0, themes.Length)]);
        }

        // Background
        public static Color BackgroundColor => _active.backgroundColor;

        public static Color BackgroundAtmosphereColor => _active.atmosphereColor;

        // Board
        public static Color BoardCellLeftColor => _active.boardLeftColor;

        public static Color BoardCellRightColor => _active.boardRightColor;
        /// <summary>
        /// The outer frame, surface and tray inner colors are brightness variants of one theme
        /// color. A factor below 1 darkens and a factor above 1 lightens.
        /// </summary>
        public static Color BoardOuterFrameColor => Scale(_active.boardFrameColor, 0.72f);
        public static Color BoardFrameColor => _active.boardFrameColor;
        public static Color BoardSurfaceColor => Scale(_active.boardFrameColor, 1.32f);
        public static Color MirrorLineGlowColor => _active.mirrorLineColor;
        public static Color MirrorLineCoreColor => _active.mirrorCoreColor;
        public static Color PressureGaugeColor => _active.pressureGaugeColor;

        // Tray
        public static Color TrayBackgroundColor => _active.trayColor;

        public static Color TrayInnerColor => Scale(_active.trayColor, 0.62f);

        // Beam
        public static Color BeamGlowColor
        {
            get
            {
                var line = _active.mirrorLineColor;
                // Only alpha is reduced here; RGB stays as authored. A line alpha of 1 gives a
                // glow alpha of 0.72.
                return new Color(line.r, line.g, line.b, line.a * 0.72f);
            }
        }

        public static Color BeamCoreColor
        {
            get
            {
                var core = _active.mirrorCoreColor;
                return new Color(core.r, core.g, core.b, core.a * 0.94f);
            }
        }

        /// <summary>
        /// Multiplies RGB by f and clamps each channel to 0..1, leaving alpha alone. For example, a
        /// channel of 0.8 times 1.32 gives 1.056, which clamps to 1.
        /// </summary>
        private static Color Scale(Color c, float f)
        {
            return new Color(Mathf.Clamp01(c.r * f), Mathf.Clamp01(c.g * f), Mathf.Clamp01(c.b * f), c.a);
        }

        /// <summary>Darkened, slightly more saturated tint of the piece color, at low alpha.</summary>
        public static Color GetPieceShadowColor(Color pieceColor)
        {
            // Working in HSV keeps the hue. A value of 0.9 becomes 0.36, saturation rises by 15
            // percent up to 1, and the input alpha is replaced by a fixed 0.2.
            Color.RGBToHSV(pieceColor, out var h, out var s, out var v);
            s = Mathf.Clamp01(s * 1.15f);
            v = Mathf.Clamp01(v * 0.4f);
            var shadow = Color.HSVToRGB(h, s, v);
            return new Color(shadow.r, shadow.g, shadow.b, 0.2f);
        }

        public static Color BrightenPiece(Color color)
        {
            Color.RGBToHSV(color, out var h, out var s, out var v);
            s = Mathf.Clamp01(s * 1.12f);
            // This lifts dark colors and slightly compresses bright ones. A value of 0.5 becomes
            // 0.56, and a value of 1 becomes 1.02, which clamps to 1. The returned color gets
            // alpha 1 from HSVToRGB.
            v = Mathf.Clamp01(v * 0.92f + 0.1f);
            return Color.HSVToRGB(h, s, v);
        }

        /// <summary>
        /// Both column colors have alpha zero, so they are fully transparent when drawn as they
        /// are.
        /// </summary>
        public static readonly Color ColumnFrameColor = new(0.10f, 0.07f, 0.20f, 0f);
        public static readonly Color ColumnInnerColor = new(0.05f, 0.03f, 0.12f, 0f);

        // HUD
        public static readonly Color HudPanelColor = new(0.04f, 0.08f, 0.16f, 0.90f);

        public static readonly Color HudPanelInnerColor = new(0.06f, 0.11f, 0.22f, 0.96f);
        public static readonly Color HudPanelOutlineColor = new(0.20f, 0.70f, 1f, 0.18f);
        public static readonly Color TextPrimaryColor = new(0.92f, 0.91f, 0.90f, 1f);
        public static readonly Color TextSecondaryColor = new(0.78f, 0.77f, 0.76f, 0.90f);
        public static readonly Color AccentGoldColor = new(1f, 0.84f, 0.28f, 1f);
        public static readonly Color AccentBlueColor = new(0.30f, 0.92f, 1f, 0.96f);

        /// <summary>
        /// Stamp palette = catalog color remapped onto the active theme's stampPalette.
        /// Falls back to the catalog color when the theme has no stamp palette authored.
        /// </summary>
        public static Color RemapStampColor(Color catalogColor, int catalogIndex)
        {
            // The catalog index wraps around the theme palette. Index 7 on a five-color palette
            // uses entry 2.
            var palette = _active.stampPalette;
            if (palette == null || palette.Length == 0)
            {
                return catalogColor;
            }

            return palette[catalogIndex % palette.Length];
        }

        public static readonly Color UiTrayColor =
            new Color32(225, 221, 213, 255);

        public static readonly Color UiBoardSurroundColor =
            new Color32(225, 221, 213, 255);

        public static readonly Color UiBoardFrameColor =
            new Color32(171, 165, 156, 255);

        public static readonly Color UiBoardCellColor =
            new Color32(247, 245, 240, 255);

        public static readonly Color UiBoardGridColor =
            new Color32(198, 192, 183, 255);

        public static readonly Color UiBoardGuideColor =
            new Color32(96, 126, 144, 255);

        public static readonly Color UiChromeShadowColor =
            new Color32(92, 85, 75, 36);

        public static readonly Color BoardPieceShadowColor =
            new(0f, 0f, 0f, 0.18f);

        public static readonly Color TrayPieceShadowColor =
            new(0f, 0f, 0f, 0.35f);
    }
}
