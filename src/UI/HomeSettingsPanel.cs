/*
 * Runs a settings modal for the home screen. One toggle flips the global sound-effects flag, and
 * three buttons open fixed web pages in the system browser. Another button asks the ads service
 * for its privacy options, and a close button or the Escape key hides the panel. Button listeners
 * are wired once in Awake. Refresh recomputes the SFX label and the ad-privacy button's visibility
 * whenever the component is enabled, the panel is shown or the toggle changes. Each button action
 * first plays a UI tap through the first HomeController found in the scene.
 */
using LordaTix.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LordaTix.UI
{
    public class HomeSettingsPanel : MonoBehaviour
    {
        /// <summary>
        /// These three addresses go unchanged to Application.OpenURL through the lambdas registered
        /// in Awake.
        /// </summary>
        public const string PrivacyUrl = "https://studio.example/game-privacy";
        public const string TermsUrl   = "https://studio.example/terms";
        public const string ContactUrl = "https://studio.example/contact";

        [Header("Panel")]
        [SerializeField] GameObject panelRoot;

        [Header("Settings")]
        [SerializeField] Button sfxToggle;
        [SerializeField] TextMeshProUGUI sfxToggleText;

        [Header("Legal and support")]
        [SerializeField] Button privacyPolicyButton;
        [SerializeField] Button termsOfServiceButton;
        [SerializeField] Button contactButton;
        [SerializeField] Button adPrivacyButton;

        [SerializeField] Button closeButton;

        void Awake()
        {
            if (panelRoot != null)
            {
                RectTransform panelRect = panelRoot.transform as RectTransform;
                RectTransform parentRect = panelRect != null
                    ? panelRect.parent as RectTransform
                    : null;

                // The shared full-screen layout is applied only when both the panel and its parent
                // are RectTransforms, so a panel outside a UI hierarchy is left as authored.
                if (panelRect != null && parentRect != null)
                    FullScreenModalLayout.Configure(panelRect, parentRect);
            }

            if (sfxToggle != null)
                sfxToggle.onClick.AddListener(OnSfxToggle);

            if (privacyPolicyButton != null)
                privacyPolicyButton.onClick.AddListener(() => OpenUrl(PrivacyUrl));
            if (termsOfServiceButton != null)
                termsOfServiceButton.onClick.AddListener(() => OpenUrl(TermsUrl));
            if (contactButton != null)
                contactButton.onClick.AddListener(() => OpenUrl(ContactUrl));
            if (adPrivacyButton != null)
                adPrivacyButton.onClick.AddListener(OnAdPrivacy);

            if (closeButton != null)
                closeButton.onClick.AddListener(OnClose);
        }

        void OnEnable()
        {
            Refresh();
        }

        void Update()
        {
            if (IsVisible && Input.GetKeyDown(KeyCode.Escape))
                OnClose();
        }

        public void Show()
        {
            if (panelRoot != null)
            {
                // Moving the panel to the last sibling makes it draw above the other children of
                // its parent, because later UI siblings render on top.
                panelRoot.transform.SetAsLastSibling();
                panelRoot.SetActive(true);
            }

            // Refresh runs here as well as in OnEnable, because activating panelRoot triggers this
            // component's OnEnable only if this component is enabled by that change.
            Refresh();
        }

        public void Hide()
        {
            if (panelRoot != null)
                panelRoot.SetActive(false);
        }

        /// <summary>
        /// Reads activeSelf, so it reports the panel's own flag even while an ancestor is inactive.
        /// </summary>
        public bool IsVisible => panelRoot != null && panelRoot.activeSelf;

        void OnSfxToggle()
        {
            // In both branches the tap is played while SfxOn is still true, so it sounds once
            // whether sound is being turned on or off.
            if (!LordaTixSettings.SfxOn)
            {
                LordaTixSettings.SfxOn = true;
                PlayUITap();
            }
            else
            {
                PlayUITap();
                LordaTixSettings.SfxOn = false;
            }

            Refresh();
        }

        void OpenUrl(string url)
        {
            PlayUITap();
            Application.OpenURL(url);
        }

        void OnAdPrivacy()
        {
            PlayUITap();
            // The null-conditional call skips the request when no ads service instance exists.
            MobileAdsService.Instance?.ShowPrivacyOptions();
        }

        void OnClose()
        {
            PlayUITap();
            Hide();
        }

        void PlayUITap()
        {
            // The controller is searched for on every tap; with none in the scene the tap is
            // skipped and the action still runs.
            var controller = FindAnyObjectByType<HomeController>();
            if (controller != null)
                controller.PlayUITap();
        }

        void Refresh()
        {
            if (sfxToggleText != null)
                sfxToggleText.text = LordaTixSettings.SfxOn ? "SFX  ON" : "SFX  OFF";

            // The ad-privacy button appears only while the ads service reports that privacy
            // options are required.
            if (adPrivacyButton != null)
                adPrivacyButton.gameObject.SetActive(MobileAdsService.PrivacyOptionsRequired);
        }

        void OnDestroy()
        {
            if (sfxToggle != null)
                sfxToggle.onClick.RemoveListener(OnSfxToggle);
            if (adPrivacyButton != null)
                adPrivacyButton.onClick.RemoveListener(OnAdPrivacy);
            if (closeButton != null)
                closeButton.onClick.RemoveListener(OnClose);
        }
    }
}
