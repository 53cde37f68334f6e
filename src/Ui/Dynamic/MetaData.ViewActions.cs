using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using LandeTec.Application;
using LandeTec.Application.ActionLogic;
using LandeTec.Database;
using LandeTec.Ui.Controls;
using Xamarin.Forms;

namespace LandeTec.Ui.Dynamic
{
    public partial class MetaData
    {
        /// <summary>
        /// The item and the button settings that a list node's button handler works on.
        /// </summary>
        class di
        {
            public MetaData ph;
            public Dictionary<string, string> buttonSettings;
        }

        partial class PageChanger
        {
            public int nodeNum;
            public di pi;
        }

        /// <summary>
        /// Takes the rows of the source list, keyed as there, so an ExtralId of the source also
        /// finds its row here, and redraws this list from them.
        /// </summary>
        public void copyListView(MetaData source)
        {
            nodes = new Dictionary<int, Dictionary<string, string>>(source.nodes);
            GroupItems = setupListViewData(true);
            page.updateView(Tag);
        }

        /// <summary>
        /// Appends one row to this list and redraws it.
        /// </summary>
        internal void AddListRow(Dictionary<string, string> row)
        {
            nodes.Add(nodes.Count, row);
            GroupItems = setupListViewData(true);
            page.updateView(Tag);
        }

        public void setDropDown(string value)
        {
            setDropDownWithOption(value, false);
        }

        /// <summary>
        /// Selects the picker item shown as value. With restrict the value must be one of the
        /// valid options: the toSend field of a node, whose toDisplay text is then selected.
        /// False when this item has no picker or nothing matched.
        /// </summary>
        public bool setDropDownWithOption(string value, bool restrict)
        {
            VC_Picker picker = page.getView(Tag) as VC_Picker;
            if (picker == null)
            {
                return false;
            }
            string display = restrict ? null : value;
            if (restrict)
            {
                foreach (int key in nodes.Keys)
                {
                    if (nodes[key].ContainsKey(toSend) && nodes[key].ContainsKey(toDisplay) && GarnelorXamarinApplication.strEq(nodes[key][toSend], value, true))
                    {
                        display = nodes[key][toDisplay];
                    }
                }
            }
            for (int i = 0; i < picker.Items.Count; i++)
            {
                if (GarnelorXamarinApplication.strEq(picker.Items[i], display, true))
                {
                    picker.SelectedIndex = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The last reply kept by the item named in prams: "page"/"getPage" and "tag", by default
        /// this item. Other names (e.g. the node to read) are skipped with their value.
        /// </summary>
        public string XmlGet(string[] prams)
        {
            Page xmlPage = page;
            string tag = Tag;
            for (int i = 0; i < prams.Length; i++)
            {
                switch (prams[i])
                {
                    case "page":
                    case "getPage":
                        xmlPage = page.ContentApplication.getPageL(prams[++i]);
                        break;
                    case "tag":
                        tag = prams[++i];
                        break;
                    default:
                        i++;
                        break;
                }
            }
            return GetSavedXMLFromLogic(xmlPage, tag) ?? "";
        }

        /// <summary>
        /// Flips the saved value that update~hasValue shows: set to "true" when empty, emptied
        /// when set. The update() that follows the toggle then shows the matching image.
        /// </summary>
        public void Toggle()
        {
            if (!ActionList.ContainsKey("update"))
            {
                return;
            }
            Dictionary<string, string> update = ActionRoute.GetSubActions(ActionList, "update");
            if (update.ContainsKey(Actions.HAS_VALUE))
            {
                Page use = update.ContainsKey("getPage") ? page.ContentApplication.getPageL(update["getPage"]) : page;
                string key = update[Actions.HAS_VALUE];
                bool isSet = use.SavedData.ContainsKey(key) && use.SavedData[key].Length > 0;
                use.setSaveData(key, isSet ? "" : Actions.TRUE);
            }
        }

        /// <summary>
        /// Runs the onChange action with the new text: "key" saves it on this page, "update"
        /// refreshes the listed tags, which read it through their own sources. changeOn, hideView
        /// and showView are handled by the page.
        /// </summary>
        public void onChange(string value)
        {
            if (!ActionList.ContainsKey(Actions.ONCHANGE))
            {
                return;
            }
            Dictionary<string, string> subActions = ActionRoute.GetSubActions(ActionList, Actions.ONCHANGE);
            if (subActions.ContainsKey("key"))
            {
                page.setSaveData(subActions["key"], value);
                page.setSaveDataDisplay(subActions["key"], value);
            }
            if (subActions.ContainsKey("update"))
            {
                UpdateTags(ActionRoute.GetPrams(subActions["update"]));
            }
        }

        /// <summary>
        /// setOnce: key/value pairs saved only while the key holds no value, so a later update
        /// keeps what was chosen since. "page"/"getPage" picks the page for the pairs after it.
        /// </summary>
        void SetOnce(Dictionary<string, string> update)
        {
            if (!update.ContainsKey(Actions.SET_ONCE))
            {
                return;
            }
            string[] prams = ActionRoute.GetPrams(update[Actions.SET_ONCE]);
            Page target = page;
            for (int i = 0; i < prams.Length; i++)
            {
                switch (prams[i])
                {
                    case "page":
                    case "getPage":
                        target = page.ContentApplication.getPageL(prams[++i]);
                        break;
                    default:
                        string key = prams[i];
                        string value = prams[++i];
                        if (!target.SavedData.ContainsKey(key) || target.SavedData[key].Length < 1)
                        {
                            target.setSaveData(key, value);
                            target.setSaveDataDisplay(key, value);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// countDays: the date saved under that key (dd/MM/yyyy, as the app saves dates) counted
        /// in whole days up to today; the count is shown on this item and is its value to send.
        /// </summary>
        void CountDays(Dictionary<string, string> update)
        {
            if (!update.ContainsKey("countDays"))
            {
                return;
            }
            string key = update["countDays"];
            DateTime date;
            if (page.SavedData.ContainsKey(key) && DateTime.TryParseExact(page.SavedData[key], "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
            {
                ValueToSend = (DateTime.Now.Date - date.Date).Days.ToString();
                page.updateViewValue(Tag, ValueToSend);
            }
        }

        /// <summary>
        /// clear: the views and saved values named, as onClick's clear does.
        /// </summary>
        void Clear(Dictionary<string, string> update)
        {
            if (update.ContainsKey(Actions.CLEAR))
            {
                page.ClearViews(ActionRoute.GetPrams(update[Actions.CLEAR]));
            }
        }

        /// <summary>
        /// getValue: "page"/"getPage" picks the page, each "key" reads its saved value into this
        /// item, which sends that value and shows its display text.
        /// </summary>
        void GetSaveValue(Dictionary<string, string> update)
        {
            if (!update.ContainsKey(Actions.GET_VALUE))
            {
                return;
            }
            string[] prams = ActionRoute.GetPrams(update[Actions.GET_VALUE]);
            Page source = page;
            for (int i = 0; i < prams.Length; i++)
            {
                switch (prams[i])
                {
                    case "page":
                    case "getPage":
                        source = page.ContentApplication.getPageL(prams[++i]);
                        break;
                    case "key":
                        if (source.SavedData.ContainsKey(prams[++i]))
                        {
                            ValueToSend = source.SavedData[prams[i]];
                            page.updateViewValue(Tag, source.SavedDataDispay.ContainsKey(prams[i]) ? source.SavedDataDispay[prams[i]] : ValueToSend);
                        }
                        break;
                    default:
                        i++;
                        break;
                }
            }
        }

        /// <summary>
        /// The photos taken for the collection named in prams become this list's rows.
        /// </summary>
        void AddPhotoList(string[] prams)
        {
            nodes = LandeTec.Utilities.PhotoManager.Instance.PhotoListToNode(prams);
            GroupItems = setupListViewData(true);
            page.updateView(Tag);
        }

        /// <summary>
        /// The settings page, as update~action:displaysettings shows it.
        /// </summary>
        void DisplayHTMLSettings()
        {
            if (page.HasView(Tag))
            {
                WebView view = (WebView)page.getView(Tag);
                view.Source = DefaultPages.getSettingsHtml(DisplayString, GarnelorXamarinApplication.GetDeviceInformation());
            }
        }

        /// <summary>
        /// Nothing: no source of "server data" for an item is named anywhere.
        /// </summary>
        void GetServerData()
        {
        }

        /// <summary>
        /// The next expiry of a cached item: now plus meta's "bust" minutes, one hour without it.
        /// </summary>
        DateTime setCacheTimeToLive()
        {
            int minutes = 60;
            if (ActionList.ContainsKey("meta"))
            {
                Dictionary<string, string> meta = ActionRoute.GetSubActions(ActionList, "meta");
                if (meta.ContainsKey(Actions.CACHE_TIME))
                {
                    int.TryParse(meta[Actions.CACHE_TIME], out minutes);
                }
            }
            return DateTime.Now.AddMinutes(minutes);
        }

        /// <summary>
        /// With "cache" in the update set the method's replies are kept in CachedServerData: a
        /// kept reply answers at once, otherwise the reply is fetched and kept. True when the
        /// receiver got its answer here, so the caller makes no call of its own.
        /// </summary>
        bool UseCache(Dictionary<string, string> update, string method, Dictionary<string, string> vars)
        {
            if (!update.ContainsKey(Actions.CACHE))
            {
                return false;
            }
            CachedServerData cache = CachedServerData.Instance;
            cache.AddMethodToCache(method);
            string reply = cache.GetCacheData(method, vars);
            if (reply == null)
            {
                reply = LandeTec.Utilities.Soap.Net.ExecuteSoapMethod(method, vars);
                if (reply.Length < 1)
                {
                    return false;
                }
                cache.CacheData(method, vars, reply);
            }
            (page.SendTo(update) ?? this).onUpdate(reply);
            return true;
        }

        /// <summary>
        /// Applies sendconfig to the values about to be sent, as the page's UpdateSendConfig does:
        /// "clear" blanks a value equal to its pair. False, so nothing is sent, when a "sendblank"
        /// tag flagged "false" is empty or a "form" page lacks mandatory answers.
        /// </summary>
        bool SendConfig(Dictionary<string, string> vars)
        {
            bool send = true;
            if (!ActionList.ContainsKey(Actions.SEND_CONFIG))
            {
                return send;
            }
            Dictionary<string, string> sendSubs = ActionRoute.GetSubActions(ActionList, Actions.SEND_CONFIG);
            if (sendSubs.ContainsKey("clear"))
            {
                string[] clear = ActionRoute.GetPrams(sendSubs["clear"]);
                for (int i = 0; i < clear.Length; i++)
                {
                    if (vars.ContainsKey(clear[i]))
                    {
                        if (string.Compare(vars[clear[i]], clear[i + 1]) == 0)
                        {
                            vars[clear[i]] = "";
                        }
                        i++;
                    }
                }
            }
            if (sendSubs.ContainsKey(Actions.SEND_BLANK))
            {
                string[] blank = ActionRoute.GetPrams(sendSubs[Actions.SEND_BLANK]);
                for (int i = 0; i < blank.Length; i++)
                {
                    // A tag without logic comes back as its own name, which counts as empty.
                    string value = page.getValueForTag(blank[i]);
                    if (GarnelorXamarinApplication.strEq(blank[++i], "false", true) && (string.IsNullOrEmpty(value) || GarnelorXamarinApplication.strEq(value, blank[i - 1], true)))
                    {
                        send = false;
                    }
                }
            }
            if (sendSubs.ContainsKey("form"))
            {
                send = Actions.IsMandatoryFieldsCompleted(page.ContentApplication.getPageL(sendSubs["form"]) ?? page) && send;
            }
            return send;
        }

        /// <summary>
        /// Hides the views (hide) or fades them to half opacity, as offline does; state true
        /// shows them again.
        /// </summary>
        void HideFadeView(List<string> tags, bool hide, bool state)
        {
            foreach (string tag in tags)
            {
                View view = page.getView(tag);
                if (view == null)
                {
                    continue;
                }
                if (hide)
                {
                    view.IsVisible = state;
                }
                else
                {
                    view.Opacity = state ? 1 : 0.5;
                }
            }
        }

        /// <summary>
        /// loadImage names an image stored for this app; it becomes the source of this item's
        /// image.
        /// </summary>
        void LoadImage(Dictionary<string, string> update)
        {
            DatabaseHelper db = DatabaseHelper.Instance;
            string name = update[Actions.LOAD_IMAGE];
            Image image = page.getView(Tag) as Image;
            if (image != null && db.hasImage(page.getAppID(), name))
            {
                image.Source = LandeTec.Utilities.ImageTransform.GetImageSource(db.getimage(page.getAppID(), name));
            }
        }

        /// <summary>
        /// combineList: the rows of each "tag" ("page"/"getPage" picks the page for the tags after
        /// it), one after the other, become this list's rows.
        /// </summary>
        void CombineListSetup(string[] prams)
        {
            Page source = page;
            Dictionary<int, Dictionary<string, string>> combined = new Dictionary<int, Dictionary<string, string>>();
            for (int i = 0; i < prams.Length; i++)
            {
                switch (prams[i])
                {
                    case "page":
                    case "getPage":
                        source = page.ContentApplication.getPageL(prams[++i]);
                        break;
                    case "tag":
                        if (source.PageLogic.ContainsKey(prams[++i]))
                        {
                            foreach (Dictionary<string, string> row in source.PageLogic[prams[i]].nodes.Values)
                            {
                                combined.Add(combined.Count, row);
                            }
                        }
                        break;
                    default:
                        i++;
                        break;
                }
            }
            nodes = combined;
            GroupItems = setupListViewData(true);
            page.updateView(Tag);
        }

        /// <summary>
        /// getNodes: this list takes the rows of the item named by "tag" ("page"/"getPage" picks
        /// its page).
        /// </summary>
        void getNodes(string[] prams)
        {
            Page source = page;
            for (int i = 0; i < prams.Length; i++)
            {
                switch (prams[i])
                {
                    case "page":
                    case "getPage":
                        source = page.ContentApplication.getPageL(prams[++i]);
                        break;
                    case "tag":
                        if (source.PageLogic.ContainsKey(prams[++i]))
                        {
                            copyListView(source.PageLogic[prams[i]]);
                        }
                        break;
                    default:
                        i++;
                        break;
                }
            }
        }

        /// <summary>
        /// The customNode action's sub-actions are the fields of one more row, added once after
        /// the loaded rows.
        /// </summary>
        void AddCustomNode()
        {
            Dictionary<string, string> row = ActionRoute.GetSubActions(ActionList, Actions.CUSTOM_NODE);
            if (!nodes.Values.Any(n => n.Count == row.Count && !n.Except(row).Any()))
            {
                AddListRow(row);
            }
        }

        /// <summary>
        /// The first nodeName element of the reply, as setUserOptions reads its node; an empty
        /// node when there is none.
        /// </summary>
        VCXMLNode createVCXMLFromXML(string xml, string nodeName)
        {
            VCXMLNode node = new VCXMLNode();
            if (xml != null && xml.Length > 1)
            {
                XDocument doc = XDocument.Parse(xml);
                var query = doc.Root.Descendants(LandeTec.Utilities.Soap.GetNameSpace(doc) + nodeName);
                if (query.Count() > 0)
                {
                    XElement nodeItem = query.First();
                    try
                    {
                        node.setValue(nodeItem);
                    }
                    catch
                    {
                        LandeTec.GarneLorMods.Utilities.Log(string.Format("Failed to convert Node: {0} to VCXML", nodeItem.Name));
                    }
                }
            }
            return node;
        }

        /// <summary>
        /// setValue: shows saved values. "page"/"getPage" picks the page read from, "tag" the view
        /// on this page (this item by default), and each "key" shows its display text, or its
        /// value when it has none.
        /// </summary>
        void SetDisplay(string[] prams)
        {
            Page source = page;
            string tag = Tag;
            for (int i = 0; i < prams.Length; i++)
            {
                switch (prams[i])
                {
                    case "page":
                    case "getPage":
                        source = page.ContentApplication.getPageL(prams[++i]);
                        break;
                    case "tag":
                        tag = prams[++i];
                        break;
                    case "key":
                        string key = prams[++i];
                        if (source.SavedDataDispay.ContainsKey(key))
                        {
                            page.updateViewValue(tag, source.SavedDataDispay[key]);
                        }
                        else if (source.SavedData.ContainsKey(key))
                        {
                            page.updateViewValue(tag, source.SavedData[key]);
                        }
                        break;
                    default:
                        i++;
                        break;
                }
            }
        }

        /// <summary>
        /// updateValue: saves fields of the reply's first "node" element (NodeName by default)
        /// under their own names on the page ("page"/"getPage"), one per "key".
        /// </summary>
        void updateValue(string[] prams, string xml)
        {
            Page target = page;
            string node = NodeName;
            for (int i = 0; i < prams.Length; i++)
            {
                switch (prams[i])
                {
                    case "page":
                    case "getPage":
                        target = page.ContentApplication.getPageL(prams[++i]);
                        break;
                    case "node":
                        node = prams[++i];
                        break;
                    case "key":
                        string key = prams[++i];
                        Dictionary<int, Dictionary<string, string>> rows = LandeTec.GarneLorMods.Utilities.XMLtoNodes(node, xml);
                        if (rows.Count > 0 && rows[0].ContainsKey(key))
                        {
                            target.setSaveData(key, rows[0][key]);
                            target.setSaveDataDisplay(key, rows[0][key]);
                        }
                        break;
                    default:
                        i++;
                        break;
                }
            }
        }

        /// <summary>
        /// Puts a user-option value into the target's control (this item without a target): a
        /// picker selects it as shown or as a valid option, other views show it.
        /// </summary>
        void setToControl(string value, MetaData target)
        {
            MetaData control = target ?? this;
            if (!control.setDropDownWithOption(value, false) && !control.setDropDownWithOption(value, true))
            {
                control.page.updateViewValue(control.Tag, value);
            }
        }

        /// <summary>
        /// Shows only the rows whose FilterBy field contains value; an empty value shows all.
        /// </summary>
        void Filter(string value)
        {
            ListNode.FilterBy(value, FilterBy);
            GroupItems = setupListViewData(ListNode.Nodes, false);
            page.updateView(Tag);
        }

        /// <summary>
        /// Checks again the boxes whose values are in the value setCheckBox saved for them
        /// (addTitle, then the values joined by add), so reloaded boxes keep the user's choice.
        /// </summary>
        void UpdateCheckBox()
        {
            if (!ActionList.ContainsKey("setCheckBox"))
            {
                return;
            }
            Dictionary<string, string> subActions = ActionRoute.GetSubActions(ActionList, "setCheckBox");
            Page target = subActions.ContainsKey("getPage") ? page.ContentApplication.getPageL(subActions["getPage"]) : page;
            string key = subActions.ContainsKey("key") ? subActions["key"] : "";
            if (!target.SavedData.ContainsKey(key))
            {
                return;
            }
            string addT = subActions.ContainsKey("addTitle") ? Actions.decodeCommen(subActions["addTitle"]) : "";
            string add = subActions.ContainsKey("add") ? Actions.decodeCommen(subActions["add"]) : " ";
            string saved = target.SavedData[key];
            if (addT.Length > 0 && saved.StartsWith(addT))
            {
                saved = saved.Substring(addT.Length);
            }
            List<string> values = saved.Split(new string[] { add }, StringSplitOptions.None).ToList();
            foreach (VC_CheckBox box in CheckList)
            {
                box.Checked = values.Contains(box.getValue());
            }
        }
    }
}
