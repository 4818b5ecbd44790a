/*
 * Builds two 256×256 white sprites in code, an upward arrow and a rounded-square outline, by
 * filling a Color array pixel by pixel and uploading it to a Texture2D. Each sprite is built on
 * first request and cached in a static field, and callers share that instance while its texture
 * exists. ClearCache runs at the SubsystemRegistration stage of startup, destroys the cached
 * textures and empties both fields, so the next request rebuilds them. Because the pixels are
 * white, callers can color the sprites with a tint.
 */
using UnityEngine;

namespace LordaTix.Core
{
    public static class ArrowSpriteFactory
    {
        private static Sprite arrowSprite;
        private static Sprite ringSprite;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ClearCache()
        {
            if (arrowSprite != null)
            {
                Object.Destroy(arrowSprite.texture);
                arrowSprite = null;
            }
            if (ringSprite != null)
            {
                Object.Destroy(ringSprite.texture);
                ringSprite = null;
            }
        }

        public static Sprite CreateArrow()
        {
            // Unity's overloaded null check treats a destroyed texture as null, so the sprite is
            // rebuilt if its texture was destroyed elsewhere.
            if (arrowSprite != null && arrowSprite.texture != null) return arrowSprite;

            var tex = new Texture2D(256, 256, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;

            var pixels = new Color[256 * 256];
            float cx = 128f;
            // The shaft covers y 30.72 to 140.8 with half-width 20.48. The head is a triangle
            // centred on x 128 that narrows from half-width 56.32 at y 140.8 to a point at y
            // 235.52.
            float headBottom = 140.8f;
            float headTop = 235.52f;
            float headBaseHalf = 56.32f;
            float shaftTop = 30.72f;
            float shaftHalf = 20.48f;

            for (int y = 0; y < 256; y++)
            {
                for (int x = 0; x < 256; x++)
                {
                    float dx = x - cx;
                    bool inShaft = y <= headBottom && y >= shaftTop && Mathf.Abs(dx) <= shaftHalf;

                    bool inHead = false;
                    if (y >= headBottom && y <= headTop)
                    {
                        // Worked case: at y 188.16, t = 47.36 / 94.72 = 0.5, so halfWidth = 28.16.
                        float t = (y - headBottom) / (headTop - headBottom); // 0 at bottom, 1 at tip
                        float halfWidth = Mathf.Lerp(headBaseHalf, 0f, t);
                        inHead = Mathf.Abs(dx) <= halfWidth;
                    }

                    // The array is row-major with row 0 at the bottom, as SetPixels expects, so
                    // the tip points up the texture; pixels outside the shape are fully
                    // transparent.
                    pixels[y * 256 + x] = (inShaft || inHead) ? Color.white : new Color(0, 0, 0, 0);
                }
            }

            tex.SetPixels(pixels);
            tex.Apply();

            arrowSprite = Sprite.Create(tex, new Rect(0, 0, 256, 256), new Vector2(0.5f, 0.5f), 256f);
            return arrowSprite;
        }

        public static Sprite CreateRingHighlight()
        {
            if (ringSprite != null && ringSprite.texture != null) return ringSprite;

            var tex = new Texture2D(256, 256, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;

            var pixels = new Color[256 * 256];
            for (int y = 0; y < 256; y++)
            {
                for (int x = 0; x < 256; x++)
                {
                    float outside = RoundedRectDistance(x, y, 256, 256, 36f);
                    if (outside > 0.5f)
                    {
                        pixels[y * 256 + x] = new Color(0, 0, 0, 0);
                        continue;
                    }

                    // Alpha peaks at the border and fades to 0 about 4 pixels inward; SmoothStep
                    // clamps, so the deep interior gets alpha 0. At x 0, y 128 the distance is
                    // 0.5, giving t 0.875; the centre gives -127.5.
                    float alpha = Mathf.SmoothStep(0f, 1f, 1f - Mathf.Abs(outside) / 4f);
                    pixels[y * 256 + x] = new Color(1f, 1f, 1f, alpha);
                }
            }

            tex.SetPixels(pixels);
            tex.Apply();

            ringSprite = Sprite.Create(tex, new Rect(0, 0, 256, 256), new Vector2(0.5f, 0.5f), 256f);
            return ringSprite;
        }

        /// <summary>
        /// Signed distance to a rounded box: negative inside, positive outside. dx and dy measure
        /// how far the point lies beyond a box shrunk by radius. Outside that box the Euclidean
        /// corner gap is used, inside it the larger negative axis gap, and subtracting radius
        /// restores the rounded edge. The half-extents are 127.5 for a 256 texture.
        /// </summary>
        private static float RoundedRectDistance(int px, int py, int width, int height, float radius)
        {
            float cx = width * 0.5f;
            float cy = height * 0.5f;

            float halfW = width * 0.5f - 0.5f;
            float halfH = height * 0.5f - 0.5f;

            float dx = Mathf.Abs(px - cx) - (halfW - radius);
            float dy = Mathf.Abs(py - cy) - (halfH - radius);

            float outsideX = Mathf.Max(dx, 0f);
            float outsideY = Mathf.Max(dy, 0f);

            float outsideDist = Mathf.Sqrt(outsideX * outsideX + outsideY * outsideY);
            float insideDist = Mathf.Min(Mathf.Max(dx, dy), 0f);

            return outsideDist + insideDist - radius;
        }
    }
}
