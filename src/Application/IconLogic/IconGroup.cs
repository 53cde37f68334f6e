/*
 * Shows a set of icons as grid pages for the current page orientation, one page at a time, with a
 * row of dots marking the shown page. SetupIcons reads node dictionaries through key names taken
 * from config and drops icons that their attributes exclude. It then asks the page logic to update
 * each icon's meta entry, and MakePanel cuts the list into IconPanel pages. The panels and Index
 * are static, so all instances share them until Clear resets them. Swipes move Index, and
 * UpdateDisplay redraws the panel and the dots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using LandeTec.Ui.Controls;
using LandeTec.Ui.Models;
using LandeTec.Ui.Dynamic;
using LandeTec.Application.ActionLogic;

namespace LandeTec.Application.IconLogic
{
	public class IconGroup : VC_StackLayout
	{
		/// <summary>
		/// Shared by every instance. UpdateDisplay clamps it to the last panel when the list
		/// shrinks, and it ends at -1 when the orientation's list is empty.
		/// </summary>
		public static int Index { get; protected set; } = 0;
		public bool HasFavoritePanel { get; protected set; }
		private StackLayout _pageIndicator = new StackLayout();
		/// <summary>
		/// An entry exists only once MakePanel has run for that orientation. MakePanel adds it with
		/// Add, so an existing entry has to be removed first, which UpdateIconPanel does.
		/// </summary>
		private static Dictionary<LandeTec.Ui.Models.PageLayoutData.Orientation, List<IconPanel>> _panels = new Dictionary<LandeTec.Ui.Models.PageLayoutData.Orientation, List<IconPanel>>();
		/// <summary>
		/// Dots for this instance, one per panel; they are made again whenever the panel count
		/// changes.
		/// </summary>
		private Dictionary<LandeTec.Ui.Models.PageLayoutData.Orientation, List<BoxView>> indercators = new Dictionary<LandeTec.Ui.Models.PageLayoutData.Orientation, List<BoxView>>();

		/// <summary>
		/// Tallest icon over the current orientation's panels, or -1 when there are none or nothing
		/// has been laid out yet.
		/// </summary>
		public static double GetIconHeight
		{ 
			get
			{
				double height = -1;
				if (_panels.ContainsKey(LandeTec.Ui.Dynamic.Page.PageData.PageOrientation))
				{
					foreach (IconPanel _panel in _panels[LandeTec.Ui.Dynamic.Page.PageData.PageOrientation])
					{
						if (height < _panel.GetIconHeight)
						{
							height = _panel.GetIconHeight;
						}
					}        
				}
				return height;
			}
		}

		/// <summary>
		/// Shows any panels already stored for the orientation, starting at the shared Index.
		/// </summary>
		public IconGroup()
		{
			HorizontalOptions = LayoutOptions.FillAndExpand;
			VerticalOptions = LayoutOptions.FillAndExpand;
			// Assign Gesture Recogizer
			SwipeGestureRecognizer swipeLeft = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
			swipeLeft.Swiped += NextPanel;
			SwipeGestureRecognizer swipeRight = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
			swipeRight.Swiped += PreviousPanel;
			GestureRecognizers.Add(swipeLeft);
			GestureRecognizers.Add(swipeRight);
			UpdateDisplay();
		}

		/// <summary>
		/// After this, the next SetupIcons builds the panels again for every orientation.
		/// </summary>
		public static void Clear()
		{
			_panels = new Dictionary<LandeTec.Ui.Models.PageLayoutData.Orientation, List<IconPanel>>();
			Index = 0;
		}

		/// <summary>
		/// When the orientation has no entry at all, Undefined panels are tried, without clamping.
		/// The dot row is appended after the panel.
		/// </summary>
		public void UpdateDisplay()
		{
			
			if (_panels.ContainsKey(LandeTec.Ui.Dynamic.Page.PageData.PageOrientation)) // could be 0
			{
				// Clamp, e.g. Index 3 with two panels becomes 1.
				if (Index >= _panels[LandeTec.Ui.Dynamic.Page.PageData.PageOrientation].Count)
				{
					Index = _panels[LandeTec.Ui.Dynamic.Page.PageData.PageOrientation].Count - 1;
				}

				if (0 <= Index && Index < _panels[LandeTec.Ui.Dynamic.Page.PageData.PageOrientation].Count)
				{
					Children.Clear();
					_panels[LandeTec.Ui.Dynamic.Page.PageData.PageOrientation][Index].VerticalOptions = LayoutOptions.StartAndExpand;
					_panels[LandeTec.Ui.Dynamic.Page.PageData.PageOrientation][Index].HorizontalOptions = LayoutOptions.StartAndExpand;
					Children.Add(_panels[LandeTec.Ui.Dynamic.Page.PageData.PageOrientation][Index]);
				}
			}
			else if (_panels.ContainsKey(PageLayoutData.Orientation.Undefined) && 0 <= Index && Index < _panels[PageLayoutData.Orientation.Undefined].Count)
			{
				Children.Clear();
				_panels[PageLayoutData.Orientation.Undefined][Index].VerticalOptions = LayoutOptions.StartAndExpand;
				_panels[PageLayoutData.Orientation.Undefined][Index].HorizontalOptions = LayoutOptions.StartAndExpand;
				Children.Add(_panels[PageLayoutData.Orientation.Undefined][Index]);
			}
			UpdatePageIndicator();
		}

		/// <summary>
		/// Stops at the last panel instead of wrapping.
		/// </summary>
		public void NextPanel(object sender, SwipedEventArgs e)
		{
			if (e.Direction == SwipeDirection.Left && _panels.ContainsKey(LandeTec.Ui.Dynamic.Page.PageData.PageOrientation))
			{
				if (Index + 1 < _panels[LandeTec.Ui.Dynamic.Page.PageData.PageOrientation].Count)
				{
					Index++;
					UpdateDisplay();
				}
			}
		}

		public void PreviousPanel(object sender, SwipedEventArgs e)
		{
			if (e.Direction == SwipeDirection.Right && _panels.ContainsKey(LandeTec.Ui.Dynamic.Page.PageData.PageOrientation))
			{
				if (Index - 1 > -1)
				{
					Index--;
					UpdateDisplay();
				}
			}
		}

		/// <summary>
		/// Builds panels for the current orientation. It only does so the first time for that
		/// orientation, when the configured columns or rows differ from the stored ones, or when
		/// the stored list is empty. Otherwise the existing panels are reused and nodes are ignored.
		/// </summary>
		internal void SetupIcons(Dictionary<int, Dictionary<string, string>> nodes, Dictionary<string, string> config)
		{
            // The || short-circuits, so UpdateIconPanel runs only when an entry exists. When it
            // returns true it has already removed that entry, which MakePanel's Add needs.
            if (!_panels.ContainsKey(LandeTec.Ui.Dynamic.Page.PageData.PageOrientation) || UpdateIconPanel(config))
			{
				if (config.ContainsKey("favorite"))
				{
					// Changed only when the key is present, and the comparison ignores case.
					HasFavoritePanel = string.Compare(config["favorite"], "true", true) == 0;
				}

				// Each config entry names the node key to read for a field, falling back to the
				// field's own name. For example, config["description"] = "label" makes each node's
				// "label" value its Description.
				string orderKey = config.ContainsKey("order") ? config["order"] : "order";
				string codeKey = config.ContainsKey("code") ? config["code"] : "code";
				string imageNameKey = config.ContainsKey("imageName") ? config["imageName"] : "imageName";
				string descriptionKey = config.ContainsKey("description") ? config["description"] : "description";
				string imageMetaKey = config.ContainsKey("imageMeta") ? config["imageMeta"] : "imageMeta";
				string descriptionMetaKey = config.ContainsKey("descriptionMeta") ? config["descriptionMeta"] : "descriptionMeta";
				string setPageKey = config.ContainsKey("setPage") ? config["setPage"] : "setPage";
				string setPageMetaKey = config.ContainsKey("setPageMeta") ? config["setPageMeta"] : "setPageMeta";
				string attributesKey = config.ContainsKey("attributes") ? config["attributes"] : "attributes";
                string backgroundColorKey = config.ContainsKey("backgroundColor") ? config["backgroundColor"] : "backgroundColor";
                string borderColorKey = config.ContainsKey("borderColor") ? config["borderColor"] : "borderColor";
                string textColorKey = config.ContainsKey("textColor") ? config["textColor"] : "textColor";
                double fontSize = 10;

                if (config.ContainsKey("iconFontSize"))
                {
                    // A value that fails to parse leaves 0, because TryParse writes 0 on failure.
                    Double.TryParse(config["iconFontSize"], out fontSize);
                }
                


                List<IconItem> tempItems = new List<IconItem>();
				// Items keep the order in which nodes enumerates its keys; the parsed order is
				// only stored on the item.
				foreach (int key in nodes.Keys)
				{
					int order = -1;
					if (nodes[key].ContainsKey(orderKey))
					{
						int.TryParse(nodes[key][orderKey], out order);
					}

					// default color if textcolor is empty string
					if (nodes[key].ContainsKey(textColorKey) && String.IsNullOrEmpty(nodes[key][textColorKey]))
					{
						// This writes into the caller's node dictionary, and a missing text color
						// gets the same default below.
						nodes[key][textColorKey] = "#6696C8";
					}

					// Missing keys give empty strings, which lets IconItem's Has checks trim these
					// fields. An empty border color leaves the border unset.
					tempItems.Add(new IconItem
					{
						Order = order,
						Code = nodes[key].ContainsKey(codeKey) ? nodes[key][codeKey] : "",
						ImageName = nodes[key].ContainsKey(imageNameKey) ? nodes[key][imageNameKey] : "",
						Description = nodes[key].ContainsKey(descriptionKey) ? nodes[key][descriptionKey] : "",
						ImageMeta = nodes[key].ContainsKey(imageMetaKey) ? nodes[key][imageMetaKey] : "",
						DescriptionMeta = nodes[key].ContainsKey(descriptionMetaKey) ? nodes[key][descriptionMetaKey] : "",
						SetPage = nodes[key].ContainsKey(setPageKey) ? nodes[key][setPageKey] : "",
						SetPageMeta = nodes[key].ContainsKey(setPageMetaKey) ? nodes[key][setPageMetaKey] : "",
						Attributes = nodes[key].ContainsKey(attributesKey) ? nodes[key][attributesKey] : "",
						TextColor = nodes[key].ContainsKey(textColorKey) ? nodes[key][textColorKey] : "#6696C8",
						IconBackgroundColor = nodes[key].ContainsKey(backgroundColorKey) ? nodes[key][backgroundColorKey] : "#FFFFFF",
						IconBorderColor = nodes[key].ContainsKey(borderColorKey) ? nodes[key][borderColorKey] : "",
						FontSize = fontSize,
					});
				}
				// Filtering runs first, so excluded icons trigger no meta update and take no grid
				// slot.
				tempItems = ActionIconAttributes(tempItems);
				ActionIconUpdate(tempItems);
				// The defaults are 4×3; as with the font size, an unparsable value becomes 0.
				int columns = 4, rows = 3;
				if (config.ContainsKey("columns"))
				{
					int.TryParse(config["columns"], out columns);
				}
				if (config.ContainsKey("rows"))
				{
					int.TryParse(config["rows"], out rows);
				}

				MakePanel(tempItems, columns, rows);


            }
		}

		/// <summary>
		/// Gives the number of rows of itemHeight that fit into the parsed height; for example,
		/// "300" and 60 give 5. It returns -1 for an empty string or an itemHeight of 10 or less.
		/// </summary>
		private int GetAjustedIconHeight(string panelHeightStr, double itemHeight)
		{
			int rows = -1;

			if (!String.IsNullOrEmpty(panelHeightStr) && itemHeight > 10)
			{
				double panelHeight = 0;
				double.TryParse(panelHeightStr, out panelHeight);
				rows = (int)Math.Floor(panelHeight / itemHeight);
			}
			return rows;
		}

		/// <summary>
		/// Returns true and removes the stored panels when the config's columns or rows differ from
		/// the first existing panel's, or when the stored list is empty. Missing keys keep the
		/// current values.
		/// </summary>
		private bool UpdateIconPanel(Dictionary<string, string> config)
		{
			bool update = false;
			if (_panels.ContainsKey(LandeTec.Ui.Dynamic.Page.PageData.PageOrientation))
			{
				var panel = _panels[LandeTec.Ui.Dynamic.Page.PageData.PageOrientation];
				// An empty list from an earlier build is removed so the panels are built again.
				if (panel.Count == 0)
				{
					_panels.Remove(LandeTec.Ui.Dynamic.Page.PageData.PageOrientation);
					Index = 0;
					return true;
				}
				// Only the first panel is checked, because MakePanel gives every panel the same
				// size. For example, a stored 4×3 with config columns "5" rebuilds, and Index is
				// left for UpdateDisplay to clamp.
				int columns = panel[0].ItemsPerRow;
				int rows = panel[0].NumberOfRows;
				if (config.ContainsKey("columns"))
				{
					int.TryParse(config["columns"], out columns);
				}
				if (config.ContainsKey("rows"))
				{
					int.TryParse(config["rows"], out rows);
				}
				if (columns != panel[0].ItemsPerRow || rows != panel[0].NumberOfRows)
				{
					update = true;
					_panels.Remove(LandeTec.Ui.Dynamic.Page.PageData.PageOrientation);
				}
			}
			return update;
		}

		/// <summary>
		/// Runs update on the current page's logic entry named by each icon's meta, preferring the
		/// description meta over the image meta. Names without an entry are skipped.
		/// </summary>
		private void ActionIconUpdate(List<IconItem> iconItems)
		{
			var currentPage = GarnelorXamarinApplication.Instance.getCurrentPage();
			if(currentPage == null)
			{
				return;
			}
			foreach (IconItem _item in iconItems)
			{
				if (_item.HasDescriptionMeta || _item.HasImageMeta)
				{
					string meta = _item.HasDescriptionMeta ? _item.DescriptionMeta : _item.ImageMeta;

					if (currentPage.PageLogic.ContainsKey(meta))
					{
						currentPage.PageLogic[meta].update();
					}
				}
			}
		}

		/// <summary>
		/// ActionRoute.GetSubActions splits the attributes into keys and values. A "correspondence"
		/// key whose value is "true" (both in any case) drops the icon when
		/// Settings.HasCorrespondence is false. Any other key is only logged.
		/// </summary>
		private List<IconItem> ActionIconAttributes(List<IconItem> iconItems)
		{
			var newIconItems = new List<IconItem>();
			var remove = false;
			foreach (var _item in iconItems)
			{
				if (_item.HasAttributes)
				{
					// Reset for each icon, so a dropped icon doesn't drop the next one.
					remove = false;
                    try
					{
						var subRoutine = ActionRoute.GetSubActions(_item.Attributes);
						foreach (var iconKey in subRoutine.Keys)
						{
                            string subKey = iconKey.ToLower();
                            if (subKey == "correspondence")
                            {
                                bool hasCorrespondence = String.Compare(subRoutine[iconKey], "true", true) == 0;
                                if (!Settings.HasCorrespondence && hasCorrespondence)
                                {
                                    remove = true;
                                }
                            }
                            else
                            {
                                GarneLorMods.Utilities.Log(new InvalidOperationException("IconGroup : No option for the attribute of '" + iconKey + "' item." + "Discription " + _item.Description), "");
                            }
                        }
					}
					catch (Exception e)
					{
						// The icon is kept unless an earlier key of it already set remove.
						GarneLorMods.Utilities.Log(e, "");
					}
					if (!remove)
					{
						newIconItems.Add(_item);
					}
				}
				else
				{
                    newIconItems.Add(_item);
				}
			}
            return newIconItems;
		}

		/// <summary>
		/// Pages hold columns × rows icons; for example, 14 icons at 4×3 give a page of 12 and a
		/// page of 2. Each icon is built here and again inside IconPanel.
		/// </summary>
		private void MakePanel(List<IconItem> iconItems, int columns, int rows)
		{
			_panels.Add(LandeTec.Ui.Dynamic.Page.PageData.PageOrientation, new List<IconPanel>());
			List<IconItem> temp = new List<IconItem>();
			int itemsPerPanel = columns * rows;
			foreach (IconItem _item in iconItems)
			{
				_item.MakeIcon();
				temp.Add(_item);
				if (temp.Count >= itemsPerPanel)
				{
					_panels[LandeTec.Ui.Dynamic.Page.PageData.PageOrientation].Add(new IconPanel(temp, columns, rows));
					temp = new List<IconItem>();
				}
			}
			if (temp.Count > 0)
			{
				_panels[LandeTec.Ui.Dynamic.Page.PageData.PageOrientation].Add(new IconPanel(temp, columns, rows));
			}
			UpdateDisplay();
		}

		/// <summary>
		/// The dots are made again only when their count differs from the panel count. The star,
		/// auto, star columns center them, and the 2-unit row adds space beneath. Nothing is added
		/// when the orientation has no panels.
		/// </summary>
		private void UpdatePageIndicator()
		{
			_pageIndicator.Children.Clear();


            if (!indercators.ContainsKey(LandeTec.Ui.Dynamic.Page.PageData.PageOrientation))
            {
                indercators.Add(LandeTec.Ui.Dynamic.Page.PageData.PageOrientation, new System.Collections.Generic.List<Xamarin.Forms.BoxView>());
            }

            if (_panels.ContainsKey(LandeTec.Ui.Dynamic.Page.PageData.PageOrientation))
			{
				if (indercators[LandeTec.Ui.Dynamic.Page.PageData.PageOrientation].Count != _panels[LandeTec.Ui.Dynamic.Page.PageData.PageOrientation].Count)
				{
					indercators[LandeTec.Ui.Dynamic.Page.PageData.PageOrientation] = new List<BoxView>();
					for (int i = 0; i < _panels[LandeTec.Ui.Dynamic.Page.PageData.PageOrientation].Count; i++)
					{
						BoxView indicator = new BoxView
						{
							WidthRequest = 10,
							HeightRequest = 10,
							Color = Color.LightGray
						};
						indercators[LandeTec.Ui.Dynamic.Page.PageData.PageOrientation].Add(indicator);
					}
				}
				foreach (BoxView ind in indercators[LandeTec.Ui.Dynamic.Page.PageData.PageOrientation])
				{
					ind.Color = Color.LightGray;
				}
				// Index is -1 after clamping an empty list, and then no dot is marked.
				if (0 <= Index && Index < indercators[LandeTec.Ui.Dynamic.Page.PageData.PageOrientation].Count)
				{
					indercators[LandeTec.Ui.Dynamic.Page.PageData.PageOrientation][Index].Color = LandeTec.Ui.Dynamic.LayoutFactory.getColor("vcarebluedark");
				}
				Grid mainGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
				mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), });
				mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto), });
				mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), });
				mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Absolute) });
				StackLayout indicatorHolder = new StackLayout { Orientation = StackOrientation.Horizontal };
				foreach (BoxView ind in indercators[LandeTec.Ui.Dynamic.Page.PageData.PageOrientation])
				{
					indicatorHolder.Children.Add(ind);
				}
				indicatorHolder.SetValue(Grid.RowProperty, 0);
				indicatorHolder.SetValue(Grid.ColumnProperty, 1);
				mainGrid.Children.Add(indicatorHolder);
				_pageIndicator.Children.Add(mainGrid);
				Children.Add(_pageIndicator);
			}
		}
	}
}
