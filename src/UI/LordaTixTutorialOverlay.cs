/*
 * Builds and runs a five-step first-run tutorial overlay entirely in code. Initialize pauses
 * simulation time and suppresses the banner. It then constructs a dimmed full-screen layer with a
 * card, progress dots, a spotlight and four lesson diagrams, and shows the first stage. Each tap
 * advances stageIndex through the Stages table, and ApplyStage swaps the text and diagram and
 * restarts one coroutine that animates on unscaled time, so motion continues while Time.timeScale
 * is zero. A Canvas.willRenderCanvases hook re-fits the card for phone or tablet and keeps the
 * spotlight on live controls before each render. Finishing or pressing Escape marks the tutorial
 * shown, waits for input release, restores time and destroys the overlay.
 */
using System.Collections.Generic;
using LordaTix.Core;
using LordaTix.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LordaTix.UI
{
    /// <summary>
    /// First-run teaching surface. It freezes simulation time while UI-time animations keep
    /// running, so the player can read the rule before committing a move.
    /// </summary>
    public class LordaTixTutorialOverlay : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>
        /// Preference key holding the shown flag; any non-zero stored value counts as shown.
        /// </summary>
        public const string ShownKey = "tutorial.lordatix.shown.v1";
        /// <summary>
        /// Reads with a default of 0, so a device that never stored the key reports not shown.
        /// </summary>
        public static bool HasBeenShown => SecurePrefs.GetInt(ShownKey, 0) != 0;
        /// <summary>
        /// Static so other code can test for a running tutorial without an instance; set at the end
        /// of Initialize and cleared both on dismissal and in OnDestroy.
        /// </summary>
        public static bool IsActive { get; private set; }
        /// <summary>
        /// Writes and saves the flag at once; Dismiss calls it at the start of dismissal, so
        /// skipping with Escape also counts as shown.
        /// </summary>
        public static void MarkShown()
        {
            SecurePrefs.SetInt(ShownKey, 1);
            SecurePrefs.Save();
        }

        /// <summary>
        /// Immutable text and target for one tutorial step; eyebrow feeds the step label and hint
        /// the bottom line of the card.
        /// </summary>
        private readonly struct Stage
        {
            public readonly string eyebrow, title, instruction, hint;
            public readonly StageTarget target;
            public Stage(string eyebrow, string title, string instruction, string hint, StageTarget target)
            {
                this.eyebrow = eyebrow; this.title = title;
                this.instruction = instruction; this.hint = hint; this.target = target;
            }
        }
        /// <summary>
        /// Handles to one drawn example tile; heat records the value last applied by
        /// SetDemoTileHeat so callers can compare before repainting, and group carries the alpha
        /// used for fades.
        /// </summary>
        private sealed class DemoTile
        {
            public RectTransform root;
            public Image face;
            public TextMeshProUGUI fallbackNumber;
            public CanvasGroup group;
            public int heat;
        }
        /// <summary>
        /// Chooses, per stage, which diagram is visible, whether a live control gets the spotlight
        /// and which coroutine animates.
        /// </summary>
        private enum StageTarget { TileRack, Adjacency, ClearSetup, Shockwave, HeatMeter }
        /// <summary>
        /// Array order is the tutorial order; Stages.Length drives the step label, the number of
        /// progress dots and the point where Advance dismisses. ClearSetup and Shockwave share the
        /// clear diagram.
        /// </summary>
        private static readonly Stage[] Stages = new Stage[]
        {
            new Stage("YOUR TILE", "THE BRIGHT CHIP IS IN YOUR HAND",
                "Tap an empty board cell, or drag the chip onto it.\nThe gently pulsing color is what you place now.",
                "TAP ANYWHERE TO CONTINUE", StageTarget.TileRack),
            new Stage("PLACEMENT RULE", "KEEP EVERY SIDE WITHIN ±1",
                "Only up, down, left, and right touch. Every touching tile\nmust be the same heat, one cooler, or one hotter.",
                "TAP ANYWHERE TO CONTINUE", StageTarget.Adjacency),
            new Stage("MAKE A CLEAR", "CONNECT FOUR MATCHING NUMBERS",
                "Build a group of 4 or more identical tiles.\nConnections count through sides — never diagonals.",
                "TAP TO PLACE THE FOURTH TILE", StageTarget.ClearSetup),
            new Stage("CLEAR SHOCKWAVE", "SURVIVING NEIGHBORS HEAT UP",
                "A clear heats surviving side-neighbors by +1, up to 5.\nThat can create another matching group and a cascade.",
                "WATCH THE EXAMPLE • TAP WHEN READY", StageTarget.Shockwave),
            new Stage("BOARD HEAT-UP", "EVERY 10 PLACEMENTS: ALL TILES +1",
                "Every 10 successful placements heats all tiles, up to 5.\nClear heat-5 groups before all three warning lights fill.",
                "TAP TO PLAY", StageTarget.HeatMeter)
        };

        /// <summary>
        /// Card palette: Good and Bad colour the valid and blocked examples, while Warm marks the
        /// current step, the tenth placement and the +1 badge.
        /// </summary>
        private static readonly Color Ivory = new Color32(248, 245, 237, 255);
        private static readonly Color IvoryInset = new Color32(239, 235, 225, 255);
        private static readonly Color Ink = new Color32(36, 43, 57, 255);
        private static readonly Color MutedInk = new Color32(105, 112, 124, 255);
        private static readonly Color Frame = new Color32(191, 186, 174, 255);
        private static readonly Color Good = new Color32(53, 153, 120, 255);
        private static readonly Color Bad = new Color32(201, 78, 71, 255);
        private static readonly Color Warm = new Color32(239, 142, 60, 255);

        /// <summary>
        /// References handed in by Initialize; mgr is read only for the pending tile's heat, and
        /// tileRackTarget and heatMeterTarget are the live controls the spotlight tracks.
        /// </summary>
        private LordaTixManager mgr;
        private HeatTileBoardView boardView;
        private RectTransform tileRackTarget, heatMeterTarget, safeAreaRoot;
        private TMP_FontAsset displayFont, bodyFont;

        private RectTransform overlayRect;
        private Image dimImage;
        private RectTransform cardShadowRect;
        private RectTransform cardRect;
        private TextMeshProUGUI stepLabel, titleLabel, instructionLabel, hintLabel;
        private readonly List<RectTransform> progressDots = new List<RectTransform>();
        private RectTransform uiSpotlightRect;
        private Image uiSpotlightImage;
        /// <summary>
        /// The default of 1 is never written back on its own; RestoreTimeScale acts only after
        /// Initialize has captured the real value.
        /// </summary>
        private float previousTimeScale = 1f;
        /// <summary>
        /// NaN never compares as close to any size, so the first ApplyResponsivePresentation always
        /// sees a change and writes the layout.
        /// </summary>
        private Vector2 appliedSafeCanvasSize = new Vector2(float.NaN, float.NaN);
        private float appliedCardScale = float.NaN;
        /// <summary>
        /// Set by the scaler's profile event and consumed by the next canvas render, which then
        /// forces a full re-layout.
        /// </summary>
        private bool responsiveLayoutDirty = true;

        /// <summary>
        /// Lesson roots and the demo pieces the animations move; clearGroup holds the four tiles
        /// that clear together, clearTarget among them.
        /// </summary>
        private RectTransform rackDiagram, adjacencyDiagram, clearDiagram, heatDiagram;
        private DemoTile rackDemoTile, validCandidate, invalidCandidate;
        private DemoTile clearTarget, clearSurvivor;
        private RectTransform clearTargetRing, plusOneBadge, rackHalo;
        private TextMeshProUGUI survivorLabel;
        private RectTransform tenthCounterDot;
        private readonly List<DemoTile> clearGroup = new List<DemoTile>();

        /// <summary>
        /// Index into Stages; Advance can push it one past the end just before dismissing.
        /// </summary>
        private int stageIndex;
        /// <summary>
        /// Once true, taps, Escape and render-time layout are all ignored while the overlay waits
        /// to be destroyed.
        /// </summary>
        private bool dismissing;
        /// <summary>
        /// Guards RestoreTimeScale so the saved value is written back once, although both dismissal
        /// and OnDestroy call it.
        /// </summary>
        private bool timeScaleCaptured;
        /// <summary>
        /// The single running diagram animation; ApplyStage stops it before starting the next, so
        /// two coroutines never drive the same tiles.
        /// </summary>
        private Coroutine visualRoutine;
        /// <summary>
        /// Scaler whose ProfileChanged event marks the layout dirty; null when none is found in the
        /// scene.
        /// </summary>
        private ResponsiveCameraScaler responsiveLayoutSource;
        private bool appliedTabletLayout;
        /// <summary>
        /// Phone layout puts the card a fixed 242 units below the overlay centre, with the shadow
        /// 14 units lower. Tablet layout caps the card at 78% of safe width and 50% of safe height,
        /// and centres it 64% of the way down from the safe top.
        /// </summary>
        private const float PhoneCardOffsetY = -242f;
        private const float PhoneShadowOffsetY = -256f;
        private const float TabletCardCenterFromSafeTop = 0.64f;
        private const float TabletCardMaximumWidthFraction = 0.78f;
        private const float TabletCardMaximumHeightFraction = 0.5f;

        /// <summary>
        /// Must be called once after the component is added, and the order matters. The time scale
        /// is captured before it is zeroed so it can be restored, and the overlay is built before
        /// any layout. ForceUpdateCanvases gives overlayRect a real size; otherwise
        /// ApplyResponsivePresentation would return early on a zero rect. The render hook is added
        /// only after the first stage is applied.
        /// </summary>
        public void Initialize(LordaTixManager manager, HeatTileBoardView board,
            RectTransform tileRack, RectTransform heatMeter, RectTransform parent,
            TMP_FontAsset display, TMP_FontAsset body)
        {
            mgr = manager; boardView = board; tileRackTarget = tileRack;
            heatMeterTarget = heatMeter; safeAreaRoot = parent;
            displayFont = display; bodyFont = body;
            previousTimeScale = Time.timeScale;
            timeScaleCaptured = true;
            Time.timeScale = 0f;
            // Suppression uses the same "tutorial" key that OnDestroy releases.
            MobileAdsService.Instance?.SetBannerSuppressed("tutorial", true);
            BuildOverlay();
            // Optional: without a scaler, the tablet test computes a profile on each layout pass
            // and no change events arrive.
            responsiveLayoutSource = Object.FindAnyObjectByType<ResponsiveCameraScaler>();
            if (responsiveLayoutSource != null)
                responsiveLayoutSource.ProfileChanged += HandleResponsiveProfileChanged;
            Canvas.ForceUpdateCanvases();
            ApplyResponsivePresentation(force: true);
            IsActive = true;
            stageIndex = 0;
            ApplyStage(stageIndex);
            Canvas.willRenderCanvases += HandleCanvasWillRenderCanvases;
        }

        #region Construction
        /// <summary>
        /// The dim Image sits on the overlay's own GameObject with raycastTarget on, so every tap
        /// on the overlay lands here and reaches OnPointerDown instead of the board below. Children
        /// draw in creation order, so the spotlight goes above the dim layer and the card above the
        /// spotlight.
        /// </summary>
        private void BuildOverlay()
        {
            var rect = GetComponent<RectTransform>();
            // Adds a RectTransform only when the object lacks one.
            if (rect == null) rect = gameObject.AddComponent<RectTransform>();
            overlayRect = FullScreenModalLayout.Configure(rect, safeAreaRoot);

            dimImage = gameObject.AddComponent<Image>();
            dimImage.color = new Color(0.055f, 0.065f, 0.085f, 0.66f);
            dimImage.raycastTarget = true;

            BuildSpotlight();
            BuildCard();
            BuildRackDiagram();
            BuildAdjacencyDiagram();
            BuildClearDiagram();
            BuildHeatDiagram();
        }

        /// <summary>
        /// Soft glow laid over a live control, above the dim layer but under the card; it starts
        /// hidden and is sized and moved later by PositionSpotlight.
        /// </summary>
        private void BuildSpotlight()
        {
            uiSpotlightRect = MakeRect("LiveControlGlow", overlayRect, new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(.5f, .5f), Vector2.zero, Vector2.zero);
            uiSpotlightImage = uiSpotlightRect.gameObject.AddComponent<Image>();
            uiSpotlightImage.sprite = BeveledSpriteFactory.CreateSoftGlowSprite();
            uiSpotlightImage.color = new Color(1f, .72f, .28f, .72f);
            uiSpotlightImage.raycastTarget = false;
            uiSpotlightRect.gameObject.SetActive(false);
        }

        private void BuildCard()
        {
            // Created before the card so it draws behind it; it is 20 units larger in each
            // dimension and sits 14 units lower.
            cardShadowRect = MakeRect("TutorialCardShadow", overlayRect,
                new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(.5f, .5f),
                new Vector2(920f, 850f), new Vector2(0f, PhoneShadowOffsetY));
            var shadow = cardShadowRect.gameObject.AddComponent<Image>();
            shadow.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
            shadow.type = Image.Type.Sliced;
            shadow.color = new Color(.02f, .025f, .04f, .32f);
            shadow.raycastTarget = false;

            cardRect = MakeRect("TutorialCard", overlayRect, new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(900f, 830f), new Vector2(0f, PhoneCardOffsetY));
            var card = cardRect.gameObject.AddComponent<Image>();
            card.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
            card.type = Image.Type.Sliced;
            card.color = Ivory;
            card.raycastTarget = false;

            var heatRail = MakeRect("HeatRail", cardRect, new Vector2(.5f, 1f), new Vector2(.5f, 1f), new Vector2(.5f, 1f), new Vector2(520f, 18f), new Vector2(0f, -34f));
            // One segment per heat value from HeatTile.MinHeat to MaxHeat; segment i is offset by
            // (i - 3) * 100, so heat 3 sits at the rail centre and neighbouring heats sit 100
            // units apart.
            for (int i = HeatTile.MinHeat; i <= HeatTile.MaxHeat; i++)
            {
                var segment = MakeRect($"Heat_{i}", heatRail, new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(100f, 12f), new Vector2((i - 3) * 100f, 0f));
                var image = segment.gameObject.AddComponent<Image>();
                image.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
                image.type = Image.Type.Sliced;
                image.color = HeatTile.HeatColor(i);
                image.raycastTarget = false;
            }

            // Text rows stretch across the card width and a negative width delta insets them; -90
            // leaves 45 units on each side.
            stepLabel = MakeText("Step", cardRect, string.Empty, 24f, bodyFont,
                new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(.5f, 1f),
                new Vector2(0f, -76f), new Vector2(-90f, 42f));
            stepLabel.color = Warm; stepLabel.fontStyle = FontStyles.Bold; stepLabel.characterSpacing = 3f;

            titleLabel = MakeText("Title", cardRect, string.Empty, 42f, displayFont,
                new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(.5f, 1f),
                new Vector2(0f, -122f), new Vector2(-80f, 70f));
            titleLabel.color = Ink; titleLabel.fontStyle = FontStyles.Bold;
            // The title shrinks between 42 and 32 points to fit long stage titles into its 70-unit
            // row.
            titleLabel.enableAutoSizing = true; titleLabel.fontSizeMin = 32f; titleLabel.fontSizeMax = 42f;

            instructionLabel = MakeText("Instruction", cardRect, string.Empty, 29f, bodyFont,
                new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(.5f, 1f),
                new Vector2(0f, -200f), new Vector2(-90f, 108f));
            // The instruction is the only card label that wraps, overriding MakeText's no-wrap
            // default.
            instructionLabel.color = MutedInk; instructionLabel.textWrappingMode = TextWrappingModes.Normal;
            instructionLabel.lineSpacing = 5f;

            var diagramFrame = MakeRect("DiagramFrame", cardRect, new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(800f, 344f), new Vector2(0f, -88f));
            var frame = diagramFrame.gameObject.AddComponent<Image>();
            frame.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
            frame.type = Image.Type.Sliced;
            frame.color = Frame;
            frame.raycastTarget = false;
            // The inset surface stretches over the frame with a -12 size delta, leaving a 6-unit
            // border on every side.
            var surface = MakeRect("Surface", diagramFrame, Vector2.zero, Vector2.one, new Vector2(.5f, .5f), new Vector2(-12f, -12f), Vector2.zero);
            var surfaceImage = surface.gameObject.AddComponent<Image>();
            surfaceImage.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
            surfaceImage.type = Image.Type.Sliced;
            surfaceImage.color = IvoryInset;
            surfaceImage.raycastTarget = false;

            // The four lesson roots overlap exactly on the surface; ApplyStage activates only the
            // one that fits the current stage.
            rackDiagram = MakeRect("RackLesson", surface, Vector2.zero, Vector2.one, new Vector2(.5f, .5f), Vector2.zero, Vector2.zero);
            adjacencyDiagram = MakeRect("AdjacencyLesson", surface, Vector2.zero, Vector2.one, new Vector2(.5f, .5f), Vector2.zero, Vector2.zero);
            clearDiagram = MakeRect("ClearLesson", surface, Vector2.zero, Vector2.one, new Vector2(.5f, .5f), Vector2.zero, Vector2.zero);
            heatDiagram = MakeRect("HeatUpLesson", surface, Vector2.zero, Vector2.one, new Vector2(.5f, .5f), Vector2.zero, Vector2.zero);

            BuildProgress(cardRect);
            hintLabel = MakeText("Hint", cardRect, string.Empty, 23f, bodyFont,
                new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(.5f, 0f),
                new Vector2(0f, 42f), new Vector2(-70f, 42f));
            hintLabel.color = MutedInk; hintLabel.fontStyle = FontStyles.Bold; hintLabel.characterSpacing = 1.5f;
        }

        /// <summary>
        /// One dot per stage, 42 units apart and offset by (i - 2); with the five stages shown, the
        /// offsets are -84, -42, 0, 42 and 84.
        /// </summary>
        private void BuildProgress(RectTransform parent)
        {
            var row = MakeRect("Progress", parent, new Vector2(.5f, 0f), new Vector2(.5f, 0f), new Vector2(.5f, 0f), new Vector2(220f, 24f), new Vector2(0f, 92f));
            for (int i = 0; i < Stages.Length; i++)
            {
                var dot = MakeRect($"Step_{i + 1}", row, new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(20f, 20f), new Vector2((i - 2) * 42f, 0f));
                var image = dot.gameObject.AddComponent<Image>();
                image.sprite = BeveledSpriteFactory.CreateFilledCircleSprite();
                image.color = Frame;
                image.raycastTarget = false;
                progressDots.Add(dot);
            }
        }

        /// <summary>
        /// The example chip starts at heat 2, and AnimateStagePulse later repaints it to match the
        /// real pending tile. The 154-unit halo shows 11 units around the 132-unit tile on each
        /// side.
        /// </summary>
        private void BuildRackDiagram()
        {
            rackDemoTile = BuildDemoTile(rackDiagram, "CurrentHeat_2", 2, new Vector2(-210f, 12f), 132f);
            rackHalo = MakeRect("PulseHalo", rackDiagram, new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(154f, 154f), rackDemoTile.root.anchoredPosition);
            // A child draws over its parent's face, so the halo is the tile's sibling, just behind it.
            rackHalo.SetSiblingIndex(rackDemoTile.root.GetSiblingIndex());
            var haloImage = rackHalo.gameObject.AddComponent<Image>();
            haloImage.sprite = BeveledSpriteFactory.CreateSoftGlowSprite();
            var heatColor = HeatTile.HeatColor(2);
            haloImage.color = new Color(heatColor.r, heatColor.g, heatColor.b, .72f);
            haloImage.raycastTarget = false;

            var chip = MakeTag(rackDiagram, "TAP  OR  DRAG", new Vector2(105f, 20f), new Vector2(320f, 84f), Ink, Ivory, 29f);
            var hint = MakeText("GestureCue", rackDiagram, "PLACE IT ON ANY EMPTY CELL", 24f, bodyFont,
                new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(.5f, .5f),
                new Vector2(105f, -78f), new Vector2(340f, 52f));
            hint.color = MutedInk; hint.fontStyle = FontStyles.Bold; hint.characterSpacing = 1.5f;
            // Moved to the end after the gesture text is added, so the tag draws above every other
            // element of the rack lesson.
            chip.SetAsLastSibling();
        }

        /// <summary>
        /// Two pairs illustrate the ±1 rule: heat 2 beside 3 on the left, and 2 beside 4 on the
        /// right. In each pair the 104-unit tiles sit 112 units apart, and the 30-unit connector
        /// centred between them bridges the 8-unit gap. Only the placed candidate of each pair is
        /// kept, because AnimateStagePulse animates those two.
        /// </summary>
        private void BuildAdjacencyDiagram()
        {
            // Column labels anchor at 25% and 75% of the diagram width, above the left and right
            // pairs.
            var validLabel = MakeText("ValidLabel", adjacencyDiagram, "VALID", 23f, bodyFont,
                new Vector2(.25f, 1f), new Vector2(.25f, 1f), new Vector2(.5f, 1f),
                new Vector2(0f, -28f), new Vector2(280f, 40f));
            validLabel.color = Good;
            BuildConnector(adjacencyDiagram, new Vector2(-246f, 22f));
            BuildDemoTile(adjacencyDiagram, "ValidNeighbor", 2, new Vector2(-302f, 22f), 104f);
            validCandidate = BuildDemoTile(adjacencyDiagram, "ValidPlacement", 3, new Vector2(-190f, 22f), 104f);
            MakeTag(adjacencyDiagram, "OK  •  DIFFERENCE 1", new Vector2(-246f, -94f), new Vector2(286f, 58f), Good, Color.white, 21f);

            var invalidLabel = MakeText("InvalidLabel", adjacencyDiagram, "BLOCKED", 23f, bodyFont,
                new Vector2(.75f, 1f), new Vector2(.75f, 1f), new Vector2(.5f, 1f),
                new Vector2(0f, -28f), new Vector2(280f, 40f));
            invalidLabel.color = Bad;
            BuildConnector(adjacencyDiagram, new Vector2(246f, 22f));
            BuildDemoTile(adjacencyDiagram, "InvalidNeighbor", 2, new Vector2(190f, 22f), 104f);
            invalidCandidate = BuildDemoTile(adjacencyDiagram, "InvalidPlacement", 4, new Vector2(302f, 22f), 104f);
            MakeTag(adjacencyDiagram, "×  DIFFERENCE 2", new Vector2(246f, -94f), new Vector2(286f, 58f), Bad, Color.white, 21f);
        }

        private void BuildConnector(RectTransform parent, Vector2 position)
        {
            var rect = MakeRect("SideConnection", parent, new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(30f, 12f), position);
            var image = rect.gameObject.AddComponent<Image>();
            image.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
            image.type = Image.Type.Sliced;
            image.color = Frame;
            image.raycastTarget = false;
        }

        /// <summary>
        /// A 4 by 3 grid of 82-unit slots on a 90-unit pitch from origin, so columns sit at x -145,
        /// -55, 35 and 125, and rows at y -92, -2 and 88 inside the mini board.
        /// </summary>
        private void BuildClearDiagram()
        {
            var origin = new Vector2(-145f, -92f);
            var miniBoard = MakeRect("MiniBoard", clearDiagram, new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(378f, 288f), new Vector2(-22f, 0f));
            var board = miniBoard.gameObject.AddComponent<Image>();
            board.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
            board.type = Image.Type.Sliced;
            board.color = Frame;
            board.raycastTarget = false;
            for (int row = 0; row < 3; row++)
            for (int col = 0; col < 4; col++)
            {
                var slot = MakeRect($"Slot_{col}_{row}", miniBoard, new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(82f, 82f), origin + new Vector2(col * 90f, row * 90f));
                var image = slot.gameObject.AddComponent<Image>();
                image.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
                image.type = Image.Type.Sliced;
                image.color = new Color32(250, 248, 242, 255);
                image.raycastTarget = false;
            }

            // The four heat-2 tiles form a 2 by 2 square in columns 0 and 1 of the two lower rows;
            // clearTarget fills column 1 of the bottom row and is also added to clearGroup so it
            // clears with the rest.
            clearGroup.Add(BuildDemoTile(miniBoard, "Match_A", 2, origin + new Vector2(0f, 90f), 78f));
            clearGroup.Add(BuildDemoTile(miniBoard, "Match_B", 2, origin + new Vector2(90f, 90f), 78f));
            clearGroup.Add(BuildDemoTile(miniBoard, "Match_C", 2, origin, 78f));
            clearTarget = BuildDemoTile(miniBoard, "FourthTile", 2, origin + new Vector2(90f, 0f), 78f);
            clearGroup.Add(clearTarget);
            // The heat-3 survivor sits in column 2 of the bottom row, touching clearTarget by a
            // side; it is the neighbour the shockwave demo heats.
            clearSurvivor = BuildDemoTile(miniBoard, "SurvivingNeighbor", 3, origin + new Vector2(180f, 0f), 78f);

            // Dashed ring marking the cell for the fourth tile, centred on clearTarget and 14
            // units larger.
            clearTargetRing = MakeRect("PlaceHere", miniBoard, new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(92f, 92f), origin + new Vector2(90f, 0f));
            var ring = clearTargetRing.gameObject.AddComponent<Image>();
            ring.sprite = BeveledSpriteFactory.CreateDashedOutlineSprite();
            ring.color = HeatTile.HeatNumberColor(2);
            ring.raycastTarget = false;

            // Badge and label are created visible here; ResetClearDemo decides their visibility
            // for each stage.
            plusOneBadge = MakeTag(clearDiagram, "+1 HEAT", new Vector2(276f, -52f), new Vector2(170f, 64f), Warm, Color.white, 23f);
            survivorLabel = MakeText("SurvivorLabel", clearDiagram, "SURVIVOR", 20f, bodyFont,
                new Vector2(.82f, 1f), new Vector2(.82f, 1f), new Vector2(.5f, 1f),
                new Vector2(0f, -32f), new Vector2(190f, 36f));
            survivorLabel.color = MutedInk;
        }

        private void BuildHeatDiagram()
        {
            var counterLabel = MakeText("CounterLabel", heatDiagram, "SUCCESSFUL PLACEMENTS", 21f, bodyFont,
                new Vector2(.5f, 1f), new Vector2(.5f, 1f), new Vector2(.5f, 1f),
                new Vector2(0f, -30f), new Vector2(420f, 36f));
            counterLabel.color = MutedInk;
            var counter = MakeRect("TenMoveCounter", heatDiagram, new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(620f, 56f), new Vector2(0f, 66f));
            // Ten dots 60 units apart, offset by (i - 4.5), span x from -270 to 270. The tenth is
            // drawn in Warm with white text and kept for the pulse.
            for (int i = 0; i < 10; i++)
            {
                var dot = MakeRect($"Move_{i + 1}", counter, new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(42f, 42f), new Vector2((i - 4.5f) * 60f, 0f));
                var image = dot.gameObject.AddComponent<Image>();
                image.sprite = BeveledSpriteFactory.CreateFilledCircleSprite();
                image.color = i == 9 ? Warm : (Color)new Color32(210, 206, 196, 255);
                image.raycastTarget = false;
                var number = MakeText("Number", dot, (i + 1).ToString(), 19f, bodyFont,
                    Vector2.zero, Vector2.one, new Vector2(.5f, .5f), Vector2.zero, Vector2.zero);
                number.color = i == 9 ? Color.white : MutedInk;
                number.fontStyle = FontStyles.Bold;
                if (i == 9) tenthCounterDot = dot;
            }

            MakeTag(heatDiagram, "ALL BOARD TILES  +1", new Vector2(0f, -44f), new Vector2(420f, 72f), Ink, Ivory, 25f);
            var heatExamples = MakeText("HeatExamples", heatDiagram, "1  →  2       3  →  4       5  =  MAX", 30f, displayFont,
                new Vector2(.5f, 0f), new Vector2(.5f, 0f), new Vector2(.5f, 0f),
                new Vector2(0f, 24f), new Vector2(660f, 50f));
            heatExamples.color = Ink; heatExamples.fontStyle = FontStyles.Bold;
        }

        /// <summary>
        /// Builds a non-interactive tile whose CanvasGroup gives it a fadeable alpha and stops
        /// raycasts, and whose Shadow drops 4 units below. The number label's font size is 45% of
        /// the tile size, 46.8 for a 104-unit tile, and the label shows only when no sprite exists
        /// for the heat.
        /// </summary>
        private DemoTile BuildDemoTile(RectTransform parent, string name, int heat, Vector2 position, float size)
        {
            var rect = MakeRect(name, parent, new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(size, size), position);
            var group = rect.gameObject.AddComponent<CanvasGroup>();
            group.interactable = false; group.blocksRaycasts = false;
            var image = rect.gameObject.AddComponent<Image>();
            image.preserveAspect = true;
            image.raycastTarget = false;
            var shadow = rect.gameObject.AddComponent<Shadow>();
            shadow.effectColor = new Color(.05f, .06f, .08f, .2f);
            shadow.effectDistance = new Vector2(0f, -4f);
            shadow.useGraphicAlpha = true;
            var number = MakeText("HeatNumber", rect, heat.ToString(), size * .45f, displayFont,
                Vector2.zero, Vector2.one, new Vector2(.5f, .5f), Vector2.zero, Vector2.zero);
            number.fontStyle = FontStyles.Bold;
            var demo = new DemoTile { root = rect, face = image, fallbackNumber = number, group = group };
            SetDemoTileHeat(demo, heat);
            return demo;
        }

        /// <summary>
        /// Clamps heat to the HeatTile range and stores it before painting. When the board view
        /// supplies a sprite for that heat, the sprite is drawn untinted and the number is hidden.
        /// Otherwise a flat sprite tinted with the heat colour carries a visible number in the
        /// matching number colour. A null tile is ignored.
        /// </summary>
        private void SetDemoTileHeat(DemoTile tile, int heat)
        {
            if (tile == null) return;
            heat = Mathf.Clamp(heat, HeatTile.MinHeat, HeatTile.MaxHeat);
            tile.heat = heat;
            var sprite = HeatTileBoardView.GetColorTileSprite(heat);
            if (sprite != null)
            {
                tile.face.sprite = sprite;
                tile.face.color = Color.white;
                tile.fallbackNumber.gameObject.SetActive(false);
            }
            else
            {
                tile.face.sprite = BeveledSpriteFactory.CreateFlatTileSprite();
                tile.face.color = HeatTile.HeatColor(heat);
                tile.fallbackNumber.text = heat.ToString();
                tile.fallbackNumber.color = HeatTile.HeatNumberColor(heat);
                tile.fallbackNumber.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Rounded pill with a centred bold label; the GameObject is named after the text with
        /// spaces removed, so "+1 HEAT" becomes "+1HEAT".
        /// </summary>
        private RectTransform MakeTag(RectTransform parent, string text, Vector2 position, Vector2 size, Color background, Color foreground, float fontSize)
        {
            var tag = MakeRect(text.Replace(" ", string.Empty), parent, new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(.5f, .5f), size, position);
            var image = tag.gameObject.AddComponent<Image>();
            image.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
            image.type = Image.Type.Sliced;
            image.color = background;
            image.raycastTarget = false;
            var label = MakeText("Label", tag, text, fontSize, bodyFont, Vector2.zero, Vector2.one,
                new Vector2(.5f, .5f), Vector2.zero, Vector2.zero);
            label.color = foreground; label.fontStyle = FontStyles.Bold;
            return tag;
        }

        /// <summary>
        /// SetParent with worldPositionStays false keeps the values as local layout, so the
        /// anchors, pivot, size and position set next are relative to the parent.
        /// </summary>
        private static RectTransform MakeRect(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax,
            Vector2 pivot, Vector2 sizeDelta, Vector2 anchoredPosition)
        {
            var rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            rect.anchorMin = anchorMin; rect.anchorMax = anchorMax;
            rect.pivot = pivot; rect.sizeDelta = sizeDelta; rect.anchoredPosition = anchoredPosition;
            return rect;
        }

        /// <summary>
        /// Argument order differs from MakeRect: anchoredPosition comes before sizeDelta here.
        /// Labels default to centred, non-wrapping and not raycast targets.
        /// </summary>
        private static TextMeshProUGUI MakeText(string name, Transform parent, string text, float size, TMP_FontAsset font,
            Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 anchoredPosition, Vector2 sizeDelta)
        {
            var rect = MakeRect(name, parent, anchorMin, anchorMax, pivot, sizeDelta, anchoredPosition);
            var label = rect.gameObject.AddComponent<TextMeshProUGUI>();
            label.text = text; label.font = font; label.fontSize = size;
            label.alignment = TextAlignmentOptions.Center;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.raycastTarget = false;
            return label;
        }
        #endregion

        #region Presentation
        /// <summary>
        /// Out-of-range indices are ignored. The previous animation stops before anything changes.
        /// Then text, diagram visibility, spotlight and progress dots are updated, the clear demo
        /// is reset and one new coroutine starts. For the second stage the step label reads
        /// "PLACEMENT RULE   •   2 OF 5".
        /// </summary>
        private void ApplyStage(int index)
        {
            if (index < 0 || index >= Stages.Length) return;
            if (visualRoutine != null) StopCoroutine(visualRoutine);
            visualRoutine = null;
            var stage = Stages[index];
            stepLabel.text = $"{stage.eyebrow}   •   {index + 1} OF {Stages.Length}";
            titleLabel.text = stage.title;
            instructionLabel.text = stage.instruction;
            hintLabel.text = stage.hint;

            rackDiagram.gameObject.SetActive(stage.target == StageTarget.TileRack);
            adjacencyDiagram.gameObject.SetActive(stage.target == StageTarget.Adjacency);
            // The clear diagram stays on for both the setup and the shockwave stage;
            // ResetClearDemo changes what it shows.
            clearDiagram.gameObject.SetActive(stage.target == StageTarget.ClearSetup || stage.target == StageTarget.Shockwave);
            heatDiagram.gameObject.SetActive(stage.target == StageTarget.HeatMeter);
            // Only controls already present on this screen receive a UI-time spotlight.
            bool liveControlTarget = stage.target == StageTarget.TileRack || stage.target == StageTarget.HeatMeter;
            uiSpotlightRect.gameObject.SetActive(liveControlTarget);
            // Resets the glow's scale to 1, because the pulse coroutine may have left it scaled.
            RefreshActiveSpotlight(resetPulseScale: true);

            // Current dot in Warm at 1.18 scale; every other dot returns to Frame at normal scale.
            for (int i = 0; i < progressDots.Count; i++)
            {
                progressDots[i].GetComponent<Image>().color = i == index ? Warm : Frame;
                progressDots[i].localScale = i == index ? Vector3.one * 1.18f : Vector3.one;
            }
            // Only ClearSetup shows the translucent fourth tile and ring; every other stage gets
            // the full layout with the survivor.
            ResetClearDemo(stage.target == StageTarget.ClearSetup);
            // Only Shockwave runs the looping clear sequence; every other stage, ClearSetup
            // included, runs the shared pulse for its own target.
            if (stage.target == StageTarget.ClearSetup)
                visualRoutine = StartCoroutine(AnimateStagePulse(stage.target));
            else if (stage.target == StageTarget.Shockwave)
                visualRoutine = StartCoroutine(AnimateShockwaveDemo());
            else
                visualRoutine = StartCoroutine(AnimateStagePulse(stage.target));
        }

        /// <summary>
        /// Only marks the layout stale; the next render callback does the work.
        /// </summary>
        private void HandleResponsiveProfileChanged(ResponsiveDeviceProfile _)
        {
            responsiveLayoutDirty = true;
        }

        /// <summary>
        /// Runs before every canvas render, so layout follows safe-area changes and the spotlight
        /// follows controls that move. A pending profile change forces the layout write even when
        /// sizes match.
        /// </summary>
        private void HandleCanvasWillRenderCanvases()
        {
            if (dismissing || overlayRect == null) return;
            ApplyResponsivePresentation(responsiveLayoutDirty);
            responsiveLayoutDirty = false;
            RefreshActiveSpotlight(resetPulseScale: false);
        }

        /// <summary>
        /// Phone layout keeps scale 1 and the fixed offsets. On a tablet the scale is the smallest
        /// of 1 and the width and height bounds. For a 1200 by 1600 safe area and the 900 by 830
        /// card, those bounds are 1.04 and about 0.964, so the card scales to about 0.964 and sits
        /// at -224 with its shadow near -237.5. Unchanged layouts are skipped unless forced.
        /// </summary>
        private void ApplyResponsivePresentation(bool force)
        {
            if (overlayRect == null || cardRect == null || cardShadowRect == null) return;
            Vector2 safeSize = overlayRect.rect.size;
            // Returns before layout has given the overlay a size, leaving any earlier values in
            // place.
            if (safeSize.x <= 0f || safeSize.y <= 0f) return;
            bool isTablet = responsiveLayoutSource != null
                ? responsiveLayoutSource.CurrentProfile.IsTablet
                : ResponsiveDeviceProfile.FromCurrent(ResponsivePreviewOverride.Auto, 0, false).IsTablet;
            float desiredScale = 1f;
            float cardY = PhoneCardOffsetY;
            float shadowY = PhoneShadowOffsetY;
            if (isTablet)
            {
                // Bound the card by both width and height so it never covers the whole board.
                desiredScale = Mathf.Min(
                    1f,
                    safeSize.x * TabletCardMaximumWidthFraction / cardRect.sizeDelta.x,
                    safeSize.y * TabletCardMaximumHeightFraction / cardRect.sizeDelta.y);
                cardY = safeSize.y * (.5f - TabletCardCenterFromSafeTop);
                // The shadow stays 14 units below, scaled with the card.
                shadowY = cardY - 14f * desiredScale;
            }

            // Sizes count as equal within 0.01 units.
            bool unchanged = appliedTabletLayout == isTablet
                && (appliedSafeCanvasSize - safeSize).sqrMagnitude < 0.0001f
                && Mathf.Approximately(appliedCardScale, desiredScale);
            if (!force && unchanged) return;

            // The shadow gets the same scale so it stays aligned under the card.
            cardRect.localScale = new Vector3(desiredScale, desiredScale, 1f);
            cardRect.anchoredPosition = new Vector2(0f, cardY);
            cardShadowRect.localScale = new Vector3(desiredScale, desiredScale, 1f);
            cardShadowRect.anchoredPosition = new Vector2(0f, shadowY);
            appliedTabletLayout = isTablet;
            appliedSafeCanvasSize = safeSize;
            appliedCardScale = desiredScale;
        }

        /// <summary>
        /// Only the TileRack and HeatMeter stages point at live controls. For the other stages the
        /// glow was deactivated in ApplyStage and is left where it is.
        /// </summary>
        private void RefreshActiveSpotlight(bool resetPulseScale)
        {
            if (stageIndex < 0 || stageIndex >= Stages.Length || uiSpotlightRect == null) return;
            StageTarget target = Stages[stageIndex].target;
            if (target == StageTarget.TileRack)
                PositionSpotlight(tileRackTarget, new Vector2(62f, 52f), resetPulseScale);
            else if (target == StageTarget.HeatMeter)
                PositionSpotlight(heatMeterTarget, new Vector2(56f, 46f), resetPulseScale);
        }

        /// <summary>
        /// Centres the glow on the target's bounds and enlarges it by padding, so a 300 by 120 rack
        /// with 62 by 52 padding gets a 362 by 172 glow. Position and size are rewritten only when
        /// they move by more than 0.01 units, so the per-render call leaves unchanged values alone.
        /// A null target leaves the glow as it was.
        /// </summary>
        private void PositionSpotlight(RectTransform target, Vector2 padding, bool resetPulseScale)
        {
            if (target == null || overlayRect == null || uiSpotlightRect == null) return;
            // Measure the actual target rectangle in the overlay's own coordinate space.
            Bounds bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(overlayRect, target);
            Vector2 desiredPosition = new Vector2(bounds.center.x, bounds.center.y);
            Vector2 desiredSize = new Vector2(bounds.size.x, bounds.size.y) + padding;
            if ((uiSpotlightRect.anchoredPosition - desiredPosition).sqrMagnitude > 0.0001f)
                uiSpotlightRect.anchoredPosition = desiredPosition;
            if ((uiSpotlightRect.sizeDelta - desiredSize).sqrMagnitude > 0.0001f)
                uiSpotlightRect.sizeDelta = desiredSize;
            if (resetPulseScale) uiSpotlightRect.localScale = Vector3.one;
        }

        /// <summary>
        /// Steps to the next stage, or dismisses after the last; ignored once dismissal has begun,
        /// so extra taps during the release wait do nothing.
        /// </summary>
        private void Advance()
        {
            if (dismissing) return;
            stageIndex++;
            if (stageIndex >= Stages.Length)
            {
                Dismiss();
                return;
            }
            ApplyStage(stageIndex);
        }

        /// <summary>
        /// Restores the clear diagram to its start. All four group tiles become visible, opaque and
        /// unscaled, the survivor returns from the shockwave's 4 to heat 3, and the +1 badge is
        /// hidden. With showPlacementGhost, the fourth tile is drawn at 0.44 alpha with its ring
        /// and the survivor is hidden. Returns early before the clear diagram is built.
        /// </summary>
        private void ResetClearDemo(bool showPlacementGhost)
        {
            if (clearGroup.Count == 0) return;
            for (int i = 0; i < clearGroup.Count; i++)
            {
                clearGroup[i].root.gameObject.SetActive(true);
                clearGroup[i].group.alpha = 1f;
                clearGroup[i].root.localScale = Vector3.one;
            }
            clearTarget.group.alpha = showPlacementGhost ? .44f : 1f;
            clearTargetRing.gameObject.SetActive(showPlacementGhost);
            clearSurvivor.root.gameObject.SetActive(!showPlacementGhost);
            if (survivorLabel != null) survivorLabel.gameObject.SetActive(!showPlacementGhost);
            clearSurvivor.group.alpha = 1f;
            clearSurvivor.root.localScale = Vector3.one;
            SetDemoTileHeat(clearSurvivor, 3);
            plusOneBadge.gameObject.SetActive(false);
        }

        /// <summary>
        /// Runs until stopped, one step per frame on unscaled time, so it animates while the game
        /// is paused. The pulse rises from 0 to 1 and back every 2 / 1.45 ≈ 1.38 s. At about 0.69 s
        /// it reaches 1, giving demo scale 1.09, glow scale 1.045 and glow alpha 0.86.
        /// </summary>
        private System.Collections.IEnumerator AnimateStagePulse(StageTarget target)
        {
            float elapsed = 0f;
            while (true)
            {
                elapsed += Time.unscaledDeltaTime;
                float pulse = .5f - .5f * Mathf.Cos(elapsed * Mathf.PI * 1.45f);
                float demoScale = Mathf.Lerp(1f, 1.09f, pulse);

                // Subtle UI-time modulation of the live control spotlight.
                if (uiSpotlightRect != null && uiSpotlightRect.gameObject.activeSelf)
                {
                    uiSpotlightRect.localScale = Vector3.one * Mathf.Lerp(.98f, 1.045f, pulse);
                    var c = uiSpotlightImage.color;
                    c.a = Mathf.Lerp(.52f, .86f, pulse);
                    uiSpotlightImage.color = c;
                }

                if (target == StageTarget.TileRack && rackDemoTile != null)
                {
                    // Follows the heat of the manager's pending tile so the example chip matches
                    // the tile in hand. With no manager or pending tile it keeps its current heat,
                    // and it repaints only when the heat differs.
                    int pendingHeat = mgr != null && mgr.Pending != null ? mgr.Pending.heat : rackDemoTile.heat;
                    if (pendingHeat != rackDemoTile.heat) SetDemoTileHeat(rackDemoTile, pendingHeat);
                    rackDemoTile.root.localScale = Vector3.one * demoScale;
                    // The halo copies the tile's scale so its rim stays even around the chip.
                    rackHalo.localScale = rackDemoTile.root.localScale;
                }
                else if (target == StageTarget.Adjacency)
                {
                    if (validCandidate != null) validCandidate.root.localScale = Vector3.one * Mathf.Lerp(1f, 1.05f, pulse);
                    // The blocked tile fades on the inverse phase, from 0.9 alpha at pulse 0 to
                    // 0.64 at pulse 1, while the valid tile grows.
                    if (invalidCandidate != null) invalidCandidate.group.alpha = Mathf.Lerp(.64f, .9f, 1f - pulse);
                }
                else if (target == StageTarget.ClearSetup && clearTarget != null)
                {
                    clearTarget.root.localScale = Vector3.one * demoScale;
                    // Overrides the 0.44 ghost alpha from ResetClearDemo with a fade between 0.35
                    // and 0.72.
                    clearTarget.group.alpha = Mathf.Lerp(.35f, .72f, pulse);
                    clearTargetRing.localScale = Vector3.one * Mathf.Lerp(.96f, 1.09f, pulse);
                }
                else if (target == StageTarget.HeatMeter && tenthCounterDot != null)
                {
                    tenthCounterDot.localScale = Vector3.one * Mathf.Lerp(1f, 1.18f, pulse);
                }
                yield return null;
            }
        }

        /// <summary>
        /// Loops the clear sequence on real time. The fourth tile pops in and the group flashes and
        /// disappears. Then the survivor goes from heat 3 to 4 under a +1 badge and holds before
        /// the cycle resets. Both waits are created once and reused every loop.
        /// </summary>
        private System.Collections.IEnumerator AnimateShockwaveDemo()
        {
            var shortWait = new WaitForSecondsRealtime(.46f);
            var longWait = new WaitForSecondsRealtime(1.35f);
            while (true)
            {
                ResetClearDemo(false);
                // The pop-in uses an ease-out cubic: halfway through the 0.30 s, 1 - 0.5³ = 0.875,
                // so the scale is 0.84 + 0.16 × 0.875 = 0.98.
                clearTarget.root.localScale = Vector3.one * .84f;
                float elapsed = 0f;
                while (elapsed < .30f)
                {
                    elapsed += Time.unscaledDeltaTime;
                    float t = Mathf.Clamp01(elapsed / .30f);
                    clearTarget.root.localScale = Vector3.one * Mathf.Lerp(.84f, 1f, 1f - Mathf.Pow(1f - t, 3f));
                    yield return null;
                }

                yield return shortWait;
                elapsed = 0f;
                while (elapsed < .38f)
                {
                    elapsed += Time.unscaledDeltaTime;
                    // |sin| over one full 2π cycle peaks twice in 0.38 s, near 0.095 s and 0.285
                    // s. At each peak the group grows to 1.14 and fades to 0.58 alpha.
                    float flash = Mathf.Abs(Mathf.Sin(elapsed / .38f * Mathf.PI * 2f));
                    for (int i = 0; i < clearGroup.Count; i++)
                    {
                        clearGroup[i].root.localScale = Vector3.one * Mathf.Lerp(1f, 1.14f, flash);
                        clearGroup[i].group.alpha = Mathf.Lerp(1f, .58f, flash);
                    }
                    yield return null;
                }

                // The whole group hides together; the survivor then shows the shockwave's +1, from
                // 3 to 4, starting enlarged to 1.2.
                for (int i = 0; i < clearGroup.Count; i++)
                    clearGroup[i].root.gameObject.SetActive(false);
                SetDemoTileHeat(clearSurvivor, 4);
                clearSurvivor.root.localScale = Vector3.one * 1.2f;
                plusOneBadge.gameObject.SetActive(true);

                elapsed = 0f;
                while (elapsed < .34f)
                {
                    elapsed += Time.unscaledDeltaTime;
                    float t = Mathf.Clamp01(elapsed / .34f);
                    // Over 0.34 s the survivor shrinks back to 1 while the badge grows from 0.82
                    // to 1.
                    clearSurvivor.root.localScale = Vector3.one * Mathf.Lerp(1.2f, 1f, t);
                    plusOneBadge.localScale = Vector3.one * Mathf.Lerp(.82f, 1f, t);
                    yield return null;
                }
                // Holds 1.35 real seconds before ResetClearDemo restores heat 3 and the group.
                yield return longWait;
            }
        }
        #endregion

        #region Input / lifecycle
        /// <summary>
        /// Receives presses anywhere on the overlay through the dim Image's raycast target; each
        /// press advances one stage.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            Advance();
        }

        /// <summary>
        /// Escape skips the rest of the tutorial from any stage; it is ignored once dismissal has
        /// started.
        /// </summary>
        private void Update()
        {
            if (!dismissing && Input.GetKeyDown(KeyCode.Escape))
                Dismiss();
        }

        /// <summary>
        /// Runs only once. It marks the tutorial shown first, so a teardown mid-way still counts,
        /// stops the stage animation and hands the rest to a coroutine. Time stays frozen and
        /// IsActive stays true until input is released.
        /// </summary>
        private void Dismiss()
        {
            if (dismissing) return;
            dismissing = true;
            MarkShown();
            if (visualRoutine != null) StopCoroutine(visualRoutine);
            StartCoroutine(FinishDismissAfterInputRelease());
        }

        /// <summary>
        /// Waits one frame, then waits each frame while any touch or the left mouse button is held.
        /// These yields still step per frame with Time.timeScale at zero.
        /// </summary>
        private System.Collections.IEnumerator FinishDismissAfterInputRelease()
        {
            // Avoid a final tap being interpreted as a board move after the overlay vanishes.
            yield return null;
            while (Input.touchCount > 0 || Input.GetMouseButton(0)) yield return null;
            // One more frame after release before the overlay goes and time resumes.
            yield return null;
            // IsActive and time are restored before Destroy; OnDestroy repeats both, and the
            // captured flag turns its restore into a no-op.
            IsActive = false;
            RestoreTimeScale();
            Destroy(gameObject);
        }

        /// <summary>
        /// Writes the saved scale back once and clears the flag, so later calls change nothing;
        /// before Initialize nothing is captured and nothing is written.
        /// </summary>
        private void RestoreTimeScale()
        {
            if (!timeScaleCaptured) return;
            Time.timeScale = previousTimeScale;
            timeScaleCaptured = false;
        }

        /// <summary>
        /// Also runs when the overlay is destroyed some other way, such as a scene unload. It
        /// undoes everything Initialize set up: the render hook, the profile subscription, the
        /// banner suppression, the active flag and the frozen time scale.
        /// </summary>
        private void OnDestroy()
        {
            Canvas.willRenderCanvases -= HandleCanvasWillRenderCanvases;
            if (responsiveLayoutSource != null)
                responsiveLayoutSource.ProfileChanged -= HandleResponsiveProfileChanged;
            MobileAdsService.Instance?.SetBannerSuppressed("tutorial", false);
            if (visualRoutine != null) StopCoroutine(visualRoutine);
            IsActive = false;
            RestoreTimeScale();
        }
        #endregion
    }
}
