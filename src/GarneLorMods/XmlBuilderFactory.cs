/*
 * Builds an XML document from a page's metadata and the user's input, then folds it back into the
 * input map. CombinPrams is the entry point. When the metadata has an xmlBuilder action,
 * ViewsToXML assembles the root and child tags, an optional form score element, elements taken
 * from data values (PramsToXML, ListViewToXML) and question nodes from form pages (FormsToXML).
 * The result is stored under one key of data, and RemoveCombined then deletes the keys that were
 * consumed. Parameter lists are flat token arrays read as name/value pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using LandeTec.Application.ActionLogic;
using LandeTec.Application.FormFactory;
using LandeTec.Ui.Dynamic;

namespace LandeTec.GarneLorMods
{
    public class XmlBuilderFactory
    {

        /// <summary>
        /// Used when xmlBuilder names neither the data key (pramname) nor the document root
        /// (rootnode).
        /// </summary>
        public const string DEFAULT_ROOT_NODE_NAME = "root";
        /// <summary>
        /// Also the parameter name under which the xmlBuilder and form actions give a child
        /// element's name.
        /// </summary>
        public const string DEFAULT_CHILD_NODE_NAME = "child";

        /// <summary>
        /// Creates the XML CDI file to send
        /// </summary>
        /// <param name="metaData">The meta data</param>
        /// <param name="data">The user input data</param>
        /// <returns></returns>
        public static Dictionary<string, string> CombinPrams(MetaData metaData, Dictionary<string, string> data)
        {
            // The XML is written into data before RemoveCombined runs, because ViewsToXML reads
            // the very keys that are then removed. The map passed in is changed in place and also
            // returned.
            if (metaData.getActionList().ContainsKey("xmlBuilder"))
            {
                var prams = ActionRoute.GetSubActions(metaData.getActionList()["xmlBuilder"]);
                // The data key comes from pramname, while ViewsToXML names the document root from
                // rootnode; the two are read independently.
                string rootNode = prams.ContainsKey("pramname") ? prams["pramname"] : DEFAULT_ROOT_NODE_NAME;
                string addScoreNode = null;
                if (prams.ContainsKey("addFormScore"))
                {
                    addScoreNode = AddFormScoure(ActionRoute.GetPrams(prams["addFormScore"]));
                }
                    


                // An existing value under that key is overwritten.
                if (data.ContainsKey(rootNode))
                {
                    data[rootNode] = ViewsToXML(metaData, data, addScoreNode);
                }
                else
                {
                    data.Add(rootNode, ViewsToXML(metaData, data, addScoreNode));
                }
            }

            return metaData.getActionList().ContainsKey("xmlBuilder") ? RemoveCombined(metaData, data) : data;
        }

        /// <summary>
        /// Converts the Meta Data List into XML format
        /// </summary>
        /// <param name="metaData">The meta data</param>
        /// <param name="data">The user input data</param>
        /// <param name="addFormScoreNode">The xml for form score node</param>
        /// <returns></returns>
        private static string ViewsToXML(MetaData metaData, Dictionary<string, string> data, string addFormScoreNode = null)
        {
            string xml = "";
            // Output order: root, optional child, form score, data-driven elements, form
            // questions, then the closing tags in reverse order.
            if (metaData.getActionList().ContainsKey("xmlBuilder"))
            {
                var prams = ActionRoute.GetSubActions(metaData.getActionList()["xmlBuilder"]);
                string rootNode = prams.ContainsKey("rootnode") ? prams["rootnode"] : DEFAULT_ROOT_NODE_NAME;
                string childNode = prams.ContainsKey(DEFAULT_CHILD_NODE_NAME) ? prams[DEFAULT_CHILD_NODE_NAME] : "";

                xml += AddOpenTags(rootNode,childNode);

                if(addFormScoreNode != null)
                {
                    xml += addFormScoreNode;
                }

                if (prams.ContainsKey("data"))
                {
                    var parms = ActionRoute.GetPrams(prams["data"]);
                    xml += PramsToXML(parms, data);
                }

                if (metaData.getActionList().ContainsKey("form"))
                {
                    var formPrams = ActionRoute.GetSubActions(metaData.getActionList()["form"]);

                    if (formPrams.ContainsKey(DEFAULT_CHILD_NODE_NAME))
                    {

                        // A child named by the form action replaces the one from xmlBuilder. The
                        // open child is closed and the new one opened, so the final AddCloseTags
                        // closes the form's child. An empty form child closes the old one without
                        // opening another.
                        if (!String.IsNullOrEmpty(childNode))
                        {
                            xml += ("</" + childNode + ">");
                        }

                        childNode = formPrams[DEFAULT_CHILD_NODE_NAME];
                        if (!String.IsNullOrEmpty(childNode))
                        {
                            xml += ("<" + childNode + ">");
                        }
                    }

                    if (formPrams.ContainsKey("get"))
                    {
                        var getPrams = ActionRoute.GetPrams(formPrams["get"]);
                        xml += FormsToXML(getPrams);
                    }
                    
                }

                xml += AddCloseTags(rootNode, childNode);
            }
            else
            {
                Utilities.Log("Failed to find Action: xmlBuilder Tag: "+ metaData.Tag+" Page: "+metaData.page.Name);
            }
            return xml;
        }

        /// <summary>
        /// Reads props as pairs. page followed by a name switches to that page of the current
        /// application; nodename followed by a name writes that element holding the page's total
        /// form score. ['page','P2','nodename','score'] gives &lt;score&gt;…&lt;/score&gt; with
        /// P2's total. Other tokens are stepped over one at a time.
        /// </summary>
        private static string AddFormScoure(string[] props)
        {
            string xml = ""; ;

            Page currentPage = GarnelorXamarinApplication.Instance.getCurrentPage();
            for(int i =0; i < props.Length; i++)
            {
                switch (props[i])
                {
                    case "page":
                        currentPage = currentPage.ContentApplication.getPageL(props[++i]);
                        break;
                    case "nodename":
                        // When currentPage is null, for instance after a page lookup returned
                        // null, no score element is written.
                        if (currentPage != null)
                        {
                            String nodeName = props[++i];
                            xml += "<"+nodeName+">" + currentPage.form.GetTotleFormScore() + "</"+nodeName+">";
                        }
                        break;
                }
            }

            return xml;
        }

        /// <summary>
        /// Converts Form data to XML format
        /// </summary>
        /// <param name="toGet">Array of Prams</param>
        /// <returns></returns>
        private static string FormsToXML(string[] toGet)
        {
            // Reads toGet as pairs. page or getPage is followed by a page name looked up through
            // the current page's ContentApplication; any other name is logged and its value
            // skipped. On each named page, every raw data row with a control name and a code is
            // turned into a question node by the page's form. The control entry wins over
            // controlType.
            Page currentPage = GarnelorXamarinApplication.Instance.getCurrentPage();
            Page page = GarnelorXamarinApplication.Instance.getCurrentPage();
            VC_FormFactory formFact = null;

            string xml = "";

            for (int i = 0; i < toGet.Length; i++)
            {

                switch (toGet[i])
                {
                    case "getPage":
                    case "page":

                        page = currentPage.ContentApplication.getPageL(toGet[++i]);
                        if (page != null)
                        {
                            formFact = page.form;


                            var dataList = formFact.GetAllRawDataWithControlType(null);
                            foreach (var fr in dataList)
                            {
                                var DataNodes = fr.FirstLvlNodes;
                                String xmlString = "";
                                formFact.answerNum = 1;
                                xmlString = DataNodes.ContainsKey("controlType") ? DataNodes["controlType"] : xmlString;
                                xmlString = DataNodes.ContainsKey("control") ? DataNodes["control"] : xmlString;

                                if (!String.IsNullOrEmpty(xmlString) && DataNodes.ContainsKey("code"))
                                {
                                    // Rows in a section that the form tracks are written only
                                    // while that section is visible; rows with no section, or a
                                    // section missing from storedSections, are written.
                                    if (!String.IsNullOrEmpty(fr.SectionOID) && formFact.storedSections.ContainsKey(fr.SectionOID) )
                                    {
                                        if (formFact.storedSections[fr.SectionOID].IsVisible)
                                        {
                                            xml += formFact.GetQuestionXMLNode(xmlString, DataNodes);
                                        }
                                    }
                                    else
                                    {
                                        xml += formFact.GetQuestionXMLNode(xmlString, DataNodes);
                                    }
                                   
                                }
                            }
                        }
                        break;

                    default:
                        Utilities.Log("No case for " + toGet[i] + " in FormsToXML");
                        i++;
                        break;
                }

            }
                
            return xml;
        }

        /// <summary>
        /// Converts Prams to XML
        /// </summary>
        /// <param name="Keys">Array of prams</param>
        /// <param name="data">The user input data</param>
        /// <returns></returns>
        private static string PramsToXML(string[] Keys, Dictionary<string, string> data)
        {
            // Token names match case-insensitively, and each takes the next token as its value.
            // rootnode and node open elements, closing the previous one of the same kind, and both
            // are closed at the end. key writes an element holding the escaped data value, or
            // nothing if missing. child and leaf only set names for later tokens.
            // ['rootnode','Obs','node','Vitals','key','hr'] with hr=72 gives
            // <Obs><Vitals><hr>72</hr></Vitals></Obs>.
            string xml = "";
            string rootNode = "";
            string node = "";
            string dataType = "";
            string childNode = "";
            string leaf = "";
            for (int i = 0; i < Keys.Length; i++)
            {
                switch (Keys[i].ToLower())
                {
                    case "listkey":
                        dataType = Keys[++i];
                        if (data.ContainsKey(dataType))
                        {
                            // Uses the child and leaf names set so far, so those tokens must come
                            // before listkey.
                            xml += ListViewToXML(data[dataType], childNode, leaf);
                        }else
                        {
                            // A listkey whose value is not in data adds nothing.
                            continue;
                        }
                        break;
                    case "rootnode":
                        if (String.IsNullOrEmpty(rootNode))
                        {
                            rootNode = Keys[++i];
                            xml += "<" + rootNode + ">";
                        }
                        else
                        {
                            xml += "</" + rootNode + ">";
                            rootNode = Keys[++i];
                            if (!String.IsNullOrEmpty(rootNode))
                            {
                                xml += "<" + rootNode + ">";
                            }
                        }
                        break;
                    case "child":
                        childNode = Keys[++i];
                        break;
                    case "leaf":
                        leaf = Keys[++i];
                        break;
                    case "node":
                        if (!String.IsNullOrEmpty(node))
                        {
                            xml += "</" + node + ">";
                        }
                        node = Keys[++i];
                        if (String.IsNullOrEmpty(node))
                        {
                            // An empty node value closes the current node without opening another;
                            // the final close is then skipped because node is empty.
                            continue;
                        }
                        else
                        {
                            xml += "<" + node + ">";
                        }
                        break;
                    case "key":
                        string key = Keys[++i];
                        string aliasKey = key;
                        if( !String.IsNullOrEmpty(leaf))
                        {
                            // A set leaf renames every later key element, while the value is still
                            // looked up under the original key.
                            aliasKey = leaf;
                        }

                        xml += "<" + aliasKey + ">";
                        if (data.ContainsKey(key))
                        {
                            // SecurityElement.Escape turns < > & " and ' into entities, so the
                            // value stays text inside the element.
                            xml += SecurityElement.Escape(data[key]);
                        }

                        xml += "</" + aliasKey + ">";
                        break;
                    default:
                        // Unrecognised names skip their value token too, which keeps the pairs
                        // aligned.
                        i++;
                        break;

                }
            }

            if (!String.IsNullOrEmpty(node))
            {
                xml += "</" + node + ">";
            }

            if (!String.IsNullOrEmpty(rootNode))
            {
                xml += "</" + rootNode + ">";
            }

            return xml;
        }

        /// <summary>
        /// Converts the List into XML format
        /// </summary>
        /// <param name="rawData">The list data</param>
        /// <param name="childNode">The child node</param>
        /// <param name="leaf">The leaf node</param>
        /// <returns></returns>
        private static string ListViewToXML(string rawData, string childNode, string leaf)
        {
            // Splits rawData on '-' and wraps each piece in leaf, then in child when one is set.
            // 'a-b' with child item and leaf v gives <item><v>a</v></item><item><v>b</v></item>.
            // Empty or null rawData gives an empty string.
            string xml = "";

            string oNode = "";
            string cNode = "";
            
            if (!String.IsNullOrEmpty(childNode))
            {
                oNode = "<" + childNode + ">";
                cNode = "</" + childNode + ">";
            }


            if (!String.IsNullOrEmpty(rawData))
            {
                string[] vals = rawData.Split('-');

                List<string> smg = new List<string>(vals);

                foreach (string val in smg)
                {
                    xml = xml + oNode + "<" + leaf + ">" + val + "</" + leaf + ">" + cNode;
                }
            }

            return xml;
        }

        /// <summary>
        /// Removes the items from data that have beenusde to build the XML
        /// </summary>
        /// <param name="metaData">The meta data</param>
        /// <param name="data">The user input data</param>
        /// <returns></returns>
        private static Dictionary<string, string> RemoveCombined(MetaData metaData, Dictionary<string, string> data)
        {
            // Deletes the keys named in xmlBuilder's data list and in the form action's data list;
            // the form's get list used by FormsToXML is not consulted.
            var prams = ActionRoute.GetSubActions(metaData.getActionList()["xmlBuilder"]);
            if (prams.ContainsKey("data"))
            {
                var parms = ActionRoute.GetPrams(prams["data"]);
                data = RemoveKeys(parms, data);
            }

            if (metaData.getActionList().ContainsKey("form"))
            {
                var formPrams = ActionRoute.GetSubActions(metaData.getActionList()["form"]);
                if (formPrams.ContainsKey("data"))
                {
                    data = RemoveKeys(ActionRoute.GetPrams(formPrams["data"]), data);
                }
            }

            return data;
        }

        /// <summary>
        ///  Removes the items from data that have beenusde to build the XML
        /// </summary>
        /// <param name="Keys">Array of prams</param>
        /// <param name="data">The user input data</param>
        /// <returns></returns>
        private static Dictionary<string, string> RemoveKeys(string[] Keys, Dictionary<string, string> data)
        {
            // Same pair layout as PramsToXML. key and listkey remove their value's entry if
            // present. Any other name skips its value, so rootnode, node, child and leaf values
            // are never taken as keys.
            for (int i = 0; i < Keys.Length; i++)
            {
                switch (Keys[i].ToLower())
                {
                    case "listkey":
                    case "key":
                        string key = Keys[++i];
                        if (data.ContainsKey(key))
                        {
                            data.Remove(key);
                        }
                        break;

                    default:
                        i++;
                        break;

                }
            }

            return data;
        }

        /// <summary>
        /// Adds the XML Open tags
        /// </summary>
        /// <param name="root">The xml root node</param>
        /// <param name="child">The child node</param>
        /// <returns></returns>
        private static string AddOpenTags(string root, string child = "")
        {
            // The child opens inside root; AddCloseTags closes them in the reverse order.
            string xml = "<" + root + ">";

            if (!String.IsNullOrEmpty(child))
            {
                xml = xml + ("<" + child + ">");
            }

            return xml;
        }

        /// <summary>
        /// Adds the XML Close tags
        /// </summary>
        /// <param name="root">The xml root node</param>
        /// <param name="child">The child node</param>
        /// <returns></returns>
        private static string AddCloseTags(string root, string child = "")
        {
            string xml = "";

            if (!String.IsNullOrEmpty(child))
            {
                xml = xml + ("</" + child + ">");
            }

            xml = xml + ("</" + root + ">");

            return xml;
        }

    }
}
