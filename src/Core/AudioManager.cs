/*
 * Plays the game's music bed and sound effects in response to events raised by the manager.
 * Initialize must run first: it fills unassigned clips from Resources, sets up the music source,
 * subscribes sounds to the placement, clear, heat-ramp and run-end events, and then applies
 * settings. Each frame, Update eases the music volume toward a target that is lowered while the
 * game is paused and for a short hold after a clear sound. ApplySettings can be called again
 * whenever the music toggle changes.
 */
using UnityEngine;

namespace LordaTix.Core
{
    public class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// Resources path loaded when no gameplay music clip is assigned; it also appears in the
        /// warning logged when that load finds nothing.
        /// </summary>
        private const string DefaultMusicResource = "Ivory_Clockwork";

        public const float MusicBedVolume = 0.3f;
        public const float SfxBusVolume = 0.72f;

        public const float UiTapVolumeScale = 0.5f;
        public const float PlacementVolumeScale = 0.72f;
        public const float ClearVolumeScale = 0.6f;
        private const float HeatRampVolumeScale = 0.62f;
        private const float FailVolumeScale = 0.72f;
        private const float RetryVolumeScale = 0.55f;
        /// <summary>
        /// Duck gains multiply: paused during a clear hold gives 0.3 × 0.72 × 0.84 ≈ 0.18 music
        /// volume.
        /// </summary>
        private const float ClearMusicDuckGain = 0.84f;
        private const float PauseMusicGain = 0.72f;
        private const float ClearDuckHoldSeconds = 0.22f;
        private const float MusicDuckAttackSeconds = 0.025f;
        private const float MusicDuckReleaseSeconds = 0.36f;

        [Header("Sources")]
        [SerializeField] private AudioSource musicSource;
        [SerializeField] private AudioSource sfxSource;

        [Header("Music")]
        [SerializeField] private AudioClip gameplayMusicClip;

        [Header("SFX Clips")]
        [SerializeField] private AudioClip placeClip;
        [SerializeField] private AudioClip clearClip;
        [SerializeField] private AudioClip heatRampClip;
        [SerializeField] private AudioClip failClip;
        [SerializeField] private AudioClip retryClip;
        [SerializeField] private AudioClip uiTapClip;

        private LordaTixManager mgr;
        /// <summary>
        /// Tells ApplySettings whether to call Play or UnPause; it is reset whenever the music clip
        /// is swapped.
        /// </summary>
        private bool musicStarted;
        /// <summary>
        /// End of the clear duck, kept in unscaled time so it still expires while timeScale is
        /// zero.
        /// </summary>
        private float musicDuckUntil;
        /// <summary>
        /// SmoothDamp's velocity state, carried between frames.
        /// </summary>
        private float musicVolumeVelocity;

        public AudioSource MusicSource
        {
            get { return musicSource; }
        }

        public AudioSource SfxSource
        {
            get { return sfxSource; }
        }

        public void Initialize(LordaTixManager manager)
        {
            mgr = manager;
            LoadDefaultClips();
            ConfigureMusicSource();

            mgr.OnTilePlaced += delegate(Data.HeatTile _, Vector2Int __) { PlaySFX(placeClip, PlacementVolumeScale); };
            mgr.OnRegionsCleared += HandleRegionsCleared;
            mgr.OnHeatRamp += delegate() { PlaySFX(heatRampClip, HeatRampVolumeScale); };
            mgr.OnRunEnded += delegate(string _, int __) { PlaySFX(failClip, FailVolumeScale); };

            // Runs last so it sees the clip that ConfigureMusicSource put on the music source.
            ApplySettings();
        }

        private void Update()
        {
            if (musicSource == null)
            {
                return;
            }

            float duckGain = 1f;
            // A near-zero timeScale counts as paused.
            if (Time.timeScale <= 0.001f)
            {
                duckGain *= PauseMusicGain;
            }
            if (Time.unscaledTime < musicDuckUntil)
            {
                duckGain *= ClearMusicDuckGain;
            }

            float targetVolume = MusicBedVolume * duckGain;
            // Falling volume uses the 0.025 s attack and rising volume the 0.36 s release, so
            // ducks bite fast and recover slowly.
            float smoothTime = targetVolume < musicSource.volume
                ? MusicDuckAttackSeconds
                : MusicDuckReleaseSeconds;
            // Unscaled delta keeps the fade moving while the game is paused; the infinite max
            // speed leaves only smoothTime to limit it.
            musicSource.volume = Mathf.SmoothDamp(
                musicSource.volume,
                targetVolume,
                ref musicVolumeVelocity,
                smoothTime,
                float.PositiveInfinity,
                Time.unscaledDeltaTime);
        }

        /// <summary>
        /// Inspector-assigned clips win; the heat-ramp, fail and retry clips get no fallback, so
        /// PlaySFX skips them when they are unset.
        /// </summary>
        private void LoadDefaultClips()
        {
            if (gameplayMusicClip == null)
            {
                gameplayMusicClip = Resources.Load<AudioClip>(DefaultMusicResource);
            }

            if (placeClip == null) { placeClip = Resources.Load<AudioClip>("Sound/DM-CGS-31"); }
            if (clearClip == null) { clearClip = Resources.Load<AudioClip>("Sound/DM-CGS-33"); }
            if (uiTapClip == null) { uiTapClip = Resources.Load<AudioClip>("Sound/DM-CGS-01"); }

            if (gameplayMusicClip == null)
            {
                Debug.LogWarning("[LordaTix] Gameplay music Resources/" + DefaultMusicResource + " was not found.");
            }
        }

        private void ConfigureMusicSource()
        {
            if (musicSource == null)
            {
                return;
            }

            musicSource.playOnAwake = false;
            musicSource.loop = true;
            musicSource.spatialBlend = 0f;
            // Starts from the bed volume with zero velocity, so Update eases from a known state.
            musicSource.volume = MusicBedVolume;
            musicVolumeVelocity = 0f;

            // Playback stops only when the clip actually changes; re-running with the same clip
            // leaves the current play position and musicStarted as they are.
            if (musicSource.clip != gameplayMusicClip)
            {
                musicSource.Stop();
                musicSource.clip = gameplayMusicClip;
                musicStarted = false;
            }
        }

        public void ApplySettings()
        {
            if (musicSource != null)
            {
                bool on = LordaTixSettings.MusicOn;
                musicSource.mute = !on;
                // With music off, or with no clip, the source is muted and paused if it had
                // started; a source that never started simply stays stopped.
                if (on && musicSource.clip != null)
                {
                    if (musicStarted)
                    {
                        musicSource.UnPause();
                    }
                    else
                    {
                        musicSource.Play();
                        musicStarted = true;
                    }
                }
                else if (musicStarted)
                {
                    musicSource.Pause();
                }
            }

            if (sfxSource != null)
            {
                // The SFX toggle is not applied through mute; PlaySFX checks SfxOn on every call
                // instead.
                sfxSource.mute = false;
                sfxSource.playOnAwake = false;
                sfxSource.spatialBlend = 0f;
                sfxSource.priority = 64;
                sfxSource.volume = SfxBusVolume;
            }
        }

        private void HandleRegionsCleared(System.Collections.Generic.List<System.Collections.Generic.List<Vector2Int>> clearedRegions)
        {
            // Several clear events in the same frame produce a single clear sound.
            if (lastClearSfxFrame == Time.frameCount)
            {
                return;
            }

            lastClearSfxFrame = Time.frameCount;
            if (sfxSource != null)
            {
                // Stopping the shared SFX source cuts any one-shots still playing, such as a
                // placement sound from the same move, before the clear sound starts.
                sfxSource.Stop();
            }

            if (PlaySFX(clearClip, ClearVolumeScale))
            {
                // Max keeps an end time that is already later; for example, a clear at t = 10
                // ducks the music until 10.22.
                musicDuckUntil = Mathf.Max(
                    musicDuckUntil,
                    Time.unscaledTime + ClearDuckHoldSeconds);
            }
        }

        /// <summary>
        /// Returns whether a sound was started; the scale is clamped to 0..1 and then multiplied by
        /// the source volume, so a placement plays at 0.72 × 0.72 ≈ 0.52.
        /// </summary>
        private bool PlaySFX(AudioClip clip, float volumeScale)
        {
            if (!LordaTixSettings.SfxOn || clip == null || sfxSource == null)
            {
                return false;
            }
            sfxSource.PlayOneShot(clip, Mathf.Clamp01(volumeScale));
            return true;
        }

        public void PlayUITap() { PlaySFX(uiTapClip, UiTapVolumeScale); }
        public void PlayRetry() { PlaySFX(retryClip, RetryVolumeScale); }

        /// <summary>
        /// Starts at -1 so that a clear on frame 0 still plays.
        /// </summary>
        private int lastClearSfxFrame = -1;
    }
}
