using Xamarin.Forms;

namespace LandeTec.Ui.Controls
{
    /// <summary>
    /// Label of the p9label element.
    /// </summary>
    public class VC_9pLabel : Label
    {
        public string name { get; set; }
        public string DefaultText { get; set; }
        public string UpdateTextColor { get; set; } = "";
    }
}
