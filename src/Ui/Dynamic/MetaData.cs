/*
 * Turns a control's metadata string of '~'-separated key/value pairs into an action map and
 * settings, then loads server XML into numbered node dictionaries that feed list, picker,
 * check-box and graph views on the owning Page. The constructor runs LoadData first, so the flags,
 * node names and separators it sets are in place before any response is loaded. LoadResponse,
 * LoadResponseNode and LoadResponseCheck then fill nodes, which is held by the Pagination object
 * ListNode, and apply the meta, onUpdate and config rules read from the same ActionList. Each
 * assignment to nodes goes through its setter, which re-applies any config remove filter. Many
 * steps call back into the page (updateView, updatePicker, getView) using this object's Tag.
 */
using System;
using System.Collections.Generic;
using LandeTec.Ui.Controls;
using Xamarin.Forms;
using LandeTec.Application.ActionLogic;
using Xamarin.Forms.Xaml;
using System.Linq;
using LandeTec.GarneLorMods;
using static LandeTec.GarneLorMods.VC_graths;
using System.Xml;
using LandeTec.Database;
using System.IO;
using LandeTec.nodes;
using LandeTec.Application.FormFactory;

namespace LandeTec.Ui.Dynamic
{
    using Utilities = LandeTec.GarneLorMods.Utilities;
    public partial class MetaData
    {
        private const int DOWNLOAD_DEALY = 2;
        public const int MINI_STRING_LENGTH = 1;
        public const string QUESTION_NODE_NAME = "questionNode";
        public const string HTML = "html";
        public const string XML = "xml";

        /// <summary>
        /// Set once by the constructor from its pageName argument; LoadData builds its messages and
        /// lookups from page.Name instead.
        /// </summary>
        public string PageName { get; protected set; } = "";
        public string Tag { get; protected set; } = "";


        public string DisplayString { get; protected set; } = "";
        /// <summary>
        /// The raw metadata string exactly as passed to the constructor, kept after LoadData has
        /// split it into ActionList.
        /// </summary>
        private string Data { get; } = "";


        /// <summary>
        /// Filled by the config "type" command, which lower-cases the value before storing it.
        /// </summary>
        public string Type { get; set; } = "";
        public string Response;
        public string NodeName;
        public string userOptionNodeName;
        public string toDisplay;
        public string toSend = "";
        /// <summary>
        /// Default button node name; the config "buttonNode" command replaces it.
        /// </summary>
        private string DisplayButtonsNode = "poAllCodes";

        public VCXMLNode nodesRoot;
        public VCXMLNode nodesRootUserOption;
        public bool isUserOptionSet;
        public bool bUserOptionUpdating;
        private XmlNode parentGrathNode;
        private XmlElement parentNode;
        private bool allowMultiple;
        private int year;
        private int month;
        private int day;
        private int hour;
        private int minute;
        private bool _HasData;
        private LandeTec.Beacons.Estimote.EstimoteData _estimoteData;
        private bool _isDate;
        private bool _isTime;
        public VC_ListView<ListViewData> ListViewLink;
        public LandeTec.Application.ActionLogic.ActionList actionList;

        public Dictionary<string, bool> cReset = new Dictionary<string, bool>();
        public int[] cGroupIndex = new int[2];

        public Xamarin.Forms.TableSection CheckView
        {
            get;
            protected set;
        } = new Xamarin.Forms.TableSection();
        /// <summary>
        /// Top-level action map: one entry per key of the metadata string, each holding that key's
        /// raw value, which ActionRoute.GetSubActions and GetPrams split further when a step needs
        /// it.
        /// </summary>
        private Dictionary<string, string> ActionList = new Dictionary<string, string>();
        /// <summary>
        /// Holds the current node set; the pagination action in LoadData swaps it for a Pagination
        /// built from that action's settings.
        /// </summary>
        public Pagination ListNode { get; protected set; } = new Pagination();

        /// <summary>
        /// Raw value of the meta "keyValuePairs" sub-action, stored unparsed.
        /// </summary>
        public string sUserOptionPair = "";
        /// <summary>
        /// Last non-empty XML given to LoadResponse or LoadResponseNode(string); LoadResponseNode()
        /// parses it again without any new request.
        /// </summary>
        public string LastloadResponce { get; protected set; } = "";
        private string GroupBy { get; set; } = "";
        private string FilterBy { get; set; } = "";
        public string questionNode = "";
        public Dictionary<int, Dictionary<string, string>> questionNodes
        {
            get;
            protected set;
        } = new Dictionary<int, Dictionary<string, string>>();
        public List<View> questionViewList = new List<View>();

        private Dictionary<string, string> CodeToTitle = new Dictionary<string, string>();

        /// <summary>
        /// -1 until the config "pickerIndex" command supplies a whole number; a value that fails
        /// int.TryParse leaves it unchanged.
        /// </summary>
        public int pickerIndex { get; set; } = -1;


        // Grapth Variables
        private XMLGrapthData GrathData = new XMLGrapthData();

        public List<VC_RadioStackLayout> RadioList { get; protected set; } = new List<VC_RadioStackLayout>();
        public List<VC_CheckBox> CheckList { get; protected set; } = new List<VC_CheckBox>();
        /// <summary>
        /// Defaults to one hour after construction; LoadData replaces it when meta cache is "true".
        /// </summary>
        public DateTime CacheTimeToLive = DateTime.Now.AddHours(1);
        public DateTime LastUpdated { get; protected set; } = DateTime.Now;
        //Startup Flags
        private bool AllowReload = true;

        public string sURI { get; set; } = "";
        /// <summary>
        /// Index into nodes used by getNode; -1 means no node is selected and gives an empty
        /// dictionary without logging.
        /// </summary>
        internal int NodeID = -1;
        internal int XMLNodeNum = -1;

        /// <summary>
        /// Both separators default to a comma until the config "setSeparator" or "setSaveSeparator"
        /// command replaces them.
        /// </summary>
        public string TextSeparator { get; protected set; } = ",";

        public string TextSaveSeparator { get; protected set; } = ",";

        public List<VC_RadioGridLayout> RadioGroups { get; protected set; } = new List<VC_RadioGridLayout>();
        public List<WrappedSelection<ListViewData>> listData { get; protected set; }

        public string SummaryHTML { get; protected set; } = "";

        private string LastOnUpdateData = "";

        private QuestionNodes CheckBoxData = new QuestionNodes();

        /// <summary>
        /// Starts as an empty array so getGroupItems returns an empty result before any response
        /// has been loaded.
        /// </summary>
        private LandeTec.nodes.GroupedListViewDataModel[] StoreGroupItems = new LandeTec.nodes.GroupedListViewDataModel[0];
        public LandeTec.nodes.GroupedListViewDataModel[] GroupItems { get; set; }

        /// <summary>
        /// Returns the ActionList instance itself, so changes made by a caller show up in this
        /// object too; getActionList does the same.
        /// </summary>
        public Dictionary<string, string> MetaActions
        {
            get { return ActionList; }
        }

        public string ValueToSend { get; set; }

        /// <summary>
        /// Node dictionaries keyed 0, 1, 2 … in load order, read from and written to ListNode.
        /// </summary>
        public Dictionary<int, Dictionary<string, string>> nodes
        {
            get
            {
                return ListNode.Nodes;
            }
            // The incoming set is stored first, then filtered again when the top-level config
            // action has a "remove" entry, so every assignment of nodes (for example the limitNode
            // filter) keeps removed nodes out.
            set
            {
                ListNode.SetNodes(value, false);
                if (ActionList.ContainsKey("config"))
                {
                    Dictionary<string, string> configActions = ActionRoute.GetSubActions(ActionList, "config");
                    if (configActions.ContainsKey("remove"))
                    {
                        // RemoveNodeFromList reads the set just stored through the nodes getter,
                        // and its result replaces it.
                        ListNode.SetNodes(RemoveNodeFromList(ActionRoute.GetPrams(configActions["remove"])), false);
                    }
                }
            }
        }

        public Dictionary<int, int> NodesGroupByOrderNodes
        {
            get { return ListNode.GroupByOrder; }
        }

        public Page page { get; protected set; }
        public bool IsMandatory { get; protected set; }
        public bool IsCache { get; protected set; }
        public bool HasSwipLogic { get; protected set; }

        /// <summary>
        /// For a ListView the answer comes from listData and the stored flag is ignored; for every
        /// other type it is the flag last set.
        /// </summary>
        public bool HasData
        {
            get
            {
                if (GarnelorXamarinApplication.strEq(Type, "ListView", true))
                {
                    return listData.Count > 0;
                }
                return _HasData;
            }
            set
            {
                _HasData = value;
            }
        }

        public bool IsGrid { get; protected set; }
        public bool IsLongLoad { get; internal set; }

        /// <summary>
        /// Requests the next page of a paginated list by writing ListNode.LastOid under
        /// ListNode.PaginationKey into page.SavedData before calling update().
        /// </summary>
        internal void GetMoreItems()
        {
            string lastOid = ListNode.LastOid;
            // An empty LastOid leaves any value saved earlier under the key as it was, and
            // update() is still called.
            if (!string.IsNullOrEmpty(lastOid))
            {
                if (page.SavedData.ContainsKey(ListNode.PaginationKey))
                {
                    page.SavedData[ListNode.PaginationKey] = lastOid;
                }
                else
                {
                    page.SavedData.Add(ListNode.PaginationKey, lastOid);
                }
            }
            update();
        }

        //Our MetaData constructor.
        public MetaData(Page page, string pageName, string Tag, string action, string value, string data, Dictionary<string, string> Actions = null)
        {
            // The page is stored first because LoadData reads page.Name while it parses the
            // metadata.
            this.page = page;
            PageName = pageName;
            this.Tag = Tag;
            DisplayString = value;
            Data = data;

            // A data string of one character or fewer is not parsed, so ActionList stays empty and
            // all settings keep their defaults.
            if (data.Length > 1)
            {
                LoadData(data, Actions);
            }
            // listData is created only after LoadData has run, so steps inside LoadData do not
            // read it.
            listData = new List<WrappedSelection<ListViewData>>();


            // Goes through the nodes setter, so ListNode starts with an empty set and any config
            // remove filter has been applied once.
            this.nodes = new Dictionary<int, Dictionary<string, string>>();
            // Type is only known here because LoadData's config "type" command set it;
            // DisplayString is then used as the XML of the row layout.
            if (DisplayString.Length > 1 && GarnelorXamarinApplication.strEq(Type, "ListView", true))
            {
                loadView(DisplayString);
            }
            // Swipe handling is registered with the page only when the config "isSwiplogic"
            // command was present and a page was given.
            if (HasSwipLogic)
            {
                if (page != null)
                {
                    page.AddSwipLogic(this);
                }
            }

        }
        /// <summary>
        /// Stores a DataTemplate whose factory builds a fresh ViewCell from the same XML through
        /// page.getViewFromStr each time a row is created; null or one-character XML leaves
        /// DataTemplate unset.
        /// </summary>
        private void loadView(string xml)
        {
            if (xml != null)
            {
                if (xml.Length > 1)
                {
                    DataTemplate = new DataTemplate(() =>
                    {
                        ViewCell cv = new ViewCell();
                        View v = page.getViewFromStr(xml);
                        cv.View = v;
                        return cv;
                    });
                }
            }
        }

        public DataTemplate DataTemplate { get; protected set; }

        public Dictionary<string, string> getActionList()
        {
            return ActionList;
        }
        public Dictionary<int, Dictionary<string, string>> GetNodes()
        {
            return nodes;
        }
        /// <summary>
        /// Returns the selected node, or a new empty dictionary when NodeID is out of range, so
        /// callers need no null check.
        /// </summary>
        public Dictionary<string, string> getNode()
        {
            Dictionary<string, string> node = new Dictionary<string, string>();
            // Indexing by position works because every node set built in this class is keyed 0 to
            // Count-1; for example 3 nodes and NodeID 3 gives an empty dictionary and a log line.
            if (NodeID > -1 && NodeID < nodes.Count)
            {
                node = nodes[NodeID];
            }
            else
            {
                if (NodeID > -1)
                {
                    Utilities.Log("Node not found: Nodes count: " + nodes.Count + " Index:" + NodeID);
                }

            }
            return node;
        }
        public VCXMLNode getXMLNode(string id)
        {
            return nodesRoot.getNode(id);
        }

        /// <summary>
        /// Parses the metadata string into ActionList and then reads the pagination, beaconsConfig,
        /// meta and preLoad actions in that order; the optional ActionsList argument is refilled
        /// with a copy of the result.
        /// </summary>
        private void LoadData(string data, Dictionary<string, string> ActionsList = null)
        {
            try
            {
                // Items alternate key, value: "meta~cache(true)~onClick~x" splits into 4 steps and
                // gives 2 entries.
                string[] steps = data.Split('~');
                // With an odd count the last key has no value, so the page's stored metadata is
                // cleared, an alert is shown and the method returns before any action, setting or
                // ActionsList copy is applied.
                if (steps.Length % 2 != 0)
                {
                    DatabaseHelper.Instance.clearPageMeta();
                    Utilities.Log("MetaData Node: Error data string can not have an odd number of elements Page: " + page.Name + ", Tag: " + Tag);
                    page.DisplayAlert("Error With Metadata", "Error 350: Loading Logic data [key][data] missmatch for Tag:" + Tag, "OK");
                    return;
                }
                try
                {
                    for (int i = 0; i < steps.Length; i++)
                    {
                        // Keys and values are trimmed, so " meta " and "meta" count as the same
                        // key.
                        if (!ActionList.ContainsKey(steps[i].Trim()))
                        {
                            ActionList.Add(steps[i].Trim(), steps[++i].Trim());
                        }
                        else
                        {
                            Utilities.Log("Metadata error doubled up action TAG: " + Tag + " Action: " + steps[i].Trim() + " Page: " + page.Name);
                            // A repeated key keeps the value that comes last and alerts the
                            // current page, which may differ from the page that owns this object.
                            ActionList[(steps[i].Trim())] = steps[++i].Trim();
                            Page subPage = GarnelorXamarinApplication.Instance.getCurrentPage();
                            if (subPage != null)
                            {
                                subPage.DisplayAlert("Error", "Metadata has a doubled up action TAG:" + Tag + " Action:" + steps[i].Trim(), "OK");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utilities.Log(ex.ToString());
                }

                // The action list is built from the raw data string, not from ActionList, so it
                // sees every pair including repeated keys.
                actionList = ActionManager.SetupActionList(new ActionSetup
                {
                    MetaTag = Tag,
                    PageName = page.Name,
                    MetaData = data
                });
            }
            catch (Exception ex)
            {
                // After an exception the stored page metadata is cleared, but processing goes on
                // below with whatever reached ActionList.
                DatabaseHelper.Instance.clearPageMeta();
                Utilities.Log("Metadata exception Page: " + page.Name + " Tag: " + Tag + " " + ex.ToString());
            }

            // Pagination is read before the meta config commands because "isBeaconSorce" sets a
            // flag on ListNode; replacing ListNode afterwards would lose that flag.
            if (ActionList.ContainsKey("pagination"))
            {
                ListNode = new Pagination(ActionRoute.GetSubActions(ActionList["pagination"]));
            }
            // A beacon view's look-up of the ids near each beacon (method, node, key, criteria, prams).
            if (ActionList.ContainsKey("beaconsConfig"))
            {
                _estimoteData = new LandeTec.Beacons.Estimote.EstimoteData(this, ActionRoute.GetSubActions(ActionList, "beaconsConfig"));
            }


            if (ActionList.ContainsKey("meta"))
            {
                Dictionary<string, string> actionsList = ActionRoute.GetSubActions(ActionList, "meta");
                if (actionsList.ContainsKey("cache"))
                {
                    // Only the exact strings "true" and "false" are recognised; any other value,
                    // including "True", turns caching off and is logged.
                    switch (actionsList["cache"])
                    {
                        case "true":
                            IsCache = true;
                            CacheTimeToLive = setCacheTimeToLive();
                            break;
                        case "false":
                            IsCache = false;
                            break;
                        default:
                            IsCache = false;
                            Utilities.Log("Cache option Tag: " + Tag + " was not found setting to false.");
                            break;

                    }
                }
                if (actionsList.ContainsKey("config"))
                {
                    string[] cmds = new string[0];
                    // If the config parameters cannot be split, the error is logged and shown, and
                    // cmds stays empty so no command runs.
                    try
                    {
                        cmds = ActionRoute.GetPrams(actionsList["config"]);
                    }
                    catch
                    {
                        Utilities.Log("Odd number of parameters on Page: " + page.Name + " Tag: " + Tag);
                        Page mypage = page.getPage();
                        if (mypage != null)
                        {
                            mypage.DisplayAlert("5434 MetaData Eror", "Page:" + PageName + ", Tag:" + Tag, "OK");
                        }
                    }
                    // Commands are read left to right. Flag commands such as isDate also skip the
                    // token after them, whatever it says: "isDate,false,dis,name" still sets
                    // _isDate and then sets toDisplay to "name". Value commands take the next
                    // token as their value. A token that matches no case is passed over by itself,
                    // so the next token is read as a command.
                    for (int i = 0; i < cmds.Length; i++)
                    {
                        string s = cmds[i];
                        switch (s)
                        {
                            // Unlike the other flags, longLoad takes no following token; in
                            // "longLoad,true" the "true" is read as a command and ignored.
                            case "longLoad":
                                IsLongLoad = true;
                                break;
                            case "isBeaconSorce":
                                ListNode.IsBeaconSource = true;
                                i++;
                                break;
                            case "isDate":
                                _isDate = true;
                                i++;
                                break;
                            case "isTime":
                                _isTime = true;
                                i++;
                                break;
                            case "allowReload":
                                AllowReload = false;
                                i++;
                                break;
                            // Separator values are taken as given, without trimming.
                            case "setSeparator":
                                TextSeparator = cmds[++i];
                                break;
                            case "setSaveSeparator":
                                TextSaveSeparator = cmds[++i];
                                break;
                            case "isGrid":
                                IsGrid = true;
                                if (toDisplay == null)
                                    toDisplay = "";
                                i++;
                                break;
                            case "isSwiplogic":
                                HasSwipLogic = true;
                                i++;
                                break;

                            case "allowMultiple":
                                allowMultiple = true;
                                i++;
                                break;
                            case "mandatory":
                                IsMandatory = true;
                                i++;
                                break;
                            // Removes stored metadata for this page under the key given in the
                            // next token.
                            case "delete":
                                DatabaseHelper.Instance.DeleteMetaAsync(Settings.AppID, page.Name, cmds[++i]);
                                break;
                            case "groupBy":
                                GroupBy = cmds[++i];
                                break;
                            case "dis":
                                toDisplay = cmds[++i];
                                break;
                            case "data":
                                toSend = cmds[++i];
                                break;
                            case "type":
                                Type = cmds[++i].ToLower();
                                break;
                            case "node":
                                NodeName = cmds[++i];
                                break;
                            case "userOptionNode":
                                userOptionNodeName = cmds[++i];
                                break;
                            case "response":
                                Response = cmds[++i];
                                break;
                            case QUESTION_NODE_NAME:
                                questionNode = cmds[++i];
                                break;
                            case "buttonNode":
                                DisplayButtonsNode = cmds[++i];
                                break;
                            // A non-numeric value leaves pickerIndex unchanged.
                            case "pickerIndex":
                                if (int.TryParse(cmds[++i].Trim(), out int index))
                                {
                                    pickerIndex = index;
                                }
                                break;
                        }
                    }
                }
                if (actionsList.ContainsKey("keyValuePairs"))
                {
                    sUserOptionPair = actionsList["keyValuePairs"];
                }
            }
            // preLoad "get" parameters alternate name and value; the pair named "method" gives the
            // method name and every other pair becomes a request parameter, so
            // "method,getCodes,site,12" gives method "getCodes" and {site: 12}.
            if (ActionList.ContainsKey("preLoad"))
            {
                Dictionary<string, string> actionsList = ActionRoute.GetSubActions(ActionList, "preLoad");
                if (actionsList.ContainsKey("get"))
                {
                    string[] cmds = ActionRoute.GetPrams(actionsList["get"]);
                    string method = "";
                    Dictionary<string, string> parms = new Dictionary<string, string>();
                    for (int i = 0; i < cmds.Length; i++)
                    {
                        if (cmds[i].Equals("method"))
                        {
                            method = cmds[++i];

                        }
                        else
                        {
                            parms.Add(cmds[i], cmds[++i]);
                        }
                    }
                    // Runs during construction, before the constructor has created listData or set
                    // nodes.
                    VcareCore.VCareServerPoplate(method, parms, this);
                }
            }
           
            // The caller's dictionary is cleared and filled with the parsed top-level actions,
            // giving the caller its own copy of ActionList.
            if (ActionsList != null)
            {
                ActionsList.Clear();
                foreach (string k in ActionList.Keys)
                {
                    ActionsList[k] = ActionList[k];
                }
            }

        }
        /// <summary>
        /// Splits on commas only; "a,b,,c" gives four entries including an empty one.
        /// </summary>
        public static string[] getOptions(string data)
        {
            return data.Split(',');
        }

        /// <summary>
        /// A missing key and a key whose value is empty both give ""; hasValue tells them apart.
        /// </summary>
        public string getValue(string key)
        {
            if (!ActionList.ContainsKey(key))
            {
                return "";
            }
            return ActionList[key];
        }

        public bool hasValue(string key)
        {
            return ActionList.ContainsKey(key);
        }

        /// <summary>
        /// Returns the groups held in StoreGroupItems that have at least one item, in their
        /// original order; groups with counts 2, 0 and 5 give a two-element array.
        /// </summary>
        public LandeTec.nodes.GroupedListViewDataModel[] getGroupItems()
        {
            List<LandeTec.nodes.GroupedListViewDataModel> array = new List<LandeTec.nodes.GroupedListViewDataModel>();

            for (int i = 0; i < StoreGroupItems.Length; i++)
            {
                if (StoreGroupItems[i].Count > 0)
                {
                    array.Add(StoreGroupItems[i]);
                }
            }
            LandeTec.nodes.GroupedListViewDataModel[] agroup = new LandeTec.nodes.GroupedListViewDataModel[array.Count];
            int j = 0;
            foreach (LandeTec.nodes.GroupedListViewDataModel a in array)
            {
                agroup[j] = a;
                j++;
            }

            return agroup;
        }
        /// <summary>
        ///  Main data loading function for these Objects. Should try to keep the functionality in this one uniform should  be designed to take in a http request and
        ///  process it according to rules defined in the metadata tags
        /// </summary>
        /// <param name="xml"></param>
        public bool LoadResponse(string xml)
        {
            // The return value is true only when the xml is non-empty; the rules below still run
            // on an empty or null response, against the nodes already held.
            bool bloadedData = false;
            if (!string.IsNullOrEmpty(xml))
            {
                LastloadResponce = xml;
                bloadedData = true;
                // Group items are saved through getGroupListArray before nodes is emptied and
                // reloaded.
                StoreGroupItems = getGroupListArray();
                nodes = new Dictionary<int, Dictionary<string, string>>();
                LoadNodes(xml, nodes, NodeName);
                DisplayTriggers(xml);
                page.updateView(Tag);
            }

            // A meta "pickerIndex" sub-action selects a picker entry after each load. int.TryParse
            // writes 0 into val when parsing fails, so a non-numeric value selects index 0, not
            // -1.
            if (ActionList.ContainsKey("meta"))
            {
                Dictionary<string, string> subactionlist = ActionRoute.GetSubActions(ActionList, "meta");
                if (subactionlist.ContainsKey("pickerIndex"))
                {
                    int val = -1;
                    int.TryParse(subactionlist["pickerIndex"], out val);
                    page.updatePicker(this, val);

                }
            }
            // A picker whose onClick keeps its value (saveValue, Page.OnPickerClicked) shows the
            // value kept last again.
            Dictionary<string, string> clicks = ActionList.ContainsKey("onClick") ? ActionRoute.GetSubActions(ActionList, "onClick") : new Dictionary<string, string>();
            if (clicks.ContainsKey("saveValue"))
            {
                // Only the first saveValue parameter is used, as the key of the value stored last
                // for this app and page.
                setDropDown(DatabaseHelper.Instance.getLastInput($"{Settings.AppID}", page.Name, ActionRoute.GetPrams(clicks["saveValue"])[0]));
            }
            // The control is shown and enabled again when nodes come back, so it follows the
            // result of each load, not just the first.
            if (ActionList.ContainsKey("hideNoNodes"))
            {
                View v = page.getView(Tag);
                if (nodes.Count() == 0)
                {
                    v.IsVisible = false;
                    v.IsEnabled = false;
                }
                else
                {
                    v.IsVisible = true;
                    v.IsEnabled = true;
                }
            }
            if (ActionList.ContainsKey("onUpdate"))
            {
                Dictionary<string, string> dlst = ActionRoute.GetSubActions(ActionList, "onUpdate");
                if (dlst.ContainsKey("limitNode"))
                {
                    // limitNode keeps only nodes whose field equals the given value: "status,open"
                    // keeps those with status "open" and renumbers them from 0. Parameters after
                    // the first two are ignored.
                    string[] limitNodes = ActionRoute.GetPrams(dlst["limitNode"]);
                    Dictionary<int, Dictionary<string, string>> newNodes = new Dictionary<int, Dictionary<string, string>>();
                    if (limitNodes.Length > 1)
                    {
                        string key = limitNodes[0];
                        string value = limitNodes[1];
                        foreach (int i in nodes.Keys)
                        {
                            if (nodes[i].ContainsKey(key) && GarnelorXamarinApplication.strEq(nodes[i][key], value, true))
                            {
                                newNodes.Add(newNodes.Count, nodes[i]);
                            }
                        }
                        // Assigning through the setter also applies the config remove filter to
                        // the reduced set.
                        nodes = newNodes;

                    }
                    else
                    {
                        Utilities.Log("Metadata node missing limitNode value: Tag: " + Tag + ", Action: LoadResponse");
                    }


                }
            }

            if (ActionList.ContainsKey("config"))
            {
                Dictionary<string, string> keyLst = ActionRoute.GetSubActions(ActionList, "config");
                if (keyLst.ContainsKey("isEmpty"))
                {
                    // isEmpty runs only when the load left no nodes.
                    if (nodes.Count() < 1)
                    {
                        string[] prams = ActionRoute.GetPrams(keyLst["isEmpty"]);

                        Page p = page;
                        MetaData pm = this;

                        // Parameters form a small script read left to right, starting at this page
                        // and this object: "page,Home,tag,list1,action,update" switches to page
                        // Home, picks its list1 entry, then calls update on it. page must come
                        // before tag to reach another page's entry; an unknown tag keeps the
                        // earlier target; an unrecognised name is passed over by itself.
                        for (int i = 0; i < prams.Length; i++)
                        {
                            switch (prams[i].ToLower())
                            {
                                case "page":
                                    // Keywords are matched in lower case, but page names, tags and
                                    // action names after them are used as written (action names
                                    // are lower-cased).
                                    p = page.ContentApplication.getPageL(prams[++i]);
                                    break;
                                case "key":
                                case "tag":
                                    if (p.PageLogic.ContainsKey(prams[++i]))
                                    {
                                        pm = p.PageLogic[prams[i]];
                                    }
                                    break;
                                case "action":
                                    switch (prams[++i].ToLower())
                                    {
                                        case "update":
                                            pm.update();

                                            break;
                                        case "onclick":
                                            p.action(pm.Tag);

                                            break;
                                    }
                                    break;
                            }
                        }

                    }
                }
            }
            return bloadedData;
        }

        /// <summary>
        /// toRemove holds key, value pairs; a node is dropped when any pair matches one of its
        /// fields exactly (case-sensitive), and the kept nodes are renumbered from 0. For toRemove
        /// ["status","done"] and nodes {0: open, 1: done, 2: open}, the result is {0: first, 1:
        /// third}.
        /// </summary>
        private Dictionary<int, Dictionary<string, string>> RemoveNodeFromList(string[] toRemove)
        {
            Dictionary<int, Dictionary<string, string>> d = new Dictionary<int, Dictionary<string, string>>();
            foreach (Dictionary<string, string> subNode in nodes.Values)
            {
                bool add = true;
                for (int i = 0; i < toRemove.Length; i++)
                {
                    string key = toRemove[i];
                    string value = toRemove[++i];
                    if (subNode.ContainsKey(key) && String.Compare(subNode[key], value) == 0)
                        add = false;
                }
                if (add)
                {
                    d.Add(d.Count, subNode);
                }
            }
            return d;
        }

        /// <summary>
        /// Rebuilds nodes from the last stored response without re-running display triggers,
        /// refreshing the view or applying the onUpdate, meta and config rules.
        /// </summary>
        public void LoadResponseNode()
        {
            if (LastloadResponce.Length > 1)
            {
                StoreGroupItems = getGroupListArray();
                nodes = new Dictionary<int, Dictionary<string, string>>();
                LoadNodes(LastloadResponce, nodes, NodeName);
            }
        }
        /// <summary>
        /// Loads a response as a graph: nodes comes from the children of the element named by
        /// RootNode, and group items, display triggers, the view and any onSelection actions are
        /// refreshed. The meta pickerIndex and onUpdate limitNode rules at the end run even when
        /// xml is null or too short.
        /// </summary>
        public void LoadResponseNode(string xml)
        {
            if (xml != null)
            {
                if (xml.Length > 1)
                {
                    LastloadResponce = xml;
                    StoreGroupItems = getGroupListArray();
                    nodes = new Dictionary<int, Dictionary<string, string>>();
                    GrathData = new XMLGrapthData();
                    // Default root element; a meta config "rootnode" pair replaces it, but only
                    // when meta has no "node" sub-action.
                    string RootNode = "poAllCodes";
                    if (ActionList.ContainsKey("meta"))
                    {
                        var act = ActionRoute.GetSubActions(ActionList, "meta");
                        // When a node sub-action is present, the config parameters are not
                        // scanned, so RootNode stays "poAllCodes".
                        if (act.ContainsKey("node"))
                        {
                            string nodeName = ActionRoute.GetPrams(act["node"])[0];
                        }
                        else
                        {
                            // The parameters are read in pairs: "node" and any unknown name skip
                            // their value, and "rootnode" takes it. For
                            // "node,codes,rootnode,items" RootNode becomes "items". A missing
                            // config gives a single empty token, which is skipped.
                            string[] prams = act.ContainsKey("config") ? ActionRoute.GetPrams(act["config"]) : new string[] { "" };
                            for (int i = 0; i < prams.Length; i++)
                            {
                                switch (prams[i].ToLower())
                                {
                                    case "node":
                                        i++;
                                        break;
                                    case "rootnode":
                                        RootNode = prams[++i];
                                        break;
                                    default:
                                        i++;
                                        break;
                                }
                            }
                        }

                    }

                    // The nodes filled here are replaced below by the graph children.
                    LoadNodes(xml, nodes, NodeName);
                    parentGrathNode = null;

                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        // With no resolver, the parser does not fetch external DTDs or entities
                        // named in the response.
                        doc.XmlResolver = null;
                        doc.Load(new StringReader(xml));
                        parentGrathNode = doc.DocumentElement;

                        // Graph data is filled only when the element compared below is named
                        // exactly RootNode (case-sensitive); otherwise GrathData stays empty and
                        // nodes ends up empty. A parse error is logged and leads to the same empty
                        // result.
                        MoveToNode(parentGrathNode, RootNode);

                        GrathData = new XMLGrapthData();
                        if (String.Compare(parentGrathNode.Name, RootNode) == 0)
                            GrathData.popData(parentGrathNode);

                    }
                    catch (Exception ex)
                    {
                        Utilities.Log("Exception loading metadata: " + ex.Message + ", " + ex.StackTrace);
                    }

                    // listData is cleared before the list view data is rebuilt from the new node
                    // set.
                    listData = new List<WrappedSelection<ListViewData>>();
                    nodes = new Dictionary<int, Dictionary<string, string>>();
                    // Each child element's field dictionary becomes one node, numbered from 0 in
                    // document order.
                    if (GrathData.hasNods)
                    {
                        foreach (XMLGrapthData d in GrathData.childNode)
                        {
                            nodes.Add(nodes.Count, d.node);
                        }
                    }
                    // Passed straight to ListNode, so the config remove filter that the nodes
                    // setter applies is not applied to this set.
                    ListNode.SetNodes(nodes, false);

                    GroupItems = setupListViewData(nodes, true);

                    DisplayTriggers(xml);
                    page.updateView(Tag);
                    // listData was emptied above, so onSelection actions run only if the rebuild
                    // after that left it with entries.
                    if (ActionList.ContainsKey("onSelection"))
                    {
                        // we have a selection meta data
                        if (listData.Count > 0)
                        {
                            var selectionActions = ActionRoute.GetSubActions(ActionList, "onSelection");
                            OnSelectionSet(selectionActions, listData);
                        }
                    }
                }
            }



            // Same pickerIndex and limitNode handling as in LoadResponse, with the same TryParse
            // fallback to 0.
            if (ActionList.ContainsKey("meta"))
            {
                Dictionary<string, string> subactionlist = ActionRoute.GetSubActions(ActionList, "meta");
                if (subactionlist.ContainsKey("pickerIndex"))
                {
                    int val = -1;
                    int.TryParse(subactionlist["pickerIndex"], out val);
                    page.updatePicker(this, val);

                }
            }

            if (ActionList.ContainsKey("onUpdate"))
            {
                Dictionary<string, string> dlst = ActionRoute.GetSubActions(ActionList, "onUpdate");
                if (dlst.ContainsKey("limitNode"))
                {
                    string[] limitNodes = ActionRoute.GetPrams(dlst["limitNode"]);
                    Dictionary<int, Dictionary<string, string>> newNodes = new Dictionary<int, Dictionary<string, string>>();
                    if (limitNodes.Length > 1)
                    {
                        string key = limitNodes[0];
                        string value = limitNodes[1];
                        foreach (int i in nodes.Keys)
                        {
                            if (nodes[i].ContainsKey(key) && GarnelorXamarinApplication.strEq(nodes[i][key], value, true))
                            {
                                newNodes.Add(newNodes.Count, nodes[i]);
                            }
                        }
                        nodes = newNodes;

                    }
                    else
                    {
                        Utilities.Log("Metadata node missing limitNode value: Tag: " + Tag + ", Action: LoadResponse");
                    }


                }
            }
        }
        /// <summary>
        /// Loads the response as a graph, then, for controls of type view or stacklayout with a
        /// setCheckBox action, replaces the control's children with one check box per graph child;
        /// UpdateCheckBox runs in every case.
        /// </summary>
        public void LoadResponseCheck(string xml)
        {
            LoadResponseNode(xml);
            // A setCheckBox action is ignored unless Type is view or stacklayout, and nothing is
            // rebuilt when the response gave no graph children.
            if (ActionList.ContainsKey("setCheckBox"))
            {
                if (GarnelorXamarinApplication.strEq(Type, "view", true) || GarnelorXamarinApplication.strEq(Type, "stacklayout", true))
                {
                    Dictionary<string, string> cLst = ActionRoute.GetSubActions(ActionList, "setCheckBox");
                    if (GrathData.hasNods)
                    {
                        // display names the field shown as the label; value falls back to the same
                        // field name, so with only "display(name)" each box's label and value both
                        // come from "name".
                        string ld = cLst.ContainsKey("display") ? cLst["display"] : "";
                        string v = cLst.ContainsKey("value") ? cLst["value"] : ld;
                        string ck = cLst.ContainsKey("key") ? cLst["key"] : "";


                        CheckList = new List<VC_CheckBox>();
                        foreach (XMLGrapthData d in GrathData.childNode)
                        {
                            VC_CheckBox ccb = new VC_CheckBox();
                            // A child without the display field shows "Text not found"; one
                            // without the value field gets an empty value.
                            ccb.DefaultText = d.node.ContainsKey(ld) ? d.node[ld] : "Text not found";
                            ccb.value = d.node.ContainsKey(v) ? d.node[v] : "";
                            ccb.CheckedChanged += page.OnCheck;
                            ccb.Meta = this;
                            // A box starts checked only when a key field is configured and that
                            // field holds "true".
                            if (ck.Length > 0 && d.node.ContainsKey(ck) && GarnelorXamarinApplication.strEq("true", d.node[ck], true))
                            {
                                ccb.Checked = true;
                            }
                            CheckList.Add(ccb);
                        }
                        // The control registered under Tag is cast to VC_StackLayout, so with a
                        // setCheckBox action the control must be that type.
                        VC_StackLayout v1 = (VC_StackLayout)page.getView(Tag);
                        // Width and minimum width are set to 20000 so the layout requests a width
                        // wider than any screen.
                        v1.WidthRequest = 20000;
                        v1.Children.Clear();
                        v1.MinimumWidthRequest = 20000;
                        foreach (VC_CheckBox add in CheckList)
                        {
                            v1.Children.Add(add);
                        }
                        // The size from before the rebuild is stored in OldHeight and OldWidth,
                        // after the children have been replaced.
                        v1.OldHeight = v1.Height;
                        v1.OldWidth = v1.Width;
                        // Runs after every new box is in CheckList and on screen, so SetCheckValue
                        // works on the new set.
                        SetCheckValue();
                    }
                }
            }
            UpdateCheckBox();
        }
    }
}
