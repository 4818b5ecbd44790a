/*
 * Wires together the gameplay scene's components, which are already assigned in the scene, and
 * starts a run. Start prepares the shared settings and ads service, applies the stored layout and
 * sets the theme from the museum. It then hands the same manager to the board, pending tile, drag
 * controller, UI, settings popup, audio and ads before calling StartRun. The camera scaler also
 * follows banner height changes through an event subscription that OnDestroy removes.
 */
using LordaTix.Cosmetics;
using LordaTix.Core;
using LordaTix.Layout;
using LordaTix.UI;
using UnityEngine;

namespace LordaTix
{
    public class LordaTixBootstrap : MonoBehaviour
    {
        [Header("Layout")]
        [SerializeField] private LordaTixLayoutAsset layoutAsset;

        [Header("Auto-created (runtime refs)")]
        public LordaTixManager manager;
        public HeatTileBoardView boardView;
        public PendingTileView pendingTileView;
        public TileDragController dragController;
        public UIManager uiManager;
        public LordaTixMuseum museum;
        public ResponsiveCameraScaler cameraScaler;
        public AudioManager audioManager;
        public GameplaySettingsPopup settingsPopup;
        MobileAdsService adsService;

        void Start()
        {
            // museum, boardView, pendingTileView, dragController and uiManager are used below
            // without null checks, so all of them must be assigned whenever manager is.
            if (manager == null) return;
            IntegrityGuard.Initialize();
            LordaTixSettings.Initialize();
            adsService = MobileAdsService.EnsureExists();
            // Stored transforms are applied before any component initializes, so each one starts
            // from its final position.
            ApplyLayout();
            museum.Initialize();
            LordaTixPalette.ApplyTheme(museum.GetGameplayTheme());

            // The same position goes to the board transform and to the camera scaler, so the
            // scaler frames the board where it really sits.
            Vector3 boardPosition = new Vector3(0f, -1.93f, 0f);
            boardView.transform.position = boardPosition;
            boardView.Initialize(manager);
            pendingTileView.Initialize(manager);
            dragController.Initialize(manager, boardView, pendingTileView, settingsPopup);

            if (cameraScaler != null)
            {
                cameraScaler.SetBoardTransform(boardView.transform, boardPosition);
                cameraScaler.SetBoardDimensions(boardView.BoardWorldWidth, boardView.BoardWorldHeight, boardView.OuterFrameWidth, boardView.OuterFrameHeight);
                cameraScaler.SetBottomReservedScreenFraction(MobileAdsService.BannerReservedScreenFraction);
                // The handler is only subscribed when a scaler exists, and OnDestroy checks the
                // same condition before unsubscribing.
                adsService.BannerReservedScreenFractionChanged += HandleBannerReservedFractionChanged;
            }
            // This runs before Initialize and may pass a null scaler when none is assigned.
            uiManager.SetResponsiveLayoutSource(cameraScaler);
            uiManager.Initialize(manager, museum, boardView, pendingTileView);
            if (settingsPopup != null)
            {
                settingsPopup.Initialize(manager, uiManager.SafeAreaRoot, uiManager.DisplayFont, uiManager.BodyFont);
                settingsPopup.SetTutorialHandler(uiManager.ShowTutorial);
                uiManager.SetSettingsPopup(settingsPopup);
            }
            if (audioManager != null) audioManager.Initialize(manager);
            adsService.BindToRun(manager);

            // Every component is initialized and the ads service is bound before the run begins.
            manager.StartRun();
            uiManager?.ShowTutorialIfNeeded();
            LordaTixSettings.SetGameInProgress(true);
        }

        void HandleBannerReservedFractionChanged(float fraction)
        {
            if (cameraScaler != null) cameraScaler.SetBottomReservedScreenFraction(fraction);
        }

        void OnDestroy()
        {
            if (adsService != null && cameraScaler != null)
                adsService.BannerReservedScreenFractionChanged -= HandleBannerReservedFractionChanged;
        }

        void ApplyLayout()
        {
            // Without a layout asset the board and UI keep the transforms they were authored with.
            if (layoutAsset == null) return;
            if (boardView != null) layoutAsset.ApplyTo(boardView.transform, "Board");
            if (uiManager != null) layoutAsset.ApplyTo(uiManager.transform, "UIManager");
        }

        /// <summary>
        /// The inverse of ApplyLayout; it must use the same "Board" and "UIManager" keys or applied
        /// layouts will not match captured ones.
        /// </summary>
        public void CaptureLayout()
        {
            if (layoutAsset == null) return;
            if (boardView != null) layoutAsset.CaptureFrom(boardView.transform, "Board");
            if (uiManager != null) layoutAsset.CaptureFrom(uiManager.transform, "UIManager");
        }
    }
}
