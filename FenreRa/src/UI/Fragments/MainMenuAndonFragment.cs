/*
 * Lists andon calls in one of two tabs, the user's queue or all calls, chosen by the view model's
 * ViewQueue flag. UpdateView refills the list adapter from the chosen collection, hides the
 * activity's progress bar and sets the no-items text. OnResume awaits the view model's ResumeAsync
 * and OnPause calls its Pause. The refresh button shows the progress bar and awaits
 * RefreshButtonClick before redrawing, while list and settings clicks are passed on to the view
 * model.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using FenreRa.UI.Components;
using System.Collections.Generic;
using jalriRel.datamodel;
using jalriRel.dataproxy;
using jalriRel.Viewmodel.FragmentViewmodels;
using FenreRa.dataproxy;

namespace FenreRa.UI.Fragments
{
    public class MainMenuAndonFragment : GenericViewPagerFragment
    {
        private bool _initialized;

        private Button _btnOpenAndons;
        private Button _btnQueuedAndons;
        private ImageButton _btnSettings;
        private ImageButton _btnRefresh;
        private TextView _noItemsFoundTxt;

        private ListView _list;
        private ArrayAndonAdapter _adapter;

        private MainMenuAndonFragmentViewModel _viewModel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.AndonMainMenu, container, false);
            _initialized = false;
            _viewModel = new MainMenuAndonFragmentViewModel(new CredentialsHandlerAndroid(Activity));

            _noItemsFoundTxt = view.FindViewById<TextView>(Resource.Id.TextView_ProductListViewNorecordsFound);
            _noItemsFoundTxt.Text = _viewModel.NoItemsFoundString;

            _list = new ListView(Activity);
            _list = view.FindViewById<ListView>(Resource.Id.ListViewAndons);
            _btnOpenAndons = new Button(Activity);
            _btnQueuedAndons = new Button(Activity);
            _btnRefresh = new ImageButton(Activity);
            _btnSettings = new ImageButton(Activity);
            _btnOpenAndons = view.FindViewById<Button>(Resource.Id.BtnOpenAndons);
            _btnQueuedAndons = view.FindViewById<Button>(Resource.Id.BtnQueuedAndons);
            _btnRefresh = view.FindViewById<ImageButton>(Resource.Id.BtnRefresh);
            _btnSettings = view.FindViewById<ImageButton>(Resource.Id.BtnSettings);
            // The queue button starts selected.
            _btnQueuedAndons.Selected = true;

            _btnOpenAndons.Text = _viewModel.AllAndonsString;
            _btnQueuedAndons.Text = _viewModel.MyAndonsString;

            _btnOpenAndons.Click += BtnOpenAndonsClick;
            _btnQueuedAndons.Click += BtnQueuedAndonsClick;
            _btnRefresh.Click += BtnRefreshClick;
            _btnSettings.Click += BtnSettingsClick;

            // Seeded with MyAndons; the UpdateView call below refills it from whichever collection
            // ViewQueue selects.
            _adapter = new ArrayAndonAdapter(_viewModel, Activity, _viewModel.MyAndons);
            _list.Adapter = _adapter;

            _list.ItemClick += ListItemClick;

            UpdateView();
            return view;
        }

        /// <summary>
        /// The first resume only marks the fragment initialized and later ones call
        /// SetLoaded(true); each resume awaits the view model's ResumeAsync before redrawing.
        /// </summary>
        public override async void OnResume()
        {
            base.OnResume();
            if (!_initialized)
            {
                _initialized = true;
            }
            else
            {
                SetLoaded(true);
            }

            if (_viewModel != null)
            {
                await _viewModel.ResumeAsync();
                UpdateView();
            }
        }

        public override void OnPause()
        {
            base.OnPause();
            _viewModel.Pause();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Handlers are removed in OnDestroy rather than when the view is destroyed.
            _btnOpenAndons.Click -= BtnOpenAndonsClick;
            _btnQueuedAndons.Click -= BtnQueuedAndonsClick;
            _btnRefresh.Click -= BtnRefreshClick;
            _btnSettings.Click -= BtnSettingsClick;

            _list.ItemClick -= ListItemClick;
        }

        void ListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The back button is disabled only while the view model handles the click
            // synchronously.
            DataStorage.Storage.IsBackButtonDisabled = true;
            _viewModel.ListItemClick(e.Position);
            DataStorage.Storage.IsBackButtonDisabled = false;
        }

        void BtnOpenAndonsClick(object sender, System.EventArgs args)
        {
            // Each tab button's Selected state follows ViewQueue, so one of the two tab buttons is
            // selected at a time.
            _viewModel.ViewQueue = false;
            _btnOpenAndons.Selected = !_viewModel.ViewQueue;
            _btnQueuedAndons.Selected = _viewModel.ViewQueue;
            UpdateView();
        }

        void BtnQueuedAndonsClick(object sender, System.EventArgs args)
        {
            _viewModel.ViewQueue = true;
            _btnOpenAndons.Selected = !_viewModel.ViewQueue;
            _btnQueuedAndons.Selected = _viewModel.ViewQueue;
            UpdateView();
        }

        void BtnSettingsClick(object sender, System.EventArgs args)
        {
            _viewModel.SettingsButtonClick();
        }

        async void BtnRefreshClick(object sender, System.EventArgs args)
        {
            // The progress bar shown here is hidden by UpdateView after the refresh has been
            // awaited.
            DataStorage.Storage.IsBackButtonDisabled = true;

            ((BaseActivity) Activity).SetProgressBarVisibility(true);
            await _viewModel.RefreshButtonClick();
            UpdateView();
            DataStorage.Storage.IsBackButtonDisabled = false;
        }

        /// <summary>
        /// Clears the adapter and adds the collection for the current tab, copying it into a new
        /// list first. The change notice is posted to the application's synchronization context.
        /// The progress bar is hidden on every call. The no-items text shows when the chosen
        /// collection is empty and is hidden only if it is showing.
        /// </summary>
        void UpdateView()
        {
            if (_adapter != null)
            {
                _adapter.Clear();

                List<GaltaZoAndonCall> all = new List<GaltaZoAndonCall>();

                if (_viewModel.ViewQueue)
                {
                    all.AddRange(_viewModel.MyAndons);
                    _adapter.AddAll(all);
                }
                else
                {
                    all.AddRange(_viewModel.AllAndons);
                    _adapter.AddAll(all);
                }

                Application.SynchronizationContext.Post(_ => { _adapter.NotifyDataSetChanged(); }, null);
            }

            ((BaseActivity) Activity).SetProgressBarVisibility(false);

            if (_viewModel.ViewQueue)
            {
                if (_viewModel.MyAndons.Count == 0)
                {
                    _noItemsFoundTxt.Visibility = ViewStates.Visible;
                }
                else if (_noItemsFoundTxt.Visibility == ViewStates.Visible)
                {
                    _noItemsFoundTxt.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                if (_viewModel.AllAndons.Count == 0)
                {
                    _noItemsFoundTxt.Visibility = ViewStates.Visible;
                }
                else if (_noItemsFoundTxt.Visibility == ViewStates.Visible)
                {
                    _noItemsFoundTxt.Visibility = ViewStates.Gone;
                }
            }
        }
    }
}
