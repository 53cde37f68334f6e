using System;
using LandeTec.nodes;
using LandeTec.Ui.Controls;
using Xamarin.Forms;

namespace LandeTec.Ui.Dynamic
{
    public partial class Page : ContentPage
    {
        public Page(ContentApplication app, string name, string version, string xml, bool isHomePage = false)
        {
            throw new NotImplementedException("The page engine");
        }

        void AddItemToMeta(string[] prams, WrappedSelection<ListViewData> selectedItem)
        {
            throw new NotImplementedException("The page engine");
        }
    }
}
