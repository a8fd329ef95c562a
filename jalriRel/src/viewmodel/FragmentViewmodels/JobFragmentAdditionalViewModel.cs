/*
 * Loads and shows the expenses and materials of the job selected in DataStorage, and routes list
 * and add clicks to the navigator. ResumeAsync fetches expenses first and materials second. Each
 * result is written back onto SelectedJob and turned into a description/amount pair list for the
 * view, with a loading flag raised around each fetch. Materials and Expenses are refilled in
 * place, so the instances created in the constructor are kept, but no change notification is
 * raised for their contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using jalriRel.controller.view;
using jalriRel.datamodel;
using jalriRel.dataproxy;
using jalriRel.Dataproxy;
using jalriRel.navigation;
using jalriRel.Resources;

namespace jalriRel.Viewmodel.FragmentViewmodels
{
    public class JobFragmentAdditionalViewModel : ViewModelBase
    {
        private readonly DataController _controller;
        private bool _isLoadingExpenses;
        private bool _isLoadingMaterials;

        public JobFragmentAdditionalViewModel (ICredentialsHandler credentialsHandler)
        {
            if (credentialsHandler == null)
            {
                throw new ArgumentNullException(nameof(credentialsHandler));
            }

            _controller = new DataController(credentialsHandler);

            // Captured once, so a later change to DataStorage's selected job does not change which
            // job this instance loads.
            SelectedJob = DataStorage.Storage.SelectedJob;
            // Created empty so the view can bind before ResumeAsync fills them.
            Materials = new List<KeyValuePair<string, string>>();
            Expenses = new List<KeyValuePair<string, string>>();
        }

        public async Task ResumeAsync()
        {
            IsLoadingExpenses = true;

            SelectedJob.ExpensesList = await _controller.GetExpensesAsync(SelectedJob.Id) ?? SelectedJob.ExpensesList;
            // On a null result the job's list and the displayed list keep their previous entries.
            if (SelectedJob.ExpensesList != null)
            {
                Expenses.Clear();
                Expenses.AddRange(SelectedJob.ExpensesList.Select(t => new KeyValuePair<string, string>(t.Description, t.Sum)));
            }

            // The expenses flag is cleared before the materials fetch starts, so at most one
            // loading flag is true at a time.
            IsLoadingExpenses = false;
            IsLoadingMaterials = true;

            // As with expenses, a null result keeps the job's previous materials list and the
            // displayed entries.
            SelectedJob.MaterialsList = await _controller.GetMaterialsAsync(SelectedJob.Id) ?? SelectedJob.MaterialsList;
            if (SelectedJob.MaterialsList != null)
            {
                Materials.Clear();
                Materials.AddRange(
                    SelectedJob.MaterialsList.Select(t => new KeyValuePair<string, string>(t.Description, t.TotalPrice)));
            }

            IsLoadingMaterials = false;
        }

        public void AddExpenseButtonClick()
        {
            // Passes no item, unlike the list item clicks, which pass the entry at the tapped
            // position.
            MaintNavigator.Navigator().NavigateAddExpenses(null);
        }

        public void AddMaterialButtonClick()
        {
            MaintNavigator.Navigator().NavigateAddMaterials(null);
        }

        /// <summary>
        /// The position indexes SelectedJob.MaterialsList, which a failed load leaves as it was, so
        /// it matches the Materials list.
        /// </summary>
        public void MaterialListItemClick(int position)
        {
            MaintNavigator.Navigator().NavigateAddMaterials(SelectedJob.MaterialsList[position]);
        }

        /// <summary>
        /// Indexes ExpensesList the same way MaterialListItemClick indexes MaterialsList; nothing
        /// here catches an out of range position.
        /// </summary>
        public void ExpenseListItemClick(int position)
        {
            MaintNavigator.Navigator().NavigateAddExpenses(SelectedJob.ExpensesList[position]);
        }

        public string AddMaterialString => AppResources.AddMaterials;
        public string DescriptionString => AppResources.Description;
        public string SumString => AppResources.Sum;
        public string AddExpensesString => AppResources.AddExpenses;
        public GaltaZoJob SelectedJob { get; }
        public List<KeyValuePair<string, string>> Materials { get; private set; }
        public List<KeyValuePair<string, string>> Expenses { get; private set; }
        public bool IsLoadingExpenses
        {
            get { return _isLoadingExpenses; }
            set
            {
                _isLoadingExpenses = value;
                RaisePropertyChanged(nameof(IsLoadingExpenses));
            }
        }
        public bool IsLoadingMaterials {
            get { return _isLoadingMaterials; }
            set
            {
                _isLoadingMaterials = value;
                RaisePropertyChanged(nameof(IsLoadingMaterials));
            }
        }
    }
}
