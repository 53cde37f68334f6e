/*
 * Gathers the user's settings, framework and server versions, device platform and the name and
 * version of each app stored in the local database into form parameters, and posts them to the
 * diagnostics endpoint. SendSettings is reached through the lazily created shared Instance.
 */
using Plugin.DeviceInfo;
using System.Collections.Generic;
using System.Net.Http;
using LandeTec.Database;
using LandeTec.Network.Http;
using LandeTec.Database.Models;


namespace LandeTec.Diagnostics
{
    public class SystemDiagnostics
    {
        private static SystemDiagnostics _instance;
        /// <summary>
        /// Creates the single object on first access and returns that same object on every later
        /// call.
        /// </summary>
        public static SystemDiagnostics Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SystemDiagnostics();
                }
                return _instance;
            }
        }


        /// <summary>
        /// Static, so every instance reads the app list through the same helper.
        /// </summary>
        static DatabaseHelper database = DatabaseHelper.Instance;
        public string  SendSettings()
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("routing", "usersettings");
            param.Add("user", Settings.USER);
            param.Add("frameworkVersion", Settings.FRAMEWORK_VERSION);
            param.Add("key", Settings.APP_CODE);
            param.Add("urlName", Settings.URLName);
            param.Add("url", Settings.GARNELOR_SERVER_URL);
            param.Add("jadeVersion", Settings.JadeServerVersion);
            param.Add("device", CrossDeviceInfo.Current.Platform.ToString());
            // Each app adds one "[name,version]" pair with no separator, so two apps give
            // "[A,1.2][B,3.0]". With no apps the value stays an empty string.
            string apps = "";
            List<AppsTable> applications = database.GetAppNamesId();
            foreach (var item in applications)
            {
                apps += "[" + DefaultPages.GetApplicationName(item) + "," + ClientDatabaseHelper.Instance.GetClientApplicationVersion(item.APP_APPID, Settings.URLName) + "]";
            }
            param.Add("apps", apps);
            // Returns PostRequest's string result to the caller unchanged.
            return Network.Operations.PostRequest(ContentServerApiUrls.SaveDiagnosticsUrl, param);
        }
    }
}
