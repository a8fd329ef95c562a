/*
 * Lists the andon calls of one piece of equipment inside a tab, with three buttons that set its
 * andon state. OnCreateView builds an empty ArrayAndonAdapter and subscribes the list and button
 * handlers, and OnDestroyView removes the same handlers. Each resume or button press reloads the
 * view model and pushes its Andons into the adapter through UpdateView. Scrolling asks the view
 * model for more rows, passing the last visible position.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using FenreRa.controller.view;
using FenreRa.dataproxy;
using FenreRa.UI.Components;
using jalriRel.datamodel;
using jalriRel.Viewmodel.FragmentViewmodels;

namespace FenreRa.UI.Fragments
{
    /// <summary>
    /// The tab index is given through the constructor and returned by GetTabPosition.
    /// </summary>
    public class EquipmentAndonFragment : GenericViewPagerFragment
    {

        // the fragment initialization parameter:
        private readonly int _positionInTabArray;
        private bool _initialized;
        private TextView _noItemsFoundTxt;
        private ListView _list;

        Button _normalButton;
        Button _alarmButton;
        Button _faultButton;

        private ArrayAndonAdapter _adapter;

        private EquipmentFragmentAndonViewModel _viewModel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.FragmentEquipmentAndon, container, false);
            _viewModel = new EquipmentFragmentAndonViewModel(new DialogCreator(Activity),
                new CredentialsHandlerAndroid(Activity));

            _initialized = false;

            _noItemsFoundTxt = view.FindViewById<TextView>(Resource.Id.fragment_andon_equipment_no_andon_found);
            _noItemsFoundTxt.Text = _viewModel.NoItemsFoundString;

            // The adapter starts empty and is filled only by UpdateView.
            _adapter = new ArrayAndonAdapter(
                new MainMenuAndonFragmentViewModel(new CredentialsHandlerAndroid(Activity)),
                Activity, new List<GaltaZoAndonCall>());

            _list = view.FindViewById<ListView>(Resource.Id.fragment_equipment_andon_listview);
            _list.Adapter = _adapter;

            _list.ItemClick += ListItemClick;
            _list.Scroll += ListScrollEvent;

            _normalButton = view.FindViewById<Button>(Resource.Id.fragment_andon_equipment_normal_button);
            _alarmButton = view.FindViewById<Button>(Resource.Id.fragment_andon_equipment_alarm_button);
            _faultButton = view.FindViewById<Button>(Resource.Id.fragment_andon_equipment_fault_button);

            _normalButton.Text = _viewModel.NormalString;
            _alarmButton.Text = _viewModel.AlarmString;
            _faultButton.Text = _viewModel.StopString;

            _normalButton.Click += NormalButtonClick;
            _alarmButton.Click += AlarmButtonClickAsync;
            _faultButton.Click += FaultButtonClickAsync;

            return view;
        }



        /**
         * Called when the fragment is visible to the user and actively running.
         */
        public override async void OnResume()
        {
            base.OnResume();

            if (!_initialized)
            {
                // Init:
                _initialized = true;
            }

            await _viewModel.ResumeAsync();
            UpdateView(_viewModel.Andons);
            // The fragment is marked loaded only after the first list has been shown.
            SetLoaded(true);
        }

        /// <summary>
        /// Removing each handler added in OnCreateView means a recreated view does not fire the
        /// same handler twice.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();

            _list.ItemClick -= ListItemClick;
            _list.Scroll -= ListScrollEvent;

            _normalButton.Click -= NormalButtonClick;
            _alarmButton.Click -= AlarmButtonClickAsync;
            _faultButton.Click -= FaultButtonClickAsync;
        }

        public EquipmentAndonFragment(int position)
        {
            _positionInTabArray = position;
        }


        public override int GetTabPosition()
        {
            return _positionInTabArray;
        }


        /// <summary>
        /// UpdateView replaces the adapter's contents with the given list and toggles the "no
        /// items" text by its count. It does nothing while _adapter is still null, that is, before
        /// OnCreateView has run.
        /// </summary>
        public void UpdateView(List<GaltaZoAndonCall> andonList)
        {
            if (_adapter != null)
            {

                _adapter.Clear();
                _adapter.AddAll(andonList);

                // The change notification is posted to the application's synchronization context,
                // so it runs on the UI thread after this method returns, even when UpdateView was
                // called from a continuation.
                Android.App.Application.SynchronizationContext.Post(_ =>
                {
                        _adapter.NotifyDataSetChanged();
                }, null);


                if (andonList.Count == 0)
                        _noItemsFoundTxt.Visibility = ViewStates.Visible;
                else
                        _noItemsFoundTxt.Visibility = ViewStates.Gone;

            }
        }

        /// <summary>
        /// The view model decides from the last visible row whether more data was loaded. The view
        /// is refreshed only when it reports true. Any exception is caught and dropped, so a failed
        /// load leaves the list as it was.
        /// </summary>
        private async void ListScrollEvent(object sender, EventArgs args)
        {
            try
            {
                bool isListUpdated = await _viewModel.ListScrollEvent(_list.LastVisiblePosition);

                if (isListUpdated)
                    UpdateView(_viewModel.Andons);
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Each state button runs its action first, then reloads through ResumeAsync, so the list
        /// shows the call the button just created or changed.
        /// </summary>
        private async void NormalButtonClick(object sender, EventArgs args)
        {
            await _viewModel.NormalButtonClick();
            await _viewModel.ResumeAsync();
            UpdateView(_viewModel.Andons);
        }

        private async void AlarmButtonClickAsync(object sender, EventArgs args)
        {
            await _viewModel.AlarmButtonClickAsync();
            await _viewModel.ResumeAsync();
            UpdateView(_viewModel.Andons);
        }

        private async void FaultButtonClickAsync(object sender, EventArgs args)
        {
            await _viewModel.FaultButtonClickAsync();
            await _viewModel.ResumeAsync();
            UpdateView(_viewModel.Andons);
        }

        /// <summary>
        /// Only the row position is passed, so the view model resolves the clicked item from its
        /// own Andons list.
        /// </summary>
        private async void ListItemClick(object sender, AdapterView.ItemClickEventArgs args)
        {
            await _viewModel.ListItemClickAsync(args.Position);
        }
    }
}
