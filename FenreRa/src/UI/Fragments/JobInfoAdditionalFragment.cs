/*
 * Shows a job's extra expenses and materials as two lists, each with an add button, a row-tap
 * handler and shared column labels. OnCreateView builds the view model and fills both lists from
 * its current data. OnResume then awaits the view model's reload and rebuilds both lists from the
 * refreshed data. Two bindings drive a single progress bar from both loading flags. Button clicks
 * and row taps are forwarded to the view model, identified by row position.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using jalriRel.Viewmodel.FragmentViewmodels;
using FenreRa.dataproxy;
using FenreRa.UI.Components;
using FenreRa.controller.view;
using GalaSoft.MvvmLight.Helpers;

namespace FenreRa.UI.Fragments
{
    public class JobInfoAdditionalFragment : GenericViewPagerFragment
    {
        /// <summary>
        /// False until the first OnResume after view creation; later resumes call SetLoaded(true)
        /// before reloading.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Reported by BackButtonEnabled; it becomes true only at the end of OnResume, after the
        /// reload has been awaited when the fragment is added.
        /// </summary>
        private bool _backButtonEnabled;
        private ListView _expensesListView;
        private ListView _materialsListView;
        private Button _addExpensesButton;
        private Button _addMaterialsButton;
        private JobFragmentAdditionalViewModel _viewModel;
        private ProgressBar _progressIndicator;
        /// <summary>
        /// MvvmLight bindings are kept in fields so they stay referenced for the fragment's
        /// lifetime; an unreferenced binding can be garbage collected and stop updating the view.
        /// </summary>
        private Binding _progressBindingExpenses;
        private Binding _progressBindingMaterials;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.layout_job_fragment_additional, container, false);
            _initialized = false;
            _backButtonEnabled = false;
            _viewModel = new JobFragmentAdditionalViewModel(new CredentialsHandlerAndroid(Activity));

            _progressIndicator = view.FindViewById<ProgressBar>(Resource.Id.progressBar);

            view.FindViewById<TextView>(Resource.Id.additional_description_label).Text = _viewModel.DescriptionString;
            view.FindViewById<TextView>(Resource.Id.additional_sum_label).Text = _viewModel.SumString;
            // The material columns reuse the same description and sum label strings as the expense
            // columns.
            view.FindViewById<TextView>(Resource.Id.additional_material_description_label).Text = _viewModel.DescriptionString;
            view.FindViewById<TextView>(Resource.Id.additional_material_sum_label).Text = _viewModel.SumString;

            _addExpensesButton = view.FindViewById<Button>(Resource.Id.add_expense_button);
            _addExpensesButton.Click += AddExpensesButtonClick;
            _addExpensesButton.Text = _viewModel.AddExpensesString;
            _addMaterialsButton = view.FindViewById<Button>(Resource.Id.add_material_button);
            _addMaterialsButton.Click += AddMaterialsButtonClick;
            _addMaterialsButton.Text = _viewModel.AddMaterialString;
            _expensesListView = view.FindViewById<ListView>(Resource.Id.additional_expense_list);
            _materialsListView = view.FindViewById<ListView>(Resource.Id.additional_material_list);

            _expensesListView.ItemClick += ExpensesListItemClick;
            _materialsListView.ItemClick += MaterialsListItemClick;

            // Fills the lists with whatever the new view model holds before any reload; OnResume
            // refreshes them after ResumeAsync.
            InitializeExpensesList();
            InitializeMaterialsList();

            // Both bindings compute the same OR, so the bar stays visible while either list loads;
            // for example, expenses finished (false) and materials still loading (true) keeps it
            // visible.
            _progressBindingExpenses = this.SetBinding(() => _viewModel.IsLoadingExpenses)
                .WhenSourceChanges(() =>
                {
                    _progressIndicator.Visibility = BooleanToVisibilityConverter.Convert(_viewModel.IsLoadingExpenses || _viewModel.IsLoadingMaterials);
                });

            _progressBindingMaterials = this.SetBinding(() => _viewModel.IsLoadingMaterials)
                .WhenSourceChanges(() =>
                {
                    _progressIndicator.Visibility = BooleanToVisibilityConverter.Convert(_viewModel.IsLoadingExpenses || _viewModel.IsLoadingMaterials);
                });

            return view;
        }

        public override async void OnResume()
        {
            base.OnResume();
            // Skips the reload and list rebuild when the fragment is not attached to an activity.
            if (IsAdded)
            {
                if (!_initialized)
                {
                    _initialized = true;
                }
                else
                {
                    SetLoaded(true);
                }
                await _viewModel.ResumeAsync();
                // Runs after the await, so the lists show the data that ResumeAsync just loaded.
                UpdateView();
            }
            _backButtonEnabled = true;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Removes the handlers OnCreateView attached, so the discarded views stop holding
            // references to this fragment.
            _expensesListView.ItemClick -= ExpensesListItemClick;
            _materialsListView.ItemClick -= MaterialsListItemClick;
            _addExpensesButton.Click -= AddExpensesButtonClick;
            _addMaterialsButton.Click -= AddMaterialsButtonClick;
        }

        private void AddExpensesButtonClick(object sender, System.EventArgs args)
        {

            _viewModel.AddExpenseButtonClick();
        }

        private void AddMaterialsButtonClick(object sender, System.EventArgs args)
        {
            _viewModel.AddMaterialButtonClick();
        }

        private void UpdateView()
        {
            InitializeExpensesList();
            InitializeMaterialsList();
        }

        /// <summary>
        /// A new adapter is built on each call from the view model's current Expenses, replacing
        /// the previous one rather than updating it in place.
        /// </summary>
        private void InitializeExpensesList()
        {
            ArrayTwoStringAdapter adapter = new ArrayTwoStringAdapter(Activity, _viewModel.Expenses);
            _expensesListView.Adapter = adapter;
            adapter.NotifyDataSetChanged();
        }

        private void InitializeMaterialsList()
        {
            ArrayTwoStringAdapter adapter = new ArrayTwoStringAdapter(Activity, _viewModel.Materials);
            _materialsListView.Adapter = adapter;
            adapter.NotifyDataSetChanged();
        }

        private void ExpensesListItemClick(object sender, AdapterView.ItemClickEventArgs args)
        {
            // The tapped row's position is passed on as an index into the view model's expense
            // data.
            _viewModel.ExpenseListItemClick(args.Position);
        }

        private void MaterialsListItemClick(object sender, AdapterView.ItemClickEventArgs args)
        {
            _viewModel.MaterialListItemClick(args.Position);
        }

        public bool BackButtonEnabled()
        {
            return _backButtonEnabled;
        }
    }
}
