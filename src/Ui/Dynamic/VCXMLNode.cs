using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LandeTec.Ui.Dynamic
{
    /// <summary>
    /// A parsed XML element. A leaf keeps its text in sValue, and an element with child elements
    /// keeps them in oChildren.
    /// </summary>
    public class VCXMLNode
    {
        public string sValue;
        // The string key is usually the node Type, e.g. button for buttons, etc
        public Dictionary<string, VCXMLNode> oChildren;

        public VCXMLNode()
        {
            sValue = "";
            oChildren = new Dictionary<string, VCXMLNode>();

        }

        /// <summary>
        /// Nodes that have children report an empty string, even if sValue was set.
        /// </summary>
        public string getValue()
        {
            if (this.oChildren.Count() == 0)
            {
                return sValue;
            }
            else
            {
                return "";
            }
        }

        public void setValue(XElement oElement)
        {
            if (!oElement.HasElements)
            {
                this.sValue = oElement.Value;
            }
            else
            {
                // Repeated sibling names get numbered keys. Three <b> elements become b, b1 and
                // b2.
                int i = 0;
                Dictionary<string, int> oRepeatCounts = new Dictionary<string, int>();
                foreach (var child in oElement.Elements())
                {
                    VCXMLNode oNode = new VCXMLNode();
                    oNode.setValue(child);
                    if (!this.oChildren.ContainsKey(child.Name.LocalName))
                    {
                        this.oChildren.Add(child.Name.LocalName, oNode);
                    }
                    else
                    {
                        oRepeatCounts.TryGetValue(child.Name.LocalName, out i);
                        i++;
                        oRepeatCounts[child.Name.LocalName] = i;
                        string sKey = child.Name.LocalName + i.ToString();
                        // The indexer assignment overwrites an existing entry. A numbered key that
                        // matches a real sibling's name replaces that sibling.
                        this.oChildren[sKey] = oNode;
                    }

                }
            }

        }

        public void setKeyValue(string sKey, VCXMLNode oNode)
        {
            if (!this.oChildren.ContainsKey(sKey))
            {
                this.oChildren.Add(sKey, oNode);
            }
            else
            {
                this.oChildren[sKey] = oNode;

            }
        }

        // Get all node in from the path.
        public string getValueFromPath(string path)
        {
            string value = null;
            string[] paths = path.Split(new char[] {'.'}, StringSplitOptions.None);
            VCXMLNode oNode = this;
            bool bFoundPath = false;
            foreach (string sPath in paths)
            {
                oNode = oNode.getNode(sPath);
                if (oNode == null)
                {
                    bFoundPath = false;
                    break;
                }
                else
                {
                    bFoundPath = true;
                }
            }

            if (bFoundPath)
            {
                value = oNode.getValue();
            }

            return value;
        }

        /// <summary>
        /// bReachId reports whether the last segment reached a node with that id. A null return
        /// means some segment was not found.
        /// </summary>
        public string getValueFromPathWithDiffKey(string path, out bool bReachId, string matchVal, string sKey)
        {
            string value = null;
            string[] paths = path.Split(new char[] { '.' }, StringSplitOptions.None);
            VCXMLNode oNode = this;
            bool bFoundPath = false;
            bool bFoundValueNode = false;
            bReachId = false;
            foreach (string sPath in paths)
            {
                oNode = oNode.getNodeForDeepXMLTree(sPath, out bFoundValueNode, out bReachId, matchVal, sKey);
                if (oNode == null)
                {
                    bFoundPath = false;
                    break;
                }
                else
                {
                    bFoundPath = true;
                }
            }

            if (bFoundPath)
            {
                value = oNode.getValue();
            }

            return value;            
        }

        // This returns the specific node that holds the value
        // All the keys are unique within the same page, except for navbutton container
        // If a node cannot be found, return null.
        public VCXMLNode getNode(string id)
        {
            VCXMLNode oNode = null;
            if (this.oChildren.ContainsKey(id))
            {
                oNode = this.oChildren[id];
            }
            else
            {
                foreach (KeyValuePair<string,VCXMLNode> node in this.oChildren )
                {
                    oNode = node.Value.getNode(id);
                    if(oNode != null)
                    {
                        break;
                    }

                }
            }
            return oNode;
        }        

        /// <summary>
        /// If the id's node has a value equal to matchVal, the search continues under the parent
        /// for sKey. An empty matchVal turns off value matching.
        /// </summary>
        public VCXMLNode getNodeForDeepXMLTree(string id, out bool bFoundValueNode, out bool bReachId, string matchVal="", string sKey="")
        {
            VCXMLNode oNode = null;
            bFoundValueNode = false;

            if (this.oChildren.ContainsKey(id))
            {
                oNode = this.oChildren[id];
                bReachId = true;
                               
                if(matchVal != "" && oNode.getValue() == matchVal)
                {
                    bFoundValueNode = true;
                }
            }
            else
            {
                bReachId = false;
                bFoundValueNode = false;
                foreach (KeyValuePair<string, VCXMLNode> node in this.oChildren)
                {
                    if(bReachId == true)
                    {
                        //If we have already reached the node with key id, we do not need to go to deeper subnodes
                        break;
                    }

                    oNode = node.Value.getNodeForDeepXMLTree(id, out bFoundValueNode, out bReachId, matchVal, sKey);

                    if (bFoundValueNode == true)
                    {
                        // Once the value matches, the result becomes the sibling found by sKey in
                        // the same subtree.
                        oNode = node.Value.getNodeForDeepXMLTree(sKey, out bFoundValueNode, out bReachId);
                        break;
                    }
                    else if (oNode != null)
                    {
                        if (matchVal != "" && bFoundValueNode == false && bReachId == true)
                        {
                            // This could be that the oNode has already been locally assigned to a false positive value node and we need to reset it to null
                            // CASE: navbutton.navbutton1.tag.label VS navbutton.navbutton1.tag#label#imageurl
                            // In the first string we have a tag label with text value Chats, and in second the target value is called imageurl
                            // if we search with searchstring navbutton.navbutton1.tag#label#text, we would first assign the value of label to oNode, then come back 
                            // to top level and search into second child.  We would then want to reset oNode to null since it was a false PositionType.
                            // otherwise it would retrieve the false value of Chats, instead of the real value we are looking for imageurl
                            oNode = null;
                        }   
                        break;
                    }
                }


            }
            return oNode;
        }

    }
}
