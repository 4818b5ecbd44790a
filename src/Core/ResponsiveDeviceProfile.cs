using System;
using UnityEngine;

namespace LordaTix.Core
{
    /// <summary>
    ///     Immutable, platform-only device classification.  It intentionally has no MonoBehaviour
    ///     lifecycle: callers sample the live display and pass explicit values, making every
    ///     threshold deterministic under test and free of menu-versus-gameplay state.
    /// </summary>
    public readonly struct ResponsiveDeviceProfile : IEquatable<ResponsiveDeviceProfile>
    {
        private const float TabletSmallestWidthDp = 600f;
        private const float TabletSafePortraitAspect = 0.60f;

        public int ScreenWidth { get; }
        public int ScreenHeight { get; }
        public Rect SafeAreaPixels { get; }
        public float Dpi { get; }
        public int SmallestWidthDp { get; }
        public bool IsTablet { get; }
        public float ScreenAspect => ScreenHeight <= 0 ? 1f : (float)ScreenWidth / ScreenHeight;
        public float SafePortraitAspect
        {
            get
            {
                float longSide = Mathf.Max(SafeAreaPixels.width, SafeAreaPixels.height);
                return longSide <= 0f
                    ? Mathf.Min(ScreenAspect, 1f / Mathf.Max(0.0001f, ScreenAspect))
                    : Mathf.Min(SafeAreaPixels.width, SafeAreaPixels.height) / longSide;
            }
        }

        private ResponsiveDeviceProfile(
            int screenWidth,
            int screenHeight,
            Rect safeAreaPixels,
            float dpi,
            int smallestWidthDp,
            bool isTablet)
        {
            ScreenWidth = screenWidth;
            ScreenHeight = screenHeight;
            SafeAreaPixels = safeAreaPixels;
            Dpi = dpi;
            SmallestWidthDp = smallestWidthDp;
            IsTablet = isTablet;
        }

        public static ResponsiveDeviceProfile Evaluate(
            int screenWidth,
            int screenHeight,
            Rect safeAreaPixels,
            float dpi,
            int smallestWidthDp = 0,
            bool platformReportsTablet = false,
            bool editorPresetReportsTablet = false,
            ResponsivePreviewOverride explicitOverride = ResponsivePreviewOverride.Auto)
        {
            var sw = Mathf.Max(1, screenWidth);
            var sh = Mathf.Max(1, screenHeight);
            var safe = SanitizeSafeArea(safeAreaPixels, sw, sh);

            bool dpiSaysTablet = dpi >= 72f &&
                                 dpi <= 1000f &&
                                 Mathf.Min(safe.width, safe.height) * 160f / dpi >= TabletSmallestWidthDp;
            float longEdge = Mathf.Max(safe.width, safe.height);
            bool aspectSaysTablet = longEdge > 0f && Mathf.Min(safe.width, safe.height) / longEdge >= TabletSafePortraitAspect;
            bool classification;
            switch (explicitOverride)
            {
                case ResponsivePreviewOverride.Phone:
                    classification = false;
                    break;
                case ResponsivePreviewOverride.Tablet:
                    classification = true;
                    break;
                default:
                    classification = platformReportsTablet ||
                                     (smallestWidthDp > 0
                                         ? smallestWidthDp >= TabletSmallestWidthDp
                                         : dpiSaysTablet || editorPresetReportsTablet || aspectSaysTablet);
                    break;
            }

            return new ResponsiveDeviceProfile(
                sw,
                sh,
                safe,
                Mathf.Max(0f, dpi),
                Mathf.Max(0, smallestWidthDp),
                classification);
        }

        public static ResponsiveDeviceProfile FromCurrent(
            ResponsivePreviewOverride editorOverride = ResponsivePreviewOverride.Auto,
            int smallestWidthDp = 0,
            bool platformReportsTablet = false)
        {
            bool editorPresetIsTablet = false;
            float queriedDpi = Screen.dpi;
#if UNITY_EDITOR
            if (ResponsiveDevicePreference.SimulationActive)
            {
                editorPresetIsTablet = ResponsiveDevicePreference.IsTabletPreset;
                if (!ResponsiveDevicePreference.UseCalibratedDpiMetrics)
                    queriedDpi = ResponsiveDevicePreference.IsTabletPreset ? 284.444458f : 445.685547f;
            }
#endif
#if !UNITY_EDITOR
            // A preview override is honoured in the editor only; a device build classifies itself.
            editorOverride = ResponsivePreviewOverride.Auto;
#endif

            return Evaluate(
                Screen.width,
                Screen.height,
                Screen.safeArea,
                queriedDpi,
                smallestWidthDp,
                platformReportsTablet,
                editorPresetIsTablet,
                editorOverride);
        }

        private static Rect SanitizeSafeArea(Rect area, int screenWidth, int screenHeight)
        {
            if (area.width <= 0f || area.height <= 0f)
                return new Rect(0f, 0f, screenWidth, screenHeight);
            float minX = Mathf.Clamp(area.xMin, 0f, screenWidth);
            float minY = Mathf.Clamp(area.yMin, 0f, screenHeight);
            float maxX = Mathf.Clamp(area.xMax, minX, screenWidth);
            float maxY = Mathf.Clamp(area.yMax, minY, screenHeight);
            if (maxX - minX < 1f || maxY - minY < 1f)
                return new Rect(0f, 0f, screenWidth, screenHeight);
            return Rect.MinMaxRect(minX, minY, maxX, maxY);
        }

        private static bool IsKnownTabletPreview(int width, int height)
        {
            int shortEdge = Mathf.Min(width, height);
            int longEdge = Mathf.Max(width, height);
            return Matches(shortEdge, longEdge, 1600, 2560) ||
                   Matches(shortEdge, longEdge, 1848, 2960) ||
                   Matches(shortEdge, longEdge, 1488, 2266) ||
                   Matches(shortEdge, longEdge, 1640, 2360) ||
                   Matches(shortEdge, longEdge, 1668, 2388) ||
                   Matches(shortEdge, longEdge, 2064, 2752);
        }

        private static bool Matches(int shortEdge, int longEdge, int expectedShort, int expectedLong) =>
            shortEdge == expectedShort && longEdge == expectedLong;

        public bool Equals(ResponsiveDeviceProfile other) =>
            ScreenWidth == other.ScreenWidth && ScreenHeight == other.ScreenHeight &&
            SafeAreaPixels.Equals(other.SafeAreaPixels) && Dpi.Equals(other.Dpi) &&
            SmallestWidthDp == other.SmallestWidthDp && IsTablet == other.IsTablet;

        public override bool Equals(object obj) => obj is ResponsiveDeviceProfile other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(
            ScreenWidth,
            ScreenHeight,
            SafeAreaPixels,
            Dpi,
            SmallestWidthDp,
            IsTablet);
    }
}
