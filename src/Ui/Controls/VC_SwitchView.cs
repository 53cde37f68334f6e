/*
 * A SwitchCell with an extra SaveValue string that starts as null.
 */
using Xamarin.Forms;

namespace LandeTec.Ui.Controls
{
    public class VC_SwitchView : SwitchCell
    {
        public string SaveValue { get; set; } = null;
        public VC_SwitchView()
        {

        }
    }
}
