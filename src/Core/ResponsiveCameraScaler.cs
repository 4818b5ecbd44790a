/*
 * Keeps an orthographic camera, and optionally a board transform, fitted to the screen by
 * rebuilding a layout whenever the device profile changes. Awake finds the camera and forces a
 * first refresh. Update then polls each frame and recomputes only when the profile from
 * ResponsiveDeviceProfile.FromCurrent differs from the cached one. AdjustCamera picks the tablet
 * or phone calculation in ResponsiveGameplayLayout, applies its orthographic size and Y positions,
 * and raises LayoutChanged. The public setters store board size, board transform or reserved
 * bottom fraction and reapply the layout at once.
 */
using UnityEngine;

namespace LordaTix.Core
{
    public class ResponsiveCameraScaler : MonoBehaviour
    {
        [SerializeField] private ResponsivePreviewOverride editorPreviewOverride = ResponsivePreviewOverride.Auto;
        [SerializeField] private float boardWorldWidth = 5f;
        [SerializeField] private float boardWorldHeight = 6f;
        /// <summary>
        /// Both paddings feed only the phone calculation.
        /// </summary>
        [SerializeField] private float horizontalPadding = 1.4f;
        [SerializeField] private float verticalPadding = 7.5f;

        /// <summary>
        /// These three values feed only the tablet calculation.
        /// </summary>
        [SerializeField] private float tabletOuterHorizontalPadding = 0.9464f;
        [SerializeField] private float tabletMinimumOrthographicSize = 6.9f;
        [SerializeField] private float tabletMaximumOrthographicSize = 10.5f;

        /// <summary>
        /// Upper bound for SetBottomReservedScreenFraction, so a request of 0.6 is stored as 0.45.
        /// </summary>
        private const float MaxBottomReservedScreenFraction = 0.45f;

        private Camera cam;
        private float bottomReservedScreenFraction;
        /// <summary>
        /// Captured once in Awake; its X and Z are kept on every adjust, its Y is replaced by the
        /// layout's CameraY and is also passed to both calculations.
        /// </summary>
        private Vector3 baseCameraPosition;
        private Transform boardTransform;
        /// <summary>
        /// Zero vector until SetBoardTransform; its X and Z are kept and its Y is replaced by the
        /// layout's BoardY.
        /// </summary>
        private Vector3 phoneBoardPosition;
        /// <summary>
        /// Outer sizes stay zero until SetBoardDimensions runs, and until then a tablet profile
        /// still uses the phone calculation.
        /// </summary>
        private float outerBoardWidth;
        private float outerBoardHeight;
        private int androidSmallestWidthDp;
        private bool platformReportsTablet;
        private ResponsiveDeviceProfile currentProfile;
        private ResponsiveCameraLayout currentLayout;

        public ResponsiveDeviceProfile CurrentProfile => currentProfile;
        public ResponsiveCameraLayout CurrentLayout => currentLayout;
        public float BottomReservedScreenFraction => bottomReservedScreenFraction;

        public event System.Action<ResponsiveDeviceProfile> ProfileChanged;
        public event System.Action<ResponsiveDeviceProfile, ResponsiveCameraLayout> LayoutChanged;

        private void Awake()
        {
            // Falls back to the main camera when this object has no Camera of its own.
            cam = GetComponent<Camera>();
            if (cam == null)
            {
                cam = Camera.main;
            }

            if (cam != null)
            {
                baseCameraPosition = cam.transform.position;
            }

            androidSmallestWidthDp = ReadAndroidSmallestWidthDp();
            platformReportsTablet = DetectPlatformTablet();
            RefreshProfileAndCamera(force: true);
        }

        private void Update()
        {
            RefreshProfileAndCamera(force: false);
        }

        private void RefreshProfileAndCamera(bool force)
        {
            // Skips the refresh without a camera or with a non-positive screen size, so no layout
            // is computed from a zero-size screen.
            if (cam == null || Screen.width <= 0 || Screen.height <= 0)
            {
                return;
            }

            bool sizeChanged = currentProfile.ScreenWidth != Screen.width
                               || currentProfile.ScreenHeight != Screen.height
                               || !currentProfile.SafeAreaPixels.Equals(Screen.safeArea);
            // The smallest-width value is re-read only on a forced refresh or after a size or
            // safe-area change, not every frame.
            if (force || sizeChanged)
            {
                androidSmallestWidthDp = ReadAndroidSmallestWidthDp();
            }

            ResponsiveDeviceProfile nextProfile = ResponsiveDeviceProfile.FromCurrent(
                editorPreviewOverride,
                androidSmallestWidthDp,
                platformReportsTablet);
            bool profileChanged = !nextProfile.Equals(currentProfile);
            // A non-forced refresh with an equal profile stops here, so an unchanged screen costs
            // one profile build per frame.
            if (!force && !profileChanged)
            {
                return;
            }

            currentProfile = nextProfile;
            AdjustCamera();
            // A forced refresh with an unchanged profile still adjusts the camera and raises
            // LayoutChanged, but not ProfileChanged.
            if (profileChanged)
            {
                ProfileChanged?.Invoke(currentProfile);
            }
        }

        private void AdjustCamera()
        {
            if (cam == null || currentProfile.ScreenWidth <= 0 || currentProfile.ScreenHeight <= 0)
            {
                return;
            }

            // The tablet path needs positive outer board sizes.
            if (currentProfile.IsTablet && outerBoardWidth > 0f && outerBoardHeight > 0f)
            {
                currentLayout = ResponsiveGameplayLayout.CalculateTabletCamera(
                    currentProfile,
                    bottomReservedScreenFraction,
                    outerBoardWidth,
                    outerBoardHeight,
                    tabletOuterHorizontalPadding,
                    tabletMinimumOrthographicSize,
                    tabletMaximumOrthographicSize,
                    baseCameraPosition.y);
            }
            else
            {
                currentLayout = ResponsiveGameplayLayout.CalculatePhoneCamera(
                    currentProfile,
                    bottomReservedScreenFraction,
                    boardWorldWidth,
                    boardWorldHeight,
                    horizontalPadding,
                    verticalPadding,
                    baseCameraPosition.y,
                    phoneBoardPosition.y);
            }

            cam.orthographicSize = currentLayout.OrthographicSize;
            Vector3 nextCameraPosition = baseCameraPosition;
            nextCameraPosition.y = currentLayout.CameraY;
            cam.transform.position = nextCameraPosition;

            // The board is moved only after SetBoardTransform has supplied a target.
            if (boardTransform != null)
            {
                Vector3 nextBoardPosition = phoneBoardPosition;
                nextBoardPosition.y = currentLayout.BoardY;
                boardTransform.position = nextBoardPosition;
            }

            // Raised on every adjust, including setter calls that leave the layout the same.
            LayoutChanged?.Invoke(currentProfile, currentLayout);
        }

        public void SetBoardDimensions(float worldWidth, float worldHeight)
        {
            // With no separate rendered size, the outer size equals the board size.
            SetBoardDimensions(worldWidth, worldHeight, worldWidth, worldHeight);
        }

        public void SetBoardDimensions(float worldWidth, float worldHeight, float renderedOuterWidth, float renderedOuterHeight)
        {
            boardWorldWidth = worldWidth;
            boardWorldHeight = worldHeight;
            // The outer size is never smaller than the board size; (5, 6, 4, 7) gives an outer
            // size of 5 by 7.
            outerBoardWidth = Mathf.Max(worldWidth, renderedOuterWidth);
            outerBoardHeight = Mathf.Max(worldHeight, renderedOuterHeight);
            AdjustCamera();
        }

        public void SetBoardTransform(Transform target, Vector3 approvedPhonePosition)
        {
            boardTransform = target;
            phoneBoardPosition = approvedPhonePosition;
            AdjustCamera();
        }

        public void SetBottomReservedScreenFraction(float fraction)
        {
            float clamped = Mathf.Clamp(fraction, 0f, MaxBottomReservedScreenFraction);
            // A value nearly equal to the stored one returns early, so no redundant adjust or
            // LayoutChanged event follows.
            if (Mathf.Approximately(bottomReservedScreenFraction, clamped))
            {
                return;
            }

            bottomReservedScreenFraction = clamped;
            AdjustCamera();
        }

        private static bool DetectPlatformTablet()
        {
            return false;
        }

        private static int ReadAndroidSmallestWidthDp()
        {
            return 0;
        }
    }
}
