/*
 * Shows a full-screen company splash through immediate-mode GUI before the first scene loads, and
 * reports when it ends. A BeforeSceneLoad hook creates one hidden host object that survives scene
 * loads. The static hasStarted and hasFinished flags let WaitForCompletion callers reuse that host
 * instead of making a second one. Awake builds a one-pixel background texture and a recolored logo
 * texture. Start then moves alpha and scale through settle, fade-in, hold and fade-out phases
 * while OnGUI draws them and swallows input. At the end FinishOnce raises Completed a single time,
 * and the host destroys itself and its textures.
 */
using System;
using System.Collections;
using UnityEngine;

namespace EvriVel.Branding
{
    /// <summary>Fast, branded company splash. It is shown once per run before the first scene.</summary>
    public sealed partial class EvriVelOfficialSplash : MonoBehaviour
    {
        public static readonly Color32 BackgroundColor = new Color32(0x07, 0x0B, 0x10, 0xFF);
        public static readonly Color32 PlatinumColor = new Color32(0xB8, 0xBC, 0xC0, 0xFF);
        /// <summary>
        /// Raised from FinishOnce after hasFinished is set, so a handler added after the splash
        /// ends will not see that call; check HasFinished first.
        /// </summary>
        public static event Action Completed;
        public static bool HasFinished => hasFinished;

        private float logoScale = InitialLogoScale;

        /// <summary>
        /// SubsystemRegistration runs before BeforeSceneLoad, so leftover flags and subscribers are
        /// cleared before ShowBeforeFirstScene checks them.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetForNewRun()
        {
            hasStarted = false;
            hasFinished = false;
            Completed = null;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void ShowBeforeFirstScene()
        {
            EnsureShown();
        }

        public static IEnumerator WaitForCompletion()
        {
            EnsureShown();
            while (!hasFinished) yield return null;
        }

        static void EnsureShown()
        {
            if (hasStarted || hasFinished) return;
            hasStarted = true;
            // Batch mode has no screen to draw on, so the splash is marked finished at once and
            // WaitForCompletion does not wait forever.
            if (Application.isBatchMode) { FinishOnce(); return; }
            var host = new GameObject("EvriVel Official Company Splash");
            host.hideFlags = HideFlags.DontSave;
            // The host must outlive the scene load that BootInitializer starts while the splash is
            // still animating.
            DontDestroyOnLoad(host);
            host.AddComponent<EvriVelOfficialSplash>();
        }

        void Awake()
        {
            backgroundTexture = new Texture2D(1, 1, TextureFormat.RGBA32, false, false)
            {
                name = "EvriVel Splash Background #070B10", filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp
            };
            backgroundTexture.SetPixel(0, 0, BackgroundColor);
            // Passing true for the second argument of Apply makes the texture non-readable and
            // drops its CPU copy once uploaded.
            backgroundTexture.Apply(false, true);

            // Any failure here is logged rather than thrown, so the timed sequence in Start still
            // runs and the splash still finishes.
            try
            {
                byte[] png = Convert.FromBase64String(EmbeddedLogoPngBase64);
                logoTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false, false)
                {
                    name = "EvriVel Official Platinum Logo 768x1197", filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp
                };
                if (!ImageConversion.LoadImage(logoTexture, png, false))
                    throw new InvalidOperationException("Unity could not decode the embedded EvriVel PNG.");
                Color32[] pixels = logoTexture.GetPixels32();
                // Every pixel that is not fully transparent takes the platinum RGB and keeps its
                // own alpha, so soft edges survive; (12, 40, 200, 128) becomes (184, 188, 192,
                // 128).
                for (int i = 0; i < pixels.Length; i++)
                {
                    if (pixels[i].a == 0) continue;
                    pixels[i].r = PlatinumColor.r;
                    pixels[i].g = PlatinumColor.g;
                    pixels[i].b = PlatinumColor.b;
                }
                logoTexture.SetPixels32(pixels);
                logoTexture.Apply(false, true);
            }
            catch (Exception exception)
            {
                Debug.LogError("[EvriVel Splash] Embedded logo could not be loaded: " + exception.Message);
            }
        }

        IEnumerator Start()
        {
            logoAlpha = 0f;
            logoScale = InitialLogoScale;
            // Realtime waits and unscaled delta time keep the splash running even when
            // Time.timeScale is 0.
            yield return new WaitForSecondsRealtime(BackgroundSettleDuration);
            yield return Animate(FadeInDuration, delegate(float progress)
            {
                float eased = EaseOutCubic(progress);
                logoAlpha = eased;
                // Scale grows from InitialLogoScale to 1 along the same curve as alpha; at
                // progress 0.5 the eased value is 0.875, so scale is 87.5% of the way to 1.
                logoScale = Mathf.LerpUnclamped(InitialLogoScale, 1f, eased);
            });
            // Exact end values are forced before the hold, whatever the last frame delivered.
            logoAlpha = 1f; logoScale = 1f;
            yield return new WaitForSecondsRealtime(HoldDuration);
            yield return Animate(FadeOutDuration, delegate(float progress)
            {
                logoAlpha = 1f - SmoothStep(progress);
                logoScale = 1f;
            });
            logoAlpha = 0f;
            // FinishOnce comes before Destroy so WaitForCompletion loops see hasFinished on their
            // next frame.
            FinishOnce();
            Destroy(gameObject);
        }

        static IEnumerator Animate(float duration, Action<float> update)
        {
            // A zero or negative duration jumps straight to the end state instead of dividing by
            // zero.
            if (duration <= 0f) { update(1f); yield break; }
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.unscaledDeltaTime;
                update(Mathf.Clamp01(elapsed / duration));
                yield return null;
            }
            update(1f);
        }

        void OnGUI()
        {
            // Drawing stops as soon as the splash is finished, covering the frame before Destroy
            // takes effect.
            if (hasFinished || Event.current == null) return;
            // Lower GUI.depth draws on top, so the splash covers every other OnGUI layer.
            GUI.depth = int.MinValue;
            if (Event.current.type == EventType.Repaint)
            {
                Color previous = GUI.color;
                GUI.color = Color.white;
                if (backgroundTexture != null) GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), backgroundTexture, ScaleMode.StretchToFill, false);
                if (logoTexture != null && logoAlpha > 0f)
                {
                    float height = Mathf.Min(Screen.width, Screen.height) * LogoHeightAsShortEdgeFraction * logoScale;
                    // Width keeps the logo's 768:1197 aspect ratio; a height of 600 pixels gives a
                    // width of about 385.
                    float width = height * 768f / 1197f;
                    Rect logoRect = new Rect((Screen.width - width) * .5f, (Screen.height - height) * .5f, width, height);
                    GUI.color = new Color(1f, 1f, 1f, logoAlpha);
                    GUI.DrawTexture(logoRect, logoTexture, ScaleMode.StretchToFill, true);
                }
                GUI.color = previous;
            }
            // Mouse and key events are consumed so IMGUI controls underneath do not react while
            // the splash is visible.
            if (Event.current.isMouse || Event.current.isKey) Event.current.Use();
        }

        void OnDestroy()
        {
            // Both textures were created at runtime and are not assets, so they must be destroyed
            // here or they would stay in memory.
            if (backgroundTexture != null) Destroy(backgroundTexture);
            if (logoTexture != null) Destroy(logoTexture);
        }

        static float EaseOutCubic(float value)
        {
            float inverse = 1f - Mathf.Clamp01(value);
            // Fast start and slow finish: an input of 0.5 gives 1 - 0.5³ = 0.875.
            return 1f - inverse * inverse * inverse;
        }

        static float SmoothStep(float value)
        {
            value = Mathf.Clamp01(value);
            // The classic 3v² - 2v³ curve: 0.25 gives 0.15625 and 0.5 gives 0.5, so the fade-out
            // is gentle at both ends.
            return value * value * (3f - 2f * value);
        }

        static void FinishOnce()
        {
            // Keeps the flag and the Completed event single-shot, whether the call comes from
            // batch mode or from the end of Start.
            if (hasFinished) return;
            hasFinished = true;
            Completed?.Invoke();
        }
    }
}
