/*
 * Shows an expandable list of organisations with their assets, backed by the view model's
 * ExpandableItems collection, and passes clicks and button presses on to that view model. OnResume
 * runs the expensive setup once per fragment instance: it expands top-level and open organisations
 * and awaits the asset load for each open organisation not yet loaded. Later resumes only call
 * SetLoaded(true). Every resume also starts a System.Timers timer that asks the view model to
 * update its timers on the UI thread, and OnPause stops it. UpdateView is the single place that
 * pushes view model data into the adapter and toggles the "no items" text.
 */
using System;
using Android.Content.Res;
using FenreRa.controller.view;
using FenreRa.dataproxy;
using FenreRa.UI.Components;
using jalriRel.dataproxy;
using jalriRel.Datamodel;
using jalriRel.Viewmodel.FragmentViewmodels;
using Android.Widget;
using Android.OS;
using Android.Views;
using System.Timers;
using jalriRel;

namespace FenreRa.UI.Fragments
{
    public class MainMenuEquipmentFragment : GenericViewPagerFragment
    {
        /// <summary>
        /// False after OnCreateView and set true on the first OnResume, so the expansion and
        /// asset-loading pass runs only once per created view.
        /// </summary>
        private bool _initialized;
        private ImageButton _btnRefresh, _btnSettings;
        
        private ArrayExpandableListAdapter _adapter;
        private ExpandableListView _assetListView;

        private MainMenuEquipmentFragmentViewModel _viewModel;

        private TextView _noItemsFoundTextView;

        /// <summary>
        /// Created anew on every resume; OnPause stops it.
        /// </summary>
        public Timer Timer;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.MainMenuEquipmentFragment, container, false);
            _initialized = false;

            // Sets the Java default locale to en-US and applies the same locale to the activity's
            // resource configuration below.
            var locale = new Java.Util.Locale("en-US");
            Java.Util.Locale.Default = locale;

            _viewModel = new MainMenuEquipmentFragmentViewModel(new CredentialsHandlerAndroid(Activity));
            
            var androidConfiguration = new Configuration { Locale = locale };
            Activity.Resources.UpdateConfiguration(androidConfiguration, Activity.Resources.DisplayMetrics);
            
            _noItemsFoundTextView = view.FindViewById<TextView>(Resource.Id.no_items_found);
            _noItemsFoundTextView.Text = _viewModel.NoItemsFoundString;
            
            _assetListView = view.FindViewById<ExpandableListView>(Resource.Id.assetListView);

            // The adapter is built over the view model's own ExpandableItems list, so positions
            // from IndexOf on that list are the group positions the list view uses.
            _adapter = new ArrayExpandableListAdapter(_viewModel, _viewModel.ExpandableItems, Activity);
            _assetListView.SetAdapter(_adapter);
            _adapter.NotifyDataSetChanged();

            _btnRefresh = view.FindViewById<ImageButton>(Resource.Id.buttonRefresh);
            _btnSettings = view.FindViewById<ImageButton>(Resource.Id.buttonSettings);
            
            _assetListView.ChildClick += ListItemClick;
            _assetListView.GroupClick += GroupItemClick;
            _btnRefresh.Click += BtnRefreshClick;
            _btnSettings.Click += BtnSettingsClick;

            return view;
        }

        /// <summary>
        /// async void: the framework gets control back at the first await, and the rest of the loop
        /// resumes later on the UI context.
        /// </summary>
        public override async void OnResume()
        {
            base.OnResume();

            // Started before the _initialized check so that every resume gets a fresh timer,
            // matching the Stop in OnPause.
            StartTimer();

            if (_initialized)
            {
                SetLoaded(true);
                return;
            }

            _initialized = true;
            
            // The back button stays disabled for the whole initial load loop and is re-enabled
            // only after the final UpdateView.
            DataStorage.Storage.IsBackButtonDisabled = true;
            ((BaseActivity)Activity).SetProgressBarVisibility(true);

            //show the top levels
            foreach (var org in _viewModel.ExpandableItems)
            {
                // Parent organisations that are not shown are marked expanded so that their child
                // rows become visible.
                if (org.IsParent && !org.Show)
                {
                    org.IsExpanded = true;
                }

                //load the assets of all open organisations
                if (org.IsOpen)
                {
                    org.IsExpanded = true;
                    // IndexOf maps the organisation to its group position in the list view.
                    _assetListView.ExpandGroup(_viewModel.ExpandableItems.IndexOf(org));

                    if (!org.HasLoadedAssets)
                    {
                        ((BaseActivity)Activity).SetProgressBarVisibility(true);
                        await _viewModel.GetAssetsForOrganisationAsync(_viewModel.ExpandableItems.IndexOf(org));
                        UpdateView();

                        ((BaseActivity)Activity).SetProgressBarVisibility(false);
                        // Set only after the await finishes, so a later pass skips organisations
                        // whose assets are already in memory.
                        org.HasLoadedAssets = true;
                    }
                }
            }

            UpdateView();
            
            DataStorage.Storage.IsBackButtonDisabled = false;
        }

        public override void OnPause()
        {
            base.OnPause();
            // The timer is only stopped here; StartTimer creates a new instance on the next
            // resume.
            _viewModel.Pause();
            Timer.Stop();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            _assetListView.ChildClick -= ListItemClick;
            _btnRefresh.Click -= BtnRefreshClick;
            _btnSettings.Click -= BtnSettingsClick;
        }

        //Timer for periodically updating the view model's timers
        public void StartTimer()
        {
            Timer = new Timer();
            // Interval is in milliseconds, so this is every 6 seconds; Elapsed keeps firing until
            // Stop because AutoReset defaults to true.
            Timer.Interval = 6000;

            Timer.Elapsed += OnTimedEvent;

            Timer.Enabled = true;
        }

        private void OnTimedEvent(object sender, ElapsedEventArgs e)
        {
            // Elapsed is raised on a thread-pool thread, so the view model update is posted to the
            // UI thread.
            Activity.RunOnUiThread(() => { _viewModel.UpdateTimers(true); }
            );
        }

        private async void GroupItemClick(object sender, ExpandableListView.GroupClickEventArgs e)
        {
            var org = _viewModel.ExpandableItems[e.GroupPosition];

            org.IsExpanded = !org.IsExpanded;
            // IsOpen follows IsExpanded, and OnResume reads IsOpen to decide which groups to
            // expand and load.
            org.IsOpen = org.IsExpanded;

            if (org.IsExpanded)
            {
                //expand group
                _assetListView.ExpandGroup(e.GroupPosition);
            }
            else
            {
                //collapse group and all children
                _assetListView.CollapseGroup(e.GroupPosition);
                CollapseAllChildren(org);
            }

            //if the list has not loaded the assets yet
            if (!org.HasLoadedAssets)
            {
                ((BaseActivity)Activity).SetProgressBarVisibility(true);
                // Assets load on the first click on a group, whether that click expanded it or
                // collapsed it.
                await _viewModel.GetAssetsForOrganisationAsync(e.GroupPosition);
                UpdateView();
                
                ((BaseActivity)Activity).SetProgressBarVisibility(false);
            }

            _adapter.NotifyDataSetChanged();
        }

        private void CollapseAllChildren(GaltaZoOrganisation org)
        {
            // Walks down through ParentOrgId links and only into descendants that are expanded.
            // For example, with A > B > C where B and C are expanded, collapsing A collapses B and
            // then C. If B is collapsed, C is never visited.
            foreach (var item in _viewModel.ExpandableItems)
            {
                if (item.ParentOrgId == org.Id && item.IsExpanded)
                {
                    item.IsExpanded = false;
                    _assetListView.CollapseGroup(_viewModel.ExpandableItems.IndexOf(item));

                    CollapseAllChildren(item);
                }
            }
        }

        private void ListItemClick(object sender, ExpandableListView.ChildClickEventArgs e)
        {
            _assetListView.Activated = false;
            ((BaseActivity)Activity).SetProgressBarVisibility(true);
            // The timer is disabled before opening the asset and is not re-enabled here; the next
            // resume creates a new one.
            Timer.Enabled = false;
            // The adapter maps the group and child position to the asset object, and only its Id
            // is passed to the view model.
            _viewModel.ListItemClick(_adapter.GetAssetAsRealobject(e.GroupPosition, e.ChildPosition).Id);

            ((BaseActivity)Activity).SetProgressBarVisibility(false);
            _assetListView.Activated = true;
        }

        //on refresh button click
        private void BtnRefreshClick(object sender, EventArgs args)
        {
            ((BaseActivity)Activity).SetProgressBarVisibility(true);

            //close all expanded rows
            foreach (var org in DataStorage.Storage.LeveledAssetOrganisations)
                _assetListView.CollapseGroup(_viewModel.ExpandableItems.IndexOf(org));

            // Groups are collapsed before the view model reloads so that the list view does not
            // keep stale expansion state.
            _viewModel.RefreshButtonClick();

            UpdateView();
        }

        //settings clicked
        private void BtnSettingsClick(object sender, EventArgs args)
        {
            _viewModel.SettingsButtonClick();
        }

        //update layout
        private void UpdateView()
        {
            if (_adapter != null)
            {
                _adapter.UpdateData(_viewModel.ExpandableItems);
                _adapter.NotifyDataSetChanged();
                // The "no items" text is visible only when the adapter reports zero groups after
                // taking the new data.
                _noItemsFoundTextView.Visibility = _adapter.GroupCount == 0 ? ViewStates.Visible : ViewStates.Gone;
            }

            ((BaseActivity)Activity).SetProgressBarVisibility(false);
        }
    }
}
