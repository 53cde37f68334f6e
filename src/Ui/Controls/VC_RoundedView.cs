/*
 * A BoxView subclass that adds no behavior of its own.
 */
using Xamarin.Forms;

namespace LandeTec.Ui.Controls
{
    public class VC_RoundedView : BoxView
    {
        public VC_RoundedView()
        {

        }
    }
}
