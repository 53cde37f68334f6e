using System;
using System.Collections.Generic;
using System.Linq;
using LandeTec.Beacons.Estimote;
using LandeTec.Database;
using LandeTec.Events;
using LandeTec.Ui.Controls;
using LandeTec.Ui.Dynamic;
using LandeTec.Ui.Pages;
using LandeTec.GarneLorMods;
using Xamarin.Forms;
using LandeTec.Exceptions;
using Rg.Plugins.Popup.Services;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Page = LandeTec.Ui.Dynamic.Page;
using Serilog;

namespace LandeTec
{
    public partial class GarnelorXamarinApplication : Xamarin.Forms.Application
    {
        public static event EventHandler ApplicationOnResume;

        public static Dictionary<string, ContentApplication> GarnelorApplications = new Dictionary<string, ContentApplication>();

        public static readonly string CODE_ENTRY_APPLICATION = "BlankApp";

        public GarnelorXamarinApplication()
        {
            Log.Information("GarneLorXamarinApplication constructor invoked.");
            InitializeComponent();

            // Lock the application orientation
            if (Device.Idiom == TargetIdiom.Phone)
                CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
                
            // This placeholder keeps MainPage non-null until InitialiseXamarinApplication chooses
            // a real page.
            MainPage = new ContentPage();
        }

        protected override void OnStart()
        {
            Log.Information("GarneLor Xamarin Application Starting");
        }

        protected override void OnResume()
        {
            Log.Information("OnResume");
            // Subscribers receive a null sender and null args.
            ApplicationOnResume?.Invoke(null, null);
        }

        protected override void OnSleep()
        {
            Log.Information("OnSleep");
        }

        /// <summary>
        /// The cast throws if Application.Current is not this type.
        /// </summary>
        public static GarnelorXamarinApplication Instance { get { return (GarnelorXamarinApplication)Xamarin.Forms.Application.Current; } }
        public readonly Dictionary<string, string> ManagedSettings = new Dictionary<string, string>();

        public void InitialiseXamarinApplication()
        {
            Settings.LoadSettings();
            SetupApplications();
        }


        private static void SetHome()
        {
            if (GarnelorApplications == null || !GarnelorApplications.ContainsKey(Settings.APP_NAME))
                return;

            GarnelorApplications[Settings.APP_NAME].setHomePage();
            Instance.RefreshPage(true);
        }

        public static void FlagUpdate(string applicationId, bool setToUpdate = true)
        {
            // applicationId may be either an application name or an Id. A direct key match is
            // treated as the name, and the loop below also matches by Id without regard to case.
            string applicationName = DatabaseHelper.Instance.GetApplicationName(applicationId);
            //Check for nane first 
            if(GarnelorApplications.ContainsKey(applicationId))
            {
                applicationName = applicationId;
            }
            if (GarnelorApplications.ContainsKey(applicationName))
                GarnelorApplications[applicationName].FlagToUpdate = setToUpdate;

            if(GarnelorApplications.Count > 0)
            {
                foreach(string app in GarnelorApplications.Keys)
                {
                    if (strEq(GarnelorApplications[app].Id.ToString(), applicationId))
                        GarnelorApplications[app].FlagToUpdate = setToUpdate;
                }
            }

        }

        public static void SetLoginPage()
        {
            if (GarnelorApplications != null && GarnelorApplications.ContainsKey(Settings.APP_NAME))
                GarnelorApplications[Settings.APP_NAME].setLoginPage();

            Instance.RefreshPage(true);
        }

        /// <summary>
        /// Both modes use ordinal comparison. The default ignores case.
        /// </summary>
        public static bool strEq(string one, string two, bool IgnoreCase = true)
        {
            if (IgnoreCase)
                return string.Equals(one, two, StringComparison.OrdinalIgnoreCase);

            return string.Equals(one, two, StringComparison.Ordinal);

        }

        /* Application Setup and Pages */
        public void SetupApplications()
        {
            // Clear empties the previous dictionary instance, so anything still holding it sees no
            // apps. The field then points at the freshly loaded set.
            GarnelorApplications.Clear();
            GarnelorApplications = DatabaseHelper.Instance.LoadApps(this);
            try
            {
                Settings.APP_CODE = DatabaseHelper.Instance.getSavedSetting("activation_code", "");
            }
            catch { }
            
            // An empty saved code falls back to the managed setting (trimmed). If that key is
            // absent, the saved setting is read again outside the try, so an exception here
            // propagates.
            if(string.IsNullOrEmpty(Settings.APP_CODE))
                Settings.APP_CODE = ManagedSettings.ContainsKey("activation_code") ? ManagedSettings["activation_code"].Trim() : DatabaseHelper.Instance.getSavedSetting("activation_code", "");

            // Installed apps go straight to the home flow, and activation is skipped.
            if (GarnelorApplications.Count > 0)
            {
                try
                {
                    // The try covers only the scheduling. Exceptions inside the lambda happen
                    // later on the main thread and are not caught here.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SetHomeAppSelectionPage();

                        if (Settings.EstimoteConfig != Settings.ESTIMOTE_NONE)
                            BeaconManagement.LaunchBeaconMonitoring();
                    });

                }
                catch (Exception e)
                {
                    GarneLorMods.Utilities.Log(e.ToString());
                }
                
                return;
            }

            if (!string.IsNullOrEmpty(Settings.APP_CODE))
            {
                try
                {
                    // The offline handler is attached only for the duration of this installation
                    // call.
                    Events.Events.ContentServerOfflineEvent += ContentServerOffline;
                    Ui.Dynamic.Initialisation.StartInstallation(Settings.APP_CODE);
                    Events.Events.ContentServerOfflineEvent -= ContentServerOffline;
                }
                
                catch (ContentServerOfflineException co)
                {
                    GarneLorMods.Utilities.Log("GarneLor Content Server Unavailable: " + co.ToString());
                    ReturnInstallPage();
                }
                catch (Exception ex)
                {
                    GarneLorMods.Utilities.Log("Exception Starting Installation: " + ex.ToString());
                    ReturnInstallPage();
                }
            }
            else
            {
                SetMainPage(new ClientKeyPage(false));
            }
        }

        private void ReturnInstallPage()
        {
            SetMainPage(new ClientKeyPage(true));
            MainPage.DisplayAlert("Access Code Exception", "The failed to load key [" + Settings.APP_CODE + "]", "Ok");
        }

        private void ContentServerOffline(System.Object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                AwaitingContentDialog awaitingContent = new AwaitingContentDialog(() =>
                {
                Ui.Dynamic.Initialisation.StartInstallation(Settings.APP_CODE);
            }, false);
                // The handler detaches itself before showing the dialog, so a further offline
                // event does not push a second popup. The retry runs without it.
                Events.Events.ContentServerOfflineEvent -= ContentServerOffline;
                PopupNavigation.Instance.PushAsync(awaitingContent, true);

            });
        }

        /// <summary>
        /// Sets the current main page for the application
        /// </summary>
        /// <param name="page"></param>
        private void SetMainPage(Page page)
        {
            if (page != null)
            {
                Device.BeginInvokeOnMainThread(() =>
               {
                   MainPage = page;

                   // Any failure while clearing focus is swallowed, and the page assignment above
                   // still stands.
                   try
                   {

                       foreach (View v in page.viewlist.Values)
                       {

                           // The exact-type comparison matches only VC_Editor and VC_Entry
                           // themselves, not subclasses.
                           if (v.GetType() == typeof(VC_Editor))
                           {
                               v.Unfocus();
                           }
                           else if (v.GetType() == typeof(VC_Entry))
                           {
                               v.Unfocus();
                           }
                       }
                       page.form.UnFocus();

                       page.Focus();

                   }
                   catch (Exception)
                   {
                   }

               });

            }

        }

        /// <summary>
        /// Sets the current main page for the application
        /// </summary>
        /// <param name="page"></param>
        public void SetMainPage(Xamarin.Forms.Page page)
        {
            if (page != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    MainPage = page;
                });

            }

        }

        public void RefreshPage(bool updateAll = true)
        {

            // Grab the main page for the app - Navigation Stack is maintained in Page class.
            if (!hasPage())
            {
                // SetHome calls RefreshPage again after setting the home page. It does nothing
                // when APP_NAME is not loaded.
                SetHome();
                return;
            }

            try
            {
                Page page = getCurrentPage();

                if (page == null || Instance.MainPage == null)
                {
                    Instance.MainPage.DisplayAlert("404", "Failed to load page", "OK");
                    return;
                }

                SetMainPage(page);
                // SetMainPage only queues the swap, so the colour update and updateAll run on the
                // page before it is displayed.
                page.UpdateServerColor();

                // This inner try keeps an updateAll failure from triggering the SetHome fallback
                // in the outer catch.
                try
                {
                    if (updateAll)
                        page.updateAll();
                }
                catch (Exception e)
                {
                    GarneLorMods.Utilities.Log("Exception refreshing page for Application: " + Settings.APP_NAME + " " + e.ToString());
                }

            }
            catch (Exception e)
            {
                GarneLorMods.Utilities.Log("Exception refreshing page for Application: " + Settings.APP_NAME + " " + e.ToString());
                SetHome();
            }
        }

        public void SetLoadingPage()
        {
            SetMainPage(new LoadingPage());
        }

        public void setRunningApp(string app)
        {
            Settings.APP_NAME = app;
        }

        internal void SetHomeAppSelectionPage()
        {

            // This is a synthetic entry built over the same dictionary. It is added only once, so
            // repeated calls do not duplicate it.
            if (!GarnelorApplications.ContainsKey("VC_HOME_SELECTON"))
                GarnelorApplications.Add("VC_HOME_SELECTON", new ContentApplication(GarnelorApplications));

            Device.BeginInvokeOnMainThread(() =>
            {
                RefreshPage();
                int max = GarnelorApplications.Count;
                // The selection entry added above is counted in max. With {A} the count is 2, so A
                // opens straight at its login page. With {Home, A} the count is 3, so the
                // selection page stays. With only {Home} the loop finds no real app and falls
                // through to UpdateTest.
                if (max == 1 && !GarnelorApplications.ContainsKey("Home") ||
                    max == 2 && (GarnelorApplications.ContainsKey("Home") || GarnelorApplications.ContainsKey("VC_HOME_SELECTON")))
                {
                    foreach (string str in GarnelorApplications.Keys)
                    {
                        if (!strEq(str, "VC_HOME_SELECTON") && !strEq(str, "home"))
                        {
                            // The lookup on the next line uses Name as the key, so it relies on
                            // Name matching the dictionary key.
                            Settings.APP_NAME = GarnelorApplications[str].Name;

                            GarnelorApplications[Settings.APP_NAME].setLoginPage();
                            // Code to set login page for home app 
                            MainPage = getCurrentPage();
                            return;
                        }
                    }
                }

                UpdateTest();
            });

        }

        public static void SetPage(string pageName)
        {
            if (GarnelorApplications.ContainsKey(Settings.APP_NAME))
                GarnelorApplications[Settings.APP_NAME].setPage(pageName);
        }

        private void UpdateTest()
        {
            if (Settings.APP_CODE.Length > 1)
            {
                // An empty saved version means nothing is compared. Only a differing non-empty
                // version switches to the loading page.
                string lastversion = DatabaseHelper.Instance.getSavedSetting("savedVersion", "");
                if (lastversion.Length > 0)
                {
                    if (!strEq(lastversion, Settings.FRAMEWORK_VERSION))
                    {
                        SetLoadingPage();
                    return;
                    }
                }
            }
        }

        public void RunOnLoad()
        {
            if (GarnelorApplications.ContainsKey(Settings.APP_NAME))
                GarnelorApplications[Settings.APP_NAME].RunOnLoad();
        }


        public bool hasPage()
        {

            return GarnelorApplications.ContainsKey(Settings.APP_NAME) && GarnelorApplications[Settings.APP_NAME].hasPage();
        }

        public ContentApplication GetCurrentApplication()
        {

            if (GarnelorApplications == null || GarnelorApplications.Count < 1)
                return null;

            try
            {
                // A missing APP_NAME key throws KeyNotFoundException, which is turned into null.
                return    GarnelorApplications[Settings.APP_NAME];
            }
            catch
            {
                return null;
            }
            
        }

        public Page getCurrentPage()
        {
            if (GarnelorApplications == null || GarnelorApplications.Count < 1)
                return null;

            try
            {
                return GarnelorApplications[Settings.APP_NAME].getPage();
            }
            catch (Exception e)
            {
                GarneLorMods.Utilities.Log("Exception retrieving the current page for Application: " + Settings.APP_NAME + " " + e.ToString());
                return null;
            }
        }

        public Page getPage(string name)
        {
            if (GarnelorApplications == null || GarnelorApplications.Count < 1)
                return null;

            try
            {
                return GarnelorApplications[Settings.APP_NAME].getPageL(name);
            }
            catch (Exception e)
            {
                GarneLorMods.Utilities.Log("Exception retrieving page for Application: " + Settings.APP_NAME + " " + e.ToString());
                return null;
            }
        }

        public void LoadHomePage()
        {
            if (GarnelorApplications != null && GarnelorApplications.ContainsKey(Settings.APP_NAME))
            {
                // Every update flag is cleared, then set again only for the running app and Home.
                foreach (string app in GarnelorApplications.Keys)
                {
                    GarnelorApplications[app].FlagToUpdate = false;
                    if (GarnelorXamarinApplication.strEq(Settings.APP_NAME, app) || GarnelorXamarinApplication.strEq(app, "Home"))
                    {
                        GarnelorApplications[app].FlagToUpdate = true;
                    }
                }
            }
            // This runs even when the running app is not loaded.
            SetHomeAppSelectionPage();
        }

        /* Probably shouldn't live here but i need the views */
        public static Dictionary<string, string> GetDeviceInformation()

        {
            string framework = "NS";
            try
            {
                // "NS" is reported when reading the framework version throws.
                framework = Settings.FRAMEWORK_VERSION;

            }
            catch (Exception ex)
            {
                GarneLorMods.Utilities.Log(ex.ToString());
            }

            Dictionary<string, string> deviceSettings = new Dictionary<string, string> {
                {"phoneID", Settings.DeviceID},
                {"model", Plugin.DeviceInfo.CrossDeviceInfo.Current.Model},
                {"platform", Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform.ToString()},
                {"version", Plugin.DeviceInfo.CrossDeviceInfo.Current.Version},
                {"appVersion", framework},
                {"APP_CODE", DatabaseHelper.Instance.getSavedSetting("activation_code", "")},
                {"DeviceType", Xamarin.Forms.Device.Idiom == TargetIdiom.Phone ? "Phone" : "Tablet"}
            };

            return deviceSettings;
        }

        internal void updateHomePage()
        {
            if (GarnelorApplications.ContainsKey("Home"))
            {
                // The home app's "appPage" is cleaned before the home page is reloaded.
                GarnelorApplications["Home"].CleanPage("appPage");
                LoadHomePage();
            }
        }
    }
}
