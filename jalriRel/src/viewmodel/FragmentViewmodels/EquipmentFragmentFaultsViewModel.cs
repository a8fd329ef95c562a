/*
 * Runs the faults tab of the equipment view. ResumeAsync loads the first 15 faults of the
 * equipment selected in DataStorage, and ListScrollEvent and LoadMoreItems append 15-item pages as
 * the list reaches its end. Pause cancels the shared CancellationTokenSource and puts a new one in
 * its place. Each call captures the current token when it starts, so work begun before a Pause
 * sees the cancellation while later calls run with the fresh token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using jalriRel.controller.view;
using jalriRel.datamodel;
using jalriRel.Dataproxy;
using jalriRel.Resources;
using jalriRel.dataproxy;
using jalriRel.navigation;

namespace jalriRel.Viewmodel.FragmentViewmodels
{
    public class EquipmentFragmentFaultsViewModel
    {

        private readonly DataController _controller;

        public string NoFaultsFoundString
        {
            get { return AppResources.NoDataToDisplay; }
        }

        public List<GaltaZoFault> Faults { get; private set; }

        private int _page = 2;
        private int _maxItems = 1000;
        private int _previousTotalItemCount;

        private bool _isLoading;
        private CancellationTokenSource _cts;

        public string IdString
        {
            get { return AppResources.Id; }
        }

        public string FaultGroupString
        {
            get { return AppResources.FaultGroup; }
        }

        public string FaultLocationString
        {
            get { return AppResources.FaultLocation; }
        }

        public string FaultTypeString
        {
            get { return AppResources.FaultType; }
        }

        public string FaultReasonString
        {
            get { return AppResources.FaultReason; }
        }

        public string NotesString
        {
            get { return AppResources.Notes; }
        }

        public string CreatedString
        {
            get { return AppResources.Created; }
        }

        public EquipmentFragmentFaultsViewModel(ICredentialsHandler credentialsHandler)
        {
            if (credentialsHandler == null)
            {
                throw new ArgumentNullException(nameof(credentialsHandler));
            }

            _controller = new DataController(credentialsHandler);
            Faults = new List<GaltaZoFault>();
            _cts = new CancellationTokenSource();
        }

        /// <summary>
        /// The token is checked only after Faults and _page are assigned, so a Pause during the
        /// fetch still leaves the new list in place; the resulting OperationCanceledException is
        /// swallowed.
        /// </summary>
        public async Task ResumeAsync()
        {
            var token = _cts.Token;
            try
            {
                Faults = await _controller.GetFaultsAsync(DataStorage.Storage.SelectedEquipment.Id, "1", 15.ToString());
                _page = 2;
                
                token.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                
            }
        }

        /// <summary>
        /// Replacing the source right after cancelling it gives the next ResumeAsync or scroll
        /// event an uncancelled token.
        /// </summary>
        public void Pause()
        {
            _cts.Cancel();
            _cts = new CancellationTokenSource();
        }


        /// <summary>
        /// Opens fault-report creation from a thread-pool task, with true as its flag.
        /// </summary>
        public async Task CreateFaultReportButtonClick()
        {
            await Task.Run(() =>
            {
                MaintNavigator.Navigator().NavigateCreateFaultReport(true);
            });
        }

        /// <summary>
        /// Uses the same guards as the andon tab: false for an empty list, a list of 1000 or more,
        /// a next page beyond the first fault's Total, or a position short of the last index. A
        /// cancellation or any other exception from LoadMoreItems is caught and also yields false.
        /// </summary>
        public async Task<bool> ListScrollEvent(int lastVisiblePosition)
        {
            var token = _cts.Token;
            try
            {
                if (_maxItems <= Faults.Count || Faults.Count <= 0 )
                {
                    return false;
                }

                if (_page > int.Parse(Faults[0].Total))
                {
                    return false;
                }

                if (lastVisiblePosition >= (Faults.Count - 1) && !_isLoading)
                {
                    await LoadMoreItems(token);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Checks the token before starting and again after appending, so a load cancelled partway
        /// through still adds its page and advances _page before it throws. A page that already
        /// contains the first fault is dropped.
        /// </summary>
        private async Task LoadMoreItems(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            _isLoading = true;
            
            try
            {
                var result  = 
                    await _controller.GetFaultsAsync(DataStorage.Storage.SelectedEquipment.Id, _page.ToString(), 15.ToString());
                if (!result.Contains(Faults[0]))
                {
                    Faults.AddRange(result);
                }
                _page++;
            }
            finally
            {
                _isLoading = false;
            }
            _previousTotalItemCount = Faults.Count;
            token.ThrowIfCancellationRequested();
        } 
    }
}
