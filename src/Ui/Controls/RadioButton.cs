/*
 * Renders one option as a bracket marker followed by its title. Setting Title or IsChecked redraws
 * that text, and a tap hands the choice to whichever parent type built the button: the stack
 * layout takes this Index as its SelectedIndex, while the grid layout receives the button itself.
 */
using Xamarin.Forms;

namespace LandeTec.Ui.Controls
{
    /// <summary>
    /// One option of a VC_RadioStackLayout or VC_RadioGridLayout; the parent keeps the options
    /// exclusive.
    /// </summary>
    public class RadioButton : ContentView
    {
        public int Index { get; set; }
        public string Value { get; set; }
        public string GroupName { get; set; }

        /// <summary>
        /// Starts as "( )" with no trailing space; the first set of Title or IsChecked rewrites it
        /// in the "( ) title" form.
        /// </summary>
        private readonly Label _label = new Label { Text = "( )" };

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                UpdateDisplay();
            }
        }
        private string _title;

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                UpdateDisplay();
            }
        }
        private bool _isChecked;

        public RadioButton(VC_RadioStackLayout parent)
        {
            Content = _label;
            // Index is read when the tap happens, so it may be assigned after construction.
            AddTap(() => parent.SelectedIndex = Index);
        }

        public RadioButton(VC_RadioGridLayout parent)
        {
            Content = _label;
            AddTap(() => parent.UpdateSelectedRadio(this));
        }

        private void AddTap(System.Action onTap)
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => onTap();
            GestureRecognizers.Add(tap);
        }

        private void UpdateDisplay()
        {
            // Example: IsChecked true with Title "Yes" shows "(*) Yes", and a null title shows
            // just "(*) ".
            _label.Text = (_isChecked ? "(*) " : "( ) ") + _title;
        }
    }
}
