/*
 * Runs a view's declared action list each time its metadata is refreshed: it checks the cache,
 * handles the offline actions and then applies every recognized key of the "update" sub-actions in
 * the order they are written. Most branches turn a flat parameter list from ActionRoute.GetPrams
 * into a key/value dictionary, with "method" naming the remote call, and fill it from page saved
 * data, external nodes or placeholders before passing it to VcareCore.update. Other branches copy
 * saved or display values into the view found by Tag, choosing how by Type. State is shared
 * through the partial class's page, Tag, Type, ActionList, LastUpdated and HasData. Several
 * independent branches can fire in one call, and most request branches finish with updateWait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LandeTec.Application;
using LandeTec.Application.ActionLogic;
using LandeTec.Application.ActionLogic.SubActions;
using LandeTec.Application.AlertLogic;
using LandeTec.Database;
using LandeTec.Database.Models;
using LandeTec.Ui.Controls;
using LandeTec.Utilities;
using LandeTec.GarneLorMods;
using Xamarin.Forms;

namespace LandeTec.Ui.Dynamic
{
    public partial class MetaData
    {
        /// <summary>
        /// Each branch below is independent and is tested against the same update dictionary, so
        /// one call can run many of them in sequence. A branch that throws ends the call before
        /// HasData is set at the bottom.
        /// </summary>
        public void update()
        {
            // Set only by displayTrigger=true, and then passed to every VcareCore.update call
            // below as the list-update flag.
            var HastListUpdat = false;
            // Filled only from the exData page's external nodes, and read only by the loadEx
            // branch as a fallback source for parameter values.
            var vars = new Dictionary<string, string>();
            // Cache expiry: once CacheTimeToLive has passed, HasData is cleared and a fresh expiry
            // is computed, so the check below lets this call run. For example, an expiry of 10:00
            // checked at 10:05 forces a full refresh.
            if (IsCache)
            {
                if (CacheTimeToLive < DateTime.Now)
                {
                    HasData = false;
                    CacheTimeToLive = setCacheTimeToLive();
                }
            }
            // A cached view that already holds data skips all work until its expiry passes;
            // non-cached views always run.
            if (IsCache && HasData)
                return;

            // These two run on every call that gets past the cache check, whether or not an update
            // action exists.
            GetHotList(ActionList);
            addValue();
            if (ActionList.ContainsKey("offline"))
            {
                // Offline sub-actions are handled before the update block, so they act even when
                // no update key is present.
                OffLine(ActionRoute.GetSubActions(ActionList, "offline"));
            }
            //update
            if (ActionList.ContainsKey("update"))
            {
                // exData can name a page whose external nodes become the vars dictionary used
                // later by loadEx.
                if (ActionList.ContainsKey("exData"))
                {
                    var exData = ActionRoute.GetSubActions(ActionList, "exData");
                    if (exData.ContainsKey("page"))
                        vars = page.getExtranalNodes(exData["page"]);
                }
                // This dictionary may be swapped for the formUpdate sub-actions below; keys read
                // before that swap come from the original update.
                var update = ActionRoute.GetSubActions(ActionList, "update");
                if (update.ContainsKey("iconCount"))
                {
                    var stack = (StackLayout)page.getView(Tag);
                }
                // Only the first parameter is checked, with a case-sensitive comparison, so "TRUE"
                // leaves the flag false.
                if (update.ContainsKey("displayTrigger"))
                {
                    var cp = ActionRoute.GetPrams(update["displayTrigger"]);
                    if (cp.Length > 0)
                        if (cp[0] == "true")
                            HastListUpdat = true;
                }
                if (update.ContainsKey("getPhotoList"))
                {
                    AddPhotoList(ActionRoute.GetPrams(update["getPhotoList"]));
                }

                // While assessment data exists, formUpdate replaces update for every later step.
                // iconCount, displayTrigger and getPhotoList have already been read from the
                // original update.
                if (AssessmentManager.Instance.HasAssessmentData && ActionList.ContainsKey("formUpdate"))
                {
                    update = ActionRoute.GetSubActions(ActionList, "formUpdate");
                }
                // The assessment parameters are walked as command/value pairs; each case consumes
                // the value after its command, either with i++ or with ++i.
                if (AssessmentManager.Instance.HasAssessmentData && update.ContainsKey("assessment"))
                {
                    var assessmentAction = ActionRoute.GetPrams(update["assessment"]);
                    for (var i = 0; i < assessmentAction.Length; i++)
                    {
                        switch (assessmentAction[i].ToLower())
                        {
                            case "display":
                                // The type test uses exact GetType equality, so only VC_Label and
                                // VC_Picker themselves match, and the view for Tag must exist
                                // because GetType is called on it directly.
                                var views = page.ContentApplication.getPageL(page.Name).getView(Tag);
                                if (views.GetType() == typeof(VC_Label))
                                    ((VC_Label)views).Text = AssessmentManager.LastDescription;
                                else if (views.GetType() == typeof(VC_Picker))
                                    ((VC_Picker)views).Title = AssessmentManager.LastDescription;
                                i++;
                                break;
                            case "isnew":
                                // When the page is a returning form, the last saved method and
                                // parameters are replayed through a new VcareCore and then saved
                                // again.
                                if (AssessmentManager.Instance.HasMethodPramsData && page.IsReturningForm)
                                {
                                    var vcore = new VcareCore();
                                    var mp = AssessmentManager.Instance.GetLastMethodPrams();
                                    vcore.update(mp.Method, mp.Prams, this, HastListUpdat);
                                    AssessmentManager.Instance.SaveMethodPrams(mp);
                                }
                                i++;
                                break;
                            case "hide":
                                var v = page.ContentApplication.getPage(page.Name).getView(Tag);
                                if (v == null)
                                    break;
                                // A value of "true", in any case, hides the view; any other text
                                // shows it. For example, "hide,True" makes IsVisible false.
                                var vs = string.Compare(assessmentAction[++i], "true", true) != 0;
                                v.IsVisible = vs;
                                break;
                            case "enable":
                                var ve = page.ContentApplication.getPage(page.Name).getView(Tag);
                                if (ve == null)
                                    break;
                                // "true", in any case, enables the view; any other value disables
                                // it.
                                ve.IsEnabled = string.Compare(assessmentAction[++i], "true", true) == 0;
                                break;
                            // Unknown commands skip their paired value so the walk stays aligned
                            // on command positions.
                            default:
                                i++;
                                break;
                        }
                    }
                }

                // These helpers receive the same update dictionary and run before the action and
                // method keys are handled. Only RemoveKey is guarded against a null page.
                SetOnce(update);
                GetSaveValue(update);
                if (page != null) page.RemoveKey(update);
                CountDays(update);
                Clear(update);
                if (update.ContainsKey("action"))
                {
                    var uAction = update["action"].ToLower();
                    switch (uAction)
                    {
                        case "displaysettings":
                            // The settings HTML is built from DisplayString and the device
                            // information and set as the WebView source; the view for Tag must be
                            // a WebView.
                            if (page.HasView(Tag))
                            {
                                var view = (WebView)page.getView(Tag);
                                var src = DefaultPages.getSettingsHtml(DisplayString, GarnelorXamarinApplication.GetDeviceInformation());
                                view.Source = src;
                            }
                            break;
                    }
                }
                if (update.ContainsKey("method"))
                {
                    // Only the first parameter names the method, lowercased, so GetPrams must
                    // return at least one entry.
                    var method = ActionRoute.GetPrams(update["method"])[0].ToLower();
                    switch (method)
                    {
                        case "loadalertslist":
                            // The alert list nodes are loaded into this metadata before the
                            // grouped list data is rebuilt from them.
                            nodes = AlertFactory.AlertListNodes;
                            GroupItems = setupListViewData(true);
                            break;

                        case "getapplist":
                            // The view for Tag must be a VC_StackLayout, which the page fills with
                            // its home page content.
                            page.getHomePage((VC_StackLayout)page.getView(Tag));
                            break;
                        case "getsettingshtml":
                            DisplayHTMLSettings();
                            break;
                        case "getserverdata":
                            GetServerData();
                            break;
                    }
                }

                // This LastUpdated test also gates load, loadEx, getex, send and isForm; while
                // LastUpdated lies in the future, all of them are skipped.
                if (LastUpdated < DateTime.Now)
                {
                    if (update.ContainsKey("DisplayQuestions"))
                    {
                        // Only a first parameter equal to "page" refreshes the form for Tag, but
                        // updateWait runs whenever the key is present.
                        if (GarnelorXamarinApplication.strEq(ActionRoute.GetPrams(update["DisplayQuestions"])[0], "page"))
                            page.updateForm(Tag);
                        updateWait();
                    }
                }
                if (update.ContainsKey("database"))
                {
                    var uDb = ActionRoute.GetPrams(update["database"])[0].ToLower();
                    if (uDb == "loadurl")
                    {
                        var db = ClientDatabaseHelper.Instance;

                        // The current group list is stored before GroupItems is replaced with the
                        // URL list.
                        StoreGroupItems = getGroupListArray();
                        // Rows are keyed 0, 1, 2 and so on in the order GetAllClientUrls returns
                        // them; with two stored URLs the keys are 0 and 1, each holding ID, Name,
                        // Url, Type and color.
                        var urlNodes = new Dictionary<int, Dictionary<string, string>>();
                        var urls = db.GetAllClientUrls();
                        var i = 0;
                        foreach (var url in urls)
                        {
                            var urlHash = new Dictionary<string, string>
                            {
                                {"ID", url.ID + ""},
                                {"Name", url.Name},
                                {"Url", url.URL},
                                {"Type", url.Type.ToString()},
                                {"color", url.Color}
                            };
                            urlNodes.Add(i, urlHash);
                            i++;
                        }
                        // The same nodes go to ListNode and to the list view data, and then the
                        // view for Tag is redrawn.
                        ListNode.SetNodes(urlNodes);
                        GroupItems = setupListViewData(urlNodes);
                        page.updateView(Tag);
                    }
                }
                if (update.ContainsKey("loadDB"))
                {
                    var getNodes = new Dictionary<string, string>();
                    if (update.ContainsKey("getData"))
                    {
                        // With getData, the parameter values can be looked up in another page's
                        // data instead of being taken literally.
                        getNodes = page.ContentApplication.getPageL(update["getData"]).data;
                    }
                    // Parameters are read as pairs. Each non-method pair overwrites value, so only
                    // the last one counts. For example, "method,getAssessment,id,12" gives method
                    // "getAssessment" and value "12", unless getNodes has a key "12", in which
                    // case that node's value is used.
                    var Prams = ActionRoute.GetPrams(update["loadDB"]);
                    var method = "";
                    var value = "";
                    for (var i = 0; i < Prams.Length; i++)
                    {
                        if (GarnelorXamarinApplication.strEq("method", Prams[i]))
                            method = Prams[++i];
                        else if (getNodes.ContainsKey(Prams[i + 1]))
                            value = getNodes[Prams[++i]];
                        else
                            value = Prams[++i];
                    }
                    // The method name is compared case-sensitively here, unlike most comparisons
                    // in this method.
                    if (method == "getAssessment")
                    {
                        var a = DatabaseHelper.Instance;
                        try
                        {
                            // Non-numeric text makes int.Parse throw a FormatException, which
                            // lands in the catch below and shows the not-found alert.
                            int id = int.Parse(value.Trim());
                            var store = DatabaseHelper.Instance.getAssessment(id);
                            var data = new Dictionary<string, string>();
                            // Only an exact single-row result is used; zero or several rows leave
                            // data empty, so nothing loads and no alert is shown.
                            if (store.Count == 1)
                            {
                                data = store[0];
                            }
                            // Both the stored DATA and PRAMS columns are required. DATA is fed to
                            // onUpdate, the form remembers the stored id, and the psAssessmentXML
                            // entry of the converted PRAMS restores the form's questions.
                            if (data.ContainsKey(StoredAssessmentTable.DATA) && data.ContainsKey(StoredAssessmentTable.PRAMS))
                            {
                                onUpdate(data[StoredAssessmentTable.DATA]);
                                page.form.StoredId = id;
                                var p = Soap.ConvertStringToArrayString(data[StoredAssessmentTable.PRAMS]);
                                if (p.ContainsKey("psAssessmentXML"))
                                {
                                    page.form.UpdateQuestion(p["psAssessmentXML"]);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LandeTec.GarneLorMods.Utilities.Log("Exception processing Assessment: " + value + " " + ex.ToString());
                            page.DisplayAlert("Error:404", "Was unable to find the local ID for this assessment id" + value, "OK");
                        }
                    }
                }
                //loadimage
                if (update.ContainsKey("loadImage"))
                {
                    // LoadImage reads its own settings from the update dictionary.
                    LoadImage(update);
                }
                //Loads
                if ((LastUpdated < DateTime.Now) && (update.ContainsKey("load")))
                {
                    //load
                    var str = "";
                    // strArray joins the non-empty values of the listed node names with "-". For
                    // example, names a, b and c with nodes a="1", b="" and c="3" give "1-3". The
                    // nodes come from the getex pages or from the page's own external node.
                    if (update.ContainsKey("strArray"))
                    {
                        var strArray = ActionRoute.GetPrams(update["strArray"]);
                        var nodes = update.ContainsKey("getex") ? page.getExtranalNodes(ActionRoute.GetPrams(update["getex"])) : page.getExtranalNode();

                        for (var i = 0; i < strArray.Length; i++)
                        {
                            if (nodes.ContainsKey(strArray[i]))
                                if (nodes[strArray[i]].Length > 0)
                                    str += nodes[strArray[i]] + "-";
                        }
                        // Removes the trailing separator added after the last value.
                        if (str.Length > 0)
                            str = str.Substring(0, str.Length - 1);
                    }
                    var newVars = new Dictionary<string, string>();
                    var method = "";
                    // Pairs resolve in this order: method; page.SavedData; the "strArray"
                    // placeholder; usePage.SavedData; and finally the value for a tag on this
                    // page. For example, "name,first" gives newVars["name"] =
                    // page.SavedData["first"] when that key exists. A repeated key makes
                    // Dictionary.Add throw.
                    var Prams = ActionRoute.GetPrams(update["load"]);
                    // The whole getex text is passed to getPageL here, unlike the loadEx branch,
                    // which removes "page," first.
                    var usePage = update.ContainsKey("getex") ? page.ContentApplication.getPageL(update["getex"]) : page;

                    for (var i = 0; i < Prams.Length; i++)
                    {
                        if (Prams[i].Equals("method"))
                            method = Prams[++i];
                        else if (page.SavedData.ContainsKey(Prams[i + 1]))
                            newVars.Add(Prams[i], page.SavedData[Prams[++i]]);
                        else if (GarnelorXamarinApplication.strEq(Prams[i + 1], "strArray"))
                        {
                            newVars.Add(Prams[i], str);
                            i++;
                        }
                        else if (usePage.SavedData.ContainsKey(Prams[i + 1]))
                            newVars.Add(Prams[i], usePage.SavedData[Prams[++i]]);
                        else
                            newVars.Add(Prams[i], page.getValueForTag(Prams[++i]));

                    }
                    var core = new VcareCore();
                    // With sendconfig in ActionList, the request is sent only when SendConfig
                    // returns true; otherwise it is always sent, using this metadata as the target
                    // and the list-update flag.
                    updateWait();
                    if (ActionList.ContainsKey("sendconfig"))
                    {
                        if (SendConfig(newVars))
                            core.update(method, newVars, this, HastListUpdat);
                    }
                    else
                        core.update(method, newVars, this, HastListUpdat);

                }
                // loadEx needs getex as well; getex without loadEx falls to the else-if branch
                // below.
                if ((LastUpdated < DateTime.Now) && (update.ContainsKey("loadEx")) && (update.ContainsKey("getex")))
                {
                    var vals = ActionRoute.GetPrams(update["getex"]);
                    var getNodes = new Dictionary<string, string>();
                    // The page name is the getex text without "page,"; for example, "page,Home"
                    // gives "Home". An unknown page falls back to the current one.
                    var pag = update["getex"].Replace("page,", "").Trim();
                    var usePage = page.ContentApplication.getPageL(pag);
                    if (usePage == null)
                        usePage = page;
                    // The nodes are read through the current page using the full getex parameter
                    // list.
                    getNodes = page.getExtranalNodes(vals);
                    var send = ActionRoute.GetPrams(update["loadEx"]);

                    var newVars = new Dictionary<string, string>();
                    var method = "";
                    // Each name/source pair resolves in this order: getNodes, the exData vars,
                    // usePage.SavedData, the formvOID placeholder, page.SavedData, and otherwise
                    // the source run through MethodStringValue and then getValueForTag.
                    for (var i = 0; i < send.Length; i++)
                    {
                        if (send[i].Equals("method"))
                            method = send[++i];
                        else if (getNodes.ContainsKey(send[i + 1]))
                            newVars.Add(send[i], getNodes[send[++i]]);
                        else if (vars.ContainsKey(send[i + 1]))
                            newVars.Add(send[i], vars[send[++i]]);
                        else if (usePage.SavedData.ContainsKey(send[i + 1]))
                            newVars.Add(send[i], usePage.SavedData[send[++i]]);
                        else if (GarnelorXamarinApplication.strEq(send[i + 1], "formvOID") && update.ContainsKey("getFormVoid"))
                        {
                            // With getFormVoid "page,Form2", the value is Form2's form vOID.
                            // Without a "page" first entry, the placeholder text goes through
                            // MethodStringValue instead.
                            var nV = ActionRoute.GetPrams(update["getFormVoid"]);
                            if (nV.Length > 0)
                            {
                                if (GarnelorXamarinApplication.strEq(nV[0], "page"))
                                {
                                    var rpage = page.ContentApplication.getPage(nV[1]);
                                    newVars.Add(send[i], rpage.form.vOID);
                                    i++;
                                    continue;
                                }
                            }
                            newVars.Add(send[i], Actions.MethodStringValue(send[++i]));
                        }
                        else if (usePage.SavedData.ContainsKey(send[i + 1]))
                            newVars.Add(send[i], usePage.SavedData[send[++i]]);
                        else if (page.SavedData.ContainsKey(send[i + 1]))
                            newVars.Add(send[i], page.SavedData[send[++i]]);
                        else if (usePage.SavedData.ContainsKey(send[i + 1]))
                            newVars.Add(send[i], usePage.SavedData[send[++i]]);
                        else
                        {
                            var m = Actions.MethodStringValue(send[i + 1]);
                            m = page.getValueForTag(m);
                            newVars.Add(send[i], m);
                            i++;
                        }
                    }
                    var core = new VcareCore();
                    // SendTo can route the response to another metadata; when it returns null, the
                    // response comes back to this one.
                    var vcore = page.SendTo(update) == null ? this : page.SendTo(update);
                    // SendConfig's result does not gate the request here, unlike the load branch;
                    // only UseCache decides whether VcareCore is called.
                    SendConfig(newVars);
                    // When UseCache returns true, the request is skipped. This branch always
                    // passes false as the list-update flag.
                    if (!UseCache(update, method, newVars))
                    {
                        core.update(method, newVars, vcore, false);
                    }
                    updateWait();
                }
                else if ((LastUpdated < DateTime.Now) && (update.ContainsKey("getex")))
                {
                    // getex2, when present, takes precedence over getex for the node lookup.
                    var vals = update.ContainsKey("getex2") ? ActionRoute.GetPrams(update["getex2"]) : ActionRoute.GetPrams(update["getex"]);
                    var nodes = new Dictionary<string, string>();
                    var newVars = new Dictionary<string, string>();
                    var vName = "";
                    try
                    {
                        // Reads through the page registered under this page's name, and starts
                        // newVars as those nodes when a set key exists.
                        var mpage = page.ContentApplication.getPageL(page.Name);
                        Page usePage = null;
                        nodes = mpage.getExtranalNodes(vals);
                        if (update.ContainsKey("set"))
                        {
                            //Get the values from a specific node
                            newVars = nodes;
                            // The set entries are walked in order: "getex" switches to another
                            // page's external node, "tag" swaps in the node of one of that page's
                            // logic entries, and "value" names the key to display. A tag entry
                            // needs an earlier getex entry, because usePage is assigned only
                            // there; otherwise the resulting exception is caught and logged below.
                            var set = ActionRoute.GetPrams(update["set"]);
                            for (var i = 0; i < set.Length; i++)
                            {
                                switch (set[i].ToLower())
                                {
                                    case "getex":
                                        usePage = page.ContentApplication.getPageL(set[++i]);
                                        newVars = usePage.getExtranalNode();
                                        break;
                                    case "tag":
                                        var tagView = set[++i];
                                        if (newVars != null)
                                            if (usePage.PageLogic.ContainsKey(tagView))
                                                newVars = usePage.PageLogic[tagView].getNode();
                                        break;
                                    case "value":
                                        vName = set[++i];
                                        break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LandeTec.GarneLorMods.Utilities.Log("Exception on Page: " + page.Name + " Tag: " + Tag + " " + ex.ToString());
                    }
                    // The value comes from newVars first and falls back to the page's SavedData;
                    // if neither has the key, only a log line is written.
                    if (!string.IsNullOrEmpty(vName))
                    {
                        var mpage = page.ContentApplication.getPageL(page.Name);
                        if (newVars.ContainsKey(vName) || mpage.SavedData.ContainsKey(vName))
                        {
                            var data = newVars.ContainsKey(vName) ? newVars[vName] : mpage.SavedData[vName];
                            // Type picks how the resolved value is shown; a listview takes no
                            // action here.
                            switch (Type.ToLower())
                            {
                                case "listview":
                                    break;
                                case "picker":
                                    var select = (VC_Picker)page.getView(Tag);
                                    if (select == null)
                                        break;
                                    // Compares against the resolved data. The last matching item
                                    // wins.
                                    for (var i = 0; i < select.Items.Count; i++)
                                    {
                                        if (GarnelorXamarinApplication.strEq(select.Items[i], data, true))
                                            select.SelectedIndex = i;
                                    }
                                    break;
                                case "datepicker":
                                    var picker = (VC_DatePicker)page.getView(Tag);
                                    if (picker == null)
                                        break;
                                    // Normalises to "dd MM yyyy". For example, "5-Oct-2017"
                                    // becomes "5 10 2017". "sept" must be replaced before "sep".
                                    // Single-digit months are padded only when they sit between
                                    // slashes. Single-digit days are accepted by the parse, and
                                    // other text fails and only logs.
                                    var vals1 = data.ToLower();
                                    // Empty or single-character values are ignored, and the picker
                                    // keeps its date.
                                    if (vals1.Length <= 1)
                                        break;
                                    vals1 = vals1.Replace("-", "/");
                                    vals1 = vals1.Replace("jan", "01");
                                    vals1 = vals1.Replace("/1/", "/01/");
                                    vals1 = vals1.Replace("feb", "02");
                                    vals1 = vals1.Replace("/2/", "/02/");
                                    vals1 = vals1.Replace("mar", "03");
                                    vals1 = vals1.Replace("/3/", "/03/");
                                    vals1 = vals1.Replace("apr", "04");
                                    vals1 = vals1.Replace("/4/", "/04/");
                                    vals1 = vals1.Replace("may", "05");
                                    vals1 = vals1.Replace("/5/", "/05/");
                                    vals1 = vals1.Replace("jun", "06");
                                    vals1 = vals1.Replace("/6/", "/06/");
                                    vals1 = vals1.Replace("jul", "07");
                                    vals1 = vals1.Replace("/7/", "/07/");
                                    vals1 = vals1.Replace("aug", "08");
                                    vals1 = vals1.Replace("/8/", "/08/");
                                    vals1 = vals1.Replace("sept", "09");
                                    vals1 = vals1.Replace("sep", "09");
                                    vals1 = vals1.Replace("/9/", "/09/");
                                    vals1 = vals1.Replace("oct", "10");
                                    vals1 = vals1.Replace("nov", "11");
                                    vals1 = vals1.Replace("dec", "12");
                                    vals1 = vals1.Replace("/", " ");
                                    try
                                    {
                                        // The picker keeps its current date when parsing the real
                                        // value fails.
                                        var parsedDate = DateTime.ParseExact(vals1, new[] { "dd MM yyyy", "d MM yyyy" }, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None);
                                        picker.Date = parsedDate;
                                    }
                                    catch (Exception ex)
                                    {
                                        LandeTec.GarneLorMods.Utilities.Log("Exception parsing dates: " + ex.ToString());
                                    }
                                    break;
                                case "button":
                                    // A non-empty value shows and enables the button with that
                                    // text; an empty value hides and disables it.
                                    var button = (Button)page.getView(Tag);
                                    if (button != null)
                                    {
                                        button.Text = data;
                                        if (data == null || data.Length < 1)
                                        {
                                            button.IsEnabled = false;
                                            button.IsVisible = false;
                                        }
                                        else
                                        {
                                            button.IsEnabled = true;
                                            button.IsVisible = true;
                                        }
                                    }
                                    else
                                        LandeTec.GarneLorMods.Utilities.Log("View / Node not found for Page: " + page.Name + " Tag: " + Tag);
                                    break;
                                case "image":
                                    var v = page.getView(Tag);
                                    if (v == null)
                                        break;
                                    // Only exact VC_Image, Image and VC_CircleImage types receive
                                    // the source; views of any other type stay unchanged.
                                    if (v.GetType() == typeof(VC_Image))
                                        ((VC_Image)page.getView(Tag)).Source = ImageTransform.GetImageSource(data);
                                    else if (v.GetType() == typeof(Image))
                                        ((Image)page.getView(Tag)).Source = ImageTransform.GetImageSource(data);
                                    else if (v.GetType() == typeof(VC_CircleImage))
                                        ((VC_CircleImage)page.getView(Tag)).Source = ImageTransform.GetImageSource(data);
                                    break;
                                case "label":
                                    var lavel = data;
                                    // Date and time flags reformat the value after DateTime.Parse
                                    // reads it with the current culture's rules. For example,
                                    // "2017-10-05 14:30" becomes "05/10/2017", or " 14:30:00" with
                                    // a leading space for time.
                                    if (_isDate)
                                    {
                                        var dd = DateTime.Parse(lavel);
                                        lavel = dd.ToString("dd/MM/yyyy");
                                    }
                                    else if (_isTime)
                                    {
                                        var dd = DateTime.Parse(lavel);
                                        lavel = dd.ToString(" HH:mm:ss");
                                    }
                                    var label = (Label)page.getView(Tag);
                                    if (label == null)
                                        break;
                                    label.Text = lavel;
                                    break;
                                case "edittext":
                                case "editor":
                                    // edittext and editor both expect a VC_Editor view.
                                    var editor = (VC_Editor)page.getView(Tag);
                                    if (editor == null)
                                        break;
                                    editor.Text = data;
                                    break;
                            }
                        }
                        else
                        {
                            var joinedValues = "";
                            foreach (var s in vals)
                                joinedValues += s + ",";
                            LandeTec.GarneLorMods.Utilities.Log("Failed to find node with Name: " + vName + " for Page: " + page.Name + " Tag: " + Tag);
                        }
                    }
                    // Runs whether or not a value was found.
                    updateWait();
                }


                if (update.ContainsKey("combineList"))
                {
                    CombineListSetup(ActionRoute.GetPrams(update["combineList"]));
                }

                //Sends
                if ((LastUpdated < DateTime.Now) && (update.ContainsKey("send")))
                {
                    // Pairs are key/source; the source is read from page.SavedData if present,
                    // otherwise from the view with that tag. For example,
                    // "method,Save,id,clientId" sends id with the saved clientId value.
                    var method = "";
                    var Prams = ActionRoute.GetPrams(update["send"]);
                    var newVars = new Dictionary<string, string>();
                    for (var i = 0; i < Prams.Length; i++)
                    {
                        if (Prams[i].Equals("method"))
                            method = Prams[++i];
                        else
                        {
                            var key = Prams[i];
                            var value = Prams[++i];
                            if (page.SavedData.ContainsKey(value))
                                newVars.Add(key, page.SavedData[value]);
                            else
                                newVars.Add(key, page.getValueForTag(value));
                        }
                    }
                    // The request runs only when SendConfig accepts the parameters and UseCache
                    // does not answer it, and it goes to the SendTo target or to this metadata.
                    if (SendConfig(newVars))
                    {
                        var core = new VcareCore();
                        var vcore = page.SendTo(update) == null ? this : page.SendTo(update);
                        if (!UseCache(update, method, newVars))
                            core.update(method, newVars, vcore, false);
                    }
                    updateWait();
                }
                if (update.ContainsKey("sendex"))
                {
                    // Unlike the other request branches, sendex calls updateWait before building
                    // its parameters as well as after sending.
                    updateWait();
                    var reqPage = page;
                    var pageExNodes = new Dictionary<string, string>();
                    if (update.ContainsKey("getex"))
                    {
                        var st = ActionRoute.GetPrams(update["getex"]);
                        // getex must start with "page"; any other first entry throws, which ends
                        // update before HasData is set. The second entry names the page whose
                        // SavedData is checked first.
                        if (GarnelorXamarinApplication.strEq(st[0], "page"))
                        {
                            pageExNodes = page.getExtranalNodes(st);
                            reqPage = page.ContentApplication.getPageL(st[1]);
                        }
                        else
                        {
                            throw new InvalidOperationException("Expected page but found " + st[0] + "Page name:" + page.Name + " MetaTag:" + Tag);
                        }
                    }
                    var method = "";
                    var Prams = ActionRoute.GetPrams(update["sendex"]);
                    var newVars = new Dictionary<string, string>();
                    // Values resolve in this order: the requesting page's SavedData, this page's
                    // SavedData, then the placeholders time, date, assessmentCode, assessmentVoid
                    // and &photo, then external nodes, and otherwise a tag lookup. For example,
                    // "t,time" at 14:05:09 gives newVars["t"] = "14:05:09".
                    for (var i = 0; i < Prams.Length; i++)
                    {
                        if (Prams[i].Equals("method"))
                            method = Prams[++i];
                        else if (reqPage.SavedData.ContainsKey(Prams[i + 1]))
                        {
                            var key = Prams[i];
                            newVars.Add(key, reqPage.SavedData[Prams[++i]]);
                        }
                        else if (page.SavedData.ContainsKey(Prams[i + 1]))
                        {
                            var key = Prams[i];
                            newVars.Add(key, page.SavedData[Prams[++i]]);
                        }
                        else if (GarnelorXamarinApplication.strEq("time", Prams[i + 1]))
                        {
                            newVars.Add(Prams[i], DateTime.Now.ToString("HH:mm:ss"));
                            i++;
                        }
                        else if (GarnelorXamarinApplication.strEq("date", Prams[i + 1]))
                        {
                            newVars.Add(Prams[i], DateTime.Now.ToString("dd/MM/yyyy"));
                            i++;
                        }
                        else if (string.Compare(Prams[i + 1], "assessmentCode", true) == 0)
                        {
                            newVars.Add(Prams[i], LandeTec.Application.AssessmentManager.LastCode);
                            i++;
                        }
                        else if (string.Compare(Prams[i + 1], "assessmentVoid", true) == 0)
                        {
                            newVars.Add(Prams[i], LandeTec.Application.AssessmentManager.LastVoid);
                            i++;
                        }
                        else if (string.Compare(Prams[i + 1], "&photo", true) == 0)
                        {
                            // With no stored photo, the key is still sent, with an empty string.
                            if (!string.IsNullOrEmpty(PhotoManager.LastPhotoStr64))
                                newVars.Add(Prams[i], PhotoManager.LastPhotoStr64);
                            else
                                newVars.Add(Prams[i], "");
                            i++;
                        }
                        else
                        {
                            var key = Prams[i];
                            var valueName = Prams[++i].ToLower();
                            if (pageExNodes.ContainsKey(Prams[i]))
                            {
                                newVars.Add(key, pageExNodes[Prams[i]]);
                            }
                            else
                                newVars.Add(key, page.getValueForTag(Actions.MethodStringValue(Prams[i])));
                        }
                    }
                    // On a returning form with saved method parameters, the parameters built above
                    // are replaced wholesale by the saved method and dictionary.
                    if (page.IsReturningForm && LandeTec.Application.AssessmentManager.Instance.HasMethodPramsData)
                    {
                        var data = LandeTec.Application.AssessmentManager.Instance.GetLastMethodPrams();
                        method = data.Method;
                        newVars = data.Prams;
                    }
                    var core = new VcareCore();
                    // ManagerCheck sees the method and parameters before UseCache. With
                    // sendconfig, both depend on SendConfig returning true.
                    if (ActionList.ContainsKey("sendconfig"))
                    {
                        if (SendConfig(newVars))
                        {
                            ManagerRoute.ManagerCheck(ActionList, method, newVars);
                            if (!UseCache(update, method, newVars))
                            {
                                core.update(method, newVars, this, HastListUpdat);
                            }
                        }
                    }
                    else
                    {
                        ManagerRoute.ManagerCheck(ActionList, method, newVars);
                        if (!UseCache(update, method, newVars))
                        {
                            core.update(method, newVars, this, HastListUpdat);
                        }
                    }
                    updateWait();
                }
                if (update.ContainsKey("tag"))
                {
                    ActionList.ToString();
                    // The named logic entry's update runs synchronously, inside this call.
                    var logic = page.getPageLogic();
                    if (logic.ContainsKey(update["tag"]))
                        logic[update["tag"]].update();
                }
                if (update.ContainsKey("update"))
                {
                    // Only entries equal to "tag" act, each consuming the following name; other
                    // entries are skipped one at a time rather than in pairs.
                    var Prams = ActionRoute.GetPrams(update["update"]);
                    for (var i = 0; i < Prams.Length; i++)
                    {
                        if (Prams[i].Equals("tag"))
                        {
                            i++;
                            var logic = page.getPageLogic();
                            if (logic.ContainsKey(Prams[i]))
                                logic[Prams[i]].update();
                        }
                    }
                }
                // This key is read from ActionList itself, not from the update sub-actions.
                if (ActionList.ContainsKey("updateView"))
                {
                    page.UpdateView(this);
                }
                if (ActionList.ContainsKey("updateText"))
                {
                    // The text becomes pre, a space, and the selected picker item. For example,
                    // pre "Size" with "Large" selected gives "Size Large", and with nothing
                    // selected it gives "Size ". Only a button type receives it.
                    var getSub = ActionRoute.GetSubActions(ActionList, "updateText");
                    var pre = "";
                    var newV = "";

                    foreach (var k in getSub.Keys)
                    {
                        switch (k.ToLower())
                        {
                            case "pre":
                                pre = getSub[k];
                                break;
                            case "pickervalue":
                                // The pickervalue entry holds the tag of the picker to read, not a
                                // value.
                                var getPicker = (VC_Picker)page.getView(getSub[k]);
                                // A picker with nothing selected has SelectedIndex -1 and leaves
                                // the value empty.
                                if (getPicker.SelectedIndex >= 0)
                                    newV = getPicker.Items[getPicker.SelectedIndex];
                                break;

                        }
                    }
                    newV = pre + " " + newV;
                    switch (Type.ToLower())
                    {
                        case "button":
                            ((VC_Button)page.getView(Tag)).Text = newV;
                            break;
                    }
                }

                if (update.ContainsKey("getSave"))
                {
                    // getPage, when present, selects the page whose SavedData is read; the view is
                    // always looked up on this page.
                    var pageE = update.ContainsKey("getPage") ? page.ContentApplication.getPageL(update["getPage"]) : page;
                    switch (Type.ToLower())
                    {
                        case "image":
                            if (pageE.SavedData.ContainsKey(update["getSave"]))
                            {
                                var data = pageE.SavedData[update["getSave"]];
                                var img = (VC_Image)page.getView(Tag);
                                // The saved value must be Base64; FromBase64String throws on other
                                // text. The decoded bytes are captured, so each stream request
                                // gets a new MemoryStream over them.
                                var imageAsBytes = System.Convert.FromBase64String(data);
                                img.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(imageAsBytes));
                            }
                            break;
                        case "label":
                            if (pageE.SavedData.ContainsKey(update["getSave"]))
                            {
                                var data = pageE.SavedData[update["getSave"]];
                                ((VC_Label)page.getView(Tag)).Text = data;
                            }
                            break;
                        case "edittext":
                            if (pageE.SavedData.ContainsKey(update["getSave"]))
                            {
                                var data = pageE.SavedData[update["getSave"]];
                                ((VC_Editor)page.getView(Tag)).Text = data;
                            }
                            break;
                    }
                }
                if (update.ContainsKey("getSaveDispay"))
                {
                    var pageE = page;
                    var key = "";
                    // A single parameter is the key itself. Longer lists are read as pairs: key or
                    // tag sets the key, page or getPage picks the source page, and other entries
                    // skip their value. For example, "page,Home,key,name" reads "name" from Home.
                    var p = ActionRoute.GetPrams(update["getSaveDispay"]);
                    if (p.Length <= 1)
                    {
                        key = p[0];
                    }
                    else
                    {
                        for (var i = 0; i < p.Length; i++)
                        {
                            switch (p[i])
                            {
                                case "key":
                                case "tag":
                                    key = p[++i];
                                    break;
                                case "getPage":
                                case "page":
                                    pageE = page.ContentApplication.getPageL(p[++i]);
                                    break;
                                default:
                                    i++;
                                    break;
                            }
                        }
                    }
                    // getPageL can return null for an unknown page name, and then nothing is
                    // displayed.
                    if (pageE != null)
                    {
                        switch (Type.ToLower())
                        {
                            case "image":
                                if (pageE.SavedDataDispay.ContainsKey(key))
                                {
                                    var data = pageE.SavedDataDispay[key];
                                    var img = (VC_Image)page.getView(Tag);
                                    var imageAsBytes = System.Convert.FromBase64String(data);
                                    img.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(imageAsBytes));
                                }
                                break;
                            case "label":
                            case "pickerlabel":

                                var labelView = ((VC_Label)page.getView(Tag));
                                if (labelView == null)
                                    break;

                                // A non-empty display value is shown in UpdateTextColor; a missing
                                // or empty one restores the label's default text and color.
                                if (pageE.SavedDataDispay.ContainsKey(key) && (pageE.SavedDataDispay[key] != null && pageE.SavedDataDispay[key].Length > 0))
                                {
                                    labelView.Text = pageE.SavedDataDispay[key];
                                    labelView.TextColor = LayoutFactory.getColor(labelView.UpdateTextColor);
                                }
                                else
                                {
                                    labelView.Text = labelView.DefaultText;
                                    labelView.TextColor = LayoutFactory.getColor(labelView.DefaultColor);
                                }
                                break;
                            case "p9label":
                                // Unlike the label case, an empty value leaves the previous text
                                // in place.
                                var label2View = ((VC_9pLabel)page.getView(Tag));
                                if (label2View != null)
                                    if (pageE.SavedDataDispay.ContainsKey(key) && (pageE.SavedDataDispay[key] != null && pageE.SavedDataDispay[key].Length > 0))
                                    {

                                        label2View.Text = pageE.SavedDataDispay[key];
                                    }
                                break;
                            case "entry":
                            case "textbox":
                                // Entries read SavedData rather than SavedDataDispay; a saved "0"
                                // leaves the entry untouched, and other values are trimmed.
                                if (pageE.SavedData.ContainsKey(key))
                                {
                                    var entry = ((VC_Entry)page.getView(Tag));
                                    if (entry == null)
                                        break;

                                    if (GarnelorXamarinApplication.strEq(pageE.SavedData[key], "0"))
                                        break;
                                    entry.Text = pageE.SavedData[key].Trim();
                                }
                                break;
                            case "edittext":
                                if (pageE.SavedData.ContainsKey(key))
                                {
                                    var editor = ((VC_Editor)page.getView(Tag));
                                    if (editor != null)
                                        editor.Text = pageE.SavedData[key];
                                }
                                break;
                        }
                    }
                }
                GetHTML(update);
                if (update.ContainsKey("saveKey"))
                {
                    // Each listed key is passed to SaveKeyData in order.
                    var keys = ActionRoute.GetPrams(update["saveKey"]);
                    foreach (var k in keys)
                    {
                        page.SaveKeyData(k);
                    }
                }
                //Hide on Set
                if (update.ContainsKey("hideOnSet"))
                {
                    var use = page;
                    var key = "";
                    var disableAll = false;
                    // Walked in order. "page" switches the source page, "key" loads that page's
                    // saved value, and each "logic" compares it. The first match hides and
                    // disables the view and skips later logic entries until the next page or key.
                    // For example, "key,status,logic,closed,logic,done" with status "closed" hides
                    // the view and skips "done".
                    var h = ActionRoute.GetPrams(update["hideOnSet"]);

                    for (var i = 0; i < h.Length; i++)
                    {
                        switch (h[i])
                        {

                            case "page":
                                use = page.ContentApplication.getPageL(h[++i]);
                                disableAll = false;
                                break;
                            case "key":
                                // A key missing from SavedData still consumes its name but keeps
                                // the previously loaded value.
                                if (use.SavedData.ContainsKey(h[++i]))
                                    key = use.SavedData[h[i]];
                                disableAll = false;
                                break;
                            case "logic":
                                if (disableAll)
                                    break;
                                if (GarnelorXamarinApplication.strEq(key, h[++i]))
                                {
                                    var v = page.getView(Tag);
                                    v.IsVisible = false;
                                    v.IsEnabled = false;
                                    disableAll = true;
                                }
                                else
                                {
                                    var v = page.getView(Tag);
                                    v.IsVisible = true;
                                    v.IsEnabled = true;
                                }
                                break;
                            default:
                                i++;
                                break;

                        }
                    }
                }
                if (update.ContainsKey("ChangeOnSet"))
                {
                    var use = page;
                    var key = "";
                    MetaData changeTag = null;
                    var changeTo = "";

                    // Same walk as hideOnSet. "tag" picks another metadata on the source page,
                    // whose Tag is looked up among this page's views, "show" sets the text, and a
                    // matching "logic" entry writes that text to the view when it is exactly a
                    // VC_Label. "show" must come before "logic" to take effect.
                    var h = ActionRoute.GetPrams(update["ChangeOnSet"]);

                    for (var i = 0; i < h.Length; i++)
                    {
                        switch (h[i])
                        {

                            case "page":
                                use = page.ContentApplication.getPageL(h[++i]);
                                break;
                            case "key":
                                if (use.SavedData.ContainsKey(h[++i]))
                                    key = use.SavedData[h[i]];
                                break;
                            case "tag":
                                // When use is null, the tag name is not consumed, so the next pass
                                // reads it as a command.
                                if (use != null)
                                    changeTag = use.getMetaDataForTag(h[++i]);
                                break;
                            case "show":
                                changeTo = h[++i];
                                break;
                            case "logic":
                                if (GarnelorXamarinApplication.strEq(key, h[++i]))
                                {
                                    View vw;
                                    if (changeTag == null)
                                        vw = page.getView(Tag);
                                    else
                                        vw = page.getView(changeTag.Tag);
                                    if (vw != null)
                                    {
                                        if (typeof(VC_Label) == vw.GetType())
                                        {
                                            ((VC_Label)vw).Text = changeTo;
                                        }
                                    }

                                }
                                break;
                            default:
                                i++;
                                break;

                        }
                    }
                }

                if (update.ContainsKey("hasValue"))
                {
                    var use = update.ContainsKey("getPage") ? page.ContentApplication.getPageL(update["getPage"]) : page;
                    var trueVal = update.ContainsKey("true") ? update["true"] : "";
                    var falseVal = update.ContainsKey("false") ? update["false"] : "";
                    // Both image names are required; if either is missing, only a log line is
                    // written.
                    if (trueVal.Length < 1 || falseVal.Length < 1)
                    {
                        LandeTec.GarneLorMods.Utilities.Log("Page: " + page.Name + " Tag: " + Tag + " Is missing options for boolean data: " + update["hasValue"]);
                    }
                    else
                    {
                        var iteam = (VC_Image)page.getView(Tag);
                        var db = DatabaseHelper.Instance;
                        // A non-empty saved value selects the image named by the true option, and
                        // an empty or missing one selects the false image. An image not found in
                        // the database leaves the current source in place.
                        if (use.SavedData.ContainsKey(update["hasValue"]) && use.SavedData[update["hasValue"]].Length > 0)
                        {
                            if (db.hasImage(page.getAppID(), trueVal))
                            {
                                try
                                {
                                    var imageAsBytes = System.Convert.FromBase64String(db.getimage(page.getAppID(), trueVal));
                                    iteam.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(imageAsBytes));
                                }
                                catch (Exception ex)
                                {
                                    LandeTec.GarneLorMods.Utilities.Log("Exception processing image data: " + ex.ToString());
                                }
                            }
                        }
                        else
                        {
                            if (db.hasImage(page.getAppID(), falseVal))
                            {
                                try
                                {
                                    var imageAsBytes = System.Convert.FromBase64String(db.getimage(page.getAppID(), falseVal));
                                    iteam.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(imageAsBytes));
                                }
                                catch (Exception ex)
                                {
                                    LandeTec.GarneLorMods.Utilities.Log("Exception processing image data: " + ex.ToString() + " on Page: " + page.Name + " Tag: " + Tag);
                                }
                            }
                        }
                    }
                }
                if (update.ContainsKey("setValue"))
                {
                    SetDisplay(ActionRoute.GetPrams(update["setValue"]));
                }
                if (update.ContainsKey("customNode"))
                {
                    // The custom node is added only when the key appears both in update and in
                    // ActionList.
                    if (ActionList.ContainsKey("customNode"))
                    {
                        AddCustomNode();
                    }
                }

                if (update.ContainsKey("updateSave"))
                {
                    var getUse = update.ContainsKey("getPage") ? page.ContentApplication.getPageL(update["getPage"]) : page;
                    var save = update.ContainsKey("updateSave") ? update["updateSave"] : "";
                    // A missing or whitespace-only updateSave key throws, ending update before
                    // HasData is set.
                    if (save.Trim().Length < 1)
                    {
                        throw new InvalidOperationException("could not find updateSave for Tag:" + Tag + " on page:" + getUse.Name);
                    }
                    // "&colon" in the add and addTitle texts becomes ":".
                    var add = update.ContainsKey("add") ? update["add"] : " ";
                    add = add.Replace("&colon", ":");
                    var title = update.ContainsKey("addTitle") ? update["addTitle"] : "";
                    title = title.Replace("&colon", ":");
                    var clear = update.ContainsKey("clear");

                    switch (Type.ToLower())
                    {
                        case "edittext":
                            HasData = false;
                            var getView = (VC_Editor)page.getView(Tag);
                            if (getView.Text != null)
                            {
                                // Text that is empty after trimming and removing emoji saves an
                                // empty string; otherwise the title and text are saved together.
                                // For example, addTitle "Note&colon " with text "hello" saves
                                // "Note: hello". getSave also stores the raw text.
                                if (getView.Text.Trim().RemoveEmoji().Length > 0)
                                    title += getView.Text;
                                else
                                    title = "";

                                getUse.setSaveData(save, title);
                                if (update.ContainsKey("getSave"))
                                {
                                    getUse.setSaveData(update["getSave"], getView.Text);

                                }
                            }
                            break;

                        default:
                            LandeTec.GarneLorMods.Utilities.Log("Page: " + page.Name + " Tag: " + Tag + " has no option for Type: " + Type + " Action: hasValue");
                            break;
                    }
                    // Logic entries listed under update are refreshed after the save so that they
                    // read the new value.
                    if (update.ContainsKey("update"))
                    {
                        var act = ActionRoute.GetPrams(update["update"]);
                        for (var i = 0; i < act.Length; i++)
                        {
                            if (GarnelorXamarinApplication.strEq("tag", act[i]))
                            {
                                var logic = page.getPageLogic();
                                if (logic.ContainsKey(act[++i]))
                                    logic[act[i]].update();
                            }
                        }
                    }
                }

                if (LastUpdated < DateTime.Now)
                {
                    if (update.ContainsKey("isForm"))
                    {
                        // Only view or stacklayout types are filled. The layout's children are
                        // replaced by the page form's view, and a null form leaves them as they
                        // were.
                        if (GarnelorXamarinApplication.strEq(Type, "view") || GarnelorXamarinApplication.strEq(Type, "stacklayout"))
                        {
                            var uView = (VC_StackLayout)page.getView(Tag);
                            var list = page.form.getForm();
                            if (uView != null)
                            {
                                if (list != null)
                                {
                                    uView.Children.Clear();
                                    uView.Children.Add(list);
                                }
                            }
                        }
                    }
                    // Runs whenever LastUpdated has passed, even without isForm.
                    updateWait();
                }
                if (update.ContainsKey("setFocus"))
                {
                    page.setFocus(ActionRoute.GetPrams(update["setFocus"]));
                }
                if (update.ContainsKey("hide"))
                {
                    // hide and fade use the same helper with the comma-separated tag list,
                    // differing only in the first flag.
                    HideFadeView(update["hide"].Split(',').ToList(), true, false);
                }
                if (update.ContainsKey("fade"))
                {
                    HideFadeView(update["fade"].Split(',').ToList(), false, false);
                }
                if (update.ContainsKey("getXML"))
                {
                    // The XML result is fed to onUpdate, the same entry point used for stored
                    // assessment data.
                    onUpdate(XmlGet(ActionRoute.GetPrams(update["getXML"])));
                }
                if (update.ContainsKey("getNodes"))
                {
                    getNodes(ActionRoute.GetPrams(update["getNodes"]));
                }
            }
            // afterUpdate runs even when no update key exists, reading its sub-actions from the
            // raw ActionList string.
            if (ActionList.ContainsKey("afterUpdate"))
            {
                var sub = ActionRoute.GetSubActions(ActionList["afterUpdate"]);
                if (sub.ContainsKey("updateListViewSaveData"))
                {
                    SubActionLogic.UpdateSelectListSaveData(page, this, sub["updateListViewSaveData"]);
                }
            }
            // Marks the view as loaded; with IsCache set, later calls return early until
            // CacheTimeToLive passes.
            HasData = true;
        }

    }
}
