/*
 * Builds alert tiles (AlertItem) from keyed alert records and arranges them either in a wrapping
 * dark-red FlexLayout or in a one-row Grid fitted to a given width. MakeAlerts reads node names
 * and display switches from actionData, then sets each tile's icon from the image cache or a
 * base64 field, and sets its description text. GetAlertPanalGrid stores its tiles in the shared
 * static AlertItems. Their sizes are folded into AlertHeight and AlertWidth at the start of the
 * next MakeAlerts call, so the column count depends on the previous build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LandeTec.Ui.Controls;
using LandeTec.Ui.Dynamic;
using LandeTec.GarneLorMods;
using Xamarin.Forms;

namespace LandeTec.Application.AlertLogic
{
    using Utilities = LandeTec.GarneLorMods.Utilities;
    /// <summary>
    /// This class will be used to display the patients alerts as a paneled row. Alerts are managed by Alert Items.
    /// </summary>
    public class AlertFactory
    {
        /// <summary>
        /// Shared across all calls; only GetAlertPanalGrid replaces it, and SaveAlertHeightWidth
        /// and GetAlertList read it.
        /// </summary>
        public static List<AlertItem> AlertItems { get; protected set; } = new List<AlertItem>();
        private static AlertFactory _instance;

        /// <summary>
        /// Creates the single instance on first access and returns it afterwards.
        /// </summary>
        public static AlertFactory Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AlertFactory();
                }
                return _instance;
            }
        }

        /// <summary>
        /// -1 means no size has been recorded yet.
        /// </summary>
        public static double AlertHeight = -1, AlertWidth = -1;

        /// <summary>
        /// Rebuilt from AlertItems on every read.
        /// </summary>
        public static Dictionary<int, Dictionary<string, string>> AlertListNodes => GetAlertList();

        public FlexLayout GetAlertPanel(Dictionary<int, Dictionary<string, string>> alertData, Dictionary<string, string> actionData)
        {
            var panel = new FlexLayout
            {
                JustifyContent = FlexJustify.End,
                AlignItems = FlexAlignItems.Start,
                Wrap = FlexWrap.Wrap,
                BackgroundColor = Color.DarkRed,
                Direction = FlexDirection.Row
            };
            // Unlike the grid path, these tiles are not stored in AlertItems.
            var panelAlerts = Instance.MakeAlerts(alertData, actionData);
            foreach (var item in panelAlerts)
            {
                panel.Children.Add(item);
            }
            return panel;
        }
        public List<AlertItem> MakeAlerts(Dictionary<int, Dictionary<string, string>> alertData, Dictionary<string, string> actionData, bool makeShort = false)
        {
            SaveAlertHeightWidth();

            var alerts = new List<AlertItem>();
            // Each actionData key overrides a default node name; a missing key falls back to the
            // literal.
            string photoNodeName = actionData.ContainsKey("photoNodeName") ? actionData["photoNodeName"] : "photo";
            string cachePhotoNodeName = actionData.ContainsKey("cachePhotoNodeName") ? actionData["cachePhotoNodeName"] : "vOID";
            string description = actionData.ContainsKey("descriptionNodeName") ? actionData["descriptionNodeName"] : "description";
            // The photo and description are shown unless the flag equals "false" ignoring case,
            // e.g. "False" hides them while "no" or "0" still shows them.
            bool displayPhoto = !(actionData.ContainsKey("displayPhoto") && string.Compare(actionData["displayPhoto"], "false", true) == 0);
            bool displaydescription = !(actionData.ContainsKey("displaydescription") && string.Compare(actionData["displaydescription"], "false", true) == 0);
            string textColor = actionData.ContainsKey("textColor") ? actionData["textColor"] : "#FFFFFF";
            // Tiles follow the dictionary's enumeration order, not the numeric order of the keys.
            foreach (var K in alertData.Keys)
            {
                var alert = new AlertItem(alertData[K], photoNodeName, cachePhotoNodeName, description);
                alert.ActionData = actionData;
                try
                {
                    if (displayPhoto)
                    {
                        // The cached image is used instead of the base64 field when the record's
                        // cache id is also a key in CachedImage.
                        if (alertData[K].ContainsKey(cachePhotoNodeName) && CachedServerData.CachedImage.ContainsKey(alertData[K][cachePhotoNodeName]))
                        {
                            alert.Icon.Source = CachedServerData.CachedImage[alertData[K][cachePhotoNodeName]];
                        }
                        else if (alertData[K].ContainsKey(photoNodeName))
                        {
                            // Invalid base64 throws FormatException, which is caught below, so the
                            // tile is still added without an icon.
                            var imageAsBytes = Convert.FromBase64String(alertData[K][photoNodeName]);
                            // The lambda opens a new stream over the same bytes each time the
                            // source is read.
                            alert.Icon.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(imageAsBytes));
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Utilities.Log(ex.Message);
                }

                if (displaydescription)
                {
                    // This lookup is outside the try, so a record without the description node
                    // throws KeyNotFoundException out of MakeAlerts.
                    string alertDescription = alertData[K][description];
                    // Short mode keeps 7 characters plus "..." for texts longer than 10, e.g. a
                    // 14-character text becomes 7 characters followed by "...", while a
                    // 10-character text stays whole.
                    if (makeShort && alertDescription.Length > 10) { alertDescription = $"{alertDescription.Substring(0, 7)}..."; }
                    alert.Description.Text = alertDescription;

                    alert.Description.TextColor = LayoutFactory.getColor(textColor);
                }

                alerts.Add(alert);
            }
            return alerts;
        }

        public Grid GetAlertPanalGrid(Dictionary<int, Dictionary<string, string>> alertData, Dictionary<string, string> subActionData, double panelWidth)
        {
            // Uses short descriptions; the result replaces the shared AlertItems, whose sizes are
            // measured at the next MakeAlerts call.
            AlertItems = Instance.MakeAlerts(alertData, subActionData, true);

            int colNum = 5;
            if (subActionData.ContainsKey("colNum"))
            {
                // If parsing fails, TryParse sets colNum to 0, not 5.
                int.TryParse(subActionData["colNum"], out colNum);
            }

            // A measured width overrides colNum, e.g. panelWidth 500 and AlertWidth 120 gives
            // floor(4.16) = 4 columns.
            if (panelWidth > 10 && AlertWidth > 10)
            {
                colNum = (int)System.Math.Floor(panelWidth / AlertWidth);
            }

            Grid grid = new Grid();
            for (int i = 0; i < colNum; i++) { grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); }
            // Uses a fixed row height once a height has been recorded, otherwise auto.
            if (AlertHeight > -1)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = AlertHeight });
            }
            else
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            // With more alerts than columns, the last column is kept for the more button, e.g.
            // colNum 4 and 6 alerts show 3 tiles plus the button.
            bool moreBtnRequired = colNum < AlertItems.Count;
            int colSectionCount = moreBtnRequired ? colNum - 1 : colNum;
            for (int i = 0; i < colSectionCount; i++)
            {
                if (i < AlertItems.Count)
                {
                    AlertItems[i].SetValue(Grid.RowProperty, 0);
                    AlertItems[i].SetValue(Grid.ColumnProperty, i);
                    grid.Children.Add(AlertItems[i]);
                }
            }

            VC_Button moreBtn = null;
            if (subActionData.ContainsKey("morebtn"))
            {
                try
                {
                    // Finds the button on the current page by the name in "morebtn"; a failed
                    // lookup or cast is logged and leaves moreBtn null.
                    moreBtn = (VC_Button)GarnelorXamarinApplication.Instance.getCurrentPage().getView(subActionData["morebtn"]);
                }
                catch (System.Exception ex)
                {
                    Utilities.Log($"AlertFactory - GetAlertPanalGrid {ex.Message}");
                }
            }

            if (moreBtn != null)
            {
                if (moreBtnRequired)
                {
                    moreBtn.IsVisible = true;
                    moreBtn.SetValue(Grid.RowProperty, 0);
                    // Max keeps the column at 0 when colNum is 0 and colSectionCount is -1.
                    moreBtn.SetValue(Grid.ColumnProperty, System.Math.Max(colSectionCount, 0));
                    grid.Children.Add(moreBtn);
                }
                else
                {
                    // The button is hidden and not added to the grid.
                    moreBtn.IsVisible = false;
                }
            }

            return grid;
        }

        /// <summary>
        /// Keeps the largest Height and Width across the previous tiles; Xamarin reports -1 before
        /// layout, so the request sizes serve as a fallback.
        /// </summary>
        private void SaveAlertHeightWidth()
        {
            foreach (AlertItem item in AlertItems)
            {
                AlertHeight = (item.Height > AlertHeight) ? item.Height : AlertHeight;
                AlertWidth = (item.Width > AlertWidth) ? item.Width : AlertWidth;
                if (AlertHeight == -1) { AlertHeight = item.HeightRequest; }
                if (AlertWidth == -1) { AlertWidth = item.WidthRequest; }
            }
        }

        private static Dictionary<int, Dictionary<string, string>> GetAlertList()
        {
            Dictionary<int, Dictionary<string, string>> list = new Dictionary<int, Dictionary<string, string>>();
            if (AlertItems != null)
            {
                foreach (var item in AlertItems)
                {
                    // Keys run 0, 1, 2 and so on in AlertItems order.
                    list.Add(list.Count, item.AlertData);
                }
            }

            return list;
        }
    }
}
