/*
 * Builds a grid of tappable tiles inside a stack layout from records parsed out of an XML string,
 * using the "setOnClick" settings in ActionList to choose image tiles, text buttons or label
 * tiles. DisplayButtons first refills the shared nodes field from the XML and loads graph data and
 * triggers. Then, for a View or StackLayout type, it clears the layout found under Tag and places
 * one tile per record into a Grid, row by row, wrapping after the configured column count. The
 * image tap handler reads the nodes field when it fires, not when it is built, so it sees whatever
 * dictionary a later call has stored there. The method ends by asking the page to update the view
 * under Tag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Xamarin.Forms;
using LandeTec.Application;
using LandeTec.Application.ActionLogic;
using LandeTec.GarneLorMods;
using static LandeTec.GarneLorMods.VC_graths;
using Path = System.IO.Path;

namespace LandeTec.Ui.Dynamic
{
    using Utilities = LandeTec.GarneLorMods.Utilities;
    public partial class MetaData
    {
        /// <summary>
        /// Runs in three stages: load records and graph data from xml, build the tiles if
        /// "setOnClick" is configured, then refresh the view. Stages one and two are independent,
        /// so a null or one-character xml skips loading but still builds tiles from the nodes field
        /// as it stands.
        /// </summary>
        private void DisplayButtons(string xml)
        {
    // A string of length 0 or 1 is treated like null, and loading is skipped.
    if (xml != null && xml.Length > 1)
            {
                // A fresh dictionary is made on every load, so records from an earlier call never
                // mix with this XML's records.
                nodes = new Dictionary<int, Dictionary<string, string>>();
                try
                {
                    LoadNodes(xml, nodes, NodeName);
                }
                catch (Exception e)
                {
                    Utilities.Log("Exception loading Nodes on Page: " + page.Name + " Tag: " + Tag + " e:" + e);
                    // This return also skips the refresh at the end of the method, so a failed
                    // load leaves the view as it was.
                    return;
                }
                // Reset first so that a parse failure below leaves parentGrathNode null rather
                // than pointing at the previous document.
                parentGrathNode = null;
                try
                {
                    var doc = new XmlDocument();
                    doc.Load(new StringReader(xml));
                    parentGrathNode = doc.DocumentElement;
                    // MoveToNode is given the root and the DisplayButtonsNode name before popData
                    // reads from that same root. A failure anywhere in this block is only logged,
                    // and triggers are still displayed.
                    MoveToNode(parentGrathNode, DisplayButtonsNode);
                    GrathData = new XMLGrapthData();
                    GrathData.popData(parentGrathNode);
                }
                catch (Exception e)
                {
                    Utilities.Log("Exception processing DisplayButtons Page: " + e.ToString());
                }
                DisplayTriggers(xml);
            }
            // Tiles are built only when the action list has a "setOnClick" entry, whose
            // sub-actions hold all the tile settings read below.
            if (ActionList.ContainsKey("setOnClick"))
            {
                // Other view types get no tiles, but they still reach the updateView call at the
                // end.
                if (GarnelorXamarinApplication.strEq(Type, "View", true) || GarnelorXamarinApplication.strEq(Type, "StackLayout", true))
                {
                    // A direct cast is used, so the view registered under Tag must be a
                    // VC_StackLayout. A missing view returns null and skips tile building.
                    Controls.VC_StackLayout stackLayout = (Controls.VC_StackLayout)page.getView(Tag);
                    if (stackLayout != null)
                    {
                        var buttonSettings = ActionRoute.GetSubActions(ActionList, "setOnClick");
                        // The same holder is shared by every PageChanger, ImageChanger and
                        // SetTextCommand made below, so all of them reach back to this MetaData
                        // instance and the same settings.
                        var holder = new di { ph = this, buttonSettings = buttonSettings };
                        var innerLimisNode = "";
                        // LimitNode returns the value that records are filtered against, plus an
                        // inner value through the out parameter. Only the label mode uses them.
                        var limitNode = LimitNode(buttonSettings, out innerLimisNode);
                        if (nodes.Count >= 0)
                        {
                            // Old tiles are removed before the new grid is added, so repeated
                            // calls replace the tiles rather than appending to them.
                            stackLayout.Children.Clear();
                            var column = 1;
                            if (buttonSettings.ContainsKey("column"))
                            {
                                // With no "column" setting there is one tile per row. A value that
                                // does not parse makes TryParse write 0, and then every tile wraps
                                // onto its own row, because gridCol >= 0 holds after the first
                                // tile.
                                int.TryParse(buttonSettings["column"], out column);
                            }
                            var contentGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
                            // AddRowColl sets up the grid for the column count, and it is called
                            // again with 0 each time a row fills. gridRow and gridCol track the
                            // next free cell.
                            contentGrid = AddRowColl(contentGrid, column);
                            var gridCol = 0;
                            var gridRow = 0;
                            // Only one mode applies, and the checks run in order: "isImage" wins
                            // over "isText", which wins over "isLabel". Each mode's setting names
                            // the record field that holds the image, text or label.
                            if (buttonSettings.ContainsKey("isImage"))
                            {
                                // Each pass of foreach has its own nodeNum, so every tap handler
                                // and changer built in the loop keeps the key of its own record.
                                foreach (var nodeNum in nodes.Keys)
                                {
                                    var imgButton = new Controls.VC_Image();
                                    var tapImageRecognizer = new TapGestureRecognizer();
                                    // Tap handler for the image. Its steps match PageChanger, the
                                    // SingleTap handler below, so a change to one should be made to both.
                                    tapImageRecognizer.Tapped += (s, e) =>
                                    {
                                        Page tempPage = page;
                                        // NodeID is set before anything else so that the later
                                        // calls on this instance act on the tapped record.
                                        NodeID = nodeNum;
                                        page.CopyToo(buttonSettings);
                                        var key = "";
                                        var value = "";
                                        if (buttonSettings.ContainsKey("getPage"))
                                        {
                                            // When "getPage" is set, the saved values go to that
                                            // page instead of this one. An unknown page name stops
                                            // the handler before anything is saved.
                                            tempPage = page.ContentApplication.getPageL(buttonSettings["getPage"]);
                                            if (tempPage == null)
                                            {
                                                Utilities.Log("Failed to find Page: " + buttonSettings["getPage"] + " Tag: " + Tag);
                                                return;
                                            }
                                        }
                                        // A missing "key" is only logged. The handler carries on
                                        // with an empty key.
                                        if (buttonSettings.ContainsKey("key"))
                                        {
                                            key = buttonSettings["key"];
                                        }
                                        else
                                        {
                                            Utilities.Log("No key set for Tag: " + Tag + " on Page: " + page.Name);
                                        }
                                        // "value" names a field of the tapped record. If the
                                        // record lacks that field, value stays empty.
                                        if (buttonSettings.ContainsKey("value"))
                                        {
                                            if (nodes[nodeNum].ContainsKey(buttonSettings["value"]))
                                            {
                                                value = nodes[nodeNum][buttonSettings["value"]];
                                            }
                                        }
                                        else
                                        {
                                            Utilities.Log(" No value set for Tag: " + Tag);
                                        }
                                        // The record's base64 image string is stored under key in
                                        // SavedDataDispay, replacing any entry already there.
                                        if (tempPage.SavedDataDispay.ContainsKey(key))
                                        {
                                            tempPage.SavedDataDispay[key] = nodes[nodeNum][buttonSettings["isImage"]];
                                        }
                                        else
                                        {
                                            var key2 = buttonSettings["isImage"];
                                            var value2 = nodes[nodeNum][key2];
                                            tempPage.SavedDataDispay.Add(key, value2);
                                        }
                                        // setSaveData on the target page receives the plain value.
                                        // setSaveData(nodeNum) on this instance receives the
                                        // record key.
                                        tempPage.setSaveData(key, value);
                                        setSaveData(nodeNum);
                                        SetNodeDefalutsKeys(nodes[nodeNum]);
                                        page.AddToHotList(ActionList, nodes[nodeNum], Tag);
                                        if (buttonSettings.ContainsKey("update"))
                                        {
                                            var prams = ActionRoute.GetPrams(buttonSettings["update"]);
                                            // The update list is read as pairs, where each "tag"
                                            // entry is followed by the view tag to refresh. For
                                            // example, "tag,header,tag,footer" updates header and
                                            // then footer. The index is advanced past the tag name
                                            // so that the name is not tested as a keyword.
                                            for (int paraCount = 0; paraCount < prams.Length; paraCount++)
                                            {
                                                if (GarnelorXamarinApplication.strEq(prams[paraCount], "tag", true))
                                                {
                                                    paraCount++;
                                                    page.updateView(prams[paraCount]);
                                                }
                                            }
                                        }
                                        if (buttonSettings.ContainsKey("setPage"))
                                        {
                                            // "setPage" set to "logic" runs page logic instead of
                                            // navigating, but only when the action list also has a
                                            // "logic" entry. Any other value is used as the name
                                            // of the page to go to.
                                            if ((GarnelorXamarinApplication.strEq(buttonSettings["setPage"], "logic", true)) && ActionList.ContainsKey("logic"))
                                            {
                                                var logicSub = ActionRoute.GetSubActions(ActionList, "logic");
                                                if (logicSub.ContainsKey("node"))
                                                {
                                                    // Only the first parameter of "node" is read. It
                                                    // decides where the value used to pick the logic
                                                    // comes from.
                                                    var go = ActionRoute.GetPrams(logicSub["node"])[0];
                                                    if (go == "popupmenu")
                                                    {
                                                        // For "popupmenu", the choice comes from the popup
                                                        // menu and replaces the record value. Otherwise a
                                                        // value that is itself a SavedData key is swapped
                                                        // for the stored entry, one level deep.
                                                        value = page.popupMenuValue;
                                                    }
                                                    else if (page.SavedData.ContainsKey(value))
                                                    {
                                                        value = page.SavedData[value];
                                                    }

                                                    if (logicSub.ContainsKey("options"))
                                                    {
                                                        var prams = ActionRoute.GetPrams(logicSub["options"]);
                                                        var options = new Dictionary<string, string>();
                                                        // "options" is read as name/value pairs. For
                                                        // example, "a,x,b,y" gives {a: x, b: y}. A single
                                                        // parameter leaves the dictionary empty, so no logic
                                                        // runs.
                                                        if (prams.Length > 1)
                                                        {
                                                            for (int count = 0; count < prams.Length; count++)
                                                            {
                                                                options.Add(prams[count], prams[count + 1]);
                                                                count++;
                                                            }
                                                        }
                                                        // Only the option names are checked here. When value
                                                        // is one of them and PageLogic has an entry under
                                                        // the same name, that entry's Logic runs.
                                                        if (options.ContainsKey(value))
                                                        {
                                                            if (page.PageLogic.ContainsKey(value))
                                                            {
                                                                page.PageLogic[value].Logic();
                                                            }
                                                        }
                                                    }
                                                }

                                            }
                                            else
                                            {
                                                page.ContentApplication.setPage(buttonSettings["setPage"]);
                                            }
                                            // The refresh runs after either branch of "setPage".
                                            // It also runs when logic mode found nothing to run.
                                            GarnelorXamarinApplication.Instance.RefreshPage(true);
                                        }
                                    };
                                    imgButton.GestureRecognizers.Add(tapImageRecognizer);
                                    imgButton.SingleTap += new PageChanger { nodeNum = nodeNum, pi = holder }.pageChangerClicked;

                                    // A record without the image field gets no tile. Its image
                                    // control and handlers are built but never added to the grid.
                                    if (nodes[nodeNum].ContainsKey(buttonSettings["isImage"]))
                                    {
                                        // Nesting a padded light-blue layout around a padded white
                                        // one draws a two-unit coloured frame around each image
                                        // tile.
                                        var border = new Controls.VC_StackLayout()
                                        {
                                            Padding = new Thickness(2, 2, 2, 2),
                                            BackgroundColor = LayoutFactory.getColor("vcarebluelight"),
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            VerticalOptions = LayoutOptions.FillAndExpand
                                        };
                                        var backColor = new Controls.VC_StackLayout()
                                        {
                                            Padding = new Thickness(3, 3, 3, 3),
                                            BackgroundColor = LayoutFactory.getColor("White"),
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            VerticalOptions = LayoutOptions.FillAndExpand
                                        };
                                        border.Children.Add(backColor);
                                        // FromBase64String throws on a malformed string. The image
                                        // branch has no try block, so that exception leaves the
                                        // method and skips the refresh.
                                        var imageAsBytes = System.Convert.FromBase64String(nodes[nodeNum][buttonSettings["isImage"]]);
                                        // ImageSource calls the factory each time it needs the
                                        // image, so a new MemoryStream is opened over the same
                                        // decoded bytes on every read.
                                        imgButton.Source = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
                                        imgButton.WidthRequest = 50;
                                        imgButton.HeightRequest = 50;
                                        backColor.Children.Add(imgButton);

                                        if (buttonSettings.ContainsKey("labelNode") && nodes[nodeNum].ContainsKey(buttonSettings["labelNode"]))
                                        {
                                            // "textColor" names a record field that holds the
                                            // colour name. Without that setting, or a record without
                                            // that field, the tile gets the default colour.
                                            var txtColor = buttonSettings.ContainsKey("textColor") && nodes[nodeNum].ContainsKey(buttonSettings["textColor"]) ? nodes[nodeNum][buttonSettings["textColor"]] : "vcarebluedark";

                                            backColor.Children.Add(new Controls.VC_Label()
                                            {
                                                Text = nodes[nodeNum][buttonSettings["labelNode"]],
                                                TextColor = LayoutFactory.getColor(txtColor),
                                                HorizontalTextAlignment = TextAlignment.Center,
                                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                                Margin = new Thickness(2, 2, 2, 2)
                                            });
                                        }
                                        // Row and column are attached properties on the tile, so
                                        // they must be set before the tile is placed into
                                        // contentGrid.
                                        border.SetValue(Grid.RowProperty, gridRow);
                                        border.SetValue(Grid.ColumnProperty, gridCol);
                                        contentGrid.Children.Add(border);
                                        gridCol++;
                                        // With column 3, tiles fill cells (0,0), (0,1) and (0,2).
                                        // The third tile brings gridCol to 3, so the row is
                                        // extended, gridCol goes back to 0 and the next tile lands
                                        // at (1,0).
                                        if (gridCol >= column)
                                        {
                                            contentGrid = AddRowColl(contentGrid, 0);
                                            gridCol = 0;
                                            gridRow++;
                                        }
                                    }
                                    else
                                    {
                                        Utilities.Log("Image button could not find Node: " + buttonSettings["isImage"] + ", Tag: " + Tag);
                                    }
                                }
                                stackLayout.Children.Add(contentGrid);
                            }
                            else if (buttonSettings.ContainsKey("isText"))
                            {
                                foreach (var nodeNum in nodes.Keys)
                                {
                                    var button = new Controls.VC_Button();
                                    if (nodes[nodeNum].ContainsKey(buttonSettings["isText"]))
                                    {
                                        button.Text = nodes[nodeNum][buttonSettings["isText"]];
                                    }
                                    else
                                    {
                                        // Placeholder text for a record without the text field.
                                        // Such a button is not added to the grid below.
                                        button.Text = "[Label not found]";
                                    }
                                    var tapButtonRecognizer = new TapGestureRecognizer();
                                    // Two separate ImageChanger instances serve the button: one
                                    // for the tap gesture and one for the Clicked event. Both
                                    // carry the same record key and holder.
                                    tapButtonRecognizer.Tapped += new ImageChanger { nodeNum = nodeNum, holder = holder }.saveImageChangerClicked;
                                    button.GestureRecognizers.Add(tapButtonRecognizer);
                                    button.Clicked += new ImageChanger { nodeNum = nodeNum, holder = holder }.pageChangerHistoryClicked;
                                    button.BorderWidth = 0;
                                    if (nodes[nodeNum].ContainsKey(buttonSettings["isText"]))
                                    {
                                        button.Text = nodes[nodeNum][buttonSettings["isText"]];
                                        button.VerticalOptions = LayoutOptions.FillAndExpand;
                                        button.HorizontalOptions = LayoutOptions.FillAndExpand;
                                        button.SetValue(Grid.RowProperty, gridRow);
                                        button.SetValue(Grid.ColumnProperty, gridCol);
                                        contentGrid.Children.Add(button);
                                        gridCol++;
                                        if (gridCol >= column)
                                        {
                                            contentGrid = AddRowColl(contentGrid, 0);
                                            gridCol = 0;
                                            gridRow++;
                                        }
                                    }
                                    else
                                    {
                                        Utilities.Log("Text button could not find Node: " + buttonSettings["isText"] + ", Tag: " + Tag);
                                    }
                                }
                                stackLayout.Children.Add(contentGrid);
                            }
                            else if (buttonSettings.ContainsKey("isLabel"))
                            {
                                // The whole label loop is wrapped in one try block. An exception
                                // logs and ends the loop, and the tiles placed so far are still
                                // added to the layout below.
                                try
                                {
                                    foreach (var nodeNum in nodes.Keys)
                                    {
                                        var textlabel = new Controls.VC_Label();
                                        // This second label has no text and carries the tap
                                        // recognizer. It shares grid cell (0,0) with the text
                                        // label and is added after it, so it lies on top and
                                        // receives the taps.
                                        var button = new Controls.VC_Label();
                                        var tapButtonRecognizer = new TapGestureRecognizer();

                                        tapButtonRecognizer.Tapped += new SetTextCommand { nodeNum = nodeNum, holder = holder }.logic;
                                        button.GestureRecognizers.Add(tapButtonRecognizer);

                                        if (nodes[nodeNum].ContainsKey(buttonSettings["isLabel"]))
                                        {
                                            var g = new Grid { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
                                            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                                            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                                            var l3 = new Controls.VC_StackLayout { WidthRequest = 100, HeightRequest = 50 };
                                            var l2 = new Controls.VC_StackLayout();
                                            // In label mode, "textColor" is a colour name taken
                                            // from the settings. In image mode it names a record
                                            // field that holds the colour.
                                            textlabel.Text = nodes[nodeNum][buttonSettings["isLabel"]] + " ";

                                            textlabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                                            textlabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
                                            textlabel.LineBreakMode = LineBreakMode.WordWrap;
                                            l3.VerticalOptions = LayoutOptions.FillAndExpand;
                                            l3.HorizontalOptions = LayoutOptions.FillAndExpand;
                                            l2.VerticalOptions = LayoutOptions.FillAndExpand;
                                            l2.HorizontalOptions = LayoutOptions.FillAndExpand;

                                            textlabel.TextColor = buttonSettings.ContainsKey("textColor") ? LayoutFactory.getColor(buttonSettings["textColor"]) : Color.Black;
                                            // Without a "color" setting, both the text label and
                                            // the inner layout take the default background of the
                                            // overlay label.
                                            textlabel.BackgroundColor = buttonSettings.ContainsKey("color") ? LayoutFactory.getColor(buttonSettings["color"]) : button.BackgroundColor;
                                            l2.BackgroundColor = buttonSettings.ContainsKey("color") ? LayoutFactory.getColor(buttonSettings["color"]) : button.BackgroundColor;
                                            if (buttonSettings.ContainsKey("boder"))
                                            {
                                                l3.BackgroundColor = buttonSettings.ContainsKey("boder") ? LayoutFactory.getColor(buttonSettings["boder"]) : Color.Black;
                                            }

                                            // Four comma-separated numbers set the left, top,
                                            // right and bottom padding of the outer layout, for
                                            // example "1,2,3,4". One or two values, or exactly
                                            // three values (the fourth index throws and is
                                            // caught), or a value that does not parse all fall
                                            // back to 4 on every side. With no "padding" setting,
                                            // the default padding stays.
                                            if (buttonSettings.ContainsKey("padding"))
                                            {
                                                var paddingValues = buttonSettings["padding"].Split(',');
                                                try
                                                {
                                                    if (paddingValues.Length > 2)
                                                    {
                                                        l3.Padding = new Thickness(int.Parse(paddingValues[0]), int.Parse(paddingValues[1]), int.Parse(paddingValues[2]), int.Parse(paddingValues[3]));
                                                    }
                                                    else
                                                    {
                                                        l3.Padding = new Thickness(4, 4, 4, 4);
                                                    }
                                                }
                                                catch
                                                {
                                                    l3.Padding = new Thickness(4, 4, 4, 4);
                                                }
                                            }
                                            button.VerticalOptions = LayoutOptions.FillAndExpand;
                                            button.HorizontalOptions = LayoutOptions.FillAndExpand;

                                            textlabel.SetValue(Grid.RowProperty, 0);
                                            textlabel.SetValue(Grid.ColumnProperty, 0);
                                            g.Children.Add(textlabel);

                                            button.SetValue(Grid.RowProperty, 0);
                                            button.SetValue(Grid.ColumnProperty, 0);
                                            g.Children.Add(button);

                                            l2.Children.Add(g);
                                            l3.Children.Add(l2);

                                            l3.SetValue(Grid.RowProperty, gridRow);
                                            l3.SetValue(Grid.ColumnProperty, gridCol);
                                            // A filter applies only when LimitNode returned a
                                            // non-empty value. The record must then hold the field
                                            // named by the "limitNode" setting.
                                            if (limitNode.Length > 0)
                                            {
                                                var key = buttonSettings.ContainsKey("limitNode") ? buttonSettings["limitNode"] : "";
                                                // A record passes when that field equals the limit
                                                // value. When the inner value is non-empty and
                                                // equals the limit, every record that has the field
                                                // passes. A filtered-out record does not advance
                                                // gridCol, so it leaves no gap in the grid.
                                                if (nodes[nodeNum].ContainsKey(key) && (GarnelorXamarinApplication.strEq(nodes[nodeNum][key], limitNode, true) || (innerLimisNode != "" && GarnelorXamarinApplication.strEq(innerLimisNode, limitNode, true))))
                                                {
                                                    contentGrid.Children.Add(l3);
                                                    gridCol++;
                                                    if (gridCol >= column)
                                                    {
                                                        contentGrid = AddRowColl(contentGrid, 0);
                                                        gridCol = 0;
                                                        gridRow++;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                contentGrid.Children.Add(l3);
                                                gridCol++;
                                                if (gridCol >= column)
                                                {
                                                    contentGrid = AddRowColl(contentGrid, 0);
                                                    gridCol = 0;
                                                    gridRow++;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            Utilities.Log("Label could not find node Name: " + buttonSettings["isLabel"] + " Tag: " + Tag);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Utilities.Log("Exception on Page: " + page.Name + " Tag:" + Tag + " e:" + e);
                                }
                                // The grid is added even when no tile was placed, so the cleared
                                // layout then holds an empty grid.
                                stackLayout.Children.Add(contentGrid);
                            }
                        }
                    }
                }
            }
            // Reached on every path except a failed record load and an exception that escapes the
            // method. It also runs when no "setOnClick" settings exist.
            page.updateView(Tag);
        }
    }
}
