/*
 * Launcher screen that tries to log in with saved credentials while a full-screen splash layout is
 * shown. OnCreate builds the login view model from CredentialsHandlerAndroid and DialogCreator,
 * applies the locale, registers the Android navigator and notes whether the launch intent asks for
 * a redirect. OnResume locks the back button through the shared DataStorage flag and awaits
 * TryLogin. On success it registers push notifications and either opens the respond screen or
 * finishes; on failure it passes the intent extras to the login screen. Finally it releases the
 * lock.
 */
namespace FenreRa.UI
{
    using System;
    using System.Threading.Tasks;
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Util;
    using Android.Views;
    using jalriRel.Dataproxy;
    using jalriRel.viewmodel;

    [Activity(Label = "FLiQ", MainLauncher = true, Icon = "@drawable/launcher", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/SplashTheme")]
    public class ActivitySplash : Activity
    {
        private bool _redirect;
        private LoginViewModel _viewModel;
        private dataproxy.CredentialsHandlerAndroid _credentialsHandler;
        private UI.Components.DialogCreator _dialogCreator;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            this.ApplicationInfo.LoadLabel(this.PackageManager);

            // Disable notification bar and title bar
            this.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            // Window features must be requested before content is set, so this runs before
            // SetContentView.
            this.Window.RequestFeature(WindowFeatures.NoTitle);

            this.SetContentView(Resource.Layout.Splash);

            this._credentialsHandler = new dataproxy.CredentialsHandlerAndroid(this);
            this._dialogCreator = new UI.Components.DialogCreator(this);
            this._viewModel =
                new LoginViewModel(this._credentialsHandler, this._dialogCreator);

            this._viewModel.SetLocale();

            // BaseActivity casts this navigator back to MaintNavigatorAndroid, so it has to be
            // registered here before other screens start.
            jalriRel.navigation.MaintNavigator.SetNavigator(new FenreRa.controller.view.MaintNavigatorAndroid(this));

            // Only the exact string "true" counts; a missing extra leaves _redirect false.
            if (this.Intent?.Extras != null && this.Intent.Extras.GetString("redirect") == "true")
            {
                this._redirect = true;
            }

        }

        // Tries to log in with saved credentials behind the splash screen
        protected override async void OnResume()
        {
            base.OnResume();
            jalriRel.dataproxy.DataStorage.Storage.IsBackButtonDisabled = true;

            var result = await this.TryLogin();
            Log.Debug(string.Empty, "Login from splash");
            // TryLogin returns "1" on success. It returns "0" when a saved credential is missing
            // and an empty string when the login call throws; both lead to the login page.
            if (result == "1")
            {
                Log.Debug(string.Empty, "REGISTERING PUSH NOTIFICATION");
                MaintPushNotification.Register(this);
                // A notification with no call id has nothing to respond to.
                if (this._redirect && this.Intent.Extras.GetString("andon_call_id") != null)
                {
                    // Continues to screen based on Push Notification
                    var activity = new Intent(this, typeof(ActivityRespond));

                    // When _redirect is set, Extras came from the launch intent and is not null.
                    // Every extra, the call id included, is copied to the respond screen.
                    activity.PutExtras(this.Intent.Extras);

                    this.StartActivity(activity);
                    this.Finish();
                }
                else
                {
                    // Login has already started the main menu
                    this.Finish();
                }
            }
            else
            {
                Log.Debug(string.Empty, "No saved credentials, Moving to Login Page");
                // Keeps the splash visible for two seconds before moving on; the calling thread is
                // blocked meanwhile.
                System.Threading.Thread.Sleep(2000);

                var activity = new Intent(this, typeof(ActivityLogin));

                if (this.Intent.Extras != null)
                {
                    activity.PutExtras(this.Intent.Extras);
                }

                this.StartActivity(activity);
                this.Finish();
            }

            // Runs after either branch has started the next screen, so back presses work again.
            jalriRel.dataproxy.DataStorage.Storage.IsBackButtonDisabled = false;
        }

        private async Task<string> TryLogin()
        {
            var username = this._credentialsHandler.GetUsername();
            var password = this._credentialsHandler.GetPassword();
            var url = this._credentialsHandler.GetUrl();

            this._credentialsHandler.SaveCredentials(username, password);
            Log.Debug(string.Empty, @"Splash login: " + username + url);
            // Example: a saved username and password with no URL return "0" without calling the
            // view model.
            if (username == null || password == null || url == null)
            {
                return "0";
            }

            Log.Debug(string.Empty, "Logging in with existing credentials");
            var login = "";
            try
            {
                // Any exception is logged and leaves login empty, which OnResume treats as a
                // failed login.
                login = await this._viewModel.Login(true, true, false);
            }
            catch (Exception e)
            {
                Log.Debug(string.Empty, e.Message);
            }

            return login;
        }

        public override void OnBackPressed()
        {
            if (!jalriRel.dataproxy.DataStorage.Storage.IsBackButtonDisabled)
            {
                base.OnBackPressed();
            }
        }
    }
}
