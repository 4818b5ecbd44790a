/*
 * Serializable set of colors, unlock score, coin price and flags for one theme; stampPalette is
 * null and pressureGaugeColor takes the value set here unless a theme assigns them.
 */
using UnityEngine;

namespace LordaTix.Cosmetics
{
    [System.Serializable]
    public class CosmeticTheme
    {
        public string themeName;
        public int unlockScore;
        public Color backgroundColor;
        public Color atmosphereColor;
        public Color boardLeftColor;
        public Color boardRightColor;
        public Color boardFrameColor;
        public Color mirrorLineColor;
        public Color mirrorCoreColor;
        public Color trayColor;
        public bool isRotating;
        public int coinPrice;
        public Color[] stampPalette;
        public bool isPrestige;
        public Color pressureGaugeColor = new Color(1f, 0.52f, 0.05f, 0.9f);
    }
}
