using System;
using Xamarin.Forms;

namespace LandeTec.Ui.Controls
{
    /// <summary>
    /// Image that raises SingleTap on a single tap. original_width and original_height are the
    /// pixel size of the source bitmap, used to scale taps back to it.
    /// </summary>
    public class VC_Image : Image
    {
        public string name { get; set; }
        public float original_width { get; set; }
        public float original_height { get; set; }

        public event EventHandler SingleTap;

        public VC_Image()
        {
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += (sender, e) => SingleTap?.Invoke(this, e);
            GestureRecognizers.Add(tap);
        }
    }
}
