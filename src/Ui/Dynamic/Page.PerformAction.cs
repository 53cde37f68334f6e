/*
 * Runs the behaviour configured for a tapped or triggered element on a dynamic page. PreformAtion
 * looks up the tag's MetaData in PageLogic and reads its action map, then works through fixed
 * sections in order: offline check, external and list data, manager control, temporary noReset
 * flags, the onClick handlers, updateView, and finally the noReset restore and CloseLoadingDialog.
 * Most handlers take a flat parameter array from ActionRoute.GetPrams and read it as keyword and
 * value pairs, moving the loop index past each value they consume. Results go into this or another
 * page's SavedData, out through net.update, or into a DisplayAlert. An early return skips every
 * later section, including the restore and the closing dialog call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Rg.Plugins.Popup.Services;
using LandeTec.GarneLorMods;
using LandeTec.Application;
using LandeTec.Application.ActionLogic;
using LandeTec.Application.IconLogic;
using LandeTec.Application.TestingFramework;
using LandeTec.Database;
using LandeTec.Diagnostics;
using LandeTec.Exceptions;
using LandeTec.Interfaces;
using LandeTec.nodes;
using LandeTec.Ui.Controls;
using LandeTec.Ui.Pages;
using LandeTec.Utilities;
using LandeTec.Network;
using LandeTec.Network.Http;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using Device = Xamarin.Forms.Device;

namespace LandeTec.Ui.Dynamic
{
    public partial class Page : ContentPage, ISwipeCallBack
    {
        /// <summary>
        /// Dispatches the actions of tag. Inside the onClick section, the single-purpose checks
        /// (photo, clickLoadEx, openBrowser, copyKey, copyfromto, saveXML, refresh, update,
        /// saveRadio, hide) all run before the loop over every onClick key. A failed saveXML
        /// completeness check therefore stops the send, page and form cases of the same tap from
        /// running.
        /// </summary>
        public void PreformAtion(string tag)
        {
            // Precondition: tag is not null, since its Length is read directly. An empty tag
            // returns at once, without touching PageLogic and without calling CloseLoadingDialog.
            if (tag.Length < 1)
            {
                return;
            }

            // Starts empty and is filled only by the exData section below. The sendex case falls
            // back to it when a value name is found neither in the getPage page's external nodes
            // nor in those of the page it is reading from.
            Dictionary<string, string> exData = new Dictionary<string, string>();

            // Held for the clearDB action in the onClick loop.
            DatabaseHelper db = DatabaseHelper.Instance;
            // Tags already in PageLogic are dispatched here; any other tag goes to the LoadMeta
            // branch at the end of the method.
            if (PageLogic.ContainsKey(tag))
            {
                MetaData lData = PageLogic[tag];
                // addValue runs before the offline check, so it is called even when the offline
                // branch ends the dispatch.
                lData.addValue();
                // Each entry maps a section name such as offline, onClick or sendconfig to its raw
                // text. ActionRoute.GetSubActions turns one section into its own name-to-value
                // map, and ActionRoute.GetPrams turns a single value into a parameter array.
                Dictionary<string, string> actions = PageLogic[tag].getActionList();

                // With no connection, dispatch stops only when the offline section has a message
                // and lacks offLineSend. If there is no offline section, or it has no message, the
                // tap continues exactly as it would online.
                if (!Network.Operations.HasNetworkConnection())
                {
                    if (actions.ContainsKey("offline"))
                    {
                        var offline = ActionRoute.GetSubActions(actions, "offline");
                        if (offline.ContainsKey("message"))
                        {
                            // DisplayAlert returns a task that is not awaited here, so the return
                            // below runs while the alert is still showing.
                            DisplayAlert("Off-Line:", offline["message"], "OK");

                            if (!offline.ContainsKey("offLineSend"))
                            {
                                return;
                            }
                            // block page naviagtion if offline is not set to offLineSend
                        }
                    }
                }

                // The page named by exData's page entry supplies the external nodes that the
                // sendex case can later fall back on; without a page entry, exData stays empty.
                if (actions.ContainsKey("exData"))
                {
                    var exDataAction = ActionRoute.GetSubActions(actions, "exData");
                    if (exDataAction.ContainsKey("page"))
                        exData = getExtranalNodes(exDataAction["page"]);
                }
                // Replaces this page's listViewRaw with the one held by the page named in
                // listData, before the onClick handlers run.
                if (actions.ContainsKey("listData"))
                {
                    Dictionary<string, string> listDataAction = ActionRoute.GetSubActions(actions, "listData");
                    if (listDataAction.ContainsKey("page"))
                        listViewRaw = ContentApplication.getPageL(listDataAction["page"]).listViewRaw;
                }
                // ManagerRoute is handed the whole action map and the section name, so it reads
                // its own sub-actions. This runs before the onClick section.
                if (actions.ContainsKey("manager"))
                {
                    ManagerRoute.ManagerControl(actions, "manager");
                }

                // For each flag set false in the step below, records the cReset key paired with
                // its MetaData. The restore step after updateView uses these pairs to remove
                // exactly those keys.
                List<KeyValuePair<string, MetaData>> reset = new List<KeyValuePair<string, MetaData>>();
                if (actions.ContainsKey("noReset"))
                {
                    var noResets = ActionRoute.GetSubActions(actions, "noReset");
                    if (noResets.ContainsKey("noReset"))
                    {
                        // Parameters come in entity and key pairs. Example: [A, k1, B, k2] sets
                        // PageLogic["A"].cReset["k1"] and PageLogic["B"].cReset["k2"] to false and
                        // records both pairs. The assignment inside the index moves x onto the
                        // key, and the loop step moves it to the next entity name. A trailing name
                        // with no key fails the x+1 check and is skipped. When an entity has no
                        // data, x is not advanced, so its key is read next as an entity name.
                        var nor = ActionRoute.GetPrams(noResets["noReset"]);
                        for (int x = 0; x < nor.Length; x++) {
                            if(x+1 < nor.Length) {
                                MetaData data = PageLogic[nor[x]];
                                if (data != null)
                                {
                                    reset.Add(new KeyValuePair<string, MetaData>(nor[x + 1], data));
                                    // The key of each pair is recorded in reset, so the restore
                                    // loop removes the same cReset entry that was set here.
                                    data.cReset[nor[x = x + 1]] = false;
                                }
                            } 
                       }
                    }
                }

 
                if (actions.ContainsKey("onClick"))
                {
                    // The onClick map holds both handler names and option keys, such as getPage,
                    // setPage, displayTrigger or getex, that several handlers read as settings.
                    var onClicks = ActionRoute.GetSubActions(actions, "onClick");
                    // Photo handling gets the map before formOnClick can replace it, so it always
                    // sees the element's own onClick entries.
                    if (onClicks.ContainsKey("photo"))
                        PhotoManager.Instance.Action(onClicks);

                    //application to override normal onClicks with form actions
                    if (AssessmentManager.Instance.HasAssessmentData && actions.ContainsKey("formOnClick"))
                    {
                        // When assessment data is present and a formOnClick section exists, every
                        // check after this one reads formOnClick instead, including the loop over
                        // all keys. Its entries replace the onClick ones completely; the two maps
                        // are not merged.
                        onClicks = ActionRoute.GetSubActions(actions, "formOnClick");
                    }

                    if (onClicks.ContainsKey("clickLoadEx"))
                    {
                        PageLogic[tag].update();
                    }
                    // Needs both the openBrowser flag in the onClick map and an openBrowser
                    // section. A fixedURL uses only its first parameter, passed through
                    // Actions.decodeCommen. Without fixedURL, the element's sURI is opened if it
                    // is not empty. A string that Uri cannot parse as an absolute URI throws
                    // inside the try, and the catch logs it and shows the address in an alert.
                    if (onClicks.ContainsKey("openBrowser") && actions.ContainsKey("openBrowser"))
                    {
                        var subActions = ActionRoute.GetSubActions(actions, "openBrowser");
                        if (subActions.ContainsKey("fixedURL"))
                        {
                            var urls = ActionRoute.GetPrams(subActions["fixedURL"]);
                            if (urls.Length > 0)
                            {
                                var url = Actions.decodeCommen(urls[0]);
                                try
                                {
                                    Xamarin.Forms.Device.OpenUri(new Uri(url));
                                }
                                catch (Exception e)
                                {
                                    GarneLorMods.Utilities.Log(e.Message);
                                    DisplayAlert("Error", "Failed to open Url:" + url, "Ok");
                                }
                            }
                        }
                        else if (lData.sURI != "")
                        {
                            try
                            {
                                Xamarin.Forms.Device.OpenUri(new Uri(lData.sURI));
                            }
                            catch (Exception e)
                            {
                                GarneLorMods.Utilities.Log(e.Message);
                                DisplayAlert("Error", "Failed to open Url:" + lData.sURI, "Ok");
                            }
                        }
                    }
                    // Parameters are read left to right as keywords. "from X" and "to Y" pick the
                    // source and target pages. The source defaults to this page; the target
                    // defaults to this page at the first key or copy pair if no "to" came first.
                    // "tag T" picks a MetaData on the current source page, so it must follow
                    // "from". "key K" copies SavedData and its display value under the same name.
                    // Any other word W followed by K copies the source's value for K into the
                    // target under the name W.
                    if (onClicks.ContainsKey("copyKey"))
                    {
                        var pram = ActionRoute.GetPrams(onClicks["copyKey"]);
                        Page p1 = this;
                        Page p2 = null;
                        MetaData data = null;
                        for (int p = 0; p < pram.Length; p++)
                        {
                            string first = pram[p].ToLower();
                            if (first == "from")
                            { p1 = ContentApplication.getPageL(pram[p = p + 1]); }
                            else if (first == "to") { p2 = ContentApplication.getPageL(pram[p = p + 1]); }
                            else if (first == "tag")
                            {
                                // Only the source page chosen so far is searched. An unknown tag
                                // leaves data as it was: either null or the previous match.
                                if (p1.PageLogic.ContainsKey(pram[p = p + 1]))
                                {
                                    data = p1.PageLogic[pram[p]];
                                }
                            }
                            else if (first == "key")
                            {
                                if (p2 == null)
                                { p2 = this; }
                                string key = pram[p = p + 1];
                                if (p1.SavedData.ContainsKey(key))
                                {
                                    p2.setSaveData(key, p1.SavedData[key]);
                                    if (p1.SavedDataDispay.ContainsKey(key))
                                        p2.setSaveDataDisplay(key, p1.SavedDataDispay[key]);
                                }
                                else
                                {
                                    // When the source has no saved value for the key, its external
                                    // nodes are tried instead. This fallback copies only the
                                    // value, not a display text.
                                    Dictionary<string, string> nodes = p1.getExtranalNode();
                                    if (nodes.ContainsKey(key))
                                        p2.setSaveData(key, nodes[key]);
                                }
                            }
                            else
                            {
                                if (p2 == null)
                                { p2 = this; }
                                // Example: [from, Home, tag, list, name, clientId] copies Home's
                                // value for clientId into this page's saved data under the name
                                // "name". The external node is tried first, then the source's
                                // saved entries. If the list tag's first node also holds clientId,
                                // that value is written last and wins.
                                String value = pram[p];
                                String key = pram[p = p + 1];
                                Dictionary<string, string> nodes = p1.getExtranalNode();
                                if (nodes.ContainsKey(key))
                                {
                                    p2.setSaveData(value, nodes[key]);
                                }
                                else if (p1.SavedData.ContainsKey(key))
                                {
                                    p2.setSaveData(value, p1.SavedDataDispay[key]);
                                }
                                if (data != null && data.nodes.Count > 0)
                                {
                                    if (data.nodes[0].ContainsKey(key))
                                    {
                                        string de = data.nodes[0][key];
                                        p2.setSaveData(value, de);
                                    }

                                }
                            }
                        }
                    }
                    // Copies the text of one VC_Editor into another: "from" names the source view
                    // and "to" the target. The copied text carries over between pairs, so [from,
                    // a, to, b, to, c] fills both b and c. An empty source text leaves the target
                    // unchanged, and views of any other type are ignored.
                    if (onClicks.ContainsKey("copyfromto"))
                    {
                        //copyfromto: {from: {key: fields - subjective / treatplan}, to: {key: treatPlan / msg}}

                        String[] pram = ActionRoute.GetPrams(onClicks["copyfromto"]);
                        String copy = "";
                        for (int p = 0; p < pram.Length; p++)
                        {
                            String first = pram[p].ToLower();

                            View v;
                            switch (first)
                            {
                                case "from":
                                    v = getView(pram[p = p + 1]);
                                    // GetType is compared for exact equality, so a subclass of
                                    // VC_Editor counts as a different type and is not copied.
                                    if (v.GetType() == typeof(VC_Editor))//copy original text
                                        copy = ((VC_Editor)v).Text;
                                    break;
                                case "to":
                                    View v2 = getView(pram[p = p + 1]);
                                    if (v2.GetType() == typeof(VC_Editor))
                                    {
                                        if (copy != "")
                                            ((VC_Editor)v2).Text = copy;
                                    }

                                    break;
                            }
                        }
                    }
                    // savePageToXML is given the tag and the saveXML parameters and leaves its
                    // result in pageToXML. When mandatory entries are missing, their names are
                    // shown one per line in an alert and the whole dispatch stops. Nothing in the
                    // onClick loop, updateView or the noReset restore then runs for this tap.
                    if (onClicks.ContainsKey("saveXML"))
                    {
                        savePageToXML(tag, ActionRoute.GetPrams(onClicks["saveXML"]));
                        if (!pageToXML.IsComplete)
                        {
                            string msg = "";
                            foreach (string info in pageToXML.MandatoryList)
                            {
                                msg += info + "\n";
                            }
                            DisplayAlert("Incomple Form", msg, "Ok");
                            return;
                        }
                    }
                    if (onClicks.ContainsKey("refresh"))
                    {
                        RefreshAction(ActionRoute.GetPrams(onClicks["refresh"]));

                    }
                    // Walks the parameters with a page that starts as
                    // ContentApplication.getPage(). "getpage" switches that page for the tag
                    // entries that follow; "tag" updates that page's entry, falling back to this
                    // page. Words are lower-cased before matching, and any unknown word skips both
                    // itself and the next parameter: [x, y, runTests] ignores x and y, then runs
                    // the tests.
                    if (onClicks.ContainsKey("update"))
                    {
                        String[] pram = ActionRoute.GetPrams(onClicks["update"]);
                        VcareCore core = new VcareCore();
                        string newKey;
                        Page page = ContentApplication.getPage();
                        for (int p = 0; p < pram.Length; p = p + 1)
                        {
                            String first = pram[p].ToLower();
                            switch (first)
                            {
                                // Acts only when the onClick map also has getValue, whose value
                                // names the view holding the new client key. The current code,
                                // content URL and saved server are captured before installation
                                // starts so the catch branches can put them back.
                                case "keychange":
                                    newKey = "";
                                    string original_client_code = "";
                                    string original_content_url = Settings.URLName;
                                    string original_client_server = DatabaseHelper.Instance.getSavedSetting(Settings.CLIENT_SERVER_KEY, "");
                                    try
                                    {
                                        if (onClicks.ContainsKey("getValue"))
                                        {
                                            original_client_code = Settings.APP_CODE;
                                            newKey = getValueForTag(onClicks["getValue"]);
                                            // The URL name and the saved server are cleared so that
                                            // installation picks the default server of the new client
                                            // code; a blank code, which only alerts, keeps them. Both
                                            // catch branches put the URL name back; the error one the
                                            // saved ones too (the offline retry needs them cleared).
                                            if (!string.IsNullOrWhiteSpace(newKey))
                                            {
                                                Settings.URLName = "";//use url in new client code
                                                DatabaseHelper.Instance.SaveSettings(Settings.URL_NAME, "");
                                                DatabaseHelper.Instance.SaveSettings(Settings.CLIENT_SERVER_KEY, "");
                                            }
                                            Initialisation.StartInstallation(newKey);
                                        }
                                    }
                                    catch (ContentServerOfflineException ex)
                                    {
                                        Settings.URLName = original_content_url;
                                        GarneLorMods.Utilities.Log("Content Server Unavailable: " + ex.ToString());
                                        // The retry callback repeats StartInstallation with the
                                        // same key. PushAsync is not awaited, so the loop moves on
                                        // to the next parameter while the popup opens.
                                        AwaitingContentDialog waitDialog = new AwaitingContentDialog(() =>
                                        {
                                            Initialisation.StartInstallation(newKey);
                                        }, false);
                                        PopupNavigation.Instance.PushAsync(waitDialog, true);
                                    }
                                    catch (Exception e)
                                    {
                                        //cancel update
                                        Settings.APP_CODE = original_client_code;
                                        DatabaseHelper.Instance.SaveSettings("activation_code", original_client_code);
                                        Settings.URLName = original_content_url;
                                        DatabaseHelper.Instance.SaveSettings(Settings.URL_NAME, original_content_url);
                                        DatabaseHelper.Instance.SaveSettings(Settings.CLIENT_SERVER_KEY, original_client_server);
                                        GarneLorMods.Utilities.Log("Exception configuring installation with client key: " + newKey + " " + e.ToString());
                                        DisplayAlert("Activation Error",
                                            @"Error registering with provided Client Key please re enter and try again",
                                            "OK");
                                    }
                                    break;
                                case "runtests":
                                    ApplicationTest.RunTests();
                                    break;
                                // The loading dialog is closed before the update starts. Only
                                // ContentServerOfflineException is handled, by offering a retry
                                // that repeats the call with the client code current when the
                                // retry runs. Any other exception leaves PreformAtion.
                                case "fastupdate":
                                    CloseLoadingDialog();
                                    try
                                    {
                                        Initialisation.NonContentUpdate(Settings.APP_CODE);
                                    }
                                    catch (ContentServerOfflineException ex)
                                    {
                                        GarneLorMods.Utilities.Log("Content Server Unavailable: " + ex.ToString());
                                        PopupNavigation.Instance.PushAsync(new AwaitingContentDialog(() =>
                                        {
                                            Initialisation.NonContentUpdate(Settings.APP_CODE);
                                        }, false), true);
                                    }
                                    break;
                                // The confirmation alert comes after the send, so it appears only
                                // when SendSettings returns. An AggregateException wrapping
                                // ContentServerOfflineException is logged with no alert; any other
                                // exception leaves PreformAtion.
                                case "senddiagostics":
                                    try
                                    {
                                        SystemDiagnostics.Instance.SendSettings();
                                        DisplayAlert("Sending", @"Diagostics has been sent to GarneLor", "Ok");
                                    }
                                    catch (AggregateException ex) when (ex.InnerException is ContentServerOfflineException)
                                    {
                                        GarneLorMods.Utilities.Log("Content Server Unavailable: " + ex.ToString());
                                    }
                                    break;
                                case "cleanupdate":
                                    CloseLoadingDialog();
                                    UpdateAppData(true);
                                    break;
                                // Must come before the tag entries it should affect; the selected
                                // page stays in effect for the rest of the parameters.
                                case "getpage":
                                    page = ContentApplication.getPage(pram[p = p + 1]);
                                    break;
                                // The selected page is searched first, then this page; a tag found
                                // on neither is ignored.
                                case "tag":
                                    if (page.PageLogic.ContainsKey(pram[p = p + 1]))
                                    {
                                        page.PageLogic[pram[p]].update();
                                    }
                                    else if (PageLogic.ContainsKey(pram[p]))
                                    {
                                        PageLogic[pram[p]].update();
                                    }
                                    break;
                                default:
                                    p++;
                                    break;
                            }
                        }
                    }
                    // Collects the values of radio controls into one saved entry. It needs both
                    // the saveRadio flag and a saveRadio section, and the section's key is
                    // required. getPage names the page that receives the entry (default: this
                    // page). data names the MetaData whose radios are read, looked up on that page
                    // first and then on this one (default: the tapped element).
                    if (onClicks.ContainsKey("saveRadio"))
                    {
                        string list = "";
                        if (actions.ContainsKey("saveRadio"))
                        {
                            Dictionary<string, string> radioSavePrams = ActionRoute.GetSubActions(actions, "saveRadio");

                            Page save_in_page = radioSavePrams.ContainsKey("getPage") ? ContentApplication.getPageL(radioSavePrams["getPage"]) : this;
                            string key = radioSavePrams.ContainsKey("key") ? radioSavePrams["key"] : "";
                            if (key.Trim().Length < 1)
                            {
                                // A missing or whitespace-only key throws, which ends the
                                // dispatch; the message names the tag and the target page.
                                throw new System.InvalidOperationException("No key found in the subaction of setRadio for Tag:" + lData.Tag + " on page:" + save_in_page.Name);
                            }

                            MetaData rdata = lData;
                            if (radioSavePrams.ContainsKey("data"))
                            {
                                rdata = save_in_page.getPageLogic().ContainsKey(radioSavePrams["data"]) ? save_in_page.getPageLogic()[radioSavePrams["data"]] : getPageLogic()[radioSavePrams["data"]];
                            }

                            // Grid radios contribute their GetValues text, concatenated with no
                            // separator added here.
                            if (rdata.IsGrid)
                            {
                                //Grid View
                                foreach (VC_RadioGridLayout r in rdata.RadioGroups)
                                {
                                    list += r.GetValues();
                                }
                            }
                            else
                            {
                                // For list radios, each control with a non-empty value adds one
                                // line ending in "\n\r". With addTitle, the line is title,
                                // separator, value. add sets the separator (default: a single
                                // space) and can write a colon as &colon. Example: add "&colon "
                                // with title Pain and value Mild gives "Pain: Mild\n\r".
                                string add = radioSavePrams.ContainsKey("add") ? radioSavePrams["add"] : " ";
                                add = add.Replace("&colon", ":");
                                bool addTitle = radioSavePrams.ContainsKey("addTitle");
                                bool clear = radioSavePrams.ContainsKey("clear");

                                foreach (VC_RadioStackLayout r in rdata.RadioList)
                                {
                                    if (r.GetValue().Length > 0)
                                    {
                                        if (addTitle)
                                        {
                                            list = list + r.Title + add + r.GetValue() + "\n\r";
                                        }
                                        else
                                        {
                                            list = list + r.GetValue() + "\n\r";
                                        }

                                        // With the clear option, only radios that contributed a
                                        // value are reset: the index is set to -1, then the bound
                                        // SelectedIndexProperty is cleared back to its default.
                                        if (clear)
                                        {
                                            r.SelectedIndex = -1;
                                            r.ClearValue(BindableRadioGroup.SelectedIndexProperty);
                                        }
                                    }
                                }
                            }

                            // The onClick value picks the mode. "append" adds the new text after
                            // the entry already saved under the key; "clear" and any other value
                            // replace the entry.
                            switch (onClicks["saveRadio"].ToLower())
                            {
                                case "append":
                                    String data = save_in_page.SavedData.ContainsKey(key) ? save_in_page.SavedData[key] : "";
                                    String val = data;
                                    save_in_page.setSaveData(key, val + list);
                                    break;
                                case "clear":
                                    save_in_page.setSaveData(key, list);
                                    break;
                                default:
                                    save_in_page.setSaveData(key, list);
                                    break;
                            }
                        }
                    }
                    // "enable" and "disable" are matched case-sensitively, unlike most words here;
                    // any other value does nothing.
                    if (onClicks.ContainsKey("hide"))
                    {
                        switch (onClicks["hide"])
                        {
                            case "enable":
                                SetHiden(true);
                                break;
                            case "disable":
                                SetHiden(false);
                                break;
                            default:
                                break;

                        }
                    }

                    // Every key of the onClick map is tested against the cases, so one tap can run
                    // several handlers. Option keys with no case of their own fall through
                    // silently. A handler that returns, as sendex does after a true result, also
                    // ends the dispatch for the remaining keys.
                    foreach (string x in onClicks.Keys)
                    {
                        switch (x)
                        {
                            case "form":
                                form.FormAction(ActionRoute.GetPrams(onClicks["form"]));
                                break;
                            case "ShowHide":
                                actionShowHide(PageLogic[tag], onClicks);
                                break;
                            case "clearPop":
                                ContentApplication.getPageL(onClicks["clearPop"]).cleanPop();
                                break;
                            // Stores the value after "key" under the fixed saved-data name
                            // saveKey. The target page comes from the setPage option or a getPage
                            // word, which must come before "key". Words are matched
                            // case-sensitively, and an unknown word advances by one only:
                            // [getPage, List, key, 42] saves "42" as saveKey on List.
                            case "saveKey":

                                string[] setKey = ActionRoute.GetPrams(onClicks["saveKey"]);
                                Page page = onClicks.ContainsKey("setPage") ? ContentApplication.getPageL(onClicks["setPage"]) : this;
                                for (int p = 0; p < setKey.Length; p++)
                                {
                                    String first = setKey[p];
                                    switch (first)
                                    {
                                        case "getPage":
                                            page = ContentApplication.getPageL(setKey[p = p + 1]);
                                            break;
                                        case "key":
                                            page.setSaveData("saveKey", setKey[p = p + 1]);
                                            break;
                                    }
                                }
                                break;
                            // Same walk as saveKey, but the value is stored under the name
                            // saveNodeKey, and "page" is accepted as well as "getPage".
                            case "saveNodeKey":
                                string[] setnodeKey = ActionRoute.GetPrams(onClicks["saveNodeKey"]);
                                Page page2 = onClicks.ContainsKey("setPage") ? ContentApplication.getPageL(onClicks["setPage"]) : this;
                                for (int p = 0; p < setnodeKey.Length; p++)
                                {
                                    string first = setnodeKey[p];
                                    switch (first)
                                    {
                                        case "page":
                                        case "getPage":
                                            page2 = ContentApplication.getPageL(setnodeKey[p = p + 1]);
                                            break;
                                        case "key":
                                            page2.setSaveData("saveNodeKey", setnodeKey[p = p + 1]);
                                            break;
                                    }
                                }
                                break;
                            // The first parameter names the entry. The tapped element's current
                            // value, read through getValueForTag, is saved as both the data and
                            // the display text; save clientName stores that value under
                            // clientName.
                            case "save":
                                string[] save = ActionRoute.GetPrams(onClicks["save"]);
                                setSaveData(save[0], getValueForTag(lData.Tag));
                                setSaveDataDisplay(save[0], getValueForTag(lData.Tag));
                                break;

                            // Builds two joined strings from the selected rows of the list view
                            // named by getList. saveDataDisplay can set "data", the separator
                            // between vOID values (default "-"), and the display word, the
                            // separator between str1 texts (default ", "). Both strings go to the
                            // page named by getPage, under the first saveAllChecks parameter, and
                            // only when saveDataDisplay is present.
                            case "saveAllChecks":
                                Page pageResult = onClicks.ContainsKey("getPage") ? ContentApplication.getPageL(onClicks["getPage"]) : this;
                                if (onClicks.ContainsKey("separator"))
                                {
                                    var val = ActionRoute.GetPrams(onClicks["separator"])[0];
                                }
                                String key = ActionRoute.GetPrams(onClicks["saveAllChecks"])[0];
                                string val1 = "";
                                string valDisplay = "";
                                string str2 = "";
                                string data = "-";
                                string dataDelim = "";
                                string str2Delim = "";
                                string display = ", ";
                                bool hasDispaly = false;
                                if (onClicks.ContainsKey("saveDataDisplay"))
                                {
                                    hasDispaly = true;
                                    var prams = ActionRoute.GetPrams(onClicks["saveDataDisplay"]);
                                    for (int p = 0; p < prams.Length; p++)
                                    {
                                        if (prams[p] == "data")
                                        {
                                            data = prams[p = p + 1];
                                        }
                                        // The display keyword is whatever the DISPLAY constant
                                        // holds, not a literal.
                                        if (prams[p] == DISPLAY)
                                        {
                                            display = prams[p = p + 1];
                                        }
                                    }
                                }
                                if (onClicks.ContainsKey("getList"))
                                {
                                    // The direct cast requires getList to name a
                                    // VC_ListView<ListViewData> whose ItemsSource holds
                                    // GroupedListViewDataModel groups; any other view or item type
                                    // throws InvalidCastException.
                                    VC_ListView<ListViewData> lv = (VC_ListView<ListViewData>)getView(onClicks["getList"]);
                                    lv.BeginRefresh();
                                    foreach (GroupedListViewDataModel g in lv.ItemsSource)
                                    {
                                        List<WrappedSelection<ListViewData>> listval = new List<WrappedSelection<ListViewData>>();

                                        foreach (WrappedSelection<ListViewData> v in g)
                                        {
                                            listval.Add(v);
                                            if (hasDispaly && v.IsSelected)
                                            {
                                                // Each separator variable stays empty until the
                                                // first selected row, so no separator leads the
                                                // text. Example: selected rows with vOID 4 and 9 and
                                                // str1 A and B give "4-9" and "A, B" with the
                                                // default separators.
                                                valDisplay = valDisplay + dataDelim + v.Item.vOID;
                                                dataDelim = data;
                                                str2 = str2 + str2Delim + v.Item.str1;
                                                str2Delim = display;
                                            }
                                        }
                                        // Every row of the group, selected or not, is passed to
                                        // the element's setListView, once per group.
                                        lData.setListView(listval);
                                    }
                                    lv.EndRefresh();
                                }
                                if (val1.Length > 1)
                                {
                                    val1 = val1.Substring(0, val1.Length - 1);
                                }
                                setSaveData(key, val1);
                                if (hasDispaly)
                                {
                                    pageResult.setSaveData(key, valDisplay);
                                    pageResult.setSaveDataDisplay(key, str2);
                                }
                                break;
                            case "deleteFile":
                                DeleteFile(ActionRoute.GetPrams(onClicks["deleteFile"]));
                                break;
                            case "setFocus":
                                setFocus(ActionRoute.GetPrams(onClicks["setFocus"]));
                                break;
                            case "clearPageData":
                                ClearPageData(ActionRoute.GetPrams(onClicks["clearPageData"]));
                                break;
                            case "clear":
                                ClearViews(ActionRoute.GetPrams(onClicks["clear"]));
                                break;
                            case "setCleanPage":
                                ContentApplication.SetCleanPageAsync(onClicks[x]);
                                ContentApplication.RefreshPage(true);
                                break;
                            // Only values that follow a "page" word (any letter case) are cleaned;
                            // other words advance by one. [page, A, page, B] cleans A and then B.
                            case "cleanPages":
                                string[] clean = ActionRoute.GetPrams(onClicks[x]);
                                for (int p = 0; p < clean.Length; p++)
                                {
                                    if (clean[p].ToLower().Equals("page")) { ContentApplication.CleanPage(clean[p = p + 1]); }
                                }
                                break;
                            case "hideView":
                                ShowHideView(ActionRoute.GetPrams(onClicks[x]), false);
                                break;
                            case "showView":
                                ShowHideView(ActionRoute.GetPrams(onClicks[x]), true);
                                break;
                            // Order matters: saveData (read from this page) or getSaveData (read
                            // from the selected page) must set pickValue before "key" or "tag"
                            // applies it to a picker, or before "saveKey" stores it. Example:
                            // [getPage, Form, getSaveData, gender, tag, genderPicker] selects
                            // Form, reads Form's saved gender and sets Form's genderPicker to it.
                            // Words are case-sensitive, and pickValue starts empty.
                            case "setPicker":
                                String[] setPicker = ActionRoute.GetPrams(onClicks["setPicker"]);
                                String pickValue = "";
                                Page usePage = this;
                                for (int p = 0; p < setPicker.Length; p++)
                                {
                                    string first = setPicker[p];
                                    switch (first)
                                    {
                                        case "key":
                                        case "tag":
                                            if (usePage.PageLogic.ContainsKey(setPicker[p = p + 1]))
                                            {
                                                MetaData l = usePage.PageLogic[setPicker[p]];
                                                // setDropDownWithOption is called first with false;
                                                // only when that returns false is it called again
                                                // with true.
                                                if(!l.setDropDownWithOption(pickValue, false))//try again and use valid options
                                                    l.setDropDownWithOption(pickValue, true);
                                            }
                                            break;
                                        case "page":
                                        case "getPage":
                                            usePage = ContentApplication.getPageL(setPicker[p = p + 1]);
                                            break;
                                        case "saveKey":
                                            // Writes through the SavedData indexer, which adds the
                                            // entry or replaces an existing one.
                                            string key_Result = setPicker[p = p + 1];
                                            usePage.SavedData[key_Result] = pickValue;
                                            break;
                                        case "saveData":
                                            if (SavedData.ContainsKey(setPicker[p = p + 1]))
                                            {
                                                pickValue = SavedData[setPicker[p]];
                                            }
                                            break;
                                        case "getSaveData":
                                            if (usePage.SavedData.ContainsKey(setPicker[p = p + 1]))
                                            {
                                                pickValue = usePage.SavedData[setPicker[p]];
                                            }
                                            break;
                                        default:
                                            break;

                                    }
                                }
                                break;
                            // Sets the named page, rebinds the application's current page to the
                            // same name, then refreshes with true.
                            case "rebindPage":
                                ContentApplication.setPage(onClicks[x]);
                                GarnelorXamarinApplication.Instance.getCurrentPage().RebindPage(onClicks[x]);
                                GarnelorXamarinApplication.Instance.RefreshPage(true);
                                break;
                            // setPage and quickSetPage both pass the page name and the full action
                            // map to ActionSetPage, differing only in the last argument, true or
                            // false.
                            case "setPage":
                                ActionSetPage(onClicks[x], actions, true);
                                break;
                            case "quickSetPage":
                                ActionSetPage(onClicks[x], actions, false);
                                break;
                            // clearDB calls clearAllDatabase before SetupApplications;
                            // loadHomePage calls SetupApplications alone; other values do nothing.
                            case "action":
                                switch (onClicks["action"])
                                {
                                    case "clearDB":
                                        db.clearAllDatabase();
                                        GarnelorXamarinApplication.Instance.SetupApplications();
                                        break;
                                    case "loadHomePage":
                                        GarnelorXamarinApplication.Instance.SetupApplications();
                                        break;
                                }
                                break;
                            case "sendex":

                                // The record to send defaults to the tapped element's MetaData
                                // when SendTo returns null. result starts true and only net.update
                                // changes it, so a skipped send, an incomplete form or a caught
                                // exception also returns from the whole dispatch below.
                                MetaData send_data = SendTo(onClicks) ?? PageLogic[tag];
                                bool result = true;
                                string first_value = "";
                                try
                                {
                                    Page getPage = this;
                                    Page dataFromPage = this;
                                    if (onClicks.ContainsKey("getPage"))
                                    {
                                        getPage = ContentApplication.getPageL(onClicks["getPage"]);
                                    }
                                    // A send is attempted only when the getPage page has external
                                    // data or either page has saved data; otherwise nothing is
                                    // sent.
                                    if (getPage.hasExtranal() || getPage.SavedData.Count > 0 || SavedData.Count > 0)
                                    {
                                        Dictionary<string, string> exDatanew = getPage.getExtranalNode();

                                        Dictionary<string, string> exDatanew2 = new Dictionary<string, string>();
                                        // pram[0] is not read. pram[1] is the operation name
                                        // passed to ManagerCheck and net.update, and the rest come
                                        // in pairs of field name and source. Example: [x,
                                        // saveVisit, clientId, id, when, time] sends clientId with
                                        // the value found for id, and "when" with the current time
                                        // unless an earlier source holds a value named time.
                                        string[] pram = ActionRoute.GetPrams(onClicks["sendex"]);

                                        first_value = pram[1];
                                        // Sources are tried in this order: the getPage page's
                                        // external nodes, the current source page's external
                                        // nodes, exData, this page's saved data, the getPage
                                        // page's saved data, then the special words below, and
                                        // last the source page's getValueForTag. Dictionary.Add
                                        // throws on a repeated field name; the catch logs it and
                                        // nothing is sent.
                                        for (int p = 2; p < pram.Length; p++) {
                                            string varKey = pram[p];
                                            string valKey = pram[p + 1];
                                            // A getPage or page word in a name position switches
                                            // the page read by later pairs. It does not change
                                            // getPage, which still serves the first and fifth
                                            // lookups.
                                            if (GarnelorXamarinApplication.strEq(varKey, "getPage", true) || GarnelorXamarinApplication.strEq(varKey, "page", true))
                                            {
                                                p ++;
                                                Page newPage = ContentApplication.getPageL(valKey);
                                                if (newPage != null)
                                                {
                                                    dataFromPage = newPage;
                                                }
                                            }
                                            else if (exDatanew.ContainsKey(valKey))
                                            {
                                                exDatanew2.Add(pram[p], exDatanew[pram[p = p + 1]]);
                                            }
                                            else if (dataFromPage.getExtranalNode().ContainsKey(valKey))
                                            {
                                                exDatanew2.Add(pram[p], dataFromPage.getExtranalNode()[pram[p = p + 1]]);
                                            }
                                            else if (valKey != null && exData.ContainsKey(valKey))
                                            {
                                                exDatanew2.Add(pram[p], exData[pram[p = p + 1]]);
                                            }
                                            else if (valKey != null && SavedData.ContainsKey(valKey))
                                            {
                                                exDatanew2.Add(pram[p], SavedData[pram[p = p + 1]]);
                                            }
                                            else if (valKey != null && getPage.SavedData.ContainsKey(valKey))
                                            {
                                                exDatanew2.Add(pram[p], getPage.SavedData[pram[p = p + 1]]);
                                            }
                                            else if (GarnelorXamarinApplication.strEq(valKey, "form", true))
                                            {
                                                exDatanew2.Add(pram[p], dataFromPage.form.getFormQuestionXML());
                                                p = p + 1;
                                            }
                                            else if (GarnelorXamarinApplication.strEq(valKey, "formScore", true) )
                                            {
                                                if(dataFromPage != null && dataFromPage.form != null)
                                                    exDatanew2.Add(pram[p], "" + dataFromPage.form.GetTotleFormScore());
                                                p = p + 1;
                                            }
                                            else if (GarnelorXamarinApplication.strEq("time", pram[p+1], true))
                                            {
                                                // "HH" gives a 24-hour clock. In the date format
                                                // below, "/" is the culture's date separator, so the
                                                // text can differ between devices; the send case
                                                // uses the same formats.
                                                exDatanew2.Add(pram[p], DateTime.Now.ToString("HH:mm:ss"));
                                                p = p + 1;
                                            }
                                            else if (GarnelorXamarinApplication.strEq("date", pram[p+1], true))
                                            {
                                                exDatanew2.Add(pram[p], DateTime.Now.ToString("dd/MM/yyyy"));
                                                p = p + 1;
                                            }
                                            else if (GarnelorXamarinApplication.strEq(valKey, "saveXML", true))
                                            {
                                                // With a saveXML onClick entry, the field gets the
                                                // XML built from those parameters; without one,
                                                // saveXML is read as a tag name through
                                                // getValueForTag.
                                                if(onClicks.ContainsKey("saveXML"))
                                                {
                                                    exDatanew2.Add(pram[p], getSaveXML(tag, ActionRoute.GetPrams(onClicks["saveXML"])));
                                                    p++;
                                                }
                                                else
                                                {
                                                    exDatanew2.Add(pram[p], getValueForTag(pram[p = p + 1]));
                                                }
                                            }
                                            else if(string.Compare(pram[p + 1], "assessmentCode", true) == 0)
                                            {
                                                exDatanew2.Add(pram[p], AssessmentManager.LastCode);
                                                p = p + 1;
                                            }
                                            else if(string.Compare(pram[p + 1], "assessmentVoid", true) == 0)
                                            {
                                                exDatanew2.Add(pram[p], AssessmentManager.LastVoid);
                                                p = p + 1;
                                            }
                                            else if (string.Compare(pram[p + 1], "&photo", true) == 0)
                                            {
                                                // A missing photo is sent as an empty string, so the
                                                // field is always present.
                                                if (!string.IsNullOrEmpty(PhotoManager.LastPhotoStr64))
                                                {
                                                    exDatanew2.Add(pram[p], PhotoManager.LastPhotoStr64);
                                                }
                                                else
                                                {
                                                    exDatanew2.Add(pram[p], "");
                                                }
                                                p = p + 1;
                                            }
                                            else
                                            {
                                                exDatanew2.Add(pram[p], dataFromPage.getValueForTag(pram[p = p + 1]));
                                            }
                                        }
                                        bool isComplete = true;

                                        // "form" runs the mandatory-field check on the named page,
                                        // or on this page when the lookup gives null. "clear"
                                        // takes name and value pairs and blanks a collected field
                                        // whose value matches. The map returned by RemoveIf then
                                        // replaces the collected one.
                                        if (actions.ContainsKey("sendconfig"))
                                        {
                                            Dictionary<string, string> subActions = ActionRoute.GetSubActions(actions, "sendconfig");
                                            if (subActions.ContainsKey("form"))
                                            {
                                                isComplete = Actions.IsMandatoryFieldsCompleted(ContentApplication.getPageL(subActions["form"]) ?? this);
                                            }
                                            if (subActions.ContainsKey("clear"))
                                            {
                                                string[] st = ActionRoute.GetPrams(subActions["clear"]);
                                                for (int i = 0; i < st.Length; i++)
                                                {
                                                    // Example: clear [status, none] turns a collected
                                                    // status of "none" into an empty string. A name that
                                                    // was not collected advances i by one only, so its
                                                    // value is then read as a name.
                                                    if (exDatanew2.ContainsKey(st[i]))
                                                    {
                                                        string f = st[i];
                                                        string s = st[i = i + 1];
                                                        if (GarnelorXamarinApplication.strEq(exDatanew2[f], s, true))
                                                        {
                                                            exDatanew2[f] = "";
                                                        }
                                                    }
                                                }
                                            }
                                            exDatanew2 = RemoveIf(subActions, exDatanew2);
                                        }

                                        if (actions.ContainsKey("xmlBuilder"))
                                        {
                                            exDatanew2 = XmlBuilderFactory.CombinPrams(PageLogic[tag], exDatanew2);
                                        }
                                        // Only a first parameter exactly equal to "true", in that
                                        // letter case, sets the flag; the send case reads it the
                                        // same way.
                                        bool displayTrigger = false;
                                        if (onClicks.ContainsKey("displayTrigger"))
                                        {
                                            var pram2 = ActionRoute.GetPrams(onClicks["displayTrigger"]);
                                            if (pram2.Length > 0)
                                            {
                                                if (pram2[0] == "true")
                                                {
                                                    displayTrigger = true;
                                                }
                                            }
                                        }
                                        // ManagerCheck sees the final field map before net.update
                                        // sends it. A false result lets the loop go on to the
                                        // remaining onClick keys.
                                        if (isComplete)
                                        {
                                            ManagerRoute.ManagerCheck(actions, first_value, exDatanew2);
                                            result = net.update(first_value, exDatanew2, PageLogic[tag], send_data, displayTrigger);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    GarneLorMods.Utilities.Log(e.ToString());
                                }
                                if (result)
                                {
                                    return;
                                }
                                break;

                            // Field pairs start at pram[2] as in sendex, but sources are checked
                            // in this order: this page's saved data, then the time, date and
                            // device words, a literal listed in sendValue, the version words, and
                            // last the edit view named via getEditValue. Example: with sendValue
                            // "*mode*", the pair [mode, quick] sends the literal "quick", unless
                            // "quick" is a saved key.
                            case "send":
                                string giveSend = "";
                                if (actions.ContainsKey("sendconfig"))
                                {
                                    Dictionary<string, string> subActions = ActionRoute.GetSubActions(actions, "sendconfig");
                                    if (subActions.ContainsKey("sendblank"))
                                    {
                                        string[] prams = ActionRoute.GetPrams(subActions["sendblank"]);
                                        for (int p = 0; p < prams.Length; p++)
                                        {
                                            String edittext = getEditValue(prams[p]);
                                            if (GarnelorXamarinApplication.strEq(prams[p + 1], "false", true) && string.IsNullOrEmpty(edittext))
                                                break;//value supplied is blank, allow value to be blank

                                            p++;
                                        }
                                    }
                                    if (subActions.ContainsKey("sendValue"))
                                    {
                                        giveSend = subActions["sendValue"];
                                    }
                                }
                                try
                                {
                                    Dictionary<string, string> exDatanew = new Dictionary<string, string>();
                                    string[] pram = ActionRoute.GetPrams(onClicks["send"]);
                                    first_value = pram[1];
                                    Dictionary<string, string> infoData = GarnelorXamarinApplication.GetDeviceInformation();
                                    for (int p = 2; p < pram.Length; p++)
                                    {
                                        if (SavedData.ContainsKey(pram[p + 1]))
                                        {
                                            exDatanew.Add(pram[p], SavedData[pram[p = p + 1]]);
                                        }
                                        else if (GarnelorXamarinApplication.strEq("time", pram[p+1],true))
                                        {
                                            exDatanew.Add(pram[p], DateTime.Now.ToString("HH:mm:ss"));
                                            p = p + 1;
                                        }
                                        else if (GarnelorXamarinApplication.strEq("date", pram[p+1], true))
                                        {
                                            exDatanew.Add(pram[p], DateTime.Now.ToString("dd/MM/yyyy"));
                                            p = p + 1;
                                        }
                                        else if (GarnelorXamarinApplication.strEq("psDeviceID", pram[p+1], true))
                                        {
                                            exDatanew.Add(pram[p], Settings.DeviceID);
                                            p = p + 1;
                                        }
                                        else if (GarnelorXamarinApplication.strEq("psDeviceType", pram[p+1], true))
                                        {
                                            // Reads the model and DeviceType entries of
                                            // GetDeviceInformation; a missing entry throws
                                            // KeyNotFoundException, which the outer catch logs.
                                            exDatanew.Add(pram[p], infoData["model"]);
                                            p = p + 1;
                                        }
                                        else if (GarnelorXamarinApplication.strEq("psDeviceName", pram[p + 1], true))
                                        {
                                            exDatanew.Add(pram[p], Settings.DeviceName + " (" + infoData["DeviceType"] + ")");
                                            p = p + 1;
                                        }
                                        else if (giveSend != "" && giveSend.Contains("*" + pram[p] + "*"))
                                        {
                                           exDatanew.Add(pram[p], pram[p = p + 1]);
                                        }
                                        else if (GarnelorXamarinApplication.strEq("appVersion", pram[p+1], true))
                                        {
                                            exDatanew.Add(pram[p], ClientDatabaseHelper.Instance.GetClientApplicationVersion(Settings.AppID.ToString(), Settings.URLName));
                                            p = p + 1;
                                        }
                                        else if (GarnelorXamarinApplication.strEq("framework", pram[p+1], true))
                                        {
                                            exDatanew.Add(pram[p], Settings.FRAMEWORK_VERSION);
                                            p = p + 1;
                                        }
                                        else if (GarnelorXamarinApplication.strEq("deviceName", pram[p+1], true))
                                        {
                                            exDatanew.Add(pram[p], Settings.DeviceName);
                                            p = p + 1;
                                        }
                                        else
                                        {
                                            exDatanew.Add(pram[p], getEditValue(pram[p = p + 1]));
                                        }
                                    }
                                    bool sendResult = false;
                                    if (PageLogic.ContainsKey(tag))
                                    {
                                        bool displayTrigger = false;
                                        if (onClicks.ContainsKey("displayTrigger"))
                                        {
                                            var pram2 = ActionRoute.GetPrams(onClicks["displayTrigger"]);
                                            if (pram2.Length > 0)
                                            {
                                                if (pram2[0] == "true")
                                                {
                                                    displayTrigger = true;
                                                }
                                            }
                                        }
                                        sendResult = net.update(first_value, exDatanew, PageLogic[tag], displayTrigger);
                                        if (!sendResult && onClicks.ContainsKey("successValidation"))
                                        {
                                            var suc = ActionRoute.GetPrams(onClicks["successValidation"])[0];
                                            ContentApplication.SetCleanPageAsync(suc);
                                            ContentApplication.RefreshPage(true);
                                        }
                                        else if (sendResult && onClicks.ContainsKey("failValidation"))
                                        {
                                            var fail = ActionRoute.GetPrams(onClicks["failValidation"])[0];
                                            ContentApplication.SetCleanPageAsync(fail);
                                            ContentApplication.RefreshPage(true);
                                        }
                                    }
                                    // Runs whatever the send returned, and even when the tag is
                                    // not in PageLogic. A signOff operation clears the session
                                    // string and login flag, the cached data, the stored
                                    // correspondence.pdf and the icon groups, then starts the
                                    // update check.
                                    if (GarnelorXamarinApplication.strEq(first_value, "signOff", true))
                                    {
                                        Settings.SESSION = "";
                                        Soap.HasLoggedIn = false;

                                        CachedServerData.Instance.ClearCacheData();//clear home page summery data;
                                        if (File.Exists(Actions.GetFileFolderPath("correspondence.pdf")))//remove old file;
                                        {
                                            File.Delete(Actions.GetFileFolderPath("correspondence.pdf"));
                                        }
                                        IconGroup.Clear();
                                        RemoteUpdateManager.Instance.CheckForIfUpdateIsNeeded();
                                    }
                                }
                                catch (Exception e)
                                {
                                    GarneLorMods.Utilities.Log("Exception no Actions.SEND: " + e.ToString());
                                }
                                break;

                            // The Download button is dimmed and disabled while the key is
                            // processed, and is re-enabled only when something fails; on success
                            // it stays disabled. The key is the trimmed text of the edit view
                            // named by the first parameter. Any exception from preparation, the
                            // loading page or the device info call shows the key error.
                            case "LoadCode":
                                // A view named Download of another type throws
                                // InvalidCastException here, outside the try.
                                VC_Button btn = (VC_Button)getView("Download");
                                if (btn != null)
                                {
                                    btn.Opacity = 0.5;
                                    btn.IsEnabled = false;
                                }
                                string[] parames = ActionRoute.GetPrams(onClicks["LoadCode"]);
                                var ky = getEditValue(parames[0]).Trim();
                                try
                                {
                                    Initialisation.PrepareInstallation(ky);
                                    ContentApplication.SetLoadingPage(true);
                                    VcareCore.SendDeviceInfo(ContentServerApiUrls.DeviceInfoUrl, GarnelorXamarinApplication.GetDeviceInformation());
                                }
                                catch (Exception e)
                                {
                                    if (btn != null)
                                    {
                                        btn.Opacity = 1;
                                        btn.IsEnabled = true;
                                    }
                                    DisplayAlert("Key Error:", "Failed to find Client Key '" + ky + "' please re-enter and try again", "Ok");
                                }
                                break;
                            case "update":

                                // These parameters were already walked by the update block above.
                                // This pass reads only tag words, in any letter case, and calls
                                // update on this page's matching entries.
                                string[] p2 = ActionRoute.GetPrams(onClicks["update"]);
                                for (int p = 0; p < p2.Length; p++)
                                {
                                    if(GarnelorXamarinApplication.strEq(p2[p].ToLower(), "tag", true))
                                    {
                                        if (PageLogic.ContainsKey(p2[p = p + 1]))
                                        {
                                            PageLogic[p2[p]].update();
                                        }
                                    }
                                }
                                break;
                            case "openuri":
                                OpenURL(ActionRoute.GetPrams(onClicks["openuri"]));
                                break;
                            case "method":
                                // ShowLoading is matched by the CloseLoadingDialog call at the end
                                // of the method. "getex page X" makes X the page whose list
                                // selection moves; previousExNode and nextExNode step it back or
                                // forward, passing this page's Name.
                                ShowLoading();
                                var prams1 = ActionRoute.GetPrams(onClicks["method"]);
                                string usePageName = Name;
                                if (onClicks.ContainsKey("getex"))
                                {
                                    var getexPrams = ActionRoute.GetPrams(onClicks["getex"]);
                                    if (GarnelorXamarinApplication.strEq(getexPrams[0], "page", true))
                                    {
                                        usePageName = getexPrams[1];
                                    }
                                    if (getexPrams.Length > 2)
                                    {
                                        if (GarnelorXamarinApplication.strEq(getexPrams[2], "isGroup", true))
                                        {
                                            var val = (getexPrams[3] == "true");
                                        }
                                    }
                                }
                                Page p1 = ContentApplication.getPageL(usePageName);
                                for (int p = 0; p < prams1.Length; p++)
                                {
                                    if (GarnelorXamarinApplication.strEq("page", prams1[p], true))
                                    {
                                        switch (prams1[p = p + 1])
                                        {
                                            case "previousExNode":
                                                p1.UpdateListViewSelectTo(MoveTo.Previous, Name);
                                                break;
                                            case "nextExNode":
                                                p1.UpdateListViewSelectTo(MoveTo.Next, Name);
                                                break;
                                        }
                                    }
                                }
                                break;
                            case "submiteIncompletform":
                                // Submits without checking the form and with no extra fields.
                                submitForm(ActionRoute.GetPrams(onClicks["submiteIncompletform"]), actions, onClicks, tag, new Dictionary<string, string>());
                                break;
                            case "submiteform":
                                // A valid form is submitted with time and date fields added, in
                                // the same formats as the send cases. Otherwise each missing
                                // answer is listed as "* name" on its own line and nothing is
                                // submitted.
                                if (form.IsFormValid)
                                {
                                    Dictionary<string, string> exraData = new Dictionary<string, string>();
                                    exraData.Add("time", DateTime.Now.ToString("HH:mm:ss"));
                                    exraData.Add("date", DateTime.Now.ToString("dd/MM/yyyy"));
                                    submitForm(ActionRoute.GetPrams(onClicks["submiteform"]), actions, onClicks, tag, exraData);
                                }
                                else
                                {
                                    string msg = "";
                                    foreach (string s in form.getMissingAwnsserslist())
                                    {
                                        msg = msg + "* " + s + "\n\r";
                                    }
                                    DisplayAlert("The following mandatory fields need to be completed", msg, "OK");
                                }
                                break;
                            case "saveform":
                                // Reads the "saveform" parameters.
                                string[] formpram = ActionRoute.GetPrams(onClicks["saveform"]);
                                form.getFormXML();
                                break;
                            case "removeKey":
                                RemoveKey(onClicks);
                                break;
                            case "toggle":
                                lData.Toggle();
                                lData.update();
                                break;
                            case "message":
                                // Starts from a default title, text and button label, which the
                                // title, message and ok words (any letter case) replace. An
                                // unknown word is logged, and only that word is skipped. [title,
                                // Done, message, Saved] shows Done and Saved with an OK button.
                                string msgTitle = "Server Message:";
                                string okBtn = "OK";
                                string msgString = "task complete";
                                string[] op = ActionRoute.GetPrams(onClicks["message"]);
                                for (int p = 0; p < op.Length; p++)
                                {
                                    switch (op[p].ToLower())
                                    {
                                        case "title":
                                            msgTitle = op[p = p + 1];
                                            break;
                                        case "message":
                                            msgString = op[p = p + 1];
                                            break;
                                        case "ok":
                                            okBtn = op[p = p + 1];
                                            break;
                                        default:
                                            GarneLorMods.Utilities.Log("No case for Parameter: " + op[p] + " on Page: " + Name + " Tag: " + tag);
                                            break;
                                    }
                                }
                                DisplayAlert(msgTitle, msgString, okBtn);
                                break;
                            case "clearKey":
                                // A single parameter clears that entry on this page. With more,
                                // words are read in order: page or getpage selects the page; key
                                // or tag clears that name's data and display text on it; update
                                // calls update on the selected page's entry or logs its absence.
                                // [page, Home, key, note, update, notes] clears Home's note, then
                                // updates Home's notes.
                                String key_save = "";
                                string[] op2 = ActionRoute.GetPrams(onClicks["clearKey"]);
                                Page pageselect = this;
                                if (op2.Length > 1)
                                {
                                    for (int p = 0; p < op2.Length; p++)
                                    {
                                        // The word is lower-cased first, so the cases are
                                        // written in lower case.
                                        switch (op2[p].ToLower())
                                        {
                                            case "key":
                                            case "tag":
                                                key_save = op2[p = p + 1];
                                                pageselect.setSaveData(key_save, "");
                                                pageselect.setSaveDataDisplay(key_save, "");
                                                break;
                                            case "getpage":
                                            case "page":
                                                pageselect = ContentApplication.getPageL(op2[p = p + 1]);
                                                break;
                                            case "update":
                                                string val = op2[p = p + 1];
                                                if (pageselect.getPageLogic().ContainsKey(val))
                                                {
                                                    pageselect.getPageLogic()[val].update();
                                                }
                                                else
                                                {
                                                    GarneLorMods.Utilities.Log("No logic found with the Name: " + val + " Page: " + pageselect.Name + " Tag: " + lData.Tag);
                                                }
                                                break;
                                        }
                                    }
                                }
                                else
                                {
                                    key_save = op2[0];
                                    setSaveData(key_save, "");
                                    setSaveDataDisplay(key_save, "");
                                }
                                break;
                            case "updateView":
                                // With one parameter, or with no page word, this page's view is
                                // updated. "page" and "getPage" (case-sensitive) choose another
                                // page, and the last one given wins; every other word advances by
                                // one.
                                Page pagePram = this;
                                String[] opView = ActionRoute.GetPrams(onClicks["updateView"]);
                                if (opView.Length > 1)
                                {
                                    for (int p = 0; p < opView.Length; p++)
                                    {
                                        switch (opView[p])
                                        {
                                            case "getPage":
                                            case "page":
                                                pagePram = ContentApplication.getPageL(opView[p = p + 1]);
                                                break;
                                        }
                                    }
                                }
                                pagePram.UpdateView(lData);
                                break;
                        }
                    }
                    // Runs after the whole loop, so ClearViews gets these parameters once more
                    // after every other onClick handler has run.
                    if (onClicks.ContainsKey("clear"))
                    {
                        ClearViews(ActionRoute.GetPrams(onClicks["clear"]));
                    }
                }
                // Runs for any known tag that reaches this point, with or without an onClick
                // section: the page named by getPage, or this page, updates its view from lData.
                if (actions.ContainsKey("updateView"))
                {
                    Dictionary<string, string> s = ActionRoute.GetSubActions(actions, "updateView");
                    if (s.ContainsKey("getPage"))
                    {
                        ContentApplication.getPageL(s["getPage"]).UpdateView(lData);
                    }
                    else
                    {
                        UpdateView(lData);
                    }
                }
                // Removes the cReset keys recorded in reset, under the same condition that set
                // them, so the flags last only for this dispatch; an early return above skips this
                // step.
                if (actions.ContainsKey("noReset"))
                {
                    foreach (KeyValuePair<string, MetaData> val in reset)
                    {
                        val.Value.cReset.Remove(val.Key);
                    }
                }
            }
            else if (LoadMeta(tag))
            {
                // A tag not yet in PageLogic is loaded with LoadMeta. Only when that returns true
                // is the tag passed to action; otherwise the tap only closes the loading dialog.
                action(tag);
            }

            // Reached by every path that does not return early, including the method case after
            // its ShowLoading.
            CloseLoadingDialog();
        }
    }
}
