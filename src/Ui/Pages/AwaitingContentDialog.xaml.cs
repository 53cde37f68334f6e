/*
 * Shows a spinner while waiting for the content server. When Handle_OnFinish runs, it asks
 * Network.Operations for availability through a TaskCompletionSource: if unavailable it replays
 * the spinner, otherwise it hides the dialog, detaches from the resume event and invokes the
 * callback.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeTec.Ui.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AwaitingContentDialog
    {
	    private readonly Action _callback;

        public AwaitingContentDialog()
        {
            InitializeComponent();
        }

        public AwaitingContentDialog(Action callback, bool cancellable = false)
        {
            InitializeComponent();
            _callback = callback;
            // This static subscription is removed only on success, so the dialog keeps reacting to
            // resumes until then.
            GarnelorXamarinApplication.ApplicationOnResume += ApplicationResumed;
        }

        private async void Handle_OnFinish(object sender, EventArgs e)
        {
            var task = new TaskCompletionSource<bool>();

            Network.Operations.ContentServerAvailable(task);

            // Completes only once ContentServerAvailable sets a result on the task source.
            var response = await task.Task;
            
            if (!response)
            {
                Spinner.Play();
            }
            else
            {
                IsVisible = false;
                // Detaching here stops the static event from holding this dialog.
                GarnelorXamarinApplication.ApplicationOnResume -= ApplicationResumed;
                _callback?.Invoke();
            }
        }

        private void ApplicationResumed(object sender, EventArgs e)
        {
            Spinner.Focus();
            Spinner.Play();
        }
    }
}
