/*
 * Holds one tile's heat level, clamped by the constructor to 1 through 5, and maps a level to a
 * tile color and a darker number color.
 */
using System;
using UnityEngine;

namespace LordaTix.Data
{
    [Serializable]
    public class HeatTile
    {
        public const int MinHeat = 1;
        public const int MaxHeat = 5;

        public int heat;

        public HeatTile(int heat)
        {
            // Out-of-range input is clamped; for example, 0 becomes 1 and 9 becomes 5.
            this.heat = Mathf.Clamp(heat, MinHeat, MaxHeat);
        }

        public static HeatTile Random(int minHeat = MinHeat, int maxHeat = MaxHeat)
        {
            int lo = Mathf.Max(MinHeat, minHeat);
            int hi = Mathf.Min(MaxHeat, maxHeat);
            // The requested bounds are first narrowed to 1..5. The +1 is needed because the int
            // Random.Range excludes its upper bound, so Random(2, 4) yields 2, 3 or 4.
            return new HeatTile(UnityEngine.Random.Range(lo, hi + 1));
        }

        /// <summary>
        /// heat is a public field and can be set to any value; HeatColor clamps it, so 7 gives the
        /// level-5 color.
        /// </summary>
        public Color Tint() => HeatColor(heat);

        // Palette: blue / teal / yellow / orange / red.
        public static Color HeatColor(int h) => Mathf.Clamp(h, MinHeat, MaxHeat) switch
        {
            1 => new Color32(0x4F, 0xA8, 0xE0, 0xFF),
            2 => new Color32(0x6F, 0xC9, 0xB9, 0xFF),
            3 => new Color32(0xF4, 0xC8, 0x49, 0xFF),
            4 => new Color32(0xEF, 0x8E, 0x3C, 0xFF),
            5 => new Color32(0xE8, 0x5A, 0x4E, 0xFF),
            _ => Color.gray,
        };

        // Inscription color: a deep ink shade of the tile color.
        public static Color HeatNumberColor(int h) => Mathf.Clamp(h, MinHeat, MaxHeat) switch
        {
            1 => new Color32(0x2D, 0x6A, 0x95, 0xFF),
            2 => new Color32(0x3F, 0x84, 0x78, 0xFF),
            3 => new Color32(0xA3, 0x74, 0x17, 0xFF),
            4 => new Color32(0xA1, 0x53, 0x1B, 0xFF),
            5 => new Color32(0x8E, 0x2A, 0x22, 0xFF),
            _ => Color.black,
        };
    }
}
