/*
 * Applies stored layout modifiers to Xamarin.Forms controls. A modifier string is looked up once
 * through helper.getMod and kept in the static QuickModCache, so all instances share the results.
 * Each Set*Mod method then walks the cached key/value pairs and maps the keys it recognises to a
 * property, binding or grid attached value, ignoring the rest. The whole dictionary is applied
 * once per element returned by ActionRoute.GetPrams(mod), so an empty result applies nothing.
 * Image sources are cached statically too.
 */
using System;
using System.Collections.Generic;
using LandeTec.Application;
using LandeTec.Application.ActionLogic;
using LandeTec.Database;
using LandeTec.Ui.Controls;
using Xamarin.Forms;

namespace LandeTec.Ui.Dynamic
{
    class QuickModFactory
    {
        DatabaseHelper helper = DatabaseHelper.Instance;
        /// <summary>
        /// Shared by every instance for the life of the process. Entries are never removed, so a
        /// mod changed in the database after its first lookup keeps returning the cached values.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> QuickModCache = new Dictionary<string, Dictionary<string, string>>();
        public QuickModFactory()
        {
        }
        public Dictionary<string, string> SetQuickMod(string mod)
        {
            // A mod with no entries is still cached as its empty result. The "not found" message
            // is therefore logged only on the first lookup, and later calls skip the database.
            if (!QuickModCache.ContainsKey(mod))
            {
                Dictionary<string, string> quickmods = helper.getMod(mod);
                if (quickmods.Count < 1)
                {
                    GarneLorMods.Utilities.Log("QuickMod not found: " + mod);
                }
                QuickModCache.Add(mod, quickmods);
            }
            return QuickModCache[mod];
        }
        /// <summary>
        /// Keyed by the page's app id joined with the source text, so the same file name under two
        /// apps gets two entries.
        /// </summary>
        static Dictionary<string, ImageSource> ImageCache = new Dictionary<string, ImageSource>();
        /// <summary>
        /// Applies general layout keys to any view and returns the same view instance. Keys are
        /// compared exactly, so only lowercase names match.
        /// </summary>
        public View SetQuickMod(string mod, View view)
        {
            string[] prams = ActionRoute.GetPrams(mod);
            foreach (string pr in prams)
            {
                Dictionary<string, string> quickmods = SetQuickMod(mod);
                foreach (string key in quickmods.Keys)
                {
                    string value = quickmods[key];
                    // Each case reads value as text from the mod. A key like "hide" acts on its
                    // presence alone and ignores the value.
                    switch (key)
                    {
                        case "hide":
                            view.IsVisible = false;
                            break;
                        case "margin":
                            // Expects "left,top,right,bottom" as whole numbers, so "8,4,8,4" gives
                            // Thickness(8,4,8,4). Fewer than three parts, or any part that
                            // int.Parse rejects, falls back to 4 on every side.
                            string[] margins = value.Trim().Split(',');
                            try
                            {
                                if (margins.Length > 2)
                                {
                                    view.Margin = new Thickness(int.Parse(margins[0]), int.Parse(margins[1]), int.Parse(margins[2]), int.Parse(margins[3]));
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
                        case "width":
                            try
                            {
                                // WidthRequest is zeroed before parsing, so an unparseable width
                                // leaves 0. An unparseable height below leaves the earlier
                                // HeightRequest untouched.
                                view.WidthRequest = 0;
                                double req;
                                if (double.TryParse(value, out req))
                                {
                                    view.WidthRequest = req;
                                }
                            }
                            catch (Exception e)
                            {
                                GarneLorMods.Utilities.Log("Exception setting width: " + e.ToString());
                            }
                            break;
                        case "height":
                            try
                            {
                                double req;
                                if (double.TryParse(value, out req))
                                {
                                    view.HeightRequest = req;
                                }
                            }
                            catch (Exception e)
                            {
                                GarneLorMods.Utilities.Log("Exception setting height: " + e.ToString());
                            }
                            break;
                        case "rowspacing":
                            view.SetValue(Grid.RowSpacingProperty, value);
                            break;
                        case "columnspacing":
                            view.SetValue(Grid.ColumnSpacingProperty, value);
                            break;
                        case "grid.columnspan":
                            // int.Parse is not guarded here, so a non-integer span throws out of
                            // this method and leaves any later keys unapplied.
                            Grid.SetColumnSpan(view, int.Parse(value));
                            break;
                        case "grid.rowspan":
                            Grid.SetRowSpan(view, int.Parse(value));
                            break;
                        case "grid.row":
                            int row;
                            // A row value that does not parse falls back to row 0 rather than
                            // throwing, unlike the span cases above.
                            if (int.TryParse(value, out row))
                            {
                                view.SetValue(Grid.RowProperty, row);
                                Grid.SetRow(view, row);
                            }
                            else
                            {
                                view.SetValue(Grid.RowProperty, 0);
                                Grid.SetRow(view, 0);
                            }
                            break;
                        case "grid.column":
                            int col;
                            if (int.TryParse(value, out col))
                            {
                                view.SetValue(Grid.ColumnProperty, col);
                                Grid.SetColumn(view, col);
                            }
                            else
                            {
                                view.SetValue(Grid.ColumnProperty, 0);
                                Grid.SetColumn(view, 0);
                            }
                            break;
                        case "horizontaloptions":
                        case "horizontalalignment":
                            // The value is lowercased first, so "Center" and "center" both work.
                            // "left" and "right" map to Start and End, and any other word leaves
                            // HorizontalOptions unchanged.
                            switch (value.ToLower())
                            {
                                case "center":
                                    view.HorizontalOptions = LayoutOptions.Center;
                                    break;
                                case "fillandexpand":
                                    view.HorizontalOptions = LayoutOptions.FillAndExpand;
                                    break;
                                case "left":
                                    view.HorizontalOptions = LayoutOptions.Start;
                                    break; 
                                case "right":
                                    view.HorizontalOptions = LayoutOptions.End;
                                    break;
                            }

                            break;
                        case "verticaloptions":
                        case "verticalalignment":
                            // Unlike the horizontal case, this value is compared as given, so only
                            // lowercase words match. "left" and "right" are accepted as aliases
                            // for Start and End.
                            switch (value)
                            {
                                case "bottom":
                                    view.VerticalOptions = LayoutOptions.End;
                                    break;
                                case "top":
                                    view.VerticalOptions = LayoutOptions.Start;
                                    break;
                                case "center":
                                    view.VerticalOptions = LayoutOptions.Center;
                                    break;
                                case "fillandexpand":
                                    view.VerticalOptions = LayoutOptions.FillAndExpand;
                                    break;
                                case "left":
                                    view.VerticalOptions = LayoutOptions.Start;
                                    break;
                                case "right":
                                    view.VerticalOptions = LayoutOptions.End;
                                    break;
                            }

                            break;
                        case "backgroundcolor":
                            // The colour text is handed to LayoutFactory.getColor unchanged, so
                            // the accepted formats are whatever that method parses.
                            view.BackgroundColor = LayoutFactory.getColor(value);
                            break;
                        case "":
                            break;
                    }
                }
            }
            return view;
        }

        /// <summary>
        /// Applies size, aspect, layout and source keys to an image. The page is used only to get
        /// the app id that scopes the image cache.
        /// </summary>
        public VC_Image SetImageMod(string mod, VC_Image image, Page page)
        {
            string[] prams = ActionRoute.GetPrams(mod);
            foreach (string pr in prams)
            {
                Dictionary<string, string> quickmods = SetQuickMod(mod);
                foreach (string key in quickmods.Keys)
                {
                    string value = quickmods[key];
                    switch (key)
                    {
                        case "height":
                            double height = 0;
                            // A value that does not parse leaves both requests as they were.
                            if (!double.TryParse(value, out height)) break;
                            image.HeightRequest = height;
                            image.MinimumHeightRequest = height;
                            break;
                        case "width":
                            double width = 0;
                            if (!double.TryParse(value, out width)) break;
                            image.WidthRequest = width;
                            image.MinimumWidthRequest = width;
                            break;
                        case "aspect":
                            // Matched case-insensitively. "fit" maps to AspectFit, and any other
                            // word leaves Aspect unchanged.
                            switch (value.ToLower())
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
                        case "verticaloptions":
                            // Only "fillandexpand" is recognised for the image's vertical and
                            // horizontal options; other values are ignored.
                            switch (value.ToLower())
                            {                                
                                case "fillandexpand":
                                    image.VerticalOptions = LayoutOptions.FillAndExpand;
                                    break;
                            }
                            break;
                        case "horizontaloptions":
                            switch (value.ToLower())
                            {
                                case "fillandexpand":
                                    image.HorizontalOptions = LayoutOptions.FillAndExpand; ;
                                    break;
                            }
                            break;
                        case "source":
                            // A cached source is reused and the minimum size is set to 50. Because
                            // keys are applied in dictionary order, this can override minimums set
                            // by an earlier height or width key.
                            if (ImageCache.ContainsKey(page.getAppID() + value))
                            {
                                image.Source = ImageCache[page.getAppID() + value];
                                image.MinimumHeightRequest = 50;
                                image.MinimumWidthRequest = 50;
                                break;
                            }
                            if (helper.hasImage(page.getAppID(), value))
                            {
                                try
                                {
                                    // The stored image is base64 text. Invalid text makes
                                    // FromBase64String throw, and the catch logs it, leaving the
                                    // image without a source and nothing cached.
                                    byte[] imageAsBytes = System.Convert.FromBase64String(helper.getimage(page.getAppID(), value));
                                    // The stream factory opens a new MemoryStream over the same
                                    // decoded bytes each time the source loads, so one cached
                                    // source can serve several images.
                                    ImageCache.Add(page.getAppID() + value,ImageSource.FromStream(() => { return new System.IO.MemoryStream(imageAsBytes); }));
                                    image.Source = ImageCache[page.getAppID() + value];
                                    image.MinimumHeightRequest = 50;
                                    image.MinimumWidthRequest = 50;
                                }
                                catch(Exception e)
                                {
                                    GarneLorMods.Utilities.Log("Exception processing image: " + e.ToString());
                                }
                            }
                            else
                            {
                                // Without a stored image, the value is treated as a file name
                                // through ImageSource.FromFile and cached, and the minimum size is
                                // left as it is.
                                ImageCache.Add(page.getAppID() + value, ImageSource.FromFile(value));
                                image.Source = ImageSource.FromFile(value);
                                image.Source = ImageCache[page.getAppID() + value];
                            }
                            break;
                    }
                }
            }
            return image;
        }

        public VC_Button SetButtonMod(string mod, VC_Button b)
        {
            // Uses the same pass structure as SetQuickMod(mod, view). Unknown keys are ignored,
            // and padding and margin are parsed separately with the same fallback of 4.
            string[] prams = ActionRoute.GetPrams(mod);
            foreach (string pr in prams)
            {
                Dictionary<string, string> quickmods = SetQuickMod(mod);
                foreach (string key in quickmods.Keys)
                {
                    string value = quickmods[key];
                    switch (key)
                    {
                        case "textcolor":
                            b.TextColor = LayoutFactory.getColor(value);
                            break;
                        case "hide":
                            b.IsVisible = false;
                            break;
                        case "fade":
                            // FadeTo starts an animation to half opacity over 100 ms. Its task is
                            // not awaited, so the method returns while the fade runs.
                            b.FadeTo(0.5, 100);
                            break;
                        case "textproperty":
                            // The value is used as the binding path, resolved against the button's
                            // BindingContext.
                            b.SetBinding(Button.TextProperty, value);
                            break;
                        // text and content are synonyms here, so whichever key is applied last
                        // sets the text.
                        case "text":
                            b.Text = value;
                            break;
                        case "content":
                            b.Text = value;
                            break;
                        case "padding":
                            // Padding uses the same "left,top,right,bottom" format as margin and
                            // falls back to 4 on every side.
                            string[] margins = value.Trim().Split(',');
                            try
                            {
                                if(margins.Length >2)
                                {
                                    b.Padding = new Thickness(int.Parse(margins[0]), int.Parse(margins[1]), int.Parse(margins[2]), int.Parse(margins[3]));
                                }
                                else
                                {
                                    b.Padding = new Thickness(4,4,4,4);
                                }
                            }
                            catch(Exception e)
                            {
                                b.Padding = new Thickness(4, 4, 4, 4);
                            }                               
                            break;
                        case "margin":
                            string[] margin = value.Trim().Split(',');
                            try
                            {
                                if (margin.Length > 2)
                                {
                                    b.Margin = new Thickness(int.Parse(margin[0]), int.Parse(margin[1]), int.Parse(margin[2]), int.Parse(margin[3]));
                                }
                                else
                                {
                                    b.Margin = new Thickness(4, 4, 4, 4);
                                }
                            }
                            catch
                            {
                                b.Margin = new Thickness(4, 4, 4, 4);
                            }
                            break;
                    }
                }
            }
            return b;
        }

        internal VC_Editor SetEditMod(string mod, VC_Editor txt)
        {
            string[] prams = ActionRoute.GetPrams(mod);
            foreach (string pr in prams)
            {
                Dictionary<string, string> quickmods = SetQuickMod(mod);
                foreach (string key in quickmods.Keys)
                {
                    string value = quickmods[key];
                    switch (key)
                    {
                        case "mandatory":
                            // mandatory gives the editor a fixed background colour, whatever its
                            // value.
                            txt.BackgroundColor = LayoutFactory.getColor("#ffff99");
                            break;
                        case "enabled":
                            // Only "true", in any letter case, enables the editor. Every other
                            // value, including an empty one, disables it.
                            switch(value.ToLower())
                            {
                                case "true":
                                    txt.IsEnabled = true;
                                    break;
                                default:
                                    txt.IsEnabled = false;
                                    break;
                            }
                            break;
                        case "title":
                            // title, text and content all set Editor.Text; text goes through
                            // SetValue, which has the same effect as the property setter.
                            txt.Text = value;
                            break;
                        case "textproperty":
                            // Binds the editor text to the path named by value, so the shown text
                            // follows the binding context instead of a fixed string.
                            txt.SetBinding(Editor.TextProperty, value);
                            break;
                        case "text":
                            txt.SetValue(Editor.TextProperty, value);
                            break;
                        case "content":
                            txt.Text = value;
                            break;
                    }
                }
            }
            return txt;
        }

        /// <summary>
        /// Maps keys onto an entry the same way as for the editor. title and text both set Text,
        /// and placeholdertext sets the hint shown while the entry is empty.
        /// </summary>
        internal VC_Entry SetEntryMod(string mod, VC_Entry txt)
        {
            string[] prams = ActionRoute.GetPrams(mod);
            foreach (string pr in prams)
            {
                Dictionary<string, string> quickmods = SetQuickMod(mod);
                foreach (string key in quickmods.Keys)
                {
                    string value = quickmods[key];
                    switch (key)
                    {
                        case "mandatory":
                            // mandatory uses the same fixed colour as the editor, regardless of
                            // value.
                            txt.BackgroundColor = LayoutFactory.getColor("#ffff99");
                            break;
                        case "title":
                            txt.Text = value;
                            break;
                        case "text":
                            txt.Text = value;
                            break;
                        case "placeholdertext":
                            txt.Placeholder = value;
                            break;
                        case "ispassword":
                            // ispassword masks input whenever the key is present. Its value is not
                            // read, so "false" also turns masking on.
                            txt.IsPassword = true;
                            break;
                      
                    }
                }
            }
            return txt;
        }
    }
}
