/*
 * Keeps one dynamic application's screens: pages built from XML by LayoutFactory and stored by
 * name in _pages, with currentPage naming the one shown and PreviousPageList holding history. The
 * first constructor parses the id and runs Setup. Setup reads the '~'-separated config for home
 * and login page names, id, display names and header color, then builds the pages DatabaseHelper
 * returns for the app and hooks pages with beacons to beacon updates. setPage, getPage and
 * getPageL load missing pages on demand through LoadPage and treat "lastPage" and "assessmentPage"
 * as special names. A separate concurrent store holds string temp data.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using LandeTec.Application.FormFactory;
using LandeTec.Database;
using System.Collections.Concurrent;
using Serilog;
using LandeTec.GarneLorMods;
using LandeTec.Beacons.Estimote;
using LandeTec.Application;
using Xamarin.Forms.Xaml;

namespace LandeTec.Ui.Dynamic
{
	public class ContentApplication
	{
		/// <summary>
		/// Comes from applicationId and can be replaced by an "appid" config entry; it stays 0 if
		/// neither parses.
		/// </summary>
		public int Id { get; private set; }
		public string Name { get; private set; }
		public string AppDisplayName { get; private set; }
		public string Discription { get; set; } = "";
		public string Icon { get; private set; }
		public string PsApplicationName { get; private set; } = "Observation";
		public string AppServerVersion { get; private set; }
		public Page LastPage { get; private set; }
		/// <summary>
		/// Static, so a headercolor config entry on any instance changes it for all of them.
		/// </summary>
		public static string HeaderColor = "#586B8B";

		/// <summary>
		/// PageToLoading ignores this name.
		/// </summary>
		public const string LOADING_PAGE = "~loadingPage";
		/// <summary>
		/// A key into _pages; it starts as BLANK_APP_INSTALL until a config "login" entry or
		/// navigation changes it.
		/// </summary>
		private string currentPage = DatabaseHelper.BLANK_APP_INSTALL;
		/// <summary>
		/// Static; here only backOnPage touches it, by removing the last entry.
		/// </summary>
		private static List<string> back = new List<string>();
		public string homePage { get; protected set; } = "ClientList";
		private string loginPage = "Login";
		public bool FlagToUpdate = true;
		/// <summary>
		/// setPage pushes the page that was current before each normal navigation, and "lastPage"
		/// pops it.
		/// </summary>
		public Stack<string> PreviousPageList = new Stack<string>();
		/// <summary>
		/// Page name to built Page. Entries come from Setup, LoadPage and the dictionary
		/// constructor, and CleanPage replaces them.
		/// </summary>
		private readonly ConcurrentDictionary<string, Page> _pages = new ConcurrentDictionary<string, Page>();
		private readonly ConcurrentDictionary<string, string> _savedData = new ConcurrentDictionary<string, string>();
		private List<string> LoadingPages = new List<string>();

		/// <summary>
		/// A bad applicationId is logged but not rethrown, so Setup still runs.
		/// </summary>
		public ContentApplication(string applicationId, string applicationIcon, string applicationName, string serverVersion, GarnelorXamarinApplication xamarinApplication, string config)
		{
			try
			{
				Id = Int32.Parse(applicationId);
			}
			catch (Exception e)
			{
				GarneLorMods.Utilities.Log("class AssessmentQuestion -> Value", "Exception Initializing Content Application:" + e.Message, e, true);
			}
			Setup(applicationIcon, applicationName, serverVersion, xamarinApplication, config);
		}

		/// <summary>
		/// Builds only the install page from DefaultPages.installxml and stores it under "Home",
		/// while Name and currentPage are "appPage".
		/// </summary>
		public ContentApplication(Dictionary<string, ContentApplication> apps)
		{
			Name = "appPage";
			Icon = "";
			AppServerVersion = "0";
			currentPage = "appPage";
			LayoutFactory lf = new LayoutFactory();
			// _pages is still empty here, so getPage logs a warning and LastPage becomes null.
			LastPage = getPage();
			Page p = lf.MakePageFromString(new Page(this, DatabaseHelper.BLANK_APP_INSTALL, "0", DefaultPages.installxml), DefaultPages.installxml);
			string data = "Home";
			GarnelorXamarinApplication.Instance.setRunningApp(data);
			_pages.TryAdd(data, p);
		}

        /// <summary>
        /// Deletes any correspondence.pdf in the database folder, then shows a freshly rebuilt
        /// login page. It throws InvalidOperationException when no page with the login name was
        /// loaded.
        /// </summary>
        internal void setLoginPage()
        {
			if (System.IO.File.Exists(Actions.GetDatabaseFolderPath("correspondence.pdf")))
			{
				System.IO.File.Delete(Actions.GetDatabaseFolderPath("correspondence.pdf"));
			}

			LastPage = getPage();
			if (_pages.ContainsKey(loginPage))
            {
				// Goes through setPage, so the page shown before is pushed onto PreviousPageList.
				SetCleanPageAsync(loginPage);
				currentPage = loginPage;
            }
			else
            {
				GarneLorMods.Utilities.Log("class AssessmentQuestion -> Value", "Exception Content application:" + Name + "setup with out Login Page");
				throw new InvalidOperationException("The app \"" + Name + "\" was setup without a loginPage page.");
			}
			LandeTec.Application.RemoteUpdateManager.Instance.CheckForIfUpdateIsNeeded();
			
		}

		public View getViewFromStr(Page page, string xml)
		{
            Log.Debug("getViewFromStr Called");
            LayoutFactory lf = new LayoutFactory();
			return lf.getViewFromString(page, xml);
		}

		/// <summary>
		/// Switches to the home page only if it is already in _pages; it does not call LoadPage.
		/// Otherwise currentPage keeps the current page's name, or BLANK_APP_INSTALL when there is
		/// none.
		/// </summary>
		public void setHomePage()
		{
			LastPage = getPage();
			if (_pages.ContainsKey(homePage))
			{
				currentPage = homePage;
			}
			else
			{
				currentPage = (null != LastPage ? LastPage.Name : DatabaseHelper.BLANK_APP_INSTALL);
				GarneLorMods.Utilities.Log("class AssessmentQuestion -> Value", "Exception Content application:" + Name + " setup without a Home Page");
			}
		}

		public void RefreshPage(bool updateAll = true)
        {
            Log.Debug("RefreshPage Called");
            GarnelorXamarinApplication.Instance.RefreshPage(updateAll);
		}

		/// <summary>
		/// Config errors are logged and swallowed, so pages still load with the default names
		/// "ClientList" and "Login". Any other failure is logged by the outer catch, and the update
		/// check runs either way.
		/// </summary>
		private void Setup(string applicationIcon, string applicationName, string serverVersion, GarnelorXamarinApplication xamarinApplication, string config)
		{
			try
			{
				try
				{
					setupConfig(config);
				}
				catch (Exception configException)
				{
					GarneLorMods.Utilities.Log("class Assessment -> Setup", "Exception Content application config:" + (applicationName ?? ""), configException, true);
				}

				DatabaseHelper dbh = DatabaseHelper.Instance;
				Name = applicationName;
				Icon = applicationIcon;
				AppServerVersion = serverVersion;
				LayoutFactory lf = new LayoutFactory();

				List<Page> pagesList = dbh.getHomePages(applicationName, this);
				foreach (Page p in pagesList)
				{
					Page newPage = lf.MakePageFromString(p, p.XmlPage);
					if(newPage.BeaconsList.Count > 0)
                    {
						// The handler looks the page up by name on each event, so it reaches
						// whatever Page is stored under that name then, including one rebuilt by
						// CleanPage. It updates only after the page has loaded and a login has
						// happened, and it logs its own exceptions.
						BeaconManagement.BeaconsUpdatedHandler += (object sender, List<LandeTec.Models.Transfer.EstimoteBeacon> list) => {
							try
							{
								Page shownPage;
								if (_pages.TryGetValue(p.Name, out shownPage) && shownPage.hasLoaded && Utilities.Soap.HasLoggedIn)
								{
									shownPage.UpdateBeaconsViews(list);
								}
							}
							catch (Exception e)
							{
								GarneLorMods.Utilities.Log(e.ToString());
							}
						};
					}
					// If two pages share a name, the later one wins.
					_pages.AddOrUpdate(p.Name, newPage, (name, page) => newPage);
				}

			}
			catch (Exception e)
			{
				GarneLorMods.Utilities.Log("class Assessment -> Setup", "Exception Content application:" + Name ?? "", e, true);
			}
			LandeTec.Application.RemoteUpdateManager.Instance.CheckForIfUpdateIsNeeded();
		}

		public void SetLoadingPage(bool cleanUpdate = true)
		{
			LandeTec.GarnelorXamarinApplication.Instance.SetLoadingPage();
		}

		/// <summary>
		/// The string holds key~value pairs, keys and values trimmed; "a~1~config~X" gives {a:1,
		/// config:X}. An odd token count throws InvalidOperationException, and a repeated key makes
		/// Dictionary.Add throw. Setup catches both.
		/// </summary>
		private void setupConfig(string configStr)
		{
			string[] configSplit = configStr.Split('~');
			Dictionary<string, string> config = new Dictionary<string, string>();
			if (configSplit.Length % 2 != 0)
			{
				throw new InvalidOperationException("Make a new Application issue with config string :" + configStr);
			}
			for (int i = 0; i < configSplit.Length; i++)
			{
				config.Add(configSplit[i].Trim(), configSplit[++i].Trim());
			}

			if (config.ContainsKey("config"))
			{
				var keySub = LandeTec.Application.ActionLogic.ActionRoute.GetSubActions(config, "config");
				string[] smallConfigList = new string[] { };
				if (keySub.ContainsKey("setup"))
				{
					smallConfigList = LandeTec.Application.ActionLogic.ActionRoute.GetPrams(keySub["setup"]);
				}
				// The setup parameters are read as a flat name, value list: a known name, matched
				// case-insensitively, takes the next entry through ++i, and any other entry is
				// skipped. ["Home","Dash","Login","SignIn"] sets homePage to Dash and sets
				// loginPage and currentPage to SignIn. A known name in last place indexes past the
				// end and throws.
				for (int i = 0; i < smallConfigList.Length; i++)
				{
					switch (smallConfigList[i].ToLower())
					{
						case "home":
							homePage = smallConfigList[++i];
							break;
						case "login":
							currentPage = smallConfigList[++i];
							loginPage = smallConfigList[i];
							break;
						case "appid":
							Id = Int32.Parse(smallConfigList[++i]);
							break;
						case "applicationname":
							AppDisplayName = smallConfigList[++i];
							break;
						case "psapplicationname":
							string psName = smallConfigList[++i];
							if (!String.IsNullOrEmpty((psName.Trim())))
							{
								PsApplicationName = psName;
							}
							break;
						case "headercolor":
							string headerColor = smallConfigList[++i];
							// A value without '#' is ignored, leaving the current color.
							if (!String.IsNullOrEmpty((headerColor.Trim())) && headerColor.Contains("#"))
							{
								HeaderColor = headerColor;
							}
							break;
					}
				}
			}
			LandeTec.Application.RemoteUpdateManager.Instance.CheckForIfUpdateIsNeeded();
		}

		internal void RunOnLoad()
		{
            Log.Debug("RunOnLoad Called");
            foreach (string key in _pages.Keys)
			{
				_pages[key].RunOnLoad();
			}
		}

		/// <summary>
		/// An existing key is overwritten.
		/// </summary>
		public void saveTempData(string key, string value)
		{
			_savedData.AddOrUpdate(key, value, (k, v) => value);
		}

		/// <summary>
		/// A missing key gives an empty string.
		/// </summary>
		public string getTempData(string key)
		{
			string value = "";
			if (_savedData.ContainsKey(key))
			{
				value = _savedData[key];
			}
			return value;
		}

		/// <summary>
		/// Rebuilds the page from its XML before navigating, so it shows with fresh state.
		/// </summary>
		public void SetCleanPageAsync(string name)
        {
			CleanPage(name);
			setPage(name);
        }
		/// <summary>
		/// Only loaded pages are rebuilt; other names are ignored. The new Page replaces the old
		/// entry in _pages.
		/// </summary>
		public void CleanPage(string name)
		{
            Log.Debug("CleanPage Called");
            if (hasPage(name))
			{
				Page page = getPageL(name);
				LayoutFactory lf = new LayoutFactory();
				_pages[name] = lf.MakePageFromString(new Page(page.ContentApplication, page.Name, page.Version, page.XmlPage, false), page.XmlPage);
			}
		}

		/// <summary>
		/// "assessmentPage" becomes AssessmentManager.LastPageName when assessment data exists. An
		/// empty name shows an alert and becomes "lastPage", and a loaded target is marked
		/// IsReturningForm. Without assessment data the literal "assessmentPage" is loaded like any
		/// other name.
		/// </summary>
		public void setPage(string name)
		{
            Log.Debug("setPage Called");
            if (string.Compare("assessmentPage", name) == 0)
			{
				if (AssessmentManager.Instance.HasAssessmentData)
				{
					name = AssessmentManager.LastPageName;
				}

				if (string.IsNullOrEmpty(name))
				{
					getPage().DisplayAlert("Page missing", "Assessment Page Not Set, moving to last page", "Ok");
					name = "lastPage";
				}
				else
				{
					if (_pages.ContainsKey(name))
					{
						_pages[name].IsReturningForm = true;
					}
				}
			}

			// LastPage is taken before currentPage changes, so it is the page being left. Example:
			// on A, setPage("B") pushes A and makes B current; setPage("lastPage") then pops A.
			// With empty history, "lastPage" stays on the current page. currentPage is set even
			// when LoadPage found nothing.
			if (string.Compare("lastPage", name) != 0)
			{
				LoadPage(name);
				LastPage = getPage();
				if (null != LastPage)
				{
					PreviousPageList.Push(LastPage.Name);
				}
			}
			else
			{
				if (PreviousPageList.Count > 0)
				{
					name = PreviousPageList.Pop();
				}
				else
				{
					name = currentPage;
				}
			}
			currentPage = name;
		}

		/// <summary>
		/// Does nothing when the list is empty.
		/// </summary>
		public static void backOnPage()
		{
            Log.Debug("backOnPage Called");
            if (back.Count > 0)
			{
				back.RemoveAt(back.Count - 1);
			}
		}

		/// <summary>
		/// Any exception gives false; for example ConcurrentDictionary.ContainsKey throws on a null
		/// key.
		/// </summary>
		public bool hasPage()
		{
            Log.Debug("hasPage Called");
            try
			{
				return _pages.ContainsKey(currentPage);
			}
			catch
			{
				return false;
			}
		}

		public bool hasPage(string Page)
		{
			Log.Debug("hasPage(page) Called");
			try
			{
				return _pages.ContainsKey(Page);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Returns what the stored Page's getPage gives, or null with a warning when currentPage is
		/// not loaded.
		/// </summary>
		public Page getPage()
		{
            Log.Debug("getPage Called");
            Page lastPage = null;
			if (_pages.ContainsKey(currentPage))
			{
				lastPage = _pages[currentPage].getPage();
			}
			else
            {
				Log.Warning("Page {0} not found in Content Application {1}", currentPage, Name);
            }
			return lastPage;
		}

		/// <summary>
		/// Records the page being left and the named page in LoadingPages, each at most once.
		/// </summary>
		public void PageToLoading(string name)
		{
			if (LandeTec.GarnelorXamarinApplication.strEq(LOADING_PAGE, name, true))
			{
				return;
			}

			if (LastPage != null && !LoadingPages.Contains(LastPage.Name))
			{
				LoadingPages.Add(LastPage.Name);
			}
			if (!LoadingPages.Contains(name))
			{
				LoadingPages.Add(name);
			}
		}

		/// <summary>
		/// "lastPage" makes LastPage current and returns it, or returns the current page when
		/// LastPage is null. Other ids are loaded on demand and become current if found. If the id
		/// is still missing, the stored "Login" entry itself is returned, or null.
		/// </summary>
		public Page getPage(string pageId)
		{
            Log.Debug("getPage(pageId) Called");
            Page p = null;
			if (LandeTec.GarnelorXamarinApplication.strEq(pageId, "lastPage", true))
			{
				if (null == LastPage)
				{
					return getPage();
				}
				currentPage = LastPage.Name;
				return LastPage;
			}

			LoadPage(pageId);

			if (_pages.ContainsKey("Login"))
			{
				p = _pages["Login"];
			}

			if (_pages.ContainsKey(pageId))
			{
				currentPage = pageId;
				p = _pages[currentPage].getPage();
			}
			return p;
		}

		/// <summary>
		/// Unlike getPage(pageId) it never changes currentPage. An unknown name falls back to the
		/// current page, and "lastPage" returns LastPage.
		/// </summary>
		public Page getPageL(string page)
		{
            Log.Debug("getPageL Called");
            if (string.Compare(page, "lastPage") != 0 && !_pages.ContainsKey(page))
			{
				LoadPage(page);
			}
			Page p = getPage();

			if (_pages.ContainsKey(page))
			{
				p = _pages[page].getPage();
			}
			else
			{
				if (LandeTec.GarnelorXamarinApplication.strEq(page, "lastPage", true))
				{
					p = LastPage;
				}

			}
			return p;

		}

		/// <summary>
		/// Saves the scroll offset before toggling the "header" view, and when the header is shown
		/// again it scrolls back to that offset.
		/// </summary>
		internal async void HideHeaderAsync(bool isHeaderVisable)
		{
			Page page = getPage();
			if (null == page)
			{
				return;
			}
			if (null != page.ScrollView)
			{
				page.ScrollView.CurrentX = page.ScrollView.ScrollX;
				page.ScrollView.CurrentY = page.ScrollView.ScrollY;
			}
			if (page.HasView("header"))
			{
				page.viewlist["header"].IsVisible = isHeaderVisable;
			}
			if(null != page.ScrollView && isHeaderVisable)
			{
				page.ScrollView.ResetScrollPositionAsync();
			}
		}

		/// <summary>
		/// Does nothing for a loaded page. Otherwise it fetches the page from DatabaseHelper and
		/// builds it. A TryAdd clash with a page added meanwhile under the same name is logged, and
		/// a page missing from the database is logged with nothing added.
		/// </summary>
		private void LoadPage(string pageName)
		{
            Log.Debug("LoadPage Called");
            if (_pages.ContainsKey(pageName))
			{
				return;
			}
			Page p = DatabaseHelper.Instance.getPage(pageName, this);
			if (null != p)
			{
				LayoutFactory lf = new LayoutFactory();
				Page np = lf.MakePageFromString(p, p.XmlPage);
				if (!_pages.TryAdd(pageName, np))
				{
					GarneLorMods.Utilities.Log("class Assessment -> LoadPage", "Unable to add Page:" + pageName + " in Application:" + Name);
				}
			}
			else
			{
				GarneLorMods.Utilities.Log("class Assessment -> Setup", "Page " + pageName + " does not exist in Application: " + Name);
			}

		}

		/// <summary>
		/// The indexer throws KeyNotFoundException when currentPage is not loaded.
		/// </summary>
		public MetaData getActionsForTag(string Tag)
		{
			return _pages[currentPage].getMetaDataForTag(Tag);
		}

		public void clearAllForms()
		{
            Log.Debug("clearAllForms Called");
            foreach (string key in _pages.Keys)
			{
				// Pages without a form are skipped.
				if (_pages[key].form != null)
				{
					_pages[key].form.ClearForm();
				}
			}
		}

		internal void UpdateAllServerColor()
		{
			foreach (string pageName in _pages.Keys)
			{
				_pages[pageName].UpdateServerColor();
			}
		}
	}
}
