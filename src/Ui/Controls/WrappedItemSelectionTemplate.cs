/*
 * A ViewCell for list rows that shows an item's name next to a switch. The label binds to
 * Item.Name and the switch to IsSelected on the row's binding context, and a RelativeLayout places
 * both relative to the row size.
 */
using Xamarin.Forms;


namespace LandeTec.Ui.Controls
{
    public class WrappedItemSelectionTemplate : ViewCell
    {
        public WrappedItemSelectionTemplate()
        {
            Label itmName = new Label();
            itmName.SetBinding(Label.TextProperty, new Binding("Item.Name"));

            Switch rSwitch = new Switch();
            rSwitch.SetBinding(Switch.IsToggledProperty, new Binding("IsSelected"));

            RelativeLayout rLayout = new RelativeLayout();
            // The label starts 5 from the left and top and leaves 60 on the right; with a row 300
            // wide it spans x 5 to 245.
            rLayout.Children.Add(itmName,
                                 Constraint.Constant(5),
                                 Constraint.Constant(5),
                                 Constraint.RelativeToParent((parent) => { return parent.Width - 60; }),
                                 Constraint.RelativeToParent((parent) => { return parent.Height - 10; }));
            // The switch is 50 wide and starts 55 from the right edge; with a row 300 wide it
            // spans x 245 to 295, right after the label.
            rLayout.Children.Add(rSwitch,
                                 Constraint.RelativeToParent((parent) => { return parent.Width - 55; }),
                                 Constraint.Constant(5),
                                 Constraint.Constant(50),
                                 Constraint.RelativeToParent((parent) => { return parent.Height - 10; }));
            View = rLayout;
        }
    }
}
