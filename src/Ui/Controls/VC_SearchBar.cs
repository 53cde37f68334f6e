/*
 * A SearchBar carrying a name string and an integer OldTextLength field that starts at zero.
 */
using System;
using Xamarin.Forms;
using LandeTec.Ui.Dynamic;

namespace LandeTec.Ui.Controls
{
    public class VC_SearchBar : SearchBar
    {
        public string name { get; set; }
        public int OldTextLength = 0;
        public VC_SearchBar()
        {

        }
    }

}
