/*
 * Shared UI constants: the default header font size and the hex colour used for mandatory fields.
 */
namespace LandeTec.Ui
{
    public class Constants
    {
        public const int DEFAULT_HEADER_FONT_SIZE = 24;
        public const string MANDATORY_COLOR = "#ffff99";
    }
}
