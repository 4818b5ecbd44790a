/*
 * Keeps the player's cosmetic progress: best score, selected theme index, unlocked sticker ids and
 * purchased theme indices. These are stored through SecurePrefs under the v2 keys, with the legacy
 * plain keys passed in for migration. Initialize must run first, because it loads the theme array
 * that CurrentTheme, CanSelectTheme, BuyTheme and SelectTheme index into. Buying and switching
 * themes spend coins through CoinWallet, and prestige ownership is pushed to CoinWallet on load
 * and on a prestige purchase.
 */
using UnityEngine;
using System.Collections.Generic;
using LordaTix.Core;

namespace LordaTix.Cosmetics
{
    public class LordaTixMuseum : MonoBehaviour
    {
        const string BestScoreKey = "museum.bestscore.v2";
        const string ThemeKey = "museum.theme.v2";
        const string StickersKey = "museum.stickers.v2";
        const string PurchasedThemesKey = "museum.purchased.v2";
        // legacy plain keys for one-time migration
        const string LegacyBestScoreKey = "LordaTix_BestScore";
        const string LegacyThemeKey = "LordaTix_SelectedTheme";
        const string LegacyStickersKey = "LordaTix_Stickers";
        const string LegacyPurchasedThemesKey = "LordaTix_PurchasedThemes";

        public int BestScore { get; private set; }
        public int SelectedThemeIndex { get; private set; }

        // Best score read without the one-time plain→secure migration, for the menu.
        public static int GetPersistedBestScore()
        {
            if (SecurePrefs.HasKey(BestScoreKey))
                return SecurePrefs.GetInt(BestScoreKey, 0);
            return UnityEngine.PlayerPrefs.GetInt(LegacyBestScoreKey, 0);
        }

        CosmeticTheme[] themes;
        /// <summary>
        /// Theme used for the current session; Initialize and SelectTheme clear it, so the next
        /// GetGameplayTheme call picks again.
        /// </summary>
        CosmeticTheme _sessionTheme;
        private HashSet<string> unlockedStickers = new HashSet<string>();
        private HashSet<int> purchasedThemes = new HashSet<int>();

        public CosmeticTheme CurrentTheme => themes[SelectedThemeIndex];
        public CosmeticTheme[] AllThemes => themes;

        public void Initialize()
        {
            _sessionTheme = null;
            themes = ThemeCatalog.GetThemes();
            BestScore = SecurePrefs.MigrateIntFromPlain(LegacyBestScoreKey, BestScoreKey, 0);
            // A stored index outside the catalog is clamped to the nearest end; for example, 12
            // with 10 themes becomes 9.
            SelectedThemeIndex = Mathf.Clamp(
                SecurePrefs.MigrateIntFromPlain(LegacyThemeKey, ThemeKey, 0), 0, themes.Length - 1);
            // Both loads add into the existing sets without clearing them.
            LoadStickers();
            LoadPurchasedThemes();
            // This call must follow LoadPurchasedThemes, since OwnsPrestigeTheme reads
            // purchasedThemes.
            CoinWallet.SetPrestigeContinueCost(OwnsPrestigeTheme);
        }

        public CosmeticTheme GetGameplayTheme()
        {
            if (_sessionTheme != null) return _sessionTheme;

            var cur = themes[SelectedThemeIndex];
            if (!cur.isRotating)
            {
                _sessionTheme = cur;
                return _sessionTheme;
            }

            // A rotating selection draws uniformly from the non-rotating themes whose unlockScore
            // isn't int.MaxValue, whether or not the player has unlocked them. With the catalog
            // that pool is Ocean through Neon. An empty pool falls back to the selected theme.
            var pool = new List<CosmeticTheme>();
            foreach (var t in themes)
                if (!t.isRotating && t.unlockScore != int.MaxValue) pool.Add(t);
            _sessionTheme = pool.Count > 0 ? pool[Random.Range(0, pool.Count)] : cur;
            return _sessionTheme;
        }

        /// <summary>
        /// JsonUtility needs an object at the top level, so the arrays are wrapped in these
        /// classes.
        /// </summary>
        [System.Serializable] class StickerData { public string[] stickers; }
        [System.Serializable] class PurchasedThemeData { public int[] indices; }

        // Call after a round to persist score and re-evaluate sticker unlocks.
        public void ReportScore(int score)
        {
            if (score > BestScore)
            {
                BestScore = score;
                SecurePrefs.SetInt(BestScoreKey, BestScore);
            }

            // The milestones test BestScore, not this round's score, so a best of 1200 yields
            // score_100, score_500 and score_1000 even after a low round. UnlockSticker writes
            // only new ids, and the Save below commits them.
            foreach (var m in new[] { 100, 500, 1000, 2000, 5000, 10000 })
                if (BestScore >= m) UnlockSticker($"score_{m}");

            SecurePrefs.Save();
        }

        public CosmeticTheme[] GetUnlockedThemes()
        {
            var list = new List<CosmeticTheme>();
            for (int i = 0; i < themes.Length; i++)
                if (CanSelectTheme(i)) list.Add(themes[i]);
            return list.ToArray();
        }

        public bool OwnsPrestigeTheme
        {
            get
            {
                if (themes == null) return false;
                for (int i = 0; i < themes.Length; i++)
                    if (themes[i].isPrestige && purchasedThemes.Contains(i)) return true;
                return false;
            }
        }

        public bool CanSelectTheme(int index)
        {
            if (index < 0 || index >= themes.Length) return false;
            if (themes[index].unlockScore == 0) return true; // always unlocked (Default)
            // A theme whose unlockScore is int.MaxValue passes this test only when BestScore
            // equals int.MaxValue, so in practice it needs a purchase.
            if (BestScore >= themes[index].unlockScore) return true;
            return purchasedThemes.Contains(index);
        }

        public bool HasPurchasedTheme(int index) => purchasedThemes.Contains(index);

        // Buys a theme with coins.
        public bool BuyTheme(int index)
        {
            if (index < 0 || index >= themes.Length) return false;
            // A price of 0 or less means the theme can't be bought. A theme already unlocked by
            // score can still be bought if it has a price. A failed Spend returns before
            // purchasedThemes changes.
            if (purchasedThemes.Contains(index)) return false;
            int price = themes[index].coinPrice;
            if (price <= 0) return false;
            if (!CoinWallet.Spend(price)) return false;
            purchasedThemes.Add(index);
            SavePurchasedThemes();
            if (themes[index].isPrestige)
                CoinWallet.SetPrestigeContinueCost(true);
            return true;
        }

        public bool SelectTheme(int index)
        {
            if (!CanSelectTheme(index)) return false;
            // Re-selecting the current theme returns true without charging.
            if (index == SelectedThemeIndex) return true;
            // owned prestige themes switch free; others cost 50 coins
            if (!(themes[index].isPrestige && purchasedThemes.Contains(index)) && !CoinWallet.Spend(50)) return false;
            SelectedThemeIndex = index;
            _sessionTheme = null;
            SecurePrefs.SetInt(ThemeKey, index);
            SecurePrefs.Save();
            return true;
        }

        void UnlockSticker(string stickerId)
        {
            // HashSet.Add returns false for a known id, so a duplicate causes no write.
            if (unlockedStickers.Add(stickerId)) SaveStickers();
        }

        public bool HasSticker(string stickerId) => unlockedStickers.Contains(stickerId);

        void LoadStickers()
        {
            var json = SecurePrefs.MigrateStringFromPlain(LegacyStickersKey, StickersKey, "");
            if (string.IsNullOrEmpty(json)) return;
            var data = JsonUtility.FromJson<StickerData>(json);
            // JSON without a stickers array is ignored.
            if (data?.stickers == null) return;
            foreach (var s in data.stickers) unlockedStickers.Add(s);
        }

        void SaveStickers()
        {
            var data = new StickerData { stickers = new List<string>(unlockedStickers).ToArray() };
            SecurePrefs.SetString(StickersKey, JsonUtility.ToJson(data));
        }

        void LoadPurchasedThemes()
        {
            var json = SecurePrefs.MigrateStringFromPlain(LegacyPurchasedThemesKey, PurchasedThemesKey, "");
            if (string.IsNullOrEmpty(json)) return;
            var data = JsonUtility.FromJson<PurchasedThemeData>(json);
            if (data?.indices == null) return;
            foreach (var i in data.indices) purchasedThemes.Add(i);
        }

        void SavePurchasedThemes()
        {
            var data = new PurchasedThemeData { indices = new List<int>(purchasedThemes).ToArray() };
            SecurePrefs.SetString(PurchasedThemesKey, JsonUtility.ToJson(data));
            // Purchases are saved immediately; SaveStickers instead relies on the Save in
            // ReportScore.
            SecurePrefs.Save();
        }
    }
}
