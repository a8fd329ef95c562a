/*
 * Shows a form for filing a fault report on the equipment held in shared storage, and binds
 * pickers, spinners and text fields to a CreateFaultReportViewModel that supplies the labels,
 * lists and default values. OnCreate builds the view model, fills the spinners, hooks the picker
 * events and sets the date and time pickers from the view model's start date. When the date or
 * time changes, the duration is recalculated and the hours and minutes fields are refilled from
 * the view model. Touching outside a focused text field hides the keyboard. Submit copies every
 * field and spinner position into the view model, awaits its submit, and closes the activity only
 * on a true result.
 */
using System.Collections.Generic;
using System;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Views;
using Android.OS;
using Android.Util;
using Android.Views.InputMethods;
using Android.Widget;
using FenreRa.dataproxy;
using jalriRel.navigation;
using jalriRel.Viewmodel;
using FenreRa.UI.Components;

namespace FenreRa.UI
{
    /// <summary>
    /// Portrait only, and the window resizes when the soft keyboard opens so the form stays
    /// reachable above it.
    /// </summary>
    [Activity( Label = "Create fault report", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize, Theme = "@style/Theme.AppCompat.Light.DarkActionBar" )]
    public class ActivityCreateFaultReport : BaseActivity, View.IOnTouchListener
    {
        private const string Tag = "ActivityCreateFaultReport";
        /// <summary>
        /// The four text fields that OnTouch checks for focus. The list is filled in SetupEvents,
        /// so OnTouch depends on SetupEvents having run.
        /// </summary>
        private List<EditText> _etList;
        /// <summary>
        /// True when the starting intent carries the create_only_fault_report extra; submit passes
        /// its negation to the view model.
        /// </summary>
        private bool _createOnlyFaultReport;

        private CreateFaultReportViewModel _viewModel;

        /// <summary>
        /// Each of these properties calls FindViewById on every access, so each read repeats the
        /// lookup rather than reusing a stored view.
        /// </summary>
        private Spinner FaultGroupSpinner => FindViewById<Spinner>(Resource.Id.fault_group_spinner);
        private Spinner FaultTypeSpinner => FindViewById<Spinner>(Resource.Id.fault_type_spinner);
        private Spinner FaultReasonSpinner => FindViewById<Spinner>(Resource.Id.fault_reason_spinner);
        private Spinner FaultLocationSpinner => FindViewById<Spinner>(Resource.Id.fault_location_spinner);
        private Spinner FaultConsequenceSpinner => FindViewById<Spinner>(Resource.Id.fault_consequence_spinner);

        private TextView EquipmentNameTextView => FindViewById<TextView>(Resource.Id.equipment_name_textview);
        private TextView FaultLocationTextView => FindViewById<TextView>(Resource.Id.fault_location_textview);
        private TextView FaultGroupTextView => FindViewById<TextView>(Resource.Id.fault_group_textview);
        private TextView EquipmentTextView => FindViewById<TextView>(Resource.Id.equipment_textview);
        private TextView FaultReasonTextView => FindViewById<TextView>(Resource.Id.fault_reason_textview);
        private TextView FaultConsequenceTextView => FindViewById<TextView>(Resource.Id.fault_consequence_textview);
        private TextView StartDateTextView => FindViewById<TextView>(Resource.Id.start_date);
        private TextView DurationTextView => FindViewById<TextView>(Resource.Id.duration_textview);
        private TextView FaultTypeTextView => FindViewById<TextView>(Resource.Id.fault_type_textview);

        private EditText HoursEditText => FindViewById<EditText>(Resource.Id.edittext_hours);
        private EditText MinutesEditText => FindViewById<EditText>(Resource.Id.edittext_minutes);
        private EditText NotesEditText => FindViewById<EditText>(Resource.Id.add_notes_edittext);
        private EditText ReportedByEditText => FindViewById<EditText>(Resource.Id.reported_by_edittext);
        private Button SubmitButton => FindViewById<Button>(Resource.Id.submit_button);
        private TimePicker StartTimePicker => FindViewById<TimePicker>(Resource.Id.start_time);
        private DatePicker StartDatePicker => FindViewById<DatePicker>(Resource.Id.start_date_picker);

        /// <summary>
        /// Start time from the picker as hours and minutes with zero seconds, so 14:05 gives
        /// 14:05:00. API 23 and later read Hour and Minute, while older levels cast the Java
        /// Integer values CurrentHour and CurrentMinute.
        /// </summary>
        private TimeSpan TimePickerTimeSpan
        {
            get
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    return new TimeSpan(StartTimePicker.Hour, StartTimePicker.Minute, 0);
                }

                return new TimeSpan((int)StartTimePicker.CurrentHour, (int)StartTimePicker.CurrentMinute, 0);
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            _createOnlyFaultReport = false;

            // Only the presence of the key matters here; its value is not read.
            if (Intent.Extras != null && Intent.Extras.ContainsKey("create_only_fault_report"))
            {
                _createOnlyFaultReport = true;
            }

            Window.SetSoftInputMode(SoftInput.AdjustResize);


            // Above JellyBean the activity switches to the device default light theme with a dark
            // action bar.
            if (Build.VERSION.SdkInt > BuildVersionCodes.JellyBean)
            {
                SetTheme(Android.Resource.Style.ThemeDeviceDefaultLightDarkActionBar);
            }

            _viewModel = new CreateFaultReportViewModel(new CredentialsHandlerAndroid(this), new DialogCreator(this));

            SetContentView(Resource.Layout.activity_create_fault_report);

            Title = _viewModel.TitleString;

            SubmitButton.Click += SubmitButton_Click;
            
            SetupSpinners();
            // SetupEvents builds _etList, which OnTouch needs before the root touch listener is
            // attached further down.
            SetupEvents();

            // Sets both pickers from the view model's start date, with the same API 23 split as
            // TimePickerTimeSpan.
            StartDatePicker.DateTime = _viewModel.StartDateValue;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                StartTimePicker.Hour = _viewModel.StartDateValue.Hour;
                StartTimePicker.Minute = _viewModel.StartDateValue.Minute;
            }
            else
            {
                StartTimePicker.CurrentHour = new Java.Lang.Integer(_viewModel.StartDateValue.Hour);
                StartTimePicker.CurrentMinute = new Java.Lang.Integer(_viewModel.StartDateValue.Minute);
                // If the picker still reports no hour after being set, both fields fall back to
                // the current clock time.
                if (StartTimePicker.CurrentHour == null)
                {
                    StartTimePicker.CurrentHour = new Java.Lang.Integer(DateTime.Now.Hour);
                    StartTimePicker.CurrentMinute = new Java.Lang.Integer(DateTime.Now.Minute);
                }
            }

			// The duration is stored in minutes, taken from the TimeSpan that CalculateDuration
			// returns for the picked start. For example, a result of 1 h 30 min stores 90.
			_viewModel.Duration = _viewModel.CalculateDuration(StartDatePicker.DateTime, TimePickerTimeSpan).TotalMinutes;

            // The text fields start from view model values, except notes, which always start
            // empty.
            HoursEditText.Text = _viewModel.Hours;
            MinutesEditText.Text = _viewModel.Minutes;
            NotesEditText.Text = "";
            ReportedByEditText.Text = _viewModel.ReportedBy;

            // Touches anywhere on the root layout also reach OnTouch, so tapping outside a field
            // can dismiss the keyboard.
            FindViewById<FrameLayout>( Resource.Id.create_fault_report_root ).SetOnTouchListener( this );

            SetupStrings();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            SubmitButton.Click -= SubmitButton_Click;
        }

        private void SetupEvents()
        {
            // Uses a 24-hour display, so the hour runs from 0 to 23 with no AM/PM toggle.
            StartTimePicker.SetIs24HourView(Java.Lang.Boolean.True);
            // These three handlers discard the value CalculateDuration returns and then refill the
            // hours and minutes fields from the view model. As a result, anything typed into those
            // fields is overwritten whenever the start date or time changes.
            StartTimePicker.KeyPress += (a, b) =>
            {
                _viewModel.CalculateDuration(StartDatePicker.DateTime, TimePickerTimeSpan);
                HoursEditText.Text = _viewModel.Hours;
                MinutesEditText.Text = _viewModel.Minutes;
            };

            StartTimePicker.TimeChanged += (a, b) =>
            {
                _viewModel.CalculateDuration(StartDatePicker.DateTime, TimePickerTimeSpan);
                HoursEditText.Text = _viewModel.Hours;
                MinutesEditText.Text  = _viewModel.Minutes;
            };

            StartDatePicker.DateChanged += (s, e) =>
            {
                _viewModel.CalculateDuration(StartDatePicker.DateTime, TimePickerTimeSpan);
                HoursEditText.Text = _viewModel.Hours;
                MinutesEditText.Text = _viewModel.Minutes;
            };

            // The text fields forward touches to OnTouch as well, so a tap on a second field can
            // close the keyboard opened for the first.
            HoursEditText.SetOnTouchListener(this);
            MinutesEditText.SetOnTouchListener(this);
            NotesEditText.SetOnTouchListener(this);
            ReportedByEditText.SetOnTouchListener(this);

            _etList = new List<EditText>() { HoursEditText, MinutesEditText, NotesEditText, ReportedByEditText };
        }

        private void SetupStrings()
        {
            // Reads the selected equipment from shared static storage. A null selection throws
            // here, so equipment must be chosen before this activity opens.
            EquipmentNameTextView.Text = jalriRel.dataproxy.DataStorage.Storage.SelectedEquipment.Name;
            EquipmentTextView.Text = _viewModel.EquipmentString;
            FaultLocationTextView.Text = _viewModel.FaultLocationString;
            FaultGroupTextView.Text = _viewModel.FaultGroupString;
            FaultReasonTextView.Text = _viewModel.FaultReasonString;
            FaultConsequenceTextView.Text = _viewModel.FaultConsequenceString;
            FaultTypeTextView.Text = _viewModel.FaultTypeString;
            StartDateTextView.Text = _viewModel.StartDateString;
            DurationTextView.Text = _viewModel.DurationString;
            SubmitButton.Text = _viewModel.SubmitButtonString;

            // The hints go on the surrounding TextInputLayout rather than on the EditText itself.
            FindViewById< Android.Support.Design.Widget.TextInputLayout >( Resource.Id.edittext_hours_layout ).Hint = _viewModel.HoursString;
            FindViewById< Android.Support.Design.Widget.TextInputLayout >( Resource.Id.edittext_minutes_layout ).Hint = _viewModel.MinuteString;
            FindViewById< Android.Support.Design.Widget.TextInputLayout >( Resource.Id.edittext_notes_layout ).Hint = _viewModel.NotesString;
            FindViewById< Android.Support.Design.Widget.TextInputLayout >( Resource.Id.edittext_reportedby_layout ).Hint = _viewModel.ReportedByString;
        }

        private void SetupSpinners()
        {
            FaultGroupSpinner.Adapter = new ArrayAdapter< string >( this , Resource.Layout.spinner_item, _viewModel.FaultGroups);
            FaultTypeSpinner.Adapter = new ArrayAdapter<string>(this, Resource.Layout.spinner_item, _viewModel.FaultTypes);
            FaultLocationSpinner.Adapter = new ArrayAdapter<string>( this , Resource.Layout.spinner_item , _viewModel.FaultLocations);
            // The reason spinner uses ArrayTypeAdapter, while the others use a string ArrayAdapter
            // with the spinner_item layout.
            FaultReasonSpinner.Adapter = new ArrayTypeAdapter(this , _viewModel.Reasons);
            FaultConsequenceSpinner.Adapter = new ArrayAdapter<string>( this , Resource.Layout.spinner_item , _viewModel.FaultConsequences);

            // Only the first fault group (position 0) shows the fault type and location rows, and
            // any other choice hides both labels and spinners. Hidden spinners keep their selected
            // positions, which submit still reads.
            FaultGroupSpinner.ItemSelected += (sender , e) =>
            {
                if ( e.Position != 0 )
                {
                    FaultTypeTextView.Visibility = ViewStates.Gone;
                    FaultLocationTextView.Visibility = ViewStates.Gone;
                    FaultTypeSpinner.Visibility = ViewStates.Gone;
                    FaultLocationSpinner.Visibility = ViewStates.Gone;
                }
                else
                {
                    FaultTypeTextView.Visibility = ViewStates.Visible;
                    FaultLocationTextView.Visibility = ViewStates.Visible;
                    FaultTypeSpinner.Visibility = ViewStates.Visible;
                    FaultLocationSpinner.Visibility = ViewStates.Visible;
                }
            };
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            // Only the initial press is checked; moves and releases pass through untouched.
            if ( e.Action == MotionEventActions.Down )
            {
                foreach ( EditText et in _etList )
                {
                    Rect outRect = new Rect();
                    et.GetGlobalVisibleRect(outRect);
                    // The keyboard is hidden only for a focused field that was touched outside its
                    // visible rectangle; a tap inside the focused field keeps the keyboard open.
                    if (et.IsFocused && !outRect.Contains( (int)e.GetAxisValue(Axis.X) , (int)e.GetAxisValue(Axis.Y) ))
                    {
                        ((InputMethodManager) GetSystemService(InputMethodService))
                            .HideSoftInputFromWindow(et.WindowToken , 0);
                    }
                }
            }

            // Returning false leaves the event unconsumed, so the touched view still handles it
            // normally, for example a field still takes focus.
            return false;
        }

        private async void SubmitButton_Click(object sender , EventArgs args)
        {
            string date;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                // The time parts are appended without zero padding, so 9 hours and 5 minutes gives
                // the formatted date followed by 9:5.
                date = StartDatePicker.DateTime.ToString("yyyy-MM-dd") + " " + StartTimePicker.Hour + ":" + StartTimePicker.Minute;
            }
            else
            {
                date = StartDatePicker.DateTime.ToString("yyyy-MM-dd") + " " + StartTimePicker.CurrentHour + ":" + StartTimePicker.CurrentMinute;
            }

            _viewModel.Date = date;

            // Every field and spinner position is copied into the view model just before
            // submitting, so the view model holds the state shown on screen.
            _viewModel.Hours = HoursEditText.Text;
            _viewModel.Minutes = MinutesEditText.Text;
            _viewModel.Notes = NotesEditText.Text;
            _viewModel.ReportedBy = ReportedByEditText.Text;
            // The indices are raw spinner positions, including those of hidden type and location
            // spinners.
            _viewModel.FaultGroupIndex = FaultGroupSpinner.SelectedItemPosition;
            _viewModel.FaultTypeIndex = FaultTypeSpinner.SelectedItemPosition;
            _viewModel.FaultLocationIndex = FaultLocationSpinner.SelectedItemPosition;
            _viewModel.FaultReasonIndex = FaultReasonSpinner.SelectedItemPosition;
            _viewModel.FaultConsequenceIndex = FaultConsequenceSpinner.SelectedItemPosition;

            // Finish runs after the awaited submit completes. If the submit throws, or the duration is
            // refused, the activity stays open.
            if (await _viewModel.SubmitButtonClick(!_createOnlyFaultReport))
            {
                Finish();
            }
        }
    }
}
