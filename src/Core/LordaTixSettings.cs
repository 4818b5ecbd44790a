/*
 * Holds the player's audio, vibration and placement-guide preferences plus a launch counter. Each
 * is cached in static fields that load from SecurePrefs on first access and are written back and
 * saved immediately on every change. Older settings are read through MigrateIntFromPlain with
 * their legacy keys. The in-progress flag is not cached and is read from prefs on every call.
 */
namespace LordaTix.Core
{
    using System;
    using UnityEngine;

    public static class LordaTixSettings
    {
        private const string MusicKey = "settings.music.v2";
        private const string SfxKey = "settings.sfx.v2";
        private const string VibrationKey = "settings.vibration.v2";
        private const string AlwaysShowPlacementGuidesKey = "settings.alwaysshowplacementguides.v1";
        private const string LaunchCountKey = "settings.launchcount.v2";
        private const string LegacyMusicKey = "Zenvevik_MusicOn";
        private const string LegacySfxKey = "Zenvevik_SfxOn";
        private const string LegacyVibrationKey = "Zenvevik_VibrationOn";
        private const string LegacyLaunchCountKey = "Zenvevik_LaunchCount";
        private const string GameInProgressKey = "settings.gameinprogress.v2";

        /// <summary>
        /// Stays false until Initialize runs. EnsureLoaded uses it to trigger that load from any
        /// getter or setter.
        /// </summary>
        private static bool initialized;
        private static bool musicOn;
        private static bool sfxOn;
        private static bool vibrationOn;
        private static bool alwaysShowPlacementGuides;
        private static int launchCount;

        public static bool MusicOn
        {
            get
            {
                EnsureLoaded();
                return musicOn;
            }
            set
            {
                EnsureLoaded();
                musicOn = value;
                // The value is written and saved on every assignment, even when it is unchanged.
                // No change event exists for this setting.
                SecurePrefs.SetBool(MusicKey, value);
                SecurePrefs.Save();
            }
        }

        public static bool SfxOn
        {
            get
            {
                EnsureLoaded();
                return sfxOn;
            }
            set
            {
                EnsureLoaded();
                sfxOn = value;
                SecurePrefs.SetBool(SfxKey, value);
                SecurePrefs.Save();
            }
        }

        public static bool VibrationOn
        {
            get
            {
                EnsureLoaded();
                return vibrationOn;
            }
            set
            {
                EnsureLoaded();
                vibrationOn = value;
                SecurePrefs.SetBool(VibrationKey, value);
                SecurePrefs.Save();
            }
        }

        public static bool AlwaysShowPlacementGuides
        {
            get
            {
                EnsureLoaded();
                return alwaysShowPlacementGuides;
            }
            set
            {
                EnsureLoaded();
                // Assigning the current value returns early, so OnAlwaysShowPlacementGuidesChanged
                // fires only on a real change.
                if (alwaysShowPlacementGuides == value)
                {
                    return;
                }

                alwaysShowPlacementGuides = value;
                SecurePrefs.SetBool(AlwaysShowPlacementGuidesKey, value);
                SecurePrefs.Save();
                OnAlwaysShowPlacementGuidesChanged?.Invoke(value);
            }
        }

        public static event Action<bool> OnAlwaysShowPlacementGuidesChanged;

        public static int LaunchCount
        {
            get
            {
                EnsureLoaded();
                return launchCount;
            }
        }

        /// <summary>
        /// Rereads every value from prefs without checking initialized, so calling it again
        /// replaces the cached values. Music, sound effects and vibration default to on, and any
        /// nonzero stored integer counts as on. Placement guides default to true and the launch
        /// count to 0.
        /// </summary>
        public static void Initialize()
        {
            musicOn = SecurePrefs.MigrateIntFromPlain(LegacyMusicKey, MusicKey, defaultValue: 1) != 0;
            sfxOn = SecurePrefs.MigrateIntFromPlain(LegacySfxKey, SfxKey, defaultValue: 1) != 0;
            vibrationOn = SecurePrefs.MigrateIntFromPlain(LegacyVibrationKey, VibrationKey, defaultValue: 1) != 0;
            alwaysShowPlacementGuides = SecurePrefs.GetBool(AlwaysShowPlacementGuidesKey, defaultValue: true);
            launchCount = SecurePrefs.MigrateIntFromPlain(LegacyLaunchCountKey, LaunchCountKey, defaultValue: 0);
            initialized = true;
        }

        public static void IncrementLaunchCount()
        {
            EnsureLoaded();
            // The count is written and saved on each increment, so every launch that calls this is
            // recorded even if the app exits soon after.
            launchCount++;
            SecurePrefs.SetInt(LaunchCountKey, launchCount);
            SecurePrefs.Save();
        }

        // ── Home-skip preference ──────────────────────────────────────────────
        // Persist whether the player had a run in flight on last exit; the next
        // launch can route directly to Play when true, or Home when false.

        public static void SetGameInProgress(bool inProgress)
        {
            EnsureLoaded();
            SecurePrefs.SetBool(GameInProgressKey, inProgress);
            SecurePrefs.Save();
        }

        public static bool ShouldSkipHome()
        {
            EnsureLoaded();
            // Defaults to false, so a fresh install, or one where SetGameInProgress was never
            // called, opens Home.
            return SecurePrefs.GetBool(GameInProgressKey, defaultValue: false);
        }

        private static void EnsureLoaded()
        {
            if (!initialized)
            {
                Initialize();
            }
        }
    }
}
