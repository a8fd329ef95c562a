/*
 * Turns the material form into a backend request for the job in shared storage. At construction it
 * takes a snapshot of the unit types for the user's domain and, when stored, the supplier names;
 * the view uses both as position-indexed lists. SubmitButtonClickAsync blocks re-entry with a
 * flag, requires a quantity and maps the supplier position to an id. It computes a total when a
 * unit price is given, sends the lot and returns to job details. Empty or unparsable input shows
 * an error dialog instead.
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
    /// Material entry screen: validates and adds or edits a material on the selected job.
    /// </summary>
    public class AddMaterialViewModel
    {
        private readonly IDialogService _dialogService;
        private readonly GaltaZoBackendCalls _backend;

        /// <summary>
        /// Guard flag for SubmitButtonClickAsync; each exit from that method sets it back to true.
        /// </summary>
        private bool _submitButtonEnabled = true;

        public string TitleString => AppResources.AddMaterials;
        public string EditTitleString => AppResources.EditMaterial;
        public string SupplierString => AppResources.Supplier;
        public string SSTLString => AppResources.ProductNumber;
        public string QuantityString => AppResources.Quantity;
        public string QuantityTypeString => AppResources.Type;
        public string UnitPriceString => AppResources.UnitPrice;
        public string CurrencyString => AppResources.Currency;
        public string NotesString => AppResources.Notes;
        public string SubmitButtonString => AppResources.Submit;

        /// <summary>
        /// Order matches the stored types filtered to unit types, and quantityIndex is a position
        /// in it.
        /// </summary>
        public List<GaltaZoType> QuantityTypes { get; set; }
        public List<string> SupplierNames { get; set; }

        public AddMaterialViewModel(IDialogService dialogService, ICredentialsHandler credentialsHandler)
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

            // Snapshot taken once; the category filter here is UnitType, not ExpenseType.
            QuantityTypes =
                DataStorage.Storage.Types.Where(
                    x =>
                        x.CategoryType == GaltaZoType.TypeCategory.UnitType &&
                        x.DomainId == DataStorage.Storage.CurrentUser.UserDomain).ToList();

            // SupplierNames stays null when no suppliers are stored, so the view must handle a
            // missing list.
            if (DataStorage.Storage.PartSuppliers != null)
            {
                // Names are taken in PartSuppliers order, so a position in this list maps straight
                // back to a supplier record at submit time.
                SupplierNames =
                    DataStorage.Storage.PartSuppliers.Select(item => item.Name).ToList();
            }          
        }

        public async Task SubmitButtonClickAsync(bool edit, string currency, string notes, string sstlNo, int supplierIndex, string quantity, string unitPrice,
            int quantityIndex, string materialId)
        {
            // Repeated taps are ignored until the current submission finishes.
            if (!_submitButtonEnabled)
            {
                return;
            }

            _submitButtonEnabled = false;

            var error = string.Empty;
            // Quantity is the only required field; supplier, price, product number and notes may
            // be empty.
            if (string.IsNullOrEmpty(quantity))
            {
                error += AppResources.ErrorInsertQuantity;
            }

            if (string.IsNullOrEmpty(error))
            {
                try
                {
                    // "-1" is sent when no suppliers are stored or none is selected (index -1).
                    var supplierId = "-1";

                    if (DataStorage.Storage.PartSuppliers != null)
                    {
                        // The index must match the order of PartSuppliers, since SupplierNames was
                        // built from it.
                        supplierId = supplierIndex == -1 ? "-1" : DataStorage.Storage.PartSuppliers[supplierIndex]?.Id;
                    }

                    string totalAmount = "N/A";

                    // Without a unit price the total is "N/A"; quantity was already checked non-empty,
                    // so "3" at "1,5" gives "4.5".
                    if (!string.IsNullOrEmpty(unitPrice))
                    {
                        var ci = new System.Globalization.CultureInfo("en-US");

                        // Quantity is parsed only here, so with an empty unit price a non-numeric
                        // quantity is sent without any error.
                        totalAmount = (double.Parse(quantity?.Replace(",", "."), ci) * double.Parse(unitPrice.Replace(",", "."), ci)).ToString(ci);
                    }

                    // Quantity and unit price are passed as typed; totalAmount is either the en-US
                    // product string or N/A.
                    await _backend.AddMaterials(edit,
                        DataStorage.Storage.SelectedJob.Id,
                        currency,
                        notes,
                        sstlNo,
                        supplierId,
                        quantity,
                        totalAmount,
                        unitPrice,
                        QuantityTypes[quantityIndex].TypesId,
                        materialId);
                    MaintNavigator.Navigator().NavigateJobDetails(true);
                }
                catch (FormatException)
                {
                    // Shown for a bad quantity or a bad unit price alike, since both parses share
                    // this handler.
                    _dialogService.CreateSingleButtonDialog(AppResources.Error, AppResources.ErrorInsertQuantity, AppResources.Close, () => 0);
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
                // No finally covers this branch, so the flag is reset explicitly.
                _submitButtonEnabled = true;
            }
        }

        public void BackPressed()
        {
            // Returns to job details without sending anything.
            MaintNavigator.Navigator().NavigateJobDetails(true);
        }   
    }
}
