/*
 * Keeps checkbox and radio-button controls in step with the page data, driven by named entries in
 * ActionList and their sub-actions. SetCheckValue restores check states from a tag's last loaded
 * XML response. Cb_CheckedChanged writes the checked values to a page's saved data and then runs
 * addValue, which copies or time-stamps further saved fields. Both LoadResponse methods first pass
 * the response to LoadResponseNode, then narrow GrathData and rebuild the tagged stack layout as
 * radio controls, adding them to RadioGroups or RadioList. BeaconClick finds the row holding a
 * code and stores its tag, page name and index on the pages that later read them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using System.Xml.XPath;
using LandeTec.Application.ActionLogic;
using LandeTec.Application.FormFactory;
using LandeTec.Ui.Controls;
using static LandeTec.GarneLorMods.VC_graths;
using Xamarin.Forms;

namespace LandeTec.Ui.Dynamic {
    public partial class MetaData {
        /// <summary>
        /// Restores CheckList from the loaded response of a tag, using the "setCheckValue" action.
        /// Defaults are the current page, this Tag, node "Node", code field "Code" and checked
        /// state true. It does nothing unless that action is present.
        /// </summary>
        private void SetCheckValue() {
            if (!ActionList.ContainsKey("setCheckValue")) {
                return;
            }
            var subActions = ActionRoute.GetSubActions(ActionList, "setCheckValue");
            var page = this.page;
            var tag = Tag;
            var node = "Node";
            string leaf = null;
            var code = "Code";
            var checkedValue = true;
            // Sub-actions are applied in the order they are enumerated, so a "page" entry only
            // changes the page that later entries see.
            foreach (var key in subActions.Keys) {
                switch (key) {
                    case "page":
                        page = this.page.ContentApplication.getPageL(subActions[key]);
                        break;
                    case "tag":
                        // The tag is checked against whichever page is selected at this point in
                        // the loop. An unknown tag is ignored and the previous tag is kept.
                        if (!page.PageLogic.ContainsKey(subActions[key])) { break; }
                        tag = subActions[key];
                        break;
                    case "node":
                        node = subActions[key];
                        break;
                    case "code":
                        code = subActions[key];
                        break;
                    case "set":
                        // Any value other than "true" (case-insensitive) sets checkedValue to
                        // false. With "set=false", every checkbox ends up unchecked after the loop
                        // below.
                        checkedValue = GarnelorXamarinApplication.strEq(subActions[key], "true", true);
                        break;
                    case "leaf":
                        leaf = subActions[key];
                        break;
                }
            }
            // Returns only after logging, so a wrong tag or page name shows in the log instead of
            // throwing on the indexer below.
            if (!page.PageLogic.ContainsKey(tag)) {
                GarneLorMods.Utilities.Log("Failed to find Tag: " + tag + " on Page: " + page.Name);
                return;
            }
            var nodeX = page.PageLogic[tag];
            // Both checks read the same LastloadResponce. Nothing is restored until that logic has
            // loaded a response.
            if (string.IsNullOrEmpty(GetSavedXMLFromLogic(page, tag))) { return; }
            if (string.IsNullOrEmpty(nodeX.LastloadResponce)) { return; }
            var xdoc = XDocument.Parse(nodeX.LastloadResponce);

            // The restore runs only when no descendant element named node, in the response's
            // namespace, is found in the parsed response.
            if (xdoc.Root.Descendants(Utilities.Soap.GetNameSpace(xdoc) + node).Select(r => r.Elements()).ToList().Count < 1) {
                // A non-negative XMLNodeNum selects one record by position. With -1, every
                // matching node in the saved XML is used.
                var LeafId = page.PageLogic[tag].XMLNodeNum;
                Dictionary<int, Dictionary<string, string>> Leaf = new Dictionary<int, Dictionary<string, string>>();
                if (LeafId > -1) {
                    var this_xml = createVCXMLFromXML(GetSavedXMLFromLogic(page, tag), node);
                    VCXMLNode sub = null;
                    var count = 0;
                    // Walks oChildren.Values in enumeration order and keeps the child at position
                    // LeafId. If LeafId is past the end, sub stays null and Leaf stays empty.
                    foreach (var temp in this_xml.oChildren.Values) {
                        if (count == LeafId) {
                            sub = temp;
                        }
                        count++;
                    }
                    // Each child of the named leaf becomes one row, mapping its child names to
                    // their sValue strings. Rows are keyed 0, 1, 2… by their insertion count.
                    if (sub != null && leaf != null && sub.oChildren.ContainsKey(leaf)) {
                        sub = sub.oChildren[leaf];
                        Dictionary<string, string> tempLeaf = null;
                        foreach (var temp in sub.oChildren.Values) {
                            tempLeaf = new Dictionary<string, string>();
                            foreach (var temp2 in temp.oChildren.Keys) {
                                tempLeaf.Add(temp2, temp.oChildren[temp2].sValue);
                            }
                            Leaf.Add(Leaf.Count, tempLeaf);
                        }
                    }
                } else {
                    // Without a record index, XMLtoNodes supplies the rows for node directly from
                    // the saved XML.
                    Leaf = GarneLorMods.Utilities.XMLtoNodes(node, GetSavedXMLFromLogic(page, tag));
                }
                // Every checkbox is cleared first and then set to checkedValue when any row's code
                // field equals its value, ignoring case. With rows {Code=A} and {Code=C}, boxes A
                // and C get checkedValue and box B stays false. An empty Leaf clears all boxes.
                foreach (var t in CheckList) {
                    t.Checked = false;
                    foreach (var id in Leaf.Keys) {
                        if (Leaf[id].ContainsKey(code)) {
                            if (GarnelorXamarinApplication.strEq(t.value, Leaf[id][code], true)) {
                                t.Checked = checkedValue;
                            }
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Saves the checked values under the "key" of the "setCheckBox" action, on the "getPage"
        /// page or this page. It then refreshes any listed tags and runs addValue. It does nothing
        /// when the action is absent.
        /// </summary>
        public void Cb_CheckedChanged() {
            if (ActionList.ContainsKey("setCheckBox")) {
                var subActions = ActionRoute.GetSubActions(ActionList, "setCheckBox");
                // addTitle and add are passed through Actions.decodeCommen before use. The
                // separator defaults to a single space when "add" is missing.
                var addT = subActions.ContainsKey("addTitle") ? Actions.decodeCommen(subActions["addTitle"]) : "";
                var target = subActions.ContainsKey("getPage") ? page.ContentApplication.getPageL(subActions["getPage"]) : page;
                var addbetween = subActions.ContainsKey("add") ? Actions.decodeCommen(subActions["add"]) : " ";
                var key = subActions.ContainsKey("key") ? subActions["key"] : "";
                // A missing key is reported to the log and the user, but execution continues and
                // saves under the empty key "".
                if (!subActions.ContainsKey("key")) {
                    GarneLorMods.Utilities.Log("No Action: key found in setCheckBox:" + ActionList["setCheckBox"] + " for TAG: " + Tag + " on Page:" + page.Name);
                    page.DisplayAlert("Error: 390 no key found in meta", "unable to save data", "OK");
                }
                var saved_data = "";
                // Each checked value is followed by the separator, in CheckList order.
                foreach (var t in CheckList.Where(t => t.Checked)) {
                    saved_data = saved_data + t.getValue() + addbetween;
                }
                // Example: checked "A" and "B", separator " ", addTitle "X:" gives "A B ", then
                // "X:A B ", and trimming one character leaves "X:A B". Only the last character is
                // removed. With nothing checked, an empty string is saved, which clears the value.
                if (saved_data.Length >= 1) {
                    saved_data = addT + saved_data;
                    saved_data = saved_data.Substring(0, saved_data.Length - 1);
                    target.setSaveData(key, saved_data);
                } else {
                    target.setSaveData(key, saved_data);
                }
                if (subActions.ContainsKey("update")) {
                    // The "update" parameters are read as pairs; each "tag" is followed by a tag
                    // name. Matching logic on this page, not the target page, is updated.
                    var tags = ActionRoute.GetPrams(subActions["update"]);
                    for (var i = 0; i < tags.Length; i++) {
                        if (GarnelorXamarinApplication.strEq(tags[i], "tag", true)) {
                            if (page.PageLogic.ContainsKey(tags[++i])) {
                                page.PageLogic[tags[i]].update();
                            }
                        }
                    }
                }
                // Runs after the save, so any copied or stamped values are written next to the new
                // checkbox value.
                addValue();
            }
        }

        /// <summary>
        /// Returns the last loaded response text of SearchTag's logic on LogicPage. An unknown tag
        /// is logged and returns null, which callers treat as empty.
        /// </summary>
        public string GetSavedXMLFromLogic(Page LogicPage, string SearchTag) {
            if (!LogicPage.PageLogic.ContainsKey(SearchTag)) {
                GarneLorMods.Utilities.Log("Failed to find Tag: " + SearchTag + ", on Page: " + page.Name + " Tag: " + Tag);
                return null;
            }
            return LogicPage.PageLogic[SearchTag].LastloadResponce;
        }

        /// <summary>
        /// Builds grid-style radio groups under the stack layout named by Tag. Options are grouped
        /// by the title field of each record's first child. It needs the "setupRadio" action, a
        /// Type of "View", and the "group" and "groupNode" sub-actions; only the presence of the
        /// last two is checked here.
        /// </summary>
        public void LoadResponseGridRadio(string xml) {
            if (xml.Length <= 0) { return; }
            LoadResponseNode(xml);
            if (!ActionList.ContainsKey("setupRadio"))
                return;
            var subActions = ActionRoute.GetSubActions(ActionList, "setupRadio");
            if (!GarnelorXamarinApplication.strEq(Type, "View", true)) return;
            // getView supplies the container; when none exists for Tag, the method logs and stops
            // before touching any layout.
            var stacklayout = (VC_StackLayout)page.getView(Tag);
            if (stacklayout == null) {
                GarneLorMods.Utilities.Log("No stacklayout with Tag: " + Tag + " found under Action: onLoad with SubAction: loadRadioButton on Page: " + page.Name);
                return;
            }
            // Clearing before the rebuild keeps a reload from stacking a second copy of the radio
            // controls.
            stacklayout.Children.Clear();
            var gp = new Dictionary<string, VC_StackLayout>();
            if (ActionList.ContainsKey("getValue")) {
                var subActionsDefault = ActionRoute.GetSubActions(ActionList, "getValue");
                // showNode is a field/value pair; when absent, a pair of empty strings stands in
                // so indexing below stays in range.
                var showNode_exists = subActions.ContainsKey("showNode");
                var showNode = subActions.ContainsKey("showNode") ? ActionRoute.GetPrams(subActions["showNode"]) : new[] {
                    "",
                    ""
                };
                var default_target = subActionsDefault.ContainsKey("getPage") ? page.ContentApplication.getPageL(subActionsDefault["getPage"]) : page;
                var default_key = subActionsDefault.ContainsKey("key") ? subActionsDefault["key"] : "";
                // If the "key" value names an entry in the target page's SavedData, that saved
                // value is matched. Otherwise the key text itself is compared against the node
                // field.
                default_key = default_target.SavedData.ContainsKey(default_key) ? default_target.SavedData[subActionsDefault["key"]] : default_key;
                var default_node = subActionsDefault.ContainsKey("node") ? subActionsDefault["node"] : "";
                XMLGrapthData temp = null;
                // Takes the first child whose default_node field equals default_key, ignoring
                // case. If that child lacks the title field but its first child has it, that first
                // child is used instead.
                foreach (var t in GrathData.childNode) {
                    if (t.node.ContainsKey(default_node) && GarnelorXamarinApplication.strEq(t.node[default_node], default_key, true)) {
                        if (!t.node.ContainsKey(subActions["title"]) && t.hasNods && t.childNode[0].node.ContainsKey(subActions["title"])) {
                            temp = t.childNode[0];
                            break;
                        }
                        temp = t;
                        break;
                    }
                }
                if (temp != null) {
                    // GrathData is narrowed to the match unless it carries the showNode field with
                    // a value other than showNode[1]. Example: showNode "Active,Yes" skips a match
                    // whose Active is "No", but accepts one with no Active field.
                    if (showNode_exists && temp.node.ContainsKey(showNode[0])) {
                        if (showNode.Length > 1 && GarnelorXamarinApplication.strEq(temp.node[showNode[0]], showNode[1], true)) {
                            GrathData = temp;
                        }
                    } else {
                        GrathData = temp;
                    }
                }
            }
            if (!subActions.ContainsKey("group")) return;
            var group_exists = subActions.ContainsKey("groupNode");
            if (!group_exists) return;
            var title = subActions["title"];
            if (GrathData.childNode != null && GrathData.childNode.Count > 0) {
                var grouped = new Dictionary<string, List<Dictionary<string, string>>>();
                // Only records that have children take part, because the group name comes from
                // their first child's title field. Records without a title fall back to "No title
                // Found".
                foreach (var t in GrathData.childNode[0].childNode) {
                    if (!t.hasNods) continue;
                    {
                        var unpackGroup = t.childNode[0].node.ContainsKey(title) ? t.childNode[0].node[title] : "";
                        var groupTitle = t.node.ContainsKey(title) ? t.node[title] : "No title Found";
                        var groupValue = t.node.ContainsKey(toDisplay) ? t.node[toDisplay] : "";
                        // Options sharing the same first-child title land in one list. Records
                        // whose first child has no title are grouped under the empty name "".
                        if (!grouped.ContainsKey(unpackGroup)) {
                            grouped.Add(unpackGroup, new List<Dictionary<string, string>>());
                        }

                        var option = new Dictionary<string, string> {
                            {
                                groupTitle,
                                groupValue
                            }
                        };

                        grouped[unpackGroup].Add(option);
                    }
                }
                foreach (var t in grouped.Keys) {
                    var temp_layour = new VC_StackLayout();
                    // "options" alternates key and value, so "a,1,b,2" gives {a:1, b:2}. A
                    // repeated key makes Dictionary.Add throw.
                    var temp_config = ActionRoute.GetPrams(subActions["options"]);
                    var options2 = new Dictionary<string, string>();
                    for (var i = 0; i < temp_config.Length; i++) {
                        options2.Add(temp_config[i], temp_config[++i]);
                    }
                    var temp_Option = new List<string>();
                    foreach (var temp_arr in grouped[t]) {
                        foreach (var temp_title in temp_arr.Keys) {
                            var temp_Value = temp_title;
                            // A non-empty display value is shown in brackets: title "Red" with
                            // value "5" becomes "Red (5)"; an empty value leaves just "Red".
                            if (!string.IsNullOrEmpty(temp_arr[temp_title])) {
                                temp_Value = temp_Value + " (" + temp_arr[temp_title] + ")";
                            }
                            temp_Option.Add(temp_Value);
                        }
                    }
                    var temp_grid = new VC_RadioGridLayout {
                        GroupTitle = t,
                        TextSeparator = TextSeparator,
                        OptionTitles = temp_Option,
                        OptionValues = options2
                    };
                    // Each grid is kept in RadioGroups as well as placed in its own stack layout
                    // inside the cleared container, one per group name.
                    RadioGroups.Add(temp_grid);
                    temp_layour.Children.Add(temp_grid);
                    gp.Add(t, temp_layour);
                    stacklayout.Children.Add(temp_layour);
                }
            }
        }

        /// <summary>
        /// Builds one titled horizontal radio row per record under the first child of GrathData.
        /// Each row goes into a collapsible section named by the "group" field of its child nodes.
        /// It uses the same setup and narrowing as the grid variant.
        /// </summary>
        public void LoadResponseRadio(string xml) {
            if (xml.Length <= 0) { return; }
            LoadResponseNode(xml);
            if (!ActionList.ContainsKey("setupRadio"))
                return;
            var subActions = ActionRoute.GetSubActions(ActionList, "setupRadio");
            if (!GarnelorXamarinApplication.strEq(Type, "View", true)) return;
            var stacklayout = (VC_StackLayout)page.getView(Tag);
            if (stacklayout == null) {
                GarneLorMods.Utilities.Log("No stacklayout with Tag: " + Tag + " found under Action: onLoad with SubAction: loadRadioButton on Page: " + page.Name);
                return;
            }
            stacklayout.Children.Clear();
            var gp = new Dictionary<string, VC_StackLayout>();
            if (ActionList.ContainsKey("getValue")) {
                var subActionsDefault = ActionRoute.GetSubActions(ActionList, "getValue");
                var showNode_exists = subActions.ContainsKey("showNode");
                var showNode = subActions.ContainsKey("showNode") ? ActionRoute.GetPrams(subActions["showNode"]) : new[] {
                    "",
                    ""
                };
                var default_target = subActionsDefault.ContainsKey("getPage") ? page.ContentApplication.getPageL(subActionsDefault["getPage"]) : page;
                var default_key = subActionsDefault.ContainsKey("key") ? subActionsDefault["key"] : "";
                default_key = default_target.SavedData.ContainsKey(default_key) ? default_target.SavedData[subActionsDefault["key"]] : default_key;
                var default_node = subActionsDefault.ContainsKey("node") ? subActionsDefault["node"] : "";
                XMLGrapthData temp = null;
                foreach (var t in GrathData.childNode) {
                    if (t.node.ContainsKey(default_node) && GarnelorXamarinApplication.strEq(t.node[default_node], default_key, true)) {
                        if (!t.node.ContainsKey(subActions["title"]) && t.hasNods && t.childNode[0].node.ContainsKey(subActions["title"])) {
                            temp = t.childNode[0];
                            break;
                        }
                        temp = t;
                        break;
                    }
                }
                if (temp != null) {
                    if (showNode_exists && temp.node.ContainsKey(showNode[0])) {
                        if (showNode.Length > 1 && GarnelorXamarinApplication.strEq(temp.node[showNode[0]], showNode[1], true)) {
                            GrathData = temp;
                        }
                    } else {
                        GrathData = temp;
                    }
                }
            }
            if (subActions.ContainsKey("group") && subActions.ContainsKey("groupNode")) {
                var group_key = subActions["groupNode"];
                var title = subActions["title"];
                if (GrathData.childNode != null && GrathData.childNode.Count > 0) {
                    // The same showNode pair filters individual records here. A record without the
                    // showNode field is always shown; one with it is shown only when the value
                    // matches showNode[1], ignoring case.
                    var showNode_exists = subActions.ContainsKey("showNode");
                    var showNode = subActions.ContainsKey("showNode") ? ActionRoute.GetPrams(subActions["showNode"]) : new[] {
                        "",
                        ""
                    };
                    foreach (var t in GrathData.childNode[0].childNode) {
                        var add_group = true;
                        if (showNode_exists && t.node.ContainsKey(showNode[0])) {
                            add_group = false;
                            if (showNode.Length > 1 && GarnelorXamarinApplication.strEq(t.node[showNode[0]], showNode[1], true)) {
                                add_group = true;
                            }
                        }
                        if (add_group) {
                            var temp_layour = new VC_StackLayout {
                                VerticalOptions = LayoutOptions.StartAndExpand
                            };
                            var temp_title = new Label {
                                Text = t.node.ContainsKey(title) ? t.node[title] : "No title Found",
                            };
                            temp_title.FontAttributes = FontAttributes.Bold;
                            temp_layour.Children.Add(temp_title);
                            // With "options", a horizontal VC_RadioStackLayout is filled from the
                            // alternating key/value list and tracked in RadioList. Otherwise a "No
                            // Options found" label takes its place.
                            if (subActions.ContainsKey("options")) {
                                var keys = new VC_RadioStackLayout {
                                    WidthRequest = VC_FormFactory.DefaultWidth,
                                    Title = t.node.ContainsKey(title) ? t.node[title] + "   " : "No title Found",
                                    VerticalOptions = LayoutOptions.FillAndExpand
                                };
                                var temp_config = ActionRoute.GetPrams(subActions["options"]);
                                var options = new Dictionary<string, string>();
                                for (var i = 0; i < temp_config.Length; i++) {
                                    options.Add(temp_config[i], temp_config[++i]);
                                }
                                keys.Orientation = StackOrientation.Horizontal;
                                keys.IsEnabled = true;
                                keys.SetValue(options);
                                RadioList.Add(keys);
                                temp_layour.Children.Add(keys);
                            } else {
                                temp_layour.Children.Add(new Label {
                                    Text = "No Options found"
                                });
                            }
                            if (t.hasNods) {
                                foreach (var temp_dD in t.childNode) {
                                    // A child counts only if its nodName equals groupNode,
                                    // ignoring case, and it has the field named by the "group"
                                    // value. That field's value is the section key.
                                    if (GarnelorXamarinApplication.strEq(temp_dD.nodName, group_key, true) && temp_dD.node.ContainsKey(subActions["group"])) {
                                        // The first record for a group name creates its section: a
                                        // blue "+ title" label above a hidden mainview. Later
                                        // records reuse that section through gp.
                                        if (!gp.ContainsKey(temp_dD.node[subActions["group"]])) {
                                            var button_stack = new VC_StackLayout();
                                            var mainview = new VC_StackLayout {
                                                WidthRequest = 20000,
                                            };
                                            var tex = new Label {
                                                Text = temp_dD.node.ContainsKey(title) ? "+ " + temp_dD.node[title] : "+ No title Found",
                                                TextColor = Color.Blue
                                            };
                                            var tap_stack = new TapGestureRecognizer();
                                            // Each tap flips the section's visibility and swaps
                                            // the label's "+" and "-", so "+ Fruit" reads "-
                                            // Fruit" while open.
                                            tap_stack.Tapped += (s, e) => {
                                                mainview.IsVisible = !mainview.IsVisible;
                                                if (mainview.IsVisible)
                                                    tex.Text = tex.Text.Replace("+", "-");
                                                else
                                                    tex.Text = tex.Text.Replace("-", "+");
                                            };
                                            tex.GestureRecognizers.Add(tap_stack);
                                            button_stack.Children.Add(tex);
                                            button_stack.Children.Add(mainview);
                                            gp.Add(temp_dD.node[subActions["group"]], mainview);
                                            mainview.IsVisible = false;
                                            stacklayout.Children.Add(button_stack);
                                        }
                                        // The row is attached to the section's mainview. A row
                                        // with no matching group child is built but never attached
                                        // to stacklayout.
                                        gp[temp_dD.node[subActions["group"]]].Children.Add(temp_layour);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles a beacon code by finding its row in a node table and publishing that row's
        /// index. It then runs the "onSelection" sub-actions and an optional hot-list add.
        /// </summary>
        internal void BeaconClick(string Code) {
            var beaconsConfig = getActionList().ContainsKey("beaconsConfig") ? ActionRoute.GetSubActions(getActionList()["beaconsConfig"]) : new Dictionary<string, string>();

            // beaconsConfig "source" may name another tag whose nodes are searched. If that tag is
            // missing on the page, this control's own nodes are kept.
            var source_tag = beaconsConfig.ContainsKey("source") ? beaconsConfig["source"] : Tag;
            var page = this.page.ContentApplication.getPageL(this.page.Name);
            Dictionary<int, Dictionary<string, string>> source = nodes;
            if (string.Compare(source_tag, Tag) != 0) {
                if (page.PageLogic.ContainsKey(source_tag)) {
                    source = page.PageLogic[source_tag].nodes;
                }
            }
            if (source == null || source.Count == 0) { return; }
            var id = 0;
            // The last row containing Code as any value wins. When no row matches, id stays 0, so
            // the first key is reported even though it did not match.
            foreach (var at in source.Keys) {
                if (source[at].ContainsValue(Code)) {
                    id = at;
                }
            }

            // The Extral fields carry the source tag, page name and row index to whatever reads
            // the selection next.
            page.ExtralTag = source_tag;
            page.ExtralPageName = page.Name;
            page.ExtralId = id;

            if (getActionList().ContainsKey("onSelection")) {
                var subActions = ActionRoute.GetSubActions(getActionList(), "onSelection");
                foreach (var subAction in subActions.Keys) {
                    switch (subAction) {
                        case "updatePage":
                            var ppa = ActionRoute.GetPrams(subActions["updatePage"]);
                            var updatePage = page;
                            var updateTag = Tag;
                            // Parameters are processed in order: "page" or "getPage" switches the
                            // page used by later "tag" entries. Each "tag" copies this list view
                            // into that logic and stamps the selection onto updatePage.
                            for (var i = 0; i < ppa.Length; i++) {
                                switch (ppa[i]) {
                                    case "tag":
                                        updateTag = ppa[++i];
                                        if (updatePage.PageLogic.ContainsKey(updateTag)) {
                                            updatePage.PageLogic[updateTag].copyListView(this);
                                            updatePage.ExtralTag = source_tag;
                                            updatePage.ExtralPageName = updatePage.Name;
                                            updatePage.ExtralId = id;
                                        }
                                        break;
                                    case "page":
                                    case "getPage":
                                        updatePage = this.page.ContentApplication.getPageL(ppa[++i]);
                                        break;
                                }
                            }
                            break;
                        case "page":
                        case "cleanPages":
                        case "setPage":
                            {
                                // After switching pages, the selection is stamped onto the page
                                // now current. That page is rebound, the named page is fully
                                // updated, and the app refresh runs last.
                                page.ContentApplication.setPage(subActions[subAction]);
                                page.ContentApplication.getPage().ExtralTag = source_tag;
                                page.ContentApplication.getPage().ExtralPageName = page.Name;
                                page.ContentApplication.getPage().ExtralId = id;

                                page.ContentApplication.getPage().reBindPage();
                                page.ContentApplication.getPage(subActions[subAction]).updateAll();
                                GarnelorXamarinApplication.Instance.RefreshPage(true);
                                break;
                            }
                    }
                }
            }
            if (ActionList.ContainsKey("addToHotList")) {
                page.AddToHotList(ActionList, this.page.getExtranalNode(), Tag);
            }
        }

        /// <summary>
        /// Runs the "addValue" action: copies named fields from another page and stores optional
        /// time or date stamps. When "setValue" has "getPage", the values are written to that page;
        /// otherwise to this one.
        /// </summary>
        public void addValue() {
            if (!ActionList.ContainsKey("addValue")) {
                return;
            }
            var target = page;

            if (ActionList.ContainsKey("setValue")) {
                var subActionsDefault = ActionRoute.GetSubActions(ActionList, "setValue");
                target = subActionsDefault.ContainsKey("getPage") ? page.ContentApplication.getPageL(subActionsDefault["getPage"]) : page;
            }
            var subActions = ActionRoute.GetSubActions(ActionList, "addValue");

            if (subActions.ContainsKey("getPage") && subActions.ContainsKey("copy")) {
                var source = page.ContentApplication.getPageL(subActions["getPage"]);
                var copys = ActionRoute.GetPrams(subActions["copy"]);
                var node = source.getExtranalNode();
                // For each copy name, the source page's external node takes precedence over its
                // SavedData. A name found in neither is skipped, leaving any existing value.
                for (var i = 0; i < copys.Length; i++) {
                    if (node.ContainsKey(copys[i])) {
                        target.setSaveData(copys[i], node[copys[i]]);
                    } else if (source.SavedData.ContainsKey(copys[i])) {
                        target.setSaveData(copys[i], source.SavedData[copys[i]]);
                    }
                }
            }
            if (subActions.ContainsKey("add")) {
                var adds = ActionRoute.GetPrams(subActions["add"]);
                for (var i = 0; i < adds.Length; i++) {
                    var value = "";
                    var key = adds[i];
                    // Keys match "time" and "date" regardless of case but are saved under their
                    // original spelling. Time is saved as HH:mm:ss and date as dd/MM/yyyy from the
                    // local clock. Any other key is saved as an empty string.
                    switch (key.ToLower()) {
                        case "time":
                            value = DateTime.Now.ToString("HH:mm:ss");
                            break;
                        case "date":
                            value = DateTime.Now.ToString("dd/MM/yyyy");
                            break;
                    }
                    target.setSaveData(key, value);
                }
            }
        }

        /// <summary>
        /// Uses the same value for both arguments of the two-argument overload.
        /// </summary>
        public void setOnClick(string value) {
            setOnClick(value, value);
        }
    }
}
