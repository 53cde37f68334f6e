/*
 * Handles events raised by the page's dynamic controls: image, label and panel taps, date picks,
 * button clicks and the Enter key. Each handler turns the control into a tag and looks it up in
 * PageLogic, which maps tags to MetaData. It then reads that MetaData's action list, a dictionary
 * from action names to parameter strings, and dispatches on its entries: confirmation alerts,
 * popup menus, node checks, resets and updates. Most paths end in action(tag), which shows the
 * loading dialog. popupmenu, PopupToForm and SetPage share the popupMenuValue and popupMenuTag
 * fields. popupmenu writes the chosen value, and the later steps read it to fill saved data,
 * choose pages or build the fields passed to form.setupView.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using LandeTec.Database;
using LandeTec.Ui.Controls;
using LandeTec.Application.FormFactory;
using LandeTec.Interfaces;
using System.Linq;
using LandeTec.Application.ActionLogic;
using LandeTec.GarneLorMods;
using LandeTec.nodes;

namespace LandeTec.Ui.Dynamic {
  using Utilities = LandeTec.GarneLorMods.Utilities;
  public partial class Page : ContentPage, ISwipeCallBack {

    /// <summary>
    /// Finds the tag by comparing the sender's exact runtime type with three image controls, so
    /// subclasses and other senders leave the tag empty and nothing happens. If the tag's MetaData
    /// has an onClickAlert entry, only the alert is shown, and any action waits on the user's
    /// answer there. Otherwise action(tag) runs directly.
    /// </summary>
    public void OnTappedImage(object sender, EventArgs e)
        {
            string tag = "";
            if (sender.GetType() == typeof(VC_Image))
                tag = ((VC_Image)sender).name;
            if (sender.GetType() == typeof(VC_CircleImage))
                tag = ((VC_CircleImage)sender).name;
            if (sender.GetType() == typeof(VC_BorderImage))
                tag = ((VC_BorderImage)sender).name;

            if (!string.IsNullOrEmpty(tag))
            {
                // A tag with no entry in PageLogic is ignored completely, and not even action is
                // called for it.
                if (PageLogic.ContainsKey(tag))
                {
                    MetaData metaData = PageLogic[tag];
                    // A null MetaData skips the alert check but still reaches action(tag).
                    if (metaData != null)
                    {
                        Dictionary<string, string> keyValuePairs = metaData.getActionList();
                        if (keyValuePairs.ContainsKey(nameof(onClickAlert)))
                        {
                            // Returning here keeps action from running before the user answers.
                            // onClickAlert calls action itself only after a confirmed two-button
                            // alert.
                            this.onClickAlert(ActionRoute.GetSubActions(keyValuePairs, nameof(onClickAlert)), metaData.Tag);
                            return;
                        }
                    }
                    this.action(tag);
                }
            }
        }

    /// <summary>
    /// Labels and panels are handled differently. A label resets its click state and runs action. A
    /// panel reports a beacon click and may update MetaData on any page, but never calls action.
    /// Any exception in either path is logged and swallowed.
    /// </summary>
    public void OnTapped(object sender, EventArgs e) {
      try
      {
  
        Type type = sender.GetType();

        if (type == typeof(VC_Label))
        {
          VC_Label lbl = (VC_Label)sender;
          // Disabled labels ignore taps entirely.
          if (!lbl.IsEnabled)
            return;
          if(this.PageLogic.ContainsKey(lbl.name))
          {
            MetaData metaData = PageLogic[lbl.name];
            // Having a setOnClick entry marks MetaData whose click value is reset to empty and
            // redrawn through update before the action runs.
            if(metaData.getActionList().ContainsKey("setOnClick"))
            {
              metaData.setOnClick("");
              metaData.update();
            }
          }

          // Runs even when the label's name has no MetaData.
          this.action(lbl.name);
        }

        // The panel is found in PageLogic through its MetadataKey, not through a name.
        if (type == typeof(VC_Panel))
        {
          VC_Panel btn = (VC_Panel)sender;
          if (this.PageLogic.ContainsKey(btn.MetadataKey))
          {
            MetaData _metaData = this.PageLogic[btn.MetadataKey];
            _metaData.BeaconClick(btn.BeaconId);
            if (_metaData.getActionList().ContainsKey("setOnClick"))
            {
              _metaData.setOnClick("");
              // The update parameters are read as keyword/value pairs. "page", "get" or "getPage"
              // switches the target page, and "key" updates that tag's MetaData on the current
              // target page. For example, ["getPage","Home","key","list1"] resolves the page Home
              // and then calls Home's list1.update(). Any other keyword skips its value. Unlike
              // the label path, the panel's own MetaData is not updated.
              Dictionary<string, string> setOnClickKeyVals = ActionRoute.GetSubActions(_metaData.getActionList(), "setOnClick");
              if(setOnClickKeyVals.ContainsKey("update"))
              {
                  string[] updateParams = ActionRoute.GetPrams(setOnClickKeyVals["update"]);
                  Page page = this;
                  for (int i = 0; i < updateParams.Length; i++)
                  {
                      switch (updateParams[i])
                      {
                          case "page":
                          case "get":
                          case "getPage":
                              page = ContentApplication.getPageL(updateParams[++i]);
                              break;
                          case "key":
                              if (page.PageLogic.ContainsKey(updateParams[++i]))
                              {
                                  page.PageLogic[updateParams[i]].update();
                              }
                              break;
                          default:
                              i++;
                              break;
                      }   
                  }
              }
            }
          }
        }

      } 
      catch (Exception ex) {
        Utilities.Log (ex.ToString ());
      }
    }

    /// <summary>
    /// Fetches the picker again from viewlist by its Name, so the cast requires that entry to be a
    /// VC_DatePicker. A failed cast throws here before the property change or the action.
    /// </summary>
    public void OnDateClicked(object sender, EventArgs e){

      VC_DatePicker picker = (VC_DatePicker)sender;
      picker = (VC_DatePicker)viewlist [picker.Name];

      this.OnPropertyChanged("IsFocused");
      this.action(picker.Name);
    }

    /// <summary>
    /// CommandParameter names the MetaData whose action list drives the click, while btn.name names
    /// the button's own MetaData. The steps run in this order: reset the button's setOnClick state,
    /// then show an onClickAlert or popupmenu if one exists, which ends the handler. Otherwise the
    /// button's onClick node check runs, then SetOnClick, then action(btn.name).
    /// </summary>
    public void OnButtonClicked(object sender, EventArgs e){
      VC_Button btn = (VC_Button)sender;

      // The && short-circuit means LoadMeta is tried only when the tag is not already loaded. The
      // message is logged only when loading also fails.
      if(!this.PageLogic.ContainsKey(btn.CommandParameter.ToString()) && !this.LoadMeta(btn.CommandParameter.ToString()))
        LandeTec.GarneLorMods.Utilities.Log("No Logic For Button Tag: " + btn.CommandParameter.ToString() + " Page: " + this.Name);

      if (this.PageLogic.ContainsKey(btn.CommandParameter.ToString()))
      {
        MetaData meta = this.PageLogic[btn.CommandParameter.ToString()];
        MetaData selfMeta = this.PageLogic[btn.name];

        if(selfMeta.getActionList().ContainsKey("setOnClick"))
        {
          selfMeta.setOnClick("");
          selfMeta.update();
        }
        Dictionary<string, string> subActions1 = meta.getActionList();
        // The alert and popup entries are read from the command-parameter MetaData, not from the
        // button's own MetaData.
        if (subActions1.ContainsKey("onClickAlert"))
        {
          this.onClickAlert(ActionRoute.GetSubActions(subActions1, "onClickAlert"), meta.Tag);
          return;
        }
        if (subActions1.ContainsKey("popupmenu"))
        {
          this.popupmenu(subActions1["popupmenu"], meta);
          return;
        }

        // Parses the button's own onClick string into sub-actions and lets OptionsBaseOfNode
        // choose a page from the node lookup.
        if (selfMeta.getActionList().ContainsKey("onClick"))
        {
              OptionsBaseOfNode(ActionRoute.GetSubActions(selfMeta.getActionList()["onClick"]), meta);
        }
        SetOnClick(subActions1, "", "", "");
      }
      // Reached whenever no alert or popup took over, even if no MetaData exists for the command
      // parameter.
      this.action(btn.name);
    }

    /// <summary>
    /// Does nothing unless a getXML entry exists. Its parameters are read as keyword/value pairs,
    /// and "key", "node" or "nodename" names the node. The XML from meta.XmlGet is turned into
    /// nodes. At least one node picks the "true" parameters; otherwise the "false" ones are used.
    /// The chosen page is set and the application refreshes once.
    /// </summary>
    private void OptionsBaseOfNode(Dictionary<string, string> subActions, MetaData meta)
    {
        if (subActions.ContainsKey("getXML"))
        {
            string[] getXML = ActionRoute.GetPrams(subActions["getXML"]);
            string nodeName = "";
            for (int i = 0; i < getXML.Length; i++)
            {
                switch (getXML[i])
                {
                    case "key":
                    case "node":
                    case "nodename":
                        nodeName = getXML[++i];
                        break;
                    default:
                        i++;
                        break;
                }
            }
            Dictionary<int, Dictionary<string, string>> keyvalues = new Dictionary<int, Dictionary<string, string>>();
            string[] result = null;
            // With no node name the lookup is skipped and keyvalues stays empty. The "false"
            // branch is then the only one that can be taken.
            if (string.IsNullOrEmpty(nodeName))
            {
                LandeTec.GarneLorMods.Utilities.Log("Failed to set node for MetaData: " + meta.Tag + " on Page: " + this.Name);
            }
            else
                keyvalues = Utilities.XMLtoNodes(nodeName, meta.XmlGet(getXML));
            // "true" needs both the entry and a non-empty node result. If nodes were found but no
            // "true" entry exists, "false" is still used when present.
            if(subActions.ContainsKey("true") && keyvalues.Count > 0)
            {
                result = ActionRoute.GetPrams(subActions["true"]);
            }
            else if(subActions.ContainsKey("false"))
            {
                result = ActionRoute.GetPrams(subActions["false"]);
            }
            else
            {
                Utilities.Log("Failed to find [True] or [False] Options for MetaData:: " + meta.Tag + " on Page: " + Name + " Count: " + keyvalues.Count);
                return;
            }
            // A single parameter is the page name itself, so ["Details"] opens Details. Longer
            // lists are read as pairs, so ["page","Details"] does the same. Each page/setPage pair
            // calls setPage in order, and the refresh below happens once after all of them.
            if (result.Length > 1)
            {
                for (int i = 0; i < result.Length; i++)
                {
                    switch (result[i])
                    {
                        case "page":
                        case "setPage":
                            this.ContentApplication.setPage(result[++i]);
                            break;
                        default:
                            i++;
                            break;
                    }
                }
            }
            else
            {
                this.ContentApplication.setPage(result[0]);
            }
            this.ContentApplication.RefreshPage(true);
        }
    }

    /// <summary>
    /// Does nothing unless the named MetaData has an enterPressed entry. Each sub-action key is
    /// handled in the order the dictionary yields it. clearKey removes saved values, clear empties
    /// views, update refreshes MetaData, setFocus focuses views, and onClick runs tag actions.
    /// Other keys are ignored.
    /// </summary>
    public void EnterPressed(string name){
      if(this.PageLogic.ContainsKey(name))
      {
        Dictionary<string,string> subActions = this.PageLogic[name].getActionList();

        if(subActions.ContainsKey("enterPressed"))
        {
          Dictionary<string,string> pressActions = ActionRoute.GetSubActions(subActions, "enterPressed");

          foreach(string key in pressActions.Keys)
          {
        
            switch(key)
            {
              case "clearKey":
                var clearKeyActions = ActionRoute.GetPrams(pressActions["clearKey"]);

                // Both branches remove every listed key from SavedData and from SavedDataDispay.
                // The single-item branch only handles index 0.
                if (clearKeyActions.Length > 1)
                {
                  for (int i = 0; i < clearKeyActions.Length; i++)
                  {
                    if (this.SavedData.ContainsKey(clearKeyActions[i]))
                    {
                      this.SavedData.Remove(clearKeyActions[i]);
                    }

                    if (this.SavedDataDispay.ContainsKey(clearKeyActions[i]))
                    {
                      this.SavedDataDispay.Remove(clearKeyActions[i]);
                    }
                  }
                }
                else
                {
                  if (this.SavedData.ContainsKey(clearKeyActions[0]))
                  {
                    this.SavedData.Remove(clearKeyActions[0]);
                  }

                  if (this.SavedDataDispay.ContainsKey(clearKeyActions[0]))
                  {
                    this.SavedDataDispay.Remove(clearKeyActions[0]);
                  }
                }

              break;
               case "clear":
                var clearActions = ActionRoute.GetPrams(pressActions["clear"]);
                if (clearActions.Length > 1)
                {
                  for (int i = 0; i < clearActions.Length; i++)
                  {
                    if (viewlist.ContainsKey(clearActions[i]))
                    {
                      // Each listed view that exists gets focus and has its data cleared.
                      viewlist[clearActions[i]].Focus();

                      this.ClearViewData(clearActions[i]);
                    }
                  }
                }
                else
                {
                  // With exactly one name the view is cleared but does not get focus, unlike the
                  // multi-name loop above.
                  if (viewlist.ContainsKey(clearActions[0]))
                  {
                    this.ClearViewData(clearActions[0]);
                  }
                }
              break;
              case "update":
                // Calls update on each listed MetaData; names without MetaData are skipped.
                var updateMetaInfo = ActionRoute.GetPrams(pressActions["update"]);
                if (updateMetaInfo.Length > 1)
                {
                  for (int i = 0; i < updateMetaInfo.Length; i++)
                  {
                    if (this.PageLogic.ContainsKey(updateMetaInfo[i]))
                    {
                      this.PageLogic[updateMetaInfo[i]].update();

                    }
                  }
                }
                else
                {
                  if (this.PageLogic.ContainsKey(updateMetaInfo[0]))
                  {
                    this.PageLogic[updateMetaInfo[0]].update();
                  }
                }
              break;
              case "setFocus":
                // Focuses every listed view that exists, in list order.
                var setFocusMetaInfo = ActionRoute.GetPrams(pressActions["setFocus"]);
                for (int i = 0; i < setFocusMetaInfo.Length; i++)
                {
                  if (viewlist.ContainsKey(setFocusMetaInfo[i]))
                  {
                    viewlist[setFocusMetaInfo[i]].Focus();
                  }
                }
              break;
              case "onClick":
                // Treats each listed tag as if it had been clicked: its setOnClick state is reset,
                // then either its alert or its action runs.
                var onClickMetaInfo = ActionRoute.GetPrams(pressActions["onClick"]);
                for (int i = 0; i < onClickMetaInfo.Length; i++)
                {
                  if (PageLogic.ContainsKey(onClickMetaInfo[i]))
                  {
                    MetaData metaData = this.PageLogic[onClickMetaInfo[i]];
                    if (metaData.getActionList().ContainsKey("setOnClick"))
                    {
                      metaData.setOnClick("");
                      metaData.update();
                    }
                    
                    Dictionary<string, string> subActions1 = metaData.getActionList();

                    if (subActions1.ContainsKey("onClickAlert"))
                    {
                      // The return leaves EnterPressed entirely. Tags after this one and any
                      // enterPressed keys not yet handled are not processed.
                      this.onClickAlert(ActionRoute.GetSubActions(subActions1, "onClickAlert"), onClickMetaInfo[i]);
                      return;
                    }

                    this.action(onClickMetaInfo[i]);
                  }
                }
              break;
              default:
              break;
            }
          }
        }
      }
    }

    public void OnEnterPressed(object sender, EventArgs e){
      VC_Entry entry = (VC_Entry)sender;
      EnterPressed(entry.name);
    }

    /// <summary>
    /// Chooses the clearing method by the view's exact type. A list view is cleared only when
    /// MetaData of the same name exists: its nodes are dropped and the view is redrawn. Editors,
    /// entries and search bars get empty text. Any other view, or a list view without MetaData, is
    /// left as it is.
    /// </summary>
    private void ClearViewData(string viewName){
      if (viewlist.ContainsKey(viewName))
      {
        if (viewlist[viewName].GetType() == typeof(VC_ListView<ListViewData>) && PageLogic.ContainsKey(viewName))
        {
          PageLogic[viewName].ClearAllNodes();
          updateView(viewName);
          return;
        }
        if (viewlist[viewName].GetType() == typeof(VC_Editor))
        {
          ((VC_Editor)viewlist[viewName]).Text = "";
          return;
        }
        if (viewlist[viewName].GetType() == typeof(VC_Entry))
        {
          ((VC_Entry)viewlist[viewName]).Text = "";
          return;
        }
        if (viewlist[viewName].GetType() == typeof(VC_SearchBar))
        {
          ((VC_SearchBar)viewlist[viewName]).Text = "";
        }
      }
    }

    /// <summary>
    /// Missing title, message, ok or cancel entries fall back to the defaults below. With a
    /// buttonNode entry, a multi-button message is shown and action(Tag) is not called here.
    /// Otherwise a two-button alert runs action(Tag) only when the user picks the OK button.
    /// </summary>
    private async void onClickAlert(Dictionary<string, string> subString, string Tag)
    {

        string title = subString.ContainsKey("title") ? subString["title"] : "Warning";
        string message = subString.ContainsKey("message") ? subString["message"] : "Click OK to delete";
        string ok = subString.ContainsKey("ok") ? subString["ok"] : "Ok";
        string cancel = subString.ContainsKey("cancel") ? subString["cancel"] : "Cancel";

        if(subString.ContainsKey("buttonNode"))
        {
            // Parameters come in value/label pairs and are stored keyed by label, so
            // ["del","Delete","keep","Keep"] gives Delete→del and Keep→keep. A repeated label
            // makes Add throw. An odd count makes the index run past the end. Either error is
            // logged and no message is shown.
            string[] buttonNodes = ActionRoute.GetPrams(subString["buttonNode"]);
            Dictionary<string, string> buttons = new Dictionary<string, string>();
            try
            {
                for (int i = 0; i < buttonNodes.Length; i++)
                {
                    string buttonValue = buttonNodes[i];
                    string buttonLabel = buttonNodes[++i];
                    buttons.Add(buttonLabel, buttonValue);
                }
            }
            catch(Exception ex)
            {
                Utilities.Log("onClickAlert: double up with keys " + ex.Message);
                return;
            }
            onClickAlertAsync(title, message, cancel, buttons);
        }
        else if (await DisplayAlert(title, message, ok, cancel))
          this.action(Tag);
    }

    /// <summary>
    /// Passes the cancel text and the label/value buttons to Utilities.DisplayMessage; the ok text
    /// plays no part in this path.
    /// </summary>
    private void onClickAlertAsync(string title, string message, string cancel, Dictionary<string,string> buttons)
    {
        Utilities.DisplayMessage(title, message, buttons);
    }

        /// <summary>
        /// Builds the choices from an "options" entry or from the MetaData's nodes. A "node" entry
        /// replaces any options. A picked choice can clear views, store a value and display text on
        /// a page through setValue, and update setOnClick. It then either runs the tag's action or
        /// continues in PopupToForm.
        /// </summary>
        public async void popupmenu(String subString, MetaData metaData)
        {
            Dictionary<string, string> subAction = ActionRoute.GetSubActions(subString);

            string displayTitle = "Please Pick";
            string toDisplay = "";
            string valueToPass = "";
            string[] nodes = new string[] { };
            string[] options = new string[] { };

            if(subAction.ContainsKey("title"))
                displayTitle = subAction["title"];
            if (subAction.ContainsKey("options"))
                options = MetaData.getOptions(subAction["options"]);
            if (subAction.ContainsKey("node"))
            {
                nodes = ActionRoute.GetPrams(subAction["node"]);
                // The keywords "display" and "value" are matched case-insensitively and each takes
                // the next word. Any other word advances by one only, so the following word is
                // also checked as a keyword.
                for (int i = 0; i < nodes.Length; i++)
                {
                    switch (nodes[i].ToLower())
                    {
                        case "display":
                            toDisplay = nodes[++i];
                            break;

                        case "value":
                            valueToPass = nodes[++i];
                            break;
                    }
                }
                // Node keys are used as array indexes, so they are expected to run from 0 to
                // Count-1. A node without the display field leaves a null slot.
                Dictionary<int, Dictionary<string, string>> nodesMeta = metaData.nodes;
                options = new string[nodesMeta.Count];
                foreach (int key in nodesMeta.Keys)
                {
                    if (nodesMeta[key].ContainsKey(toDisplay))
                        options[key] = nodesMeta[key][toDisplay];
                }
            }

            // With no option nothing is shown; with exactly one, no sheet is shown and that
            // option is taken directly.
            if (options.Length == 0)
                return;
            string action = options[0];
            if (options.Length > 1)
            {
                action = await DisplayActionSheet(displayTitle, "Cancel", null, options);

                // The sheet reports the cancel button by its text, so this ends the popup without
                // clearing or storing anything.
                if (action == "Cancel")
                {
                    return;
                }

                // Views are cleared only after a choice has been made, whether it came from the
                // sheet or was the single option.
                if (subAction.ContainsKey("clear"))
                {
                    ClearViews(ActionRoute.GetPrams(subAction["clear"]));
                }
            }
            else if (subAction.ContainsKey("clear"))
            {
                ClearViews(ActionRoute.GetPrams(subAction["clear"]));
            }

            // Finds the node whose display field matches the chosen text. For example, with node
            // {name:"Red", id:"7", label:"R"}, display=name, value=id, setDisplay=label and
            // key=colour, picking "Red" stores "7" and "R" under colour. Without setDisplay, the
            // display text equals the value. If no node matches, popupMenuValue keeps whatever it
            // held before.
            if (metaData.getActionList().ContainsKey("setValue"))
            {
                Dictionary<string, string> setValues = ActionRoute.GetSubActions(metaData.getActionList(), "setValue");
                // getPage lets the value be saved into another page instead of this one.
                Page page = setValues.ContainsKey("getPage") ? this.ContentApplication.getPageL(setValues["getPage"]) : this;
                Dictionary<int, Dictionary<string, string>> nodesMeta = metaData.nodes;
                bool setDisplayP = setValues.ContainsKey("setDisplay");
                string dispParam = setValues.ContainsKey("setDisplay") ? setValues["setDisplay"] : "";
                string saveD = "";
                foreach (int key in nodesMeta.Keys)
                {
                    if (nodesMeta[key].ContainsKey(toDisplay) && nodesMeta[key].ContainsKey(valueToPass) && GarnelorXamarinApplication.strEq(nodesMeta[key][toDisplay], action, true))
                    {
                        popupMenuValue = nodesMeta[key][valueToPass];
                        if(setDisplayP && nodesMeta[key].ContainsKey(dispParam))
                        {
                            saveD = nodesMeta[key][dispParam];
                                break;
                        }
                        saveD = popupMenuValue;
                            break;
                    }
                }
                // A setValue entry without "key" makes the indexer throw. Only the log line below
                // then records it, and the popup flow continues.
                try { page.setSaveData(setValues["key"], popupMenuValue); page.setSaveDataDisplay(setValues["key"], saveD); }
                catch (Exception)
                {
                    Utilities.Log("No key found for Action: setValue on Page: " + Name + " Tag: " + metaData.Tag);
                }

              if (metaData.getActionList().ContainsKey("setOnClick"))
              {
                metaData.setOnClick(action);
              }
            }

            // An onClick entry hands over to the tag's action, so PopupToForm and its form setup
            // are skipped.
            if (metaData.getActionList().ContainsKey("onClick"))
            {
                this.action(metaData.Tag);
            }
            else
            {
                PopupToForm(metaData, action, subAction, toDisplay, valueToPass);
            }



        }

        /// <summary>
        /// Recomputes popupMenuValue from the chosen text without stopping at the first match, so
        /// the last matching node wins. An updateView entry then drives the rest. It can toggle
        /// hidden state, change pages, and collect fields and form-factory arguments from the
        /// entry, the popup, details and the MetaData. Finally it opens the form unless sendconfig
        /// blocks it.
        /// </summary>
        private void PopupToForm(MetaData metaData, String action, Dictionary<string, string> subAction, string toDisplay, string valueToPass)
        {
            Dictionary<int, Dictionary<string, string>> nodesMeta = metaData.nodes;
            foreach (int key in nodesMeta.Keys)
            {
                if (nodesMeta[key].ContainsKey(toDisplay) && nodesMeta[key].ContainsKey(valueToPass) && GarnelorXamarinApplication.strEq(nodesMeta[key][toDisplay], action, true))
                {
                    popupMenuValue = nodesMeta[key][valueToPass];
                }
            }

            if (metaData.getActionList().ContainsKey("setOnClick"))
            {
                metaData.setOnClick(popupMenuValue, action);
            }

            if (metaData.getActionList().ContainsKey("updateView"))
            {
                DatabaseHelper dbConn = DatabaseHelper.Instance;
                Dictionary<string, string> actionList = metaData.getActionList();
                Dictionary<string, string> updateViewKeyVals = ActionRoute.GetSubActions(actionList, "updateView");

                if (updateViewKeyVals.ContainsKey("hide"))
                {
                    switch (updateViewKeyVals["hide"])
                    {
                        case "enable":
                            this.SetHiden(true);
                            break;
                        case "disable":
                            this.SetHiden(false);
                            break;
                    }

                }
                // Stored in the shared field so later steps and the "tag" field below both carry
                // the MetaData that opened the popup.
                popupMenuTag = metaData.Tag;
                Dictionary<string, string> argsForFormFactory = new Dictionary<string, string>();
                Dictionary<string, string> extranalFields = new Dictionary<string, string>();
                Dictionary<string, string> extranalValues = new Dictionary<string, string>();
                // Navigates to the page named in the nodePage field of each node that matches the
                // chosen display text and also has the value field.
                if(updateViewKeyVals.ContainsKey("nodePage"))
                {
                    foreach(int key in nodesMeta.Keys)
                    {
                        if (nodesMeta[key].ContainsKey(updateViewKeyVals["nodePage"]) && nodesMeta[key].ContainsKey(valueToPass) && nodesMeta[key].ContainsKey(toDisplay) && GarnelorXamarinApplication.strEq(nodesMeta[key][toDisplay], action, true))
                        {
                            this.ContentApplication.setPage(nodesMeta[key][updateViewKeyVals["nodePage"]]);
                            this.ContentApplication.RefreshPage(true);
                        }
                    }
                }
                // setPage and setCleanPage both go through SetPage, where a page name of "logic"
                // runs MetaData logic instead of navigating.
                if (updateViewKeyVals.ContainsKey("setPage"))
                {
                    SetPage(updateViewKeyVals["setPage"],metaData, false);
                    this.ContentApplication.RefreshPage(true);
                }
                if (updateViewKeyVals.ContainsKey("setCleanPage"))
                {
                    SetPage(updateViewKeyVals["setCleanPage"],metaData, true);
                    this.ContentApplication.RefreshPage(true);
                }

                // stp and stt each replace extranalValues with a template lookup and copy out only
                // its page or template entry. tag, method, send and type keep just their first
                // parameter, and tag is renamed to toUpdate. popup turns its first parameter into
                // a form argument whose value is popupMenuValue.
                foreach (String key in updateViewKeyVals.Keys)
                {
                    switch (key)
                    {
                        case "hasSections":
                            extranalFields.Add("hasSections", updateViewKeyVals["hasSections"]);
                            break;
                        case "stp":
                            extranalValues = dbConn.getFromTemplate(updateViewKeyVals["stp"]);
                            if (extranalValues.ContainsKey("page"))
                                extranalFields.Add("page", extranalValues["page"]);
                            break;
                        case "stt":
                            extranalValues = dbConn.getFromTemplate(updateViewKeyVals["stt"]);
                            if (extranalValues.ContainsKey("template"))
                                extranalFields.Add("template", extranalValues["template"]);
                            break;
                        case "nodename":
                            extranalFields.Add("nodename", updateViewKeyVals["nodename"]);
                            break;
                        case "tag":
                            extranalFields.Add("toUpdate", ActionRoute.GetPrams(updateViewKeyVals["tag"])[0]);
                            break;
                        case "method":
                            extranalFields.Add("method", ActionRoute.GetPrams(updateViewKeyVals["method"])[0]);
                            break;
                        case "send":
                            extranalFields.Add("send", ActionRoute.GetPrams(updateViewKeyVals["send"])[0]);
                            break;
                        case "type":
                            extranalFields.Add("type", ActionRoute.GetPrams(updateViewKeyVals["type"])[0]);
                            break;
                        case "popup":
                            argsForFormFactory.Add(ActionRoute.GetPrams(updateViewKeyVals["popup"])[0], popupMenuValue);
                            break;
                        case "getex":
                            extranalValues = new Dictionary<string, string>();
                            string[] fields = ActionRoute.GetPrams(updateViewKeyVals["getex"]);
                            extranalValues = getExtranalNodes(ActionRoute.GetPrams(updateViewKeyVals["getex"]));
                            // Pairs are taken as a sliding window and only when more than two
                            // fields are given. For ["a","b","c"], a gets the fetched value of b,
                            // and b gets the fetched value of c. Exactly two fields add nothing.
                            if (fields.Length > 2)
                            {
                                for (int i = 1; i < fields.Length; i++)
                                {
                                    if (extranalValues.ContainsKey(fields[i]))
                                    {
                                        argsForFormFactory.Add(fields[i - 1], extranalValues[fields[i]]);
                                        extranalFields.Add(fields[i - 1], extranalValues[fields[i]]);
                                    }

                                }
                            }
                            break;
                    }
                }

                if (subAction.ContainsKey("setPage"))
                {
                    // Passes the popup's own setPage entry through to the form unchanged.
                    extranalFields.Add("setPage", subAction["setPage"]);
                }

                if (metaData.getActionList().ContainsKey("details"))
                {
                    Dictionary<string, string> details = ActionRoute.GetSubActions(metaData.getActionList(), "details");
                    foreach (string one in details.Keys)
                    {
                        // Details never overwrite a field already set from updateView or the
                        // popup.
                        if (!extranalFields.ContainsKey(one))
                            extranalFields.Add(one, details[one]);
                    }
                }

                this.ContentApplication.getPage();

                // These fixed fields are added with Add, so debug, title, code and tag must not
                // already be present from updateView or details.
                extranalFields.Add("DisplayQuestions", metaData.questionNode);

                if (metaData.DisplayString != null)
                    extranalFields.Add(DISPLAY, metaData.DisplayString);
                extranalFields.Add("debug", metaData.Tag);

                extranalFields.Add("title", action);
                extranalFields.Add("code", popupMenuValue);
                extranalFields.Add("tag", popupMenuTag);
                bool sendPage = true;
                // sendblank parameters are read as pairs. "popup" blocks sending when
                // popupMenuValue is empty. Any other word is a tag: sending is blocked when its
                // value equals the tag name itself, or when the value is empty and the following
                // word is "false". For example, ["name","false"] with an empty name value blocks
                // the form.
                if (actionList.ContainsKey("sendconfig"))
                {
                    Dictionary<string, string> testConfig = ActionRoute.GetSubActions(actionList, "sendconfig");
                    if (testConfig.ContainsKey("sendblank"))
                    {
                        string[] sendblank = ActionRoute.GetPrams(testConfig["sendblank"]);
                        for (int i = 0; i < sendblank.Length; i++)
                        {
                            if (GarnelorXamarinApplication.strEq("popup", sendblank[i], true))
                            {
                                if (string.IsNullOrEmpty(popupMenuValue))
                                    sendPage = false;
                                i++;
                            }
                            else
                            {
                                string idTag = getValueForTag(sendblank[i]);
                                if (GarnelorXamarinApplication.strEq(idTag, sendblank[i], true))
                                    sendPage = false;
                                if (GarnelorXamarinApplication.strEq(sendblank[++i], "false", true) && string.IsNullOrEmpty(idTag))
                                    sendPage = false;
                            }
                        }
                    }
                }
				if (sendPage)
                    form.setupView(extranalFields, argsForFormFactory, this);
            }
        }

        /// <summary>
        /// With the page name "logic" and a logic entry, this runs a MetaData's Logic() instead of
        /// navigating. The node parameter "popupmenu" means the popup's value. A SavedData key
        /// means its saved value, and anything else is used as written. options are read as
        /// value/tag pairs. For example, options [open,openTag,closed,closedTag] with a saved value
        /// of closed runs closedTag's Logic().
        /// </summary>
        private void SetPage(string pageName, MetaData metaData, bool cleanPage)
        {
            Dictionary<string, string> setValues = new Dictionary<string, string>();
            if (metaData != null)
            {
                setValues = metaData.getActionList();
            }
            if (GarnelorXamarinApplication.strEq(pageName,"logic", true) && setValues.ContainsKey("logic"))
            {
                Dictionary<string, string> subLogics = ActionRoute.GetSubActions(setValues, "logic");
                if (subLogics.ContainsKey("node"))
                {
                    string valueToEval = ActionRoute.GetPrams(subLogics["node"])[0];
                    if (valueToEval.Equals("popupmenu"))
                        valueToEval = popupMenuValue;
                    else if(SavedData.ContainsKey(valueToEval))
                        valueToEval = SavedData[valueToEval];
                    if(subLogics.ContainsKey("options"))
                    {
                        string[] options = ActionRoute.GetPrams(subLogics["options"]);
                        Dictionary<string, string> optionKeyVals = new Dictionary<string, string>();
                        // A single option word leaves the map empty, so no logic runs.
                        if (options.Length > 1)
                        {
                            for (int i = 0; i < options.Length; i++)
                            {
                                optionKeyVals.Add(options[i], options[++i]);
                            }
                        }
                        if (optionKeyVals.ContainsKey(valueToEval))
                        {
                            if(PageLogic.ContainsKey(optionKeyVals[valueToEval]))
                                this.PageLogic[optionKeyVals[valueToEval]].Logic();
                        }
                    }
                }
            }
            else
            {
                // Also reached when the name is "logic" but the MetaData has no logic entry, and
                // then it navigates to a page of that name.
                if (cleanPage)
                {
                    ContentApplication.SetCleanPageAsync(pageName);
                }
                else
                    this.ContentApplication.setPage(pageName);

            }
        }

    /// <summary>
    /// Returns false in every case.
    /// </summary>
    public bool canSend(){

      return false;
    }

    /// <summary>
    /// Creates a new LayoutFactory on each call and builds the view from the XML string, with this
    /// page passed in.
    /// </summary>
    public View getViewFromStr(string xml){
      LayoutFactory factory = new LayoutFactory();
      return factory.getViewFromString(this, xml);
    }

    /// <summary>
    /// Expects "node.&lt;page&gt;.&lt;tag&gt;.&lt;field&gt;`&lt;op&gt;`&lt;value&gt;". It reads the
    /// field from the current node (NodeID) of the tagged MetaData on the named page. "=" compares
    /// the text exactly, while &gt;, &lt;, &gt;= and &lt;= compare as decimals. For example,
    /// "node.Order.qty.amount`&gt;=`5" with amount "7" gives true. Any other form, a non-numeric
    /// field, a missing page, tag or field, or an error such as a threshold that does not parse
    /// gives false.
    /// </summary>
    private bool checkCondition(string sCondition) {
      bool ret = false;
       try {
        string[] conditions = sCondition.Split('`');
        if (conditions[0].StartsWith("node."))
        {
          string[] jump = conditions[0].Split('.');
          string pagename = jump[1];
          string meta = jump[2];
          string nodecheck = jump[3];
          Page cpage = this.ContentApplication.getPageL(pagename);
          if (cpage != null) {
            MetaData metachk = cpage.getMetaDataForTag(meta);
            if (metachk != null) {
              Dictionary<String, String> cont = metachk.nodes[metachk.NodeID];
              string val = "";
              if (cont.TryGetValue (nodecheck, out val)) {
                if (conditions[1] == "=")
                {
                  if (val == conditions[2])
                    ret = true;
                }
                else if (conditions[1] == ">") {
                  decimal d;
                  if (decimal.TryParse (val, out d))
                    if (d > decimal.Parse (conditions [2])) {
                      ret = true;
                    }
                } else if (conditions[1] == "<") {
                  decimal dd;
                  if (decimal.TryParse (val, out dd))
                    if (dd < decimal.Parse (conditions [2])) {
                      ret = true;
                    }
                } else if (conditions[1] == ">=") {
                  decimal ddd;
                  if (decimal.TryParse (val, out ddd))
                    if (ddd >= decimal.Parse (conditions [2])) {
                      ret = true;
                    }
                } else if (conditions[1] == "<=") {
                  decimal dddd;
                  if (decimal.TryParse (val, out dddd)) {
                    if (dddd <= decimal.Parse (conditions [2])) {
                      ret = true;
                    }
                  }
                }
              }

            }

          }
        }
      }
      catch (Exception) {
        ret = false;
      }
      return ret;
    }

	/// <summary>
	/// Event handlers end here with the tag of the control or MetaData that fired, and the loading
	/// dialog is shown for it.
	/// </summary>
	public void action(String tag)
	{
		ShowLoadingDialog(tag);
	}


  }

}
