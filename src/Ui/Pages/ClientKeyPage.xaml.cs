/*
 * Collects a client key and hands it to Initialisation.StartInstallation. The constructor
 * pre-fills the entry from Settings.APP_CODE and, unless isReturning is true, starts at once with
 * a non-empty managed "activation_code". Completing the entry and tapping the load button both
 * trim the text and follow that same installation path. An offline content server opens a popup
 * that retries with the same key, and any other failure shows an alert and re-enables the button.
 */
using System;
using Rg.Plugins.Popup.Services;
using LandeTec.Exceptions;
using LandeTec.Ui.Dynamic;
using LandeTec.GarneLorMods;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeTec.Ui.Pages
{
    using Utilities = LandeTec.GarneLorMods.Utilities;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientKeyPage : ContentPage
    {
        /// <summary>
        /// Replaced on each offline failure, so it holds only the latest retry popup.
        /// </summary>
        AwaitingContentDialog offlineDialog;
        Entry keyText;
        public ClientKeyPage(bool isReturning=false)
        {
            InitializeComponent();
            try
            {
                // A failed lookup or cast is logged rather than aborting construction, which
                // leaves keyText null.
                keyText = (Entry)FindByName("keyEntry");
                if (!string.IsNullOrEmpty(Settings.APP_CODE))
                {
                    keyText.Text = Settings.APP_CODE;
                }
            }
            catch (Exception e)
            {
                Utilities.Log(e.Message);
            }

            // When isReturning is true, the managed code is skipped and only manual entry starts
            // installation.
            if (!isReturning)
            {
                //If Airwatch settings are supplied we can initialise
                try
                {
                    if (GarnelorXamarinApplication.Instance.ManagedSettings.ContainsKey("activation_code") && !string.IsNullOrEmpty(GarnelorXamarinApplication.Instance.ManagedSettings["activation_code"]))
                    { 
                        StartInstallation(GarnelorXamarinApplication.Instance.ManagedSettings["activation_code"]);
                    }
                }
                catch (Exception e)
                {
                    Utilities.Log("airwatchException:" + e.Message+", Stack:"+e.StackTrace);
                } 
            }
        }

        void StartInstallation(string clientKey)
        {
            try
            {
                Initialisation.StartInstallation(clientKey);
            }
            catch(ContentServerOfflineException c)
            {
                Utilities.Log("Content Server Unavailable: " + c.ToString());
                // The retry lambda captures the same key and re-enters this method, so another
                // offline failure pushes a fresh dialog.
                offlineDialog = new AwaitingContentDialog(() => StartInstallation(clientKey));
                // PushAsync is not awaited, so this method returns before the popup appears.
                PopupNavigation.Instance.PushAsync(offlineDialog);
            }
            catch (Exception e)
            {
                Utilities.Log($"Exception configuring installation with client key: {e}");
                DisplayAlert("Activation Error", "Error registering with provided Client Key please re enter and try again", "OK");
                // The offline path does not touch the button, so after a non-empty key it stays
                // disabled.
                loadButton.IsEnabled = true;
            }
        }

        private void Entry_Completed(object sender, EventArgs e)
        {
            Entry clientKeyEntry = (Entry)sender;
            // A null Text is treated as empty, so "  ab12 " becomes "ab12". This path leaves
            // loadButton unchanged.
            string clientKey = (clientKeyEntry.Text ?? string.Empty).Trim();
            StartInstallation(clientKey);
        }

        void OnLoadClicked(object sender, EventArgs args)
        {
            string clientKey = (keyEntry.Text ?? string.Empty).Trim();
            // An empty key only raises the alert, so the button stays usable.
            loadButton.IsEnabled = clientKey.Length == 0;
            StartInstallation(clientKey);
        }

        void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Equal width and height count as portrait. Each branch sets a different alignment, so
            // the one set before rotation stays in place.
            if (width > height)
            {
                entryLayout.Orientation = StackOrientation.Horizontal;
                entryFlexLayout.HorizontalOptions = LayoutOptions.Center;
            }
            else
            {
                entryLayout.Orientation = StackOrientation.Vertical;
                loadButton.HorizontalOptions = LayoutOptions.Center;
            }
        }
    }
}
