/*
 * Drives the view registered under this MetaData's Tag from two kinds of input: XML responses and
 * Estimote beacon sightings. XML can size a grid, show, hide or relabel the view, and be forwarded
 * to other pages or copied into page saved data. Parameter arrays from ActionRoute.GetPrams are
 * read as name/value pairs, and an unknown name skips its value. Beacon updates first fill
 * BeaconsDataCache with a SOAP call per uncached hotspot. The oids those beacons map to are then
 * compared with the "oid" values in nodes, and panels are added and removed to match. Each shown
 * oid has a Grid child in the tagged VC_StackLayout whose first child is a VC_Panel coded with
 * that oid, plus a model in GroupItems[0] and an entry in nodes.
 */
using System;
using Xamarin.Forms;
using LandeTec.Ui.Controls;
using System.Collections.Generic;
using LandeTec.Utilities;
using LandeTec.GarneLorMods;
using LandeTec.Application.ActionLogic;
using static System.String;
using System.Linq;
using LandeTec.Beacons.Estimote;
using LandeTec.nodes;
using LandeTec.Models.Transfer;

namespace LandeTec.Ui.Dynamic
{
    public partial class MetaData
    {
        /// <summary>
        /// Fits grid counts to the measured size of the view and returns the same dictionary,
        /// changed in place. Nothing changes until the view has been laid out with positive height
        /// and width. Existing "rows" and "columns" entries are overwritten, but they are never
        /// added.
        /// </summary>
        Dictionary<string, string> UpdateIconCount(View iconView, Dictionary<string, string> subActions)
        { //if a panel display, set the allowed rows and columns
            if (iconView.Height > 0 && iconView.Width > 0)
            {
                var sH = iconView.Height;
                var sW = iconView.Width;
                if (subActions.ContainsKey("gridHeight"))
                {
                    int ph = 0;
                    if (Int32.TryParse(subActions["gridHeight"], out ph))
                        if (ph < sH)
                        {
                            // panelHeight records the full view height whenever a parsed
                            // gridHeight is smaller than it; width has no matching entry.
                            if (subActions.ContainsKey("panelHeight")) subActions["panelHeight"] = sH + ""; else subActions.Add("panelHeight", sH + "");
                            // A height of 450 with gridHeight 100 gives floor(4.5) = 4 rows. A
                            // gridHeight at or above the view height leaves rows and panelHeight
                            // as they were.
                            int gridCount = (int)Math.Floor(sH / ph);
                            if (subActions.ContainsKey("rows"))
                                if (gridCount > 0) subActions["rows"] = gridCount + "";
                        }
                }
                if (subActions.ContainsKey("gridWidth"))
                {
                    int pw = 0;
                    if (Int32.TryParse(subActions["gridWidth"], out pw))
                        if (pw < sW)
                        {
                            int gridCount = (int)Math.Floor(sW / pw);
                            if (subActions.ContainsKey("columns"))
                                if (gridCount > 0) subActions["columns"] = gridCount + "";
                        }
                }
            }
            return subActions;
        }

        /// <summary>
        /// Shows and enables the tagged view only when the leaf in the first node parsed from the
        /// xml holds a non-empty value other than "false"; otherwise the view is hidden and
        /// disabled. If the xml yields no nodes, the view keeps its current state.
        /// </summary>
        void XmlShow(string xml,string[] xmlShow)
        {
            View iconView = page.getView(Tag);
            if (iconView == null || xmlShow == null) return;

            string node = "",leaf="";
            // xmlShow is read as name/value pairs such as "node,Item,leaf,Visible". The increment
            // in each case moves past the value, and an unknown name skips its value too.
            for(int i=0;i< xmlShow.Length;i++)
                switch(xmlShow[i])
                {
                    case "node":
                        node = xmlShow[++i];
                        break;
                    case "leaf":
                        leaf = xmlShow[++i];
                        break;
                    default:
                        i++;
                        break;
                }

            var nList = GarneLorMods.Utilities.XMLtoNodes(node, xml);
            if(nList.Count>0)
            {
                bool show = false;
                // A missing leaf key counts as hidden, as does a null or empty value.
                if (nList[0].ContainsKey(leaf) && !IsNullOrEmpty(nList[0][leaf]) && !GarnelorXamarinApplication.strEq(nList[0][leaf],"false",true))
                    show = true;
                iconView.IsEnabled = show;
                iconView.IsVisible = show;
            }
        }

        /// <summary>
        /// Sets the text of the tagged view to the leaf value in the first parsed node, using the
        /// same node/leaf pair parsing as XmlShow. The type test is exact, so only a VC_Label
        /// itself is updated, and a missing leaf leaves the text unchanged.
        /// </summary>
        void XmlUpdate(string xml, string[] xmlUpdate)
        {
            View iconView = page.getView(Tag);
            if (iconView == null || xmlUpdate == null) return;

            string node = "", leaf = "";
            for (int i = 0; i < xmlUpdate.Length; i++)
                switch (xmlUpdate[i])
                {
                    case "node":
                        node = xmlUpdate[++i];
                        break;
                    case "leaf":
                        leaf = xmlUpdate[++i];
                        break;
                    default:
                        i++;
                        break;
                }

            var nList = GarneLorMods.Utilities.XMLtoNodes(node, xml);
            if (nList.Count > 0 )
            {
                if (nList[0].ContainsKey(leaf))
                    if (iconView.GetType() == typeof(VC_Label))
                        ((VC_Label)iconView).Text = nList[0][leaf];
            }
        }

        public void ReloadXML()
        {
            // Replays the last stored response through onUpdate. A response of zero or one
            // character, or AllowReload being off, does nothing.
            if(LastloadResponce.Length>1 && AllowReload)
                onUpdate(LastloadResponce);
        }

        /// <summary>
        /// Forwards the xml only when the data has a "passTo" entry, which is expanded into its
        /// name/value parameters.
        /// </summary>
        private void PassTo(string xml, Dictionary<string, string> data)
        {
            if(data.ContainsKey("passTo"))
                PassTo(xml, ActionRoute.GetPrams(data["passTo"]));
        }
         /// <summary>
         /// Sends the xml to the onUpdate of MetaData entries on other pages. Pairs are applied in
         /// order, so a "page" pair affects only the "tag" pairs after it. For example,
         /// "page,Home,tag,List" updates the List entry on the Home page, and a tag not in that
         /// page's PageLogic is skipped.
         /// </summary>
         private void PassTo(string xml, string[] data)
        {
            Page passPage = this.page;
            for (int i=0;i<data.Length;i++)
            {//loop through collecting the pram information

                switch (data[i])
                {
                    case "getPage":
                    case "page":
                        passPage = this.page.ContentApplication.getPageL(data[++i]);
                        break;
                    case "key":
                    case "tag":
                        var tag = data[++i];
                        if (passPage.PageLogic.ContainsKey(tag))
                            passPage.PageLogic[tag].onUpdate(xml);
                        break;
                    default:
                        i++;//needed to skip nextline when there is no known tag
                        break;
                }
            }

        }

        private void SaveData(Dictionary<string, string> data)
        {
            if (data.ContainsKey("saveData"))
                SaveData(ActionRoute.GetPrams(data["saveData"]));
        }
        /// <summary>
        /// Copies values into the saved data of a destination page. passPage receives the values
        /// and starts as this page, getPage is the page read from, and dataSource is the MetaData
        /// whose first node is read. The "page", "getPage" and "tag" pairs change these for the
        /// pairs that follow.
        /// </summary>
        void SaveData(string[] data)
        {
            Page passPage = this.page;
            Page getPage = this.page;
            getPage.getExtranalNode();
            MetaData dataSource = this;
            for (int i = 0; i < data.Length; i++)
            {//loop through collecting the pram information
                switch (data[i])
                {
                    case "tag":
                        var tag = data[++i];
                        // The tag is looked up on the destination page first, then on the source
                        // page; if neither has it, the earlier dataSource stays.
                        if (passPage.PageLogic.ContainsKey(tag)) dataSource = passPage.PageLogic[tag];
                        else if (getPage.PageLogic.ContainsKey(tag)) dataSource = getPage.PageLogic[tag];
                        break;

                    // "key,Name" saves Name under its own name. The value comes from dataSource's
                    // first node, then the source page's saved data, then its external node; a key
                    // found nowhere saves nothing.
                    case "key":
                        var key = data[++i];
                        if (dataSource.nodes.Count > 0 && dataSource.nodes[0].ContainsKey(key))
                        {
                            passPage.setSaveData(key, dataSource.nodes[0][key]);
                        }
                        else if (getPage.SavedData.ContainsKey(key))
                            passPage.setSaveData(key, getPage.SavedData[key]);
                        else if (getPage.getExtranalNode().ContainsKey(key))
                            passPage.setSaveData(key, getPage.getExtranalNode()[key]);
                        break;

                    case "page":
                        passPage = this.page.ContentApplication.getPageL(data[++i]);
                        break;
                    case "getPage":
                        getPage = this.page.ContentApplication.getPageL(data[++i]);
                        break;

                    // Any other pair is "saveKey,getKey": the value of getKey is saved under
                    // saveKey. The lookup order differs from "key": saved data, then external
                    // node, then dataSource's first node only when dataSource holds exactly one
                    // node.
                    default:
                        var sk = data[i];
                        var gk = data[++i];

                        if (getPage.SavedData.ContainsKey(gk))
                            passPage.setSaveData(sk, getPage.SavedData[gk]);
                        else if (getPage.getExtranalNode().ContainsKey(gk))
                            passPage.setSaveData(sk, getPage.getExtranalNode()[gk]);
                        else if (dataSource.nodes.Count == 1 && dataSource.nodes[0].ContainsKey(gk))
                            passPage.setSaveData(sk, dataSource.nodes[0][gk]);
                        break;
                }
            }
        }

        /// <summary>
        /// Brings the beacon panels in line with the beacons now seen. The cache is filled before
        /// the try block, so an exception from PoplateBeaconCache reaches the caller instead of
        /// being logged here.
        /// </summary>
        internal void UpdateBeaconDisplay(IEnumerable<EstimoteBeacon> data)
        {
            PoplateBeaconCache(data);

            try
            {
                if (GroupItems == null)
                    InitaliseGroupItems();

                // Without Estimote data the method stops after the cache fill and GroupItems
                // setup, and the display is left as it is.
                if (_estimoteData == null)
                    return;

                // If the child count no longer matches nodes, nodes is emptied. Every oid to show
                // then counts as new below, and nothing counts as removed.
                CheckDisplay();

                List<string> residentsToShow = _estimoteData?.GetGarnelorClientOids(data);

                BeaconsDataCache.SetNodesActive(data);
                // This is taken as a list before any add or remove. Both differences below
                // therefore use the oids shown at the start of this update, even though their lazy
                // queries run later while nodes changes.
                List<string> existingResidentsShown = this.nodes.SelectMany(node => node.Value).Where(node => node.Key == "oid").Select(node => node.Value).ToList();

                // When there are no oids to show, every panel currently listed in nodes is
                // cleared.
                if (residentsToShow == null || !residentsToShow.Any())
                {
                    RemoveFromBeaconDisplay(existingResidentsShown);
                    return;
                }

                // For example, if A and B are shown and B and C should be shown, C is added, A is
                // removed and B keeps its panel.
                var newResidentsToAdd = residentsToShow.Where(oid => !existingResidentsShown.Contains(oid));
                var residentsToRemove = existingResidentsShown.Where(oid => !residentsToShow.Contains(oid));

                AddToBeaconDisplay(newResidentsToAdd);
                RemoveFromBeaconDisplay(residentsToRemove);
            }
            catch (Exception ex)
            {
                // Failures in mapping or updating are logged with the app code, and the display
                // keeps whatever state it had reached.
                GarneLorMods.Utilities.Log("Key:" + Settings.APP_CODE + "Error:" + ex);
            }
        }

        /// <summary>
        /// Fetches cache data for beacons whose hotspot is not yet cached, using the SOAP call
        /// described by the "sendex" sub-action of "updateCache". Nothing happens before login, for
        /// null or empty data, when every hotspot is already cached, or without "updateCache" or
        /// "sendex".
        /// </summary>
        private void PoplateBeaconCache(IEnumerable<EstimoteBeacon> data)
        {
            if (!Soap.HasLoggedIn)
                return;

            if (data != null && data.Count() > 0 && !BeaconsDataCache.HasAllHotSpots(data))
            {//fill in data only if data is not already present

                Dictionary<string, string> subActions = new Dictionary<string, string>();
                if (ActionList.ContainsKey("updateCache"))
                    subActions = ActionRoute.GetSubActions(ActionList["updateCache"]);
                else return;

                if (subActions.ContainsKey("sendex"))
                {
                    var funcName = "";
                    var callPoint = "";

                    // nodePage is where parameter values come from and can be switched by
                    // "getPage"; contPage always stays this page.
                    Page nodePage = page.ContentApplication.getPageL(this.page.Name);
                    Page contPage = page.ContentApplication.getPageL(this.page.Name);

                    if (subActions.ContainsKey("getPage"))
                        nodePage = page.ContentApplication.getPageL(subActions["getPage"]);
                    // Parameters are built only if the source page has external data or saved
                    // data; otherwise no call is made.
                    if (nodePage.hasExtranal() || nodePage.SavedData.Count > 0 || nodePage.SavedData.Count > 0)
                    {//get parramiters to pass in method
                        var nodes = nodePage.getExtranalNode();
                        var plugInPram = new Dictionary<string, string>();
                        var plugInList = ActionRoute.GetPrams(subActions["sendex"]);
                        for (int i = 0; i < plugInList.Length; i++)
                        {
                            // plugInList is name/value pairs. "method,Name" sets the SOAP method.
                            // "param,source" looks the source up in external nodes, then this
                            // page's external nodes, then saved data; a source found nowhere
                            // leaves that parameter out. "param,&photo" sends the last photo as
                            // Base64, or an empty string when there is none.
                            var pram = plugInList[i + 1];

                            // Only the method test looks at the name; the other branches test the
                            // value. A value that is a key of the external nodes is therefore sent
                            // as data even if it is "&photo" or "callPoint".
                            if (String.Compare("method", plugInList[i], true) == 0)//function name
                                funcName = plugInList[++i];
                            else if (nodes.ContainsKey(pram))//extranal Data
                            {
                                plugInPram.Add(plugInList[i], nodes[plugInList[++i]]);
                            }
                            else if (contPage.getExtranalNode().ContainsKey(pram))//page Based Data
                            {
                                plugInPram.Add(plugInList[i], contPage.getExtranalNode()[plugInList[++i]]);
                            }
                            else if (pram!=null && nodePage.SavedData.ContainsKey(pram))//Source page Saved Data
                            {
                                plugInPram.Add(plugInList[i], nodePage.SavedData[plugInList[++i]]);
                            }
                            else if (Compare(pram, "&photo", true) == 0)
                            {
                                if (!IsNullOrEmpty(PhotoManager.LastPhotoStr64))
                                    plugInPram.Add(plugInList[i], PhotoManager.LastPhotoStr64);
                                else
                                    plugInPram.Add(plugInList[i], "");
                                ++i;
                            }
                            else if (string.Compare(pram, "callPoint", true) == 0)
                            {
                                // With "param,callPoint" the name is kept rather than the value.
                                // It becomes the parameter that carries each hotspot in the calls
                                // below.
                                callPoint = plugInList[i];
                                ++i;
                            }
                            else
                                ++i;
                        }

                        // Without a callPoint parameter the method stops with an exception, which
                        // UpdateBeaconDisplay does not catch.
                        if (string.IsNullOrEmpty(callPoint))
                        {
                            throw new Exception("callPointPram is empty or null add '[pramName],callPoint' to updateCache for Tag" + this.Tag + " On Page:" + this.page.Name);
                        }

                        foreach (EstimoteBeacon beacon in data)
                        {
                            // The hotspot is Major followed by Minor as text, so Major 12 and
                            // Minor 345 give "12345".
                            string hotSpot = $"{beacon.Major}{beacon.Minor}";

                            if (!BeaconsDataCache.HasHotSpot(hotSpot))
                            {
                                // The same parameter dictionary is reused for every beacon; only
                                // the callPoint value changes between calls.
                                plugInPram[callPoint] = hotSpot;
                                string returnData = Utilities.Soap.Net.ExecuteSoapMethod(funcName, plugInPram);
                                // A blank response stores nothing for the hotspot, so it is
                                // requested again on the next update.
                                if (!IsNullOrEmpty(returnData.Trim()))
                                {
                                    Dictionary<int, Dictionary<string, string>> nodeList = new Dictionary<int, Dictionary<string, string>>();

                                    // The response is parsed into nodes under this MetaData's
                                    // NodeName and stored against the hotspot.
                                    nodeList = MakeNodes(returnData, nodeList, NodeName);
                                    BeaconsDataCache.AddData(hotSpot, nodeList);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void CheckDisplay()
        {
            // The tagged view is cast to VC_StackLayout here, and any other type throws into the
            // caller's catch.
            if (((VC_StackLayout)page.ContentApplication.getPageL(page.Name).getView(Tag)).Children.Count != nodes.Count)
            {
                nodes = new Dictionary<int, Dictionary<string, string>>();
            }
        }

        /// <summary>
        /// GroupItems gets one group with a single-space title; beacon models are added to and
        /// removed from GroupItems[0] only.
        /// </summary>
        private void InitaliseGroupItems()
        {
            GroupItems = new LandeTec.nodes.GroupedListViewDataModel[]
            {
                new LandeTec.nodes.GroupedListViewDataModel(" ")
            };
        }

        /// <summary>
        /// Removes each oid's panel grid from the tagged layout, its node from nodes and its model
        /// from GroupItems[0]. One try block covers the loop, so an oid without a matching panel or
        /// node throws at First, and the remaining oids are not removed.
        /// </summary>
        private void RemoveFromBeaconDisplay(IEnumerable<string> residentsToRemove)
        {
            if (!residentsToRemove.Any())
                return;

            try
            {
                foreach (var oid in residentsToRemove)
                {
                    var pageParent = page.ContentApplication.getPageL(page.Name);
                    VC_StackLayout residentGroup = (VC_StackLayout)pageParent.getView(Tag);

                    Dictionary<string, string> subActions = ActionRoute.GetSubActions(ActionList, "UpdateBeacon");
                    string source = (subActions.ContainsKey("source")) ? subActions["source"] : Tag;

                    // source names the MetaData on this page, by default this one, whose nodes and
                    // group items were filled when the panels were added.
                    GroupedListViewDataModel[] groupedDataModels = pageParent.PageLogic[source].getGroupItems();

                    if (residentGroup.Children.Count > 0)
                    {
                        // This matches the Grid whose first child is a VC_Panel with the oid as
                        // its Code, as AddToBeaconDisplay builds it.
                        var resident = residentGroup.Children.Where(childView => childView.GetType() == typeof(Grid) && (((Grid)childView).Children.First() as VC_Panel).Code == oid).First();
                        residentGroup.Children.Remove(resident);

                        // The key of the source node that holds the oid as any value is the same
                        // key AddToBeaconDisplay used in nodes, so removing it here drops the
                        // matching entry.
                        var oldNode = pageParent.PageLogic[source].nodes.Where(node => node.Value.ContainsValue(oid)).First();

                        var model = groupedDataModels.SelectMany(child =>child.ToList()).Where(item => item.Item.vOID == oid).FirstOrDefault();

                        //remove from view nodes
                        nodes.Remove(oldNode.Key);

                        // remove from BindableSource
                        GroupItems[0].Remove(model);
                    }
                }
            }
            catch (Exception e)
            {
                GarneLorMods.Utilities.Log("Key:" + Settings.APP_CODE + " Exception removing resident from beacon panel: " + e);
            }
        }

        /// <summary>
        /// Builds panels for the given oids and adds each, in its grid, to the tagged stack layout.
        /// </summary>
        private void AddToBeaconDisplay(IEnumerable<string> residentsToAdd)
        {
            try
            {
                if (!residentsToAdd.Any())
                    return;

                // Without an "UpdateBeacon" action no panels are added.
                if (ActionList.ContainsKey("UpdateBeacon"))
                {
                    // fill BindableSource
                    GroupedListViewDataModel[] newItems = new GroupedListViewDataModel[]
                    {
                        new GroupedListViewDataModel(" ")
                    };

                    Dictionary<string, string> subActions = ActionRoute.GetSubActions(ActionList, "UpdateBeacon");
                    string sourcePage = (subActions.ContainsKey("source")) ? subActions["source"] : Tag;

                    #region populateBindableSource

                    try
                    {
                        Page page_ = page.ContentApplication.getPageL(page.Name);
                        if (page_.PageLogic.ContainsKey(sourcePage))
                        {
                            // The source's nodes are set to active nodes only while its list data
                            // is built, so its group items hold active residents. They are then
                            // reset to all nodes, so later lookups by oid still find residents
                            // that are no longer active.
                            page_.PageLogic[sourcePage].nodes = BeaconsDataCache.GetAllActiveNodes();
                            page_.PageLogic[sourcePage].GroupItems = page_.PageLogic[sourcePage].setupListViewData(true);
                            page_.PageLogic[sourcePage].nodes = BeaconsDataCache.GetAllNodes();
                            GroupedListViewDataModel[] groupItems = page_.PageLogic[sourcePage].getGroupItems();
                            // select node objects to add to beacon display
                            foreach (var key in residentsToAdd)
                            {
                                // An oid with no model in the source's group items gets no panel
                                // and no node.
                                var node = groupItems.SelectMany(child => child.ToList()).Where(model => model.Item.vOID == key);

                                if (node.Any())
                                {
                                    var model = node.First();
                                    newItems[0].Add(model);
                                    GroupItems[0].Add(model);

                                    // populate view nodes (used in iteam tap event handler)
                                    var viewNode = page_.PageLogic[sourcePage].nodes.Where(n => n.Value.ContainsValue(key)).First();
                                    // The node is stored under the source's key, which
                                    // RemoveFromBeaconDisplay later uses to remove it.
                                    if(!nodes.ContainsKey(viewNode.Key))
                                        nodes.Add(viewNode.Key, viewNode.Value);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        GarneLorMods.Utilities.Log(ex.ToString());
                        // If reading the source data fails, nothing is drawn, though any models
                        // already added to GroupItems stay there.
                        return;
                    }                    
                #endregion

                    try
                    {
                        Page pageObj = page.ContentApplication.getPageL(page.Name);
                        // bindText and bindImage are pairs of a control name and a raw field name.
                        // For example, "nameLbl,name" puts the item's raw "name" value into the
                        // label nameLbl.
                        var labelCol = subActions.ContainsKey("bindText") ? ActionRoute.GetPrams(subActions["bindText"]) : new string[0];
                        var imageCol = subActions.ContainsKey("bindImage") ? ActionRoute.GetPrams(subActions["bindImage"]) : new string[0];
                        VC_StackLayout iconView = (VC_StackLayout)pageObj.getView(Tag);

                        LayoutFactory lf = new LayoutFactory();

                        foreach (var model in newItems[0])
                        {
                            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                            tapGestureRecognizer.Tapped += page.OnTapped;

                            // Code holds the oid so RemoveFromBeaconDisplay can find the panel
                            // again, and taps go to the page's OnTapped handler.
                            VC_Panel panel = new VC_Panel()
                            {
                                Code = model.Item.vOID,
                                MetadataKey = Tag,
                                BeaconId = model.Item.vOID
                            };

                            panel = lf.MakePanelFromString(panel, DisplayString);

                            // need to be inside a grid to get the frame to work properly
                            panel.Panel.SetValue(Grid.RowProperty, 0);
                            panel.Panel.SetValue(Grid.ColumnProperty, 0);
                            panel.GestureRecognizers.Add(tapGestureRecognizer);

                            // outer grid to contain frame with resident data
                            var gr = new Grid();
                            gr.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                            gr.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                            gr.Children.Add(panel);

                            // map data to controls
                            for (int i = 0; i < labelCol.Length; i++)
                            {
                                // A pair is applied only if the panel has the control and the item
                                // has the field; otherwise the whole pair is skipped.
                                if (panel.Views.ContainsKey(labelCol[i]) && model.Item.raw.ContainsKey(labelCol[i + 1]))
                                    ((VC_Label)panel.Views[labelCol[i]]).Text = model.Item.raw[labelCol[++i]];
                                else ++i;
                            }

                            for (int i = 0; i < imageCol.Length; i++)
                            {
                                // Image values go through ImageTransform.GetImageSource before
                                // being set as the image source.
                                if (panel.Views.ContainsKey(imageCol[i]) && model.Item.raw.ContainsKey(imageCol[i + 1]))
                                    ((VC_Image)panel.Views[imageCol[i]]).Source = ImageTransform.GetImageSource(model.Item.raw[imageCol[++i]]);
                                else ++i;
                            }

                            // The grid goes straight into the tagged layout, where the removal
                            // looks for it, beside the panels already shown.
                            iconView.Children.Add(gr);
                        }
                    }
                    catch (Exception ex)
                    {
                        GarneLorMods.Utilities.Log("Exception updating Beacons on Page: " + page.Name + ", Tag: " + this.Tag + " " + ex);
                    }
                }
            }
            catch (Exception ex)
            {
                GarneLorMods.Utilities.Log("Key:" + Settings.APP_CODE + " Exception: " + ex);
            }
        }

        /// <summary>
        /// Empties the tagged stack layout on the main thread. Only the visible children are
        /// removed; nodes and GroupItems keep their entries.
        /// </summary>
        private void ClearBeaconDisplay()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                if (GroupItems == null)
                    InitaliseGroupItems();

                try
                {
                    // The type test is exact, so a view of any other type is left alone. A null
                    // view throws inside the try and is logged.
                    if (page.getView(Tag).GetType() == typeof(VC_StackLayout))
                    {
                       ((VC_StackLayout)page.getView(Tag)).Children.Clear();
                    }
                }
                catch (Exception ex)
                {
                    GarneLorMods.Utilities.Log("Exception updating Beacons on Page: " + page.Name + ", Tag: " + this.Tag + " " + ex);
                }
            });
        }
    }
}
