/*
 * Handles a server XML reply for one dynamic control, a MetaData bound to a Tag on a page.
 * onUpdate stores the reply and then runs the action groups set in ActionList in a fixed order:
 * "updatePage", then "onUpdate", then "afterLoad". Each group is a dictionary of sub-actions.
 * Their values are split by ActionRoute.GetPrams into parameter arrays, which are mostly read as
 * keyword/value pairs. A keyword such as "page" or "tag" switches the target that later pairs act
 * on, so the order of the pairs matters. The "onUpdate" group's "method" picks one handler
 * (pagination, alert or icon panels, documents, system info and others), and most handlers parse
 * the reply with LoadNodes or MakeNodes before they touch views. OrientationUpdated rebuilds alert
 * or icon panels from the loaded nodes, and it is reached both from the panel handlers here and
 * through its public entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LandeTec.Ui.Controls;
using LandeTec.Ui.Models;
using LandeTec.GarneLorMods;
using LandeTec.nodes;
using LandeTec.Utilities;
using Xamarin.Forms;
using LandeTec.Application.AlertLogic;
using LandeTec.Application.ActionLogic;
using LandeTec.Application.ActionLogic.SubActions;
using LandeTec.Application.IconLogic;

namespace LandeTec.Ui.Dynamic
{
    public partial class MetaData
    {
        /// <summary>
        /// Returns true only when xml is non-null and longer than one character; an empty or
        /// one-character reply skips every action group and returns false. Only the "method" and
        /// "userOptionXML" steps are wrapped in a try/catch, so exceptions from the other steps
        /// reach the caller.
        /// </summary>
        public bool onUpdate(string xml)
        {
            var tag = Tag;
            bool isGoodUpdate = false;

            if (xml != null && xml.Length > 1)
            {
                // Stored before any action runs, so the handlers see this reply as the last
                // response; the "loadResponseNodeOnce" method clears it again afterwards.
                LastloadResponce = xml;
                isGoodUpdate = true;

                // The sign-in reply is read for a control tagged "Login" (ignoring case) before,
                // and regardless of, any configured action.
                if (GarnelorXamarinApplication.strEq(Tag, "Login",true))
                {
                    readSignInReply(xml);
                }

                if (ActionList.ContainsKey("updatePage"))
                {
                    var subActions = ActionRoute.GetSubActions(ActionList, "updatePage");
                    VCXMLNode node = null;
                    if (subActions.ContainsKey("garnelorXML"))
                    {
                        // Only the first parameter of garnelorXML is used as the node source; node
                        // stays null when the sub-action is absent, which disables both the if and
                        // saveXMLToPage branches.
                        var nodeSource = ActionRoute.GetPrams(subActions["garnelorXML"])[0];
                        node = createVCXMLFromXML(xml, nodeSource);
                    }
                    // Parameters come in pairs of "path=value" and a page name. For example,
                    // ["status=OK","Home","status=FAIL","Error"] opens Home when the node's status
                    // value equals "OK" exactly, and then stops. Each even index is a condition,
                    // and the extra i++ plus the loop's own increment step past its page name. An
                    // entry that throws, such as a condition with no '=', is skipped silently.
                    if (subActions.ContainsKey("if"))
                    {
                        var prm = ActionRoute.GetPrams(subActions["if"]);
                        bool hasGoto = false;
                        for (int i = 0; i < prm.Length; i++)
                        {
                            try
                            {
                                if (i % 2 == 0)
                                {
                                #region exe
                                    var pair = prm[i].Split('=');
                                    if (node != null && node.getValueFromPath(pair[0]) ==pair[1]
                                        && i + 1 < prm.Length)
                                    {
                                        hasGoto = true;
                                        page.ContentApplication.setPage(prm[i + 1]);
                                        break;
                                    }
                                #endregion
                                    i++;
                                }
                            }
                            catch { }
                        }
                        // The page refresh happens once, after the loop, and only when a condition
                        // matched.
                        if (hasGoto) GarnelorXamarinApplication.Instance.RefreshPage(true);
                    }
                    // Parameters are read in sequence. "page" <name> picks the target page and
                    // hands it the parsed node. "xmlNodePath" <path> reads a value from the node.
                    // "tokey" <key> stores the last read value under that key. For example,
                    // ["page","Summary","xmlNodePath","a/b","tokey","B"] saves the value at a/b as
                    // B on Summary. A "tokey" that comes before any "xmlNodePath" stores an empty
                    // string, and keywords that come before "page" are not acted on.
                    if(subActions.ContainsKey("saveXMLToPage") && node != null)
                    {

                        var actions = ActionRoute.GetPrams(subActions["saveXMLToPage"]);

                        Page savePage = null;
                        string to = "";
                        string data = "";
                        for(int i =0;i < actions.Length;i++)
                        {
                            if (actions[i] == "page")
                            {
                                savePage = page.ContentApplication.getPageL(actions[++i]);
                                savePage.serverNodes = node;
                            }
                            else if(savePage != null && actions[i] == "xmlNodePath")
                            {
                                var path = actions[++i];
                                data = node.getValueFromPath(path);
                            }
                            else if(savePage != null && actions[i] == "tokey")
                            {
                                to = actions[++i];
                                savePage.setSaveData(to, data);
                            }
                        }
                    }
                }

                if (ActionList.ContainsKey("onUpdate"))
                {
                    var subActions = ActionRoute.GetSubActions(ActionList, "onUpdate");
                    // Any value other than "true" (ignoring case) disables the tagged control.
                    if (subActions.ContainsKey("enable"))
                    {
                        if (GarnelorXamarinApplication.strEq(subActions["enable"],"true",true)) page.setEnable(Tag, true);
                        else page.setEnable(Tag, false);
                    }
                    // A failure here is logged with the page name and tag, and the rest of the
                    // group (SaveData, PassTo, updateValue, setValue, update, hasLogic) still
                    // runs.
                    try
                    {
                        if (subActions.ContainsKey("method"))
                        {
                            // Method names are matched exactly and with case; an unknown name runs
                            // no handler.
                            switch (subActions["method"])
                            {

                                case "systeminfoUpdate":
                                    UpdateSystemInfo(xml);
                                    break;
                                case "summaryHTML":
                                    // GetHTML returns an empty string when the reply has no text
                                    // under NodeName, so the summary is then updated with an empty
                                    // string.
                                    SummaryHTML = GetHTML(xml);
                                    page.form.UpdateSummary(SummaryHTML);
                                    break;
                                case "defaultCode":
                                    // The reply is loaded before "config" is applied, because
                                    // DefaultCodeConfig reads the first loaded node.
                                    LoadResponse(xml);
                                    if (subActions.ContainsKey("config"))
                                    {
                                        DefaultCodeConfig(ActionRoute.GetPrams(subActions["config"]));
                                    }
                                    break;
                                case "showXML":
                                    // The optional sub-action of the same name supplies the
                                    // parameters; null is passed when it is absent.
                                    var show = subActions.ContainsKey("showXML") ? ActionRoute.GetPrams(subActions["showXML"]) : null;
                                    XmlShow(xml,show);
                                    break;
                                case "updateXML":
                                    var updatePram = subActions.ContainsKey("updateXML") ? ActionRoute.GetPrams(subActions["updateXML"]) : null;
                                    XmlUpdate(xml, updatePram);
                                    break;

                                case "DisplayButtons":
                                    DisplayButtons(xml);
                                    break;
                                case "LoadResponse":
                                    LoadResponse(xml);
                                    break;
                                case "updatePagination":
                                    UpdatePagination(xml);
                                    break;
                                case "loadResponseNode":
                                    LoadResponseNode(xml);
                                    break;
                                // Same loading as "loadResponseNode", but the stored last response
                                // is cleared afterwards.
                                case "loadResponseNodeOnce":
                                    LoadResponseNode(xml);
                                    LastloadResponce = "";
                                    break;
                                case "loadRadioButton":
                                    // IsGrid chooses between the grid and the plain radio-button
                                    // loaders.
                                    if (IsGrid) LoadResponseGridRadio(xml);
                                    else LoadResponseRadio(xml);
                                    break;
                                case "loadCheckbox":
                                    LoadResponseCheck(xml);
                                    break;

                                case "DisplayResponse":
                                    DisplayResponse(xml);
                                    break;

                                case "alertPanel":
                                    UpdateAlertPanel(xml);
                                    break;
                                case "iconPanel":
                                    UpdateAlertPanelIcons(xml);
                                    break;

                                case "DisplayDocument":
                                    DisplayDocument(xml);
                                    break;
                                case "DisplayQuestions":
                                    // Nodes are loaded before the questions are displayed. The
                                    // tagged view is then cast to VC_StackLayout, and its children
                                    // are replaced by the page form.
                                    LoadNodes(xml);
                                    DisplayQuestions(xml);
                                    var layout = (VC_StackLayout)page.getView(Tag);
                                    layout.Children.Clear();
                                    layout.Children.Add(page.form.getForm());
                                    break;
                                case "displaygrath":
                                    new GarneLorMods.VC_graths(NodeName);
                                    DisplayResponse(xml);
                                    break;
                            }
                        }
                        // The user options are set from the reply first. "setWithUserOption" then
                        // copies one chosen option into a control.
                        if (subActions.ContainsKey("userOptionXML"))
                        {
                            setUserOptions(xml);

                            if (subActions.ContainsKey("setWithUserOption"))
                            {
                                var prms = ActionRoute.GetPrams(subActions["setWithUserOption"]);
                                Page uPage = page;
                                MetaData uTag = null;
                                string uStoreName = "";
                                string uOption = "";
                                string uTo = "";

                                // The "page", "tag", "userOption" and "getUserOption" pairs must
                                // come before "getXMLValue", because that keyword runs the lookup.
                                // For example,
                                // ["tag","T1","userOption","store","getUserOption","opt","getXMLValue","field"]
                                // looks up the value and sets it on T1 only if the out flag
                                // reports it was found. Keywords that are not listed here advance
                                // by one token only.
                                for (int x = 0; x < prms.Length; x++)
                                {
                                    switch (prms[x])
                                    {
                                        case "page":
                                            uPage = page.ContentApplication.getPageL(prms[++x]);
                                            break;
                                        case "tag":
                                            uTag = uPage.getMetaDataForTag(prms[++x]);
                                            break;
                                        case "userOption":
                                            uStoreName = prms[++x];
                                            break;
                                        case "getUserOption":
                                            uOption = prms[++x];
                                            break;
                                        case "getXMLValue":
                                            uTo = prms[++x];
                                            if (uStoreName != "" && uOption != "" && uTo != "")
                                            {
                                                var set = false;
                                                var toSet = getUserOptionValue(uOption, uStoreName, uTo, out set);
                                                if (set)
                                                {
                                                    setToControl(toSet, uTag);
                                                }
                                            }
                                            break;

                                    }
                                }


                            }
                            // Marked once the user options are loaded, whether or not
                            // "setWithUserOption" was present.
                            isUserOptionSet = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        var msg = ex.Message;
                        var trace = ex.StackTrace;
                        GarneLorMods.Utilities.Log("Exception processing XML for Page: " + page.Name + ", Tag: " + Tag + " " + ex.ToString());
                    }
                    // These steps run after the guarded block, so a failed method still saves and
                    // passes data on.
                    SaveData(subActions);
                    PassTo(xml, subActions);
                    if (subActions.ContainsKey("updateValue"))
                    {
                        updateValue(ActionRoute.GetPrams(subActions["updateValue"]),xml);
                    }
                    if (subActions.ContainsKey("setValue"))
                    {
                        SetDisplay(ActionRoute.GetPrams(subActions["setValue"]));
                    }
                    // Pairs of "key" or "tag" and a tag name call update() on that page-logic
                    // entry; tags that are missing are ignored. Any other keyword skips its value.
                    if (subActions.ContainsKey("update"))
                    {
                        var prms = ActionRoute.GetPrams(subActions["update"]);
                        for (int i = 0; i < prms.Length; i++)
                        {
                            switch (prms[i])
                            {
                                case "key":
                                case "tag":
                                    if(page.PageLogic.ContainsKey(prms[++i]))
                                        page.PageLogic[prms[i]].update();
                                    break;
                                default:
                                    i++;
                                    break;
                            }
                        }
                    }
                    if (subActions.ContainsKey("hasLogic"))
                    {
                        Logic();
                    }
                }
                // Runs whenever "afterLoad" is configured, independent of the "updatePage" and
                // "onUpdate" groups.
                if (ActionList.ContainsKey("afterLoad"))
                {
                    AfterLoad(ActionRoute.GetSubActions(ActionList, "afterLoad"));
                }
            }
            return isGoodUpdate;
        }

        /// <summary>
        /// Runs the "afterLoad" sub-actions in a fixed order, with GetSaveValue first. targetPage
        /// starts as the current page; "getPage" (for ListView controls only) or "getex" can
        /// replace it, and "set" reads from it. "getex" falls back to the current page when no page
        /// is found. A "sendPhoto" request without a matching "sendPhoto" action shows an error and
        /// returns, which skips "onClick".
        /// </summary>
        private void AfterLoad(Dictionary<string, string> afterLoad)
        {
            GetSaveValue(afterLoad);
            var targetPage = page;
            var name = page.Name;
            var tag = Tag;
            if (afterLoad.ContainsKey("updateListViewSaveData"))
            {
                SubActionLogic.UpdateSelectListSaveData(page,this,afterLoad["updateListViewSaveData"]);
            }
            if (GarnelorXamarinApplication.strEq(Type,"ListView",true))
            {
                targetPage = afterLoad.ContainsKey("getPage") ? page.ContentApplication.getPageL(afterLoad["getPage"]) : page;
                MetaData Actions = null;
                if (afterLoad.ContainsKey("getLogic"))
                {
                    if(targetPage.getPageLogic().ContainsKey(afterLoad["getLogic"]))
                        Actions = targetPage.getPageLogic()[afterLoad["getLogic"]];
                }
                // A ListView control always has its view refreshed here.
                page.updateView(Tag);
            }
            if (afterLoad.ContainsKey("getex"))
            {
                targetPage = page.ContentApplication.getPageL(afterLoad["getex"]);
                if (targetPage == null) targetPage = page;
            }
            
            // Both this afterLoad flag and an "onSelection" action with its own "saveAllChecks"
            // are needed. The first parameter of that sub-action is the save key.
            if(afterLoad.ContainsKey("saveAllChecks") && ActionList.ContainsKey("onSelection"))
            {
                Dictionary<string, string> Onselect = new Dictionary<string, string>();
                Onselect = ActionRoute.GetSubActions(ActionList["onSelection"]);
                if (Onselect.ContainsKey("saveAllChecks"))
                {
                    var key = ActionRoute.GetPrams(Onselect["saveAllChecks"])[0];
                    var pagetarget = page;
                    if (Onselect.ContainsKey("separator"))
                    {
                        var separator = ActionRoute.GetPrams(Onselect["separator"])[0];
                    }
                        
                    // Only a ListView (ignoring case) stores anything: its value and its display
                    // text for this tag are saved under the key on the current page.
                    switch (Type.ToLower())
                    {

                        case "listview":
                            var data = page.getValueForTag(Tag);
                            pagetarget.setSaveData(key, data);
                            var display = page.getDisplayForTag(Tag);
                            pagetarget.setSaveDataDisplay(key, display);
                            break;

                    }

                }
            }

            // The value is resolved first from the target page's external nodes, then from the
            // current page's SavedData, and otherwise the parameter is used literally. For
            // example, "set=Name" with neither source holding Name shows "Name".
            if (afterLoad.ContainsKey("set"))
            {
                var dat="";
                var tvalue = afterLoad["set"];
                if (targetPage.getExtranalNode().ContainsKey(tvalue))
                {
                    dat = targetPage.getExtranalNode()[tvalue];
                }
                else if (page.SavedData.ContainsKey(tvalue)) dat = page.SavedData[tvalue];
                else dat = tvalue;
                page.updateViewValue(Tag, dat);
            }
            if (afterLoad.ContainsKey("update"))
            {
                UpdateTags(ActionRoute.GetPrams(afterLoad["update"]));
            }
            // Keywords are matched ignoring case and read as pairs. A page that cannot be found is
            // logged, and the current page is used instead. A tag that cannot be found is logged,
            // and no source control is used.
            if (afterLoad.ContainsKey("filterNodes"))
            {
                var todopage = page;
                var prm = ActionRoute.GetPrams(afterLoad["filterNodes"]);
                MetaData todo = null;
                string localnode = "";
                string dataValue = "";
                bool exact = false;
                for (int i = 0; i < prm.Length; i++)
                {
                    switch (prm[i].ToLower())
                    {
                        case "page":
                        case "getpage":
                            todopage = page.ContentApplication.getPageL(prm[++i]);
                            if (todopage == null)
                            {
                                GarneLorMods.Utilities.Log(new System.IO.InvalidDataException("Failed to find page " + prm[i]), "");
                                todopage = page;
                            }
                            break;
                        case "tag":
                            if (todopage.PageLogic.ContainsKey(prm[++i])) {
                                todo = todopage.PageLogic[prm[i]];
                            } else {
                                GarneLorMods.Utilities.Log(new System.IO.InvalidDataException("Failed to find Tag " + prm[i] + " On page:"+todopage.Name), "");
                                todo=null;
                            }
                            break;
                        case "localnode":
                            localnode = prm[++i];
                            break;
                        case "datavalue":
                            dataValue = prm[++i];
                            break;
                        case "exactmatch":
                            exact = string.Compare("true", prm[++i], true) == 0;
                            break;
                        default:
                            i++;
                            break;
                    }
                }
                // The filter value is first read from the page's tag value. It is then replaced by
                // the source control's node entry of the same name, if there is one. Filtering
                // happens only for a ListView with a "localnode", which sets FilterBy before
                // calling Filter.
                if (!string.IsNullOrEmpty(dataValue))
                {
                    var data = todopage.getValueForTag(dataValue);
                    if (todo != null && todo.getNode().ContainsKey(dataValue)) data = todo.getNode()[dataValue];
                    if (GarnelorXamarinApplication.strEq(Type, "ListView", true) && !string.IsNullOrEmpty(localnode))
                    {
                        FilterBy = localnode;
                        Filter(data);
                    }
                }
            }
            if (afterLoad.ContainsKey("sendPhoto"))
            {
                if (!ActionList.ContainsKey("sendPhoto"))
                {
                    page.DisplayAlert($"Error:", $"failed to send photo", "Ok");
                    return;
                }
                PhotoManager.Instance.SendPhotos(ActionRoute.GetSubActions(ActionList["sendPhoto"]));
            }
            // "onClick" is handled last, so the views and values set above are in place before the
            // actions fire.
            if (afterLoad.ContainsKey("onClick"))
            {
                AfterLoadClick(ActionRoute.GetPrams(afterLoad["onClick"]));
            }
        }
        /// <summary>
        /// Pairs are read in order: "page" &lt;name&gt; switches the page for later tags, and "tag"
        /// &lt;name&gt; calls action on that tag if the page has it. For example,
        /// ["page","P2","tag","Save"] fires Save on P2. Any other keyword skips its value.
        /// </summary>
        private void AfterLoadClick(string[] props)
        {
            var targetPage = page;
            var tag = Tag;
            for (int i = 0; i < props.Length; i++)
            {
                switch (props[i])
                {
                    case "tag":
                        tag = props[++i];
                        if (!targetPage.PageLogic.ContainsKey(tag)) break;
                        targetPage.action(tag);
                        break;
                    case "page":
                        targetPage = page.ContentApplication.getPageL(props[++i]);
                        break;
                    default:
                        i++;
                        break;
                }
            }
        }

        /// <summary>
        /// Nodes are loaded even when the tagged view is missing. The panel is rebuilt only when an
        /// "iconConfig" action has a "make" key, which is matched with case.
        /// </summary>
        private void UpdateAlertPanelIcons(string xml)
        {
            LoadNodes(xml);
            if (page.getView(Tag) != null)
            {
                
                var subPrm = ActionList.ContainsKey("iconConfig") ? ActionRoute.GetSubActions(ActionList, "iconConfig") : new Dictionary<string, string>();
                foreach (var key in subPrm.Keys)
                {
                    switch (key)
                    {
                        case "make":
                            OrientationUpdated();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// When "alertPanel" is not configured, an empty dictionary is passed, so nodes are loaded
        /// but nothing is rebuilt.
        /// </summary>
        private void UpdateAlertPanel(string xml)
        {
            LoadNodes(xml);
            var subPrm = new Dictionary<string, string>();
            if (ActionList.ContainsKey("alertPanel")) subPrm = ActionRoute.GetSubActions(ActionList, "alertPanel");
            UpdateAlertPanel(subPrm);

        }

        /// <summary>
        /// Only a "make" key, ignoring case, rebuilds the panel; every other key is ignored.
        /// </summary>
        private void UpdateAlertPanel(Dictionary<string, string> subPrm)
        {
            foreach (var key in subPrm.Keys)
            {
                switch (key.ToLower())
                {
                    case "make":
                        OrientationUpdated();
                        break;
                }
            }
        }

        /// <summary>
        /// Runs only when "systemUpdate" is configured. Each key names a setting, and its value
        /// names a field in the first loaded node. Any exception is logged with its message only,
        /// and the settings applied before it remain set.
        /// </summary>
        private void UpdateSystemInfo(string xml)
        {
            if (ActionList.ContainsKey("systemUpdate"))
            {
                try
                {
                    var list = ActionRoute.GetSubActions(ActionList, "systemUpdate");
                    LoadNodes(xml);
                    if (nodes != null && nodes.Count > 0)
                    {

                        foreach (var k in list.Keys)
                        {
                            switch (k.ToLower())
                            {
                                case "servercolor":
                                    // The color is accepted only if the field exists and contains
                                    // '#'. It is then painted on the tagged stack layout when that
                                    // view exists.
                                    if (nodes[0].ContainsKey(list[k]) && nodes[0][list[k]].Contains("#"))
                                    {
                                        Settings.ServerIndicatorColor = nodes[0][list[k]];
                                        var color = (VC_StackLayout)page.getView(Tag);
                                        if (color != null)
                                        {
                                            color.BackgroundColor = LayoutFactory.getColor(Settings.ServerIndicatorColor);
                                        }
                                    }
                                    break;
                                case "jadeversion":
                                    if (nodes[0].ContainsKey(list[k]))
                                    {
                                        Settings.JadeServerVersion = nodes[0][list[k]];
                                    }
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    GarneLorMods.Utilities.Log(ex.Message);
                }
            }
        }

        /// <summary>
        /// Pairs are read in order: "page" or "getPage" switches the target page, and "tag"
        /// &lt;name&gt; calls update() on that tag. Tags that are missing are skipped, and any
        /// other keyword skips its value.
        /// </summary>
        private void UpdateTags(string[] prams)
        {
            Page targetPage = page;
            for (int i = 0; i < prams.Length; i++)
            {
                var name = prams[i];
                switch (name)
                {
                    case "tag":
                        if (targetPage == null) continue;
                        var tag = prams[++i];
                        if (!targetPage.PageLogic.ContainsKey(tag)) continue;
                        targetPage.PageLogic[tag].update();
                        break;
                    case "getPage":
                    case "page":
                        targetPage = page.ContentApplication.getPageL(prams[++i]);
                        break;
                    default:
                        i++;
                        break;
                }
            }
        }

        /// <summary>
        /// Needs a first node with both "fileExtension" and "binData". The extension is matched
        /// ignoring case against doc, docx, pdf and exl; any other extension leaves the view
        /// unchanged.
        /// </summary>
        private void DisplayDocument(string xml)
        {
            if (xml != null && xml.Length > 1)
            {
                LoadNodes(xml);
                if (nodes.Count > 0 && nodes[0].ContainsKey("fileExtension") && nodes[0].ContainsKey("binData"))
                {
                    switch (nodes[0]["fileExtension"].ToLower())
                    {

                        case "doc":

                            page.UpdateDocumentView(Tag, nodes[0]["binData"], DocType.doc);
                            break;
                        case "docx":

                            page.UpdateDocumentView(Tag, nodes[0]["binData"], DocType.docx);
                            break;
                        case "pdf":
                            page.UpdateDocumentView(Tag, nodes[0]["binData"], DocType.pdf);
                            break;
                        case "exl":
                            page.UpdateDocumentView(Tag, nodes[0]["binData"], DocType.exl);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Appends one more page of list nodes to ListNode and rebuilds GroupItems from all its
        /// nodes. Returns true when xml is non-empty.
        /// </summary>
        private bool UpdatePagination(string xml)
        {
            bool isGoodResponce = false;
            View view = page.getView(Tag);
            VC_ListView<ListViewData> ListView = null;
            // This is an exact type check, so a view of a derived type leaves ListView null. The
            // refresh reset and the scroll below are then skipped.
            if (view.GetType() == typeof(VC_ListView<ListViewData>))
            {
                ListView = (VC_ListView<ListViewData>)view;
                ListView.Logic = this;
            }

            if (!string.IsNullOrEmpty(xml))
            {
                LastloadResponce = xml;
                isGoodResponce = true;
                StoreGroupItems = getGroupListArray();
                // This is a fresh local dictionary, separate from the nodes field, so only this
                // reply's rows are passed to AddNodes.
                var nodes = new Dictionary<int, Dictionary<string, string>>();
                nodes = MakeNodes(xml, nodes, NodeName);

                // The page's saved pagination value, or null, is passed along with the new rows.
                var previousPage = page.SavedData.ContainsKey(ListNode.PaginationKey) ? page.SavedData[ListNode.PaginationKey] : null;

                ListNode.AddNodes(nodes, previousPage);

                GroupItems = setupListViewData(ListNode.Nodes, true);
                DisplayTriggers(xml);
                page.updateView(Tag);
                if (ListView != null)
                {
                    ListView.IsRefreshing = false;
                    ListView.IsEnabled = true;
                }

            }
            //System list should always scroll down in case we just ask for some more.
            if (ListView != null && ListNode.LastItem != null)
            {
                ListView = (VC_ListView<ListViewData>)page.getView(Tag);
                // The scroll is queued on the UI thread to the last item without animation, so the
                // newly added rows come into view.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ListView.ScrollTo(ListNode.LastItem, ScrollToPosition.End, false);
                });
            }
            return isGoodResponce;
        }

        /// <summary>
        /// Finds the elements named nodeName in the document's namespace, taken from
        /// Soap.GetNameSpace, and falls back to a name without a namespace when none match. Each
        /// match's child elements become one dictionary from local name to text. A row is appended
        /// under a key equal to the current count, so a dictionary that already holds 3 rows gets
        /// its next one at key 3. A parse failure of the whole document is not caught here.
        /// </summary>
        private static Dictionary<int, Dictionary<string, string>> MakeNodes(string xml,Dictionary<int,Dictionary<string,string>> nodes, string nodeName)
        {
            if (xml != null && xml.Length > 1)
            {
                var xDoc = System.Xml.Linq.XDocument.Parse(xml);
                var rList =
                    xDoc.Root.Descendants(Soap.GetNameSpace(xDoc) + nodeName)
                        .Select(r => r.Elements())
                        .ToList();
                if (rList.Count < 1)
                    rList =
                    xDoc.Root.Descendants(nodeName)
                        .Select(r => r.Elements())
                        .ToList();
                foreach (var item in rList)
                {
                    try
                    {
                        var theseNodes = new Dictionary<string, string>();
                        foreach (var node in item)
                        {
                            // The first child with a given name wins. For example,
                            // <Row><Id>1</Id><Id>2</Id></Row> yields {Id:"1"}.
                            if (!theseNodes.ContainsKey(node.Name + ""))
                            {
                                var name = node.Name + "";
                                // An XName prints as "{namespace}local", so the name is cut after
                                // the last '}'. With no namespace, LastIndexOf returns -1 and the
                                // whole name is kept.
                                name = name.Substring(name.LastIndexOf('}') + 1, name.Length - (name.LastIndexOf('}') + 1));
                                if (!theseNodes.ContainsKey(name)) theseNodes.Add(name, node.Value);
                            }
                        }

                        var key = nodes.Count;
                        nodes.Add(key, theseNodes);
                    }
                    catch (Exception e)
                    {
                        GarneLorMods.Utilities.Log("Failed to create VCXML for Node: " + nodeName + " " + e.ToString());
                    }
                }
            }

            return nodes;
        }

        /// <summary>
        /// Joins the text of all NodeName elements in the document's namespace, with no fallback to
        /// a name without a namespace. The result is wrapped in an html element with DisplayString
        /// as the head content. A reply that is blank, or has only whitespace content, gives an
        /// empty string.
        /// </summary>
        private string GetHTML(string xml)
        {
            var data = "";
            if (xml != null && !string.IsNullOrEmpty(xml.Trim()))
            {
                var xDoc = System.Xml.Linq.XDocument.Parse(xml);
                var descendents = xDoc.Root.Descendants(Soap.GetNameSpace(xDoc) + NodeName);
                var innerD = "";
                foreach (var node in descendents)
                {
                    innerD += node.Value;
                }
                if (!string.IsNullOrEmpty(innerD.Trim()))
                {
                    data = "<html><head>" + DisplayString + "</head>" + innerD + "</html>";
                }
            }
            return data;
        }

        /// <summary>
        /// Needs loaded nodes, and logs and returns when there are none. A "serverColor" entry
        /// names a field in the first node. Outside production, when that field exists, the color
        /// is taken from it and every page's server color is updated. Otherwise, the color is set
        /// to a fixed value.
        /// </summary>
        private void DefaultCodeConfig(string[] prams)
        {
            if (nodes.Count < 1)
            {
                GarneLorMods.Utilities.Log($"Failed to load Nodes page:{page.Name} Tag:{Tag}");
                return;
            }
            for (int i = 0; i < prams.Length; i++)
            {
                switch (prams[i])
                {
                    case "serverColor":
                        if (!Settings.IsProductionType && nodes[0].ContainsKey(prams[i + 1]))
                        {
                            Settings.ServerIndicatorColor = nodes[0][prams[++i]];
                            page.ContentApplication.UpdateAllServerColor();
                        }
                        else
                        {
                            Settings.ServerIndicatorColor = "#6696C8";
                        }
                        break;
                    default:
                        i++;
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the "page" and "tag" pairs, and falls back to this page and this control. Every
        /// selected item in the source control's GroupItems then replaces the item in this
        /// control's GroupItems with the same vOID, compared ignoring case. If the tag is not
        /// found, this control is its own source.
        /// </summary>
        private void UpdateSelectList(string[] pramgs)
        {
            Page targetPage = page;
            MetaData data = this;
            string name = page.Name;
            string tag = Tag;
            for (int i = 0; i < pramgs.Length; i++)
            {
                switch (pramgs[i])
                {
                    case "page":
                        name = pramgs[++i];
                        break;
                    case "tag":
                        tag = pramgs[++i];
                        break;
                    default:
                        continue;
                }
            }
            targetPage = page.ContentApplication.getPageL(name);
            if (targetPage.getPageLogic().ContainsKey(tag))
            {
                data = targetPage.getPageLogic()[tag];
            }
            if (data.GroupItems != null)
            {

                for (int k = 0; k < data.GroupItems.Length; k++)
                {
                    for (int x = 0; x < data.GroupItems[k].Count; x++)
                    {
                        if (data.GroupItems[k][x].IsSelected )
                        {
                            if (data.GroupItems[k][x].Item.vOID != null)
                            {
                                for (int y = 0; y < GroupItems.Length; y++)
                                {
                                    for (int z = 0; z < GroupItems[y].Count; z++)
                                    {
                                        if (GroupItems[y][z].Item.vOID != null & GarnelorXamarinApplication.strEq(GroupItems[y][z].Item.vOID,data.GroupItems[k][x].Item.vOID,true))
                                        {
                                            GroupItems[y][z] = data.GroupItems[k][x];
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the page orientation is defined and both "portrait" and "landScape"
        /// actions exist. Portrait uses "portrait", and any other defined orientation uses
        /// "landScape". "toUpdate" chooses how the view is rebuilt; an empty or unknown value calls
        /// update().
        /// </summary>
        public void OrientationUpdated()
        {
            if (Page.PageData.PageOrientation != PageLayoutData.Orientation.Undefined)
            {
                if (ActionList.ContainsKey("landScape") && ActionList.ContainsKey("portrait"))
                {


                    var sub = Page.PageData.PageOrientation == PageLayoutData.Orientation.Portrait ?
                        ActionRoute.GetSubActions(ActionList["portrait"]) : ActionRoute.GetSubActions(ActionList["landScape"]);

                    string toUpdate = sub.ContainsKey("toUpdate") ? sub["toUpdate"] : "";
                    View view = page.getView(Tag);
                    // The icon count is applied to the chosen sub-actions before they are used.
                    sub = UpdateIconCount(view, sub);
                    switch (toUpdate.ToLower())
                    {

                        case "alertpanel":
                            if (view.GetType() == typeof(VC_StackLayout))
                            {
                                var layout = (VC_StackLayout)view;
                                layout.Children.Clear();
                                // The width starts at the page width. The "perent" parameters can
                                // replace it: the view tag at position 1, if its width is over 10,
                                // and minus the width of the label tag at position 3. Errors in
                                // that step are logged, and the width reached so far is kept.
                                var maxSize = Page.PageData.PageWidth;
                                if (sub.ContainsKey("perent"))
                                {
                                    try {
                                        var pID = ActionRoute.GetPrams(sub["perent"]);
                                        if (pID.Length > 0)
                                        {
                                            if (page.viewlist.ContainsKey(pID[1]))
                                            {
                                                var v = (VC_StackLayout)page.getView(pID[1]);
                                                maxSize = v.Width > 10 ? v.Width : maxSize;
                                            }
                                            if (pID.Length > 2)
                                            {
                                                if (page.viewlist.ContainsKey(pID[3]))
                                                {
                                                    var v = (VC_Label)page.getView(pID[3]);
                                                    maxSize -= v.Width;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex) { GarneLorMods.Utilities.Log(ex.Message + ":" + ex.StackTrace); }
                                }
                                layout.Children.Add(AlertFactory.Instance
                                .GetAlertPanalGrid(nodes, sub, maxSize));
                            }
                            break;
                        case "iconpanel":
                            if (page.viewlist.ContainsKey(Tag) && view.GetType() == typeof(IconGroup))
                            {
                                var iconGroup = (IconGroup)view;
                                // Rows are counted only when both the icon height and the group
                                // height are over 10, keeping 25 units of the group height out of
                                // the count. For example, a group height of 265 and an icon height
                                // of 60 give floor(240/60) = 4 rows. gridHeight and rows are
                                // written into the sub-actions passed to SetupIcons.
                                double h = IconGroup.GetIconHeight;
                                if (h > 10 && iconGroup.Height > 10)
                                {
                                    if (sub.ContainsKey("gridHeight"))
                                    {
                                        sub["gridHeight"] = h + "";
                                    }
                                    else { sub.Add("gridHeight", h + ""); }
                                    int rows = (int)Math.Floor((iconGroup.Height - 25) / h);
                                    if (sub.ContainsKey("rows")) { sub["rows"] = rows + ""; }
                                    else { sub.Add("rows", rows + ""); }
                                }
                                iconGroup.SetupIcons(nodes, sub);
                                iconGroup.UpdateDisplay();
                            }
                            break;
                        default:
                            update();
                            break;
                    }
                }
            }
        }
    }
}
