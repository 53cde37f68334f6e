/*
 * Holds XML as nested ComplexObject trees. PopData parses a string with XmlDocument and fills the
 * tree recursively; getNode searches it depth first; MakeXML writes it back as element text. Each
 * object keeps its NodeName, its simple child elements as name-to-text pairs in LeafNodes, and its
 * compound child elements as ChildNodes. ComplexNode keeps the raw XML with either a config map or
 * a default node name, and serves named node maps from its Nodes dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace LandeTec.Ui.Dynamic
{
    public class ComplexNode
    {
        Dictionary<string, string> _Config = new Dictionary<string, string>();
        Dictionary<string, Dictionary<int, Dictionary<string, string>>> Nodes =
            new Dictionary<string, Dictionary<int, Dictionary<string, string>>>();
        private string DefalutNodeKey;
        private string RawXML;
        public ComplexNode(string XML, Dictionary<string, string> Config)
        {
            RawXML = XML;
            _Config = Config;
        }
        public ComplexNode(string XML, string NodeName)
        {
            RawXML = XML;
            DefalutNodeKey = NodeName;
        }
        /// <summary>
        /// Returns the stored map for the name, or a new empty map after logging when the name is
        /// absent, so callers never receive null.
        /// </summary>
        public Dictionary<int, Dictionary<string, string>> GetNodes(string NodeName = "")
        {
            Dictionary<int, Dictionary<string, string>> nodes = new Dictionary<int, Dictionary<string, string>>();
            // An empty name falls back to the constructor's node name. After the Config
            // constructor that key is null, and an empty name is looked up instead.
            NodeName = NodeName.Length < 1 ? (DefalutNodeKey ?? "") : NodeName;
            if (Nodes.ContainsKey(NodeName))
            {
                nodes = Nodes[NodeName];
            }
            else
            {
                LandeTec.GarneLorMods.Utilities.Log("class ComplexNode -> GetNodes", "XML node not found:" + NodeName);
            }
            return nodes;
        }
    }
    public class ComplexObject
    {
        public String type = "";
        public String NodeName = "";
        public Dictionary<String, String> LeafNodes = new Dictionary<String, String>();
        public List<ComplexObject> ChildNodes = new List<ComplexObject>();
        public ComplexObject()
        {

        }

        public bool HasChildNodes
        {
            get
            {
                return ChildNodes.Count > 0;
            }
        }

        public ComplexObject getNode(string NodeName)
        {
            return this.getNode(this, NodeName);
        }
        /// <summary>
        /// Depth-first search where a match found in one child stops the loop on the next
        /// iteration. When nothing matches, the last node visited comes back, so callers must
        /// compare its NodeName. Example: root A with leaf children B and C, searching C: Return
        /// goes A, then B, then C, and C is returned. Searching Z also returns C.
        /// </summary>
        private ComplexObject getNode(ComplexObject node, string LookingForNode)
        {
            ComplexObject Return = node;
            if (GarnelorXamarinApplication.strEq(node.NodeName, LookingForNode, true))
                Return = node;
            else if (node.HasChildNodes)
            {
                foreach (ComplexObject childNode in node.ChildNodes)
                {
                    // Once a recursive call finds a match, the next iteration returns that match
                    // instead of searching further.
                    if (!GarnelorXamarinApplication.strEq(Return.NodeName, LookingForNode, true))
                        Return = this.getNode(childNode, LookingForNode);
                    else
                        return Return;
                }
            }
            return Return;
        }
        public String MakeJSON()
        {
            return "";
        }
        public string MakeXML()
        {
            return this.MakeXML(this);
        }
        /// <summary>
        /// Writes leaf elements before child objects, and leaves in dictionary key order. Example:
        /// node a with leaf x = "1&lt;2" and an empty child b gives
        /// &lt;a&gt;&lt;x&gt;1&amp;lt;2&lt;/x&gt;&lt;b&gt;&lt;/b&gt;&lt;/a&gt;.
        /// </summary>
        private string MakeXML(ComplexObject node)
        {
            string xml = "<" + node.NodeName + ">";
            // add node data
            xml += this.MakeXMLNode(node);
            if (node.HasChildNodes)
            {
                foreach (ComplexObject cNode in node.ChildNodes)
                {
                    xml += this.MakeXML(cNode);
                }
            }
            xml = xml + "</" + node.NodeName + ">";
            return xml;
        }
        private string MakeXMLNode(ComplexObject node)
        {
            string nodexml = "";
            foreach (string NodeName in node.LeafNodes.Keys)
            {
                // make buidl node <node>data</node>
                nodexml += "<" + NodeName + ">" + EscapeText(node.LeafNodes[NodeName]) + "</" + NodeName + ">";
            }
            return nodexml;
        }
        /// <summary>
        /// Replaces the ampersand first, so the entities added afterwards are not escaped a second
        /// time.
        /// </summary>
        private static string EscapeText(string text)
        {
            return text == null ? "" : text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }
        /// <summary>
        /// Setting XmlResolver to null stops the parser from resolving external resources. Parse or
        /// fill errors are logged and not rethrown, so the object may be left partly filled.
        /// </summary>
        public void PopData(string xml)
        {
            try
            {
                XmlDocument XmlDoc = new XmlDocument();
                XmlDoc.XmlResolver = null;
                XmlDoc.Load(new StringReader(xml));
                PopXMLData(XmlDoc);
            }
            catch (Exception ex)
            {
                LandeTec.GarneLorMods.Utilities.Log("class ComplexObject -> PopData", "Exception populating XML Data message:" + ex.Message+" ,StackTrace"+ex.StackTrace, ex);
            }
        }
        /// <summary>
        /// Called with an XmlDocument, the root object takes the document's name, #document, and
        /// the top element is placed beneath it.
        /// </summary>
        public void PopXMLData(XmlNode Node)
        {
            this.popData(Node, this);
        }
        /// <summary>
        /// Errors are logged and the partly filled coNode is returned, so siblings read before the
        /// error are kept.
        /// </summary>
        private ComplexObject popData(XmlNode Node, ComplexObject coNode)
        {
            try
            {
                coNode.NodeName = Node.Name;

                // check to see if we have any children.
                if (Node.HasChildNodes)
                {


                    foreach (var nNode in Node.ChildNodes)
                    {
                        XmlNode node = (XmlNode)nNode;
                        // Text nodes count as children. For example, <a><b>1</b><c>2</c></a> has
                        // two children, so it becomes a child object.
                        if (node.HasChildNodes && node.ChildNodes.Count > 1)
                        {
                            //yes create child object
                            coNode.ChildNodes.Add(popData(node, new ComplexObject()));
                        }
                        else if (node.ChildNodes[0] != null && node.ChildNodes[0].HasChildNodes && node.ChildNodes[0].ChildNodes.Count > 1)
                        {
                            //yes create child object
                            coNode.ChildNodes.Add(popData(node, new ComplexObject()));
                        }
                        else
                        {
                            // A repeated element name keeps its first value, and the later
                            // siblings are still read.
                            if (!coNode.LeafNodes.ContainsKey(node.Name))
                                coNode.LeafNodes.Add(node.Name, node.InnerText == null ? "" : node.InnerText);
                        }
                    }
                }
                else
                {
                    // Reached only when the node passed in has no children at all. Recursive calls
                    // always receive nodes that have children, so this happens only on the
                    // top-level call, which stores the node as a leaf of itself.
                    coNode.LeafNodes.Add(Node.Name, Node.InnerText == null ? "" : Node.InnerText);
                }

            }
            catch (Exception ex)
            {
                LandeTec.GarneLorMods.Utilities.Log("class ComplexObject -> PopData", "Exception populating XML data:" + ex.Message, ex);
            }
            return coNode;
        }
    }
}
