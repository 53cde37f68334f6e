using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace LandeTec.Ui.Controls
{
    /// <summary>
    /// Image clipped to a circle with a ring of BorderColor and BorderThickness.
    /// </summary>
    public class VC_CircleImage : VC_Image
    {
        public Color BorderColor { get; set; }
        public int BorderThickness { get; set; }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            var size = System.Math.Min(width, height);
            Clip = new EllipseGeometry(new Point(width / 2, height / 2), size / 2, size / 2);
        }
    }
}
