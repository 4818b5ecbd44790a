/*
 * Builds the home screen at startup. Awake resizes the gear button, places the logo and applies
 * the background artwork. Start then sets up tap audio, reapplies the theme (camera clear colour,
 * glow visibility, button artwork and the stacked button layout), hooks up the play, gear and
 * more-games buttons, and hides the store button, coin HUD and settings panel. Scene children are
 * found by GameObject name, so a renamed object is silently skipped. The loaded logo and button
 * sprites live in static caches that are shared across instances, while the background sprite is
 * cached per instance.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using LordaTix.Core;
using LordaTix.Data;

namespace LordaTix.UI
{
    /// <summary>
    /// Drives the Home scene. Applies the logo, background and button artwork
    /// and wires the play, settings and more-games buttons.
    /// </summary>
    public class HomeController : MonoBehaviour
    {
        [Header("Buttons")]
        [SerializeField] private Button playButton;
        [SerializeField] private Button gearButton;
        [SerializeField] private Button storeButton;

        [Header("Coin HUD (hidden — kept for scene wiring)")]
        [SerializeField] private Image coinHudIcon;
        [SerializeField] private TextMeshProUGUI coinHudCount;

        [Header("More Games")]
        [SerializeField] private Button moreGamesButton;
        /// <summary>
        /// Used by OnMoreGamesPressed; when null or empty, a fixed address is opened instead.
        /// </summary>
        [SerializeField] private string moreGamesUrl = "https://more-games.example/";

        [Header("Settings Panel")]
        [SerializeField] private HomeSettingsPanel settingsPanel;

        [Header("Audio")]
        [SerializeField] private AudioSource sfxSource;
        [SerializeField] private AudioClip uiTapClip;

        /// <summary>
        /// Anchors are fractions of the parent's height; the logo and the button stack are each
        /// then moved up by HomeContentVerticalOffset from these anchor points.
        /// </summary>
        private const float HomeLogoAnchorY = 0.64f;
        private const float ActionStackAnchorY = 0.23f;
        private static readonly Vector2 HomeLogoSize = new Vector2(900f, 580f);
        /// <summary>
        /// The artwork heights are 0.33 and 0.315 of their widths, matching the button images'
        /// proportions.
        /// </summary>
        private static readonly Vector2 PlayButtonArtworkSize = new Vector2(616f, 203.28f);
        private static readonly Vector2 MoreGamesButtonArtworkSize = new Vector2(440f, 138.6f);
        private static readonly Vector2 ActionStackSize = new Vector2(800f, 420f);
        private const float ActionButtonSpacing = 16f;
        private const float HomeContentVerticalOffset = 100f;
        private const string HomeBackgroundResource = "lordatix-background-4k";
        /// <summary>
        /// Width over height (0.5625) for portrait artwork, fed to the AspectRatioFitter.
        /// </summary>
        private const float HomeBackgroundAspect = 9f / 16f;
        private Sprite homeBackgroundSprite;
        private static Sprite s_homeLogoSprite;
        private static Sprite s_playButtonSprite;
        private static Sprite s_moreGamesButtonSprite;

        /// <summary>
        /// Runs before a scene loads in each play session, clearing the static sprite caches, which
        /// otherwise keep their values when domain reload is off.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetArtworkCache()
        {
            s_homeLogoSprite = null;
            s_playButtonSprite = null;
            s_moreGamesButtonSprite = null;
        }

        private void Awake()
        {
            if (gearButton != null)
            {
                RectTransform gearRect = gearButton.GetComponent<RectTransform>();
                if (gearRect != null) gearRect.sizeDelta = new Vector2(110f, 110f);
                Image gearGraphic = gearButton.GetComponent<Image>();
                if (gearGraphic != null)
                {
                    gearGraphic.color = Color.white;
                    gearButton.targetGraphic = gearGraphic;
                }
                // With no transition, pressing the gear causes no tint or sprite swap.
                gearButton.transition = Selectable.Transition.None;
            }
            SwapHomeLogo();
            ApplyHomeBackground();
        }

        private void SwapHomeLogo()
        {
            // A sprite can still exist while its texture has been destroyed, so both are checked
            // before reusing the cache.
            if (s_homeLogoSprite == null || s_homeLogoSprite.texture == null)
            {
                Texture2D tex = Resources.Load<Texture2D>("LordaTix logo");
                if (tex == null) return;
                // Pivot is centred; the last argument sets 100 texture pixels per sprite unit.
                s_homeLogoSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one * 0.5f, HomeContentVerticalOffset);
                s_homeLogoSprite.name = "LordaTixLogo";
            }
            // The true argument also searches inactive children, so a logo that starts disabled is
            // still found.
            Image[] images = GetComponentsInChildren<Image>(true);
            foreach (Image img in images)
            {
                if (img == null || img.name != "GameLogo") continue;
                img.sprite = s_homeLogoSprite;
                img.color = Color.white;
                img.preserveAspect = true;
                RectTransform r = img.rectTransform;
                r.anchorMin = new Vector2(0.5f, HomeLogoAnchorY);
                r.anchorMax = new Vector2(0.5f, HomeLogoAnchorY);
                r.pivot = Vector2.one * 0.5f;
                r.anchoredPosition = new Vector2(0f, HomeContentVerticalOffset);
                r.sizeDelta = HomeLogoSize;
                // Only the first image named GameLogo is changed.
                return;
            }
        }

        /// <summary>
        /// Returns true only when an image named Background exists and artwork loaded. It first
        /// tries a sprite asset and falls back to building a sprite from a texture of the same
        /// name. The method runs in Awake and again from ApplyLightTheme; the second call reuses
        /// the cached sprite.
        /// </summary>
        private bool ApplyHomeBackground()
        {
            if (homeBackgroundSprite == null || homeBackgroundSprite.texture == null)
            {
                homeBackgroundSprite = Resources.Load<Sprite>(HomeBackgroundResource);
                if (homeBackgroundSprite == null)
                {
                    Texture2D tex = Resources.Load<Texture2D>(HomeBackgroundResource);
                    if (tex != null)
                    {
                        homeBackgroundSprite = Sprite.Create(
                            tex,
                            new Rect(0, 0, tex.width, tex.height),
                            Vector2.one * 0.5f,
                            HomeContentVerticalOffset);
                        homeBackgroundSprite.name = "LordaTixHomeBackground";
                    }
                }
            }

            Image[] images = GetComponentsInChildren<Image>(true);
            Image background = null;
            foreach (Image img in images)
            {
                if (img != null && img.name == "Background")
                {
                    background = img;
                    break;
                }
            }

            bool hasArtwork = background != null && homeBackgroundSprite != null;
            if (background != null)
            {
                AspectRatioFitter fitter = background.GetComponent<AspectRatioFitter>();
                if (hasArtwork)
                {
                    background.sprite = homeBackgroundSprite;
                    background.color = Color.white;
                    background.type = Image.Type.Simple;
                    background.preserveAspect = false;
                    background.raycastTarget = false;
                    // Moves the background first among its siblings, so it draws behind the rest
                    // of the UI.
                    background.rectTransform.SetAsFirstSibling();

                    if (fitter == null)
                        fitter = background.gameObject.AddComponent<AspectRatioFitter>();
                    // EnvelopeParent makes the image cover its parent while keeping the ratio; for
                    // a 1200x1920 parent it becomes 1200 wide and about 2133 tall, extending past
                    // the top and bottom.
                    fitter.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
                    fitter.aspectRatio = HomeBackgroundAspect;
                }
                else
                {
                    // Without artwork the fitter is disabled so it cannot fight the full-stretch
                    // anchors set below.
                    if (fitter != null)
                        fitter.aspectMode = AspectRatioFitter.AspectMode.None;
                    RectTransform rect = background.rectTransform;
                    rect.anchorMin = Vector2.zero;
                    rect.anchorMax = Vector2.one;
                    rect.offsetMin = Vector2.zero;
                    rect.offsetMax = Vector2.zero;
                }
            }

            // The glow images only show with the flat fallback background.
            foreach (Image img in images)
            {
                if (img == null) continue;
                if (img.name == "TopGlow" || img.name == "CenterGlow")
                    img.gameObject.SetActive(!hasArtwork);
            }

            return hasArtwork;
        }

        private void Start()
        {
            // Fall back to the bundled tap clip and set the SFX source up as a
            // non-spatial source that does not play on its own.
            if (uiTapClip == null)
                uiTapClip = Resources.Load<AudioClip>("Sound/DM-CGS-01");
            if (sfxSource != null)
            {
                sfxSource.playOnAwake = false;
                sfxSource.spatialBlend = 0f;
                // In Unity a lower priority number is more important; 64 ranks above the default
                // 128.
                sfxSource.priority = 64;
                sfxSource.volume = AudioManager.SfxBusVolume;
            }

            // Apply the light theme: background artwork or flat fill, glow
            // handling, and the play / more-games button artwork.
            ApplyLightTheme();
            // Listeners added here are removed in OnDestroy.
            if (playButton != null)
                playButton.onClick.AddListener(OnPlayPressed);
            if (gearButton != null)
                gearButton.onClick.AddListener(OnGearPressed);
            // Store was removed from Home; strip any leftover scene wiring.
            if (storeButton != null)
            {
                // RemoveAllListeners clears only runtime listeners; deactivating the object also
                // stops any inspector-wired ones from firing.
                storeButton.onClick.RemoveAllListeners();
                storeButton.gameObject.SetActive(false);
            }
            // Coin pill is hidden from the home screen.
            if (coinHudIcon != null)
                coinHudIcon.gameObject.SetActive(false);
            if (coinHudCount != null)
                coinHudCount.gameObject.SetActive(false);

            // Start with the settings panel hidden.
            if (settingsPanel != null)
                settingsPanel.Hide();
            if (moreGamesButton != null)
                moreGamesButton.onClick.AddListener(OnMoreGamesPressed);
        }

        private void OnPlayPressed()
        {
            // fire UI tap BEFORE load (which destroys scene-bound sources)
            PlayPersistentOneShot(uiTapClip);
            // Single-mode loading unloads this scene, including sfxSource, which is why the tap
            // goes through the persistent one-shot.
            SceneManager.LoadScene(SceneNames.Gameplay);
        }

        /// <summary>
        /// Plays a clip on a self-destruct GameObject so it survives the scene
        /// load. Used by the Play button so the tap is heard before the
        /// next scene tears this one down.
        /// </summary>
        private static void PlayPersistentOneShot(AudioClip clip)
        {
            // Uses the same SfxOn setting as PlayUITap, so a muted player hears nothing on either
            // path.
            if (clip == null || !LordaTixSettings.SfxOn) return;
            GameObject go = new GameObject("OneShotSfx");
            Object.DontDestroyOnLoad(go);
            AudioSource src = go.AddComponent<AudioSource>();
            src.clip = clip;
            src.volume = AudioManager.SfxBusVolume;
            src.spatialBlend = 0f;
            src.priority = 64;
            // Playback loudness is the bus volume times UiTapVolumeScale.
            src.PlayOneShot(clip, AudioManager.UiTapVolumeScale);
            // The object outlives the clip by 0.1 s; for example, a 0.25 s clip is destroyed after
            // 0.35 s.
            Object.Destroy(go, clip.length + 0.1f);
        }

        private void OnGearPressed()
        {
            PlayUITap();
            if (settingsPanel != null)
                settingsPanel.Show();
        }

        private void OnMoreGamesPressed()
        {
            PlayUITap();
            Application.OpenURL(string.IsNullOrEmpty(moreGamesUrl) ? "https://more-games.example/" : moreGamesUrl);
        }

        private void ApplyLightTheme()
        {
            // Background artwork was already applied in Awake; this call returns the cached result
            // and repeats the setup in case children changed in between.
            bool hasArtwork = ApplyHomeBackground();

            // Camera + background fill.
            if (Camera.main != null)
            {
                // A solid clear colour fills any screen area the UI does not cover.
                Camera.main.clearFlags = CameraClearFlags.SolidColor;
                Camera.main.backgroundColor = UIManager.SceneBg;
            }

            // Repaint root panel: background + glow styling.
            Image[] images = GetComponentsInChildren<Image>(true);
            foreach (Image img in images)
            {
                if (img == null) continue;
                string n = img.name;
                if (n == "Background")
                {
                    // With artwork the image is left untinted; otherwise it becomes a flat fill in
                    // the scene colour.
                    img.color = hasArtwork ? Color.white : UIManager.SceneBg;
                }
                else if (n == "TopGlow" || n == "CenterGlow")
                {
                    // Hide the glow blobs when background artwork is present;
                    // otherwise tint them nearly transparent.
                    img.gameObject.SetActive(!hasArtwork);
                    if (!hasArtwork) img.color = new Color(0.30f, 0.40f, 0.55f, 0.06f);
                }
            }

            // The colour argument is used only when neither a sprite nor a texture named
            // play-button loads.
            ApplyButtonArtwork(playButton, "play-button", "PlayButtonArtwork", ref s_playButtonSprite, PlayButtonArtworkSize, new Color32(232, 90, 78, 255));

            // Gear stays an icon-only target with an untinted image.
            if (gearButton != null)
            {
                Image gearImage = gearButton.GetComponent<Image>();
                if (gearImage != null) gearImage.color = Color.white;
            }

            ApplyButtonArtwork(moreGamesButton, "more-games-button", "MoreGamesButtonArtwork", ref s_moreGamesButtonSprite, MoreGamesButtonArtworkSize, new Color32(79, 168, 224, 255));

            ResizeActionStack();
        }

        /// <summary>
        /// Caches the sprite through the ref parameter, so the caller's static field keeps it for
        /// later instances. It then styles the button for either the artwork or a flat colour
        /// fallback and sizes it.
        /// </summary>
        private static void ApplyButtonArtwork(Button button, string resourceName, string runtimeName, ref Sprite cachedSprite, Vector2 size, Color fallbackColor)
        {
            if (button == null) return;

            if (cachedSprite == null || cachedSprite.texture == null)
            {
                cachedSprite = Resources.Load<Sprite>(resourceName);
                if (cachedSprite == null)
                {
                    Texture2D tex = Resources.Load<Texture2D>(resourceName);
                    if (tex != null)
                    {
                        cachedSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one * 0.5f, HomeContentVerticalOffset);
                        cachedSprite.name = runtimeName;
                    }
                }
            }

            Image img = button.GetComponent<Image>();
            TextMeshProUGUI label = button.GetComponentInChildren<TextMeshProUGUI>(true);
            bool hasArtwork = cachedSprite != null;
            if (img != null)
            {
                if (hasArtwork)
                {
                    img.sprite = cachedSprite;
                    img.color = Color.white;
                    img.type = Image.Type.Simple;
                    img.preserveAspect = true;
                }
                else
                {
                    img.color = fallbackColor;
                    img.preserveAspect = false;
                }
                // The button stays clickable in both branches because the image is always its
                // raycast target graphic.
                img.raycastTarget = true;
                button.targetGraphic = img;
            }
            if (label != null)
            {
                // The text label is shown only on the flat-colour fallback, and is hidden together
                // with its object when artwork is used.
                label.enabled = !hasArtwork;
                label.gameObject.SetActive(!hasArtwork);
                if (!hasArtwork) label.color = Color.white;
            }

            RectTransform rt = button.GetComponent<RectTransform>();
            if (rt != null)
            {
                rt.sizeDelta = size;
            }

            // A parent layout group reads the preferred size, so it is set to match sizeDelta.
            LayoutElement le = button.GetComponent<LayoutElement>();
            if (le != null)
            {
                le.preferredWidth = size.x;
                le.preferredHeight = size.y;
            }
        }

        private void ResizeActionStack()
        {
            // Runs only when both buttons exist and share the same parent; otherwise the stack is
            // left as the scene set it.
            if (playButton == null || moreGamesButton == null) return;
            if (playButton.transform.parent != moreGamesButton.transform.parent) return;

            RectTransform stack = playButton.transform.parent as RectTransform;
            if (stack == null) return;

            stack.anchorMin = new Vector2(0.5f, ActionStackAnchorY);
            stack.anchorMax = new Vector2(0.5f, ActionStackAnchorY);
            stack.pivot = Vector2.one * 0.5f;
            stack.anchoredPosition = new Vector2(0f, HomeContentVerticalOffset);
            // The 420-unit height fits both buttons and the gap: 203.28 + 16 + 138.6 = 357.88.
            stack.sizeDelta = ActionStackSize;

            VerticalLayoutGroup layout = stack.GetComponent<VerticalLayoutGroup>();
            if (layout != null)
                layout.spacing = ActionButtonSpacing;

            // Forces the layout to rebuild now, so the new sizes and spacing apply in this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(stack);
        }

        public void PlayUITap()
        {
            // Plays through the scene's own source, so it can be cut off if the scene unloads;
            // OnPlayPressed uses the persistent one-shot instead.
            if (uiTapClip != null && sfxSource != null && LordaTixSettings.SfxOn)
            {
                sfxSource.PlayOneShot(uiTapClip, AudioManager.UiTapVolumeScale);
            }
        }

        /// <summary>
        /// Removes the listeners that Start added, so they do not run on a destroyed controller.
        /// </summary>
        private void OnDestroy()
        {
            if (playButton != null) playButton.onClick.RemoveListener(OnPlayPressed);
            if (gearButton != null) gearButton.onClick.RemoveListener(OnGearPressed);
            if (moreGamesButton != null) moreGamesButton.onClick.RemoveListener(OnMoreGamesPressed);
        }
    }
}
