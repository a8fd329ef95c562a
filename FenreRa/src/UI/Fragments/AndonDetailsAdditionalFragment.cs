/*
 * Shows an andon call's history as a list under a localized header. The view and view model are
 * created in OnCreateView. Each OnResume then reloads the view model and binds a new
 * ArrayAndonHistoryAdapter to its AndonHistory, with the host's progress bar on while it waits.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using FenreRa.dataproxy;
using FenreRa.UI.Components;
using jalriRel.Viewmodel.FragmentViewmodels;

namespace FenreRa.UI.Fragments
{
    public class AndonDetailsAdditionalFragment : GenericViewPagerFragment
    {

        private AndonFragmentAdditionalViewModel _viewModel;
        private ListView _andonListView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.FragmentAndonDetailsAdditional, container, false);

            _andonListView = view.FindViewById<ListView>(Resource.Id.fragment_andon_details_additional_listview);

            _viewModel = new AndonFragmentAdditionalViewModel(new CredentialsHandlerAndroid(Activity));

            view.FindViewById<TextView>(Resource.Id.fragment_andon_details_additional_header_text_view).Text = _viewModel.AndonHistoryString;

            return view;
        }

        public override async void OnResume()
        {
            base.OnResume();

            (Activity as BaseActivity)?.SetProgressBarVisibility(true);
            await _viewModel.ResumeAsync();

            // A new adapter is created on every resume, so the list always shows the history
            // loaded by the ResumeAsync just before it.
            var adapter = new ArrayAndonHistoryAdapter(_viewModel, Activity, _viewModel.AndonHistory);
            _andonListView.Adapter = adapter;
            adapter.NotifyDataSetChanged();

            (Activity as BaseActivity)?.SetProgressBarVisibility(false);
        }
    }
}
