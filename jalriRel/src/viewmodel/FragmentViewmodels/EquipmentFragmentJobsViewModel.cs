/*
 * Lists the jobs of the equipment held in DataStorage.Storage.SelectedEquipment and opens one of
 * them. ResumeAsync replaces Jobs with the controller's result for that equipment. ListItemClick
 * maps a list position to a job in Jobs, fetches the full job, stores it as the shared
 * SelectedJob, requests its work time, materials and expenses, and then navigates to the job
 * details.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using jalriRel.controller.view;
using jalriRel.datamodel;
using jalriRel.dataproxy;
using jalriRel.Dataproxy;
using jalriRel.navigation;

namespace jalriRel.Viewmodel.FragmentViewmodels
{
    public class EquipmentFragmentJobsViewModel
    {
        private readonly ListJobsController _jobController;
        private readonly DataController _dataController;

        public ObservableCollection<GaltaZoJob> Jobs { get; private set; }

        public EquipmentFragmentJobsViewModel(ICredentialsHandler credentialsHandler)
        {
            if (credentialsHandler == null)
            {
                throw new ArgumentNullException(nameof(credentialsHandler));
            }

            _jobController = new ListJobsController(credentialsHandler);
            _dataController = new DataController(credentialsHandler);

            Jobs = new ObservableCollection<GaltaZoJob>();
        }

        public async Task ResumeAsync()
        {
            Jobs = await _jobController.GetJobsByEquipmentAsync(DataStorage.Storage.SelectedEquipment.Id);
        }

        public void NewJobButtonClick()
        {
            MaintNavigator.Navigator().NavigateCreateNewJob();
        }

        public async Task ListItemClick(int position)
        {
            // position must be a valid index into Jobs as last loaded by ResumeAsync, or the
            // indexer throws.
            DataStorage.Storage.SelectedJob = await _jobController.GetJobByIdAsync(Jobs[position].Id);

            // SelectedJob is assigned first because these three calls read its Id. They run one
            // after another, and their results are not used here.
            await _dataController.GetWorkTimeAsync(DataStorage.Storage.SelectedJob.Id);
            await _dataController.GetMaterialsAsync(DataStorage.Storage.SelectedJob.Id);
            await _dataController.GetExpensesAsync(DataStorage.Storage.SelectedJob.Id);

            MaintNavigator.Navigator().NavigateJobDetails(false);
        }
    }
}
