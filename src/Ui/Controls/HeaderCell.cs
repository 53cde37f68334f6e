using Xamarin.Forms;

namespace LandeTec.Ui.Controls
{
    /// <summary>
    /// Group header row showing the group's FirstInitial.
    /// </summary>
    public class HeaderCell : ViewCell
    {
        public HeaderCell()
        {
            var label = new Label { FontAttributes = FontAttributes.Bold };
            label.SetBinding(Label.TextProperty, "FirstInitial");
            View = label;
        }
    }
}
