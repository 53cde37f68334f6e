/*
 * Describes a rectangle by integer top-left and bottom-right corners, with a checked flag and a
 * display color; the static color strings can be changed only from this class or a subclass.
 */
namespace LandeTec.GarneLorMods
{
    // This is used for zoom image
    public class RectXY
    {
        public int topleftX;
        public int topleftY;
        public int bottomrightX;
        public int bottomRightY;
        public static string ZoomImageColor { get; protected set; } = "#DAA520";
        public static string DefaultColor { get; protected set; } = "#A9A9A9";
        /// <summary>
        /// Copied from DefaultColor when each instance is created, so later changes to DefaultColor
        /// leave existing instances as they are.
        /// </summary>
        public string DisplayColor = DefaultColor;
        public static string ClickedColor { get; protected set; } = "#008000";
        public static string ZoomImageColorWithAnswers { get; protected set; } = "#483D8B";
        public static string DefaultColorWithAnswers { get; protected set; } = "#0000CD";
        public static string ClickedColorWithAnswers { get; protected set; } = "#8B0000";
        public bool IsChecked;
    }
}
