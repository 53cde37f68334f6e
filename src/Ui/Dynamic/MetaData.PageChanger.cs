/*
 * Click handlers that copy a chosen node's values into a page's saved data, then optionally
 * refresh views and move to another page. Every handler follows the same order. It copies the
 * button settings onto the button's own page, picks the target page (that page, or the one named
 * by "getPage"), and reads the "key" setting and the node field named by "value". It writes these
 * with setSaveData plus a display string, records the node on pi.ph or holder.ph, and handles
 * "update" tag pairs. Last comes "setPage", which either runs a PageLogic entry chosen through the
 * "logic" action's "node" and "options" sub-actions or switches straight to the named page, and
 * then calls RefreshPage(true). PageChanger's handler and saveImageChangerClicked also add the
 * node to the hot list; ImageBytes only wraps raw image bytes in a stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Serilog;
using LandeTec.Application.ActionLogic;

namespace LandeTec.Ui.Dynamic
{
    using Utilities = LandeTec.GarneLorMods.Utilities;
    public partial class MetaData
    {
        /// <summary>
        /// Clickable Button only
        /// </summary>
        partial class PageChanger
        {
            /// <summary>
            /// Handles a click on the node at index nodeNum in pi.ph.nodes; all data comes from
            /// pi.buttonSettings and that node's field dictionary.
            /// </summary>
            public void pageChangerClicked(object s2, EventArgs e2)
            {
                // NodeID is set first, so the clicked node is recorded even when the "getPage"
                // lookup below fails and the handler returns early.
                pi.ph.NodeID = nodeNum;
                // CopyToo runs before any setting is read or any lookup is made, so it also
                // happens on the early-return path.
                pi.ph.page.CopyToo(pi.buttonSettings);
                // p starts as the button's own page, so without "getPage" everything is saved
                // locally.
                Page p = pi.ph.page;
                if (pi.buttonSettings.ContainsKey("getPage"))
                {
                    // With "getPage", the data is saved on that page rather than the current one.
                    // If the lookup fails, the error is logged and nothing further is done.
                    p = pi.ph.page.ContentApplication.getPageL(pi.buttonSettings["getPage"]);
                    if (p == null)
                    {
                        Log.Error("Failed to find Page: {0}, Tag: {1}", pi.buttonSettings["getPage"], pi.ph.Tag);
                        return;
                    }
                }
                // Both start empty; a missing "key" is only logged, and the save below still runs
                // with an empty key.
                string key = "", value = "";
                if (pi.buttonSettings.ContainsKey("key"))
                {
                    key = pi.buttonSettings["key"];
                }
                else
                {
                    Utilities.Log("No key is set for Tag: " + pi.ph.Tag + " on Page: " + pi.ph.page.Name);
                }
                // The "value" setting names a field of the node rather than holding the value
                // itself; if the node lacks that field, value stays empty.
                if (pi.buttonSettings.ContainsKey("value"))
                {
                    if (pi.ph.nodes[nodeNum].ContainsKey(pi.buttonSettings["value"]))
                    {
                        value = pi.ph.nodes[nodeNum][pi.buttonSettings["value"]];
                    }
                }
                else
                {
                    Utilities.Log(" No value set for Tag: " + pi.ph.Tag);
                }

                // The display text comes from the node field named by the "isImage" setting and is
                // stored under the same key; an existing entry is overwritten instead of added
                // again, so repeated clicks don't add a duplicate key.
                if (p.SavedDataDispay.ContainsKey(key))
                {
                    p.SavedDataDispay[key] = pi.ph.nodes[nodeNum][pi.buttonSettings["isImage"]];
                }
                else
                {
                    string textValue = pi.ph.nodes[nodeNum][pi.buttonSettings["isImage"]];
                    p.SavedDataDispay.Add(key, textValue);
                }
                // The raw value goes to the target page p, but the node bookkeeping and hot list
                // below always act on the button's own page, even when p is another page.
                p.setSaveData(key, value);
                pi.ph.setSaveData(nodeNum);
                pi.ph.SetNodeDefalutsKeys(pi.ph.nodes[nodeNum]);
                pi.ph.page.AddToHotList(pi.ph.ActionList, pi.ph.nodes[nodeNum], pi.ph.Tag);
                // "update" parameters are read as pairs. Each "tag" entry is followed by the view
                // tag to refresh, and ++c consumes that name so it is not tested as a marker. For
                // example, tag, A, tag, B refreshes A and B, and other entries are passed over one
                // at a time.
                if (pi.buttonSettings.ContainsKey("update"))
                {
                    string[] up = ActionRoute.GetPrams(pi.buttonSettings["update"]);
                    for (int c = 0; c < up.Length; c++)
                    {
                        if (GarnelorXamarinApplication.strEq(up[c], "tag", true))
                        {
                            pi.ph.page.updateView(up[++c]);
                        }
                    }
                }
                if (pi.buttonSettings.ContainsKey("setPage"))
                {
                    // The logic route needs both a setPage setting equal to "logic" and a "logic"
                    // entry in ActionList; if either is missing, the else branch passes the
                    // setPage text to setPage as a page name.
                    if (GarnelorXamarinApplication.strEq(pi.buttonSettings["setPage"], "logic", true) && pi.ph.ActionList.ContainsKey("logic"))
                    {
                        Dictionary<string, string> sub = ActionRoute.GetSubActions(pi.ph.ActionList, "logic");
                        if (sub.ContainsKey("node"))
                        {
                            // Only the first parameter of the "node" sub-action counts.
                            // "popupmenu" takes the page's popup menu value; anything else
                            // replaces value by its SavedData entry when value is a key there and
                            // otherwise leaves it as is.
                            string sort = ActionRoute.GetPrams(sub["node"])[0];
                            if (sort == "popupmenu")
                            {
                                value = pi.ph.page.popupMenuValue;
                            }
                            else if (pi.ph.page.SavedData.ContainsKey(value))
                            {
                                value = pi.ph.page.SavedData[value];
                            }
                            if (sub.ContainsKey("options"))
                            {
                                string[] options = ActionRoute.GetPrams(sub["options"]);
                                Dictionary<string, string> optionsN = new Dictionary<string, string>();
                                // options is a flat list of name/value pairs, stepped two at a
                                // time by i++ and ++i. For example, a, x, b, y gives {a: x, b: y},
                                // and a single entry gives an empty map.
                                if (options.Length > 1)
                                {
                                    for (int i = 0; i < options.Length; i++)
                                    {
                                        optionsN.Add(options[i], options[++i]);
                                    }
                                }
                                // Only the option names matter here: the logic runs only when
                                // value is one of them and also a key of PageLogic, so an
                                // unmatched value does nothing before the refresh.
                                if (optionsN.ContainsKey(value))
                                {
                                    if (pi.ph.page.PageLogic.ContainsKey(value))
                                    {
                                        pi.ph.page.PageLogic[value].Logic();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any other setPage text is treated as a page name and handed to the
                        // application to switch pages.
                        pi.ph.page.ContentApplication.setPage(pi.buttonSettings["setPage"]);
                    }
                    // The refresh runs after either branch, including when the logic route ran
                    // nothing.
                    GarnelorXamarinApplication.Instance.RefreshPage(true);
                }
            }
        }

        /// <summary>
        /// Holds raw image bytes; getImageStream wraps them in a new MemoryStream on each call, so
        /// each caller gets its own stream starting at position zero.
        /// </summary>
        class ImageBytes
        {
            public byte[] imageAsBytes;

            internal Stream getImageStream()
            {
                return new MemoryStream(imageAsBytes);
            }
        }

        /// <summary>
        /// ImageButton only
        /// </summary>
        class ImageChanger
        {
            /// <summary>
            /// Index into holder.ph.nodes of the node whose fields are saved on a click.
            /// </summary>
            public int nodeNum;
            public di holder;

            /// <summary>
            /// Follows the PageChanger flow with these differences: NodeID is not set, the display
            /// text is the node field named by "isText" and is written through setSaveDataDisplay,
            /// and "localPage" also saves to the button's own page.
            /// </summary>
            public void saveImageChangerClicked(object s, EventArgs e)
            {
                holder.ph.page.CopyToo(holder.buttonSettings);

                Page p = holder.ph.page;
                if (holder.buttonSettings.ContainsKey("getPage"))
                {
                    p = holder.ph.page.ContentApplication.getPageL(holder.buttonSettings["getPage"]);
                    if (p == null)
                    {
                        Log.Error("Failed to find Page: {0} Tag: {1}", holder.buttonSettings["getPage"], holder.ph.Tag);
                        return;
                    }
                }
                string key = "";
                if (holder.buttonSettings.ContainsKey("key"))
                {
                    key = holder.buttonSettings["key"];
                }
                else
                {
                    Utilities.Log("No key is set for Tag: " + holder.ph.Tag + " Page: " + holder.ph.page.Name);
                }
                string value = "";
                if (holder.buttonSettings.ContainsKey("value"))
                {
                    if (holder.ph.nodes[nodeNum].ContainsKey(holder.buttonSettings["value"]))
                    {
                        value = holder.ph.nodes[nodeNum][holder.buttonSettings["value"]];
                    }
                }
                else
                {
                    Utilities.Log("No value node set for Tag: " + holder.ph.Tag);
                }


                // Value and display text go to the target page p first; AddToHotList is the only
                // step here that pageChangerHistoryClicked leaves out.
                p.setSaveData(key, value);
                p.setSaveDataDisplay(key, holder.ph.nodes[nodeNum][holder.buttonSettings["isText"]]);
                holder.ph.SetNodeDefalutsKeys(holder.ph.nodes[nodeNum]);
                holder.ph.setSaveData(nodeNum);
                holder.ph.page.AddToHotList(holder.ph.ActionList, holder.ph.nodes[nodeNum], holder.ph.Tag);
                // With "localPage" present (its value is not read), the same key, value and
                // display text are also written to the button's own page, so one click can fill
                // both a remote page and the local one; when p is the own page, the key is simply
                // written twice.
                if (holder.buttonSettings.ContainsKey("localPage"))
                {
                    holder.ph.page.setSaveData(key, value);
                    holder.ph.page.setSaveDataDisplay(key, holder.ph.nodes[nodeNum][holder.buttonSettings["isText"]]);
                }
                if (holder.buttonSettings.ContainsKey("update"))
                {
                    string[] up = ActionRoute.GetPrams(holder.buttonSettings["update"]);
                    for (int c = 0; c < up.Length; c++)
                    {
                        if (GarnelorXamarinApplication.strEq(up[c], "tag", true))
                        {
                            holder.ph.page.updateView(up[++c]);
                        }
                    }
                }
                if (holder.buttonSettings.ContainsKey("setPage"))
                {
                    // Same "setPage" handling as PageChanger: it requires both setPage equal to
                    // "logic" and a "logic" action, and otherwise navigates by name.
                    if (GarnelorXamarinApplication.strEq(holder.buttonSettings["setPage"], "logic", true) && holder.ph.ActionList.ContainsKey("logic"))
                    {
                        Dictionary<string, string> sub = ActionRoute.GetSubActions(holder.ph.ActionList, "logic");
                        if (sub.ContainsKey("node"))
                        {
                            string sort = ActionRoute.GetPrams(sub["node"])[0];
                            if (sort == "popupmenu")
                            {
                                value = holder.ph.page.popupMenuValue;
                            }
                            else if (holder.ph.page.SavedData.ContainsKey(value))
                            {
                                value = holder.ph.page.SavedData[value];
                            }
                            if (sub.ContainsKey("options"))
                            {
                                string[] options = ActionRoute.GetPrams(sub["options"]);
                                Dictionary<string, string> optionsN = new Dictionary<string, string>();
                                if (options.Length > 1)
                                {
                                    for (int i = 0; i < options.Length; i++)
                                    {
                                        optionsN.Add(options[i], options[++i]);
                                    }
                                }
                                if (optionsN.ContainsKey(value))
                                {
                                    if (holder.ph.page.PageLogic.ContainsKey(value))
                                    {
                                        holder.ph.page.PageLogic[value].Logic();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        holder.ph.page.ContentApplication.setPage(holder.buttonSettings["setPage"]);
                    }
                    GarnelorXamarinApplication.Instance.RefreshPage(true);
                }

            }

            /// <summary>
            /// Same steps and order as saveImageChangerClicked, except that AddToHotList is never
            /// called, so clicks handled here leave the hot list unchanged.
            /// </summary>
            public void pageChangerHistoryClicked(object s, EventArgs e)
            {
                holder.ph.page.CopyToo(holder.buttonSettings);
                Page p = holder.ph.page;
                if (holder.buttonSettings.ContainsKey("getPage"))
                {
                    p = holder.ph.page.ContentApplication.getPageL(holder.buttonSettings["getPage"]);
                    if (p == null)
                    {
                        Log.Error("Failed to find Page: {0} Tag: {1}", holder.buttonSettings["getPage"], holder.ph.Tag);
                        return;
                    }
                }
                string key = "";
                if (holder.buttonSettings.ContainsKey("key"))
                {
                    key = holder.buttonSettings["key"];
                }
                else
                {
                    Utilities.Log("No key is set for Tag: " + holder.ph.Tag + " Page: " + holder.ph.page.Name);
                }
                string value = "";
                if (holder.buttonSettings.ContainsKey("value"))
                {
                    if (holder.ph.nodes[nodeNum].ContainsKey(holder.buttonSettings["value"]))
                    {
                        value = holder.ph.nodes[nodeNum][holder.buttonSettings["value"]];
                    }
                }
                else
                {
                    Utilities.Log("No value node set for Tag: " + holder.ph.Tag);
                }

                // Saves to the target page, then records the display text from the node field
                // named by "isText".
                p.setSaveData(key, value);

                p.setSaveDataDisplay(key, holder.ph.nodes[nodeNum][holder.buttonSettings["isText"]]);
                holder.ph.SetNodeDefalutsKeys(holder.ph.nodes[nodeNum]);
                holder.ph.setSaveData(nodeNum);
                if (holder.buttonSettings.ContainsKey("localPage"))
                {
                    holder.ph.page.setSaveData(key, value);
                    holder.ph.page.setSaveDataDisplay(key, holder.ph.nodes[nodeNum][holder.buttonSettings["isText"]]);
                }
                // Same tag-pair reading as the other handlers: each "tag" entry is followed by the
                // view to refresh.
                if (holder.buttonSettings.ContainsKey("update"))
                {
                    string[] up = ActionRoute.GetPrams(holder.buttonSettings["update"]);
                    for(int c = 0; c< up.Length; c++)
                    {
                        if (GarnelorXamarinApplication.strEq(up[c], "tag", true))
                        {
                            holder.ph.page.updateView(up[++c]);
                        }
                    }                        
                }
                if (holder.buttonSettings.ContainsKey("setPage"))
                {
                    if (GarnelorXamarinApplication.strEq(holder.buttonSettings["setPage"], "logic", true) && holder.ph.ActionList.ContainsKey("logic"))
                    {
                        Dictionary<string, string> sub = ActionRoute.GetSubActions(holder.ph.ActionList, "logic");
                        if (sub.ContainsKey("node"))
                        {
                            string sort = ActionRoute.GetPrams(sub["node"])[0];
                            if (sort == "popupmenu")
                            {
                                value = holder.ph.page.popupMenuValue;
                            }else if (holder.ph.page.SavedData.ContainsKey(value))
                            {
                                value = holder.ph.page.SavedData[value];
                            }
                            if (sub.ContainsKey("options"))
                            {
                                string[] options = ActionRoute.GetPrams(sub["options"]);
                                Dictionary<string, string> optionsN = new Dictionary<string, string>();
                                if (options.Length > 1)
                                {
                                    for (int i = 0; i < options.Length; i++)
                                    {
                                        optionsN.Add(options[i], options[++i]);
                                    }
                                }
                                if (optionsN.ContainsKey(value))
                                {
                                    if (holder.ph.page.PageLogic.ContainsKey(value))
                                    {
                                        holder.ph.page.PageLogic[value].Logic();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        holder.ph.page.ContentApplication.setPage(holder.buttonSettings["setPage"]);
                    }
                    GarnelorXamarinApplication.Instance.RefreshPage(true);
                }
            }
        }

        /// <summary>
        /// Runs the save sequence for a text command on the node at nodeNum, with its own rule for
        /// choosing the next page.
        /// </summary>
        class SetTextCommand
        {
            public int nodeNum;
            public di holder;

            /// <summary>
            /// The display text comes from the node field named by "isLabel", and nothing is added
            /// to the hot list. A failed "getPage" lookup is logged through Utilities.Log instead
            /// of Log.Error. "localPage" is applied before holder.ph.setSaveData.
            /// </summary>
            public void logic(object s, EventArgs e)
            {
                holder.ph.page.CopyToo(holder.buttonSettings);
                Page p = holder.ph.page;
                if (holder.buttonSettings.ContainsKey("getPage"))
                {
                    p = holder.ph.page.ContentApplication.getPageL(holder.buttonSettings["getPage"]);
                    if (p == null)
                    {
                        Utilities.Log("Failed to find Page: " + holder.buttonSettings["getPage"] + " Tag: " + holder.ph.Tag);
                        return;
                    }
                }
                string key = "";
                if (holder.buttonSettings.ContainsKey("key"))
                {
                    key = holder.buttonSettings["key"];
                }
                else
                {
                    Utilities.Log("No key is set for Tag: " + holder.ph.Tag + " Page: " + holder.ph.page.Name);
                }
                string value = "";
                if (holder.buttonSettings.ContainsKey("value"))
                {
                    if (holder.ph.nodes[nodeNum].ContainsKey(holder.buttonSettings["value"]))
                    {
                        value = holder.ph.nodes[nodeNum][holder.buttonSettings["value"]];
                    }
                }
                else
                {
                    Utilities.Log("No value node set for Tag: " + holder.ph.Tag);
                }


                // The target page gets key and value before the node defaults are applied to the
                // node.
                p.setSaveData(key, value);
                p.setSaveDataDisplay(key, holder.ph.nodes[nodeNum][holder.buttonSettings["isLabel"]]);
                holder.ph.SetNodeDefalutsKeys(holder.ph.nodes[nodeNum]);
                if (holder.buttonSettings.ContainsKey("localPage"))
                {
                    holder.ph.page.setSaveData(key, value);
                    holder.ph.page.setSaveDataDisplay(key, holder.ph.nodes[nodeNum][holder.buttonSettings["isLabel"]]);
                }
                holder.ph.setSaveData(nodeNum);
                if (holder.buttonSettings.ContainsKey("update"))
                {
                    string[] up = ActionRoute.GetPrams(holder.buttonSettings["update"]);
                    for (int c = 0; c < up.Length; c++)
                    {
                        if (GarnelorXamarinApplication.strEq(up[c], "tag", true))
                        {
                            holder.ph.page.updateView(up[++c]);
                        }
                    }
                }
                if (holder.buttonSettings.ContainsKey("setPage"))
                {
                    // Unlike the other handlers, any setPage value takes this branch whenever
                    // ActionList has "logic"; the setPage text itself is used only in the else
                    // branch.
                    if (holder.ph.ActionList.ContainsKey("logic"))
                    {
                        Dictionary<string, string> sub = ActionRoute.GetSubActions(holder.ph.ActionList, "logic");
                        if (sub.ContainsKey("node"))
                        {
                            // sort is the node's field named by the "node" sub-action, or the
                            // sub-action text itself when the node has no such field.
                            string sort = holder.ph.nodes[nodeNum].ContainsKey(sub["node"]) ? holder.ph.nodes[nodeNum][sub["node"]] : sub["node"];
                            if (sub.ContainsKey("options"))
                            {
                                string[] options = ActionRoute.GetPrams(sub["options"]);
                                Dictionary<string, string> optionsN = new Dictionary<string, string>();
                                if (options.Length > 1)
                                {
                                    for (int i = 0; i < options.Length; i++)
                                    {
                                        optionsN.Add(options[i], options[++i]);
                                    }
                                }
                                // sort decides whether an option matches. If PageLogic has an
                                // entry under the saved value, that logic runs; otherwise the page
                                // paired with sort opens. For example, options a, P1, b, P2 with
                                // sort b and no PageLogic entry for value opens P2.
                                if (optionsN.ContainsKey(sort))
                                {
                                    if (holder.ph.page.PageLogic.ContainsKey(value))
                                    {
                                        holder.ph.page.PageLogic[value].Logic();
                                    }
                                    else
                                    {
                                        holder.ph.page.ContentApplication.setPage(optionsN[sort]);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        holder.ph.page.ContentApplication.setPage(holder.buttonSettings["setPage"]);
                    }
                    // Refreshes after the logic, the option navigation or the direct setPage, and
                    // also when nothing matched.
                    GarnelorXamarinApplication.Instance.RefreshPage(true);
                }
            }

        }
    }
}
