/*
 * A ProgressBar that adds only a settable name property.
 */
using Xamarin.Forms;
using LandeTec.Utilities;

namespace LandeTec.Ui.Controls
{
    internal class VC_ProgressBar : ProgressBar
    {
        public string  name { get; set; }


    }
}
