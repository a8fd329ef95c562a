/*
 * Builds the main menu as a pager of tabs, one per module that is switched on for the current
 * user. OnCreate waits for the view model to resume before it builds the adapter. It then adds the
 * equipment, jobs and andon fragments in that order, depending on the user's module parameters.
 * When no fragment is added, a "no modules found" message shows instead. OnStop stops the
 * equipment fragment's timer while the activity is not visible.
 */
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Views;
using Android.Support.V4.View;
using FenreRa.dataproxy;
using jalriRel.viewmodel;
using FenreRa.UI.Components;
using FenreRa.UI.Fragments;

namespace FenreRa.UI
{
    [Activity(Label = "",
        Theme = "@style/Theme.AppCompat.Light.DarkActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ActivityMainMenu : BaseActivity
    {
        private MainMenuEquipmentFragment _eqFragment;
        private TextView _noModulesFoundTextView;
        private MainMenuViewModel _viewModel;
        
        ViewPager Pager => FindViewById<ViewPager>(Resource.Id.pager);

        /// <summary>
        /// The method is async void, so the progress bar stays on until ResumeAsync finishes. The
        /// tabs are only built afterwards, which lets the current user's module flags be read after
        /// the resume.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            _viewModel = new MainMenuViewModel(new CredentialsHandlerAndroid(this), new DialogCreator(this));
            SetContentView(Resource.Layout.ActivityMainMenu);
            Title = _viewModel.TitleString;

            SetHomeButtonVisibility(false);
            SetLogoutButtonVisibility(true);
        
            _noModulesFoundTextView = FindViewById<TextView>(Resource.Id.activity_menu_no_modules_found_textview);
            _noModulesFoundTextView.Text = _viewModel.NoModulesFoundString;
            _noModulesFoundTextView.Visibility = ViewStates.Gone;
            SetProgressBarVisibility(true);

            await _viewModel.ResumeAsync();

            GenericFragmentPagerAdaptor adapter = new GenericFragmentPagerAdaptor(SupportFragmentManager);
            
            // The order of these checks fixes the tab order. If the user has only jobs and andon
            // active, jobs is page 0 and andon is page 1.
            if (jalriRel.dataproxy.DataStorage.Storage.CurrentUser.GetModuleActiveByParam(jalriRel.datamodel.GaltaZoUser.ModuleParamEquipment))
            {
                _eqFragment = new MainMenuEquipmentFragment();
                _eqFragment.SetTitle(_viewModel.AssetsString);
                adapter.AddFragment(_eqFragment);
                // The pager is made visible as soon as any module adds a page.
                Pager.Visibility = ViewStates.Visible;
            }

            if (jalriRel.dataproxy.DataStorage.Storage.CurrentUser.GetModuleActiveByParam(jalriRel.datamodel.GaltaZoUser.ModuleParamJobs))
            {
                MainMenuJobFragment jobFragment = new MainMenuJobFragment();
                jobFragment.SetTitle(_viewModel.JobsString);
                adapter.AddFragment(jobFragment);
                Pager.Visibility = ViewStates.Visible;
            }

            if (jalriRel.dataproxy.DataStorage.Storage.CurrentUser.GetModuleActiveByParam(jalriRel.datamodel.GaltaZoUser.ModuleParamAndon))
            {
                MainMenuAndonFragment andonFragment = new MainMenuAndonFragment();
                andonFragment.SetTitle(_viewModel.AndonString);
                adapter.AddFragment(andonFragment);
                Pager.Visibility = ViewStates.Visible;
            }

            var viewPager = FindViewById<ViewPager>(Resource.Id.pager);
            // A limit of 2 keeps two pages on each side alive, so with all three tabs present none
            // of the fragments is torn down while swiping.
            viewPager.OffscreenPageLimit = 2;
            viewPager.Adapter = adapter;
            adapter.NotifyDataSetChanged();

            // A count of 0 means no module was active, so the empty message replaces the pager.
            if (adapter.Count == 0)
                _noModulesFoundTextView.Visibility = ViewStates.Visible;

            SetProgressBarVisibility(false);
        }

        protected override void OnPause()
        {
            base.OnPause();
            _viewModel.Pause();
        }

        protected override void OnStop()
        {
            base.OnStop();

            // The equipment fragment reference is only set when that module was added. The null
            // check covers users without it.
            if (_eqFragment?.Timer != null && _eqFragment.Timer.Enabled)
                _eqFragment.Timer.Stop();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            _viewModel.BackPressed();
        }

    }

}
