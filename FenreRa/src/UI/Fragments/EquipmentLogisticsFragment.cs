/*
 * Shows the logistics entries for the selected equipment and lets the user raise a normal or an
 * urgent request. The view model loads Items in ResumeAsync, and UpdateView copies them into the
 * adapter, which shares that view model. Each button awaits its view-model action and then
 * reloads. Scrolling can refresh the rows through the view model, and a row tap is handled by the
 * view model before the list is redrawn. Handlers attached in OnCreateView are removed in
 * OnDestroy.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using jalriRel.Viewmodel.FragmentViewmodels;
using FenreRa.UI.Components;
using FenreRa.dataproxy;

namespace FenreRa.UI.Fragments
{
    //It is important that this class does not expose any methods available to Java. If it does, the same method may 
    //be called indirectly by Xamarin, resulting in race conditions. 
    public class EquipmentLogisticsFragment : GenericViewPagerFragment
    {
        private bool _initialized;
        private readonly int _positionInTabArray;
        private TextView _noItemsFoundTextView;
        private ListView _list;
        private ArrayLogisticsAdapter _adapter;
        private Button _normalButton;
        private Button _urgentButton;
        private EquipmentFragmentLogisticsViewModel _viewModel;

        public EquipmentLogisticsFragment(int position)
        {
            _positionInTabArray = position;
        }

        public override int GetTabPosition()
        {
            return _positionInTabArray;
        }

        //Inflates the view, populates all the fields as well adds eventhandlers to all the buttons
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_equipment_logistics, container, false);
            // Reset with each new view and set by the next OnResume; every resume loads the items
            // whether or not it was already set.
            _initialized = false;

            _viewModel = new EquipmentFragmentLogisticsViewModel(new DialogCreator(Activity), new CredentialsHandlerAndroid(Activity));
            _adapter = new ArrayLogisticsAdapter(_viewModel, Activity, new System.Collections.Generic.List<jalriRel.datamodel.GaltaZoLogistic>());
            _list = view.FindViewById<ListView>(Resource.Id.fragment_equipment_logistics_list_view);
            _list.Adapter = _adapter;
            _noItemsFoundTextView = view.FindViewById<TextView>(Resource.Id.fragment_equipment_logistics_no_logistics_found_view);
            _normalButton = view.FindViewById<Button>(Resource.Id.fragment_equipment_logistics_normal_button);
            _urgentButton = view.FindViewById<Button>(Resource.Id.fragment_equipment_logistics_urgent_button);

            // The button texts and the empty-list text all come from the view model.
            _normalButton.Text = _viewModel.NormalString;
            _urgentButton.Text = _viewModel.UrgentString;
            _noItemsFoundTextView.Text = _viewModel.NoLogisticsFoundString;

            _list.Scroll += ListScrollEvent;
            _list.ItemClick += ListItemClick;
            _normalButton.Click += NormalButtonClick;
            _urgentButton.Click += UrgentButtonClick;
            return view;
        }

        public override async void OnResume()
        {
            base.OnResume();
            if (!_initialized)
            {
                _initialized = true;
            }
            await _viewModel.ResumeAsync();
            UpdateView();
            SetLoaded(true);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            _list.Scroll -= ListScrollEvent;
            _list.ItemClick -= ListItemClick;
            _normalButton.Click -= NormalButtonClick;
            _urgentButton.Click -= UrgentButtonClick;
        }

        public void UpdateView()
        {
            // Before OnCreateView has set the adapter nothing is updated, not even the empty-list
            // text.
            if (_adapter != null)
            {
                _adapter.Clear();
                _adapter.AddAll(_viewModel.Items);
                _adapter.NotifyDataSetChanged();
                // Visibility follows the item count: with 0 items the text is shown, with 3 it is
                // gone.
                _noItemsFoundTextView.Visibility = _viewModel.Items.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        //Pushes the normalbutton
        private async void NormalButtonClick(object sender, EventArgs args)
        {
            // The request is made first, then the list is reloaded so the change appears.
            await _viewModel.NormalButtonClick();
            await _viewModel.ResumeAsync();
            UpdateView();
        }

        //Pushes the urgentbutton
        private async void UrgentButtonClick(object sender, EventArgs args)
        {
            // Same order as the normal request: the view-model action first, then a reload.
            await _viewModel.UrgentButtonClick();
            await _viewModel.ResumeAsync();
            UpdateView();
        }

        private async void ListScrollEvent(object sender, EventArgs args)
        {
            try
            {
                // The last visible row is handed to the view model, and rows are rebuilt only when
                // it returns true; any exception is swallowed so the current rows stay.
                if (await _viewModel.ListScrollEvent(_list.LastVisiblePosition))
                {
                    UpdateView();
                }
            } catch(Exception)
            {
            }
        }

        private async void ListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // No reload follows, so the redraw shows whatever Items holds after the view model has
            // handled the tap.
            await _viewModel.ListItemClickAsync(e.Position);
            UpdateView();
        }
    }
}
