/*
 * Builds every sprite the UI and board use at runtime, without asset files. Each one is drawn
 * pixel by pixel into a Color array, uploaded to an RGBA32 Texture2D and wrapped in a Sprite. Each
 * public Create method keeps its result in a static field and returns that cached sprite on later
 * calls. Most of them rebuild when the cached texture has been destroyed, and the grid overlay
 * also rebuilds when its cell parameters change. Shared helpers supply the signed distance to a
 * rounded rectangle (the basis for most antialiased edges) and draw boxes into a pixel buffer for
 * the rule diagram. ForceClearCache destroys every cached texture and sprite, and it runs
 * automatically at subsystem registration and again before the first scene load.
 */
using UnityEngine;

namespace LordaTix.Core
{
    public static class BeveledSpriteFactory
    {
        /// <summary>
        /// Each sprite field holds the result of its matching Create method; null means it has not
        /// been built yet or was cleared by ForceClearCache.
        /// </summary>
        static Sprite beveledSprite;
        static Sprite boardSlotSprite;
        static Sprite shadowSprite;
        static Sprite roundedPanelSprite;
        static Sprite softGlowSprite;
        static Sprite verticalBeamSprite;
        static Sprite stoneSprite;
        static Sprite engravedFrameSprite;
        static Sprite boardGridSprite;
        /// <summary>
        /// The grid size and world cell size that the cached grid sprite was built with.
        /// CreateBoardGridOverlaySprite compares them with its arguments to decide whether the
        /// cache can be reused.
        /// </summary>
        static int boardGridSpriteCellsX;
        static int boardGridSpriteCellsY;
        static float boardGridSpriteCellSize;
        static Sprite boardInnerShadowSprite;
        static Sprite frameOutlineSprite;
        static Sprite sceneVignetteSprite;
        static Sprite flatTileSprite;
        static Sprite flatDarkSlotSprite;
        static Sprite dashedOutlineSprite;
        static Sprite filledCircleSprite;
        static Sprite trianglePointerSprite;
        static Sprite ringOutlineSprite;
        static Sprite heatGaugeSprite;
        static Sprite heatGradientBarSprite;
        static Sprite ruleDiagramSprite;
        static Sprite creamGradientSprite;
        static Sprite innerTopShadowSprite;
        static Sprite softDropShadowSprite;
        static Sprite topHighlightStripSprite;
        static Sprite solidSquareSprite;
        static Sprite raisedFlatTileSprite;

        /// <summary>
        /// Any sprite handed out earlier becomes a destroyed object after this call, so a renderer
        /// or Image still holding one has to be given a new sprite from a Create method. The grid's
        /// cached cell parameters are not reset. They are only read while boardGridSprite is
        /// non-null, and they are overwritten when the next grid is built.
        /// </summary>
        public static void ForceClearCache()
        {
            // Destroying the texture frees its GPU memory, and the sprite is destroyed with it.
            // The field is then nulled so the next getter call rebuilds it.
            if (beveledSprite != null) { Object.Destroy(beveledSprite.texture); Object.Destroy(beveledSprite); beveledSprite = null; }
            if (boardSlotSprite != null) { Object.Destroy(boardSlotSprite.texture); Object.Destroy(boardSlotSprite); boardSlotSprite = null; }
            if (shadowSprite != null) { Object.Destroy(shadowSprite.texture); Object.Destroy(shadowSprite); shadowSprite = null; }
            if (roundedPanelSprite != null) { Object.Destroy(roundedPanelSprite.texture); Object.Destroy(roundedPanelSprite); roundedPanelSprite = null; }
            if (softGlowSprite != null) { Object.Destroy(softGlowSprite.texture); Object.Destroy(softGlowSprite); softGlowSprite = null; }
            if (verticalBeamSprite != null) { Object.Destroy(verticalBeamSprite.texture); Object.Destroy(verticalBeamSprite); verticalBeamSprite = null; }
            if (stoneSprite != null) { Object.Destroy(stoneSprite.texture); Object.Destroy(stoneSprite); stoneSprite = null; }
            if (engravedFrameSprite != null) { Object.Destroy(engravedFrameSprite.texture); Object.Destroy(engravedFrameSprite); engravedFrameSprite = null; }
            if (boardGridSprite != null) { Object.Destroy(boardGridSprite.texture); Object.Destroy(boardGridSprite); boardGridSprite = null; }
            if (boardInnerShadowSprite != null) { Object.Destroy(boardInnerShadowSprite.texture); Object.Destroy(boardInnerShadowSprite); boardInnerShadowSprite = null; }
            if (frameOutlineSprite != null) { Object.Destroy(frameOutlineSprite.texture); Object.Destroy(frameOutlineSprite); frameOutlineSprite = null; }
            if (sceneVignetteSprite != null) { Object.Destroy(sceneVignetteSprite.texture); Object.Destroy(sceneVignetteSprite); sceneVignetteSprite = null; }
            if (flatTileSprite != null) { Object.Destroy(flatTileSprite.texture); Object.Destroy(flatTileSprite); flatTileSprite = null; }
            if (flatDarkSlotSprite != null) { Object.Destroy(flatDarkSlotSprite.texture); Object.Destroy(flatDarkSlotSprite); flatDarkSlotSprite = null; }
            if (dashedOutlineSprite != null) { Object.Destroy(dashedOutlineSprite.texture); Object.Destroy(dashedOutlineSprite); dashedOutlineSprite = null; }
            if (filledCircleSprite != null) { Object.Destroy(filledCircleSprite.texture); Object.Destroy(filledCircleSprite); filledCircleSprite = null; }
            if (trianglePointerSprite != null) { Object.Destroy(trianglePointerSprite.texture); Object.Destroy(trianglePointerSprite); trianglePointerSprite = null; }
            if (ringOutlineSprite != null) { Object.Destroy(ringOutlineSprite.texture); Object.Destroy(ringOutlineSprite); ringOutlineSprite = null; }
            if (heatGaugeSprite != null) { Object.Destroy(heatGaugeSprite.texture); Object.Destroy(heatGaugeSprite); heatGaugeSprite = null; }
            if (heatGradientBarSprite != null) { Object.Destroy(heatGradientBarSprite.texture); Object.Destroy(heatGradientBarSprite); heatGradientBarSprite = null; }
            if (ruleDiagramSprite != null) { Object.Destroy(ruleDiagramSprite.texture); Object.Destroy(ruleDiagramSprite); ruleDiagramSprite = null; }
            if (creamGradientSprite != null) { Object.Destroy(creamGradientSprite.texture); Object.Destroy(creamGradientSprite); creamGradientSprite = null; }
            if (innerTopShadowSprite != null) { Object.Destroy(innerTopShadowSprite.texture); Object.Destroy(innerTopShadowSprite); innerTopShadowSprite = null; }
            if (softDropShadowSprite != null) { Object.Destroy(softDropShadowSprite.texture); Object.Destroy(softDropShadowSprite); softDropShadowSprite = null; }
            if (topHighlightStripSprite != null) { Object.Destroy(topHighlightStripSprite.texture); Object.Destroy(topHighlightStripSprite); topHighlightStripSprite = null; }
            if (solidSquareSprite != null) { Object.Destroy(solidSquareSprite.texture); Object.Destroy(solidSquareSprite); solidSquareSprite = null; }
            if (raisedFlatTileSprite != null) { Object.Destroy(raisedFlatTileSprite.texture); Object.Destroy(raisedFlatTileSprite); raisedFlatTileSprite = null; }
        }

        /// <summary>
        /// Clears the caches at the earliest runtime initialization point, so each play session
        /// starts with empty caches even if the static fields survived from an earlier session.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ClearCache()
        {
            ForceClearCache();
        }

        /// <summary>
        /// Runs the same clearing again just before the first scene loads, so any sprite built by
        /// other initialization code after subsystem registration is destroyed and built again on
        /// demand.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void ClearCacheBeforeScene()
        {
            ForceClearCache();
        }

        /// <summary>
        /// Draws a 256 px grayscale rounded square whose four sides are shaded as a bevel, lit from
        /// the top and left, and returns it as a one world unit sprite.
        /// </summary>
        public static Sprite CreateBeveledSprite()
        {
            // A Unity object that has been destroyed compares equal to null. A sprite whose
            // texture was destroyed elsewhere therefore fails this test and is rebuilt instead of
            // being returned as an empty image.
            if (beveledSprite != null && beveledSprite.texture != null)
            {
                return beveledSprite;
            }

            // Drops the stale reference before building a replacement, so the field never points
            // at a half-destroyed sprite while the new one is being made.
            beveledSprite = null;

            // bevelWidth 95 means each bevel ramp reaches 95 px in from its texture edge. Only the
            // block where x and y both lie from 95 to 160 stays at the flat base level.
            const int size = 256;
            const float cornerRadius = 10f;
            const float bevelWidth = 95f;

            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[size * size];

            // Centering on 127.5 puts pixel centers symmetrically around the middle of the 256 px
            // grid, so opposite edges come out as mirror images.
            Vector2 center = new Vector2(size * 0.5f - 0.5f, size * 0.5f - 0.5f);
            // SignedDistanceToRoundedRect treats its halfExtents argument as the full half-size.
            // Passing 127 minus cornerRadius puts the silhouette edge 117 px from the center,
            // which is 10.5 px in from each texture border. The pixels outside that edge come out
            // transparent.
            Vector2 halfSize = new Vector2(size, size) * 0.5f - Vector2.one;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Negative distances are inside the rounded square and positive ones are
                    // outside.
                    float distance = SignedDistanceToRoundedRect(new Vector2(x, y) - center, halfSize - Vector2.one * cornerRadius, cornerRadius);
                    // InverseLerp from 1.5 to -1.5 gives a 3 px antialiased rim. Coverage is 1 at
                    // 1.5 px inside the edge, 0.5 on the edge and 0 at 1.5 px outside.
                    float outerCoverage = Mathf.Clamp01(Mathf.InverseLerp(1.5f, -1.5f, distance));
                    if (outerCoverage <= 0f)
                    {
                        pixels[y * size + x] = Color.clear;
                        continue;
                    }

                    // Texture rows start at the bottom, so row 255 is the top edge and its
                    // distance to the top is 0.
                    float distToTop = (size - 1) - y;
                    float distToBottom = y;
                    float distToLeft = x;
                    float distToRight = (size - 1) - x;
                    float minEdgeDist = Mathf.Min(distToTop, Mathf.Min(distToBottom, Mathf.Min(distToLeft, distToRight)));

                    float intensity;
                    if (minEdgeDist < 0f)
                    {
                        intensity = 0.04f;
                    }
                    else
                    {
                        // Each bevel value is how far a pixel sits inside that edge's 95 px band.
                        // A positive value means the pixel is in the band, and a larger value
                        // means it is closer to that edge.
                        float topBevel = bevelWidth - distToTop;
                        float bottomBevel = bevelWidth - distToBottom;
                        float leftBevel = bevelWidth - distToLeft;
                        float rightBevel = bevelWidth - distToRight;

                        // The edge whose band the pixel is deepest in sets the shading. On a
                        // diagonal where two values tie, the if chain below picks top, then
                        // bottom, then left, then right.
                        float strongestEdge = Mathf.Max(topBevel, Mathf.Max(bottomBevel, Mathf.Max(leftBevel, rightBevel)));

                        if (strongestEdge <= 0f)
                        {
                            intensity = 0.76f;
                        }
                        else
                        {
                            float shadingValue;
                            // The shade targets give the top side 1.0, the left 0.95, the right
                            // 0.62 and the bottom 0.5, against a flat face of 0.76.
                            if (strongestEdge == topBevel) shadingValue = 1f;
                            else if (strongestEdge == bottomBevel) shadingValue = 0.5f;
                            else if (strongestEdge == leftBevel) shadingValue = 0.95f;
                            else shadingValue = 0.62f;

                            // Worked example for x 20 and y 128. The left edge wins with 95 minus
                            // 20 = 75, so t is 75 / 95 ≈ 0.79 and intensity is 0.76 + 0.19 × 0.79
                            // ≈ 0.91.
                            float t = Mathf.Clamp01(strongestEdge / bevelWidth);
                            intensity = Mathf.Lerp(0.76f, shadingValue, t);
                        }
                    }

                    pixels[y * size + x] = new Color(
                        Mathf.Clamp01(intensity),
                        Mathf.Clamp01(intensity),
                        Mathf.Clamp01(intensity),
                        outerCoverage);
                }
            }

            // Apply uploads the CPU-side pixel array to the GPU. No mipmaps were requested in the
            // constructor, so only the base level exists. Clamp wrapping keeps bilinear sampling
            // at one edge from pulling in pixels from the opposite edge.
            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            // The pivot is the center, and 256 pixels per unit makes the square one world unit
            // wide.
            beveledSprite = Sprite.Create(texture, new Rect(0, 0, size, size), Vector2.one * 0.5f, 256f);
            return beveledSprite;
        }

        /// <summary>
        /// Builds a 32 px board cell: the palette's cell color fills the square and a 1 px border
        /// uses the grid color. The colors are read only when the sprite is built, so later palette
        /// changes show only after the cache is cleared.
        /// </summary>
        public static Sprite CreateBoardSlotSprite()
        {
            if (boardSlotSprite != null && boardSlotSprite.texture != null)
            {
                return boardSlotSprite;
            }

            Color cellColor = LordaTixPalette.UiBoardCellColor;
            Color gridColor = LordaTixPalette.UiBoardGridColor;

            Texture2D texture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[32 * 32];
            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    // The border is exactly the outermost ring of pixels, one pixel wide on every
                    // side.
                    bool onGrid = x == 0 || x == 31 || y == 0 || y == 31;
                    pixels[y * 32 + x] = onGrid ? gridColor : cellColor;
                }
            }
            texture.SetPixels(pixels);
            texture.Apply();
            // Point filtering keeps the 1 px border sharp when the sprite is scaled; bilinear
            // filtering would blur it into the cell color.
            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Clamp;

            // 32 pixels per unit makes one cell exactly one world unit across.
            boardSlotSprite = Sprite.Create(texture, new Rect(0, 0, 32, 32), Vector2.one * 0.5f, 32f);
            return boardSlotSprite;
        }

        /// <summary>
        /// Builds a white 32 px square whose alpha fades in from its edges, so a tint color
        /// supplies the visible shadow color.
        /// </summary>
        public static Sprite CreateShadowSprite()
        {
            if (shadowSprite != null)
            {
                return shadowSprite;
            }

            Texture2D texture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[32 * 32];
            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    // Distance to the nearer of the left and right edges, and below it to the
                    // nearer of the bottom and top edges; the smaller of the two drives the fade.
                    float dx = Mathf.Min(x, 31 - x);
                    float dy = Mathf.Min(y, 31 - y);
                    float edge = Mathf.Min(dx, dy);
                    // Alpha rises over the outer 6 px and is then squared, which softens the ramp.
                    // A pixel 3 px from the nearest edge gets 0.5 squared = 0.25, the edge pixels
                    // get 0, and anything 6 px or more inside is fully opaque.
                    float alpha = Mathf.Clamp01(edge / 6f);
                    alpha = alpha * alpha;
                    pixels[y * 32 + x] = new Color(1f, 1f, 1f, alpha);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            shadowSprite = Sprite.Create(texture, new Rect(0, 0, 32, 32), Vector2.one * 0.5f, 32f);
            return shadowSprite;
        }

        /// <summary>
        /// Builds a white 128 px rounded rectangle with 28 px corners, sliced so it can stretch to
        /// any panel size while its corners keep their shape.
        /// </summary>
        public static Sprite CreateRoundedPanelSprite()
        {
            if (roundedPanelSprite != null)
            {
                return roundedPanelSprite;
            }

            const int size = 128;
            const float cornerRadius = 28f;

            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[size * size];

            Vector2 center = new Vector2(size * 0.5f - 0.5f, size * 0.5f - 0.5f);
            // The half-size of 56 is passed to the distance function unreduced, so the edge sits
            // 56 px from the center and leaves 8 px of transparent padding on each side.
            Vector2 halfSize = new Vector2(size, size) * 0.5f - Vector2.one * 8f;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float distance = SignedDistanceToRoundedRect(new Vector2(x, y) - center, halfSize, cornerRadius);
                    // Unlike most shapes here, the antialias ramp lies wholly outside the edge.
                    // Pixels inside are fully opaque, and alpha falls to 0 at 2.5 px outside the
                    // edge; at 1.25 px outside it is 0.5.
                    float alpha = Mathf.Clamp01(1f - Mathf.InverseLerp(0f, 2.5f, distance));
                    pixels[y * size + x] = new Color(1f, 1f, 1f, alpha);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            // The FullRect mesh keeps the whole quad, which sliced drawing relies on. Borders of
            // 36 on each side leave the middle 56 px as the stretchable region.
            roundedPanelSprite = Sprite.Create(
                texture,
                new Rect(0, 0, size, size),
                Vector2.one * 0.5f,
                128f,
                0,
                SpriteMeshType.FullRect,
                // Each border spans the 8 px padding and the corner arc, so slicing keeps the arcs whole.
                new Vector4(cornerRadius + 8f, cornerRadius + 8f, cornerRadius + 8f, cornerRadius + 8f));
            return roundedPanelSprite;
        }

        /// <summary>
        /// Builds a white radial glow 128 px across whose alpha falls from the center to zero at 64
        /// px, for use as a tintable halo one world unit wide.
        /// </summary>
        public static Sprite CreateSoftGlowSprite()
        {
            if (softGlowSprite != null)
            {
                return softGlowSprite;
            }

            const int size = 128;
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[size * size];
            float center = size * 0.5f - 0.5f;
            float radius = 64f;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Distance is normalized by the 64 px radius, so 1 means the texture's edge
                    // midpoints. The corners lie beyond 1 and come out fully transparent.
                    float distance = Vector2.Distance(new Vector2(x, y), new Vector2(center, center)) / radius;
                    float alpha = Mathf.Clamp01(1f - distance);
                    alpha = alpha * alpha;
                    pixels[y * size + x] = new Color(1f, 1f, 1f, alpha);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            // Alpha is squared before it is stored, which concentrates brightness at the center.
            // At 32 px from the center the glow is 0.5 squared = 0.25.
            softGlowSprite = Sprite.Create(texture, new Rect(0, 0, size, size), Vector2.one * 0.5f, 128f);
            return softGlowSprite;
        }

        /// <summary>
        /// Builds a tall white beam 64 by 512 px that is brightest along its vertical center line
        /// and fades toward its sides and toward both ends.
        /// </summary>
        public static Sprite CreateVerticalBeamSprite()
        {
            if (verticalBeamSprite != null)
            {
                return verticalBeamSprite;
            }

            const int width = 64;
            const int height = 512;

            Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[width * height];

            for (int y = 0; y < height; y++)
            {
                // Maps the row to 0 at the middle of the texture and 1 at the top or bottom row.
                float vertical = Mathf.Abs((y / (float)(height - 1)) * 2f - 1f);
                // The beam stays at full strength until 72 % of the way from the middle to either
                // end and then eases to 0. This means the outer 14 % of the height at each end
                // fades, and the very first and last rows reach exactly 0.
                float verticalFalloff = Mathf.SmoothStep(1f, 0f, Mathf.Clamp01((vertical - 0.72f) / 0.28f));

                for (int x = 0; x < width; x++)
                {
                    // Maps each column to 0 at the center and 1 at either side. With an even
                    // width, no column lands exactly on 0: column 31 gives about 0.016 and so a
                    // horizontal falloff of about 0.984.
                    float centerX = Mathf.Abs((x / (float)(width - 1)) * 2f - 1f);
                    float horizontalFalloff = Mathf.Clamp01(1f - centerX);
                    // Squaring the horizontal falloff narrows the bright core. Column 31 at mid
                    // height ends up with alpha about 0.97, and the edge columns end up with 0.
                    float alpha = horizontalFalloff * horizontalFalloff * verticalFalloff;
                    pixels[y * width + x] = new Color(1f, 1f, 1f, alpha);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            // At 64 pixels per unit the beam is one world unit wide and eight units tall.
            verticalBeamSprite = Sprite.Create(texture, new Rect(0, 0, width, height), Vector2.one * 0.5f, 64f);
            return verticalBeamSprite;
        }

        /// <summary>
        /// Builds a 256 px gray rounded square with an engraved groove running parallel to its
        /// edges, sliced so the frame can stretch around content of any size.
        /// </summary>
        public static Sprite CreateEngravedFrameSprite()
        {
            if (engravedFrameSprite != null && engravedFrameSprite.texture != null)
            {
                return engravedFrameSprite;
            }

            engravedFrameSprite = null;

            const int size = 256;
            const float cornerRadius = 12f;
            // The groove occupies the band from 22 to 44 px in from the nearest texture edge.
            // Pixels nearer the edge than that, or deeper inside, get the flat lightness of 0.66.
            const float frameOuter = 22f;
            // frameInner is derived from frameOuter, so changing frameOuter moves the whole groove
            // while keeping its 22 px width.
            const float frameInner = frameOuter + 22f;
            const float lightness = 0.66f;
            const float highlight = 0.92f;
            const float shadow = 0.32f;

            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[size * size];

            Vector2 center = new Vector2(size * 0.5f - 0.5f, size * 0.5f - 0.5f);
            Vector2 halfSize = new Vector2(size, size) * 0.5f - Vector2.one;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float distance = SignedDistanceToRoundedRect(new Vector2(x, y) - center, halfSize - Vector2.one * cornerRadius, cornerRadius);
                    float outerCoverage = Mathf.Clamp01(Mathf.InverseLerp(1.5f, -1.5f, distance));

                    if (outerCoverage <= 0f)
                    {
                        pixels[y * size + x] = Color.clear;
                        continue;
                    }

                    float distToTop = (size - 1) - y;
                    float distToBottom = y;
                    float distToLeft = x;
                    float distToRight = (size - 1) - x;

                    float dEdge = Mathf.Min(distToTop, Mathf.Min(distToBottom, Mathf.Min(distToLeft, distToRight)));

                    float intensity;
                    // dEdge is measured to the texture border, not to the rounded silhouette, so
                    // the groove runs parallel to the square's straight sides.
                    if (dEdge < frameOuter)
                    {
                        intensity = lightness;
                    }
                    else if (dEdge < frameInner)
                    {
                        // Top and left sides get a dark outer slope and a bright inner slope;
                        // bottom and right get the reverse. This makes the groove read as cut into
                        // a surface lit from the top left.
                        bool topOrLeft = distToTop == dEdge || distToLeft == dEdge;
                        float outerEdgeShade = topOrLeft ? shadow : highlight;
                        float innerEdgeShade = topOrLeft ? highlight : shadow;

                        // The groove is split at its 11 px midpoint. The first half blends from
                        // the flat level down to 0.22 at the groove's floor, pulled toward the
                        // outer shade on the way. The second half climbs back to the flat level,
                        // pulled toward the inner shade.
                        float tFrame = dEdge - frameOuter;
                        float halfFrame = (frameInner - frameOuter) * 0.5f;
                        // Worked example on the left side at x 27. tFrame is 5 and t is 5 / 11 ≈
                        // 0.45, and the inner blend 0.32 → 0.22 gives about 0.27. Intensity is
                        // then 0.66 blended toward 0.27 by 0.45, about 0.48.
                        if (tFrame < halfFrame)
                        {
                            float t = tFrame / halfFrame;
                            intensity = Mathf.Lerp(lightness, Mathf.Lerp(outerEdgeShade, 0.22f, t), t);
                        }
                        else
                        {
                            float t = (tFrame - halfFrame) / halfFrame;
                            intensity = Mathf.Lerp(Mathf.Lerp(0.22f, innerEdgeShade, t), lightness, t);
                        }
                    }
                    else
                    {
                        intensity = lightness;
                    }

                    pixels[y * size + x] = new Color(
                        Mathf.Clamp01(intensity),
                        Mathf.Clamp01(intensity),
                        Mathf.Clamp01(intensity),
                        outerCoverage);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            // 340 pixels per unit makes the unstretched frame about 0.75 world units wide. The 64
            // px borders cover the whole 44 px groove plus the corners, so slicing never stretches
            // the groove's shading.
            engravedFrameSprite = Sprite.Create(
                texture,
                new Rect(0, 0, size, size),
                Vector2.one * 0.5f,
                340f,
                0,
                SpriteMeshType.FullRect,
                new Vector4(64f, 64f, 64f, 64f));
            return engravedFrameSprite;
        }

        /// <summary>
        /// Builds a transparent overlay with antialiased grid lines for a board of cellsX by cellsY
        /// cells, scaled so each cell spans cellSize world units. Only one grid is cached. A call
        /// with different parameters destroys the previous sprite and texture, so sprites returned
        /// for other sizes must not be kept.
        /// </summary>
        public static Sprite CreateBoardGridOverlaySprite(int cellsX, int cellsY, float cellSize)
        {
            // The cell size is compared with Approximately, so tiny floating point differences in
            // cellSize still reuse the cached grid.
            if (boardGridSprite != null && boardGridSprite.texture != null &&
                boardGridSpriteCellsX == cellsX && boardGridSpriteCellsY == cellsY && Mathf.Approximately(boardGridSpriteCellSize, cellSize))
            {
                return boardGridSprite;
            }

            // The previous grid is destroyed before the new one is built, so switching board sizes
            // never leaves an orphaned texture in memory.
            if (boardGridSprite != null)
            {
                if (boardGridSprite.texture != null)
                {
                    Object.Destroy(boardGridSprite.texture);
                }
                Object.Destroy(boardGridSprite);
                boardGridSprite = null;
            }

            // Every cell is drawn with 64 texture pixels regardless of its world size. The texture
            // grows with the cell count: an 8 by 8 board gives 512 by 512 pixels.
            const int pixelsPerCell = 64;
            // Counts of zero or less still produce a one-cell texture, so the Texture2D
            // constructor never gets a zero size.
            int width = Mathf.Max(1, cellsX) * pixelsPerCell;
            int height = Mathf.Max(1, cellsY) * pixelsPerCell;

            Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[width * height];
            Color gridColor = LordaTixPalette.UiBoardGridColor;
            Color clearGridColor = new Color(gridColor.r, gridColor.g, gridColor.b, 0f);

            for (int y = 0; y < height; y++)
            {
                // The distance to the nearest horizontal line depends only on the row, so it is
                // computed once per row rather than per pixel.
                float distanceY = DistanceToNearestGridLine(y + 0.5f, height, pixelsPerCell);
                for (int x = 0; x < width; x++)
                {
                    float distanceX = DistanceToNearestGridLine(x + 0.5f, width, pixelsPerCell);
                    float distance = Mathf.Min(distanceX, distanceY);
                    // Line opacity is full within 0.35 px of a line and fades to 0 by 1.15 px.
                    // Pixel centers next to an interior line sit 0.5 px away and get about 0.91
                    // opacity, then 0.74 after the 0.82 factor. Centers 1.5 px away get 0, so each
                    // interior line is two pixels wide and straddles the cell boundary.
                    float alpha = 1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((distance - 0.35f) / 0.8f));
                    // Transparent pixels keep the grid's RGB values with zero alpha. When bilinear
                    // filtering blends a line pixel with its neighbor, only alpha fades and no
                    // black is mixed into the line color.
                    pixels[y * width + x] = alpha <= 0f
                        ? clearGridColor
                        : new Color(gridColor.r, gridColor.g, gridColor.b, alpha * 0.82f);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            // Pixels per unit is 64 divided by the cell size, so a cell of 1.25 units gives 51.2
            // and an 8-cell board spans 10 units. The floor of 0.0001 keeps a zero or negative
            // cellSize from dividing by zero.
            float pixelsPerWorldUnit = pixelsPerCell / Mathf.Max(0.0001f, cellSize);
            boardGridSprite = Sprite.Create(texture, new Rect(0, 0, width, height), Vector2.one * 0.5f, pixelsPerWorldUnit);
            // The raw arguments are recorded as they were passed in, for the reuse test at the top
            // of the method.
            boardGridSpriteCellsX = cellsX;
            boardGridSpriteCellsY = cellsY;
            boardGridSpriteCellSize = cellSize;
            return boardGridSprite;
        }

        /// <summary>
        /// Returns how far a pixel center lies from the nearest grid line along one axis. Interior
        /// lines sit at every multiple of pixelsPerCell, and the texture's two outer borders also
        /// count as lines.
        /// </summary>
        static float DistanceToNearestGridLine(float pixelCenter, int textureSize, int pixelsPerCell)
        {
            // Rounding pixelCenter / pixelsPerCell picks the nearest multiple. For 62.5 with 64 px
            // cells that is 64, so the distance is 1.5.
            float distanceToInterior = Mathf.Abs(pixelCenter - Mathf.Round(pixelCenter / pixelsPerCell) * pixelsPerCell);
            // The border term makes the outer lines only one pixel thick. Column 0 has its center
            // at 0.5, which is 0.5 from the edge, and the next column is already 1.5 away.
            float distanceToOuter = Mathf.Min(pixelCenter, textureSize - pixelCenter);
            return Mathf.Min(distanceToInterior, distanceToOuter);
        }

        /// <summary>
        /// Builds a white 256 px radial vignette that is clear in the middle and opaque toward the
        /// corners, meant to be tinted and laid over the whole scene.
        /// </summary>
        public static Sprite CreateSceneVignetteSprite()
        {
            if (sceneVignetteSprite != null && sceneVignetteSprite.texture != null)
            {
                return sceneVignetteSprite;
            }

            sceneVignetteSprite = null;

            const int size = 256;
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[size * size];
            Vector2 center = Vector2.one * (size * 0.5f - 0.5f);
            // The radius is half the texture width, so distance 1 reaches the edge midpoints. The
            // corners, at about 1.41, clamp to full opacity.
            float radius = size * 0.5f;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float distance = Vector2.Distance(new Vector2(x, y), center) / radius;
                    // Alpha stays 0 within 30 % of the radius (about 38 px) and eases to 1 at the
                    // edge midpoints; the result is then squared. At 65 % of the radius the eased
                    // value is 0.5, and squaring gives 0.25.
                    float alpha = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((distance - 0.3f) / 0.7f));
                    alpha = alpha * alpha;
                    pixels[y * size + x] = new Color(1f, 1f, 1f, alpha);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            // Passing size as pixels per unit makes the vignette one world unit across, so it is
            // scaled up to cover the screen.
            sceneVignetteSprite = Sprite.Create(texture, new Rect(0, 0, size, size), Vector2.one * 0.5f, size);
            return sceneVignetteSprite;
        }

        /// <summary>
        /// Builds a thin white antialiased outline of a 256 px rounded rectangle with 20 px
        /// corners, sliced so it can frame any size.
        /// </summary>
        public static Sprite CreateFrameOutlineSprite()
        {
            if (frameOutlineSprite != null && frameOutlineSprite.texture != null)
            {
                return frameOutlineSprite;
            }

            frameOutlineSprite = null;

            const int size = 256;
            const float cornerRadius = 20f;
            const float lineWidth = 1.5f;
            const float antialias = 1.5f;

            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[size * size];

            Vector2 center = new Vector2(size * 0.5f - 0.5f, size * 0.5f - 0.5f);
            Vector2 halfSize = new Vector2(size, size) * 0.5f - Vector2.one;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // The outline follows the rounded edge that lies 107 px from the center, which
                    // is 20.5 px in from each texture border. The absolute distance measures how
                    // far a pixel is from that edge on either side.
                    float distance = SignedDistanceToRoundedRect(new Vector2(x, y) - center, halfSize - Vector2.one * cornerRadius, cornerRadius);
                    float absoluteDistance = Mathf.Abs(distance);

                    float alpha;
                    // Because lineWidth and antialias are equal, alpha peaks at 1 only on the edge
                    // itself. It falls linearly to 0 at 3 px on either side, so 1.5 px away gives
                    // 0.5.
                    if (absoluteDistance < lineWidth - antialias)
                    {
                        alpha = 1f;
                    }
                    else if (absoluteDistance < lineWidth + antialias)
                    {
                        alpha = 1f - Mathf.Clamp01((absoluteDistance - (lineWidth - antialias)) / (antialias * 2f));
                    }
                    else
                    {
                        alpha = 0f;
                    }

                    pixels[y * size + x] = alpha <= 0f
                        ? Color.clear
                        : new Color(1f, 1f, 1f, alpha);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            // The 48 px slice borders span the 20.5 px padding and the 20 px corner arc, so the
            // arcs are never stretched.
            frameOutlineSprite = Sprite.Create(
                texture,
                new Rect(0, 0, size, size),
                Vector2.one * 0.5f,
                256f,
                0,
                SpriteMeshType.FullRect,
                new Vector4(48f, 48f, 48f, 48f));
            return frameOutlineSprite;
        }

        /// <summary>
        /// Builds a 256 px black gradient that darkens a 64 px band along every edge and leaves the
        /// middle clear, sliced so it can be laid inside a board of any size.
        /// </summary>
        public static Sprite CreateBoardInnerShadowSprite()
        {
            if (boardInnerShadowSprite != null && boardInnerShadowSprite.texture != null)
            {
                return boardInnerShadowSprite;
            }

            boardInnerShadowSprite = null;

            const int size = 256;
            // insetBand matches the 64 px slice borders below, so the shaded band keeps its width
            // when the sprite is stretched and only the clear middle grows.
            const int insetBand = 64;

            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[size * size];

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float distTop = (size - 1) - y;
                    float distBottom = y;
                    float distLeft = x;
                    float distRight = (size - 1) - x;

                    float distToEdge = Mathf.Min(distTop, Mathf.Min(distBottom, Mathf.Min(distLeft, distRight)));
                    // Pixels 64 px or more from every edge take the early exit as fully
                    // transparent.
                    if (distToEdge >= insetBand)
                    {
                        pixels[y * size + x] = Color.clear;
                        continue;
                    }

                    // Opacity eases from 0.42 at the edge to 0 at the band's inner edge. At 32 px
                    // in, the smoothstep of 0.5 is 0.5, which gives alpha 0.21.
                    float t = distToEdge / insetBand;
                    float eased = 1f - Mathf.SmoothStep(0f, 1f, t);
                    float alpha = eased * 0.42f;
                    pixels[y * size + x] = new Color(0f, 0f, 0f, alpha);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            // All four borders equal insetBand, so the shaded band never stretches.
            boardInnerShadowSprite = Sprite.Create(
                texture,
                new Rect(0, 0, size, size),
                Vector2.one * 0.5f,
                256f,
                0,
                SpriteMeshType.FullRect,
                new Vector4(64f, 64f, 64f, 64f));
            return boardInnerShadowSprite;
        }

        /// <summary>
        /// Returns the signed distance from point to a rounded rectangle centered on the origin:
        /// negative inside, zero on the edge, positive outside. halfExtents is the rectangle's full
        /// half-size, and radius rounds its corners within that size. Callers that pass halfSize
        /// minus radius therefore get an edge at that reduced distance from the center.
        /// </summary>
        static float SignedDistanceToRoundedRect(Vector2 point, Vector2 halfExtents, float radius)
        {
            // Folding the point into the first quadrant with Abs makes the shape symmetric, so
            // only one corner needs to be handled.
            Vector2 q = new Vector2(Mathf.Abs(point.x), Mathf.Abs(point.y)) - halfExtents + Vector2.one * radius;
            Vector2 qPositive = new Vector2(Mathf.Max(q.x, 0f), Mathf.Max(q.y, 0f));
            // Outside the straight sides the first term gives the distance to the corner arc, and
            // inside the second term gives the negative distance to the nearest side. For the
            // center of a box with half-size 10 and radius 2, q is (-8, -8) and the result is -8 -
            // 2 = -10.
            return qPositive.magnitude + Mathf.Min(Mathf.Max(q.x, q.y), 0f) - radius;
        }

        /// <summary>
        /// Builds a 256 px rounded stone tile in shades of gray. It is divided into eight cells
        /// around fixed seed points, and each cell is shaded as a lit dome. Dark grooves separate
        /// neighboring cells, and the whole tile darkens toward its border. The rounded edge sits
        /// 119 px from the center, with 8 px corners.
        /// </summary>
        public static Sprite CreateStoneSprite()
        {
            if (stoneSprite != null && stoneSprite.texture != null)
            {
                return stoneSprite;
            }

            stoneSprite = null;

            const int size = 256;
            const float cornerRadius = 8f;

            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[size * size];

            Vector2 center = new Vector2(size * 0.5f - 0.5f, size * 0.5f - 0.5f);
            Vector2 halfSize = new Vector2(size, size) * 0.5f - Vector2.one;

            // Star points in UV space with their base intensity.
            float[] starXs = { 0.18f, 0.62f,  0.88f, 0.62f, 0.18f, 0.44f, 0.10f, 0.82f };
            // The three arrays are indexed in parallel and the loop runs over starXs.Length, so
            // every array needs the same number of entries.
            float[] starYs = { 0.20f, 0.15f,  0.52f, 0.82f, 0.78f, 0.46f, 0.46f, 0.28f };
            float[] starIntensity = { 0.62f, 0.46f, 0.58f, 0.44f, 0.65f, 0.50f, 0.42f, 0.67f };

            // Directional light from the upper left.
            Vector3 lightL  = new Vector3(-0.55f, 0.72f, 0.42f).normalized;
            Vector3 broadHighlightDir = new Vector3( 0.6f,  -0.5f, 0.28f).normalized;
            // This is a Blinn-Phong half vector between the light and a viewer looking straight
            // down +z. Its dot product with a normal gives the tight specular highlight below.
            Vector3 halfVector = (lightL + Vector3.forward).normalized;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float distance = SignedDistanceToRoundedRect(new Vector2(x, y) - center, halfSize - Vector2.one * cornerRadius, cornerRadius);
                    float outerCoverage = Mathf.Clamp01(Mathf.InverseLerp(1.5f, -1.5f, distance));

                    if (outerCoverage <= 0f)
                    {
                        pixels[y * size + x] = Color.clear;
                        continue;
                    }

                    // Nearest and second nearest star point.
                    float minDist = float.MaxValue;
                    float secondMinDist = float.MaxValue;
                    int nearestIdx = 0;
                    // The loop searches all seed points for every opaque pixel. Adding seeds
                    // raises the cost of every pixel linearly.
                    for (int i = 0; i < starXs.Length; i++)
                    {
                        float px = x - starXs[i] * size;
                        float py = y - starYs[i] * size;
                        float d = Mathf.Sqrt(px * px + py * py);
                        // When a new nearest seed is found, the previous nearest becomes the
                        // second nearest. Without this shift, the second-nearest distance could be
                        // missed.
                        if (d < minDist) { secondMinDist = minDist; minDist = d; nearestIdx = i; }
                        else if (d < secondMinDist) { secondMinDist = d; }
                    }

                    // The gap is zero on the line exactly halfway between two seeds and grows with
                    // distance from that line. It drives the grooves between cells.
                    float gapCorridor = secondMinDist - minDist;

                    // Synthetic normal around the nearest star point.
                    float dx = Mathf.Clamp((x - starXs[nearestIdx] * size) / 52f, -1f, 1f);
                    // Offsets from the seed are scaled by 52 px and clamped, so each dome spans
                    // roughly 52 px in each direction before flattening out. For dx 0.5 and dy 0,
                    // nz is √(1 - 0.25 × 0.78) ≈ 0.90, and the normal is then normalized.
                    float dy = Mathf.Clamp((y - starYs[nearestIdx] * size) / 52f, -1f, 1f);
                    float nz = Mathf.Sqrt(Mathf.Max(0f, 1f - (dx * dx + dy * dy) * 0.78f));
                    float nLen = Mathf.Sqrt(dx * dx + dy * dy + nz * nz);
                    Vector3 n = new Vector3(dx / nLen, dy / nLen, nz / nLen);

                    // Raising the clamped diffuse term to the 1.5 power darkens faces that are
                    // turned partly away from the light.
                    float diffuse = Mathf.Max(0f, Vector3.Dot(n, lightL));
                    diffuse = Mathf.Pow(diffuse, 1.5f);

                    // The exponent 48 keeps the highlight small and sharp, and 0.80 caps its
                    // strength.
                    float specular = Mathf.Max(0f, Vector3.Dot(n, halfVector));
                    specular = Mathf.Pow(specular, 48f) * 0.80f;

                    // Broad highlight: wider specular lobe
                    float specBroad = Mathf.Max(0f, Vector3.Dot(n, broadHighlightDir));
                    // The 2.2 exponent and 0.30 weight make this a wide, faint highlight from a
                    // direction opposite the main light.
                    specBroad = Mathf.Pow(specBroad, 2.2f) * 0.30f;

                    // The rim darkening is 0 where the normal faces the viewer (n.z is 1) and
                    // reaches 0.45 where the dome flattens out at its clamped rim.
                    float rimShade = (1f - n.z) * (1f - n.z) * 0.45f;

                    // Two hashed noise terms vary per pixel. nearestIdx is part of each hash
                    // input, so neighboring cells get different grain.
                    float fold = StoneHash(x * 7 + y * 13 + nearestIdx * 97 + 1) * 0.050f;
                    float ripple = StoneHash(x * 37 + y * 19 + nearestIdx * 53 + 5) * 0.025f;

                    // fold averages about 0.025 and ripple about 0.0125, so subtracting 0.037
                    // keeps the noise centered near zero rather than brightening the stone
                    // overall.
                    float foldDip = fold + ripple - 0.037f;

                    float intensity = starIntensity[nearestIdx] + diffuse * 0.44f + specular + specBroad + foldDip - rimShade;

                    // Corridor between neighbouring star cells.
                    float corridorN = Mathf.Clamp01(gapCorridor / 5f);
                    float corridorPeak = 1f - Mathf.SmoothStep(0f, 1f, corridorN);
                    // The lip peaks at a 2.5 px gap, where sin(π / 2) × 0.36 = 0.36 is scaled by 1
                    // - 0.5 to add 0.18. This brightens the groove's shoulders.
                    float corridorLip = Mathf.Clamp01(Mathf.Sin(corridorN * Mathf.PI)) * 0.36f;
                    intensity += corridorLip * (1f - corridorPeak);
                    // On the halfway line, intensity is pulled 96 % of the way to 0.02, leaving a
                    // near-black seam.
                    intensity = Mathf.Lerp(intensity, 0.02f, corridorPeak * 0.96f);

                    // Beyond the groove, a darkening of up to 0.10 fades out between 5 and 11 px.
                    // At an 8 px gap it subtracts 0.05, and from 11 px on it subtracts nothing.
                    float reboundFrac = Mathf.Clamp01((gapCorridor - 5f) / 6f);
                    intensity -= (1f - reboundFrac) * 0.10f * (1f - corridorPeak);

                    float distToTop = (size - 1) - y;
                    float distToBot = y;
                    float distToLeft = x;
                    float distToRight = (size - 1) - x;
                    float distToEdge = Mathf.Min(distToTop, Mathf.Min(distToBot, Mathf.Min(distToLeft, distToRight)));

                    // Fade to black near the image edge.
                    const float edgeFadeStart = 16f;
                    // Edge distance is measured to the texture border, not to the rounded edge 8.5
                    // px inside it. The fade therefore reaches only about 7.5 px into the visible
                    // stone.
                    if (distToEdge < edgeFadeStart)
                    {
                        float fadeT = distToEdge / edgeFadeStart;
                        float s = Mathf.SmoothStep(0f, 1f, fadeT);
                        intensity = Mathf.Lerp(0.02f, intensity, s);
                    }

                    // Clamping first keeps the color ramp below within its two segments even when
                    // highlights push intensity past 1.
                    intensity = Mathf.Clamp01(intensity);

                    Color bg;
                    Color low = new Color(0.06f, 0.06f, 0.08f);
                    Color mid = new Color(0.36f, 0.37f, 0.39f);
                    Color high = new Color(0.78f, 0.78f, 0.80f);
                    // Three gray stops map intensity to color: 0 is near black, 0.45 is mid gray
                    // and 1 is light gray. At intensity 0.7 the upper segment is 45 % of the way
                    // from mid to high, which gives a red value of about 0.55.
                    if (intensity < 0.45f)
                    {
                        bg = Color.Lerp(low, mid, intensity / 0.45f);
                    }
                    else
                    {
                        bg = Color.Lerp(mid, high, (intensity - 0.45f) / 0.55f);
                    }

                    // Alpha comes only from the silhouette coverage, so the shading never makes
                    // the stone see-through.
                    pixels[y * size + x] = new Color(bg.r, bg.g, bg.b, outerCoverage);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            // 256 pixels per unit makes the stone one world unit across.
            stoneSprite = Sprite.Create(texture, new Rect(0, 0, size, size), Vector2.one * 0.5f, 256f);
            return stoneSprite;
        }

        static float PolylineDistMin(Vector2 p, Vector2[] pts)
        {
            float min = float.MaxValue;
            for (int i = 0; i < pts.Length - 1; i++) min = Mathf.Min(min, DistToSegment(p, pts[i], pts[i + 1]));
            return min;
        }

        /// <summary>
        /// Hashes an integer to a float from 0 up to 1 for the stone's noise, so equal inputs
        /// always give equal noise.
        /// </summary>
        static float StoneHash(int n)
        {
            // C# integer arithmetic is unchecked by default, so the shifts and products below wrap
            // on overflow instead of throwing, and the wrapping is part of the mixing.
            n ^= n << 13;
            n ^= (n * (n * n * 15731 + 789221) + 1376312589) & 0x7fffffff;
            // Masking the sign bit leaves a value from 0 to 2^31 - 1, and dividing by 2^31 scales
            // it into the unit range.
            return ((n & 0x7fffffff) / 2147483648f);
        }

        static float DistToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float tt = Mathf.Clamp01(Vector2.Dot(p - a, ab) / Vector2.Dot(ab, ab));
            return Vector2.Distance(p, a + tt * ab);
        }

        /// <summary>
        /// Builds a white rounded tile for tinting. Its edge lies 54 px from the center (92 minus
        /// the 38 px corner radius), so the shape is about 108 px across inside the 192 px texture,
        /// with 32 px of straight edge per side.
        /// </summary>
        public static Sprite CreateFlatTileSprite()
        {
            if (flatTileSprite != null && flatTileSprite.texture != null)
            {
                return flatTileSprite;
            }

            flatTileSprite = null;

            const int size = 192;
            const float cornerRadius = 38f;

            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[size * size];

            Vector2 center = new Vector2(size * 0.5f - 0.5f, size * 0.5f - 0.5f);
            // The dashed outline, raised tile and top highlight strip use the same size, padding
            // and radius, so their shapes line up exactly when layered at the same scale.
            Vector2 halfSize = new Vector2(size, size) * 0.5f - Vector2.one * 4f;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float distance = SignedDistanceToRoundedRect(
                        new Vector2(x, y) - center, halfSize - Vector2.one * cornerRadius, cornerRadius);
                    float coverage = Mathf.Clamp01(Mathf.InverseLerp(1.5f, -1.5f, distance));
                    pixels[y * size + x] = new Color(1f, 1f, 1f, coverage);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            // 192 pixels per unit makes the whole texture one world unit, and the visible tile
            // about 0.56 units across.
            flatTileSprite = Sprite.Create(texture, new Rect(0, 0, size, size),
                Vector2.one * 0.5f, 192f);
            return flatTileSprite;
        }

        /// <summary>
        /// Builds a white rounded slot shape from the same code as the flat tile but at 128 px. Its
        /// edge lies 38 px from the center (60 minus the 22 px radius), so the shape is about 76 px
        /// across with 32 px of straight edge per side.
        /// </summary>
        public static Sprite CreateFlatDarkSlotSprite()
        {
            if (flatDarkSlotSprite != null && flatDarkSlotSprite.texture != null)
            {
                return flatDarkSlotSprite;
            }

            flatDarkSlotSprite = null;

            const int size = 128;
            const float cornerRadius = 22f;

            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[size * size];

            Vector2 center = new Vector2(size * 0.5f - 0.5f, size * 0.5f - 0.5f);
            // The 4 px padding and the radius reduction together leave the slot's rim well inside
            // the texture, so bilinear filtering never reaches the texture border.
            Vector2 halfSize = new Vector2(size, size) * 0.5f - Vector2.one * 4f;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float distance = SignedDistanceToRoundedRect(
                        new Vector2(x, y) - center, halfSize - Vector2.one * cornerRadius, cornerRadius);
                    float coverage = Mathf.Clamp01(Mathf.InverseLerp(1.5f, -1.5f, distance));
                    pixels[y * size + x] = new Color(1f, 1f, 1f, coverage);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            flatDarkSlotSprite = Sprite.Create(texture, new Rect(0, 0, size, size),
                Vector2.one * 0.5f, 128f);
            return flatDarkSlotSprite;
        }

        /// <summary>
        /// Builds a white dashed outline that traces the flat tile's edge, with 16 dashes spaced
        /// evenly by angle around the center.
        /// </summary>
        public static Sprite CreateDashedOutlineSprite()
        {
            if (dashedOutlineSprite != null && dashedOutlineSprite.texture != null)
            {
                return dashedOutlineSprite;
            }

            dashedOutlineSprite = null;

            const int size = 192;
            const float cornerRadius = 38f;
            // Sixteen dash periods share the full circle, so each covers 22.5 degrees. dashDuty
            // 0.6 leaves the last 60 % of each period drawn and the first 40 % blank.
            const float dashFrequency = 16f;
            const float dashDuty = 0.6f;

            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[size * size];

            Vector2 center = new Vector2(size * 0.5f - 0.5f, size * 0.5f - 0.5f);
            Vector2 halfSize = new Vector2(size, size) * 0.5f - Vector2.one * 4f;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    Vector2 toCenter = new Vector2(x, y) - center;
                    float distance = SignedDistanceToRoundedRect(toCenter, halfSize - Vector2.one * cornerRadius, cornerRadius);
                    float aa = 1.8f;
                    float absDist = Mathf.Abs(distance);

                    float alpha;
                    // The outline is solid within 1.4 px of the edge on either side and fades
                    // linearly to 0 at 3.8 px.
                    if (absDist < aa - 0.4f) alpha = 1f;
                    else if (absDist < aa + 2.0f) alpha = 1f - Mathf.Clamp01((absDist - (aa - 0.4f)) / 2.4f);
                    else alpha = 0f;

                    if (alpha > 0f)
                    {
                        // Adding π shifts atan2's range to 0 through 2π, so the modulo below never
                        // sees negative values.
                        float angle = Mathf.Atan2(toCenter.y, toCenter.x) + Mathf.PI;
                        // Dashes are cut by angle, not by distance along the edge. On the straight
                        // sides a dash's length in pixels therefore changes with its distance from
                        // the center.
                        float t = ((angle / (Mathf.PI * 2f)) * dashFrequency) % 1f;
                        // A pixel directly right of the center has angle π, so t is (0.5 × 16) mod
                        // 1 = 0 and it falls at the start of a gap.
                        if (t < (1f - dashDuty)) alpha = 0f;
                    }

                    pixels[y * size + x] = new Color(1f, 1f, 1f, alpha);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            dashedOutlineSprite = Sprite.Create(texture, new Rect(0, 0, size, size),
                Vector2.one * 0.5f, 192f);
            return dashedOutlineSprite;
        }

        /// <summary>
        /// Builds a white antialiased disc that fills most of a 64 px texture and is one world unit
        /// across.
        /// </summary>
        public static Sprite CreateFilledCircleSprite()
        {
            if (filledCircleSprite != null && filledCircleSprite.texture != null)
            {
                return filledCircleSprite;
            }

            filledCircleSprite = null;

            const int size = 64;
            // With the center at 31.5, a radius of 30.5 leaves about one pixel of clear margin
            // before the texture border.
            const float radius = 30.5f;

            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[size * size];
            Vector2 center = Vector2.one * (size * 0.5f - 0.5f);

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float distance = Vector2.Distance(new Vector2(x, y), center);
                    // This gives a one-pixel antialias ramp just inside the edge. A pixel 30 px
                    // from the center gets 0.5, and anything at 29.5 px or nearer is opaque.
                    float alpha = Mathf.Clamp01(radius - distance);
                    pixels[y * size + x] = new Color(1f, 1f, 1f, alpha);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            filledCircleSprite = Sprite.Create(texture, new Rect(0, 0, size, size),
                Vector2.one * 0.5f, 64f);
            return filledCircleSprite;
        }

        /// <summary>
        /// Builds a solid dark triangle in a 44 by 84 px texture. Its tip is at the bottom-center
        /// pivot and it widens toward the top, so placing the sprite puts the tip exactly on the
        /// target point.
        /// </summary>
        public static Sprite CreateTrianglePointerSprite()
        {
            if (trianglePointerSprite != null && trianglePointerSprite.texture != null)
            {
                return trianglePointerSprite;
            }

            trianglePointerSprite = null;

            const int width = 44;
            const int height = 84;

            Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[width * height];
            Color pointerColor = new Color32(42, 49, 66, 255);

            // The half-width reaches 20.5 px at the top row, which leaves a margin of about 1.5 px
            // to each side of the 44 px texture.
            float maxHalfWidth = (width - 3) * 0.5f;
            float centerX = width * 0.5f;

            for (int y = 0; y < height; y++)
            {
                // Row 0 is the bottom of the texture, so the width grows linearly from zero at the
                // tip (bottom) to full at the top.
                float t = y / (float)(height - 1);
                float chevronHalfWidth = maxHalfWidth * t;

                for (int x = 0; x < width; x++)
                {
                    // Columns are measured at their pixel centers against the texture's exact
                    // center line at 22.
                    float px = x + 0.5f;
                    float stemDist = Mathf.Abs(px - centerX);

                    float inChevron = chevronHalfWidth - stemDist;
                    // Pixels a full pixel or more outside the slanted sides are cleared without
                    // further work.
                    if (inChevron <= -1f)
                    {
                        pixels[y * width + x] = Color.clear;
                        continue;
                    }

                    // Adding 0.5 spreads the antialias over about one pixel. On the top row,
                    // column 1 lies exactly on the side (inChevron 0) and gets alpha 0.5.
                    float edgeAlpha = Mathf.Clamp01(inChevron + 0.5f);
                    Color c = pointerColor;
                    c.a = edgeAlpha;
                    pixels[y * width + x] = c;
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            // The pivot at (0.5, 0) is the tip. At 100 pixels per unit the pointer is 0.44 by 0.84
            // world units. The triangle keeps its fixed dark color instead of white, so tinting
            // can only darken it further.
            trianglePointerSprite = Sprite.Create(texture, new Rect(0, 0, width, height),
                new Vector2(0.5f, 0f), 100f, 0, SpriteMeshType.FullRect);
            return trianglePointerSprite;
        }

        /// <summary>
        /// Builds a white antialiased ring of radius 28 px centered in a 64 px texture, one world
        /// unit across.
        /// </summary>
        public static Sprite CreateRingOutlineSprite()
        {
            if (ringOutlineSprite != null && ringOutlineSprite.texture != null)
            {
                return ringOutlineSprite;
            }

            ringOutlineSprite = null;

            const int size = 64;
            const float radius = 28f;
            const float aa = 1.2f;

            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[size * size];
            Vector2 center = Vector2.one * (size * 0.5f - 0.5f);

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Distance is measured from the circle of radius 28, not from the center, so
                    // the ring's thickness is the same all the way round.
                    float distance = Mathf.Abs(Vector2.Distance(new Vector2(x, y), center) - radius);
                    float alpha;
                    // The ring is solid within 1.2 px of the circle and fades to 0 at 3.6 px. A
                    // pixel 2.4 px away gets 1 - 1.2 / 2.4 = 0.5.
                    if (distance < aa) alpha = 1f;
                    else if (distance < aa * 3f) alpha = 1f - Mathf.Clamp01((distance - aa) / (aa * 2f));
                    else alpha = 0f;
                    pixels[y * size + x] = new Color(1f, 1f, 1f, alpha);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            ringOutlineSprite = Sprite.Create(texture, new Rect(0, 0, size, size),
                Vector2.one * 0.5f, 64f);
            return ringOutlineSprite;
        }

        /// <summary>
        /// Builds a half-ring gauge in a 512 by 320 px texture. Its color runs from cold blue at
        /// the left end through yellow at the top to warm red at the right end.
        /// </summary>
        public static Sprite CreateHeatGaugeSprite()
        {
            if (heatGaugeSprite != null && heatGaugeSprite.texture != null)
            {
                return heatGaugeSprite;
            }

            heatGaugeSprite = null;

            Color coldColor = new Color(0.30f, 0.62f, 0.96f, 1f);
            Color neutralColor = new Color(0.98f, 0.82f, 0.30f, 1f);
            Color warmColor = new Color(0.94f, 0.32f, 0.30f, 1f);

            const int width = 512;
            const int height = 320;

            Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[width * height];

            // The arc's center sits 20 px up from the bottom row (320 × 0.0625), which is the same
            // fraction used for the sprite's pivot, so the pivot lies on the arc center.
            Vector2 center = new Vector2(width * 0.5f - 0.5f, height * 0.0625f);
            // The radius is the smaller of 232 (the half-width minus 24) and 280 (the height minus
            // 40), so it is 232. With the 22 px half-band, the arc spans 210 to 254 px from the
            // center.
            float radius = Mathf.Min(width * 0.5f - 24f, height - 40f);

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Vector2 offset = new Vector2(x, y) - center;
                    // Everything below the arc center is cleared, which leaves only the upper half
                    // of the ring.
                    if (offset.y < 0f)
                    {
                        pixels[y * width + x] = Color.clear;
                        continue;
                    }

                    // This is the distance from the ring's center line, which is later compared
                    // with the band's half-width.
                    float distance = Mathf.Abs(offset.magnitude - radius);
                    const float halfBand = 22f;
                    const float feather = 1.5f;
                    float edgeAlpha;
                    // The band is solid up to 20.5 px from its center line and fades to 0 at 23.5
                    // px.
                    if (distance < halfBand - feather)
                    {
                        edgeAlpha = 1f;
                    }
                    else if (distance < halfBand + feather)
                    {
                        edgeAlpha = 1f - Mathf.Clamp01((distance - (halfBand - feather)) / (feather * 2f));
                    }
                    else
                    {
                        edgeAlpha = 0f;
                    }

                    if (edgeAlpha <= 0f)
                    {
                        pixels[y * width + x] = Color.clear;
                        continue;
                    }

                    // For the upper half atan2 runs from 0 on the right through π / 2 at the top
                    // to π on the left.
                    float angleAboveHorizontal = Mathf.Atan2(offset.y, offset.x);
                    // t is 1 on the right, 0.5 at the top and 0 on the left, so cold colors end up
                    // on the left and warm ones on the right.
                    float t = 1f - (angleAboveHorizontal / Mathf.PI);
                    t = Mathf.Clamp01(t);

                    // The gradient is split at t 0.5 so the neutral color falls exactly at the top
                    // of the arc.
                    Color fill = t < 0.5f
                        ? Color.Lerp(coldColor, neutralColor, t / 0.5f)
                        : Color.Lerp(neutralColor, warmColor, (t - 0.5f) / 0.5f);
                    pixels[y * width + x] = new Color(fill.r, fill.g, fill.b, edgeAlpha);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            // At 100 pixels per unit the gauge is 5.12 by 3.2 world units. It rotates and scales
            // around the arc center.
            heatGaugeSprite = Sprite.Create(texture, new Rect(0, 0, width, height),
                new Vector2(0.5f, 0.0625f), 100f);
            return heatGaugeSprite;
        }

        /// <summary>
        /// Builds a rounded horizontal bar in a 512 by 56 px texture, colored by a five-stop
        /// gradient from left to right.
        /// </summary>
        public static Sprite CreateHeatGradientBarSprite()
        {
            if (heatGradientBarSprite != null && heatGradientBarSprite.texture != null)
            {
                return heatGradientBarSprite;
            }

            heatGradientBarSprite = null;

            Color[] colors = new Color[]
            {
                new Color(0.36f, 0.62f, 0.94f, 1f),
                new Color(0.40f, 0.80f, 0.72f, 1f),
                new Color(0.98f, 0.78f, 0.20f, 1f),
                new Color(0.98f, 0.56f, 0.20f, 1f),
                new Color(0.93f, 0.30f, 0.27f, 1f),
            };

            const int width = 512;
            const int height = 56;

            Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[width * height];

            Vector2 center = new Vector2(width * 0.5f - 0.5f, (height - 1) * 0.5f);
            Vector2 halfSize = new Vector2(width * 0.5f - 2f, height * 0.5f - 2f);
            float cornerRadius = 22f;

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    float distance = SignedDistanceToRoundedRect(
                        new Vector2(x, y) - center, halfSize - Vector2.one * cornerRadius, cornerRadius);
                    float edgeAlpha = Mathf.Clamp01(Mathf.InverseLerp(1.5f, -1.5f, distance));

                    if (edgeAlpha <= 0f)
                    {
                        pixels[y * width + x] = Color.clear;
                        continue;
                    }

                    // The stops are spread evenly across the columns: tx runs from 0 at column 0
                    // to 4 at column 511. Column 300 gives tx ≈ 2.35 and blends the third and
                    // fourth stops at 0.35.
                    float tx = x / (float)(width - 1) * (colors.Length - 1);
                    // Clamping the index to 3 means the last column (tx exactly 4) uses segment 3
                    // with localT 1, so it gets the last stop and never reads past the array.
                    int idx = Mathf.Clamp(Mathf.FloorToInt(tx), 0, colors.Length - 2);
                    float localT = tx - idx;
                    Color fill = Color.Lerp(colors[idx], colors[idx + 1], localT);
                    pixels[y * width + x] = new Color(fill.r, fill.g, fill.b, edgeAlpha);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            heatGradientBarSprite = Sprite.Create(texture, new Rect(0, 0, width, height),
                Vector2.one * 0.5f, 100f);
            return heatGradientBarSprite;
        }

        /// <summary>
        /// Draws a 192 px diagram: a large accent square in the center, four smaller squares above,
        /// below, left and right of it, and faint connecting bars between them. The squares are
        /// composited first and the bars are blended over them.
        /// </summary>
        public static Sprite CreateRuleDiagramSprite()
        {
            if (ruleDiagramSprite != null && ruleDiagramSprite.texture != null)
            {
                return ruleDiagramSprite;
            }

            ruleDiagramSprite = null;

            const int size = 192;

            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[size * size];

            Color clickAccent = new Color(0.98f, 0.78f, 0.20f, 1f);
            Color adjacentAccent = new Color(0.48f, 0.80f, 0.36f, 1f);
            Color faintLine = new Color(0.32f, 0.38f, 0.44f, 0.55f);

            // The texture's y axis points up, so the square at y 168 is the top one and the square
            // at y 24 is the bottom one. Each small square is 72 px from the center.
            DrawRoundedRect(pixels, size, size, new Vector2(96f, 96f), new Vector2(28f, 28f), 8f, clickAccent, 1.2f);
            DrawRoundedRect(pixels, size, size, new Vector2(96f, 168f), new Vector2(18f, 18f), 6f, adjacentAccent, 1.2f);
            DrawRoundedRect(pixels, size, size, new Vector2(96f, 24f), new Vector2(18f, 18f), 6f, adjacentAccent, 1.2f);
            DrawRoundedRect(pixels, size, size, new Vector2(24f, 96f), new Vector2(18f, 18f), 6f, adjacentAccent, 1.2f);
            DrawRoundedRect(pixels, size, size, new Vector2(168f, 96f), new Vector2(18f, 18f), 6f, adjacentAccent, 1.2f);

            const float lineHalfThickness = 1.6f;
            // Each bar is 3.2 px thick in half-size terms and 36 px long, centered midway between
            // the middle square and one of the outer squares.
            DrawRect(pixels, size, size, new Vector2(96f, 130f), new Vector2(lineHalfThickness, 18f), faintLine);
            DrawRect(pixels, size, size, new Vector2(96f, 62f), new Vector2(lineHalfThickness, 18f), faintLine);
            DrawRect(pixels, size, size, new Vector2(62f, 96f), new Vector2(18f, lineHalfThickness), faintLine);
            DrawRect(pixels, size, size, new Vector2(130f, 96f), new Vector2(18f, lineHalfThickness), faintLine);

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            ruleDiagramSprite = Sprite.Create(texture, new Rect(0, 0, size, size),
                Vector2.one * 0.5f, 192f);
            return ruleDiagramSprite;
        }

        /// <summary>
        /// Blends an antialiased rounded rectangle into a pixel buffer. As with the callers
        /// elsewhere, the edge lies at halfSize minus radius from the center, so the center square
        /// in the diagram, with half-size 28 and radius 8, has its edge 20 px out. Only the
        /// bounding box, widened by aa and clamped to the buffer, is visited.
        /// </summary>
        static void DrawRoundedRect(Color[] pixels, int width, int height, Vector2 center, Vector2 halfSize, float radius, Color color, float aa)
        {
            // Clamping the box to the buffer means shapes that extend past the canvas are clipped,
            // and no index falls outside the array.
            int minX = Mathf.Max(0, Mathf.FloorToInt(center.x - halfSize.x - aa));
            int maxX = Mathf.Min(width - 1, Mathf.CeilToInt(center.x + halfSize.x + aa));
            int minY = Mathf.Max(0, Mathf.FloorToInt(center.y - halfSize.y - aa));
            int maxY = Mathf.Min(height - 1, Mathf.CeilToInt(center.y + halfSize.y + aa));

            for (int y = minY; y <= maxY; y++)
            {
                for (int x = minX; x <= maxX; x++)
                {
                    float distance = SignedDistanceToRoundedRect(new Vector2(x, y) - center, halfSize - Vector2.one * radius, radius);
                    // Coverage is 1 at aa pixels inside the edge, 0.5 on it and 0 at aa pixels
                    // outside.
                    float coverage = Mathf.Clamp01(Mathf.InverseLerp(aa, -aa, distance));
                    if (coverage <= 0f) continue;

                    int i = y * width + x;
                    Color existing = pixels[i];
                    // Color.Lerp moves every channel, alpha included, toward the new color by the
                    // coverage. Over a transparent pixel at coverage 0.5, the RGB comes out at
                    // half the shape's color.
                    Color blended = Color.Lerp(existing, color, coverage);
                    // Alpha is then replaced by the larger of the old alpha and the shape's
                    // coverage-weighted alpha, so drawing a shape never makes an already opaque
                    // pixel more transparent.
                    blended.a = Mathf.Max(existing.a, color.a * coverage);
                    pixels[i] = blended;
                }
            }
        }

        /// <summary>
        /// Builds a gray rounded tile with the flat tile's silhouette. Its face is white, and a
        /// band at its bottom is darker, so that after tinting it reads as a raised tile with a
        /// visible front lip.
        /// </summary>
        public static Sprite CreateRaisedFlatTileSprite()
        {
            if (raisedFlatTileSprite != null && raisedFlatTileSprite.texture != null)
            {
                return raisedFlatTileSprite;
            }

            raisedFlatTileSprite = null;

            const int size = 192;
            const float cornerRadius = 38f;
            const float lipHeight = 46f;
            const float lipTransition = 10f;
            const float bottomEdgeTransition = 8f;

            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[size * size];

            Vector2 center = new Vector2(size * 0.5f - 0.5f, size * 0.5f - 0.5f);
            // The silhouette's edge lies 54 px from the center, so the lowest visible rows start
            // near y 42. Rows 42 to 46 form the dark lip below the transition.
            Vector2 halfSize = new Vector2(size, size) * 0.5f - Vector2.one * 4f;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float distance = SignedDistanceToRoundedRect(
                        new Vector2(x, y) - center, halfSize - Vector2.one * cornerRadius, cornerRadius);
                    float coverage = Mathf.Clamp01(Mathf.InverseLerp(1.5f, -1.5f, distance));

                    if (coverage <= 0f)
                    {
                        pixels[y * size + x] = Color.clear;
                        continue;
                    }

                    // Shading depends only on the row, so every column of the tile gets the same
                    // vertical profile.
                    float heightFromBottom = y;
                    float intensity;

                    // Rows above 56 are the full-brightness face, and rows from 47 to 56 blend
                    // into it.
                    if (heightFromBottom > lipHeight + lipTransition)
                    {
                        intensity = 1f;
                    }
                    else if (heightFromBottom > lipHeight)
                    {
                        // In the transition, row 51 gives t 0.5, a smoothstep of 0.5 and intensity
                        // 0.775.
                        float t = (heightFromBottom - lipHeight) / lipTransition;
                        intensity = Mathf.Lerp(0.55f, 1f, Mathf.SmoothStep(0f, 1f, t));
                    }
                    else if (heightFromBottom < bottomEdgeTransition)
                    {
                        float t = heightFromBottom / bottomEdgeTransition;
                        intensity = Mathf.Lerp(0.70f, 0.55f, Mathf.SmoothStep(0f, 1f, t));
                    }
                    else
                    {
                        intensity = 0.55f;
                    }

                    pixels[y * size + x] = new Color(intensity, intensity, intensity, coverage);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            raisedFlatTileSprite = Sprite.Create(texture, new Rect(0, 0, size, size),
                Vector2.one * 0.5f, 192f);
            return raisedFlatTileSprite;
        }

        /// <summary>
        /// Builds a 4 px all-white square. It is one world unit across and can be tinted or
        /// stretched into any solid rectangle.
        /// </summary>
        public static Sprite CreateSolidSquareSprite()
        {
            if (solidSquareSprite != null && solidSquareSprite.texture != null)
            {
                return solidSquareSprite;
            }

            solidSquareSprite = null;
            Texture2D texture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[16];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.white;
            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Clamp;
            // 4 pixels per unit makes the four-pixel texture exactly one world unit.
            solidSquareSprite = Sprite.Create(texture, new Rect(0, 0, 4, 4), Vector2.one * 0.5f, 4f);
            return solidSquareSprite;
        }

        /// <summary>
        /// Builds a narrow 4 by 128 px vertical cream gradient, meant to be stretched across a
        /// background. It is lighter at the top and slightly darker at the bottom.
        /// </summary>
        public static Sprite CreateCreamGradientSprite()
        {
            if (creamGradientSprite != null && creamGradientSprite.texture != null)
            {
                return creamGradientSprite;
            }

            creamGradientSprite = null;
            Color topCream = new Color32(244, 236, 221, 255);
            Color bottomCream = new Color32(239, 230, 210, 255);

            const int width = 4;
            const int height = 128;
            Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                // Row 0 is the bottom, so t is 1 there and gives the bottom color, while row 127
                // gives t 0 and the top color.
                float t = 1f - (y / (float)(height - 1));
                Color c = Color.Lerp(topCream, bottomCream, t);
                for (int x = 0; x < width; x++)
                {
                    pixels[y * width + x] = c;
                }
            }
            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;
            // At 32 pixels per unit the sprite is 0.125 by 4 world units. Because every row is
            // uniform, stretching it sideways costs no detail.
            creamGradientSprite = Sprite.Create(texture, new Rect(0, 0, width, height), Vector2.one * 0.5f, 32f);
            return creamGradientSprite;
        }

        /// <summary>
        /// Builds a 64 by 32 px black shadow whose alpha rises from nothing at the bottom to 0.35
        /// at the top, for laying along the top inside edge of a panel.
        /// </summary>
        public static Sprite CreateInnerTopShadowSprite()
        {
            if (innerTopShadowSprite != null && innerTopShadowSprite.texture != null)
            {
                return innerTopShadowSprite;
            }

            innerTopShadowSprite = null;
            const int width = 64;
            const int height = 32;
            Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[width * height];

            for (int y = 0; y < height; y++)
            {
                // Each row's alpha is computed once and shared by all its columns.
                float t = y / (float)(height - 1);
                // The smoothstep eases in at both ends. Row 16 gives t ≈ 0.52, which becomes about
                // 0.52 and then alpha about 0.18.
                float alpha = Mathf.SmoothStep(0f, 1f, t) * 0.35f;
                for (int x = 0; x < width; x++)
                {
                    pixels[y * width + x] = new Color(0f, 0f, 0f, alpha);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;
            // The border Vector4 is left, bottom, right, top, so 8 px at each side stay fixed
            // while the sprite is sliced. The shadow can then be stretched vertically and
            // horizontally without distorting its side columns.
            innerTopShadowSprite = Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(8f, 0f, 8f, 0f));
            return innerTopShadowSprite;
        }

        /// <summary>
        /// Builds a soft black shadow shaped like the flat tile and moved slightly down, to sit
        /// beneath it at the same one world unit scale.
        /// </summary>
        public static Sprite CreateSoftDropShadowSprite()
        {
            if (softDropShadowSprite != null && softDropShadowSprite.texture != null)
            {
                return softDropShadowSprite;
            }

            softDropShadowSprite = null;
            const int size = 192;
            const float cornerRadius = 38f;
            const float falloff = 14f;

            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[size * size];

            Vector2 center = new Vector2(size * 0.5f - 0.5f, size * 0.5f - 0.5f);
            // The solid core's half-extents are 40 by 36 after the radius is subtracted. With the
            // 14 px falloff, the shadow fades to zero 54 px out horizontally (matching the tile's
            // edge) and 50 px out vertically.
            Vector2 halfSize = new Vector2(78f, 74f);

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Subtracting (0, -3) adds 3 to y before the distance is measured. The
                    // shadow's center therefore lands 3 px lower than the texture's center, since
                    // rows count upward.
                    float distance = SignedDistanceToRoundedRect(new Vector2(x, y) - center - new Vector2(0f, -3f), halfSize - Vector2.one * cornerRadius, cornerRadius);
                    float alpha;
                    if (distance < 0f)
                    {
                        alpha = 1f;
                    }
                    else if (distance < falloff)
                    {
                        // Outside the core, opacity eases out over 14 px: at 7 px it is 0.5.
                        alpha = 1f - Mathf.SmoothStep(0f, 1f, distance / falloff);
                    }
                    else
                    {
                        alpha = 0f;
                    }
                    pixels[y * size + x] = new Color(0f, 0f, 0f, alpha);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;
            // Passing size as pixels per unit keeps the shadow at one world unit, the same scale
            // as the 192 px tile sprites.
            softDropShadowSprite = Sprite.Create(texture, new Rect(0, 0, size, size), Vector2.one * 0.5f, size);
            return softDropShadowSprite;
        }

        /// <summary>
        /// Builds a thin white line along the flat tile's edge that is strongest near the top and
        /// fades to nothing at the tile's vertical middle, giving the upper rim a highlight.
        /// </summary>
        public static Sprite CreateTopHighlightStripSprite()
        {
            if (topHighlightStripSprite != null && topHighlightStripSprite.texture != null)
            {
                return topHighlightStripSprite;
            }

            topHighlightStripSprite = null;

            const int size = 192;
            const float cornerRadius = 38f;
            const float band = 1.8f;
            const float aa = 1.2f;

            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[size * size];

            Vector2 center = new Vector2(size * 0.5f - 0.5f, size * 0.5f - 0.5f);
            Vector2 halfSize = new Vector2(size, size) * 0.5f - Vector2.one * 4f;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    Vector2 toCenter = new Vector2(x, y) - center;
                    float distance = SignedDistanceToRoundedRect(toCenter, halfSize - Vector2.one * cornerRadius, cornerRadius);
                    float absDist = Mathf.Abs(distance);

                    // Pixels more than 3 px from the edge are cleared early.
                    if (absDist > band + aa)
                    {
                        pixels[y * size + x] = Color.clear;
                        continue;
                    }

                    float bandAlpha;
                    // The line is solid within 0.6 px of the edge and fades linearly to 0 at 3 px.
                    if (absDist < band - aa)
                    {
                        bandAlpha = 1f;
                    }
                    else
                    {
                        bandAlpha = 1f - Mathf.Clamp01((absDist - (band - aa)) / (aa * 2f));
                    }

                    // The fade uses the unreduced half-height of 92, so full strength would need
                    // 73.6 px above the center. The tile's top edge is only 54 px up, so even
                    // there the line peaks at about 0.73. Everything at or below the center row
                    // gets 0.
                    float yFade = Mathf.Clamp01(toCenter.y / (halfSize.y * 0.8f));
                    bandAlpha *= yFade;

                    pixels[y * size + x] = new Color(1f, 1f, 1f, bandAlpha);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            topHighlightStripSprite = Sprite.Create(texture, new Rect(0, 0, size, size),
                Vector2.one * 0.5f, 192f);
            return topHighlightStripSprite;
        }

        /// <summary>
        /// Fills an axis-aligned box in a pixel buffer with no antialiasing. The Floor and Ceil
        /// bounds round outward, so a bar with half-width 1.6 centered on 96 covers columns 94 to
        /// 98, which is five pixels.
        /// </summary>
        static void DrawRect(Color[] pixels, int width, int height, Vector2 center, Vector2 halfSize, Color color)
        {
            // The bounds are clamped to the buffer, so a box partly off the canvas is clipped and
            // no index falls outside the array.
            int minX = Mathf.Max(0, Mathf.FloorToInt(center.x - halfSize.x));
            int maxX = Mathf.Min(width - 1, Mathf.CeilToInt(center.x + halfSize.x));
            int minY = Mathf.Max(0, Mathf.FloorToInt(center.y - halfSize.y));
            int maxY = Mathf.Min(height - 1, Mathf.CeilToInt(center.y + halfSize.y));

            for (int y = minY; y <= maxY; y++)
            {
                for (int x = minX; x <= maxX; x++)
                {
                    int i = y * width + x;
                    Color existing = pixels[i];
                    // The blend factor is the color's own alpha, applied to every channel. Over a
                    // transparent pixel the faint line's RGB comes out scaled by 0.55, and over an
                    // opaque square it moves 55 % toward the line color.
                    Color blended = Color.Lerp(existing, color, color.a);
                    // Taking the larger alpha keeps the squares beneath a bar fully opaque where
                    // the bar crosses them.
                    blended.a = Mathf.Max(existing.a, color.a);
                    pixels[i] = blended;
                }
            }
        }
    }
}
