/*
 * Shows the fault reports of the selected equipment in a list, loaded by the view model on resume
 * and updated as the user scrolls. UpdateView copies the view model's Faults into the adapter
 * after every load. A new fault report is created through the view model and followed by a full
 * reload. The view model is paused in OnPause, and the button handler attached in OnCreateView is
 * detached in OnDestroyView.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using jalriRel.datamodel;
using jalriRel.Viewmodel.FragmentViewmodels;
using FenreRa.UI.Components;
using FenreRa.dataproxy;

namespace FenreRa.UI.Fragments
{
    //It is important that this class does not expose any methods available to Java. If it does, the same method may 
    //be called indirectly by Xamarin, resulting in race conditions.
    public class EquipmentFaultsFragment : GenericViewPagerFragment
    {
        /// <summary>
        /// True only while ResumeAsync is awaited in OnResume.
        /// </summary>
        private bool _isLoading;
        private int _positionInTabArray;
        private TextView _noItemsFoundTextView;
        private ListView _list;
        private ArrayFaultAdapter _adapter;
        private EquipmentFragmentFaultsViewModel _viewModel;
        private ImageButton _newFaultReportButton;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_equipment_faults, container, false);
            _viewModel = new EquipmentFragmentFaultsViewModel(new CredentialsHandlerAndroid(Activity));
            // The adapter shares the fragment's view model and starts empty, so rows appear only
            // after the first UpdateView.
            _adapter = new ArrayFaultAdapter(_viewModel, Activity, new List<GaltaZoFault>());
            _noItemsFoundTextView = view.FindViewById<TextView>(Resource.Id.fragment_equipment_faults_no_fault_found_text_view);
            _noItemsFoundTextView.Text = _viewModel.NoFaultsFoundString;
            _list = view.FindViewById<ListView>(Resource.Id.fragment_equipment_faults_list_view);
            _isLoading = false;
            _list.Scroll += ListScrollEvent;
            _list.Adapter = _adapter;
            _newFaultReportButton = view.FindViewById<ImageButton>(Resource.Id.fragment_equipment_faults_new_button);
            _newFaultReportButton.Click += CreateFaultReportButtonClick;
            return view;
        }

        public override async void OnResume()
        {
            base.OnResume();
            _isLoading = true;
            // The list is filled only once ResumeAsync completes, and SetLoaded then marks the tab
            // as loaded.
            await _viewModel.ResumeAsync();
            _isLoading = false;
            UpdateView(_viewModel.Faults);
            SetLoaded(true);
        }

        public override void OnPause()
        {
            base.OnPause();
            // Paired with ResumeAsync in OnResume, so every return to the tab loads the faults
            // again after this call.
            _viewModel.Pause();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            _newFaultReportButton.Click -= CreateFaultReportButtonClick;
        }

        public EquipmentFaultsFragment(int position)
        {
            _positionInTabArray = position;
        }

        public override int GetTabPosition()
        {
            return _positionInTabArray;
        }

        private async void ListScrollEvent(object sender, EventArgs args)
        {
            // Exceptions from the scroll handling are swallowed, so a failed load leaves the
            // current rows in place.
            try
            {
                // The last visible row index is handed to the view model, and the adapter is
                // rebuilt only when it returns true.
                if (await _viewModel.ListScrollEvent(_list.LastVisiblePosition))
                {
                    UpdateView(_viewModel.Faults);
                }
            }
            catch (Exception)
            {
            }
        }

        private async void CreateFaultReportButtonClick(object sender, EventArgs args)
        {
            // The view model handles the whole creation step, and the list is then reloaded so a
            // new report shows up.
            await _viewModel.CreateFaultReportButtonClick();
            await _viewModel.ResumeAsync();
            UpdateView(_viewModel.Faults);
        }

        //Not to be called directly by Java, as it creates a cross-thread manipulation error. Instead called
        //by the Await keyword
        public void UpdateView(List<GaltaZoFault> list)
        {
            // A null list would throw here; an empty list clears the old rows from the adapter and
            // shows the "no faults" text.
            if(list.Count > 0)
            {
                if (_noItemsFoundTextView.Visibility != ViewStates.Gone)
                {
                    _noItemsFoundTextView.Visibility = ViewStates.Gone;
                }
                if (_adapter != null)
                {
                    // Rows are replaced rather than appended, because Faults is passed in whole on
                    // every call.
                    _adapter.Clear();
                    _adapter.AddAll(list);
                    // The notification is posted to the UI synchronization context, so the redraw
                    // runs on the UI thread.
                    Android.App.Application.SynchronizationContext.Post(_ =>
                        {
                             _adapter.NotifyDataSetChanged();
                        }
                    , null);
                }
            } else
            {
                _noItemsFoundTextView.Visibility = ViewStates.Visible;
                _adapter.Clear();
                _adapter.NotifyDataSetChanged();
            }
        }
    }
}
