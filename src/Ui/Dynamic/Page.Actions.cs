/*
 * Runs the page actions whose parameters arrive as flat string arrays, usually pairs of a keyword
 * followed by its value, read by stepping an index and consuming the value with ++i. The actions
 * refresh the client URL list, switch pages or run page logic, show, hide, focus and clear views,
 * blank saved data, and write a page's form to XML. Most methods act on shared per-page state:
 * viewlist maps tags to views, PageLogic maps tags to MetaData, and SavedData with SavedDataDispay
 * hold saved values. A "page" or "getPage" keyword retargets later keywords to another page
 * through ContentApplication.getPageL, so it must come before the tags it should affect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.IO;
using LandeTec.Interfaces;
using LandeTec.Network;
using LandeTec.Models;
using LandeTec.Application;
using LandeTec.Application.ActionLogic;
using LandeTec.nodes;
using LandeTec.Database;
using LandeTec.Ui.Controls;
using CheckBox = XLabs.Forms.Controls.CheckBox;

namespace LandeTec.Ui.Dynamic
{
    public partial class Page : ContentPage, ISwipeCallBack
    {
        /// <summary>
        /// Walks the refresh parameters looking for a "method" keyword. Only the value "url"
        /// (compared ignoring case) does anything.
        /// </summary>
        void RefreshAction(string[] actionPrams)
        {
            #region cases
            for (int i = 0; i < actionPrams.Length; i++)
            {
                string vCase = actionPrams[i].ToLower();
                switch (vCase)
                {
                    case "method":
                        // ++i consumes the value after "method", so a trailing "method" with
                        // nothing after it throws IndexOutOfRangeException.
                        if (string.Compare(actionPrams[++i], "url", true) == 0)
                        {
                            // The activation code saved in settings is the key for fetching the
                            // client URL list. When it is empty, only the "Failed to find Key"
                            // alert is shown and nothing is refreshed.
                            string key = DatabaseHelper.Instance.getSavedSetting("activation_code", "");
                            var dict = new Dictionary<string, string>();
                            dict.Add("ok", "Ok");
                            if (!string.IsNullOrEmpty(key))
                            {
                                // Each UrlUpdateStatus value gets its own alert. Whatever the
                                // status, updateAll and RefreshPage(true) run afterwards so the
                                // page reflects the rewritten URL data.
                                var status = UpdateURL(key);
                                if (status == UrlUpdateStatus.NoChange)
                                {
                                    onClickAlertAsync("URL", "refreashing the URL List completed.", "Cancel", dict);
                                }
                                else if (status == UrlUpdateStatus.NoNameOrUrlFound)
                                {
                                    onClickAlertAsync("Url Error", "Failed to find ether the URL or the Url Name please select the correct database from the setting page.", "Cancel", dict);
                                }
                                else if (status == UrlUpdateStatus.urlNameNotFound)
                                {
                                    onClickAlertAsync("Url name change", "The name of the system you are connect to has be updated.", "Cancel", dict);
                                }
                                else if (status == UrlUpdateStatus.UrlUpdated)
                                {
                                    onClickAlertAsync("URL updated", "The URL for this tablet has changed if this is unepected please contact your I.T. or GarneLor support.", "Cancel", dict);
                                }
                                updateAll();
                                GarnelorXamarinApplication.Instance.RefreshPage(true);
                            }
                            else
                            {
                                onClickAlertAsync("Refresh Action", "Failed to find Key", "Cancel", new Dictionary<string, string>());
                            }
                        }

                        break;
                }
            }
            #endregion
        }

        /// <summary>
        /// Downloads the client URL list for the key, replaces the locally stored client URLs with
        /// it, and reports how it relates to the saved server URL and URL name. If a list entry has
        /// the same urlname as Settings.URLName but a different URL, that URL becomes the new
        /// server URL. Example: saved client_server "A" and saved urlname "N"; the list holds one
        /// item with URL "B" and urlname "N", and Settings.URLName is "N". Then updatedUrl is true,
        /// foundUrl is false, foundUrlName is true, and the result is UrlUpdated.
        /// </summary>
        public UrlUpdateStatus UpdateURL(string key)
        {
            var status = UrlUpdateStatus.NoChange;
            bool foundUrlName = false;
            bool foundUrl = false;
            bool updatedUrl = false;


            // With an empty key the loop never runs, so both found flags stay false and the method
            // returns NoNameOrUrlFound.
            if (!string.IsNullOrEmpty(key))
            {
                var list = Operations.GetClientUrls(key);
                var currentURL = helper.getSavedSetting("client_server", "");
                var newUrl = "";
                var currentUrlName = helper.getSavedSetting("urlname", "");
                // The client data is cleared before the loop, so after it the stored application
                // URLs and URLs match the downloaded list exactly.
                ClientDatabaseHelper.Instance.ClearClientData();
                foreach (var item in list)
                {
                    // If several entries match, each one overwrites newUrl, so the last matching
                    // entry becomes the new server URL.
                    if (string.Compare(item.URL, currentURL) != 0 && string.Compare(item.urlname, Settings.URLName) == 0)
                    {
                        updatedUrl = true;
                        status = UrlUpdateStatus.UrlUpdated;
                        newUrl = item.URL;
                    }
                    if (string.Compare(item.URL, currentURL) == 0)
                    {
                        foundUrl = true;
                    }
                    if (string.Compare(item.urlname, currentUrlName) == 0)
                    {
                        foundUrlName = true;
                    }

                    ClientDatabaseHelper.Instance.SaveApplicationUrl(item.urlname.Trim(), item.app_version.Trim(), item.app_id.Trim(), key);
                    ClientDatabaseHelper.Instance.SaveUrl(item.urlname.Trim(), item.URL.Trim(), key, item.servertype, item.color);
                }
                // The new URL is saved to the database and also written to
                // Settings.GARNELOR_SERVER_URL, so the running app uses it without a reload.
                if (updatedUrl)
                {
                    DatabaseHelper.Instance.SaveServerUrl(newUrl);
                    Settings.GARNELOR_SERVER_URL = newUrl;
                }

            }

            // These assignments run in order, so later ones win: UrlUpdated beats
            // NoNameOrUrlFound, which beats urlNameNotFound, which beats NoChange.
            if (!foundUrlName) { status = UrlUpdateStatus.urlNameNotFound; }
            if (!foundUrlName && !foundUrl) { status = UrlUpdateStatus.NoNameOrUrlFound; }
            if (updatedUrl) { status = UrlUpdateStatus.UrlUpdated; }

            return status;
        }

        /// <summary>
        /// Runs in one of two modes. When key is "logic" and the action list has a "logic" entry,
        /// the node parameter is resolved to a value and the matching MetaData's Logic runs.
        /// Otherwise key is treated as a page name and passed to ContentApplication.setPage. The
        /// page is refreshed in either case.
        /// </summary>
        void ActionSetPage(string key, Dictionary<string, string> actionList, bool updateAll = true)
        {
            if (GarnelorXamarinApplication.strEq(key, "logic", true) && actionList.ContainsKey("logic"))
            {
                var logList = ActionRoute.GetSubActions(actionList, "logic");
                if (logList.ContainsKey("node"))
                {
                    // Only the first node parameter is used. "popupmenu" is replaced by the
                    // current popupMenuValue. A name that is a SavedData key is replaced by its
                    // saved value. Any other name is used as it is.
                    string pageName = ActionRoute.GetPrams(logList["node"])[0];
                    if (pageName == "popupmenu")
                    {
                        pageName = popupMenuValue;
                    }
                    else if (SavedData.ContainsKey(pageName))
                    {
                        pageName = SavedData[pageName];
                    }

                    if (logList.ContainsKey("options"))
                    {
                        var options = ActionRoute.GetPrams(logList["options"]);
                        var optionDict = new Dictionary<string, string>();

                        // Options are value-to-tag pairs. Example: options Yes, tagA, No, tagB
                        // give {Yes: tagA, No: tagB}, so a resolved value of "No" runs
                        // PageLogic["tagB"].Logic(). A single option gives an empty map. An odd
                        // count throws on options[++i], and a repeated value makes Dictionary.Add
                        // throw.
                        if (options.Length > 1)
                        {
                            for (int i = 0; i < options.Length; i++)
                            {
                                optionDict.Add(options[i], options[++i]);
                            }
                        }

                        // Nothing runs when the resolved value has no option or the mapped tag has
                        // no MetaData on this page.
                        if (optionDict.ContainsKey(pageName) && PageLogic.ContainsKey(optionDict[pageName]))
                        {
                            PageLogic[optionDict[pageName]].Logic();
                        }
                    }
                }
            }
            else
            {
                ContentApplication.setPage(key);
            }
            GarnelorXamarinApplication.Instance.RefreshPage(updateAll);
        }

        /// <summary>
        /// Makes both the loading overlay and its background visible. Both views must exist on the
        /// page.
        /// </summary>
        void ShowLoading()
        {
            getView("loadingOverLay").IsVisible = true;
            getView("loadingOverLayBackground").IsVisible = true;
        }

        /// <summary>
        /// Sets the visibility of each view named after a "tag" keyword. Example: page, P2, tag, t1
        /// changes t1 on page P2. Any other keyword skips its value.
        /// </summary>
        void ShowHideView(string[] prams, bool setVisable)
        {
            Page page = this;
            for (int i = 0; i < prams.Length; i++)
            {
                string targViewTag;
                switch (prams[i])
                {
                    case "getPage":
                    case "page":
                        page = ContentApplication.getPageL(prams[++i]);
                        break;
                    case "tag":
                        targViewTag = prams[++i];
                        // A tag that is not found on the current target page is ignored.
                        Xamarin.Forms.View targView = page.getView(targViewTag);
                        if (targView != null)
                        {
                            targView.IsVisible = setVisable;
                        }
                        break;
                    default:
                        i++;
                        break;
                }
            }
        }

        /// <summary>
        /// Finds the MetaData that a "sendTo" sub-action points at, or returns null. A single
        /// parameter is a tag on this page. Several parameters are keyword pairs: "page" or
        /// "getPage" switches the page to search, and the first "key" or "tag" whose tag exists
        /// there is returned at once.
        /// </summary>
        public MetaData SendTo(Dictionary<string, string> subactionList)
        {
            #region SendTo
            if (subactionList.ContainsKey("sendTo"))
            {
                var sendPram = ActionRoute.GetPrams(subactionList["sendTo"]);
                var page = this;
                if (sendPram.Length > 1)
                {
                    for (int i = 0; i < sendPram.Length; i++)
                    {
                        string sendCase = sendPram[i];
                        switch (sendCase)
                        {
                            case "key":
                            case "tag":
                                string setTag = sendPram[++i];
                                if (page.PageLogic.ContainsKey(setTag))
                                {
                                    return page.PageLogic[setTag];
                                }
                                break;
                            case "getPage":
                            case "page":
                                page = ContentApplication.getPageL(sendPram[++i]);
                                break;
                            // Unknown keywords are logged and their value is skipped, which keeps
                            // the index on keyword positions.
                            default:
                                Serilog.Log.Debug("No case for " + (sendPram[i]));
                                i++;
                                break;
                        }
                    }
                }
                else
                {
                    if (PageLogic.ContainsKey(sendPram[0]))
                    {
                        return PageLogic[sendPram[0]];
                    }
                }
            }
            #endregion
            return null;
        }

        /// <summary>
        /// Disable true clears IsEnabled and false sets it. Tags that are not in viewlist are
        /// ignored.
        /// </summary>
        internal void SetViewDisable(string tag, bool Disable = true)
        {
            if (viewlist.ContainsKey(tag))
            {
                viewlist[tag].IsEnabled = !Disable;
            }
        }

        /// <summary>
        /// Opens one or more URLs in the device browser, but only when Operations reports a network
        /// connection. A single parameter is the URL itself. Longer arrays are read as pairs, where
        /// "url" (trimmed, any case) introduces a URL and other keywords skip their value. An empty
        /// array opens nothing.
        /// </summary>
        private void OpenURL(string[] prams)
        {
            if (prams == null)
            {
                return;
            }

            if (Operations.HasNetworkConnection())
            {
                if (prams.Length > 1)
                {
                    for (int i = 0; i < prams.Length; i++)
                    {
                        string vCase = prams[i].ToLower().Trim();
                        switch (vCase)
                        {
                            case "url":
                                string url = prams[++i];
                                OpenURLInBrowsser(url);
                                break;
                            default:
                                i++;
                                break;
                        }
                    }
                }
                else if (prams.Length == 1)
                {
                    OpenURLInBrowsser(prams[0]);
                }
            }
            else
            {
                DisplayAlert("No Internet", "Failed to connect to the internet.", "OK");
            }
        }

        /// <summary>
        /// The URL goes through Actions.decodeCommen before the Uri is built. A malformed URI or a
        /// failed open is caught, logged and shown in an alert instead of being raised.
        /// </summary>
        private void OpenURLInBrowsser(string url)
        {
            try
            {
                Device.OpenUri(new Uri(Actions.decodeCommen(url)));
            }
            catch (Exception e)
            {
                GarneLorMods.Utilities.Log("Failed to open URL from application: " + url + "," + e.ToString());
                DisplayAlert("Error", "Failed to open Url:" + url, "Ok");
            }
        }

        /// <summary>
        /// Makes sure PageLogic holds MetaData for the tag, loading it with helper.GetOneMeta for
        /// this page when it is not there yet. Returns false only when the tag is absent and
        /// nothing could be loaded.
        /// </summary>
        private bool LoadMeta(string Tag)
        {
            if (PageLogic.ContainsKey(Tag))
            {
                return true;
            }
            else
            {
                MetaData temp = helper.GetOneMeta(Tag, this);
                if (temp != null)
                {
                    // The tag is checked again before Add, so Dictionary.Add never throws if the
                    // tag has been registered by this point.
                    if (PageLogic.ContainsKey(Tag))
                    {
                        return true;
                    }
                    else
                    {
                        PageLogic.Add(Tag, temp);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Acts only when exactly one parameter is given. It deletes correspondence.pdf from the
        /// folder that Actions.GetFileFolderPath resolves, and only if that file exists.
        /// </summary>
        private void DeleteFile(string[] Prams)
        {
            if (Prams.Length == 1)
            {
                string path = Actions.GetFileFolderPath("correspondence.pdf");
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }

        /// <summary>
        /// Rebuilds the list views on the page by calling RemakeListView for each MetaData tag.
        /// Tags that are not list views are skipped inside that method.
        /// </summary>
        public void RebindPage(string rebindPrams)
        {
            var prams = ActionRoute.GetPrams(rebindPrams)[0];

            LayoutFactory factory = new LayoutFactory();
            // The loop runs over PageLogic.Keys, so RemakeListView must not add or remove
            // PageLogic entries, or the enumeration throws.
            foreach (string key in PageLogic.Keys)
            {
                RemakeListView(key);
            }
        }

        /// <summary>
        /// Replaces a list view with a fresh one built from the old view's Node. It runs only when
        /// the MetaData type is ListView and a wrapper view tagged "&lt;tag&gt;~Wrap" exists. The
        /// wrapper is emptied, the MetaData reloads its XML, and the new list gets its template and
        /// grouped items.
        /// </summary>
        public void RemakeListView(string Tag)
        {
            try
            {
                if (PageLogic.ContainsKey(Tag)
                && GarnelorXamarinApplication.strEq(PageLogic[Tag].Type, "ListView", true)
                && viewlist.ContainsKey(PageLogic[Tag].Tag + "~Wrap"))
                {
                    LayoutFactory lf = new LayoutFactory();

                    VC_StackLayout stack = (VC_StackLayout)viewlist[PageLogic[Tag].Tag + "~Wrap"];
                    stack.Children.Clear();
                    VC_ListView<ListViewData> oldLV = (VC_ListView<ListViewData>)viewlist[PageLogic[Tag].Tag];
                    VC_ListView<ListViewData> lv = lf.getListView(oldLV.Node, this);
                    PageLogic[Tag].ReloadXML();
                    lv.ItemTemplate = PageLogic[Tag].DataTemplate;
                    lv.ItemsSource = PageLogic[Tag].GroupItems;
                    // When the list cannot scroll, it is sized to show every row without
                    // scrolling, and the wrapper is given the same height.
                    if (!lv.ScrollEnabled)
                    {
                        int numOfItems = 0;
                        if (PageLogic[Tag].GroupItems != null)
                        {
                            // numOfItems is the total across all groups.
                            foreach (var group in PageLogic[Tag].GroupItems)
                            {
                                numOfItems += group.Count;
                            }
                        }
                        // One row is added only when there are items. Example: groups of 3 and 2
                        // make 5, then 6, and with TemplateHeight 40 the height is 240. No items
                        // gives height 0.
                        numOfItems = numOfItems <= 0 ? numOfItems : numOfItems += 1;
                        int totalHeight = numOfItems * lv.TemplateHeight;
                        lv.HeightRequest = totalHeight;
                        stack.HeightRequest = totalHeight;
                    }
                    stack.Children.Add(lv);
                    // The new view replaces the old one in viewlist, and the saved selection is
                    // carried over from the old view.
                    viewlist[Tag] = lv;
                    lv.SavedSelected = oldLV.SavedSelected;
                }
            }
            catch { }
        }


        /// <summary>
        /// Clears the assessment data, refreshes the client URLs with Settings.APP_CODE, prepares
        /// the installation for that code and then shows the loading page. The order matters
        /// because the installation step runs after the URL list has been refreshed. Any exception
        /// is logged, and the steps after it are skipped.
        /// </summary>
        public void UpdateAppData(bool cleanUpdate = true)
        {

            try
            {
                AssessmentManager.Instance.Clear();
                UpdateURL(Settings.APP_CODE);
                Initialisation.PrepareInstallation(Settings.APP_CODE);
                ContentApplication.SetLoadingPage(true);
            }
            catch (Exception ex)
            {
                GarneLorMods.Utilities.Log(ex.ToString());
            }
        }

        public bool IsDownloadingApps { get; protected set; }
        public string TagToUpdae { get; private set; }

        public bool IsReturningForm { get; internal set; }

        /// <summary>
        /// Gives focus to the views that are named. "key" or "tag" introduces a tag, and any other
        /// element is itself taken as a tag. Example: tag, a, b focuses a and then b. Names that
        /// are not in viewlist are ignored.
        /// </summary>
        public void setFocus(string[] setFocus)
        {
            string targetView = "";
            for (int i = 0; i < setFocus.Length; i++)
            {
                string vCase = setFocus[i];
                switch (vCase)
                {
                    case "key":
                    case "tag":
                        targetView = setFocus[++i];
                        if (viewlist.ContainsKey(targetView))
                        {
                            View tmp = viewlist[targetView];
                            tmp.Focus();
                        }
                        break;
                    default:
                        targetView = setFocus[i];
                        if (viewlist.ContainsKey(targetView))
                        {
                            View tmp = viewlist[targetView];
                            tmp.Focus();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Handles a "removeKey" sub-action. A single parameter removes that key from this page's
        /// SavedData and SavedDataDispay. With several parameters the keys are kept but their
        /// values are set to "", on whichever page the latest page keyword chose.
        /// </summary>
        public void RemoveKey(Dictionary<string, string> subactionList)
        {
            if (subactionList.ContainsKey("removeKey"))
            {
                var prams = ActionRoute.GetPrams(subactionList["removeKey"]);
                Page targetPage = this;
                if (prams.Length > 1)
                {
                    for (int i = 0; i < prams.Length; i++)
                    {
                        string vCase = prams[i];
                        switch (vCase)
                        {
                            case "getPage":
                            case "page":
                            case "localPage":
                            case "lastPage":
                                targetPage = ContentApplication.getPageL(prams[++i]);
                                break;
                            // ++i inside the first check moves the index to the key's name, and
                            // the later prams[i] reads reuse that same name.
                            case "key":
                                if (targetPage.SavedData.ContainsKey(prams[++i]))
                                {
                                    targetPage.SavedData[prams[i]] = "";
                                }
                                if (targetPage.SavedDataDispay.ContainsKey(prams[i]))
                                {
                                    targetPage.SavedDataDispay[prams[i]] = "";
                                }
                                break;
                            // Unknown keywords skip their value so the index stays on keyword
                            // positions.
                            default:
                                i++;
                                break;
                        }
                    }
                }
                else
                {
                    if (targetPage.SavedData.ContainsKey(prams[0]))
                    {
                        targetPage.SavedData.Remove(prams[0]);
                    }
                    if (targetPage.SavedDataDispay.ContainsKey(prams[0]))
                    {
                        targetPage.SavedDataDispay.Remove(prams[0]);
                    }
                }
            }
        }

        /// <summary>
        /// This function hides and disables a view if the saved value matches the logic value, otherwise it shows and enables the view. This function is called for the Action "hideOnSet".
        /// </summary>
        void hideOnSet(Dictionary<string, string> subAction)
        {
            #region hideOnSet
            // Keywords are applied in order, so "page", "key" and "tag" must come before "logic".
            // A "key" missing from SavedData leaves parentValue as it was, which is "" at first.
            if (subAction.ContainsKey("hideOnSet"))
            {
                Page parentPage = this;
                string parentValue = "";
                string parentTag = "";
                var prams = ActionRoute.GetPrams(subAction["hideOnSet"]);
                for (int i = 0; i < prams.Length; i++)
                {
                    string vCase = prams[i];
                    switch (vCase)
                    {
                        case "page":
                            // "page" only changes where the saved value is read. The view to hide
                            // or show is still looked up on this page through getView.
                            parentPage = ContentApplication.getPageL(prams[++i]);
                            break;
                        case "key":
                            if (!parentPage.SavedData.ContainsKey(prams[++i]))
                            {
                                break;
                            }
                            parentValue = parentPage.SavedData[prams[i]];
                            break;
                        case "tag":
                            // "tag" consumes the following value as the view tag to hide or show.
                            parentTag = prams[++i];
                            break;
                        case "logic":
                            // A matching value hides and disables the view. Any other value,
                            // including an empty one, shows and enables it.
                            if (GarnelorXamarinApplication.strEq(parentValue, prams[++i], true))
                            {
                                Xamarin.Forms.View tView = getView(parentTag);
                                tView.IsVisible = false;
                                tView.IsEnabled = false;
                            }
                            else
                            {
                                Xamarin.Forms.View tView = getView(parentTag);
                                tView.IsVisible = true;
                                tView.IsEnabled = true;
                            }
                            break;
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Blanks chosen send parameters depending on a view's state. "removeIfFalse" names a view
        /// that must exist in both viewlist and PageLogic; when isStateTrue reports false for it,
        /// each parameter listed under "node" is set to "" in sendprams. "removeIfTrue" does the
        /// same when the state is true. Listed names that are not in sendprams are ignored. The
        /// dictionary is changed in place and also returned.
        /// </summary>
        Dictionary<string, string> RemoveIf(Dictionary<string, string> sendConfig, Dictionary<string, string> sendprams)
        {
            var remove = false;
            var removeValuesForTags = new string[] { "" };

            #region if false
            if (sendConfig.ContainsKey("removeIfFalse"))
            {
                if (viewlist.ContainsKey(sendConfig["removeIfFalse"]) && PageLogic.ContainsKey(sendConfig["removeIfFalse"]))
                {
                    var tag = PageLogic[sendConfig["removeIfFalse"]];
                    if (!isStateTrue(tag.Tag, tag.Type))
                    {
                        remove = true;
                        // "node" is read only when the condition holds. It must then exist in
                        // sendConfig, or the indexer throws KeyNotFoundException.
                        removeValuesForTags = ActionRoute.GetPrams(sendConfig["node"]);
                    }
                }
            }

            if (remove)
            {
                for (int i = 0; i < removeValuesForTags.Length; i++)
                {
                    if (sendprams.ContainsKey(removeValuesForTags[i]))
                    {
                        sendprams[removeValuesForTags[i]] = "";
                    }
                }

                // The flag is reset so the false-state result cannot trigger the true-state block
                // as well.
                remove = false;
            }
            #endregion

            #region if true
            if (sendConfig.ContainsKey("removeIfTrue"))
            {
                if (PageLogic.ContainsKey(sendConfig["removeIfTrue"]) && viewlist.ContainsKey(sendConfig["removeIfTrue"]))
                {
                    var tag = PageLogic[sendConfig["removeIfTrue"]];
                    if (isStateTrue(tag.Tag, tag.Type))
                    {
                        remove = true;
                        removeValuesForTags = ActionRoute.GetPrams(sendConfig["node"]);
                    }
                }
            }

            if (remove)
            {
                for (int i = 0; i < removeValuesForTags.Length; i++)
                {
                    if (sendprams.ContainsKey(removeValuesForTags[i]))
                    {
                        sendprams[removeValuesForTags[i]] = "";
                    }
                }
            }
            #endregion
            return sendprams;
        }


        /// <summary>
        /// Applies show and hide sub-actions for the view that fired them. For a button, "ShowHide"
        /// flips the visibility of each tag it lists and then returns, so "hideView" and "showView"
        /// are not processed. For other views, the listed tags are shown when isStateTrue is true
        /// and hidden otherwise. "hideView" and "showView" then hide or show their tags
        /// unconditionally.
        /// </summary>
        void actionShowHide(MetaData metaData, Dictionary<string, string> subactionList)
        {
            if ((subactionList.ContainsKey("ShowHide") || subactionList.ContainsKey("showHide")))
            {
                var isTrue = false;
                // Both spellings of the key are accepted. "ShowHide" wins when both are present.
                var prams = subactionList.ContainsKey("ShowHide") ? ActionRoute.GetPrams(subactionList["ShowHide"]) : ActionRoute.GetPrams(subactionList["showHide"]);
                if (GarnelorXamarinApplication.strEq(metaData.Type, BUTTON, true))
                {
                    for (int i = 0; i < prams.Length; i++)
                    {
                        if (GarnelorXamarinApplication.strEq("tag", prams[i], true))
                        {
                            if (viewlist.ContainsKey(prams[++i]))
                            {
                                ShowView(prams[i], !viewlist[prams[i]].IsVisible);
                            }
                        }
                    }
                    return;
                }

                isTrue = isStateTrue(metaData.Tag, metaData.Type);

                loopHide(prams, isTrue);
            }

            if (subactionList.ContainsKey("hideView"))
            {
                loopHide(ActionRoute.GetPrams(subactionList["hideView"]), false);
            }
            if (subactionList.ContainsKey("showView"))
            {
                loopHide(ActionRoute.GetPrams(subactionList["showView"]), true);
            }
        }

        /// <summary>
        /// Turns a view's current input into a boolean. A radio is true only for "yes" or "true",
        /// in any case. A checkbox gives its Checked value. A label or list view is true when its
        /// value is non-empty and differs from the tag itself. Any other type, or a tag that is not
        /// in viewlist (which is logged), gives false.
        /// </summary>
        public bool isStateTrue(string ViewTag, string ViewType)
        {
            bool result = false;
            if (viewlist.ContainsKey(ViewTag))
            {
                switch (ViewType.ToLower())
                {
                    case "radio":
                        var tmp = (VC_RadioStackLayout)getView(ViewTag);
                        switch (tmp.GetValue().ToLower())
                        {
                            case "yes":
                            case "true":
                                result = true;
                                break;
                            case "no":
                            case "false":
                                result = false;
                                break;
                        }
                        break;
                    case "checkbox":
                        var tmp2 = (VC_CheckBox)getView(ViewTag);
                        result = tmp2.Checked;
                        break;
                    case "label":
                    case "listview":
                        string valueForTag = getValueForTag(ViewTag);
                        if (string.IsNullOrEmpty(valueForTag) || string.Compare(valueForTag, ViewTag) == 0)
                        {
                            result = false;
                        }
                        else
                        {
                            result = true;
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                GarneLorMods.Utilities.Log("Can't find View: " + ViewTag + " on Page: " + Name);
            }

            return result;
        }

        /// <summary>
        /// Only elements equal to "tag" count. The element after each one is shown or hidden. Other
        /// elements are stepped over one at a time, not in pairs.
        /// </summary>
        void loopHide(String[] prams, bool show)
        {
            for (int i = 0; i < prams.Length; i++)
            {
                if (GarnelorXamarinApplication.strEq(prams[i], "tag", true))
                {
                    ShowView(prams[++i], show);
                }
            }
        }



        /// <summary>
        /// Returns the page XML built by savePageToXML, or "" when pageToXML reports missing
        /// mandatory items. In that case the missing items are listed in an alert. Completeness is
        /// read from this page's pageToXML after the save has run.
        /// </summary>
        string getSaveXML(string tag, string[] saveXML)
        {
            string XML = savePageToXML(tag, saveXML);
            if (!pageToXML.IsComplete)
            {
                string alert = "";
                foreach (string s in pageToXML.MandatoryList)
                {
                    alert += s + "/n";
                }
                DisplayAlert("Incomple Form", alert, "Ok");
                return "";
            }
            else
            {
                return XML;
            }
        }

        /// <summary>
        /// Reads "getPage", "key", "tag" and "node" from the parameters. Unknown elements have no
        /// case, so they are stepped over one at a time. The XML comes from the chosen page's
        /// pageToXML for sendTag. When a node is given it is wrapped in that element, so node
        /// "answers" gives "&lt;answers&gt;…&lt;/answers&gt;". The result is stored in this page's
        /// pageToXML._temp.SavedData under key, which defaults to Tag, and overwrites any earlier
        /// value.
        /// </summary>
        private string savePageToXML(string Tag, string[] Prams)
        {
            string key = Tag;
            string Result = "<root></root>";
            string node = "";
            string sendTag = "";
            Page prevPage = this;
            for (int i = 0; i < Prams.Length; i++)
            {
                switch (Prams[i])
                {
                    case "getPage":
                        prevPage = ContentApplication.getPageL(Prams[++i]);
                        break;
                    case "key":
                        key = Prams[++i];
                        break;
                    case "tag":
                        sendTag = Prams[++i];
                        break;
                    case "node":
                        node = Prams[++i];
                        break;
                }
            }
            Result = prevPage.pageToXML.getString(sendTag);
            if (node.Length > 0)
            {
                Result = "<" + node + ">" + Result + "</" + node + ">";
            }
            if (!pageToXML._temp.SavedData.ContainsKey(key))
            {
                pageToXML._temp.SavedData.Add(key, Result);
            }
            else
            {
                pageToXML._temp.SavedData[key] = Result;
            }
            return Result;
        }





        /// <summary>
        /// Walks the parameters and clears views or saved data. "tag" stops the walk at once.
        /// "getPage" retargets, falling back to this page with an alert when the page is not found.
        /// A view tag or "saveData" consumes the next element: for "saveData", "all" replaces both
        /// saved dictionaries and any other value removes that key. Example: getPage, Form1,
        /// saveData, all empties Form1's saved data. Any exception in the whole walk is logged.
        /// </summary>
        public void ClearViews(string[] prams)
        {
            try
            {
                Page page = this;
                for (int i = 0; i < prams.Length; i++)
                {
                    if (GarnelorXamarinApplication.strEq(prams[i], "tag", true))
                    {
                        break;
                    }

                    if (GarnelorXamarinApplication.strEq(prams[i], "getPage", true))
                    {
                        try
                        {
                            page = ContentApplication.getPageL(prams[++i]);
                            if (page == null)
                            {
                                page = this;
                                GarneLorMods.Utilities.Log("Page: " + prams[i] + " Not Found");
                                DisplayAlert("404 Page not found:", "Could not find page " + prams[i] + ", some View may not be cleared", "Ok");
                            }

                        }
                        catch (Exception e)
                        {
                            GarneLorMods.Utilities.Log(e.ToString());
                        }
                    }
                    else if (page.viewlist.ContainsKey(prams[i]) || GarnelorXamarinApplication.strEq(prams[i], "saveData", true))
                    {
                        try
                        {
                            string type = prams[i];
                            // MetaData is looked up on the targeted page.
                            MetaData metaToUpdate = page.PageLogic.ContainsKey(type) ? page.PageLogic[type] : null;
                            if (metaToUpdate != null)
                            {
                                metaToUpdate.HasData = false;
                                metaToUpdate.ValueToSend = "";
                            }
                            string Action = prams[++i];
                            switch (type.ToLower())
                            {
                                case ("savedata"):
                                    if (GarnelorXamarinApplication.strEq(Action, "all", true))
                                    {
                                        page.SavedData = new Dictionary<string, string>();
                                        page.SavedDataDispay = new Dictionary<string, string>();
                                    }
                                    else
                                    {
                                        if (page.SavedData.ContainsKey(Action))
                                        {
                                            page.SavedData.Remove(Action);
                                        }
                                        if (page.SavedDataDispay.ContainsKey(Action))
                                        {
                                            page.SavedDataDispay.Remove(Action);
                                        }
                                    }
                                    break;
                            }
                            if (metaToUpdate != null)
                            {
                                page.ClearView(metaToUpdate);
                            }
                        }
                        catch (Exception ex)
                        {
                            GarneLorMods.Utilities.Log(ex.ToString());
                            // After a failure the next element is skipped, so the walk goes on at
                            // the following keyword.
                            i++;
                        }
                    }

                    // Here i points at the last element consumed above, so this check applies to
                    // that element. "views" followed by "all" resets every MetaData, view and
                    // saved dictionary on the page and then runs updateAll. Anything else is
                    // logged as a view that was not found.
                    if (i < prams.Length)
                    {
                        if (GarnelorXamarinApplication.strEq(prams[i], "views", true))
                        {
                            string type = prams[i];
                            string Action = prams[++i].ToLower();
                            switch (Action)
                            {
                                case "all":
                                    Dictionary<string, Xamarin.Forms.View> views = page.viewlist;
                                    Dictionary<string, MetaData> meta = page.PageLogic;
                                    foreach (string key in meta.Keys)
                                    {
                                        page.PageLogic[key].HasData = false;
                                        page.PageLogic[key].ValueToSend = "";
                                        page.ClearView(meta[key]);
                                        page.SavedData = new Dictionary<string, string>();
                                        page.SavedDataDispay = new Dictionary<string, string>();
                                    }
                                    page.updateAll();
                                    break;
                            }
                        }
                        else
                        {
                            if (prams != null && i < prams.Length)
                            {
                                GarneLorMods.Utilities.Log("Failed to find View: " + prams[i] + " Page: " + Name);
                            }
                            else
                            {
                                GarneLorMods.Utilities.Log("Failed to find View: Unknowen Page: " + Name);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GarneLorMods.Utilities.Log("page.ClearView() exception: " + e.Message + " Trace:" + e.StackTrace);
            }
        }

        /// <summary>
        /// Puts one view back to its empty state according to its MetaData type. Nothing happens
        /// when the tag is not in viewlist or the type is not handled here. Pickers and radios lose
        /// their selection, text controls become "", and date and time pickers take the values of a
        /// newly constructed picker.
        /// </summary>
        public void ClearView(MetaData meta)
        {
            if (viewlist.ContainsKey(meta.Tag))
            {
                switch (meta.Type.ToLower())
                {
                    case "picker":
                        VC_Picker picker = viewlist.ContainsKey(meta.Tag) ? (VC_Picker)viewlist[meta.Tag] : null;

                        if (picker != null)
                        {
                            picker.SelectedIndex = -1;
                        }
                        break;
                    case "listview":
                        VC_ListView<ListViewData> tmpLv = (VC_ListView<ListViewData>)viewlist[meta.Tag];
                        // The MetaData keeps a link to its list view. The current view is stored
                        // there only when no link exists, and the linked view is the one that gets
                        // cleared.
                        meta.ListViewLink = meta.ListViewLink == null ? tmpLv : meta.ListViewLink;
                        tmpLv = meta.ListViewLink;
                        tmpLv.BeginRefresh();
                        if (tmpLv != null && PageLogic.ContainsKey(meta.Tag))
                        {
                            // Setting ItemsSource to null and calling updateView repopulates the
                            // list from this page's MetaData, between BeginRefresh and EndRefresh.
                            tmpLv.ItemsSource = null;
                            var replacementMeta = PageLogic[meta.Tag];
                            updateView(meta.Tag);
                        }
                        tmpLv.EndRefresh();
                        break;
                    case "radio":
                        var radioStackLayout = (VC_RadioStackLayout)viewlist[meta.Tag];
                        radioStackLayout.SelectedIndex = -1;
                        radioStackLayout.Focus();
                        break;
                    case "edittext":
                    case "editor":
                        VC_Editor editor = viewlist.ContainsKey(meta.Tag) ? (VC_Editor)viewlist[meta.Tag] : null;
                        if (editor != null)
                        {
                            editor.Text = "";
                        }
                        break;
                    case "searchbar":
                        VC_SearchBar searchbar = (VC_SearchBar)viewlist[meta.Tag];
                        if (searchbar != null)
                        {
                            searchbar.Text = "";
                        }
                        break;
                    case "textbox":
                        VC_Entry entry = (VC_Entry)viewlist[meta.Tag];
                        if (entry != null)
                        {
                            entry.Text = "";
                        }
                        break;
                    case "label":
                        var tmpL = (VC_Label)viewlist[meta.Tag];
                        tmpL.Text = "";
                        break;
                    case "datepicker":
                        var tmpDp = (VC_DatePicker)viewlist[meta.Tag];
                        var newDatePicker = new VC_DatePicker();
                        tmpDp.NullableDate = newDatePicker.NullableDate;
                        tmpDp.Date = newDatePicker.Date;
                        tmpDp.DateSelected += OnDateClicked;
                        break;
                    case "timepicker":
                        var tmpTp = (VC_TimePicker)viewlist[meta.Tag];
                        var newTimePicker = new VC_TimePicker();
                        tmpTp.Time = newTimePicker.Time;
                        break;
                    case "checkbox":
                        CheckBox cb = (XLabs.Forms.Controls.CheckBox)viewlist[meta.Tag];
                        cb.WidthRequest = 20000;
                        // When the tag has MetaData, a "default" value of "true" in its "meta"
                        // sub-actions checks the box and any other value unchecks it. If there is
                        // no "default", Checked is left unchanged because the break skips the
                        // reset. Only a tag without MetaData is forced to unchecked.
                        if (PageLogic.ContainsKey(meta.Tag))
                        {
                            var subactionList = ActionRoute.GetSubActions(PageLogic[meta.Tag].getActionList(), "meta");
                            if (subactionList.ContainsKey("default"))
                            {
                                switch (subactionList["default"])
                                {
                                    case "true":
                                        cb.Checked = true;
                                        break;
                                    default:
                                        cb.Checked = false;
                                        break;
                                }
                            }
                            break;
                        }
                        cb.Checked = false;
                        break;
                }
            }
        }
    }
}
