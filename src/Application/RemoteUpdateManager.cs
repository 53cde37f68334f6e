/*
 * Asks the content server, keyed by the app's activation code, for update markers and reacts when
 * they differ from the markers saved by the previous run. CheckForIfUpdateIsNeeded starts the
 * background check without waiting for it, and GetDateRequest turns the callback-based Datatank
 * request into a task that the check awaits. A static flag stops a second check from starting
 * while one is running. The current page is fetched on the main thread before any page is told to
 * reload its URL or the loading page is shown. After each server entry is handled its markers are
 * saved, so the next run compares against them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LandeTec.Database;
using LandeTec.Network.Http;
using LandeTec.Network.Http.Datatank;
using System.Net.Http;
using System.Net;

namespace LandeTec.Application
{
    public class RemoteUpdateManager
    {
        /// <summary>
        /// Setting keys under which the markers of the last handled server entry are kept between
        /// runs.
        /// </summary>
        public const string LAST_UPDATE_URL = "urlDate";
        public const string LAST_UPDATE_CONENT = "updateContent";
        public const string DATE_FORMATE = "yyyy-mm-dd";

        /// <summary>
        /// Shared by every instance; it is true while a check runs and is set back to false on each
        /// way out of the check once it has been set.
        /// </summary>
        private static bool IsUpdating = false;
        private static RemoteUpdateManager _instance = null;
        public static RemoteUpdateManager Instance
        {
            get
            {

                return _instance != null ? _instance : _instance = new RemoteUpdateManager();
            }


        }
        DatabaseHelper dh;

        public RemoteUpdateManager()
        {
            dh = LandeTec.Database.DatabaseHelper.Instance;
        }

        public void CheckForIfUpdateIsNeeded()
        {


            // The returned task is not awaited, so this call returns at once while the check
            // carries on in the background.
            DownloadDataInTheBackgroundAsync();
        }

        private async Task DownloadDataInTheBackgroundAsync()
        {

            //This is for auto activiation code set with same intale to form apps
            string keyCode = Settings.APP_CODE.Trim();
            // When no built-in code is set, the code saved under "activation_code" is used; a
            // failure reading it is ignored, which leaves the key empty so the check does nothing.
            if (string.IsNullOrEmpty(keyCode))
            {
                try
                {
                    keyCode = DatabaseHelper.Instance.getSavedSetting("activation_code", "").Trim();
                }
                catch
                {

                }
            }
            if (!string.IsNullOrEmpty(keyCode))
            {
                // While a check is already in progress this call does nothing; the flag is cleared
                // on both early returns, in the catch and at the end.
                if (!IsUpdating)
                {
                    IsUpdating = true;
                    try
                    {
                        //Getting updated JSON from server
                        string url = ContentServerApiUrls.RemoteUpdateUrl + "&key="+keyCode;

                        // The server URL must already carry a query string, since the key is
                        // appended with "&". GetDateRequest's callbacks complete the promise, and
                        // awaiting it below throws when the request fails, which lands in the
                        // catch.
                        var promise = new TaskCompletionSource<string>();
                        GetDateRequest(url, promise);

                        List<RemoteUpdateNode> results = JsonConvert.DeserializeObject<List<RemoteUpdateNode>>(await promise.Task);

                        /*Lets see if we need to refresh*/
                        string lastUrlUpdate = DatabaseHelper.Instance.getSavedSetting(LAST_UPDATE_URL, "");
                        // Both markers are read once here, so every entry in the list is compared
                        // with what the previous run stored, not with values saved during this
                        // loop; the last entry's markers are what remain stored.
                        string lastupdateContent = DatabaseHelper.Instance.getSavedSetting(LAST_UPDATE_CONENT, "");


                        /*We need to check if the last urlUpdatedate was the last one we completed
                         * If the dates match we need to do nothing
                         * */
                        // The current page is read on the main thread (its first read sets the page up);
                        // the rest of the check stays off it.
                        var pagePromise = new TaskCompletionSource<LandeTec.Ui.Dynamic.Page>(TaskCreationOptions.RunContinuationsAsynchronously);
                        // RunContinuationsAsynchronously keeps the code after the await from
                        // running inline inside SetResult on the main thread.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => pagePromise.SetResult(GarnelorXamarinApplication.Instance.getCurrentPage()));
                        LandeTec.Ui.Dynamic.Page page = await pagePromise.Task;

                        foreach (RemoteUpdateNode node in results)
                        {
                            // With no URL date saved yet, as on the first run, neither reaction
                            // fires and the entry's markers are only stored. Example: saved "A"
                            // and entry urlDate "B" make the page reload its URL with the key,
                            // then "B" is saved.
                            if (!string.IsNullOrEmpty(lastUrlUpdate))
                            {
                                if (string.Compare(lastUrlUpdate, node.urlDate) != 0)
                                {
                                    // Without a current page the check stops before saving this
                                    // entry's markers, so the next run sees the same difference
                                    // again.
                                    if (page == null)
                                    {
                                        IsUpdating = false;
                                        return;
                                    }
                                    page.UpdateURL(keyCode);
                                }
                            }
                            // This gate also tests the saved URL date, so a content change is
                            // acted on only once a URL date has been stored.
                            if (!string.IsNullOrEmpty(lastUrlUpdate))
                            {
                                //Update the content
                                if (string.Compare(lastupdateContent, node.updateContent) != 0)
                                {
                                    if (page == null)
                                    {
                                        IsUpdating = false;
                                        return;
                                    }
                                    GarnelorXamarinApplication.Instance.SetLoadingPage();
                                }
                            }
                            // Saved after each entry whether or not anything was triggered.
                            DatabaseHelper.Instance.SaveSettings(LAST_UPDATE_URL, node.urlDate);
                            DatabaseHelper.Instance.SaveSettings(LAST_UPDATE_CONENT, node.updateContent);
                        }
                    }
                    catch (Exception ex)
                    {
                        IsUpdating = false;
                        Console.WriteLine(ex.Message);
                    }
                    IsUpdating = false;
                }
            }
        }

        /// <summary>
        /// Converts the Datatank callbacks into the promise: success completes it with the response
        /// body, read synchronously inside the callback, and failure faults it with a WebException
        /// that carries no detail from the response. The TrySet calls keep a second callback from
        /// throwing.
        /// </summary>
        static void GetDateRequest(string url, TaskCompletionSource<string> promise)
        {
            HttpRequestMessage messageUrl = new HttpRequestMessage(HttpMethod.Get, url);


            VCareRequest req = new VCareRequest()
            {
                RequestMessage = messageUrl,
                OnSuccessCallback = (response) =>
                {
                    var result = response.Content.ReadAsStringAsync().Result;
                    promise.TrySetResult(result);
                },
                OnFailureCallback = (response) =>
                {
                    promise.TrySetException(new WebException());
                }


            };

            //send request to datatank to be invoked
            Datatank.Instance.AddRequest(req);
        }

    }

}
