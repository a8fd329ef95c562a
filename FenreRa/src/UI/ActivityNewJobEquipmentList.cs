/*
 * Lists organisations in an expandable list and loads each organisation's assets the first time
 * its group is clicked. Expanded and loaded state is kept on the organisation objects, and
 * collapsing a group also collapses its expanded sub-organisations. Tapping an asset stores that
 * equipment in DataStorage and opens ActivityNewJob, which reads it.
 */
namespace FenreRa.UI
{
    using System;
    using System.Collections.ObjectModel;
    
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using Components;
    using dataproxy;
    using jalriRel.controller.view;
    using jalriRel.dataproxy;
    using jalriRel.datamodel;
    using jalriRel.Datamodel;
    using jalriRel.Viewmodel;
    using jalriRel.Viewmodel.FragmentViewmodels;

    [Activity(Label = "ActivityNewJobEquipmentList", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivityNewJobEquipmentList : BaseActivity
    {
        private ListEquipmentController _controller;
        private CredentialsHandlerAndroid _credentialsHandler;
        private ObservableCollection<GaltaZoOrganisation> _orgs;
        private ArrayExpandableListAdapter _adapter;
        private NewJobEquipmentListViewModel _viewModel;

        private ExpandableListView AssetListView => FindViewById<ExpandableListView>(Resource.Id.newJobAssetListView);

        protected async override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetTheme(Android.Resource.Style.ThemeDeviceDefault);

            SetContentView(Resource.Layout.NewJobEquipmentLayout);

            _credentialsHandler = new CredentialsHandlerAndroid(this);
            _viewModel = new NewJobEquipmentListViewModel();

            // Create your application here
            Title = _viewModel.TitleString;
            _controller = new ListEquipmentController(_credentialsHandler);
            // This one collection backs the adapter and is also indexed by group position in the
            // click handlers, so its order must match the list's.
            _orgs = _controller.GetNewJobOrganisations();
            _adapter = new ArrayExpandableListAdapter(
                new MainMenuEquipmentFragmentViewModel(new CredentialsHandlerAndroid(this)), _orgs, this);
            AssetListView.SetAdapter(_adapter);
            _adapter.NotifyDataSetChanged();
            AssetListView.ChildClick += ListItemClick;
            AssetListView.GroupClick += GroupItemClick;
            SetProgressBarVisibility(false);
        }

        /// <summary>
        /// The group position indexes _orgs and the child position indexes that organisation's
        /// Assets.
        /// </summary>
        private void ListItemClick(object sender, ExpandableListView.ChildClickEventArgs e)
        {
            DataStorage.Storage.IsBackButtonDisabled = true;
            SetProgressBarVisibility(true);           
            // The equipment is looked up again by id, so the selection comes from DataStorage's
            // own records rather than from the list item.
            DataStorage.Storage.SelectedEquipment = DataStorage.Storage.GetEquipmentById(_orgs[e.GroupPosition].Assets[e.ChildPosition].Id); 

            Intent intent = new Intent(this, typeof(ActivityNewJob));
            StartActivity(intent);
            SetProgressBarVisibility(false);
        }

        private async void GroupItemClick(object sender, ExpandableListView.GroupClickEventArgs e)
        {
            GaltaZoOrganisation selectedOrg = _orgs[e.GroupPosition];
            selectedOrg.IsExpanded = !selectedOrg.IsExpanded; // ExpandableListView.IsGroupExpanded doesn't seem to work

            if (selectedOrg.IsExpanded)
            {
                AssetListView.ExpandGroup(e.GroupPosition);
            }
            else
            {
                AssetListView.CollapseGroup(e.GroupPosition);
                // Collapsing a group also collapses every expanded descendant organisation.
                CollapseAllChildren(selectedOrg);
            }

            // Assets are fetched only on the first click of a group. Later clicks just toggle it.
            if (!selectedOrg.HasLoadedAssets)
            {
                // Set before the load, so a second click while it runs does not fetch again.
                selectedOrg.HasLoadedAssets = true;
                SetProgressBarVisibility(true);

                // Only equipment whose OrganisationId matches the clicked organisation is added to
                // it.
                var equipment = await _controller.GetEquipmentByOrgIdAsync(_orgs[e.GroupPosition].Id);

                foreach (GaltaZoEquipment asset in equipment)
                {
                    if (asset.OrganisationId == selectedOrg.Id)
                    {
                        selectedOrg.Assets.Add(asset);
                    }
                }

                UpdateView();

                SetProgressBarVisibility(false);
            }

            _adapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Recursive, and it follows only expanded children. For example, if A is the parent of B
        /// and B of C, and both B and C are expanded, collapsing A collapses B and then C. Groups
        /// are found by their index in _orgs.
        /// </summary>
        private void CollapseAllChildren(GaltaZoOrganisation org)
        {
            foreach (GaltaZoOrganisation subOrg in _orgs)
            {
                if (subOrg.ParentOrgId == org.Id && subOrg.IsExpanded)
                {
                    subOrg.IsExpanded = false;
                    AssetListView.CollapseGroup(_orgs.IndexOf(subOrg));
                    CollapseAllChildren(subOrg);
                }
            }
        }

        /// <summary>
        /// Hands the changed collection to the adapter and hides the progress bar, even when there
        /// is no adapter.
        /// </summary>
        private void UpdateView()
        {
            if (_adapter != null)
            {
                _adapter.UpdateData(_orgs);
                _adapter.NotifyDataSetChanged();
            }
            SetProgressBarVisibility(false);
        }       
    }
}
