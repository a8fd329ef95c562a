/*
 * Loads and shows the work times of the job selected in DataStorage, and routes list and add
 * clicks to the navigator. ResumeAsync raises the loading flag and disables the back button in
 * DataStorage, then awaits the work time fetch. It stores the result on SelectedJob and rebuilds a
 * description/duration pair list for the view. Both flags are reset only when the fetch returns
 * without throwing. A null fetch result replaces the job's previous work times and leaves the
 * displayed list empty.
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
    public class JobFragmentGeneralViewModel : ViewModelBase
    {
        private readonly DataController _controller;
        private bool _isLoadingWorkTimes;


        public JobFragmentGeneralViewModel (ICredentialsHandler credentialsHandler)
        {
            if (credentialsHandler == null)
            {
                throw new ArgumentNullException(nameof(credentialsHandler));
            }

            _controller = new DataController(credentialsHandler);
            
            // Captured once at construction; ResumeAsync loads work times for whichever job this
            // property holds.
            SelectedJob = DataStorage.Storage.SelectedJob;
            WorkTimes = new List<KeyValuePair<string, string>>();
        }

        public async Task ResumeAsync()
        {
            IsLoadingWorkTimes = true;
            DataStorage.Storage.IsBackButtonDisabled = true; // To prevent user action during background action
            SelectedJob.Worktimes = await _controller.GetWorkTimeAsync(SelectedJob.Id);
            DataStorage.Storage.Worktimes.OrderBy(worktime => worktime.Created);
            // Cleared before the null check, so a null result empties the list instead of keeping
            // the previous entries.
            WorkTimes.Clear();
            if (SelectedJob.Worktimes != null)
            {
                WorkTimes.AddRange(
                    SelectedJob.Worktimes.Select(v => new KeyValuePair<string, string>(v.Description, v.Duration)));
            }
            DataStorage.Storage.IsBackButtonDisabled = false;
            IsLoadingWorkTimes = false;
        }

        public void AddWorktimeButtonClick()
        {
            MaintNavigator.Navigator().NavigateAddWorkTime(null);
        }

        /// <summary>
        /// Any exception from the lookup or the navigation is swallowed, so a stale or out of range
        /// position does nothing.
        /// </summary>
        public void ListItemClick(int position)
        {
            try
            {
                MaintNavigator.Navigator().NavigateAddWorkTime(SelectedJob.Worktimes[position]);
            }
            catch (Exception)
            {
                // Item does not exist
            }
        }

        public string AssetNameString => AppResources.Asset;
        public string NameString => AppResources.Name;
        public string DateString => AppResources.Date;
        public string TypeString => AppResources.Type;
        public string PriorityString => AppResources.Priority;
        public string DescriptionString => AppResources.Description;
        public string DurationString => AppResources.Duration;
        public string AddWorktimeString => AppResources.AddWorktime;
        /// <summary>
        /// Has a public setter, but only the constructor assigns it here.
        /// </summary>
        public GaltaZoJob SelectedJob { get; set; }
        public List<KeyValuePair<string, string>> WorkTimes { get; private set; }
        public bool IsLoadingWorkTimes {
            get { return _isLoadingWorkTimes; }
            set
            {
                _isLoadingWorkTimes = value;
                RaisePropertyChanged(nameof(IsLoadingWorkTimes));
            }
        }
    }
}
