/*
 * Runs the login screen: it fills labels and hints from a LoginViewModel, shows either the stored
 * server address or an editable address field, and hands the typed credentials to the view model's
 * Login call. OnCreate builds the view model and wires the address reset button and touch
 * listeners. OnResume and OnPause add and remove the login and register click handlers as a pair.
 * When the activity is started with a "redirect" extra, an andon call id and message are kept on
 * the view model, and the redirect flag is passed to Login so it can act on them afterwards.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.OS;
using FenreRa.controller.view;
using jalriRel.viewmodel;
using FenreRa.dataproxy;
using jalriRel.dataproxy;
using jalriRel.navigation;
using FenreRa.UI.Components;
using Android.Support.Design.Widget;
using System.Collections.Generic;

namespace FenreRa.UI
{
    [Activity(Label = "Login", Icon = "@drawable/icon", Theme = "@style/Theme.AppCompat.Light.DarkActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ActivityLogin : BaseActivity, View.IOnTouchListener
    {
        /// <summary>
        /// Default server address; written into the address field when none is stored.
        /// </summary>
        private const string Url = "https://prod.example";
        /// <summary>
        /// Each of these properties calls FindViewById on every access instead of caching the view,
        /// so the layout must already be set by SetContentView before any of them is read.
        /// </summary>
        EditText UsernameEditText => FindViewById<EditText>(Resource.Id.activity_login_username_edittext);
        EditText PasswordEditText => FindViewById<EditText>(Resource.Id.activity_login_password_edittext);
        EditText AddressEditText => FindViewById<EditText>(Resource.Id.activity_login_address_edittext);
        Button LoginButton => FindViewById<Button>(Resource.Id.activity_login_login_button);
        Button ResetAddressButton => FindViewById<Button>(Resource.Id.address_reset_address_button);
        Button RegisterButton => FindViewById<Button>(Resource.Id.activity_login_register_button);
        private bool _redirect;
        private List<EditText> _editTextList;
        private LoginViewModel _viewModel;


        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_login);

            // Navigation is registered before the view model is built, so any navigation the view
            // model does runs through this activity.
            MaintNavigator.SetNavigator(new MaintNavigatorAndroid(this));
            _viewModel = new LoginViewModel(new CredentialsHandlerAndroid(this), new DialogCreator(this));

            RegisterButton.Text = _viewModel.RegisterButtonString;
            LoginButton.Text = _viewModel.LoginButtonString;
            ResetAddressButton.Text = _viewModel.ClearAddressButtonString;
            FindViewById<TextInputLayout>(Resource.Id.activity_login_username_wrapper).Hint = _viewModel.UsernameString;
            FindViewById<TextInputLayout>(Resource.Id.activity_login_password_wrapper).Hint = _viewModel.PasswordString;
            FindViewById<TextInputLayout>(Resource.Id.activity_login_address_wrapper).Hint = _viewModel.AddressString;

            // When an address is stored, registration is hidden and the field is filled with that
            // address.
            if (_viewModel.IsUrlStored)
            {
                RegisterButton.Visibility = ViewStates.Gone;
                AddressEditText.Text = _viewModel.Url;
            }

            _viewModel.SetLocale();

            SetHomeButtonVisibility(false);

            Title = _viewModel.TitleString;
            // The constant is the default address when none was stored.
            AddressEditText.Text = _viewModel.Url ?? Url;
            SetProgressBarVisibility(false);

            ResetAddressButton.Click += (a, b) =>
            {
                _viewModel.ResetAddressButtonClick();

                AddressEditText.Text = "";
                AddressEditText.Visibility = ViewStates.Visible;
            };

            // With a known address, the field is hidden and only the reset button shows. The
            // hidden field still holds the address written above, and that text is what
            // LoginButton_Click sends.
            if (_viewModel.Url != null)
            {
                AddressEditText.Visibility = ViewStates.Gone;
                ResetAddressButton.Visibility = ViewStates.Visible;
            }
            else
            {
                AddressEditText.Visibility = ViewStates.Visible;
                ResetAddressButton.Visibility = ViewStates.Gone;
            }

            if (!LoginButton.Enabled)
            {
                LoginButton.Enabled = true;
                LoginButton.Alpha = 1.0f;
            }

            // All three fields and the surrounding frame share OnTouch, so a tap anywhere on the
            // screen can close the keyboard.
            UsernameEditText.SetOnTouchListener(this);
            PasswordEditText.SetOnTouchListener(this);
            AddressEditText.SetOnTouchListener(this);

            _editTextList = new List<EditText>
            {
                UsernameEditText,
                PasswordEditText,
                AddressEditText
            };

            var frameLayout = FindViewById<FrameLayout>(Resource.Id.activity_login_frame_layout);
            frameLayout.SetOnTouchListener(this);

            // Only the exact string "true" turns redirect on. The call id and message are copied
            // so Login can use them after signing in.
            if (Intent?.Extras?.GetString("redirect") == "true")
            {
                _redirect = true;
                _viewModel.AndonCallId = Intent.Extras.GetString("andon_call_id");
                _viewModel.Message = Intent.Extras.GetString("message");
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            // OnPause removes the click handlers, so each resume adds one of each back, also
            // while a login runs and the button stays disabled.
            LoginButton.Click += LoginButton_Click;
            RegisterButton.Click += RegisterButtonClick;
            if (!LoginButton.Enabled)
                return;
            LoginButton.Enabled = true;
            LoginButton.Alpha = 1.0f;
        }

        protected override void OnPause()
        {
            base.OnPause();

            LoginButton.Click -= LoginButton_Click;
            RegisterButton.Click -= RegisterButtonClick;
        }

        /// <summary>
        /// For each focused field, OnTouch hides the keyboard when a touch-down lands outside that
        /// field's on-screen rectangle. For example, a touch at (10, 900) while the username field
        /// spans (0,100)-(720,200) closes the keyboard. It always returns false, so the touch still
        /// reaches the touched view.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {

            if (e.Action != MotionEventActions.Down)
                return false;

            foreach (var editText in _editTextList)
            {
                var outRect = new Rect();
                editText.GetGlobalVisibleRect(outRect);
                // Rect.Contains is skipped for unfocused fields. A touch inside the focused field
                // keeps the keyboard open.
                if (!editText.IsFocused || outRect.Contains((int) e.GetAxisValue(Axis.X), (int) e.GetAxisValue(Axis.Y)))
                    continue;
                
                var inputMethodManager = (InputMethodManager)GetSystemService(InputMethodService);
                inputMethodManager.HideSoftInputFromWindow(editText.WindowToken, 0);
            }

            return false;
        }

        /// <summary>
        /// The button is dimmed and disabled while the await runs, so a second tap cannot start a
        /// parallel login. The current field texts are copied into the view model just before the
        /// call.
        /// </summary>
        private async void LoginButton_Click(object sender, EventArgs args)
        {
            SetProgressBarVisibility(true);

            DataStorage.Storage.IsBackButtonDisabled = true;
            LoginButton.Enabled = false;
            LoginButton.Alpha = 0.33f;

            _viewModel.Username = UsernameEditText.Text;
            _viewModel.Password = PasswordEditText.Text;
            _viewModel.Url = AddressEditText.Text;

            // The arguments are passed as false, true, and then the redirect flag taken from the
            // intent in OnCreate.
            await _viewModel.Login(false, true, _redirect);

            LoginButton.Enabled = true;
            LoginButton.Alpha = 1.0f;
            SetProgressBarVisibility(false);
        }


        private void RegisterButtonClick(object sender, EventArgs args)
        {
            _viewModel.RegisterButtonClick();
        }

        /// <summary>
        /// base.OnBackPressed is not called, so the default close behaviour does not happen here.
        /// What the back key does is left entirely to the view model.
        /// </summary>
        public override void OnBackPressed()
        {
            _viewModel.BackPressed();
        }
    }
}
