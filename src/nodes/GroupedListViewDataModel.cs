using System.Collections.ObjectModel;
using LandeTec.Ui.Controls;

namespace LandeTec.nodes
{
    /// <summary>
    /// One group of wrapped list rows in an observable collection, so bound views see changes. The
    /// group is labelled by the FirstInitial given at construction.
    /// </summary>
    public class GroupedListViewDataModel : ObservableCollection<WrappedSelection<ListViewData>>
    {
        public GroupedListViewDataModel(string firstInitial) : base()
        {
            FirstInitial = firstInitial;
        }

        public string FirstInitial { get; set; }
    }
}
