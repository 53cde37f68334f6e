using System;
using System.Collections.Generic;
using Xamarin.Forms;
using LandeTec.Application;
using LandeTec.nodes;
using LandeTec.Ui.Controls;
using LandeTec.Application.ActionLogic;
using System.Timers;
using Xamarin.Forms.Xaml;
using System.Linq;
using Newtonsoft.Json;
using LandeTec.Network;
using Rg.Plugins.Popup.Services;
using LandeTec.Ui.Pages;
using LandeTec.Database;
using System.Runtime.CompilerServices;

namespace LandeTec.Ui.Dynamic
{
    using Utilities = LandeTec.GarneLorMods.Utilities;
    /// <summary>
    /// Page.
    /// </summary>
    public partial class Page : ContentPage, LandeTec.Interfaces.ISwipeCallBack
    {
        /// <summary>
        /// Handles the on selection.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event Arguments.</param>
        private void OnSelection(object sender, ItemTappedEventArgs e)
        {
            String display = "";
            String saveValue = "";
            MetaData metaDataTemp = null;
            // Don't retain any highlight
            VC_ListView<ListViewData> list = null;
            try
            {
                list = (VC_ListView<ListViewData>)sender;

                WrappedSelection<ListViewData> selectedItem = (WrappedSelection<ListViewData>)e.Item;
                //Is not a selectable Node just return.
                if (!selectedItem.Item.selectable)
                {
                    list.SelectedItem = null;
                    return;
                }
                //updates the group items as selected;
                if (selectedItem.Item.selectable)
                {
                    PageLogic[selectedItem.Item.tag].UpdateGroupItem(selectedItem);
                }
                ListViewData historyItem = selectedItem.Item;
                display = historyItem.str1;
                saveValue = historyItem.vOID;
                list.SelectedItem = null;
                metaDataTemp = PageLogic.ContainsKey(historyItem.tag) ? PageLogic[historyItem.tag] : null;
				if(PageLogic.ContainsKey(historyItem.tag))
				{
					//Setting the meta data about this node. like node id and other meta Data
					if (metaDataTemp != null)
					{
						metaDataTemp.NodeID = historyItem.id;
						metaDataTemp.XMLNodeNum = historyItem.XMLNodeNum;
					}
					Dictionary<string, string> listActions = PageLogic[historyItem.tag].getActionList();
					//Add them to the hot list so they apear in the recent list. just based about who they were selected
					AddToHotList(listActions, historyItem);
					//if there is a logic tag we need to chose what to do based on the logic tag.
					if (listActions.ContainsKey("logic"))
					{
						listViewRaw = historyItem.raw;
						if (data.ContainsKey("lvdId"))
						{
							data["lvdId"] = "" + historyItem.id;
						}
						else
						{
							data.Add("lvdId", "" + historyItem.id);
						}
						ExtralTag = historyItem.tag;  //We need to cache where this listviewdata was selected from.
						ExtralPageName = historyItem.pageName;
						ExtralId = historyItem.id;

						// Object Oriented Logic with Action Route 
						Dictionary<string, string> logic = ActionRoute.GetSubActions(listActions, "logic");
						// and raw["key"]
						string key = "";
						// The fallback target comes from logic:default, but once an option list is
						// present it is replaced by the option list's own default.
						string value = logic.ContainsKey("default") ? logic["default"] : "";
						if (logic.ContainsKey("node"))
						{
							// Only the first parameter of logic:node is used; it names a field of
							// the tapped row whose trimmed value selects the option.
							key = ActionRoute.GetPrams(logic["node"])[0];
							if (historyItem.strData.ContainsKey(key))
							{
								key = historyItem.strData[key].Trim();
							}
							else 
							{
								string error = "Key: " + key + " was not found in the node list on Page: " + Name + " Tag: " + historyItem.tag;
								Utilities.Log(error);
								// Thrown on purpose so a layout naming a missing field stops the
								// whole selection; the general catch below logs it and the onClick
								// check still runs.
								throw new InvalidOperationException(error);
							}

							if (logic.ContainsKey("option"))
							{
								string[] options = ActionRoute.GetPrams(logic["option"]);
								Dictionary<string, string> listOptions = new Dictionary<string, string>();
								for (int i = 0; i < options.Length; i++)
								{
									// The option list is read as name/value pairs, so the inner
									// ++i consumes the value; an odd count makes the last read go
									// past the end and throw, which the outer catch only logs.
									listOptions.Add(options[i], options[++i]);
								}
								value = listOptions.ContainsKey("default") ? listOptions["default"] : "";
								if (listOptions.ContainsKey(key))
								{
									value = listOptions[key];
								}
								else   //Used when there is a node_config tag so if your page goes to gets data from a set url but still needs the data from the config tag you can use this.
								{
									// When the row value has no matching option, config:default
									// may still pick one, so a page fed from a fixed address can
									// keep using its config tag.
									if (listActions.ContainsKey("config"))
									{
										Dictionary<string, string> configTag = ActionRoute.GetSubActions(listActions, "config");
										if (configTag.ContainsKey("default") && listOptions.ContainsKey(configTag["default"]))
										{
											value = listOptions[configTag["default"]];
										}
									}
								}
								if (PageLogic.ContainsKey(value))
								{
									MetaData meta = PageLogic[value];
									//Off-line check I want it to be based on the page your going to not to the listview node your on.
									if (!Operations.HasNetworkConnection() && meta.getActionList().ContainsKey("offline"))
									{
										Dictionary<string, string> actionList = meta.getActionList();

										Dictionary<string, string> actions = ActionRoute.GetSubActions(actionList, "offline");
										foreach (string action in actions.Keys)
										{
											if (action == "message")
											{
												// DisplayAlert is not awaited, so the offLineSend
												// logic below runs while the alert is still showing.
												DisplayAlert("Off-line Message:", actions[action], "OK");
											}
										}
										if (actionList.ContainsKey("offLineSend"))
										{
											meta.Logic();
										}
									}
									else
									{
										//Check the data set for onClick tag after the logic tag. This way you can have variables saved
										//that get cleaned up only when they reach the end of the action logic chain.
										if (historyItem.tag.Length > 0 && PageLogic[historyItem.tag].getActionList().ContainsKey("setOnClick"))
										{
											SetOnClick(PageLogic[historyItem.tag].getActionList(), saveValue, display, historyItem.tag);
										}

										meta.Logic();
									}
								}
							}
						}
					}
					//There is on more thing to do because you could has the same page call with different dynamic list time this picks that up and does the logic
					//needed in that case.
					if (listActions.ContainsKey("setNode"))
					{
						Dictionary<string, string> setNode = ActionRoute.GetSubActions(listActions, "setNode");
						//So the page lists is a set of data that can create dynamically if needed. but we must tell the system what parent page
						//this page belongs to. This attribute does that.
						// One or more
						if (setNode.ContainsKey("onPage"))
						{
							string[] pages = ActionRoute.GetPrams(setNode["onPage"]);
							if (pages.Length >= 1)
							{
								for (int i = 0; i < pages.Length; i++)
								{
									// Every page named in onPage remembers where the row came from
									// (tag, page name, id), so a page built for several lists
									// knows its parent.
									Page p = ContentApplication.getPageL(pages[i]);
									p.ExtralTag = historyItem.tag;
									p.ExtralPageName = historyItem.pageName;
									p.ExtralId = historyItem.id;
								}
							}
						}
					}
					//Remove the focus from the listView
					list.ListView.Unfocus();

					// This repeats the earlier setOnClick call when the logic branch already ran
					// it, so its saves, clears and copies happen twice for one tap.
					if (historyItem.tag.Length > 0 && PageLogic[historyItem.tag].getActionList().ContainsKey("setOnClick"))
					{
						SetOnClick(PageLogic[historyItem.tag].getActionList(), saveValue, display, historyItem.tag);
					}
					//The only thing left is to check if there is an onSelection tag.
					if (listActions.ContainsKey("onSelection"))
					{
						Dictionary<string, string> onSelection = ActionRoute.GetSubActions(listActions, "onSelection");
						Dictionary<string, string> ExtranalNode = new Dictionary<string, string>();
						foreach (string onSelectionKey in onSelection.Keys)
						{
							switch (onSelectionKey)
							{
								case "updateNode":
									string[] prams = ActionRoute.GetPrams(onSelection["updateNode"]);
									string selKey = "default";
									Page pageToUpdate = this;
									string updateTag = historyItem.tag;
									// Parameters are keyword/value pairs; unknown keywords are
									// skipped one at a time, so a stray value can be read as a
									// keyword.
									for (int i = 0; i < prams.Length; i++)
									{
										switch (prams[i])
										{
											case "page":
											case "getPage":
												pageToUpdate = ContentApplication.getPageL(prams[++i]);
												break;
											case "key":
											case "saveKey":
											case "saveNodeKey":
												selKey = prams[++i];
												break;
											case "tag":
												updateTag = prams[++i];
												break;
											default:
												break;
										}
									}
									//But this page has a dynamic selection. When you select something we need to update 
									//the main page you don't have to define every page that has a possiblity but 
									//it would be faster of you did. but if it doesn't have a it draws from the entre selection, which is much slower.
									if (pageToUpdate != null)
									{
										View part = pageToUpdate.getView(updateTag);
										// An exact type test: subclasses of VC_ListView are not
										// updated, and a tag with no view makes part null and
										// throws.
										if (part.GetType() == typeof(VC_ListView<ListViewData>))
										{
											//Summaries from selection
											VC_ListView<ListViewData> summery = (VC_ListView<ListViewData>)part;
											summery.UpdateSelected(selectedItem, selKey);
										}

									}
									break;
								case "save":
									//Save the leader list item data to the save list.
									//This would likely be used in a check list to bring the data up to it. 
									//That could happen because this checks at this level so when the attribute checkSave
									// Happens later. checkSave will prefer the saved data to the pages item data.
									string saveKeyNode = (SavedData.ContainsKey("saveNodeKey")) ? SavedData["saveNodeKey"] : "default";
									list.SaveSelected(selectedItem, saveKeyNode);
									break;
								//Set data to the backlog
								case "copyTo":
									if (metaDataTemp != null)
									{
										metaDataTemp.NodeID = historyItem.id;
									}
									string[] copyTo = ActionRoute.GetPrams(onSelection["copyTo"]);
									CopyToo(copyTo);
									string updatetag = historyItem.tag;
									Page p2 = this;
									string pageName = p2.Name;
									if (copyTo.Length > 1)
									{
										// ExtranalNode is created empty just above and nothing
										// fills it, so this block never runs as written.
										if (ExtranalNode.Count > 0)
										{
											foreach (string node in ExtranalNode.Keys)
											{
												Dictionary<string, string> tempX = getExtranalNode();
												if (tempX.ContainsKey(ExtranalNode[node]))
												{
													p2.setSaveData(node, tempX[ExtranalNode[node]]);
												}
												else
												{
													if (SavedData.ContainsKey(ExtranalNode[node]))
													{
														p2.setSaveData(node, SavedData[ExtranalNode[node]]);
													}
													if (SavedDataDispay.ContainsKey(ExtranalNode[node]))
													{
														p2.setSaveDataDisplay(node, SavedDataDispay[ExtranalNode[node]]);
													}
												}
											}
										}
										if (p2 != null && p2.PageLogic.ContainsKey(updatetag))
										{
											p2.PageLogic[updatetag].copyListView(PageLogic[historyItem.tag]);
											p2.ExtralTag = updatetag;
											p2.ExtralPageName = pageName;
											p2.ExtralId = historyItem.id;
										}
									}
									break;
								case "updatePage":
									if (metaDataTemp != null)
									{
										metaDataTemp.NodeID = historyItem.id;
										metaDataTemp.XMLNodeNum = historyItem.XMLNodeNum;
									}
									string[] updatePrams = ActionRoute.GetPrams(onSelection["updatePage"]);
									string pageXName = Name;
									Page updatepagex = this;
									// metaDataTemp is dereferenced here without a null check; only
									// rows whose tag exists in PageLogic reach this point, which
									// keeps it non-null.
									string tagx = metaDataTemp.Tag;
									int xcnt = 0;
									while (xcnt < updatePrams.Length)
									{
										switch (updatePrams[xcnt])
										{
											case "page":
											case "getPage":
												//The page to update
												pageXName = updatePrams[++xcnt];
												updatepagex = ContentApplication.getPageL(pageXName);
												break;
											case "tag":
												tagx = updatePrams[++xcnt];
												//So like wise in the copyto we need to check if this node had
												//back log data that has been cleared but is needed. This points to the list view and 
												//update the back log with its data
												if (updatepagex.PageLogic.ContainsKey(tagx))
												{
													updatepagex.PageLogic[tagx].copyListView(PageLogic[historyItem.tag]);
													updatepagex.ExtralTag = tagx;
													updatepagex.ExtralPageName = updatepagex.Name;
													updatepagex.ExtralId = historyItem.id;
												}
												break;
										}
										xcnt++;
									}
									break;
								//Add or remove Items from the meta data back log
								case "add":
									AddItemToMeta(ActionRoute.GetPrams(onSelection["add"]), selectedItem);
									break;
								//clear a back log for a given key.
								case "clear":
									ClearViews(ActionRoute.GetPrams(onSelection["clear"]));
									break;
								//Clean pages. With out we would have data flowing where we don't need it.
								case "cleanPages":
									string[] nPageClean = ActionRoute.GetPrams(onSelection["cleanPages"]);
									for (int i = 0; i < nPageClean.Length; i++)
									{
										if (GarnelorXamarinApplication.strEq(nPageClean[i], "page", true))
										{
											// Not awaited; cleaning finishes in the background
											// while the rest of the tap handling carries on.
											ContentApplication.SetCleanPageAsync(nPageClean[++i]);
										}
									}
									break;
								//For this to work you must have the same page twice but telling the lower view what its supposed to look like
								//and then upon selection go update its all.
								case "updateView":
									UpdateView(PageLogic[historyItem.tag]);

									break;
								case "setCleanPage":
								case "setPage":
									//Set the page to be Called next
									string page = onSelection[onSelectionKey];
									// The literal "nodePage" means the target page name comes from
									// the tapped row's setPage field.
									page = GarnelorXamarinApplication.strEq(page, "nodePage", true) ? historyItem.setPage : page;
									//Check if we should goto that page with or with out clean up
									bool ifClean = onSelection.ContainsKey("setCleanPage");
									SetPage(page, PageLogic[historyItem.tag], ifClean);
									ExtralTag = historyItem.tag;  //We need to cache where this listviewdata was selected from.
									ExtralPageName = historyItem.pageName;
									ExtralId = historyItem.id;
									if (metaDataTemp != null)
									{
										metaDataTemp.NodeID = historyItem.id;
										metaDataTemp.XMLNodeNum = historyItem.XMLNodeNum;
									}

									// getPage() is read after SetPage, so these values go to the
									// newly set page, not necessarily to this one.
									ContentApplication.getPage().ExtralTag = historyItem.tag;
									ContentApplication.getPage().ExtralPageName = historyItem.pageName;
									ContentApplication.getPage().ExtralId = historyItem.id;
									ContentApplication.getPage().reBindPage();
									if (!string.IsNullOrEmpty(page))
									{
										ContentApplication.getPage(page).updateAll();
										GarnelorXamarinApplication.Instance.RefreshPage(true);
									}
									break;
								//So if the listView was selected then follow a set of procedures
								case "setPageCondition":
									//Ok set the page to be called next
									//setPageCondition: [if] [condition | key:$key val:$val,key:$key2 ~ val:$val2,orkey:$key3 ~ val:$val3 ] [go  [setPage] [pageName]] [else [setPage] [pageName]]
									string[] prams3 = ActionRoute.GetPrams(onSelection["setPageCondition"]);
									bool condtion = false;
									bool wasSet = false;
									if (metaDataTemp != null)
									{
										metaDataTemp.NodeID = historyItem.id;
										metaDataTemp.XMLNodeNum = historyItem.XMLNodeNum;
									}
									for (int i = 0; i < prams3.Length; i++)
									{
										switch (prams3[i])
										{
											case "if":
												//Conditions: exsit | key:$key~val:$val,key:$key2~val:$val2,orkey:$key3~val:$val val can have $ to check the name of the  attribute being called. 
												//This condition was entered by the ui builder it will not support an | 
												//but it will support a tilda to input dynamic values.
												i++;
												// Once an else or go has already set a page, later
												// conditions are not evaluated, so the first branch
												// that matches wins.
												if (!wasSet)
												{
													condtion = checkCondition(prams3[i]);
												}
												break;
											case "else":
												i++;
												// An else placed before any if sees condtion as
												// false and always sets its page.
												if (!condtion)
												{
													ContentApplication.setPage(prams3[i]);
													wasSet = true;
												}
												break;

											//Conditions are only for Setting a page right now.
											case "go":
												i++;
												if (!wasSet)
												{
													if (condtion)
													{
														ContentApplication.setPage(prams3[i]);
														wasSet = true;
													}
												}
												break;
											default:
												// An unknown keyword skips its following value too,
												// so every keyword here must take exactly one
												// parameter.
												i++;
												break;
										}
									}
									if (wasSet)
									{
										GarnelorXamarinApplication.Instance.RefreshPage(true);
									}
									break;
								case "clearPageData":
									//Clear all the back log data from the current page.
									ClearPageData(ActionRoute.GetPrams(onSelection["clearPageData"]));
									break;
								//This function puts data into a save key for later
								case "saveValueTo":
									if (list != null)
									{
										SaveValueto(ActionRoute.GetPrams(onSelection["saveValueTo"]), historyItem.raw);
									}
									break;
								case "store":
									string[] stuff = ActionRoute.GetPrams(onSelection["store"]);
									//Used for storing data be it into a database or something.
									break;
								case "saveAllChecks":
									//This take care of checked marked items (selected!)
									//Maybe this page needs to save all the check list items but if the user goes to this page from a check list the check box will 
									//only draw the data from the check list and not what has been already saved.
									string saveKeyAllCheck = ActionRoute.GetPrams(onSelection["saveAllChecks"])[0];
									VC_ListView<ListViewData> listview = (VC_ListView<ListViewData>)sender;
									Page pageAllCheck = onSelection.ContainsKey("getPage") ? ContentApplication.getPageL(onSelection["getPage"]) : this;
									String seperator = onSelection.ContainsKey("separator") ? ActionRoute.GetPrams(onSelection["separator"])[0] : "~";
									String str = "";
									String mode = PageLogic[historyItem.tag].Type.ToLower();
									switch (mode)
									{
										//we need to take all the checked items put them into a string Save it to the current page back log 
										case "checkview":
											MetaData meta = PageLogic[historyItem.tag];
											this.updateView(historyItem.tag);
											// str is never filled in this branch, so nothing is
											// saved for check views.
											if (str.Length > 1)
											{
												str = str.Substring(0, str.Length - 1);
											}
											break;
										//Take the whole list if nothing was selected and save those as a list 
										case "listview":
											string vOIDs = getValueForTag(historyItem.tag);
											pageAllCheck.setSaveData(saveKeyAllCheck, vOIDs);
											string vNames = getDisplayForTag(historyItem.tag);
											pageAllCheck.setSaveDataDisplay(saveKeyAllCheck, vNames);
											break;
									}
									break;
								case "saveCheck":
									mode = PageLogic[historyItem.tag].Type.ToLower();
									switch (mode)
									{
										case "checkview":
										case "listview":
										default:
											break;
									}
									break;
								case "saveURL":
									// Switching servers reloads app data only when the address
									// actually changes; choosing the same address just goes back
									// to the last page.
									if (GarnelorXamarinApplication.strEq(helper.getSavedSetting("client_server", ""), historyItem.raw["Url"], true) == false)
									{
										helper.SaveServerUrl(historyItem.raw["Url"]);
										helper.SaveSettings("urlname", historyItem.raw["Name"]);
										Settings.URLName = historyItem.raw["Name"];

										UpdateAppData(true);
									}
									else
									{
										ContentApplication.setPage("lastPage");
										GarnelorXamarinApplication.Instance.RefreshPage(true);
									}
									break;
								default:
									break;
							}
						}

					}
				}
            }
            catch (ObjectDisposedException ex)
            {
                Utilities.Log("Object Disposed " + ex.ToString());
                return;
            }
            catch (Exception ex)
            {
                // If the cast of sender failed, list is still null here and building this message
                // throws from inside the catch block.
                Utilities.Log("Exception on Page: " + Name + " Tag: " + list.Name + " " + ex.ToString());
            }
            //When a node has an onClick it needs to fire for the given meta data.
			if (metaDataTemp != null && metaDataTemp.getActionList().ContainsKey("onClick"))
			{
				action(metaDataTemp.Tag);
				return;
			}
            CloseLoadingDialog();
			return;
		}

		private void SaveValueto(string[] prams, Dictionary<string, string> nodes)
		{
			Page pageToSave = this;
			for (int i = 0; i < prams.Length; i++)
			{
				switch (prams[i])
				{
					case "getPage":
					case "page":
						pageToSave = ContentApplication.getPageL(prams[++i]);
						break;
					case "key":
						// The key's name is used both to look up the row field and as the save
						// key, e.g. key Url stores raw["Url"] under "Url".
						if (nodes.ContainsKey(prams[++i]))
						{
							pageToSave.setSaveData(prams[i], nodes[prams[i]]);
						}
						break;
					default:
						// Unknown keywords skip one value, as in the other pair parsers.
						i++;
						break;
				}
			}
		}

        /// <summary>
        /// Shows the loading dialog.
        /// </summary>
        public async void ShowLoadingDialog(string tag)
        {
            // The popup shows only for tags marked IsLongLoad, and only one at a time; the action
            // runs whether or not a popup was shown.
            if (IsLongLoad(tag)) {
                if (IsDialogShowing == false)
                {
                    await PopupNavigation.Instance.PushAsync(new LoadingDataDialog(), true);
                    IsDialogShowing = true;
                }
            }
            PreformAtion(tag);
        }

		private bool IsLongLoad(string tag)
		{
            return (PageLogic.ContainsKey(tag) && PageLogic[tag].IsLongLoad) ? true : false;
		}

		/// <summary>
		/// Closes the loading dialog.
		/// </summary>
		public async void CloseLoadingDialog()
		{
            try
            {
                // The flag is cleared even if popping fails, so a failed close does not block the
                // next ShowLoadingDialog.
                if ((IsDialogShowing) && (PopupNavigation.Instance.PopupStack.Count > 0))
                {
                    // PopAllAsync removes every popup on the stack, not only the loading dialog.
                    await PopupNavigation.Instance.PopAllAsync();
                }
            }
            catch(Exception ex)
            {
                Utilities.Log(ex, "");
            }

            IsDialogShowing = false;
            // The loading overlay shown by the action ends with it too.
            StopShowing();
        }

        public string getDisplayForTag(string tag){
        	MetaData pageLogic = PageLogic[tag];
        	string delim = ",";
        	string display = "";
        	// Joins the display text of selected group items with commas, e.g. "A,B"; returns ""
        	// when GroupItems is null or nothing is selected.
        	if(pageLogic.GroupItems != null){
        		for(int i=0;i<pageLogic.GroupItems.Length;i++){
        			for(int j=0;j<pageLogic.GroupItems[i].Count;j++){
        				if(pageLogic.GroupItems[i][j].IsSelected){
        					display += pageLogic.GroupItems[i][j].Item.str1 + delim;
        				}
					}
        		}
        		if(display.Length > 0 ){
        			display = display.Substring(0, display.Length - 1);
        		}
        	}
        	return display;
        }

        public void ClearPageData(Dictionary<string, string> prams)
		{
			if (prams.ContainsKey("clearPageData"))
			{
				ClearPageData(ActionRoute.GetPrams(prams["clearPageData"]));
			}
		}

		public void ClearPageData(string[] prams)
		{
			for (int i = 0; i < prams.Length; i++)
			{
				string mode = prams[i];
				switch (mode)
				{
					case "getPage":
					case "page":
						Page p = ContentApplication.getPageL(prams[++i]);
						p.ClearSaveData();
						break;
				}
			}
		}

		public void ClearSaveData()
		{
			// New dictionaries replace the old ones, so anyone holding the previous instances
			// keeps the stale data.
			SavedDataDispay = new Dictionary<string, string>();
			SavedData = new Dictionary<string, string>();
		}

		private void SetOnClick(Dictionary<string, string> ActionList, string SendValue, string DisplayValue, string Tag)
		{
			if (ActionList.ContainsKey("setOnClick"))
			{
				Dictionary<string, string> setOnClick = ActionRoute.GetSubActions(ActionList, "setOnClick");
				if (setOnClick.ContainsKey("cleanPage"))
				{
					ContentApplication.CleanPage(setOnClick["cleanPage"]);
				}

				// Page data is cleared before the new value is saved, so a clearPageData on the
				// same page cannot wipe the value set here.
				ClearPageData(setOnClick);
				// When both value and display are empty, nothing is saved and the clear/save steps
				// below are skipped, but copyTo, setPicker and add still run.
				if (SendValue.Length > 0 || DisplayValue.Length > 0)
				{
					Page pageToSave = setOnClick.ContainsKey("getPage") ? ContentApplication.getPageL(setOnClick["getPage"]) : this;
					// With no key given, the value is saved under "key" + tag, e.g. tag "city"
					// gives "keycity".
					string key = setOnClick.ContainsKey("key") ? setOnClick["key"] : "key" + Tag;

					// The literal key "saveKey" is an indirection: the real key comes from the
					// saved "saveKey" entry when present.
					if (GarnelorXamarinApplication.strEq(key, "saveKey", true))
					{
						//Key : To be saved to add an extar set of data to save in your node. saved in a hash fromat
						/** key-value pair 
							* key : called key "vOID-DB_ID-Name"
							* varlue : data string values where comas are sperated. "vOUID,dbID,Name"
							*/
						if (SavedData.ContainsKey("saveKey"))
						{
							key = SavedData["saveKey"];
						}
					}

					if (setOnClick.ContainsKey("clearControl"))
					{
						string[] prams = ActionRoute.GetPrams(setOnClick["clearControl"]);
						bool clear = true;
						string node = "";
						for (int i = 0; i < prams.Length; i++)
						{
							string mode = prams[i].ToLower();
							switch (mode)
							{
								case "if":
									string nodeTocheck = prams[++i];
									// An "if" skips clearing when the saved value equals the value
									// just chosen, so picking the same row again keeps dependent
									// fields; it affects only the tag and key entries after it.
									if (pageToSave.SavedData.ContainsKey(nodeTocheck))
									{
										node = pageToSave.SavedData[nodeTocheck];
										if (SendValue == node)
										{
											clear = false;
										}
									}
									break;
								case "tag":
									if (clear)
									{
										View v = pageToSave.getView(prams[++i]);
										// Exact type tests: other view types, including
										// subclasses, are left unchanged, and a missing tag gives
										// null and throws.
										if (v.GetType() == typeof(VC_Editor))
										{
											((VC_Editor)v).Text = "";
										}
										else if (v.GetType() == typeof(VC_Label))
										{
											((VC_Label)v).Text = "";

										}
										else if (v.GetType() == typeof(VC_Entry))
										{
											((VC_Entry)v).Text = "";
										}
										else if (v.GetType() == typeof(VC_SearchBar))
										{
											((VC_SearchBar)v).Text = "";
										}
										else if (v.GetType() == typeof(VC_Button))
										{
											VC_Button btn = (VC_Button)v;
											btn.Text = btn.defaultText;
										}
										else if (v.GetType() == typeof(VC_DatePicker))
										{
											((VC_DatePicker)v).NullableDate = DateTime.Now;
										}
										else if (v.GetType() == typeof(VC_TimePicker))
										{
											VC_TimePicker time = (VC_TimePicker)v;
											TimeSpan now = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
											time.Time = now;
										}
									}
									break;
								case "key":
									if (clear)
									{
										string n = prams[++i];
										//this does not mean that it will refresh we will have to called the refresh function from the AppData class.
										pageToSave.setSaveData(n, "");
										pageToSave.setSaveDataDisplay(n, "");
									}
									break;
							}
						}
					}
					// Saved after clearControl so that a clearing step listing this same key
					// cannot erase the new value.
					pageToSave.setSaveData(key, SendValue);
					pageToSave.setSaveDataDisplay(key, DisplayValue);
					if (setOnClick.ContainsKey("setOnCurrentPage"))
					{
						string[] pageKeys = ActionRoute.GetPrams(setOnClick["setOnCurrentPage"]);
						if (pageKeys.Length >= 1)
						{
							for (int i = 0; i < pageKeys.Length; i++)
							{
								setSaveData(pageKeys[i], SendValue);
								setSaveDataDisplay(pageKeys[i], DisplayValue);
							}
						}
					}
					if (setOnClick.ContainsKey("saveKey"))
					{
						string[] saveKey = ActionRoute.GetPrams(setOnClick["saveKey"]);
						// A single parameter is taken as the key itself; with more, keyword/value
						// pairs are read and a "page" entry changes the target for later keys
						// only.
						if (saveKey.Length > 1)
						{
							for (int i = 0; i < saveKey.Length; i++)
							{
								string mode = saveKey[i];
								switch (mode)
								{
									case "key":
										pageToSave.SaveKeyData(saveKey[++i]);
										break;
									case "getPage":
									case "page":
										pageToSave = ContentApplication.getPageL(saveKey[++i]);
										break;
								}
							}
						}
						else
						{
							pageToSave.SaveKeyData(saveKey[0]);
						}
					}
				}

				if (setOnClick.ContainsKey("copyTo"))
				{
					CopyToo(setOnClick);
				}

				if (setOnClick.ContainsKey("setPicker"))
				{
					string[] tags = ActionRoute.GetPrams(setOnClick["setPicker"]);
					// Entries are processed in order, so saveData or getSaveData must come before
					// the key or tag it fills; otherwise the picker is set to "".
					string value = "";
					Page pageToGetPicker = this;
					for (int i = 0; i < tags.Length; i++)
					{
						string mode = tags[i];
						switch (mode)
						{
							case "key":
							case "tag":
								if (pageToGetPicker.PageLogic.ContainsKey(tags[++i]))
								{
									pageToGetPicker.PageLogic[tags[i]].setDropDown(value);
								}
								break;
							case "page":
							case "getPage":
								pageToGetPicker = ContentApplication.getPage(tags[++i]);
								break;
							case "saveData":
								if (SavedData.ContainsKey(tags[++i]))
								{
									value = SavedData[tags[i]];
								}
								break;
							case "getSaveData":
								if (pageToGetPicker.SavedData.ContainsKey(tags[++i]))
								{
									value = pageToGetPicker.SavedData[tags[i]];
								}
								break;
						}
					}
				}

				if (setOnClick.ContainsKey("add"))
				{
					string[] toAdd = ActionRoute.GetPrams(setOnClick["add"]);
					Page pageToAddTo = this;
					for (int i = 0; i < toAdd.Length; i++)
					{
						string mode = toAdd[i];
						if (mode == "page" || mode == "getPage")
						{
							pageToAddTo = ContentApplication.getPageL(toAdd[++i]);
						}
						else
						{
							// Plain entries are literal key/value pairs, e.g. "status,open" saves
							// "open" under "status".
							pageToAddTo.setSaveData(toAdd[i], toAdd[++i]);
						}
					}
				}
			}
		}

		public void CopyToo(Dictionary<string, string> CopyTo)
		{
			if (CopyTo.ContainsKey("copyTo"))
			{
				CopyToo(ActionRoute.GetPrams(CopyTo["copyTo"]));
			}
		}

		public void CopyToo(string[] CopyTo)
		{
			Page ToCpyTo = this;
			// A single parameter has no value after it and is ignored.
			if (CopyTo.Length > 1)
			{
				MetaData meta = null;
				string to = "";
				string xmlExtractedValue = null;
				string xmlExtractedValueDisplay = null;
				bool isXMLExtractedValueSet = false;
				bool isXMLExtractedValueDisplaySet = false;
				for (int i = 0; i < CopyTo.Length; i++)
				{
					string mode = CopyTo[i];
					switch (mode)
					{
						case "node":
							// An unknown node tag keeps the previous meta instead of clearing it.
							meta = !PageLogic.ContainsKey(CopyTo[++i]) ? meta : PageLogic[CopyTo[i]];
							break;
						case "key":
						case "tag":
							//Not sure if this is the case but the key tag sets data from one Page to another if nothing else is set 
							//after like a nodeTag it just sets data from one page to another.
							string tagOrKey = CopyTo[++i];
							if (SavedData.ContainsKey(tagOrKey))
							{
								// "tokey" applies to every later key, tag or nodetag entry, so it
								// must come before them; until then data keeps its own key name.
								if (to == "")
								{
									ToCpyTo.setSaveData(tagOrKey, SavedData[tagOrKey]);
									if (SavedDataDispay.ContainsKey(tagOrKey))
									{
										ToCpyTo.setSaveDataDisplay(tagOrKey, SavedDataDispay[tagOrKey]);
									}
								}
								else
								{
									ToCpyTo.setSaveData(to, SavedData[tagOrKey]);
									if (SavedDataDispay.ContainsKey(tagOrKey))
									{
										ToCpyTo.setSaveDataDisplay(to, SavedDataDispay[tagOrKey]);
									}
								}

							}
							else if (getExtranalNode().ContainsKey(tagOrKey))
							{
								if (to == "")
								{
									ToCpyTo.setSaveData(tagOrKey, getExtranalNode()[tagOrKey]);
								}
								else
								{
									ToCpyTo.setSaveData(to, getExtranalNode()[tagOrKey]);
								}
							}
							else if (meta != null && meta.nodes.Count > 0 && meta.nodes[meta.NodeID].ContainsKey(tagOrKey))
							{
								if (to == "")
								{
									ToCpyTo.setSaveData(tagOrKey, meta.nodes[meta.NodeID][tagOrKey]);
								}
								else
								{
									ToCpyTo.setSaveData(to, meta.nodes[meta.NodeID][tagOrKey]);
								}
							}
							break;
						case "tokey":
							//So the data that has been copied in step should be set to this string Key on the
							//page specified.
							to = CopyTo[++i];
							break;
						case "nodetag":
							//Copys data from a node tag on the meta data. Should be the page defines earlyer in the array
							string nodeTag = CopyTo[++i];
							if (meta != null && meta.nodes.Count > 0 && meta.nodes[meta.NodeID].ContainsKey(nodeTag))
							{
								if (to == "")
								{
									ToCpyTo.setSaveData(nodeTag, meta.nodes[meta.NodeID][nodeTag]);
								}
								else
								{
									ToCpyTo.setSaveData(to, meta.nodes[meta.NodeID][nodeTag]);
								}
							}
							break;
						case "xmlNodePath":
							string xmlPath = CopyTo[++i];
							// meta must already be set by a "node" entry; otherwise this throws.
							string nodeN = meta.NodeID.ToString();
							if (meta.nodesRoot != null && meta.nodesRoot.oChildren.ContainsKey(nodeN))
							{
								xmlExtractedValue = meta.nodesRoot.oChildren[nodeN].getValueFromPath(xmlPath);
							}
							isXMLExtractedValueSet = true;
							break;
						case "xmlNodePathDisplay":
							string xmlPathDisplay = CopyTo[++i];
							string nodeND = meta.NodeID.ToString();
							if (meta.nodesRoot != null && meta.nodesRoot.oChildren.ContainsKey(nodeND))
							{
								xmlExtractedValueDisplay = meta.nodesRoot.oChildren[nodeND].getValueFromPath(xmlPathDisplay);
							}
							isXMLExtractedValueDisplaySet = true;
							break;
						case "xmlToKey":
							string toKeyS = CopyTo[++i];
							if (isXMLExtractedValueSet)
							{
								// The extracted value is written once and the flag is reset, so
								// each xmlNodePath needs its own xmlToKey.
								ToCpyTo.setSaveData(toKeyS, xmlExtractedValue);
								isXMLExtractedValueSet = false;
							}
							if (isXMLExtractedValueDisplaySet)
							{
								ToCpyTo.setSaveDataDisplay(toKeyS, xmlExtractedValueDisplay);
								isXMLExtractedValueDisplaySet = false;
							}
							break;
						case "page":
						case "get":
						case "getPage":
							//So the next item should be telling us what page to set to.
							ToCpyTo = ContentApplication.getPageL(CopyTo[++i]);
							break;
						default:
							//a key value pair defined is:
							// Dest is the placeholder for the desired save key
							// extract is the save key the value is read from
							string dest = CopyTo[i];
							string extract = CopyTo[++i];
							if (SavedData.ContainsKey(extract))
							{
								// to set it after it has been parsed
								ToCpyTo.setSaveData(dest, SavedData[extract]);
								if (SavedDataDispay.ContainsKey(extract))
								{
									ToCpyTo.setSaveDataDisplay(dest, SavedDataDispay[extract]);
								}
							}
							else if (getExtranalNode().ContainsKey(extract))
							{
								// to set it after it has been parsed
								ToCpyTo.setSaveData(dest, getExtranalNode()[extract]);
							}
							else if (meta != null && meta.nodes.Count == 1 && meta.nodes[0].ContainsKey(extract))
							{
								ToCpyTo.setSaveData(dest, meta.nodes[0][extract]);
							}
							break;
					}
				}
			}
		}

		public void AddToHotList(Dictionary<string, string> actions, ListViewData node)
		{
			AddToHotList(actions, node.raw, node.tag);
		}
    }
}
