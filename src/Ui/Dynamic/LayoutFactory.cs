/*
 * Builds Xamarin.Forms pages, panels and single views from layout XML by walking the element tree
 * and creating one control per recognised element name. MakePageFromString, MakePanelFromString,
 * MakeLoadingPageFromString and getViewFromString parse the string and fall back to the error page
 * XML when parsing fails. The container builders getView, getGrid, getScrollView and
 * getDisplayView switch on each child element's lower-cased name and recurse through the other
 * builders. Almost every builder first calls ExtraSetting to record update and beacon names on the
 * page, then setCommonAttributes for shared layout attributes, then reads its own attributes, and
 * finally registers the control on the page under its "Name". Images decoded from the database or
 * loaded from files are kept in a static cache shared by every factory instance until
 * ImageCacheBuster replaces it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml;
using Serilog;
using LandeTec.Application;
using LandeTec.Application.FormFactory;
using LandeTec.Application.IconLogic;
using LandeTec.Database;
using LandeTec.nodes;
using LandeTec.Ui.Controls;
using LandeTec.GarneLorMods;
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace LandeTec.Ui.Dynamic
{
    using Utilities = LandeTec.GarneLorMods.Utilities;
    /// <summary>
    /// Holds no per-page state apart from the QuickMod helper; the page passed into each builder is
    /// where named views, update lists and beacon names are collected. One factory can therefore
    /// build many pages, but all instances share the static ImageCache.
    /// </summary>
    public class LayoutFactory
    {
        /// <summary>
        /// Suffix added to a control's name when a wrapper layout is registered next to the inner
        /// control. getEditor registers "notes" for the editor and "notes~Wrap" for its grey border
        /// layout, and getStacklayoutListView does the same for the list view and its parent.
        /// </summary>
        public const string WRAP_VIEW = "~Wrap";
        /// <summary>
        /// Colour keywords that getColor matches after lower-casing its input, so an attribute
        /// value of "Orange" or "VCAREBLUELIGHT" picks the same colour as the constant.
        /// </summary>
        public const string GARNELOR_BLUE_LIGHT = "vcarebluelight";
        public const string GARNELOR_BLUE_DARK = "vcarebluedark";
        public const string ORANGE = "orange";
        /// <summary>
        /// Besides being a getColor keyword, this value tells GetIconPanelView and getDisplayView
        /// to add the layout to the page's StackLayoutsWithServerColor list, so the page can find
        /// every server-coloured layout later.
        /// </summary>
        public const string SERVER_INDICCATOR_COLOR = "server";
        public const string HEADER_COLOR = "header";
        /// <summary>
        /// Picks the font reference format each platform expects. iOS takes the font name, while
        /// Android and UWP take the asset file name followed by "#" and the family name. Any other
        /// platform gets only the file name.
        /// </summary>
        public static string DefaltFontFamily
        {
            get
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        return "MavenProRegular";
                    case Device.Android:
                        return "Maven Pro Regular.otf#Maven Pro Regular";
                    case Device.UWP:
                        return "Maven Pro Regular.otf#Maven Pro Regular";
                    default:
                        return "Maven Pro Regular.otf";
                }
            }
        }
        /// <summary>
        /// Placeholder-style text colour per platform as a hex string. getPickerLabel stores it as
        /// the label's DefaultColor and passes it through getColor, which reads it as hex because
        /// it contains "#".
        /// </summary>
        public static string TextHintColor
        {
            get
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        return "#B3B3B3";
                    case Device.Android:
                        return "#808080";
                    default:
                        return "#C7C7CD";
                }
            }
        }
        /// <summary>
        /// Used by the instance builders for entry, editor, button and image mods. The static
        /// setCommonAttributes cannot reach this field and creates its own QuickModFactory for the
        /// generic "mod" attribute.
        /// </summary>
        private QuickModFactory QuickMod = new QuickModFactory();
        /// <summary>
        /// Keyed by the page's app ID followed by the image source string. With an app ID of "7"
        /// and a source of "logo.png", the key is "7logo.png". The dictionary is static, so a
        /// cached image is reused across every page and factory instance until ImageCacheBuster
        /// runs.
        /// </summary>
        public static Dictionary<string, ImageSource> ImageCache = new Dictionary<string, ImageSource>();

        /// <summary>
        /// This function will create a cache buster for the image factory
        /// </summary>
        public static void ImageCacheBuster()
        {
            // Swaps in a fresh dictionary instead of clearing the old one. Later lookups miss and
            // reload from the database or file, while views that already hold an ImageSource keep
            // it.
            ImageCache = new Dictionary<string, ImageSource>();
        }

        /// <summary>
        /// This function will set a Content Page based upon an XML document
        /// the Content Page is a generic Page that hold is own view
        /// </summary>
        /// <returns>
        /// The page from string.
        /// </returns>
        /// <param name='page'>
        /// Page.
        /// </param>
        /// <param name='xml'>
        /// Xml.
        /// </param>
        public Page MakePageFromString(Page page, String xml)
        {
            // Both branches must leave root set, because getContentPage reads root's attributes
            // and children without a null check.
            XmlNode root;
            XmlDocument doc = new XmlDocument();
            try
            {
                // The whole string is parsed before any view is built, so malformed XML never
                // produces a half-built page.
                doc.Load(new StringReader(xml));
                root = doc.DocumentElement;
            }
            catch (Exception e)
            {
                // On a parse failure the error is logged and the page metadata is cleared before
                // the built-in error layout is used. If DefaultPages.Error itself failed to load,
                // that second exception would not be caught here and would reach the caller.
                GarneLorMods.Utilities.Log("Error With Page", "Error 826: Error with loading Page page:" + page.Name, e, false, "Page Name:" + page.Name);
                DatabaseHelper.Instance.clearPageMeta();
                doc.Load(new StringReader(DefaultPages.Error));
                root = doc.DocumentElement;
            }

            // The page that getContentPage returns is the same object that was passed in, now with
            // its title, toolbar item and content replaced.
            page = getContentPage(page, root, false);
            return page;
        }

        /// <summary>
        /// This function will create the page content for the current panel of the page
        /// </summary>
        /// <returns>
        /// The Panel page from string.
        /// </returns>
        /// <param name='panel'>
        /// Vc panel.
        /// </param>
        /// <param name='xml'>
        /// Xml.
        /// </param>
        public VC_Panel MakePanelFromString(VC_Panel panel, String xml)
        {
            // A throwaway Page receives the named views that the builders register. Its viewlist
            // is then handed to the panel, so panel controls can be looked up by name without
            // being attached to a real page.
            Page page = new Page();
            XmlDocument doc = new XmlDocument();
            XmlNode root = null;
            try
            {
                doc.Load(new StringReader(xml));
                root = doc.DocumentElement;
            }
            catch (Exception e)
            {
                GarneLorMods.Utilities.Log("Error With Page", "Error 826: Error with loading Page page:" + page.Name, e, false, "Exception creating Panel on Page name: " + page.Name + " " + e.ToString());
                DatabaseHelper.Instance.clearPageMeta();
                doc.Load(new StringReader(DefaultPages.Error));
                root = doc.DocumentElement;
            }

            // getView walks only the root's direct children, and only grid, view, stacklayout and
            // iconpanel elements produce anything. The resulting Grid is appended after any
            // children the panel already has.
            panel.Children.Add(getView(new Grid(), root, page));
            // Views is assigned the throwaway page's viewlist after the whole tree is built, so it
            // already contains every control registered during getView.
            panel.Views = page.viewlist;
            return panel;
        }

        /// <summary>
        /// Same parse-and-fallback path as MakePageFromString, but it passes true as
        /// getContentPage's loading flag.
        /// </summary>
        public Page MakeLoadingPageFromString(Page page, String xml)
        {
            XmlNode root = null;
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(new StringReader(xml));
                root = doc.DocumentElement;
            }
            catch (Exception e)
            {
                GarneLorMods.Utilities.Log("Error With Page", "Error 826: Error with loading Page page:" + page.Name, e, false, "Exception creating Panel on Page name: " + page.Name + " " + e.ToString());
                DatabaseHelper.Instance.clearPageMeta();
                doc.Load(new StringReader(DefaultPages.Error));
                root = doc.DocumentElement;
            }

            page = getContentPage(page, root, true);

            return page;
        }

        /// <summary>
        /// Turns the parsed root into the page's content. The root's Title attribute becomes the
        /// page title, a "Settings" toolbar item is added, and the body built by getView is placed
        /// under a hidden loading overlay. Only the "Title" attribute is read from the root, and
        /// its name is matched case-sensitively.
        /// </summary>
        private Page getContentPage(Page page, XmlNode root, bool IsLoading = false)
        {
            // XmlNode.Attributes on an element is never null, so this loop is safe for a root with
            // no attributes. It simply sets nothing.
            foreach (XmlNode Sibling in root.Attributes)
            {
                switch (Sibling.Name)
                {
                    case "Title":
                        page.Title = Sibling.Value;
                        break;
                }
            }
            var items = page.ToolbarItems;
            // Secondary order places the item in the overflow menu rather than on the bar itself.
            items.Add(new ToolbarItem { Text = "Settings", Order = ToolbarItemOrder.Secondary });
            // Half-transparent black layer that covers the content while something is loading. It
            // starts hidden; the page finds it under the name "loadingOverLayBackground" to show
            // it.
            StackLayout OverLayBackGround = new StackLayout
            {
                BackgroundColor = Color.Black,
                Opacity = .5,
                IsVisible = false,
            };
            var tgrl = new TapGestureRecognizer();
            // Tapping the dimmed background calls page.StopShowing. The handler captures this page
            // instance, so it keeps acting on the same page for its whole life.
            tgrl.Tapped += (snt, e) =>
            {
                page.StopShowing();
            };
            OverLayBackGround.GestureRecognizers.Add(tgrl);
            ActivityIndicator IndicatorOverlay = new ActivityIndicator
            {
                IsEnabled = true,
                IsVisible = false,
                IsRunning = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            // The page body is built before the overlay pieces are created as children, so every
            // named control is already registered on the page when the overlay names are added.
            Grid layout = getView(new Grid(), root, page);

            // In a Grid, later children are drawn above earlier ones. Adding the background and
            // then the indicator after the content keeps both on top of every control, with the
            // spinner above the dim layer.
            layout.Children.Add(OverLayBackGround);
            layout.Children.Add(IndicatorOverlay);
            layout.BackgroundColor = Color.White;
            page.Content = null;//we have to clean the page so elements of a page to not take precedence over others
            page.Content = layout;
            // These two names are how the page reaches the overlay controls later, in the same
            // viewlist as the XML controls. An XML control named "loadingOverLay" would therefore
            // share that key.
            page.addView("loadingOverLay", IndicatorOverlay);
            page.addView("loadingOverLayBackground", OverLayBackGround);
            // Runs after the content is attached, so the page's toolbar update sees the final
            // content, including any layout named "toolbar" that getDisplayView swapped in.
            page.updateBar();

            return page;
        }

        /// <summary>
        /// This function will return a generic view based upon an XML view
        /// string will need to be decoded if escaped
        /// </summary>
        /// <returns>
        /// The view from string.
        /// </returns>
        /// <param name='page'>
        /// Node.
        /// </param>
        /// <param name='xml'>
        /// Xml.
        /// </param>
        public View getViewFromString(Page page, String xml)
        {
            // Unlike getView, the parsed root itself is treated as a grid, so its own attributes
            // such as RowSpacing and Grid.RowDefinitions apply to the returned view.
            XmlNode root = null;
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(new StringReader(xml));
                root = doc.DocumentElement;
            }
            catch (Exception e)
            {
                GarneLorMods.Utilities.Log("Exception loading view from string", "Error 840: Error with loading Page", e, false, "Exception creating Panel on Page name: " + page.Name + " " + e.ToString());
                DatabaseHelper.Instance.clearPageMeta();
                doc.Load(new StringReader(DefaultPages.Error));
                root = doc.DocumentElement;
            }
            // The returned view is not attached to any parent. The caller places it, while named
            // controls inside it are already registered on the page.
            return getGrid(root, page);
        }

        /// <summary>
        /// Top-level dispatch used for pages and panels. Element names are lower-cased, so "Grid",
        /// "GRID" and "grid" all match, and any other element, such as a bare label at this level,
        /// is skipped without an error.
        /// </summary>
        private Grid getView(Grid layout, XmlNode root, Page page)
        {
            foreach (XmlNode childnode in root.ChildNodes)
            {
                switch (childnode.Name.ToLower())
                {
                    case "grid":
                        layout.Children.Add(getGrid(childnode, page));
                        break;
                    case "view":
                    case "stacklayout":
                        layout.Children.Add(getDisplayView(childnode, page));
                        break;
                    case "iconpanel":
                        layout.Children.Add(GetIconPanelView(childnode, page));
                        break;
                }
            }
            return layout;
        }

        /// <summary>
        /// Builds one Grid from an element. setCommonAttributes runs before the grid-specific
        /// attributes, so RowSpacing and ColumnSpacing read here are the final values. Children are
        /// then added in document order, which is also their drawing order.
        /// </summary>
        private Grid getGrid(XmlNode root, Page page)
        {
            // Registers update-on-appearing, update-on-rotation and beacon names before any child
            // is built, so an outer grid's names enter the page lists before those of its
            // children.
            ExtraSetting(root, page);
            Grid layout = new Grid();
            // setCommonAttributes returns the view it was given unless a "mod" attribute makes
            // QuickMod return another one; the cast expects a Grid back.
            layout = (Grid)setCommonAttributes(layout, root, page);
            // Attribute names are lower-cased, but values are parsed as written. RowSpacing="6"
            // sets 6, and a value that does not parse leaves the Grid's existing spacing
            // unchanged.
            foreach (XmlNode childnode in root.Attributes)
            {
                double x;
                double y;
                switch (childnode.LocalName.ToLower())
                {
                    case "rowspacing":
                        x = 1;
                        if (double.TryParse(childnode.Value, out x))
                        {
                            layout.RowSpacing = x;
                        }
                        break;
                    case "columnspacing":
                        y = 1;
                        if (double.TryParse(childnode.Value, out y))
                        {
                            layout.ColumnSpacing = y;
                        }
                        break;
                    // Binds the grid's background colour to "Item." followed by the attribute
                    // value. BindBC="Status" binds to Item.Status, so the colour follows whatever
                    // binding context the grid later receives.
                    case "bindbc":
                        if (!string.IsNullOrEmpty(childnode.Value))
                        {
                            string binding = "Item." + childnode.Value;
                            layout.SetBinding(VisualElement.BackgroundColorProperty, binding);
                        }
                        break;
                    default:
                        break;
                }
            }
            // Property elements such as Grid.RowDefinitions are handled in the same loop as
            // controls. Their position among the children does not matter, because definitions
            // apply to the whole grid.
            foreach (XmlNode childnode in root.ChildNodes)
            {
                switch (childnode.Name.ToLower())
                {
                    // A Grid.Background element does not style the grid. It sets the hosting
                    // page's BackgroundImage from an ImageBrush's ImageSource attribute, so a
                    // nested grid with a background still changes the whole page.
                    case "grid.background":
                        page.SetBinding(VisualElement.ScaleProperty, "full");
                        if (childnode.HasChildNodes)
                        {
                            foreach (XmlNode image_node in childnode.ChildNodes)
                            {
                                // Inner element and attribute names here are matched
                                // case-sensitively, so only "ImageBrush" and "ImageSource" are
                                // recognised.
                                if (image_node.Name.Equals("ImageBrush"))
                                {
                                    foreach (XmlNode image_prop in image_node.Attributes)
                                    {
                                        String image_prop_name = image_prop.LocalName;
                                        switch (image_prop_name)
                                        {
                                            case "ImageSource":
                                                page.BackgroundImage = image_prop.Value;
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    // Only children named exactly "RowDefinition" are used. Comments and other
                    // nodes are skipped, and each definition is added in order, so the first one
                    // becomes row 0.
                    case "grid.rowdefinitions":
                        if (childnode.HasChildNodes)
                        {
                            foreach (XmlNode definitions in childnode.ChildNodes)
                            {
                                if (definitions.Name.Equals("RowDefinition"))
                                {
                                    layout.RowDefinitions.Add(addRowDefinitions(definitions));
                                }
                            }
                        }
                        break;
                    case "grid.columndefinitions":
                        if (childnode.HasChildNodes)
                        {
                            foreach (XmlNode definitions in childnode.ChildNodes)
                            {
                                if (definitions.Name.Equals("ColumnDefinition"))
                                {
                                    layout.ColumnDefinitions.Add(addColumnDefinition(definitions));
                                }
                            }
                        }
                        break;
                    case "radio":
                        layout.Children.Add(getRadio(childnode, page));
                        break;
                    case "checkbox":
                        layout.Children.Add(getCheckBox(childnode, page));
                        break;
                    case "scrollview":
                        layout.Children.Add(getScrollView(childnode, page));
                        break;
                    case "stacklayout":
                    case "view":
                        layout.Children.Add(getDisplayView(childnode, page));
                        break;
                    case "iconpanel":
                        layout.Children.Add(GetIconPanelView(childnode, page));
                        break;
                    // An imagecell element at this level produces nothing, and its children are
                    // not visited.
                    case "imagecell":
                        break;
                    case "progressbar":
                        layout.Children.Add(GetProgressBar(childnode, page));
                        break;
                    case "searchbar":
                        layout.Children.Add(getSearchBar(childnode, page));
                        break;
                    case "cimage":
                    case "circleimage":
                        layout.Children.Add(GetCircleImage(childnode, page));
                        break;
                    case "hidebutton":
                        layout.Children.Add(getHideButton(childnode, page));
                        break;
                    case "image":
                        layout.Children.Add(getImage(childnode, page));
                        break;
                    case "imageborder":
                        layout.Children.Add(getBorderImage(childnode, page));
                        break;
                    case "pdfview":
                        layout.Children.Add(getPDFView(childnode, page));
                        break;
                    case "webview":
                        layout.Children.Add(getWebView(childnode, page));
                        break;
                    case "p9label":
                        layout.Children.Add(get9pLabel(childnode, page));
                        break;
                    case "label":
                        layout.Children.Add(getLabel(childnode, page));
                        break;
                    case "pickerlabel":
                        layout.Children.Add(getPickerLabel(childnode, page));
                        break;
                    case "timepicker":
                        layout.Children.Add(getTimePicker(childnode, page));
                        break;
                    case "datepicker":
                        layout.Children.Add(getDatePicker(childnode, page));
                        break;
                    case "picker":
                        layout.Children.Add(getPicker(childnode, page));
                        break;
                    case "grid":
                        layout.Children.Add(getGrid(childnode, page));
                        break;
                    case "listview":
                        layout.Children.Add(getStacklayoutListView(childnode, page));
                        break;
                    case "checkview":
                        layout.Children.Add(getCheckListView(childnode, page));
                        break;
                    case "button":
                        layout.Children.Add(getButton(childnode, page));
                        break;
                    case "textbox":
                        layout.Children.Add(getTextField(childnode, page));
                        break;
                    case "advtextbox":
                        layout.Children.Add(GetAdvanceEntry(childnode, page));
                        break;
                    case "editor":
                        layout.Children.Add(getEditor(childnode, page));
                        break;
                    case "adveditor":
                        layout.Children.Add(GetAdvanceEditor(childnode, page));
                        break;
                    // Unknown element names are ignored, so a typo in an element name silently
                    // removes that control from the page.
                    default:
                        break;
                }
            }
            return layout;
        }

        /// <summary>
        /// Builds a VC_HideShowButton, which has image-style attributes such as Aspect. Unless made
        /// static or non-focusable, it sends taps to page.OnTappedImage. It is registered on the
        /// page only when its name has at least two characters.
        /// </summary>
        private VC_HideShowButton getHideButton(XmlNode node, Page page)
        {
            ExtraSetting(node, page);
            bool Isfocusable = true;
            var view = new VC_HideShowButton();
            view.name = "";
            view = (VC_HideShowButton)setCommonAttributes(view, node, page);
            var name = "";
            foreach (XmlNode childnode in node.Attributes)
            {
                String ChildNodeName;
                switch (childnode.LocalName.ToLower())
                {
                    // Only the attribute's presence matters. Focusable="true" still disables the
                    // control and removes the tap handlers, just as Focusable="false" does.
                    case "focusable":
                        view.Unfocus();
                        view.IsEnabled = false;
                        Isfocusable = false;
                        view.SetBinding(VisualElement.IsFocusedProperty, "false");
                        break;
                    case "height":
                        double h = 0;
                        // A height that does not parse as a double stops here and keeps the
                        // earlier values, including any height that setCommonAttributes has
                        // already applied.
                        if (!Double.TryParse(childnode.Value, out h)) break;
                        view.HeightRequest = h;
                        view.MinimumHeightRequest = h;
                        break;
                    case "width":
                        double w = 0;
                        if (!Double.TryParse(childnode.Value, out w)) break;
                        view.WidthRequest = w;
                        view.MinimumWidthRequest = w;
                        break;
                    case "aspect":
                        ChildNodeName = childnode.Value.ToLower();
                        switch (ChildNodeName)
                        {
                            case "aspectfill":
                                view.Aspect = Aspect.AspectFill;
                                break;
                            case "fill":
                                view.Aspect = Aspect.Fill;
                                break;
                            case "fit":
                                view.Aspect = Aspect.AspectFit;
                                break;
                        }
                        break;
                    // Static keeps the control enabled but skips the tap handlers at the end,
                    // unlike Focusable, which also disables it.
                    case "static":
                        Isfocusable = false;
                        break;
                    case "verticaloptions":
                        ChildNodeName = childnode.Value.ToLower();
                        if (ChildNodeName == "fillandexpand")
                        {
                            view.VerticalOptions = LayoutOptions.FillAndExpand;
                        }
                        break;
                    case "horizontaloptions":
                        ChildNodeName = childnode.Value.ToLower();
                        if (ChildNodeName == "fillandexpand")
                        {
                            view.HorizontalOptions = LayoutOptions.FillAndExpand;
                        }
                        break;
                    case "name":
                        view.name = childnode.Value;
                        name = childnode.Value;
                        break;
                }
            }
            // Two routes lead to the same handler: a standard tap recognizer and the control's own
            // SingleTap event. Both are wired so either kind of tap reaches page.OnTappedImage.
            if (Isfocusable)
            {
                TapGestureRecognizer gesture = new TapGestureRecognizer();
                gesture.Tapped += page.OnTappedImage;
                view.GestureRecognizers.Add(gesture);
                view.SingleTap += page.OnTappedImage;
            }
            // A one-character name is not registered, so such a button cannot be found by name on
            // the page even though it is displayed.
            if (name.Length > 1)
            {
                page.addView(name, view);
            }
            return view;
        }

        /// <summary>
        /// Builds a scroll view around a single VC_StackLayout that holds every child. Orientation
        /// attributes split between them: ScrollHorizontal changes the scroll direction, while
        /// Orientation changes how the inner stack arranges its children.
        /// </summary>
        private VC_ScrollView getScrollView(XmlNode node, Page page)
        {
            ExtraSetting(node, page);
            VC_ScrollView view = new VC_ScrollView();
            VC_StackLayout layout = new VC_StackLayout();
            view = (VC_ScrollView)setCommonAttributes(view, node, page);
            var name = "";
            foreach (XmlNode childnode in node.Attributes)
            {
                string ChildNodeName;
                switch (childnode.LocalName.ToLower())
                {
                    // Presence alone switches scrolling to horizontal; the attribute value is not
                    // read.
                    case "scrollhorizontal":
                        view.Orientation = ScrollOrientation.Horizontal;
                        break;
                    case "isbeacon":
                        // When no beacon configuration is active, the whole scroll view is hidden
                        // and its height requested as 0, so it takes no space in a stack.
                        if (Settings.EstimoteConfig == Settings.ESTIMOTE_NONE)
                        {
                            view.IsVisible = false;
                            view.HeightRequest = 0;
                        }
                        break;
                    case "name":
                        name = childnode.Value;
                        break;
                    // Orientation applies to the inner stack, not to the scroll direction. A
                    // horizontal stack inside a vertically scrolling view is allowed.
                    case "orientation":
                        ChildNodeName = childnode.Value.ToLower();
                        switch (ChildNodeName)
                        {
                            case "horizontal":
                                layout.Orientation = StackOrientation.Horizontal;
                                break;
                            case "vertical":
                                layout.Orientation = StackOrientation.Vertical;
                                break;
                        }
                        break;
                }
            }
            // This list of recognised children differs slightly from getGrid's. For example,
            // pdfview is not handled here, and a child element named "hide" hides the inner stack.
            foreach (XmlNode childnode in node.ChildNodes)
            {
                switch (childnode.Name.ToLower())
                {
                    // Unlike the attribute form used elsewhere, this is a child element. Its
                    // presence hides the stack's contents while the scroll view itself stays
                    // visible.
                    case "hide":
                        layout.IsVisible = false;
                        break;
                    case "scrollview":
                        layout.Children.Add(getScrollView(childnode, page));
                        break;
                    case "stacklayout":
                    case "view":
                        layout.Children.Add(getDisplayView(childnode, page));
                        break;
                    case "iconpanel":
                        layout.Children.Add(GetIconPanelView(childnode, page));
                        break;
                    case "progressbar":
                        layout.Children.Add(GetProgressBar(childnode, page));
                        break;
                    case "searchbar":
                        layout.Children.Add(getSearchBar(childnode, page));
                        break;
                    case "cimage":
                    case "circleimage":
                        layout.Children.Add(GetCircleImage(childnode, page));
                        break;
                    case "hidebutton":
                        layout.Children.Add(getHideButton(childnode, page));
                        break;
                    case "image":
                        layout.Children.Add(getImage(childnode, page));
                        break;
                    case "imageborder":
                        layout.Children.Add(getBorderImage(childnode, page));
                        break;
                    case "webview":
                        layout.Children.Add(getWebView(childnode, page));
                        break;
                    case "p9label":
                        layout.Children.Add(get9pLabel(childnode, page));
                        break;
                    case "label":
                        layout.Children.Add(getLabel(childnode, page));
                        break;
                    case "pickerlabel":
                        layout.Children.Add(getPickerLabel(childnode, page));
                        break;
                    case "picker":
                        layout.Children.Add(getPicker(childnode, page));
                        break;
                    case "grid":
                        layout.Children.Add(getGrid(childnode, page));
                        break;
                    case "listview":
                        layout.Children.Add(getStacklayoutListView(childnode, page));
                        break;
                    case "checkview":
                        layout.Children.Add(getCheckListView(childnode, page));
                        break;
                    case "button":
                        layout.Children.Add(getButton(childnode, page));
                        break;
                    case "textbox":
                        layout.Children.Add(getTextField(childnode, page));
                        break;
                    case "advtextbox":
                        layout.Children.Add(GetAdvanceEntry(childnode, page));
                        break;
                    case "editor":
                        layout.Children.Add(getEditor(childnode, page));
                        break;
                    case "adveditor":
                        layout.Children.Add(GetAdvanceEditor(childnode, page));
                        break;
                    case "radio":
                        layout.Children.Add(getRadio(childnode, page));
                        break;
                    case "checkbox":
                        layout.Children.Add(getCheckBox(childnode, page));
                        break;
                    case "datepicker":
                        layout.Children.Add(getDatePicker(childnode, page));
                        break;
                    case "timepicker":
                        layout.Children.Add(getTimePicker(childnode, page));
                        break;
                }
            }
            // The page keeps a single ScrollView reference. Nested scroll views are built during
            // the child loop before their parent reaches this line, so the outermost one is
            // assigned last and ends up as the page's ScrollView.
            page.ScrollView = view;
            view.Content = layout;
            if (name.Length > 0)
            {
                page.addView(name, view);
            }
            // Records the stack's size as it is now, before any layout pass, so the page can later
            // compare the current size against it.
            layout.OldWidth = layout.Width;
            layout.OldHeight = layout.Height;
            return view;
        }

        /// <summary>
        /// Builds an IconGroup laid out like a stack. It is always passed to page.addView, even
        /// when unnamed, and a named group is also added to the page's update-on-appearing list.
        /// </summary>
        private IconGroup GetIconPanelView(XmlNode node, Page page)
        {
            ExtraSetting(node, page);
            IconGroup view = new IconGroup();
            view = (IconGroup)setCommonAttributes(view, node, page);
            string name = "";
            foreach (XmlNode childnode in node.Attributes)
            {
                String ChildNodeName;
                switch (childnode.LocalName.ToLower())
                {
                    // Matching ignores case, so BackgroundColor="Server" also enrols the group.
                    // setCommonAttributes has already set the colour itself; this only records the
                    // group for later updates.
                    case "backgroundcolor":
                        if (string.Compare(childnode.Value, SERVER_INDICCATOR_COLOR, true) == 0)
                        {
                            page.StackLayoutsWithServerColor.Add(view);
                        }
                        break;
                    case "hide":
                        view.IsVisible = false;
                        break;
                    case "name":
                        name = childnode.Value;
                        break;
                    // Compared case-sensitively, so only "FillAndExpand" matches here.
                    // setCommonAttributes, which has already run, accepts any casing for the same
                    // attribute.
                    case "verticaloptions":
                        ChildNodeName = childnode.Value;
                        if (ChildNodeName == "FillAndExpand")
                        {
                            view.VerticalOptions = LayoutOptions.FillAndExpand;
                        }
                        break;
                    case "horizontaloptions":
                        ChildNodeName = childnode.Value;
                        if (ChildNodeName == "FillAndExpand")
                        {
                            view.HorizontalOptions = LayoutOptions.FillAndExpand;
                        }
                        break;
                    case "orientation":
                        ChildNodeName = childnode.Value.ToLower();
                        switch (ChildNodeName)
                        {
                            case "horizontal":
                                view.Orientation = StackOrientation.Horizontal;
                                break;
                            case "vertical":
                                view.Orientation = StackOrientation.Vertical;
                                break;
                        }
                        break;
                    // Four comma-separated integers become left, top, right and bottom, so
                    // "2,4,2,4" gives Thickness(2, 4, 2, 4). Two or fewer parts, or any part that
                    // is not an integer, gives 4 on every side.
                    case "padding":
                        string[] values = childnode.Value.Trim().Split(',');
                        try
                        {
                            if (values.Length > 2)
                            {
                                view.Padding = new Thickness(
                                    int.Parse(values[0]),
                                    int.Parse(values[1]),
                                    int.Parse(values[2]),
                                    int.Parse(values[3]));
                            }
                            else
                            {
                                view.Padding = new Thickness(4, 4, 4, 4);
                            }
                        }
                        catch
                        {
                            view.Padding = new Thickness(4, 4, 4, 4);
                        }
                        break;
                }
            }
            // Registration happens whether or not a name was given. The update-on-appearing entry
            // below is added only for a non-empty name, and ExtraSetting's Contains check keeps
            // the list free of duplicates.
            page.addView(name, view);
            if (!string.IsNullOrEmpty(name) && !page.UpdateOnAppearing.Contains(name))
            {
                page.UpdateOnAppearing.Add(name);
            }
            // Stores the pre-layout size as the baseline that later size comparisons start from.
            view.OldHeight = view.Height;
            view.OldWidth = view.Width;
            return view;
        }

        /// <summary>
        /// Builds a VC_StackLayout from a view or stacklayout element. It can wrap the stack in a
        /// coloured border layout, replace it with the page's toolbar when named "toolbar", and
        /// hide it for dev-only or correspondence-only content. Attribute order matters, because
        /// some cases act on whichever stack object is current when they run.
        /// </summary>
        private VC_StackLayout getDisplayView(XmlNode node, Page page)
        {
            ExtraSetting(node, page);
            bool IsCorrespondenceSpecific = false;
            VC_StackLayout stackLayout = new VC_StackLayout();
            var Title = "";
            bool IsDevOnly = false;
            bool BorderColorSet = false;
            // The border layout gets the same common attributes as the inner stack. Its size and
            // alignment therefore follow the XML, and it only matters when BorderColor is present.
            VC_StackLayout BorderLayout = new VC_StackLayout();
            BorderLayout = (VC_StackLayout)setCommonAttributes(BorderLayout, node, page);
            string ChildNodeName;
            foreach (XmlNode childnode in node.Attributes)
            {
                switch (childnode.LocalName.ToLower())
                {

                    // A 2-unit padding in the border colour around a filling inner stack shows as
                    // a 2-unit frame. BorderColor="red" gives a red edge around the stack's own
                    // background.
                    case "bordercolor":
                        if (BorderLayout == null)
                        {
                            BorderLayout = new VC_StackLayout();
                        }
                        BorderLayout.Padding = new Thickness(2, 2, 2, 2);
                        BorderLayout.BackgroundColor = getColor(childnode.Value);
                        BorderColorSet = true;
                        break;
                    case "dev":
                        IsDevOnly = true;
                        break;
                    case "correspondence":
                        IsCorrespondenceSpecific = true;
                        break;
                    case "isbeacon":
                        if (Settings.EstimoteConfig == Settings.ESTIMOTE_NONE)
                        {
                            stackLayout.IsVisible = false;
                        }
                        break;
                    case "backgroundcolor":
                        if (string.Compare(childnode.Value, SERVER_INDICCATOR_COLOR, true) == 0)
                        {
                            page.StackLayoutsWithServerColor.Add(stackLayout);
                        }
                        break;
                    // Any non-empty value binds the stack's BindingContext to the path "Alerts";
                    // the attribute value is not used as the path.
                    case "bind":
                        if (!string.IsNullOrEmpty(childnode.Value))
                        {
                            stackLayout.SetBinding(BindableObject.BindingContextProperty, "Alerts");
                        }
                        break;
                    case "bindbc":
                        if (!string.IsNullOrEmpty(childnode.Value))
                        {
                            string binding = "Item." + childnode.Value;
                            stackLayout.SetBinding(VisualElement.BackgroundColorProperty, binding);
                        }
                        break;
                    case "hide":
                        stackLayout.IsVisible = false;
                        break;
                    // Naming a view "toolbar" replaces the new stack with the page's existing
                    // toolBar and adds a tap recognizer to it. Attributes handled before Name,
                    // such as IsBeacon or a server background, were applied to the discarded
                    // stack, so put Name first when those must reach the toolbar.
                    case "name":
                        Title = childnode.Value;
                        if (GarnelorXamarinApplication.strEq(Title, "toolbar", true))
                        {
                            stackLayout = page.toolBar;
                            var gesture = new TapGestureRecognizer();
                            gesture.Tapped += page.OnTapped;
                            stackLayout.GestureRecognizers.Add(gesture);
                        }
                        break;
                    case "verticaloptions":
                        ChildNodeName = childnode.Value;
                        if (ChildNodeName == "FillAndExpand")
                        {
                            stackLayout.VerticalOptions = LayoutOptions.FillAndExpand;
                        }
                        break;
                    case "horizontaloptions":
                        ChildNodeName = childnode.Value;
                        if (ChildNodeName == "FillAndExpand")
                        {
                            stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
                        }
                        break;
                    case "orientation":
                        ChildNodeName = childnode.Value.ToLower();
                        switch (ChildNodeName)
                        {
                            case "horizontal":
                                stackLayout.Orientation = StackOrientation.Horizontal;
                                break;
                            case "vertical":
                                stackLayout.Orientation = StackOrientation.Vertical;
                                break;
                        }
                        break;
                    case "padding":
                        string[] values = childnode.Value.Trim().Split(',');
                        try
                        {
                            if (values.Length > 2)
                            {
                                stackLayout.Padding = new Thickness(
                                    int.Parse(values[0]),
                                    int.Parse(values[1]),
                                    int.Parse(values[2]),
                                    int.Parse(values[3]));
                            }
                            else
                            {
                                stackLayout.Padding = new Thickness(4, 4, 4, 4);
                            }
                        }
                        catch
                        {
                            stackLayout.Padding = new Thickness(4, 4, 4, 4);
                        }
                        break;
                }
            }
            // Common attributes are applied to the stack after the loop, so they override the
            // loop's values. For example, HorizontalOptions="center" wins over an exact
            // "FillAndExpand" match above, because both read the same attribute.
            stackLayout = (VC_StackLayout)setCommonAttributes(stackLayout, node, page);
            foreach (XmlNode childnode in node.ChildNodes)
            {
                ChildNodeName = childnode.Name.ToLower();
                switch (ChildNodeName)
                {
                    case "radio":
                        stackLayout.Children.Add(getRadio(childnode, page));
                        break;
                    case "checkbox":
                        stackLayout.Children.Add(getCheckBox(childnode, page));
                        break;
                    case "scrollview":
                        stackLayout.Children.Add(getScrollView(childnode, page));
                        break;
                    case "stacklayout":
                    case "view":
                        stackLayout.Children.Add(getDisplayView(childnode, page));
                        break;
                    case "iconpanel":
                        stackLayout.Children.Add(GetIconPanelView(childnode, page));
                        break;
                    case "progressbar":
                        stackLayout.Children.Add(GetProgressBar(childnode, page));
                        break;
                    case "searchbar":
                        stackLayout.Children.Add(getSearchBar(childnode, page));
                        break;
                    case "cimage":
                    case "circleimage":
                        stackLayout.Children.Add(GetCircleImage(childnode, page));
                        break;
                    case "hidebutton":
                        stackLayout.Children.Add(getHideButton(childnode, page));
                        break;
                    case "image":
                        stackLayout.Children.Add(getImage(childnode, page));
                        break;
                    case "imageborder":
                        stackLayout.Children.Add(getBorderImage(childnode, page));
                        break;
                    case "webview":
                        stackLayout.Children.Add(getWebView(childnode, page));
                        break;
                    case "p9label":
                        stackLayout.Children.Add(get9pLabel(childnode, page));
                        break;
                    case "label":
                        stackLayout.Children.Add(getLabel(childnode, page));
                        break;
                    case "pickerlabel":
                        stackLayout.Children.Add(getPickerLabel(childnode, page));
                        break;
                    case "picker":
                        stackLayout.Children.Add(getPicker(childnode, page));
                        break;
                    case "grid":
                        stackLayout.Children.Add(getGrid(childnode, page));
                        break;
                    case "listview":
                        stackLayout.Children.Add(getStacklayoutListView(childnode, page));
                        break;
                    case "checkview":
                        stackLayout.Children.Add(getCheckListView(childnode, page));
                        break;
                    case "button":
                        stackLayout.Children.Add(getButton(childnode, page));
                        break;
                    case "editor":
                        stackLayout.Children.Add(getEditor(childnode, page));
                        break;
                    case "adveditor":
                        stackLayout.Children.Add(GetAdvanceEditor(childnode, page));
                        break;
                    case "textbox":
                        stackLayout.Children.Add(getTextField(childnode, page));
                        break;
                    case "advtextbox":
                        stackLayout.Children.Add(GetAdvanceEntry(childnode, page));
                        break;
                    case "datepicker":
                        stackLayout.Children.Add(getDatePicker(childnode, page));
                        break;
                    case "timepicker":
                        stackLayout.Children.Add(getTimePicker(childnode, page));
                        break;
                    default:
                        break;
                }
            }
            // Checked after every child is built, so the hidden stack still registers all its
            // named children on the page.
            if ((!Settings.HasCorrespondence) && IsCorrespondenceSpecific)
            {
                stackLayout.IsEnabled = false;
                stackLayout.IsVisible = false;
            }
            // Registered under the Name value even when it is empty, and before the dev check. A
            // dev-only layout is therefore still reachable by name, just disabled and invisible.
            page.addView(Title, stackLayout);
            stackLayout.OldHeight = stackLayout.Height;
            stackLayout.OldWidth = stackLayout.Width;
            // Hides both layers, so a bordered dev-only view does not leave an empty coloured
            // frame behind.
            if ((!Settings.IsGarneLorDev) && IsDevOnly)
            {
                stackLayout.IsEnabled = false;
                stackLayout.IsVisible = false;
                BorderLayout.IsEnabled = false;
                BorderLayout.IsVisible = false;
            }
            // With a border, the caller receives the border layout and the inner stack is forced
            // to fill it. The page's registered view stays the inner stack, not the returned one.
            if (BorderColorSet)
            {
                stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
                stackLayout.VerticalOptions = LayoutOptions.FillAndExpand;
                BorderLayout.Children.Add(stackLayout);
                return BorderLayout;
            }
            return stackLayout;
        }

        /// <summary>
        /// Creates the PDF web view first, so that even when configuration throws, the logged path
        /// still returns a usable view, just without a page registration.
        /// </summary>
        private View getPDFView(XmlNode node, Page page)
        {
            var webView = new PDFWebView();
            try
            {
                ExtraSetting(node, page);
                webView = (PDFWebView)setCommonAttributes(webView, node, page);
                string Title = "";
                foreach (XmlNode childnode in node.Attributes)
                {
                    // Only "Name" is read here, matched case-sensitively; layout attributes come
                    // from setCommonAttributes.
                    switch (childnode.LocalName)
                    {
                        case "Name":
                            Title = childnode.Value;
                            break;
                    }
                }
                page.addView(Title, webView);
            }
            catch (Exception e)
            {
                // The caller still receives the web view after a failure, so the page keeps its
                // slot in the layout.
                GarneLorMods.Utilities.Log("Error", "loading PDF view from Page", e, false, "Exception creating Panel on Page name: " + page.Name);
            }
            return webView;
        }

        /// <summary>
        /// Builds one of two web view kinds and returns its pinch-to-zoom container rather than the
        /// web view. The web view is what gets registered by name, so code looking it up talks to
        /// the web view, while the parent layout holds the container.
        /// </summary>
        private View getWebView(XmlNode node, Page page)
        {
            var webView = new VC_WebView();
            var webViewScaled = new VC_WebViewScaled();
            bool FitContainer = false;
            var Title = "";
            foreach (XmlNode childnode in node.Attributes)
            {
                switch (childnode.LocalName.ToLower())
                {
                    // ScaleToFit="true", in any casing, picks the scaled web view. Any other
                    // value, or no attribute, picks the plain one.
                    case "scaletofit":
                        FitContainer = string.Compare("true", childnode.Value, true) == 0;
                        break;
                    case "pinchzoom":
                        // The pinch setting is copied to both candidates because the choice
                        // between them is made only after all attributes are read.
                        webView.IsPinchZoom = string.Compare("true", childnode.Value, true) == 0;
                        webViewScaled.IsPinchZoom = webView.IsPinchZoom;
                        break;
                    case "name":
                        Title = childnode.Value;
                        break;
                    default:
                        break;
                }
            }
            var htmlWebViewSource = new HtmlWebViewSource
            {
                Html = ""
            };
            // Both kinds start with empty HTML; content arrives later through the registered view.
            if (FitContainer)
            {
                webViewScaled.Source = htmlWebViewSource;
                page.addView(Title, webViewScaled);
                // Common attributes such as Grid.Row and Margin go on the container, because the
                // container is what the parent layout places.
                webViewScaled.WebViewPinchContainer = (PinchToZoomContainer)setCommonAttributes(webViewScaled.WebViewPinchContainer, node, page);
                return webViewScaled.WebViewPinchContainer;
            }
            else
            {
                webView.Source = htmlWebViewSource;
                page.addView(Title, webView);
                webView.WebViewPinchContainer = (PinchToZoomContainer)setCommonAttributes(webView.WebViewPinchContainer, node, page);
                return webView.WebViewPinchContainer;
            }
        }

        /// <summary>
        /// Builds a radio group from Item children with Text and Code attributes, and selects an
        /// initial index. It is registered only when named, but changes always go to
        /// page.OnRadioClick through PropertyChanged.
        /// </summary>
        private VC_RadioStackLayout getRadio(XmlNode node, Page page)
        {
            ExtraSetting(node, page);
            var radioPicker = new VC_RadioStackLayout
            {
                WidthRequest = VC_FormFactory.DefaultWidth,
            };
            // Binds the separator colour property to a binding path named "Blue" from the group's
            // binding context.
            radioPicker.SetBinding(Separator.ColorProperty, "Blue");
            var items = new Dictionary<string, string>();
            int SelectedIndex = radioPicker.SelectedIndex;
            string Title = "";
            radioPicker = (VC_RadioStackLayout)setCommonAttributes(radioPicker, node, page);
            // Subscribed before items and SelectedIndex are set, so the setup at the end raises
            // property changes that page.OnRadioClick will see.
            radioPicker.PropertyChanged += page.OnRadioClick;
            foreach (XmlNode node1 in node.Attributes)
            {
                string ChildNodeName;
                switch (node1.LocalName.ToLower())
                {
                    // A Select value that is not an integer makes TryParse write 0, so Select="x"
                    // selects the first item. Surrounding spaces are trimmed first, so " 2 "
                    // selects index 2.
                    case "select":
                        SelectedIndex = radioPicker.SelectedIndex;
                        int.TryParse(node1.Value.Trim(), out SelectedIndex);
                        break;
                    case "name":
                        Title = node1.Value;
                        break;
                    case "orientation":
                        ChildNodeName = node1.Value.ToLower();
                        switch (ChildNodeName)
                        {
                            case "horizontal":
                                radioPicker.Orientation = StackOrientation.Horizontal;
                                break;
                            case "vertical":
                                radioPicker.Orientation = StackOrientation.Vertical;
                                break;
                        }
                        break;
                }
            }
            // Only children named "item", in any casing, are read; other children are ignored.
            foreach (XmlNode childnode in node.ChildNodes)
            {
                string ChildNodeName;
                ChildNodeName = childnode.Name.ToLower();
                if (ChildNodeName == "item")
                {
                    String value = "";
                    String labelname = "";
                    foreach (XmlNode node2 in childnode.Attributes)
                    {
                        ChildNodeName = node2.LocalName.ToLower();
                        switch (ChildNodeName)
                        {
                            case "text":
                                labelname = node2.Value;
                                break;
                            case "code":
                                value = node2.Value;
                                break;
                        }
                    }
                    // Items without text are dropped. A missing Code falls back to the text, so
                    // Text="Yes" alone gives code "Yes". A repeated text keeps its first position
                    // but takes the later code.
                    if (labelname.Length > 0)
                    {
                        if (value.Length < 1) value = labelname;
                        if (items.ContainsKey(labelname))
                        {
                            items[labelname] = value;
                        }
                        else
                        {
                            items.Add(labelname, value);
                        }
                    }
                }
            }
            // An empty group still shows one placeholder entry, so the control never has zero
            // items.
            if (items.Count == 0)
            {
                items.Add("Missing Items", "Missing Items");
            }
            // Items are set before SelectedIndex so that the index refers to the populated list.
            radioPicker.SetValue(items);
            radioPicker.SelectedIndex = SelectedIndex;
            if (Title.Length > 0)
            {
                radioPicker.Name = Title;
                page.addView(Title, radioPicker);
            }

            return radioPicker;
        }

        /// <summary>
        /// Builds an XLabs-style check box with black text by default. Its checked state, text,
        /// colours and bindings come from attributes, and changes are routed to page.OnCheck
        /// exactly once.
        /// </summary>
        private VC_CheckBox getCheckBox(XmlNode node, Page page)
        {
            ExtraSetting(node, page);
            VC_CheckBox checkBox = new VC_CheckBox
            {
                TextColor = Color.Black
            };
            checkBox = (VC_CheckBox)setCommonAttributes(checkBox, node, page);
            var Title = "";
            foreach (XmlNode childnode in node.Attributes)
            {
                String ChildNodeName;
                switch (childnode.LocalName.ToLower())
                {

                    // SendState="true", in any casing, sets the flag; any other value clears it.
                    case "sendstate":
                        checkBox.SendStateValue = string.Compare(childnode.Value, "true", true) == 0;
                        break;
                    case "value":
                    case "code":
                        checkBox.value = childnode.Value;
                        break;
                    // Only "true", in any casing, checks the box. Checked="yes" or Checked="1"
                    // leaves it unchecked.
                    case "checked":
                        ChildNodeName = childnode.Value.ToLower();
                        switch (ChildNodeName)
                        {
                            case "true":
                                checkBox.Checked = true;
                                break;
                            case "false":
                            default:
                                checkBox.Checked = false;
                                break;
                        }
                        break;
                    // The handler added here is removed and added again after the loop, so naming
                    // the box does not cause a double subscription.
                    case "name":
                        Title = childnode.Value;
                        checkBox.CheckedChanged += page.OnCheck;
                        checkBox.name = Title;
                        break;
                    case "backgroundcolor":
                        checkBox.BackgroundColor = getColor(childnode.Value);
                        break;
                    // All three texts get the same value, so the label does not change when the
                    // box is toggled unless TextProperty binds CheckedText.
                    case "text":
                        checkBox.DefaultText = childnode.Value;
                        checkBox.CheckedText = childnode.Value;
                        checkBox.UncheckedText = childnode.Value;
                        break;
                    case "textcolor":
                        checkBox.TextColor = getColor(childnode.Value);
                        break;
                    case "fontweight":
                        checkBox.SetBinding(Label.FontAttributesProperty, childnode.Value);
                        break;
                    case "fontfamily":
                        checkBox.SetBinding(Label.FontFamilyProperty, childnode.Value);
                        break;
                    case "font":
                    case "fontsize":
                        try
                        {
                            double temp = checkBox.FontSize;
                            if (double.TryParse(childnode.Value, out temp))
                            {
                                checkBox.FontSize = temp;
                            }
                        }
                        catch (Exception e)
                        {
                            GarneLorMods.Utilities.Log("Class LayoutFactory", "method getCheckBox->FontSize/Font Page name: " + page.Name, e, true, "Page name: " + page.Name);
                        }
                        break;
                    case "bind":
                        //these will bind the value from a DSO
                        if (!string.IsNullOrEmpty(childnode.Value))
                        {
                            checkBox.SetBinding(BindableObject.BindingContextProperty, childnode.Value);
                            checkBox.SetBinding(BindableObject.BindingContextProperty, childnode.Value);
                            checkBox.SetBinding(BindableObject.BindingContextProperty, childnode.Value);
                        }

                        break;
                    case "textproperty":
                        checkBox.SetBinding(XLabs.Forms.Controls.CheckBox.CheckedTextProperty, childnode.Value);
                        break;
                }
            }
            // Removing then adding leaves exactly one subscription: the removal cancels the one
            // added under Name, and for an unnamed box the removal does nothing.
            checkBox.CheckedChanged -= page.OnCheck;
            checkBox.CheckedChanged += page.OnCheck;
            page.addView(Title, checkBox);
            return checkBox;
        }

        /// <summary>
        /// Builds a one-cell grid holding an underline image with a hint-coloured label on top,
        /// using the label attributes of the same element. Any failure while building the label or
        /// image is logged, and the grid is returned with whatever was added.
        /// </summary>
        private Grid getPickerLabel(XmlNode node, Page page)
        {
            ExtraSetting(node, page);
            var layout = new Grid();
            layout = (Grid)setCommonAttributes(layout, node, page);
            // A single star row and column make the label and image share cell 0,0 and fill the
            // grid.
            var rowDefinition = new RowDefinition();
            rowDefinition.Height = GridLength.Star;
            layout.RowDefinitions.Add(rowDefinition);
            var columnDefinition = new ColumnDefinition();
            columnDefinition.Width = GridLength.Star;
            layout.ColumnDefinitions.Add(columnDefinition);
            try
            {
                // The label is built from this same element, so it is also registered on the page
                // under the element's Name, and ExtraSetting runs a second time for the same node.
                var label = getLabel(node, page);//gets label with the node 
                // DefaultText and DefaultColor keep the hint text and hint colour as the label's
                // default values.
                label.DefaultText = label.Text;
                label.DefaultColor = TextHintColor;
                label.TextColor = getColor(TextHintColor);
                label.SetValue(Grid.RowSpacingProperty, "0");
                label.SetValue(Grid.ColumnSpacingProperty, "0");
                label.SetValue(Grid.RowProperty, "0");
                label.SetValue(Grid.RowSpanProperty, "0");
                // The typed Grid calls set row 0, column 0 and spans of 1, the same cell as the
                // underline image.
                Grid.SetRowSpan(label, 1);
                Grid.SetRow(label, 0);
                label.SetValue(Grid.ColumnSpanProperty, "0");
                label.SetValue(Grid.ColumnProperty, "0");
                Grid.SetColumn(label, 0);
                Grid.SetColumnSpan(label, 1);
                var imageUnderLine = new VC_Image();
                // The underline is cached per app ID under the fixed name "underLine", so every
                // picker label of the same app shares one ImageSource.
                if (ImageCache.ContainsKey(page.getAppID() + "underLine"))
                {
                    imageUnderLine.Source = ImageCache[page.getAppID() + "underLine"];
                    imageUnderLine.MinimumHeightRequest = 50;
                    imageUnderLine.MinimumWidthRequest = 50;
                }
                else
                {
                    DatabaseHelper pdb = DatabaseHelper.Instance;
                    if (pdb.hasImage(page.getAppID(), "underLine"))
                    {
                        try
                        {
                            // The database stores the image as base64. The stream factory builds a
                            // new MemoryStream on each call, so the cached ImageSource can be read
                            // again by later views.
                            string data = pdb.getimage(page.getAppID(), "underLine");
                            byte[] imageAsBytes = Convert.FromBase64String(data);
                            ImageCache.Add(page.getAppID() + "underLine", ImageSource.FromStream(() => new MemoryStream(imageAsBytes)));
                            imageUnderLine.Source = ImageCache[page.getAppID() + "underLine"];
                            imageUnderLine.MinimumHeightRequest = 50;
                            imageUnderLine.MinimumWidthRequest = 50;
                        }
                        catch (Exception e)
                        {
                            GarneLorMods.Utilities.Log("Class LayoutFactory", "method getPickerLabel->Exception converting image on picker Page name: " + page.Name, e, true, "Page name: " + page.Name);
                        }
                    }
                }
                // Fill stretches the underline to the requested width. Before layout, label.Width
                // is -1, so the request here is 19.
                imageUnderLine.Aspect = Aspect.Fill;
                imageUnderLine.WidthRequest = label.Width + 20d;
                imageUnderLine.MinimumWidthRequest = label.Width + 20d;
                imageUnderLine.SetValue(Grid.RowProperty, 0);
                Grid.SetRow(imageUnderLine, 0);
                imageUnderLine.SetValue(Grid.ColumnProperty, 0);
                Grid.SetColumn(imageUnderLine, 0);
                // The image is added first and the label second, so the label is drawn above the
                // underline.
                layout.Children.Add(imageUnderLine);
                layout.Children.Add(label);
            }
            catch (Exception e)
            {
                GarneLorMods.Utilities.Log("Class LayoutFactory", "method getPickerLabel->label Page name: " + page.Name, e, true, "Page name: " + page.Name);
            }
            return layout;
        }

        /// <summary>
        /// Same attribute handling as getLabel, applied to a VC_9pLabel. Attribute names are
        /// matched case-sensitively, for example "Text" and "FontSize", except "mobilefont", which
        /// must be lower-case.
        /// </summary>
        private VC_9pLabel get9pLabel(XmlNode node, Page page)
        {
            ExtraSetting(node, page);
            var label = new VC_9pLabel();
            bool fontSet = false;
            double fixFontSize = 10;
            label = (VC_9pLabel)setCommonAttributes(label, node, page);
            string title = "";
            foreach (XmlNode childnode in node.Attributes)
            {
                String ChildNodeName;
                // LocalName is not lower-cased here, so text="..." in lower case is ignored while
                // Text="..." is applied. Common attributes have already been handled
                // case-insensitively by setCommonAttributes.
                switch (childnode.LocalName)
                {
                    case "IsBeacon":
                        if (Settings.EstimoteConfig == Settings.ESTIMOTE_NONE)
                        {
                            label.IsVisible = false;
                        }
                        break;
                    case "Padding":
                        string[] values = childnode.Value.Trim().Split(',');
                        try
                        {
                            if (values.Length > 2)
                            {
                                label.Margin = new Thickness(
                                    int.Parse(values[0]),
                                    int.Parse(values[1]),
                                    int.Parse(values[2]),
                                    int.Parse(values[3]));
                            }
                            else
                            {
                                label.Margin = new Thickness(4, 4, 4, 4);
                            }
                        }
                        catch
                        {
                            label.Margin = new Thickness(4, 4, 4, 4);
                        }
                        break;
                    case "Name":
                        title = childnode.Value;
                        var gesture = new TapGestureRecognizer();
                        gesture.Tapped += page.OnTapped;
                        label.GestureRecognizers.Add(gesture);
                        label.name = title;
                        break;
                    case "VerticalTextAlignment":
                        // Starts from Start, so an unrecognised value such as "middle" still
                        // resets the alignment rather than keeping an earlier one.
                        label.VerticalTextAlignment = TextAlignment.Start;
                        ChildNodeName = childnode.Value.ToLower();
                        switch (ChildNodeName)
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
                    case "HorizontalTextAlignment":
                        // The value is not lower-cased here, unlike the vertical case, so only
                        // lower-case "center", "end" and "start" match. Any other casing leaves
                        // Start.
                        label.HorizontalTextAlignment = TextAlignment.Start;
                        ChildNodeName = childnode.Value;
                        switch (ChildNodeName)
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
                    case "BackgroundColor":
                        label.BackgroundColor = getColor(childnode.Value);
                        break;
                    case "Text":
                        label.Text = childnode.Value;
                        label.DefaultText = childnode.Value;
                        break;
                    case "TextColor":
                        label.UpdateTextColor = childnode.Value;
                        label.TextColor = getColor(childnode.Value);
                        break;
                    case "FontWeight":
                        label.SetBinding(Label.FontAttributesProperty, childnode.Value);
                        break;
                    case "FontFamily":
                        label.SetBinding(Label.FontFamilyProperty, childnode.Value);
                        label.FontFamily = childnode.Value;
                        break;
                    //this is to support mobile fonts for checkboxes however this type of action is a risky way of doing things..  
                    case "mobilefont":
                        // Records a fixed size that is applied only on tablets after all
                        // attributes are read, so it wins over FontSize regardless of attribute
                        // order.
                        fontSet = true;
                        try
                        {
                            if (double.TryParse(childnode.Value, out fixFontSize))
                            {
                                Log.Debug("Font size SET! {0}", fixFontSize);
                            }
                        }
                        catch (Exception e)
                        {
                            GarneLorMods.Utilities.Log("Error class LayoutQuestionFacyory", "Method getLabel->font/fontSize", e, true, "");
                        }
                        break;
                    case "Font":
                    case "FontSize":
                        // FontSize is both bound and set directly. FontSize="18" sets 18 at once,
                        // while the binding to path "18" only matters if a binding context later
                        // supplies that path.
                        label.SetBinding(Label.FontSizeProperty, childnode.Value);
                        try
                        {
                            double temp = label.FontSize;
                            if (double.TryParse(childnode.Value, out temp))
                            {
                                label.FontSize = temp;
                            }
                        }
                        catch (Exception e)
                        {
                            GarneLorMods.Utilities.Log("Class LayoutFactory", "method getLabel->FontSize Page name: " + page.Name, e, true, "Page name: " + page.Name);
                        }
                        break;
                    case "Bind":
                        // Continue moves to the next attribute, which here has the same effect as
                        // break. An empty Bind is skipped, while Bind="Name" binds the text to
                        // Item.Name.
                        if (string.IsNullOrEmpty(childnode.Value)) continue;
                        //these will bind the text for the label from a DSO
                        string binding = "Item." + childnode.Value;
                        label.SetBinding(Label.TextProperty, binding);
                        break;
                    case "BindFontSize":
                        if (string.IsNullOrEmpty(childnode.Value)) continue;
                        //these will bind the font size for the label from a DSO
                        string binding4 = "Item." + childnode.Value;
                        label.SetBinding(Label.FontSizeProperty, binding4);
                        break;
                    case "TextProperty":
                        // Bold, italic and none set font attributes. Any other value is taken as a
                        // binding path for the text, so TextProperty="Title" binds Text to Title.
                        switch (childnode.Value.ToLower())
                        {
                            case "bold":
                                label.FontAttributes = FontAttributes.Bold;
                                break;
                            case "italic":
                                label.FontAttributes = FontAttributes.Italic;
                                break;
                            case "none":
                                label.FontAttributes = FontAttributes.None;
                                break;
                            default:
                                label.SetBinding(Label.TextProperty, childnode.Value);
                                break;
                        }
                        break;
                }
            }
            // this sets the font size back if it was set
            if (fontSet && Device.Idiom == TargetIdiom.Tablet)
            {
                // With mobilefont="14" and FontSize="20", a tablet ends at 14 and a phone keeps
                // 20.
                label.FontSize = fixFontSize;
            }
            page.addView(title, label);
            return label;
        }

        /// <summary>
        /// Builds a VC_Label with the same attribute rules as get9pLabel: case-sensitive attribute
        /// names, taps routed to page.OnTapped when named, and a tablet-only fixed font size. It is
        /// registered under Name, which may be empty.
        /// </summary>
        private VC_Label getLabel(XmlNode node, Page page)
        {
            ExtraSetting(node, page);
            var label = new VC_Label();
            bool fontSet = false;
            double fixFontSize = 10;
            label = (VC_Label)setCommonAttributes(label, node, page);
            string title = "";
            foreach (XmlNode childnode in node.Attributes)
            {
                String ChildNodeName;
                switch (childnode.LocalName)
                {
                    case "IsBeacon":
                        if (Settings.EstimoteConfig == Settings.ESTIMOTE_NONE)
                        {
                            label.IsVisible = false;
                        }
                        break;
                    case "Padding":
                        string[] values = childnode.Value.Trim().Split(',');
                        try
                        {
                            if (values.Length > 2)
                            {
                                label.Margin = new Thickness(
                                    int.Parse(values[0]),
                                    int.Parse(values[1]),
                                    int.Parse(values[2]),
                                    int.Parse(values[3]));
                            }
                            else
                            {
                                label.Margin = new Thickness(4, 4, 4, 4);
                            }
                        }
                        catch
                        {
                            label.Margin = new Thickness(4, 4, 4, 4);
                        }
                        break;
                    // Only named labels get a tap recognizer, so unnamed labels never call
                    // page.OnTapped.
                    case "Name":
                        title = childnode.Value;
                        var gesture = new TapGestureRecognizer();
                        gesture.Tapped += page.OnTapped;
                        label.GestureRecognizers.Add(gesture);
                        label.name = title;
                        break;
                    case "VerticalTextAlignment":
                        label.VerticalTextAlignment = TextAlignment.Start;
                        ChildNodeName = childnode.Value.ToLower();
                        switch (ChildNodeName)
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
                    case "HorizontalTextAlignment":
                        label.HorizontalTextAlignment = TextAlignment.Start;
                        ChildNodeName = childnode.Value;
                        switch (ChildNodeName)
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
                    case "BackgroundColor":
                        label.BackgroundColor = getColor(childnode.Value);
                        break;
                    case "Text":
                        label.Text = childnode.Value;
                        label.DefaultText = childnode.Value;
                        break;
                    case "TextColor":
                        label.UpdateTextColor = childnode.Value;
                        label.TextColor = getColor(childnode.Value);
                        break;
                    case "FontWeight":
                        label.SetBinding(Label.FontAttributesProperty, childnode.Value);
                        break;
                    case "FontFamily":
                        label.SetBinding(Label.FontFamilyProperty, childnode.Value);
                        label.FontFamily = childnode.Value;
                        break;
                    //this is to support mobile fonts for checkboxes however this type of action is a risky way of doing things..  
                    case "mobilefont":
                        fontSet = true;
                        try
                        {
                            if (double.TryParse(childnode.Value, out fixFontSize))
                            {
                                Log.Debug("Font size SET! {0}", fixFontSize);
                            }
                        }
                        catch (Exception e)
                        {
                            GarneLorMods.Utilities.Log("Error class LayoutQuestionFacyory", "Method getLabel->font/fontSize", e, true, "");
                        }
                        break;
                    case "Font":
                    case "FontSize":
                        label.SetBinding(Label.FontSizeProperty, childnode.Value);
                        try
                        {
                            double temp = label.FontSize;
                            if (double.TryParse(childnode.Value, out temp))
                            {
                                label.FontSize = temp;
                            }
                        }
                        catch (Exception e)
                        {
                            GarneLorMods.Utilities.Log("Class LayoutFactory", "method getLabel->FontSize Page name: " + page.Name, e, true, "Page name: " + page.Name);
                        }
                        break;
                    // The "Item." prefix makes the path relative to the binding context's Item,
                    // matching how grids and images bind.
                    case "Bind":
                        if (string.IsNullOrEmpty(childnode.Value)) continue;
                        //these will bind the text for the label from a DSO
                        string binding = "Item." + childnode.Value;
                        label.SetBinding(Label.TextProperty, binding);
                        break;
                    case "BindFontSize":
                        if (string.IsNullOrEmpty(childnode.Value)) continue;
                        //these will bind the font size for the label from a DSO
                        string binding4 = "Item." + childnode.Value;
                        label.SetBinding(Label.FontSizeProperty, binding4);
                        break;
                    case "TextProperty":
                        switch (childnode.Value.ToLower())
                        {
                            case "bold":
                                label.FontAttributes = FontAttributes.Bold;
                                break;
                            case "italic":
                                label.FontAttributes = FontAttributes.Italic;
                                break;
                            case "none":
                                label.FontAttributes = FontAttributes.None;
                                break;
                            default:
                                label.SetBinding(Label.TextProperty, childnode.Value);
                                break;
                        }
                        break;
                }
            }
            // this sets the font size back if it was set
            if (fontSet && Device.Idiom == TargetIdiom.Tablet)
            {
                label.FontSize = fixFontSize;
            }
            page.addView(title, label);
            return label;
        }

        /// <summary>
        /// Turns a ColumnDefinition element's Width into a GridLength. "Auto" gives Auto, "*" gives
        /// one star, "2*" gives two stars, "120" gives 120 absolute units, and any other text gives
        /// Auto. The attribute name is matched case-sensitively, so width="..." is ignored.
        /// </summary>
        private ColumnDefinition addColumnDefinition(XmlNode childnode)
        {
            ColumnDefinition cd = new ColumnDefinition();
            if (childnode.Name.Equals("ColumnDefinition"))
            {
                foreach (XmlNode cdAttributes in childnode.Attributes)
                {
                    String ChildNodeName = cdAttributes.Name;
                    switch (ChildNodeName)
                    {
                        case "Width":
                            if (cdAttributes.Value.Equals("Auto"))
                            {
                                cd.Width = GridLength.Auto;
                            }
                            else if (cdAttributes.Value.Equals("*"))
                            {
                                cd.Width = new GridLength(1, GridUnitType.Star);
                            }
                            else if (cdAttributes.Value.ToLower().Contains("*"))
                            {
                                double height;
                                if (double.TryParse(cdAttributes.Value.Trim().Remove(cdAttributes.Value.Trim().Length - 1), out height))
                                {
                                    cd.Width = new GridLength(height, GridUnitType.Star);
                                }
                            }
                            else
                            {
                                // The plain number is parsed as written, so "120" becomes an
                                // absolute 120, and text such as "wide" falls back to Auto.
                                double d;
                                if (double.TryParse(cdAttributes.Value, out d))
                                {
                                    cd.Width = new GridLength(d, GridUnitType.Absolute);
                                }
                                else
                                {
                                    cd.Width = GridLength.Auto;
                                }
                            }
                            break;
                    }
                }
            }
            return cd;
        }

        /// <summary>
        /// Row counterpart of addColumnDefinition, with the same rules applied to "Height": "Auto",
        /// "*", "n*", a plain number, or Auto for anything else.
        /// </summary>
        private RowDefinition addRowDefinitions(XmlNode childnode)
        {
            RowDefinition rd = new RowDefinition();
            if (childnode.Name.Equals("RowDefinition"))
            {
                foreach (XmlNode rdAttributes in childnode.Attributes)
                {
                    String ChildNodeName = rdAttributes.Name;
                    switch (ChildNodeName)
                    {
                        case "Height":
                            if (rdAttributes.Value.Equals("Auto"))
                            {
                                rd.Height = GridLength.Auto;
                            }
                            else if (rdAttributes.Value.Equals("*"))
                            {
                                rd.Height = new GridLength(1, GridUnitType.Star);
                            }
                            else if (rdAttributes.Value.ToLower().Contains("*"))
                            {
                                double height;
                                if (double.TryParse(rdAttributes.Value.Trim().Remove(rdAttributes.Value.Trim().Length - 1), out height))
                                {
                                    rd.Height = new GridLength(height, GridUnitType.Star);
                                }
                            }
                            else
                            {
                                double d;
                                if (double.TryParse(rdAttributes.Value, out d))
                                {
                                    rd.Height = new GridLength(d, GridUnitType.Absolute);
                                }
                                else
                                {
                                    rd.Height = GridLength.Auto;
                                }
                            }
                            break;
                    }
                }
            }
            return rd;
        }

        /// <summary>
        /// Builds a white picker that reports selection changes to page.OnPickerClicked. Options
        /// are not read from the XML, and items are expected to be supplied later through the
        /// registered name.
        /// </summary>
        private Picker getPicker(XmlNode node, Page page)
        {
            ExtraSetting(node, page);
            VC_Picker picker = new VC_Picker();
            picker.BackgroundColor = Color.White;
            picker = (VC_Picker)setCommonAttributes(picker, node, page);
            bool IsDevOnly = false;
            string Title = "";
            foreach (XmlNode childnode in node.Attributes)
            {
                switch (childnode.LocalName.ToLower())
                {
                    case "dev":
                        IsDevOnly = true;
                        break;
                    // Mandatory highlights the picker with a pale yellow background. It overrides
                    // any background from setCommonAttributes, because this loop runs after it.
                    case "mandatory":
                        picker.BackgroundColor = getColor("#ffff99");
                        break;
                    case "hide":
                        picker.IsVisible = false;
                        break;
                    case "title":
                        picker.Title = childnode.Value;
                        break;
                    case "name":
                        Title = childnode.Value;
                        picker.name = childnode.Value;
                        break;
                    // Only a "false" value disables the picker; any other value leaves it as it
                    // was.
                    case "enable":
                        if (GarnelorXamarinApplication.strEq(childnode.Value, "false", true))
                        {
                            picker.IsEnabled = false;
                        }
                        break;
                }
            }
            // Subscribed after setup, so setting properties above does not trigger the page
            // handler.
            picker.SelectedIndexChanged += page.OnPickerClicked;
            page.addView(Title, picker);
            // The picker is registered before it is hidden, so page code can still find a dev-only
            // picker by name.
            if ((!Settings.IsGarneLorDev) && IsDevOnly)
            {
                picker.IsEnabled = false;
                picker.IsVisible = false;
            }
            return picker;
        }

        /// <summary>
        /// This function will create a search bar
        /// </summary>
        /// <returns>The search Bar control.</returns>
        /// <param name="node">Node.</param>
        /// <param name="page">Page.</param>
        private VC_SearchBar getSearchBar(XmlNode node, Page page)
        {
            // Builds a search bar that sends text changes to page.OnChangeSearch and the search
            // key to page.OnSearch. Leaving the bar after emptying it calls page.EnterPressed with
            // the bar's name.
            ExtraSetting(node, page);
            VC_SearchBar sb = new VC_SearchBar();
            sb.BackgroundColor = Color.White;
            var Title = "";
            sb = (VC_SearchBar)setCommonAttributes(sb, node, page);
            sb.TextChanged += page.OnChangeSearch;
            sb.SearchButtonPressed += page.OnSearch;
            // Runs only when focus leaves the bar. With Text null it does nothing; with empty text
            // on a named bar it calls EnterPressed, so clearing the box acts like submitting an
            // empty search. Any exception is logged rather than thrown into the UI event.
            sb.Unfocused += (s2, e2) =>
            {
                try
                {
                    if (sb == null)
                    {
                        return;
                    }
                    if (sb.Text == null)
                    {
                        return;
                    }
                    if (sb.Text.Length == 0)
                    {
                        if (!string.IsNullOrEmpty(sb.name))
                        {
                            page.EnterPressed(sb.name);
                        }
                    }
                }
                catch (Exception ex)
                {
                    GarneLorMods.Utilities.Log(ex, "");
                }
            };
            foreach (XmlNode childnode in node.Attributes)
            {
                switch (childnode.LocalName.ToLower())
                {
                    case "textcolor":
                        sb.TextColor = getColor(childnode.Value);
                        break;
                    case "text":
                        sb.Text = childnode.Value;
                        break;
                    case "name":
                        Title = childnode.Value;
                        sb.name = childnode.Value;
                        break;
                    // Title and PlaceholderText both set the placeholder; when both are present,
                    // the later attribute wins.
                    case "title":
                    case "placeholdertext":
                        sb.Placeholder = childnode.Value;
                        break;
                }
            }
            page.addView(Title, sb);
            return sb;
        }

        /// <summary>
        /// Builds a text entry with a text keyboard. Completion goes to page.OnEnterPressed and
        /// text changes to page.OnChange. It is registered only when named, and attribute order
        /// affects the final text and keyboard.
        /// </summary>
        private VC_Entry getTextField(XmlNode node, Page page)
        {
            ExtraSetting(node, page);
            VC_Entry text = new VC_Entry();
            text.Keyboard = Keyboard.Text;
            var Title = "";
            text = (VC_Entry)setCommonAttributes(text, node, page);
            // Subscribed before the attribute loop, but Completed only fires on user input, so
            // setting text below does not trigger it.
            text.Completed += page.OnEnterPressed;
            // Starting from an empty string lets the Text attribute append safely. Title="Dr "
            // followed by Text="Smith" gives "Dr Smith", while Text first and Title second leaves
            // just the Title value.
            text.Text = "";
            foreach (XmlNode childnode in node.Attributes)
            {
                string ChildNodeName = childnode.LocalName.ToLower();
                switch (ChildNodeName)
                {
                    case "mod":
                        // The generic mod has already run inside setCommonAttributes; this applies
                        // the entry-specific mod and may return a different entry.
                        text = QuickMod.SetEntryMod(childnode.Value.Trim(), text);
                        break;
                    case "mandatory":
                        text.BackgroundColor = getColor("#ffff99");
                        break;
                    case "title":
                        text.Text = childnode.Value;
                        break;
                    case "text":
                        text.Text += childnode.Value;
                        break;
                    case "name":
                        Title = childnode.Value;
                        text.name = childnode.Value;
                        break;
                    case "placeholder":
                    case "placeholdertext":
                        // Placeholder and Title get the same value; GetAdvanceEntry later shows
                        // Title as its floating label.
                        text.Placeholder = text.Title = ChildNodeName = childnode.Value;
                        break;
                    // Presence alone makes the field a password field, with a plain keyboard and
                    // the show/hide effect resolved by its registered name.
                    case "ispassword":
                        text.IsPassword = true;
                        text.Keyboard = Keyboard.Plain;
                        text.Effects.Add(Effect.Resolve("LandeTec.Effects.ShowHidePassEffect"));
                        break;
                    case "font":
                    case "fontsize":
                        text.SetBinding(Label.FontSizeProperty, childnode.Value);
                        try
                        {
                            double temp = text.FontSize;
                            if (double.TryParse(childnode.Value, out temp))
                            {
                                text.FontSize = temp;
                            }
                        }
                        catch (Exception e)
                        {
                            GarneLorMods.Utilities.Log("Class LayoutFactory", "method getTextField->FontSize Page name: " + page.Name, e, true, "Page name: " + page.Name);
                        }
                        break;
                    // A Keyboard attribute is ignored once IsPassword is set, so IsPassword placed
                    // before Keyboard keeps the plain keyboard. Placed after Keyboard, it
                    // overrides it with the plain keyboard anyway.
                    case "keyboard":
                        if (!text.IsPassword)
                        {
                            text.SetKeyboard(childnode.Value.ToLower());
                        }
                        break;
                }
            }
            // Unnamed entries are not registered, but they still report edits through
            // page.OnChange.
            if (Title.Length > 0)
            {
                page.addView(Title, text);
            }
            // Subscribed last, so the initial Text and Title values do not reach page.OnChange.
            text.TextChanged += page.OnChange;
            return text;
        }

        /// <summary>
        /// Builds an editor inside a grey 1-unit border layout. The editor is registered under Name
        /// and the border under Name + "~Wrap"; the border is what the parent receives.
        /// </summary>
        private VC_StackLayout getEditor(XmlNode node, Page page)
        {
            ExtraSetting(node, page);
            VC_StackLayout stackLayout = new VC_StackLayout();
            VC_Editor editor = new VC_Editor();
            editor.Keyboard = Keyboard.Text;
            editor.IsEnabled = true;
            editor.IsVisible = true;
            editor.HeightRequest = 100;
            var name = "";
            // The editor gets the common attributes first, so a height attribute replaces the
            // default request of 100.
            editor = (VC_Editor)setCommonAttributes(editor, node, page);
            // Fixed after the common attributes, so a margin attribute from the XML does not reach
            // the editor; it applies to the wrapper instead.
            editor.Margin = new Thickness(1, 1, 1, 1);
            editor.TextChanged += page.OnChangeEditor;
            editor.VerticalOptions = editor.HorizontalOptions = LayoutOptions.FillAndExpand;
            foreach (XmlNode childnode in node.Attributes)
            {
                string ChildNodeName;
                switch (childnode.LocalName.ToLower())
                {
                    case "mod":
                        editor = QuickMod.SetEditMod(childnode.Value.Trim(), editor);
                        break;
                    case "mandatory":
                        editor.BackgroundColor = getColor("#ffff99");
                        break;
                    // Only "true" keeps the editor enabled. Enabled="yes" or any other value
                    // disables it.
                    case "enabled":
                        ChildNodeName = childnode.Value.ToLower();
                        switch (ChildNodeName)
                        {
                            case "true":
                                editor.IsEnabled = true;
                                break;
                            case "false":
                            default:
                                editor.IsEnabled = false;
                                break;
                        }
                        break;
                    case "title":
                        editor.Text = ChildNodeName = childnode.Value;
                        break;
                    case "placeholdertext":
                        editor.Title = childnode.Value;
                        break;
                    case "textproperty":
                        editor.SetBinding(Editor.TextProperty, childnode.Value);
                        break;
                    case "text":
                        editor.SetValue(Editor.TextProperty, childnode.Value);
                        break;
                    case "name":
                        name = childnode.Value;
                        editor.name = name;
                        break;
                    case "content":
                        editor.Text = childnode.Value;
                        break;
                    case "font":
                    case "fontsize":
                        editor.SetBinding(Label.FontSizeProperty, childnode.Value);
                        try
                        {
                            double temp = editor.FontSize;
                            if (double.TryParse(childnode.Value, out temp))
                            {
                                editor.FontSize = temp;
                            }
                        }
                        catch (Exception e)
                        {
                            GarneLorMods.Utilities.Log("Class LayoutFactory", "method getEditor->FontSize Page name: " + page.Name, e, true, "Page name: " + page.Name);
                        }
                        break;
                    case "keyboard":
                        editor.SetKeyboard(childnode.Value.ToLower());
                        break;
                }
            }
            // GetAdvanceEditor looks up this registration by name to find the editor, so the name
            // must match the wrapper's name.
            page.addView(name, editor);
            stackLayout.Children.Add(editor);
            // Common attributes go on the wrapper too, but the size requests set just below
            // replace its height and width.
            stackLayout = (VC_StackLayout)setCommonAttributes(stackLayout, node, page);
            // Adds 2 to the editor's request so the 1-unit padding shows on both sides. A height
            // of 150 gives a wrapper height of 152.
            stackLayout.HeightRequest = (editor.HeightRequest + 2) ;
            stackLayout.WidthRequest = editor.WidthRequest + 2;
            stackLayout.MinimumHeightRequest = editor.MinimumHeightRequest + 2;
            stackLayout.MinimumWidthRequest = editor.MinimumWidthRequest + 2;
            stackLayout.BackgroundColor = Color.FromHex("#d3d3d3");
            stackLayout.Padding = new Thickness(1, 1, 1, 1);
            stackLayout.name = name;
            // The wrapper's name gets the WRAP_VIEW suffix, so a name of "notes" registers
            // "notes~Wrap".
            page.addView(name + WRAP_VIEW, stackLayout);
            stackLayout.OldWidth = stackLayout.Width;
            stackLayout.OldHeight = stackLayout.Height;
            return stackLayout;
        }

        /// <summary>
        /// This function creates an empty table view for a list
        /// </summary>
        /// <returns>The check list view Table View.</returns>
        /// <param name="node">Node.</param>
        /// <param name="page">Page.</param>
        private TableView getCheckListView(XmlNode node, Page page)
        {
            // Creates a form-style TableView with one empty section, which page code fills later
            // through its registered name. Attribute names here are matched case-sensitively.
            ExtraSetting(node, page);
            // The TableRoot is created with its section before the TableView, so the view starts
            // with a section ready to receive cells.
            TableRoot tRoot = new TableRoot();
            var section = new TableSection();
            tRoot.Add(section);
            var tableView = new TableView();
            TableView checkListView = new TableView
            {
                HasUnevenRows = true,
                Intent = TableIntent.Form,
                Root = tRoot
            };
            checkListView = (TableView)setCommonAttributes(checkListView, node, page);
            var Title = "";
            foreach (XmlNode childnode in node.Attributes)
            {
                switch (childnode.LocalName)
                {
                    case "Hide":
                        checkListView.IsVisible = false;
                        break;
                    case "Name":
                        Title = childnode.Value;
                        break;
                    case "SeparatorColor":
                        break;
                    default:
                        break;
                }
            }
            // Only names of two or more characters are registered.
            if (Title.Length > 1)
            {
                page.addView(Title, checkListView);
            }
            return checkListView;
        }

        /// <summary>
        /// Builds a two-row grid with a floating label above a text entry. The label shows the
        /// entry's placeholder text only while the entry has text.
        /// </summary>
        public Grid GetAdvanceEntry(XmlNode node, Page page)
        {
            Grid viewGrid = new Grid();
            viewGrid = (Grid)setCommonAttributes(viewGrid, node, page);
            RowDefinition rowDefinition = new RowDefinition()
            {
                Height = GridLength.Auto
            };
            viewGrid.RowDefinitions.Add(rowDefinition);
            rowDefinition = new RowDefinition()
            {
                Height = GridLength.Auto
            };
            viewGrid.RowDefinitions.Add(rowDefinition);
            ColumnDefinition columnDefinition = new ColumnDefinition();
            columnDefinition.Width = GridLength.Star;
            columnDefinition = new ColumnDefinition()
            {
                Width = GridLength.Auto
            };
            viewGrid.ColumnDefinitions.Add(columnDefinition);
            // getTextField applies the same element's common attributes to the entry, so
            // attributes such as Margin act on both the grid and the entry.
            var entryField = getTextField(node, page);
            // Created after getTextField, so its text is the entry's Title, which the Placeholder
            // attribute set. Without a placeholder the label text is null.
            entryField.DisplayLabel = new VC_Label()
            {
                Text = entryField.Title,
                TextColor = getColor(GARNELOR_BLUE_LIGHT),
                IsVisible = false,
                Margin = new Thickness(6, 0, 0, 0)
            };
            // Typing the first character shows the label, and deleting the last hides it again.
            // Text starts as "" from getTextField, so Length is always readable here.
            entryField.TextChanged += (object s, TextChangedEventArgs e) =>
            {
                VC_Entry entry = (VC_Entry)s;
                if (entry.Text.Length >= 1)
                {
                    entry.DisplayLabel.IsVisible = true;
                }
                else
                {
                    entry.DisplayLabel.IsVisible = false;
                }
            };
            // The entry goes in row 1 and column 0, below the label.
            entryField.SetValue(Grid.RowProperty, 1);
            Grid.SetRow(entryField, 1);
            entryField.SetValue(Grid.ColumnProperty, 0);
            Grid.SetColumn(entryField, 0);
            // The later Grid.SetRow call sets row 0, so the label ends in the top row above the
            // entry.
            entryField.DisplayLabel.SetValue(Grid.RowProperty, 1);
            Grid.SetRow(entryField.DisplayLabel, 0);
            entryField.DisplayLabel.SetValue(Grid.ColumnProperty, 0);
            Grid.SetColumn(entryField.DisplayLabel, 0);
            viewGrid.Children.Add(entryField);
            viewGrid.Children.Add(entryField.DisplayLabel);
            return viewGrid;
        }

        /// <summary>
        /// Editor counterpart of GetAdvanceEntry. It finds the editor through the page registration
        /// made in getEditor and gives it a floating 24-point label. If the page has no editor
        /// under that name, an empty grid is returned.
        /// </summary>
        public Grid GetAdvanceEditor(XmlNode node, Page page)
        {
            Grid viewGrid = new Grid();
            viewGrid = (Grid)setCommonAttributes(viewGrid, node, page);
            RowDefinition rowDefinition = new RowDefinition()
            {
                Height = GridLength.Auto
            };
            viewGrid.RowDefinitions.Add(rowDefinition);
            rowDefinition = new RowDefinition()
            {
                Height = GridLength.Auto
            };
            viewGrid.RowDefinitions.Add(rowDefinition);
            ColumnDefinition columnDefinition = new ColumnDefinition();
            columnDefinition.Width = GridLength.Star;
            columnDefinition = new ColumnDefinition()
            {
                Width = GridLength.Auto
            };
            viewGrid.ColumnDefinitions.Add(columnDefinition);
            // getEditor has already registered the editor under the wrapper's name, which is what
            // makes the lookup below work.
            VC_StackLayout stackLayout = getEditor(node, page);
            var name = stackLayout.name;
            // The cast assumes the registered view is the editor. Another control registered
            // earlier under the same name would make this cast throw.
            if (page.viewlist.ContainsKey(name))
            {
                VC_Editor entryField = (VC_Editor)page.viewlist[name];
                // Uses the editor's Title, which PlaceholderText sets, so an editor without that
                // attribute gets a label with no text.
                entryField.DisplayLabel = new VC_Label()
                {
                    Text = entryField.Title,
                    TextColor = getColor(GARNELOR_BLUE_LIGHT),
                    IsVisible = false,
                    FontSize = 24,
                    Margin = new Thickness(6, 0, 0, 0)
                };
                entryField.TextChanged += (object s, TextChangedEventArgs e) =>
                {
                    VC_Editor editor = (VC_Editor)s;
                    if (editor.Text.Length >= 1)
                    {
                        editor.DisplayLabel.IsVisible = true;
                    }
                    else
                    {
                        editor.DisplayLabel.IsVisible = false;
                    }
                };
                stackLayout.SetValue(Grid.RowProperty, 1);
                Grid.SetRow(stackLayout, 1);
                stackLayout.SetValue(Grid.ColumnProperty, 0);
                Grid.SetColumn(stackLayout, 0);
                entryField.DisplayLabel.SetValue(Grid.RowProperty, 1);
                Grid.SetRow(entryField.DisplayLabel, 0);
                entryField.DisplayLabel.SetValue(Grid.ColumnProperty, 0);
                Grid.SetColumn(entryField.DisplayLabel, 0);
                viewGrid.Children.Add(entryField);
                viewGrid.Children.Add(entryField.DisplayLabel);
            }
            return viewGrid;
        }

        /// <summary>
        /// You will probably never use getListView. It doesn't generate correct code
        /// for adding to a page. Use getStackLayoutListView instead.
        /// </summary>
        /// <returns>The list view.</returns>
        /// <param name="node">Node.</param>
        /// <param name="page">Page.</param>
        public VC_ListView<ListViewData> getListView(XmlNode node, Page page)
        {
            // Builds a grouped, uneven-row list view, storing the source node on the list. Taps go
            // to page.OnSelectionAsync unless the element has Static.
            ExtraSetting(node, page);
            VC_ListView<ListViewData> checkListView = new VC_ListView<ListViewData>
            {
                IsGroupingEnabled = true,
                HasUnevenRows = true
            };
            checkListView.VerticalOptions = LayoutOptions.FillAndExpand;
            checkListView.HorizontalOptions = LayoutOptions.FillAndExpand;
            checkListView.IsPullToRefreshEnabled = false;
            var target = checkListView;
            target.PropertyChanged += (object s, PropertyChangedEventArgs e) =>
            {
                if (s.GetType() == typeof(VC_ListView<ListViewData>))
                {
                }
            };
            // The list keeps its XML node, so it can read its template attributes after creation.
            target.Node = node;
            checkListView = (VC_ListView<ListViewData>)setCommonAttributes(target, node, page);
            var Title = "";
            bool NonStatic = true;
            foreach (XmlNode childnode in node.Attributes)
            {
                switch (childnode.LocalName.ToLower())
                {
                    // Pagination hooks the list's own Appearing method to ItemAppearing, so more
                    // items can load as rows come into view.
                    case "ispagination":
                        checkListView.ItemAppearing += checkListView.Appearing;
                        break;
                    // Writes straight into the list's TemplateHeight field. A value that does not
                    // parse writes 0.
                    case "templateheight":
                        int.TryParse(childnode.Value, out checkListView.TemplateHeight);
                        break;
                    // The comparison is case-sensitive, so only "false" in lower case disables
                    // scrolling.
                    case "scrollenabled":
                        if (string.Compare("false", childnode.Value, false) == 0)
                        {
                            checkListView.ScrollEnabled = false;
                        }
                        break;
                    // The attribute's presence turns grouping off, whatever its value; grouping is
                    // on by default.
                    case "isgrouped":
                        checkListView.IsGroupingEnabled = false;
                        break;
                    // Static lists skip the tap handler, so tapping a row does not reach
                    // page.OnSelectionAsync.
                    case "static":
                        NonStatic = false;
                        break;
                    case "hide":
                        checkListView.IsVisible = false;
                        break;
                    case "name":
                        Title = childnode.Value;
                        checkListView.Tag = Title;
                        break;
                    case "separatorcolor":
                        checkListView.SeparatorColor = getColor(childnode.Value);
                        break;
                    case "multiselect":
                        checkListView.IsMultiSelect = true;
                        break;
                }
            }
            // The tap handler is added after all attributes are read, so Static can come anywhere
            // in the element.
            if (NonStatic)
            {
                checkListView.ItemTapped += page.OnSelectionAsync;
            }
            if (Title.Length > 1)
            {
                page.addView(Title, checkListView);
            }
            // Grouped lists take their group header and index letter from each group's
            // FirstInitial property.
            if (checkListView.IsGroupingEnabled)
            {
                checkListView.GroupDisplayBinding = new Binding("FirstInitial");
                checkListView.GroupShortNameBinding = new Binding("FirstInitial");
            }
            return checkListView;
        }

        /// <summary>
        /// Wraps the list from getListView in a filling stack layout. The list is registered by its
        /// name, and the wrapper under name + "~Wrap", when the name has at least two characters.
        /// </summary>
        private VC_StackLayout getStacklayoutListView(XmlNode node, Page page)
        {
            ExtraSetting(node, page);
            VC_StackLayout parent = new VC_StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // getListView calls ExtraSetting and setCommonAttributes for this same node again. The
            // Contains checks in ExtraSetting keep the page lists free of duplicates, and both
            // list and wrapper receive the common attributes.
            VC_ListView<ListViewData> child = getListView(node, page);
            parent = (VC_StackLayout)setCommonAttributes(parent, node, page);
            // Set again after setCommonAttributes so the wrapper always fills its parent, whatever
            // alignment the XML gives.
            parent.VerticalOptions = LayoutOptions.FillAndExpand;
            parent.HorizontalOptions = LayoutOptions.FillAndExpand;
            var Title = "";
            foreach (XmlNode childnode in node.Attributes)
            {
                switch (childnode.LocalName.ToLower())
                {
                    case "name":
                        Title = childnode.Value;
                        break;
                }
            }
            parent.Children.Add(child);
            // Uses the same two-character rule as getListView, so a name either registers both
            // views or neither.
            if (Title.Length > 1)
            {
                page.addView(Title + WRAP_VIEW, parent);
            }
            parent.OldHeight = parent.Height;
            parent.OldWidth = parent.Width;
            return parent;
        }

        /// <summary>
        /// Builds a white-text button that sends clicks to page.OnButtonClicked. It applies mods,
        /// padding, margin, hide rules and a name-based command, then lets SetExtra reapply
        /// assessment visibility. The button is registered under Name, which may be empty.
        /// </summary>
        private VC_Button getButton(XmlNode node, Page page)
        {
            bool IsDevOnly = false;
            bool IsCorrespondenceSpecific = false;
            ExtraSetting(node, page);
            var Title = "";
            VC_Button view = new VC_Button();
            view.TextColor = Color.White;
            view = (VC_Button)setCommonAttributes(view, node, page);
            // Subscribed before attributes are read, but Clicked only fires on user taps, so setup
            // does not invoke the page handler.
            view.Clicked += page.OnButtonClicked;
            // Without a "height" attribute (HeightRequest still -1) this requests 49, as Height is
            // -1 before the first layout pass.
            view.HeightRequest = (view.HeightRequest < 0) ? view.Height + 50 : view.HeightRequest;
            foreach (XmlNode childnode in node.Attributes)
            {
                String ChildNodeName;

                ChildNodeName = childnode.LocalName.ToLower();
                switch (ChildNodeName)
                {
                    // Only sets a flag on the button; what it means is decided by code that reads
                    // LogicRequired.
                    case "logicrequired":
                        view.LogicRequired = true;
                        break;
                    case "correspondence":
                        IsCorrespondenceSpecific = true;
                        break;
                    case "font":
                    case "fontsize":
                        double temp = view.FontSize;
                        if (double.TryParse(childnode.Value, out temp))
                        {
                            view.FontSize = temp;
                        }
                        break;
                    case "dev":
                        IsDevOnly = true;
                        break;
                    case "mod":
                        view = QuickMod.SetButtonMod(childnode.Value.Trim(), view);
                        break;
                    case "textcolor":
                        view.TextColor = getColor(childnode.Value);
                        break;
                    case "hide":
                        view.IsVisible = false;
                        break;
                    case "fade":
                        view.FadeTo(0.5, 100);
                        break;
                    case "textproperty":
                        view.SetBinding(Button.TextProperty, childnode.Value);
                        break;
                    case "text":
                        view.Text = childnode.Value;
                        view.defaultText = view.Text;
                        break;
                    // Naming the button also gives it a command. Executing the command stores the
                    // name as CommandParameter, so a button named "save" ends up with
                    // CommandParameter "save".
                    case "name":
                        view.name = childnode.Value;
                        var temp1 = childnode;
                        // The lambda captures the attribute node rather than copying its value
                        // now, so it reads the node's Value each time the command runs.
                        view.Command = new Command((tag) =>
                        {
                            view.CommandParameter = temp1.Value;
                        });
                        Title = childnode.Value;
                        break;
                    case "content":
                        view.Text = childnode.Value;
                        break;
                    case "padding":
                        string[] values = childnode.Value.Trim().Split(',');
                        try
                        {
                            if (values.Length > 2)
                            {
                                view.Padding = new Thickness(
                                    int.Parse(values[0]),
                                    int.Parse(values[1]),
                                    int.Parse(values[2]),
                                    int.Parse(values[3]));
                            }
                            else
                            {
                                view.Padding = new Thickness(4, 4, 4, 4);
                            }
                        }
                        catch
                        {
                            view.Padding = new Thickness(4, 4, 4, 4);
                        }
                        break;
                    case "margin":
                        string[] marginValue = childnode.Value.Trim().Split(',');
                        try
                        {
                            if (marginValue.Length > 2)
                            {
                                view.Margin = new Thickness(
                                    int.Parse(marginValue[0]),
                                    int.Parse(marginValue[1]),
                                    int.Parse(marginValue[2]),
                                    int.Parse(marginValue[3]));
                            }
                            else
                            {
                                view.Margin = new Thickness(4, 4, 4, 4);
                            }
                        }
                        catch
                        {
                            view.Margin = new Thickness(4, 4, 4, 4);
                        }
                        break;
                }
            }
            // Correspondence-only buttons are hidden and disabled when the app has no
            // correspondence; dev-only buttons likewise when not a dev build.
            if ((!Settings.HasCorrespondence) && IsCorrespondenceSpecific)
            {
                view.IsEnabled = false;
                view.IsVisible = false;
            }
            if ((!Settings.IsGarneLorDev) && IsDevOnly)
            {
                view.IsEnabled = false;
                view.IsVisible = false;
            }
            // SetExtra runs last, so when assessment data exists, AssessmentHide and
            // AssessmentEnable override the visibility and enabled state set above, including the
            // dev and correspondence checks.
            view = (VC_Button)SetExtra(view, node);
            page.addView(Title, view);
            return view;
        }

        /// <summary>
        /// Builds a progress bar with a minimum height of 50, set after the common attributes so a
        /// height attribute does not lower that minimum. Unlike most builders, it does not call
        /// ExtraSetting.
        /// </summary>
        private VC_ProgressBar GetProgressBar(XmlNode node, Page page)
        {
            var glassBar = new VC_ProgressBar
            {
                name = ""
            };
            glassBar = (VC_ProgressBar)setCommonAttributes(glassBar, node, page);
            glassBar.MinimumHeightRequest = 50;
            string Title = "";
            foreach (XmlNode childnode in node.Attributes)
            {
                String ChildNodeName;
                ChildNodeName = childnode.LocalName.ToLower();
                switch (ChildNodeName)
                {
                    // A value that does not parse sets 0. Progress="0.75" shows three quarters,
                    // assuming the usual 0 to 1 range of a progress bar.
                    case "progress":
                        float p = 0;
                        float.TryParse(childnode.Value, out p);
                        glassBar.Progress = p;
                        break;
                    case "name":
                        glassBar.name = childnode.Value;
                        Title = childnode.Value;
                        break;
                }
            }
            // Only named bars are registered, so an unnamed bar cannot be updated by name.
            if (Title.Length > 0)
            {
                page.addView(Title, glassBar);
            }
            return glassBar;
        }

        /// <summary>
        /// Builds an ImageCell from a file Source. The Name value is read but not kept, so the cell
        /// is never registered on the page.
        /// </summary>
        private ImageCell getImageCell(XmlNode node, Page page)
        {
            ExtraSetting(node, page);
            var imageCell = new ImageCell();
            foreach (XmlNode childnode in node.Attributes)
            {
                switch (childnode.LocalName)
                {
                    // Matched case-sensitively, so only "Source" loads the image, and from a file
                    // path.
                    case "Source":
                        imageCell.ImageSource = ImageSource.FromFile(childnode.Value);
                        break;
                    case "Name":
                        var temp = childnode.Value;
                        break;
                }
            }
            return imageCell;
        }

        /// <summary>
        /// Builds a circular image that starts 50 by 50 with a white 1-unit border, loads its
        /// source through the shared cache, routes taps to page.OnTappedImage unless static, and
        /// squares its size requests.
        /// </summary>
        private VC_CircleImage GetCircleImage(XmlNode node, Page page)
        {
            ExtraSetting(node, page);
            bool Isfocusable = true;
            var image = new VC_CircleImage
            {
                BorderColor = Color.White,
                BorderThickness = 1,
                HeightRequest = 50,
                WidthRequest = 50,
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.Center,
            };
            // Common attributes apply over the 50-by-50 defaults, so Width="80" changes the width
            // request before the squaring step below.
            image = (VC_CircleImage)setCommonAttributes(image, node, page);
            var name = "";
            foreach (XmlNode childnode in node.Attributes)
            {
                String ChildNodeName;
                switch (childnode.LocalName.ToLower())
                {
                    case "bordercolor":
                        image.BorderColor = getColor(childnode.Value);
                        break;
                    case "borderthickness":
                        int thickness = 1;
                        if (!int.TryParse(childnode.Value, out thickness)) break;
                        image.BorderThickness = thickness;
                        break;
                    case "focusable":
                        image.Unfocus();
                        image.IsEnabled = false;
                        Isfocusable = false;
                        image.SetBinding(VisualElement.IsFocusedProperty, "false");
                        break;
                    case "height":
                        double h = 0;
                        if (!Double.TryParse(childnode.Value, out h)) break;
                        image.HeightRequest = h;
                        image.MinimumHeightRequest = h;
                        break;
                    case "width":
                        double w = 0;
                        if (!Double.TryParse(childnode.Value, out w)) break;
                        image.WidthRequest = w;
                        image.MinimumWidthRequest = w;
                        break;
                    case "aspect":
                        ChildNodeName = childnode.Value.ToLower();
                        switch (ChildNodeName)
                        {
                            case "aspectfill":
                                image.Aspect = Aspect.AspectFill;
                                break;
                            case "fill":
                                image.Aspect = Aspect.Fill;
                                break;
                            case "fit":
                                image.Aspect = Aspect.AspectFit;
                                break;
                        }
                        break;
                    case "static":
                        Isfocusable = false;
                        break;
                    case "verticaloptions":
                        ChildNodeName = childnode.Value.ToLower();
                        if (ChildNodeName == "fillandexpand")
                        {
                            image.VerticalOptions = LayoutOptions.FillAndExpand;
                        }
                        break;
                    case "horizontaloptions":
                        ChildNodeName = childnode.Value.ToLower();
                        if (ChildNodeName == "fillandexpand")
                        {
                            image.HorizontalOptions = LayoutOptions.FillAndExpand;
                        }
                        break;
                    case "bind":
                        string binding = "Item." + childnode.Value;
                        image.SetBinding(Image.SourceProperty, binding);
                        break;
                    // Source resolution order is the cache, then the database, then a file path.
                    // The cache key combines app ID and source, so the same file name in two apps
                    // is cached separately.
                    case "source":
                        if (ImageCache.ContainsKey(page.getAppID() + childnode.Value))
                        {
                            image.Source = ImageCache[page.getAppID() + childnode.Value];
                            image.MinimumHeightRequest = 50;
                            image.MinimumWidthRequest = 50;
                        }
                        else
                        {
                            DatabaseHelper pdb = DatabaseHelper.Instance;
                            // A database image is decoded from base64 and cached as a stream
                            // factory. If decoding fails, the error is logged and nothing is
                            // cached, so the next view with the same source tries again.
                            if (pdb.hasImage(page.getAppID(), childnode.Value))
                            {
                                try
                                {
                                    string data = pdb.getimage(page.getAppID(), childnode.Value);
                                    byte[] imageAsBytes = Convert.FromBase64String(data);
                                    ImageCache.Add(page.getAppID() + childnode.Value, ImageSource.FromStream(() => new MemoryStream(imageAsBytes)));
                                    image.Source = ImageCache[page.getAppID() + childnode.Value];
                                    image.MinimumHeightRequest = 50;
                                    image.MinimumWidthRequest = 50;
                                }
                                catch (Exception e)
                                {
                                    GarneLorMods.Utilities.Log("Class LayoutFactory", "method getImage->source Page name: " + page.Name, e, true, "Page name: " + page.Name);
                                }
                            }
                            else
                            {
                                // Sources that are not in the database are treated as file names
                                // and cached under the same key, so later views skip the database
                                // check.
                                ImageCache.Add(page.getAppID() + childnode.Value, ImageSource.FromFile(childnode.Value));
                                image.Source = ImageSource.FromFile(childnode.Value);
                                image.Source = ImageCache[page.getAppID() + childnode.Value];
                            }
                        }
                        break;
                    case "name":
                        image.name = childnode.Value;
                        name = childnode.Value;
                        break;
                }
            }
            // Same two tap routes as the other image builders, so both recognizer taps and
            // SingleTap events reach the page.
            if (Isfocusable)
            {
                var gesture = new TapGestureRecognizer();
                gesture.Tapped += page.OnTappedImage;
                image.GestureRecognizers.Add(gesture);
                image.SingleTap += page.OnTappedImage;
            }
            // Height is still -1 before layout, so with any width request of 0 or more, the height
            // request is set to match the width. Width="80" with the default height of 50 ends as
            // 80 by 80.
            if (image.WidthRequest != image.HeightRequest)
            {
                if (image.WidthRequest > image.Height)
                {
                    //base on width
                    image.HeightRequest = image.WidthRequest;
                }
                else
                {
                    //base on height
                    image.WidthRequest = image.HeightRequest;
                }
            }
            // Registered only with a name of two or more characters, and before SetExtra, so the
            // page holds the same object that is returned.
            if (name.Length > 1)
            {
                page.addView(name, image);
            }

            image = (VC_CircleImage)SetExtra(image, node);
            return image;
        }

        /// <summary>
        /// Builds a VC_BorderImage with the same image attribute handling as getImage, apart from
        /// "mod", and the same cache-then-database-then-file source loading. It is registered when
        /// the name has at least two characters.
        /// </summary>
        private VC_BorderImage getBorderImage(XmlNode node, Page page)
        {
            ExtraSetting(node, page);
            bool Isfocusable = true;
            var image = new VC_BorderImage();
            image.name = "";
            image = (VC_BorderImage)setCommonAttributes(image, node, page);
            var name = "";
            foreach (XmlNode childnode in node.Attributes)
            {
                String ChildNodeName;
                switch (childnode.LocalName.ToLower())
                {
                    case "focusable":
                        image.Unfocus();
                        image.IsEnabled = false;
                        Isfocusable = false;
                        image.SetBinding(VisualElement.IsFocusedProperty, "false");
                        break;
                    case "height":
                        double h = 0;
                        if (!Double.TryParse(childnode.Value, out h)) break;
                        image.HeightRequest = h;
                        image.MinimumHeightRequest = h;
                        break;
                    case "width":
                        double w = 0;
                        if (!Double.TryParse(childnode.Value, out w)) break;
                        image.WidthRequest = w;
                        image.MinimumWidthRequest = w;
                        break;
                    case "aspect":
                        ChildNodeName = childnode.Value.ToLower();
                        switch (ChildNodeName)
                        {
                            case "aspectfill":
                                image.Aspect = Aspect.AspectFill;
                                break;
                            case "fill":
                                image.Aspect = Aspect.Fill;
                                break;
                            case "fit":
                                image.Aspect = Aspect.AspectFit;
                                break;
                        }
                        break;
                    case "static":
                        Isfocusable = false;
                        break;
                    case "verticaloptions":
                        ChildNodeName = childnode.Value.ToLower();
                        if (ChildNodeName == "fillandexpand")
                        {
                            image.VerticalOptions = LayoutOptions.FillAndExpand;
                        }
                        break;
                    case "horizontaloptions":
                        ChildNodeName = childnode.Value.ToLower();
                        if (ChildNodeName == "fillandexpand")
                        {
                            image.HorizontalOptions = LayoutOptions.FillAndExpand;
                        }
                        break;
                    case "bind":
                        string binding = "Item." + childnode.Value;
                        image.SetBinding(Image.SourceProperty, binding);
                        break;
                    case "source":
                        if (ImageCache.ContainsKey(page.getAppID() + childnode.Value))
                        {
                            image.Source = ImageCache[page.getAppID() + childnode.Value];
                            image.MinimumHeightRequest = 50;
                            image.MinimumWidthRequest = 50;
                        }
                        else
                        {
                            DatabaseHelper pdb = DatabaseHelper.Instance;
                            if (pdb.hasImage(page.getAppID(), childnode.Value))
                            {
                                try
                                {
                                    string data = pdb.getimage(page.getAppID(), childnode.Value);
                                    byte[] imageAsBytes = Convert.FromBase64String(data);
                                    ImageCache.Add(page.getAppID() + childnode.Value, ImageSource.FromStream(() => new MemoryStream(imageAsBytes)));
                                    image.Source = ImageCache[page.getAppID() + childnode.Value];
                                    image.MinimumHeightRequest = 50;
                                    image.MinimumWidthRequest = 50;
                                }
                                catch (Exception e)
                                {
                                    GarneLorMods.Utilities.Log("Class LayoutFactory", "method getImage->source Page name: " + page.Name, e, true, "Page name: " + page.Name);
                                }
                            }
                            else
                            {
                                ImageCache.Add(page.getAppID() + childnode.Value, ImageSource.FromFile(childnode.Value));
                                image.Source = ImageSource.FromFile(childnode.Value);
                                image.Source = ImageCache[page.getAppID() + childnode.Value];
                            }
                        }
                        break;
                    case "name":
                        image.name = childnode.Value;
                        name = childnode.Value;
                        break;
                }
            }
            if (Isfocusable)
            {
                var gesture = new TapGestureRecognizer();
                gesture.Tapped += page.OnTappedImage;
                image.GestureRecognizers.Add(gesture);
                image.SingleTap += page.OnTappedImage;
            }
            if (name.Length > 1)
            {
                page.addView(name, image);
            }

            image = (VC_BorderImage)SetExtra(image, node);
            return image;
        }

        /// <summary>
        /// Builds a VC_Image. Its source comes from the shared cache, the database or a file, or
        /// from a binding to an "Item." path; taps go to the page unless it is static or
        /// non-focusable.
        /// </summary>
        private VC_Image getImage(XmlNode node, Page page)
        {
            ExtraSetting(node, page);
            bool Isfocusable = true;
            VC_Image image = new VC_Image();
            image.name = "";
            image = (VC_Image)setCommonAttributes(image, node, page);
            string name = "";
            foreach (XmlNode childnode in node.Attributes)
            {
                String ChildNodeName;
                switch (childnode.LocalName.ToLower())
                {
                    // The image mod gets the page as well as the image, and its return value
                    // replaces the image for the rest of the loop.
                    case "mod":
                        image = QuickMod.SetImageMod(childnode.Value.Trim(), image, page);
                        break;
                    case "focusable":
                        image.Unfocus();
                        image.IsEnabled = false;
                        Isfocusable = false;
                        image.SetBinding(VisualElement.IsFocusedProperty, "false");
                        break;
                    case "height":
                        double h = 0;
                        if (!Double.TryParse(childnode.Value, out h)) break;
                        image.HeightRequest = h;
                        image.MinimumHeightRequest = h;
                        break;
                    case "width":
                        double w = 0;
                        if (!Double.TryParse(childnode.Value, out w)) break;
                        image.WidthRequest = w;
                        image.MinimumWidthRequest = w;
                        break;
                    case "aspect":
                        ChildNodeName = childnode.Value.ToLower();
                        switch (ChildNodeName)
                        {
                            case "aspectfill":
                                image.Aspect = Aspect.AspectFill;
                                break;
                            case "fill":
                                image.Aspect = Aspect.Fill;
                                break;
                            case "fit":
                                image.Aspect = Aspect.AspectFit;
                                break;
                        }
                        break;
                    case "static":
                        Isfocusable = false;
                        break;
                    case "verticaloptions":
                        ChildNodeName = childnode.Value.ToLower();
                        if (ChildNodeName == "fillandexpand")
                        {
                            image.VerticalOptions = LayoutOptions.FillAndExpand;
                        }
                        break;
                    case "horizontaloptions":
                        ChildNodeName = childnode.Value.ToLower();
                        if (ChildNodeName == "fillandexpand")
                        {
                            image.HorizontalOptions = LayoutOptions.FillAndExpand;
                        }
                        break;
                    case "bind":
                        string binding = "Item." + childnode.Value;
                        image.SetBinding(Image.SourceProperty, binding);
                        break;
                    case "source":
                        if (ImageCache.ContainsKey(page.getAppID() + childnode.Value))
                        {
                            image.Source = ImageCache[page.getAppID() + childnode.Value];
                            image.MinimumHeightRequest = 50;
                            image.MinimumWidthRequest = 50;
                        }
                        else
                        {
                            DatabaseHelper pdb = DatabaseHelper.Instance;
                            if (pdb.hasImage(page.getAppID(), childnode.Value))
                            {
                                try
                                {
                                    string data = pdb.getimage(page.getAppID(), childnode.Value);
                                    byte[] imageAsBytes = Convert.FromBase64String(data);
                                    ImageCache.Add(page.getAppID() + childnode.Value, ImageSource.FromStream(() => new MemoryStream(imageAsBytes)));
                                    image.Source = ImageCache[page.getAppID() + childnode.Value];
                                    image.MinimumHeightRequest = 50;
                                    image.MinimumWidthRequest = 50;
                                }
                                catch (Exception e)
                                {
                                    GarneLorMods.Utilities.Log("Class LayoutFactory", "method getImage->source Page name: " + page.Name, e, true, "Page name: " + page.Name);
                                }
                            }
                            else
                            {
                                ImageCache.Add(page.getAppID() + childnode.Value, ImageSource.FromFile(childnode.Value));
                                image.Source = ImageSource.FromFile(childnode.Value);
                                image.Source = ImageCache[page.getAppID() + childnode.Value];
                            }
                        }
                        break;
                    case "name":
                        image.name = childnode.Value;
                        name = childnode.Value;
                        break;
                }
            }
            if (Isfocusable)
            {
                var gesture = new TapGestureRecognizer();
                gesture.Tapped += page.OnTappedImage;
                image.GestureRecognizers.Add(gesture);
                image.SingleTap += page.OnTappedImage;
            }
            if (name.Length > 1)
            {
                page.addView(name, image);
            }

            image = (VC_Image)SetExtra(image, node);
            return image;
        }

        /// <summary>
        /// Builds a time picker that shows the current time in 24-hour "HH:mm" format unless
        /// IsNull="true" clears it. It is registered under Name, which may be empty.
        /// </summary>
        private VC_TimePicker getTimePicker(XmlNode node, Page page)
        {
            ExtraSetting(node, page);
            var Name = "";
            // The initial value captures hours, minutes and seconds when the picker is built, not
            // when it is shown.
            var picker = new VC_TimePicker
            {
                NullableTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second),
                Format = "HH:mm",
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            bool IsNull = false;
            picker = (VC_TimePicker)setCommonAttributes(picker, node, page);

            foreach (XmlNode childnode in node.Attributes)
            {
                double temp;
                switch (childnode.LocalName.ToLower())
                {
                    case "isnull":
                        IsNull = string.Compare(childnode.Value, "true", true) == 0;
                        break;
                    case "hide":
                        picker.IsVisible = false;
                        break;
                    case "name":
                        Name = childnode.Value;
                        picker.name = Name;
                        break;
                    case "font":
                    case "fontsize":
                        temp = picker.FontSize;
                        if (double.TryParse(childnode.Value, out temp))
                        {
                            picker.FontSize = temp;
                        }
                        break;
                }
            }
            // Cleared after all attributes are read, so IsNull's position among the attributes
            // does not matter.
            if (IsNull)
            {
                picker.NullableTime = null;
            }
            page.addView(Name, picker);
            // back and wrapper are built but not returned. The picker itself is what the parent
            // receives.
            var back = new VC_StackLayout
            {
                BackgroundColor = Color.FromHex("#d3d3d3"),
                Padding = new Thickness(2, 2, 2, 2)
            };
            var wrapper = new VC_StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(2, 2, 2, 2)
            };
            wrapper.Children.Add(picker);
            return picker;
        }

        /// <summary>
        /// Builds a date picker in "dd-MMM-yyyy" format that starts empty by default. Both choosing
        /// a date and leaving the control call page.OnDateClicked.
        /// </summary>
        private VC_DatePicker getDatePicker(XmlNode node, Page page)
        {
            ExtraSetting(node, page);
            var Name = "";
            var dp = new VC_DatePicker
            {
                Format = "dd-MMM-yyyy",
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The default is true, so a picker without IsNull starts with no date. Only IsNull set
            // to something other than "true" starts it at today's date.
            bool isNull = true;
            dp = (VC_DatePicker)setCommonAttributes(dp, node, page);

            foreach (XmlNode childnode in node.Attributes)
            {
                switch (childnode.LocalName.ToLower())
                {
                    case "hide":
                        dp.IsVisible = false;
                        break;
                    case "name":
                        Name = childnode.Value;
                        dp.Name = Name;
                        break;
                    // Any value other than "true", in any casing, gives a date; IsNull="false"
                    // starts the picker at the current date and time.
                    case "isnull":
                        isNull = string.Compare(childnode.Value, "true", true) == 0;
                        break;
                }
            }
            // Unfocused is also routed to the page, so closing the picker without choosing still
            // notifies the page.
            dp.DateSelected += page.OnDateClicked;
            dp.Unfocused += page.OnDateClicked;
            if (isNull)
            {
                dp.NullableDate = null;
            }
            else
            {
                dp.NullableDate = DateTime.Now;
            }
            if (Name.Length > 0)
            {
                page.addView(Name, dp);
            }
            var back = new VC_StackLayout
            {
                BackgroundColor = Color.FromHex("#d3d3d3"),
                Padding = new Thickness(2, 2, 2, 2)
            };
            var wrapper = new VC_StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(2, 2, 2, 2)
            };
            wrapper.Children.Add(dp);
            return dp;
        }

        /// <summary>
        /// Applies the attributes shared by every control: visibility, assessment and beacon rules,
        /// margin, size, grid placement, alignment, background colour and a generic mod. It is
        /// static so any code can call it. It returns the view to use afterwards, which differs
        /// from the input only when a mod returns another view.
        /// </summary>
        public static View setCommonAttributes(View v, XmlNode node, Page page)
        {
            foreach (XmlNode childnode in node.Attributes)
            {
                string ChildNodeName = childnode.LocalName.ToLower();
                switch (ChildNodeName)
                {
                    // The page check allows page-less callers; with a null page, IsSwip is
                    // ignored.
                    case "isswip":
                        if (page != null)
                        {
                            page.SwipView(v);
                        }
                        break;
                    // AssessmentHide="true" hides the view and any other value shows it, but only
                    // while assessment data exists; otherwise the attribute has no effect.
                    case "assessmenthide":
                        if (AssessmentManager.Instance.HasAssessmentData)
                        {
                            v.IsVisible = (string.Compare(childnode.Value.Trim(), "true", true) == 0) ? false : true;
                        }
                        break;
                    // AssessmentEnable="true" enables the view and any other value disables it,
                    // again only while assessment data exists.
                    case "assessmentenable":
                        if (AssessmentManager.Instance.HasAssessmentData)
                        {
                            v.IsEnabled = (string.Compare(childnode.Value.Trim(), "true", true) == 0) ? true : false;
                        }
                        break;
                    // Hidden views also request zero height, so a beacon-only control takes no
                    // space when beacons are off.
                    case "isbeacon":
                        if (Settings.EstimoteConfig == Settings.ESTIMOTE_NONE)
                        {
                            v.IsVisible = false;
                            v.HeightRequest = 0;
                        }
                        break;
                    // Later attributes in the loop act on the view the mod returned, so put mod
                    // first when other attributes should style the modified view.
                    case "mod":
                        QuickModFactory QuickMod = new QuickModFactory();
                        v = QuickMod.SetQuickMod(childnode.Value.Trim(), v);
                        break;
                    case "hide":
                        v.IsVisible = false;
                        break;
                    // Same rule as padding elsewhere: "4,0,4,0" gives left 4, top 0, right 4,
                    // bottom 0, while two or fewer parts, or any non-integer part, gives 4 on
                    // every side.
                    case "margin":
                        string[] values = childnode.Value.Trim().Split(',');
                        try
                        {
                            if (values.Length > 2)
                            {
                                v.Margin = new Thickness(
                                    int.Parse(values[0]),
                                    int.Parse(values[1]),
                                    int.Parse(values[2]),
                                    int.Parse(values[3]));
                            }
                            else
                            {
                                v.Margin = new Thickness(4, 4, 4, 4);
                            }
                        }
                        catch
                        {
                            v.Margin = new Thickness(4, 4, 4, 4);
                        }
                        break;
                    case "width":
                        try
                        {
                            double temp;
                            if (double.TryParse(childnode.Value, out temp))
                            {
                                v.WidthRequest = temp;
                                v.MinimumWidthRequest = temp;
                            }
                        }
                        catch (Exception e)
                        {
                            GarneLorMods.Utilities.Log("Class LayoutFactory", "method setCommonAttributes->width ", e, true, "");
                        }
                        break;
                    case "height":
                        try
                        {
                            double temp;
                            if (double.TryParse(childnode.Value, out temp))
                            {
                                v.MinimumHeightRequest = temp;
                                v.HeightRequest = temp;
                            }
                        }
                        catch (Exception e)
                        {
                            Utilities.Log("Class LayoutFactory", "setCommonAttributes :Height not set to a double:" + e.Message + " Value:" + childnode.Value, e, true, "");
                        }
                        break;
                    // The value is set as the raw attribute string, without parsing.
                    case "rowspacing":
                        v.SetValue(Grid.RowSpacingProperty, childnode.Value);
                        break;
                    case "columnspacing":
                        v.SetValue(Grid.ColumnSpacingProperty, childnode.Value);
                        break;
                    // int.Parse is not guarded, so a span that is not an integer throws out of
                    // setCommonAttributes, unlike Grid.Row and Grid.Column, which fall back to 0.
                    case "grid.columnspan":
                        Grid.SetColumnSpan(v, int.Parse(childnode.Value));
                        break;
                    case "grid.rowspan":
                        Grid.SetRowSpan(v, int.Parse(childnode.Value));
                        break;
                    // A row that does not parse places the view in row 0, so Grid.Row="top"
                    // behaves like Grid.Row="0".
                    case "grid.row":
                        int n;
                        if (int.TryParse(childnode.Value, out n))
                        {
                            v.SetValue(Grid.RowProperty, n);
                            Grid.SetRow(v, n);
                        }
                        else
                        {
                            v.SetValue(Grid.RowProperty, 0);
                            Grid.SetRow(v, 0);
                        }
                        break;
                    case "grid.column":
                        int m;
                        if (int.TryParse(childnode.Value, out m))
                        {
                            v.SetValue(Grid.ColumnProperty, m);
                            Grid.SetColumn(v, m);
                        }
                        else
                        {
                            v.SetValue(Grid.ColumnProperty, 0);
                            Grid.SetColumn(v, 0);
                        }
                        break;
                    // Both attribute names share one mapping. "left" and "top" give Start, "right"
                    // and "bottom" give End, and an unknown value keeps the current option.
                    case "horizontaloptions":
                    case "horizontalalignment":
                        ChildNodeName = childnode.Value.ToLower();
                        switch (ChildNodeName)
                        {
                            case "center":
                                v.HorizontalOptions = LayoutOptions.Center;
                                break;
                            case "fillandexpand":
                                v.HorizontalOptions = LayoutOptions.FillAndExpand;
                                break;
                            case "left":
                                v.HorizontalOptions = LayoutOptions.Start;
                                break;
                            case "right":
                                v.HorizontalOptions = LayoutOptions.End;
                                break;
                            case "bottom":
                                v.HorizontalOptions = LayoutOptions.End;
                                break;
                            case "top":
                                v.HorizontalOptions = LayoutOptions.Start;
                                break;
                            case "centerandexpand":
                                v.HorizontalOptions = LayoutOptions.CenterAndExpand;
                                break;
                            default:
                                break;
                        }
                        break;
                    // Vertical values use the same mapping, with "top" and "left" as Start and
                    // "bottom" and "right" as End.
                    case "verticaloptions":
                    case "verticalalignment":
                        ChildNodeName = childnode.Value.ToLower();
                        switch (ChildNodeName)
                        {
                            case "bottom":
                                v.VerticalOptions = LayoutOptions.End;
                                break;
                            case "top":
                                v.VerticalOptions = LayoutOptions.Start;
                                break;
                            case "center":
                                v.VerticalOptions = LayoutOptions.Center;
                                break;
                            case "fillandexpand":
                                v.VerticalOptions = LayoutOptions.FillAndExpand;
                                break;
                            case "centerandexpand":
                                v.VerticalOptions = LayoutOptions.CenterAndExpand;
                                break;
                            case "left":
                                v.VerticalOptions = LayoutOptions.Start;
                                break;
                            case "right":
                                v.VerticalOptions = LayoutOptions.End;
                                break;
                            default:
                                break;
                        }
                        break;
                    // Colour names go through getColor, so "server" and "header" resolve to app
                    // settings, and an unknown name without "#" gives black.
                    case "backgroundcolor":
                        v.BackgroundColor = getColor(childnode.Value);
                        break;
                    case "":
                        break;
                    default:
                        break;
                }
            }
            return v;
        }

        /// <summary>
        /// Re-applies only the two assessment attributes, with the same rules as
        /// setCommonAttributes. Builders call it last so these values win over visibility or
        /// enabled changes made during their own attribute loops.
        /// </summary>
        private View SetExtra(View v, XmlNode node)
        {
            foreach (XmlNode childnode in node.Attributes)
            {
                switch (childnode.LocalName.ToLower())
                {
                    case "assessmenthide":
                        if (AssessmentManager.Instance.HasAssessmentData)
                        {
                            v.IsVisible = (string.Compare(childnode.Value.Trim(), "true", true) == 0) ? false : true;
                        }
                        break;
                    case "assessmentenable":
                        if (AssessmentManager.Instance.HasAssessmentData)
                        {
                            v.IsEnabled = (string.Compare(childnode.Value.Trim(), "true", true) == 0) ? true : false;
                        }
                        break;
                }
            }
            return v;
        }

        /// <summary>
        /// Records names that the page must refresh on appearing or on rotation, and registers
        /// beacon names. It changes only the page's lists and logic, never the view, so it can run
        /// before the control exists.
        /// </summary>
        public void ExtraSetting(XmlNode node, Page page)
        {
            string name = "";
            var isbeacon = false;
            var OnRotate = false;
            var OnAppear = false;
            // Flags are collected over all attributes before acting, so attribute order does not
            // matter here.
            foreach (XmlNode childnode in node.Attributes)
            {
                switch (childnode.LocalName.ToLower())
                {
                    case "updateonappearing":
                        OnAppear = true;
                        break;
                    case "updateonpagerotation":
                        OnRotate = true;
                        break;
                    case "isbeacon":
                        isbeacon = true;
                        break;
                    case "name":
                        name = childnode.Value;
                        break;
                }
            }
            // A beacon name is registered only when it is named, beacons are configured and the
            // name is not already listed. Calling this twice for the same node, as
            // getStacklayoutListView and getPickerLabel do, changes nothing the second time.
            if ((isbeacon) && (name.Length > 0) && (Settings.EstimoteConfig > Settings.ESTIMOTE_NONE) && (!page.BeaconsList.Contains(name)))
            {
                // this setting is use to clean out the beacons to use them again.
                if (page.PageLogic.ContainsKey(name))
                {
                    // Replaces the stored node data for that name with an empty dictionary the
                    // first time the beacon is registered on this page.
                    page.PageLogic[name].nodes = new Dictionary<int, Dictionary<string, string>>();
                }
                page.BeaconsList.Add(name);
            }
            // Each name is added once, so a node processed more than once still triggers one
            // refresh per event.
            if (OnRotate && name.Length > 0 && !page.UpdateOnRotation.Contains(name))
            {
                page.UpdateOnRotation.Add(name);
            }
            if (OnAppear && name.Length > 0 && !page.UpdateOnAppearing.Contains(name))
            {
                page.UpdateOnAppearing.Add(name);
            }
        }

        /// <summary>
        /// Matches the input after lower-casing it, so "Red", "RED" and "red" all give Color.Red.
        /// Unknown names without "#" give black, so a misspelt colour name shows as black instead
        /// of failing.
        /// </summary>
        public static Color getColor(string color)
        {
            switch (color.ToLower())
            {
                case HEADER_COLOR:
                    return Color.FromHex(ContentApplication.HeaderColor);
                // Uses the configured server colour only when it contains "#"; otherwise a fixed
                // blue is returned.
                case SERVER_INDICCATOR_COLOR:
                    if (Settings.ServerIndicatorColor.Contains("#"))
                    {
                        return Color.FromHex(Settings.ServerIndicatorColor);
                    }
                    else
                    {
                        return Color.FromHex("#6696C8");
                    }
                case GARNELOR_BLUE_LIGHT:
                    return Color.FromHex("#65A3EB");
                case GARNELOR_BLUE_DARK:
                    return Color.FromHex("#5285BC");
                case "blue":
                    return Color.Blue;
                case "red":
                    return Color.Red;
                case ORANGE:
                    return Color.FromRgb(222, 98, 38);
                case "black":
                    return Color.Black;
                case "white":
                    return Color.White;
                case "yellow":
                    return Color.Yellow;
                case "green":
                    return Color.Green;
                case "gray":
                    return Color.Gray;
                // Any value containing "#" is handed to Color.FromHex, so "#FF8800" gives an
                // orange, while a plain unknown name such as "purple" falls through to black.
                default:
                    if (color.Contains("#"))
                    {
                        return Color.FromHex(color);
                    }
                    else
                    {
                        return Color.Black;
                    }
            }
        }

    }
}
