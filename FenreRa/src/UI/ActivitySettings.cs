/*
 * Shows a settings screen whose title and two button labels come from SettingsViewModel. Clicks on
 * the clear and language buttons go to the view model. Click handlers are attached in OnCreate and
 * detached in OnDestroy.
 */
namespace FenreRa.UI
{
    using System;
    using Android.App;
    using Android.Content.PM;
    using Android.OS;
    using Android.Widget;
    using jalriRel.Controller.view;
    using jalriRel.Dataproxy;
    using jalriRel.Viewmodel;

    [Activity(Label = "ActivitySettings", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivitySettings : BaseActivity
    {
        private SettingsViewModel _viewModel;

        /// <summary>
        /// Looked up through FindViewById on every access rather than cached.
        /// </summary>
        private Button ClearButton => FindViewById<Button>(Resource.Id.settings_clear_button);

        private Button LanguageButton => FindViewById<Button>(Resource.Id.settings_language_button);

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            this.SetContentView(Resource.Layout.Settings);

            // The day/night theme applies only on API levels above Jelly Bean; older devices keep
            // their current theme.
            if (Build.VERSION.SdkInt > BuildVersionCodes.JellyBean)
            {
                this.SetTheme(Resource.Style.Theme_AppCompat_DayNight_DarkActionBar);
            }

            this._viewModel =
                new SettingsViewModel(
                    new FenreRa.UI.Components.DialogCreator(this),
                    new FenreRa.dataproxy.CredentialsHandlerAndroid(this));
            this.Title = this._viewModel.TitleString;
            this.ClearButton.Text = this._viewModel.ClearButtonString;
            this.LanguageButton.Text = this._viewModel.SelectLanguageButtonString;

            this.LanguageButton.Click += this.LanguageButtonClick;
            // Each handler only forwards to the view model, which owns the actual clear and
            // language logic.
            this.ClearButton.Click += this.ClearButtonClick;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.LanguageButton.Click -= this.LanguageButtonClick;
            this.ClearButton.Click -= this.ClearButtonClick;
        }

        private void ClearButtonClick(object sender, EventArgs args)
        {
            this._viewModel.ClearButtonClick();
        }

        private void LanguageButtonClick(object sender, EventArgs args)
        {
            // Starts the view model's asynchronous language selection without awaiting it, so the
            // click handler returns at once.
            this._viewModel.SelectLanguageButtonClickAsync();
        }
    }
}
