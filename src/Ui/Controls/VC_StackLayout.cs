/*
 * A StackLayout that carries a name, two stored size values and two string-to-string dictionaries,
 * Attributes and ChildrenNodes, for other code to fill; it adds no layout logic.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace LandeTec.Ui.Controls
{
    public class VC_StackLayout : StackLayout
    {
        public string name { get; set; }
        public double OldWidth { get; set; }
        public double OldHeight { get; set; }
        public Dictionary<string, string> Attributes = new Dictionary<string, string>();
        public Dictionary<string, string> ChildrenNodes = new Dictionary<string, string>();
        public VC_StackLayout()
        {

        }
    }
}
