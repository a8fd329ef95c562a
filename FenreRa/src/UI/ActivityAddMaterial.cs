/*
 * Shows a form for one material of a job and hands what the user entered to AddMaterialViewModel.
 * OnCreate reads the material to edit from the intent extras and builds the view model, then
 * inflates the layout. It fills the supplier spinner from the view model's supplier names and the
 * quantity-type spinner from its types. When a material was passed, OnCreate copies its values
 * into the form and uses the edit title. The submit button passes the edit flag, the raw field
 * texts, both spinner positions and the material id to SubmitButtonClickAsync; back is left to the
 * view model.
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
    /// Adds a material to the selected job, or edits the one passed as JSON in KeyMaterialExtra.
    /// </summary>
    [Activity(Label = "", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = Android.Views.SoftInput.AdjustPan,
        Theme = "@style/Theme.AppCompat.Light.DarkActionBar", NoHistory = true)]
    public class ActivityAddMaterial : BaseActivity
    {
        /// <summary>
        /// Key under which GetMaterialExtra expects the material to edit, serialized as JSON.
        /// </summary>
        public const string KeyMaterialExtra = "KeyMaterialExtra";

        private AddMaterialViewModel _viewModel;
        /// <summary>
        /// Null when adding; SubmitButtonClick derives both the edit flag and the id from this one
        /// field.
        /// </summary>
        private GaltaZoMaterial _material;

        #region Views

        /// <summary>
        /// Views are looked up again on each access and can be found only once SetContentView has
        /// inflated add_material_layout.
        /// </summary>
        private TextView SupplierTextView      => FindViewById<TextView>(Resource.Id.add_material_supplier_label);
        private TextView QuantityTypeTextView  => FindViewById<TextView>(Resource.Id.add_material_quantity_type_label);
        private Spinner SupplierSpinner        => FindViewById<Spinner>(Resource.Id.add_material_supplier_spinner);
        private Spinner QuantityTypeSpinner    => FindViewById<Spinner>(Resource.Id.add_material_quantity_type_spinner);
        private EditText SSTLEditText          => FindViewById<EditText>(Resource.Id.add_material_sstl_edit_text);
        private EditText QuantityEditText      => FindViewById<EditText>(Resource.Id.add_material_quantity_edit_text);
        private EditText UnitPriceEditText     => FindViewById<EditText>(Resource.Id.add_material_unit_price_edit_text);
        private EditText CurrencyEditText      => FindViewById<EditText>(Resource.Id.add_material_currency_edit_text);
        private EditText NotesEditText         => FindViewById<EditText>(Resource.Id.add_material_notes_edit_text);
        private Button SubmitButton            => FindViewById<Button>(Resource.Id.submit_button);

        #endregion

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Present means edit; a missing or unreadable extra adds a new material.
            _material = GetMaterialExtra(Intent.Extras);

            IDialogService dialogService        = new DialogCreator(this);
            ICredentialsHandler credHandler     = new CredentialsHandlerAndroid(this);
            // Built before the layout is filled, because the spinner contents, title and labels
            // are all read from it.
            _viewModel = new AddMaterialViewModel(dialogService, credHandler);

            SetContentView(Resource.Layout.add_material_layout);

            // SupplierNames is null when no suppliers are stored; the spinner then stays empty and
            // its position -1 means no supplier.
            if (_viewModel.SupplierNames != null)
            {
                // Supplier names are shown as plain strings, so a spinner position is an index
                // into SupplierNames, as InitializeEditableFields assumes when it uses IndexOf.
                SupplierSpinner.Adapter = new ArrayAdapter<string>(this, Resource.Layout.spinner_item, _viewModel.SupplierNames);
            }
            // Quantity-type positions follow the order of QuantityTypes.
            QuantityTypeSpinner.Adapter = new ArrayTypeAdapter(this, _viewModel.QuantityTypes);

            Title = _viewModel.TitleString;

            if (_material != null)
            {
                InitializeEditableFields(_material);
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
            SupplierTextView.Text           = _viewModel.SupplierString;
            QuantityTypeTextView.Text       = _viewModel.QuantityTypeString;
            SubmitButton.Text               = _viewModel.SubmitButtonString;

            FindViewById<TextInputLayout>(Resource.Id.add_material_sstl_input_layout).Hint = _viewModel.SSTLString;
            FindViewById<TextInputLayout>(Resource.Id.add_material_quantity_input_layout).Hint = _viewModel.QuantityString;
            FindViewById<TextInputLayout>(Resource.Id.add_material_unit_price_input_layout).Hint = _viewModel.UnitPriceString;
            FindViewById<TextInputLayout>(Resource.Id.add_material_currency_input_layout).Hint = _viewModel.CurrencyString;
            FindViewById<TextInputLayout>(Resource.Id.add_material_notes_input_layout).Hint = _viewModel.NotesString;
        }

        /// <summary>
        /// Async void, because it is an event handler; the view model posts the material and then
        /// returns to the job details.
        /// </summary>
        private async void SubmitButtonClick(object sender, EventArgs args)
        {
            // Arguments are positional: the currency and notes texts come before SSTL, and each
            // spinner is sent as a position rather than as a name or type id. The id is null when
            // adding.
            await _viewModel.SubmitButtonClickAsync(
                _material != null,
                CurrencyEditText.Text,
                NotesEditText.Text,
                SSTLEditText.Text,
                SupplierSpinner.SelectedItemPosition,
                QuantityEditText.Text,
                UnitPriceEditText.Text,
                QuantityTypeSpinner.SelectedItemPosition,
                _material?.Id);
        }

        private void InitializeEditableFields(GaltaZoMaterial material)
        {
            if (_viewModel.SupplierNames != null)
            {
                // IndexOf gives the position of the material's supplier name, e.g. 2 for "C" in
                // [A, B, C]. A name that is not in the list gives -1, which SetSelection receives
                // unchanged.
                SupplierSpinner.SetSelection(_viewModel.SupplierNames.IndexOf(material.PartSupplierName));
            }
            // Same mapping for the unit: the position of the quantity type whose TypesId equals
            // material.Unit, or -1 when none does.
            QuantityTypeSpinner.SetSelection(_viewModel.QuantityTypes.FindIndex(type => type.TypesId == material.Unit));

            // PartNumber fills the SSTL field and Qty fills the quantity field, both as the stored
            // strings.
            SSTLEditText.Text = material.PartNumber;
            QuantityEditText.Text = material.Qty;
            UnitPriceEditText.Text = material.UnitPrice;
            CurrencyEditText.Text = material.Currency;
            NotesEditText.Text = material.Description;
        }

        /// <summary>
        /// Null extras, a missing key (whose null string makes DeserializeObject throw) and
        /// malformed JSON all give null, which OnCreate treats as adding.
        /// </summary>
        private GaltaZoMaterial GetMaterialExtra(Bundle bundle)
        {
            if (bundle == null)
            {
                return null;
            }
            var serializedData = bundle.GetString(KeyMaterialExtra);

            try
            {
                return JsonConvert.DeserializeObject<GaltaZoMaterial>(serializedData);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Finish is not called; what back does is left to the view model's BackPressed.
        /// </summary>
        public override void OnBackPressed()
        {
            _viewModel.BackPressed();
        }
    }
}
