/*
 * Runs the configured sub-actions of a control's "setOnClick" and "setValue" actions, and loads
 * XML responses into the control's node dictionaries. setOnClick and setSaveData resolve a target
 * page, then write a key, a value and a display value into its saved data; setOnClick can also
 * disable views, clear controls, copy values between pages and navigate. LoadNodes turns each
 * matching XML element into a string dictionary appended to the caller's dictionary, adds
 * configured picker nodes, then rebuilds the list view groups, the check view and the picker index
 * from the result. DisplayTriggers and QuestionSubmitResults show trigger descriptions from a
 * submit response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;


using LandeTec.Ui.Controls;
using LandeTec.Application;
using LandeTec.Application.ActionLogic;
using LandeTec.nodes;
using LandeTec.Utilities;
using static LandeTec.GarneLorMods.VC_graths;
using LandeTec.GarneLorMods;
using Xamarin.Forms;

namespace LandeTec.Ui.Dynamic
{
	public partial class MetaData
	{
		/// <summary>
		/// Handles a selection on this control; value is what gets stored and DisplayValue what
		/// gets shown. Sub-actions run in a fixed order: resolve target page, disable views, read
		/// an external value, resolve the key, clear controls, store the value, copy values, set
		/// pickers, store locally, then navigate. addValue runs at the end even when no setOnClick
		/// action is configured.
		/// </summary>
		public void setOnClick(string value, string DisplayValue)
		{
			// Computed before any sub-action can replace value, so it records whether the caller
			// passed the same text for both.
			bool isTextDisp = GarnelorXamarinApplication.strEq(value, DisplayValue);
			if (ActionList.ContainsKey("setOnClick"))
			{
				Dictionary<string, string> subActions = ActionRoute.GetSubActions(ActionList, "setOnClick");
				// The active page is looked up again by name through the application, and setPage
				// defaults to it unless a getPage sub-action names another page.
				Page Activepage = page.ContentApplication.getPageL(page.Name);
				Page setPage = Activepage;
				string key = "";
				if (subActions.ContainsKey("getPage"))
				{
					if (GarnelorXamarinApplication.strEq(subActions["getPage"], "lastPage"))
					{
						// "lastPage" is a reserved name for the page returned by getLastPage; any
						// other text is taken as a page name.
						setPage = Activepage.getLastPage();
					}
					else
					{
						setPage = Activepage.ContentApplication.getPageL(subActions["getPage"]);
					}

					// A null setPage is only logged here; the clearing and storing steps below
					// check for null and skip themselves.
					if (setPage == null)
					{
						GarneLorMods.Utilities.Log("Failed to find Page: " + subActions["getPage"] + " with Tag: " + Tag);
					}
				}

				if (subActions.ContainsKey("setDisable")) {
					Page prentP = Activepage;
					// Parameters are read as name/value pairs. "page" or "getPage" switches the
					// page used by the following "tag" entries, so the page pair must come before
					// the tags it applies to. An unknown name also skips its value.
					string[] prams = ActionRoute.GetPrams(subActions["setDisable"]);
					for (int x = 0; x< prams.Length; x++)
					{
						switch (prams[x])
						{
							case "page":
							case "getPage":
								prentP = page.ContentApplication.getPageL(prams[++x]);
								break;
							case "tag":
								prentP.SetViewDisable(prams[++x], true);
								break;
							default:
								x++;
								break;
						}
					}
				}

				//go to var
				if (subActions.ContainsKey("value") && subActions.ContainsKey("getex"))
				{
					Page getExPage = page.ContentApplication.getPageL(subActions["getex"]);
					if (getExPage == null)
					{
						GarneLorMods.Utilities.Log("Failed to find Page: " + subActions["getex"] + " with Tag: " + Tag);
					}
					else
					{
						Dictionary<string, string> exNode = getExPage.getExtranalNode();

						if (isTextDisp)
						{
							string ee = exNode.ContainsKey(subActions["value"]) ? exNode[subActions["value"]] : "";
							value = ee;
							DisplayValue = ee;
						}
						else
						{
							value = exNode.ContainsKey(subActions["value"]) ? exNode[subActions["value"]] : "";
						}
					}
				}

				if (subActions.ContainsKey("key")) {
					key = subActions["key"];
					// The literal key "saveKey" is resolved indirectly: it becomes the value this
					// control's page saved under "saveKey", and stays "saveKey" when nothing is
					// saved there.
					if (GarnelorXamarinApplication.strEq(key, "saveKey"))
					{
						key = page.SavedData.ContainsKey(key) ? page.SavedData[key] : key;
					}
				}

				if (setPage != null && subActions.ContainsKey("clearControl"))
				{
					// Parameters are processed left to right, so an "if" pair must come before the
					// "tag" and "key" pairs it guards. Example: "if,id,tag,list1" with both pages
					// holding "5" under "id" sets doDel to false and leaves list1 untouched. doDel
					// is never reset to true within one call.
					string[] cc = ActionRoute.GetPrams(subActions["clearControl"]);
					bool doDel = true;
					string setValu ="";
					for (int x = 0;x< cc.Length;x++) {
						switch (cc[x].ToLower()) {
							case "if":
								string key1 = cc[++x];
								// A key missing on this control's page compares as an empty
								// string, but nothing is suppressed unless the target page
								// actually has the key.
								string curValue = page.SavedData.ContainsKey(key1) ? page.SavedData[key1] : "";
								if (setPage.SavedData.ContainsKey(key1)) {
									setValu = setPage.SavedData[key1];
									if (curValue == setValu)
									{
										doDel = false;
									}
								}
								break;
							case "tag":
									if (doDel)
									{
										View vv = setPage.getView(cc[++x]);
										// continue moves to the next parameter of the for loop, so
										// a tag whose view is missing is skipped without being
										// cleared.
										if (vv == null)
											continue;

										// Exact type comparison is used, so subclasses of these
										// controls match none of the branches below and are left
										// as they are.
										if (vv.GetType() == typeof(VC_ListView<ListViewData>))
										{
											VC_ListView<ListViewData> vvv = (VC_ListView<ListViewData>)vv;

											// A list view is cleared through its MetaData: nodes,
											// groups and the last response are emptied before the
											// list is rebuilt from that empty state.
											if (setPage.PageLogic.ContainsKey(cc[x]))
											{
												MetaData md = setPage.PageLogic[cc[x]];
												md.nodes = new Dictionary<int, Dictionary<string, string>>();
												md.GroupItems = new GroupedListViewDataModel[] { };
												md.LastloadResponce = "";
												setPage.RemakeListView(md.Tag);
											}
										}

										if (vv.GetType() == typeof(VC_Editor))
										{
											VC_Editor ed = (VC_Editor)vv;
											ed.Text = "";
											continue;
										}

										if (vv.GetType() == typeof(VC_Label))
										{
											VC_Label ed = (VC_Label)vv;
											ed.Text = "";
											continue;
										}

										if (vv.GetType() == typeof(VC_Entry))
										{
											VC_Entry ed = (VC_Entry)vv;
											ed.Text = "";
											continue;
										}

										if (vv.GetType() == typeof(VC_SearchBar))
										{
											VC_SearchBar ed = (VC_SearchBar)vv;
											ed.Text = "";
											continue;
										}

										if (vv.GetType() == typeof(VC_Button))
										{
											VC_Button ed = (VC_Button)vv;
											// Buttons go back to their defaultText rather than to
											// empty text.
											ed.Text = ed.defaultText;
											continue;
										}

										if (vv.GetType() == typeof(VC_DatePicker))
										{
											VC_DatePicker ed = (VC_DatePicker)vv;
											// Date and time pickers are reset to the current date
											// or time of day, not cleared.
											ed.NullableDate = DateTime.Now;
											continue;
										}

										if (vv.GetType() == typeof(VC_TimePicker))
										{
											VC_TimePicker ed = (VC_TimePicker)vv;
											TimeSpan timess =new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
											ed.Time = timess;
											continue;
										}
									}
									break;
							case "key":
								if (doDel)
								{
                                        string key2 = cc[++x];
										// Clears both the stored value and its display text for
										// the key on the target page.
										setPage.setSaveData(key2, "");
										setPage.setSaveDataDisplay(key2, "");
									}
									break;
						}
					}
				}


				// The value goes to the resolved key. When no key sub-action exists, key is still
				// the empty string it started with.
				if (setPage != null && value.Length >= 0)
				{
					setPage.setSaveData(key, value);
					setPage.setSaveDataDisplay(key, DisplayValue);
				}

				if (subActions.ContainsKey("copyTo"))
				{
					// Copies are only made when there are at least two parameters. "key" or "tag"
					// copies that entry from the active page, using saved data first and the
					// external node second. "page" switches the destination for later pairs. Any
					// other name is a destination key followed by a source name.
					string[] copyValues = ActionRoute.GetPrams(subActions["copyTo"]);

					// The destination starts as this control's page, which can differ from
					// Activepage if getPageL returns another instance.
					Page cpPage = page;

					if (copyValues.Length > 1)
					{
						for (int ii = 0; ii < copyValues.Length; ii++)
						{
							switch (copyValues[ii])
							{
								case "key":
						        case "tag":
									string tag1 = copyValues[++ii];
									if (Activepage.SavedData.ContainsKey(tag1)) {
										cpPage.setSaveData(tag1, Activepage.SavedData[tag1]);
										// The display text is copied only when the destination
										// already has a display entry for that key.
										if (cpPage.SavedDataDispay.ContainsKey(tag1))
											cpPage.setSaveDataDisplay(tag1, Activepage.SavedDataDispay[tag1]);
									}else if (Activepage.getExtranalNode().ContainsKey(tag1)) {
										cpPage.setSaveData(tag1, Activepage.getExtranalNode()[tag1]);
									}
									break;
								case "page":
								case "get":
								case "getPage":
									cpPage = page.ContentApplication.getPageL(copyValues[++ii]);
									break;
								default:
									string val1 = copyValues[ii];
									string val2 = copyValues[++ii];
									// Source names are matched case-insensitively against three
									// AssessmentManager fields. A pair naming any other source
									// writes nothing.
									if (string.Compare(val2, "assessmentCode", true) == 0)
									{
										cpPage.setSaveData(val1, AssessmentManager.LastCode);
									}
									else if (string.Compare(val2, "assessmentVoid", true) == 0)
									{
										cpPage.setSaveData(val1, AssessmentManager.LastVoid);
									}
									else if (string.Compare(val2, "lastDescription", true) == 0)
									{
										cpPage.setSaveData(val1, AssessmentManager.LastDescription);
									}
									break;
							}
						}
					}
				}

				if (subActions.ContainsKey("setPicker"))
				{
					// key1 holds the display value passed to setDropDown, so a "saveData" pair
					// must come before the "key" or "tag" pairs that should receive it. Example:
					// "saveData,colour,tag,picker1" sets picker1 to the saved display text for
					// colour. A tag with no earlier saveData receives an empty string.
					string[] prams = ActionRoute.GetPrams(subActions["setPicker"]);
					string key1 = "";
					Page ppageloc = Activepage;
					
					for (int x = 0; x < prams.Length; x++)
					{
						switch (prams[x])
						{
							case "key":
							case "tag":
								if (ppageloc.PageLogic.ContainsKey(prams[++x]))
								{
									ppageloc.PageLogic[prams[x]].setDropDown(key1);
								}
								break;
							case "page":
							case "getPage":
								// This uses getPage rather than getPageL, unlike the other page
								// lookups in this method.
								ppageloc = page.ContentApplication.getPage(prams[++x]);

								break;

							case "saveData":
						
								if (ppageloc.SavedDataDispay.ContainsKey(prams[++x]))
								{
									key1 = ppageloc.SavedDataDispay[prams[x]];
								}
								break;
						}
					}
				}

				if (subActions.ContainsKey("localPage"))
				{
					// Also stores the value on the active page, in addition to any target page
					// chosen by getPage.
					Activepage.setSaveData(key, value);
					Activepage.setSaveDataDisplay(key, DisplayValue);
				}

				if (subActions.ContainsKey("setPage"))
				{
					// Navigation runs after all the data writes, so the new page is shown after
					// the saved values have been updated.
					Activepage.ContentApplication.setPage(subActions["setPage"]);
					GarnelorXamarinApplication.Instance.RefreshPage(true);
				}


				if (subActions.ContainsKey("setCleanPage"))
				{
					Activepage.ContentApplication.SetCleanPageAsync(subActions["setCleanPage"]);
					GarnelorXamarinApplication.Instance.RefreshPage(true);
				}
			}
			addValue();
		}



        /// <summary>
        /// Stores a value taken from the bound graph data. node picks a child of GrathData by
        /// index, and an index that is negative or out of range keeps the root. value and
        /// setDisplay name a node field and fall back to their own literal text when the field is
        /// missing.
        /// </summary>
        public void setSaveData(int node)
		{
			if (ActionList.ContainsKey("setValue"))
			{
				Dictionary<string, string> subActions = ActionRoute.GetSubActions(ActionList, "setValue");
				Page setPage = page;
				string key = "";
				string value = "";

				if (subActions.ContainsKey("getPage"))
				{
					setPage = page.ContentApplication.getPageL(subActions["getPage"]);
					if (setPage == null)
					{
						GarneLorMods.Utilities.Log("Failed to find Page: " + subActions["getPage"] + " with Tag: " + Tag);
					}
				}

				XMLGrapthData nds = GrathData;
				// hasNods is checked before childNode is indexed.
				if (node > -1 && (nds.hasNods && nds.childNode.Count > node))
				{
					nds = nds.childNode[node];
				}

				if (subActions.ContainsKey("nodeLvl"))
				{
					// A nodeLvl of N descends through the first child N-1 times, so 3 goes two
					// levels down and 1 stays put. Unparsable text leaves ii at 0, and no descent
					// happens. Where a level has no children the error is logged and nds stays on
					// that node.
					int ii = 1; int.TryParse(subActions["nodeLvl"], out ii);

					for (int x = 1; x < ii; x++)
					{
						if (nds.hasNods)
						{
							nds = nds.childNode[0];
						}
						else
						{
							GarneLorMods.Utilities.Log("Error in ActionList: setValue SubAction: nodeLvl Level: " + ii + " was not found for Tag: " + Tag + " on Page: " + page.Name);
						}
					}
				}



				if (subActions.ContainsKey("value"))
				{
					value = nds.node.ContainsKey(subActions["value"]) ? nds.node[subActions["value"]] : subActions["value"];
				}
				else
				{
					GarneLorMods.Utilities.Log("No value is set for Tag: " + Tag + " on Page: " + page.Name + " Method: setSaveData");
				}

				if (subActions.ContainsKey("key"))
				{
					key = subActions["key"];
				}
				else
				{
					GarneLorMods.Utilities.Log("No key is set for Tag: " + Tag + " on Page: " + page.Name + " Method: setSaveData");
				}

				// Without setDisplay the stored value doubles as its display text. A missing key
				// or value still writes, using empty strings.
				if (setPage != null && subActions.ContainsKey("setDisplay"))
				{
					string dispay = nds.node.ContainsKey(subActions["setDisplay"]) ? nds.node[subActions["setDisplay"]] : subActions["setDisplay"];
					setPage.setSaveData(key, value);
					setPage.setSaveDataDisplay(key, dispay);
				}
				else if (setPage != null) {
					setPage.setSaveData(key, value);
					setPage.setSaveDataDisplay(key, value);
				}
			}

			addValue();
		}

		/// <summary>
		/// Parses a submit response and alerts with every trigger description it holds. The element
		/// names are tried in order and the first one with any matches wins. Each match's child
		/// elements become one dictionary keyed by local name.
		/// </summary>
		private void DisplayTriggers(string xml)
		{
			if (xml != null && xml.Length > 1)
			{
				XDocument doc = XDocument.Parse(xml);
				List<IEnumerable<XElement>> nodes = (from r in doc.Root.Descendants(Soap.GetNameSpace(doc) + "Measurement") select r.Elements()).ToList();

				if (nodes.Count() == 0)
				{
					nodes = (from r in doc.Root.Descendants(Soap.GetNameSpace(doc) + "WebTrigger") select r.Elements()).ToList();
				}

				if (nodes.Count() == 0)
				{
					nodes = (from r in doc.Root.Descendants(Soap.GetNameSpace(doc) + "poCreatedAssessment") select r.Elements()).ToList();
				}

				if (nodes.Count() == 0)
				{
					nodes = (from r in doc.Root.Descendants(Soap.GetNameSpace(doc) + "poEvent") select r.Elements()).ToList();
				}


				Dictionary<int, Dictionary<string, string>> tnodes = new Dictionary<int, Dictionary<string, string>>();
				Dictionary<string, string> tnode = new Dictionary<string, string>();
				foreach (IEnumerable<XElement> elements in nodes)
				{
					tnode = new Dictionary<string, string>();

					Dictionary<string, string> keycheck = new Dictionary<string, string>();
					foreach (XElement element in elements)
					{
						if (!keycheck.ContainsKey(element.Name.ToString()))
						{
							string keyString = element.Name.ToString();
							// Strips a "{namespace}" prefix from the expanded name, so
							// "{ns}triggerDescription" becomes "triggerDescription".
							keyString = keyString.Substring(keyString.LastIndexOf('}') + 1, keyString.Length - (keyString.LastIndexOf('}') + 1));
							// keycheck records each name, so a repeated child element name keeps
							// its first value.
							tnode.Add(keyString, element.Value);
							keycheck.Add(element.Name.ToString(), element.Value);
						}
					}
					tnodes.Add(tnodes.Count, tnode);
				}

				if (tnodes.Count > 0)
				{
					string msg = "";
					bool hasMembers = false;

					foreach (int ii in tnodes.Keys)
					{
						Dictionary<string, string> xx = tnodes[ii];

						// Descriptions of one character or less are ignored. Each kept line is
						// prefixed with "*", and one record can add two lines when it has both
						// fields.
						if (xx.ContainsKey("vTriggerDescription") && xx["vTriggerDescription"].Length > 1)
						{
							msg += "*" + xx["vTriggerDescription"] + "\n";
							hasMembers = true;
						}

						if (xx.ContainsKey("triggerDescription") && xx["triggerDescription"].Length > 1)
						{
							msg += "*" + xx["triggerDescription"] + "\n";
							hasMembers = true;
						}
					}

					if (hasMembers)
					{
						// The current page is captured before dispatching. The alert itself runs
						// on the UI thread and falls back to this control's page when there is no
						// current page.
						var display = GarnelorXamarinApplication.Instance.getCurrentPage();
						Device.BeginInvokeOnMainThread(() =>
						{
							if (display != null)
								display.DisplayAlert("Triggers", msg, "OK");
							else
								page.DisplayAlert("Triggers", msg, "OK");
						});
					}
				}
			}
		}

		public void LoadQuestionResponse(string xml)
		{
			if (xml != null && xml.Length > 1)
			{
				// A new dictionary is passed in, and LoadNodes assigns it to this.nodes, so after
				// this call the control's nodes are the question nodes.
				questionNodes = new Dictionary<int, Dictionary<string, string>>();
				LoadNodes(xml, questionNodes, questionNode);
				page.updateForm(Tag);
			}
		}

		/// <summary>
		/// Returns false in both branches; the XML is used only to raise the trigger alert.
		/// </summary>
		public bool QuestionSubmitResults(string xml)
		{
			bool back = false;
			if (xml != null && xml.Length > 1)
			{
				DisplayTriggers(xml);
				back = false;
			}
			return back;
		}

		 /// <summary>
		 /// Appends one dictionary per matching XML element to the given dictionary and makes it
		 /// this control's nodes. Elements are first looked up in the document's namespace, then
		 /// without one if nothing matched. Configured picker nodes are added before the XML nodes,
		 /// so they take the lowest new indexes.
		 /// </summary>
		 void LoadNodes(string xml, Dictionary<int, Dictionary<String, String>> nodes, string nodeName)
        {

            if (xml != null && xml.Length > 1)
            {
				listData = new List<Ui.Controls.WrappedSelection<nodes.ListViewData>>();

                XDocument doc = XDocument.Parse(xml);
                List<IEnumerable<XElement>> nodess = (from r in doc.Root.Descendants(Soap.GetNameSpace(doc)+ nodeName)select r.Elements()).ToList();
				if (nodess.Count < 1) {
					nodess = (from r in doc.Root.Descendants(nodeName) select r.Elements()).ToList();
				}

                // The first parameter of setURL's nodetag names a child element. When an element
                // with that name is read, its value is stored in sURI.
                string URIName = "";
				if (ActionList.ContainsKey("setURL"))
				{
					Dictionary<string, string> subActions = ActionRoute.GetSubActions(ActionList, "setURL");
					if (subActions.ContainsKey("nodetag"))
					{
						string[] prams = ActionRoute.GetPrams(subActions["nodetag"]);
						if (prams.Length > 0)
						{
							URIName = prams[0];
						}
					}
				}


				// pickerconfig 
				// add pre node for picker
				if (ActionList.ContainsKey("pickerconfig"))
				{
					Dictionary<string, string> subActions = ActionRoute.GetSubActions(ActionList, "pickerconfig");
					string curValue = "";

					if (subActions.ContainsKey("getPopUpValue"))
					{
						Page tPage = page.ContentApplication.getPageL(subActions["getPopUpValue"]);
						if (tPage != null && tPage.popupMenuValue != null)
						{
							curValue = tPage.popupMenuValue;
						}
					}

					if (subActions.ContainsKey("addnode"))
					{
						// Parameters are pairs merged into one extra node. pickerIndex is set to
						// the array position of a name or value matching the popup value, not to a
						// node index. Example: "A,1,B,2" with popup value "B" gives pickerIndex 2.
						string[] vals = ActionRoute.GetPrams(subActions["addnode"]);
						Dictionary<string, string> repData = new Dictionary<string, string>();
						for (int x = 0; x < vals.Length; x++)
						{
							if (GarnelorXamarinApplication.strEq(vals[x], curValue))
								pickerIndex = x;

							repData.Add(vals[x], vals[++x]);

							if (GarnelorXamarinApplication.strEq(vals[x], curValue))
								pickerIndex = x;
						}
						nodes.Add(nodes.Count, repData);
					}

					//custom nodes
					foreach (string key in subActions.Keys) {
						if (key.Contains("customNode")) {
							string[] prame = ActionRoute.GetPrams(subActions[key]);
							Dictionary<string, string> insertNode = new Dictionary<string, string>();

							if (prame.Length > 1)
							{
								for (int x = 0; x < prame.Length; x++)
								{
									if (!insertNode.ContainsKey(prame[x])) {
										insertNode.Add(prame[x], prame[++x]);
									}
								}
								nodes.Add(nodes.Count, insertNode);
							}
						}
					}
				}

				bool dp = false;
				if (ActionList.ContainsKey("meta"))
				{
					Dictionary<string, string> metaConfig = ActionRoute.GetSubActions(ActionList, "meta");
					// "garnelorXML" set to "true" also builds nodesRoot, a VCXMLNode tree parallel
					// to nodes, in which each record is keyed by its index as a string.
					if (metaConfig.ContainsKey("garnelorXML") && ActionRoute.GetPrams(metaConfig["garnelorXML"])[0] == "true") {
						dp = true;
					}
				}

				if (dp)
				{
					nodesRoot = new VCXMLNode();
				}


				foreach (IEnumerable<XElement> elements in nodess)
                {

					try {
						Dictionary<string, string> x = new Dictionary<string, string>();
						VCXMLNode vc = new VCXMLNode();

						foreach (XElement element in elements) {
							// The first value of a repeated child name is kept, and later
							// duplicates are skipped.
							if (!x.ContainsKey(element.Name.LocalName)) {
								string keyString = element.Name.ToString();
								keyString = keyString.Substring(keyString.LastIndexOf('}') + 1, keyString.Length - (keyString.LastIndexOf('}') + 1));
								x.Add(keyString, element.Value);
								//add support for making url for image
								if (URIName != "" && URIName == keyString) {
									URIName = element.Value;
									sURI = URIName;
								}

								// vcxml support
								if (dp) {
									VCXMLNode vcchind = new VCXMLNode();
									try
									{
										vcchind.setValue(element);
										vc.setKeyValue(keyString, vcchind);
									}
									catch (Exception ex)
									{
										GarneLorMods.Utilities.Log("Failed to create VCXML for Node: " + element.Name + " " + ex.ToString());
									}
								}
							}
						}

						// The index is taken before the add, so the VCXMLNode key matches the
						// dictionary index of the same record.
						var ndex = nodes.Count;
						nodes.Add(ndex, x);

						if (dp) {
							try
							{
								nodesRoot.setKeyValue(ndex.ToString(), vc);

							}
							catch (Exception ex)
							{
								GarneLorMods.Utilities.Log("Fail to convert to VCXML with index: " + nodes.Count + " " + ex.ToString());
							}
						}
					}
					catch (Exception ex)
					{
						GarneLorMods.Utilities.Log("Failed to create VCXML for Node: " + nodeName + " " + ex.ToString());
					}
                }
                // Must happen before the three calls below, which read this.nodes.
                this.nodes = nodes;


				GroupItems =  setupListViewData();
				CheckView = setupCheckView();
				SetIndexNum();
            }


        }

		/// <summary>
		/// Finds the node whose searchNode field equals the popup value of the page named by
		/// getPopUpValue, and moves the picker there. searchNode comes from the "node" sub-action,
		/// else NodeName. Each match updates the view again, so the last match in key order decides
		/// the index.
		/// </summary>
		private void SetIndexNum() {
			if (ActionList.ContainsKey("pickerconfig"))
			{
				Dictionary<string, string> subActions = ActionRoute.GetSubActions(ActionList, "pickerconfig");
				string curValue = "";
				string searchNode = subActions.ContainsKey("node") ? subActions["node"] : NodeName;

				if (subActions.ContainsKey("getPopUpValue"))
				{
					Page tPage = page.ContentApplication.getPageL(subActions["getPopUpValue"]);
					if (tPage != null && tPage.popupMenuValue != null)
					{
						curValue = tPage.popupMenuValue;
					}

					foreach (int r in nodes.Keys)
					{
						if (nodes[r].ContainsKey(searchNode) && GarnelorXamarinApplication.strEq(nodes[r][searchNode], curValue))
						{
							pickerIndex = r; 
							page.updateView(Tag);
							page.updatePicker(this, pickerIndex);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds one switch per node for "CheckView" controls, and returns an empty section for
		/// other types. The bind parameters str1 to str3 append node fields followed by the
		/// separator, and "value" sets the saved value. Example: "str1,Name,str2,Code,value,Id"
		/// with the default separator gives text "Red 12 ".
		/// </summary>
		TableSection setupCheckView() {
			TableSection ts = new TableSection();
			if (GarnelorXamarinApplication.strEq(Type, "CheckView"))
			{
				try
				{
					foreach (int index in nodes.Keys)
					{
						Dictionary<string, string> node = nodes[index];
						if (ActionList.ContainsKey("ListViewBind"))
						{
							Dictionary<string, string> subActions = ActionRoute.GetSubActions(ActionList, "ListViewBind");

							string sep = subActions.ContainsKey("separator") ? ActionRoute.GetPrams(subActions["separator"])[0] : " ";
							// The two-character text "/t" in the configuration stands for a tab.
							if (sep.Contains("/t"))
							{
								sep = sep.Replace("/t", "\t");
							}
							
							if (subActions.ContainsKey("bind"))
							{
								string[] prams = ActionRoute.GetPrams(subActions["bind"]);
								string name = "";
								string val = "";
								for (int x = 0; x < prams.Length; x++)
								{
									switch (prams[x])
									{
										case "select":
											break;
										case "str1":
											// A bound field missing from a node throws; the
											// exception is logged, and the switches already added
											// stay in the section.
											name += node[prams[++x]] + sep;
											break;
										case "str2":
											name += node[prams[++x]] + sep;
											break;
										case "str3":
											name += node[prams[++x]] + sep;
											break;
										case "value":
											val = node[prams[++x]];
											break;
									}
								}

							
								ts.Add(new VC_SwitchView() { Text = name, SaveValue =val });
							}
						}
					}

					page.updateView(Tag);
				}
				catch (Exception ex) {
					GarneLorMods.Utilities.Log(ex.ToString());
				}
			}

			return ts;
		}

		/// <summary>
		/// Builds the list view groups from the control's current nodes; resetFilter is passed on
		/// unchanged.
		/// </summary>
		private GroupedListViewDataModel[] setupListViewData(bool resetFilter = true)
		{
			return setupListViewData(nodes, resetFilter);
		}
    }
}
