/*
 * View model for a screen with two job views. The first is a flat list of queued jobs in Items.
 * The second is an organisation tree in ExpandableItems, with each organisation holding its own
 * jobs. Both lists are filled lazily the first time the view appears, and they are reloaded by the
 * refresh button. ResumeAsync builds the tree from the organisation lists in Storage: it fetches
 * jobs organisation by organisation, sets the Show, IsOpen and IsExpanded flags, and republishes a
 * new collection as it goes. Pause replaces the cancellation sources, and
 * Storage.IsBackButtonDisabled is set around loads and navigation.
 */
using System;
using GalaSoft.MvvmLight;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalriRel.controller.view;
using jalriRel.dataproxy;
using jalriRel.datamodel;
using jalriRel.Datamodel;
using jalriRel.Dataproxy;
using jalriRel.Resources;
using Newtonsoft.Json;
using static jalriRel.dataproxy.DataStorage;
using GalaSoft.MvvmLight.Command;

namespace jalriRel.Viewmodel.FragmentViewmodels
{
    public class MainMenuJobFragmentViewModel:ViewModelBase
    {
        public String MyJobsString => AppResources.MyJobs;
        public String AllJobsString => AppResources.AllJobs;
        public String DescriptionString => AppResources.Description;
        public String StatusString => AppResources.Status;
        public String TypeString => AppResources.Type;
        public String CreatedString => AppResources.Created;
        public String NoItemsFoundString => AppResources.NoDataToDisplay;

        private readonly ListJobsController _controller;
        private readonly DataController _dataController;
        private readonly navigation.INavigation _navigationService;

        private bool _isLoadingAllJobs;
        private CancellationTokenSource _openJobsCts;
        private CancellationTokenSource _myJobsCts;
        private bool _isLoadingMyJobs;
        private bool _isOpenJobsSelected;
        private List<GaltaZoJob> _items;
        private ObservableCollection<GaltaZoOrganisation> _expandableItems;

        private GaltaZoOrganisation _rootOrganisation;
        private List<GaltaZoOrganisation> _rootOrganisations;
        private List<GaltaZoOrganisation> _customerOrgs;

        public bool IsLoadingAllJobs
        {
            get
            {
                return _isLoadingAllJobs;
            }

            set
            {
                _isLoadingAllJobs = value;
                RaisePropertyChanged("IsLoadingAllJobs");
            }
        }

        public bool IsLoadingMyJobs
        {
            get { return _isLoadingMyJobs; }
            set
            {
                _isLoadingMyJobs = value;
                RaisePropertyChanged("IsLoadingMyJobs");
            }
        }

        /// <summary>
        /// Also raises both loading flags so bindings that combine the selected tab with a loading
        /// state re-evaluate when the tab switches.
        /// </summary>
        public bool IsOpenJobsSelected
        {
            get { return _isOpenJobsSelected; }
            set
            {
                _isOpenJobsSelected = value;
                RaisePropertyChanged("IsOpenJobsSelected");
                RaisePropertyChanged("IsLoadingMyJobs");
                RaisePropertyChanged("IsLoadingAllJobs");
            }
        }

        public List<GaltaZoJob> Items
        {
            get { return _items; }
            set
            {
                if (value != _items)
                {
                    _items = value;
                    RaisePropertyChanged("Items");
                }
            }
        }

        public ObservableCollection<GaltaZoOrganisation> ExpandableItems
        {
            get { return _expandableItems; }
            set
            {
                if (value != _expandableItems)
                {
                    _expandableItems = value;
                    RaisePropertyChanged("ExpandableItems");
                }
            }
        }

        /// <summary>
        /// Both controllers share the same credentials handler. Items and ExpandableItems start
        /// empty, which is what makes OnViewAppear and OpenJobsButtonClick perform their first
        /// load.
        /// </summary>
        public MainMenuJobFragmentViewModel(ICredentialsHandler credentialsHandler, navigation.INavigation navigationService)
        {
            if (credentialsHandler == null)
            {
                throw new ArgumentNullException("credentialsHandler");
            }
            if (navigationService == null)
            {
                throw new ArgumentNullException("navigationService");
            }
            _controller = new ListJobsController(credentialsHandler);
            _dataController = new DataController(credentialsHandler);
            _navigationService = navigationService;

            Items = new List<GaltaZoJob>();
            ExpandableItems = new ObservableCollection<GaltaZoOrganisation>();
            _openJobsCts = new CancellationTokenSource();
            _myJobsCts = new CancellationTokenSource();
        }

        /// <summary>
        /// Loads only what is still empty. Queued jobs are copied from Storage.QueuedJobs when that
        /// list has entries and fetched otherwise. Any exception from building the tree, including
        /// cancellation after Pause, is swallowed, and the loading flag is reset.
        /// </summary>
        public async Task OnViewAppear()
        {
            Storage.IsBackButtonDisabled = true;
            if (Items.Count == 0)
            {
                if (Storage.QueuedJobs.Count == 0) 
                {
                    await GetJobsAsync();
                }
                else
                {
                    Items = new List<GaltaZoJob>(Storage.QueuedJobs);
                }
            }
            if (ExpandableItems.Count == 0)
            {
                try
                {
                    await ResumeAsync(false, _openJobsCts.Token);
                }
                catch (Exception)
                {
                    IsLoadingAllJobs = false;
                }
            }
            Storage.IsBackButtonDisabled = false;
        }

        /// <summary>
        /// The loading flag brackets the fetch so the queued-jobs view shows progress while it
        /// waits.
        /// </summary>
        private async Task GetJobsAsync()
        {
            IsLoadingMyJobs = true;
            Items = await _controller.GetQueuedJobsAsync();
            IsLoadingMyJobs = false;
        }

		/// <summary>
		/// Takes the first organisation without a ParentOrg as the root, so Storage must hold one.
		/// Its direct children that are neither external nor of subtype customer_root become the
		/// internal top-level groups.
		/// </summary>
		private void InitRootOrg()
		{
			_rootOrganisation = Storage.LeveledJobOrganisations.FirstOrDefault(x => x.ParentOrg == null);
            _rootOrganisations = new List<GaltaZoOrganisation>();
            foreach (GaltaZoOrganisation org in Storage.LeveledJobOrganisations)
            {
                if (org.ParentOrgId == _rootOrganisation.Id && !org.IsExternal && org.SubType != "customer_root")
                {
                    _rootOrganisations.Add(org);
                }
            }
        }

        private void InitCustomerOrgs()
        {
            _customerOrgs = Storage.JobCustomerOrganisations;
        }

		/// <summary>
		/// Builds the tree in two passes: first the internal organisations under the root, then the
		/// customer organisations. The token is checked before each organisation, so a cancel stops
		/// it between fetches by throwing OperationCanceledException.
		/// </summary>
		public async Task ResumeAsync(bool refresh, CancellationToken token)
		{
			IsLoadingAllJobs = true;
			InitRootOrg();
            InitCustomerOrgs();
			// The root stays expanded but hidden, so its children appear as the top level.
			_rootOrganisation.IsExpanded = true;
			_rootOrganisation.Show = false;
			_rootOrganisation.IsParent = false;
			ExpandableItems = GetAssembledOrgList();
			RaisePropertyChanged("ExpandableItems");

			foreach (var org in _rootOrganisations)
			{
				token.ThrowIfCancellationRequested();
				// Jobs are fetched only when an organisation has none yet or when refresh is set.
				// Otherwise the cached jobs are reused.
				if (org.Jobs.Count == 0 || refresh)
				{
					org.Jobs = await _controller.GetJobsByOrgAsync(org.Id);
				}
				if (org.Jobs.Count == 0)
				{
					org.Show = false;
				}
				else
				{
					// Level is a string parsed per check, so a non-numeric level throws
					// FormatException, which callers catch. Level 1 groups are shown collapsed,
					// and deeper ones are hidden but marked open.
					if (int.Parse(org.Level) == 1)
					{
						org.IsExpanded = false;
						org.Show = true;
						org.IsOpen = true;
					}
					else if (int.Parse(org.Level) > 1)
					{
						org.Show = false;
						org.IsOpen = true;
					}
					// Republishing after each organisation with jobs lets the tree fill in
					// incrementally.
					ExpandableItems = GetAssembledOrgList();
					RaisePropertyChanged("ExpandableItems");
				}
			}


			// Reorders the customer list to put the customer root first, then its direct children,
			// then the rest in their previous order. Example: [A(child of R), R, B, C(child of R)]
			// yields lvl2 [A, C], then [R, B], and finally [R, A, C, B].
			var customerRootOrg = _customerOrgs.FirstOrDefault(x => x.SubType == "customer_root");

			var lvl2Orgs = _customerOrgs.Where(x=> x.ParentOrgId == customerRootOrg?.Id).ToList();
			_customerOrgs.RemoveAll(x => x.ParentOrgId == customerRootOrg?.Id);
			if(_customerOrgs.Remove(customerRootOrg))
			{
				_customerOrgs.Insert(0, customerRootOrg);
			}
			
			int index = 1;
			foreach(var org in lvl2Orgs)
			{
				_customerOrgs.Insert(index, org);
				++index;
			}
				// Unlike the internal pass, this ignores refresh and fetches only for
				// organisations with no jobs. The customer root itself is never fetched.
				for (int i = 0; i < _customerOrgs.Count; i++)
				{
					token.ThrowIfCancellationRequested();
					var selectedOrg = _customerOrgs[i];
					if (selectedOrg.Jobs.Count == 0 && selectedOrg.SubType!= "customer_root")
					{
						selectedOrg.Jobs = await _controller.GetJobsByOrgAsync(selectedOrg.Id, false);
					}
					if (selectedOrg.Jobs.Count == 0)
					{
						// An organisation without jobs is hidden, except the customer root, which
						// stays visible as the heading of the customer section.
						if (selectedOrg.SubType != "customer_root")
						{
							selectedOrg.Show = false;
						}
                        else
                        {
                            selectedOrg.Show = true;
                        }
					}
						else
					{
						// Showing a level 1 customer organisation also expands its parent so it is
						// reachable.
						if (int.Parse(selectedOrg.Level) == 1 && selectedOrg.SubType != "customer_root")
						{
							selectedOrg.Show = true;
							selectedOrg.IsOpen = false;
							selectedOrg.IsExpanded = false;
							if(selectedOrg.ParentOrg != null)
							{
								selectedOrg.ParentOrg.IsExpanded = true;
							}
						}
						// Direct children of the customer root are shown collapsed. Level 2
						// organisations under another parent, and anything deeper, are hidden but
						// open.
						if (int.Parse(selectedOrg.Level) == 2 && selectedOrg.ParentOrgId == customerRootOrg?.Id)
						{
							selectedOrg.Show = true;
							selectedOrg.IsOpen = false;
							selectedOrg.IsExpanded = false;
						}
						else if (int.Parse(selectedOrg.Level) == 2  && selectedOrg.ParentOrgId != customerRootOrg?.Id)
						{
							selectedOrg.Show = false;
							selectedOrg.IsOpen = true;
						}
						if (int.Parse(selectedOrg.Level) > 2)
						{
							selectedOrg.Show = false;
							selectedOrg.IsOpen = true;
						}
					}
				}

			// Repeats the same reordering after the fetch loop. The list is republished once per
			// level 2 organisation, so if there are none, the last published tree is from before
			// this pass.
			lvl2Orgs = _customerOrgs.Where(x => x.ParentOrgId == customerRootOrg?.Id).ToList();
			_customerOrgs.RemoveAll(x => x.ParentOrgId == customerRootOrg?.Id);
			if (_customerOrgs.Remove(customerRootOrg))
			{
				_customerOrgs.Insert(0, customerRootOrg);
			}
			index = 1;
			foreach (var org in lvl2Orgs)
			{
				_customerOrgs.Insert(index, org);
				++index;
				ExpandableItems = GetAssembledOrgList();
				RaisePropertyChanged("ExpandableItems");
			}

			IsLoadingAllJobs = false;
		}


		/// <summary>
		/// Cancels both sources and swaps in fresh ones, so later loads get tokens that are not
		/// already cancelled.
		/// </summary>
		public void Pause()
		{
			_openJobsCts.Cancel();
			_openJobsCts = new CancellationTokenSource();
			_myJobsCts.Cancel();
			_myJobsCts = new CancellationTokenSource();
		}

		/// <summary>
		/// Index 0 is a hidden, empty placeholder, followed by the root, the internal groups and
		/// the customer organisations. Group indices from the view count these leading entries.
		/// </summary>
		private ObservableCollection<GaltaZoOrganisation> GetAssembledOrgList()
		{
			List<GaltaZoOrganisation> organisations = new List<GaltaZoOrganisation>();
			GaltaZoOrganisation org = new GaltaZoOrganisation();
			org.Show = false;
			organisations.Add(org);
			organisations.Add(_rootOrganisation);
			organisations.AddRange(_rootOrganisations);
			organisations.AddRange(_customerOrgs);

			return new ObservableCollection<GaltaZoOrganisation>(organisations);
		}

		/// <summary>
		/// groupIndex addresses ExpandableItems directly, placeholder and root included. The chosen
		/// job is handed to the details page through Storage.SelectedJob.
		/// </summary>
		public void ChildItemClick(int groupIndex, int childIndex)
		{
			Storage.IsBackButtonDisabled = true;
			Storage.SelectedJob = ExpandableItems[groupIndex].Jobs[childIndex];
			_navigationService.NavigateJobDetails(false);
		}

		public void ListItemClick(int index)
		{
			Storage.IsBackButtonDisabled = true;
			Storage.SelectedJob = Items[index];
			_navigationService.NavigateJobDetails(false);
		}

		/// <summary>
		/// Selects the tree tab and builds the tree only if it is still empty. The list is
		/// reassembled afterwards in either case.
		/// </summary>
		public async Task OpenJobsButtonClick()
		{
			IsOpenJobsSelected = true;
			Storage.IsBackButtonDisabled = true;
			if (ExpandableItems.Count == 0)
			{
				try
				{
					await ResumeAsync(false, _openJobsCts.Token);
				}
				catch (Exception)
				{
					IsLoadingAllJobs = false;
				}
			}
			ExpandableItems = GetAssembledOrgList();
			Storage.IsBackButtonDisabled = false;
		}

		public void QueuedJobsButtonClick()
		{
			IsOpenJobsSelected = false;
		}
		public void NewJobButtonClick()
		{
			_navigationService.NavigateNewJob();
		}

		public void SettingsButtonClick()
		{
			_navigationService.NavigateSettings();
		}

        /// <summary>
        /// For the queued tab, pending work is cancelled and the jobs are cleared and refetched.
        /// For the tree tab, the tree data is reloaded through the data controller, and every
        /// group's jobs are cleared so the following ResumeAsync fetches all of them again.
        /// </summary>
        public async Task RefreshButtonClick()
		{
			if (!IsOpenJobsSelected)
			{
				_myJobsCts.Cancel();
				_myJobsCts = new CancellationTokenSource();
				Items.Clear();
				IsLoadingMyJobs = true;
                Items = await _controller.GetQueuedJobsAsync();
				IsLoadingMyJobs = false;
			}
			else
			{
				_openJobsCts.Cancel();
				_openJobsCts = new CancellationTokenSource();
				IsLoadingAllJobs = true;
                await _dataController.GetJobTreeDataAsync();
				        
				foreach (var item in ExpandableItems)
				{
					// Clearing matters for customer organisations, which are fetched only when
					// their job list is empty.
					item.Jobs.Clear();
				}
				RaisePropertyChanged("ExpandableItems");
				try
				{
					await ResumeAsync(true, _openJobsCts.Token);
				}
				catch (Exception)
				{
					IsLoadingAllJobs = false;
				}
			}
		}

    }
}
