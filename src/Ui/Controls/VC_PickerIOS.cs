/*
 * A Picker for iOS that lists the values of a key-to-text dictionary and maps the chosen text back
 * to a key.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using LandeTec.nodes;

namespace LandeTec.Ui.Controls
{
    public class VC_PickerIOS : Xamarin.Forms.Picker
    {
        public string name { get; set; }

        public Dictionary<string, string> DataSet { get {
                return _DataSet;
            }
                // Setting DataSet replaces ItemsSource with the values in key order.
                set {
                _DataSet = value;
                var list = new List<string>();

                foreach (string key in value.Keys)
                {
                    list.Add(value[key]);
                }

                    ItemsSource = list;
            }
        }

        /// <summary>
        /// Returns the first key whose value equals the displayed text, or empty when nothing is
        /// selected or no value matches.
        /// </summary>
        public string GetKeyValue {
            get {
                var rnt = GetDisplayValue;
                if (DataSet.ContainsValue(rnt))
                {

                    rnt = DataSet.FirstOrDefault(x => x.Value == rnt).Key;
                }
                else
                {
                    rnt = "";
                }
                    return rnt;
            }
        }

        public string GetDisplayValue
        {
            get {
                string rnt = "";
                if (SelectedIndex > -1)
                {
                    rnt = Items[SelectedIndex];
                }
                return rnt;
            }
        }
        private Dictionary<string, string> _DataSet = new Dictionary<string, string>();

        public VC_PickerIOS()
        {
            // On iOS the selection is committed only when the user finishes with the picker, not
            // while scrolling through rows.
            On<iOS>().SetUpdateMode(Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode.WhenFinished);
        }
    }
}
