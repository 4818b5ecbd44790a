/*
 * Turns a ResponsiveDeviceProfile and the bottom fraction reserved for a banner into the camera
 * size, board height, usable pixel rectangle and UI scale for gameplay. Phones fit the board into
 * the screen minus that reservation and raise it slightly on tall screens. Tablets also fit the
 * board to a fixed share of the usable height and place its center at a set depth below the usable
 * top. Both camera methods return the rectangle from CalculateUsableScreenPixels, so the mask
 * matches what the camera was fitted to; all methods are stateless static math.
 */
using LordaTix.Data;
using UnityEngine;

namespace LordaTix.Core
{
    /// <summary>
    /// BoardY and CameraY are world units; UsableScreenPixels is in screen pixels.
    /// </summary>
    public readonly struct ResponsiveCameraLayout
    {
        public float OrthographicSize { get; }
        public float CameraY { get; }
        public float BoardY { get; }
        public Rect UsableScreenPixels { get; }

        public ResponsiveCameraLayout(
            float orthographicSize,
            float cameraY,
            float boardY,
            Rect usableScreenPixels)
        {
            OrthographicSize = orthographicSize;
            CameraY = cameraY;
            BoardY = boardY;
            UsableScreenPixels = usableScreenPixels;
        }
    }

    /// <summary>
    ///     Single responsive math boundary for the shared gameplay canvas. Phone numbers preserve
    ///     the shipped calibration; tablet-only ratios live separately.
    /// </summary>
    public static class ResponsiveGameplayLayout
    {
        /// <summary>
        /// Reference resolution and width/height match weight read by CalculateGameplayCanvasScale.
        /// </summary>
        public const float GameplayCanvasReferenceWidth = 1080f;
        public const float GameplayCanvasReferenceHeight = 1920f;
        public const float GameplayCanvasMatchWidthOrHeight = 0.5f;

        public const float ApprovedPhoneSafeCanvasHeight = 2120f;
        public const float ApprovedPhoneBannerFraction = 0.09f;
        /// <summary>
        /// Equals 2120 × (1 − 0.09) = 1929.2; CalculateGameplayUiScale divides by it.
        /// </summary>
        public const float ApprovedPhoneUsableCanvasHeight = 1929.2f;

        /// <summary>
        /// A tablet board fills 44.459% of the usable height, and its center sits 62.705% of that
        /// height below the usable top.
        /// </summary>
        public const float TabletBoardHeightOfUsable = 0.44459f;
        public const float TabletBoardCenterFromUsableTop = 0.62705f;
        public const float TabletUiScaleMinimum = 0.70f;
        public const float TabletUiScaleMaximum = 1.05f;

        public const float TallPhoneGameplayClusterLiftPoints = 48f;
        public const float TallPhoneLiftStartsAtPortraitAspect = 0.56f;
        public const float TallPhoneLiftIsFullAtPortraitAspect = 0.50f;

        /// <summary>
        /// Tablets get no lift. Portrait aspect 0.53 gives (0.56 − 0.53) / 0.06 = 0.5, so 24
        /// points; 0.50 or narrower gives the full 48; 0.56 or wider gives 0.
        /// </summary>
        public static float CalculatePhoneGameplayClusterLiftPoints(ResponsiveDeviceProfile profile)
        {
            if (profile.IsTablet) return 0f;

            // Taking the smaller of the aspect and its inverse treats landscape the same as
            // portrait.
            float deviceAspect = Mathf.Max(0.0001f, profile.ScreenAspect);
            float portraitAspect = Mathf.Min(deviceAspect, 1f / deviceAspect);
            float liftSpan = TallPhoneLiftStartsAtPortraitAspect - TallPhoneLiftIsFullAtPortraitAspect;
            float shareTowardTaller = Mathf.Clamp01((TallPhoneLiftStartsAtPortraitAspect - portraitAspect) /
                                                    Mathf.Max(0.0001f, liftSpan));
            return TallPhoneGameplayClusterLiftPoints * shareTowardTaller;
        }

        /// <summary>
        /// Geometric blend of the width and height ratios: 1080×2340 gives sqrt(1 × 1.21875) ≈
        /// 1.104.
        /// </summary>
        public static float CalculateGameplayCanvasScale(ResponsiveDeviceProfile profile)
        {
            float widthScale = Mathf.Max(0.0001f, profile.ScreenWidth / GameplayCanvasReferenceWidth);
            float heightScale = Mathf.Max(0.0001f, profile.ScreenHeight / GameplayCanvasReferenceHeight);
            float match = Mathf.Clamp01(GameplayCanvasMatchWidthOrHeight);
            return Mathf.Pow(widthScale, 1f - match) * Mathf.Pow(heightScale, match);
        }

        /// <summary>
        ///     Phone banner contracts keep their safe-area top edge. Bottom reservations preserve
        ///     the historical pixel footprint outside a notch/taskbar.
        /// </summary>
        public static Rect CalculateUsableScreenPixels(
            ResponsiveDeviceProfile profile,
            float bottomReservedScreenFraction)
        {
            var safe = profile.SafeAreaPixels;
            // Unity screen y grows upward, so the reservation is measured from the bottom. With a
            // screen height of 2400 and 0.09, it is 216 px; a safe yMin of 80 is raised to 216.
            float reservedHeight = Mathf.Clamp01(bottomReservedScreenFraction) * profile.ScreenHeight;
            float usableMinY = Mathf.Max(safe.yMin, reservedHeight);

            // Degenerate devices or previews can make the reserved edge consume the entire
            // safe area. Keep a valid usable rectangle instead of emitting an impossible mask.
            if (usableMinY >= safe.yMax - 1f)
                usableMinY = safe.yMin;

            return Rect.MinMaxRect(safe.xMin, usableMinY, safe.xMax, safe.yMax);
        }

        /// <summary>
        /// Bottom ad height plus the bottom safe inset, over the screen height, raised to the
        /// minimum and then capped. Screen 2400, view 189, inset 63, minimum 0.09 and maximum 0.2
        /// give 252 / 2400 = 0.105.
        /// </summary>
        public static float CalculateBottomObstructionFraction(
            float screenHeight,
            float viewHeightPixels,
            float safeAreaBottomPixels,
            float minimumFraction,
            float maximumFraction)
        {
            float safeHeight = Mathf.Max(1f, screenHeight);
            float occupiedBottom = Mathf.Max(0f, viewHeightPixels) + Mathf.Max(0f, safeAreaBottomPixels);
            float calibrated = Mathf.Max(Mathf.Max(0f, minimumFraction), occupiedBottom / safeHeight);
            return Mathf.Clamp(calibrated, 0f, Mathf.Max(0f, maximumFraction));
        }

        public static ResponsiveCameraLayout CalculatePhoneCamera(
            ResponsiveDeviceProfile profile,
            float bottomReservedScreenFraction,
            float boardWorldWidth,
            float boardWorldHeight,
            float horizontalPadding,
            float verticalPadding,
            float baseCameraY,
            float phoneBoardY)
        {
            // Capping at 0.45 keeps the usable fraction at 0.55 or more, so the height constraint
            // never divides by zero.
            float bottomReserved = Mathf.Clamp(bottomReservedScreenFraction, 0f, 0.45f);
            float deviceAspect = Mathf.Max(0.0001f, profile.ScreenAspect);
            float usableHeightFraction = 1f - bottomReserved;
            // Orthographic size is half the view height, so the width fit divides half the padded
            // width by the aspect.
            float widthConstraint = (boardWorldWidth + horizontalPadding) / (2f * deviceAspect);
            float heightConstraint = (boardWorldHeight + verticalPadding) / (2f * usableHeightFraction);
            float size = Mathf.Max(widthConstraint, heightConstraint);
            float requestedLiftPoints = CalculatePhoneGameplayClusterLiftPoints(profile);
            float liftPixels = requestedLiftPoints * CalculateGameplayCanvasScale(profile);
            // Points become pixels through the canvas scale, and pixels become world units because
            // 2 × size spans ScreenHeight pixels.
            float lift = liftPixels * (size * 2f / profile.ScreenHeight);
            return new ResponsiveCameraLayout(
                size,
                baseCameraY,
                phoneBoardY + lift,
                CalculateUsableScreenPixels(profile, bottomReserved));
        }

        public static ResponsiveCameraLayout CalculateTabletCamera(
            ResponsiveDeviceProfile profile,
            float bottomReservedScreenFraction,
            float outerBoardWidth,
            float outerBoardHeight,
            float horizontalPadding,
            float minimumOrthographicSize,
            float maximumOrthographicSize,
            float baseCameraY)
        {
            Rect usable = CalculateUsableScreenPixels(profile, bottomReservedScreenFraction);
            // Uses the safe-area width, so horizontal insets narrow the fit.
            float deviceAspect = Mathf.Max(0.0001f, profile.SafeAreaPixels.width / profile.ScreenHeight);
            float usableHeightFraction = Mathf.Max(0.0001f, usable.height / profile.ScreenHeight);
            float widthConstraint = (outerBoardWidth + horizontalPadding) / (2f * deviceAspect);
            float heightConstraint = outerBoardHeight / (2f * TabletBoardHeightOfUsable * usableHeightFraction);
            float size = Mathf.Clamp(Mathf.Max(widthConstraint, heightConstraint),
                minimumOrthographicSize, maximumOrthographicSize);
            // Normalized screen y of the board center, where 0.5 is the middle of the screen; it
            // is then offset from the camera by that share of the view height.
            float targetBoardY = (usable.yMax - usable.height * TabletBoardCenterFromUsableTop) / profile.ScreenHeight;
            float boardY = baseCameraY + (targetBoardY - 0.5f) * (size * 2f);
            return new ResponsiveCameraLayout(size, baseCameraY, boardY, usable);
        }

        /// <summary>
        /// Phones always get 1. A tablet usable height of 1500 gives about 0.778; 1000 gives 0.518,
        /// which is raised to 0.70.
        /// </summary>
        public static float CalculateGameplayUiScale(bool isTablet, float usableCanvasHeight)
        {
            if (!isTablet) return 1f;
            return Mathf.Clamp(usableCanvasHeight / ApprovedPhoneUsableCanvasHeight,
                TabletUiScaleMinimum, TabletUiScaleMaximum);
        }
    }
}
