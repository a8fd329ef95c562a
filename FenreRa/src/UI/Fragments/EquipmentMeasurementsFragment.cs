/*
 * Shows the selected equipment's measurement graphs in a single-column RecyclerView with a fixed
 * gap below each graph. On each resume the view model loads its data first, and then a new
 * MeasurementGraphAdapter is built over it and set on the list. OnPause calls the view model's
 * Pause.
 */
using System;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using FenreRa.UI.Components;
using FenreRa.dataproxy;
using jalriRel.Viewmodel.FragmentViewmodels;

namespace FenreRa.UI.Fragments
{
    //It is important that this class does not expose any methods available to Java. If it does, the same method may 
    //be called indirectly by Xamarin, resulting in race conditions. 
    public class EquipmentMeasurementsFragment : GenericViewPagerFragment
    {
        private readonly int _positionInTabArray;
        /// <summary>
        /// Bottom offset, in pixels, that VerticalSpaceItemDecoration adds under each item.
        /// </summary>
        private const int DividerHeight = 20;

        private EquipmentFragmentMeasurementsViewModel _viewModel;
        private RecyclerView _graphRecyclerView;
        private MeasurementGraphAdapter _adapter;

        public EquipmentMeasurementsFragment(int position)
        {
            _positionInTabArray = position;
        }

        public override int GetTabPosition()
        {
            return _positionInTabArray;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_equipment_measurements, container, false);
            _viewModel = new EquipmentFragmentMeasurementsViewModel(new CredentialsHandlerAndroid(Activity));
            _graphRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.fragment_equipment_measurements_recyclerview);
            // A span count of 1 makes the grid a single vertical column.
            _graphRecyclerView.SetLayoutManager(new GridLayoutManager(Activity, 1));
            _graphRecyclerView.AddItemDecoration(new VerticalSpaceItemDecoration(DividerHeight));
            return view;
        }

        public override async void OnResume()
        {
            base.OnResume();
            await _viewModel.ResumeAsync();
            try
            {
                // A fresh adapter is built after each load; any exception here is swallowed, and
                // SetLoaded still runs so the tab is marked loaded.
                _adapter = new MeasurementGraphAdapter(Activity, _viewModel);
                _graphRecyclerView.SetAdapter(_adapter);
                _adapter.NotifyDataSetChanged();
            } catch (Exception)
            {
            }
            SetLoaded(true);
        }

        public override void OnPause()
        {
            base.OnPause();
            _viewModel.Pause();
        }

        /// <summary>
        /// Adds space only below each item, not above or beside it, so the last item also gets the
        /// gap.
        /// </summary>
        public class VerticalSpaceItemDecoration : RecyclerView.ItemDecoration
        {
            readonly int _verticalSpaceHeight;

            public VerticalSpaceItemDecoration(int verticalSpaceHeight)
            {
                _verticalSpaceHeight = verticalSpaceHeight;
            }

            public override void GetItemOffsets(Android.Graphics.Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
            {
                // Only Bottom is set; the other sides keep the values outRect already holds.
                outRect.Bottom = _verticalSpaceHeight;
            }
        }
    }
}
