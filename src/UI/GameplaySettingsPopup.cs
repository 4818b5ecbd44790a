/*
 * Pause popup for gameplay. While it is shown, it sets Time.timeScale to 0 and asks
 * MobileAdsService to suppress the banner, and Hide undoes both. The four-argument Initialize
 * builds the card and all its buttons in code before wiring them; otherwise the one-argument
 * Initialize is called directly with references assigned in the editor. The buttons resume, hand
 * off to a tutorial callback, restart, go home, or flip the SFX, music and move-hint settings in
 * LordaTixSettings. Their labels are refreshed from those settings after each change and on Show.
 * OnDestroy releases the pause, the banner suppression and every subscription.
 */
using System;
using LordaTix.Core;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace LordaTix.UI
{
    public class GameplaySettingsPopup : MonoBehaviour
    {
        /// <summary>
        /// Most fields under these headers are replaced with generated objects when the
        /// four-argument Initialize runs.
        /// </summary>
        [Header("Panel (legacy editor-wired)")]
        [SerializeField] private GameObject popupRoot;
        [SerializeField] private Image dimBackground;
        [SerializeField] private Image cardBackground;

        [Header("Buttons (legacy editor-wired)")]
        [SerializeField] private Button resumeButton;
        [SerializeField] private Image  resumeButtonImage;
        [SerializeField] private Button tutorialButton;
        [SerializeField] private Image  tutorialButtonImage;
        [SerializeField] private Button restartButton;
        [SerializeField] private Image  restartButtonImage;
        [SerializeField] private Button homeButton;
        [SerializeField] private Image  homeButtonImage;
        [SerializeField] private Button storeButton;
        [SerializeField] private Image  storeButtonImage;

        [Header("Audio (legacy editor-wired)")]
        [SerializeField] private Button    sfxToggle;
        [SerializeField] private Image     sfxButtonImage;
        [SerializeField] private TextMeshProUGUI sfxToggleText;
        [SerializeField] private Button    musicToggle;
        [SerializeField] private Image     musicButtonImage;
        [SerializeField] private TextMeshProUGUI musicToggleText;

        [Header("Placement Guides (legacy editor-wired)")]
        [SerializeField] private Button    availableCellsToggle;
        [SerializeField] private Image     availableCellsButtonImage;
        [SerializeField] private TextMeshProUGUI availableCellsToggleText;

        /// <summary>
        /// Initialize strips this button's listeners and hides it, as it does with the store
        /// button.
        /// </summary>
        [SerializeField] private Button    vibrationToggle;
        [SerializeField] private Image     vibrationButtonImage;
        [SerializeField] private TextMeshProUGUI vibrationToggleText;

        private LordaTixManager gameManager;
        /// <summary>
        /// Frame in which Show last ran; it is -1 until the first Show.
        /// </summary>
        private int shownFrame = -1;
        /// <summary>
        /// Set through SetTutorialHandler; when it is null, the tutorial button only hides the
        /// popup.
        /// </summary>
        private Action tutorialRequested;
        public event Action Shown;

        public void Initialize(LordaTixManager gm, RectTransform parent, TMP_FontAsset displayFont, TMP_FontAsset bodyFont)
        {
            // The UI must exist before wiring, because the other overload reads the button fields
            // that this call fills in.
            BuildPopupUI(parent, displayFont, bodyFont);
            Initialize(gm);
        }

        public void Initialize(LordaTixManager gm)
        {
            gameManager = gm;

            // AddListenerOnce removes before adding, so calling Initialize more than once leaves
            // each handler attached a single time.
            AddListenerOnce(resumeButton, OnResume);
            AddListenerOnce(tutorialButton, OnTutorial);
            AddListenerOnce(restartButton, OnRestart);
            AddListenerOnce(homeButton, OnHome);
            if (storeButton != null)
            {
                storeButton.onClick.RemoveAllListeners();
                storeButton.gameObject.SetActive(false);
            }
            AddListenerOnce(sfxToggle, OnSfxToggle);
            AddListenerOnce(musicToggle, OnMusicToggle);
            AddListenerOnce(availableCellsToggle, OnAvailableCellsToggle);
            if (vibrationToggle != null)
            {
                vibrationToggle.onClick.RemoveAllListeners();
                vibrationToggle.gameObject.SetActive(false);
            }
            // The same remove-then-add pattern keeps a single subscription to this static event
            // across repeated Initialize calls.
            LordaTixSettings.OnAlwaysShowPlacementGuidesChanged -= HandleAlwaysShowPlacementGuidesChanged;
            LordaTixSettings.OnAlwaysShowPlacementGuidesChanged += HandleAlwaysShowPlacementGuidesChanged;

            RefreshToggleLabels();
            // Ending with Hide starts the popup closed, which also sets timeScale to 1 and lifts
            // this popup's banner suppression.
            Hide();
        }

        public void SetTutorialHandler(Action handler)
        {
            tutorialRequested = handler;
        }

        private static void AddListenerOnce(Button button, UnityEngine.Events.UnityAction listener)
        {
            if (button == null) return;
            // Removing a listener that is not attached does nothing, so the first call simply adds
            // it.
            button.onClick.RemoveListener(listener);
            button.onClick.AddListener(listener);
        }

        private void Update()
        {
            if (!IsVisible) return;
            // An Escape press in the same frame that Show ran is ignored, so the popup stays open
            // for at least that frame. Update still runs while timeScale is 0, so Escape works
            // during the pause.
            if (Time.frameCount == shownFrame) return;
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                OnResume();
            }
        }

        public void Show()
        {
            // Shown listeners run before the popup is activated or the game is paused.
            Shown?.Invoke();
            MobileAdsService.Instance?.SetBannerSuppressed("gameplay-settings", true);
            if (popupRoot != null)
            {
                // Being the last sibling draws the popup above its siblings under the same parent.
                popupRoot.transform.SetAsLastSibling();
                popupRoot.SetActive(true);
            }
            shownFrame = Time.frameCount;
            // A timeScale of zero halts time-scaled updates and physics; Hide and OnDestroy set it
            // back to 1.
            Time.timeScale = 0f;

            // Labels are refreshed here because the settings may have changed while the popup was
            // hidden.
            RefreshToggleLabels();
        }

        public void Hide()
        {
            if (popupRoot != null) popupRoot.SetActive(false);
            Time.timeScale = 1f;
            MobileAdsService.Instance?.SetBannerSuppressed("gameplay-settings", false);
        }

        /// <summary>
        /// activeSelf checks only the root's own flag, so a root under an inactive parent still
        /// counts as visible.
        /// </summary>
        public bool IsVisible => popupRoot != null && popupRoot.activeSelf;

        // ------------------------------------------------------------------
        // Dynamic UI construction
        // ------------------------------------------------------------------
        private void BuildPopupUI(RectTransform parent, TMP_FontAsset displayFont, TMP_FontAsset bodyFont)
        {
            var popupGo = new GameObject("PopupRoot", typeof(RectTransform));
            // Configure moves the root onto the canvas that holds parent, stretches it to full
            // screen and returns the wrapper the card is placed in.
            var popupRect = FullScreenModalLayout.Configure(popupGo.GetComponent<RectTransform>(), parent);
            popupRoot = popupGo;

            // The dim image sits on the full-screen root and accepts raycasts, so taps outside the
            // card hit it instead of the UI behind it.
            dimBackground = popupGo.AddComponent<Image>();
            dimBackground.color = new Color(0.08f, 0.1f, 0.14f, 0.55f);
            dimBackground.raycastTarget = true;

            var cardGo = new GameObject("Card", typeof(RectTransform));
            var cardRect = cardGo.GetComponent<RectTransform>();
            cardRect.SetParent(popupRect, false);
            cardRect.anchorMin = new Vector2(0.5f, 0.5f);
            cardRect.anchorMax = new Vector2(0.5f, 0.5f);
            cardRect.pivot     = new Vector2(0.5f, 0.5f);
            // The 640 by 920 card is centered, and every row below is anchored to its top edge.
            cardRect.sizeDelta = new Vector2(640, 920);
            cardRect.anchoredPosition = Vector2.zero;

            cardBackground = cardGo.AddComponent<Image>();
            cardBackground.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
            cardBackground.type = Image.Type.Sliced;
            cardBackground.color = new Color(0.97f, 0.97f, 0.98f, 1f);

            MakeText(cardRect, "Title", "PAUSED", 56f, displayFont,
                     new Vector2(0.5f,1), new Vector2(0.5f,1), new Vector2(0.5f,1),
                     new Vector2(560, 80), new Vector2(0, -20),
                     new Color(0.93f,0.30f,0.27f,1f));

            // Rows are measured down from the card top. The buttons sit at -160, -265, -370 and
            // -475, and the toggles, shifted a further 10, sit at -590, -695 and -800. The last
            // toggle is 80 tall, so it ends 840 below the top, inside the 920 card.
            float rowStart = -160f;
            float rowStep  = -105f;
            Color blue = new Color(0.27f,0.55f,0.86f,1);
            Color darkBlue = new Color(0.30f,0.34f,0.42f,1);

            (resumeButton, resumeButtonImage)     = MakeButton(cardRect, "Resume", "RESUME", displayFont,
                                                               new Vector2(0, rowStart), blue);
            (tutorialButton, tutorialButtonImage) = MakeButton(cardRect, "Tutorial", "TUTORIAL", displayFont,
                                                               new Vector2(0, rowStart + rowStep), darkBlue);
            (restartButton, restartButtonImage)   = MakeButton(cardRect, "Restart", "RESTART", displayFont,
                                                               new Vector2(0, rowStart + rowStep*2), darkBlue);
            (homeButton, homeButtonImage)         = MakeButton(cardRect, "Home", "HOME", displayFont,
                                                               new Vector2(0, rowStart + rowStep*3), darkBlue);

            (sfxToggle, sfxButtonImage, sfxToggleText) =
                MakeToggle(cardRect, "Sfx", "SFX: ON", bodyFont, new Vector2(0, rowStart + rowStep*4 - 10));
            // MakeToggle creates toggles 240 wide, and each one is widened to 520 here to match
            // the buttons.
            var sfxRect = sfxToggle.GetComponent<RectTransform>();
            if (sfxRect != null) sfxRect.sizeDelta = new Vector2(520, 80);

            (musicToggle, musicButtonImage, musicToggleText) =
                MakeToggle(cardRect, "Music", "MUSIC: ON", bodyFont, new Vector2(0, rowStart + rowStep*5 - 10));
            var musicRect = musicToggle.GetComponent<RectTransform>();
            if (musicRect != null) musicRect.sizeDelta = new Vector2(520, 80);

            (availableCellsToggle, availableCellsButtonImage, availableCellsToggleText) =
                MakeToggle(cardRect, "MoveHints", "MOVE HINTS: ON", bodyFont, new Vector2(0, rowStart + rowStep*6 - 10));
            var availableRect = availableCellsToggle.GetComponent<RectTransform>();
            if (availableRect != null) availableRect.sizeDelta = new Vector2(520, 80);
        }

        private TextMeshProUGUI MakeText(RectTransform parent, string name, string text, float size, TMP_FontAsset font,
                              Vector2 aMin, Vector2 aMax, Vector2 pivot, Vector2 sizeDelta, Vector2 anchoredPos,
                              Color color)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var rect = go.GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            rect.anchorMin = aMin;
            rect.anchorMax = aMax;
            rect.pivot     = pivot;
            rect.sizeDelta = sizeDelta;
            rect.anchoredPosition = anchoredPos;

            var t = go.AddComponent<TextMeshProUGUI>();
            t.text = text;
            t.font = font;
            t.fontSize = size;
            t.color = color;
            t.alignment = TextAlignmentOptions.Center;
            // Text never wraps, and raycasts are off so that taps on a label reach the button
            // image beneath it.
            t.textWrappingMode = TextWrappingModes.NoWrap;
            t.raycastTarget = false;
            return t;
        }

        private (Button, Image) MakeButton(RectTransform parent, string name, string label, TMP_FontAsset font,
                                           Vector2 anchoredPos, Color tint)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var rect = go.GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            rect.anchorMin = new Vector2(0.5f, 1f);
            rect.anchorMax = new Vector2(0.5f, 1f);
            rect.pivot     = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(520, 90);
            rect.anchoredPosition = anchoredPos;

            var img = go.AddComponent<Image>();
            img.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
            img.type = Image.Type.Sliced;
            img.color = tint;

            var btn = go.AddComponent<Button>();

            // The label stretches over the whole button with zero offsets, so its text is centered
            // on the button.
            var text = MakeText(rect, "Label", label, 38f, font, Vector2.zero, Vector2.one, new Vector2(0.5f,0.5f),
                     Vector2.zero, Vector2.zero, Color.white);
            text.alignment = TextAlignmentOptions.Center;

            return (btn, img);
        }

        private (Button, Image, TextMeshProUGUI) MakeToggle(RectTransform parent, string name, string label,
                                                            TMP_FontAsset font, Vector2 anchoredPos)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var rect = go.GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            rect.anchorMin = new Vector2(0.5f, 1f);
            rect.anchorMax = new Vector2(0.5f, 1f);
            rect.pivot     = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(240, 80);
            rect.anchoredPosition = anchoredPos;

            var img = go.AddComponent<Image>();
            img.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
            img.type = Image.Type.Sliced;
            // Toggles share one dark tint, unlike buttons, whose tint is passed in.
            img.color = new Color(0.10f, 0.13f, 0.20f, 0.92f);

            var btn = go.AddComponent<Button>();

            var labelText = MakeText(rect, "Label", label, 26f, font, Vector2.zero, Vector2.one, new Vector2(0.5f,0.5f),
                     Vector2.zero, Vector2.zero, Color.white);
            return (btn, img, labelText);
        }

        // ------------------------------------------------------------------
        // Button handlers
        // ------------------------------------------------------------------
        private void OnResume()
        {
            PlayUITap();
            Hide();
        }

        private void OnTutorial()
        {
            PlayUITap();
            // Suppression is requested under a separate key before Hide lifts the
            // gameplay-settings key. The finally block lifts it even if the handler throws.
            var ads = MobileAdsService.Instance;
            ads?.SetBannerSuppressed("tutorial-handoff", true);
            Hide();
            try
            {
                tutorialRequested?.Invoke();
            }
            finally
            {
                ads?.SetBannerSuppressed("tutorial-handoff", false);
            }
        }

        private void OnRestart()
        {
            PlayUITap();
            Hide();
            // Without a manager, the gameplay scene is reloaded instead of calling Retry.
            if (gameManager != null)
                gameManager.Retry();
            else
                SceneManager.LoadScene(SceneNames.Gameplay);
        }

        private void OnHome()
        {
            PlayUITap();
            Hide();
            // Hide runs before the scene load, so timeScale is back to 1 when Home loads, and the
            // in-progress flag is cleared before leaving gameplay.
            LordaTixSettings.SetGameInProgress(false);
            SceneManager.LoadScene(SceneNames.Home);
        }

        private void OnSfxToggle()
        {
            // Turning SFX on applies the setting before the tap, and turning it off plays the tap
            // before applying, so in both directions the tap is issued while SFX is on.
            if (!LordaTixSettings.SfxOn)
            {
                LordaTixSettings.SfxOn = true;
                ApplyAudioSettings();
                PlayUITap();
            }
            else
            {
                PlayUITap();
                LordaTixSettings.SfxOn = false;
                ApplyAudioSettings();
            }

            RefreshToggleLabels();
        }

        private void OnMusicToggle()
        {
            PlayUITap();
            LordaTixSettings.MusicOn = !LordaTixSettings.MusicOn;
            ApplyAudioSettings();
            RefreshToggleLabels();
        }

        private void OnAvailableCellsToggle()
        {
            PlayUITap();
            LordaTixSettings.AlwaysShowPlacementGuides = !LordaTixSettings.AlwaysShowPlacementGuides;
            RefreshToggleLabels();
        }

        /// <summary>
        /// Keeps the move-hint label current when the setting is changed from outside this popup.
        /// The bool argument is ignored because the label is read from LordaTixSettings.
        /// </summary>
        private void HandleAlwaysShowPlacementGuidesChanged(bool _)
        {
            RefreshToggleLabels();
        }

        /// <summary>
        /// Labels with no text reference are skipped, and the texts are read from LordaTixSettings
        /// rather than from the buttons' state.
        /// </summary>
        private void RefreshToggleLabels()
        {
            if (sfxToggleText != null)   sfxToggleText.text   = LordaTixSettings.SfxOn ? "SFX: ON" : "SFX: OFF";
            if (musicToggleText != null) musicToggleText.text = LordaTixSettings.MusicOn ? "MUSIC: ON" : "MUSIC: OFF";
            if (availableCellsToggleText != null)
                availableCellsToggleText.text = LordaTixSettings.AlwaysShowPlacementGuides ? "MOVE HINTS: ON" : "MOVE HINTS: OFF";
        }

        private void ApplyAudioSettings()
        {
            // The AudioManager is looked up on every call; with none in the scene, the call does
            // nothing.
            var am = UnityEngine.Object.FindAnyObjectByType<AudioManager>();
            if (am != null) am.ApplySettings();
        }

        private void PlayUITap()
        {
            var am = UnityEngine.Object.FindAnyObjectByType<AudioManager>();
            if (am != null) am.PlayUITap();
        }

        private void OnDestroy()
        {
            // Banner suppression and the pause are released here as well, in case the popup is
            // destroyed while still shown.
            MobileAdsService.Instance?.SetBannerSuppressed("gameplay-settings", false);
            Time.timeScale = 1f;
            if (resumeButton   != null) resumeButton.onClick.RemoveListener(OnResume);
            if (tutorialButton != null) tutorialButton.onClick.RemoveListener(OnTutorial);
            if (restartButton  != null) restartButton.onClick.RemoveListener(OnRestart);
            if (homeButton     != null) homeButton.onClick.RemoveListener(OnHome);
            if (sfxToggle      != null) sfxToggle.onClick.RemoveListener(OnSfxToggle);
            if (musicToggle    != null) musicToggle.onClick.RemoveListener(OnMusicToggle);
            if (availableCellsToggle != null) availableCellsToggle.onClick.RemoveListener(OnAvailableCellsToggle);
            // Without this, the static settings event would keep calling this destroyed component.
            LordaTixSettings.OnAlwaysShowPlacementGuidesChanged -= HandleAlwaysShowPlacementGuidesChanged;
            // Clearing both delegates drops references to outside handlers.
            Shown = null;
            tutorialRequested = null;
        }
    }
}
