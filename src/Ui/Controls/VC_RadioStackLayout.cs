/*
 * Shows a vertical group of RadioButton items built from string data and tracks at most one
 * checked item by index. SetValue appends buttons to Items and rebuilds Children from the whole
 * list. Setting SelectedIndex toggles the check state and raises CheckedChanged. GetValue and
 * GetTitle read the checked item, or return an empty string when nothing is checked.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using LandeTec.Application.FormFactory;

namespace LandeTec.Ui.Controls
{
    public class VC_RadioStackLayout : StackLayout
    {
        public QuestionNodes node = new QuestionNodes();

        public string Name { get; set; }
        public string Title { get; set; }

        public event EventHandler CheckedChanged;

        /// <summary>
        /// -1 means no item is checked.
        /// </summary>
        private int _selectedIndex = -1;
        public int SelectedIndex { 
            get
            {
                return _selectedIndex;
            } 
            // The value is not stored directly; UpdateRadioButtonCheck picks the new index, so
            // setting the current index clears the selection.
            set
            {
                UpdateRadioButtonCheck(value);
            }
        }

        public List<RadioButton> Items = new List<RadioButton>();

		public void SetValue(Dictionary<string, string> data)
		{
			foreach (string key in data.Keys)
			{
				// Index is the button's position in Items, counting buttons added by earlier
				// calls.
				RadioButton rbuttonValue = new RadioButton(this)
				{
					Index = Items.Count
				};
				rbuttonValue.Title = key;
				rbuttonValue.Value = data[key];
				Items.Add(rbuttonValue);
			}
			UpdateRadioDisplay();
		}

		public void SetValue(List<string> data)
		{
			var buildDictionary = new Dictionary<string, string>();
			foreach (var  value in data)
			{
				// A repeated string makes only one button, because each string is used as both
				// title and value.
				if (!buildDictionary.ContainsKey(value))
				{
					buildDictionary.Add(value, value);
				}
			}
			SetValue(buildDictionary);
		}

		void UpdateRadioDisplay()
        {
            Children.Clear();

            foreach(RadioButton rButton in Items)
            {
				Children.Add(rButton);
            }
        }
        void UpdateRadioButtonCheck(int itemIndex)
        {
            RadioButton updatedRButton = null;

            // An index outside 0..Count-1 leaves every check state alone but still raises
            // CheckedChanged with a null sender.
            if (itemIndex > -1 && Items.Count > itemIndex)
            {
                updatedRButton = Items[itemIndex];
                if(SelectedIndex > -1)
                {
                    Items[_selectedIndex].IsChecked = false;
                }
                // Example: with 2 checked, setting 3 unchecks 2 and checks 3, while setting 2
                // again unchecks it and leaves -1.
                if (_selectedIndex != itemIndex)
                {
                    Items[itemIndex].IsChecked = true;
                    _selectedIndex = itemIndex;
                }
                else
                {
                    _selectedIndex = -1;
                }
                
            }
            CheckedChanged?.Invoke(updatedRButton, new EventArgs());
            
        }

        public string GetValue()
        {
            string value = "";
            if(SelectedIndex > -1)
            {
                value = Items[SelectedIndex].Value;
            }
            return value;
        }
        
        public string GetTitle()
        {
            string value = "";
            if (SelectedIndex > -1)
            {
                value = Items[SelectedIndex].Title;
            }
            return value;
        }
    }
}
