/*
 * Runs a content download round on a background thread. For each application id it pulls images,
 * metadata, form template metadata, form templates and pages, each limited by that table's last
 * update date, saves them through DatabaseHelper and raises ContentDownloaded for each kind. It
 * then pulls HTML content and quick modes once for all applications. Each step blocks on its
 * network task with .Result and has its own try, so a failing step is logged and the other steps
 * still run. Failures clear the static DatabaseHelper.SavedWithoutError, and the static
 * _DownloadAttempted counter decides whether DownloadApplicationData starts another round.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using LandeTec.Database;
using LandeTec.Database.Models;
using LandeTec.Exceptions;
using LandeTec.Models.Transfer;
using LandeTec.Network;
using LandeTec.Network.Http;
using LandeTec.nodes;
using LandeTec.Ui.Dynamic;
using Xamarin.Forms;
using Serilog;
using LandeTec.GarneLorMods;
using LandeTec.Ui.Pages;

namespace LandeTec.Service
{
    using Utilities = LandeTec.GarneLorMods.Utilities;
    /// <summary>
    /// Downloads each application's content into the local database and raises ContentDownloaded as
    /// each content kind finishes.
    /// </summary>
    /// <summary>
    /// Content kinds reported by Update.ContentDownloaded.
    /// </summary>
    public enum PageData { Images, MeataData, Pages, TemplateMeta, Templates }

    /// <summary>
    /// Has only static members, so the event and the attempt counter are shared by every caller and
    /// every round.
    /// </summary>
    public class Update
    {
        /// <summary>
        /// Handlers get the application id the sync call was made with and the content kind that
        /// finished; they run on the download thread, not the UI thread.
        /// </summary>
        public delegate void ContentDownloadedEventHandler(string applicationId, PageData pageData);

        public static event ContentDownloadedEventHandler ContentDownloaded;

        /// <summary>
        /// Failed rounds counted so far; DownloadApplicationData reads it, and only the end of
        /// GetApplicationData changes it.
        /// </summary>
        static int _DownloadAttempted = 0;

        public const int MAX_ATTEMPT = 5;

        public static void DownloadApplicationData(List<string> applicationIds)
        {
            // Returns at once and the round runs on a new thread. Example: after failed rounds
            // have raised the counter from 0 to 5, this check fails and no thread starts.
            if (_DownloadAttempted < MAX_ATTEMPT)
            {
                // The lambda captures the list itself, so the round iterates the caller's list
                // object.
                var thread = new Thread(() => GetApplicationData(applicationIds));
                thread.Start();
            }
        }

        static void GetApplicationData(IEnumerable<string> applicationIds)
        {
            DatabaseHelper.Instance.UpdateAllDatabase();
            // Reset at the start of every round so the check after the loop reflects only this
            // round's failures.
            DatabaseHelper.SavedWithoutError = true;

            // Becomes true as soon as the loop body runs once.
            var appUpdated = false;

            foreach (var applicationId in applicationIds)
            {
                appUpdated = true;
                // The stored client version of this application is passed to every sync call made
                // for it.
                string applicationVersion = ClientDatabaseHelper.Instance.GetClientApplicationVersion(applicationId, Settings.URLName);
                Log.Information("Downloading content for Application: {0} Version {1}", applicationId,
                    applicationVersion);


                // This catch only logs and leaves SavedWithoutError set; only the per-image
                // failures inside SyncApplicationImages clear it.
                try
                {
                    SyncApplicationImages(applicationId, applicationVersion);
                }
                catch (Exception e)
                {
                    Log.Error("Failed to retrieve images for application: {0} {1}", applicationId, e);
                }

                // Each step has its own try, so a failure skips only that content kind for this
                // application.
                try
                {
                    SyncApplicationMetaData(applicationId, applicationVersion);
                }
                catch (Exception e)
                {
                    DatabaseHelper.SavedWithoutError = false;
                    Utilities.Log($@"Failed to retrieve metadata for application: {applicationId} {e}");
                }

                try
                {
                    SyncApplicationFormTemplateMetaData(applicationId, applicationVersion);
                }
                catch (Exception e)
                {
                    DatabaseHelper.SavedWithoutError = false;
                    Utilities.Log($@"Failed to retrieve template metadata for application: {applicationId} {e}");
                }

                try
                {

                    SyncApplicationFormTemplates(applicationId, applicationVersion);
                }
                catch (Exception e)
                {
                    DatabaseHelper.SavedWithoutError = false;
                    Utilities.Log($@"Failed to retrieve form template for application: {applicationId} {e}");
                }

                // Pages are synced last, and SyncApplicationPages activates the application after
                // its pages are saved.
                try
                {
                    SyncApplicationPages(applicationId, applicationVersion);
                }
                catch (Exception e)
                {
                    DatabaseHelper.SavedWithoutError = false;
                    Utilities.Log($@"Failed to retrieve pages for application: {applicationId} {e}");
                }
            }

            // HTML content and quick modes are not per application, so they are fetched once after
            // the loop; because they share this try, quick modes are skipped if the HTML step
            // throws.
            try
            {
                SyncHtmlContent();
                SyncQuickModes();
            }
            catch (AggregateException e) when (e.InnerException is ContentServerOfflineException)
            {
                // The content server went offline: the loading page's waiting dialog retries the
                // round, so this one ends here.
                Utilities.Log($@"Content server offline, download round ended: {e}");
                // Returning here skips the counter update and the ClientKeyPage check below, so
                // this round neither counts as a failure nor resets the counter.
                return;
            }
            catch (Exception e)
            {
                DatabaseHelper.SavedWithoutError = false;
                Utilities.Log($@"Failed to retrieve HTML content or quick modes: {e}");
            }

            // Example: with the counter at 2, a failed round raises it to 3 and the loading page
            // is set again; a successful round sets it to 0.
            if (!DatabaseHelper.SavedWithoutError)
            {
                // Counts this failed round and shows the loading page again (not on a first
                // install, which has no current page). At MAX_ATTEMPT the counter goes back to 0
                // instead.
                if (_DownloadAttempted < MAX_ATTEMPT)
                {
                    _DownloadAttempted++;
                    GarnelorXamarinApplication.Instance.getCurrentPage()?.ContentApplication.SetLoadingPage(true);
                }
                else
                {
                    _DownloadAttempted = 0;
                }
            }
            else
            {
                _DownloadAttempted = 0;
            }

          // Reached with appUpdated false only when no application ids were given; the new
          // ClientKeyPage replaces the current main page.
          if (!appUpdated)
            {
                GarnelorXamarinApplication.Instance.SetMainPage(new ClientKeyPage(true));
            }
        }

        static void SyncHtmlContent()
        {
            Log.Information("Downloading HTML Content");
            // Fetches only HTML rows newer than the latest date stored in the HTML table. .Result
            // blocks this thread and wraps a failure in AggregateException, which the offline
            // filter in GetApplicationData checks.
            var htmlNodes = Operations.GetHtmlContent(
                    DatabaseHelper.Instance.getLastUpdateDate(HTMLTable.TABLE_HTML)).Result;
            foreach (var htmlNode in htmlNodes){
                DatabaseHelper.Instance.SaveHTMLData(htmlNode.appHTML_type, htmlNode.appHTML_name,
                        htmlNode.appHTML_data, htmlNode.appHTML_lastUpdated);
            }
            Log.Information("HTML content downloaded.");
        }

        static void SyncQuickModes()
        {
            Log.Information("Downloading quick modes");
            // Uses the same incremental fetch against the quick mode table, and hands each node
            // whole to saveQuickMode.
            var quickModes = Operations.GetQuickModes(
                    DatabaseHelper.Instance.getLastUpdateDate(QuickModeTable.TABLE_QUICK_MODES)).Result;
            foreach (var quickMode in quickModes)
            {
                DatabaseHelper.Instance.saveQuickMode(quickMode);
            }
        }

        static void SyncApplicationPages(string applicationId, string applicationVersion)
        {
            Log.Information("Downloading pages for Application: {0} Version {1}", applicationId, applicationVersion);

            // The apps table's last update date for this application limits the page download to
            // newer content.
            var lastUpdated = DatabaseHelper.Instance.getLastUpdateDate(AppsTable.TABLE_APPS, applicationId);

            var installAppNodes = Operations.GetApplicationPages(applicationId, applicationVersion, lastUpdated).Result;

            DatabaseHelper.PageSaveCount = 0;

         

            foreach (var installAppNode in installAppNodes)
            {
                // Nodes that fail isValid are skipped quietly and do not mark the round as failed.
                if (installAppNode.isValid())
                {
              DatabaseHelper.Instance.savePage(installAppNode);
                }
            }


            // Runs even when no nodes came back, so an application with no changed pages is still
            // activated.
            DatabaseHelper.Instance.ActivateApp(applicationId);

            ContentDownloaded?.Invoke(applicationId, PageData.Pages);
        }

        static void SyncApplicationMetaData(string applicationId, string applicationVersion)
        {
            Log.Information("Downloading metadata for Application: {0} Version {1}", applicationId, applicationVersion);

            var lastUpdated = DatabaseHelper.Instance.getLastUpdateDate(MetaDataTable.TABLE_METADATA, applicationId);

            var metaDataNodes = Operations.GetApplicationMetaData(applicationId, applicationVersion, lastUpdated).Result;

            // Ends up holding the parsed metaApp of the last node. int.TryParse writes 0 when a
            // value does not parse, so an unparsable last node gives 0.
            int appid = -1;

            foreach (var metaDataNode in metaDataNodes)
            {
                DatabaseHelper.Instance.saveMetaData(metaDataNode.metaApp, metaDataNode.metaAppName, metaDataNode.metaPage, metaDataNode.metaTag, metaDataNode.metaAction,
                    metaDataNode.metaDisplay, metaDataNode.metaData_data, metaDataNode.metaData_lastUpdate);
                int.TryParse(metaDataNode.metaApp, out appid);
            }
            // Rows this download did not touch are deleted only when something was downloaded, and
            // the app id comes from the nodes rather than from applicationId. Example: nodes with
            // metaApp "7" and "7" clear the non-updated rows of app 7, while an empty result keeps
            // all stored metadata.
            if (metaDataNodes.Count > 0)
            {
                DatabaseHelper.Instance.DeleteNonUpdatedRows(MetaDataTable.TABLE_METADATA,appid);
            }

            // Raised even when nothing changed.
            ContentDownloaded?.Invoke(applicationId, PageData.MeataData);           
        }

        static void SyncApplicationFormTemplates(string applicationId, string applicationVersion)
        {
            Log.Information("Downloading form templates for Application: {0} Version {1}", applicationId, applicationVersion);
            var lastUpdated = DatabaseHelper.Instance.getLastUpdateDate(FormTemplatesTable.TABLE_FORM_TEMPLATES, applicationId);

            var templateNodes = Operations.GetApplicationFormTemplates(applicationId, applicationVersion, lastUpdated).Result;

            // Templates are saved without the delete step that metadata uses, so rows missing from
            // the download stay in the table.
            foreach (var templateNode in templateNodes)
            {
                DatabaseHelper.Instance.SaveFormTemplates(templateNode);
            }
            ContentDownloaded?.Invoke(applicationId, PageData.Templates);
        }

        static void SyncApplicationFormTemplateMetaData(string applicationId, string applicationVersion)
        {
            Log.Information("Downloading form template metadata for Application: {0} Version {1}", applicationId, applicationVersion);
            var lastUpdated = DatabaseHelper.Instance.getLastUpdateDate(FormTemplatesMetadataTable.TABLE_FORM_TEMPLATES_META, applicationId);

            var templateMetaDataNodes = Operations.GetApplicationFormTemplateMetaData(applicationId, applicationVersion, lastUpdated).Result;

            // Follows the metadata pattern: the id comes from the last node's ftm_app, 0 if it
            // does not parse, and the delete runs only when nodes were returned.
            int ftmAppID = -1;

            foreach (var templateMetaDataNode in templateMetaDataNodes)
            {
                DatabaseHelper.Instance.saveFromTemplatesMetadata(templateMetaDataNode);
                int.TryParse(templateMetaDataNode.ftm_app, out ftmAppID);
            }

            if (templateMetaDataNodes.Count > 0)
            {
                DatabaseHelper.Instance.DeleteNonUpdatedRows(FormTemplatesMetadataTable.TABLE_FORM_TEMPLATES_META, ftmAppID);
            }

            ContentDownloaded?.Invoke(applicationId, PageData.TemplateMeta);
        }

        static void SyncApplicationImages(string applicationId, string applicationVersion)
        {
            Log.Information("Downloading images for Application: {0} Version {1}", applicationId, applicationVersion);
            // This lookup is outside the try below, so its failure goes to GetApplicationData's
            // catch and no Images event is raised.
            var lastUpdated = DatabaseHelper.Instance.getLastUpdateDate(ImagesTable.TABLE_IMAGES, applicationId);

            // Every path through this try and its catch raises the Images event, including a null
            // list and a failed list download.
            try
            {
                var images = Operations.GetApplicationImages(applicationId, applicationVersion, lastUpdated).Result;

                if (images != null)
                {
                    foreach (var imageNode in images)
                    {
                        try
                        {
                            // Flags the image's own application as updated, which can be a
                            // different one from applicationId.
                            GarnelorXamarinApplication.FlagUpdate(imageNode.appImage_appid, true);

                            // The version in the image URL is looked up for the image's appid, not
                            // for the application being synced.
                            string imageApplicationVersion = ClientDatabaseHelper.Instance.GetClientApplicationVersion(imageNode.appImage_appid, Settings.URLName);

                            // Example: an image a.png with appid 3 gives ImageUrl, then the
                            // version, then &appImage_imageName=a.png&appImage_appid=3 and the
                            // client id.
                            ProcessApplicationImage(
                                $"{ContentServerApiUrls.ImageUrl}&version={imageApplicationVersion}&appImage_imageName={imageNode.appImage_imageName}&appImage_appid={imageNode.appImage_appid}&appImage_clientId={imageNode.appImage_clientId}",
                                imageNode);
                        }
                        catch (Exception e)
                        {
                            // One bad image marks the round failed, but the loop goes on with the
                            // next image.
                            DatabaseHelper.SavedWithoutError = false;
                            Utilities.Log($@"Failed to process image from application {applicationId} {e}");
                        }
                    }

                    // Runs once after all images are handled, not once per image.
                    LayoutFactory.ImageCacheBuster();

                    ContentDownloaded?.Invoke(applicationId, PageData.Images);
                }
                else
                    ContentDownloaded?.Invoke(applicationId, PageData.Images);
            }
            catch (Exception e)
            {
                // A failure of the image list download is only logged and leaves SavedWithoutError
                // as it is.
                Utilities.Log($@"Failed to process images for application {applicationId} {e}");
                ContentDownloaded?.Invoke(applicationId, PageData.Images);
            }


        }

        static void ProcessApplicationImage(string url, ImageNode imageNode)
        {
            if (url != null)
            {
                // Blocks on the download. int.Parse throws FormatException for a non-numeric
                // appid, and the caller's per-image catch turns that into a failed round.
                var imageBytes = Operations.GetImage(url).Result;
                DatabaseHelper.Instance.saveimage(int.Parse(imageNode.appImage_appid), imageNode.appImage_imageName, imageBytes, imageNode.appImage_lastUpdate);
            }

        }
    }
}
