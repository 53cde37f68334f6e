/*
 * Handles a page's hot-list entries, saved values, view lookup and hiding, size, appearing,
 * disappearing and beacon events, list-selection stepping and swipe dispatch. Most work goes
 * through PageLogic, which maps a view tag to its MetaData, and viewlist, which maps a tag to its
 * view. Lists such as UpdateOnRotation, UpdateOnAppearing and BeaconsList choose which tags are
 * refreshed at each event. The list selection is kept in ExtralId for the list tagged ExtralTag;
 * the step methods wrap from last to first and back, and UpdateNode makes the older step methods
 * ignore calls for two seconds after any step. Swipes arrive through ISwipeCallBack and run the
 * click action of each view registered with AddSwipLogic for that direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LandeTec.Application.ActionLogic;
using LandeTec.Interfaces;
using LandeTec.Models.Transfer;
using LandeTec.nodes;
using LandeTec.Ui.Controls;
using LandeTec.Ui.Models;
using LandeTec.GarneLorMods;
using Xamarin.Forms;

namespace LandeTec.Ui.Dynamic
{
    using Utilities = LandeTec.GarneLorMods.Utilities;
    public partial class Page : ContentPage, ISwipeCallBack
    {
        /// <summary>
        /// Does nothing unless the actions hold "addToHotList". Its sub-actions name the list
        /// ("hotList", required), an optional source page ("getPage", falling back to this page
        /// when absent or not found), an optional "limit" (default 100, parsed with int.Parse so a
        /// non-number throws) and an optional "add" that builds the entry key; without "add" the
        /// key is "default".
        /// </summary>
        public void AddToHotList(Dictionary<string, string> actions, Dictionary<string, string> data, string tag)
        {
            if (actions.ContainsKey("addToHotList"))
            {
                Dictionary<string, string> prams = ActionRoute.GetSubActions(actions, "addToHotList");
                string name = "";
                string key = "default";

                Page page = (prams.ContainsKey("getPage")) ? ContentApplication.getPageL(prams["getPage"]) : this;
                if (page == null)
                {
                    page = this;
                }

                if (prams.ContainsKey("hotList"))
                {
                    name = prams["hotList"];
                    int limit = (prams.ContainsKey("limit")) ? int.Parse(prams["limit"]) : 100;
                    if (prams.ContainsKey("add"))
                    {
                        key = "";
                        // The "add" value is split here; a single parameter is a tag name, while
                        // several are read as kind and value pairs.
                        string[] pdat = ActionRoute.GetPrams(prams["add"]);
                        if (pdat.Length > 1)
                        {
                            //Making grapKeyFrom Multiple Sources
                            for (int i = 0; i < pdat.Length; i++)
                            {
                                // Each recognised kind consumes the next item as its value:
                                // "getPage" switches the source page for the pairs that follow,
                                // "tag" appends that page's value for the tag, and "key" appends
                                // the page's SavedData entry. A "key" whose entry is absent, or an
                                // unknown kind, consumes nothing, so its value is examined as a
                                // kind next. Example: getPage, Home, tag, city, key, id gives
                                // Home's city value followed by Home's saved id.
                                if (GarnelorXamarinApplication.strEq(pdat[i], "getPage", true))
                                {
                                    page = ContentApplication.getPageL(pdat[++i]) ?? this;
                                }
                                else if (GarnelorXamarinApplication.strEq(pdat[i], "tag", true))
                                {
                                    key += (page.getValueForTag(pdat[++i]));
                                }
                                else if (GarnelorXamarinApplication.strEq(pdat[i], "key", true) && page.SavedData.ContainsKey(pdat[i + 1]))
                                {
                                    key += page.SavedData[pdat[++i]];
                                }
                            }
                        }
                        else
                        {
                            // A single parameter is treated as a tag on the page chosen by
                            // "getPage", or this page when none was chosen.
                            key = page.getValueForTag(prams["add"]);
                        }
                        // An empty result, for example from tags whose values are empty, falls
                        // back to "default".
                        if (key.Length < 1)
                        {
                            key = "default";
                        }
                    }
                    HotLists hotlist = new HotLists();
                    // The entry is saved under the app id, list name and key, then the list is
                    // read back with the limit.
                    hotlist.saveToHotList(Settings.AppID, name, key, data);
                    hotlist.getHotList(Settings.AppID, name, key, limit);
                }
                else
                {
                    Utilities.Log("Hot list name missing on Page: " + this.Name + " Tag: " + tag);
                }
            }
        }


        //Saving Values
        public void setSaveData(string key, string value)
        {
            if (value == null)
            {
                value = ""; //Cant Save null values in dictionary
            }
            // Inserts or overwrites, so repeated saves of a key keep only the latest value.
            if (SavedData.ContainsKey(key))
            {
                SavedData[key] = value;
            }
            else
            {
                SavedData.Add(key, value);
            }
        }

        /// <summary>
        /// Same rules as setSaveData, applied to the display copy kept in SavedDataDispay.
        /// </summary>
        public void setSaveDataDisplay(string key, string value)
        {
            if (value == null)
            {
                value = ""; //Cant Save null values in dictionary
            }
            if (SavedDataDispay.ContainsKey(key))
            {
                SavedDataDispay[key] = value;
            }
            else
            {
                SavedDataDispay.Add(key, value);
            }
        }

        public bool HasView(string tag)
        {
            return viewlist.ContainsKey(tag);
        }

        /// <summary>
        /// Returns null for an unknown tag instead of throwing.
        /// </summary>
        public View getView(string tag)
        {
            if (viewlist.ContainsKey(tag))
            {
                return viewlist[tag];
            }

            return null;
        }

        /// <summary>
        /// Only tags that have both an "onHide" action and a view are touched. Passing true
        /// restores them. Passing false disables each one and, according to its "action"
        /// sub-action, dims it to half opacity ("fade") or hides it ("hide"); any other or absent
        /// action changes only IsEnabled.
        /// </summary>
        public void SetHiden(bool isEnabled)
        {
          
            foreach (var tag in PageLogic.Keys)
            {
                MetaData data = PageLogic[tag];
                if (data.getActionList().ContainsKey("onHide") && viewlist.ContainsKey(tag))
                {
                    View view = viewlist[tag];
                    var actions = ActionRoute.GetSubActions(data.getActionList(), "onHide");
                    if (actions.ContainsKey("action"))
                    {
                        switch (actions["action"])
                        {
                            case "fade":
                                view.Opacity = (isEnabled) ? 1.0 : 0.5;
                                break;
                            case "hide":
                                view.IsVisible = (isEnabled);
                                break;
                        }
                    }
                    view.IsEnabled = (isEnabled);
                }
            
            }
        }



        /// <summary>
        /// Shared by every page; the -100 start values differ from the first reported size, so the
        /// first allocation is treated as a change.
        /// </summary>
        public static PageLayoutData PageData = new PageLayoutData(-100, -100);
        public static double CurrentWidth = -1;
        public static bool IsDialogShowing { get;  protected set; } = false;



        /// <summary>
        /// Runs the rotation refresh only when the size differs from the shared PageData, for
        /// example when 400x800 turns into 800x400 on rotation. Because PageData is static, another
        /// page allocated later at the same size sees no change and does not refresh its
        /// UpdateOnRotation tags.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // This is the earliest you can get any actual height/width
            // of any element on the page.
            if (width != PageData.PageWidth || height != PageData.PageHeight)
            {
                PageData = new PageLayoutData(width, height);

                foreach (var tag in UpdateOnRotation)
                {
                    if (PageLogic.ContainsKey(tag))
                    {
                        PageLogic[tag].OrientationUpdated();
                    }
                }
            }
        }


        public void updateBar()
        {
        }

        //Beacons
        public void UpdateBeaconsViews(List<EstimoteBeacon> data)
        {
            try
            {
                // Refreshes at most once every 15 seconds: BeaconsRest moves forward after each
                // refresh, and data arriving earlier is dropped. An exception from one view's
                // update is logged and skips the remaining views for this round.
                if (BeaconsRest < DateTime.Now)
                {
                    
                    foreach (var tag in BeaconsList)
                    {
                        if (PageLogic.ContainsKey(tag))
                        {
                            PageLogic[tag].UpdateBeaconDisplay(data); ;
                        }
                    }
                    BeaconsRest = DateTime.Now.AddSeconds(15);
                }
            }
            catch (Exception ex)
            {
                Utilities.Log("Exception: " + ex );
            }

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (ScrollView != null)
            {
                // The scroll offset is stored and later passed to ScrollToAsync on iOS.
                LastScrollViewY = ScrollView.ScrollY;
            }
        }

        /// <summary>
        /// Each time the page comes into view, UpdateViews restores the scroll position on iOS and
        /// refreshes the UpdateOnAppearing views.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            UpdateViews();
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; the scroll is restored without
        /// animation and only on iOS.
        /// </summary>
        public async void ReturnScrollAsync()
        {
            if (Settings.os == Settings.IOS)
            {
                if (ScrollView != null)
                {
                   await ScrollView.ScrollToAsync(LastScrollViewX, LastScrollViewY, false);
                }
            }
            
        }
        public void UpdateViews()
        {
            base.OnAppearing();
            if(Settings.os == Settings.IOS)
            {
                if (ScrollView != null)
                {
                    ReturnScrollAsync();
                }
            }
            // Only tags in UpdateOnAppearing that also have logic are refreshed; a tag whose
            // actions mention "landScape" or "portrait" also has its orientation handler rerun.
            foreach (string key in UpdateOnAppearing) { 
                if (PageLogic.ContainsKey(key))
                {
                    PageLogic[key].update();
                    // You should NOT need OrientationUpdate. You would USUALLY 
                    // only use it when implementing your swipe.
                    if (PageLogic[key].getActionList().ContainsKey("landScape") || PageLogic[key].getActionList().ContainsKey("portrait"))
                    {
                        PageLogic[key].OrientationUpdated();
                    }
                }
            }

        }

        public enum MoveTo { Next, Previous}
      

        #region Node Logic 


        public enum UrlUpdateStatus { NoChange, UrlUpdated, urlNameNotFound, NoNameOrUrlFound}
       
        //For grouped lists -- if node propigate does not work
        private int getNextExralFromGroupColl(MetaData meta, int currentExId)
        {
            // Walks the grouped list one item forward from cGroupIndex, which holds the stored
            // group and position, and returns the new item's id. It returns -1 when there are no
            // groups or when the item at the stored position is not currentExId, and cGroupIndex
            // is left as it was.
            int newId = -1;

            if (meta.GroupItems.Length > 0)
            {
                int currentGroup = meta.cGroupIndex[0];
                int currentPosisition = meta.cGroupIndex[1];
                var group = meta.GroupItems[currentGroup];
                var cData = group[currentPosisition];

                int targetGroup = 0;
                int targetPosisition = 0;

                if (cData.Item.id == currentExId)
                {
                    // The next item comes from the same group if possible, otherwise from the
                    // first item of the next group. After the last item of the last group both
                    // targets stay 0, so the walk wraps to the first item of the first group.
                    // Example: with groups of 3 and 2 items, (0,2) moves to (1,0) and (1,1) moves
                    // to (0,0).
                    int lastPossitionCount = group.Count;
                    int numberOfGroups = meta.GroupItems.Length;
                    

                    //Lets grap data from the next group
                    if (currentPosisition + 1 < lastPossitionCount)
                    {
                        targetPosisition = currentPosisition + 1;
                        targetGroup = currentGroup;
                    }
                    else if (currentGroup + 1 < numberOfGroups) //Can we go any furtherr
                    {
                        targetGroup = currentGroup + 1;
                    }

                    newId = meta.GroupItems[targetGroup] [targetPosisition].Item.id;

                    // cGroupIndex changes only on success, so it stays matched to the id returned.
                    meta.cGroupIndex[0] = targetGroup;
                    meta.cGroupIndex[1] = targetPosisition;

                    return newId;
                }
                else
                {
                    return newId;
                }
            }
            else
            {
                return newId;
            }
        }
        //For grouped lists -- if node propigate does not work
        private int getPreExralFromGroupColl(MetaData meta, int currentExId)
        {
            int newId = -1;

            if (meta.GroupItems.Length > 0)
            {
                int currentGroup = meta.cGroupIndex[0];
                int currentPosisition = meta.cGroupIndex[1];
                var group = meta.GroupItems[currentGroup];
                var cData = group[currentPosisition];
                int targetGroup = 0;
                int targetPosisition = 0;

                // Mirror of the forward walk: the previous item in the same group, else the last
                // item of the previous group, else the last item of the last group. Example: with
                // groups of 3 and 2 items, (1,0) moves to (0,2) and (0,0) moves to (1,1). It
                // returns -1 under the same conditions as the forward walk.
                if (cData.Item.id == currentExId)
                {                     
                    //Lets grap data from the next group
                    if (currentPosisition - 1 >= 0)
                    {
                        targetPosisition = currentPosisition - 1;
                        targetGroup = currentGroup;
                    }
                    else if (currentGroup - 1 >= 0) //Can we go any furtherr
                    {
                        targetGroup = currentGroup - 1;
                        targetPosisition = meta.GroupItems[targetGroup].Count - 1;
                    }
                    else
                    {
                        //We cisle 
                        targetGroup = meta.GroupItems.Length - 1;
                        targetPosisition = meta.GroupItems[targetGroup].Count - 1;
                    }

                    newId = meta.GroupItems[targetGroup][targetPosisition].Item.id;

                    meta.cGroupIndex[0] = targetGroup;
                    meta.cGroupIndex[1] = targetPosisition;

                    return newId;
                }
                else
                {
                    return newId;
                }
            }
            else
            {
                return newId;
            }
        }

        [Obsolete("this method results in a synk issue")]
        public void nextExNode(string page, bool isGroup = false)
        {
            // Steps are throttled: a call within two seconds of the last step, including a step
            // made by UpdateListViewSelectTo, is ignored.
            if (UpdateNode < DateTime.Now)
            {
                UpdateNode = DateTime.Now.AddSeconds(2);
                // The named page must exist. The selection is read from and written to that page,
                // and the result is also copied into this page's ExtralId.
                Page pNode = ContentApplication.getPageL(page);
                if (pNode.PageLogic.ContainsKey(pNode.ExtralTag))
                {
                    MetaData treeData = pNode.PageLogic[pNode.ExtralTag];
                    if (!isGroup)
                    {
                        if (treeData.GetNodes() != null && treeData.GetNodes().Count > 0)
                        {
                            // Plain lists wrap through the remainder: with 4 nodes, id 3 becomes
                            // 0.
                            pNode.ExtralId = (pNode.ExtralId + 1) % (treeData.GetNodes().Count);
                            if (pNode.ExtralId > treeData.GetNodes().Count)
                            {
                                pNode.ExtralId = 0;
                            }
                            ExtralId = pNode.ExtralId;
                        }
                    }
                    else
                    {
                        // Grouped lists try the group walk first; a -1 result or any exception
                        // from it falls back to the plain step over all nodes.
                        try
                        {
                            int newId = getNextExralFromGroupColl(treeData, pNode.ExtralId);
                            if (newId > -1)
                            {
                                pNode.ExtralId = newId;
                                ExtralId = newId;
                            }
                            else
                            {
                                if (treeData.GetNodes() != null && treeData.GetNodes().Count > 0)
                                {
                                    pNode.ExtralId = (pNode.ExtralId + 1) % (treeData.GetNodes().Count);
                                    if (pNode.ExtralId > treeData.GetNodes().Count)
                                    {
                                        pNode.ExtralId = 0;
                                    }
                                    ExtralId = pNode.ExtralId;
                                }
                            }
                        }
                        catch
                        {
                            if (treeData.GetNodes() != null && treeData.GetNodes().Count > 0)
                            {
                                pNode.ExtralId = (pNode.ExtralId + 1) % (treeData.GetNodes().Count);
                                if (pNode.ExtralId > treeData.GetNodes().Count)
                                {
                                    pNode.ExtralId = 0;
                                }
                                ExtralId = pNode.ExtralId;
                            }
                        }
                    }

                }
            }
        }

        [Obsolete("this method results in a synk issue")]
        public void previousExNode(string page, bool isGroup = false)
        {
            if (UpdateNode < DateTime.Now)
            {
                UpdateNode = DateTime.Now.AddSeconds(2);
                Page pNode = ContentApplication.getPageL(page);
                if (pNode.PageLogic.ContainsKey(pNode.ExtralTag))
                {
                    MetaData treeData = pNode.PageLogic[pNode.ExtralTag];
                    if (!isGroup)
                    {
                        if (treeData.GetNodes() != null && treeData.GetNodes().Count > 0)
                        {
                            // C#'s remainder keeps the sign, so stepping back from 0 gives -1,
                            // which becomes the last index: with 4 nodes, id 0 becomes 3.
                            pNode.ExtralId = (pNode.ExtralId - 1) % (treeData.GetNodes().Count);
                            if (pNode.ExtralId < 0)
                            {
                                pNode.ExtralId = treeData.GetNodes().Count - 1;
                            }
                            ExtralId = pNode.ExtralId;
                        }
                    }
                    else //This is a gruped list view
                    {
                        // Same fallback order as the forward step: group walk first, then the
                        // plain step on -1 or on an exception.
                        try
                        {
                            int newId = getPreExralFromGroupColl(treeData, pNode.ExtralId);
                            if (newId > -1)
                            {
                                pNode.ExtralId = newId;
                                ExtralId = newId;
                            }
                            else
                            {
                                if (treeData.GetNodes() != null && treeData.GetNodes().Count > 0)
                                {
                                    pNode.ExtralId = (pNode.ExtralId - 1) % (treeData.GetNodes().Count);
                                    if (pNode.ExtralId < 0)
                                    {
                                        pNode.ExtralId = treeData.GetNodes().Count - 1;
                                    }
                                    ExtralId = pNode.ExtralId;
                                }
                            }
                        }
                        catch
                        {
                            if (treeData.GetNodes() != null && treeData.GetNodes().Count > 0)
                            {
                                pNode.ExtralId = (pNode.ExtralId - 1) % (treeData.GetNodes().Count);
                                if (pNode.ExtralId < 0)
                                {
                                    pNode.ExtralId = treeData.GetNodes().Count - 1;
                                }
                                ExtralId = pNode.ExtralId; 
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Unlike the older step methods this one is not throttled, but it starts the two-second
        /// hold that makes them ignore calls. It returns true unless an exception occurs, for
        /// example when there is no logic for ExtralTag or the calling page is not found; the
        /// exception is then logged and false is returned.
        /// </summary>
        public bool UpdateListViewSelectTo(MoveTo move, string callingPageName = "")
        {            
            bool result = false;

            UpdateNode = DateTime.Now.AddSeconds(2);
            result = true;
            try
            {
                MetaData treeData = PageLogic[ExtralTag];

                int newIndexNumber = ExtralId;
                
                // When the nodes were grouped and ordered, NodesGroupByOrderNodes maps a displayed
                // index (key) to the original node index (value); the step is taken on the
                // original index, wrapped, and mapped back. Example: with the map {0:5, 1:3, 2:4},
                // 6 nodes and ExtralId 2, the original index is 4, Next gives 5, and the key for 5
                // is 0. If no key maps to the result, FirstOrDefault yields the key type's
                // default.
                if (treeData.NodesGroupByOrderNodes.Count > 0)
                {
                    //Had to group and order by this much
                    //This is used to change the group index to org index
                    newIndexNumber = treeData.NodesGroupByOrderNodes[newIndexNumber];

                    //Get new indes for the selected listview item
                    switch (move)
                    {
                        case MoveTo.Next:
                            newIndexNumber = newIndexNumber + 1;
                            break;
                        case MoveTo.Previous:
                            newIndexNumber = newIndexNumber - 1;
                            break;
                    }

                    //This is to test if the index fuzes when move
                    newIndexNumber = newIndexNumber > treeData.GetNodes().Count - 1 ? 0 : newIndexNumber;
                    newIndexNumber = newIndexNumber < 0 ? treeData.GetNodes().Count - 1 : newIndexNumber;

                    //Converts org id to the grouped id with reference
                    newIndexNumber = treeData.NodesGroupByOrderNodes.FirstOrDefault(x => x.Value == newIndexNumber).Key;

                    //Update the ex id
                    ExtralId = newIndexNumber;

                }
                else //This is for normal generations
                {
                    //Get new indes for the selected listview item
                    switch (move)
                    {
                        case MoveTo.Next:
                            newIndexNumber = newIndexNumber + 1;
                            break;
                        case MoveTo.Previous:
                            newIndexNumber = newIndexNumber - 1;
                            break;
                    }

                    // With no nodes the step is computed but not stored, so ExtralId keeps its
                    // value. Example with 3 nodes: Next from 2 gives 3, which wraps to 0, and
                    // Previous from 0 gives -1, which wraps to 2.
                    if (treeData.GetNodes() != null && treeData.GetNodes().Count > 0)
                    {
                        switch (move)
                        {
                            case MoveTo.Next:
                                {
                                    ExtralId = newIndexNumber > treeData.GetNodes().Count - 1 ? 0 : newIndexNumber;
                                }
                                break;
                            case MoveTo.Previous:
                                {
                                    ExtralId = newIndexNumber < 0 ? treeData.GetNodes().Count - 1 : newIndexNumber;

                                }
                                break;
                        }
                    }

                }
                
                ///Was a call from a listview
                if (!string.IsNullOrEmpty(callingPageName))
                {
                    // The new selection is copied to the calling page, that page is set through
                    // SetCleanPageAsync, and whichever page getPage then returns gets the same
                    // selection before the app refreshes.
                    Page callingPage = ContentApplication.getPageL(callingPageName);

                    callingPage.ExtralId = ExtralId;
                    callingPage.ExtralTag = ExtralTag;
                    callingPage.ExtralPageName = ExtralPageName;
                    
                    ContentApplication.SetCleanPageAsync(callingPageName);

                    Page currentPage = ContentApplication.getPage();

                    currentPage.ExtralId = ExtralId;
                    currentPage.ExtralTag = ExtralTag;
                    currentPage.ExtralPageName = ExtralPageName;

                    GarnelorXamarinApplication.Instance.RefreshPage();
                }
            }
            catch (Exception e)
            {
                Utilities.Log("Exception UpdateListViewSelectTo", Name + " UpdateListViewSelectTo :" + e.Message,e );
                result = false;
            }
 
            return result;
        }


        public bool PreviousNode(string callingPageName = "")
        {
            return false;
        }
        #endregion Node Logic


        # region Swipe_Page

        /// <summary>
        /// Both overlay views must be registered, because getView returns null for an unknown tag
        /// and setting IsVisible on null throws.
        /// </summary>
        public void StopShowing()
        {
            getView("loadingOverLay").IsVisible = false;
            getView("loadingOverLayBackground").IsVisible = false;
        }

        public void SwipView(View view)
        {
            // Every view except one whose exact type is VC_ListView<ListViewData> gets a
            // SwipeListener built with this page; the exact type comparison means subclasses of
            // that list still get one.
            if (view.GetType() != typeof(VC_ListView<ListViewData>))
            {
                var sLis = new SwipeListener(view, this);
            }
        }

        /// <summary>
        /// Each swipe direction maps to its own action key: left to "swipLeft", right to
        /// "swipRight", top to "swipUp", bottom to "swipDown" and no swipe to "nothingswiped".
        /// </summary>
        public void onLeftSwipe(View view)
        {
            Swiped("swipLeft");
        }

        public void onRightSwipe(View view)
        {
            Swiped("swipRight");
        }

        public void onTopSwipe(View view)
        {
            Swiped("swipUp");
        }

        public void onBottomSwipe(View view)
        {
            Swiped("swipDown");
        }
        public void onNothingSwiped(View view)
        {
            Swiped("nothingswiped");
        }

        
        private void Swiped(string direction)
        {
            
            // Every registered view whose actions contain the direction key is checked; only its
            // "meta" sub-action is read, and an "onclick" parameter, in any letter case, runs that
            // view's click action by its tag.
            foreach (MetaData item in SwipData.Values)
            {
                if (item.getActionList().ContainsKey(direction))
                {
                    
                    var actions = ActionRoute.GetSubActions(item.getActionList(), direction);
                    foreach (var action2 in actions.Keys)
                    {
                        if (action2 == "meta")
                        {
                            var pars = ActionRoute.GetPrams(actions[action2]);
                            foreach (var par in pars)
                            {
                                switch (par.ToLower())
                                {
                                    case "onclick":
                                        this.action(item.Tag);
                                        break;
                                    case "update":
                                        break;
                                }
                            }
                        }
                    }
                }
            }

        }


        /// <summary>
        /// Registers by tag, and registering the same tag again replaces the earlier data, so each
        /// tag is acted on once per swipe.
        /// </summary>
        public void AddSwipLogic(MetaData data) {
            if (SwipData.ContainsKey(data.Tag))
            {
                SwipData[data.Tag] = data;
            }
            else
            {
                SwipData.Add(data.Tag, data);
            }
        }


        #endregion Swipe_Page
    }
}
