/*
 * Holds the enum that chooses automatic, phone or tablet preview for ResponsiveCameraScaler, plus
 * string constants that name scenes so callers share one spelling.
 */
namespace LordaTix.Core
{
    public enum ResponsivePreviewOverride
    {
        /// <summary>
        /// Auto is the default of the scaler's serialized preview field.
        /// </summary>
        Auto,
        Phone,
        Tablet
    }

    public static class SceneNames
    {
        public const string Boot = "00_Boot";
        public const string CompanySplash = "01_CompanySplash";
        public const string Home = "02_Home";
        public const string Gameplay = "03_Gameplay";
        public const string Results = "04_Results";
        public const string Store = "05_Store";
    }
}
