/*
 * Implements a Xamarin.Forms page whose controls are built at runtime and tracked by tag. viewlist
 * maps each tag to its view, and PageLogic maps the same tag to MetaData holding that control's
 * actions. The event handlers for search bars, entries, editors, check boxes, radio groups and
 * pickers look up the sender's name in PageLogic. They pass the new value to its MetaData through
 * onChange, setOnClick or update, and most then call action for the tag. getHomePage lays out a
 * grid of tappable app tiles, and reBindPage copies values from a node row held by another page
 * into this page's controls through each control's "bind" parameters.
 */
using System;
using System.Collections.Generic;
using LandeTec.Interfaces;
using LandeTec.Ui.Controls;
using LandeTec.Ui.Models;
using LandeTec.Ui.Pages;

using Xamarin.Forms;
using LandeTec.Database;
using LandeTec.Utilities;
using LandeTec.Application.ActionLogic;

namespace LandeTec.Ui.Dynamic
{
	using LandeTec.GarneLorMods;

	public partial class Page : ContentPage, ISwipeCallBack
	{
         /// <summary>
         /// PICKER is matched case-insensitively against MetaData.Type in updatePicker; the other
         /// constants name the remaining control kinds.
         /// </summary>
         public const String PICKER = "picker";
		public const String LISTVIEW = "listview";
		public const String TEXTBOX = "textbox";
		public const String DISPLAY = "display";
		public const string BUTTON = "button";

		internal Boolean hasLoaded = false;

		public VC_ScrollView ScrollView;
		
		public double LastScrollViewX = 0;
		public double LastScrollViewY = 0;

		public List<string> UpdateOnAppearing = new List<string>();
		/// <summary>
		/// UpdateServerColor recolors every layout in this list with Settings.ServerIndicatorColor,
		/// so a layout must be added here to follow the server indicator.
		/// </summary>
		public List<VC_StackLayout> StackLayoutsWithServerColor { get; protected set; } = new List<VC_StackLayout>();
		public List<string> BeaconsList { get; protected set; } = new List<string>();
        public List<string> UpdateOnRotation = new List<string>();
        /// <summary>
        /// Written through setSaveData when a picker's action list or its onClick sub-actions carry
        /// a "key" entry.
        /// </summary>
        public Dictionary<String, String> SavedData { get; set; } = new Dictionary<string, String>();
        public Dictionary<String, String> SavedDataDispay { get; set; } = new Dictionary<string, String>();

        VcareCore net = new VcareCore();

		Image dataOnPhone = new Image()
		{
			Source = @"dataonphone.jpg"
		};

		Image noInternet = new Image()
		{
			Source = @"no-internet.png"
		};

		Image noServer = new Image()
		{
			Source = @"noserver.png"
		};



		/// <summary>
		/// getHomePage declares a local with the same name and reads the same singleton through it.
		/// </summary>
		DatabaseHelper helper = DatabaseHelper.Instance;

		PageToXML pageToXML;

		public LandeTec.Application.FormFactory.VC_FormFactory form { get; set; }

		public ContentApplication ContentApplication { get; private set; }
		
		public String Name { get; protected set; }
		public String XmlPage { get; protected set; }
		
		public Boolean isHomePage { get; protected set; }

		public String Version { get; protected set; }

		public Dictionary<string, string> data { get; set; }
		/// <summary>
		/// Keyed by the same tags as viewlist; RunOnLoad iterates it, and the handlers and
		/// reBindPage index it by the sender's name.
		/// </summary>
		public Dictionary<string, MetaData> PageLogic { get; set; } = new Dictionary<string, MetaData>();
		/// <summary>
		/// Handlers cast the entries they fetch to a concrete control type, so a tag must point at
		/// the kind of view its MetaData Type says.
		/// </summary>
		public Dictionary<string, View> viewlist { get; protected set; } = new Dictionary<string, View>();
		public Dictionary<string, string> listViewRaw { get; protected set; }
		public String popupMenuValue { get; protected set; }
		public String popupMenuTag { get; protected set; }
		public Boolean CancelsTouchesInView = true;

		Dictionary<string, MetaData> SwipData = new Dictionary<String, MetaData>();
		/// <summary>
		/// ExtralPageName, ExtralTag and ExtralId select the source row for reBindPage: the page, a
		/// tag in that page's PageLogic, and a node id; ExtralId starts at -1.
		/// </summary>
		public String ExtralTag = "";
		public String ExtralPageName = "";
		public int ExtralId = -1;

		DateTime UpdateNode = DateTime.Now.AddSeconds(-1);
		DateTime BeaconsRest = DateTime.Now;

		public VC_StackLayout toolBar;
		public VCXMLNode serverNodes;

		public Page()
		{
			
		}

		/// <summary>
		/// The exact type test means a sender whose type derives from Page is ignored. PageData is
		/// replaced only when width or height differ from the stored values, while on iOS the views
		/// are refreshed on every qualifying size event.
		/// </summary>
		public void PageSizeChanged(object sender, EventArgs e)
		{
			if (typeof(Page) == sender.GetType())
			{
				Page Page = (Page)sender;
				if (Page.Width != PageData.PageWidth || Page.Height != PageData.PageHeight)
				{
					PageData = new PageLayoutData(Page.Width, Page.Height);
				}

				if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
				{
					UpdateViews();
				}
			}
		}

		/// <summary>
		/// Calls onLoad in dictionary enumeration order; an onLoad that adds or removes PageLogic
		/// entries would make the enumeration throw InvalidOperationException.
		/// </summary>
		internal void RunOnLoad()
		{
			foreach (String key in PageLogic.Keys)
			{
				PageLogic[key].onLoad();
			}
		}
		/// <summary>
		/// Needs form to be assigned first, otherwise the call throws a NullReferenceException.
		/// </summary>
		public void SubmiteForm()
		{
			form.getFormXML();
			
				
		}

		/// <summary>
		/// Reads the Id of the ContentApplication this page belongs to.
		/// </summary>
		public int getAppID()
		{
			return ContentApplication.Id;
		}
		public void saveForm(String awnssers)
		{
			
		}

		public String getSavedForm(String id)
		{
			return "";
		}

		public List<String> getAllSavedForms()
		{
			return new List<String>();
		}

		/// <summary>
		/// Stores the new app dictionary first, so the rebuilt tiles come from it; a rebuild
		/// happens only when a view is tagged HomeDisplay, and that view must be a VC_StackLayout
		/// or the cast throws.
		/// </summary>
		internal void setHomeDisplay(Dictionary<string, ContentApplication> apps)
		{
			GarnelorXamarinApplication.GarnelorApplications = apps;
			if (viewlist.ContainsKey("HomeDisplay"))
			{
				VC_StackLayout StackLayout = (VC_StackLayout)viewlist["HomeDisplay"];

				getHomePage(StackLayout);
			}
		}
		/// <summary>
		/// Reuses the given stack after clearing it, or creates one, and always returns the stack
		/// holding a freshly built grid.
		/// </summary>
		public VC_StackLayout getHomePage(VC_StackLayout displayStack)
		{
			if (displayStack != null)
			{
				displayStack.Children.Clear();
			}
			else
			{
				displayStack = new VC_StackLayout();
			}
			

			// With no apps the main page switches to the client key page, but the method still
			// builds and returns a grid.
			if (!(GarnelorXamarinApplication.GarnelorApplications.Count >= 1))
			{
				GarnelorXamarinApplication.Instance.SetMainPage(new ClientKeyPage(true));
			}

			Grid DisplayGrid = new Grid()
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = LayoutFactory.getColor(LayoutFactory.GARNELOR_BLUE_LIGHT)
			};

			int rows = 0;
			int cols = 0;

			double colwidth = 0.5;

			// The count includes the Home entries skipped below; for example, 5 entries give
			// (5+2)/2 = 3 auto-height rows and two star columns of 0.5 each.
			if (Device.Idiom == TargetIdiom.Phone)
			{
				rows = (GarnelorXamarinApplication.GarnelorApplications.Count + 2) / 2;
				if (rows < 1)
				{
					rows = 1;
				}
				cols = 2;
				colwidth = 0.5;
			}
			else
			{
				// Other idioms use four columns of 0.25 star each, with rows taken as the count
				// plus two, divided by four, and at least one row.
				rows = (GarnelorXamarinApplication.GarnelorApplications.Count + 2) / 4;
				if (rows < 1)
				{
					rows = 1;
				}
				cols = 4;
				colwidth = 0.25;
			}

			for (int i = 0; i < rows; i++)
			{
				DisplayGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
			}

			for (int i = 0; i < cols; i++)
			{
				DisplayGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(colwidth, GridUnitType.Star) });
			}

			DatabaseHelper helper = DatabaseHelper.Instance;

			int ICON_SIZE = 75;

			int colappCount = 0;
			int rowappCount = 0;
			// Tiles follow dictionary order and fill cells left to right, starting a new row after
			// cols tiles.
			foreach (String name in GarnelorXamarinApplication.GarnelorApplications.Keys)
			{
				if (!GarnelorXamarinApplication.strEq(name, "Home", true)
						&& !GarnelorXamarinApplication.strEq(name, "VC_HOME_SELECTON", true))   //only builad home screen things that are not home
				{
					ContentApplication GarnelorApplication = GarnelorXamarinApplication.GarnelorApplications[name];

					var aImage = new VC_Image
					{
						MinimumHeightRequest = ICON_SIZE,
						MinimumWidthRequest = ICON_SIZE,
						HeightRequest = ICON_SIZE,
						WidthRequest = ICON_SIZE,
						Aspect = Aspect.AspectFit
					};

					// The icon is stored as base64; a value of length 0 or 1 leaves the image
					// without a source. A decode failure is logged, so one bad icon does not stop
					// the other tiles.
					try
					{
						if (helper.getimage(GarnelorApplication.Id, "Icon").Length > 1)
						{
							var imageAsBytes = System.Convert.FromBase64String(helper.getimage(GarnelorApplication.Id, "Icon"));
							// The decoded bytes are captured and a new MemoryStream is created
							// each time the source is read.
							aImage.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(imageAsBytes));
						}
					}
					catch (Exception e)
					{
						Utilities.Log("Exception processing HomePage icon: " + e.ToString());
					}

					var StackLayout = new VC_StackLayout() { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

					// The tile has three columns, the middle one between 2-unit edges, and seven
					// rows with 5-unit spacers: name in row 1, icon in row 3, description in row
					// 5, which is 150 units high.
					Grid AppDisplayGrid = new Grid()
					{
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						BackgroundColor = LayoutFactory.getColor(LayoutFactory.GARNELOR_BLUE_LIGHT)
					};

					AppDisplayGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Absolute) });
					AppDisplayGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(colwidth, GridUnitType.Star) });
					AppDisplayGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Absolute) });
					AppDisplayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) });
					AppDisplayGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
					AppDisplayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) });
					AppDisplayGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
					AppDisplayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) });
					AppDisplayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(150, GridUnitType.Absolute) });
					AppDisplayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) });

					// Falls back to the dictionary key when the app has no display name.
					String appDispName = !string.IsNullOrEmpty(GarnelorXamarinApplication.GarnelorApplications[name].AppDisplayName) ? GarnelorXamarinApplication.GarnelorApplications[name].AppDisplayName : name;

					Label NameLabel = new VC_Label()
					{
						Text = appDispName,
						TextColor = Color.White,
						HorizontalOptions = LayoutOptions.Center,
						HorizontalTextAlignment = TextAlignment.Center
					};
					NameLabel.FontSize = 20;
					NameLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
					NameLabel.SetValue(Grid.RowProperty, 1);
					NameLabel.SetValue(Grid.ColumnProperty, 1);
					AppDisplayGrid.Children.Add(NameLabel);

					aImage.name = name;

					aImage.SetValue(Grid.RowProperty, 3);
					aImage.SetValue(Grid.ColumnProperty, 1);
					AppDisplayGrid.Children.Add(aImage);

					VC_StackLayout descriptionContainer = new VC_StackLayout() { Padding = new Thickness(8, 0, 8, 0) };
					Label Description = new VC_Label()
					{
						LineBreakMode = LineBreakMode.WordWrap,
						Text = GarnelorXamarinApplication.GarnelorApplications[name].Discription,
						TextColor = Color.White,
						HorizontalOptions = LayoutOptions.Center,
						HorizontalTextAlignment = TextAlignment.Center
					};
					Description.FontSize = 16;

					descriptionContainer.Children.Add(Description);

					descriptionContainer.SetValue(Grid.RowProperty, 5);
					descriptionContainer.SetValue(Grid.ColumnProperty, 1);
					AppDisplayGrid.Children.Add(descriptionContainer);

					// The container has not been laid out yet, so these record Xamarin.Forms'
					// unset size rather than a measured one.
					descriptionContainer.OldHeight = descriptionContainer.Height;
					descriptionContainer.OldWidth = descriptionContainer.Width;

					Label highlightContainer = new VC_Label()
					{
						BackgroundColor = Color.White,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand,
					};

					// A white strip in the left 2-unit column divides a tile from its left
					// neighbour; the first tile of each row has none.
					if (colappCount != 0)
					{
						highlightContainer.SetValue(Grid.RowProperty, 1);
						Grid.SetRowSpan(highlightContainer, 6);
						highlightContainer.SetValue(Grid.ColumnProperty, 0);
						AppDisplayGrid.Children.Add(highlightContainer);
					}

					// This transparent label covers all seven rows and three columns and is added
					// last, so it sits on top and takes a tap anywhere on the tile. The tap goes
					// to OnTappedLabelLoadApp with this name.
					VC_Label HomePageButton = new VC_Label()
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand,
					};
					HomePageButton.name = name;

					var aGesture = new TapGestureRecognizer();
					aGesture.Tapped += OnTappedLabelLoadApp;
					HomePageButton.GestureRecognizers.Add(aGesture);

					highlightContainer.SetValue(Grid.RowProperty, 0);
					highlightContainer.SetValue(Grid.ColumnProperty, 0);
					Grid.SetRowSpan(HomePageButton, 7);
					Grid.SetColumnSpan(HomePageButton, 3);
					AppDisplayGrid.Children.Add(HomePageButton);

					StackLayout.Children.Add(AppDisplayGrid);
					StackLayout.SetValue(Grid.RowProperty, rowappCount);
					StackLayout.SetValue(Grid.ColumnProperty, colappCount);
					DisplayGrid.Children.Add(StackLayout);

					// Wraps to the next grid row once the current row holds cols tiles.
					colappCount++;
					if (colappCount >= cols)
					{
						colappCount = 0;
						rowappCount++;
					}
				}
			}
			displayStack.Children.Add(DisplayGrid);

			return displayStack;
		}
		/// <summary>
		/// Color is read once per call, so every registered layout gets the same value.
		/// </summary>
		public void UpdateServerColor()
		{
			foreach (VC_StackLayout sl in StackLayoutsWithServerColor)
			{
				sl.BackgroundColor = LayoutFactory.getColor(Settings.ServerIndicatorColor);
			}
		}

		/// <summary>
		/// Returns without changes when the source page, its tag or its node id is missing.
		/// </summary>
		public void reBindPage()
		{
			Dictionary<string, string> nodes = new Dictionary<string, string>();
			String[] PramArray = new String[] { };

			try
			{
				if (!ContentApplication.hasPage(ExtralPageName))
				{
					return;
				}

				Page sPage = ContentApplication.getPageL(ExtralPageName);

				if (!(sPage.PageLogic.ContainsKey(ExtralTag) && sPage.PageLogic[ExtralTag].nodes.ContainsKey(ExtralId)))
				{
					return;
				}
				nodes = sPage.PageLogic[ExtralTag].nodes[ExtralId];

				// For each control, the bind value splits into parameters: the first is the target
				// tag on this page and the second is the key in the source row.
				foreach (string key in PageLogic.Keys)
				{
					PramArray = ActionRoute.GetPrams(PageLogic[key].getValue("bind"));

					if (viewlist.ContainsKey(PramArray[0]) && PageLogic.ContainsKey(PramArray[0]))
					{
						// The target's MetaData Type picks the case, lowercased; types other than
						// image, label, button and entry are left untouched.
						String type = PageLogic[PramArray[0]].Type;

						if (PramArray.Length != 0)
						{
							if (nodes.ContainsKey(PramArray[1]))
							{
								// Only an image's node value names another node.
								if (!nodes.ContainsKey(nodes[PramArray[1]]) && GarnelorXamarinApplication.strEq(type, "image", true))
								{
									Utilities.Log("Image not found in ExNode on Page: " + sPage.Name);
								}
							}


							if (nodes.ContainsKey(PramArray[1]))
							{
								switch (type.ToLower())
								{
									case "image":
										// An image is set only when the row value is itself also a
										// key in the row; otherwise continue moves on to the next
										// control.
										Image image = (Image)viewlist[PramArray[0]];
										if (!nodes.ContainsKey(nodes[PramArray[1]]))
										{
											continue;
										}
										image.Source = ImageTransform.GetImageSource(nodes[PramArray[1]]);
										break;

									case "label":
										Label label = (Label)viewlist[PramArray[0]];
										label.SetValue(Label.TextProperty, nodes[PramArray[1]]);
										break;

									case "button":
										VC_Button button = (VC_Button)viewlist[PramArray[0]];
										button.Text = nodes[PramArray[1]];
										break;

									case "entry":
										Entry entry = (Entry)viewlist[PramArray[0]];
										entry.Text = nodes[PramArray[1]];
										break;
								}
							}
						}
					}
				}

			}
			catch (Exception ex)
			{
				Utilities.Log("Exception rebinding page: " + ex.ToString());
			}
		}

		/// <summary>
		/// On search submit, action runs before EnterPressed for the same tag, and exceptions are
		/// logged without a message.
		/// </summary>
		public void OnSearch(object sender, EventArgs e)
		{
			try
			{
				VC_SearchBar SearchBar = (VC_SearchBar)sender;

				if (SearchBar.name != null)
				{
					if (PageLogic.ContainsKey(SearchBar.name))
					{
						action(SearchBar.name);
						EnterPressed(SearchBar.name);
					}
				}
			}
			catch (Exception Ex)
			{
				Utilities.Log(Ex, "");
			}

		}

		/// <summary>
		/// Uses the "Not Found" tag in the log when the sender has no name or no MetaData.
		/// </summary>
		public void OnChangeSearch(object sender, EventArgs e)
		{
			String vaule = "";
			String Tag = "Not Found";
			try
			{
				VC_SearchBar SearchBar = (VC_SearchBar)sender;

				if (SearchBar != null && SearchBar.Text != null)
				{
					vaule = SearchBar.Text;
				}

				if (SearchBar.name != null)
				{
					if (PageLogic.ContainsKey(SearchBar.name))
					{
						MetaData metaData = PageLogic[SearchBar.name];
						Tag = metaData.Tag;

						if (metaData.getActionList().ContainsKey("onChange"))
						{
							Dictionary<string, string> actionList = ActionRoute.GetSubActions(metaData.getActionList(), "onChange");
							int changeOn = -1;

							try
							{
								// A missing or unparsable changeOn stays -1, so every text change
								// fires.
								changeOn = actionList.ContainsKey("changeOn") ? int.Parse(actionList["changeOn"].Trim()) : -1;
							}
							catch (Exception Ex)
							{
								Utilities.Log("Exception assiging onChange:" + Ex.ToString());
							}

							// With changeOn 3, "ab" does not fire, "abc" does, and clearing the
							// box to "" fires as well.
							if (vaule.Length >= changeOn || vaule.Length < 1)
							{
								metaData.onChange(vaule);

								if (actionList.ContainsKey("hideView"))
								{
									String[] prams = ActionRoute.GetPrams(actionList["hideView"]);

									// Parameters come in pairs, a "tag" marker then a tag, and ++i
									// consumes the tag; "tag,a,tag,b" hides a and b.
									for (int i = 0; i < prams.Length; i++)
									{
										if (GarnelorXamarinApplication.strEq(prams[i], "tag", true))
										{
											ShowView(prams[++i], false);
										}
									}
								}

								// Shown after hiding, so a tag named in both lists ends up
								// visible.
								if (actionList.ContainsKey("showView"))
								{
									String[] prams = ActionRoute.GetPrams(actionList["showView"]);

									for (int i = 0; i < prams.Length; i++)
									{
										if (GarnelorXamarinApplication.strEq(prams[i], "tag", true))
										{
											ShowView(prams[++i], true);
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception Ex)
			{
				Utilities.Log("Exception on search Page: " + Name + " Tag: " + Tag + " " + Ex.ToString());
			}

		}

		public void OnChange(object sender, EventArgs e)
		{
			// Keeps the sender in viewlist under its name, so later lookups get the entry that
			// raised the event.
			String vaule = ((VC_Entry)sender).Text;
			VC_Entry entry = (VC_Entry)sender;

			if (entry.name != null)
			{
				if (PageLogic.ContainsKey(entry.name))
				{
					MetaData metaData = PageLogic[entry.name];

					if (viewlist.ContainsKey(entry.name))
					{
						viewlist[entry.name] = entry;
					}

					// A mandatory entry turns pale yellow while empty and white once it has text.
					if (metaData.IsMandatory)
					{
						if (vaule.Length > 0)
						{
							entry.BackgroundColor = Color.White;
						}
						else
						{
							entry.BackgroundColor = LayoutFactory.getColor("#ffff99");
						}
					}

					if (metaData.getActionList().ContainsKey("onChange"))
					{
						metaData.onChange(vaule);
					}


					if (metaData.getActionList().ContainsKey("setOnClick"))
					{


						Dictionary<string, string> SubActions = ActionRoute.GetSubActions(metaData.getActionList(), "setOnClick");
						// ShowHide shows the listed tags when the text is non-empty and hides them
						// when it is empty; any marker other than "tag" is logged.
						if (SubActions.ContainsKey("ShowHide"))
						{
							String[] prams = ActionRoute.GetPrams(SubActions["ShowHide"]);
							bool show = vaule.Length > 0;
							for (int i = 0; i < prams.Length; i++)
							{
								String key = prams[i].ToLower();
								switch (key)
								{
									case "tag":
										ShowView(prams[++i], show);
										break;

									default:
										Utilities.Log("No case for Key: {0}" + prams[i]);
										break;
								}
							}
						}

						// Runs after the visibility change, so setOnClick sees the views already
						// shown or hidden.
						metaData.setOnClick(vaule);
					}
				}
			}

		}

		/// <summary>
		/// Does nothing without a session. A named check with MetaData runs setOnClick and update,
		/// then action, and returns. Otherwise the check's own Meta is used, with setOnClick taking
		/// precedence over setCheckBox.
		/// </summary>
		public void OnCheck(object sender, EventArgs e)
		{
			Serilog.Log.Information("OnCheck Called...");
			if (Settings.SESSION.Length < 1)
			{
				return;
			}

			VC_CheckBox check = (VC_CheckBox)sender;
			if (check.name != null)
			{
				if (PageLogic.ContainsKey(check.name))
				{
					MetaData metaData = PageLogic[check.name];

					if (metaData.getActionList().ContainsKey("setOnClick"))
					{
						metaData.setOnClick(check.value);
						metaData.update();
					}

					action(check.name);
					return;
				}
			}

			if (!(check.Meta == null))
			{
				if (check.Meta.getActionList().ContainsKey("setOnClick"))
				{
					check.Meta.setOnClick(check.value);
					check.Meta.update();
					return;
				}

				if (check.Meta.getActionList().ContainsKey("setCheckBox"))
				{
					check.Meta.Cb_CheckedChanged();
					return;
				}
			}
		}

		/// <summary>
		/// Ignored without a session or when nothing is selected, which is index -1.
		/// </summary>
		public void OnRadioClick(object sender, EventArgs e)
		{
			VC_RadioStackLayout RadioStackLayout = (VC_RadioStackLayout)sender;

			if (Settings.SESSION.Length < 1 || RadioStackLayout.SelectedIndex < 0)
			{
				return;
			}

			if (RadioStackLayout.Name != null)
			{
				if (PageLogic.ContainsKey(RadioStackLayout.Name))
				{
					MetaData metaData = PageLogic[RadioStackLayout.Name];

					if (metaData.getActionList().ContainsKey("setOnClick"))
					{
						metaData.setOnClick(RadioStackLayout.GetValue());
						metaData.update();
					}

					action(RadioStackLayout.Name);
				}
			}
		}

		public void OnChangeEditor(object sender, EventArgs e)
		{
			// Emoji are stripped before the text reaches MetaData.
			String vaule = ((VC_Editor)sender).Text.RemoveEmoji();

			VC_Editor edit = (VC_Editor)sender;

			if (edit.name != null)
			{
				if (PageLogic.ContainsKey(edit.name))
				{
					MetaData metaData = PageLogic[edit.name];



					if (metaData.getActionList().ContainsKey("onChange"))
					{
						metaData.onChange(vaule);
					}

					if (metaData.getActionList().ContainsKey("setOnClick"))
					{
						Dictionary<string, string> SubActions = ActionRoute.GetSubActions(metaData.getActionList(), "setOnClick");

						metaData.setOnClick(vaule);



						// A skipUpdate sub-action keeps setOnClick from being followed by update.
						if (!SubActions.ContainsKey("skipUpdate"))
						{
							metaData.update();
						}
					}
				}
			}

		}

		/// <summary>
		/// The value stays empty when SelectedIndex is -1, and the index is stored on the MetaData
		/// alongside the value.
		/// </summary>
		public void OnPickerClicked(object sender, EventArgs e)
		{
			VC_Picker picker = (VC_Picker)sender;
			String name = picker.name;

			String value = "";
			if (picker.SelectedIndex > -1)
			{
				value = picker.Items[picker.SelectedIndex];
			}
			if (PageLogic.ContainsKey(name))
			{
				MetaData metaData = PageLogic[name];

				metaData.setValueToSend(value);
				metaData.pickerIndex = picker.SelectedIndex;

				Dictionary<string, string> actionList = metaData.getActionList();

				if (actionList.ContainsKey("key"))
				{
					this.setSaveData(actionList["key"], value);
				}

				if (actionList.ContainsKey("onClick"))
				{
					Dictionary<string, string> SubActions = ActionRoute.GetSubActions(actionList, "onClick");

					if (SubActions.ContainsKey("saveValue"))
					{
						String[] PramArray = ActionRoute.GetPrams(SubActions["saveValue"]);
						// Persists the value under the current app id, this page's name and the
						// first saveValue parameter.
						DatabaseHelper.Instance.saveLastInput(
								$"{Settings.AppID}",
								this.Name,
								PramArray[0],
								value);
					}

					if (SubActions.ContainsKey("key"))
					{
						this.setSaveData(SubActions["key"], value);
					}
				}

				// A mandatory picker turns pale yellow with no selection and white once an item is
				// chosen.
				if (metaData.IsMandatory)
				{
					if (picker.SelectedIndex > -1)
					{
						picker.BackgroundColor = Color.White;
					}
					else
					{
						picker.BackgroundColor = LayoutFactory.getColor("#ffff99");
					}
				}

			}
			// Called even when the picker's name is not in PageLogic.
			action(name);

		}

		/// <summary>
		/// Selects an item from code; it acts only for picker-type tags in viewlist and an index
		/// within the items, so -1 or an index past the end leaves the picker unchanged.
		/// </summary>
		internal void updatePicker(MetaData metaData, int index)
		{
			if (viewlist.ContainsKey(metaData.Tag) && GarnelorXamarinApplication.strEq(metaData.Type, PICKER, true))
			{
				VC_Picker picker = (VC_Picker)viewlist[metaData.Tag];

				if (index > -1 && picker.Items.Count > index)
				{
					picker.SelectedIndex = index;
					metaData.setValueToSend(picker.Items[index]);
					action(metaData.Tag);
				}
			}
		}

		/// <summary>
		/// Sets the chosen app name before opening its login page; a name missing from the app
		/// dictionary shows an alert instead.
		/// </summary>
		public void OnTappedLabelLoadApp(object sender, EventArgs e)
		{
			VC_Label img = (VC_Label)sender;

			if (GarnelorXamarinApplication.GarnelorApplications.ContainsKey(img.name))
			{
				Settings.APP_NAME = img.name;

				GarnelorXamarinApplication.SetLoginPage();
			}
			else
			{
				DisplayAlert("Applicetions Error", "The app " + img.name + " was deactivated please contact GarneLor support", "OK");
			}
		}

		/// <summary>
		/// Same as OnTappedLabelLoadApp, but the sender is the tile's image.
		/// </summary>
		public void OnTappedLoadApp(object sender, EventArgs e)
		{
			VC_Image img = (VC_Image)sender;

			if (GarnelorXamarinApplication.GarnelorApplications.ContainsKey(img.name))
			{
				Settings.APP_NAME = img.name;

				GarnelorXamarinApplication.SetLoginPage();
			}
			else
			{
				DisplayAlert("Applicetions Error", "The app " + img.name + " was deactivated please contact GarneLor support", "OK");
			}
		}
	}

}
