/*
 * Turns an XML element into a tree of QuestionNodes. Simple child elements become name-to-text
 * entries in node, and children with nested structure become child QuestionNodes, parsed
 * recursively by popData. The XmlNode constructor only stores the element, so popData must run
 * before node, childNode or CalculatedBy hold anything. MoveToNode separately searches an XML
 * subtree for an element by name.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LandeTec;


namespace LandeTec.Application.FormFactory
{
    using Utilities = LandeTec.GarneLorMods.Utilities;
    public class QuestionNodes
    {
        /// <summary>
        /// popData fills this from the element's type attribute; it stays empty when the element
        /// has no such attribute.
        /// </summary>
        public string type = "";//question or statement
        public string nodName = "";
        /// <summary>
        /// Maps a leaf child's name to its inner text; a repeated name is logged and the first
        /// value is kept.
        /// </summary>
        public Dictionary<string, string> node = new Dictionary<string, string>();
        public List<QuestionNodes> childNode = new List<QuestionNodes>();

        public QuestionNodes()
        { }

        public QuestionNodes(XmlNode node)
        {
            this.XML = node;
        }

        public bool hasNods
        {
            get
            {
                if (childNode.Count > 0)
                    return true;
                else
                    return false;
            }
        }

        public ScoreCalculatedBy CalculatedBy
        {
            get
            {
                // A missing scoreCalculatedBy entry is passed on as an empty string.
                return AssessmentQuestionScore.SetCalculatedBy((node.ContainsKey("scoreCalculatedBy") ? node["scoreCalculatedBy"] : ""));
            }
        }


        #region Start Populate data
        public XmlNode XML;
        public void popData(XmlNode Node)
        {
            XML = Node;
            popData(Node, this);
        }
        /// <summary>
        /// Example: &lt;q
        /// type="x"&gt;&lt;code&gt;Q1&lt;/code&gt;&lt;opts&gt;&lt;o&gt;a&lt;/o&gt;&lt;o&gt;b&lt;/o&gt;&lt;/opts&gt;&lt;/q&gt;
        /// yields nodName q, type x, node {code: Q1} and one child node for opts. That child holds
        /// {o: a}, and the second o is logged as a duplicate. Any exception is logged, and the
        /// partly filled object is returned.
        /// </summary>
        QuestionNodes popData(XmlNode Node, QuestionNodes grapthData)
        {
            try
            {
                grapthData.nodName = Node.Name;

                foreach (XmlNode nods in Node.Attributes)
                {
                    if (GarnelorXamarinApplication.strEq(nods.LocalName, "type", true))
                    {
                        grapthData.type = nods.Value;
                    }
                }
                if (Node.HasChildNodes)
                {
                    foreach (XmlNode nods in Node.ChildNodes)
                    {
                        if (nods.HasChildNodes && nods.ChildNodes.Count > 1)
                        {
                            QuestionNodes newNode = popData(nods, new QuestionNodes(nods));
                            grapthData.childNode.Add(newNode);
                        }
                        else if (nods.ChildNodes[0] != null && nods.ChildNodes[0].HasChildNodes && nods.ChildNodes[0].ChildNodes.Count > 1)
                        {
                            grapthData.childNode.Add(popData(nods, new QuestionNodes(nods)));
                        }
                        else if (grapthData.node.ContainsKey(nods.Name))
                        {
                            Utilities.Log("Error class QuestionNodes", "Method popData->Have already added child node Name: " + nods.Name, null, true);
                        }
                        else
                        {
                            grapthData.node.Add(nods.Name, (nods.InnerText == null ? "" : nods.InnerText));
                        }
                    }
                }
                else
                {
                    // An element with no children at all records its own name and text in its own
                    // dictionary.
                    if (grapthData.node.ContainsKey(Node.Name))
                    { grapthData.node[Node.Name] = Node.InnerText == null ? "" : Node.InnerText; }
                    else
                        grapthData.node.Add(Node.Name, (Node.InnerText == null ? "" : Node.InnerText));
                }
            }
            catch (Exception E)
            {
                Utilities.Log("Error class QuestionNodes", "Method popData message: " + E.Message, E, true);
            }
            return grapthData;
        }
        #endregion
        #region Start Move To Functions
        /// <summary>
        /// Holds the result across the recursive _moveToNode calls, so they report a hit without
        /// return values.
        /// </summary>
        XmlNode _movedTo;
        /// <summary>
        /// Returns parentNode itself when no element has that name. The comparison is ordinal and
        /// case-sensitive, and a matching element's descendants are not searched. The search
        /// continues after a hit, so a later match in document order overwrites an earlier one.
        /// </summary>
        public XmlNode MoveToNode(XmlNode parentNode, string nodeName)
        {
            _movedTo = parentNode;
            _moveToNode(parentNode, nodeName);
            return _movedTo;
        }
        void _moveToNode(XmlNode parentNode, string nodeName)
        {
            if (parentNode.Name == nodeName)
            {
                _movedTo = parentNode;
                return;
            }
            if (parentNode.HasChildNodes)
            {
                foreach (XmlNode nods in parentNode.ChildNodes)
                {
                    _moveToNode(nods, nodeName);
                }
            }
            foreach (XmlNode nods in parentNode)
            {
                _moveToNode(nods, nodeName);
            }
        }
        #endregion
    }
}
