/*
 * Shows, hides and collapses a page's named controls, and turns a form submission into a set of
 * send parameters that it sends over the network or saves locally. The parameters come from
 * several sources: the form's panels, the config dictionary, nodes read from other pages, saved
 * data and live control values. UpdateView builds a details dictionary and a saveData dictionary
 * from a control's "updateView" sub-actions and passes them to form.setupView. Controls are found
 * through viewlist by tag, and their settings through PageLogic. Cross-page lookups go through
 * ContentApplication and follow each page's ExtralPageName, ExtralTag and ExtralId fields.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LandeTec.Application;
using LandeTec.Application.ActionLogic;
using LandeTec.Application.FormFactory;
using LandeTec.Database;
using LandeTec.Interfaces;
using LandeTec.Network;
using LandeTec.nodes;
using LandeTec.Ui.Controls;
using LandeTec.Ui.Pages;
using LandeTec.Utilities;
using LandeTec.GarneLorMods;
using Xamarin.Forms;

using Rg.Plugins.Popup.Services;

namespace LandeTec.Ui.Dynamic
{
    public partial class Page : ContentPage, ISwipeCallBack
    {
        /// <summary>
        /// Sets a tagged control's visibility. List views and edit texts also get their enabled
        /// state or minimum height changed before IsVisible is set. Stack layouts are collapsed or
        /// expanded through HeightRequest instead, and their IsVisible is left as it is. Tags
        /// missing from viewlist are ignored, and tags without a PageLogic entry only have
        /// IsVisible set.
        /// </summary>
        public void ShowControl(string tag, bool isVisable)
        {
            if (viewlist.ContainsKey(tag))
            {
                if (PageLogic.ContainsKey(tag))
                {
                    // Lower-casing the type means the string cases below only match lower-case
                    // spellings of the metadata type.
                    string type = PageLogic[tag].Type.ToLower();

                    switch (type)
                    {
                        case LISTVIEW:
                            var view = (VC_ListView<ListViewData>)viewlist[tag];
                            MetaData m = PageLogic[tag];
                            // A list view already linked in the metadata takes priority over the
                            // one in viewlist. Either way, the chosen view is written back to
                            // ListViewLink so later calls use the same instance.
                            if (PageLogic[tag].ListViewLink != null)
                            {
                                view = PageLogic[tag].ListViewLink;
                            }
                            m.ListViewLink = view;
                            view = PageLogic[tag].ListViewLink;
                            // The enabled-state change is wrapped in BeginRefresh and EndRefresh.
                            // After the break, IsVisible is still set at the end of the method.
                            view.BeginRefresh();
                            if (isVisable)
                            {
                                viewlist[tag].IsEnabled = true;
                            }
                            else
                            {
                                viewlist[tag].IsEnabled = false;
                            }
                            view.EndRefresh();
                            break;
                        case "edittext":
                            // Visible edit texts get a 200-unit minimum height. Hidden ones drop
                            // to zero so they take no space.
                            if (isVisable)
                                viewlist[tag].MinimumHeightRequest = 200;
                            else
                                viewlist[tag].MinimumHeightRequest = 0;
                            break;
                        case "view":
                        case "stacklayout":
                            // The cast throws InvalidCastException if a control typed "view" or
                            // "stacklayout" in its metadata is not a VC_StackLayout.
                            VC_StackLayout view2 = (VC_StackLayout)viewlist[tag];
                            // A layout counts as expanded only while its laid-out Height is above
                            // zero. Any other value is treated as collapsed.
                            bool inivs = view2.Height > 0;
                            if (!isVisable && inivs)
                            {
                                // The current height is stored in OldHeight before collapsing, so
                                // a later show can restore it.
                                view2.OldHeight = view2.Height;
                                view2.HeightRequest = 0;
                            }
                            else if (isVisable && !inivs)
                            {
                                // Restores the height recorded at the last collapse.
                                view2.HeightRequest = view2.OldHeight;
                            }
                            viewlist[tag] = view2;
                            // Returns early so stack layouts keep IsVisible unchanged and rely on
                            // height alone.
                            return;
                    }
                }
                // Reached by list views, edit texts, unmatched types and tags without metadata.
                viewlist[tag].IsVisible = isVisable;
            }
        }
        /// <summary>
        /// Differs from ShowControl in a few ways. A hidden list view or edit text skips its
        /// type-specific step and only has IsVisible cleared. Stack layouts ignore isVisable and
        /// flip their current state: an expanded layout collapses, and a collapsed one expands.
        /// </summary>
        private void ShowView(string tag, bool isVisable)
        {
            if (viewlist.ContainsKey(tag))
            {
                if (PageLogic.ContainsKey(tag))
                {
                    string type = PageLogic[tag].Type.ToLower();

                    switch (type)
                    {
                        case LISTVIEW:
                            // When hiding, the break still leads to IsVisible being set to false
                            // at the end.
                            if (!isVisable) break;
                            var view = (VC_ListView<ListViewData>)viewlist[tag];
                            MetaData m = PageLogic[tag];
                            if (PageLogic[tag].ListViewLink != null)
                            {
                                view = PageLogic[tag].ListViewLink;
                            }
                            m.ListViewLink = view;
                            view = PageLogic[tag].ListViewLink;
                            view.BeginRefresh();
                            viewlist[tag].IsEnabled = true;
                            view.EndRefresh();
                            break;
                        case "edittext":
                            if (!isVisable) break;
                            viewlist[tag].MinimumHeightRequest = 200;
                            break;
                        case "view":
                        case "stacklayout":
                            VC_StackLayout view2 = (VC_StackLayout)viewlist[tag];
                            bool inivs = view2.Height > 0;
                            // The requested state is replaced by the current one. An expanded
                            // layout (Height > 0) therefore takes the collapse branch, and a
                            // collapsed one is restored.
                            isVisable = inivs;
                            if (isVisable)
                            {
                                view2.OldHeight = view2.Height;
                                view2.HeightRequest = 0;
                                // Tags listed in BeaconsList also lose all their child views when
                                // collapsed. Expanding again restores only the height, not the
                                // children.
                                if (BeaconsList.Contains(tag))
                                {
                                    view2.Children.Clear();
                                }
                            }
                            else
                            {
                                view2.HeightRequest = view2.OldHeight;
                            }
                            viewlist[tag] = view2;
                            // As in ShowControl, stack layouts return before IsVisible is touched.
                            return;
                    }
                }
                viewlist[tag].IsVisible = isVisable;
            }
        }

        /// <summary>
        /// Shows a loading popup for tags that IsLongLoad marks as slow, then runs the submission.
        /// Because the method is async void, callers cannot await it, and SubmitFormAction runs
        /// only after the popup push has completed.
        /// </summary>
        public async void submitForm(string[] submiteFormPrams, Dictionary<string, string> actionList, Dictionary<string, string> subactionList, string tag, Dictionary<string, string> config)
        {
            if (this.IsLongLoad(tag))
            {
                // IsDialogShowing stops a second loading dialog from being stacked on top of one
                // that is already showing. It is set only after the push has finished.
                if (!IsDialogShowing)
                {
                    LoadingDataDialog popup = new LoadingDataDialog();

                    await PopupNavigation.Instance.PushAsync(popup, true);
                    IsDialogShowing = true;
                }
            }
            SubmitFormAction(submiteFormPrams, actionList, subactionList, tag, config);
                
        }
        /// <summary>
        /// Builds the send parameters from submiteFormPrams and either saves them locally or sends
        /// them with net.update. Before the send, it can also switch pages as configured in
        /// subactionList. config must not already contain "answers" or "xml", because
        /// Dictionary.Add throws on an existing key.
        /// </summary>
        private void SubmitFormAction(string[] submiteFormPrams, Dictionary<string, string> actionList, Dictionary<string, string> subactionList, string tag, Dictionary<string, string> config)
        {
            Dictionary<string, string> getexfield = new Dictionary<string, string>();
            // The "getex" sub-action names a page and tag, parsed by getExtranalNodes. The
            // resulting node is searched second when resolving parameter sources.
            if (subactionList.ContainsKey("getex"))
            {
                getexfield = this.getExtranalNodes(ActionRoute.GetPrams(subactionList["getex"]));
            }

            Dictionary<string, string> exData = new Dictionary<string, string>();
            if (actionList.ContainsKey("exData"))
            {
                Dictionary<string, string> exSettings = ActionRoute.GetSubActions(actionList, "exData");
                if (exSettings.ContainsKey("page"))
                {
                    // The one-string overload wraps the name as {"page", name}. It therefore
                    // returns that page's Extral node rather than a tagged node.
                    exData = this.getExtranalNodes(exSettings["page"]);
                }
                if (exSettings.ContainsKey("popup"))
                {
                    // A page that cannot be found is skipped, and "popupVale" is simply not added.
                    Page popUp = ContentApplication.getPageL(exSettings["popup"]);
                    if (popUp != null)
                    {
                        // If exData is a node dictionary held by another page, this key is written
                        // into that stored node as well.
                        if (exData.ContainsKey("popupVale"))
                            exData["popupVale"] = popUp.popupMenuValue;
                        else
                            exData.Add("popupVale", popUp.popupMenuValue);
                    }
                }
            }

            // listViewRaw is created here if missing, so the lookup loop below can query it
            // safely.
            if (listViewRaw == null)
                listViewRaw = new Dictionary<string, string>();
            form.getFormXML();

            // "answers" and "xml" go into config before the loop. Parameters can then name them as
            // sources, since config is searched first.
            config.Add("answers", form.getFormXML());

            string xml = "";
            if (form.Panels.Count > 0)
            {
                // The first panel's RootNode names the wrapping element for all panels. For
                // example, RootNode "Assessment" with panel outputs "<a/>" and "<b/>" gives
                // "<Assessment><a/><b/></Assessment>". Panels whose AddToXML is false are left
                // out. With no panels, xml stays empty.
                string rootxml = form.Panels[0].RootNode;

                xml = "<" + rootxml + ">";
                foreach (var panel in form.Panels)
                {
                    if (panel.AddToXML())
                        xml += panel.GetXML();
                }
                xml += "</" + rootxml + ">";
            }


            config.Add("xml", xml);
            Dictionary<string, string> Panels = new Dictionary<string, string>();
            string method = "";
            // submiteFormPrams is read as key/source pairs. Each source is resolved in a fixed
            // order: config, getex node, exData, listViewRaw, SavedData, a control tag, special
            // names, then the literal text. For example, {"psXml","xml","method","SaveForm"} gives
            // Panels["psXml"] = config["xml"] and method = "SaveForm". An odd-length array throws
            // IndexOutOfRangeException at the last item, and a repeated key throws in Panels.Add.
            for (int i = 0; i < submiteFormPrams.Length; i++)
            {
                // The "method" key is not sent as a parameter. Its value becomes the method name
                // passed to net.update or saveAssessment.
                if (submiteFormPrams[i].Equals("method"))
                {
                    method = submiteFormPrams[++i];
                }
                else if (config.ContainsKey(submiteFormPrams[i + 1]))
                { //when item from config is Assigned
                    Panels.Add(submiteFormPrams[i], config[submiteFormPrams[++i]]);
                }
                else if (getexfield.ContainsKey(submiteFormPrams[i + 1]))
                {
                    Panels.Add(submiteFormPrams[i], getexfield[submiteFormPrams[++i]]);
                }
                else if (exData.ContainsKey(submiteFormPrams[i + 1]))
                {
                    Panels.Add(submiteFormPrams[i], exData[submiteFormPrams[++i]]);
                }
                else if (listViewRaw.ContainsKey(submiteFormPrams[i + 1]))
                {
                    Panels.Add(submiteFormPrams[i], listViewRaw[submiteFormPrams[++i]]);
                }
                else if (SavedData.ContainsKey(submiteFormPrams[i + 1]))
                {
                    Panels.Add(submiteFormPrams[i], SavedData[submiteFormPrams[++i]]);
                }
                else if (PageLogic.ContainsKey(submiteFormPrams[i + 1]))
                { //When page tag is Assigned  
                    // getValueForTag supplies the current value of the named control on this page.
                    Panels.Add(submiteFormPrams[i], getValueForTag(submiteFormPrams[++i]));
                }
                else if (string.Compare(submiteFormPrams[i + 1], "assessmentCode", true) == 0)
                {
                    // The special source names are compared case-insensitively. They take the last
                    // assessment code or void from AssessmentManager instead of any stored value.
                    string code = AssessmentManager.LastCode;
                    Panels.Add(submiteFormPrams[i], code);
                    i++;
                }
                else if (string.Compare(submiteFormPrams[i + 1], "assessmentVoid", true) == 0)
                {
                    string code = AssessmentManager.LastVoid;
                    Panels.Add(submiteFormPrams[i], code);
                    i++;
                }
                else if (GarnelorXamarinApplication.strEq(submiteFormPrams[i + 1], "formvOID", true) && subactionList.ContainsKey("getFormVoid"))
                {
                    // "formvOID" is only special when a "getFormVoid" rule is configured. Without
                    // one, the name falls through to the literal branch below.
                    string[] voidRule = ActionRoute.GetPrams(subactionList["getFormVoid"]);
                    if (voidRule.Length != 0 && GarnelorXamarinApplication.strEq(voidRule[0], "page", true))
                    {
                        // With a "page" rule, the named page is looked up and the parameter is
                        // sent as an empty string. A rule with only "page" and no second item
                        // throws IndexOutOfRangeException.
                        ContentApplication.getPage(voidRule[1]);
                        Panels.Add(submiteFormPrams[i], "");
                        i++;
                    }
                    else
                    {
                        Panels.Add(submiteFormPrams[i], submiteFormPrams[++i]);
                    }
                }
                else
                {//no matches create just add the value
                    // A source that matches nothing is sent as the literal text itself.
                    Panels.Add(submiteFormPrams[i], submiteFormPrams[++i]);
                }
            }


            // The page switch and refresh happen before the data is saved or sent. The rest of the
            // method still runs against this page and its form.
            if (subactionList.ContainsKey("setPageForm"))
            {
                string toPage = ActionRoute.GetPrams(subactionList["setPageForm"])[0];

                this.ContentApplication.setPage(toPage);

                GarnelorXamarinApplication.Instance.RefreshPage(true);
            }
            else if (subactionList.ContainsKey("setCleanPageForm"))
            {
                string toPage = ActionRoute.GetPrams(subactionList["setCleanPageForm"])[0];

                this.ContentApplication.SetCleanPageAsync(toPage);

                GarnelorXamarinApplication.Instance.RefreshPage(true);
            }

            // Throws KeyNotFoundException if tag has no PageLogic entry. A "sendTo" rule replaces
            // this target only when it resolves to metadata.
            MetaData sendToData = PageLogic[tag];
            if (subactionList.ContainsKey("sendTo"))
            {
                MetaData temp = GetSendTo(ActionRoute.GetPrams(subactionList["sendTo"]));
                if (temp != null)
                    sendToData = temp;

            }

            //Saves to local to last assessment-update or else
            if (actionList.ContainsKey("saveLocal"))
            {
                // saveLocal bypasses the network completely. Only its "updateassessment" method,
                // matched case-insensitively, does any saving.
                Dictionary<string, string> saveSettings = ActionRoute.GetSubActions(actionList, "saveLocal");
                string save = "";

                if (saveSettings.ContainsKey("method"))
                {
                    save = saveSettings["method"];
                }
                string action = save.ToLower();
                if (action == "updateassessment")
                {
                    Dictionary<string, string> dataNode = new Dictionary<string, string>();
                    if (saveSettings.ContainsKey("getData"))
                    {
                        // Reads the data dictionary of the page named by "getData". "pram" is then
                        // either a key into that data or, if no such key exists, the assessment id
                        // itself.
                        dataNode = this.ContentApplication.getPageL(saveSettings["getData"]).data;
                    }
                    string assessmentId = "";
                    if (saveSettings.ContainsKey("pram"))
                    {
                        if (dataNode.ContainsKey(saveSettings["pram"]))
                        {
                            assessmentId = dataNode[saveSettings["pram"]];
                        }
                        else
                        {
                            assessmentId = saveSettings["pram"];
                        }
                    }
                    // The form XML is added under psAssessmentXML unless the parameters already
                    // supplied that key.
                    if (!Panels.ContainsKey("psAssessmentXML"))
                        Panels.Add("psAssessmentXML", form.getFormXML());

                    helper.UpdateAssessment(assessmentId, Soap.ConvertStringArrayToString(Panels));
                }
                else
                {
                    // Any other saveLocal method only writes a log line. The line reports the
                    // method taken from submiteFormPrams.
                    GarneLorMods.Utilities.Log("Failed to find Method: " + method);
                }
            }
            else
            {
                //SendNetwork Data and if failed  saves to last assessment
                if (Operations.HasNetworkConnection() == false)
                {
                    // Offline saving needs a psClientOid parameter. Without one, the submission is
                    // neither sent nor saved.
                    if (Panels.ContainsKey("psClientOid"))
                        helper.saveAssessment(method, Soap.ConvertStringArrayToString(Panels), Panels["psClientOid"], form.AssessmentTitle, form.AssessmentForm);  //saves to graph for local     Save
                }
                else
                {
                    // A failed send puts the last assessment data back on the current page; a
                    // stored assessment (loadDB) that went through is marked sent.
                    bool failed = net.update(method, UpdateSendConfig(actionList, Panels), PageLogic[tag], sendToData, true);
                    // A StoredId above zero marks a form that was stored earlier. Only such forms
                    // are flagged as sent after a successful update.
                    if (!failed && form.StoredId > 0)
                        helper.HaveSentAssessment(form.StoredId);
                    if (failed && AssessmentManager.Instance.HasLastAssessmentData)
                    {
                        // Waits one second synchronously before fetching the current page and
                        // putting the last assessment data back on it.
                        Task.Delay(TimeSpan.FromSeconds(1)).Wait();
                        Page m = ContentApplication.getPage();
                        if (m != null)
                        {
                            AssessmentManager.Instance.ReAddLastData();
                            m.IsReturningForm = true;
                            GarnelorXamarinApplication.Instance.RefreshPage(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads pairs in order: "page" switches the page used for later lookups, and "tag" takes
        /// that page's metadata. For example, {"page","Clients","tag","list"} gives Clients'
        /// PageLogic["list"]. Unknown keys skip their value. A later "tag" replaces an earlier one,
        /// and the result is null when there is no "tag".
        /// </summary>
        private MetaData GetSendTo(string[] prams)
        {
            MetaData output = null;
            Page selectedPage = this;
            for (int i = 0; i < prams.Length; i++)
            {
                switch (prams[i])
                {
                    case "page":
                        selectedPage = ContentApplication.getPageL(prams[++i]);
                        break;
                    case "tag":
                        // Throws KeyNotFoundException if the tag is not on the selected page. It
                        // also throws if a preceding "page" did not resolve to a page.
                        output = selectedPage.PageLogic[prams[++i]];
                        break;
                    default:
                        i++;
                        break;
                }
            }
            return output;
        }


        /// <summary>
        /// Applies the "clear" rule of "sendconfig" to the parameters in place and returns the same
        /// dictionary. For example, "clear" with "psClientOid,0" turns psClientOid "0" into "". The
        /// comparison is case-sensitive.
        /// </summary>
        private Dictionary<string, string> UpdateSendConfig(Dictionary<string, string> actionList, Dictionary<string, string> sendprams)
        {
            if (actionList.ContainsKey("sendconfig"))
            {
                Dictionary<string, string> sendSubs = ActionRoute.GetSubActions(actionList["sendconfig"]);

                if (sendSubs.ContainsKey("clear"))
                {
                    string[] clear = ActionRoute.GetPrams(sendSubs["clear"]);
                    for (int i = 0; i < clear.Length; i++)
                    {
                        if (sendprams.ContainsKey(clear[i]))
                        {

                            // A listed name that is present as the last item, with no value after
                            // it, throws IndexOutOfRangeException.
                            if (string.Compare(sendprams[clear[i]], clear[i + 1]) == 0)
                            {
                                sendprams[clear[i]] = "";
                            }
                            // The value is skipped only when the name is present. When the name is
                            // absent, the following value is read as the next name.
                            i++;
                        }

                    }

                }
            }
            return sendprams;
        }

        /// <summary>
        /// Clears the popup selection that UpdateView sends under "code" and "tag".
        /// </summary>
        internal void cleanPop()
        {
            popupMenuTag = "";
            popupMenuValue = "";
        }

        /// <summary>
        /// Turns a control's "updateView" sub-actions into a details dictionary and a saveData
        /// dictionary, then hands both to form.setupView. The "sendblank" rule can block that final
        /// call. Changes made along the way stay even when sending is blocked: popupMenuTag, the
        /// page's data field, and keys added to nodes read through getex.
        /// </summary>
        public void UpdateView(MetaData metaData)
        {
            bool canSend = true;
            Dictionary<string, string> p = metaData.getActionList();
            Dictionary<string, string> saveData = new Dictionary<string, string>();

            Dictionary<string, string> update = ActionRoute.GetSubActions(p, "updateView");
            Dictionary<string, string> details = new Dictionary<string, string>();
            // popupMenuTag is set to the control's tag and later sent as details["tag"].
            popupMenuTag = metaData.Tag;

            if (metaData.getActionList().ContainsKey("sendconfig"))
            {
                Dictionary<string, string> sendConfig = ActionRoute.GetSubActions(metaData.getActionList(), "sendconfig");
                // "sendblank" holds tag/flag pairs, and only pairs whose flag is "false" are
                // checked. For example, "Client,false" blocks sending when the Client control is
                // empty or holds the text "false".
                if (sendConfig.ContainsKey("sendblank"))
                {
                    string[] a = ActionRoute.GetPrams(sendConfig["sendblank"]);
                    for (int i = 0; i < a.Length; i++)
                    {
                        string v = getValueForTag(a[i]);
                        // The increment moves i onto the flag, so a[i] below is the flag text
                        // rather than the tag. An odd-length list throws IndexOutOfRangeException
                        // on its last tag.
                        if (GarnelorXamarinApplication.strEq(a[++i], "false", true))
                        {
                            if (update.ContainsKey("popup"))
                            {
                                // In popup mode, canSend is reassigned for every "false" pair, so
                                // the last such pair decides. Outside popup mode, a pair can only
                                // turn sending off.
                                canSend = !string.IsNullOrEmpty(popupMenuValue);
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(v))
                                {
                                    canSend = false;
                                }
                                else if (GarnelorXamarinApplication.strEq(v, a[i], true))
                                {
                                    canSend = false;
                                }
                            }
                        }
                    }
                }
            }

            // Keys are handled in the enumeration order of update. Where two keys write the same
            // detail, such as "method" and a "method" pair inside "send", the one handled later
            // wins.
            foreach (string key in update.Keys)
            {
                switch (key)
                {
                    case ("action"):
                        {
                            string value = update["action"].ToLower();
                            if (value == "displaysettings" && metaData.Type == "WebView" && viewlist.ContainsKey(metaData.Tag))
                            {
                                WebView view = (WebView)viewlist[metaData.Tag];
                            }
                            break;
                        }
                    // details is fresh here, so "xml" is added once. Later steps test for it
                    // before adding extraQuestions.
                    case ("getXML"):
                        {
                            details.Add("xml", metaData.XmlGet(ActionRoute.GetPrams(update["getXML"])));
                            break;
                        }
                    case ("hasSections"):
                        {
                            details.Add("hasSections", update["hasSections"]);
                            break;
                        }
                    case ("template"):
                        {
                            // Throws KeyNotFoundException if the template result has no "template"
                            // entry. Configuring both "template" and "stt" makes the second Add
                            // throw ArgumentException.
                            Dictionary<string, string> outdata;
                            outdata = helper.getFromTemplate(update["template"]);
                            details.Add("template", outdata["template"]);
                            break;
                        }
                    case ("stp"):
                        {
                            // "stp" and "stt" replace this page's data field. Other pages read
                            // that field through getPageL(...).data, as the saveLocal path in
                            // SubmitFormAction does.
                            data = helper.getFromTemplate(update["stp"]);
                            if (data.ContainsKey("page"))
                                details.Add("page", data["page"]);
                            break;
                        }
                    case ("stt"):
                        {
                            data = helper.getFromTemplate(update["stt"]);
                            if (data.ContainsKey("template"))
                                details.Add("template", data["template"]);
                            break;
                        }
                    case ("tag"):
                        {
                            details = addDetails(details, "toUpdate", ActionRoute.GetPrams(update["tag"])[0]);
                            break;
                        }
                    case ("method"):
                        {
                            details = addDetails(details, "method", ActionRoute.GetPrams(update["method"])[0]);
                            break;
                        }
                    case ("send"):
                        {
                            // The first parameter is stored as "send" before the length check. An
                            // odd-length list therefore still records "send" but builds no
                            // saveData.
                            details.Add("send", ActionRoute.GetPrams(update["send"])[0]);
                            string[] prams = ActionRoute.GetPrams(update["send"]);
                            if (prams.Length % 2 != 0)
                                break;
                            // Pairs map an output key to a SavedData key, or fall back to the
                            // literal text. For example, "method,Save,psClientOid,clientId" sets
                            // details method to "Save" and saveData["psClientOid"] to
                            // SavedData["clientId"] or "clientId".
                            for (int i = 0; i + 1 < prams.Length; i++)
                            {
                                if (GarnelorXamarinApplication.strEq(prams[i], "method", true))
                                {
                                    if (details.ContainsKey("method"))
                                    {
                                        details["method"] = prams[++i];
                                    }
                                    else
                                    {
                                        details.Add("method", prams[++i]);
                                    }
                                }
                                else
                                {
                                    string key_t = prams[i];
                                    string savedKey = prams[++i];
                                    // The assessment names override any saved value of the same
                                    // name.
                                    string value = (SavedData.ContainsKey(savedKey)) ? SavedData[savedKey] : prams[i];
                                    if (string.Compare(savedKey, "assessmentCode", true) == 0)
                                    {
                                        value = AssessmentManager.LastCode;
                                    }
                                    if (string.Compare(savedKey, "assessmentVoid", true) == 0)
                                    {
                                        value = AssessmentManager.LastVoid;
                                    }
                                    // A key repeated in the pairs throws ArgumentException here.
                                    saveData.Add(key_t, value);
                                }
                            }
                            break;
                        }
                    case ("nodename"):
                        {
                            details = addDetails(details, "nodename", update["nodename"]);
                            break;
                        }
                    case ("setValue"):
                        {
                            details = addDetails(details, "setValue", update["setValue"]);
                            break;
                        }
                    case ("type"):
                        {
                            details = addDetails(details, "type", ActionRoute.GetPrams(update["type"])[0]);
                            break;
                        }
                    case ("getex"):
                        {
                            string[] ext = ActionRoute.GetPrams(update["getex"]);
                            Dictionary<string, string> extrad = new Dictionary<string, string>();
                            // Throws InvalidOperationException unless the first parameter is
                            // "page".
                            if (ext[0] != "page")
                            {
                                throw new InvalidOperationException("Expecting pram 1 to be page e.g. page,ClientList");
                            }
                            // extrad may be another page's stored node. The getValue merge below
                            // then writes into that node.
                            extrad = getExtranalNodes(ext);
                            if (metaData.getActionList().ContainsKey("getValue"))
                            {
                                Dictionary<string, string> extradGet = ActionRoute.GetSubActions(metaData.getActionList(), "getValue");
                                Page pageExtra = (extradGet.ContainsKey("getPage")
                                    ? ContentApplication.getPageL(extradGet["getPage"]) : this);
                                // "get" lists "tag" and name pairs. Each name found in the chosen
                                // page's SavedData is copied or overwritten into extrad. Other
                                // items are skipped one at a time.
                                string[] gets = (extradGet.ContainsKey("get")
                                    ? ActionRoute.GetPrams(extradGet["get"]) : new string[] { });
                                for (int exc = 0; exc < gets.Length; exc++)
                                {
                                    if (GarnelorXamarinApplication.strEq(gets[exc], "tag", true))
                                    {
                                        string tag = gets[++exc];
                                        if (pageExtra.SavedData.ContainsKey(tag))
                                        {
                                            if (extrad.ContainsKey(tag))
                                            {
                                                extrad[tag] = pageExtra.SavedData[tag];
                                            }
                                            else
                                            {
                                                extrad.Add(tag, pageExtra.SavedData[tag]);
                                            }
                                        }
                                    }
                                }
                            }
                            Page page = this;
                            // With more than two parameters, every item from index 1 on is tried
                            // as a source name, and the item before it is used as the output key.
                            // For example, {"page","ClientList","psClientOid","clientOid"} gives
                            // saveData and details "psClientOid" = extrad["clientOid"], provided
                            // no earlier item matched.
                            if (ext.Length > 2)
                            {
                                bool isMore = false;
                                for (int i = 1; i < ext.Length; i++)
                                {
                                    // isMore marks the last item, so the look-ahead at i + 1 for
                                    // the assessment names cannot run past the array.
                                    isMore = (i + 1 >= ext.Length);
                                    if (extrad.ContainsKey(ext[i]))
                                    {
                                        // Repeated output keys, or keys already present in
                                        // details, make these Add calls throw ArgumentException.
                                        saveData.Add(ext[i - 1], extrad[ext[i]]);
                                        details.Add(ext[i - 1], extrad[ext[i]]);
                                    }
                                    else if (page.SavedData.ContainsKey(ext[i]))
                                    {
                                        saveData.Add(ext[i - 1], page.SavedData[ext[i]]);
                                        details.Add(ext[i - 1], page.SavedData[ext[i]]);
                                    }
                                    else if (!isMore && string.Compare(ext[i + 1], "assessmentCode", true) == 0)
                                    {
                                        // Here the current item itself becomes the key, and the
                                        // following assessment name is consumed.
                                        string code = AssessmentManager.LastCode;
                                        saveData.Add(ext[i], code);
                                        i++;
                                    }
                                    else if (!isMore && string.Compare(ext[i + 1], "assessmentVoid", true) == 0)
                                    {
                                        string code = AssessmentManager.LastVoid;
                                        saveData.Add(ext[i], code);
                                        i++;
                                    }
                                    else if (GarnelorXamarinApplication.strEq("page", ext[i],true))
                                    {

                                        // A "page" item redirects the following SavedData lookups
                                        // to the named page.
                                        page =  this.ContentApplication.getPageL(ext[++i]);
                                    }
                                }
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            // These optional settings are copied as raw strings, replacing any earlier value with
            // the same key.
            if (update.ContainsKey("rootnode"))
            {
                details = addDetails(details, "rootnode", update["rootnode"]);
            }
            if (update.ContainsKey("optionNode"))
            {
                details = addDetails(details, "optionNode", update["optionNode"]);
            }
            if (update.ContainsKey("setPage"))
            {
                details = addDetails(details, "setPage", update["setPage"]);
            }

            if (update.ContainsKey("title"))
            {
                details = addDetails(details, "title", update["title"]);
            }
            if (update.ContainsKey("summaryTag"))
            {
                details = addDetails(details, "summaryTag", update["summaryTag"]);
            }
            if (update.ContainsKey("addTitle"))
            {
                details = addDetails(details, "addTitle", update["addTitle"]);
            }

            if (update.ContainsKey("hasScore"))
            {
                details = addDetails(details, "hasScore", update["hasScore"]);
            }
            if (update.ContainsKey("addTotalScore"))
            {
                details = addDetails(details, "addTotalScore", update["addTotalScore"]);
            }
            // The metadata's questionNode is the default. If it is empty, the "meta" sub-action's
            // DisplayQuestions replaces it, and the updateView value in turn replaces that.
            details = addDetails(details, "DisplayQuestions", metaData.questionNode);
            if (GarnelorXamarinApplication.strEq(metaData.questionNode, "", true) && metaData.getActionList().ContainsKey("meta"))
            {
                Dictionary<string, string> m = ActionRoute.GetSubActions(metaData.getActionList(), "meta");
                if (m.ContainsKey("DisplayQuestions"))
                {
                    details = addDetails(details, "DisplayQuestions", m["DisplayQuestions"]);
                }
            }
            if (GarnelorXamarinApplication.strEq(metaData.questionNode, "", true) && update.ContainsKey("DisplayQuestions"))
            {
                details = addDetails(details, "DisplayQuestions", update["DisplayQuestions"]);
            }
            if (metaData.DisplayString != null)
            {
                details = addDetails(details, DISPLAY, metaData.DisplayString);
            }
            // "debug" and "tag" both carry the control tag, since popupMenuTag was set from
            // metaData.Tag at the start.
            details = addDetails(details, "debug", metaData.Tag);
            details = addDetails(details, "code", popupMenuValue);
            details = addDetails(details, "tag", popupMenuTag);
            // A non-null NodeName replaces any "nodename" given in updateView.
            if (metaData.NodeName != null) details = addDetails(details, "nodename", metaData.NodeName);
            if (metaData.DisplayString != null) details = addDetails(details, "css", metaData.DisplayString);
            if (update.ContainsKey("displaymethod"))
            {
                details = addDetails(details, "displaymethod", update["displaymethod"]);
            }
            if (update.ContainsKey("config"))
            {
                details = addDetails(details, "config", update["config"]);
            }
            if (update.ContainsKey("isForm"))
            {
                details = addDetails(details, "isForm", update["isForm"]);
            }
            // Extra questions are only added when "getXML" produced form XML.
            if (p.ContainsKey("extraQuestions") && details.ContainsKey("xml"))
            {
                form.QuestionsToAdd(ActionRoute.GetSubActions(p["extraQuestions"]), details["xml"]);
            }
            // When sendblank blocks sending, the view is not set up, but the earlier changes
            // remain.
            if (canSend)
                form.setupView(details, saveData, this);
        }
        /// <summary>
        /// Adds the key or overwrites it, so callers can set a detail more than once without
        /// ArgumentException. The same dictionary is changed in place and returned.
        /// </summary>
        private Dictionary<string, string> addDetails(Dictionary<string, string> details, string key, string value)
        {
            if (details.ContainsKey(key))
            {
                details[key] = value;
            }
            else
            {
                details.Add(key, value);
            }
            return details;
        }

        /// <summary>
        /// Checks all three lookups in turn: this page's ExtralPageName names a page, that page has
        /// ExtralTag, and the tag's nodes contain ExtralId. All three values come from this page.
        /// </summary>
        public bool hasExtranal()
        {
            bool output = false;
            if (ContentApplication.hasPage(this.ExtralPageName))
            {
                Page page = ContentApplication.getPageL(this.ExtralPageName);
                if (page.PageLogic.ContainsKey(this.ExtralTag))
                {
                    output = page.PageLogic[this.ExtralTag].nodes.ContainsKey(this.ExtralId);
                }
            }
            return output;
        }

        public Dictionary<string, string> getExtranalNode()
        {
            Dictionary<string, string> output = new Dictionary<string, string>();
            if (ContentApplication.hasPage(this.ExtralPageName))
            {
                Page page = ContentApplication.getPageL(ExtralPageName);
                // Unlike hasExtranal, the node id is read from the other page's ExtralId, while
                // the page name and tag come from this page. An empty dictionary is returned when
                // anything is missing.
                if (page.PageLogic.ContainsKey(ExtralTag) && page.PageLogic[ExtralTag].nodes.ContainsKey(page.ExtralId))
                {
                    output = page.PageLogic[ExtralTag].nodes[page.ExtralId];
                }
            }
            return output;
        }


        /// <summary>
        /// Replaces the tagged layout's contents with a freshly built form, then removes focus from
        /// it. The cast throws InvalidCastException if the tag holds something other than a
        /// VC_StackLayout.
        /// </summary>
        internal void updateForm(string tag)
        {
            if (viewlist.ContainsKey(tag))
            {
                Layout<View> stack = (VC_StackLayout)viewlist[tag];
                stack.Children.Clear();
                stack.Children.Add(form.getForm());
                form.UnFocus();
            }
        }

        /// <summary>
        /// Unlike the parameterless overload, this uses the named page's own ExtralTag and
        /// ExtralId.
        /// </summary>
        private bool hasExtranal(string pageName)
        {
            bool output = false;
            if (ContentApplication.hasPage(pageName))
            {
                Page page = ContentApplication.getPageL(pageName);
                if (page.PageLogic.ContainsKey(page.ExtralTag))
                {
                    output = page.PageLogic[page.ExtralTag].nodes.ContainsKey(page.ExtralId);
                }
            }
            return output;
        }

        /// <summary>
        /// Resolves a node from pairs such as {"page","ClientList","tag","list"}, which gives
        /// ClientList's PageLogic["list"].getNode(). If no tagged node is found, it falls back to
        /// the page's Extral node, then one hop further through its ExtralPageName. If the page
        /// does not exist, the tag is looked up on this page. The result is empty when nothing
        /// matches.
        /// </summary>
        public Dictionary<string, string> getExtranalNodes(string[] getExPrams)
        {
            // The first item is the default page name, so {"ClientList"} alone also works. An
            // empty array throws IndexOutOfRangeException.
            string pageName = getExPrams[0];
            string tag = "";
            bool isTag = false;
            // Unrecognised items are skipped one at a time rather than as pairs.
            for (int i = 0; i < getExPrams.Length; i++)
            {
                switch (getExPrams[i])
                {
                    case "getPage":
                    case "page":
                    case "lastPage":
                        pageName = getExPrams[++i];
                        break;
                    case "key":
                    case "tag":
                    case "node":
                        isTag = true;
                        tag = getExPrams[++i];
                        break;
                }
            }
            Dictionary<string, string> output = new Dictionary<string, string>();
            if (pageName != null && ContentApplication.hasPage(pageName))
            {
                Page page = ContentApplication.getPageL(pageName);
                // A tag missing from the page does not return empty. It falls through to the
                // Extral lookups.
                if (isTag && page.PageLogic.ContainsKey(tag))
                {
                    output = page.PageLogic[tag].getNode();
                }
                else if (page.PageLogic.ContainsKey(page.ExtralTag))
                {
                    if (page.PageLogic[page.ExtralTag].nodes.ContainsKey(page.ExtralId))
                    {
                        // The stored node dictionary itself is returned, so callers that add keys
                        // to it change the page's node.
                        output = page.PageLogic[page.ExtralTag].nodes[page.ExtralId];
                    }
                }
                else if (page.ExtralPageName.Length > 1)
                {
                    // This follows the first page's ExtralPageName but uses that first page's
                    // ExtralTag and ExtralId on the target page.
                    Page extraPage = ContentApplication.getPageL(page.ExtralPageName);
                    if (extraPage.PageLogic.ContainsKey(page.ExtralTag) && extraPage.PageLogic[page.ExtralTag].nodes.ContainsKey(page.ExtralId))
                    {
                        output = extraPage.PageLogic[page.ExtralTag].nodes[page.ExtralId];
                    }
                }
            }
            else if (isTag && PageLogic.ContainsKey(tag))
            {
                output = PageLogic[tag].getNode();
            }
            return output;
        }

        /// <summary>
        /// Wraps the name as {"page", page}, so only the Extral node paths of the array overload
        /// apply.
        /// </summary>
        [Obsolete("do not uses only here for old apps use the string[] version for safty")]
        public Dictionary<string, string> getExtranalNodes(string page)
        {
            return getExtranalNodes(new string[] { "page", page });
        }


        /// <summary>
        /// Reads this page's own Extral node, with no page lookup.
        /// </summary>
        [Obsolete("This is connected to the page where getExtranalNodes is connected to the tag making it easer to debug")]
        public Dictionary<string, string> getExtranalNodes()
        {
            Dictionary<string, string> output = new Dictionary<string, string>();
            if (PageLogic.ContainsKey(ExtralTag) && PageLogic[ExtralTag].nodes.ContainsKey(ExtralId))
            {
                output = PageLogic[ExtralTag].nodes[ExtralId];
            }
            return output;
        }



        /// <summary>
        /// Adds the view or replaces an existing one under the same tag.
        /// </summary>
        public void addView(string tag, View e)
        {
            if (!viewlist.ContainsKey(tag))
                viewlist.Add(tag, e);
            else
                viewlist[tag] = e;
        }

        /// <summary>
        /// Returns the text of a tagged Entry with emoji removed. The cast throws
        /// InvalidCastException for any other view type. If tag is "extral", it returns that key
        /// from the Extral node. Otherwise it returns an empty string.
        /// </summary>
        public string getEditValue(string tag)
        {
            string output = "";
            if (viewlist.ContainsKey(tag))
            {
                output = StringExtensions.RemoveEmoji(((Entry)viewlist[tag]).Text);
            }
            else if (GarnelorXamarinApplication.strEq(tag, "extral", true))
            {
                Page extral = ContentApplication.getPageL(ExtralPageName);
                if (extral.PageLogic.ContainsKey(ExtralTag) && extral.PageLogic[ExtralTag].nodes.ContainsKey(ExtralId))
                {
                    Dictionary<string, string> node = extral.PageLogic[ExtralTag].nodes[ExtralId];
                    // The node is searched with tag exactly as given, so its case must match the
                    // stored key.
                    if (node.ContainsKey(tag))
                    {
                        output = node[tag];
                    }
                }
            }
            return output;
        }
    }
}
