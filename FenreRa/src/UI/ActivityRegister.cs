/*
 * Builds the registration screen. OnCreate sets the layout, creates a RegisterViewModel bound to
 * this activity's navigator, dialog creator and credentials handler, takes every label, hint and
 * button text from that view model, and then attaches the change and click handlers. The register
 * button runs the view model's RegisterAsync between showing and hiding the progress bar. The info
 * icon opens a popup anchored to itself.
 */
using jalriRel.Dataproxy;

namespace FenreRa.UI
{
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Text;
    using Android.Views;
    using Android.Webkit;
    using Android.Widget;
    using System;
    using Components;
    using dataproxy;
    using jalriRel.controller;
    using jalriRel.Controller.view;
    using jalriRel.navigation;
    using jalriRel.Viewmodel;
    using controller.view;

    /// <summary>
    /// Account registration form; each field change is copied straight into the view model, which
    /// performs the registration.
    /// </summary>
    [Activity(
        Label = "ActivityRegister",
        Theme = "@style/Theme.AppCompat.Light.DarkActionBar",
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivityRegister : BaseActivity
    {
        /// <summary>
        /// Each of these properties calls FindViewById on every access, so they can only be used
        /// after SetContentView has run in OnCreate.
        /// </summary>
        EditText EmailEditText => FindViewById<EditText>(Resource.Id.EmailEditText);
        TextView AgreementTextView => FindViewById<TextView>(Resource.Id.AgreementTextView);
        EditText AccountNameEditText => FindViewById<EditText>(Resource.Id.AccountNameEditText);
        ImageView InfoImageView => FindViewById<ImageView>(Resource.Id.InfoImageView);
        CheckBox AgreementCheckBox => FindViewById<CheckBox>(Resource.Id.AgreementCheckbox);
        Button RegisterButton => FindViewById<Button>(Resource.Id.registerButton);
        private RegisterViewModel _viewModel;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.RegisterLayout);
            // Hides the home button so the user cannot leave this screen through the action bar.
            SetHomeButtonVisibility(false);
            // Each helper is built from this activity, so the view model's navigation, dialogs and
            // stored credentials all run against this screen.
            _viewModel = new RegisterViewModel(
                new MaintNavigatorAndroid(this), 
                new DialogCreator(this),
                new CredentialsHandlerAndroid(this));

            Title = _viewModel.TitleString;

            FindViewById<Android.Support.Design.Widget.TextInputLayout>
                (Resource.Id.AccountNameInputLayout).Hint = _viewModel.AccountNameText;

            FindViewById<Android.Support.Design.Widget.TextInputLayout>
                (Resource.Id.EmailInputLayout).Hint = _viewModel.EmailText;
            AgreementTextView.Text = _viewModel.AgreementText;
            // Values are copied only when they change, so a field the user never edits leaves its
            // view model property unset by this screen.
            EmailEditText.TextChanged += EmailTextChanged;
            AccountNameEditText.TextChanged += AccountNameTextChanged;
            AgreementCheckBox.CheckedChange += AgreementCheckBoxStateChanged;
            AgreementTextView.Click += AgreementTextViewClicked;
            InfoImageView.Click += DisplayInfo;
            RegisterButton.Click += RegisterButtonClick;
            RegisterButton.Text = _viewModel.RegisterButtonText;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // These handlers are removed only after base.OnDestroy; the checkbox and agreement
            // text handlers stay attached.
            RegisterButton.Click -= RegisterButtonClick;
            EmailEditText.TextChanged -= EmailTextChanged;
            AccountNameEditText.TextChanged -= AccountNameTextChanged;
            InfoImageView.Click -= DisplayInfo;
        }

        private async void RegisterButtonClick(object sender, EventArgs args)
        {
            SetProgressBarVisibility(true);
            // RegisterAsync takes no arguments; it works only from the values the change handlers
            // have already copied into the view model.
            await _viewModel.RegisterAsync();
            SetProgressBarVisibility(false);
        }
        
        private void EmailTextChanged(object sender, EventArgs args)
        {
            // Text holds the field's whole current content, so each keystroke replaces the stored
            // email rather than appending to it.
            _viewModel.Email = EmailEditText.Text;
        }
        
        private void AccountNameTextChanged(object sender, EventArgs args)
        {
            _viewModel.AccountName = AccountNameEditText.Text;
        }
        
        private void AgreementCheckBoxStateChanged(object sender, EventArgs args)
        {
            // Reads the box after the change, so the view model gets the new state whether the box
            // was tapped directly or toggled through the agreement text.
            _viewModel.AcceptedAgreement = AgreementCheckBox.Checked;
        }

        /// <summary>
        /// Lets a tap on the agreement text toggle the box; the CheckedChange handler then updates
        /// the view model.
        /// </summary>
        private void AgreementTextViewClicked(object sender, EventArgs args)
        {
            AgreementCheckBox.Checked = !AgreementCheckBox.Checked;
        }

        private void DisplayInfo(object sender, EventArgs args)
        {
            // A new popup and content view are built on every tap, so the info text always comes
            // from the view model's current InfoText.
            PopupWindow info = new PopupWindow(this);
            View contentView = LayoutInflater.Inflate(Resource.Layout.InfoText, null);
            contentView.FindViewById<TextView>(Resource.Id.InfoText).Text = _viewModel.InfoText;
            info.ContentView = contentView;
            info.Height = WindowManagerLayoutParams.WrapContent;
            info.Width = WindowManagerLayoutParams.WrapContent;
            // Outside touch and focus let a tap outside the popup close it.
            info.OutsideTouchable = true;
            info.Focusable = true;
            // Anchored to the info icon, the popup opens just below it and sizes itself to its
            // text.
            info.ShowAsDropDown(InfoImageView);
        }
    }
}
