/*
 * Android entry activity that boots the Xamarin.Forms application and passes platform events into
 * it. OnCreate initialises fonts, popups, dialogs, Forms and custom renderers, then makes startup
 * wait on storage permission. FinaliseApplicationStartup runs either directly or from the
 * permission callback; it loads managed configuration and then the application. Documents open in
 * external apps with request code 100, and OnActivityResult and OnBackPressed then navigate among
 * the application's pages instead of using default activity behaviour.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Rg.Plugins.Popup;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Plugin.CurrentActivity;
using Serilog;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Support.Design.Widget;
using Android.Net;
using Calligraphy;
using EstimoteSdk.Common.Requirements;
using Lottie.Forms.Droid;
using ImageCircle.Forms.Plugin.Droid;

using LandeTec.Application;
using Serilog.Sinks.Xamarin.Droid;

namespace LandeTec.Droid
{
	/// <summary>
	/// SingleInstance keeps one activity instance. The listed configuration changes are handled
	/// without recreating the activity, so rotation does not restart the application.
	/// </summary>
	[Activity(Theme = "@style/GarneLorTheme"
		, MainLauncher = true
		, LaunchMode = LaunchMode.SingleInstance
		, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.Navigation | ConfigChanges.Touchscreen)]
	
	public class MainActivity : FormsApplicationActivity, ActivityCompat.IOnRequestPermissionsResultCallback
	{
		/// <summary>
		/// Request code sent with the storage request and matched in OnRequestPermissionsResult.
		/// </summary>
		private const int RequestStorage = 0;
		private const int RequestLocation = 1;

		protected override void AttachBaseContext(Context context)
		{
			// Wrapping the base context lets Calligraphy apply its configured fonts as views are
			// inflated.
			base.AttachBaseContext(CalligraphyContextWrapper.Wrap(context));
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			


			// Window features must be requested before content is set, hence before base.OnCreate.
			RequestWindowFeature(WindowFeatures.NoTitle);
			Window.SetBackgroundDrawableResource(Android.Resource.Color.White);
			base.OnCreate(savedInstanceState);

			
			// Phones are locked to portrait; tablets keep free rotation.
			if (!IsPad(this))
			{
				RequestedOrientation = ScreenOrientation.Portrait;
			}

			
			CrossCurrentActivity.Current.Init(this, savedInstanceState);
			// Fullscreen, like the Estimote requirements check below, applies only on a first
			// launch, not when the activity is recreated from saved state.
			if (savedInstanceState == null)
			{
				Window.AddFlags(WindowManagerFlags.Fullscreen);
			}

			Popup.Init(this, savedInstanceState);
			UserDialogs.Init(this);
			// Popup, dialog and Forms setup must finish before renderers initialise and before any
			// application is loaded.
			Forms.Init(this, savedInstanceState);

			#region Custom Rendrers init.

				ImageCircleRenderer.Init();
				AnimationViewRenderer.Init();

			#endregion

			if (savedInstanceState == null)
			{
				SystemRequirementsChecker.CheckWithDefaultDialogs(this);
			}

			try
			{ 
				// On API levels above 21 storage permission is checked first. When it is missing,
				// startup waits for OnRequestPermissionsResult; otherwise it runs now.
				if ((int)Build.VERSION.SdkInt > 21)
				{
					Log.Information("Running on Android release Marshmallow or above. Checking permission.");
					if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != (int)Android.Content.PM.Permission.Granted)
					{
						
						RequestStoragePermission();
					}
					else
					{
						Log.Information("Storage permission has already been granted. Launching Xamarin Application.");
						FinaliseApplicationStartup();
					}
				}
				else
				{
					FinaliseApplicationStartup();
				}
			}
			catch (Exception ex)
			{
				// A startup failure is only logged, which leaves the activity with no application
				// loaded.
				GarneLorMods.Utilities.Log("MainActivity - OnCreate Exception:" + ex.ToString());
			}
		}

		public static bool IsPad(Context context)
		{
			// The size bits of ScreenLayout are 3 for large and 4 for extra-large screens, so both
			// count as a pad.
			return (int)(context.Resources.Configuration.ScreenLayout & Android.Content.Res.ScreenLayout.SizeMask) >= 3;
		}

		public override void OnSaveInstanceState(Bundle outState, PersistableBundle outPersistentState)
		{
			base.OnSaveInstanceState(outState, outPersistentState);
			// Blocks until the application's properties are persisted before returning to Android.
			GarnelorXamarinApplication.Instance.SavePropertiesAsync().Wait();
		}

		/// <summary>
		/// Runs once storage access is settled. It creates the application, fills ManagedSettings,
		/// registers this activity and loads the application into Forms, and only then initialises
		/// it.
		/// </summary>
		void FinaliseApplicationStartup()
		{

			// Load up the application.
			var ap = new GarnelorXamarinApplication();
			if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
			{
				try
				{
					// Managed restrictions come from device policy. Each key and value is trimmed
					// and copied as text, and any failure is logged without stopping startup.
					var restrictionsManager = this.GetSystemService(RestrictionsService) as Android.Content.RestrictionsManager;
					var appRestrictions = restrictionsManager?.ApplicationRestrictions;

					if (appRestrictions != null && appRestrictions.KeySet() != null)
					{
						foreach (var key in appRestrictions.KeySet())
						{
							ap.ManagedSettings.Add(key.Trim(), appRestrictions.Get(key).ToString().Trim());
						}
					}

				}
				catch (Exception e)
				{
					GarneLorMods.Utilities.Log("Failed to load managed configuration: " + e.ToString());
				}
			}

			CrossCurrentActivity.Current.Activity = this;
			Forms9Patch.Droid.Settings.Initialize(this);
			LoadApplication(ap);

			ap.InitialiseXamarinApplication();
		}

		

		public void OpenPDF()
		{
			// Opens the fixed correspondence.pdf from the application's file folder in an external
			// viewer, using the same steps as OpenDocument.
			string path = Actions.GetFileFolderPath("correspondence.pdf");

			Intent intent = new Intent(Intent.ActionView);
			intent.SetFlags(ActivityFlags.ClearWhenTaskReset | ActivityFlags.NewTask);
			intent.SetFlags(ActivityFlags.ClearTop);
			intent.AddFlags(ActivityFlags.GrantReadUriPermission);

			if ((int)(Build.VERSION.SdkInt) >= 24)
			{
				Java.IO.File file = new Java.IO.File(path);
				file.SetReadable(true);
				Android.Net.Uri photoURI = FileProvider.GetUriForFile(this,
												"com.vcaresoftware.provider",
												file);
				intent.SetDataAndType(photoURI, "application/pdf");
			}
			else
			{
				Android.Net.Uri uri = Android.Net.Uri.Parse("file://" + path);
				intent.SetDataAndType(uri, "application/pdf");
			}
			 // Request code 100 makes OnActivityResult navigate back once the viewer closes.
			 this.StartActivityForResult (intent,100);
		}

		public void OpenDocument(string fileName, string docType)
		{
			string path = Actions.GetFileFolderPath(fileName);

			Intent intent = new Intent(Intent.ActionView);
			intent.SetFlags(ActivityFlags.ClearWhenTaskReset | ActivityFlags.NewTask);
			intent.SetFlags(ActivityFlags.ClearTop);
			intent.AddFlags(ActivityFlags.GrantReadUriPermission);

			if ((int)(Build.VERSION.SdkInt) >= 24)
			{
				Java.IO.File file = new Java.IO.File(path);
				file.SetReadable(true);
				Android.Net.Uri photoURI = FileProvider.GetUriForFile(this,
												"com.vcaresoftware.provider",
												file);
				// docType becomes the MIME subtype, e.g. "msword" gives "application/msword".
				intent.SetDataAndType(photoURI, $"application/{docType}");

			}
			else
			{
				Android.Net.Uri uri = Android.Net.Uri.Parse("file://" + path);
				intent.SetDataAndType(uri, $"application/{docType}");
			}

			StartActivityForResult(intent, 100);
		}

		/// <summary>
		/// When Android reports an earlier refusal, a snackbar explains the need and the request
		/// goes out only after Ok; otherwise the request is made at once. Either way the answer
		/// arrives in OnRequestPermissionsResult.
		/// </summary>
		private void RequestStoragePermission()
		{
			Log.Information("STORAGE permission has NOT been granted. Requesting permission.");
			//Storage permission has not been granted yet. Request it directly.

			if (ActivityCompat.ShouldShowRequestPermissionRationale(
				this,
				Android.Manifest.Permission.WriteExternalStorage))
			{
				//Provide an additional rationale to the user if the permission was not granted
				//and the user would benefit from additional context for the use of the permission.
				Log.Information("Displaying storage permission rationale.");

				Snackbar
					.Make(Window.DecorView.FindViewById(Android.Resource.Id.Content), "LandeTec needs to store files on your device in order to function.  It will create a folder on your device called LandeTecStorage. No identifiable information will be stored outside of this folder. ", Snackbar.LengthIndefinite)
					.SetAction("Ok", obj => ActivityCompat.RequestPermissions(this, new[] { Android.Manifest.Permission.WriteExternalStorage }, RequestStorage))
					.Show();
			}
			else
			{
				//Directly request for required permissions, without explanation 
				ActivityCompat.RequestPermissions(this, new[] { Android.Manifest.Permission.WriteExternalStorage }, RequestStorage);
			}
		}

        public override void OnRestoreInstanceState(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            base.OnRestoreInstanceState(savedInstanceState, persistentState);
            Log.Information("Restore instance state called.");
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
			// Forwarded first so requests made through Plugin.Permissions also complete.
			global::Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			// Startup continues only for exactly one granted storage result. A denial leaves the
			// application unloaded and shows a toast asking for a restart.
			if (requestCode == RequestStorage)
            {
                Log.Information("Received response for storage permission request.");

                // Check if the only required is in the granted result
                if (grantResults.Length == 1 && grantResults[0] == Permission.Granted)
                {
                    Log.Information("Storage permission has now been granted");
                    FinaliseApplicationStartup();
                }
                else
                {
                    Log.Information("Storage permission was NOT granted.");
                    Toast.MakeText(this, "GarneLor Anyware can not run without storage access, please restart application and accept storage permission request.", ToastLength.Long).Show();
                }
            }
            else
            {
                Log.Warning("Unknown permission requested.");
            }
        }

		public override bool OnPrepareOptionsMenu(IMenu menu)
		{
			return true;
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			if (requestCode == 100)
			{
				// The current page name is kept so that, if moving to lastPage leaves it
				// unchanged, lastPage is requested a second time before refreshing.
				string p = GarnelorXamarinApplication.Instance.getCurrentPage().Name;
				GarnelorXamarinApplication.SetPage("lastPage");
				if (string.Compare(GarnelorXamarinApplication.Instance.getCurrentPage().Name, p) == 0)
				{
					GarnelorXamarinApplication.SetPage("lastPage");
				}
				GarnelorXamarinApplication.Instance.RefreshPage(true);
			}
			base.OnActivityResult(requestCode, resultCode, data);
		}
		public override void OnLowMemory()
		{
			base.OnLowMemory();

			Log.Warning("Low on memory!");
		}

		public override void OnBackPressed()
		{
			// Base back handling is never called, so back never closes the activity. When the
			// application is registered, back navigates inside it instead.
			if( (GarnelorXamarinApplication.GarnelorApplications != null)
				&& GarnelorXamarinApplication.GarnelorApplications.Count>0 

				&& (GarnelorXamarinApplication.GarnelorApplications.ContainsKey(Settings.APP_NAME)))
            {
				var p = GarnelorXamarinApplication.GarnelorApplications[Settings.APP_NAME].getPage();
				string toPage = "lastPage";
				try
				{
					// The target is the setPage value of btn_back's onClick action, e.g.
					// "setPage:Home" gives Home. It falls back to lastPage when that value is
					// absent or empty, or when parsing throws.
					if ((p != null) && (p.PageLogic.ContainsKey("btn_back") && (p.PageLogic["btn_back"].getActionList().ContainsKey("onClick"))))
					{
						var l = LandeTec.Application.ActionLogic.ActionRoute.GetSubActions(p.PageLogic["btn_back"].getActionList()["onClick"]);
						toPage = l.ContainsKey("setPage") ? l["setPage"] : toPage;
						if (string.IsNullOrEmpty(toPage))
                        {
							toPage = "lastPage";
                        }
					}
				}
				catch
                {
					toPage = "lastPage";
				}
				GarnelorXamarinApplication.GarnelorApplications[Settings.APP_NAME].setPage(toPage);
				GarnelorXamarinApplication.GarnelorApplications[Settings.APP_NAME].RefreshPage(true);
			}

		}

	}
}
