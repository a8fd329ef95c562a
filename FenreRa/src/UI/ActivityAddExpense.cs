/*
 * Shows a form for one expense of a job and hands what the user entered to AddExpenseViewModel.
 * OnCreate reads the expense to edit from the intent extras. It then builds the view model with a
 * dialog service and credentials handler, inflates the layout, and fills the type spinner, title
 * and date from the view model. When an expense was passed, its values overwrite those defaults
 * and the edit title is used. The submit button passes the edit flag, the raw field texts, the
 * type spinner's position and the expense id to SubmitButtonClickAsync, and the back button defers
 * to the view model as well.
 */
using System;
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
    /// <summary>
    /// Adds an expense to the selected job, or edits the one passed as JSON in KeyExpenseExtra.
    /// </summary>
    [Activity(Label = "", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = Android.Views.SoftInput.AdjustPan,
        Theme = "@style/Theme.AppCompat.Light.DarkActionBar", NoHistory = true)]
    public class ActivityAddExpense : BaseActivity
    {
        public const string KeyExpenseExtra = "KeyExpenseExtra";

        private AddExpenseViewModel _viewModel;
        /// <summary>
        /// Null when adding. SubmitButtonClick takes both the edit flag and the id from this one
        /// field, so the two always agree.
        /// </summary>
        private GaltaZoExpense _expense;

        #region Views

        /// <summary>
        /// Each property looks its view up again on every access, so none of them may be used
        /// before SetContentView has inflated add_expense_layout.
        /// </summary>
        private TextView DateTextView          => FindViewById<TextView>(Resource.Id.add_expense_date_label);
        private TextView ExpenseTypeTextView   => FindViewById<TextView>(Resource.Id.add_expense_type_label);
        private DatePicker MyDatePicker        => FindViewById<DatePicker>(Resource.Id.add_expense_date_picker);
        private Spinner ExpenseTypeSpinner     => FindViewById<Spinner>(Resource.Id.add_expense_type_spinner);
        private EditText UnitsEditText         => FindViewById<EditText>(Resource.Id.add_expense_units_edit_text);
        private EditText UnitPriceEditText     => FindViewById<EditText>(Resource.Id.add_expense_unit_price_edit_text);
        private EditText CurrencyEditText      => FindViewById<EditText>(Resource.Id.add_expense_currency_edit_text);
        private EditText NotesEditText         => FindViewById<EditText>(Resource.Id.add_expense_notes_edit_text);
        private Button SubmitButton            => FindViewById<Button>(Resource.Id.submit_button);

        #endregion

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Present means edit; a missing or unreadable extra adds a new expense.
            _expense = GetExpenseExtra(Intent.Extras);

            IDialogService dialogService        = new DialogCreator(this);
            ICredentialsHandler credHandler     = new CredentialsHandlerAndroid(this);
            // The view model has to exist before the layout is filled, since the spinner items,
            // title and labels all come from it.
            _viewModel = new AddExpenseViewModel(dialogService, credHandler);

            SetContentView(Resource.Layout.add_expense_layout);

            // Spinner positions follow the order of ExpenseTypes. InitializeEditableFields relies
            // on this when it maps a type id to a position, and SubmitButtonClick relies on it
            // when it sends the position.
            ExpenseTypeSpinner.Adapter = new ArrayTypeAdapter(this, _viewModel.ExpenseTypes);

            Title = _viewModel.TitleString;
            MyDatePicker.DateTime = DateTime.Now;

            if (_expense != null)
            {
                InitializeEditableFields(_expense);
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
            ExpenseTypeTextView.Text        = _viewModel.ExpenseTypeString;
            SubmitButton.Text               = _viewModel.SubmitButtonString;

            FindViewById<TextInputLayout>(Resource.Id.add_expense_units_input_layout).Hint = _viewModel.NoOfUnitsString;
            FindViewById<TextInputLayout>(Resource.Id.add_expense_unit_price_input_layout).Hint = _viewModel.UnitPriceString;
            FindViewById<TextInputLayout>(Resource.Id.add_expense_currency_input_layout).Hint = _viewModel.CurrencyString;
            FindViewById<TextInputLayout>(Resource.Id.add_expense_notes_input_layout).Hint = _viewModel.NotesString;
        }

        /// <summary>
        /// Async void, because it is an event handler; the view model posts the expense and then
        /// returns to the job details.
        /// </summary>
        private async void SubmitButtonClick(object sender, EventArgs args)
        {
            // The type goes as the spinner's position, not as its type id. Units, unit price and
            // currency go as unparsed text, and the id is null when adding.
            await _viewModel.SubmitButtonClickAsync(
                _expense != null,
                MyDatePicker.DateTime,
                UnitsEditText.Text,
                UnitPriceEditText.Text,
                CurrencyEditText.Text,
                ExpenseTypeSpinner.SelectedItemPosition,
                NotesEditText.Text,
                _expense?.Id);
        }

        private void InitializeEditableFields(GaltaZoExpense expense)
        {
            // A null or unreadable ExpenseDate makes TryParse fail, which leaves the picker on
            // today's date as set in OnCreate.
            if (DateTime.TryParse(expense.ExpenseDate, out var date))
            {
                MyDatePicker.DateTime = date;
            }
            // FindIndex maps the stored type id to a spinner position: with types whose ids are A,
            // B, C and an ExpenseType of B, the position is 1. With no match it gives -1, which
            // SetSelection receives unchanged.
            ExpenseTypeSpinner.SetSelection(_viewModel.ExpenseTypes.FindIndex(type => type.TypesId == expense.ExpenseType));

            UnitsEditText.Text = expense.Amount;
            UnitPriceEditText.Text = expense.UnitPrice;
            CurrencyEditText.Text = expense.Currency;
            NotesEditText.Text = expense.Description;
        }

        /// <summary>
        /// Null extras give null at once. A bundle without the key yields a null string, which
        /// JsonConvert.DeserializeObject rejects with an exception. That exception and malformed
        /// JSON both end in the catch, which also gives null.
        /// </summary>
        private GaltaZoExpense GetExpenseExtra(Bundle bundle)
        {
            if (bundle == null)
            {
                return null;
            }
            var serializedData = bundle.GetString(KeyExpenseExtra);

            try
            {
                return JsonConvert.DeserializeObject<GaltaZoExpense>(serializedData);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Finish is not called here, so whether back leaves the screen is up to the view model's
        /// BackPressed.
        /// </summary>
        public override void OnBackPressed()
        {
            _viewModel.BackPressed();
        }
    }
}
