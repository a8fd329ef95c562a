/*
 * Holds two snapshots of andon calls for the main menu: the user's queue and all calls, both
 * copied from DataStorage after AndonController has loaded them. ResumeAsync and
 * RefreshButtonClick reload both lists and check a shared cancellation token after each load.
 * ViewQueue decides which list a tapped position indexes. Pause cancels the current token and
 * replaces it. A reload already running then stops before overwriting the lists, while later
 * reloads get a fresh token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using jalriRel.controller.view;
using jalriRel.dataproxy;
using jalriRel.Dataproxy;
using static jalriRel.dataproxy.DataStorage;
using jalriRel.datamodel;
using jalriRel.navigation;
using jalriRel.Resources;

namespace jalriRel.Viewmodel.FragmentViewmodels
{
    public class MainMenuAndonFragmentViewModel
    {
        //Style
        public string TitleString => AppResources.Andon;
        public string MyAndonsString => AppResources.MyAndons;
        public string AllAndonsString => AppResources.AllAndons;
        public string MessageString => AppResources.Message;
        public string CreatedString => AppResources.Created;
        public string ReportAvailableString => AppResources.ReportAvailable;
        public string YesString => AppResources.Yes;
        public string NoString => AppResources.No;
        public string NoItemsFoundString => AppResources.NoDataToDisplay;

        //var for toggle
        private readonly AndonController _controller;
        private List<GaltaZoAndonCall> _myAndons;

        /// <summary>
        /// Replaced in Pause. Each load reads the token once at its start, so a cancel reaches only
        /// the loads already running.
        /// </summary>
        private CancellationTokenSource _cts;

        //var for all user can view
        public List<GaltaZoAndonCall> AllAndons { get; set; }
        /// <summary>
        /// True selects MyAndons and false selects AllAndons; only ListItemClick reads it.
        /// </summary>
        public bool ViewQueue { get; set; } = true;

        public List<GaltaZoAndonCall> MyAndons
        {
            get { return _myAndons; }
            set { _myAndons = value; }
        }

        public MainMenuAndonFragmentViewModel(ICredentialsHandler credentialsHandler)
        {
            if (credentialsHandler == null)
                throw new ArgumentNullException(nameof(credentialsHandler));

            _controller = new AndonController(credentialsHandler);
            // The lists are copied, so later changes to the storage lists do not alter what this
            // view model holds.
            MyAndons = new List<GaltaZoAndonCall>(DataStorage.Storage.AndonQueue);
            AllAndons = new List<GaltaZoAndonCall>(DataStorage.Storage.Andons);

            _cts = new CancellationTokenSource();
        }

        public async Task ResumeAsync()
        {
            CancellationToken token = _cts.Token;

            try
            {
                // The back button stays disabled until both loads finish or are cancelled.
                DataStorage.Storage.IsBackButtonDisabled = true;

                await _controller.LoadAll();
                // The controller is not given the token, so a cancel is noticed only after each
                // load returns. LoadQueue is skipped if Pause ran during LoadAll.
                token.ThrowIfCancellationRequested();

                await _controller.LoadQueue();
                token.ThrowIfCancellationRequested();

                MyAndons = new List<GaltaZoAndonCall>(DataStorage.Storage.AndonQueue);
                AllAndons = new List<GaltaZoAndonCall>(DataStorage.Storage.Andons);

                DataStorage.Storage.IsBackButtonDisabled = false;
            }
            catch (OperationCanceledException)
            {
                DataStorage.Storage.IsBackButtonDisabled = false;
            }
        }

        public void Pause()
        {
            _cts.Cancel();
            // A fresh source is needed because a cancelled one stays cancelled.
            _cts = new CancellationTokenSource();
        }


        public void ListItemClick(int position)
        {
            try
            {
                // position must be valid for the list that ViewQueue selects, or the indexer
                // throws.
                DataStorage.Storage.SelectedAndon = (!ViewQueue) ? AllAndons[position] : MyAndons[position];
                MaintNavigator.Navigator().NavigateAndonDetails();
            }
            catch (OperationCanceledException)
            {
                DataStorage.Storage.IsBackButtonDisabled = false;
            }
        }

        public void SettingsButtonClick()
        {
            MaintNavigator.Navigator().NavigateSettings();
        }

        public async Task RefreshButtonClick()
        {
            CancellationToken token = _cts.Token;

            try
            {
                // Same load order and cancellation checks as ResumeAsync, but the back button is
                // left as it is.
                await _controller.LoadAll();
                token.ThrowIfCancellationRequested();

                await _controller.LoadQueue();
                token.ThrowIfCancellationRequested();

                MyAndons = new List<GaltaZoAndonCall>(DataStorage.Storage.AndonQueue);
                AllAndons = new List<GaltaZoAndonCall>(DataStorage.Storage.Andons);
            }
            catch (OperationCanceledException) { }


        }
    }
}
