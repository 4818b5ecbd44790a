/*
 * Builds the whole gameplay HUD at runtime and keeps it in step with the run held by the manager.
 * Initialize loads fonts, sets the camera background, creates a screen-space overlay canvas with a
 * safe-area root and a scalable gameplay layout root, builds each widget, and only then subscribes
 * to the manager's events, which OnDestroy removes again. Update eases the heat dial toward the
 * average board heat and refreshes the turn ticks every frame, while LateUpdate reapplies the
 * responsive scale, refits the background sprite and keeps the floating clear label placed.
 * Region-clear events are counted until the next score rise turns them into a queued clear, chain
 * and points sequence.
 */
using System.Collections;
using System.Collections.Generic;
using LordaTix.Core;
using LordaTix.Cosmetics;
using LordaTix.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

namespace LordaTix.UI
{
    /// <summary>
    /// LordaTix HUD:
    ///   • Beveled low-fidelity UI panels and a semicircular heat dial gauge
    ///   • Combo multiplier pill with score-punch animation
    ///   • Rounded "NEW BEST!" burst, plus per-run clear / chain / score /
    ///     heat-tick feedback and the tutorial entry point
    ///   • Action rack tray centered below the top HUD
    /// </summary>
    public class UIManager : MonoBehaviour
    {
        /// <summary>
        /// Source of all run state and events. It stays null until Initialize, and Update and the
        /// Esc check do nothing until it is set.
        /// </summary>
        LordaTixManager mgr;
        /// <summary>
        /// Provides BestScore for the best label and the NEW BEST check, and receives the final
        /// score in HandleRunEnded.
        /// </summary>
        LordaTixMuseum museum;
        /// <summary>
        /// Used to place the clear feedback under the board's top edge, and passed to the tutorial
        /// overlay, which is not created while this is null.
        /// </summary>
        HeatTileBoardView boardViewRef;

        // Settings popup (gear).
        GameplaySettingsPopup settingsPopup;

        // Overlay canvas.
        Canvas overlayCanvas;
        /// <summary>
        /// Stretches over the overlay canvas and carries a SafeAreaPanel. The tutorial, the clear
        /// feedback and the run-end overlay hang here directly, so the responsive scale on
        /// gameplayLayoutRoot does not affect them.
        /// </summary>
        RectTransform safeAreaRoot;
        /// <summary>
        /// Parent of the score block, heat dial, gear, multiplier pill, NEW BEST burst and tile
        /// picker. ApplyResponsiveGameplayLayout scales it uniformly about its top-centre pivot.
        /// </summary>
        RectTransform gameplayLayoutRoot;
        TMP_FontAsset modernFont;
        TMP_FontAsset displayFont;
        /// <summary>
        /// Optional source of device profile and camera layout. Without it the layout falls back to
        /// a profile read from the current device and a cluster lift of zero.
        /// </summary>
        ResponsiveCameraScaler responsiveLayoutSource;
        /// <summary>
        /// NaN start values never pass the equality checks in ApplyResponsiveGameplayLayout,
        /// because a NaN difference never compares below the threshold and Mathf.Approximately with
        /// NaN is false. The first call therefore always applies, even without force.
        /// </summary>
        Vector2 appliedSafeCanvasSize = new Vector2(float.NaN, float.NaN);
        float appliedGameplayUiScale = float.NaN;
        float appliedGameplayClusterLift = float.NaN;
        bool appliedTabletLayout;

        // --- NEW SOLEIL PALETTE ---
        public static readonly Color SceneBg              = new Color(0.94f, 0.93f, 0.9f, 1f);
        /// <summary>
        /// Also the camera clear colour, through BgBottom, so any area the background sprite does
        /// not cover matches it.
        /// </summary>
        public static readonly Color GameplaySceneBg      = new Color32(244, 242, 237, 255);
        static readonly Color BgBottom                     = GameplaySceneBg;

        public static readonly Color PrimaryText           = new Color(0.13f, 0.15f, 0.18f, 1f);
        public static readonly Color SecondaryText         = new Color(0.40f, 0.44f, 0.50f, 1f);
        public static readonly Color TertiaryText          = new Color(0.55f, 0.60f, 0.66f, 1f);
        public static readonly Color CardColor             = new Color(0.97f, 0.97f, 0.98f, 1f);
        static readonly Color SubtleShadow                 = new Color(0f, 0f, 0f, 0.10f);

        // Heat Colors
        static readonly Color GaugeTrack                   = new Color(0.85f, 0.86f, 0.89f, 1f);

        // Soleil Hot Red
        static readonly Color HotRed                       = new Color(0.93f, 0.30f, 0.27f, 1f);

        public static readonly Color HomeAccentBlue        = new Color(0.27f, 0.55f, 0.86f, 1f);
        public static readonly Color HomeAccentGold        = new Color(0.95f, 0.74f, 0.32f, 1f);

        // Warning colors stay distinct from the decorative red chrome.
        static readonly Color WarningAmber                 = new Color(0.96f, 0.65f, 0.22f, 1f);
        /// <summary>
        /// The clear-feedback text and the middle overheat pip use this orange.
        /// </summary>
        static readonly Color WarningOrange                = new Color(0.96f, 0.43f, 0.20f, 1f);

        /// <summary>
        /// Smoothing time passed to SmoothDamp in Update. A larger value makes the dial and needle
        /// trail the real average heat for longer.
        /// </summary>
        [Header("Heat dial smoothing")]
        [SerializeField] float heatSmoothTime = 0.4f;

        // Label references
        TextMeshProUGUI scoreLabel, bestLabel;
        TextMeshProUGUI heatValueLabel, heatCaptionLabel;
        TextMeshProUGUI multiplierLabel;
        RectTransform heatDialRoot, tilePickerRoot;

        // Gauge widgets
        Image heatGaugeFill, heatNeedle;
        RectTransform heatNeedleRect;
        float heatNeedleRadius;
        Vector2 heatNeedleCenter;
        /// <summary>
        /// Ten ticks around the dial that fill from left to right as turns pass toward the next
        /// heat ramp. Slot 9 is red, slot 8 is amber, and the others are white when lit.
        /// </summary>
        readonly Image[] heatTurnTicks = new Image[10];
        /// <summary>
        /// Three danger pips beside the dial that light as the heat-5 streak gets closer to the
        /// fail count.
        /// </summary>
        readonly Image[] overheatPips = new Image[3];
        /// <summary>
        /// While this holds a routine, RefreshHeatTurnTicks leaves the ticks to the ramp flash and
        /// does not repaint them.
        /// </summary>
        Coroutine heatTickFlashRoutine;
        /// <summary>
        /// A value of -1 never matches a real progress value (0 to 10), so setting it forces the
        /// next RefreshHeatTurnTicks to repaint every tick.
        /// </summary>
        int renderedHeatTurnProgress = -1;
        float displayedHeat, displayedHeatVel;
        /// <summary>
        /// When false, the next Update snaps the displayed heat to the target rather than easing to
        /// it. HandleRunStarted clears it so a new run does not sweep from the old value.
        /// </summary>
        bool hasDisplayedHeat;

        // Overlay widgets
        GameObject runEndOverlay;
        TextMeshProUGUI runEndTitleLabel, runEndScoreLabel, runEndReasonLabel;

        // NEW BEST! burst
        GameObject newBestBurst;
        RectTransform newBestBurstRect;
        CanvasGroup newBestCanvasGroup;
        Coroutine newBestRoutine;
        /// <summary>
        /// The best score captured when the run began. The burst compares against this fixed value,
        /// so the best can change during the run without moving the threshold.
        /// </summary>
        int runStartingBest;
        bool newBestShownThisRun;

        // Multiplier pill animation
        RectTransform multiplierPillRect;
        Coroutine multiplierBounceRoutine;
        /// <summary>
        /// -1 never equals a real multiplier, so it forces a redraw. Because it is below 1, the
        /// redraw that follows a reset also skips the bounce.
        /// </summary>
        float renderedMultiplier = -1f;
        readonly Image[] comboGracePips = new Image[2];
        /// <summary>
        /// -1 forces the grace pips to repaint on the next RefreshMultiplier, since a clamped grace
        /// count is never negative.
        /// </summary>
        int renderedComboGrace = -1;

        // Rack row
        Image[] rackTileImages = new Image[6];
        RectTransform[] rackTileRects = new RectTransform[6];
        /// <summary>
        /// Horizontal distance between rack tile centres. Tile v sits at (v - 3) times this value,
        /// so heat 3 is centred.
        /// </summary>
        const float RackTileSpacing = 122f;
        const float RackUniformScale = 1.24f;
        /// <summary>
        /// Alpha given to every rack tile except the one that matches the pending tile.
        /// </summary>
        const float RackInactiveOpacity = 0.85f;
        /// <summary>
        /// Distance from the top of the gameplay layout root to the rack centre, before the phone
        /// cluster lift is added.
        /// </summary>
        const float RackCenterFromSafeTop = 530f;
        RectTransform rackActiveFill;
        Image rackActiveFillImage;
        Coroutine rackCueRoutine;
        Coroutine rackBeatRoutine;
        /// <summary>
        /// Heat whose rack tile is currently pulsing. 0 means no tile is pulsing, and
        /// SetRackHeartbeat writes 0 for any value outside the heat range.
        /// </summary>
        int rackBeatingHeat;
        /// <summary>
        /// Last applied visibility of the grace pips. RefreshMultiplier compares against it so it
        /// only touches the pips when something changes.
        /// </summary>
        bool renderedComboVisible;

        // Clear commentary is a compact presentation queue. Each clear shows its
        // tile count, an optional chain depth, and then the points it earned.
        GameObject clearFeedbackRoot;
        RectTransform clearFeedbackRect;
        CanvasGroup clearFeedbackCanvasGroup;
        TextMeshProUGUI clearFeedbackLabel;
        TextMeshProUGUI clearFeedbackScoreLabel;
        Coroutine clearFeedbackRoutine;
        /// <summary>
        /// Tiles cleared by the region-clear events seen since the last score change.
        /// HandleScoreChanged consumes this total and sets it back to zero.
        /// </summary>
        int pendingClearTileCount;
        /// <summary>
        /// Number of region-clear events since the last score change. A value above 1 is shown as a
        /// chain stage.
        /// </summary>
        int pendingClearDepth;
        /// <summary>
        /// Previous score, used to work out how many points the latest change added.
        /// </summary>
        int lastObservedScore;
        bool hasObservedScore;
        readonly Vector3[] clearFeedbackTrayCorners = new Vector3[4];
        /// <summary>
        /// Sequences wait here while an earlier one is still on screen, so bursts of clears play
        /// one after another rather than overwriting each other.
        /// </summary>
        readonly Queue<ClearFeedbackSequence> clearFeedbackQueue = new Queue<ClearFeedbackSequence>(4);
        /// <summary>
        /// One queued clear announcement: cleared tile count, chain depth (at least 1) and the
        /// points the clear added.
        /// </summary>
        struct ClearFeedbackSequence
        {
            public int Tiles;
            public int ChainDepth;
            public int ScoreDelta;
        }

        // Tutorial overlay
        LordaTixTutorialOverlay tutorialOverlay;

        // --- Cached runtime sprites loaded once on first request ---
        static Sprite runtimeGearSprite;
        static Sprite runtimeCoinSprite;
        public RectTransform SafeAreaRoot => safeAreaRoot;
        public TMP_FontAsset DisplayFont => displayFont;
        public TMP_FontAsset BodyFont => modernFont;
        public GameplaySettingsPopup SettingsPopup => settingsPopup;

        /// <summary>
        /// Resources path of the gameplay background. When the path holds several sprites, the
        /// first one is used.
        /// </summary>
        public const string GameplayBackgroundResource = "lordatix-thermal-blueprint-background-hires";
        const string GameplayBackgroundObjectName = "GameplayBackgroundArtwork";
        /// <summary>
        /// Pixels trimmed from every edge of the background texture by
        /// GetSeamlessGameplayBackgroundSprite.
        /// </summary>
        const float GameplayBackgroundPerimeterInsetPixels = 8f;
        /// <summary>
        /// Shared by all instances. It holds one cropped sprite for the most recently cropped
        /// texture and is reused while that texture stays the same.
        /// </summary>
        static Sprite runtimeGameplayBackgroundSprite;
        Camera gameplayBackgroundCamera;
        SpriteRenderer gameplayBackgroundRenderer;

        /// <summary>
        /// Both the gear button and the Esc key open whatever popup is set here. With none set, the
        /// gear does nothing and Esc is ignored.
        /// </summary>
        public void SetSettingsPopup(GameplaySettingsPopup popup) => settingsPopup = popup;

        /// <summary>
        /// Moves the LayoutChanged subscription from the old source to the new one, so at most one
        /// source drives the layout. Passing the current source again returns early without a
        /// second subscription.
        /// </summary>
        public void SetResponsiveLayoutSource(ResponsiveCameraScaler source)
        {
            if (responsiveLayoutSource == source) return;
            if (responsiveLayoutSource != null)
                responsiveLayoutSource.LayoutChanged -= HandleResponsiveLayoutChanged;
            responsiveLayoutSource = source;
            if (responsiveLayoutSource != null)
                responsiveLayoutSource.LayoutChanged += HandleResponsiveLayoutChanged;
            // Forced because the new source can change the profile and lift even when the safe
            // size is the same.
            ApplyResponsiveGameplayLayout(true);
        }

        // =====================================================================
        // INIT
        // =====================================================================

        public void Initialize(LordaTixManager manager, LordaTixMuseum runMuseum,
                               HeatTileBoardView boardView, PendingTileView pendingView)
        {
            mgr = manager;
            museum = runMuseum;
            boardViewRef = boardView;

            // If the bundled fonts cannot be loaded, the body font falls back to the TextMeshPro
            // default and the display font falls back to the body font.
            modernFont = Resources.Load<TMP_FontAsset>("Fonts & Materials/Roboto-Bold SDF") ?? TMP_Settings.defaultFontAsset;
            displayFont = Resources.Load<TMP_FontAsset>("Fonts & Materials/Oswald Bold SDF") ?? modernFont;

            // The canvas has to exist before the Build steps that follow, because they parent
            // their widgets to safeAreaRoot or gameplayLayoutRoot.
            ApplySceneBackground();
            BuildOverlayCanvas();
            BuildTopHud();
            BuildNewBestBurst();
            BuildMultiplierPill();
            BuildTilePicker();
            BuildClearFeedback();
            BuildRunEndOverlay();
            // Forcing a canvas update gives safeAreaRoot a real rect size. Without it, the layout
            // call below could see a zero size and return without scaling anything.
            Canvas.ForceUpdateCanvases();
            ApplyResponsiveGameplayLayout(true);

            // Subscribe to manager events.
            mgr.OnRunStarted    += HandleRunStarted;
            mgr.OnScoreChanged  += HandleScoreChanged;
            mgr.OnRegionsCleared += HandleRegionsCleared;
            mgr.OnTilePlaced    += HandleTilePlaced;
            mgr.OnHeatRamp      += HandleHeatRamp;
            mgr.OnTileGenerated += HandleTileGenerated;
            mgr.OnNextTileChanged += HandleNextTileChanged;
            mgr.OnRunEnded      += HandleRunEnded;
            mgr.OnOverheatChanged += HandleOverheatChanged;

            // Starts with the run-end overlay hidden and the run-end banner suppression released.
            HideRunEnd();
        }

        void OnDestroy()
        {
            // Releases the run-end banner suppression in case this object is destroyed, for
            // example by a scene load from Home, while the overlay is still showing.
            MobileAdsService.Instance?.SetBannerSuppressed("run-end", false);
            if (responsiveLayoutSource != null)
                responsiveLayoutSource.LayoutChanged -= HandleResponsiveLayoutChanged;
            if (mgr != null)
            {
                mgr.OnRunStarted    -= HandleRunStarted;
                mgr.OnScoreChanged  -= HandleScoreChanged;
                mgr.OnRegionsCleared -= HandleRegionsCleared;
                mgr.OnTilePlaced    -= HandleTilePlaced;
                mgr.OnHeatRamp      -= HandleHeatRamp;
                mgr.OnTileGenerated -= HandleTileGenerated;
                mgr.OnNextTileChanged -= HandleNextTileChanged;
                mgr.OnRunEnded      -= HandleRunEnded;
                mgr.OnOverheatChanged -= HandleOverheatChanged;
            }
            // Emptying the queue before stopping coroutines means nothing is left waiting on a
            // routine that has already stopped.
            clearFeedbackQueue.Clear();
            StopAllCoroutines();
        }

        /// <summary>
        /// Builds up a pending clear without showing anything. Two events before the next score
        /// change with 4 and 3 tiles leave 7 pending tiles at depth 2, which HandleScoreChanged
        /// then pairs with the points gained. Null regions, and null lists inside them, add nothing
        /// but still count toward the depth.
        /// </summary>
        void HandleRegionsCleared(List<List<Vector2Int>> regions)
        {
            RefreshHeat();

            int clearedTiles = 0;
            if (regions != null)
            {
                for (int i = 0; i < regions.Count; i++)
                    if (regions[i] != null) clearedTiles += regions[i].Count;
            }
            pendingClearTileCount += clearedTiles;
            pendingClearDepth++;
        }

        void HandleTilePlaced(HeatTile placed, Vector2Int position)
        {
            RefreshHeat();
            // Placing a tile can move the turn counter and the combo grace, so both sentinels are
            // cleared to make the next refresh repaint.
            renderedHeatTurnProgress = -1;
            renderedComboGrace = -1;
        }

        /// <summary>
        /// Fired when the heat steps up. It restarts the tick flash, which blocks per-frame tick
        /// refreshes until the flash finishes.
        /// </summary>
        void HandleHeatRamp()
        {
            RefreshHeat();
            renderedHeatTurnProgress = -1;

            if (heatTickFlashRoutine != null) StopCoroutine(heatTickFlashRoutine);
            heatTickFlashRoutine = StartCoroutine(AnimateHeatRampTicks());
        }

        /// <summary>
        /// Resets the presentation for a new run. The feedback reset sets the score baseline to the
        /// manager's current score, so the HandleScoreChanged call below sees a delta of 0 and
        /// queues no clear.
        /// </summary>
        void HandleRunStarted()
        {
            HideRunEnd();

            // Without a museum every positive score counts as a new best.
            runStartingBest = museum != null ? museum.BestScore : 0;
            newBestShownThisRun = false;
            ResetNewBestPresentation();
            ResetRunFeedbackPresentation();
            hasDisplayedHeat = false;

            HandleScoreChanged(mgr.Score);
            // Redraws the rack highlight and plays the arrival cue for the first pending tile,
            // which may also open the first-time tutorial.
            HandleTileGenerated(mgr.Pending);
        }

        /// <summary>
        /// Turns score changes into label updates and clear feedback. If the last score was 120 and
        /// this one is 180, with 7 tiles pending at depth 2, a sequence of (7, 2, 60) is queued.
        /// The pending counts are reset on every call, including drops and zero changes.
        /// </summary>
        void HandleScoreChanged(int s)
        {
            int delta = hasObservedScore ? s - lastObservedScore : 0;
            lastObservedScore = s;
            hasObservedScore = true;

            // A score increase is the authoritative signal that the queued
            // clear turns into payout. Missing and invalid plays clear the
            // queue below, so they never borrow a previous combo's points.
            if (delta > 0 && pendingClearDepth > 0)
                EnqueueClearFeedback(pendingClearTileCount, pendingClearDepth, delta);
            pendingClearTileCount = 0;
            pendingClearDepth = 0;

            // N0 adds group separators for the current culture, for example 12345 shows as 12,345
            // in an English culture.
            if (scoreLabel != null) scoreLabel.text = s.ToString("N0");
            UpdateBestLabel();
            RefreshMultiplier();
            TryShowNewBest(s);
        }

        /// <summary>
        /// Shows the larger of the stored best and the live score, so the label rises with the
        /// score during a record run. With a best of 500 and a score of 620 it reads "BEST  620".
        /// </summary>
        void UpdateBestLabel()
        {
            if (bestLabel == null) return;
            int best = museum != null ? museum.BestScore : 0;
            best = Mathf.Max(best, mgr != null ? mgr.Score : 0);
            bestLabel.text = $"BEST  {best:N0}";
        }

        /// <summary>
        /// A null tile still clears the rack highlight, but it skips the arrival cue and the
        /// tutorial check.
        /// </summary>
        void HandleTileGenerated(HeatTile tile)
        {
            RefreshRackHighlight();
            if (tile != null)
            {
                PlayRackArrivalCue(tile.heat);
                ShowTutorialIfNeeded();
            }
        }
        void HandleNextTileChanged(HeatTile tile) { /* kept for compatibility, no UI now */ }

        void RefreshRackHighlight()
        {
            // 0 is passed when there is no pending tile or no manager.
            int current = mgr != null && mgr.Pending != null ? mgr.Pending.heat : 0;
            HighlightRackTile(current);
        }

        /// <summary>
        /// Handles Esc for the settings popup, then eases the dial toward the board's average heat
        /// and repaints the heat visuals and turn ticks.
        /// </summary>
        void Update()
        {
            // Esc opens the same settings popup as the gear button (if a run is
            // active and the popup is not already showing).
            if (mgr != null && Input.GetKeyDown(KeyCode.Escape))
            {
                // Esc is ignored while the tutorial is active, after the run ends, with no popup
                // set, or while the popup is already open.
                if (!LordaTixTutorialOverlay.IsActive
                    && !mgr.RunOver
                    && settingsPopup != null
                    && !settingsPopup.IsVisible)
                {
                    settingsPopup.Show();
                }
            }

            if (mgr == null) return;
            // The target is recomputed from the board every frame, so any board change moves the
            // dial without needing a separate event.
            float target = AverageBoardHeat();
            if (!hasDisplayedHeat)
            {
                displayedHeat = target;
                displayedHeatVel = 0f;
                hasDisplayedHeat = true;
            }
            else
                displayedHeat = Mathf.SmoothDamp(displayedHeat, target, ref displayedHeatVel, heatSmoothTime);
            ApplyHeatToVisuals(displayedHeat);
            // Runs after the heat visuals so the ticks show the manager's turn counter for this
            // frame.
            RefreshHeatTurnTicks();
        }

        /// <summary>
        /// Runs after Update so layout changes and camera moves made earlier in the frame are
        /// picked up before rendering.
        /// </summary>
        void LateUpdate()
        {
            ApplyResponsiveGameplayLayout(false);
            // Refit the background after the camera has moved this frame.
            FitGameplayBackground(gameplayBackgroundRenderer, gameplayBackgroundCamera);

            // The floating label is deliberately camera-relative. Refresh it after
            // the frame's layout updates so it does not lag a board transition.
            if (clearFeedbackRoot != null && clearFeedbackRoot.activeSelf)
                RefreshClearFeedbackPosition();
        }
        /// <summary>
        /// Any profile or layout change forces a full reapply, even if the safe size is the same.
        /// </summary>
        void HandleResponsiveLayoutChanged(ResponsiveDeviceProfile profile, ResponsiveCameraLayout layout)
        {
            ApplyResponsiveGameplayLayout(true);
        }

        /// <summary>
        /// Scales gameplayLayoutRoot and lifts the rack for the current device. Without force it
        /// returns early when the tablet flag, safe size, scale and lift all match the last applied
        /// values, so the per-frame call from LateUpdate usually costs only the comparison.
        /// </summary>
        void ApplyResponsiveGameplayLayout(bool force)
        {
            if (gameplayLayoutRoot == null || safeAreaRoot == null) return;

            // With no layout source, the profile is read from the current device using the Auto
            // preview setting.
            ResponsiveDeviceProfile profile = responsiveLayoutSource != null
                ? responsiveLayoutSource.CurrentProfile
                : ResponsiveDeviceProfile.FromCurrent(ResponsivePreviewOverride.Auto, 0, false);
            Vector2 safeSize = safeAreaRoot.rect.size;
            // A zero-sized safe area, for example before the canvas has laid out, would give a
            // meaningless scale, so nothing is applied.
            if (safeSize.x <= 0f || safeSize.y <= 0f) return;

            // On tablets, scale the reference height by the share of the authored
            // safe area that the current camera layout can actually use.
            float uiReferenceHeight = safeSize.y;
            if (profile.IsTablet && responsiveLayoutSource != null)
            {
                float tabletAuthoredHeight = Mathf.Max(1f, profile.SafeAreaPixels.height);
                float usableRatio = Mathf.Clamp01(responsiveLayoutSource.CurrentLayout.UsableScreenPixels.height / tabletAuthoredHeight);
                uiReferenceHeight *= usableRatio;
            }

            float gameplayUiScale = ResponsiveGameplayLayout.CalculateGameplayUiScale(profile.IsTablet, uiReferenceHeight);
            // The lift only applies when a layout source exists. Otherwise the rack stays at its
            // authored offset.
            float gameplayClusterLift = responsiveLayoutSource != null
                ? ResponsiveGameplayLayout.CalculatePhoneGameplayClusterLiftPoints(profile)
                : 0f;

            bool unchanged = appliedTabletLayout == profile.IsTablet
                && (appliedSafeCanvasSize - safeSize).sqrMagnitude < 0.0001f
                && Mathf.Approximately(appliedGameplayUiScale, gameplayUiScale)
                && Mathf.Approximately(appliedGameplayClusterLift, gameplayClusterLift);
            if (!force && unchanged) return;

            // z stays at 1 so the scale only affects the on-screen size of the HUD.
            gameplayLayoutRoot.localScale = new Vector3(gameplayUiScale, gameplayUiScale, 1f);
            gameplayLayoutRoot.anchoredPosition = Vector2.zero;

            // The rack lifts by the phone cluster lift computed for this profile.
            if (tilePickerRoot != null)
                tilePickerRoot.anchoredPosition = new Vector2(0f, -RackCenterFromSafeTop + gameplayClusterLift);
            // The last applied values are stored only after applying, so a return further up
            // leaves them as they were and the next call tries again.
            appliedTabletLayout = profile.IsTablet;
            appliedSafeCanvasSize = safeSize;
            appliedGameplayUiScale = gameplayUiScale;
            appliedGameplayClusterLift = gameplayClusterLift;
        }

        /// <summary>
        /// Draws the smoothed heat: a one-decimal label, the radial fill fraction, and the needle's
        /// position and tilt along the arc.
        /// </summary>
        void ApplyHeatToVisuals(float heat)
        {
            if (heatValueLabel != null) heatValueLabel.text = heat.ToString("0.0");

            // Heat below MinHeat is raised to MinHeat first and InverseLerp clamps above MaxHeat,
            // so the fraction stays in 0..1. A heat exactly halfway between the two limits gives
            // 0.5.
            float normalized = Mathf.InverseLerp(HeatTile.MinHeat, HeatTile.MaxHeat, Mathf.Max(heat, HeatTile.MinHeat));
            if (heatGaugeFill != null) heatGaugeFill.fillAmount = normalized;

            if (heatNeedleRect != null)
            {
                const float startAngle = Mathf.PI;
                const float endAngle   = 0f;
                // The angle sweeps from pi to 0 across the top half of the circle, matching the
                // Radial180 fill centred on the bottom edge, which starts at the left.
                float angle = Mathf.Lerp(startAngle, endAngle, normalized);
                Vector2 offset = new Vector2(Mathf.Cos(angle) * heatNeedleRadius,
                                             Mathf.Sin(angle) * heatNeedleRadius);
                heatNeedleRect.anchoredPosition = heatNeedleCenter + offset;
                // Subtracting 90 degrees turns the needle's local up axis to point outward along
                // the radius: 90 degrees at the left end, 0 at the top and -90 at the right.
                heatNeedleRect.localEulerAngles = new Vector3(0f, 0f, angle * Mathf.Rad2Deg - 90f);
            }

            // This runs every frame, but RefreshMultiplier returns early on unchanged values, so
            // the pill text and pips are only rewritten when something changes.
            RefreshMultiplier();
        }

        void RefreshHeat()
        {
            // The heat display itself is refreshed every frame in Update.
        }

        // =====================================================================
        // MULTIPLIER / BOARD HEAT
        // =====================================================================

        void RefreshMultiplier()
        {
            if (multiplierLabel == null) return;
            float m = mgr != null ? mgr.CurrentStreakMultiplier : 1f;

            if (!Mathf.Approximately(m, renderedMultiplier))
            {
                float oldM = renderedMultiplier;
                renderedMultiplier = m;
                // The number is drawn in the hot red and the word in the primary text colour using
                // TextMeshPro rich-text colour tags.
                string accent = ColorUtility.ToHtmlStringRGB(HotRed);
                string primary = ColorUtility.ToHtmlStringRGB(PrimaryText);
                multiplierLabel.text = $"<color=#{accent}>x{m:0.##}</color>  <color=#{primary}>MULTIPLIER</color>";

                // Only a real increase bounces. Going from 1.5 to 2 bounces, while a drop, or the
                // first draw after a reset (old value -1), does not.
                if (oldM >= 1f && m > oldM + 0.001f) PlayMultiplierBounce();
            }

            // Clamped to the two pips, so a grace count of 5 lights both pips and a negative count
            // lights none.
            int graceRemaining = mgr != null ? Mathf.Clamp(mgr.ComboGraceRemaining, 0, comboGracePips.Length) : 0;
            bool comboVisible = graceRemaining > 0 || m > 1.001f;
            // Checked after the label update so that a changed multiplier alone does not repaint
            // unchanged pips.
            if (graceRemaining == renderedComboGrace && comboVisible == renderedComboVisible) return;
            renderedComboGrace = graceRemaining;
            renderedComboVisible = comboVisible;
            for (int i = 0; i < comboGracePips.Length; i++)
            {
                if (comboGracePips[i] == null) continue;
                bool active = i < graceRemaining;
                // While a combo is live both pips are shown. Lit pips are red and the rest are a
                // faint grey, so the number of red pips is the grace remaining.
                comboGracePips[i].gameObject.SetActive(comboVisible);
                comboGracePips[i].color = active ? new Color(HotRed.r, HotRed.g, HotRed.b, 0.88f)
                                                 : new Color(SecondaryText.r, SecondaryText.g, SecondaryText.b, 0.22f);
            }
        }

        /// <summary>
        /// Averages heat over occupied cells only. Cells holding 2, 3 and 5 give 10 / 3 = 3.33,
        /// which the dial label shows as "3.3". An empty board returns 1.
        /// </summary>
        float AverageBoardHeat()
        {
            if (mgr == null) return 0f;
            int sum = 0, count = 0;
            for (int x = 0; x < mgr.Board.Width; x++)
                for (int y = 0; y < mgr.Board.Height; y++)
                {
                    var t = mgr.Board.At(x, y);
                    if (t == null) continue;
                    sum += t.heat; count++;
                }
            return count > 0 ? sum / (float)count : 1f;
        }

        // =====================================================================
        // TUTORIAL
        // =====================================================================

        /// <summary>Shows the overlay unless it has been shown before.</summary>
        public void ShowTutorialIfNeeded()
        {
            // Called every time a tile is generated, so this flag is what keeps the overlay from
            // reopening after it has been shown once.
            if (LordaTixTutorialOverlay.HasBeenShown) return;
            ShowTutorial();
        }

        /// <summary>Shows the tutorial unless one is already active.</summary>
        public void ShowTutorial()
        {
            // Skips if this manager already created an overlay, if any overlay is active, or if an
            // anchor it needs is missing. The overlay needs the board, rack and dial to point at.
            if (tutorialOverlay != null) return;
            if (LordaTixTutorialOverlay.IsActive) return;
            if (boardViewRef == null || tilePickerRoot == null || heatDialRoot == null) return;

            // Parented to the unscaled safe area, so the tutorial is not shrunk by the gameplay
            // layout scale.
            var go = new GameObject("LordaTixTutorialOverlay", typeof(RectTransform));
            go.transform.SetParent(safeAreaRoot, false);
            tutorialOverlay = go.AddComponent<LordaTixTutorialOverlay>();
            tutorialOverlay.Initialize(mgr, boardViewRef, tilePickerRoot, heatDialRoot,
                                       safeAreaRoot, displayFont, modernFont);
        }

        // =====================================================================
        // SCENE / CANVAS SETUP
        // =====================================================================

        void ApplySceneBackground()
        {
            var cam = Camera.main;
            if (cam != null)
            {
                cam.clearFlags = CameraClearFlags.SolidColor;
                cam.backgroundColor = BgBottom;
                gameplayBackgroundCamera = cam;
                gameplayBackgroundRenderer = EnsureGameplayBackground(cam);
            }
        }

        /// <summary>
        /// Finds the background child on the camera by name, creating it if needed, so repeated
        /// calls reuse one renderer. Supplied artwork is used as given. With none supplied, the
        /// Resources sprite is loaded and cropped, and if that also fails the renderer keeps
        /// whatever sprite it already had.
        /// </summary>
        public static SpriteRenderer EnsureGameplayBackground(Camera camera, Sprite artwork = null)
        {
            if (camera == null) return null;
            // Recorded before the load below, because artwork becomes non-null once loaded and
            // only runtime-loaded artwork should be cropped.
            bool usingRuntimeArtwork = artwork == null;

            Transform existing = camera.transform.Find(GameplayBackgroundObjectName);
            GameObject backgroundObject = existing != null
                ? existing.gameObject
                : new GameObject(GameplayBackgroundObjectName);
            if (existing == null)
                backgroundObject.transform.SetParent(camera.transform, false);

            SpriteRenderer renderer = backgroundObject.GetComponent<SpriteRenderer>();
            if (renderer == null) renderer = backgroundObject.AddComponent<SpriteRenderer>();

            if (artwork == null)
            {
                // Load the background sprite from Resources if one exists; otherwise
                // the renderer keeps its current sprite.
                var loaded = Resources.LoadAll<Sprite>(GameplayBackgroundResource);
                if (loaded != null && loaded.Length > 0) artwork = loaded[0];
            }

            if (usingRuntimeArtwork) artwork = GetSeamlessGameplayBackgroundSprite(artwork);
            renderer.sprite = artwork != null ? artwork : renderer.sprite;
            renderer.color = Color.white;
            renderer.drawMode = SpriteDrawMode.Simple;
            // A very low sorting order draws the background behind the other sprites that share
            // its sorting layer.
            renderer.sortingOrder = -1000;
            // Matching the camera's layer makes sure the camera's culling mask does not hide the
            // background.
            renderer.gameObject.layer = camera.gameObject.layer;

            var t = renderer.transform;
            t.SetParent(camera.transform, false);
            // 50 units in front of the camera along its view direction, with no rotation relative
            // to the camera, so the sprite faces it.
            t.localPosition = new Vector3(0f, 0f, 50f);
            t.localRotation = Quaternion.identity;
            FitGameplayBackground(renderer, camera);
            return renderer;
        }

        /// <summary>
        /// Trims GameplayBackgroundPerimeterInsetPixels from every edge of the sprite's rect and
        /// caches the result per texture. A 1024 x 2048 rect becomes a 1008 x 2032 rect starting at
        /// (8, 8). Rects too small to trim are returned unchanged.
        /// </summary>
        static Sprite GetSeamlessGameplayBackgroundSprite(Sprite source)
        {
            if (source == null || source.texture == null) return source;
            if (runtimeGameplayBackgroundSprite != null
                && runtimeGameplayBackgroundSprite.texture == source.texture)
                return runtimeGameplayBackgroundSprite;

            Rect rect = source.rect;
            float inset = GameplayBackgroundPerimeterInsetPixels;
            if (rect.width <= inset * 2f || rect.height <= inset * 2f) return source;

            Rect cropped = Rect.MinMaxRect(
                rect.xMin + inset,
                rect.yMin + inset,
                rect.xMax - inset,
                rect.yMax - inset);
            // Keeps the source's pixels-per-unit so the cropped sprite has the same world size per
            // pixel, with a centre pivot and a full-rect mesh.
            runtimeGameplayBackgroundSprite = Sprite.Create(
                source.texture,
                cropped,
                new Vector2(0.5f, 0.5f),
                source.pixelsPerUnit,
                0,
                SpriteMeshType.FullRect);
            runtimeGameplayBackgroundSprite.name = source.name + "_Seamless";
            return runtimeGameplayBackgroundSprite;
        }

        // Scales the renderer uniformly to fit within the camera's view rectangle
        // without inheriting any parent transform scale.
        static void FitGameplayBackground(SpriteRenderer renderer, Camera camera)
        {
            if (renderer == null || camera == null || renderer.sprite == null) return;
            if (!camera.orthographic) return;

            Vector2 spriteSize = renderer.sprite.bounds.size;
            if (spriteSize.x <= Mathf.Epsilon || spriteSize.y <= Mathf.Epsilon) return;
            if (camera.aspect <= 0f) return;

            float worldHeight = camera.orthographicSize * 2f;
            float worldWidth = worldHeight * camera.aspect;
            // Uniform scale; never distort the authored blueprint.
            float uniformScale = Mathf.Min(worldWidth / spriteSize.x, worldHeight / spriteSize.y);

            renderer.transform.localScale = new Vector3(uniformScale, uniformScale, 1f);
        }

        /// <summary>
        /// Creates the overlay canvas under this object and a stretched SafeArea child, then the
        /// gameplay layout root inside it.
        /// </summary>
        void BuildOverlayCanvas()
        {
            // Pin a default EventSystem in case one doesn't exist in the scene.
            if (EventSystem.current == null)
            {
                var go = new GameObject("EventSystem");
                go.AddComponent<EventSystem>();
                go.AddComponent<StandaloneInputModule>();
            }

            var canvasGo = new GameObject("LordaTixOverlayCanvas");
            canvasGo.transform.SetParent(transform, false);
            overlayCanvas = canvasGo.AddComponent<Canvas>();
            overlayCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A sorting order of 50 draws this canvas over overlay canvases with lower sorting
            // orders.
            overlayCanvas.sortingOrder = 50;

            var scaler = canvasGo.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // A 1080 x 1920 portrait reference with a match of 0.5 balances width and height, so
            // all the fixed pixel sizes below are in reference units.
            scaler.referenceResolution = new Vector2(1080, 1920);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = 0.5f;

            canvasGo.AddComponent<GraphicRaycaster>();

            var safeAreaGo = new GameObject("SafeArea", typeof(RectTransform));
            safeAreaRoot = safeAreaGo.GetComponent<RectTransform>();
            safeAreaRoot.SetParent(canvasGo.transform, false);
            safeAreaRoot.anchorMin = Vector2.zero;
            safeAreaRoot.anchorMax = Vector2.one;
            safeAreaRoot.offsetMin = safeAreaRoot.offsetMax = Vector2.zero;
            safeAreaGo.AddComponent<SafeAreaPanel>();
            // Stretched over the safe area with a top-centre pivot, so the uniform scale shrinks
            // the HUD toward the top centre.
            gameplayLayoutRoot = MakeRect("ResponsiveGameplayLayout", safeAreaRoot,
                Vector2.zero, Vector2.one, new Vector2(0.5f, 1f), Vector2.zero, Vector2.zero);
        }

        void BuildTopHud()
        {
            BuildScoreBlock();
            BuildHeatDial();
            BuildGearButton();
        }

        void BuildScoreBlock()
        {
            // Anchored to the top-left corner, holding the caption, the score value and the best
            // label from top to bottom.
            var block = MakeRect("ScoreBlock", gameplayLayoutRoot,
                new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(320, 200), new Vector2(46, -56));

            // SCORE small caps caption
            var captionLabel = MakeText("Title", block, "SCORE", 28, modernFont,
                new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0f, 1f),
                new Vector2(0, 36), new Vector2(0, -8));
            captionLabel.color = TertiaryText;
            captionLabel.alignment = TextAlignmentOptions.Left;
            captionLabel.fontStyle = FontStyles.Bold;
            captionLabel.characterSpacing = 8f;

            // Huge score number
            scoreLabel = MakeText("Value", block, "0", 96, displayFont,
                new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0f, 1f),
                new Vector2(0, 110), new Vector2(0, -42));
            scoreLabel.color = PrimaryText;
            scoreLabel.alignment = TextAlignmentOptions.Left;
            scoreLabel.fontStyle = FontStyles.Bold;

            // BEST below score
            bestLabel = MakeText("Best", block, "BEST  0", 26, modernFont,
                new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0f, 1f),
                new Vector2(0, 30), new Vector2(0, -160));
            bestLabel.color = SecondaryText;
            bestLabel.alignment = TextAlignmentOptions.Left;
            bestLabel.fontStyle = FontStyles.Bold;
            bestLabel.characterSpacing = 4f;
        }

        // =====================================================================
        // NEW BEST! burst (per-run flip when score crosses the all-time best)
        // =====================================================================

        void BuildNewBestBurst()
        {
            // Placed in the same top-left column, below the score block.
            var burstRect = MakeRect("NewBestBurst", gameplayLayoutRoot,
                new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(250, 58), new Vector2(46, -250));
            newBestBurstRect = burstRect;
            newBestBurst = burstRect.gameObject;

            var fill = newBestBurst.AddComponent<Image>();
            fill.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
            fill.type = Image.Type.Sliced;
            fill.color = HotRed;
            fill.raycastTarget = false;

            // The CanvasGroup lets AnimateNewBest fade the panel and label together, and it blocks
            // no input.
            newBestCanvasGroup = newBestBurst.AddComponent<CanvasGroup>();
            newBestCanvasGroup.interactable = false;
            newBestCanvasGroup.blocksRaycasts = false;

            var label = MakeText("Label", newBestBurstRect, "NEW BEST!", 30, displayFont,
                Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            label.color = Color.white;
            label.fontStyle = FontStyles.Bold;
            label.characterSpacing = 3f;

            newBestBurst.SetActive(false);
        }

        /// <summary>
        /// Shows the burst at most once per run, and only when the score is strictly above the best
        /// held at the start. With a start best of 500, a score of 500 does nothing, 510 fires the
        /// burst, and a later 600 is ignored.
        /// </summary>
        void TryShowNewBest(int score)
        {
            if (newBestShownThisRun) return;
            if (score <= runStartingBest) return;
            if (newBestBurst == null) return;

            newBestShownThisRun = true;

            if (newBestRoutine != null) StopCoroutine(newBestRoutine);
            newBestRoutine = StartCoroutine(AnimateNewBest());
        }

        /// <summary>
        /// Stops any running burst and puts back unit scale and full alpha so the next run starts
        /// from a clean state.
        /// </summary>
        void ResetNewBestPresentation()
        {
            if (newBestRoutine != null) StopCoroutine(newBestRoutine);
            newBestRoutine = null;
            if (newBestBurstRect != null) newBestBurstRect.localScale = Vector3.one;
            if (newBestCanvasGroup != null) newBestCanvasGroup.alpha = 1f;
            if (newBestBurst != null) newBestBurst.SetActive(false);
        }

        /// <summary>
        /// Grows in, holds, then fades out, about 1.53 s in total. It runs on unscaled time, so it
        /// still plays if the time scale is 0.
        /// </summary>
        IEnumerator AnimateNewBest()
        {
            newBestBurst.SetActive(true);
            // Moving it to the last sibling draws the burst over the other widgets under the
            // gameplay layout root.
            newBestBurst.transform.SetAsLastSibling();
            newBestCanvasGroup.alpha = 1f;

            // Grow-in 0.78 → 1.08 over 0.28s, then settle at 1.0
            float t = 0f;
            while (t < 0.28f)
            {
                t += Time.unscaledDeltaTime;
                float p = Mathf.Clamp01(t / 0.28f);
                float scale = Mathf.Lerp(0.78f, 1.08f, Mathf.SmoothStep(0f, 1f, p));
                newBestBurstRect.localScale = Vector3.one * scale;
                yield return null;
            }
            newBestBurstRect.localScale = Vector3.one;

            // Hold 0.9s, then fade out 0.35s.
            yield return new WaitForSecondsRealtime(0.9f);

            t = 0f;
            while (t < 0.35f)
            {
                t += Time.unscaledDeltaTime;
                float p = Mathf.Clamp01(t / 0.35f);
                newBestCanvasGroup.alpha = 1f - p;
                yield return null;
            }
            newBestBurst.SetActive(false);
            // Alpha is set back to 1 after hiding so the next showing does not start invisible.
            newBestCanvasGroup.alpha = 1f;
            newBestRoutine = null;
        }

        /// <summary>
        /// Builds the top-centre dial, with children in draw order: track, fill, turn ticks,
        /// needle, value label, caption and overheat pips.
        /// </summary>
        void BuildHeatDial()
        {
            heatDialRoot = MakeRect("HeatDial", gameplayLayoutRoot,
                new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0.5f, 1f),
                new Vector2(380, 220), new Vector2(0, -72));

            var dial = heatDialRoot;

            // ---- GAUGE TRACK: semicircular image meter. ----
            var trackGo = new GameObject("Track", typeof(RectTransform));
            var trackRect = trackGo.GetComponent<RectTransform>();
            trackRect.SetParent(dial, false);
            trackRect.anchorMax = new Vector2(0.5f, 0f);
            trackRect.anchorMin = new Vector2(0.5f, 0f);
            trackRect.pivot     = new Vector2(0.5f, 0f);
            trackRect.sizeDelta = new Vector2(360, 200);
            trackRect.anchoredPosition = new Vector2(0f, 10f);
            var trackImg = trackGo.AddComponent<Image>();
            trackImg.sprite = BeveledSpriteFactory.CreateHeatGaugeSprite();
            trackImg.color = GaugeTrack;
            trackImg.preserveAspect = true;
            trackImg.raycastTarget = false;

            var fillGo = new GameObject("Fill", typeof(RectTransform));
            var fillRect = fillGo.GetComponent<RectTransform>();
            fillRect.SetParent(dial, false);
            fillRect.anchorMax = new Vector2(0.5f, 0f);
            fillRect.anchorMin = new Vector2(0.5f, 0f);
            fillRect.pivot     = new Vector2(0.5f, 0f);
            fillRect.sizeDelta = new Vector2(360, 200);
            fillRect.anchoredPosition = new Vector2(0f, 10f);
            heatGaugeFill = fillGo.AddComponent<Image>();
            heatGaugeFill.sprite = BeveledSpriteFactory.CreateHeatGaugeSprite();
            heatGaugeFill.color = Color.white;
            heatGaugeFill.type = Image.Type.Filled;
            // A Radial180 fill with a bottom origin sweeps over the top half from the left. This
            // matches the needle's pi-to-0 sweep in ApplyHeatToVisuals.
            heatGaugeFill.fillMethod = Image.FillMethod.Radial180;
            heatGaugeFill.fillOrigin = (int)Image.Origin180.Bottom;
            heatGaugeFill.fillClockwise = true;
            heatGaugeFill.fillAmount = 0.5f;
            heatGaugeFill.preserveAspect = true;
            heatGaugeFill.raycastTarget = false;

            // Built before the needle, so the needle draws on top of the ticks.
            BuildHeatTurnTicks(dial);

            // Needle / reticle: rounded red pinch indicator.
            var needleGo = new GameObject("Needle", typeof(RectTransform));
            heatNeedleRect = needleGo.GetComponent<RectTransform>();
            heatNeedleRect.SetParent(dial, false);
            heatNeedleRect.anchorMax = new Vector2(0.5f, 0f);
            heatNeedleRect.anchorMin = new Vector2(0.5f, 0f);
            heatNeedleRect.pivot     = new Vector2(0.5f, 0f);
            heatNeedleRect.sizeDelta = new Vector2(26, 50);

            // The pivot of the arc that both the needle and the ticks are placed around. The
            // needle starts at the left end, which is what a fraction of 0 gives.
            heatNeedleCenter = new Vector2(0f, 22f);
            heatNeedleRadius = 138f;
            heatNeedleRect.anchoredPosition = heatNeedleCenter + new Vector2(-heatNeedleRadius, 0f);
            heatNeedle = needleGo.AddComponent<Image>();
            heatNeedle.sprite = BeveledSpriteFactory.CreateTrianglePointerSprite();
            heatNeedle.color = Color.white;
            heatNeedle.raycastTarget = false;

            // Center label (floats above the gauge bowl)
            heatValueLabel = MakeText("Value", dial, "0.0", 96, displayFont,
                new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0.5f, 0f),
                new Vector2(260, 110), new Vector2(0, 38));
            heatValueLabel.color = HotRed;
            heatValueLabel.alignment = TextAlignmentOptions.Center;
            heatValueLabel.fontStyle = FontStyles.Bold;

            // Caption
            heatCaptionLabel = MakeText("Caption", dial, "HEAT LEVEL", 22, modernFont,
                new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0.5f, 0f),
                new Vector2(240, 28), new Vector2(0, 6));
            heatCaptionLabel.color = SecondaryText;
            heatCaptionLabel.alignment = TextAlignmentOptions.Center;
            heatCaptionLabel.fontStyle = FontStyles.Bold;
            heatCaptionLabel.characterSpacing = 6f;

            BuildOverheatPips(dial);
        }

        /// <summary>
        /// Spaces ten ticks evenly at the middle of equal slices between 172 and 8 degrees, on a
        /// radius of 143 just outside the needle's 138. Tick 0 sits at 163.8 degrees and tick 9 at
        /// 16.2 degrees, so progress fills from left to right like the gauge.
        /// </summary>
        void BuildHeatTurnTicks(RectTransform dial)
        {
            for (int i = 0; i < heatTurnTicks.Length; i++)
            {
                float t = (i + 0.5f) / heatTurnTicks.Length;
                float angleDeg = Mathf.Lerp(172f, 8f, t);
                float angle = angleDeg * Mathf.Deg2Rad;
                Vector2 position = heatNeedleCenter + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * 143f;

                RectTransform tickRect = MakeRect($"TurnTick_{i + 1}", dial,
                    new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0.5f, 0.5f),
                    new Vector2(6f, 17f), position);
                // Tilted so each tick points outward along its radius, using the same -90 degree
                // offset as the needle.
                tickRect.localEulerAngles = new Vector3(0f, 0f, angleDeg - 90f);
                Image tick = tickRect.gameObject.AddComponent<Image>();
                tick.color = HeatTurnTickColor(i, false);
                tick.raycastTarget = false;
                heatTurnTicks[i] = tick;
            }
        }

        /// <summary>
        /// Three 12-unit dots spaced 24 units apart, at -24, 0 and +24, in a container offset 145
        /// units to the right of the dial's bottom centre.
        /// </summary>
        void BuildOverheatPips(RectTransform dial)
        {
            RectTransform pips = MakeRect("OverheatPips", dial,
                new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0.5f, 0.5f),
                new Vector2(74f, 16f), new Vector2(145f, 7f));
            for (int i = 0; i < overheatPips.Length; i++)
            {
                RectTransform pipRect = MakeRect($"DangerPip_{i + 1}", pips,
                    new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                    new Vector2(12f, 12f), new Vector2((i - 1) * 24f, 0f));
                Image pip = pipRect.gameObject.AddComponent<Image>();
                pip.sprite = BeveledSpriteFactory.CreateFilledCircleSprite();
                pip.color = new Color(SecondaryText.r, SecondaryText.g, SecondaryText.b, 0.20f);
                pip.raycastTarget = false;
                overheatPips[i] = pip;
            }
        }

        /// <summary>
        /// The last tick is red, the one before it amber, and the rest white when lit. Unlit ticks
        /// of every kind are dimmed by lowering their alpha.
        /// </summary>
        Color HeatTurnTickColor(int index, bool active)
        {
            if (index == heatTurnTicks.Length - 1)
                return new Color(HotRed.r, HotRed.g, HotRed.b, active ? 0.98f : 0.30f);
            if (index == heatTurnTicks.Length - 2)
                return new Color(WarningAmber.r, WarningAmber.g, WarningAmber.b, active ? 0.98f : 0.30f);
            return active ? new Color(1f, 1f, 1f, 0.92f) : new Color(PrimaryText.r, PrimaryText.g, PrimaryText.b, 0.18f);
        }

        /// <summary>
        /// Lights ticks in proportion to the turns already spent toward the next heat ramp. With 4
        /// turns per step and 1 remaining, 3 * 10 / 4 = 7.5 rounds down to 7 lit ticks. The small
        /// added amount stops exact values such as 10.0 from rounding down to 9.
        /// </summary>
        void RefreshHeatTurnTicks()
        {
            if (mgr == null || heatTickFlashRoutine != null) return;
            int turnsPerStep = Mathf.Max(1, mgr.TurnsPerHeatUp);
            int turnsRemaining = Mathf.Clamp(mgr.TurnsUntilHeatUp, 0, turnsPerStep);
            int progress = Mathf.Clamp(Mathf.FloorToInt((turnsPerStep - turnsRemaining) * heatTurnTicks.Length / (float)turnsPerStep + 0.001f),
                0, heatTurnTicks.Length);
            // Repaints only when the lit count changes, which also restores unit scale after the
            // ramp flash.
            if (progress == renderedHeatTurnProgress) return;

            renderedHeatTurnProgress = progress;
            for (int i = 0; i < heatTurnTicks.Length; i++)
            {
                if (heatTurnTicks[i] == null) continue;
                heatTurnTicks[i].color = HeatTurnTickColor(i, i < progress);
                heatTurnTicks[i].rectTransform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Flashes every tick, amber for most and the final two in their own lit colours, swells
        /// them to 1.28 over 0.16 s, then shrinks them back and fades them to unlit over 0.34 s.
        /// Afterwards it clears the routine and the sentinel so the ticks immediately show the new
        /// turn progress.
        /// </summary>
        IEnumerator AnimateHeatRampTicks()
        {
            for (int i = 0; i < heatTurnTicks.Length; i++)
            {
                if (heatTurnTicks[i] == null) continue;
                heatTurnTicks[i].color = i >= heatTurnTicks.Length - 2
                    ? HeatTurnTickColor(i, true)
                    : new Color(WarningAmber.r, WarningAmber.g, WarningAmber.b, 0.95f);
                heatTurnTicks[i].rectTransform.localScale = Vector3.one;
            }

            const float swell = 0.16f;
            float t = 0f;
            while (t < swell)
            {
                t += Time.unscaledDeltaTime;
                float p = Mathf.Clamp01(t / swell);
                float eased = Mathf.Sin(p * Mathf.PI * 0.5f);
                float scale = Mathf.Lerp(1f, 1.28f, eased);
                for (int i = 0; i < heatTurnTicks.Length; i++)
                    if (heatTurnTicks[i] != null) heatTurnTicks[i].rectTransform.localScale = Vector3.one * scale;
                yield return null;
            }

            t = 0f;
            const float settle = 0.34f;
            while (t < settle)
            {
                t += Time.unscaledDeltaTime;
                float p = Mathf.Clamp01(t / settle);
                float scale = Mathf.Lerp(1.28f, 1f, p);
                for (int i = 0; i < heatTurnTicks.Length; i++)
                {
                    if (heatTurnTicks[i] == null) continue;
                    heatTurnTicks[i].rectTransform.localScale = Vector3.one * scale;
                    Color from = i >= heatTurnTicks.Length - 2
                        ? HeatTurnTickColor(i, true)
                        : new Color(WarningAmber.r, WarningAmber.g, WarningAmber.b, 0.95f);
                    heatTurnTicks[i].color = Color.Lerp(from, HeatTurnTickColor(i, false), p);
                }
                yield return null;
            }

            for (int i = 0; i < heatTurnTicks.Length; i++)
                if (heatTurnTicks[i] != null) heatTurnTicks[i].rectTransform.localScale = Vector3.one;
            // Cleared before the refresh call, because RefreshHeatTurnTicks does nothing while
            // this routine is still recorded.
            heatTickFlashRoutine = null;
            renderedHeatTurnProgress = -1;
            RefreshHeatTurnTicks();
        }

        void BuildGearButton()
        {
            // Large gear button, ~110×110.
            var btn = new GameObject("GearButton", typeof(RectTransform));
            var br = btn.GetComponent<RectTransform>();
            br.SetParent(gameplayLayoutRoot, false);
            br.anchorMin = new Vector2(1f, 1f);
            br.anchorMax = new Vector2(1f, 1f);
            br.pivot     = new Vector2(1f, 1f);
            br.sizeDelta = new Vector2(110, 110);
            // Anchored to the top-right corner, inset 46 units from the right and 86 from the top.
            br.anchoredPosition = new Vector2(-46, -86);

            var bg = btn.AddComponent<Image>();
            bg.raycastTarget = true;

            Sprite gear = LoadGearSprite();
            if (gear != null)
            {
                bg.sprite = gear;
                bg.color = Color.white;
                bg.preserveAspect = true;
            }
            else
            {
                // Fallback: leave the button transparent and rely on the unicode
                // gear glyph below.
                bg.color = new Color(1f, 1f, 1f, 0f);
                var glyph = MakeText("Glyph", br, "⚙", 64, displayFont,
                    Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
                glyph.color = PrimaryText;
                glyph.alignment = TextAlignmentOptions.Center;
                glyph.fontStyle = FontStyles.Bold;
            }

            var b = btn.AddComponent<Button>();
            b.targetGraphic = bg;
            b.transition = Selectable.Transition.None;
            // The audio manager is looked up on every click, so a click works even if no audio
            // manager exists.
            b.onClick.AddListener(() =>
            {
                FindAnyObjectByType<AudioManager>()?.PlayUITap();
                settingsPopup?.Show();
            });
        }

        /// <summary>
        /// Caches the gear sprite in a static field. A failed load is not cached, so later calls
        /// try again.
        /// </summary>
        internal static Sprite LoadGearSprite()
        {
            if (runtimeGearSprite != null) return runtimeGearSprite;
            runtimeGearSprite = LoadSpriteFromResourcesOrDisk(new[]
            {
                "Gear-icon UI",
            });
            return runtimeGearSprite;
        }

        internal static Sprite LoadCoinSprite()
        {
            if (runtimeCoinSprite != null) return runtimeCoinSprite;
            runtimeCoinSprite = LoadSpriteFromResourcesOrDisk(new[]
            {
                "Coin_UI",
            });
            return runtimeCoinSprite;
        }

        /// <summary>
        /// For each name, tries Resources first, then a loose PNG at
        /// Application.dataPath/Resources/name.png. The first sprite found is returned. LoadImage
        /// resizes the 2 x 2 placeholder texture to the image's real size, and the sprite uses 100
        /// pixels per unit.
        /// </summary>
        private static Sprite LoadSpriteFromResourcesOrDisk(string[] names)
        {
            if (names == null) return null;
            foreach (var n in names)
            {
                if (string.IsNullOrEmpty(n)) continue;
                var loaded = Resources.LoadAll<Sprite>(n);
                if (loaded != null && loaded.Length > 0) return loaded[0];

                string diskPath = System.IO.Path.Combine(Application.dataPath, "Resources", n + ".png");
                if (System.IO.File.Exists(diskPath))
                {
                    var bytes = System.IO.File.ReadAllBytes(diskPath);
                    var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    if (tex.LoadImage(bytes))
                    {
                        tex.name = n;
                        tex.filterMode = FilterMode.Bilinear;
                        return Sprite.Create(tex,
                            new Rect(0, 0, tex.width, tex.height),
                            new Vector2(0.5f, 0.5f), 100f);
                    }
                }
            }
            return null;
        }

        // =====================================================================
        // COMBO / HEAT MULTIPLIER PILL (the score-punch surface)
        // =====================================================================

        void BuildMultiplierPill()
        {
            var pillRect = MakeRect("MultiplierPill", gameplayLayoutRoot,
                new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0.5f, 1f),
                new Vector2(360, 60), new Vector2(0, -320));
            multiplierPillRect = pillRect;

            // Card pill background (beveled rounded panel look).
            var card = pillRect.gameObject.AddComponent<Image>();
            card.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
            card.type = Image.Type.Sliced;
            card.color = CardColor;
            card.raycastTarget = false;

            // Soft drop-shadow under the pill.
            var shadowRect = MakeRect("Shadow", gameplayLayoutRoot,
                new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0.5f, 1f),
                new Vector2(370, 64), new Vector2(0, -324));
            var shadow = shadowRect.gameObject.AddComponent<Image>();
            shadow.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
            shadow.type = Image.Type.Sliced;
            shadow.color = SubtleShadow;
            shadow.raycastTarget = false;
            shadowRect.SetSiblingIndex(pillRect.GetSiblingIndex());

            multiplierLabel = MakeText("Label", pillRect, "x1.0  MULTIPLIER", 28, modernFont,
                Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            multiplierLabel.color = PrimaryText;
            multiplierLabel.alignment = TextAlignmentOptions.Center;
            multiplierLabel.fontStyle = FontStyles.Bold;
            multiplierLabel.richText = true;

            // Two 9-unit dots at x = -7 and +7, sitting 7 units above the pill's bottom edge. They
            // start hidden and clear until RefreshMultiplier shows them.
            for (int i = 0; i < comboGracePips.Length; i++)
            {
                var pipRect = MakeRect($"GracePip_{i + 1}", pillRect,
                    new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0.5f, 0.5f),
                    new Vector2(9f, 9f), new Vector2(i == 0 ? -7f : 7f, 7f));
                var pip = pipRect.gameObject.AddComponent<Image>();
                pip.sprite = BeveledSpriteFactory.CreateFilledCircleSprite();
                pip.color = Color.clear;
                pip.raycastTarget = false;
                pipRect.gameObject.SetActive(false);
                comboGracePips[i] = pip;
            }
        }

        /// <summary>
        /// Scale is set back to 1 before restarting, so quick successive bounces do not build on a
        /// scale left over from an interrupted one.
        /// </summary>
        void PlayMultiplierBounce()
        {
            if (multiplierPillRect == null) return;
            if (multiplierBounceRoutine != null) StopCoroutine(multiplierBounceRoutine);
            multiplierPillRect.localScale = Vector3.one;
            multiplierBounceRoutine = StartCoroutine(AnimateMultiplierBounce());
        }

        /// <summary>
        /// A single sine hump over 0.3 s of unscaled time, peaking at 1.085 when 0.15 s have
        /// passed, then set exactly back to 1.
        /// </summary>
        IEnumerator AnimateMultiplierBounce()
        {
            const float dur = 0.30f;
            float t = 0f;
            while (t < dur)
            {
                t += Time.unscaledDeltaTime;
                float p = Mathf.Clamp01(t / dur);
                // Single small overshoot, restored to unit scale after settle.
                float env = Mathf.Sin(p * Mathf.PI);
                float s = 1f + env * 0.085f;
                if (multiplierPillRect != null) multiplierPillRect.localScale = new Vector3(s, s, 1f);
                yield return null;
            }
            if (multiplierPillRect != null) multiplierPillRect.localScale = Vector3.one;
            multiplierBounceRoutine = null;
        }

        // =====================================================================
        // ACTION PICKER
        // =====================================================================

        void BuildTilePicker()
        {
            var pickerRect = MakeRect("TilePicker", gameplayLayoutRoot,
                new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0.5f, 1f),
                new Vector2(640, 124), new Vector2(0, -RackCenterFromSafeTop));
            tilePickerRoot = pickerRect;
            // The rack's own scale is applied on top of the gameplay layout scale.
            // ApplyResponsiveGameplayLayout moves the rack but leaves this scale alone.
            pickerRect.localScale = Vector3.one * RackUniformScale;

            var shell = pickerRect.gameObject.AddComponent<Image>();
            shell.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
            shell.type = Image.Type.Sliced;
            shell.color = LordaTixPalette.UiBoardGridColor;
            shell.raycastTarget = false;
            var shellShadow = pickerRect.gameObject.AddComponent<Shadow>();
            shellShadow.effectColor = LordaTixPalette.UiChromeShadowColor;
            shellShadow.effectDistance = new Vector2(0f, -4f);
            shellShadow.useGraphicAlpha = true;

            // Stretched with a size delta of -16, which insets it 8 units on each side. The mask
            // clips the tiles, and the pulsing tile, to the rounded inner area.
            var clip = MakeRect("ContentClip", pickerRect, Vector2.zero, Vector2.one,
                new Vector2(0.5f, 0.5f), new Vector2(-16f, -16f), Vector2.zero);
            var clipImage = clip.gameObject.AddComponent<Image>();
            clipImage.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
            clipImage.type = Image.Type.Sliced;
            clipImage.color = Color.white;
            clipImage.raycastTarget = false;
            var clipMask = clip.gameObject.AddComponent<Mask>();
            clipMask.showMaskGraphic = false;

            var pickerSurface = MakeRect("Surface", clip, Vector2.zero, Vector2.one,
                new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            var pickerSurfaceImage = pickerSurface.gameObject.AddComponent<Image>();
            pickerSurfaceImage.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
            pickerSurfaceImage.type = Image.Type.Sliced;
            pickerSurfaceImage.color = LordaTixPalette.UiBoardCellColor;
            pickerSurfaceImage.raycastTarget = false;

            // Created before the tiles, so it draws behind them as the tinted highlight of the
            // pending heat.
            rackActiveFill = MakeRect("ActiveFill", clip,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                new Vector2(116f, 100f), Vector2.zero);
            rackActiveFillImage = rackActiveFill.gameObject.AddComponent<Image>();
            rackActiveFillImage.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
            rackActiveFillImage.type = Image.Type.Sliced;
            rackActiveFillImage.color = Color.clear;
            rackActiveFillImage.raycastTarget = false;
            rackActiveFill.gameObject.SetActive(false);

            for (int v = HeatTile.MinHeat; v <= HeatTile.MaxHeat; v++)
            {
                var tileGo = new GameObject($"Tile_{v}", typeof(RectTransform));
                var tileRect = tileGo.GetComponent<RectTransform>();
                tileRect.SetParent(clip, false);
                tileRect.anchorMax = new Vector2(0.5f, 0.5f);
                tileRect.anchorMin = new Vector2(0.5f, 0.5f);
                tileRect.pivot     = new Vector2(0.5f, 0.5f);
                tileRect.sizeDelta = new Vector2(108, 108);
                // Example: heat 3 sits at x 0 and heat 1 at x -244, with 122 units between
                // neighbours.
                tileRect.anchoredPosition = new Vector2((v - 3) * RackTileSpacing, 0f);

                var img = tileGo.AddComponent<Image>();
                // Uses the board's coloured tile sprite when one exists. Otherwise it uses a flat
                // tile tinted by heat, with the number drawn on top.
                Sprite colorSprite = HeatTileBoardView.GetColorTileSprite(v);
                if (colorSprite != null)
                {
                    img.sprite = colorSprite;
                    img.color = Color.white;
                }
                else
                {
                    img.sprite = BeveledSpriteFactory.CreateFlatTileSprite();
                    img.color = HeatTile.HeatColor(v);
                }
                img.preserveAspect = true;
                img.raycastTarget = false;
                rackTileImages[v] = img;
                rackTileRects[v] = tileRect;

                if (colorSprite == null)
                {
                    var num = MakeText("N", tileRect, v.ToString(), 56, displayFont,
                        Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
                    num.color = HeatTile.HeatNumberColor(v);
                    num.fontStyle = FontStyles.Bold;
                    num.alignment = TextAlignmentOptions.Center;
                }
            }

            // Outer frame around the whole picker card.
            var outlineGo = new GameObject("Outline", typeof(RectTransform));
            var outlineRect = outlineGo.GetComponent<RectTransform>();
            outlineRect.SetParent(pickerRect, false);
            outlineRect.anchorMax = Vector2.one;
            outlineRect.anchorMin = Vector2.zero;
            outlineRect.offsetMin = outlineRect.offsetMax = Vector2.zero;
            var outline = outlineGo.AddComponent<Image>();
            outline.sprite = BeveledSpriteFactory.CreateFrameOutlineSprite();
            outline.type = Image.Type.Sliced;
            outline.color = LordaTixPalette.UiBoardFrameColor;
            outline.raycastTarget = false;
        }

        /// <summary>
        /// Moves and tints the highlight fill to the pending heat, dims every other tile and starts
        /// that tile's pulse. A value outside MinHeat..MaxHeat hides the fill, stops the arrival
        /// cue and stops the pulse.
        /// </summary>
        void HighlightRackTile(int current)
        {
            bool activeTile = current >= HeatTile.MinHeat && current <= HeatTile.MaxHeat;
            if (rackActiveFill != null && rackActiveFillImage != null)
            {
                rackActiveFill.gameObject.SetActive(activeTile);
                if (activeTile)
                {
                    rackActiveFill.anchoredPosition = new Vector2((current - 3) * RackTileSpacing, 0f);
                    Color heatFill = HeatTile.HeatColor(current);
                    // This alpha is only the starting value. Once the pulse starts,
                    // AnimateRackHeartbeat changes the fill alpha every frame.
                    heatFill.a = 0.52f;
                    rackActiveFillImage.color = heatFill;
                }
            }

            if (!activeTile && rackCueRoutine != null)
            {
                StopCoroutine(rackCueRoutine);
                rackCueRoutine = null;
                ResetRackCueTransforms();
            }

            for (int v = HeatTile.MinHeat; v <= HeatTile.MaxHeat; v++)
            {
                bool isActive = v == current;
                if (rackTileImages[v] != null)
                {
                    // Only the alpha changes, so each tile keeps the colour it was given when the
                    // rack was built.
                    float alpha = isActive ? 1f : RackInactiveOpacity;
                    var c = rackTileImages[v].color;
                    rackTileImages[v].color = new Color(c.r, c.g, c.b, alpha);
                }
            }
            SetRackHeartbeat(activeTile ? current : 0);
        }

        /// <summary>
        /// Keeps a single pulsing tile. Asking for the heat that is already pulsing keeps the
        /// running routine, so the beat does not restart. Any other value stops the old routine,
        /// sets the previous tile back to unit scale, and starts a new pulse only for a valid heat.
        /// </summary>
        void SetRackHeartbeat(int heat)
        {
            bool eligible = heat >= HeatTile.MinHeat && heat <= HeatTile.MaxHeat;
            if (eligible && rackBeatRoutine != null && rackBeatingHeat == heat) return;

            if (rackBeatRoutine != null)
            {
                StopCoroutine(rackBeatRoutine);
                rackBeatRoutine = null;
            }

            if (rackBeatingHeat >= HeatTile.MinHeat && rackBeatingHeat <= HeatTile.MaxHeat)
            {
                RectTransform previous = rackTileRects[rackBeatingHeat];
                if (previous != null) previous.localScale = Vector3.one;
            }

            rackBeatingHeat = eligible ? heat : 0;
            if (eligible && rackTileRects[heat] != null)
                rackBeatRoutine = StartCoroutine(AnimateRackHeartbeat(rackTileRects[heat]));
        }

        /// <summary>
        /// Pulses once every 1.6 s using a cosine ease. At phase 0 the scale is 1 and the fill
        /// alpha 0.34, and at phase 0.5 the scale is 1.15 and the alpha 0.78. It uses scaled time,
        /// so the pulse freezes while the time scale is 0. The loop ends only if the tile is
        /// destroyed.
        /// </summary>
        IEnumerator AnimateRackHeartbeat(RectTransform tile)
        {
            float elapsed = 0f;
            while (tile != null)
            {
                // Resting-pulse cadence: one smooth beat per period.
                const float beatPeriod = 1.6f;
                elapsed = Mathf.Repeat(elapsed + Time.deltaTime, beatPeriod);
                float phase = elapsed / beatPeriod;
                float beat = 0.5f - 0.5f * Mathf.Cos(phase * Mathf.PI * 2f);
                const float beatScale = 1.15f;
                float scale = Mathf.Lerp(1f, beatScale, beat);
                tile.localScale = new Vector3(scale, scale, 1f);
                if (rackActiveFillImage != null)
                {
                    Color fill = rackActiveFillImage.color;
                    fill.a = Mathf.Lerp(0.34f, 0.78f, beat);
                    rackActiveFillImage.color = fill;
                }
                yield return null;
            }
            rackBeatRoutine = null;
        }

        /// <summary>
        /// Restarts the short squash of the highlight fill whenever a valid pending tile arrives.
        /// </summary>
        void PlayRackArrivalCue(int heat)
        {
            if (heat < HeatTile.MinHeat || heat > HeatTile.MaxHeat || rackActiveFill == null) return;
            if (rackCueRoutine != null) StopCoroutine(rackCueRoutine);
            ResetRackCueTransforms();
            rackCueRoutine = StartCoroutine(AnimateRackArrivalCue());
        }

        /// <summary>
        /// Squashes the fill to 0.92 and springs it back over 0.18 s. At p = 0.5 the ease gives
        /// 0.875, the lerp gives 0.99 and the hump adds 0.04, for 1.03. At p = 1 it ends at exactly
        /// 1.
        /// </summary>
        IEnumerator AnimateRackArrivalCue()
        {
            const float duration = 0.18f;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.unscaledDeltaTime;
                float p = Mathf.Clamp01(elapsed / duration);
                float eased = 1f - Mathf.Pow(1f - p, 3f);
                float returnEase = Mathf.Sin(p * Mathf.PI);
                float compressed = Mathf.Lerp(0.92f, 1f, eased) + returnEase * 0.04f;
                rackActiveFill.localScale = new Vector3(compressed, compressed, 1f);
                yield return null;
            }
            ResetRackCueTransforms();
            rackCueRoutine = null;
        }

        void ResetRackCueTransforms()
        {
            if (rackActiveFill != null) rackActiveFill.localScale = Vector3.one;
        }

        // =====================================================================
        // FEEDBACK / OVERLAYS
        // =====================================================================

        void BuildClearFeedback()
        {
            // Root is intentionally parented to the stable SafeAreaRoot rather than
            // any animating gameplay cluster. It is repositioned between the board
            // top and the rack each frame while visible.
            clearFeedbackRect = MakeRect("ClearFeedback", safeAreaRoot,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                new Vector2(460, 126), Vector2.zero);
            clearFeedbackRoot = clearFeedbackRect.gameObject;
            // The CanvasGroup lets each stage fade the action and points labels together, and it
            // blocks no input.
            clearFeedbackCanvasGroup = clearFeedbackRoot.AddComponent<CanvasGroup>();
            clearFeedbackCanvasGroup.interactable = false;
            clearFeedbackCanvasGroup.blocksRaycasts = false;

            // Action and score use one floating treatment: large-type glyphs with a
            // warm outline and no backing plate.
            clearFeedbackLabel = MakeText("Action", clearFeedbackRect, "", 46, displayFont,
                Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            clearFeedbackLabel.color = WarningOrange;
            clearFeedbackLabel.fontStyle = FontStyles.Bold;
            clearFeedbackLabel.characterSpacing = 3f;
            clearFeedbackLabel.outlineColor = new Color32(244, 242, 237, 224);
            clearFeedbackLabel.outlineWidth = 0.12f;

            clearFeedbackScoreLabel = MakeText("Points", clearFeedbackRect, "", 36, modernFont,
                Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            clearFeedbackScoreLabel.color = PrimaryText;
            clearFeedbackScoreLabel.fontStyle = FontStyles.Bold;
            clearFeedbackScoreLabel.outlineColor = new Color32(244, 242, 237, 224);
            clearFeedbackScoreLabel.outlineWidth = 0.10f;

            clearFeedbackRoot.SetActive(false);
        }

        /// <summary>
        /// Places the feedback halfway, in screen space, between the bottom-middle of the rack and
        /// the top edge of the board, then converts that point to an offset from the safe area's
        /// centre. An overlay canvas maps screen points without a camera, so the UI camera is null
        /// in that mode.
        /// </summary>
        void RefreshClearFeedbackPosition()
        {
            if (clearFeedbackRect == null || tilePickerRoot == null || safeAreaRoot == null
                || boardViewRef == null || overlayCanvas == null)
                return;

            Camera cam = Camera.main;
            if (cam == null) return;
            Camera uiCamera = overlayCanvas.renderMode == RenderMode.ScreenSpaceOverlay
                ? null
                : (overlayCanvas.worldCamera != null ? overlayCanvas.worldCamera : cam);

            tilePickerRoot.GetWorldCorners(clearFeedbackTrayCorners);
            // Corners are bottom-left, top-left, top-right, bottom-right;
            // the two bottom screen points give the tray's bottom midpoint.
            Vector2 trayLeft = RectTransformUtility.WorldToScreenPoint(uiCamera, clearFeedbackTrayCorners[0]);
            Vector2 trayRight = RectTransformUtility.WorldToScreenPoint(uiCamera, clearFeedbackTrayCorners[3]);
            Vector2 trayScreen = (trayLeft + trayRight) * 0.5f;

            // The board renders in world space, so its own top edge defines the
            // upper boundary of the clear lane.
            Vector3 boardTopWorld = boardViewRef.transform.TransformPoint(
                Vector3.up * (boardViewRef.OuterFrameHeight * 0.5f));
            Vector3 boardTopScreen = cam.WorldToScreenPoint(boardTopWorld);
            // A board top behind the camera would give an unusable screen point, so the previous
            // position is kept.
            if (boardTopScreen.z <= 0f) return;

            Vector2 trackedWorldScreen = new Vector2(boardTopScreen.x, boardTopScreen.y);
            Vector2 screenCenter = (trayScreen + trackedWorldScreen) * 0.5f;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    safeAreaRoot, screenCenter, uiCamera, out Vector2 localCenter)) return;

            // The local point is measured from safeAreaRoot's pivot, while anchoredPosition is
            // measured from the centre anchor. Subtracting the rect centre converts one into the
            // other.
            Vector2 safeCenter = safeAreaRoot.rect.center;
            Vector2 targetLocal = localCenter - safeCenter;
            // Skipping tiny changes avoids dirtying the layout every frame when nothing has moved.
            if ((clearFeedbackRect.anchoredPosition - targetLocal).sqrMagnitude > 0.0001f)
                clearFeedbackRect.anchoredPosition = targetLocal;
        }

        /// <summary>
        /// Ignores clears with no tiles or no points, and raises the chain depth to at least 1.
        /// Playback starts only if no queue routine is already running, because a running one picks
        /// up new entries on its next loop.
        /// </summary>
        void EnqueueClearFeedback(int tiles, int chainDepth, int scoreDelta)
        {
            if (clearFeedbackRoot == null || tiles <= 0 || scoreDelta <= 0) return;
            clearFeedbackQueue.Enqueue(new ClearFeedbackSequence
            {
                Tiles = tiles,
                ChainDepth = Mathf.Max(1, chainDepth),
                ScoreDelta = scoreDelta
            });
            if (clearFeedbackRoutine == null)
                clearFeedbackRoutine = StartCoroutine(PlayClearFeedbackQueue());
        }

        /// <summary>
        /// Plays each sequence as 0.48 s stages. (7, 2, 60) shows "CLEAR 7", "CHAIN 2" and "+60",
        /// 1.44 s in all, while a depth of 1 skips the chain stage. The root is hidden once the
        /// queue is empty.
        /// </summary>
        IEnumerator PlayClearFeedbackQueue()
        {
            while (clearFeedbackQueue.Count > 0)
            {
                ClearFeedbackSequence sequence = clearFeedbackQueue.Dequeue();
                yield return AnimateClearFeedbackStage($"CLEAR {sequence.Tiles}", false);
                if (sequence.ChainDepth > 1)
                    yield return AnimateClearFeedbackStage($"CHAIN {sequence.ChainDepth}", false);
                yield return AnimateClearFeedbackStage($"+{sequence.ScoreDelta:N0}", true);
            }
            if (clearFeedbackRoot != null) clearFeedbackRoot.SetActive(false);
            clearFeedbackRoutine = null;
        }

        /// <summary>
        /// Shows one message. The scale eases from 0.82 to 1.04 over the first 38% and then shrinks
        /// slightly, ending near 1.004. Alpha holds at 1 until 68% and then fades to 0, so at 84%
        /// it is 0.5. Each step is capped at 1/30 s so a long frame cannot skip the animation.
        /// </summary>
        IEnumerator AnimateClearFeedbackStage(string message, bool points)
        {
            if (clearFeedbackRoot == null) yield break;

            const float duration = 0.48f;
            clearFeedbackRoot.SetActive(true);
            // Repositioned before the first visible frame so a new stage does not appear briefly
            // at its old spot.
            RefreshClearFeedbackPosition();
            clearFeedbackLabel.text = points ? "" : message;
            clearFeedbackScoreLabel.text = points ? message : "";
            // The colours are set for both modes: action stages use the orange label, and points
            // stages use the red score label.
            clearFeedbackLabel.color = points ? PrimaryText : WarningOrange;
            clearFeedbackScoreLabel.color = points ? HotRed : PrimaryText;

            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Mathf.Min(Time.unscaledDeltaTime, 1f / 30f);
                float progress = Mathf.Clamp01(elapsed / duration);
                float bounce = 1f - Mathf.Pow(1f - Mathf.Min(1f, progress / 0.38f), 3f);
                float hold = progress < 0.68f ? 1f : 1f - (progress - 0.68f) / 0.32f;
                float scale = Mathf.Lerp(0.82f, 1.04f, bounce)
                    - Mathf.Max(0f, progress - 0.55f) * 0.08f;
                clearFeedbackRect.localScale = Vector3.one * scale;
                clearFeedbackCanvasGroup.alpha = Mathf.Clamp01(hold);
                yield return null;
            }
            // Left at zero alpha between stages. The next stage raises it again through its hold
            // curve.
            clearFeedbackCanvasGroup.alpha = 0f;
            clearFeedbackRect.localScale = Vector3.one;
        }

        /// <summary>
        /// Clears all per-run feedback: pending clears, the queue, the tick flash, the multiplier
        /// bounce and the grace pips. It also sets the score baseline to the manager's current
        /// score so the first score event of the run does not count as a gain.
        /// </summary>
        void ResetRunFeedbackPresentation()
        {
            pendingClearTileCount = 0;
            pendingClearDepth = 0;
            lastObservedScore = mgr != null ? mgr.Score : 0;
            hasObservedScore = true;
            clearFeedbackQueue.Clear();
            if (clearFeedbackRoutine != null)
            {
                StopCoroutine(clearFeedbackRoutine);
                clearFeedbackRoutine = null;
            }
            if (clearFeedbackRoot != null) clearFeedbackRoot.SetActive(false);
            if (clearFeedbackCanvasGroup != null) clearFeedbackCanvasGroup.alpha = 1f;
            if (clearFeedbackRect != null) clearFeedbackRect.localScale = Vector3.one;
            if (heatTickFlashRoutine != null) { StopCoroutine(heatTickFlashRoutine); heatTickFlashRoutine = null; }
            renderedHeatTurnProgress = -1;
            for (int i = 0; i < heatTurnTicks.Length; i++)
            {
                if (heatTurnTicks[i] == null) continue;
                heatTurnTicks[i].color = HeatTurnTickColor(i, false);
                heatTurnTicks[i].rectTransform.localScale = Vector3.one;
            }
            if (multiplierBounceRoutine != null) { StopCoroutine(multiplierBounceRoutine); multiplierBounceRoutine = null; }
            if (multiplierPillRect != null) multiplierPillRect.localScale = Vector3.one;
            renderedMultiplier = -1f;
            renderedComboGrace = -1;
            renderedComboVisible = false;
            for (int i = 0; i < comboGracePips.Length; i++)
                if (comboGracePips[i] != null) comboGracePips[i].gameObject.SetActive(false);
            // A streak of 0 hides all pips and sets them back to unlit colour and unit scale.
            UpdateOverheatPips(0, overheatPips.Length);
        }

        /// <summary>
        /// Builds the hidden run-end modal inside the safe area: a dimmed backdrop, a card with
        /// title, reason and final score, and Retry and Home buttons.
        /// </summary>
        void BuildRunEndOverlay()
        {
            runEndOverlay = new GameObject("RunEndOverlay", typeof(RectTransform));
            var rr = FullScreenModalLayout.Configure(runEndOverlay.GetComponent<RectTransform>(), safeAreaRoot);

            var dim = runEndOverlay.AddComponent<Image>();
            dim.color = new Color(0.050f, 0.050f, 0.080f, 0.70f);
            // The backdrop takes raycasts, so taps cannot reach the HUD or board beneath while the
            // modal is open.
            dim.raycastTarget = true;

            var cardRect = MakeCard(rr, new Vector2(0.5f, 0.5f),
                new Vector2(720, 800), Vector2.zero);

            runEndTitleLabel = MakeLabel(cardRect, "Title", "GAME OVER", 72,
                displayFont,
                new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0.5f, 1f),
                new Vector2(0, 100), new Vector2(0, -40),
                HotRed);

            runEndReasonLabel = MakeLabel(cardRect, "Reason", "", 28, modernFont,
                new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0.5f, 1f),
                new Vector2(0, 60), new Vector2(0, -160), SecondaryText);

            runEndScoreLabel = MakeLabel(cardRect, "Score", "0", 140, displayFont,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                new Vector2(0, 200), new Vector2(0, 50), PrimaryText);

            BuildOverlayButton(cardRect, "Retry",
                new Vector2(0f, -180f), HotRed,
                () => {
                    var ads = MobileAdsService.Instance;
                    if (ads != null)
                    {
                        // With an ads service present, the retry runs through its interstitial
                        // continuation, which is handed RetryRun. Otherwise the retry happens
                        // straight away.
                        ads.ContinueAfterInterstitialAtNaturalBreak(RetryRun);
                    }
                    else
                    {
                        RetryRun();
                    }
                });

            BuildOverlayButton(cardRect, "Home",
                new Vector2(0f, -300f), new Color(0.32f, 0.36f, 0.42f, 1f),
                () => {
                    // Clear the in-progress flag so the Home "Resume run?" card
                    // does not appear after a normal back-button quit. The run
                    // is over anyway (RunOver is true when the overlay shows).
                    Core.LordaTixSettings.SetGameInProgress(false);
                    SceneManager.LoadScene(SceneNames.Home);
                });
        }

        /// <summary>
        /// The overlay is hidden by HandleRunStarted when the manager raises OnRunStarted.
        /// </summary>
        void RetryRun()
        {
            mgr?.Retry();
        }

        /// <summary>
        /// Makes a 380 x 100 tinted rounded button centred at the given offset. Its caption is the
        /// upper-cased name, drawn in the display font.
        /// </summary>
        void BuildOverlayButton(RectTransform parent, string label, Vector2 anchoredPos,
                                Color tint, System.Action onClick)
        {
            var btn = new GameObject(label, typeof(RectTransform));
            var br = btn.GetComponent<RectTransform>();
            br.SetParent(parent, false);
            br.anchorMin = br.anchorMax = new Vector2(0.5f, 0.5f);
            br.pivot = new Vector2(0.5f, 0.5f);
            br.sizeDelta = new Vector2(380, 100);
            br.anchoredPosition = anchoredPos;

            var bg = btn.AddComponent<Image>();
            bg.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
            bg.type = Image.Type.Sliced;
            bg.color = tint;

            var b = btn.AddComponent<Button>();
            // Wrapped in a lambda so a null action is tolerated when the button is clicked.
            b.onClick.AddListener(() => onClick?.Invoke());

            var txtGo = new GameObject("Label");
            var txt = txtGo.AddComponent<TextMeshProUGUI>();
            txt.transform.SetParent(br, false);
            var tr = txt.rectTransform;
            tr.anchorMin = Vector2.zero; tr.anchorMax = Vector2.one;
            tr.offsetMax = tr.offsetMin = Vector2.zero;
            txt.text = label.ToUpper();
            txt.font = displayFont;
            txt.fontSize = 42;
            txt.color = Color.white;
            txt.alignment = TextAlignmentOptions.Center;
            txt.raycastTarget = false;
        }

        /// <summary>
        /// Makes a centred rounded panel in the card colour at the given anchor, size and offset.
        /// </summary>
        RectTransform MakeCard(RectTransform parent, Vector2 anchor, Vector2 size, Vector2 anchoredPos)
        {
            var go = new GameObject("Card", typeof(RectTransform));
            var r = go.GetComponent<RectTransform>();
            r.SetParent(parent, false);
            r.anchorMin = r.anchorMax = anchor;
            r.pivot = new Vector2(0.5f, 0.5f);
            r.sizeDelta = size;
            r.anchoredPosition = anchoredPos;

            var img = go.AddComponent<Image>();
            img.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
            img.type = Image.Type.Sliced;
            img.color = CardColor;

            return r;
        }

        // =====================================================================
        // HANDLERS
        // =====================================================================

        void HandleRunEnded(string reason, int finalScore)
        {
            if (museum != null) museum.ReportScore(finalScore);
            // Clear the per-tile rack highlight at run-end so the final tile
            // doesn't sit looking interactive over the End Run overlay.
            HighlightRackTile(0);
            if (runEndOverlay == null) return;

            // Suppression uses the "run-end" key, and both HideRunEnd and OnDestroy release it
            // under that same key.
            MobileAdsService.Instance?.SetBannerSuppressed("run-end", true);
            runEndOverlay.SetActive(true);
            // Moving it to the last sibling draws the modal over everything else under the safe
            // area.
            runEndOverlay.transform.SetAsLastSibling();

            if (runEndTitleLabel != null) runEndTitleLabel.text = MapTitle(reason);
            if (runEndScoreLabel != null) runEndScoreLabel.text = finalScore.ToString("N0");
            if (runEndReasonLabel != null) runEndReasonLabel.text = MapReason(reason);
        }

        public void HideRunEnd()
        {
            if (runEndOverlay != null) runEndOverlay.SetActive(false);
            MobileAdsService.Instance?.SetBannerSuppressed("run-end", false);
        }

        /// <summary>
        /// Maps the manager's end reason to a headline. Unknown reasons show "GAME OVER".
        /// </summary>
        static string MapTitle(string r) => r switch
        {
            "Overheat"           => "OVERHEATED!",
            "NoLegalPlacement"   => "NO MOVES!",
            _                    => "GAME OVER"
        };

        /// <summary>
        /// Unknown reasons leave the reason line empty.
        /// </summary>
        static string MapReason(string r) => r switch
        {
            "NoLegalPlacement"  => "No tile fits the +/-1 heat rule any more.",
            "Overheat"          => "Too many heat-5 tiles. The thermostat shut down.",
            _                    => ""
        };

        /// <summary>
        /// Updates the danger pips and the caption for the heat-5 streak: the normal caption at 0
        /// or below, an orange warning at 1, and a red danger message from 2 up.
        /// </summary>
        void HandleOverheatChanged(int streak, int turnsToFail)
        {
            UpdateOverheatPips(streak, turnsToFail);
            if (heatCaptionLabel == null) return;

            if (streak <= 0)
            {
                heatCaptionLabel.text = "HEAT LEVEL";
                heatCaptionLabel.color = SecondaryText;
            }
            else if (streak == 1)
            {
                heatCaptionLabel.text = "HEAT-5 WARNING";
                heatCaptionLabel.color = new Color(0.94f, 0.55f, 0.24f, 1f);
            }
            else
            {
                heatCaptionLabel.text = "HEAT-5 DANGER";
                heatCaptionLabel.color = HotRed;
            }
        }

        /// <summary>
        /// Lights pips in proportion to how close the streak is to failing. A streak of 1 out of 3
        /// lights 1 pip, 1 out of 4 lights 1 because the count rounds up, and 3 out of 4 lights 3.
        /// Any positive streak lights at least one pip, and a fail count of 0 or below is treated
        /// as 1.
        /// </summary>
        void UpdateOverheatPips(int streak, int turnsToFail)
        {
            int clampedTurnsToFail = Mathf.Max(1, turnsToFail);
            int lit = streak <= 0 ? 0
                : Mathf.Clamp(Mathf.CeilToInt(streak * overheatPips.Length / (float)clampedTurnsToFail),
                              1, overheatPips.Length);

            for (int i = 0; i < overheatPips.Length; i++)
            {
                if (overheatPips[i] == null) continue;
                bool active = i < lit;
                overheatPips[i].gameObject.SetActive(streak > 0);
                Color activeColor = i == 0 ? WarningAmber : i == 1 ? WarningOrange : HotRed;
                overheatPips[i].color = active ? activeColor
                    : new Color(SecondaryText.r, SecondaryText.g, SecondaryText.b, 0.20f);
                // Lit pips are drawn slightly larger so they stand out from the dim ones.
                overheatPips[i].rectTransform.localScale = active ? Vector3.one * 1.12f : Vector3.one;
            }
        }

        // =====================================================================
        // UI HELPERS
        // =====================================================================

        RectTransform MakeRect(string name, RectTransform parent,
                               Vector2 aMin, Vector2 aMax, Vector2 pivot,
                               Vector2 size, Vector2 anchoredPos)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var r = go.GetComponent<RectTransform>();
            r.SetParent(parent, false);
            r.anchorMin = aMin; r.anchorMax = aMax;
            r.pivot = pivot; r.sizeDelta = size;
            r.anchoredPosition = anchoredPos;
            return r;
        }

        /// <summary>
        /// Creates a centred, white, non-wrapping text child that ignores raycasts. With a null
        /// font it keeps TextMeshPro's default.
        /// </summary>
        TextMeshProUGUI MakeText(string name, RectTransform parent, string text, float fontSize,
                                 TMP_FontAsset font,
                                 Vector2 aMin, Vector2 aMax, Vector2 pivot,
                                 Vector2 size, Vector2 anchoredPos)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var r = go.GetComponent<RectTransform>();
            r.SetParent(parent, false);
            r.anchorMin = aMin; r.anchorMax = aMax;
            r.pivot = pivot; r.sizeDelta = size;
            r.anchoredPosition = anchoredPos;
            var txt = go.AddComponent<TextMeshProUGUI>();
            txt.text = text;
            txt.fontSize = fontSize;
            txt.color = Color.white;
            txt.alignment = TextAlignmentOptions.Center;
            txt.textWrappingMode = TextWrappingModes.NoWrap;
            txt.raycastTarget = false;
            if (font != null) txt.font = font;
            return txt;
        }

        /// <summary>
        /// Same as MakeText, but sets the given colour in place of white.
        /// </summary>
        TextMeshProUGUI MakeLabel(RectTransform parent, string name, string text, float fontSize,
                                  TMP_FontAsset font,
                                  Vector2 aMin, Vector2 aMax, Vector2 pivot,
                                  Vector2 size, Vector2 anchoredPos, Color color)
        {
            var t = MakeText(name, parent, text, fontSize, font, aMin, aMax, pivot, size, anchoredPos);
            t.color = color;
            return t;
        }
    }
}
