/*
 * Builds Xamarin.Forms view trees from XML layout metadata combined with a FormData question
 * record, which supplies first-level values, existing answers and option XML. A getView call
 * parses the XML string, walks the root's children and dispatches each element by name to a
 * builder for labels, pickers, text fields, date and time pickers, checkboxes, option tables,
 * grids, panels and nested stacks. Each builder applies shared attributes through
 * LayoutFactory.setCommonAttributes, then its own attributes. It fills in a value from a
 * "setValue" indirection or a stored answer, hooks change events to handlers on the form, and
 * registers the view in the form's dictionaries or through page.form.StoreView. The Raw and
 * isTemplate fields, set by the getView overloads, and the Details dictionary are read by most
 * builders, so they must be in place before any build starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using LandeTec.Database;
using LandeTec.nodes;
using LandeTec.Ui.Controls;
using LandeTec.Ui.Dynamic;
using LandeTec.GarneLorMods;
using Xamarin.Forms;
using CarouselPage = Xamarin.Forms.CarouselPage;
using Image = Xamarin.Forms.Image;
using LayoutOptions = Xamarin.Forms.LayoutOptions;
using TargetIdiom = Xamarin.Forms.TargetIdiom;
using TextAlignment = Xamarin.Forms.TextAlignment;

namespace LandeTec.Application.FormFactory
{
    using Utilities = LandeTec.GarneLorMods.Utilities;
    /// <summary>
    ///  Layout factory
    /// </summary>
    public class LayoutQuestionFactory
    {
        /// <summary>
        /// Receives the built views and the event handlers, such as UpdateDependency, OnChange and
        /// OnPickerClicked. It also owns the Panels, AwnssersViews, QuestionViews and
        /// QuestionFormLogic collections that the builders fill.
        /// </summary>
        private readonly VC_FormFactory form;
        /// <summary>
        /// Panel stacks keyed by their resolved group title. The first panel of a group creates the
        /// stack with a header label. Later panels with the same title are appended to that same
        /// stack, and the entries persist across getView calls on this instance.
        /// </summary>
        public Dictionary<string, VC_StackLayout> GroupedPanels = new Dictionary<string, VC_StackLayout>();
        /// <summary>
        /// Configuration read by the builders under keys such as "setValue", "optionNode",
        /// "addTitle" and "defaultAnswerInfo". The value under "setValue" or "addTitle" is itself a
        /// key into FirstLvlNodes. For example, Details["setValue"] = "answer" makes builders read
        /// FirstLvlNodes["answer"].
        /// </summary>
        public Dictionary<string, string> Details = new Dictionary<string, string>();
        private readonly DatabaseHelper helper = DatabaseHelper.Instance;
        /// <summary>
        /// Question record read by builders through the field rather than the raw parameter. Only
        /// the public getView overload assigns it, so until then it is an empty FormData.
        /// </summary>
        private FormData Raw = new FormData();
        /// <summary>
        /// The stack that is inserted wherever a "view" element appears in the layout XML, at the
        /// root, in nested stacks or in grids.
        /// </summary>
        private VC_StackLayout TemplateDisplay;
        /// <summary>
        /// Set to true by the public getView and false by the internal one. Several builders add
        /// their input views to form.AwnssersViews only when it is true.
        /// </summary>
        private bool isTemplate;
        private readonly LandeTec.Ui.Dynamic.Page page;
        /// <summary>
        /// public constructor
        /// </summary>
        /// <param name="form"></param>
        /// <param name="page"></param>
        public LayoutQuestionFactory(VC_FormFactory form, LandeTec.Ui.Dynamic.Page page)
        {
            this.page = page;
            this.form = form;
        }
        
        /// <summary>
        /// This method returns a view built from metadata
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="raw"></param>
        /// <returns></returns>
        public VC_StackLayout getView(string xml, FormData raw)
        {
            // Template mode also replaces Raw, so builders that read the field see this call's
            // record and not the one from an earlier call.
            isTemplate = true;
            Raw = raw;
            // The new stack becomes TemplateDisplay inside makeView. A "view" element in this XML
            // therefore re-inserts this same container.
            return makeView(xml, new VC_StackLayout() { WidthRequest = VC_FormFactory.DefaultWidth, Margin = new Thickness(10, 0, 0, 0) }, raw);
        }
        /// <summary>
        /// This method returns a view built from metadata 
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="templateDisplay"></param>
        /// <param name="raw"></param>
        /// <returns></returns>
        internal VC_StackLayout getView(string xml, VC_StackLayout templateDisplay, FormData raw)
        {
            // Raw is left untouched here, so builders that read the field keep seeing the record
            // from the last public getView call, or an empty FormData.
            isTemplate = false;
            return makeView(xml, templateDisplay, raw);
        }

        /// <summary>
        /// This method return the xml as a VC_StackLayout
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="templateDisplay"></param>
        /// <returns></returns>
        private VC_StackLayout makeView(string xml, VC_StackLayout templateDisplay, FormData raw)
        {
            // The passed container loses any margin, including the left margin the public overload
            // gave it, before it is kept in TemplateDisplay.
            templateDisplay.Margin = new Thickness(0, 0, 0, 0);

            TemplateDisplay = templateDisplay;
            var returnView = new VC_StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
            XmlNode root = null;
            // A parse failure is logged and root stays null, so the caller gets an empty
            // horizontal-filling stack rather than an exception.
            try
            {
                var xDoc = new XmlDocument();
                xDoc.Load(new StringReader(xml));
                root = xDoc.DocumentElement;
            }
            catch (Exception ex)
            {
                Utilities.Log("Error class LayoutQuestionFacyory", "method makeView Failed to make view message:" + ex.Message, ex);
            }

            if (root == null)
                return returnView;
            
            // Only the root's direct children are handled here. Names are lowercased, so matching
            // is case-insensitive, and unknown element names are skipped without output.
            foreach (XmlNode childnode in root.ChildNodes)
            {
                var childName = childnode.Name.ToLower();
                switch (childName)
                {
                    // A "control" element takes its type from the question record and not from the
                    // XML. The title label is added only when a control was actually built, and
                    // the stack is then made vertical so the title sits above it.
                    case "control":
                        var titleLabel = getTitle(raw);
                        var control = getControl(childnode, raw);
                        if (titleLabel != null && control != null)
                        {
                            returnView.Orientation = StackOrientation.Vertical;
                            returnView.Children.Add(titleLabel);
                        }

                        if (control != null)
                            returnView.Children.Add(control);
                        break;
                    case "stacklayout":
                        var stackLayout = getDisplayView(childnode, raw);
                        if (stackLayout != null)
                            returnView.Children.Add(stackLayout);
                        break;
                    // Adds the shared TemplateDisplay container and not a new view, so each "view"
                    // element refers to the same instance.
                    case "view"://TemplateDisplay
                        returnView.Children.Add(TemplateDisplay);
                        break;
                    case "searchbar":
                        returnView.Children.Add(getSearchBar(childnode));
                        break;
                    case "image":
                        returnView.Children.Add(getImage(childnode));
                        break;
                    case "webview":
                        returnView.Children.Add(getWebView(childnode));
                        break;
                    case "p9label":
                        returnView.Children.Add(get9pLabel(childnode,raw));
                        break;
                    case "label":
                        returnView.Children.Add(getLabel(childnode, raw));
                        break;
                    case "picker":
                        returnView.Children.Add(getPicker(childnode, raw));
                        break;
                    case "grid":
                        returnView.Children.Add(getGrid(childnode, raw,null));
                        break;
                    case "listview":
                        returnView.Children.Add(getListView(childnode));
                        break;
                    case "button":
                        returnView.Children.Add(getButton(childnode));
                        break;
                    case "textbox":
                        returnView.Children.Add(getTextField(childnode, raw));
                        break;
                    case "editor":
                        returnView.Children.Add(getEditor(childnode));
                        break;

                }
            }
            return returnView;
        }
        /// <summary>
        /// This method get a VC_Label with styling attributes
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private VC_9pLabel get9pLabel(XmlNode childnode, FormData raw)
        {
            // Starts from the attribute-styled label, then lets a "node" attribute replace the
            // text with the FirstLvlNodes value under that key. When the key is absent, the text
            // set by the "text" or "bind" attributes stays.
            var lbl = getp9Label(childnode);
            foreach (XmlNode attrib in childnode.Attributes)
            {
                string attribName = attrib.LocalName.ToLower();
                switch (attribName)
                {
                    case "node":
                        lbl.Text = raw.FirstLvlNodes.ContainsKey(attrib.Value) ? raw.FirstLvlNodes[attrib.Value] : lbl.Text;
                        break;
                }
            }
            // The "* " mandatory marker is added only to non-blank text, so an empty or missing
            // label text stays as it is.
            if (!string.IsNullOrEmpty(lbl.Text?.Trim()))
            {
                if (raw.FirstLvlNodes.ContainsKey("mandatory") && string.Compare(raw.FirstLvlNodes["mandatory"], "true", true) == 0)
                {
                    lbl.Text = "* " + lbl.Text;
                }
            }
            return lbl;
        }

        /// <summary>
        /// This method get a VC_Label with styling attributes
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private VC_9pLabel getp9Label(XmlNode node)
        {
            // Reads every attribute with a lowercased name. The effect of some attributes, such as
            // "mobilefont", is held in locals and applied only after the loop, so attribute order
            // does not matter for them.
            var label = new VC_9pLabel();
            label = (VC_9pLabel)setCommonAttributes(label, node);
            string name = "";
            bool isMobile = false;
            double tempFontSize = 10;
            foreach (XmlNode attrib in node.Attributes)
            {
                string attribName = attrib.LocalName.ToLower();
                switch (attribName)
                {
                    case "name":
                        name = attrib.Value;
                        break;
                    // Alignment is first reset to Start, so a value other than center, end or
                    // start leaves the text top-aligned. The value is lowercased before matching.
                    case "verticaltextalignment":
                        label.VerticalTextAlignment = TextAlignment.Start;
                        attribName = attrib.Value.ToLower();
                        switch (attribName)
                        {
                            case "center":
                                label.VerticalTextAlignment = TextAlignment.Center;
                                break;
                            case "end":
                                label.VerticalTextAlignment = TextAlignment.End;
                                break;
                            case "start":
                                label.VerticalTextAlignment = TextAlignment.Start;
                                break;
                        }
                        break;
                    // Unlike the vertical case, the value is matched as written, so only lowercase
                    // "center", "end" or "start" change it and any other spelling leaves Start.
                    case "horizontaltextalignment":
                        label.HorizontalTextAlignment = TextAlignment.Start;
                        attribName = attrib.Value;
                        switch (attribName)
                        {
                            case "center":
                                label.HorizontalTextAlignment = TextAlignment.Center;
                                break;
                            case "end":
                                label.HorizontalTextAlignment = TextAlignment.End;
                                break;
                            case "start":
                                label.HorizontalTextAlignment = TextAlignment.Start;
                                break;
                        }
                        break;
                    case "backgroundcolor":
                        label.BackgroundColor = getColor(attrib.Value);
                        break;
                    case "text":
                        label.Text = attrib.Value;
                        break;
                    case "textcolor":
                        label.TextColor = getColor(attrib.Value);
                        break;
                    // The attribute value is used as a binding path on the label's binding
                    // context, not as a literal font attribute; the same holds for "fontfamily"
                    // and "textproperty".
                    case "fontweight":
                        label.SetBinding(Label.FontAttributesProperty, attrib.Value);
                        break;
                    case "fontfamily":
                        label.SetBinding(Label.FontFamilyProperty, attrib.Value);
                        break;
                    // The parsed size is only stored here. It replaces the font size after the
                    // loop, and only when the device idiom is Phone.
                    case "mobilefont":
                        isMobile = true;
                        try
                        {
                            if (double.TryParse(attrib.Value, out tempFontSize))
                            {
                                Serilog.Log.Debug("Font size SET! {0}", tempFontSize);
                            }
                        }
                        catch (Exception ex)
                        {
                            Utilities.Log("Error class LayoutQuestionFacyory", "Method getLabel->font/fontSize", ex);
                        }
                        break;
                    // The parsed value is assigned directly to FontSize for every device. On
                    // phones a "mobilefont" attribute later overrides it.
                    case "font":
                    case "fontsize":
                        try
                        {
                            double fontSize = label.FontSize;
                            if (double.TryParse(attrib.Value, out fontSize))
                            {
                                Serilog.Log.Debug("Font size SET! {0}", fontSize);
                            }
                            label.FontSize = fontSize;
                        }
                        catch (Exception ex)
                        {
                            Utilities.Log("Error class LayoutQuestionFacyory", "Method getLabel->font/fontSize", ex);
                        }
                        break;
                    case "textproperty":
                        label.SetBinding(Label.TextProperty, attrib.Value);
                        break;
                    // Reads the Raw field, not the raw parameter. A non-empty value under the
                    // named key becomes both a binding path and the literal text. A missing or
                    // empty value blanks the label.
                    case "bind"://used for retrieving the database state for viewing data in forms
                        try
                        {
                            if (Raw.FirstLvlNodes.ContainsKey(attrib.Value) && Raw.FirstLvlNodes[attrib.Value].Length > 0)
                            {
                                label.SetBinding(Label.TextProperty, Raw.FirstLvlNodes[attrib.Value]);
                                label.Text = Raw.FirstLvlNodes[attrib.Value];
                            }
                            else
                            {
                                label.Text = "";
                            }
                        }
                        catch (Exception ex)
                        {
                            Utilities.Log("Error class LayoutQuestionFacyory", "Method getLabel->bind message:" + ex.Message, ex);
                        }
                        break;
                }
            }

            if (isMobile && Device.Idiom.Equals(TargetIdiom.Phone))
            {
                label.FontSize = tempFontSize;

            }
            // Only names of two or more characters are stored with the form, so a one-letter name
            // leaves the label unregistered.
            if (name.Length > 1)
            {
                Storeview(name, label, null);
            }
            return label;
        }
        /// <summary>
        /// This method get a View from control attribute and metadata
        /// </summary>
        /// <param name="childnode">control node</param>
        /// <param name="raw">question metadata</param>
        /// <returns></returns>
        private View getControl(XmlNode childnode, FormData raw)
        {

            // The control type comes from Raw: "control" if present, otherwise "Text Box", and
            // "controlType" overrides both. For example, "Text Box" becomes "textbox" after spaces
            // are removed and it is lowercased.
            string control = Raw.FirstLvlNodes.ContainsKey("control") ? Raw.FirstLvlNodes["control"] : "Text Box";
            control = Raw.FirstLvlNodes.ContainsKey("controlType") ? Raw.FirstLvlNodes["controlType"] : control;
            // clean the value of any spaces  so we are sure it is same as the ones in the cases.
            control = control.Replace(" ", "").Trim();
            View cntrl = null;
            if (string.IsNullOrEmpty(control))
                return null;
            // An unrecognised type falls to the default branch and returns null. Callers treat
            // that as nothing to add and skip the title too.
            string caseKey = control.ToLower();
            switch (caseKey)
            {
                // Panels with a "groupby" attribute are merged under a title resolved through
                // FirstLvlNodes, or the attribute text itself if no such key exists. Each built
                // panel is also added to form.Panels, and any exception is logged and leaves the
                // control null.
                case "panel":
                    string groupName = GetPanelGroupBy(childnode);
                    try
                    {
                        if (groupName.Length > 0)
                        {
                            string titlegroupName = raw.FirstLvlNodes.ContainsKey(groupName) ? raw.FirstLvlNodes[groupName] : groupName;

                            var groupedPanel = new VC_StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
                            // For the first panel of a group, the header label and panel go into a
                            // new stack that is recorded in GroupedPanels. That stack is returned,
                            // so the caller places it in its parent.
                            if (!GroupedPanels.ContainsKey(titlegroupName))
                            {
                                groupedPanel.Children.Add(new Label { Text = titlegroupName, BackgroundColor = getColor("vcarebluedark"), HorizontalOptions = LayoutOptions.FillAndExpand, FontSize = 24, TextColor = Color.White });

                                var pnl = getPanel(childnode, raw);
                                form.Panels.Add(pnl);
                                groupedPanel.Children.Add(pnl);
                                GroupedPanels.Add(titlegroupName, groupedPanel);
                                cntrl = groupedPanel;
                            }
                            else
                            {
                                // For later panels of the same group, the existing stack grows by
                                // one panel and that same instance is returned again.
                                groupedPanel = GroupedPanels[titlegroupName];
                                var pnl = getPanel(childnode, raw);
                                form.Panels.Add(pnl);
                                groupedPanel.Children.Add(pnl);
                                cntrl = groupedPanel;
                            }
                        }
                        else
                        {
                            cntrl = getPanel(childnode, raw);
                        }
                    }
                    catch (Exception ex)
                    {
                        Utilities.Log("class LayoutQuestionFactory -> getControl", "Failed on getControl -> caseKey:" + control, ex);
                    }
                    break;
                // The "c"-prefixed type names map to the same builders as their plain forms.
                // "optionbuttons" is accepted as well.
                case "optionbuttons":
                case "coptionbutton":
                case "optionbutton":
                    cntrl = getOptionbutton(childnode, raw);
                    break;
                case "ccheckbox":
                case "checkbox":
                    cntrl = getCheckBox(childnode, raw);
                    break;
                case "ccombobox":
                case "combobox":
                    cntrl = getPicker(childnode, raw);
                    break;
                case "cdatebox":
                case "datebox":
                    cntrl = getDatePicker(childnode, raw);
                    break;
                case "ctimebox":
                case "timebox":
                    cntrl = getTimePicker(childnode, raw);
                    break;
                case "ctable":
                case "table":
                    cntrl = getVCTable(childnode, raw);
                    break;
              
                case "textbox":
                case "ctextbox":
                    cntrl = getTextField(childnode, raw);
                    break;
                default:
                    break;
            }

            return cntrl;

        }
        // Store the view created in the form
        private void Storeview(string name, View view, FormData formData)
        {
            Storeview(name, new ViewWrapper { View = view, FormData = formData });
        }

        private void Storeview(string name, ViewWrapper viewWrapper)
        {
            // Registration goes through page.form and not through the form field used elsewhere in
            // this class.
            page.form.StoreView(name, viewWrapper);
        }

        /// <summary>
        /// This method return a VC_RadioStackLayout
        /// </summary>
        /// <param name="childnode"></param>
        /// <returns></returns>
        private VC_StackLayout getOptionbutton(XmlNode childnode, FormData raw)
        {
            // Always offers exactly two options, "Yes" mapped to "true" and "No" mapped to
            // "false". Any check change calls form.UpdateDependency with the sender.
            var radioStackLayout = new VC_RadioStackLayout {  };
            var options = new Dictionary<string, string> {

                { "Yes", "true" },
                { "No", "false" }
            };
            radioStackLayout.SetValue(options);

            radioStackLayout.IsEnabled = true;
            radioStackLayout.CheckedChanged += (s, e) => {
                form.UpdateDependency(s);
            };
            // The stored answer is keyed by AnswerDescription. A case-insensitive "true" selects
            // index 0 (Yes) and any other stored text selects index 1 (No). Without a stored
            // answer the control's own default selection stays.
            if (raw.MyExistingAnswer.ContainsKey(raw.AnswerDescription))
            {
                radioStackLayout.SelectedIndex = String.Compare(raw.MyExistingAnswer[raw.AnswerDescription], "true", true) == 0 ? 0 : 1;

            }
            // Without a "code" in Raw, the control is stored under an empty name.
            var ctrlcode = Raw.FirstLvlNodes.ContainsKey("code") ? Raw.FirstLvlNodes["code"] : "";
            Storeview(ctrlcode, radioStackLayout, raw);
            // In template mode the radio list is also collected under the question code. The
            // code's list is created on first use, so several controls can share one code.
            if (isTemplate && Raw.FirstLvlNodes.ContainsKey("code"))
            {
                if (!form.AwnssersViews.ContainsKey(Raw.FirstLvlNodes["code"]))
                {
                    form.AwnssersViews.Add(Raw.FirstLvlNodes["code"], new List<View>());
                }
                form.AwnssersViews[Raw.FirstLvlNodes["code"]].Add(radioStackLayout);
                Storeview(ctrlcode, radioStackLayout, raw);
            }

            var rs = new VC_StackLayout();
            rs.Children.Add(radioStackLayout);
            return rs;
        }

        /// <summary>
        /// Returns the value of a "groupby" attribute matched case-insensitively. If several match,
        /// the last one wins, and it returns "" when none exists, which makes getControl build an
        /// ungrouped panel.
        /// </summary>
        private string GetPanelGroupBy(XmlNode node)
        {
            string groupBy = "";

            foreach (XmlNode attrib in node.Attributes)
            {
                string attribname = attrib.LocalName.ToLower();
                if (attribname == "groupby")
                {
                    groupBy = attrib.Value;
                }
            }
            return groupBy;
        }
        /// <summary>
        /// make a list view with a checklist 
        /// </summary>
        /// <param name="node"></param>
        private TableView getCheckListView(XmlNode node)
        {
            // Builds a form-style table with one empty section. "code" or "name" gives its id, and
            // "hide" makes it invisible.
            var root = new TableRoot();
            var tableSection = new TableSection();
            root.Add(tableSection);

            var item = new TableView();
            var returnTable = new TableView { HasUnevenRows = true, Intent = TableIntent.Form, Root = root };
            returnTable = (TableView)setCommonAttributes(returnTable, node);
            var returnTableViewId = "";
            foreach (XmlNode attrib in node.Attributes)
            {
                switch (attrib.LocalName.ToLower())
                {
                    case "hide":
                        returnTable.IsVisible = false;
                        break;
                    case "code":
                    case "name":
                        returnTableViewId = attrib.Value;
                        break;
                    case "separatorcolor":
                        break;
                }
            }
            // The id must be at least two characters. Dictionary.Add throws if the id is already
            // registered in AwnssersViews, so the id must be new.
            if (returnTableViewId.Length > 1)
            {
                form.AwnssersViews.Add(returnTableViewId, new List<View> { item });
            }
            return returnTable;
        }

        /// <summary>
        /// This method returns a view built from metadata
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private TimePicker getTimePicker(XmlNode node, FormData raw)
        {
            // A 24-hour time picker whose PropertyChanged event calls form.UpdateDependency, so
            // every property change, not only a new time, is reported.
            var id = "";
            var picker = new VC_TimePicker
            {
                Format = "HH:mm",
                VerticalOptions = LayoutOptions.StartAndExpand,

            };
            picker.PropertyChanged += form.UpdateDependency;
            var newTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
            // A stored answer such as "14:30" splits into "14" and "30", giving 14 h 30 min with
            // seconds dropped. A part that does not parse becomes 0, because TryParse writes 0 to
            // its out argument on failure.
            if (raw.MyExistingAnswer.ContainsKey(raw.AnswerDescription))
            {
                var Time = raw.MyExistingAnswer[raw.AnswerDescription].Split(':');
                if (Time.Length > 1)
                {
                    var hour = DateTime.Now.Hour;
                    int.TryParse(Time[0], out hour);
                    var min = DateTime.Now.Minute;
                    int.TryParse(Time[1], out min);
                    newTime = new TimeSpan(hour, min, 0);
                }

            }
            // Common attributes are applied before Time is set, so the computed time is not
            // overwritten by them.
            picker = (VC_TimePicker)setCommonAttributes(picker, node);
            picker.Time = newTime;
            foreach (XmlNode attrib in node.Attributes)
            {
                switch (attrib.LocalName.ToLower())
                {
                    case "hide":
                        picker.IsVisible = false;
                        break;
                    case "name":
                        id = attrib.Value;
                        picker.name = id;
                        break;
                }
            }

            // Registration under the question code needs template mode, a "control" or
            // "controlType" entry and a "code" entry in the raw parameter.
            if (isTemplate)
            {
                if (raw.FirstLvlNodes.ContainsKey("control") || raw.FirstLvlNodes.ContainsKey("controlType"))
                {
                    if (raw.FirstLvlNodes.ContainsKey("code"))
                    {
                        if (!form.AwnssersViews.ContainsKey(raw.FirstLvlNodes["code"]))
                        {
                            form.AwnssersViews.Add(raw.FirstLvlNodes["code"], new List<View>());
                        }
                        form.AwnssersViews[raw.FirstLvlNodes["code"]].Add(picker);
                    }
                }
            }

            var back = new StackLayout() { BackgroundColor = Color.FromHex("#d3d3d3"), Padding = new Thickness(2, 2, 2, 2) };

            var front = new StackLayout() { BackgroundColor = Color.White, Padding = new Thickness(2, 2, 2, 2) };

            front.Children.Add(picker);
            return picker;
        }

        /// <summary>
        /// This method returns a built from metadata 
        /// </summary>
        /// <param name="node">
        /// <Panel width="80" height="100%" groupBy="INFO_PAGE" title="COMPLETE_SECTION_2" isCollapsible="true">   
        /// </param>
        /// <returns></returns>
        private VC_Panel getPanel(XmlNode node, FormData raw)
        {
            // Reads attributes case-insensitively. "name" names the template metadata for the
            // panel body. "groupby" has no effect here because grouping is done by getControl.
            // "code" sets panel.Code, resolved through FirstLvlNodes when possible, and keeps the
            // literal value in panel.Name.
            var title = "";
            var panel = new VC_Panel();
            foreach (XmlNode attrib in node.Attributes)
            {
                var attribname = attrib.LocalName.ToLower();
                switch (attribname)
                {
                    case "name":
                        title = attrib.Value.Trim();
                        break;
                    case "groupby":
                        attrib.Value.Trim();
                        break;
                    case "code":
                        panel.Code = raw.FirstLvlNodes.ContainsKey(attrib.Value) ? raw.FirstLvlNodes[attrib.Value] : attrib.Value;
                        panel.Name = attrib.Value;
                        break;
                    case "rootnode":
                        panel.RootNode = attrib.Value;
                        break;
                }
            }
            // A title shorter than two characters, or metadata that cannot be found, yields an
            // empty panel that carries only its Code, Name and RootNode.
            if (title.Length > 1)
            {
                var metadata = helper.getFromTemplateMetadata(title, form.page, null);

                if (metadata != null)
                {
                    try
                    {
                        // The metadata's DisplayString is loaded as XML and its children are built
                        // into this same panel instance. A failure is logged with the page name
                        // and the panel keeps whatever children were added before the exception.
                        var displayxml = Utilities.LoadNode(metadata.DisplayString);

                        panel = MakePanelFormDisplay(displayxml, raw, panel);
                      
                    }
                    catch (Exception ex)
                    {
                        var e = "Exception getting panel on Page: " + page.Name + " Tag: " + page.Name + " " + ex.Message;
                        Utilities.Log("Error class LayoutQuestionFacyory", e, ex, true, e);
                    }
                }
            }

            return panel;
        }
        /// <summary>
        /// Fills the panel from the display XML's direct children using lowercased names. Grids,
        /// editors and checkboxes get the panel passed in, so their "save", "panel", "savecon" and
        /// "enable" attributes can register on it. Control, stacklayout and view elements are not
        /// handled here.
        /// </summary>
        private VC_Panel MakePanelFormDisplay(XmlNode node,FormData raw, VC_Panel panel)
        {
            

            foreach (XmlNode childnode in node.ChildNodes)
            {
                switch (childnode.Name.ToLower())
                {
                    case "searchbar":
                        panel.Children.Add(getSearchBar(childnode));
                        break;
                    case "image":
                        panel.Children.Add(getImage(childnode));
                        break;
                    case "webview":
                        panel.Children.Add(getWebView(childnode));
                        break;
                    case "p9label":
                        panel.Children.Add(get9pLabel(childnode,raw));
                        break;
                    case "label":
                        panel.Children.Add(getLabel(childnode, raw));
                        break;
                    case "picker":
                        panel.Children.Add(getPicker(childnode, raw));
                        break;
                    case "grid":
                        panel.Children.Add(getGrid(childnode, raw,panel));
                        break;
                    case "listview":
                        panel.Children.Add(getListView(childnode));
                        break;
                    case "button":
                        panel.Children.Add(getButton(childnode));
                        break;
                    case "textbox":
                        panel.Children.Add(getTextField(childnode, raw));
                        break;
                    case "editor":
                        panel.Children.Add(getEditor(childnode, panel));
                        break;
                    case "checkbox":
                        panel.Children.Add(getCheckBox(childnode, raw, panel));
                        break;
                }
            }

            return panel;
        }

        /// <summary>
        /// Make a table from xml metadata
        /// </summary>
        /// <param name="node"></param>
        /// <param name="raw"></param>
        /// <returns></returns>
        private StackLayout getVCTable(XmlNode node, FormData raw)
        {
            // Builds one checkbox per option row under the option node, named by
            // Details["optionNode"] or "allOptions" by default, matched case-insensitively. Only
            // option nodes with children are used.
            var optionnode = Details.ContainsKey("optionNode") ? Details["optionNode"] : "allOptions"; 

            var subFrame = new StackLayout() { HorizontalOptions = LayoutOptions.StartAndExpand ,Orientation = StackOrientation.Vertical};
            var frame = subFrame;
            var cbFrame = new ViewWrapper { View = frame, FormData = raw };
             
            var back = new StackLayout() { BackgroundColor = Color.FromHex("#d3d3d3"), Padding = new Thickness(2, 2, 2, 2) };

            var front = new StackLayout() { BackgroundColor = Color.White, Padding = new Thickness(2, 2, 2, 2) ,HorizontalOptions = LayoutOptions.StartAndExpand,WidthRequest = VC_FormFactory.DefaultWidth};
            back.Children.Add(front);

            string[] selectedValue = { "" };
            var settedValue = false;
            var rawExisting = new List<string>();
            // The existing answer is keyed by raw.Code and holds several codes joined by
            // raw.Separator. For example, with a comma separator "A,C" checks the rows whose code
            // is A or C.
            if (raw.MyExistingAnswer.ContainsKey(raw.Code))
            {
                rawExisting = raw.MyExistingAnswer[raw.Code].Split(raw.Separator).ToList();
            }
            foreach (XmlNode childnode in raw.XML.ChildNodes)
            {
                if (string.Compare(childnode.Name, optionnode, true) == 0 && childnode.HasChildNodes)
                {
                    #region Table option selects
                    // The "setValue" value is split on spaces, so "A C" also checks rows A and C.
                    // The check runs once per matching option node, before that node's rows are
                    // built.
                    if (Details.ContainsKey("setValue") && Raw.FirstLvlNodes.ContainsKey(Details["setValue"]) && Raw.FirstLvlNodes[Details["setValue"]] != "")
                    {
                        selectedValue = Raw.FirstLvlNodes[Details["setValue"]].Split(' ');

                        settedValue = true;
                    }
                    foreach (XmlNode rowNode in childnode.ChildNodes)
                    {
                        var code = "";
                        var description = "";
                        var assItem = new AssessmentItem();
                        // Each child element of a row is copied into the item's data under its
                        // element name, where the first occurrence of a name wins. "code" and
                        // "description" are also read case-insensitively for the checkbox.
                        foreach (XmlNode rowNodeChild in rowNode)
                        {

                            if (!assItem.data.ContainsKey( rowNodeChild.Name)){
                                assItem.data.Add(rowNodeChild.Name, rowNodeChild.InnerText);
                            }
                            switch (rowNodeChild.Name.ToLower())
                            {
                                case "code":
                                    code = rowNodeChild.InnerText;
                                    break;
                                case "description":
                                    description = rowNodeChild.InnerText;
                                    break;
                            }
                        }
                         StackLayout innerframe= new StackLayout() { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.StartAndExpand };
                        var cbox = new VC_CheckBox { Checked = false, TextColor = Color.Black, WidthRequest = VC_FormFactory.DefaultWidth, MinimumHeightRequest = 50, HeightRequest = 55 };
                        cbox.CheckedChanged += new System.EventHandler<XLabs.EventArgs<bool>>(form.UpdateDependency);
                        
                         cbox.DefaultText = description;
                         cbox.code = code;
                        assItem.view= cbox;
                        if (rawExisting.Contains(code)) // its a multi select answer and the value has been selected on from the meta data
                        {
                            cbox.Checked = true;
                        }
                        if (settedValue && selectedValue.Contains(code))//meta data  condition setVal
                        {
                            cbox.Checked = true;
                        }
                        innerframe.Children.Add(cbox);
                        frame.Children.Add(innerframe);
                        // In template mode each checkbox joins the code's list in AwnssersViews,
                        // its item is added to the shared wrapper, and the wrapper, which holds
                        // the whole frame and the raw record, is stored under the code again for
                        // every row.
                        if (isTemplate)
                        {
                            if (Raw.FirstLvlNodes.ContainsKey("control") || Raw.FirstLvlNodes.ContainsKey("controlType"))
                            {
                                if (Raw.FirstLvlNodes.ContainsKey("code"))
                                {
                                  
                                    if (!form.AwnssersViews.ContainsKey(Raw.FirstLvlNodes["code"]))
                                    {
                                        form.AwnssersViews.Add(Raw.FirstLvlNodes["code"], new List<View>());
                                    }
                                     form.AwnssersViews[Raw.FirstLvlNodes["code"]].Add(cbox);
                                    cbFrame.AddOption(assItem);// add actual result to a set of results to be stored with the view 
                                    Storeview(Raw.FirstLvlNodes["code"], cbFrame);

                                }
                            }
                        }
                    }
                    #endregion
                }
            }
            // The frame is added to the white container only after all rows exist. That container,
            // not the frame, is returned.
            front.Children.Add(frame);

         
            return front;
        }
        /// <summary>
        /// This method returns a view built from metatdata 
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private StackLayout getDatePicker(XmlNode node, FormData raw)
        {
            // Builds a half-width date picker with "dd-MMM-yyyy" format. A "timestamp" question
            // also gets a time picker beside it.
            var id = "";
            var picker =
                new VC_DatePicker
                {
                    Format = "dd-MMM-yyyy",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = VC_FormFactory.DefaultWidth / 2

                };
            picker = (VC_DatePicker)setCommonAttributes(picker, node);

            foreach (XmlNode attrib in node.Attributes)
            {
                switch (attrib.LocalName.ToLower())
                {
                    case "hide":
                        picker.IsVisible = false;
                        break;
                    case "name":
                        id = attrib.Value;
                        picker.Name = id;
                        break;
                    // "isnull" is accepted but has no effect; the picker is always cleared just
                    // below.
                    case "isnull":
                        break;
                }
            }
            // Starts empty; a stored or "setValue" answer that parses sets a date.
            picker.NullableDate = null;
            // The question type comes from "type", with "dataType" overriding it. The fallback
            // text matches neither "timestamp" nor "date", so such questions get only the date
            // picker.
            var type = raw.FirstLvlNodes.ContainsKey("type") ? raw.FirstLvlNodes["type"] : "node not found";
            type = raw.FirstLvlNodes.ContainsKey("dataType") ? raw.FirstLvlNodes["dataType"] : type;
            var timePart = "";
            // A stored answer under AnswerDescription wins over the "setValue" source when both
            // exist. An empty value leaves the date unset.
            if ((Details.ContainsKey("setValue") && Raw.FirstLvlNodes.ContainsKey(Details["setValue"])) || raw.MyExistingAnswer.ContainsKey(raw.AnswerDescription))
            {
                var dateSet = raw.MyExistingAnswer.ContainsKey(raw.AnswerDescription) ? raw.MyExistingAnswer[raw.AnswerDescription] : Raw.FirstLvlNodes[Details["setValue"]];
              
                if (!string.IsNullOrEmpty(dateSet))
                
                    try
                    {
                        // Timestamp answers are parsed and split into date and time parts. For
                        // any other type the answer sets only NullableDate.
                        if ((type.ToLower() == "timestamp"))
                        {
                            // DateTime.Parse uses the current culture. The value is then
                            // re-formatted as invariant "dd/MM/yyyy HH:mm:ss", so splitting on the
                            // space always yields a time part such as "14:30:00" for the time
                            // picker below.
                            var d =  DateTime.Parse(dateSet);
                            dateSet = d.ToString("dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                             var dta = dateSet.Split(' ');
                            if (dta.Count() >= 2)
                            {
                                dateSet = dta[0];
                                timePart = dta[1];
                            }
                            picker.NullableDate = d;

                        }
                        else
                        {
                            picker.NullableDate = DateTime.Parse(dateSet);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A value that cannot be parsed is logged and the picker stays empty, and
                        // no time part is kept.
                        Utilities.Log("Error class LayoutQuestionFacyory", "Method getDatePicker", ex);
                    }
            }
            picker.DateSelected += form.UpdateDependency; 
            // The date picker joins the code's AwnssersViews list under the same template, control
            // and code conditions as the other builders.
            if (isTemplate)
            {
                if (Raw.FirstLvlNodes.ContainsKey("control") || Raw.FirstLvlNodes.ContainsKey("controlType"))
                {
                    if (Raw.FirstLvlNodes.ContainsKey("code"))
                    {
                        if (!form.AwnssersViews.ContainsKey(Raw.FirstLvlNodes["code"]))
                        {
                            form.AwnssersViews.Add(Raw.FirstLvlNodes["code"], new List<View>());
                        }
                        form.AwnssersViews[Raw.FirstLvlNodes["code"]].Add(picker);
                    }
                }
            }
            var back = new StackLayout() { BackgroundColor = Color.FromHex("#d3d3d3"), Padding = new Thickness(2, 2, 2, 2) };

            var front = new StackLayout() { BackgroundColor = Color.White, Padding = new Thickness(2, 2, 2, 2) };
            // The row holds the date picker and, for timestamps, a time picker. The row is
            // returned, while the container that receives it at the end is what gets stored under
            // the code.
            var timestamp = new StackLayout() { Orientation = StackOrientation.Horizontal };
            timestamp.Children.Add(picker);
          

            switch (type.ToLower())
            {
                case "timestamp":
                    var timePicker = new VC_TimePicker
                    {
                        Format = "HH:mm",
                        WidthRequest = VC_FormFactory.DefaultWidth / 2,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };
                    timePicker.PropertyChanged += form.UpdateDependency;
                    var newTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                    // The time part always comes from the fixed "HH:mm:ss" format above, so both
                    // parsed parts are digits. With no time part, newTime is never assigned and
                    // the picker keeps its own default time.
                    if (timePart != "")
                    {
                        var time = timePart.Split(':');
                        newTime = new TimeSpan(int.Parse(time[0].Trim()), int.Parse(time[1].Trim()), 0);
                        timePicker.Time = newTime;
                    }
                    timePicker.BindingContextChanged += form.OnPickerClicked;

                    timestamp.Children.Add(timePicker);
                    // No ContainsKey check is needed here, because these are the same conditions
                    // under which the list for this code was created above.
                    if (isTemplate)
                    {
                        if (Raw.FirstLvlNodes.ContainsKey("control") || Raw.FirstLvlNodes.ContainsKey("controlType"))
                        {
                            if (Raw.FirstLvlNodes.ContainsKey("code"))
                            {
                                form.AwnssersViews[Raw.FirstLvlNodes["code"]].Add(timePicker);
                            }
                        }
                    }

                    break;
                case "date":

                    break;

            }

            if (Raw.FirstLvlNodes.ContainsKey("code"))
            {

                Storeview(Raw.FirstLvlNodes["code"], front, raw);
            }
            front.Children.Add(timestamp);
            return timestamp;
        }

        /// <summary>
        /// This method returns a view built from metadata
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private Grid getGrid(XmlNode root, FormData raw, VC_Panel Panel)
        {
            // Unlike makeView and getDisplayView, element names are matched case-sensitively here.
            // "Label", "StackLayout" and "TextBox" are recognised, but "label" or "textbox" in
            // lowercase are not, while "control", "p9label" and "checkbox" must be lowercase.
            var grid = new Grid { };
           
             grid = (Grid)setCommonAttributes(grid, root);
            foreach (XmlNode childnode in root.ChildNodes)
            {
                var childName = childnode.Name;

                switch (childName)
                {

                    #region View Elements

                    // A control's title label is added to the grid before the control, and only
                    // when both exist.
                    case "control":
                        var control = getControl(childnode, raw);

                        var label = getTitle(raw);
                        if (label != null && control != null)
                        {
                            grid.Children.Add(label);
                        }

                        if (control != null)
                            grid.Children.Add(control);
                        break;
                    case "StackLayout":
                        grid.Children.Add(getDisplayView(childnode, raw));
                        break;
                    case "View": //TemplateDisplay
                        grid.Children.Add(TemplateDisplay);
                        break;
                    case "SearchBar":
                        grid.Children.Add(getSearchBar(childnode));
                        break;
                    case "Image":
                        grid.Children.Add(getImage(childnode));
                        break;
                    case "WebView":
                        grid.Children.Add(getWebView(childnode));
                        break;
                    case "p9label":
                        grid.Children.Add(get9pLabel(childnode,raw));
                        break;
                    case "Label":
                        grid.Children.Add(getLabel(childnode, raw));
                        break;
                    case "Picker":
                        grid.Children.Add(getPicker(childnode, raw));
                        break;
                    case "Grid":
                        // Nested grids get the same question record and panel, so checkboxes and
                        // editors inside them can still register on the panel.
                        grid.Children.Add(getGrid(childnode, raw, Panel));
                        break;
                    case "ListView":
                        grid.Children.Add(getListView(childnode));
                        break;
                    case "Button":
                        grid.Children.Add(getButton(childnode));
                        break;
                    case "checkbox":
                        grid.Children.Add(getCheckBox(childnode, raw, Panel));
                        break;
                    case "TextBox":
                        grid.Children.Add(getTextField(childnode, raw));
                        break;          
                    case "Editor":
                        grid.Children.Add(getEditor(childnode, Panel));
                        break;


                    #endregion
                    #region Columns and Rows
                    // Only "RowDefinition" children of a "Grid.RowDefinitions" element add rows,
                    // in document order; other children are ignored. Columns work the same way
                    // below.
                    case "Grid.RowDefinitions":
                        if (childnode.HasChildNodes)
                        {
                            foreach (XmlNode grandchildnode in childnode.ChildNodes)
                            {
                                if (grandchildnode.Name.Equals("RowDefinition"))
                                    grid.RowDefinitions.Add(addRowDefinitions(grandchildnode));
                            }
                        }
                        break;
                    case "Grid.ColumnDefinitions":
                        if (childnode.HasChildNodes)
                        {
                           
                            foreach (XmlNode grandchildnode in childnode.ChildNodes)
                            {
                                if (grandchildnode.Name .Equals("ColumnDefinition"))
                                    grid.ColumnDefinitions.Add(addColumnDefinition(grandchildnode));
                            }
                        }

                        break;
                        #endregion
                }
            }


            return grid;
        }

        /// <summary>
        /// Returns null unless Details["addTitle"] names a key present in FirstLvlNodes. That key's
        /// value becomes the title text, shown at size 16 and prefixed with "* " when the question
        /// is mandatory.
        /// </summary>
        private VC_Label getTitle(FormData raw)
        {
            VC_Label label = null;
            if (Details.ContainsKey("addTitle") && raw.FirstLvlNodes.ContainsKey(Details["addTitle"]))
            {
                label = new VC_Label { Text = raw.FirstLvlNodes[Details["addTitle"]], FontSize = 16, TextColor = LayoutFactory.getColor("#6696C8") };
            }
            if (label != null)
            { if (!string.IsNullOrEmpty(label.Text.Trim()))
                {
                    if (raw.FirstLvlNodes.ContainsKey("mandatory") && string.Compare(raw.FirstLvlNodes["mandatory"], "true", true) == 0)
                    {
                        label.Text = "* " + label.Text;
                    }
                }
            }
            return label;
        }
        /// <summary>
        /// This method returns a  checkbox view built from metadata  
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private VC_CheckBox getCheckBox(XmlNode node, FormData raw, VC_Panel Panel = null)
        {


            // The checked state is decided in layers that run in order: first FirstLvlNodes
            // "checked", then the "setValue" yes or no, then the XML "checked" attribute, and
            // finally a stored "true" answer. The stored answer can only turn the box on.
            var cb = new VC_CheckBox { MinimumHeightRequest = 50, HeightRequest = 55 };
            cb.TextColor = Color.Black;
            cb = (VC_CheckBox)setCommonAttributes(cb, node);
            string Name = "";
            string nodeBoundValue = "";
            // Keys are lowercased before matching, so "checked", "description" and "code" in any
            // case are recognised. A "checked" value other than "true" unchecks the box.
            foreach (var attrib in raw.FirstLvlNodes.Keys)
            {
                switch (attrib.ToLower())
                {
                    case "checked":
                        switch (raw.FirstLvlNodes[attrib].ToLower())
                        {
                            case "true":
                                cb.Checked = true;
                                break;
                            case "false":
                                cb.Checked = false;
                                break;
                            default:
                                cb.Checked = false;
                                break;
                        }
                        break;

                    // A description gives the box a label, the texts "Yes" and "No " for its two
                    // states, and the full default width.
                    case "description":
                        cb.DefaultText = raw.FirstLvlNodes[attrib];

                        cb.CheckedText = "Yes";
                        cb.UncheckedText = "No ";
                        cb.MinimumWidthRequest = VC_FormFactory.DefaultWidth;
                        cb.WidthRequest = VC_FormFactory.DefaultWidth;
                        break;
                    case "code":
                        cb.name = Name = raw.FirstLvlNodes[attrib];
                        break;
                    case "Name":
                        cb.name = Name = raw.FirstLvlNodes[attrib];
                        break;

                }
            }

            if (Details.ContainsKey("setValue") && raw.FirstLvlNodes.ContainsKey(Details["setValue"]))
            {
                nodeBoundValue = raw.FirstLvlNodes[Details["setValue"]];
                if (nodeBoundValue != "")
                {
                    // Only "yes" or "no", after trimming and in any case, change the state. Any
                    // other non-empty value leaves it as set above.
                    switch (nodeBoundValue.ToLower().Trim())
                    {
                        case "yes":
                            cb.Checked = true;
                            break;
                        case "no":
                            cb.Checked = false;
                            break;
                    }
                }
            }
            // XML attribute names are matched as written, so the exact-case spellings shown are
            // required. Panel-related attributes do nothing when no panel was passed in.
            foreach (XmlNode att in node.Attributes)
            {
                switch (att.LocalName)
                {

                    // "savecon" adds the box to the panel's SaveCon list and registers it under
                    // the attribute value in Views. As with "save" and "panel", the first view
                    // registered under a key keeps it.
                    case "savecon":
                        Panel?.SaveCon.Add(cb);
                        if (Panel != null && !Panel.Views.ContainsKey(att.Value))
                        {
                            Panel.Views.Add(att.Value, cb);
                        }
                        break;
                    case "save":
                        if (Panel != null && !Panel.Views.ContainsKey(att.Value))
                        {
                            Panel.Views.Add(att.Value, cb);
                        }
                        if (Panel != null && !Panel.ToXML.ContainsKey(att.Value))
                        {
                            Panel.ToXML.Add(att.Value, cb);
                        }
                        break;
                    case "panel":
                        if (Panel != null && !Panel.Views.ContainsKey(att.Value))
                        {
                            Panel.Views.Add(att.Value, cb);
                        }
                        break;
                    case "enable":
                        if (Panel == null) break;
                        // "enable" makes each check change call Panel.EnableView with the named
                        // target and the new checked state, so the target follows the box.
                        cb.CheckedChanged += (s, e) => { Panel.EnableView(att.Value, cb.Checked); };
                        break;
                    case "value":
                    case "code":
                        cb.value = att.Value;
                        break;
                    case "Checked":
                    case "checked":
                        switch (att.Value.ToLower())
                        {
                            case "true":
                                cb.Checked = true;
                                break;
                            case "false":
                            default:
                                cb.Checked = false;
                                break;
                        }
                        break;
                    case "Name":
                        Name = att.Value;
                        cb.name = Name;
                        break;
                    case "BackgroundColor":
                        cb.BackgroundColor = getColor(att.Value);
                        break;

                    // "Text" gives the same label for the default, checked and unchecked states,
                    // replacing the "Yes"/"No " texts set from the description.
                    case "Text":

                        cb.DefaultText = att.Value;
                        cb.CheckedText = att.Value;
                        cb.UncheckedText = att.Value;
                        break;
                    case "TextColor":
                        cb.TextColor = getColor(att.Value);
                        break;

                    case "FontWeight":
                        cb.SetBinding(Label.FontAttributesProperty, att.Value);
                        break;
                    case "FontFamily":
                        cb.SetBinding(Label.FontFamilyProperty, att.Value);
                        break;
                    case "Font":
                    case "FontSize":
                        try
                        {
                            double fontSize = cb.FontSize;
                            if (double.TryParse(att.Value, out fontSize))
                            {
                                cb.FontSize = fontSize;
                            }
                        }
                        catch (Exception ex)
                        {
                            Utilities.Log("Error class LayoutQuestionFacyory", "Method getCheckBox->font", ex);
                        }
                        break;
                    case "Bind":
                        if (string.IsNullOrEmpty(att.Value)) break;
                        cb.SetBinding(BindableObject.BindingContextProperty, att.Value);
                        cb.SetBinding(BindableObject.BindingContextProperty, att.Value);
                        cb.SetBinding(BindableObject.BindingContextProperty, att.Value);
                        break;
                    case "TextProperty":
                        cb.SetBinding(XLabs.Forms.Controls.CheckBox.CheckedTextProperty, att.Value);
                        break;

                }
            }
            if (raw.MyExistingAnswer.ContainsKey(raw.AnswerDescription) && string.Compare(raw.MyExistingAnswer[raw.AnswerDescription], "true", true) == 0)
            {
                cb.Checked = true;
            }
            cb.CheckedChanged += (s, e) => { form.UpdateDependency(s); };
            // Unlike most builders, registration under the box's name does not depend on template
            // mode. The name comes from the "code" key or the "Name" attribute, whichever was set
            // last.
            if (!string.IsNullOrEmpty(Name))
            {
                if (form.AwnssersViews.ContainsKey(Name))
                {
                    form.AwnssersViews[Name].Add(cb);
                }
                else
                {
                    form.AwnssersViews.Add(Name, new List<View> { cb });
                }
            }
            if (Raw.FirstLvlNodes.ContainsKey("code"))
            {
                Storeview(Raw.FirstLvlNodes["code"], cb, raw);
            }
            return cb;
        }
        /// <summary>
        /// This method returns a view built from metadata
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private StackLayout getDisplayView(XmlNode node, FormData raw, bool isRecursive = false)
        {

            // Builds a nested stack from a "stacklayout" element and links it into the form's
            // section tables. The stack's name is the question code, or "" without one.
            var returnView = new VC_StackLayout();
            returnView = (VC_StackLayout)setCommonAttributes(returnView, node);

            var QuestionName = raw.FirstLvlNodes.ContainsKey("code") ? raw.FirstLvlNodes["code"] : "";

            returnView.name = QuestionName;
            foreach (XmlNode attrib in node.Attributes)
            {
                // Every attribute is copied into the stack's Attributes dictionary under its exact
                // local name, and the first occurrence wins. The switch below also matches names
                // case-sensitively.
                if (!returnView.Attributes.ContainsKey(attrib.LocalName))
                    returnView.Attributes.Add(attrib.LocalName, attrib.Value);

                switch (attrib.LocalName)
                {
                    case "code":
                    case "Name":
                        QuestionName = attrib.Value;
                        break;
                    case "VerticalOptions":
                        switch (attrib.Value)
                        {
                            case "FillAndExpand":
                                returnView.VerticalOptions = LayoutOptions.FillAndExpand;
                                break;
                        }
                        break;
                    case "HorizontalOptions":
                        switch (attrib.Value)
                        {
                            case "FillAndExpand":
                                returnView.HorizontalOptions = LayoutOptions.FillAndExpand;
                                break;
                        }
                        break;
                    case "Orientation":
                        switch (attrib.Value.ToLower())
                        {
                            case "horizontal":
                                returnView.Orientation = StackOrientation.Horizontal;
                                break;
                            case "vertical":
                                returnView.Orientation = StackOrientation.Vertical;
                                break;

                        }
                        break;
                }
            }

            StackLayout recursiveView = null;
            foreach (XmlNode childnode in node.ChildNodes)
            {
                // Only children with a non-empty Value, such as text nodes, are recorded.
                // XmlElement.Value is null, so element children never appear in ChildrenNodes.
                if (!returnView.ChildrenNodes.ContainsKey(childnode.Name) && !string.IsNullOrEmpty(childnode.Value))
                    returnView.ChildrenNodes.Add(childnode.Name, childnode.Value);

                var childName = childnode.Name.ToLower();
                switch (childName)
                {

                    #region View Elements

                    case "control":
                        var label = getTitle(raw);

                        View control = getControl(childnode, raw);


                        if (label != null && control != null)
                        {
                            returnView.Orientation = StackOrientation.Vertical;
                            returnView.Children.Add(label);
                        }

                        if (control != null)
                        {
                            returnView.Children.Add(control);
                        }
                        else
                        {
                            // When no control can be built, the question's DefinitionOID still
                            // gets an empty item list in SectionsItemOids. Later items can then be
                            // recorded against it.
                            if (!string.IsNullOrEmpty(raw.DefinitionOID))
                            {
                                if (!page.form.SectionsItemOids.ContainsKey(raw.DefinitionOID))
                                    page.form.SectionsItemOids.Add(raw.DefinitionOID, new List<string>());
                            }
                        }
                        break;
                    // The nested stack is added after all other children. If several "stacklayout"
                    // children exist, each overwrites the variable, so only the last one is added.
                    case "stacklayout":
                        recursiveView = getDisplayView(childnode, raw);
                        break;
                    case "view": //TemplateDisplay
                        returnView.Children.Add(TemplateDisplay);
                        break;
                    case "searchbar":
                        returnView.Children.Add(getSearchBar(childnode));
                        break;
                    case "image":
                        returnView.Children.Add(getImage(childnode));
                        break;
                    case "webview":
                        returnView.Children.Add(getWebView(childnode));
                        break;
                    case "p9label":
                        returnView.Children.Add(get9pLabel(childnode,raw));
                        break;
                    case "label":
                        returnView.Children.Add(getLabel(childnode, raw));
                        break;
                    case "picker":
                        returnView.Children.Add(getPicker(childnode, raw));
                        break;
                    case "grid":
                        returnView.Children.Add(getGrid(childnode, raw, null));
                        break;
                    case "listview":
                        returnView.Children.Add(getListView(childnode));
                        break;
                    case "button":
                        returnView.Children.Add(getButton(childnode));
                        break;
                    case "textbox":
                        returnView.Children.Add(getTextField(childnode, raw));
                        break;
                    case "editor":
                        returnView.Children.Add(getEditor(childnode));
                        break;

                        #endregion
                }
            }

            if (recursiveView != null)
                returnView.Children.Add(recursiveView);


            // The stack is stored under raw.ViewCode rather than the code value itself, but only
            // when the record has a "code".
            if (raw.FirstLvlNodes.ContainsKey("code"))
            {

                Storeview(raw.ViewCode, returnView, raw);
            }


            // A question with dependents is registered as a section under its DefinitionOID, so
            // items that name it as their SectionOID can attach. The first registration for an OID
            // is kept.
            if (raw.HasDependents && !string.IsNullOrEmpty(raw.DefinitionOID) &&
                !page.form.storedSections.ContainsKey(raw.DefinitionOID))
                page.form.storedSections.Add(raw.DefinitionOID, returnView);

            // An item whose SectionOID is already registered is appended to that section, which is
            // made vertical, and its ViewCode is recorded once in the section's item list if that
            // list exists. The section must be built before its items, or the item is not
            // attached.
            if (!string.IsNullOrEmpty(raw.SectionOID) && !isRecursive)
            { 
                if (page.form.storedSections.ContainsKey(raw.SectionOID))
                {
               
                    page.form.storedSections[raw.SectionOID].Orientation = StackOrientation.Vertical;
                    page.form.storedSections[raw.SectionOID].Children.Add(returnView);
                    if (page.form.SectionsItemOids.ContainsKey(raw.SectionOID) &&
                        !page.form.SectionsItemOids[raw.SectionOID].Contains(raw.ViewCode))
                        page.form.SectionsItemOids[raw.SectionOID].Add(raw.ViewCode);
                }
            }
            else if (!string.IsNullOrEmpty(raw.DefinitionOID) &&
                !page.form.storedSections.ContainsKey(raw.DefinitionOID))
                page.form.storedSections.Add(raw.DefinitionOID, returnView);

            return returnView;
        }
        private View getWebView(XmlNode node)
        {
            // Creates a web view with empty HTML. The "Name" attribute is matched
            // case-sensitively, and the view is stored even when no name was given, in which case
            // the key is "".
            var returnView = new WebView();
            returnView = (WebView)setCommonAttributes(returnView, node);
            var name = "";
            foreach (XmlNode attrib in node.Attributes)
            {
                switch (attrib.LocalName)
                {
                    case "Name":
                        name = attrib.Value;
                        break;
                }
            }
            var webViewContent = new HtmlWebViewSource { Html = "" };
            returnView.Source = webViewContent;

            Storeview(name, returnView, null);
            return returnView;
        }
        /// <summary>
        /// Return a the lable with updated text from node property
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private VC_Label getLabel(XmlNode node, FormData raw)
        {
            // Same flow as get9pLabel for a plain label. A "node" attribute replaces the text from
            // FirstLvlNodes, and non-blank text gets "* " when the question is mandatory, after
            // any start and end strings were already applied.
            var lbl = getLabel(node);
            foreach (XmlNode attrib in node.Attributes)
            {
                string attribName = attrib.LocalName.ToLower();
                switch (attribName)
                {
                    case "node":
                        lbl.Text = raw.FirstLvlNodes.ContainsKey(attrib.Value) ? raw.FirstLvlNodes[attrib.Value] : lbl.Text;
                        break;
                }
            }
            if (!string.IsNullOrEmpty(lbl.Text?.Trim()))
            {
                if (raw.FirstLvlNodes.ContainsKey("mandatory") && string.Compare(raw.FirstLvlNodes["mandatory"], "true", true) == 0)
                {
                    lbl.Text = "* " + lbl.Text;
                }
            }
            return lbl;
        }
        /// <summary>
        /// This method return a VC_Label with styling attributes
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private VC_Label getLabel(XmlNode node)
        {
            // Extends the styled label with "hideempty", "startstr" and "endstr". These are
            // collected during the loop and applied after it in a fixed order.
            var label = new VC_Label();
            label = (VC_Label)setCommonAttributes(label, node);
            string name = "";
            bool isMobile = false;
            double tempFontSize = 10;
            var addStrStart = false;
            var addStringEnd = false;
            var hideEmpty = false;
            var strStart = "";
            var strEnd = "";
            foreach (XmlNode attrib in node.Attributes)
            {
                string attribName = attrib.LocalName.ToLower();
                switch (attribName)
                {
                    // Only a case-insensitive "true" sets hideempty. The flag is also kept on the
                    // label itself.
                    case "hideempty":
                        hideEmpty = string.Compare(attrib.Value, "true", true) == 0;
                        label.HideEmpty = hideEmpty;
                        break;
                    case "endstr":
                        addStringEnd = true;
                        strEnd = attrib.Value;
                        break;
                    case "startstr":
                        addStrStart = true;
                        strStart = attrib.Value;
                        break;
                    case "name":
                        name = attrib.Value;
                        break;
                    case "verticaltextalignment":
                        label.VerticalTextAlignment = TextAlignment.Start;
                        attribName = attrib.Value.ToLower();
                        switch (attribName)
                        {
                            case "center":
                                label.VerticalTextAlignment = TextAlignment.Center;
                                break;
                            case "end":
                                label.VerticalTextAlignment = TextAlignment.End;
                                break;
                            case "start":
                                label.VerticalTextAlignment = TextAlignment.Start;
                                break;
                        }
                        break;
                    case "horizontaltextalignment":
                        label.HorizontalTextAlignment = TextAlignment.Start;
                        attribName = attrib.Value;
                        switch (attribName)
                        {
                            case "center":
                                label.HorizontalTextAlignment = TextAlignment.Center;
                                break;
                            case "end":
                                label.HorizontalTextAlignment = TextAlignment.End;
                                break;
                            case "start":
                                label.HorizontalTextAlignment = TextAlignment.Start;
                                break;
                        }
                        break;
                    case "backgroundcolor":
                        label.BackgroundColor = getColor(attrib.Value);
                        break;
                    case "text":
                        label.Text = attrib.Value;
                        break;
                    case "textcolor":
                        label.TextColor = getColor(attrib.Value);
                        break;
                    case "fontweight":
                        label.SetBinding(Label.FontAttributesProperty, attrib.Value);
                        break;
                    case "fontfamily":
                        label.SetBinding(Label.FontFamilyProperty, attrib.Value);
                        break;
                    case "mobilefont":
                        isMobile = true;
                        try
                        {
                            if (double.TryParse(attrib.Value, out tempFontSize))
                            {
                                Serilog.Log.Debug("Font size SET! {0}", tempFontSize);
                            }
                        }
                        catch (Exception ex)
                        {
                            Utilities.Log("Error class LayoutQuestionFacyory", "Method getLabel->font/fontSize", ex);
                        }
                        break;
                    case "font":
                    case "fontsize":
                        try
                        {
                            double fontSize = label.FontSize;
                            if (double.TryParse(attrib.Value, out fontSize))
                            {
                                Serilog.Log.Debug("Font size SET! {0}", fontSize);
                            }
                            label.FontSize = fontSize;
                        }
                        catch (Exception ex)
                        {
                            Utilities.Log("Error class LayoutQuestionFacyory", "Method getLabel->font/fontSize", ex);
                        }
                        break;
                    case "textproperty":
                        label.SetBinding(Label.TextProperty, attrib.Value);
                        break;
                    // As in getp9Label, the Raw field is read. A missing or empty value blanks the
                    // text, which combined with "hideempty" hides the label.
                    case "bind"://used for retrieving the database state for viewing data in forms
                        try
                        {
                            if (Raw.FirstLvlNodes.ContainsKey(attrib.Value) && Raw.FirstLvlNodes[attrib.Value].Length > 0)
                            {
                                label.SetBinding(Label.TextProperty, Raw.FirstLvlNodes[attrib.Value]);
                                label.Text = Raw.FirstLvlNodes[attrib.Value];
                            }
                            else
                            {
                                label.Text = "";
                            }
                        }
                        catch (Exception ex)
                        {
                            Utilities.Log("Error class LayoutQuestionFacyory", "Method getLabel->bind message:" + ex.Message, ex);
                        }
                        break;
                }
            }

            if (isMobile && Device.Idiom.Equals(TargetIdiom.Phone))
            {
                label.FontSize = tempFontSize;
            }
            // Hiding is tested before the prefix and suffix are added. An empty label with
            // startstr "Ref: " and hideempty "true" is hidden but still ends up with the text
            // "Ref: ".
            if (hideEmpty && string.IsNullOrEmpty(label.Text))
            {
                label.IsVisible = false;
            }
            // The prefix and suffix wrap the final text. For example, text "12", startstr "Age: "
            // and endstr " yrs" give "Age: 12 yrs".
            if (addStrStart && !string.IsNullOrEmpty(strStart))
            {
                var origLabel = label.Text;
                label.Text = strStart + origLabel;
            }
            if (addStringEnd && !string.IsNullOrEmpty(strEnd))
            {
                label.Text = label.Text + strEnd;
            }
            if (name.Length > 1)
            {
                Storeview(name, label, null);
            }
            return label;
        }
        /// <summary>
        /// Construct a definition for a column from xml node
        /// </summary>
        /// <param name="childnode"></param>
        /// <returns></returns>
        private ColumnDefinition addColumnDefinition(XmlNode childnode)
        { 
            // Reads a case-sensitive "Width" attribute. "Auto" gives Auto, "*" gives one star,
            // "2*" gives 2 star because the last character is dropped and the rest parsed, and
            // "120" gives an absolute 120 through the implicit double-to-GridLength conversion.
            // Any other text gives Auto.
            ColumnDefinition columnDefinition = new ColumnDefinition();
             
                if (childnode.Name.Equals("ColumnDefinition"))
                {
                foreach (XmlNode attrib in childnode.Attributes)
                {
                    string name = attrib.Name;
                    switch (name)
                    {
                        case "Width":
                            if (attrib.Value.Equals("Auto"))
                            {
                                columnDefinition.Width = GridLength.Auto;
                                
                            }
                            else if (attrib.Value.Equals("*"))
                            {
                                columnDefinition.Width = new GridLength(1, GridUnitType.Star);
                            }
                            else if (attrib.Value.ToLower().Contains("*"))
                            {

                                // A value containing "*" that does not parse after the last
                                // character is removed, such as "*2", leaves the column at its
                                // default width.
                                if (double.TryParse(attrib.Value.Trim().Remove(attrib.Value.Trim().Length - 1), out var col))
                                {
                                    columnDefinition.Width = new GridLength(col, GridUnitType.Star);
                                }
                            }

                            else
                            {
                                // try to parse and number else width auto
                                if (double.TryParse(attrib.Value, out double defWidth))
                                {
                                  columnDefinition.Width = defWidth;

                                }
                                else
                                {
                                    columnDefinition.Width = GridLength.Auto;
                                }
                            }

                            break;
                        

                    }
                }

            }

            return columnDefinition;
        }
        /// <summary>
        /// Construct a definition for a row from a xml node
        /// </summary>
        /// <param name="childnode"></param>
        /// <returns></returns>
        private RowDefinition addRowDefinitions(XmlNode childnode)
        {
            // Same rules as the column builder, applied to a case-sensitive "Height" attribute.
            // Numbers become explicit Absolute lengths, for example "40" gives 40 units, and
            // unparsable plain values give Auto.
            RowDefinition rowDefinition = new RowDefinition();
                if (childnode.Name.Equals("RowDefinition"))
            {
                foreach (XmlNode attrib in childnode.Attributes)
                {
                    string name = attrib.Name;
                    switch (name)
                    {
                        case "Height":
                            if (attrib.Value.Equals("Auto"))
                            {
                                rowDefinition.Height = GridLength.Auto;

                            }
                            else if (attrib.Value.Equals("*"))
                            {
                                rowDefinition.Height = new GridLength(1, GridUnitType.Star);
                            }
                            else if (attrib.Value.ToLower().Contains("*"))
                            {

                                if (double.TryParse(attrib.Value.Trim().Remove(attrib.Value.Trim().Length - 1), out var row))
                                {
                                    rowDefinition.Height = new GridLength(row, GridUnitType.Star);
                                }
                            }

                            else
                            {
                                // try to parse and number else width auto
                                if (double.TryParse(attrib.Value, out double defHeight))
                                {
                                    rowDefinition.Height = new GridLength(defHeight, GridUnitType.Absolute);

                                }
                                else
                                {
                                    rowDefinition.Height = GridLength.Auto;
                                }
                            }

                            break;


                    }
                }

            }

            return rowDefinition;
        }

        /// <summary>
        /// Return a picker from xml metadata 
        /// </summary>
        /// <param name="node">with metaData</param>
        /// <param name="raw"> additional Node metaData</param>
        /// <returns></returns>
        private VC_Picker getPicker(XmlNode node, FormData raw)
        {

            // A null record is replaced by an empty FormData, so the lookups below always have a
            // record to read.
            if (raw == null)
                raw = new FormData();


            var pickerView = new VC_Picker { WidthRequest = VC_FormFactory.DefaultWidth };
            var vWrapper = new ViewWrapper { View = pickerView, FormData = raw };
            // The option node name defaults to "allOptions". When no "defaultAnswerInfo" is
            // configured, the fallback text is the value an option's ItemOID must equal to be
            // preselected.
            var optionnode = Details.ContainsKey("optionNode") ? Details["optionNode"] : "allOptions";
            var defaultAnswerCheck = Details.ContainsKey("defaultAnswerInfo") ? Details["defaultAnswerInfo"] : "No Found";

            pickerView.BackgroundColor = Color.White;
            pickerView = (VC_Picker)setCommonAttributes(pickerView, node);
            pickerView.SelectedIndexChanged += form.UpdateDependency;
            var name = "";

            // "description" or "title" set the picker title, and "code" or "name" set its name,
            // all matched case-insensitively. If both keys of a pair exist, the one enumerated
            // last wins.
            foreach (var att in raw.FirstLvlNodes.Keys)
            {
                switch (att.ToLower())
                {
                    case "description":
                    case "title":
                        pickerView.Title = raw.FirstLvlNodes[att];
                        break;
                    case "code":
                    case "name":
                        name = raw.FirstLvlNodes[att];
                        pickerView.name = raw.FirstLvlNodes[att];
                        break;

                }
            }

            var selectedIndex = -1;
            var selectAnswerKey = "";
            var selectFound = false;
            #region GetExistingAnswer

            // The "setValue" source takes precedence. Otherwise the stored answer is looked up by
            // raw.Code, not by AnswerDescription as in the other builders.
            if (Details.ContainsKey("setValue") && raw.FirstLvlNodes.ContainsKey(Details["setValue"]))
            {
                selectAnswerKey = raw.FirstLvlNodes[Details["setValue"]];
            }
            else if (raw.MyExistingAnswer.ContainsKey(raw.Code))
            {
                selectAnswerKey = raw.MyExistingAnswer[raw.Code];
            }
            #endregion
            if (raw.XML.HasChildNodes)
            {
                var optionDataSet = new Dictionary<string, string>();
                // Index 0 is always a blank choice, an empty string on iOS and a single space
                // elsewhere, so real options start at index 1.
                var constant = Settings.os == Settings.IOS ? string.Empty : " ";
                optionDataSet.Add("", constant);
                foreach (XmlNode childnode in raw.XML.ChildNodes)
                {
                    if (string.Compare(childnode.Name, optionnode, true) == 0 && childnode.HasChildNodes)
                    {
                        #region options 

                        foreach (XmlNode optionNode in childnode.ChildNodes)
                        {
                            string code = "";
                            string desc = "";
                            string extracode = "";
                            var assItem = new AssessmentItem();
                            // Code and description are collected across an option's child
                            // elements. Once both are non-empty the pair is added and both reset,
                            // so each option adds at most one entry and a repeated code is
                            // ignored.
                            foreach (XmlNode optionNodeChild in optionNode)
                            {
                                if (!assItem.data.ContainsKey(optionNodeChild.Name))
                                {
                                    assItem.data.Add(optionNodeChild.Name, optionNodeChild.InnerText);
                                }

                                switch (optionNodeChild.Name.ToLower())
                                {
                                    case "itemoid":
                                    case "void":
                                        extracode = optionNodeChild.InnerText;
                                        break;
                                    case "code":
                                        code = optionNodeChild.InnerText;
                                        break;
                                    case "description":
                                        desc = optionNodeChild.InnerText;
                                        break;
                                }

                                if (code.Length > 0 && desc.Length > 0)
                                {
                                    if (!optionDataSet.ContainsKey(code))
                                    {
                                        optionDataSet.Add(code, desc);
                                        if (!selectFound && !string.IsNullOrEmpty(selectAnswerKey))
                                        {
                                            // The answer may match either the code or the
                                            // description, and only the first match counts. For
                                            // example, with the blank entry present, the first
                                            // real option added gives Count 2 and selected index
                                            // 1.
                                            if (selectAnswerKey == desc || selectAnswerKey == code)
                                            {
                                                selectedIndex = optionDataSet.Count - 1;
                                                selectFound = true;

                                            }
                                        }

                                    }
                                    code = "";
                                    desc = "";
                                }
                                // An ItemOID equal to the default marker selects the latest entry
                                // straight away. A matching stored or "setValue" answer overrides
                                // this choice after the loop.
                                if (string.Compare(extracode, defaultAnswerCheck) == 0)
                                {
                                    pickerView.SelectedIndex = optionDataSet.Count - 1;
                                }
                                vWrapper.AddOption(assItem);
                            }
                        }

                        #endregion
                    }
                }
                // The option map is assigned before the selection, so the saved index refers to
                // the entries just built.
                pickerView.DataSet = optionDataSet;
                if (selectedIndex > -1)
                {
                    pickerView.SelectedIndex = selectedIndex;
                }
            }
            // OnPickerClicked is attached after UpdateDependency, so on a selection change both
            // handlers fire in that order.
            pickerView.SelectedIndexChanged += form.OnPickerClicked;
            if (name.Length >= 1)
            {
                // Pickers that share a name are kept together in one list.
                if (!form.AwnssersViews.ContainsKey(name))
                {
                    form.AwnssersViews.Add(name, new List<View>());
                }
                form.AwnssersViews[name].Add(pickerView);
            }
            if (Raw.FirstLvlNodes.ContainsKey("code"))
            {
                Storeview(Raw.FirstLvlNodes["code"], vWrapper);
            }
            return pickerView;
        }

        /// <summary>
        /// Return a search bar view with attributes from node
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private VC_SearchBar getSearchBar(XmlNode node)
        {
            // The search bar is white with black text by default. Typing calls
            // form.OnChangeSearch, and "title" and "textwrapping" attributes are accepted with no
            // effect.
            var sbar = new VC_SearchBar();
            sbar.BackgroundColor = Color.White;
            sbar.TextColor = Color.Black;
            sbar = (VC_SearchBar)setCommonAttributes(sbar, node);
            sbar.TextChanged += form.OnChangeSearch;
            foreach (XmlNode attrib in node.Attributes)
            {
                switch (attrib.LocalName.ToLower())
                {
                    case "text":
                        sbar.Text = attrib.Value;
                        break;
                    case "name":
                        sbar.name = attrib.Value;
                        break;
                    case "placeholdertext":
                        sbar.Placeholder = attrib.Value;
                        break;
                    case "title":

                        break;
                    case "textwrapping":

                        break;
                }
            }

            return sbar;
        }
        /// <summary>
        /// This method returns a view built from metatdata  textbox , answerCapture toggle swtich
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private View getTextField(XmlNode node, FormData raw)
        {
            // Builds both a single-line entry and a multi-line editor, then shows, registers and
            // fills only one of them, depending on isShortText. That flag starts true when Raw has
            // a "dualMeasurement" key.
            var isShortText = Raw.FirstLvlNodes.ContainsKey("dualMeasurement");
            var envelope = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.StartAndExpand, MinimumWidthRequest = VC_FormFactory.DefaultWidth };
            var frontBack = envelope;
            frontBack.BackgroundColor = Color.FromHex("#d3d3d3");
            frontBack.Padding = new Thickness(1);

            var selectedValue = new string[] { };
            var entry = new VC_Entry
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = VC_FormFactory.DefaultWidth
            };
            var editor = new VC_Editor()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = VC_FormFactory.DefaultWidth,
                HeightRequest = 175
            };

            // A positive "stringLength" caps both inputs. Any length up to 50 selects the entry:
            // "30" gives a 30-character entry and "200" keeps the editor. A non-numeric value
            // parses to 0, so it sets no cap but still counts as short.
            if (raw.FirstLvlNodes.ContainsKey("stringLength"))
            {
                if (!string.IsNullOrEmpty(raw.FirstLvlNodes["stringLength"]))
                {
                    var charMax = -1;
                    int.TryParse(raw.FirstLvlNodes["stringLength"], out charMax);
                    if (charMax > 0)
                    {
                        entry.MaxLength = charMax;
                        editor.MaxLength = charMax;
                    }
                    if (charMax <= 50)
                    {
                        isShortText = true;
                    }
                }
            }

            entry.Keyboard = Keyboard.Text;

            entry = (VC_Entry)setCommonAttributes(entry, node);
            editor = (VC_Editor)setCommonAttributes(editor, node);
            // Both inputs get the change handlers, so whichever one ends up shown reports to
            // form.OnChange and form.UpdateDependency.
            entry.TextChanged += form.OnChange;
            entry.TextChanged += form.UpdateDependency;
            editor.TextChanged += form.OnChange;
            editor.TextChanged += form.UpdateDependency;

            // The "dataType" keyboard is set first. In template mode a "type" entry sets the
            // keyboard again further down and so takes precedence.
            if (Raw.FirstLvlNodes.ContainsKey("dataType"))
            {
                entry.SetKeyboard(Raw.FirstLvlNodes["dataType"].ToLower());
                editor.SetKeyboard(Raw.FirstLvlNodes["dataType"]);
            }

            string at;
            foreach (XmlNode attrib in node.Attributes)
            {
                at = attrib.LocalName.ToLower();
                switch (at)
                {
                    case "width":
                        var width = VC_FormFactory.DefaultWidth;
                        int.TryParse(attrib.Value, out width);
                        entry.WidthRequest = width;
                        break;
                    case "title":
                        editor.Text = attrib.Value;
                        entry.Text = attrib.Value;
                        break;
                    case "text":
                        editor.Text = attrib.Value;
                        entry.Text = attrib.Value;
                        break;
                    case "name":
                        entry.name = attrib.Value;
                        break;
                    // A placeholder or a password attribute also forces the single-line entry.
                    // Only the entry gets the placeholder, name and width.
                    case "placeholdertext":
                        entry.Placeholder = attrib.Value;
                        isShortText = true;
                        break;
                    case "ispassword":
                        entry.IsPassword = true;

                        isShortText = true;
                        break;
                }
            }
            // The "setValue" source wins over the stored answer. Both inputs receive the text, and
            // it is also split on "/" for the dual layout, so "120/80" gives "120" and "80".
            if (Details.ContainsKey("setValue") && raw.FirstLvlNodes.ContainsKey(Details["setValue"]))
            {
                editor.Text = entry.Text = at = raw.FirstLvlNodes[Details["setValue"]];
                selectedValue = raw.FirstLvlNodes[Details["setValue"]].Split('/');

            }
            else if (raw.MyExistingAnswer.ContainsKey(raw.AnswerDescription))
            {
                editor.Text = entry.Text = at = raw.MyExistingAnswer[raw.AnswerDescription];
                selectedValue = raw.MyExistingAnswer[raw.AnswerDescription].Split('/');

            }
            if (isTemplate)
            {
                if (Raw.FirstLvlNodes.ContainsKey("type"))
                {
                    entry.SetKeyboard(Raw.FirstLvlNodes["type"]);
                    editor.SetKeyboard(Raw.FirstLvlNodes["type"]);
                    switch (Raw.FirstLvlNodes["type"].ToLower())
                    {
                        // Numeric question types always use the single-line entry, whatever the
                        // length rules decided.
                        case "integer":
                        case "decimal":
                        case "numeric":
                        case "measurement":
                        case "number":
                            isShortText = true;
                            break;
                    }
                }
                if (Raw.FirstLvlNodes.ContainsKey("control") || Raw.FirstLvlNodes.ContainsKey("controlType"))
                {
                    if (Raw.FirstLvlNodes.ContainsKey("code") && Raw.FirstLvlNodes.ContainsKey("code"))
                    {
                        // We store the view against the name
                        if (!form.AwnssersViews.ContainsKey(Raw.FirstLvlNodes["code"]))
                        {
                            form.AwnssersViews.Add(Raw.FirstLvlNodes["code"], new List<View>());
                        }

                        // Only the input chosen at this point is registered for the code. Later
                        // steps do not change isShortText, so registration and display stay
                        // consistent.
                        if (isShortText)
                        {
                            form.AwnssersViews[Raw.FirstLvlNodes["code"]].Add(entry);
                        }
                        else
                        {
                            form.AwnssersViews[Raw.FirstLvlNodes["code"]].Add(editor);
                        }
                    }
                }
            }


            // A non-empty "defaultAnswerInfo" in Raw replaces any value set above, but only in the
            // input that will be shown.
            if (Raw.FirstLvlNodes.ContainsKey("defaultAnswerInfo") &&
               !string.IsNullOrEmpty(Raw.FirstLvlNodes["defaultAnswerInfo"]))
            {
                if (isShortText)
                {
                    entry.Text = Raw.FirstLvlNodes["defaultAnswerInfo"];
                }
                else
                {
                    editor.Text = Raw.FirstLvlNodes["defaultAnswerInfo"];
                }
            }


            if (isShortText)
            {
                envelope.Children.Add(entry);
            }
            else
            {
                frontBack.BackgroundColor = Color.FromHex("#d3d3d3");
                var editorScroll = new VC_ScrollView { HorizontalOptions = LayoutOptions.StartAndExpand, Content = editor };
                envelope.Children.Add(editor);
            }
            // A dual measurement clears the envelope and shows two entries separated by "/", each
            // half the default width less 10. With a default width of 300, each entry would be 140
            // wide.
            if (Raw.FirstLvlNodes.ContainsKey("dualMeasurement") && GarnelorXamarinApplication.strEq(Raw.FirstLvlNodes["dualMeasurement"], "true", true))
            {
                envelope.Children.Clear();

                var dualHolder = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.StartAndExpand, BackgroundColor = Color.White, WidthRequest = VC_FormFactory.DefaultWidth };

                var width = VC_FormFactory.DefaultWidth / 2 - 10;
                var entry2 = new VC_Entry
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = width
                };
                entry.WidthRequest = width;

                // The second entry is registered under the same conditions as the first.
                if (isTemplate && (Raw.FirstLvlNodes.ContainsKey("control") || Raw.FirstLvlNodes.ContainsKey("controlType")) && Raw.FirstLvlNodes.ContainsKey("code"))
                {
                    form.AwnssersViews[Raw.FirstLvlNodes["code"]].Add(entry2);
                }

                entry2.Keyboard = entry.Keyboard;
                entry2.WidthRequest = entry.WidthRequest;
                entry2.BackgroundColor = entry.BackgroundColor;
                entry2.TextColor = entry.TextColor;
                var separator = new VC_Label { BackgroundColor = Color.White };
                separator.Text = "/";
                // With fewer than two "/" parts, the first entry keeps its full text and the
                // second starts empty.
                if (selectedValue.Length > 1)
                {
                    entry.Text = selectedValue[0];
                    entry2.Text = selectedValue[1];
                }
                dualHolder.Children.Add(entry);
                dualHolder.Children.Add(separator);
                dualHolder.Children.Add(entry2);
                envelope.Children.Add(dualHolder);
            }
            // The envelope is stored under the code, so the stored view is the container and not
            // the bare input.
            if (Raw.FirstLvlNodes.ContainsKey("code"))
            {

                Storeview(Raw.FirstLvlNodes["code"], envelope, raw);
            }
            return envelope;
        }
        /// <summary>
        /// This method returns a view built from metatdata 
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private VC_StackLayout getEditor(XmlNode node, VC_Panel Panel = null)
        {
            // Builds a bordered multi-line editor. It registers with a passed panel through
            // "panel" and "save", with the form by question code, and with QuestionViews by name.
            string name = "";
            var editor = new VC_Editor
            {
                WidthRequest = VC_FormFactory.DefaultWidth
            };
            editor.Keyboard = Keyboard.Text;
            editor.IsEnabled = true;
            editor.IsVisible = true;
            editor.MinimumHeightRequest = 100;
            editor.HeightRequest = 100;

            editor = (VC_Editor)setCommonAttributes(editor, node);

            // These values are set after setCommonAttributes and so override any margin,
            // background or layout options that the shared attributes applied.
            editor.Margin = new Thickness(1, 1, 1, 1);
            editor.BackgroundColor = Color.White;
            editor.VerticalOptions = editor.HorizontalOptions = LayoutOptions.FillAndExpand;

            editor.TextChanged += form.UpdateDependency;
            foreach (XmlNode attrib in node.Attributes)
            {
                string name2 = attrib.LocalName.ToLower();
                switch (name2)
                {
                    case "panel":
                        if (Panel != null && !Panel.Views.ContainsKey(attrib.Value))
                        {
                            Panel.Views.Add(attrib.Value, editor);
                        }
                        break;
                    case "save":
                        if (Panel != null)
                        {
                            if (!Panel.Views.ContainsKey(attrib.Value))
                            {
                                Panel.Views.Add(attrib.Value, editor);
                            }

                            if (!Panel.ToXML.ContainsKey(attrib.Value))
                            {
                                Panel.ToXML.Add(attrib.Value, editor);
                            }
                        }
                        break;
                    // Background colour depends on attribute order: "mandatory" sets a yellow
                    // tint, but a later "enabled" attribute replaces it with white or light grey.
                    case "mandatory":
                        editor.BackgroundColor = getColor("#ffff99");
                        break;
                    case "enabled":
                        // Only a case-insensitive "true" keeps the editor enabled. Any other value
                        // disables it and greys it out.
                        switch (attrib.Value.ToLower())
                        {
                            case "true":
                                editor.IsEnabled = true;
                                editor.BackgroundColor = Color.White;
                                break;
                            case "false":
                            default:
                                editor.IsEnabled = false;
                                editor.BackgroundColor = Color.LightGray;
                                break;
                        }
                        break;
                    case "title":
                        editor.Text = editor.Text = name2 = attrib.Value;
                        break;
                    // The placeholder text goes to the editor's Title, not to a placeholder
                    // property.
                    case "placeholdertext":
                        editor.Title = attrib.Value;
                        break;
                    case "textproperty":
                        editor.SetBinding(Editor.TextProperty, attrib.Value);
                        break;
                    case "text":
                        editor.SetValue(Editor.TextProperty, attrib.Value);

                        break;
                    case "name":
                        name = attrib.Value;
                        editor.name = name;
                        break;
                    case "content":
                        editor.Text = attrib.Value;
                        break;
                    case "fontfamily":
                        editor.SetBinding(Label.FontFamilyProperty, attrib.Value);
                        editor.FontFamily = attrib.Value;
                        break;

                    case "font":
                    case "fontsize":
                        try
                        {
                            double fontSize = editor.FontSize;
                            if (double.TryParse(attrib.Value, out fontSize))
                            {
                                editor.FontSize = fontSize;
                            }
                        }
                        catch (Exception ex)
                        {
                            Utilities.Log("Error class LayoutQuestionFacyory", "Method getEditor->font message:" + ex.Message, ex);
                        }
                        break;
                    case "keyboard":
                        editor.SetKeyboard(attrib.Value.ToLower());

                        break;

                }
            }

            // The grey envelope with one unit of padding on every side forms the border around the
            // white editor. The second Padding assignment replaces the first.
            var envelope = new VC_StackLayout();
            envelope.Children.Add(editor);
            envelope = (VC_StackLayout)setCommonAttributes(envelope, node);
            envelope.Padding = new Thickness(2);
            envelope.BackgroundColor = Color.FromHex("#d3d3d3");
            envelope.Padding = new Thickness(1, 1, 1, 1);
            envelope.name = name;
            // These sizes are read at creation, before any layout pass has measured the envelope.
            envelope.OldWidth = envelope.Width;
            envelope.OldHeight = envelope.Height;
            // Registration by question code happens here without a template-mode check. The editor
            // joins the code's list while the envelope is what gets stored.
            if (Raw.FirstLvlNodes.ContainsKey("code"))
            {
                if (!form.AwnssersViews.ContainsKey(Raw.FirstLvlNodes["code"]))
                {
                    form.AwnssersViews.Add(Raw.FirstLvlNodes["code"], new List<View>());
                }
                form.AwnssersViews[Raw.FirstLvlNodes["code"]].Add(editor);

                Storeview(Raw.FirstLvlNodes["code"], envelope, Raw);
            }

            // A later editor with the same name replaces the earlier one in QuestionViews.
            if (!string.IsNullOrEmpty(name))
            {
                if (form.QuestionViews.ContainsKey(name))
                {
                    form.QuestionViews[name] = editor;
                }
                else
                {
                    form.QuestionViews.Add(name, editor);
                }
            }
            return envelope;
        }
        /// <summary>
        /// This method returns a view built from metadata 
        /// </summary>
        /// <param name="childnode"></param>
        /// <returns></returns>
        private VC_ListView<ListViewData> getListView(XmlNode node)
        {
            // Builds a grouped list whose group headers and short names bind to each item's
            // FirstInitial. Selection calls form.OnSelection.
            var xlistView = new VC_ListView<ListViewData>
            {
                IsGroupingEnabled = true,
                GroupDisplayBinding = new Binding("FirstInitial"),
                GroupShortNameBinding = new Binding("FirstInitial"),
                HasUnevenRows = true,
                IsPullToRefreshEnabled = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var listView = xlistView;
            listView = (VC_ListView<ListViewData>)setCommonAttributes(listView, node);
            string name = "";
            foreach (XmlNode attrib in node.Attributes)
            {
                // Attribute names are matched as written. "Name" also becomes the list's Tag, and
                // a name of two or more characters is stored with the form.
                switch (attrib.LocalName)
                {
                    case "Name":
                        name = attrib.Value;
                        listView.Tag = name;
                        break;
                    case "SeparatorColor":
                        listView.SeparatorColor = getColor(attrib.Value);
                        break;
                    case "Text":
                        break;
                }
            }

            listView.ItemSelected += form.OnSelection;
            if (name.Length > 1)
            {
                Storeview(name, listView, null);
            }
            return listView;
        }

        /// <summary>
        /// This method returns a view built from metadata 
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private VC_Button getButton(XmlNode node)
        {
            string name = "";
            // A white-text button whose clicks go to form.OnButtonClicked unless a "bind"
            // attribute changes that. A "name" attribute also makes the button's Command set
            // CommandParameter to that name when it runs.
            var button = new VC_Button { TextColor = Color.White };
            button = (VC_Button)setCommonAttributes(button, node);
            button.Clicked += form.OnButtonClicked;

            foreach (XmlNode attrib in node.Attributes)
            {
                string attribName = attrib.LocalName.ToLower();
                switch (attribName)
                {
                    case "hide":
                        button.IsVisible = false;
                        break;
                    case "textproperty":
                        button.SetBinding(Button.TextProperty, attrib.Value);
                        break;
                    case "font":
                    case "fontsize":
                        double fontSize = button.FontSize;
                        if (double.TryParse(attrib.Value, out fontSize))
                        {
                            button.FontSize = fontSize;
                        }
                        break;
                    case "text":
                        button.Text = attrib.Value;
                        button.defaultText = button.Text;
                        break;
                    case "name":
                        button.name = attrib.Value;
                        button.Command = new Command((tag) => button.CommandParameter = attrib.Value);
                        name = attrib.Value;
                        break;
                    case "content":
                        button.Text = attrib.Value;
                        break;
                    // "bind" always removes the default click handler. A non-empty value under a
                    // key containing "helpurl" makes the button a help link, shown only while a
                    // network connection exists and routed to OnURIButtonClicked. A missing or
                    // empty value hides and disables the button.
                    case "bind":
                        try
                        {
                            button.Clicked -= form.OnButtonClicked;
                            if (Raw.FirstLvlNodes.ContainsKey(attrib.Value) && Raw.FirstLvlNodes[attrib.Value].Length > 0)
                            {
                                if (attrib.Value.ToLower().Contains("helpurl"))
                                {
                                    button.helpURI = Raw.FirstLvlNodes[attrib.Value];
                                    if (Network.Operations.HasNetworkConnection())
                                    {
                                        button.IsEnabled = button.IsVisible = true;
                                        button.Clicked += form.OnURIButtonClicked;
                                    }
                                    else
                                    {
                                        button.IsEnabled = false;
                                        button.IsVisible = false;
                                        button.HeightRequest = 0;
                                        button.MinimumHeightRequest = 0;
                                    }

                                }
                            }
                            else
                            {
                                button.IsEnabled = false;
                                button.IsVisible = false;
                            }
                        }
                        catch (Exception ex)
                        {

                            Utilities.Log("Error class LayoutQuestionFacyory", "Method getEditor->bind message:" + ex.Message, ex);
                        }
                        break;

                }
            }

            // A named button looks up its template metadata, which also fills temp with extra
            // attributes. Missing metadata shows an alert on the current page, while found
            // metadata replaces or adds the form's logic entry for the name.
            if (name.Length > 0)
            {
                var temp = new Dictionary<string, string>();
                var metaData = helper.getFromTemplateMetadata(name, form.page, temp);
                if (metaData == null)
                {
                    ((Xamarin.Forms.Page)GarnelorXamarinApplication.Instance.getCurrentPage()).DisplayAlert("658 Error with Form:",
                    "Could not find the Form name:" + name + " on page:" + form.page.Name, "ok");
                }
                else
                {
                    if (form.QuestionFormLogic.ContainsKey(name))
                    {
                        form.QuestionFormLogic[name] = metaData;
                    }
                    else
                    {
                        form.QuestionFormLogic.Add(name, metaData);
                    }
                    foreach (KeyValuePair<string, string> subAttribute in temp)
                    {
                        // An "offline" extra attribute is read for an "action" sub-command whose
                        // parameters control offline behaviour. "fade" gives half opacity and
                        // "hide" hides and disables the button when no network is available.
                        if (subAttribute.Key.ToLower() == "offline")
                        {
                            var subCommands = Application.ActionLogic.ActionRoute.GetSubActions(subAttribute.Value);
                            if (subCommands.ContainsKey("action"))
                            {
                                var param = Application.ActionLogic.ActionRoute.GetPrams(subCommands["action"]);
                                var networkState = Network.Operations.HasNetworkConnection();
                                for (int x = 0; x < param.Length; x++)
                                {
                                    var passParam = param[x];

                                    switch (passParam)
                                    {
                                        case "fade":
                                            button.Opacity = networkState ? 1 : 0.5;
                                            break;
                                        case "hide":
                                            button.IsVisible = networkState;
                                            button.IsEnabled = networkState;
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                // The button is stored with the form even when its metadata was not found.
                Storeview(name, button, null);
            }
            button = (VC_Button)SetExtra(button, node);
            return button;
        }
        /// <summary>
        /// Has an effect only while the assessment manager holds assessment data. "assessmenthide"
        /// set to "true" hides the view and any other value shows it. "assessmentenable" set to
        /// "true" enables it and any other value disables it.
        /// </summary>
        private View SetExtra(View v, XmlNode node)
        {
            foreach (XmlNode attrib in node.Attributes)
            {
                string attribName = attrib.LocalName.ToLower();
                switch (attribName)
                {
                    case "assessmenthide":
                        if (AssessmentManager.Instance.HasAssessmentData)
                        {
                            v.IsVisible = string.Compare(attrib.Value.Trim(), "true", true) != 0;
                        }
                        break;
                    case "assessmentenable":
                        if (AssessmentManager.Instance.HasAssessmentData)
                        {
                            v.IsEnabled = string.Compare(attrib.Value.Trim(), "true", true) == 0;
                        }
                        break;
                }
            }
            return v;
        }

        /// <summary>
        /// Builds an image cell whose image is loaded from a file named by "Source". The "Name"
        /// attribute is accepted but ignored.
        /// </summary>
        private ImageCell getImageCell(XmlNode node)
        {
            var cell = new ImageCell();
            foreach (XmlNode attrib in node.Attributes)
            {
                switch (attrib.LocalName)
                {
                    case "Source":
                        cell.ImageSource = ImageSource.FromFile(attrib.Value);
                        break;
                    case "Name":
                        break;
                }
            }
            return cell;
        }
        /// <summary>
        /// This method returns a view built from metadata
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private VC_Image getImage(XmlNode node)
        {
            // Taps reach form.OnTapped both through a gesture recognizer and through the image's
            // own SingleTap event.
            var image = new VC_Image();
            
            image.name = "";
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += form.OnTapped;
            image.GestureRecognizers.Add(tapGestureRecognizer);
            image.SingleTap += form.OnTapped;

            image = (VC_Image)setCommonAttributes(image, node);
            var name = "";
            foreach (XmlNode attrib in node.Attributes)
            {
                switch (attrib.LocalName)
                {
                    case "Bind":
                        image.SetBinding(Image.SourceProperty, attrib.Value);
                        break;
                    // An image stored in the database for this app is decoded from base64. The
                    // source factory builds a new stream over the same bytes each time it is
                    // called. Otherwise the value is treated as a file name, and a decode failure
                    // is logged and leaves no source.
                    case "Source":
                        var imageSource = DatabaseHelper.Instance;
                        if (imageSource.hasImage(form.page.getAppID(), attrib.Value))
                        {
                            try
                            {
                                var imageAsBytes = Convert.FromBase64String(imageSource.getimage(form.page.getAppID(), attrib.Value));
                                image.Source = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
                                image.MinimumHeightRequest = 50;
                                image.MinimumWidthRequest = 50;
                            }
                            catch (Exception ex)
                            {
                                Utilities.Log("Error class LayoutQuestionFacyory", "Method getImage->Source message:" + ex.Message, ex);
                            }
                        }
                        else
                        {
                            image.Source = ImageSource.FromFile(attrib.Value);
                        }
                        break;
                    case "Name":
                        name = attrib.Value;
                        image.name = attrib.Value;
                        break;

                }
            }
            // Assessment rules are applied after all other attributes, so they decide the final
            // visibility and enabled state.
            image = (VC_Image)SetExtra(image, node);
            if (name.Length > 1)
            {
                Storeview(name, image, null);
            }
            return image;
        }

        /// <summary>
        /// All builders style their views through this helper, which passes this factory's page to
        /// LayoutFactory.
        /// </summary>
        private View setCommonAttributes(View v, XmlNode node)
        {
            return LayoutFactory.setCommonAttributes(v, node, page);
        }
        /// <summary>
        /// Public static pass-through, so colour names and hex strings resolve the same way here as
        /// in LayoutFactory.
        /// </summary>
        public static Color getColor(string color)
        {
            return LayoutFactory.getColor(color);
        }
    }
}
