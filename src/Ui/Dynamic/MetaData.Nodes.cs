/*
 * Builds and updates a dynamic page's data from XML replies and action settings. LoadNodes parses
 * the elements named NodeName into the indexed nodes dictionary, which getPopupNode and
 * setValueToSend later search, and setUserOptions fills nodesRootUserOption for
 * getUserOptionValue. SetNodeDefalutsKeys and SetKeyData copy fields from the GrathData tree into
 * a page's saved data, and Logic gathers answers from external nodes and saved data for
 * FormAnswers. Most settings come from ActionList sub-actions whose parameter lists, split by
 * ActionRoute.GetPrams, are walked as keyword/value pairs, so each step must consume exactly two
 * tokens. readSignInReply, UpdateGroupItem and getGroupListArray handle the sign-in reply, list
 * selection and list group headers.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Linq;

using Xamarin.Forms;
using LandeTec.Application.ActionLogic;
using LandeTec.Application.FormFactory;

using LandeTec.nodes;
using System.Xml.Xsl;
using static LandeTec.GarneLorMods.VC_graths;


using LandeTec.Utilities;
using LandeTec.Ui.Controls;
namespace LandeTec.Ui.Dynamic
{
    public partial class MetaData
    {
        public static readonly string META_DATA = "metaData";
        public static readonly string NODE_NAME = "nodeName";
        public static readonly string PAGE_NAME = "pageName";
        public static readonly string TAG_NAME = "tagName";

        /// <summary>
        /// Walks the "limit" parameters as keyword/value pairs. "key" reads that saved-data entry
        /// from the current page context, "page" switches the context for later "key" pairs only,
        /// and "valueForAll" goes to sAllValue. For "page,P2,key,k" the result is P2's
        /// SavedData["k"]. Returns empty when there is no "limit" or no key is found; when several
        /// keys are found, the last one wins.
        /// </summary>
        private string LimitNode(Dictionary<string, string> LimitSub, out string sAllValue)
        {
            string value = "";

            sAllValue = "";

            if (LimitSub.ContainsKey("limit"))
            {
                string[] LimitParams = ActionRoute.GetPrams(LimitSub["limit"]);
                Page PageContext = page;
                for (int i = 0; i < LimitParams.Length; i++)
                {
                    switch (LimitParams[i])
                    {
                        case "key":
                            // The ++i consumes the key name even when it is missing, so the next
                            // pair stays aligned and value keeps its earlier result.
                            if (!PageContext.SavedData.ContainsKey(LimitParams[++i]))
                            {
                                continue;
                            }
                            value = PageContext.SavedData[LimitParams[i]];
                            continue;
                        case "page":
                            PageContext = page.ContentApplication.getPageL(LimitParams[++i]);
                            continue;

                        case "valueForAll":
                            sAllValue = LimitParams[++i];
                            continue;
                    }
                    // An unknown keyword skips itself and the token after it, because this step
                    // and the loop increment each move i by one.
                    i++;
                }
            }
            return value;
        }

        /// <summary>
        /// Adds one auto-height row plus CollToAdd equal star-width columns, and returns the same
        /// grid instance. A count of zero or less adds only the row. Columns accumulate across
        /// calls.
        /// </summary>
        private Grid AddRowColl(Grid grid, int CollToAdd)
        {
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            for (int i = 0; i < CollToAdd; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            }
            return grid;
        }

        /// <summary>
        /// Depth-first search by element name. A matching node is stored in parentGrathNode and its
        /// own children are not searched, but the walk goes on through the other branches, so a
        /// later match overwrites an earlier one. Nothing is reset when no name matches, so
        /// parentGrathNode keeps its previous value.
        /// </summary>
        private void MoveToNode(XmlNode parentNode, string nodeName)
        {
            if (parentNode.Name == nodeName)
            {
                parentGrathNode = parentNode;
                return;
            }
            if (parentNode.HasChildNodes)
            {
                foreach (XmlNode cNode in parentNode.ChildNodes)
                {
                    MoveToNode(cNode, nodeName);
                }
            }
            foreach (XmlNode cNode in parentNode)
            {
                MoveToNode(cNode, nodeName);
            }
        }

        /// <summary>
        /// Reads the SetDefaultNodes sub-actions. It optionally removes keys through
        /// page.RemoveKey, then uses the nodeKey field of node to find the matching child in
        /// GrathData, applies the "data" steps to that child and the "root" steps to node itself.
        /// It returns the returnStr field, taken from node when "root" is present and otherwise
        /// from the found child. It returns empty when SetDefaultNodes is absent or the field is
        /// missing.
        /// </summary>
        private string SetNodeDefalutsKeys(Dictionary<string, string> node)
        {
            string sValue = "";
            if (ActionList.ContainsKey("SetDefaultNodes"))
            {
                Dictionary<string, string> NodeDataLogic = ActionRoute.GetSubActions(ActionList, "SetDefaultNodes");
                if (NodeDataLogic.ContainsKey("removeKey"))
                {
                    page.RemoveKey(NodeDataLogic);
                }
                string returnValueKey = NodeDataLogic.ContainsKey("returnStr") ? NodeDataLogic["returnStr"] : "";
                string nodeKey = NodeDataLogic.ContainsKey("nodeKey") ? NodeDataLogic["nodeKey"] : "";

                // Without a "data" entry, the empty array makes SetKeyData do nothing for the
                // found node.
                string[] DataPath = NodeDataLogic.ContainsKey("data") ? ActionRoute.GetPrams(NodeDataLogic["data"]) : new string[] { };

                // When node has no nodeKey field, this new, unsearched XMLGrapthData is what the
                // later steps read.
                XMLGrapthData found = new XMLGrapthData();
                if (node.ContainsKey(nodeKey))
                {
                    found = FindNode(GrathData, nodeKey, node[nodeKey]);
                }
                sValue = found.node.ContainsKey(returnValueKey) ? found.node[returnValueKey] : sValue;
                SetKeyData(found, DataPath);

                if (NodeDataLogic.ContainsKey("root"))
                {
                    // After this swap, plain "display" and "data" steps read fields of node, while
                    // "leaf" steps still search the children of the child found above.
                    found.node = node;
                    SetKeyData(found, ActionRoute.GetPrams(NodeDataLogic["root"]));
                    sValue = node.ContainsKey(returnValueKey) ? node[returnValueKey] : sValue;
                }
            }
            return sValue;
        }

        /// <summary>
        /// Walks prams as keyword/value pairs, ignoring the keyword's case. "leaf" switches the
        /// source to the named child's fields, "page" switches the target page, and "key" sets the
        /// save key. "display" copies a source field into the display value only, while "data"
        /// copies it into both saved data and display. For "key,Name,data,first", the page gets
        /// Name set to the source's "first" field. Steps apply in order, so "key" and "page" must
        /// come before the copies they govern.
        /// </summary>
        private void SetKeyData(XMLGrapthData Nodes, string[] prams)
        {
            Dictionary<string, string> toUse = Nodes.node;
            if (prams.Length > 0)
            {
                Page PageToUse = page;
                string saveKey = "";
                for (int i = 0; i < prams.Length; i++)
                {
                    switch (prams[i].ToLower())
                    {
                        case "leaf":
                            string leafName = prams[++i];
                            // The source is reset before the search, so an unmatched leaf leaves
                            // an empty source and later copies find nothing. When several children
                            // match, the last one is used.
                            toUse = new Dictionary<string, string>();
                            if (Nodes.hasNods)
                            {
                                foreach (XMLGrapthData nod in Nodes.childNode)
                                {
                                    if (GarnelorXamarinApplication.strEq(nod.nodName, leafName, true))
                                    {
                                        toUse = nod.node;
                                    }
                                }
                            }
                            continue;
                        case "page":
                            PageToUse = page.ContentApplication.getPageL(prams[++i]);
                            continue;
                        case "key":
                            saveKey = prams[++i];
                            continue;
                        case "display":
                            if (saveKey.Length > 0)
                            {
                                if (toUse.ContainsKey(prams[++i]))
                                {
                                    PageToUse.setSaveDataDisplay(saveKey, toUse[prams[i]]);
                                }
                            }
                            else
                            {
                                // The ++i inside the message consumes the value token, which keeps
                                // the pairs aligned. prams[i] is read before the increment because
                                // the concatenation is evaluated left to right.
                                LandeTec.GarneLorMods.Utilities.Log("SetDefaultNodes: missing key for Case: " + prams[i] + " Value: " + prams[++i] + " on Page: " + page.Name + " Tag: " + Tag);
                            }
                            continue;
                        case "data":
                            if (saveKey.Length > 0)
                            {
                                if (toUse.ContainsKey(prams[++i]))
                                {
                                    PageToUse.setSaveData(saveKey, toUse[prams[i]]);
                                    PageToUse.setSaveDataDisplay(saveKey, toUse[prams[i]]);
                                }
                            }
                            else
                            {
                                LandeTec.GarneLorMods.Utilities.Log("SetDefaultNodes: missing key for Case: " + prams[i] + " Value: " + prams[++i] + " on Page: " + page.Name + " Tag:" + Tag);
                            }
                            continue;
                        default:
                            // An unknown keyword is logged and its value is skipped, so the walk
                            // goes on with the next pair.
                            LandeTec.GarneLorMods.Utilities.Log("SetDefaultNodes: Error handler for Case: " + prams[i] + " Value: " + prams[++i] + " on Page: " + page.Name + " Tag:" + Tag);
                            continue;
                    }
                }
            }
        }

        /// <summary>
        /// Searches only the direct children of TempNode, not deeper levels. It returns the last
        /// child whose key field matches value under strEq with its flag set, or a new
        /// XMLGrapthData when none matches.
        /// </summary>
        private XMLGrapthData FindNode(XMLGrapthData TempNode, string key, string value)
        {
            XMLGrapthData Found = new XMLGrapthData();
            if (TempNode.hasNods)
            {
                foreach (XMLGrapthData cNode in TempNode.childNode)
                {
                    if (cNode.node.ContainsKey(key) && GarnelorXamarinApplication.strEq(cNode.node[key], value, true))
                    {
                        Found = cNode;
                    }
                }
            }
            return Found;
        }

        /// <summary>
        /// Replaces nodes with one field dictionary per element named NodeName. Each dictionary
        /// maps child element names, without namespace, to their text. Input that is null or at
        /// most one character long leaves the current nodes untouched.
        /// </summary>
        private void LoadNodes(string xml)
        {
            if (xml != null && xml.Length > 1)
            {
                nodes = new Dictionary<int, Dictionary<string, string>>();
                XDocument doc = XDocument.Parse(xml);

                // Tries the document namespace first; the unqualified name is the fallback when no
                // namespaced element matches.
                var query = doc.Root.Descendants(LandeTec.Utilities.Soap.GetNameSpace(doc) + NodeName).Select(r => r.Elements()).ToList();
                if (query.Count < 1)
                {
                    query = doc.Root.Descendants(NodeName).Select(r => r.Elements()).ToList();
                }
                foreach (var search in query)
                {
                    Dictionary<string, string> node = new Dictionary<string, string>();
                    foreach (var item in search)
                    {
                        // When a child element name repeats, only its first occurrence is kept.
                        // The check uses the local name, without any namespace.
                        if (!node.ContainsKey(item.Name.LocalName))
                        {
                            string keyName = item.Name.ToString();
                            // Strips the "{namespace}" prefix, so "{ns}firstName" becomes
                            // "firstName". A name without '}' gives LastIndexOf -1, so the start
                            // is 0 and the name stays whole.
                            keyName = keyName.Substring(keyName.LastIndexOf('}') + 1, keyName.Length - (keyName.LastIndexOf('}') + 1));
                            node.Add(keyName, item.Value);
                        }
                    }
                    // Using the count before the add gives keys 0, 1, 2 and so on in document
                    // order.
                    nodes.Add(nodes.Count, node);
                }
            }
        }

        /// <summary>
        /// Chooses the target form, builds an answer dictionary from "loadAwswers", optionally
        /// saves the method parameters through the manager, and submits the answers with
        /// FormAnswers. The form defaults to the current page's form. "setPage" switches the
        /// application page and takes the new page's form, and "saveToPage" is checked afterwards,
        /// so it wins when both are given and the named page exists. Nothing is submitted unless
        /// both "loadEx" and "getex" are present.
        /// </summary>
        public void Logic()
        {
            VC_FormFactory temp = page.form;
            if (ActionList.ContainsKey("option"))
            {
                Dictionary<string, string> optionVals = ActionRoute.GetSubActions(ActionList, "option");
                if (optionVals.ContainsKey("setPage"))
                {
                    page.ContentApplication.setPage(optionVals["setPage"]);
                    temp = page.ContentApplication.getPage().form;
                }
                if (optionVals.ContainsKey("saveToPage"))
                {
                    Page temp2 = page.ContentApplication.getPageL(optionVals["saveToPage"]);
                    if (temp2 != null)
                    {
                        temp = temp2.form;
                    }
                }
            }
            if (ActionList.ContainsKey("loadAwswers"))
            {
                Dictionary<string, string> loadVals = ActionRoute.GetSubActions(ActionList, "loadAwswers");
                if (loadVals.ContainsKey("loadEx") && loadVals.ContainsKey("getex"))
                {
                    string[] exKeys = ActionRoute.GetPrams(loadVals["getex"]);
                    Dictionary<string, string> nodeExKeys = new Dictionary<string, string>();
                    nodeExKeys = page.getExtranalNodes(exKeys);

                    string[] keys = ActionRoute.GetPrams(loadVals["loadEx"]);
                    Dictionary<string, string> node = new Dictionary<string, string>();
                    string funct = "";
                    // loadEx holds destination/source pairs plus "method,name". For
                    // "method,save,Name,first", funct becomes "save" and Name takes "first" from
                    // the external nodes, else from saved data, else the literal "first".
                    for (int i = 0; i < keys.Length; i++)
                    {
                        if (keys[i].Equals("method"))
                        {
                            funct = keys[++i];
                        }
                        else if (nodeExKeys.ContainsKey(keys[i + 1]))
                        {
                            node.Add(keys[i], nodeExKeys[keys[++i]]);
                        }
                        else if (page.SavedData.ContainsKey(keys[i + 1]))
                        {
                            node.Add(keys[i], page.SavedData[keys[++i]]);
                        }
                        else if (GarnelorXamarinApplication.strEq(keys[i + 1], "formvOID", true))
                        {
                            if (loadVals.ContainsKey("getFormVoid"))
                            {
                                string[] Where = ActionRoute.GetPrams(loadVals["getFormVoid"]);
                                if (Where.Length > 0)
                                {
                                    if (GarnelorXamarinApplication.strEq(Where[0], "page", true))
                                    {
                                        Page temp2 = page.ContentApplication.getPage(Where[1]);
                                        node.Add(keys[i], temp2.form.vOID);
                                        // continue bypasses the ++i used by the other branches, so
                                        // the source token is skipped here by hand.
                                        i++;
                                        continue;
                                    }
                                }
                            }
                            node.Add(keys[i], keys[++i]);
                        }
                        else
                        {
                            node.Add(keys[i], keys[++i]);
                        }
                    }
                    Dictionary<string, string> Details = new Dictionary<string, string>();
                    // Without "details", an empty dictionary is passed on to both calls below.
                    if (ActionList.ContainsKey("details")) Details = ActionRoute.GetSubActions(ActionList, "details");
                    if (ActionList.ContainsKey("manager"))
                    {
                        Dictionary<string, string> managerUpdate = ActionRoute.GetSubActions(ActionList, "manager");
                        if (managerUpdate.ContainsKey("SaveMethodPrams"))
                        {
                            // The manager save runs before FormAnswers and receives the same
                            // method, answers, form and details.
                            ManagerRoute.SaveMethodPrams(managerUpdate["SaveMethodPrams"],
                                                        funct,
                                                        node,
                                                        temp,
                                                        Details);
                        }
                    }
                    VcareCore.FormAnswers(funct,
                                        node,
                                        temp,
                                        Details);
                }
            }
            // The refresh comes after the answers are submitted, so the page set by "setPage" is
            // redrawn with the submitted state.
            if (ActionList.ContainsKey("option"))
            {
                if (ActionRoute.GetSubActions(ActionList, "option").ContainsKey("setPage"))
                {
                    page.ContentApplication.RefreshPage(true);
                }
            }
        }

        /// <summary>
        /// Always clears the form first. An HTML reply therefore leaves the form empty, and only
        /// other replies get the details applied and the questions loaded.
        /// </summary>
        private void DisplayQuestions(string xml)
        {
            page.form.ClearForm();
            if (!xml.Contains("<html>"))
            {
                if (ActionList.ContainsKey("details"))
                {
                    page.form.UpdateDetails(ActionRoute.GetSubActions(ActionList, "details"));
                }
                page.form.LoadQuestionResponse(xml);
            }
        }

        /// <summary>
        /// Scans each child of nodesRootUserOption in the dictionary's enumeration order. For the
        /// first child whose value at path equals matchVal exactly, it returns that child's value
        /// at sValuePath and sets bFound. Otherwise it returns empty with bFound false.
        /// </summary>
        public string getUserOptionValue(string path, string matchVal, string sValuePath, out bool bFound)
        {
            string sReturn = "";
            bFound = false;
            foreach (KeyValuePair<string, VCXMLNode> aChild in nodesRootUserOption.oChildren)
            {
                VCXMLNode chiledNode = aChild.Value.getNode(path);
                if (chiledNode != null)
                {
                    if (chiledNode.getValue() == matchVal)
                    {
                        sReturn = aChild.Value.getNode(sValuePath).getValue();
                        bFound = true;
                        break;
                    }
                }
            }
            return sReturn;
        }

        /// <summary>
        /// Converts only the first element named userOptionNodeName, searched with the document
        /// namespace and with no unqualified fallback. nodesRootUserOption is replaced before the
        /// conversion, so after a logged failure it holds the new node, not the earlier one.
        /// </summary>
        private void setUserOptions(string xml)
        {
            if (xml != null && xml.Length > 1)
            {
                XDocument doc = XDocument.Parse(xml);

                var query = doc.Root.Descendants(LandeTec.Utilities.Soap.GetNameSpace(doc) + userOptionNodeName);
                if (query.Count() > 0)
                {
                    XElement nodeItem = query.First();
                    nodesRootUserOption = new VCXMLNode();
                    try
                    {
                        nodesRootUserOption.setValue(nodeItem);
                    }
                    catch
                    {
                        LandeTec.GarneLorMods.Utilities.Log(string.Format("Failed to convert Node: {0} to VCXML", nodeItem.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Joins the text of every NodeName element in document order and hands it to the view
        /// named by Tag. The view is chosen by Type, ignoring case: "webview" or "pfdview". Any
        /// other Type shows nothing.
        /// </summary>
        private void DisplayResponse(string xml)
        {
            if (xml != null && xml.Length > 1)
            {
                XDocument doc = XDocument.Parse(xml);

                var query = doc.Root.Descendants(LandeTec.Utilities.Soap.GetNameSpace(doc) + NodeName);

                string res = "";
                foreach (var searchItem in query)
                {
                    res += searchItem.Value;
                }
                switch (Type.ToLower())
                {
                    case "webview":
                        page.UpdateWebView(Tag, res);
                        break;
                    case "pfdview":
                        page.UpdatePDFView(Tag, res);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the last stored node that has value in any of its fields. This is the stored
        /// dictionary itself, so changes to it also change nodes. When nothing matches, a new empty
        /// dictionary is returned.
        /// </summary>
        public Dictionary<string, string> getPopupNode(string value)
        {
            Dictionary<string, string> node = new Dictionary<string, string>();

            foreach (int key in nodes.Keys)
            {
                if (nodes[key].ContainsValue(value))
                {
                    node = nodes[key];
                }
            }
            return node;
        }

        /// <summary>
        /// For a "picker", str is the displayed text. The node whose toDisplay field matches it
        /// supplies its toSend field, and the last match wins. If nothing matches, ValueToSend is
        /// left unchanged. With no nodes loaded, the page's current value for Tag is used instead.
        /// Any other Type sends str as is.
        /// </summary>
        public void setValueToSend(string str)
        {
            if (GarnelorXamarinApplication.strEq(Type, "picker", true))
            {
                if (nodes.Count > 0)
                {
                    foreach (int key in nodes.Keys)
                    {
                        if (nodes[key].ContainsKey(toDisplay) && GarnelorXamarinApplication.strEq(nodes[key][toDisplay], str, true))
                        {
                            if (nodes[key].ContainsKey(toSend))
                            {
                                ValueToSend = nodes[key][toSend];
                            }
                        }
                    }
                }
                else
                {
                    ValueToSend = page.getValueForTag(Tag);
                    return;
                }
            }
            else
            {
                ValueToSend = str;
            }
        }

        /// <summary>
        /// Finds the tapped item by Item.id in every group, flips its selection on both the wrapper
        /// and the item, writes it back into its slot, and records its position in cGroupIndex as
        /// group index then item index.
        /// </summary>
        public void UpdateGroupItem(WrappedSelection<ListViewData> GroupItem)
        {
            // With "multiselect" in "meta", toggle is true and only the tapped item flips.
            // Without "multiselect" in a present "meta", toggle is false, and every other item is
            // cleared and given the fixed unselected image.
            bool toggle = true;
            if (ActionList.ContainsKey("meta"))
            {
                toggle = ActionRoute.GetSubActions(ActionList, "meta").ContainsKey("multiselect");
            }
            for (int iGroup = 0; iGroup < GroupItems.Length; iGroup++)
            {
                GroupedListViewDataModel group = GroupItems[iGroup];

                for (int i = 0; i < group.Count; i++)
                {
                    if (group[i].Item.id == GroupItem.Item.id)
                    {
                        bool bVal = !GroupItem.IsSelected;
                        GroupItem.IsSelected = bVal;
                        GroupItem.Item.IsSelected = bVal;

                        group[i] = GroupItem;
                        cGroupIndex[0] = iGroup;
                        cGroupIndex[1] = i;
                    }
                    else if (!toggle)
                    {
                        if (group[i].Item.id != GroupItem.Item.id)
                        {
                            var tmp = GroupItems[iGroup][i];
                            tmp.IsSelected = false;
                            tmp.Item.IsSelected = false;
                            tmp.Item.select = ImageTransform.GetImageSource("iVBORw0KGgoAAAANSUhEUgAAADIAAAAyCAYAAAAeP4ixAAAABmJLR0QA/wD/AP+gvaeTAAAACXBIWXMAAA7EAAAOxAGVKw4bAAAAB3RJTUUH4QQRFxEyjo4z2AAAAWdJREFUaN7tmLGNwyAUhn8IFUO4YwM2iOTWhXt3nsEzZJgUDJBJqLDkFagw76pIySW6kx3HubPfJz1R2IA+83jCAAzDMAzDbAcxp5Nzjs7nM7z3SCnNnlwpBWMM6rpGVVViVZGu6+hyuQAAtNZQSs2ePKWEGCMA4Hg84nQ6iVWWzzlH1loqy5JCCLQEIQQqy5KsteSco1VEmqYhay2FECilRDnnyTGO412bUqIQAllrqWma2SKT8sJ7D601iqIAEUGI6Zlw7XNtpZQoigJaa3jvZ39kOTWnX9kTP4kppV4qHPLTZXMcx0XG+bjI4XDYhkjOeRsicwrGnxRZChbZjMhSuc0rwiLfIKJ9rsi7xVcTeXdx2OceefWo/c5fhEkixhjEGNH3PXLOIKKHuD0EPnv+7P2+7xFjhDFmHZG6rgEAbdtiGAYIIR5CSnm3L36LYRjQtu3d+Lu+RdnMvRbDMAzDMAzDMP+OL+KTT/t5dy01AAAAAElFTkSuQmCC");
                            group[i] = tmp;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses the reply with XmlDocument and walks it from the document element. A null reply
        /// or one at most one character long is ignored, and malformed XML makes LoadXml throw.
        /// </summary>
        private void readSignInReply(string data)
        {
            if (data != null && data.Length > 1)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(data);

                XmlNode val = doc.DocumentElement;
                setupLogin(val);
            }
        }

        /// <summary>
        /// Recursive walk over child nodes. A "signIn…Result" or "signIn…Response" node with text
        /// "true" marks the login, cleans and resets the registered app's home page, and refreshes;
        /// this needs a registered APP_NAME and throws when Instance is null. "false" and
        /// "errorCode" raise alerts, and "sessionId" stores the session and user. Each return ends
        /// only the current level, so the parent's loop goes on with the next sibling.
        /// </summary>
        private void setupLogin(XmlNode root)
        {
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.Name.Contains("signIn") && (node.Name.Contains("Result") || node.Name.Contains("Response")))
                {
                    if (node.InnerText == "true")
                    {
                        if (GarnelorXamarinApplication.Instance != null)
                        {
                            if (GarnelorXamarinApplication.GarnelorApplications != null && GarnelorXamarinApplication.GarnelorApplications.ContainsKey(Settings.APP_NAME))
                            {
                                LandeTec.Utilities.Soap.HasLoggedIn = true;
                                GarnelorXamarinApplication.GarnelorApplications[Settings.APP_NAME].CleanPage(GarnelorXamarinApplication.GarnelorApplications[Settings.APP_NAME].homePage);
                                GarnelorXamarinApplication.GarnelorApplications[Settings.APP_NAME].setHomePage();
                                GarnelorXamarinApplication.Instance.RefreshPage(true);
                            }
                        }
                        else
                        {
                            throw new System.InvalidOperationException("VCareAppMain.main has not been set, operation cannot complete");
                        }
                    }
                }
                // Only the exact name "signInResponse" raises this alert; other sign-in names with
                // "false" are ignored.
                if (node.Name == "signInResponse" && node.InnerText == "false")
                {
                    page.DisplayAlert("Failed to signin", "user name or password is incorrect", "Ok");
                }
                else if (node.Name == "errorCode")
                {
                    page.DisplayAlert("Failed to signin", "Failed to communicate with VCare, please contact your System Administrator", "Ok");
                    // The whole inner XML of the current root is logged to help diagnose the
                    // failed exchange.
                    LandeTec.GarneLorMods.Utilities.Log("Failed to correctly communicate with VCare on login: " + root.InnerXml);
                    return;
                }
                if (node.Name == "sessionId")
                {
                    // The session is stored before the user is saved, and the user id is then read
                    // back with the same credentials.
                    Settings.SESSION = node.InnerText;
                    LandeTec.Database.DatabaseHelper.Instance.SaveUser(Settings.USER, Settings.PASSWORD);
                    Settings.USER_id = LandeTec.Database.DatabaseHelper.Instance.getUserID(Settings.USER, Settings.PASSWORD);
                    return;
                }
                if (node.HasChildNodes)
                {
                    setupLogin(node);
                }
            }
        }

        /// <summary>
        /// Unless allowMultiple is set, LastUpdated is moved two seconds past the current local
        /// time.
        /// </summary>
        private void updateWait()
        {
            if (allowMultiple)
            {
                return;
            }
            LastUpdated = DateTime.Now.AddSeconds(2);
        }

        /// <summary>
        /// By default there are 38 headers: A to Z, 0 to 9, a space and an empty title. A
        /// "ListGroup" config replaces them with one header per parameter pair plus a final default
        /// header. For "A,x,B,y", the array has 4/2+1 = 3 slots, holding A, B and the default.
        /// </summary>
        private GroupedListViewDataModel[] getGroupListArray()
        {
            GroupedListViewDataModel[] myGroups = {
                        new GroupedListViewDataModel("A"),
						new GroupedListViewDataModel("B"),
						new GroupedListViewDataModel("C"),
						new GroupedListViewDataModel("D"),
						new GroupedListViewDataModel("E"),
						new GroupedListViewDataModel("F"),
						new GroupedListViewDataModel("G"),
						new GroupedListViewDataModel("H"),
						new GroupedListViewDataModel("I"),
						new GroupedListViewDataModel("J"),
						new GroupedListViewDataModel("K"),
						new GroupedListViewDataModel("L"),
						new GroupedListViewDataModel("M"),
						new GroupedListViewDataModel("N"),
						new GroupedListViewDataModel("O"),
						new GroupedListViewDataModel("P"),
						new GroupedListViewDataModel("Q"),
						new GroupedListViewDataModel("R"),
						new GroupedListViewDataModel("S"),
						new GroupedListViewDataModel("T"),
						new GroupedListViewDataModel("U"),
						new GroupedListViewDataModel("V"),
						new GroupedListViewDataModel("W"),
						new GroupedListViewDataModel("X"),
						new GroupedListViewDataModel("Y"),
						new GroupedListViewDataModel("Z"),

						new GroupedListViewDataModel("0"),
						new GroupedListViewDataModel("1"),
						new GroupedListViewDataModel("2"),
						new GroupedListViewDataModel("3"),
						new GroupedListViewDataModel("4"),
						new GroupedListViewDataModel("5"),
						new GroupedListViewDataModel("6"),
						new GroupedListViewDataModel("7"),
						new GroupedListViewDataModel("8"),
						new GroupedListViewDataModel("9"),

						new GroupedListViewDataModel(" "),
						new GroupedListViewDataModel("")
                    };
            if (ActionList.ContainsKey("config"))
            {
                Dictionary<string, string> ConfigPrams = ActionRoute.GetSubActions(ActionList, "config");
                if (ConfigPrams.ContainsKey("ListGroup"))
                {
                    string[] paramCongList = ActionRoute.GetPrams(ConfigPrams["ListGroup"]);
                    myGroups = new GroupedListViewDataModel[(paramCongList.Length / 2) + 1];
                    int j = 0;
                    for (int i = 0; i < paramCongList.Length; i++)
                    {
                        // The i++ here plus the loop increment take only the first token of each
                        // pair as the header title.
                        myGroups[j] = new GroupedListViewDataModel(paramCongList[i++]);
                        j++;
                    }
                    if (ConfigPrams.ContainsKey("default"))
                    {
                        string[] paramCong = ActionRoute.GetPrams(ConfigPrams["default"]);
                        // The last slot gets the first "default" parameter, or a single space when
                        // "default" is absent.
                        myGroups[myGroups.Length - 1] = new GroupedListViewDataModel(paramCong[0]);
                    }
                    else
                    {
                        myGroups[myGroups.Length - 1] = new GroupedListViewDataModel(" ");
                    }
                }
            }
            return myGroups;
        }
    }
}
