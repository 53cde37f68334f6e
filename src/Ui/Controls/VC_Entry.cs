using Xamarin.Forms;

namespace LandeTec.Ui.Controls
{
    /// <summary>
    /// Entry with a floating DisplayLabel that the layout positions and toggles.
    /// </summary>
    public class VC_Entry : Entry
    {
        public string name { get; set; }
        public string Title { get; set; }
        public VC_Label DisplayLabel { get; set; }

        public void SetKeyboard(string type)
        {
            Keyboard = VC_Editor.GetKeyboard(type, Keyboard);
        }
    }
}
