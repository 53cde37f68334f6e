/*
 * Builds an XML string from a page's views by following the "saveXML" action definitions in each
 * tag's MetaData. A tag without MetaData becomes a single element holding its value. A tag with
 * MetaData goes through GetleafNode, which wraps its output in the node name, writes "child"
 * entries as value elements and expands "leaf" entries recursively. _temp and _pageLogic hold the
 * current page and its logic table; "getPage" steps move both to another page and nothing restores
 * them, so later tags in the same call and later getString calls start from that page.
 */
using System;
using System.Collections.Generic;
using System.Security;
using LandeTec.Application.ActionLogic;

namespace LandeTec.Ui.Dynamic
{
    using Utilities = LandeTec.GarneLorMods.Utilities;
    public class PageToXML
    {
        public Page _temp { get; protected set; }
        private Page _page;
        public bool IsComplete { get; protected set; } = true;
        public List<string> MandatoryList { get; protected set; } = new List<string>();
        Dictionary<string, MetaData> _pageLogic = new Dictionary<string, MetaData>();

        public PageToXML(Page page)
        {
            _page = page;
            // _page stays the starting page and serves for every getPage lookup and as the
            // fallback when a lookup fails, while _temp is moved by getPage steps.
            _temp = page;
        }

        /// <summary>
        /// Returns an empty string when the current page has no view for Tag. getChildNode runs
        /// first, and GetleafNode replaces its result when Tag has MetaData, so only tags without
        /// MetaData keep the plain value element.
        /// </summary>
        public string getString(string Tag)
        {
            string xml = "";
            _pageLogic = _temp.PageLogic;

            if (_temp==null || !_temp.HasView(Tag))
            {
                return xml;
            }
            xml = getChildNode(Tag);

            if (_pageLogic.ContainsKey(Tag))
            {
                xml = GetleafNode(Tag);
            }

            return xml;
        }


        /// <summary>
        /// Produces output only when the tag's action list contains "saveXML"; otherwise the result
        /// is empty. The XML is built in the order the "child" and "leaf" parameters are listed.
        /// </summary>
        private string GetleafNode(string Tag)
        {
            string name = GetNodeName(Tag);
            string xml = "";
            Page tempPage = _temp;

            if (_pageLogic.ContainsKey(Tag))
            {
                MetaData pageMeta = _pageLogic[Tag];

                if (pageMeta.getActionList().ContainsKey("saveXML"))
                {
                    if (name.Length >= 1)
                    {
                        xml = "<" + name + ">";
                    }
                        

                    Dictionary<string, string> sub = ActionRoute.GetSubActions(pageMeta.getActionList(), "saveXML");
                    if (sub.ContainsKey("child"))
                    {
                        // child parameters are marker/argument pairs. "tag" X writes X's value
                        // element, while "isTrue" X and "isFalse" X write it only when X's state
                        // on the current page is true or false. "getPage" P switches the current
                        // page, and unknown markers advance by one entry only.
                        string[] pars = ActionRoute.GetPrams(sub["child"]);
                        for (int i = 0; i < pars.Length; i++)
                        {
                            switch (pars[i])
                            {
                                // getPage is the only case that breaks out of the switch, which
                                // reloads _pageLogic from the new page; after a failed lookup,
                                // continue skips that reload and the previous table stays in use.
                                case "getPage":
                                    tempPage = _temp = _page.ContentApplication.getPageL(pars[++i]);
                                    if (_temp == null)
                                    {
                                        tempPage = _temp = _page;
                                        Utilities.Log("Class PageToXML", "method getleafNode->Exception PageToXML failed to find Page: " + pars[i], null, true);
                                        continue;
                                    }

                                    break;
                                case "tag":
                                    xml += getChildNode(pars[++i]);
                                    continue;
                                case "isTrue":
                                    if (!_pageLogic.ContainsKey(pars[++i]))
                                        continue;
                                    MetaData m = _pageLogic[pars[i]];
                                    if (!_temp.isStateTrue(m.Tag, m.Type))
                                        continue;
                                    xml += getChildNode(pars[i]);
                                    continue;
                                case "isFalse":
                                    if (_pageLogic.ContainsKey(pars[++i]))
                                    {
                                        MetaData fm = _pageLogic[pars[i]];
                                        if (!_temp.isStateTrue(fm.Tag, fm.Type))
                                        {
                                            xml += getChildNode(pars[i]);
                                        }
                                    }
                                    continue;
                                default:
                                    continue;
                            }

                            _pageLogic = _temp.PageLogic;
                        }
                    }
                    if (sub.ContainsKey("leaf"))
                    {
                        // leaf parameters use the same markers but recurse into GetleafNode, so a
                        // leaf can itself be a saveXML group with its own children; here the
                        // default case also skips the argument after an unknown marker.
                        string[] pars = ActionRoute.GetPrams(sub["leaf"]);
                        for (int i = 0; i < pars.Length; i++)
                        {
                            switch (pars[i])
                            {
                                case "getPage":
                                    // Unlike the child loop, this reloads _pageLogic even after a
                                    // failed lookup, using the fallback page.
                                    tempPage = _temp = _page.ContentApplication.getPageL(pars[++i]);
                                    if (_temp == null)
                                    {
                                        tempPage = _temp = _page;
                                        Utilities.Log("PageToXML failed to find Page:" + pars[i]);
                                        Utilities.Log("Class PageToXML", "PageToXML failed to find Page:" + pars[i], null, true);
                                    }
                                    _pageLogic = _temp.PageLogic;

                                    continue;
                                case "tag":
                                    // Recurses using whatever page the previous nested call left
                                    // in _temp.
                                    xml += GetleafNode(pars[++i]);
                                    continue;
                                case "isTrue":
                                    // isTrue and isFalse test state against tempPage, the page
                                    // chosen by the latest getPage in this call, and reset _temp
                                    // and _pageLogic to it before recursing, since an earlier
                                    // nested call may have moved them.
                                    if (!tempPage.PageLogic.ContainsKey(pars[++i]))
                                    {
                                        continue;
                                    }
                                    MetaData m = tempPage.PageLogic[pars[i]];
                                    if (!tempPage.isStateTrue(m.Tag, m.Type))
                                        continue;
                                    _temp = tempPage;
                                    _pageLogic = tempPage.PageLogic;
                                    xml += GetleafNode(pars[i]);
                                    continue;
                                case "isFalse":
                                    if (!tempPage.PageLogic.ContainsKey(pars[++i]))
                                        continue;
                                    MetaData fm = tempPage.PageLogic[pars[i]];
                                    if (tempPage.isStateTrue(fm.Tag, fm.Type))
                                        continue;
                                    _temp = tempPage;
                                    _pageLogic = tempPage.PageLogic;
                                    xml += GetleafNode(pars[i]);

                                    continue;
                                default:
                                    i++;
                                    continue;
                            }
                        }
                    }
                    if (name != null && name.Length > 1)
                        xml = xml + "</" + name + ">";
                }
            }
            else
            {
                Utilities.Log("Class PageToXML", "Tag: " + Tag + " not found on Page: {1}" + _temp.Name, null, true);
            }

            return xml;
        }
        /// <summary>
        /// Writes &lt;name&gt;value&lt;/name&gt; with the value escaped by SecurityElement.Escape.
        /// A value that strEq matches to the tag name counts as empty, and an empty or null value
        /// writes nothing unless saveXML has sendBlank "true", which writes an empty element. For
        /// example, tag Age with value 30 and node name age gives &lt;age&gt;30&lt;/age&gt;.
        /// </summary>
        private string getChildNode(string tag)
        {
            bool blank = false;
            if (_pageLogic.ContainsKey(tag))
            {
                MetaData m = _pageLogic[tag];
                if (m.getActionList().ContainsKey("saveXML"))
                {
                    Dictionary<string, string> sub = ActionRoute.GetSubActions(m.getActionList(), "saveXML");
                    if (sub.ContainsKey("sendBlank") && GarnelorXamarinApplication.strEq(sub["sendBlank"], "true", true))
                    {
                        blank = true;
                    }
                }

            }

            string name = GetNodeName(tag);
            string value = _temp.getValueForTag(tag);
            value = GarnelorXamarinApplication.strEq(value, tag, true) ? "" : value;

            string xml = "<" + name + ">" + SecurityElement.Escape(value) + "</" + name + ">";
            if (!blank && (value == null || value.Length < 1))
                xml = "";
            return xml;
        }

        /// <summary>
        /// The element name is the saveXML "node" sub-action when present; otherwise it is the tag
        /// itself.
        /// </summary>
        private string GetNodeName(string tag)
        {
            string name = tag;
            if (_pageLogic.ContainsKey(tag))
            {
                MetaData f = _pageLogic[tag];
                if (f.getActionList().ContainsKey("saveXML"))
                {
                    Dictionary<string, string> sub = ActionRoute.GetSubActions(f.getActionList(), "saveXML");

                    if (sub.ContainsKey("node"))
                    {
                        name = sub["node"];
                    }
                }
            }
            return name;
        }

    }
}
