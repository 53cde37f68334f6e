using Xamarin.Forms;

namespace LandeTec.Ui.Controls
{
    /// <summary>
    /// Label that remembers its initial text and colour so a saved value can be shown and later
    /// cleared back to them.
    /// </summary>
    public class VC_Label : Label
    {
        public string name { get; set; }
        public string DefaultText { get; set; }
        public string DefaultColor { get; set; } = "";
        public string UpdateTextColor { get; set; } = "";
        public bool HideEmpty { get; set; }
    }
}
