using System;
using System.Linq;
using UnityEngine;

namespace LordaTix.Core
{
    /// <summary>
    /// Persisted coin balance, loaded lazily from secure prefs.
    /// </summary>
    public static class CoinWallet
    {
        /// <summary>
        /// The versioned key holds the balance; the legacy key is only read once to migrate an
        /// older plain value.
        /// </summary>
        private const string CoinsKey = "wallet.coins.v2";
        private const string LegacyCoinsKey = "LordaTix_Coins";
        public const int SwitchCost = 50;
        public static int ContinueCost { get; private set; } = 100;

        /// <summary>
        /// Sets the Continue price: the prestige price when <paramref name="hasPrestige"/> is true,
        /// the standard price otherwise.
        /// </summary>
        public static void SetPrestigeContinueCost(bool hasPrestige)
        {
            ContinueCost = hasPrestige ? 250 : 100;
        }

        public static int Balance
        {
            get
            {
                EnsureLoaded();
                return _balance;
            }
        }

        /// <summary>
        /// Reads Balance rather than the field so the lazy load runs first.
        /// </summary>
        public static bool CanAffordContinue => Balance >= ContinueCost;

        /// <summary>Fires with the new balance whenever it changes.</summary>
        public static Action<int> OnBalanceChanged;

        public static void Add(int amount)
        {
            // Zero and negative amounts are ignored, so Add can never lower the balance or fire a
            // change event.
            if (amount <= 0)
            {
                return;
            }

            EnsureLoaded();
            _balance += amount;
            Persist();
            OnBalanceChanged?.Invoke(_balance);
        }

        public static bool Spend(int amount)
        {
            EnsureLoaded();
            // A negative amount would raise the balance, so it is refused like an unaffordable
            // one.
            if (amount < 0)
            {
                return false;
            }

            if (_balance < amount)
            {
                return false;
            }

            _balance -= amount;
            Persist();
            OnBalanceChanged?.Invoke(_balance);
            return true;
        }

        private static void EnsureLoaded()
        {
            // The value -1 marks "not loaded yet"; a loaded balance is never below 0 because of
            // the clamp on load.
            if (_balance >= 0)
            {
                return;
            }

            // Clamped at 0 so a corrupt or negative stored value cannot become the -1 sentinel and
            // force endless reloads.
            _balance = Mathf.Max(0, SecurePrefs.MigrateIntFromPlain(LegacyCoinsKey, CoinsKey, 0));
        }

        private static void Persist()
        {
            // Saved on every change so a crash right after a spend or grant cannot lose it.
            SecurePrefs.SetInt(CoinsKey, _balance);
            SecurePrefs.Save();
        }

        /// <summary>
        /// Static fields survive across play sessions when domain reloading is disabled, so reset
        /// the cached balance, the Continue price and the listeners; the balance is re-loaded from
        /// persisted prefs on next access.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetOnDomainReload()
        {
            _balance = -1;
            ContinueCost = 100;
            OnBalanceChanged = null;
        }

        /// <summary>
        /// Starts at the -1 sentinel so the first read of Balance loads from prefs.
        /// </summary>
        private static int _balance = -1;
    }
}
