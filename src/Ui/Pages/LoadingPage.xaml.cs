/*
 * Shows a loading screen while application content downloads on a background thread, tracks each
 * application's progress, and hands off to application setup once every application reports
 * complete. OnAppearing starts the download only once. InitializeDownload subscribes to the
 * content-server-offline event and launches the thread, which subscribes UpdateLoading to download
 * notifications. Each notification marks one kind of data done for one application and recomputes
 * the overall progress. If the server goes offline, state is cleared, both handlers are removed
 * and a dialog is shown whose callback prepares installation again and restarts the download.
 */
using Rg.Plugins.Popup.Services;
using Serilog;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using LandeTec.Events;
using LandeTec.Service;
using LandeTec.Ui.Dynamic;
using LandeTec.Ui.Models;
using LandeTec.GarneLorMods;
using Xamarin.CustomControls;
using Xamarin.Forms;

namespace LandeTec.Ui.Pages
{
    using Utilities = LandeTec.GarneLorMods.Utilities;
    public partial class LoadingPage : ContentPage
    {
        /// <summary>
        /// Keyed by application id. TryAdd keeps a single entry when the same id is returned twice,
        /// and the offline handler empties the dictionary.
        /// </summary>
        private readonly ConcurrentDictionary<string, LoadingState> _loadingStateList = new ConcurrentDictionary<string, LoadingState>();

        private readonly ProgressBarView _progressBar;
        private readonly Label _progressLabel;

        /// <summary>
        /// Stops a second offline dialog from appearing while one is already showing, if the event
        /// fires again.
        /// </summary>
        private bool _offlineDialogVisible;

        private Thread _downloadThread;

        public LoadingPage()
        {
            InitializeComponent();
            _progressBar = progress;
            _progressBar.Progress = 0;

            _progressLabel = progress_label;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A non-null thread means a download has already started, so returning to this page
            // does not start another.
            if (_downloadThread != null)
            {
                return;
            }
            InitializeDownload();
        }

        protected void InitializeDownload()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                PopupNavigation.Instance.PopAllAsync();
            }

            _offlineDialogVisible = false;
            // Subscribed again on every call, including retries, so each exit path unsubscribes
            // before InitializeDownload can run again.
            Events.Events.ContentServerOfflineEvent += ContentServerOffline;
            StartDownload();
        }

        private void ContentServerOffline(object sender, System.EventArgs e)
        {
            Utilities.Log("Content Server Offline.");
            if (!_offlineDialogVisible)
            {
                _offlineDialogVisible = true;
                // Resetting the thread lets a later OnAppearing start a fresh download.
                _downloadThread = null;
                _loadingStateList.Clear();

                Initialisation.ClearApplicationState();


                Device.BeginInvokeOnMainThread(() =>
                {
                    var awaitingDialog = new AwaitingContentDialog(() =>
                    {
                        _offlineDialogVisible = false;
                        // Attempt reinitialisation - see Dynamic.Intialisation
                        Initialisation.PrepareInstallation(Settings.APP_CODE);
                        InitializeDownload();

                    }, false);

                    // Both handlers are removed before the dialog opens, so the retry callback's
                    // new subscriptions are the only live ones.
                    LandeTec.Service.Update.ContentDownloaded -= UpdateLoading;
                    LandeTec.Events.Events.ContentServerOfflineEvent -= ContentServerOffline;

                    PopupNavigation.Instance.PushAsync(awaitingDialog);
                });
            }
        }

        private void StartDownload()
        {
            _downloadThread = new Thread(() =>
            {
                LoadApplicationData(Settings.APP_CODE);
            });
            _downloadThread.Start();
        }

        void LoadApplicationData(string code)
        {
            SetLabelTo("Downloading Application Content.");

            // Subscribing before the download is requested means early notifications are not
            // missed.
            LandeTec.Service.Update.ContentDownloaded += UpdateLoading;

            List<string> clientApplicationIds = VcareCore.GetApplicationIdsForClient(code.Trim());
            clientApplicationIds.ForEach(appId =>
            {
                _loadingStateList.TryAdd(appId, new LoadingState());
            });

            LandeTec.Service.Update.DownloadApplicationData(clientApplicationIds);
        }

        void UpdateLoading(string applicationId, PageData completed)
        {

            Log.Debug("UpdateLoading called Application: {0}, PageData: {1}", applicationId, completed);

            // A notification for an unknown id changes no state, but progress is still
            // recalculated.
            if (_loadingStateList.ContainsKey(applicationId))
            {
                LoadingState state = _loadingStateList[applicationId];

                switch (completed)
                {
                    case PageData.Images:
                        state.HasImage = true;
                        break;
                    case PageData.MeataData:
                        state.HasMetadata = true;
                        break;
                    case PageData.Pages:
                        state.HasPages = true;
                        break;
                    case PageData.TemplateMeta:
                        state.HasFormsMeta = true;
                        break;
                    case PageData.Templates:
                        state.HasForms = true;
                        break;
                }
            }

            var currentProgress = 0.0f;
            // With no applications the result stays false, so setup never runs for an empty list.
            var allCompleted = _loadingStateList.Count > 0;
            foreach (var app in _loadingStateList.Keys)
            {
                // A value of 100 or more counts as done for that application.
                var completion = (float)_loadingStateList[app].Completed;
                if (completion < 100)
                {
                    allCompleted = false;
                }
                // Each application contributes an equal share. For example, with two applications
                // at 100 and 50, the total is 50 + 25 = 75.
                currentProgress += completion / _loadingStateList.Count;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // UpdateLoading runs off the UI thread, so the bar is animated through the main
                // thread.
                _progressBar.ProgressTo(currentProgress, 20, Easing.SinInOut);
            });

            if (allCompleted)
            {
                // Clean up event handlers
                Events.Events.ContentServerOfflineEvent -= ContentServerOffline;
                LandeTec.Service.Update.ContentDownloaded -= UpdateLoading;
                VcareCore.UpdateFrameworkVersion();
                GarnelorXamarinApplication.Instance.SetupApplications();
            }
        }

        void SetLabelTo(string text)
        {
            // Called from the download thread, so the label is updated on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                _progressLabel.Text = text;
            });
        }
    }
}
