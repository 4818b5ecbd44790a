/*
 * Draws a heat-tile puzzle board in world space with SpriteRenderers and TextMeshPro, and keeps it
 * in step with a LordaTixManager through its events. Initialize builds a fixed object hierarchy
 * once: backdrop panels, a slot, tile, under-fill, dash, dot and number per cell, a ghost preview
 * layer and a pool of heat feedback effects. The per-cell renderers are kept in 2D arrays indexed
 * [x, y]. Manager events then rewrite the affected cells and start short pop or fade coroutines,
 * and a per-cell version counter lets a newer update cancel a fade in progress. Callers use
 * ShowGhost and HideGhost to preview a placement, and ghostVisible decides whether the guides
 * follow that preview or the pending tile.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using LordaTix.Core;
using LordaTix.Data;
using TMPro;

namespace LordaTix.UI
{
    public class HeatTileBoardView : MonoBehaviour
    {
        /// <summary>
        /// Side length of one board slot in world units. Every layout value below (cell positions,
        /// frame size, dot and ring sizes, feedback ring growth) scales from it.
        /// </summary>
        [SerializeField] private float cellSize = 1.26f;
        private LordaTixManager mgr;
        private ThermostatBoard board;
        private Transform boardRoot;
        private SpriteRenderer[,] cellRenderers;
        private SpriteRenderer[,] underFillRenderers;
        private TextMeshPro[,] cellNumbers;
        /// <summary>
        /// Bumped by UpdateCellVisual each time a cell is redrawn for a tile. ClearPopCoroutine
        /// records it at start and gives up as soon as it changes, so a fade never wipes a tile
        /// placed into the cell mid-fade.
        /// </summary>
        private int[,] cellVisualVersions;
        private SpriteRenderer[,] dashRenderers;
        private SpriteRenderer[,] dotRenderers;
        private SpriteRenderer ghostRenderer;
        private SpriteRenderer ghostShadowRenderer;
        private TextMeshPro ghostNumber;
        private SpriteRenderer ghostSelectionRing;
        /// <summary>
        /// True while a hover preview is shown. In that state the placement guides belong to
        /// ShowGhost, and RefreshIdlePlacementGuides leaves them alone.
        /// </summary>
        private bool ghostVisible;

        /// <summary>
        /// The pool is reused round-robin, so at most 25 heat feedback effects can play at once.
        /// Each lasts 0.68 seconds of unscaled time.
        /// </summary>
        private const int HeatFeedbackPoolSize = 25;
        private const float HeatFeedbackDuration = 0.68f;
        private HeatFeedbackEffect[] heatFeedbackEffects;
        private int nextHeatFeedbackEffect;

        private static readonly Color PanelTint = LordaTixPalette.UiBoardSurroundColor;
        private static readonly Color GuideColor = LordaTixPalette.UiBoardGuideColor;
        private static readonly Color BoardShadow = LordaTixPalette.UiChromeShadowColor;
        /// <summary>
        /// GreenDot tints the legal-cell dots, ThermalOrange the expanding feedback ring, and
        /// HeatDeltaInk the "+1" label text.
        /// </summary>
        private static readonly Color GreenDot = new Color(0.45f, 0.86f, 0.39f, 1f);
        private static readonly Color ThermalOrange = new Color(0.98f, 0.50f, 0.18f, 1f);
        private static readonly Color HeatDeltaInk = new Color32(0x2A, 0x31, 0x42, 0xFF);

        // Each occupied board cell shows the "Color N" art tile for its heat.
        // The sprite's pivot is shifted down a few pixels to anchor the
        // visible tile in the cell centre. The backing array is static so the
        // per-tile sprites are built once and shared by every
        // HeatTileBoardView instance; it is reset when a session starts.
        private const float ColorTilePixelsPerUnit = 155f;
        /// <summary>
        /// The shift is applied through the pivot. At 155 pixels per unit, 4.5 pixels is about
        /// 0.029 world units at the sprite's native scale.
        /// </summary>
        private const float ColorTileDownshiftPixels = 4.5f;
        /// <summary>
        /// Indexed directly by heat value, so it can hold heats 0 through 5.
        /// </summary>
        private static readonly Sprite[] CachedColorTiles = new Sprite[6];

        /// <summary>
        /// SubsystemRegistration runs before the first scene loads in each play session. It nulls
        /// the static entries so sprites from an earlier session are not reused when static fields
        /// survive between sessions.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetColorTileCache()
        {
            for (int i = 0; i < CachedColorTiles.Length; i++) CachedColorTiles[i] = null;
        }

        /// <summary>
        /// Sprite for a cell of the given heat: the "Color N" art, N = heat
        /// (1 to 5). Returns null when the heat is out of range or the art is
        /// missing, so callers can fall back to the flat tile.
        /// </summary>
        public static Sprite GetColorTileSprite(int heat)
        {
            if (heat < HeatTile.MinHeat || heat > HeatTile.MaxHeat) return null;
            // The texture check matters because a destroyed Unity object compares equal to null. A
            // cached sprite whose texture was destroyed is rebuilt instead of returned.
            if (CachedColorTiles[heat] != null && CachedColorTiles[heat].texture != null) return CachedColorTiles[heat];
            var source = Resources.Load<Texture2D>($"Color {heat}");
            if (source == null) return null;

            // The source art is bilinearly filtered at its soft outer edge,
            // so the RGB of partially transparent pixels bleeds into the
            // visible border. Rewriting those pixels with the slot colour
            // (alpha untouched) keeps that border from showing as a frame.
            var bled = BuildAlphaBledCopy(source, LordaTixPalette.UiBoardGridColor);

            // Pivot y is 0.5 plus 4.5 divided by the texture height. For a 155-pixel-tall texture
            // that is about 0.529. Placing that higher point at the transform origin draws the
            // image slightly lower in the cell.
            CachedColorTiles[heat] = Sprite.Create(bled,
                new Rect(0, 0, bled.width, bled.height),
                new Vector2(0.5f, 0.5f + ColorTileDownshiftPixels / bled.height),
                ColorTilePixelsPerUnit);
            return CachedColorTiles[heat];
        }

        /// <summary>
        /// Returns a new RGBA32 texture without mipmaps, the same size as src. Nearly transparent
        /// pixels and pale semi-transparent fringe pixels have their RGB replaced by bleedColor.
        /// Each call allocates a fresh texture, so GetColorTileSprite caches the result per heat.
        /// </summary>
        private static Texture2D BuildAlphaBledCopy(Texture2D src, Color bleedColor)
        {
            int w = src.width;
            int h = src.height;

            // Blit through a render texture so the pixels can be read back.
            var prevActive = RenderTexture.active;
            // Copying through a blit lets the pixels be read back without the source texture being
            // CPU-readable. ReadPixels reads from whichever RenderTexture is active, so the
            // previous active target is saved and restored afterwards, and the temporary is
            // released.
            var tmp = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32);
            Graphics.Blit(src, tmp);
            RenderTexture.active = tmp;
            var pixels = new Texture2D(w, h, TextureFormat.RGBA32, false);
            pixels.ReadPixels(new Rect(0, 0, w, h), 0, 0);
            pixels.Apply();
            RenderTexture.active = prevActive;
            RenderTexture.ReleaseTemporary(tmp);

            var buf = pixels.GetPixels();
            for (int i = 0; i < buf.Length; i++)
            {
                var p = buf[i];
                // Threshold example: a pixel with alpha 0.03 becomes the bleed colour at alpha 0.
                // A pixel (0.9, 0.9, 0.9, 0.5) gets the bleed RGB but keeps alpha 0.5. A coloured
                // edge pixel (0.9, 0.3, 0.3, 0.5) is left as it is.
                if (p.a < 0.05f)
                {
                    // Fully transparent: invisible, but its RGB still backs
                    // the bilinear filtering at real tiles' edges.
                    buf[i] = new Color(bleedColor.r, bleedColor.g, bleedColor.b, 0f);
                }
                else if (p.a < 0.85f && p.r > 0.78f && p.g > 0.78f && p.b > 0.78f)
                {
                    // Near-white edge fringe: re-tint into the slot colour
                    // while keeping its own alpha so the soft edge feathers
                    // cleanly onto the board.
                    buf[i] = new Color(bleedColor.r, bleedColor.g, bleedColor.b, p.a);
                }
            }
            pixels.SetPixels(buf);
            pixels.Apply();
            // Clamp stops bilinear sampling at one edge from pulling in texels from the opposite
            // edge.
            pixels.filterMode = FilterMode.Bilinear;
            pixels.wrapMode = TextureWrapMode.Clamp;
            return pixels;
        }

        public float CellSize => cellSize;
        /// <summary>World size the cell tiles are drawn at (shrunk from slot size
        /// so the tile floats slightly above the grid).</summary>
        public float CellVisualScale => cellSize * CellVisualScaleMultiplier;
        /// <summary>
        /// With the default cellSize of 1.26, tiles are drawn at 1.18125 units, leaving about 0.04
        /// units of slot visible on each side.
        /// </summary>
        private const float CellVisualScaleMultiplier = 0.9375f;
        /// <summary>
        /// Both report 0 until Initialize sets mgr. Every loop bounded by Width or Height therefore
        /// does nothing before then.
        /// </summary>
        public int Width => mgr != null ? mgr.Board.Width : 0;
        public int Height => mgr != null ? mgr.Board.Height : 0;
        public float BoardWorldWidth => Width * cellSize;
        public float BoardWorldHeight => Height * cellSize;
        /// <summary>
        /// The frame adds 0.18 cells of padding on each side. For a board 8 cells wide at 1.26,
        /// that gives 10.08 + 0.4536 = 10.5336 units.
        /// </summary>
        public float OuterFrameWidth => BoardWorldWidth + cellSize * PanelPadding * 2f;
        public float OuterFrameHeight => BoardWorldHeight + cellSize * PanelPadding * 2f;

        private const float PanelPadding = 0.18f;

        /// <summary>
        /// Must run before anything that touches the per-cell arrays. board is assigned first
        /// because BuildVisuals sizes everything from it. RefreshAll then paints tiles already on
        /// the board. The guides are refreshed only after the handlers are attached, so they
        /// reflect the current pending tile.
        /// </summary>
        public void Initialize(LordaTixManager manager)
        {
            mgr = manager;
            board = manager.Board;
            BeveledSpriteFactory.ForceClearCache();
            BuildVisuals();
            RefreshAll();

            mgr.OnRunStarted += HandleRunStarted;
            mgr.OnTileGenerated += HandleTileGenerated;
            mgr.OnTilePlaced += HandlePlaced;
            mgr.OnRegionsCleared += HandleCleared;
            mgr.OnTilesHeatChanged += HandleTilesHeatChanged;
            mgr.OnHeatRamp += HandleHeatRamp;
            mgr.OnRunEnded += HandleRunEnded;
            LordaTixSettings.OnAlwaysShowPlacementGuidesChanged += HandleAlwaysShowPlacementGuidesChanged;
            RefreshIdlePlacementGuides();
        }

        /// <summary>
        /// The settings event is static, so it is detached even when Initialize never ran. Manager
        /// events are detached only when a manager was set.
        /// </summary>
        private void OnDestroy()
        {
            LordaTixSettings.OnAlwaysShowPlacementGuidesChanged -= HandleAlwaysShowPlacementGuidesChanged;

            if (mgr == null) return;
            mgr.OnRunStarted -= HandleRunStarted;
            mgr.OnTileGenerated -= HandleTileGenerated;
            mgr.OnTilePlaced -= HandlePlaced;
            mgr.OnRegionsCleared -= HandleCleared;
            mgr.OnTilesHeatChanged -= HandleTilesHeatChanged;
            mgr.OnHeatRamp -= HandleHeatRamp;
            mgr.OnRunEnded -= HandleRunEnded;
        }

        /// <summary>
        /// Coroutines are stopped first so pop and fade animations from the previous run cannot
        /// keep writing to cell renderers after the reset. Pooled feedback effects and the ghost
        /// are hidden. Every cell is cleared, then redrawn from the board's current contents.
        /// </summary>
        private void HandleRunStarted()
        {
            StopAllCoroutines();
            ResetHeatFeedbackEffects();
            ghostVisible = false;
            HideGhostVisual();
            ClearAll();
            RefreshAll();
            RefreshIdlePlacementGuides();
        }

        // ---- Visual setup ----

        private void BuildVisuals()
        {
            // Rebuilding destroys the previous root right away, so repeated builds don't leave a
            // second set of cells rendering.
            if (boardRoot != null) DestroyImmediate(boardRoot.gameObject);
            boardRoot = new GameObject("BoardRoot").transform;
            boardRoot.SetParent(transform, false);
            boardRoot.localPosition = Vector3.zero;

            int w = board.Width;
            int h = board.Height;
            cellRenderers = new SpriteRenderer[w, h];
            underFillRenderers = new SpriteRenderer[w, h];
            cellNumbers = new TextMeshPro[w, h];
            cellVisualVersions = new int[w, h];
            dashRenderers = new SpriteRenderer[w, h];
            dotRenderers = new SpriteRenderer[w, h];

            CreateBoardBackdrop();
            CreateBoardCells();
            CreateGhostLayer();
            CreateHeatFeedbackPool();
        }

        /// <summary>
        /// Three stacked rounded panels. A drop shadow slightly larger than the frame and shifted
        /// down 0.07 units sits at order -15, the tinted frame at -13, and the cell-area surface at
        /// -1. All three are below the slots at order 0.
        /// </summary>
        private void CreateBoardBackdrop()
        {
            CreatePanelLayer("BoardShadow", OuterFrameWidth + 0.1f, OuterFrameHeight + 0.10f, BoardShadow, -15, 0.08f,
                BeveledSpriteFactory.CreateRoundedPanelSprite(), new Vector2(0f, -0.07f));
            CreatePanelLayer("BoardPanelTint", OuterFrameWidth, OuterFrameHeight, PanelTint, -13, 0.00f,
                BeveledSpriteFactory.CreateRoundedPanelSprite());
            CreatePanelLayer("BoardSurface", BoardWorldWidth, BoardWorldHeight, LordaTixPalette.UiBoardCellColor, -1, -0.01f,
                BeveledSpriteFactory.CreateRoundedPanelSprite());
        }

        /// <summary>
        /// Sliced draw mode lets sr.size set the world size directly, so the transform keeps unit
        /// scale. offset shifts the panel within boardRoot, and z sets its depth.
        /// </summary>
        private void CreatePanelLayer(string name, float w, float h, Color color, int sortingOrder, float z, Sprite sprite, Vector2 offset = default)
        {
            var panel = new GameObject(name);
            panel.transform.SetParent(boardRoot, false);
            panel.transform.localPosition = new Vector3(offset.x, offset.y, z);
            var sr = panel.AddComponent<SpriteRenderer>();
            sr.sprite = sprite;
            sr.color = color;
            sr.sortingOrder = sortingOrder;
            sr.drawMode = SpriteDrawMode.Sliced;
            sr.size = new Vector2(w, h);
        }

        /// <summary>
        /// Builds the per-cell hierarchy under a container placed at CellToWorld. Slot (order 0)
        /// and the Tile (order 2) sit under it. UnderFill (order 1) and Number (order 3) are
        /// children of the Tile, and Dash (6) and Dot (7) are children of the container. Everything
        /// except the slot starts hidden or fully transparent.
        /// </summary>
        private void CreateBoardCells()
        {
            int w = board.Width;
            int h = board.Height;
            for (int x = 0; x < w; x++)
                for (int y = 0; y < h; y++)
                {
                    Vector3 pos = CellToWorld(x, y);

                    // Container object (no renderer)
                    var go = new GameObject($"Cell_{x}_{y}");
                    go.transform.SetParent(boardRoot, false);
                    // Set in world space after parenting, because CellToWorld returns world
                    // coordinates.
                    go.transform.position = pos;
                    go.transform.localScale = Vector3.one;

                    // Recessed slot plate.
                    var slotGo = new GameObject("Slot");
                    slotGo.transform.SetParent(go.transform, false);
                    slotGo.transform.localPosition = Vector3.zero;
                    slotGo.transform.localScale = Vector3.one * cellSize;
                    var slotRenderer = slotGo.AddComponent<SpriteRenderer>();
                    slotRenderer.sprite = BeveledSpriteFactory.CreateBoardSlotSprite();
                    slotRenderer.color = Color.white;
                    slotRenderer.sortingOrder = 0;

                    // Tile face shrinks slightly so the tile floats above
                    // the board. The SpriteRenderer lives on the Tile
                    // child so this scaling doesn't leak into other
                    // per-cell visuals.
                    var tileGo = new GameObject("Tile");
                    tileGo.transform.SetParent(go.transform, false);
                    tileGo.transform.localPosition = Vector3.zero;
                    // Pop and clear animations scale this transform. Because UnderFill and Number
                    // are its children, they scale along with the face.
                    tileGo.transform.localScale = Vector3.one * CellVisualScale;
                    var sr = tileGo.AddComponent<SpriteRenderer>();
                    sr.sprite = null;
                    sr.color = new Color(1f, 1f, 1f, 0f);
                    sr.sortingOrder = 2;
                    sr.enabled = false;
                    cellRenderers[x, y] = sr;

                    // Under-fill on the child so it moves with the tile.
                    var fillGo = new GameObject("UnderFill");
                    fillGo.transform.SetParent(tileGo.transform, false);
                    // The fill sits slightly behind the face (z +0.03, order 1) so it shows only
                    // through the art's transparent edges.
                    fillGo.transform.localPosition = new Vector3(0f, 0f, 0.03f);
                    fillGo.transform.localScale = Vector3.one;
                    var fillSr = fillGo.AddComponent<SpriteRenderer>();
                    fillSr.sprite = BeveledSpriteFactory.CreateSolidSquareSprite();
                    fillSr.color = new Color(1f, 1f, 1f, 0f);
                    fillSr.sortingOrder = 1;
                    fillSr.enabled = false;
                    underFillRenderers[x, y] = fillSr;

                    var dashGo = new GameObject("Dash");
                    dashGo.transform.SetParent(go.transform, false);
                    dashGo.transform.localPosition = new Vector3(0f, 0f, -0.1f);
                    dashGo.transform.localScale = Vector3.one * cellSize;
                    var dashSr = dashGo.AddComponent<SpriteRenderer>();
                    dashSr.sprite = BeveledSpriteFactory.CreateDashedOutlineSprite();
                    dashSr.color = new Color(1f, 1f, 1f, 0f);
                    dashSr.sortingOrder = 6;
                    dashRenderers[x, y] = dashSr;

                    var dotGo = new GameObject("Dot");
                    dotGo.transform.SetParent(go.transform, false);
                    dotGo.transform.localPosition = new Vector3(0f, 0f, -0.11f);
                    // At the default size the dot is 1.26 × 0.22 ≈ 0.28 units across.
                    dotGo.transform.localScale = Vector3.one * cellSize * 0.22f;
                    var dotSr = dotGo.AddComponent<SpriteRenderer>();
                    dotSr.sprite = BeveledSpriteFactory.CreateFilledCircleSprite();
                    dotSr.color = new Color(GreenDot.r, GreenDot.g, GreenDot.b, 0f);
                    dotSr.sortingOrder = 7;
                    dotRenderers[x, y] = dotSr;

                    var numGo = new GameObject("Number");
                    numGo.transform.SetParent(tileGo.transform, false);
                    numGo.transform.localPosition = new Vector3(0f, 0f, -0.05f);
                    numGo.transform.localScale = Vector3.one;
                    var tmp = numGo.AddComponent<TextMeshPro>();
                    tmp.text = "";
                    tmp.fontSize = 0.62f;
                    tmp.alignment = TextAlignmentOptions.Center;
                    tmp.color = Color.white;
                    tmp.textWrappingMode = TextWrappingModes.NoWrap;
                    tmp.fontStyle = FontStyles.Bold;
                    tmp.sortingOrder = 3;
                    var rt = numGo.GetComponent<RectTransform>();
                    // A fixed 1.4 × 1.4 text rect keeps a centred number within about one cell.
                    if (rt != null) rt.sizeDelta = new Vector2(1.4f, 1.4f);
                    tmp.enabled = false;
                    cellNumbers[x, y] = tmp;
                }
        }

        /// <summary>
        /// The ghost objects hang off boardRoot rather than any cell, and ShowGhost moves them to
        /// the hovered cell. They use sorting orders 8 to 11, above the guides. GhostNumber is a
        /// child of GhostTile and moves with it, while the selection ring is positioned separately.
        /// </summary>
        private void CreateGhostLayer()
        {
            var shadowGo = new GameObject("GhostShadow");
            shadowGo.transform.SetParent(boardRoot, false);
            shadowGo.transform.localScale = Vector3.one * CellVisualScale * 1.02f;
            ghostShadowRenderer = shadowGo.AddComponent<SpriteRenderer>();
            ghostShadowRenderer.sprite = BeveledSpriteFactory.CreateShadowSprite();
            ghostShadowRenderer.color = new Color(0f, 0f, 0f, 0f);
            ghostShadowRenderer.sortingOrder = 8;

            var tileGo = new GameObject("GhostTile");
            tileGo.transform.SetParent(boardRoot, false);
            tileGo.transform.localScale = Vector3.one * CellVisualScale;
            ghostRenderer = tileGo.AddComponent<SpriteRenderer>();
            ghostRenderer.sprite = BeveledSpriteFactory.CreateFlatTileSprite();
            ghostRenderer.color = new Color(1f, 1f, 1f, 0f);
            ghostRenderer.sortingOrder = 9;

            var numGo = new GameObject("GhostNumber");
            numGo.transform.SetParent(tileGo.transform, false);
            numGo.transform.localPosition = new Vector3(0f, 0f, -0.05f);
            numGo.transform.localScale = Vector3.one;
            ghostNumber = numGo.AddComponent<TextMeshPro>();
            ghostNumber.text = "";
            ghostNumber.fontSize = 0.62f;
            ghostNumber.alignment = TextAlignmentOptions.Center;
            ghostNumber.color = new Color(1f, 1f, 1f, 0f);
            ghostNumber.textWrappingMode = TextWrappingModes.NoWrap;
            ghostNumber.fontStyle = FontStyles.Bold;
            ghostNumber.sortingOrder = 10;
            var ghostRT = numGo.GetComponent<RectTransform>();
            if (ghostRT != null) ghostRT.sizeDelta = new Vector2(1.4f, 1.4f);

            var ringGo = new GameObject("GhostSelectionRing");
            ringGo.transform.SetParent(boardRoot, false);
            ringGo.transform.localScale = Vector3.one * cellSize;
            ghostSelectionRing = ringGo.AddComponent<SpriteRenderer>();
            ghostSelectionRing.sprite = BeveledSpriteFactory.CreateDashedOutlineSprite();
            ghostSelectionRing.color = new Color(1f, 1f, 1f, 0f);
            ghostSelectionRing.sortingOrder = 11;
        }

        /// <summary>
        /// Pre-builds 25 inactive effects so heat changes never instantiate objects during play.
        /// Each has a ring and a "+1" label with an outline in the board cell colour. The bundled
        /// Roboto font asset is loaded if present; otherwise TMP's default font is used.
        /// </summary>
        private void CreateHeatFeedbackPool()
        {
            heatFeedbackEffects = new HeatFeedbackEffect[HeatFeedbackPoolSize];
            TMP_FontAsset hudFont = Resources.Load<TMP_FontAsset>("Fonts & Materials/Roboto-Bold SDF")
                                  ?? TMP_Settings.defaultFontAsset;

            for (int i = 0; i < heatFeedbackEffects.Length; i++)
            {
                var root = new GameObject($"HeatFeedback_{i + 1}");
                root.transform.SetParent(boardRoot, false);

                var ringGo = new GameObject("ThermalRing");
                ringGo.transform.SetParent(root.transform, false);
                var ring = ringGo.AddComponent<SpriteRenderer>();
                ring.sprite = BeveledSpriteFactory.CreateRingOutlineSprite();
                ring.color = Color.clear;
                ring.sortingOrder = 13;

                var labelGo = new GameObject("HeatDelta");
                labelGo.transform.SetParent(root.transform, false);
                var label = labelGo.AddComponent<TextMeshPro>();
                label.text = "+1";
                label.font = hudFont;
                label.fontSize = 1.35f;
                label.fontStyle = FontStyles.Bold;
                label.alignment = TextAlignmentOptions.Center;
                label.textWrappingMode = TextWrappingModes.NoWrap;
                label.color = Color.clear;
                label.sortingOrder = 14;
                label.outlineColor = new Color(LordaTixPalette.UiBoardCellColor.r,
                    LordaTixPalette.UiBoardCellColor.g, LordaTixPalette.UiBoardCellColor.b, 0.92f);
                label.outlineWidth = 0.16f;
                var rt = labelGo.GetComponent<RectTransform>();
                if (rt != null) rt.sizeDelta = new Vector2(1.2f, 0.8f);

                heatFeedbackEffects[i] = new HeatFeedbackEffect
                {
                    Root = root,
                    RingTransform = ringGo.transform,
                    Ring = ring,
                    Label = label
                };
                // Effects stay inactive until PlayHeatFeedback activates one.
                root.SetActive(false);
            }
            nextHeatFeedbackEffect = 0;
        }

        // ---- Coord helpers ----

        public Vector3 CellToWorld(int x, int y)
        {
            float offsetX = -(Width * cellSize / 2f) + cellSize / 2f;
            float offsetY = -(Height * cellSize / 2f) + cellSize / 2f;
            return transform.position + new Vector3(offsetX + x * cellSize, offsetY + y * cellSize, 0f);
        }

        /// <summary>
        /// Inverse of CellToWorld, rounding to the nearest cell centre. With the 8-wide example,
        /// rel.x = -3.9 gives 0.405 and maps to column 0, while -3.7 gives 0.563 and maps to column
        /// 1. Points off the board produce out-of-range indices, so callers should check InBounds.
        /// </summary>
        public Vector2Int WorldToCell(Vector3 worldPos)
        {
            Vector3 rel = worldPos - transform.position;
            float offsetX = -(Width * cellSize / 2f) + cellSize / 2f;
            float offsetY = -(Height * cellSize / 2f) + cellSize / 2f;
            int x = Mathf.RoundToInt((rel.x - offsetX) / cellSize);
            int y = Mathf.RoundToInt((rel.y - offsetY) / cellSize);
            return new Vector2Int(x, y);
        }

        public bool InBounds(Vector2Int cell)
        {
            return cell.x >= 0 && cell.x < Width && cell.y >= 0 && cell.y < Height;
        }

        // ---- Visual refresh ----

        public void RefreshAll()
        {
            for (int x = 0; x < Width; x++)
                for (int y = 0; y < Height; y++)
                {
                    var tile = board.At(x, y);
                    if (tile == null) ResetCellVisual(x, y);
                    else UpdateCellVisual(x, y, tile.heat);
                }
        }

        private void ClearAll()
        {
            for (int x = 0; x < Width; x++)
                for (int y = 0; y < Height; y++)
                    ResetCellVisual(x, y);
        }

        /// <summary>
        /// The version is bumped before anything else so a running ClearPopCoroutine on this cell
        /// stops and skips its final reset. Scale is restored as well, so an interrupted pop or
        /// fade leaves no stretched tile.
        /// </summary>
        private void UpdateCellVisual(int x, int y, int heat)
        {
            cellVisualVersions[x, y]++;

            Color bg = HeatTile.HeatColor(heat);

            var sr = cellRenderers[x, y];
            if (sr != null)
            {
                sr.enabled = true;
                sr.transform.localScale = Vector3.one * CellVisualScale;
                // Color N art when available; the flat drawn tile stays
                // as the fallback for any heat without art.
                var art = GetColorTileSprite(heat);
                sr.sprite = art != null ? art : BeveledSpriteFactory.CreateRaisedFlatTileSprite();
                // Art tiles are drawn with white so their own colours show unchanged. Only the
                // flat fallback is tinted with the heat colour.
                sr.color = art != null ? Color.white : bg;
                sr.sortingOrder = 2;
            }

            var fill = underFillRenderers[x, y];
            if (fill != null)
            {
                fill.enabled = true;
                fill.color = LordaTixPalette.UiBoardGridColor;
            }

            // The number overlay stays off.
            var numberLabel = cellNumbers[x, y];
            if (numberLabel != null)
            {
                numberLabel.enabled = false;
                numberLabel.text = "";
            }
        }

        /// <summary>
        /// Returns the cell to its build-time state: face hidden with no sprite, fill hidden,
        /// number blank. It leaves the version counter untouched.
        /// </summary>
        private void ResetCellVisual(int x, int y)
        {
            var sr = cellRenderers[x, y];
            if (sr != null)
            {
                sr.enabled = false;
                sr.transform.localScale = Vector3.one * CellVisualScale;
                sr.sprite = null;
                sr.color = new Color(1f, 1f, 1f, 0f);
                sr.sortingOrder = 2;
            }
            var fill = underFillRenderers[x, y];
            if (fill != null)
            {
                fill.enabled = false;
                fill.color = new Color(1f, 1f, 1f, 0f);
            }
            var numberLabel = cellNumbers[x, y];
            if (numberLabel != null) { numberLabel.enabled = false; numberLabel.text = ""; }
        }

        /// <summary>
        /// A new pending tile changes which cells are legal, so the idle guides are redrawn for its
        /// heat.
        /// </summary>
        private void HandleTileGenerated(HeatTile tile)
        {
            RefreshIdlePlacementGuides();
        }

        /// <summary>
        /// The ghost and guides are cleared before the placed cell is drawn. The cell is then
        /// popped from 1.2× scale. Guides are not redrawn here; the next handler that calls
        /// RefreshIdlePlacementGuides, such as HandleTileGenerated, does that.
        /// </summary>
        private void HandlePlaced(HeatTile tile, Vector2Int pos)
        {
            ghostVisible = false;
            HideGhostVisual();
            ClearPlacementGuides();
            UpdateCellVisual(pos.x, pos.y, tile.heat);
            StartCoroutine(PopCellCoroutine(cellRenderers[pos.x, pos.y].transform));
        }

        /// <summary>
        /// Each in-bounds cell of each cleared region gets its own fade coroutine. The guides are
        /// then recomputed, because cleared cells may now be legal.
        /// </summary>
        private void HandleCleared(List<List<Vector2Int>> regions)
        {
            foreach (var region in regions)
                foreach (var p in region)
                    if (InBounds(p)) StartCoroutine(ClearPopCoroutine(p.x, p.y));
            RefreshIdlePlacementGuides();
        }

        /// <summary>
        /// Only positions that are in bounds and still hold a tile are redrawn and get the "+1"
        /// feedback. Positions that are empty or off the board are skipped silently.
        /// </summary>
        private void HandleTilesHeatChanged(List<Vector2Int> positions)
        {
            foreach (var p in positions)
            {
                if (!InBounds(p)) continue;
                HeatTile tile = board.At(p.x, p.y);
                if (tile != null)
                {
                    UpdateCellVisual(p.x, p.y, tile.heat);
                    PlayHeatFeedback(p);
                }
            }
            RefreshIdlePlacementGuides();
        }

        /// <summary>
        /// Takes pool slots in round-robin order. The 26th call within 0.68 seconds reuses slot 0
        /// and restarts it at the new cell, even if it is still playing. The index advances before
        /// the null check, so a missing slot just skips this call. The values set here match the t
        /// = 0 frame of Update.
        /// </summary>
        private void PlayHeatFeedback(Vector2Int position)
        {
            if (heatFeedbackEffects == null || heatFeedbackEffects.Length == 0) return;

            HeatFeedbackEffect effect = heatFeedbackEffects[nextHeatFeedbackEffect];
            nextHeatFeedbackEffect = (nextHeatFeedbackEffect + 1) % heatFeedbackEffects.Length;
            if (effect == null || effect.Root == null) return;

            effect.Root.SetActive(true);
            effect.Root.transform.position = CellToWorld(position.x, position.y) + new Vector3(0f, 0f, -0.25f);
            effect.Elapsed = 0f;
            effect.Active = true;
            effect.RingTransform.localPosition = Vector3.zero;
            effect.RingTransform.localScale = Vector3.one * (cellSize * 0.45f);
            effect.Ring.color = new Color(ThermalOrange.r, ThermalOrange.g, ThermalOrange.b, 0.42f);
            effect.Label.transform.localPosition = new Vector3(0f, 0.1f, -0.01f);
            effect.Label.transform.localScale = Vector3.one;
            effect.Label.color = new Color(HeatDeltaInk.r, HeatDeltaInk.g, HeatDeltaInk.b, 0f);
        }

        /// <summary>
        /// Uses unscaled time capped at 1/30 s, so effects still play while timeScale is 0. A frame
        /// hitch advances an effect by at most about 0.033 s, so each effect spans at least 21
        /// frames.
        /// </summary>
        private void Update()
        {
            if (heatFeedbackEffects == null) return;

            float dt = Mathf.Min(Time.unscaledDeltaTime, 1f / 30f);
            for (int i = 0; i < heatFeedbackEffects.Length; i++)
            {
                HeatFeedbackEffect effect = heatFeedbackEffects[i];
                if (effect == null || !effect.Active) continue;

                effect.Elapsed += dt;
                float t = Mathf.Clamp01(effect.Elapsed / HeatFeedbackDuration);
                // Ease-out quad: at t = 0.5, eased is 0.75. With cellSize 1.26, the ring then
                // measures 0.567 + 0.75 × 1.1214 ≈ 1.41 units, and its alpha is 0.42 × 0.25 ≈
                // 0.105.
                float eased = 1f - (1f - t) * (1f - t);
                float fade = 1f - t;

                effect.RingTransform.localScale = Vector3.one * Mathf.Lerp(cellSize * 0.45f, cellSize * 1.34f, eased);
                effect.Ring.color = new Color(ThermalOrange.r, ThermalOrange.g, ThermalOrange.b, 0.42f * fade * fade);

                effect.Label.transform.localPosition = new Vector3(0f, Mathf.Lerp(0.1f, 0.64f, eased), -0.01f);
                // The label fades in over the first 16% of the effect and then fades out with 1 -
                // t. At t = 0.08, alpha is 0.5 × 0.92 = 0.46. The sine term peaks at 1.08× scale
                // at t = 0.5.
                float alpha = Mathf.Min(1f, t / 0.16f) * fade;
                effect.Label.color = new Color(HeatDeltaInk.r, HeatDeltaInk.g, HeatDeltaInk.b, alpha);
                effect.Label.transform.localScale = Vector3.one * (1f + Mathf.Sin(t * Mathf.PI) * 0.08f);

                if (t >= 1f)
                {
                    effect.Active = false;
                    effect.Root.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Deactivates every pooled effect and restarts the round-robin at slot 0, so a new run
        /// starts with no feedback showing.
        /// </summary>
        private void ResetHeatFeedbackEffects()
        {
            if (heatFeedbackEffects == null) return;
            for (int i = 0; i < heatFeedbackEffects.Length; i++)
            {
                HeatFeedbackEffect effect = heatFeedbackEffects[i];
                if (effect == null) continue;
                effect.Active = false;
                effect.Elapsed = 0f;
                if (effect.Root != null) effect.Root.SetActive(false);
            }
            nextHeatFeedbackEffect = 0;
        }

        private void HandleHeatRamp()
        {
            // All heats +1: redraw board and pulse every occupied cell.
            for (int x = 0; x < Width; x++)
                for (int y = 0; y < Height; y++)
                {
                    var t = board.At(x, y);
                    if (t != null)
                    {
                        UpdateCellVisual(x, y, t.heat);
                        // Ramped cells only get the scale pop; the "+1" feedback is played only
                        // from HandleTilesHeatChanged.
                        StartCoroutine(PopCellCoroutine(cellRenderers[x, y].transform));
                    }
                }
            RefreshIdlePlacementGuides();
        }

        /// <summary>
        /// With the run over, the ghost and all guides are hidden.
        /// </summary>
        private void HandleRunEnded(string reason, int finalScore)
        {
            ghostVisible = false;
            HideGhostVisual();
            ClearPlacementGuides();
        }

        private void HandleAlwaysShowPlacementGuidesChanged(bool enabled)
        {
            // While a ghost is showing, ShowGhost owns the guides. The new setting takes effect
            // when HideGhost next refreshes them.
            if (!ghostVisible)
                RefreshIdlePlacementGuides();
        }

        // ---- Animations ----

        private IEnumerator PopCellCoroutine(Transform t)
        {
            float restScale = CellVisualScale;
            float dur = 0.14f, el = 0f;
            while (el < dur)
            {
                el += Time.deltaTime;
                float p = Mathf.Clamp01(el / dur);
                p = 1f - (1f - p) * (1f - p);
                float s = Mathf.Lerp(restScale * 1.20f, restScale, p);
                t.localScale = Vector3.one * s;
                yield return null;
            }
            t.localScale = Vector3.one * restScale;
        }

        /// <summary>
        /// Fades a cleared cell over 0.32 s. The face grows from its current scale to 1.35× while
        /// the face, fill and label alphas go to 0. If UpdateCellVisual bumps the version
        /// meanwhile, the loop stops and the final reset is skipped, leaving the new tile's visuals
        /// alone.
        /// </summary>
        private IEnumerator ClearPopCoroutine(int x, int y)
        {
            int version = cellVisualVersions[x, y];
            var sr = cellRenderers[x, y];
            var fillSr = underFillRenderers[x, y];
            var label = cellNumbers[x, y];

            if (sr == null) yield break;

            Color startFace = sr.color;
            Color startFill = fillSr != null ? fillSr.color : Color.white;
            Color startLabel = label != null ? label.color : Color.white;
            Vector3 baseScale = sr.transform.localScale;
            float dur = 0.32f, el = 0f;
            while (el < dur && cellVisualVersions[x, y] == version)
            {
                el += Time.deltaTime;
                float p = Mathf.Clamp01(el / dur);
                float s = Mathf.Lerp(1f, 1.35f, p);
                sr.transform.localScale = baseScale * s;
                sr.color = new Color(startFace.r, startFace.g, startFace.b, Mathf.Lerp(startFace.a, 0f, p));
                if (fillSr != null) fillSr.color = new Color(startFill.r, startFill.g, startFill.b, Mathf.Lerp(startFill.a, 0f, p));
                if (label != null) label.color = new Color(startLabel.r, startLabel.g, startLabel.b, Mathf.Lerp(startLabel.a, 0f, p));
                yield return null;
            }

            if (cellVisualVersions[x, y] == version) ResetCellVisual(x, y);
        }

        // ---- Ghost Preview ----

        public void ShowGhost(int heat, Vector2Int cell, bool legal)
        {
            ghostVisible = true;

            if (ghostRenderer != null)
            {
                Color c = HeatTile.HeatColor(heat);
                ghostRenderer.transform.position = CellToWorld(cell.x, cell.y) + new Vector3(0f, 0f, -0.2f);
                ghostRenderer.color = new Color(c.r, c.g, c.b, legal ? 0.85f : 0.35f);
            }
            if (ghostNumber != null)
            {
                // The ghost number overlay stays off.
                ghostNumber.text = "";
                ghostNumber.color = new Color(1f, 1f, 1f, 0f);
            }
            if (ghostShadowRenderer != null)
            {
                // The ghost shadow stays hidden.
                ghostShadowRenderer.color = new Color(0f, 0f, 0f, 0f);
            }
            if (ghostSelectionRing != null)
            {
                ghostSelectionRing.transform.position = CellToWorld(cell.x, cell.y) + new Vector3(0f, 0f, -0.25f);
                ghostSelectionRing.color = legal
                    ? new Color(GuideColor.r, GuideColor.g, GuideColor.b, 0.9f)
                    : new Color(0.95f, 0.40f, 0.40f, 0.75f);
            }

            ShowLegalPlacementGuides(heat, true, cell);
        }

        public void HideGhost()
        {
            // The flag must be cleared first, because RefreshIdlePlacementGuides returns early
            // while ghostVisible is set.
            ghostVisible = false;
            HideGhostVisual();
            RefreshIdlePlacementGuides();
        }

        private void HideGhostVisual()
        {
            if (ghostRenderer != null) ghostRenderer.color = new Color(1f, 1f, 1f, 0f);
            if (ghostShadowRenderer != null) ghostShadowRenderer.color = new Color(0f, 0f, 0f, 0f);
            if (ghostNumber != null) ghostNumber.color = new Color(1f, 1f, 1f, 0f);
            if (ghostSelectionRing != null) ghostSelectionRing.color = new Color(1f, 1f, 1f, 0f);
        }

        private void RefreshIdlePlacementGuides()
        {
            if (ghostVisible) return;

            HeatTile pending = mgr != null ? mgr.Pending : null;
            // Idle guides appear only when the setting is on, a manager exists, the run is not
            // over and a pending tile exists. In every other case they are cleared.
            if (!LordaTixSettings.AlwaysShowPlacementGuides || mgr == null || mgr.RunOver || pending == null)
            {
                ClearPlacementGuides();
                return;
            }

            ShowLegalPlacementGuides(pending.heat, false, default);
        }

        private void ShowLegalPlacementGuides(int heat, bool hasHover, Vector2Int hoverCell)
        {
            if (board == null || dashRenderers == null || dotRenderers == null) return;

            for (int x = 0; x < Width; x++)
                for (int y = 0; y < Height; y++)
                {
                    // A cell counts as legal only if it is empty and the board accepts this heat
                    // there. Each cell's dash and dot are rewritten on every call, at alpha 0.55
                    // and 0.85 for legal cells and 0 otherwise. The hovered cell counts as not
                    // legal.
                    bool legal = board.At(x, y) == null && board.CanPlace(heat, x, y);
                    bool hovered = hasHover && hoverCell.x == x && hoverCell.y == y;
                    float dashAlpha = legal && !hovered ? 0.55f : 0f;
                    float dotAlpha = legal && !hovered ? 0.85f : 0f;

                    if (dashRenderers[x, y] != null)
                        dashRenderers[x, y].color = new Color(GuideColor.r, GuideColor.g, GuideColor.b, dashAlpha);
                    if (dotRenderers[x, y] != null)
                        dotRenderers[x, y].color = new Color(GreenDot.r, GreenDot.g, GreenDot.b, dotAlpha);
                }
        }

        /// <summary>
        /// Makes every dash and dot fully transparent. The renderers stay enabled, so later guide
        /// calls only need to change alpha.
        /// </summary>
        private void ClearPlacementGuides()
        {
            if (dashRenderers == null || dotRenderers == null) return;

            for (int x = 0; x < Width; x++)
                for (int y = 0; y < Height; y++)
                {
                    if (dashRenderers[x, y] != null)
                        dashRenderers[x, y].color = new Color(1f, 1f, 1f, 0f);
                    if (dotRenderers[x, y] != null)
                        dotRenderers[x, y].color = new Color(GreenDot.r, GreenDot.g, GreenDot.b, 0f);
                }
        }

        /// <summary>
        /// Mutable state of one pooled feedback effect. Elapsed and Active are advanced only by
        /// Update, reset by PlayHeatFeedback and ResetHeatFeedbackEffects, and Root is active only
        /// while the effect plays.
        /// </summary>
        private sealed class HeatFeedbackEffect
        {
            public GameObject Root;
            public Transform RingTransform;
            public SpriteRenderer Ring;
            public TextMeshPro Label;
            public float Elapsed;
            public bool Active;
        }
    }
}
