using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace LandeTec.Ui.Pages
{
    /// <summary>
    /// Busy popup shown while a long-loading action runs.
    /// </summary>
    public class LoadingDataDialog : PopupPage
    {
        public LoadingDataDialog()
        {
            CloseWhenBackgroundIsClicked = false;
            Content = new ActivityIndicator { IsRunning = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
        }
    }
}
