/*
 * Bridges the page's control views and their metadata: viewlist maps each tag to its on-screen
 * control and PageLogic maps the same tag to a MetaData entry, and most members act only when both
 * dictionaries hold the tag. Updates go from metadata into controls: pickers are refilled, list
 * views rebound, web views fed HTML with the entry's DisplayString added, and documents decoded
 * from base64 to a file before a native opener is called. Reads go the other way: the getValue
 * methods turn each control's state into a string, preferring values kept in SavedData for labels.
 * getPage runs onLoad actions once per instance, SaveKeyData persists a saved key, and
 * OnSelectionAsync may show a loading popup before list selection is handled.
 */
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.IO;
using LandeTec.Application;
using LandeTec.Application.ActionLogic;
using LandeTec.Database;
using LandeTec.Interfaces;
using LandeTec.nodes;
using LandeTec.Ui.Controls;
using LandeTec.Ui.Pages;
using LandeTec.Utilities;
using LandeTec.GarneLorMods;
using Xamarin.Forms;

namespace LandeTec.Ui.Dynamic
{
    public partial class Page : ContentPage, ISwipeCallBack
    {

        /// <summary>
        /// Pushes a text value into a label or a picker. Other control types, or a tag missing from
        /// viewlist or PageLogic, are ignored.
        /// </summary>
        public void updateViewValue(String tag, String value)
        {
            if (viewlist.ContainsKey(tag) && PageLogic.ContainsKey(tag))
            {
                // Lower-casing the type lets the comparisons below match however the type was
                // written in the metadata.
                string controlType = PageLogic[tag].Type.ToLower();

                if (controlType.Equals("label"))
                {
                    Label label = (Label)viewlist[tag];
                    label.Text = value;
                }
                else if (controlType.Equals(PICKER))
                {

                    VC_Picker pr = (VC_Picker)viewlist[tag];
                    // The loop does not break, so when several items match, the last one is
                    // selected. When none match, the selection stays as it was.
                    for (int i = 0; i < pr.Items.Count; i++)
                    {
                        if (GarnelorXamarinApplication.strEq(pr.Items[i], value))
                        {
                            // Handlers stay attached here, so each change of SelectedIndex raises
                            // SelectedIndexChanged.
                            pr.SelectedIndex = i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This will update the view in the Page. This functon will be called when the OnAppearing member is called.
        /// This function will also update data bound to the label and against all other controls in the PageLogic.
        /// </summary>
        public void updateAll()
        {
            // Each entry is updated inside its own try, so one failing entry is logged and shown
            // in an alert while the rest still update.
            foreach (String key in PageLogic.Keys)
            {
                try
                {
                    PageLogic[key].update();
                    if (GarnelorXamarinApplication.strEq(PageLogic[key].Type, "ListView") && !PageLogic[key].IsCache)//When the listview is not set a chache we allow it to find the new items
                    {
                        // A non-cached ListView is rebuilt through RemakeListView after its
                        // metadata update, so it can pick up new items.
                        RemakeListView(key);
                    }
                }
                catch (System.Exception e)
                {
                    GarneLorMods.Utilities.Log("Exception updating Page: " + Name + " PageLogic: " + key + " " + e.ToString());
                    // DisplayAlert is not awaited, so the loop carries on while the alert is
                    // showing.
                    DisplayAlert("675 Update Error:", "View with the Tag:" + key + " failed to update call was made from the page:" + Name, "Ok");
                }
            }
        }

        /// <summary>
        /// Gives the page that ContentApplication records as LastPage.
        /// </summary>
        public Page getLastPage()
        {
            return this.ContentApplication.LastPage;
        }

        /// <summary>
        /// Update the value displayed on the control pass in the tag.
        /// </summary>
        /// <param name="tag"></param>
        public void updateView(string tag)
        {
            // Nothing is updated unless the tag is in both dictionaries. Content.BatchCommit below
            // still runs either way.
            if (PageLogic.ContainsKey(tag) && viewlist.ContainsKey(tag))
            {
                MetaData tag_data = PageLogic[tag];
                string ViewSubType = PageLogic[tag].Type.ToLower();
                switch (ViewSubType)
                {
                    case PICKER:
                        VC_Picker picker = (VC_Picker)viewlist[tag];
                        // The refill does not raise OnPickerClicked (the cleared picker would keep ""
                        // as its value) and shows the choice shown before again.
                        string shown = picker.SelectedItem as string;
                        // Detaching OnPickerClicked before the refill means clearing the items and
                        // restoring the index do not raise it.
                        picker.SelectedIndexChanged -= OnPickerClicked;
                        try
                        {
                            picker.Items.Clear();
                            // Items are added in the order the nodes dictionary enumerates them. A
                            // node without the toDisplay field is skipped, so the picker can hold
                            // fewer items than there are nodes.
                            Dictionary<int, System.Collections.Generic.Dictionary<string, string>> nodes = tag_data.GetNodes();
                            foreach (int xndNodeCtr in nodes.Keys)
                            {
                                System.Collections.Generic.Dictionary<string, string> nodeDict = nodes[xndNodeCtr];
                                if (nodeDict.ContainsKey(tag_data.toDisplay))
                                {
                                    picker.Items.Add(nodeDict[tag_data.toDisplay]);
                                }

                            }

                        }
                        catch (System.Exception ee)
                        {
                            // Exceptions are logged only, so whatever items were added before the
                            // failure stay in the picker.
                            GarneLorMods.Utilities.Log("Exception setting up picker on Page: " + Name + " " + ee.ToString());
                        }
                        // IndexOf returns -1 when the earlier item is gone or nothing was
                        // selected, and index -1 leaves the picker with no selection.
                        picker.SelectedIndex = picker.Items.IndexOf(shown);
                        // The handler is re-attached after the restore even when the refill threw,
                        // because the catch above does not leave the case.
                        picker.SelectedIndexChanged += OnPickerClicked;


                        viewlist[tag] = picker;

                        break;
                    case "checkview":
                        TableView view = (TableView)viewlist[tag];
                        // All sections of the table root are replaced by the single section held
                        // in the metadata's CheckView.
                        view.Root.Clear();
                        view.Root.Add(tag_data.CheckView);
                        break;
                    case LISTVIEW:
                        VC_ListView<ListViewData> listView = (VC_ListView<ListViewData>)viewlist[tag];

                        // The list is rebound only when the metadata has GroupItems, so a null
                        // group set leaves the current rows on screen.
                        if (listView != null && tag_data.GroupItems != null)
                        {
                            // The current source and template are kept so each can be put back if
                            // assigning its replacement throws.
                            var source = listView.ItemsSource;
                            var listviewTemplate = listView.ItemTemplate;

                            try
                            {
                                try
                                {
                                    listView.ItemTemplate = tag_data.DataTemplate;
                                }
                                catch
                                {
                                    listView.ItemTemplate = listviewTemplate;
                                }

                                try
                                {
                                    // When SetItemsSource throws, the scheduled reselect is never
                                    // queued and the earlier source is restored in the catch.
                                    listView.SetItemsSource(tag_data.GroupItems);
                                    // Once bound (on the main thread), the rows kept under the
                                    // page's saveNodeKey are selected again.
                                    Device.BeginInvokeOnMainThread(() => listView.LoadSelectSavedItems(SavedData.ContainsKey("saveNodeKey") ? SavedData["saveNodeKey"] : "default"));
                                }
                                catch
                                {
                                    listView.ItemsSource = source;
                                }
                                // After binding, the template builds content once, the batch is
                                // committed, and the list is taken out of refresh and enabled. A
                                // failure in any of these steps is logged and ends the refresh.
                                listView.ItemTemplate.CreateContent();
                                listView.BatchCommit();
                                listView.IsRefreshing = false;
                                listView.IsEnabled = true;
                            }
                            catch (Exception e)
                            {
                                GarneLorMods.Utilities.Log(e.ToString());
                                listView.EndRefresh();
                            }
                        }
                        break;

                }
            }
            try
            {
                // Runs for every call, even when the tag was unknown. Any exception, for example
                // when Content is null, is ignored.
                Content.BatchCommit();
            }
            catch { }

        }

        /// <summary>
        /// Exposes the page's own PageLogic dictionary, so changes made by a caller are seen by
        /// this page.
        /// </summary>
        public Dictionary<string, MetaData> getPageLogic()
        {
            return this.PageLogic;
        }

        /// <summary>
        /// Returns this page. On the first call only, hasLoaded is set and the onLoad setup below
        /// runs, so later calls return at once.
        /// </summary>
        public Page getPage()
        {
            if (!hasLoaded)
            {
                hasLoaded = true;

                foreach (string tag in PageLogic.Keys)
                {

                    // Only entries whose action list has an onLoad key run onLoad. They run in
                    // PageLogic's key order.
                    if (PageLogic[tag].getActionList().ContainsKey("onLoad"))
                    {

                        PageLogic[tag].onLoad();
                    }
                }

                foreach (View view in viewlist.Values)
                {

                    // An exact GetType comparison is used, so subclasses of VC_Editor or VC_Entry
                    // are not unfocused. All other views are left alone.
                    if (typeof(VC_Editor) == view.GetType())
                    {
                        ((VC_Editor)view).Unfocus();
                    }
                    else if (typeof(VC_Entry) == view.GetType())
                    {
                        ((VC_Entry)view).Unfocus();
                    }
                }


            }
            return this;
        }

        /// <summary>
        /// Puts HTML, with the tag's DisplayString added by AddCssToHTML, into a web view as an
        /// HtmlWebViewSource.
        /// </summary>
        internal void UpdateWebView(string tag, string xml)
        {
            if (viewlist.ContainsKey(tag) && PageLogic.ContainsKey(tag))
            {
                xml = AddCssToHTML(tag, xml);
                HtmlWebViewSource source = new HtmlWebViewSource();
                source.Html = xml;

                // Any view that is not exactly VC_WebView is cast to VC_WebViewScaled. Other
                // control types would throw InvalidCastException, which is not caught here.
                if (viewlist[tag].GetType() == typeof(VC_WebView))
                {
                    VC_WebView web = (VC_WebView)viewlist[tag];
                    web.Source = source;
                    viewlist[tag] = web;
                }
                else
                {
                    VC_WebViewScaled web = (VC_WebViewScaled)viewlist[tag];
                    web.Source = source;
                    viewlist[tag] = web;
                }
            }
        }

        /// <summary>
        /// Marked Obsolete in favour of UpdateDocumentView, which does the same work for more than
        /// one document type.
        /// </summary>
        [Obsolete("as of version 4.1 we have moved to UpdateDocumentView")]
        internal void UpdatePDFView(string tag, string xml)
        {
            // Content of five characters or fewer, or null, is ignored. Convert.FromBase64String
            // throws FormatException on content that is not valid base64.
            if (viewlist.ContainsKey(tag) && PageLogic.ContainsKey(tag) && xml != null && xml.Length > 5)
            {
                string docPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "correspondence.pdf");

                var bytes = Convert.FromBase64String(xml);

                // On iOS the file goes to the Personal special folder. Otherwise it goes to the
                // path from Actions.GetFileFolderPath.
                if (Settings.os == Settings.IOS)
                {
                    File.WriteAllBytes(docPath, bytes);
                }
                else
                {
                    File.WriteAllBytes(Actions.GetFileFolderPath("correspondence.pdf"), bytes);
                }

                ((PDFWebView)viewlist[tag]).PDFString = xml;

                // The current context is cast to Droid.MainActivity after either branch, and
                // OpenPDF then opens the written file.
                var context = Droid.Utilities.Context.CurrentContext;
                ((Droid.MainActivity)context).OpenPDF();
            }

        }

        /// <summary>
        /// Decodes a base64 document, writes it to a file named from docType, hands the base64 to
        /// the PDFWebView and asks MainActivity to open it.
        /// </summary>
        public void UpdateDocumentView(string viewToUpdate, string s64baseBlob, DocType docType = DocType.pdf)
        {
            if (viewlist.ContainsKey(viewToUpdate) && PageLogic.ContainsKey(viewToUpdate) && s64baseBlob != null && s64baseBlob.Length > 5)
            {
                // The name comes from the enum member name, so DocType.pdf gives
                // "correspondence.pdf".
                string fileName = "correspondence." + docType.ToString();
                string docPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), fileName);

                var bytes = Convert.FromBase64String(s64baseBlob);

                if (Settings.os == Settings.IOS)
                {
                    // On iOS the static PDFWebView.docType is set before writing. Being static, it
                    // is shared by every PDFWebView.
                    PDFWebView.docType = docType.ToString();
                    File.WriteAllBytes(docPath, bytes);
                }
                else
                {
                    File.WriteAllBytes(Actions.GetFileFolderPath(fileName), bytes);
                }

                ((PDFWebView)viewlist[viewToUpdate]).PDFString = s64baseBlob;

                var context = Droid.Utilities.Context.CurrentContext;

                // The type given to OpenDocument is "pdf" for DocType.pdf and "msword" for every
                // other DocType.
                string type_ = docType == DocType.pdf ? DocType.pdf.ToString() : "msword";
                ((Droid.MainActivity)context).OpenDocument("correspondence." + docType, type_);

            }
        }

        /// <summary>
        /// Enables or disables a control, but only for tags whose metadata type compares equal to
        /// PICKER with strEq. Other types are ignored.
        /// </summary>
        internal void setEnable(string tag, bool v)
        {
            if (viewlist.ContainsKey(tag) && PageLogic.ContainsKey(tag) && GarnelorXamarinApplication.strEq(PageLogic[tag].Type, PICKER))
            {
                VC_Picker picker = (VC_Picker)viewlist[tag];
                picker.IsEnabled = v;

                viewlist[tag] = picker;
            }
        }

        /// <summary>
        /// Adds the tag's DisplayString to HTML. When the tag is not in both dictionaries, xml
        /// comes back unchanged and not decoded.
        /// </summary>
        public string AddCssToHTML(string tag, string xml)
        {
            if (viewlist.ContainsKey(tag) && PageLogic.ContainsKey(tag))
            {
                var pageData = PageLogic[tag];
                // The input is HTML-decoded first, so encoded markup such as "&lt;head&gt;"
                // becomes "<head>" and is found by the search below.
                xml = System.Net.WebUtility.HtmlDecode(xml);
                // IndexOf(string) is case-sensitive, so "<HEAD>" or "<head lang=…>" does not match
                // "<head>".
                var indexHead = xml.IndexOf("<head>");
                if (indexHead != -1)
                {
                    // The insert goes at the index of "<head>", that is before the tag. With
                    // DisplayString "<style/>", "<html><head></head>" becomes
                    // "<html><style/><head></head>".
                    xml = xml.Insert(indexHead, pageData.DisplayString);
                }
                else
                {
                    var startHtml = "<html>";
                    var indexHtml = xml.IndexOf(startHtml);
                    if (indexHtml != -1)
                    {
                        // With "<html>" but no "<head>", a head holding DisplayString is placed
                        // right after "<html>". For example "<html><body/>" becomes
                        // "<html><head>DS</head><body/>".
                        xml = xml.Insert(indexHtml + startHtml.Length, "<head>" + pageData.DisplayString + "</head>");
                    }
                    else
                    {
                        // With neither tag, "<html><head>DS</head>" is put in front of the whole
                        // text, and no closing html tag is added.
                        xml = xml.Insert(0, startHtml + "<head>" + pageData.DisplayString + "</head>");
                    }
                }
            }

            return xml;
        }


        /// <summary>
        /// Gives the Name of the ContentApplication this page belongs to.
        /// </summary>
        public string GetApplicationName()
        {
            return this.ContentApplication.Name;
        }

        /// <summary>
        /// Call this before getMetaDataForTag, which throws KeyNotFoundException for an unknown
        /// tag.
        /// </summary>
        public bool hasMetaDataForTag(string tag)
        {
            return PageLogic.ContainsKey(tag);
        }

        public MetaData getMetaDataForTag(string tag)
        {
            // Direct indexer access: an unknown tag throws instead of returning null.
            return PageLogic[tag];
        }

        /// <summary>
        /// returns the Value of the control e.g. if the control is a checkbox a True or False string will be sent if it is not set otherwise the empty string is sent.
        /// </summary>
        /// <returns></returns>
        /// <param name="tag">Tag.</param>
        public string getValueFromControl(string tag)
        {
            // The result starts as the tag itself and stays the tag when PageLogic has no entry
            // for it.
            var controlValue = tag;
            if (PageLogic.ContainsKey(tag))
            {
                if (GarnelorXamarinApplication.strEq(PageLogic[tag].Type, PICKER))
                {
                    // For pickers the value is taken from MethodStringValue of ValueToSend. A
                    // result equal to the tag counts as "no value" and becomes empty.
                    controlValue = Actions.MethodStringValue(PageLogic[tag].ValueToSend);
                    //If the value doesn't exist for the picker lets send a empty string
                    controlValue = GarnelorXamarinApplication.strEq(controlValue, tag) ? "" : controlValue;
                }
                else
                {

                    // ValueToSend is the fallback. It is kept when the control is not in viewlist,
                    // when the type matches no case, or when a case throws before assigning.
                    controlValue = PageLogic[tag].ValueToSend;
                    //Check if the page has the control the data is refrencing
                    if (viewlist.ContainsKey(tag))
                    {
                        try
                        {
                            switch (PageLogic[tag].Type.ToLower())
                            {
                                case PICKER:
                                    controlValue = ((VC_Picker)viewlist[tag]).GetKeyValue;

                                    break;
                                case "label":
                                    // The label text is replaced, in order, by the saveXML saveKey
                                    // value and then by an update saveKey or getSaveDispay value.
                                    // Each replacement happens only when SavedData holds the key,
                                    // so the last one found wins.
                                    var textt = (VC_Label)viewlist[tag];
                                    controlValue = textt.Text;

                                    var subActionsList = new Dictionary<string, string>();

                                    if (PageLogic[tag].getActionList().ContainsKey("saveXML"))
                                    {
                                        subActionsList = ActionRoute.GetSubActions(PageLogic[tag].getActionList(), "saveXML");
                                        if (subActionsList.ContainsKey("saveKey") && SavedData.ContainsKey(subActionsList["saveKey"]))
                                        {
                                            controlValue = SavedData[subActionsList["saveKey"]];
                                        }
                                    }

                                    //Format for a Update of the control might be update.(key=business-number)
                                    if (PageLogic[tag].getActionList().ContainsKey("update"))
                                    {
                                        subActionsList = ActionRoute.GetSubActions(PageLogic[tag].getActionList(), "update");

                                        if (subActionsList.ContainsKey("saveKey"))
                                        {
                                            var pram = ActionRoute.GetPrams(subActionsList["saveKey"]);

                                            // If GetPrams yields ["key", "business-number"],
                                            // keyName is "business-number". A first element other
                                            // than "key" is used as the key name itself.
                                            var keyName = GarnelorXamarinApplication.strEq(pram[0], "key") ? pram[1] : pram[0];
                                            controlValue = SavedData.ContainsKey(keyName) ? SavedData[keyName] : controlValue;
                                        }
                                        else if (subActionsList.ContainsKey("getSaveDispay"))
                                        {
                                            var pram = ActionRoute.GetPrams(subActionsList["getSaveDispay"]);
                                            var keyName = GarnelorXamarinApplication.strEq(pram[0], "key") ? pram[1] : pram[0];
                                            controlValue = SavedData.ContainsKey(keyName) ? SavedData[keyName] : controlValue;
                                        }
                                    }

                                    // A label still showing its DefaultText is reported as empty,
                                    // so placeholder text is never sent as a value.
                                    controlValue = GarnelorXamarinApplication.strEq(controlValue, textt.DefaultText) ? "" : controlValue;
                                    break;
                                case "radio":
                                    VC_RadioStackLayout radio = ((VC_RadioStackLayout)viewlist[tag]);
                                    controlValue = radio.GetTitle();
                                    break;
                                case BUTTON:
                                    VC_Button button = (VC_Button)viewlist[tag];
                                    controlValue = button.Text;
                                    break;
                                case "entry":
                                case TEXTBOX:
                                    VC_Entry entry = (VC_Entry)viewlist[tag];
                                    controlValue = entry.Text.RemoveEmoji();
                                    break;
                                case "checkbox"://Show the key value for the checkbox
                                    VC_CheckBox checkBox = (VC_CheckBox)viewlist[tag];
                                    if (checkBox.Checked)
                                        controlValue = checkBox.getValue();
                                    else
                                        controlValue = "" + checkBox.Checked;
                                    break;
                                case "editor":
                                case "edittext":
                                    VC_Editor editor = (VC_Editor)viewlist[tag];
                                    controlValue = editor.Text.RemoveEmoji();
                                    break;
                                case "datepicker":
                                    VC_DatePicker dp = (VC_DatePicker)viewlist[tag];
                                    if (dp.NullableDate == null)
                                        controlValue = "";
                                    else
                                    {
                                        // In the format string "/" is the culture's date
                                        // separator, so the separator may differ by culture. Split
                                        // keeps only the text before the first space.
                                        controlValue = dp.Date.ToString("dd/MM/yyyy").Trim();
                                        controlValue = controlValue.Split(' ')[0];
                                    }
                                    break;
                                case "time":
                                case "timepicker":
                                    VC_TimePicker tp = (VC_TimePicker)viewlist[tag];
                                    // TimeSpan.ToString() gives a form such as "14:05:00".
                                    controlValue = tp.Time.ToString().Trim();
                                    break;
                                case "searchbar":
                                    VC_SearchBar searchBar = (VC_SearchBar)viewlist[tag];
                                    controlValue = searchBar.Text.RemoveEmoji();
                                    break;
                                case LISTVIEW:
                                    var tag_ = PageLogic[tag];
                                    var list = (VC_ListView<ListViewData>)viewlist[tag];
                                    // The refresh state is started before reading selections and
                                    // ended afterwards. If an exception occurs in between, the
                                    // catch logs it but does not end the refresh.
                                    list.BeginRefresh();
                                    var AD = new System.Collections.Generic.Dictionary<String, string>();
                                    // The separator is read from the action list only when that
                                    // list holds a ListViewBind key. Otherwise the default "-" is
                                    // used.
                                    AD = tag_.getActionList().ContainsKey("ListViewBind") ? tag_.getActionList() : new System.Collections.Generic.Dictionary<String, string>();
                                    string seporator = AD.ContainsKey("separator") ? AD["separator"] : "-";
                                    controlValue = "";

                                    if (tag_.GroupItems != null)
                                    {
                                        for (var list_group_counter = 0; list_group_counter < tag_.GroupItems.Length; list_group_counter++)
                                        {
                                            for (var list_child_counter = 0; list_child_counter < tag_.GroupItems[list_group_counter].Count; list_child_counter++)
                                            {
                                                if (tag_.GroupItems[list_group_counter][list_child_counter].IsSelected)
                                                {
                                                    // Selected items are joined by vOID in group order
                                                    // and then in item order, each followed by the
                                                    // separator.
                                                    controlValue += tag_.GroupItems[list_group_counter][list_child_counter].Item.vOID + seporator;
                                                }
                                            }
                                        }

                                        if (controlValue.Length > 0)
                                        {
                                            // Exactly one trailing character is dropped:
                                            // selections 12 and 40 with "-" give "12-40-", then
                                            // "12-40". Nothing is selected gives "".
                                            controlValue = controlValue.Substring(0, controlValue.Length - 1);
                                        }
                                    }
                                    list.EndRefresh();
                                    break;

                            }
                        }
                        catch (System.Exception e)
                        {
                            // The exception is logged and the value built so far is returned.
                            GarneLorMods.Utilities.Log("Exception Page: " + Name + " Tag: " + tag + " " + e.ToString());
                        }
                    }
                }
            }
            return controlValue;
        }

        /// <summary>
        /// returns the Value of the control e.g. if the control is a checkbox a True or False string will be sent if it is not set otherwise the empty string is sent.
        /// </summary>
        /// <returns></returns>
        /// <param name="tag">Tag.</param>
        public string getValueForTag(string tag)
        {
            // Works like getValueFromControl, with an extra webview case. It starts from the tag
            // itself, so an unknown tag is returned unchanged.
            var controlValue = tag;
            if (PageLogic.ContainsKey(tag))
            {
                if (GarnelorXamarinApplication.strEq(PageLogic[tag].Type, PICKER))
                {
                    // Same as above: a result equal to the tag means the picker has no value and
                    // becomes empty.
                    controlValue = Actions.MethodStringValue(PageLogic[tag].ValueToSend);
                    //If the value doesn't exist for the picker lets send a empty string
                    controlValue = GarnelorXamarinApplication.strEq(controlValue, tag) ? "" : controlValue;
                }
                else
                {

                    // ValueToSend stays the answer when the control is missing from viewlist or no
                    // case applies.
                    controlValue = PageLogic[tag].ValueToSend;
                    //Check if the page has the control the data is refrencing
                    if (viewlist.ContainsKey(tag))
                    {
                        try
                        {
                            switch (PageLogic[tag].Type.ToLower())
                            {
                                case PICKER:
                                    controlValue = ((VC_Picker)viewlist[tag]).GetKeyValue;

                                    break;
                                case "label":
                                    // The label text can be replaced by SavedData values named
                                    // through saveXML and then update actions. A value equal to
                                    // DefaultText ends up empty.
                                    var textt = (VC_Label)viewlist[tag];
                                    controlValue = textt.Text;

                                    var subActionsList = new Dictionary<string, string>();

                                    if (PageLogic[tag].getActionList().ContainsKey("saveXML"))
                                    {
                                        subActionsList = ActionRoute.GetSubActions(PageLogic[tag].getActionList(), "saveXML");
                                        if (subActionsList.ContainsKey("saveKey") && SavedData.ContainsKey(subActionsList["saveKey"]))
                                        {
                                            controlValue = SavedData[subActionsList["saveKey"]];
                                        }
                                    }

                                    //Format for a Update of the control might be update.(key=business-number)
                                    if (PageLogic[tag].getActionList().ContainsKey("update"))
                                    {
                                        subActionsList = ActionRoute.GetSubActions(PageLogic[tag].getActionList(), "update");

                                        if (subActionsList.ContainsKey("saveKey"))
                                        {
                                            var pram = ActionRoute.GetPrams(subActionsList["saveKey"]);

                                            // For update.(key=business-number), keyName is
                                            // "business-number" when GetPrams puts "key" first. A
                                            // missing SavedData entry keeps the earlier value.
                                            var keyName = GarnelorXamarinApplication.strEq(pram[0], "key") ? pram[1] : pram[0];
                                            controlValue = SavedData.ContainsKey(keyName) ? SavedData[keyName] : controlValue;
                                        }
                                        else if (subActionsList.ContainsKey("getSaveDispay"))
                                        {
                                            var pram = ActionRoute.GetPrams(subActionsList["getSaveDispay"]);
                                            var keyName = GarnelorXamarinApplication.strEq(pram[0], "key") ? pram[1] : pram[0];
                                            controlValue = SavedData.ContainsKey(keyName) ? SavedData[keyName] : controlValue;
                                        }
                                    }

                                    controlValue = GarnelorXamarinApplication.strEq(controlValue, textt.DefaultText) ? "" : controlValue;
                                    break;
                                case "radio":
                                    VC_RadioStackLayout radio = ((VC_RadioStackLayout)viewlist[tag]);
                                    controlValue = radio.GetTitle();
                                    break;
                                case BUTTON:
                                    VC_Button button = (VC_Button)viewlist[tag];
                                    controlValue = button.Text;
                                    break;
                                case "entry":
                                case TEXTBOX:
                                    VC_Entry entry = (VC_Entry)viewlist[tag];
                                    controlValue = entry.Text.RemoveEmoji();
                                    break;
                                case "checkbox"://Show the key value for the checkbox
                                    VC_CheckBox checkBox = (VC_CheckBox)viewlist[tag];
                                    // A checked box gives its key value from getValue(). An
                                    // unchecked one gives the string "False".
                                    if (checkBox.Checked)
                                        controlValue = checkBox.getValue();
                                    else
                                        controlValue = "" + checkBox.Checked;
                                    break;
                                case "editor":
                                case "edittext":
                                    VC_Editor editor = (VC_Editor)viewlist[tag];
                                    controlValue = editor.Text.RemoveEmoji();
                                    break;
                                case "datepicker":
                                    VC_DatePicker dp = (VC_DatePicker)viewlist[tag];
                                    if (dp.NullableDate == null)
                                        controlValue = "";
                                    else
                                    {
                                        // "/" is the culture-dependent date separator. Text after
                                        // the first space is cut off.
                                        controlValue = dp.Date.ToString("dd/MM/yyyy").Trim();
                                        controlValue = controlValue.Split(' ')[0];
                                    }
                                    break;
                                case "time":
                                case "timepicker":
                                    VC_TimePicker tp = (VC_TimePicker)viewlist[tag];
                                    controlValue = tp.Time.ToString().Trim();
                                    break;
                                case "searchbar":
                                    VC_SearchBar searchBar = (VC_SearchBar)viewlist[tag];
                                    controlValue = searchBar.Text.RemoveEmoji();
                                    break;
                                case LISTVIEW:
                                    var tag_ = PageLogic[tag];
                                    var list = (VC_ListView<ListViewData>)viewlist[tag];
                                    //BeginRefresh will hopefully fix a bug using pinch to zoom on listview
                                    //https://devblogs.microsoft.com/xamarin/listview-performance-android/
                                    list.BeginRefresh();
                                    var AD = new System.Collections.Generic.Dictionary<String, string>();
                                    AD = tag_.getActionList().ContainsKey("ListViewBind") ? tag_.getActionList() : new System.Collections.Generic.Dictionary<String, string>();
                                    // "-" is used unless the action list has both ListViewBind and
                                    // separator keys.
                                    string seporator = AD.ContainsKey("separator") ? AD["separator"] : "-";
                                    controlValue = "";

                                    if (tag_.GroupItems != null)
                                    {
                                        for (var list_group_counter = 0; list_group_counter < tag_.GroupItems.Length; list_group_counter++)
                                        {
                                            for (var list_child_counter = 0; list_child_counter < tag_.GroupItems[list_group_counter].Count; list_child_counter++)
                                            {
                                                if (tag_.GroupItems[list_group_counter][list_child_counter].IsSelected)
                                                {
                                                    controlValue += tag_.GroupItems[list_group_counter][list_child_counter].Item.vOID + seporator;
                                                }
                                            }
                                        }

                                        if (controlValue.Length > 0)
                                        {
                                            // One character is removed, which is the whole
                                            // separator when it is a single character, as the
                                            // default is.
                                            controlValue = controlValue.Substring(0, controlValue.Length - 1);
                                        }
                                    }
                                    list.EndRefresh();
                                    break;
                                // Web views report the user's chosen option pair only when
                                // isUserOptionSet is true and the pair is not empty. Otherwise
                                // ValueToSend stays.
                                case "webview":
                                    var data_ = PageLogic[tag];
                                    if (data_.isUserOptionSet && data_.sUserOptionPair != "")
                                    {
                                        controlValue = data_.sUserOptionPair;
                                    }
                                    break;

                            }
                        }
                        catch (System.Exception e)
                        {
                            // The exception is logged and whatever controlValue held at that point
                            // is returned.
                            GarneLorMods.Utilities.Log("Exception on Page: " + Name + " Tag: " + tag + "," + e.ToString());
                        }
                    }
                }
            }
            return controlValue;
        }

        /// <summary>
        /// This function is there to allow a custom save when a Segue occurs.
        /// Normally this is handled automatucly when a SegueTo occurs in the MetaData object for the control.
        /// </summary>
        /// <param name="key"></param>
        public void SaveKeyData(string key)
        {
            // Saves one SavedData entry through helper.SavePageSaveData under the application id
            // and page name. A failure is logged along with the external tag and page name.
            try
            {
                bool isOk_toSave = false;
                string value = "";//The data we will save
                string npData_key = "";

                if (PageLogic.ContainsKey(ExtralTag) && SavedData.ContainsKey(key) && PageLogic[ExtralTag].nodes.Count > 0 &&
                       PageLogic[ExtralTag].nodes.ContainsKey(ExtralId) &&
                       PageLogic[ExtralTag].nodes[ExtralId].ContainsKey(key))
                {
                    // When this condition holds, SavedData has the key, so the next block sets the
                    // same values again.
                    isOk_toSave = true;
                    npData_key = value = SavedData[key];
                }

                // A save happens exactly when SavedData has the key. Both the stored value and the
                // display key start as that value.
                if (SavedData.ContainsKey(key))
                {
                    npData_key = value = SavedData[key];
                    isOk_toSave = true;
                }

                if (SavedDataDispay.ContainsKey(key))
                {
                    // When a display text exists for the key, it replaces the display argument
                    // while the saved value stays the same.
                    npData_key = SavedDataDispay[key];
                }

                if (isOk_toSave)
                {
                    // A key found only in SavedDataDispay leaves isOk_toSave false, so nothing is
                    // saved.
                    helper.SavePageSaveData(Settings.AppID.ToString(), Name, key, npData_key, value);
                }
            }
            catch (System.Exception e)
            {
                GarneLorMods.Utilities.Log("Exception saving key data: " + "Page: " + Name + ", ExternalTag: " + ExtralTag + " ExternalPageName: " + ExtralPageName + " Error:" + e.ToString());
            }
        }


        /// <summary>
        /// async void tap handler. Throws InvalidCastException if the tapped item is not a
        /// WrappedSelection&lt;ListViewData&gt;.
        /// </summary>
        public async void OnSelectionAsync(object sender, ItemTappedEventArgs e)
        {
            ListViewData tag_data = ((WrappedSelection<ListViewData>)e.Item).Item;
            if (PageLogic.ContainsKey(tag_data.tag))
            {

                // The loading dialog is considered only when the tapped row's metadata has an
                // onClick or onSelection action.
                if (PageLogic[tag_data.tag].MetaActions.ContainsKey("onClick") ||
                    PageLogic[tag_data.tag].MetaActions.ContainsKey("onSelection"))
                {
                    // IsDialogShowing stops a second dialog from being pushed while one is marked
                    // as showing. It is set only after the push completes.
                    if (IsLongLoad(tag_data.tag) && !IsDialogShowing)
                    {
                        LoadingDataDialog dialog = new LoadingDataDialog();
                        await PopupNavigation.Instance.PushAsync(dialog);
                        IsDialogShowing = true;
                    }
                }
            }
            // OnSelection runs for every tap, with or without metadata for the tag. When a dialog
            // is pushed, it runs after the dialog is on screen.
            OnSelection(sender, e);
        }
    }
}
