// Stand-in for the XLabs.Forms package (not served here): only the members LandeTec calls.
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    /// <summary>A separator line. LandeTec only names its <see cref="ColorProperty"/>, which it sets on
    /// other views, so the property has no callback that needs a Separator.</summary>
    public class Separator : View
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create("Color", typeof(Color), typeof(Separator), Color.Default);
    }
}
