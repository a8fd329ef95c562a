/*
 * Lists the jobs of the selected equipment and lets the user open one or start a new one. The view
 * model loads Jobs in ResumeAsync, and UpdateView copies them into the adapter. That adapter is
 * driven by its own job view model with an Android navigator. A row tap shows the host activity's
 * progress bar while the view model handles the position. The new-job button passes straight to
 * the view model.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using jalriRel.datamodel;
using FenreRa.UI.Components;
using FenreRa.dataproxy;
using jalriRel.Viewmodel.FragmentViewmodels;
using FenreRa.controller.view;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace FenreRa.UI.Fragments
{
    //It is important that this class does not expose any methods available to Java. If it does, the same method may 
    //be called indirectly by Xamarin, resulting in race conditions.
    public class EquipmentJobsFragment : GenericViewPagerFragment
    {
        private readonly int _positionInTabArray;
        /// <summary>
        /// Reset to false each time the view is created, and set by the first OnResume after that.
        /// </summary>
        private bool _initialized;
        private TextView _noItemsFoundTxt;
        private ListView _list;
        private ImageButton _newJobButton;
        private ArrayJobAdapter _adapter;
        private EquipmentFragmentJobsViewModel _viewModel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_equipment_jobs, container, false);
            _initialized = false;
            _viewModel = new EquipmentFragmentJobsViewModel(new CredentialsHandlerAndroid(Activity));
            _noItemsFoundTxt = view.FindViewById<TextView>(Resource.Id.fragment_equipment_jobs_no_jobs_view);
            // The adapter gets its own view model with a navigator on the hosting activity,
            // separate from _viewModel.
            _adapter = new ArrayJobAdapter(new MainMenuJobFragmentViewModel(new CredentialsHandlerAndroid(Activity), 
                                           new MaintNavigatorAndroid(Activity)), Activity, new ObservableCollection<GaltaZoJob>());
            _list = new ListView(Activity);
            _list = view.FindViewById<ListView>(Resource.Id.fragment_equipment_jobs_list_view);
            _list.Adapter = _adapter;
            // The lambda awaits ListItemClick, so the progress bar is hidden only after the view
            // model finishes.
            _list.ItemClick += async (object sender, AdapterView.ItemClickEventArgs e) => await ListItemClick(e);
            _newJobButton = view.FindViewById<ImageButton>(Resource.Id.fragment_equipment_jobs_new_button);
            _newJobButton.Click += NewJobButtonClick;
            return view;
        }

        public override async void OnResume()
        {
            base.OnResume();
            // Both the first resume after view creation and every later one reload Jobs, update
            // the view and mark the tab loaded; the first one also sets the flag.
            if (!_initialized)
            {
                _initialized = true;
            } else
            {
                await _viewModel.ResumeAsync();
                UpdateView(_viewModel.Jobs);
                SetLoaded(true);
                return;
            }
            await _viewModel.ResumeAsync();
            UpdateView(_viewModel.Jobs);
            SetLoaded(true);
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Detaches the button handler attached in OnCreateView.
            _newJobButton.Click -= NewJobButtonClick;
        }

        public EquipmentJobsFragment(int position)
        {
            _positionInTabArray = position;
        }

        public override int GetTabPosition()
        {
            return _positionInTabArray;
        }

        public void UpdateView(ObservableCollection<GaltaZoJob> jobList)
        {
            // A null list throws; an empty list shows the "no jobs" text and clears the previous
            // rows.
            if (jobList.Count > 0)
            {
                if (_noItemsFoundTxt.Visibility != ViewStates.Gone)
                {
                    _noItemsFoundTxt.Visibility = ViewStates.Gone;
                }
                if (_adapter != null)
                {
                    // Rows are replaced with the full Jobs collection on each call.
                    _adapter.Clear();
                    _adapter.AddAll(jobList);
                    Android.App.Application.SynchronizationContext.Post(_ =>
                        {
                            _adapter.NotifyDataSetChanged();
                        }
                    , null);
                }
            }
            else
            {
                _noItemsFoundTxt.Visibility = ViewStates.Visible;
                _adapter.Clear();
                _adapter.NotifyDataSetChanged();
            }
        }

        private void NewJobButtonClick(object sender, EventArgs args)
        {
            _viewModel.NewJobButtonClick();
        }

        private async Task ListItemClick(AdapterView.ItemClickEventArgs e)
        {
            ((BaseActivity)Activity).SetProgressBarVisibility(true);
            // The tapped position is passed as is, relying on the adapter order matching Jobs,
            // which UpdateView keeps.
            await _viewModel.ListItemClick(e.Position);
            ((BaseActivity)Activity).SetProgressBarVisibility(false);
        }
    }
}
