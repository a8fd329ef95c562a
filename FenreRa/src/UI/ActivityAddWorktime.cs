/*
 * Adds a new worktime entry or edits an existing one passed in as a JSON extra. OnCreate
 * deserializes that extra, hands it to an AddWorktimeViewModel and fills the widgets from it when
 * the view model reports edit mode. On submit, the current widget values are copied into the view
 * model, which then runs the async submit. Going back reopens ActivityJobDetails instead of using
 * the normal back stack.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Widget;
using jalriRel.Controller.view;
using jalriRel.datamodel;
using jalriRel.Dataproxy;
using jalriRel.Viewmodel;
using FenreRa.dataproxy;
using FenreRa.UI.Components;
using Newtonsoft.Json;

namespace FenreRa.UI
{
    [Activity(Label = "", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = Android.Views.SoftInput.AdjustPan,
        Theme = "@style/Theme.AppCompat.Light.DarkActionBar", NoHistory = true)]
    public class ActivityAddWorktime : BaseActivity
    {
        /// <summary>
        /// Intent extra key under which the caller stores the worktime, serialized as a JSON string
        /// of GaltaZoWorkTime.
        /// </summary>
        public const string KeyWorkTimeExtra = "KeyWorkTimeExtra";

        private AddWorktimeViewModel _viewModel;

        #region Views

        private TextView DateTextView          => FindViewById<TextView>(Resource.Id.edit_fmw_date);
        private TextView TimeTypeTextView      => FindViewById<TextView>(Resource.Id.edit_fmw_type);
        private TextView DurationTextView      => FindViewById<TextView>(Resource.Id.edit_fmw_duration);
        private DatePicker MyDatePicker        => FindViewById<DatePicker>(Resource.Id.select_date_date_picker);
        private Spinner TimeTypeSpinner        => FindViewById<Spinner>(Resource.Id.select_type_spinner);
        private EditText HoursEditText         => FindViewById<EditText>(Resource.Id.hours_edit_text);
        private EditText MinutesEditText       => FindViewById<EditText>(Resource.Id.minutes_edit_text);
        private EditText NotesEditText         => FindViewById<EditText>(Resource.Id.notes_edit_text);
        private Button SubmitButton            => FindViewById<Button>(Resource.Id.submit_button);


        #endregion

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            var worktime = GetWorkTimeExtra(Intent.Extras);

            IDialogService dialogService        = new DialogCreator(this);
            ICredentialsHandler credHandler     = new CredentialsHandlerAndroid(this);
            // The worktime is given to the view model here, before Edit, GetCreatedDate and
            // GetTypeIndex are read further down. It may be null if no valid extra was sent.
            _viewModel = new AddWorktimeViewModel(dialogService, credHandler) {WorkTime = worktime };
            
            SetContentView(Resource.Layout.fragment_manual_worktime);

            // The submit button's text is forced to all caps only on SDK levels above 19.
            if ((int)Build.VERSION.SdkInt > 19)
            {
                SubmitButton.SetAllCaps(true);
            }

            // The spinner gets its items before InitializeEditableFields runs, so SetSelection
            // there has entries to select.
            TimeTypeSpinner.Adapter = new ArrayTypeAdapter(this, _viewModel.WorkTimeTypes);
            
            Title = _viewModel.TitleString;
            // Today's date is the default. In edit mode it is overwritten right after by the
            // stored date, so this line must stay before the Edit branch.
            MyDatePicker.DateTime = DateTime.Now;

            if (_viewModel.Edit)
            {
                InitializeEditableFields(worktime);
                Title = _viewModel.EditTitleString;
            }
            
            SubmitButton.Click += SubmitButtonClick;
            SetupStrings();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SubmitButton.Click -= SubmitButtonClick;
        }

        private void SetupStrings()
        {
            DateTextView.Text               = _viewModel.DateString;
            TimeTypeTextView.Text           = _viewModel.TimeTypeString;
            DurationTextView.Text           = _viewModel.DurationString;
            SubmitButton.Text               = _viewModel.SubmitButtonString;

            FindViewById<TextInputLayout>(Resource.Id.NotesEditTextInputLayout).Hint = _viewModel.NotesString;
            FindViewById<TextInputLayout>(Resource.Id.HoursEditTextInputLayout).Hint = _viewModel.HoursString;
            FindViewById<TextInputLayout>(Resource.Id.MinuteEditTextInputLayout).Hint = _viewModel.MinuteString;
        }

        /// <summary>
        /// Widget values are read only when the button is clicked; until then the view model does
        /// not see the user's input.
        /// </summary>
        private async void SubmitButtonClick(object sender, EventArgs args)
        {
            _viewModel.TypeSpinnerIndex = TimeTypeSpinner.SelectedItemPosition;
            _viewModel.Hours            = HoursEditText.Text;
            _viewModel.Minutes          = MinutesEditText.Text;
            _viewModel.Notes            = NotesEditText.Text;
            // Only the date part set through the picker is taken from here; the hours and minutes
            // travel separately as the raw edit-text strings.
            _viewModel.StartDateTime    = MyDatePicker.DateTime;

            await _viewModel.SubmitButtonClickAsync();
        }

        private void InitializeEditableFields(GaltaZoWorkTime worktime)
        {
            var date = _viewModel.GetCreatedDate();
            // Android's DatePicker counts months from 0.
            MyDatePicker.UpdateDate(date.Year, date.Month - 1, date.Day);
            TimeTypeSpinner.SetSelection(_viewModel.GetTypeIndex());

            // Splits the stored duration string into a dictionary read by the keys "hours" and
            // "minutes".
            Dictionary<string, string> HourAndMinute = _viewModel.SeparateHoursAndMinutesFromString(worktime.Duration);
            string hours,minutes = "";

            // TryGetValue sets the out value to null when a key is absent, so the matching field
            // gets null text.
            HourAndMinute.TryGetValue("hours", out hours);
            HourAndMinute.TryGetValue("minutes", out minutes);

            HoursEditText.Text = hours;
            MinutesEditText.Text = minutes;
            NotesEditText.Text =  worktime.Description;
        }

        /// <summary>
        /// Turns the intent extras back into a worktime. A null bundle returns null directly. A
        /// missing key passes null to JsonConvert, which throws, and malformed JSON throws as well;
        /// both cases are caught and return null.
        /// </summary>
        private GaltaZoWorkTime GetWorkTimeExtra(Bundle bundle)
        {
            if (bundle == null)
            {
                return null;
            }
            var serializedData = bundle.GetString(KeyWorkTimeExtra);

            try
            {
                return JsonConvert.DeserializeObject<GaltaZoWorkTime>(serializedData);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Instead of going back, this starts ActivityJobDetails with ClearTop, so an existing
        /// instance is brought forward and the activities above it are dropped. Finish then closes
        /// this screen.
        /// </summary>
        public override void OnBackPressed()
        {
            var detailsActivity = new Android.Content.Intent(this, typeof(ActivityJobDetails));
            detailsActivity.AddFlags(Android.Content.ActivityFlags.ClearTop);
            StartActivity(detailsActivity);
            Finish();
        }
    }
}
