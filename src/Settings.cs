/*
 * Acts as the process-wide static store for configuration. String constants name the keys under
 * which values are saved through DatabaseHelper, alongside defaults, numeric codes and mutable
 * static fields that other classes read and write directly. LoadSettings fills most of the mutable
 * fields from saved settings and the client URL table; until it runs, they hold their
 * initializers. FRAMEWORK_VERSION, HasSession and AppID are recomputed on every read from the
 * platform service, SESSION and the registered applications. Other code also writes fields here
 * directly, for example VcareCore copying sign-in credentials into USER and PASSWORD.
 */
using System.Collections.Generic;
using LandeTec.Database;
using LandeTec.Beacons.Estimote;
using System;
using LandeTec.Database.Models;
using LandeTec.Interfaces;
using Xamarin.Forms;

namespace LandeTec
{

    public static class Settings
    {

        public const int API_VERSION = 3;
        public const int URL_ID = 1;

        public const string URL_NAME = "urlname";
        /// <summary>
        /// Name of the selected server entry, loaded first by LoadSettings because it filters both
        /// the client URL lookup and the per-application version lookups.
        /// </summary>
        public static string URLName = "";
        public const string SERVER_COLOR = "serverColor";
        public const string DEFAULT_SERVER_COLOR = "#6696C8";
        public const string DEFAULT_TEST_SERVER_COLOR = "#70db70";
        public const string DEFAUL_TEXT_COLOR = "#d3d3d3";
        public const string DEFAULT_HEADER_COLOR = "#586B8B";
        /// <summary>
        /// Starts with the same value as DEFAULT_SERVER_COLOR; LoadSettings replaces it with either
        /// that value or DEFAULT_TEST_SERVER_COLOR.
        /// </summary>
        public static string ServerIndicatorColor = "#6696C8";

        /// <summary>
        /// Only LoadSettings can change it. When no URL row is found for URLName, it keeps its
        /// previous value instead of being reset.
        /// </summary>
        public static bool IsProductionType { get; private set; } = false;

        /// <summary>
        /// The key that identifies what Client ID is linked to the URL
        /// </summary>
        public const string CLIENT_ID = "idclient";
        public const string CLIENT_NAME = "client_name";

        public const string CLIENT_SERVER_KEY = "client_server";
        public const string ACTIVATION_CODE_KEY = "activation_code";
        /// <summary>
        /// Key for IsGarneLorDev, which becomes true only when the saved text parses to exactly 1.
        /// </summary>
        public const string IS_VCARE_DEV = "isVCareDev";

        public static bool IsGarneLorDev;

        /// <summary>
        /// auto detect of what the Client ID was set to, mainly used for address book
        /// </summary>
        public static string id = "";
        public static string name = "";

        public static string Database = "0";
        /// <summary>
        /// Holds one of the ESTIMOTE_* codes. The settings page reports beacons as enabled for any
        /// value above ESTIMOTE_NONE.
        /// </summary>
        public static int EstimoteConfig = 0;

        public const string SAVE_USER_NAME = "userCode";
        public const string SAVED_VERSION_KEY = "savedVersion";
        public const string USE_PREFERRED_NAME_KEY = "useAlt";


        public const string LAST_MIGRATION_VERSION_KEY = "last_migration";


        public static bool UsePreferredName;
        public const string HAS_CORRESPONDENCE_KEY = "useCorrespondence";

        public static bool HasCorrespondence;

        public const int ESTIMOTE_NONE = 0;
        public const int ESTIMOTE_NEARABLES = 1;
        public const int ESTIMOTE_BEACONS = 2;
        /// <summary>
        /// BOTH equals NEARABLES | BEACONS (1 | 2 = 3), so the two single options can be tested as
        /// bit flags.
        /// </summary>
        public const int ESTIMOTE_BOTH = 3;
        public const string ESTIMOTE_SETTING_KEY = "estimoteconfig";
        public static bool hasSettings = false;

        public const string IS_PRODUCTION_URL = "isProductionURL";
        public static int USER_id = -1;
        /// <summary>
        /// USER and PASSWORD are also written by VcareCore.update whenever a sign-in method is
        /// called.
        /// </summary>
        public static string USER = "";
        public static string PASSWORD = "";
        public static string SESSION = "";
        public static string USER_NAME = "User not set";

        /* RESOLUTION GROUP NAMES*/
        public const string RESOLUTION_GROUP_NAME = "LandeTec.Effects";


        public static readonly int PHONE = 1;
        public static readonly int TABLET = 2;


       public const int PHONE_BUTTON_HEIGHT = 25;
       public const int TABLET_BUTTON_HEIGHT = 25;

        public static readonly int IOS = 1;
        public static readonly int ANDROID = 2;
        public static string APP_LOGIN = "Login";
        public static string APP_NAME = "Observation";

        public static string APP_CODE;

        /// <summary>
        /// Resolves the platform IApplicationVersion implementation through DependencyService on
        /// every read. If none is registered, Get returns null and the property throws
        /// NullReferenceException.
        /// </summary>
        public static string FRAMEWORK_VERSION {
            get
            {
                return DependencyService.Get<IApplicationVersion>().GetVersion();
            }
        }

        public static string JadeServerVersion = "Not found";

        /// <summary>
        /// Null and empty SESSION both count as having no session.
        /// </summary>
        public static bool HasSession
        {
            get
            {
                return !string.IsNullOrEmpty(SESSION);
            }
        }


        /// <summary>
        /// Looks up the application registered under APP_NAME, so reassigning APP_NAME changes the
        /// result. It returns -1 when no application is registered under that name.
        /// </summary>
        public static int AppID
        {
            get {
                if(GarnelorXamarinApplication.GarnelorApplications.ContainsKey(APP_NAME))
                {
                    return GarnelorXamarinApplication.GarnelorApplications[APP_NAME].Id;
                }
                else
                {
                    return -1;
                }
            }
        }

        public static string APP_PAGENAME = "";
        public const string APP_VCARE_APPLICATION_SELECT_PAGE = "VC_HOME_SELECTON";

        public const string NEXT_UPDATE_KEY = "newupdateKey";
        public const string IS_UPDATE_KEY = "isUpdateKey";
        //The location of the Jade server

        public static string GARNELOR_SERVER_URL;

        public static int os = ANDROID;
        public static int ClientID = 3;
        public static string DeviceID = "";
        public static string DeviceName = "";
        public static string Model = "";
        public const string PDF_FILE_NAME = "correspondence.pdf";
        public const string CORRESPONDENCE_FILE_NAME = "correspondence.";
        /// <summary>
        /// Every read passes "" as the default, and TryParse on "" yields 0, so missing numeric
        /// settings fall back to 0. Because any exception is caught and only logged, a failure
        /// partway through leaves the later fields at their previous values.
        /// </summary>
        public static void LoadSettings()
        {
            Serilog.Log.Information("Loading Application Settings.");
            try
            {
                DatabaseHelper db = DatabaseHelper.Instance;

                URLName = db.getSavedSetting(Settings.URL_NAME, "");
                // Only the first returned row decides the server type; extra rows are ignored.
                List<ClientURLTable> server = ClientDatabaseHelper.Instance.GetURLData(URLName);
                if (server != null && server.Count > 0)
                {
                    // ServerIndicatorColor is given the production colour here and when no row is
                    // found. A non-production row is given the test server colour.
                    if (server[0].Type == ClientDatabaseHelper.PRODUCTION_TYPE)
                    {
                        ServerIndicatorColor = DEFAULT_SERVER_COLOR;
                        IsProductionType = true;
                    }
                    else
                    {
                        ServerIndicatorColor = DEFAULT_TEST_SERVER_COLOR;
                        IsProductionType = false;
                    }
                }
                else
                {
                    ServerIndicatorColor = DEFAULT_SERVER_COLOR;
                }
                // Source of the server address shown on the settings page.
                GARNELOR_SERVER_URL = db.getSavedSetting(Settings.CLIENT_SERVER_KEY, "");
                id = db.getSavedSetting(Settings.CLIENT_ID, "");
                name = db.getSavedSetting(Settings.CLIENT_NAME, "");
                int useAlt = 0;
                // UsePreferredName and HasCorrespondence treat any positive number as true: "2"
                // gives true, while "0", "-1", "" and non-numeric text give false.
                Int32.TryParse(db.getSavedSetting(Settings.USE_PREFERRED_NAME_KEY, ""), out useAlt);
                UsePreferredName = useAlt > 0;

                int hasCorrespondence = 0;
                Int32.TryParse(db.getSavedSetting(Settings.HAS_CORRESPONDENCE_KEY, ""), out hasCorrespondence);
                HasCorrespondence = hasCorrespondence > 0;

                int Estimote = 0;
                Int32.TryParse(db.getSavedSetting(Settings.ESTIMOTE_SETTING_KEY, ""), out Estimote);
                EstimoteConfig = Estimote;
                // Monitoring is stopped when beacons are configured off, but a non-zero value does
                // not start monitoring here.
                if (Estimote == ESTIMOTE_NONE)
                {
                    BeaconManagement.StopBeaconMonitoring();
                }
                USER_NAME = db.getSavedSetting(Settings.SAVE_USER_NAME, "");
                // An empty saved name restores the same placeholder the field starts with.
                if (String.IsNullOrEmpty(USER_NAME))
                {
                    USER_NAME = "User not set";
                }
                int Dev;
                // Unlike the flags above, only an exact 1 enables this one; "2" gives false.
                Int32.TryParse(db.getSavedSetting(Settings.IS_VCARE_DEV, ""), out Dev);
                IsGarneLorDev = Dev == 1;
            }
            catch(Exception ex)
            {
                // No rethrow, so callers cannot tell from this method whether the settings loaded.
                GarneLorMods.Utilities.Log("Exception loading settings: " + ex.ToString());
            }








        }





    }
}
