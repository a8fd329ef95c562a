using Android.OS;
using Android.Views;
using jalriRel.Viewmodel.FragmentViewmodels;
using FenreRa.UI.Components;

namespace FenreRa.UI.Fragments
{
    //It is important that this class does not expose any methods available to Java. If it does, the same method may 
    //be called indirectly by Xamarin, resulting in race conditions.
    public class EquipmentOeeFragment : GenericViewPagerFragment
    {
        private int _positionInTabArray;
        private EquipmentFragmentOeeViewModel _viewModel;

        public EquipmentOeeFragment(int position)
        {
            _positionInTabArray = position;
        }

        /// <summary>
        /// No data is loaded; the tab is marked as loaded right away.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            SetLoaded(true);
        }

        public override int GetTabPosition()
        {
            return _positionInTabArray;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_equipment_oee, container, false);
            // Created on each view creation and not used anywhere else in this class.
            _viewModel = new EquipmentFragmentOeeViewModel();
            return view;
        }
    }
}
