/*
 * Defines the fixed list of ten cosmetic themes as object initializers, returned in index order.
 * The museum persists each entry's index for the selected theme and for purchases, and
 * CanSelectTheme, BuyTheme and SelectTheme take that index. Inserting, removing or reordering
 * entries therefore changes which theme a saved index names. Fields an entry doesn't set keep the
 * CosmeticTheme defaults: isRotating and isPrestige false, stampPalette null, and
 * pressureGaugeColor at its field initializer.
 */
using UnityEngine;

namespace LordaTix.Cosmetics
{
    /// <summary>
    /// Unlock scores rise 0, 0, 200, 500, 1000, 2000, 3500, 5000, and coin prices rise with them
    /// from 0 to 1000. The two prestige entries use int.MaxValue as unlockScore and cost 1500 and
    /// 2500. Only Ember, Gold and Platinum override pressureGaugeColor, and only Gold and Platinum
    /// carry a six-color stampPalette. Every entry gives trayColor alpha 0.95 and mirrorCoreColor
    /// alpha 0.98, while atmosphereColor alphas stay between 0.20 and 0.30.
    /// </summary>
    public static class ThemeCatalog
    {
        /// <summary>
        /// The expression body builds a new array and new theme objects on every call, so a
        /// caller's changes to a returned theme don't reach later calls; the museum calls this once
        /// in Initialize and keeps the result. GetGameplayTheme leaves entries with unlockScore
        /// int.MaxValue out of its random pool, so Gold and Platinum appear in play only when
        /// selected directly. Default and Ocean have coinPrice 0, so BuyTheme refuses them, but
        /// their unlockScore of 0 makes them selectable from the start.
        /// </summary>
        public static CosmeticTheme[] GetThemes() => new[]
        {
            new CosmeticTheme { // Default — system dark, neutral grays/whites, rotating
                // Index 0 is the entry that the fallback value 0 in the museum's Initialize
                // selects. It is the only entry with isRotating set, so selecting it makes
                // GetGameplayTheme pick one of Ocean through Neon per session instead of returning
                // this entry. Its board left, right and frame colors are identical.
                themeName = "Default", isRotating = true, unlockScore = 0, coinPrice = 0,
                backgroundColor    = new Color(0.04f, 0.05f, 0.07f, 1f),
                atmosphereColor    = new Color(0.40f, 0.40f, 0.50f, 0.20f),
                boardLeftColor     = new Color(0.10f, 0.12f, 0.18f, 1f),
                boardRightColor    = new Color(0.10f, 0.12f, 0.18f, 1f),
                boardFrameColor    = new Color(0.10f, 0.12f, 0.18f, 1f),
                mirrorLineColor    = new Color(0.80f, 0.80f, 0.90f, 0.60f),
                mirrorCoreColor    = new Color(0.95f, 0.95f, 1.00f, 0.98f),
                trayColor          = new Color(0.10f, 0.12f, 0.18f, 0.95f),
            },
            new CosmeticTheme { // Ocean — deep blue / cyan
                themeName = "Ocean", unlockScore = 0, coinPrice = 0,
                backgroundColor    = new Color(0.03f, 0.05f, 0.10f, 1f),
                atmosphereColor    = new Color(0.14f, 0.58f, 0.88f, 0.28f),
                boardLeftColor     = new Color(0.10f, 0.24f, 0.44f, 1f),
                boardRightColor    = new Color(0.12f, 0.26f, 0.42f, 1f),
                boardFrameColor    = new Color(0.10f, 0.24f, 0.44f, 1f),
                mirrorLineColor    = new Color(0.15f, 0.90f, 1.00f, 0.70f),
                mirrorCoreColor    = new Color(0.90f, 0.99f, 1.00f, 0.98f),
                trayColor          = new Color(0.10f, 0.24f, 0.44f, 0.95f),
            },
            new CosmeticTheme { // Forest — dark green / lime
                themeName = "Forest", unlockScore = 200, coinPrice = 150,
                backgroundColor    = new Color(0.03f, 0.06f, 0.03f, 1f),
                atmosphereColor    = new Color(0.12f, 0.68f, 0.18f, 0.28f),
                boardLeftColor     = new Color(0.06f, 0.22f, 0.08f, 1f),
                boardRightColor    = new Color(0.08f, 0.24f, 0.06f, 1f),
                boardFrameColor    = new Color(0.06f, 0.22f, 0.08f, 1f),
                mirrorLineColor    = new Color(0.20f, 1.00f, 0.30f, 0.70f),
                mirrorCoreColor    = new Color(0.86f, 1.00f, 0.88f, 0.98f),
                trayColor          = new Color(0.06f, 0.22f, 0.08f, 0.95f),
            },
            new CosmeticTheme { // Ember — dark red / orange
                themeName = "Ember", unlockScore = 500, coinPrice = 250,
                backgroundColor    = new Color(0.08f, 0.03f, 0.02f, 1f),
                atmosphereColor    = new Color(0.90f, 0.30f, 0.06f, 0.28f),
                boardLeftColor     = new Color(0.50f, 0.12f, 0.04f, 1f),
                boardRightColor    = new Color(0.44f, 0.18f, 0.04f, 1f),
                boardFrameColor    = new Color(0.46f, 0.13f, 0.04f, 1f),
                mirrorLineColor    = new Color(1.00f, 0.50f, 0.06f, 0.72f),
                mirrorCoreColor    = new Color(1.00f, 0.94f, 0.82f, 0.98f),
                trayColor          = new Color(0.42f, 0.14f, 0.04f, 0.95f),
                pressureGaugeColor = new Color(1f, 0.9f, 0.2f, 0.9f),
            },
            new CosmeticTheme { // Sakura — dark pink / rose
                themeName = "Sakura", unlockScore = 1000, coinPrice = 400,
                backgroundColor    = new Color(0.08f, 0.03f, 0.06f, 1f),
                atmosphereColor    = new Color(0.95f, 0.44f, 0.72f, 0.28f),
                boardLeftColor     = new Color(0.44f, 0.12f, 0.32f, 1f),
                boardRightColor    = new Color(0.32f, 0.10f, 0.26f, 1f),
                boardFrameColor    = new Color(0.38f, 0.12f, 0.30f, 1f),
                mirrorLineColor    = new Color(1.00f, 0.52f, 0.78f, 0.72f),
                mirrorCoreColor    = new Color(1.00f, 0.90f, 0.96f, 0.98f),
                trayColor          = new Color(0.36f, 0.12f, 0.28f, 0.95f),
            },
            new CosmeticTheme { // Arctic — dark blue / ice white
                themeName = "Arctic", unlockScore = 2000, coinPrice = 600,
                backgroundColor    = new Color(0.04f, 0.05f, 0.09f, 1f),
                atmosphereColor    = new Color(0.55f, 0.80f, 1.00f, 0.24f),
                boardLeftColor     = new Color(0.16f, 0.22f, 0.44f, 1f),
                boardRightColor    = new Color(0.16f, 0.24f, 0.38f, 1f),
                boardFrameColor    = new Color(0.16f, 0.22f, 0.40f, 1f),
                mirrorLineColor    = new Color(0.75f, 0.92f, 1.00f, 0.72f),
                mirrorCoreColor    = new Color(0.96f, 0.98f, 1.00f, 0.98f),
                trayColor          = new Color(0.16f, 0.22f, 0.42f, 0.95f),
            },
            new CosmeticTheme { // Cyan — dark teal / electric cyan
                themeName = "Cyan", unlockScore = 3500, coinPrice = 800,
                backgroundColor    = new Color(0.02f, 0.06f, 0.08f, 1f),
                atmosphereColor    = new Color(0.00f, 0.90f, 1.00f, 0.30f),
                boardLeftColor     = new Color(0.04f, 0.22f, 0.32f, 1f),
                boardRightColor    = new Color(0.02f, 0.20f, 0.30f, 1f),
                boardFrameColor    = new Color(0.04f, 0.22f, 0.32f, 1f),
                mirrorLineColor    = new Color(0.00f, 1.00f, 1.00f, 0.72f),
                mirrorCoreColor    = new Color(0.88f, 1.00f, 1.00f, 0.98f),
                trayColor          = new Color(0.02f, 0.20f, 0.32f, 0.95f),
            },
            new CosmeticTheme { // Neon — dark green / neon green
                themeName = "Neon", unlockScore = 5000, coinPrice = 1000,
                backgroundColor    = new Color(0.02f, 0.05f, 0.03f, 1f),
                atmosphereColor    = new Color(0.05f, 0.90f, 0.55f, 0.26f),
                boardLeftColor     = new Color(0.04f, 0.10f, 0.06f, 1f),
                boardRightColor    = new Color(0.04f, 0.12f, 0.06f, 1f),
                boardFrameColor    = new Color(0.04f, 0.10f, 0.06f, 1f),
                mirrorLineColor    = new Color(0.05f, 1.00f, 0.55f, 0.72f),
                mirrorCoreColor    = new Color(0.82f, 1.00f, 0.92f, 0.98f),
                trayColor          = new Color(0.04f, 0.10f, 0.06f, 0.95f),
            },
            new CosmeticTheme { // Gold — prestige: gold plates, gold core, gold stamps
                themeName = "Gold", isPrestige = true, unlockScore = int.MaxValue, coinPrice = 1500,
                backgroundColor    = new Color(0.05f, 0.04f, 0.03f, 1f),
                atmosphereColor    = new Color(1.00f, 0.82f, 0.10f, 0.22f),
                boardLeftColor     = new Color(0.28f, 0.20f, 0.04f, 1f),
                boardRightColor    = new Color(0.26f, 0.18f, 0.04f, 1f),
                boardFrameColor    = new Color(0.28f, 0.20f, 0.04f, 1f),
                mirrorLineColor    = new Color(1.00f, 0.88f, 0.20f, 0.78f),
                mirrorCoreColor    = new Color(1.00f, 0.97f, 0.86f, 0.98f),
                trayColor          = new Color(0.05f, 0.04f, 0.03f, 0.95f),
                pressureGaugeColor = new Color(0.8f, 0.55f, 0.25f, 0.9f),
                stampPalette       = new[]
                {
                    new Color(1.00f, 0.84f, 0.22f),
                    new Color(0.96f, 0.80f, 0.20f),
                    new Color(1.00f, 0.88f, 0.32f),
                    new Color(0.98f, 0.82f, 0.18f),
                    new Color(0.94f, 0.78f, 0.16f),
                    new Color(1.00f, 0.86f, 0.26f),
                },
            },
            new CosmeticTheme { // Platinum — prestige: silver plates, platinum core, light stamps
                themeName = "Platinum", isPrestige = true, unlockScore = int.MaxValue, coinPrice = 2500,
                backgroundColor    = new Color(0.04f, 0.05f, 0.07f, 1f),
                atmosphereColor    = new Color(0.75f, 0.80f, 0.95f, 0.22f),
                boardLeftColor     = new Color(0.18f, 0.20f, 0.28f, 1f),
                boardRightColor    = new Color(0.16f, 0.18f, 0.26f, 1f),
                boardFrameColor    = new Color(0.18f, 0.20f, 0.28f, 1f),
                mirrorLineColor    = new Color(0.82f, 0.88f, 1.00f, 0.76f),
                mirrorCoreColor    = new Color(0.96f, 0.97f, 1.00f, 0.98f),
                trayColor          = new Color(0.04f, 0.05f, 0.07f, 0.95f),
                pressureGaugeColor = new Color(0.75f, 0.5f, 0.3f, 0.9f),
                stampPalette       = new[]
                {
                    new Color(0.85f, 0.88f, 0.95f),
                    new Color(0.72f, 0.76f, 0.88f),
                    new Color(0.95f, 0.96f, 1.00f),
                    new Color(0.62f, 0.68f, 0.82f),
                    new Color(0.78f, 0.82f, 0.92f),
                    new Color(0.90f, 0.92f, 0.98f),
                },
            },
        };
    }
}
