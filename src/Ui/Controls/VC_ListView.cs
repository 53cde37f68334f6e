/*
 * A Xamarin.Forms ListView that can show either a flat list of generic items, each wrapped in a
 * WrappedSelection with a selection flag, or a grouped array of ListViewData rows. It remembers
 * selections under save keys, indexed by each item's vOID, and can reapply them to the current
 * grouped rows. Appearing, given ItemVisibilityEventArgs, drives incremental loading: when the
 * last row of the grouped source appears, it asks the page's MetaData for more items. IsRefreshing
 * and the last triggering vOID stop it from firing twice. Appearing and LoadSelectSavedItems only
 * work with the grouped form set through SetItemsSource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using LandeTec.nodes;
using LandeTec.GarneLorMods;
using LandeTec.Ui.Dynamic;
using Xamarin.Forms;

namespace LandeTec.Ui.Controls
{
    public class VC_ListView<T> : ListView
    {
        /// <summary>
        /// Key used by SaveSelected and UpdateSelected when the caller gives none, so selections
        /// saved without a key all share one bucket.
        /// </summary>
        public const string Default = "default";
        public ActivityIndicator Showloading;
        public bool IsMultiSelect = false;
        public const string CheckedImage = "iVBORw0KGgoAAAANSUhEUgAAADIAAAAyCAYAAAAeP4ixAAAABmJLR0QA/wD/AP+gvaeTAAAACXBIWXMAAA7EAAAOxAGVKw4bAAAAB3RJTUUH4QQRFxERLOlCqgAAAy1JREFUaN7tmD1IK0EQx/+7d41XaGEjKCmEFNp6lV2emEaxiRYiBizSpAkiiCDxFXn6TApFUMTGzlIlVwVBsBI7Oy2ukBMOLWxNce7tvEI8EhFe7vLx1LcDwzV7u/vb2ZmdGUZE+A7C8U1EgSgQBaJAFIgCaUb0MIOJCIwxWJZFx8fHsG0bQojoi+s64vE4UqkUpqam2Nv8UYSFTVFWVlbo/PwcAGAYBnRdjwwihEC1WgUAjI2NYXNzk0WejIga1nK5TKZpUjKZJMdxqBXiOA4lk0kyTZPK5TKF2U+thhqcTqfJNE1yHIeEECSlDK2+79d9hRDkOA6ZpknpdDoySChnt20bhmEgFouBcw7GWCgFAMYYDg8P8fT0BMYYOOeIxWIwDAO2bXcmagkhmvIJxhh2dnZwcHCAiYkJWGUrANR1vanA0bHwK6XE7e0tjo6O4Ps+OOco/CrA9/2v845IKQEA2Ww2sICUEtlsFpqmfR0QzjmKxSKen58DawwMDGBhYSGA7OiDGDW8X19f4+TkBFLKIEjs7+9DShn5AewoiJQSRIRcLle34Vwuh76+vgD0U4F8lF5wzpHP5+F5Hnzfh6ZpGBwcxNzcHJpJR9riI5ZlYXFxEVLKuvtORLi8vESlUoEQApy/LrW3t9dyiKZAGGM4PT1FoVDA1dUVpqenQUQB0MvLC5aWluo2vLy8jN7e3pZDNG2Rjd8b0DUOz/Pw+PiImZmZ13SBc6yurkJKCd/3oesahoaGAthPV48UiyUI/zUSeZ6Hh4cHzM7OolKp4OLiIrhSRITd3d2WRqmWgRARfiQSKJVKgWN7noe7uzvk8/k6f1lb+4nu7u7ATz5lhZh4B1Pr9LquY2RkBJOTk2h3a7YlR/Qe5u1LRNja2mrrlWp5ilIL85Yhr6+vo6urq61XKhLI31LtRCKB7e1t9PT0YH5+HuPj4w1botkSIdSf8XgcNzc3uL+/R39//4cnPTo6irOzs4bTDyklXNdFtVrF8PBwZyySSqUAAJlMBq7rflgF1sI1UjW6rotMJlM3/3/dRQkF8q36WqplqkAUiAJRIApEgSgQBaJAFMi/lj9j+LDDXLSI+AAAAABJRU5ErkJggg==";
        public const string UncheckedImage = "iVBORw0KGgoAAAANSUhEUgAAADIAAAAyCAYAAAAeP4ixAAAABmJLR0QA/wD/AP+gvaeTAAAACXBIWXMAAA7EAAAOxAGVKw4bAAAAB3RJTUUH4QQRFxEyjo4z2AAAAWdJREFUaN7tmLGNwyAUhn8IFUO4YwM2iOTWhXt3nsEzZJgUDJBJqLDkFagw76pIySW6kx3HubPfJz1R2IA+83jCAAzDMAzDbAcxp5Nzjs7nM7z3SCnNnlwpBWMM6rpGVVViVZGu6+hyuQAAtNZQSs2ePKWEGCMA4Hg84nQ6iVWWzzlH1loqy5JCCLQEIQQqy5KsteSco1VEmqYhay2FECilRDnnyTGO412bUqIQAllrqWma2SKT8sJ7D601iqIAEUGI6Zlw7XNtpZQoigJaa3jvZ39kOTWnX9kTP4kppV4qHPLTZXMcx0XG+bjI4XDYhkjOeRsicwrGnxRZChbZjMhSuc0rwiLfIKJ9rsi7xVcTeXdx2OceefWo/c5fhEkixhjEGNH3PXLOIKKHuD0EPnv+7P2+7xFjhDFmHZG6rgEAbdtiGAYIIR5CSnm3L36LYRjQtu3d+Lu+RdnMvRbDMAzDMAzDMP+OL+KTT/t5dy01AAAAAElFTkSuQmCC";
        /// <summary>
        /// Points back at this control; setup assigns it, and both constructors call setup.
        /// </summary>
        public VC_ListView<T> ListView;
        public XmlNode Node;

        public bool HasData;
        object ScrollToObj;
        public MetaData Logic;

        /// <summary>
        /// Records or drops one item's selection under Key, indexed by the item's vOID. Items with
        /// a null or empty vOID are ignored, but Key's bucket is still created. An entry already
        /// saved follows the wrapper's IsSelected: it is updated when true and removed when false.
        /// A new entry is added only when the inner item's own IsSelected is true. Example: vOID
        /// "42" not yet saved and Item.IsSelected true, so the bucket gains "42".
        /// </summary>
        public void SaveSelected(WrappedSelection<ListViewData> selectedItem, string Key = Default)
        {
            // A null Key throws before any state changes.
            if (Key == null)
            {
                throw new ArgumentNullException("the save key name cannot be null");
            }

            ListViewData Item = selectedItem.Item;
            if (!SavedSelected.ContainsKey(Key))
            {
                SavedSelected.Add(Key, new Dictionary<string, ListViewData>());
            }
            if (Item != null && !string.IsNullOrEmpty(Item.vOID))
            {
                if (SavedSelected[Key].ContainsKey(Item.vOID))
                {
                    if (selectedItem.IsSelected)
                        SavedSelected[Key][Item.vOID] = Item;
                    else
                        SavedSelected[Key].Remove(Item.vOID);
                }
                else
                {
                    if (Item.IsSelected)
                        SavedSelected[Key].Add(Item.vOID, Item);
                }
            }
        }

        /// <summary>
        /// Delegates to SaveSelected, so the same key rules apply.
        /// </summary>
        public void UpdateSelected(WrappedSelection<ListViewData> selectedItem, string Key = Default)
        {
            SaveSelected(selectedItem, Key);
        }

        /// <summary>
        /// Maps a save key to the items saved under it; each inner dictionary is keyed by vOID, so
        /// one vOID appears at most once per key.
        /// </summary>
        public Dictionary<string, Dictionary<string,ListViewData>> SavedSelected { get;  set; } = new Dictionary<string, Dictionary<string, ListViewData>>();
        public bool ScrollEnabled = true;
        public string Tag = "";
        public string Name = "";
        /// <summary>
        /// Wrapped generic items that setup binds as ItemsSource; SelectAll, SelectNone and
        /// GetSelection work on these flags.
        /// </summary>
        public List<WrappedSelection<T>> WrappedItems = new List<WrappedSelection<T>>();
        private List<GroupedListViewDataModel> _items = new List<GroupedListViewDataModel>();
        private List<GroupedListViewDataModel> _allItems = new List<GroupedListViewDataModel>();

        internal int TemplateHeight = 50;
        private string _lastVOID = "";

        /// <summary>
        /// Switches the list to a grouped source. The work is queued on the main thread, as
        /// Xamarin.Forms requires for view changes, so the new source is not yet in place when this
        /// returns. The source is set to null first and then assigned, and BindingContext is
        /// pointed at the same array.
        /// </summary>
        public void SetItemsSource(GroupedListViewDataModel[] GroupItems)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                this.ItemsSource = null;
                this.ItemsSource = GroupItems;
                this.SetValue(BindingContextProperty, this.ItemsSource);
            });
        }

        public VC_ListView()
        {
            setup();
        }

        /// <summary>
        /// SetupList runs first because setup binds ItemsSource to the WrappedItems list object. In
        /// the other order, ItemsSource would stay on the empty initial list that SetupList then
        /// replaces.
        /// </summary>
        public VC_ListView(System.Collections.Generic.List<T> items)
        {
            SetupList(items);
            setup();
        }

        /// <summary>
        /// Binds the control to WrappedItems, showing rows with WrappedItemSelectionTemplate.
        /// Calling it after SetItemsSource switches back from the grouped source.
        /// </summary>
        public void setup()
        {
            ItemsSource = WrappedItems;
            ItemTemplate = new DataTemplate(typeof(WrappedItemSelectionTemplate));
            ListView = this;
        }

        /// <summary>
        /// Starts a load of more items when the row that just appeared is the last row of the
        /// grouped source. Example: groups {1,2} and {3} flatten to 1,2,3, so the last id is "3".
        /// When row 3 appears for the first time, the page reloads and GetMoreItems is called. Row
        /// 3 appearing again does nothing until a new last row exists.
        /// </summary>
        public void Appearing(object sender, ItemVisibilityEventArgs e)
        {
            // Logic is looked up lazily from the current page's PageLogic by Tag. If the page has
            // no entry for Tag, Logic stays null, the method returns below, and the lookup is
            // tried again on the next call.
            if (Logic == null)
            {
                var Page = GarnelorXamarinApplication.Instance.getCurrentPage();
                if (Page.PageLogic.ContainsKey(Tag))
                {
                    Logic = Page.PageLogic[Tag];
                }
            }

            // Nothing starts while a refresh is in progress, so rows appearing during a fetch are
            // ignored.
            if (IsRefreshing || e == null || Logic == null)
                return;

            Logic.ListNode.LastItem = sender;
            var id = "";
            try
            {
                // checks for loader
                if (ItemsSource.GetType() == typeof(GroupedListViewDataModel[]))
                {
                    GroupedListViewDataModel[] g = (GroupedListViewDataModel[])ItemsSource;

                    List<WrappedSelection<ListViewData>> items = new List<WrappedSelection<ListViewData>>();
                    foreach (GroupedListViewDataModel x in g) items.AddRange(x);

                    if (items.Count() > 1)
                    {
                        id = items[items.Count() - 1].Item.vOID;
                    }
                }

                // Exact type match, so other row types never trigger loading.
                if (e.Item.GetType() == typeof(WrappedSelection<ListViewData>))
                {
                    var listViewItem = (WrappedSelection<ListViewData>)e.Item;

                    // Fires only for the last row, and only once per distinct last vOID, because
                    // _lastVOID remembers the row that already triggered a load. Once more rows
                    // arrive, the new last vOID differs and can trigger again.
                    if (Logic != null
                        && string.Compare(listViewItem.Item.vOID, id) == 0
                        && string.Compare(listViewItem.Item.vOID, _lastVOID) != 0)
                    {
                        _lastVOID = listViewItem.Item.vOID;
                        // The list is marked refreshing and disabled before fetching, so the guard
                        // above blocks further triggers. This method clears both flags only in the
                        // catch block below.
                        IsRefreshing = true;
                        IsEnabled = false;
                        Logic.page.ContentApplication.getPageL(Logic.page.Name);
                        Logic.GetMoreItems();
                    }
                }
            }
            catch (Exception x)
            {
                // Any failure is logged with the page name and Logic tag when known. Refreshing is
                // then cleared and the list re-enabled, so loading can be retried.
                string pname = "Not found";
                string meta = "Not found";
                if (Logic != null)
                {
                    pname = Logic.page.Name;
                    meta = Logic.Tag;
                }
                GarneLorMods.Utilities.Log(x, "page:" + pname + " meta:" + meta + " Error converting e.Item (" +e.Item.GetType()+" to WrappedSelection<ListViewData>");
                IsRefreshing = false;
                IsEnabled = true;
            }
        }


        /// <summary>
        /// Wraps each item as unselected. This replaces the WrappedItems object, so a list already
        /// bound by setup keeps showing the old list until ItemsSource is set again.
        /// </summary>
        public void SetupList(List<T> items)
        {
            WrappedItems = items.Select(item => new WrappedSelection<T>{Item = item, IsSelected = false}).ToList();
        }

        private void SelectAll()
        {
            foreach (var item in WrappedItems)
                item.IsSelected = true;
        }

        private void SelectNone()
        {
            foreach (var item in WrappedItems)
                item.IsSelected = false;
        }

        /// <summary>
        /// Returns the underlying items of the selected wrappers in WrappedItems order; the list is
        /// empty when none are selected.
        /// </summary>
        public List<T> GetSelection()
        {
            return
                (from wrappedItem in WrappedItems where wrappedItem.IsSelected select wrappedItem.Item).ToList();
        }

        /// <summary>
        /// Reapplies the saved selections for key to the current rows and returns the matching
        /// wrappers. Each element of ItemsSource is cast to GroupedListViewDataModel, so this
        /// expects the grouped source from SetItemsSource. For every saved vOID, all groups are
        /// scanned. Each row that strEq matches gets both its wrapper and inner IsSelected set from
        /// the saved item, and is added once per saved id it matches. A missing or empty key
        /// returns an empty list.
        /// </summary>
        internal List<WrappedSelection<ListViewData>> LoadSelectSavedItems(string key)
        {
            var rnt = new List<WrappedSelection<ListViewData>>();
            if (SavedSelected.ContainsKey(key))
                if (SavedSelected[key].Count > 0)
                {
                    foreach(string id in SavedSelected[key].Keys)
                    {
                        foreach(var items in ItemsSource)
                        {
                            foreach( WrappedSelection<ListViewData> item in (GroupedListViewDataModel)items)
                            {
                                if(GarnelorXamarinApplication.strEq(item.Item.vOID, id, true))
                                {
                                    rnt.Add(item);
                                    item.IsSelected = 
                                        item.Item.IsSelected = SavedSelected[key][id].IsSelected;
                                }
                            }
                        }
                    }
                }
            return rnt;
        }
    }
}
