using Xamarin.Forms;

namespace LandeTec.Ui.Controls
{
    /// <summary>
    /// Button named by its metadata tag; defaultText is the original caption restored by clear.
    /// </summary>
    public class VC_Button : Button
    {
        public string name { get; set; }
        public string defaultText { get; set; }
        public string helpURI { get; set; }
        public bool LogicRequired { get; set; }
    }
}
