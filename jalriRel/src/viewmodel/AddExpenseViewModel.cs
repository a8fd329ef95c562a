/*
 * Turns the expense form into a backend request for the job held in shared storage. The
 * constructor takes a snapshot of the expense types for the user's domain from DataStorage, and
 * the view's type position indexes that list. SubmitButtonClickAsync blocks re-entry with a flag
 * and requires a unit count. It then derives the total from units and price, sends everything
 * through the backend wrapper and returns to job details. Validation and number-format problems
 * end in an error dialog instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using jalriRel.Controller.view;
using jalriRel.dataproxy;
using jalriRel.Dataproxy;
using jalriRel.Datamodel;
using jalriRel.navigation;
using jalriRel.Resources;

namespace jalriRel.Viewmodel
{
    /// <summary>
    /// Expense entry screen: validates and adds or edits an expense on the selected job.
    /// </summary>
    public class AddExpenseViewModel
    {
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Built from the credentials handler in the constructor, so each view model holds its own
        /// backend wrapper.
        /// </summary>
        private readonly GaltaZoBackendCalls _backend;

        /// <summary>
        /// Starts true so the first tap is accepted; only SubmitButtonClickAsync reads or writes
        /// it.
        /// </summary>
        private bool _submitButtonEnabled = true;

        public List<GaltaZoType> ExpenseTypes { get; set; }

        public string TitleString => AppResources.AddExpenses;
        public string EditTitleString => AppResources.EditExpense;
        public string DateString => AppResources.Date;
        public string ExpenseTypeString => AppResources.Type;
        public string NoOfUnitsString => AppResources.NoOfUnits;
        public string UnitPriceString => AppResources.UnitPrice;
        public string CurrencyString => AppResources.Currency;
        public string NotesString => AppResources.Notes;
        public string SubmitButtonString => AppResources.Submit;

        public AddExpenseViewModel(IDialogService dialogService, ICredentialsHandler credentialsHandler)
        {
            if (dialogService == null)
            {
                throw new ArgumentNullException(nameof(dialogService));
            }
            if (credentialsHandler == null)
            {
                throw new ArgumentNullException(nameof(credentialsHandler));
            }

            _dialogService = dialogService;
            _backend = new GaltaZoBackendCalls(credentialsHandler);

            // Filtered once with ToList, so types added to storage later appear only in a newly
            // built view model. The list order defines what expenseTypeIndex means.
            ExpenseTypes =
                DataStorage.Storage.Types.Where(
                    x =>
                        x.CategoryType == GaltaZoType.TypeCategory.ExpenseType &&
                        x.DomainId == DataStorage.Storage.CurrentUser.UserDomain).ToList();
        }


        public async Task SubmitButtonClickAsync(bool edit, DateTime date, string noOfUnits, string unitPrice, string currency,
            int expenseTypeIndex, string notes, string expenseId)
        {
            // The flag drops repeated taps while a submission is running; every path below sets it
            // back to true.
            if (!_submitButtonEnabled)
            {
                return;
            }

            _submitButtonEnabled = false;

            var error = string.Empty;
            // Only the unit count is required; an empty unit price is allowed and yields the N/A
            // total.
            if (string.IsNullOrEmpty(noOfUnits))
            {
                error += AppResources.ErrorInsertNoOfUnits;
            }

            if (string.IsNullOrEmpty(error))
            {
                try
                {
                    string unitNumberTotal;

                    // Commas are turned into dots and parsed with en-US, so "2,5" and "2.5" both read
                    // as 2.5; 2.5 units at 4 give "10".
                    var ci = new System.Globalization.CultureInfo("en-US");

                    // The total is "N/A" when the unit price is empty; non-numeric input makes Parse
                    // throw, which shows the error dialog.
                    if (!string.IsNullOrEmpty(noOfUnits) && !string.IsNullOrEmpty(unitPrice))
                    {
                        unitNumberTotal = (double.Parse(noOfUnits.Replace(",", "."), ci) * double.Parse(unitPrice.Replace(",", "."), ci)).ToString(ci);
                    }
                    else
                    {
                        unitNumberTotal = "N/A";
                    }

                    // Only the calendar date is sent; the time of day is dropped.
                    var dateString = date.ToString("yyyy-MM-dd");

                    // Units and price are sent as typed, commas included; only the total is
                    // normalised. An index outside ExpenseTypes, or a failing backend call, throws
                    // past the FormatException handler, though finally still re-enables the
                    // button.
                    await _backend.AddExpenses(edit, 
                        DataStorage.Storage.SelectedJob.Id, 
                        dateString, 
                        noOfUnits,
                        unitPrice, 
                        unitNumberTotal, 
                        currency,
                        ExpenseTypes[expenseTypeIndex].TypesId, 
                        notes,
                        expenseId);

                    // Navigation happens only after the backend call completes without throwing.
                    MaintNavigator.Navigator().NavigateJobDetails(true);
                }
                catch (FormatException)
                {
                    // The same units message is shown whether the unit count or the unit price
                    // failed to parse.
                    _dialogService.CreateSingleButtonDialog(AppResources.Error, AppResources.ErrorInsertNoOfUnits, AppResources.Close, () => 0);
                }
                finally
                {
                    _submitButtonEnabled = true;
                }
            }
            else
            {
                _dialogService.CreateSingleButtonDialog(
                    AppResources.Error, 
                    error,
                    AppResources.Close,
                    () =>
                    {
                        return 0;
                    });
                // Reset here as well, because this branch has no finally.
                _submitButtonEnabled = true;
            }
        }

        public void BackPressed()
        {
            // Leaves without submitting anything.
            MaintNavigator.Navigator().NavigateJobDetails(true);
        }
    }
}
