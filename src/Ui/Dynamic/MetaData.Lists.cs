/*
 * Turns node dictionaries into the grouped rows of a dynamic list view, following the action
 * settings held in ActionList. setupListViewData builds one ListViewData per node from the
 * ListViewBind bind pairs, sorts the rows, drops each into a bucket of StoreGroupItems and returns
 * the grouped items. LimitString, cleanDate, UpdateFilterBy, GetShortByValue and getCutsomNumber
 * each handle one part of that pass. onLoad runs GetHotList first, which may replace nodes and
 * rebuild the groups, and then handles the onLoad sub-actions. GroupBy, FilterBy, StoreGroupItems,
 * GroupItems, nodes and listData are shared fields that these methods read and overwrite, so the
 * order of calls decides what the list shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using LandeTec.Application;
using LandeTec.Application.ActionLogic;
using LandeTec.Database;
using LandeTec.Database.Models;
using LandeTec.nodes;
using LandeTec.Ui.Controls;
using LandeTec.Utilities;
using Xamarin.Forms;

namespace LandeTec.Ui.Dynamic
{
    using Utilities = LandeTec.GarneLorMods.Utilities;

    public partial class MetaData
    {
        /// <summary>
        /// Builds the grouped rows from nodeToDisplay, which is keyed by node number. A node
        /// becomes a row only when ActionList has a ListViewBind entry; without one, no rows are
        /// added at all. The row fields come from the bind list, read as (command, column) pairs.
        /// For example, bind "str1,name,img1,icon" appends the node's name value to str1 and loads
        /// its icon value as img1. Any exception inside the main try is logged, and the method
        /// still returns getGroupItems().
        /// </summary>
        private GroupedListViewDataModel[] setupListViewData(Dictionary<int, Dictionary<string, string>> nodeToDisplay, bool resetFilter = true) { // setup data to update Listview
            // Fresh buckets for this build. Rows that match no group end up in the last bucket.
            StoreGroupItems = getGroupListArray();
            // Set once any node carries the GroupBy column. It turns on sorting by GroupByValue
            // for all rows.
            bool hasAlpha = false;
            bool hasHeader = true;
            // hasLimit and listLimit are set by strLimit and keep their values for the later nodes
            // in the loop. A strLimit that fails to parse turns truncation off and leaves
            // listLimit at 0.
            bool hasLimit = false;
            int listLimit = 50;
            try
            { // setup list views content
                List<ListViewData> data = new List<ListViewData>();
                // The key order of nodeToDisplay is the starting row order. OrderBy keeps it for
                // ties, and "d" reverses it when no sort runs.
                foreach ( int i in nodeToDisplay.Keys)
                {
                    ListViewData listData = new ListViewData("", Tag, PageName);
                    listData.XMLNodeNum = i;
                    listData.id = i;
                    // Every row starts subscribed to the page's check handler. A titletype row
                    // removes it again below.
                    listData.checkbox.CheckedChanged += page.OnCheck;
                    Dictionary < string, string> n1 = nodeToDisplay[i];
                    listData.raw = n1;
                    // Holds a column name to regroup by, resolved for this node from the page's
                    // current state. Empty means GroupBy is kept.
                    string shortBy = "";
                    if (ActionList.ContainsKey("ListViewBind"))
                    {
                        // The bind settings are read again for each node, so the filterBy and
                        // shortBy lookups run once per node against whatever the page holds at
                        // that moment.
                        Dictionary < string, string > lvLink = ActionRoute.GetSubActions(ActionList, "ListViewBind");
                        // Passes null when no filterBy is configured, so FilterBy keeps its
                        // current value.
                        UpdateFilterBy(lvLink.ContainsKey("filterBy") ? ActionRoute.GetPrams(lvLink["filterBy"]) : null);
                        // Selection starts false and becomes true for selectAll. A select pair in
                        // bind can then override it for this node.
                        listData.IsSelected = false;
                        if (lvLink.ContainsKey("shortBy"))
                        {
                            shortBy = GetShortByValue(ActionRoute.GetPrams(lvLink["shortBy"]));
                        }
                        if (lvLink.ContainsKey("selectAll"))
                        {
                            listData.IsSelected = true;
                        }
                        if (lvLink.ContainsKey("strLimit"))
                        {
                            // For example, strLimit "20" gives hasLimit true and listLimit 20,
                            // while "abc" gives hasLimit false.
                            hasLimit = Int32.TryParse(lvLink["strLimit"], out listLimit);
                        }
                        // Any value other than "false" (in any case) keeps the group headers on.
                        if (lvLink.ContainsKey("hasHeader") && String.Compare(lvLink["hasHeader"], "false", true) == 0)
                        {
                            hasHeader = false;
                        }
                        if (lvLink.ContainsKey("bind"))
                        {
                            // Once a titletype pair has matched, later select pairs in the same
                            // bind list are skipped, so the order of entries in bind matters.
                            bool foundTitle = false;
                            string[] bind = ActionRoute.GetPrams(lvLink["bind"]);
                            // Each command word is followed by its argument. The ++j in each case
                            // consumes that argument, so the loop resumes at the next command
                            // word.
                            for (int j = 0; j < bind.Length; j++)
                            {
                                try
                                {
                                    // Command words are lowercased before matching; column names
                                    // are used exactly as given. n1[...] throws
                                    // KeyNotFoundException when the node lacks the column. The
                                    // catch below then logs bind[j], which by then already points
                                    // at the column name.
                                    switch (bind[j].ToLower())
                                    {
                                        case "oid":
                                            // vOID is trimmed and assigned, not appended like the
                                            // str fields.
                                            listData.vOID = n1[bind[++j]].Trim();
                                            break;
                                        case "checkbox":
                                            // Appended, so several checkbox pairs concatenate
                                            // their column values.
                                            listData.checkbox.value += n1[bind[++j]];
                                            break;
                                        case "str1":
                                            // Each str pair appends the value plus a space,
                                            // truncated on its own. Binding str1 to a first-name
                                            // column and then a last-name column gives "First Last
                                            // " with a trailing space. With strLimit 10, a
                                            // 14-character value plus its space is cut to 7
                                            // characters followed by "...".
                                            listData.str1 += LimitString(n1[bind[++j]] + " ", hasLimit, listLimit);
                                            break;
                                        case "str2":
                                            listData.str2 += LimitString(n1[bind[++j]] + " ", hasLimit, listLimit);
                                            break;
                                        case "str3":
                                            listData.str3 += LimitString(n1[bind[++j]] + " ", hasLimit, listLimit);
                                            break;
                                        case "str4":
                                            listData.str4 += LimitString(n1[bind[++j]] + " ", hasLimit, listLimit);
                                            break;
                                        case "str5":
                                            listData.str5 += LimitString(n1[bind[++j]] + " ", hasLimit, listLimit);
                                            break;
                                        case "str6":
                                            listData.str6 += LimitString(n1[bind[++j]] + " ", hasLimit, listLimit);
                                            break;
                                        case "str7":
                                            listData.str7 += LimitString(n1[bind[++j]] + " ", hasLimit, listLimit);
                                            break;
                                        case "str8":
                                            listData.str8 += LimitString(n1[bind[++j]] + " ", hasLimit, listLimit);
                                            break;
                                        case "str9":
                                            listData.str9 += LimitString(n1[bind[++j]] + " ", hasLimit, listLimit);
                                            break;
                                        case "str10":
                                            listData.str10 += LimitString(n1[bind[++j]] + " ", hasLimit, listLimit);
                                            break;
                                        case "str11":
                                            listData.str11 += LimitString(n1[bind[++j]] + " ", hasLimit, listLimit);
                                            break;
                                        case "str12":
                                            listData.str12 += LimitString(n1[bind[++j]] + " ", hasLimit, listLimit);
                                            break;
                                        case "str13":
                                            listData.str13 += LimitString(n1[bind[++j]] + " ", hasLimit, listLimit);
                                            break;
                                        case "str14":
                                            listData.str14 += LimitString(n1[bind[++j]] + " ", hasLimit, listLimit);
                                            break;
                                        case "str15":
                                            listData.str15 += LimitString(n1[bind[++j]] + " ", hasLimit, listLimit);
                                            break;
                                        case "str16":
                                            listData.str16 += LimitString(n1[bind[++j]] + " ", hasLimit, listLimit);
                                            break;
                                        case "str17":
                                            listData.str17 += LimitString(n1[bind[++j]] + " ", hasLimit, listLimit);
                                            break;
                                        case "str18":
                                            listData.str18 += LimitString(n1[bind[++j]] + " ", hasLimit, listLimit);
                                            break;
                                        case "str19":
                                            listData.str19 += LimitString(n1[bind[++j]] + " ", hasLimit, listLimit);
                                            break;
                                        case "str20":
                                            listData.str20 += LimitString(n1[bind[++j]] + " ", hasLimit, listLimit);
                                            break;
                                        // An empty or null colour value leaves the row's bgcolor
                                        // as it was.
                                        case "bg":
                                        case "bgcolor":
                                            string item = n1[bind[++j]];
                                            if (string.IsNullOrEmpty(item))
                                                break;
                                            listData.bgcolor = item;
                                            break;
                                        // Filter binding is skipped when resetFilter is false, or
                                        // when cReset marks filter as not to be reset.
                                        case "filter":
                                            if (!(resetFilter) || (cReset.ContainsKey("filter") && !cReset["filter"]))
                                            {
                                                break;
                                            }

                                            // The value is appended to the row's filter text.
                                            // FilterBy is then set to the column name itself,
                                            // replacing any value UpdateFilterBy produced for this
                                            // node.
                                            listData.filter += n1[bind[++j]];
                                            FilterBy = bind[j];
                                            break;
                                        case "page":
                                        case "setpage":
                                            listData.setPage = n1[bind[++j]];
                                            break;
                                        case "alert":
                                            // The node's value is used as a key into the cached
                                            // images. An unknown key throws, and the catch below
                                            // logs it.
                                            listData.img1 = CachedServerData.CachedImage[n1[bind[++j]]];
                                            break;
                                        case "img1":
                                            // ImageTransform builds the image source from the
                                            // node's value.
                                            listData.img1 = ImageTransform.GetImageSource(n1[bind[++j]]);
                                            break;
                                        case "img2":
                                            listData.img2 = ImageTransform.GetImageSource(n1[bind[++j]]);
                                            break;
                                        case "img3":
                                            listData.img3 = ImageTransform.GetImageSource(n1[bind[++j]]);
                                            break;
                                        case "img4":
                                            listData.img4 = ImageTransform.GetImageSource(n1[bind[++j]]);
                                            break;
                                        case "img5":
                                            listData.img5 = ImageTransform.GetImageSource(n1[bind[++j]]);
                                            break;
                                        case "img6":
                                            listData.img6 = ImageTransform.GetImageSource(n1[bind[++j]]);
                                            break;
                                        case "img7":
                                            listData.img7 = ImageTransform.GetImageSource(n1[bind[++j]]);
                                            break;
                                        case "img8":
                                            listData.img8 = ImageTransform.GetImageSource(n1[bind[++j]]);
                                            break;
                                        case "img9":
                                            listData.img9 = ImageTransform.GetImageSource(n1[bind[++j]]);
                                            break;
                                        case "img10":
                                            listData.img10 = ImageTransform.GetImageSource(n1[bind[++j]]);
                                            break;
                                        case "img11":
                                            listData.img11 = ImageTransform.GetImageSource(n1[bind[++j]]);
                                            break;
                                        case "img12":
                                            listData.img12 = ImageTransform.GetImageSource(n1[bind[++j]]);
                                            break;
                                        case "img13":
                                            listData.img13 = ImageTransform.GetImageSource(n1[bind[++j]]);
                                            break;
                                        case "img14":
                                            listData.img14 = ImageTransform.GetImageSource(n1[bind[++j]]);
                                            break;
                                        case "img15":
                                            listData.img15 = ImageTransform.GetImageSource(n1[bind[++j]]);
                                            break;
                                        case "img16":
                                            listData.img16 = ImageTransform.GetImageSource(n1[bind[++j]]);
                                            break;
                                        case "img17":
                                            listData.img17 = ImageTransform.GetImageSource(n1[bind[++j]]);
                                            break;
                                        case "img18":
                                            listData.img18 = ImageTransform.GetImageSource(n1[bind[++j]]);
                                            break;
                                        case "img19":
                                            listData.img19 = ImageTransform.GetImageSource(n1[bind[++j]]);
                                            break;
                                        case "img20":
                                            listData.img20 = ImageTransform.GetImageSource(n1[bind[++j]]);
                                            break;
                                        // The argument is split on '=' as column=value=fontSize,
                                        // optionally followed by =icon=iconColumn. When the node's
                                        // column equals the value, the row becomes a
                                        // non-selectable header. For example,
                                        // "kind=section=18=icon=pic" turns every node whose kind
                                        // is section into a header with iFontSize 18 and
                                        // headerIcon loaded from its pic column.
                                        case "titletype":
                                            string[] t1 = bind[++j].Split('=');
                                            if (t1.Length > 1 && n1.ContainsKey(t1[0]) && GarnelorXamarinApplication.strEq(t1[1], n1[t1[0]], true))
                                            {
                                                foundTitle = true;
                                                listData.select = null;
                                                if (!string.IsNullOrEmpty(listData.str1))
                                                {
                                                    // The header takes whatever str1 had gathered from
                                                    // bind pairs that came before titletype, so str1
                                                    // must be bound earlier in the list.
                                                    listData.header = listData.str1;
                                                    listData.str1 = "";
                                                }
                                                // Removing the handler added at creation means that
                                                // checking a header row does not reach page.OnCheck.
                                                listData.checkbox.CheckedChanged -= page.OnCheck;
                                                listData.selectable = false;
                                                int fontSize = 22;
                                                // Only a parsed size is applied. If parsing fails,
                                                // iFontSize keeps the value the row already had.
                                                if (int.TryParse(t1[2], out fontSize)) // tries to set font size
                                                {
                                                    listData.iFontSize = fontSize;
                                                }
                                                if (t1.Length > 3 && String.Compare(t1[3], "icon", true) == 0)
                                                {
                                                    // The icon is loaded only when the named icon column
                                                    // exists in this node.
                                                    if (!string.IsNullOrEmpty(t1[4]) && n1.ContainsKey(t1[4]))
                                                    {
                                                        listData.headerIcon = ImageTransform.GetImageSource(n1[t1[4]]);
                                                    }
                                                }

                                            }
                                            break;
                                        // The argument names a column whose value "true", compared
                                        // through strEq, selects the row. When the node lacks that
                                        // column, selectAll decides instead.
                                        case "select":
                                            if (!foundTitle)
                                            {
                                                listData.IsSelected = false;
                                                string colTosel = bind[++j];
                                                if (n1.ContainsKey(colTosel))
                                                {
                                                    if (GarnelorXamarinApplication.strEq("true", n1[colTosel], true))
                                                    { 
                                                        listData.IsSelected = true;
                                                    }
                                                }
                                                else if (lvLink.ContainsKey("selectAll"))
                                                {
                                                    listData.IsSelected = true;
                                                }
                                            }
                                            else
                                            {
                                                // Skips the select argument so the loop stays
                                                // aligned on command words.
                                                j++;
                                            }
                                            break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Each failed command is logged and the loop moves on, so one
                                    // missing column does not drop the whole row.
                                    Utilities.Log("Node not found in call from Page: " + page.Name + " Tag: " + Tag +" Node:" +bind[j] +" Message:"+ex.Message);
                                }
                            }

                        }
                        // dateMethod runs after all bind pairs. It therefore reformats the
                        // assembled str text, including the trailing space that each bind added.
                        if (lvLink.ContainsKey("dateMethod"))
                        {
                            string[] methods = ActionRoute.GetPrams(lvLink["dateMethod"]);
                            for (int j =0;j<methods.Length;j++)
                            {
                                try { 
                                // Unlike bind, field names here are matched case-sensitively and
                                // take no argument.
                                switch( methods[j])
                                {
                                    case "str1":
                                        listData.str1 = cleanDate(listData.str1);
                                        break;
                                    case "str2":
                                        listData.str2 = cleanDate(listData.str2);
                                            break;
                                    case "str3":
                                        listData.str3 = cleanDate(listData.str3);
                                        break;
                                    case "str4":
                                        listData.str4 = cleanDate(listData.str4);
                                        break;
                                    case "str5":
                                        listData.str5 = cleanDate(listData.str5);
                                        break;
                                    case "str6":
                                        listData.str6 = cleanDate(listData.str6);
                                        break;
                                    case "str7":
                                        listData.str7 = cleanDate(listData.str7);
                                        break;
                                    case "str8":
                                        listData.str8 = cleanDate(listData.str8);
                                        break;
                                    case "str9":
                                        listData.str9 = cleanDate(listData.str9);
                                        break;
                                    case "str10":
                                        listData.str10= cleanDate(listData.str10);
                                        break;
                                    case "str11":
                                        listData.str11 = cleanDate(listData.str11);
                                        break;
                                    case "str12":
                                        listData.str12 = cleanDate(listData.str12);
                                        break;
                                    case "str13":
                                        listData.str13 = cleanDate(listData.str13);
                                        break;
                                    case "str14":
                                        listData.str14 = cleanDate(listData.str14);
                                        break;
                                    case "str15":
                                        listData.str15 = cleanDate(listData.str15);
                                        break;
                                    case "str16":
                                        listData.str16 = cleanDate(listData.str16);
                                        break;
                                    case "str17":
                                        listData.str17 = cleanDate(listData.str17);
                                        break;
                                    case "str18":
                                        listData.str18 = cleanDate(listData.str18);
                                        break;
                                    case "str19":
                                        listData.str19 = cleanDate(listData.str19);
                                        break;
                                    case "str20":
                                        listData.str20 = cleanDate(listData.str20);
                                        break;

                                }
                            }
                                catch (Exception e)
                                {
                                    // A failing field is logged, and the remaining fields are
                                    // still processed.
                                    Utilities.Log(e.ToString());
                                }

                            }
                    }
                        // Rows are grouped by the node's GroupBy value. When shortBy names a
                        // column this node also has, the GroupBy field itself switches to that
                        // column. The switch persists for later nodes and for the bucketing below.
                        if ((n1 != null) && (n1.ContainsKey(GroupBy)))
                        {
                            listData.GroupByValue = n1[GroupBy];
                            if (!(string.IsNullOrEmpty(shortBy))&& listData.raw.ContainsKey(shortBy))
                            {
                                GroupBy = shortBy;
                                listData.GroupByValue = listData.raw[GroupBy];
                            }
                            hasAlpha = true;
                        }
                        // Rows are added only inside the ListViewBind branch.
                        data.Add(listData);
                    }
                }
                // config defaults to empty, so the lookups below fall back to ascending order and
                // first-character bucketing.
                Dictionary<string, string> config = new Dictionary<string, string>();
                if (ActionList.ContainsKey("config"))
                {
                    config = ActionRoute.GetSubActions(ActionList, "config");
                }
                // Only "d", in any case, reverses the rows; any other value keeps ascending order.
                string orderBy = config.ContainsKey("orderBy") ? config["orderBy"] : "a";
                if (hasAlpha)
                {
                    // OrderBy is stable, so rows with equal GroupByValue keep their input order.
                    data = data.OrderBy(o => o.GroupByValue).ToList();
                }
                if (String.Compare(orderBy, "d", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // The reversal also runs when no sort happened, which simply flips the input
                    // order.
                    data.Reverse();
                }
                foreach (ListViewData d in data)
                {
                    // The wrapper carries the selection state worked out for the row, so the list
                    // view starts from it.
                    var item = new WrappedSelection<ListViewData>
                    {
                        Item = d,
                        IsSelected = d.IsSelected,
                    };
                    // With headers on and the GroupBy column present, config ListGroup plus
                    // default routes the value through getCutsomNumber. Otherwise
                    // Utilities.GetAlphabetNumber picks a bucket from the value's first character.
                    // Rows without the column, or all rows when headers are off, go to the last
                    // bucket.
                    if ((d.raw != null) && d.raw.ContainsKey(GroupBy) && hasHeader)
                    {
                        if (config.ContainsKey("ListGroup") && config.ContainsKey("default"))
                        {
                            StoreGroupItems[getCutsomNumber(d.raw[GroupBy])].Add(item);
                        }
                        else
                        {
                            StoreGroupItems[Utilities.GetAlphabetNumber(d.raw[GroupBy].Substring(0, 1))].Add(item);
                        }
                    }
                    else
                    {
                        StoreGroupItems[StoreGroupItems.Length - 1].Add(item);
                    }
                    // listData here is the field, because the row variable went out of scope with
                    // the first loop. This method appends to the field and never clears it.
                    listData.Add(item);

                    // When GroupBy is longer than one character and this is a listView, the view
                    // switches to HeaderCell group headers. This runs once per row, and any
                    // failure to set the template is ignored.
                    if (GroupBy.Length > 1 && GarnelorXamarinApplication.strEq(Type, "listView", true))
                    {
                        VC_ListView<ListViewData> t2 = (VC_ListView<ListViewData>)page.getView(Tag);
                        if (t2 != null)
                        {
                            try
                            {
                                t2.GroupHeaderTemplate = new Xamarin.Forms.DataTemplate(typeof(HeaderCell));
                            }
                            catch
                            {

                            }
                        }
                    }
                }

                // Stored rows are added after the sort, so they keep their own order and are not
                // reversed.
                if (ActionList.ContainsKey("ListViewBind"))
                {
                    Dictionary<string, string> lvLink = ActionRoute.GetSubActions(ActionList, "ListViewBind");
                    if (lvLink.ContainsKey("loadStored"))
                    {
                        string[] loadLocal = ActionRoute.GetPrams(lvLink["loadStored"]);
                        foreach(string item in loadLocal)
                        {
                            switch (item)
                            {
                                // Each stored assessment becomes a row with its name in str1,
                                // "Stored" in str3 and its table id as id. An id that Int32.Parse
                                // rejects throws to the outer catch, which stops the remaining
                                // rows.
                                case "getAssessments":
                                    List<Dictionary<string, string>> assessments = DatabaseHelper.Instance.getAssessments();
                                    foreach (Dictionary<string, string> assessment in assessments)
                                    {
                                        ListViewData listData = new ListViewData("", Tag, PageName);
                                        listData.str1 = assessment[StoredAssessmentTable.NAME];
                                        listData.str3 = "Stored";
                                        listData.id = Int32.Parse(assessment[StoredAssessmentTable.ID]);
                                        var item1 = new WrappedSelection<ListViewData>
                                        {
                                            Item = listData,
                                        };
                                        // Stored rows go to the bucket that getCutsomNumber maps
                                        // "Local" to, or to the last bucket. They are not
                                        // subscribed to the check handler.
                                        StoreGroupItems[getCutsomNumber("Local")].Add(item1);
                                        this.listData.Add(item1);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Logged once for the whole build. Rows already added stay in their buckets.
                Utilities.Log("Exception setting up MetaPage view on Page: " + page.Name + " Tag: "+ Tag + " Message:" + e.Message);
            }
            // The grouped result is rebuilt from StoreGroupItems even after an exception, so a
            // partly built list can still be shown.
            GroupItems = getGroupItems(); // setup items
            ListNode.UpdateGroupByOrder(GroupItems);
            return GroupItems;
        }

        /// <summary>
        /// When a limit is set and str is longer than it, str is cut to exactly limit characters,
        /// the last three being "...". For example, limit 8 applied to "Keyboard " (9 characters)
        /// gives "Keybo...". A limit below 3 makes Substring throw; that is logged and str is
        /// returned whole.
        /// </summary>
        private string LimitString(string str, bool haslimit, int limit)
        {
            if (haslimit && str.Length > limit)
            {
                try
                {
                    str = str.Substring(0, limit - 3);
                    str += "...";
                }
                catch (Exception e)
                {
                    Utilities.Log(e.Message);
                }
            }
            return str;
        }

        /// <summary>
        /// Resolves a new FilterBy from (source, name) pairs: key reads page.SavedData and tag
        /// reads a view's value on the page. For example, "key,region" with a saved region of
        /// "North" sets FilterBy to "North". FilterBy changes only when the final candidate is not
        /// null.
        /// </summary>
        private void UpdateFilterBy(string[] updateFilterPrams)
        {
            if (updateFilterPrams == null)
            {
                return;
            }
            string newFilter = null;
            for (int i = 0; i < updateFilterPrams.Length; i++)
            {
                // Words other than key and tag consume only themselves, so the next element is
                // read as a source word.
                switch (updateFilterPrams[i])
                {
                    case "key":
                        // A missing saved key is skipped. Its name was already consumed by ++i,
                        // and the loop's own increment moves on to the next pair.
                        if (!page.SavedData.ContainsKey(updateFilterPrams[++i]))
                        {
                            continue;
                        }
                        newFilter = page.SavedData[updateFilterPrams[i]];
                        break;
                    case "tag":
                        if (page.viewlist.ContainsKey(updateFilterPrams[++i]))
                        {
                            string tag = updateFilterPrams[i];
                            newFilter = page.getValueForTag(tag);
                            // getValueForTag returning the tag name itself counts as no value. The
                            // candidate is reset to null, discarding anything an earlier pair
                            // found.
                            if (String.Compare(tag, newFilter) == 0)
                            {
                                newFilter = null;
                            }
                        }
                        break;
                }
            }
            if (newFilter != null)
            {
                FilterBy = newFilter;
            }
        }

        /// <summary>
        /// Resolves the column used to regroup rows, from (source, name) pairs like UpdateFilterBy.
        /// Returns "" when prams is null or nothing resolves. Later pairs overwrite earlier
        /// results, even when a tag resolves to "".
        /// </summary>
        private string GetShortByValue(string[] prams)
        {
            string shortBy = "";
            if (prams == null)
            {
                return shortBy;
            }
            for (int i = 0; i < prams.Length; i++)
            {
                string key = prams[i];
                switch (key)
                {
                    case "key":
                        if (!page.SavedData.ContainsKey(prams[++i]))
                            continue;
                        shortBy = page.SavedData[prams[i]];
                        break;
                    case "tag":
                        // Unlike UpdateFilterBy, the tag's value is read without first checking
                        // that the view is in the page's viewlist.
                        string tag = prams[++i];
                        shortBy = page.getValueForTag(tag);
                        if (String.Compare(shortBy, tag) == 0)
                        {
                            shortBy = "";
                        }
                        break;
                    case "getPage":
                    case "page":
                        // The page lookup result is discarded here; only the page name is
                        // consumed.
                        page.ContentApplication.getPageL(prams[++i]);
                        break;
                    default:
                        // Any other word is treated as the start of a pair, and its argument is
                        // skipped.
                        i++;
                        break;
                }
            }
            return shortBy;
        }

        /// <summary>
        /// For each selected item, every updateNode sub-action passes the item to a target list
        /// view's UpdateSelected. The parameters are (word, value) pairs: page or getPage picks the
        /// page, key, saveKey or saveNodeKey gives the key (default "default"), and tag names the
        /// view (default this Tag). For example, "page,Summary,tag,picked" updates the view tagged
        /// picked on page Summary under key "default".
        /// </summary>
        private void OnSelectionSet(Dictionary<string, string> subActions, List<WrappedSelection<ListViewData>> SelectedItems)
        {
            foreach (WrappedSelection<ListViewData> trackedDataItem in SelectedItems)
            {
                foreach (string action in subActions.Keys)
                {
                    if (action == "updateNode")
                    {
                        // The parameters are parsed again for each selected item, each time
                        // starting from this page and this Tag.
                        string[] pramSend = ActionRoute.GetPrams(subActions["updateNode"]);
                        string key = "default";
                        Page page = this.page;
                        string where = Tag;
                        for (int i = 0; i < pramSend.Length; i++)
                        {
                            switch (pramSend[i])
                            {
                                case "getPage":
                                case "page":
                                    page = this.page.ContentApplication.getPageL(pramSend[++i]);
                                    break;
                                case "saveKey":
                                case "key":
                                case "saveNodeKey":
                                    key = pramSend[++i];
                                    break;
                                case "tag":
                                    where = pramSend[++i];
                                    break;
                            }
                        }
                        // A null page skips the update for this item.
                        if (page != null)
                        {
                            View globallistView;
                            globallistView = page.getView(where);
                            // The exact type comparison means only a VC_ListView<ListViewData>
                            // itself is updated, not a subclass of it.
                            if (globallistView.GetType() == typeof(VC_ListView<ListViewData>))
                            {
                                ((VC_ListView<ListViewData>)globallistView).UpdateSelected(trackedDataItem, key);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Swaps in the list reference itself, so later appends from setupListViewData go straight
        /// into newData.
        /// </summary>
        public void setListView(List<WrappedSelection<ListViewData>> newData)
        {
            this.listData = newData;
        }

        /// <summary>
        /// Turns a YYYY-MM-DDThh:mm style value into DD/MM/YYYY by dropping everything from 'T' on
        /// and reversing the dash-separated parts. Null becomes "", and text without '-' is
        /// returned unchanged.
        /// </summary>
        private string cleanDate(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                str = "";
            }
            if (str.Contains('-'))
            {
                try { 
                // Without a 'T' the whole text is kept, so a bound value "YYYY-MM-DD " with its
                // trailing space becomes "DD /MM/YYYY".
                string[] dateArr = str.Split('T');
                str = dateArr[0];
                dateArr = str.Split('-');
                // With fewer than three dash parts this index throws after str was already cut at
                // 'T', so the cut text is returned and the error is logged.
                str = dateArr[2] + "/" + dateArr[1] + "/" + dateArr[0];
                }
                catch(Exception e)
                {
                    Utilities.Log("Exception parsing date string on Page: " + page.Name + " Tag:"+ Tag +" Message:" + e.Message);
                }
            }
            return str;
        }

        /// <summary>
        /// Maps a group value to a bucket index. config ListGroup lists (bucket, value) pairs, so a
        /// value is first translated to its bucket name. Then the first bucket whose FirstInitial
        /// matches through strEq is chosen, falling back to the last bucket. For example, ListGroup
        /// "L,Local" sends "Local" to the bucket whose FirstInitial is L.
        /// </summary>
        private int getCutsomNumber(string v)
        {
            int num = -1;
            int last = StoreGroupItems.Length - 1;
            Dictionary<string, string> maps = new Dictionary<string, string>();
            if (ActionList.ContainsKey("config"))
            {
                Dictionary<string, string> Actions = ActionRoute.GetSubActions(ActionList, "config");
                if(Actions.ContainsKey("ListGroup"))
                {
                    string[] parms = ActionRoute.GetPrams(Actions["ListGroup"]);
                    for(int i =0;i<parms.Length;i++)
                    {
                        String key = parms[i];
                        // The second item of each pair becomes the dictionary key, so a repeated
                        // value makes Add throw an ArgumentException to the caller. The map is
                        // rebuilt on every call.
                        maps.Add(parms[++i], key);
                    }
                }
            }
            if (maps.ContainsKey(v))
            {
                v = maps[v];
            }
            // A value with no mapping is compared against FirstInitial as it stands.
            for (int i = 0; i < StoreGroupItems.Length; i++)
            {
                if (GarnelorXamarinApplication.strEq(v, StoreGroupItems[i].FirstInitial,true))
                {
                    num = i;
                    break;
                }
            }
            if (num == -1)
                num = last;
            return num;
        }

        /// <summary>
        /// Loads stored content named by getHTML and routes it by type: the XML type goes to
        /// onUpdate, and HTML or htm becomes the source of this tag's WebView. Without a type, the
        /// loaded content is not used. An empty result is logged.
        /// </summary>
        private void GetHTML(Dictionary<string, string> action)
        {
            if (action.ContainsKey("getHTML"))
            {
                string html = DatabaseHelper.Instance.getHTMLData(action["getHTML"]);
                if (!string.IsNullOrEmpty(html))
                {
                    // handle html things
                    if (action.ContainsKey("type"))
                    {
                        // The type is lowercased before matching, so the MetaData constants are
                        // compared against lowercase text.
                        switch (action["type"].ToLower())
                        {
                            case MetaData.XML:
                                // Returning here ends the method; the other cases break out and
                                // reach the end the same way.
                                onUpdate(html);
                                return;
                            case MetaData.HTML:
                            case "htm":
                                if (GarnelorXamarinApplication.strEq(Type, "WebView",true))
                                {
                                    // The cast relies on the Type check above: only a WebView
                                    // metadata reaches it.
                                    WebView webview = (WebView)page.getView(Tag);
                                    HtmlWebViewSource htmlsrc = new HtmlWebViewSource();
                                    htmlsrc.Html = html;
                                    webview.Source = htmlsrc;
                                }
                                else
                                {
                                    // Any other metadata type leaves the HTML unused and only logs
                                    // the mismatch.
                                    Utilities.Log("Onload: HTML require the metadata type to be set as webview " + action["type"] + " for Application: " + Settings.AppID + " MetaData: " + Tag + " Page: " + page.Name);
                                }
                                break;
                            default:
                                Utilities.Log("Onload have not been implemented to handle " + action["type"]);
                                break;
                        }
                    }
                }
                else
                {
                    Utilities.Log("HTML/JS/XML Setup issue for Application: " + Settings.AppID + " Action: " + action["getHTML"]);
                }
            }
        }

        /// <summary>
        /// Runs the load-time actions in a fixed order: the hot list first, then the onLoad
        /// sub-actions getHTML, method, get, loadEx with getex, and appTest. Each runs only when
        /// its key is present.
        /// </summary>
        public void onLoad()
        {
            if (ActionList.ContainsKey("codetostring"))
            {
                ActionRoute.GetSubActions(ActionList, "codetostring");
            }
            // GetHotList reads ActionList itself and may replace nodes and rebuild the groups
            // before the onLoad actions run.
            GetHotList(ActionList);
            if (ActionList.ContainsKey("onLoad"))
            {
                Dictionary<string, string> action = ActionRoute.GetSubActions(ActionList, "onLoad");
                GetHTML(action);
                if (action.ContainsKey("method"))
                {
                    // Only the first parameter names the method, lowercased. getapplist is the
                    // only one handled; others are ignored.
                    string method = ActionRoute.GetPrams(action["method"])[0].ToLower();
                    switch (method)
                    {
                        case "getapplist":
                            // The view for Tag is cast to VC_StackLayout and filled by the page's
                            // home page builder.
                            VC_StackLayout stack = (VC_StackLayout)page.getView(Tag);
                            page.getHomePage(stack);
                            break;
                    }
                }
                if (action.ContainsKey("get"))
                {
                    // The get parameters are (name, value) pairs. "method" supplies the method
                    // name and all other pairs go into the request dictionary; for example,
                    // "method,list,id,7" gives m1 "list" and m2 {id: "7"}. A repeated name makes
                    // Dictionary.Add throw.
                    string[] prams = ActionRoute.GetPrams(action["get"]);
                    string m1 = "";
                    Dictionary<string, string> m2 = new Dictionary<string, string>();
                    for (int i = 0; i < prams.Length; i++)
                    {
                        if (prams[i].Equals("method"))
                        {
                            m1 = prams[++i];
                        }
                        else
                        {
                            m2.Add(prams[i], prams[++i]);
                        }
                    }
                    // A new VcareCore sends the request, with this MetaData passed along as the
                    // object to update.
                    VcareCore core = new VcareCore();
                    core.update(m1, m2, this, false);
                }
                if (action.ContainsKey("loadEx")&& action.ContainsKey("getex"))
                {
                    // getex names the external nodes to load. Each loadEx value is then looked up
                    // first among those external nodes, then in page.SavedData, and otherwise used
                    // as literal text. For example, "method,save,user,uid" sends uid's external
                    // value if there is one, else its saved value, else the text "uid".
                    string[] prams = ActionRoute.GetPrams(action["getex"]);
                    Dictionary<string, string> exNodes = new Dictionary<string, string>();
                    exNodes = page.getExtranalNodes(prams);
                    string[] sendMeta = ActionRoute.GetPrams(action["loadEx"]);
                    Dictionary<string, string> m2 = new Dictionary<string, string>();
                    string m1 = "";
                    for (int i = 0; i < sendMeta.Length; i++)
                    {
                        if (sendMeta[i].Equals("method"))
                        {
                            m1 = sendMeta[++i];
                        }
                        else if(exNodes.ContainsKey(sendMeta[i+1]))
                        {
                            m2.Add(sendMeta[i], exNodes[sendMeta[++i]]);
                        }
                        else if(page.SavedData.ContainsKey(sendMeta[i+1]))
                        {
                            m2.Add(sendMeta[i], page.SavedData[sendMeta[++i]]);
                        }
                        else
                        {
                            m2.Add(sendMeta[i], sendMeta[++i]);
                        }
                    }
                    VcareCore core = new VcareCore();
                    core.update(m1, m2, this, false);
                }
                if (action.ContainsKey("appTest")) {
                    // appTest hides and disables this button while GarnelorApplications holds
                    // three or fewer entries. The view must be in the page's viewlist and Type
                    // must be button.
                    if (GarnelorXamarinApplication.GarnelorApplications.Count <= 3 && page.viewlist.ContainsKey(Tag) && GarnelorXamarinApplication.strEq(Type,"button", true))
                    {
                        VC_Button gobtn = (VC_Button)page.viewlist[Tag];
                        gobtn.IsEnabled = false;
                        gobtn.IsVisible = false;
                    }
                }
            }
        }
            /// <summary>
            /// Replaces nodes with a hot list fetched by list name and key, rebuilds the groups and
            /// refreshes this tag's view. getPage chooses the page used for the key lookups and
            /// falls back to this page when it returns null.
            /// </summary>
            private void GetHotList(Dictionary<string, string> actionList)
        {
            if (ActionList.ContainsKey("getHotList"))
            {
                Dictionary<string, string> action = ActionRoute.GetSubActions(ActionList, "getHotList");
                string hn = "";
                string key = "default";
                Page newpage = action.ContainsKey("getPage") ? page.ContentApplication.getPageL(action["getPage"]) : page;
                if (newpage == null)
                {
                    newpage = page;
                }
                if (action.ContainsKey("hotList"))
                {
                    hn = action["hotList"];
                    // int.Parse throws on a non-numeric limit, and nothing here catches it.
                    int limit = action.ContainsKey("limit") ? int.Parse(action["limit"]) : 100;
                    // Without add, the key stays "default". With several add parameters, the key
                    // joins the values of each tag or key pair; for example, "tag,search,key,user"
                    // gives the search view's value followed by the saved user value. A single
                    // parameter is taken as one tag name. An empty result falls back to "default".
                    if (action.ContainsKey("add"))
                    {
                        key = "";
                        string[] prams = ActionRoute.GetPrams(action["add"]);
                        if (prams.Length > 1)
                        {
                            // A getPage pair changes the page for the pairs after it only; earlier
                            // pairs have already read their values.
                            for (int i = 0; i < prams.Length; i++)
                            {
                                if (GarnelorXamarinApplication.strEq(prams[i], "getPage", true))
                                {
                                    // An unknown page name falls back to this page.
                                    newpage = page.ContentApplication.getPageL(prams[++i]) ?? page;
                                }
                                else if (GarnelorXamarinApplication.strEq(prams[i], "tag", true))
                                {
                                    key += newpage.getValueForTag(prams[++i]);
                                }
                                else if (GarnelorXamarinApplication.strEq(prams[i], "key", true) && newpage.SavedData.ContainsKey(prams[i + 1]))
                                {
                                    key += newpage.SavedData[prams[++i]];
                                }
                            }
                        }
                        else
                        {
                            key = newpage.getValueForTag(action["add"]);
                        }
                        if (key.Length < 1)
                        {
                            key = "default";
                        }
                    }
                    // StoreGroupItems is reset before the fetch so the rebuild starts from fresh
                    // buckets. The view refreshed is on this page, even when getPage chose another
                    // one.
                    HotLists hotlist = new HotLists();
                    StoreGroupItems = getGroupListArray();
                    this.nodes = hotlist.getHotList(Settings.AppID, hn, key, limit);
                    this.GroupItems = setupListViewData(true);
                    page.updateView(Tag);
                }
                else
                {
                    Utilities.Log("Hot list name missing on Page: " + page.Name + " Tag: "+ Tag);
                }
            }
        }

        /// <summary>
        /// Returns the node stored under num, or a new empty dictionary that is not added to nodes.
        /// </summary>
        public Dictionary<string, string> getNode(int num)
        {
            if(this.nodes.ContainsKey(num))
            {
                return this.nodes[num];
            }
            return new Dictionary<string, string>();
        }

        public void OnSelection(int nodeNum)
        {
            if (ActionList.ContainsKey("onSelection"))
            {
                Dictionary<string, string> action = ActionRoute.GetSubActions(ActionList, "onSelection");
                foreach (string actionName in action.Keys)
                {
                    switch (actionName)
                    {
                        case "setPage":
                            break;
                    }
                }
            }
            else
            {
                // Thrown whenever ActionList has no onSelection entry, so callers must configure
                // one before reporting a selection.
                throw new InvalidOperationException("MetaData " + Tag + " Does not contain actions for onSelection");
            }
        }

        /// <summary>
        /// Looks up the toSend value of the node whose toDisplay value equals data, using a
        /// case-sensitive ordinal comparison. Every node is scanned without stopping, so with
        /// duplicates the last match in enumeration order wins. Returns "" when nothing matches or
        /// the match lacks toSend.
        /// </summary>
        public string getSendValue(string data)
        {
            string ret = "";
            foreach (int i in this.nodes.Keys)
            {
                if (nodes[i].ContainsKey(toDisplay))
                {
                    Dictionary<string, string> node = nodes[i];
                    if (node[toDisplay].Equals(data) && node.ContainsKey(toSend))
                    {
                        ret = node[toSend];
                    }
                }
            }
            return ret;
        }
    }
}
