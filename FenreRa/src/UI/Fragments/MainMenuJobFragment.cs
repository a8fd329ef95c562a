/*
 * Shows two job lists on one page: an expandable list of organisations and their jobs (all/open
 * jobs), and a flat list of the user's own queued jobs. The two toggle buttons decide which list
 * UpdateView shows. MvvmLight bindings watch the view model. Loading flags show the progress bar
 * only when they belong to the selected list, and changes to ExpandableItems or Items call
 * UpdateView, which refills both adapters from the view model. Resume runs whenever the pager
 * marks the page visible: it awaits OnViewAppear and then re-expands the groups flagged as
 * expanded. Search text filters only the adapter of the list that is currently visible.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Java.Util;
using jalriRel.Datamodel;
using jalriRel.Viewmodel.FragmentViewmodels;
using FenreRa.controller.view;
using FenreRa.dataproxy;
using FenreRa.UI.Components;
using jalriRel.dataproxy;
using jalriRel.navigation;
using Android.Widget;
using Android.Text;
using Android.OS;
using Android.Views;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Helpers;
using jalriRel.datamodel;

namespace FenreRa.UI.Fragments
{
    public class MainMenuJobFragment : GenericViewPagerFragment
    {
        /// <summary>
        /// Only decides whether Resume calls SetLoaded(true). Unlike the equipment fragment, the
        /// data refresh in Resume runs on every call.
        /// </summary>
        private bool _initialized;
        private Button _btnOpenJobs, _btnQueuedJobs;
        private ImageButton _btnNewJob, _btnSettings, _btnRefresh, _searchButton;
        private EditText _searchEditText;
        
        private TextView _noItemsFoundTextView;

        private ArrayExpandableJobListAdapter _adapter;
        private ArrayJobAdapter _myJobAdapter;
        private ExpandableListView _jobListView;
        private ListView _myJobListView;

        private CredentialsHandlerAndroid _credentialsHandler;
        private INavigation _navigationService;
        private MainMenuJobFragmentViewModel _viewModel;
        
        /// <summary>
        /// Kept in fields so that OnDestroyView can detach each binding together with the click
        /// handlers.
        /// </summary>
        private Binding _allJobsProgressBinding, _myJobsProgressBinding, _organisationsBinding, _myJobsBinding;

        private ProgressBar ProgressIndicator { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _credentialsHandler = new CredentialsHandlerAndroid(Activity);
            // Reapplies the stored language before the navigation service and view model are
            // constructed.
            _credentialsHandler.SetLanguage(_credentialsHandler.GetLanguage());

            _navigationService = new MaintNavigatorAndroid(Activity);
            _viewModel = new MainMenuJobFragmentViewModel(_credentialsHandler, _navigationService);

            var view = inflater.Inflate(Resource.Layout.MainMenuJobFragment, container, false);
            _initialized = false;

            _jobListView = view.FindViewById<ExpandableListView>(Resource.Id.jobListView);
            // Both adapters start with empty collections; UpdateView fills them from the view
            // model's collections.
            _adapter = new ArrayExpandableJobListAdapter(_viewModel, new ObservableCollection<GaltaZoOrganisation>(), Activity);
            
            _jobListView.SetAdapter(_adapter);
            _adapter.NotifyDataSetChanged();
            
            _myJobListView = view.FindViewById<ListView>(Resource.Id.myJobsList);
            _myJobAdapter = new ArrayJobAdapter(_viewModel, Activity, new ObservableCollection<GaltaZoJob>());
            _myJobListView.Adapter = _myJobAdapter;

            _btnOpenJobs = view.FindViewById<Button>(Resource.Id.buttonOpenJobs);
            _btnOpenJobs.Text = _viewModel.AllJobsString;

            _btnQueuedJobs = view.FindViewById<Button>(Resource.Id.buttonMyJobs);
            _btnQueuedJobs.Text = _viewModel.MyJobsString;
            _btnNewJob = view.FindViewById<ImageButton>(Resource.Id.buttonNewJob);
            
            _btnRefresh = view.FindViewById<ImageButton>(Resource.Id.buttonRefresh);
            _btnSettings = view.FindViewById<ImageButton>(Resource.Id.buttonSettings);

            _searchEditText = view.FindViewById<EditText>(Resource.Id.filterTextField);
            _searchButton = view.FindViewById<ImageButton>(Resource.Id.searchButton);
            _noItemsFoundTextView = view.FindViewById<TextView>(Resource.Id.no_items_found);
            _noItemsFoundTextView.Text = _viewModel.NoItemsFoundString;

            _searchButton.Click += SearchButtonClick;
            _searchEditText.TextChanged += SearchTextChanged;
            _btnOpenJobs.Click += OpenJobsButtonClick;
            _btnQueuedJobs.Click += QueuedButtonClick;
            _btnNewJob.Click += NewJobButtonClick;
            _btnRefresh.Click += RefreshButtonClick;
            _btnSettings.Click += SettingsButtonClick;
            _jobListView.GroupClick += ExpandableListItemClick;
            _jobListView.ChildClick += ChildItemClick;
            _myJobListView.ItemClick += ListItemClick;

            // Selected state on the two buttons is what UpdateView and RefreshButtonClick read to
            // tell which list is active.
            _btnOpenJobs.Selected = _viewModel.IsOpenJobsSelected;
            _btnQueuedJobs.Selected = !_viewModel.IsOpenJobsSelected;

            ProgressIndicator = view.FindViewById<ProgressBar>(Resource.Id.progressBar);

            _allJobsProgressBinding = this.SetBinding(() => _viewModel.IsLoadingAllJobs).WhenSourceChanges(() =>
            {
                // Example: if IsLoadingAllJobs is true while "my jobs" is selected, the condition
                // is false and the progress bar is hidden.
                ProgressIndicator.Visibility = BooleanToVisibilityConverter.Convert(_viewModel.IsLoadingAllJobs && _viewModel.IsOpenJobsSelected);
            });

            _myJobsProgressBinding = this.SetBinding(() => _viewModel.IsLoadingMyJobs).WhenSourceChanges(() =>
            {
                ProgressIndicator.Visibility = BooleanToVisibilityConverter.Convert(_viewModel.IsLoadingMyJobs && !_viewModel.IsOpenJobsSelected);
            });

            // Any change to either collection refreshes the visible list and both adapters.
            _organisationsBinding = this.SetBinding(()=> _viewModel.ExpandableItems).WhenSourceChanges(UpdateView);
            _myJobsBinding = this.SetBinding(() => _viewModel.Items).WhenSourceChanges(UpdateView);
            
            // Not awaited, so OnCreateView returns the view while the first load continues;
            // UpdateView runs when the load finishes.
            initialOpenJobsRefresh();
            
            return view;
        }

        public override bool UserVisibleHint
        {
            get => base.UserVisibleHint;
            // The setter triggers Resume each time the pager marks this page visible, not only on
            // Android lifecycle resume.
            set
            {
                base.UserVisibleHint = value;
                if (value)
                {
                    Resume();
                }
            }
        }

        public async void Resume()
        {
            if (_initialized)
            {
                SetLoaded(true);
            }
            else
            {
                _initialized = true;
            }

            // The visibility hint can be set before OnCreateView has created the view model, hence
            // the null check.
            if (_viewModel != null)
            {
                await _viewModel.OnViewAppear();
                // Group expansion lives in the organisation objects, so groups are re-expanded on
                // the list view after the view model has reloaded.
                ExpandExpanded();

                //update list
                UpdateView();
            }
        }

        public override void OnPause()
        {
            base.OnPause();
            _viewModel.Pause();
        }

        /// <summary>
        /// Only expands groups; groups whose IsExpanded is false are left in whatever state the
        /// list view has.
        /// </summary>
        private void ExpandExpanded()
        {
            foreach (var org in _viewModel.ExpandableItems)
            {
                if (org.IsExpanded)
                {
                    _jobListView.ExpandGroup(_viewModel.ExpandableItems.IndexOf(org));
                }
            }
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            _searchButton.Click -= SearchButtonClick;
            _searchEditText.TextChanged -= SearchTextChanged;
            _btnOpenJobs.Click -= OpenJobsButtonClick;
            _btnQueuedJobs.Click -= QueuedButtonClick;
            _btnNewJob.Click -= NewJobButtonClick;
            _btnRefresh.Click -= RefreshButtonClick;
            _btnSettings.Click -= SettingsButtonClick;
            _jobListView.GroupClick -= ExpandableListItemClick;
            _jobListView.ChildClick -= ChildItemClick;
            _myJobListView.ItemClick -= ListItemClick;
            _allJobsProgressBinding.Detach();
            _myJobsProgressBinding.Detach();
            _organisationsBinding.Detach();
            _myJobsBinding.Detach();
        }

        //opens the search textbox and closes it again
        private void SearchButtonClick(object obj, EventArgs args)
        {
            // Toggles the search field. Showing it focuses the field and requests the soft
            // keyboard; hiding it clears the text first.
            if (_searchEditText.Visibility == ViewStates.Gone)
            {
                _searchEditText.Visibility = ViewStates.Visible;
                _searchButton.Selected = true;
                _searchEditText.RequestFocus();

                ((Android.Views.InputMethods.InputMethodManager) Activity.GetSystemService(Context.InputMethodService)).ShowSoftInput(_searchEditText, Android.Views.InputMethods.ShowFlags.Implicit);
            }
            else
            {
                // Setting Text raises TextChanged, so the visible list is filtered with an empty
                // string before the field is hidden.
                _searchEditText.Text = "";
                _searchEditText.Visibility = ViewStates.Gone;
                _searchButton.Selected = false;

                ((Android.Views.InputMethods.InputMethodManager) Activity.GetSystemService(Context.InputMethodService)).HideSoftInputFromWindow(_searchEditText.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.ImplicitOnly);
            }
        }

        //applies the search filter for the visible list
        private void SearchTextChanged(object obj, TextChangedEventArgs args)
        {
            // IsOpenJobsSelected chooses which single adapter gets the filter.
            if (_viewModel.IsOpenJobsSelected)
            {
                _adapter.Filter(_searchEditText.Text);
                _adapter.NotifyDataSetChanged();
            }
            else
            {
                _myJobAdapter.Filter(_searchEditText.Text);
                _myJobAdapter.NotifyDataSetChanged();
            }
        }

        private void NewJobButtonClick(object obj, System.EventArgs args)
        {
            _viewModel.NewJobButtonClick();
        }

        //open jobs filter clicked
        private async void OpenJobsButtonClick(object obj, EventArgs args)
        {
            // The buttons are switched before the await so that the first UpdateView shows the
            // expandable list at once. The second UpdateView shows the loaded data.
            _btnOpenJobs.Selected = true;
            _btnQueuedJobs.Selected = false;
            
            UpdateView();

            await _viewModel.OpenJobsButtonClick();
            UpdateView();
        }

        //my jobs filter clicked
        private void QueuedButtonClick(object obj, EventArgs args)
        {
            // The view model decides the selection here, and the buttons are then synced from
            // IsOpenJobsSelected.
            _viewModel.QueuedJobsButtonClick();

            _btnOpenJobs.Selected = _viewModel.IsOpenJobsSelected;
            _btnQueuedJobs.Selected = !_viewModel.IsOpenJobsSelected;

            UpdateView();
        }

        //load all jobs on initialize
        private async void initialOpenJobsRefresh()
        {
            await _viewModel.RefreshButtonClick();
            UpdateView();
        }

        //refresh clicked
        private async void RefreshButtonClick(object obj, EventArgs args)
        {
            // The back button stays disabled while the reload runs. Only the visible list's
            // adapter is cleared first, so its old rows disappear during loading.
            DataStorage.Storage.IsBackButtonDisabled = true;

            if (_btnOpenJobs.Selected)
            {
                _adapter.Clear();
                _adapter.NotifyDataSetChanged();
            }
            else
            {
                _myJobAdapter.Clear();
                _myJobAdapter.NotifyDataSetChanged();
            }

            await _viewModel.RefreshButtonClick();

            UpdateView();
            DataStorage.Storage.IsBackButtonDisabled = false;
        }

        //settings clicked
        private void SettingsButtonClick(object obj, EventArgs args)
        {
            _viewModel.SettingsButtonClick();
        }

        //expandable list item clicked
        private void ExpandableListItemClick(object sender, ExpandableListView.GroupClickEventArgs e)
        {
            ((BaseActivity)Activity).SetProgressBarVisibility(true);
            
            // Here IsExpanded is toggled without changing IsOpen and without loading anything; the
            // jobs are already in the organisation objects.
            var org = _viewModel.ExpandableItems[e.GroupPosition];
            org.IsExpanded = !org.IsExpanded;

            if (org.IsExpanded)
            {
                //expand group
                _jobListView.ExpandGroup(e.GroupPosition);
            }
            else
            {
                //collapse group and all children
                _jobListView.CollapseGroup(e.GroupPosition);
                CollapseAllChildren(org);
            }

            UpdateView();
            ((BaseActivity)Activity).SetProgressBarVisibility(false);
            _adapter.NotifyDataSetChanged();
        }

        private void UpdateView()
        {
            // _btnOpenJobs.Selected picks which list is visible and which collection the "no
            // items" check counts.
            if (_btnOpenJobs.Selected)
            {
                _jobListView.Visibility = ViewStates.Visible;
                _myJobListView.Visibility = ViewStates.Gone;

                if (_viewModel.ExpandableItems.Count == 0)
                {
                    _noItemsFoundTextView.Visibility = ViewStates.Visible;
                }
                else
                {
                    _noItemsFoundTextView.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                _jobListView.Visibility = ViewStates.Gone;
                _myJobListView.Visibility = ViewStates.Visible;

                _noItemsFoundTextView.Visibility = _viewModel.Items.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
            }

            // Both adapters are cleared and refilled whichever list is visible, so each one
            // matches the view model after any change.
            if (_adapter != null)
            {
                _adapter.Clear();
                _adapter.AddAll(_viewModel.ExpandableItems);
                _adapter.NotifyDataSetChanged();
            }

            if (_myJobAdapter != null)
            {
                _myJobAdapter.Clear();
                // A new collection is passed, so the adapter receives the current Items rather
                // than the view model's collection itself.
                _myJobAdapter.AddAll(new ObservableCollection<GaltaZoJob>(_viewModel.Items));
                _myJobAdapter.NotifyDataSetChanged();
            }
        }

        //open or close job on click
        private void ChildItemClick(object sender, ExpandableListView.ChildClickEventArgs e)
        {
            // The child row is converted back to a GaltaZoJob and looked up in that organisation's
            // Jobs list, so the view model gets the job's index there rather than the adapter's
            // child position.
            var job = _adapter.GetChild(e.GroupPosition, e.ChildPosition).ToNetObject<GaltaZoJob>();
            _viewModel.ChildItemClick(e.GroupPosition, _viewModel.ExpandableItems[e.GroupPosition].Jobs.IndexOf(job));
        }

        //collapse all try recursively
        private void CollapseAllChildren(GaltaZoOrganisation org)
        {
            // Unlike the equipment fragment, this descends into every child organisation whether
            // or not it is expanded. Example: with A > B > C and B already collapsed, collapsing A
            // still collapses C.
            foreach (GaltaZoOrganisation item in _viewModel.ExpandableItems)
            {
                if (item.ParentOrgId == org.Id)
                {
                    item.IsExpanded = false;
                    _jobListView.CollapseGroup(_viewModel.ExpandableItems.IndexOf(item));

                    CollapseAllChildren(item);
                }
            }
        }

        //queued list item clicked
        private void ListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The row's job is looked up in the view model's list, so a filtered row opens the job
            // it shows.
            _viewModel.ListItemClick(_viewModel.Items.IndexOf(_myJobAdapter[e.Position]));
        }
    }
}
