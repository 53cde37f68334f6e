// Stand-in for the XLabs.Forms package (not served here): only the members LandeTec calls.
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    /// <summary>A radio group layout. LandeTec only names its <see cref="SelectedIndexProperty"/>, which it
    /// clears on other layouts, so the property has no callback that needs a BindableRadioGroup.</summary>
    public class BindableRadioGroup : StackLayout
    {
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create("SelectedIndex", typeof(int), typeof(BindableRadioGroup), -1, BindingMode.TwoWay);
    }
}
