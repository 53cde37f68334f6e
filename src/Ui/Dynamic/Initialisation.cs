/*
 * Installs or refreshes a client from an access code. StartInstallation checks the code, then
 * PrepareInstallation runs four steps in order: it stores the code, pulls the client
 * configuration, clears application state and rebuilds the client URL tables. SetupConfiguration
 * waits on a server availability check and throws ContentServerOfflineException when that check
 * fails, so any caller stops before its later steps. NonContentUpdate repeats only the
 * configuration and URL steps and leaves the stored code and state alone.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LandeTec.Database;
using LandeTec.Events;
using LandeTec.Exceptions;
using LandeTec.Models.Transfer;
using LandeTec.Network;
using LandeTec.GarneLorMods;
using Xamarin.Forms;

namespace LandeTec.Ui.Dynamic
{
    using Utilities = LandeTec.GarneLorMods.Utilities;
    public static class Initialisation
    {
        /// <summary>
        /// This runs after the new configuration has been saved and before the URL tables are
        /// rebuilt. It resets the update flag setting to "0", then runs the deactivate and database
        /// update steps.
        /// </summary>
        internal static void ClearApplicationState()
        {           
            DatabaseHelper.Instance.SaveSettings("isUpdateKey", "0");
            DatabaseHelper.Instance.DeactivateApps();
            DatabaseHelper.Instance.UpdateAllDatabase();
        }

        public static void StartInstallation(string accessCode)
        {
            Serilog.Log.Information("Start installation");
            // A null, empty or blank code goes to the branch that logs and alerts the user.
            if (!string.IsNullOrWhiteSpace(accessCode))
            {
                Serilog.Log.Information("Started");
                 // Any exception from PrepareInstallation, such as the offline exception,
                 // propagates out here, so the loading page is set only once preparation
                 // completes.
                 PrepareInstallation(accessCode);
                 GarnelorXamarinApplication.Instance.SetLoadingPage();
            }
            else
            {
                Serilog.Log.Information("Start Installation failed to start entered Access Code is empty or null");
                try
                {
                    Xamarin.Forms.Page currPage = GarnelorXamarinApplication.Instance.MainPage;
                    if (currPage != null)
                    {
                        currPage.DisplayAlert("Access Code Exception", "The failed to load key [" + accessCode + "]", "Ok");
                    }
                }
                catch
                {                    
                }
            }
        }

        public static void PrepareInstallation(string accessCode)
        {
            // Only Settings.APP_CODE gets the trimmed code. The saved activation_code and the
            // server calls receive the code exactly as passed, surrounding spaces included.
            Settings.APP_CODE = accessCode.Trim();
            DatabaseHelper.Instance.SaveSettings("activation_code", accessCode);
            SetupConfiguration(accessCode);
            ClearApplicationState();
            SetupClientUrls(accessCode);
        }

        public static void NonContentUpdate(string accessCode)
        {
            SetupConfiguration(accessCode);
            SetupClientUrls(accessCode);
        }

        public static void SetupConfiguration(string accessCode)
        {
            TaskCompletionSource<bool> serverAvailable = new TaskCompletionSource<bool>();
            Operations.ContentServerAvailable(serverAvailable);
            // Task.Result blocks the calling thread until ContentServerAvailable sets the
            // completion source's result.
            if (serverAvailable.Task.Result)
            {
                Serilog.Log.Information("Requesting Client Configuration");
                List<ClientConfiguration> clientConfigurations = Operations.GetConfigurations(accessCode);

                // Every configuration writes the same setting keys, so with several entries the
                // values of the last one in the list remain stored. Settings.LoadSettings then
                // runs once, after all the writes.
                foreach (ClientConfiguration client in clientConfigurations)
                {
                    DatabaseHelper helper = DatabaseHelper.Instance;
                    // Save configuration
                    
                    helper.SaveSettings(Settings.IS_VCARE_DEV, client.client_vcaredev.Trim());

                    Settings.Database = client.client_version;
                    
                    helper.SaveSettings("estimoteconfig", client.client_estimote.Trim());
                    helper.SaveSettings("useAlt", client.client_use_alternative.Trim());
                    helper.SaveSettings("useCorrespondence", client.client_has_correspondence.Trim());
                }
                Settings.LoadSettings();
            }
            else
            {
                Events.Events.ContentServerOffline();
                // The offline event is raised before throwing, so listeners are told even when the
                // caller catches the exception.
                throw new ContentServerOfflineException("");
            }
        }

        public static void SetupClientUrls(string accessCode)
        {
            ClientDatabaseHelper.Instance.ClearClientData();

            List<ClientUrl> urlList = Operations.GetClientUrls(accessCode);

            // A default server is chosen only when no client_server setting is stored yet. The
            // first entry with isDefult "1" wins, so [A "0", B "1"] picks B. If no entry is
            // marked, First throws and the catch falls back to the first entry, so [A "0", C "0"]
            // picks A. With an empty list the error is only logged.
            if(string.IsNullOrEmpty(DatabaseHelper.Instance.getSavedSetting("client_server", "")))
            {
                try
                {
                    var defaultUrl = urlList.Where(client => client.isDefult == "1").First();
                    Settings.URLName = defaultUrl.urlname;
                    DatabaseHelper.Instance.SaveSettings("urlname", defaultUrl.urlname);
                    DatabaseHelper.Instance.SaveServerUrl(defaultUrl.URL);
                }
                catch (System.Exception e)
                {
                    if (urlList != null && urlList.Count > 0)
                    {
                        var defaultUrl = urlList.First();
                        Settings.URLName = defaultUrl.urlname;
                        DatabaseHelper.Instance.SaveSettings("urlname", defaultUrl.urlname);
                        DatabaseHelper.Instance.SaveServerUrl(defaultUrl.URL);
                    }
                    else
                    {
                        Utilities.Log("Error class Initialisation", "message:"+e.Message, e, true, "");
                    }
                }
            }
            

            // Every URL from the server is stored with its fields trimmed, refilling the client
            // data cleared at the start of this method.
            foreach (ClientUrl clientUrl in urlList)
            {
                ClientDatabaseHelper.Instance.SaveApplicationUrl(clientUrl.urlname.Trim(), clientUrl.app_version.Trim(), clientUrl.app_id.Trim(), accessCode);
                ClientDatabaseHelper.Instance.SaveUrl(clientUrl.urlname.Trim(), clientUrl.URL.Trim(), accessCode, clientUrl.servertype, clientUrl.color);
            }

        }
    }
}
