/*
 * Shows details for the equipment stored as selected in DataStorage as swipeable pages: an
 * overview page first, then one page for each application tab the equipment lists. OnCreate starts
 * a 200 ms timer and creates the view model. The first OnResume awaits the view model, builds the
 * fragments through SetupFragments and attaches them to the ViewPager through the pager adapter.
 * The timer posts CheckIfFragmentsResumed to the UI thread until every active fragment reports it
 * is loaded; the check then hides the progress bar, clears the shared back-button lock and stops
 * the timer. OnPause stops the timer and OnResume starts a fresh one.
 */
namespace FenreRa.UI
{
    using Android.App;
    using Android.Content.PM;
    using Android.Content.Res;
    using Android.Support.Design.Widget;
    using Android.Support.V4.View;
    using Android.Views;
    using Android.Widget;
    using Android.Support.V4.App;
    using FenreRa.UI.Components;
    using FenreRa.UI.Fragments;
    using jalriRel.datamodel;
    using jalriRel.Dataproxy;
    using jalriRel.viewmodel;
    using System.Collections.Generic;
    using System.Linq;
    using Android.Content;
    using System;
    using Timer = System.Timers.Timer;

    [Activity(ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/Theme.AppCompat.Light.DarkActionBar")]
    public class ActivityEquipmentDetails : BaseActivity, IEquipmentDetails
    {
        /// <summary>
        /// SetupFragments compares these values with each EqApplication.ParamName. A tab page is
        /// created only when some application carries the matching name.
        /// </summary>
        private const string AndonTab = "hm_tabs_andon";
        private const string OeeTab = "hm_tabs_oee";
        private const string MeasurementsTab = "hm_tabs_measurement";
        private const string FaultsTab = "hm_tabs_faults";
        private const string JobsTab = "hm_tabs_jobs";
        private const string LogisticsTab = "logistics";
        private const string DocsTab = "hm_tabs_docs";
        
        /// <summary>
        /// Each page fragment stays null unless its tab is present. The overview fragment receives
        /// all of them, nulls included.
        /// </summary>
        private EquipmentAndonFragment _andonFragment;
        private EquipmentDocumentsFragment _documentsFragment;
        private EquipmentFaultsFragment _faultsFragment;
        private EquipmentJobsFragment _jobsFragment;
        private EquipmentLogisticsFragment _logisticsFragment;
        private EquipmentMeasurementsFragment _measurementsFragment;
        private EquipmentOeeFragment _oeeFragment;
        private EquipmentOverviewFragment _overviewFragment;

        private ViewPager _viewPager;
        /// <summary>
        /// Holds every fragment that must report loaded before the progress bar is hidden, with the
        /// overview added last. It stays null until SetupFragments builds it.
        /// </summary>
        private List<GenericViewPagerFragment> _activeFragments;
        private GenericFragmentPagerAdaptor _adapter;

        private EquipmentDetailsViewModel _viewModel;
        /// <summary>
        /// Set once the pages are built, so later resumes skip rebuilding. Only OnDestroy clears
        /// it.
        /// </summary>
        private bool _isLoaded = false;
        /// <summary>
        /// StartTimer replaces this with a new instance on each call, so the field always refers to
        /// the latest timer.
        /// </summary>
        public Timer Timer;

        #region Lifecycle methods
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            // The timer runs before any pages exist. Its check returns early until OnResume builds
            // _activeFragments.
            StartTimer();
            this.SetContentView(Resource.Layout.EquipmentDetails);

            _viewModel = new EquipmentDetailsViewModel(new dataproxy.CredentialsHandlerAndroid(this));
            this.Title = _viewModel.TitleString;

            this._viewPager = FindViewById<ViewPager>(Resource.Id.equipmentdetails_viewpager);
        }

        protected override async void OnResume()
        {
            // OnPause disables the timer, so a resumed activity gets a new one. On the first
            // resume after OnCreate it is still enabled and is kept.
            if (!Timer.Enabled)
                StartTimer();
            base.OnResume();

            // Pages are built only once per activity instance. Later resumes only restart the
            // timer, and its check then hides the progress bar again.
            if (this._isLoaded)
            {
                return;
            }

            // The progress overlay stays visible until CheckIfFragmentsResumed finds every
            // fragment loaded.
            this.SetProgressBarVisibility(true);
            await this._viewModel.ResumeAsync();

            // Select last selecteq for data storage
            var selectedEq = jalriRel.dataproxy.DataStorage.Storage.SelectedEquipment;

            // With no selected equipment the main menu is started, but this method still
            // continues. SetupFragments accepts null and then builds only the overview page.
            if (selectedEq == null)
            {
                var activity = new Intent(this, typeof(ActivityMainMenu));
                StartActivity(activity);
            }

            // The adapter must exist before SetupFragments, because that method adds the pages to
            // it.
            this._adapter = new GenericFragmentPagerAdaptor(this.SupportFragmentManager);
            SetupFragments(selectedEq);

            // Sets the limit to the page count so the pager creates every page up front, not just
            // the neighbours of the current page.
            this._viewPager.OffscreenPageLimit = this._adapter.Count;
            this._viewPager.Adapter = this._adapter;
            this._adapter.NotifyDataSetChanged();
            this._viewPager.CurrentItem = 0;
            this._overviewFragment.SetViewPager(_viewPager);
            this._isLoaded = true;
        }

        protected override void OnPause()
        {
            Timer.Enabled = false;
            base.OnPause();
            this._viewModel.Pause();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            this._isLoaded = false;
        }
        #endregion

        #region Utility methods
        /// <summary>
        /// Works in two passes. The first creates each present tab's fragment with its page index
        /// and title. The second creates the overview with references to them, then adds the
        /// overview and the tabs to the adapter in the same order as their indexes.
        /// </summary>
        private void SetupFragments(GaltaZoEquipment eq)
        {
            this._activeFragments = new List<GenericViewPagerFragment>();
            // Index 0 belongs to the overview, so tabs are numbered from 1. Example: with only
            // andon and faults applications, andon gets 1 and faults 2, matching their adapter
            // positions after the overview.
            var tabIndex = 1;

            if (eq?.Apps != null)
            {
                if (eq.Apps.Exists((GaltaZoEquipment.EqApplication app) => (app.ParamName == AndonTab)))
                {
                    this._andonFragment = new EquipmentAndonFragment(tabIndex);
                    this._andonFragment.SetTitle(this._viewModel.AndonFragmentTitleString);
                    this._activeFragments.Add(this._andonFragment);
                    tabIndex++;
                }

                if (eq.Apps.Exists((GaltaZoEquipment.EqApplication app) => app.ParamName == MeasurementsTab))
                {
                    this._measurementsFragment = new EquipmentMeasurementsFragment(tabIndex);
                    this._measurementsFragment.SetTitle(this._viewModel.MeasurementsFragmentTitleString);
                    this._activeFragments.Add(this._measurementsFragment);
                    tabIndex++;
                }

                if (eq.Apps.Exists((GaltaZoEquipment.EqApplication app) => app.ParamName == FaultsTab))
                {
                    this._faultsFragment = new EquipmentFaultsFragment(tabIndex);
                    this._faultsFragment.SetTitle(this._viewModel.FaultsFragmentTitleString);
                    this._activeFragments.Add(this._faultsFragment);
                    tabIndex++;
                }

                if (eq.Apps.Exists((GaltaZoEquipment.EqApplication app) => app.ParamName == JobsTab))
                {
                    this._jobsFragment = new EquipmentJobsFragment(tabIndex);
                    this._jobsFragment.SetTitle(this._viewModel.JobsFragmentTitleString);
                    this._activeFragments.Add(this._jobsFragment);
                    tabIndex++;
                }

                if (eq.Apps.Exists((GaltaZoEquipment.EqApplication app) => app.ParamName == LogisticsTab))
                {
                    this._logisticsFragment = new EquipmentLogisticsFragment(tabIndex);
                    this._logisticsFragment.SetTitle(this._viewModel.LogisticsFragmentTitleString);
                    this._activeFragments.Add(this._logisticsFragment);
                    tabIndex++;
                }

                // Docs is the last possible tab, so the index is not advanced after it.
                if (eq.Apps.Exists((GaltaZoEquipment.EqApplication app) => app.ParamName == DocsTab))
                {
                    this._documentsFragment = new EquipmentDocumentsFragment(tabIndex);
                    this._documentsFragment.SetTitle(this._viewModel.DocumentsFragmentTitleString);
                    this._activeFragments.Add(this._documentsFragment);
                }
            }

            // Without an application list there are no tab fragments, so the overview is given
            // nulls only.
            this._overviewFragment = eq?.Apps != null
                                         ? new EquipmentOverviewFragment(
                                             this._measurementsFragment,
                                             this._faultsFragment,
                                             this._documentsFragment,
                                             this._andonFragment,
                                             this._oeeFragment,
                                             this._jobsFragment,
                                             this._logisticsFragment)
                                         : new EquipmentOverviewFragment(null, null, null, null, null, null, null);
            this._overviewFragment.SetTitle(this._viewModel.OverviewFragmentTitleString);
            this._adapter.AddFragment(this._overviewFragment);
            // The overview goes last in _activeFragments, so the load check reaches it only after
            // every tab.
            this._activeFragments.Add(this._overviewFragment);

            // This repeats the first pass's conditions in the same order, which keeps each adapter
            // position equal to the index given above.
            if (eq?.Apps != null)
            {
                if (eq.Apps.Exists((app) => app.ParamName == AndonTab))
                {
                    this._adapter.AddFragment(this._andonFragment);
                }

                if (eq.Apps.Exists((app) => app.ParamName == MeasurementsTab))
                {
                    this._adapter.AddFragment(this._measurementsFragment);
                }

                if (eq.Apps.Exists((app) => app.ParamName == FaultsTab))
                {
                    this._adapter.AddFragment(this._faultsFragment);
                }

                if (eq.Apps.Exists((app) => app.ParamName == JobsTab))
                {
                    this._adapter.AddFragment(this._jobsFragment);
                }

                if (eq.Apps.Exists((app) => app.ParamName == LogisticsTab))
                {
                    this._adapter.AddFragment(this._logisticsFragment);
                }

                if (eq.Apps.Exists((app) => app.ParamName == DocsTab))
                {
                    this._adapter.AddFragment(this._documentsFragment);
                }
            }
        }

        #endregion Utility methods

        public override void OnBackPressed()
        {
            // The lock lives in shared DataStorage. The splash screen sets it during login and
            // CheckIfFragmentsResumed clears it, so back presses are ignored while it is set.
            if (!jalriRel.dataproxy.DataStorage.Storage.IsBackButtonDisabled)
            {
                // The timer is stopped before the activity leaves so its check stops firing.
                Timer.Enabled = false;
                base.OnBackPressed();
            }
        }
        public void StartTimer()
        {
            Timer = new Timer();
            // The interval is in milliseconds, so the load state is checked five times a second.
            Timer.Interval = 200;
            Timer.Elapsed += OnTimedEvent;
            Timer.Enabled = true;
        }
        #region Event Handlers
        /// <summary>
        /// Runs on a timer thread, so the check is posted to the UI thread.
        /// </summary>
        private void OnTimedEvent(Object sender, System.Timers.ElapsedEventArgs e)
        {
            RunOnUiThread(CheckIfFragmentsResumed);
        }


        private void CheckIfFragmentsResumed()
        {
            // The list is null until OnResume has built the pages.
            if (_activeFragments == null)
            {
                return;
            }

            // Returns at the first fragment that is not loaded, so reaching the last element means
            // all earlier ones were loaded. Example: if the faults tab is not loaded, the method
            // returns there and the next tick tries again.
            foreach (var fragment in _activeFragments)
            {
                if (!fragment.IsLoaded())
                {
                    return;
                }
                // Last() is the overview. Matching it by reference ends loading: the back button
                // is unlocked, the timer stopped and the progress bar hidden.
                if (fragment == _activeFragments.Last())
                {
                    jalriRel.dataproxy.DataStorage.Storage.IsBackButtonDisabled = false;
                    Timer.Enabled = false;
                    this.SetProgressBarVisibility(false);
                }
            }
        }
        #endregion Event Handlers
        /// <summary>
        /// This is an explicit interface implementation, so the pager can only be reached through
        /// an IEquipmentDetails reference.
        /// </summary>
        ViewPager IEquipmentDetails.GetViewPager()
        {
            return _viewPager;
        }
    }

}
