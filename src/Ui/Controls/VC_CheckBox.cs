using LandeTec.Ui.Dynamic;

namespace LandeTec.Ui.Controls
{
    /// <summary>
    /// Check box standing for the key in value; getValue is what a checked box sends.
    /// </summary>
    public class VC_CheckBox : XLabs.Forms.Controls.CheckBox
    {
        public string name { get; set; }
        public string value { get; set; }
        public string code { get; set; }
        public bool SendStateValue { get; set; }
        public MetaData Meta { get; set; }

        public string getValue()
        {
            return value;
        }
    }
}
