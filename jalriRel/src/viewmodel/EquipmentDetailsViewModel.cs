/*
 * Supplies tab titles for an equipment details screen and refreshes the selected equipment held in
 * shared DataStorage. ResumeAsync reloads the record, then fetches its last andon call, then its
 * apps. Pause stops a running refresh between those steps by cancelling its token source and
 * swapping in a fresh one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalriRel.controller.view;
using jalriRel.dataproxy;
using jalriRel.Dataproxy;
using jalriRel.datamodel;
using jalriRel.Resources;

namespace jalriRel.viewmodel
{
    public class EquipmentDetailsViewModel
    {
        public string TitleString => AppResources.AssetDetails;
        public string AndonFragmentTitleString => AppResources.Andon;
        public string DocumentsFragmentTitleString => AppResources.Documents;
        public string FaultsFragmentTitleString => AppResources.Faults;
        public string JobsFragmentTitleString => AppResources.Jobs;
        public string LogisticsFragmentTitleString => AppResources.Logistics;
        public string MeasurementsFragmentTitleString => AppResources.Measurements;
        public string OeeFragmentTitleString => "Oee";
        public string OverviewFragmentTitleString => AppResources.Overview;

        private readonly ListEquipmentController _controller;
        private readonly AndonController _andonController;
        private CancellationTokenSource _cts;

        public EquipmentDetailsViewModel(ICredentialsHandler credentialsHandler)
        {
            if (credentialsHandler == null)
            {
                throw new ArgumentNullException(nameof(credentialsHandler));
            }
            _controller = new ListEquipmentController(credentialsHandler);
            _andonController = new AndonController(credentialsHandler);
            _cts = new CancellationTokenSource();
        }

        public void Pause()
        {
            // Cancelling and then replacing the source means a later ResumeAsync gets an
            // uncancelled token, while a refresh already running keeps its old, now cancelled one.
            _cts.Cancel();
            _cts = new CancellationTokenSource();
        }

        public async Task ResumeAsync()
        {
            // The token is captured once, so Pause affects only this run. Cancellation is checked
            // only between steps, so a record already stored in DataStorage stays there even if
            // the remaining steps are skipped.
            CancellationToken token = _cts.Token;
            try
            {
                DataStorage.Storage.SelectedEquipment = await _controller.GetSingleEquipmentByIdAsync(DataStorage.Storage.SelectedEquipment.Id);
                token.ThrowIfCancellationRequested();
                // The Id is read from the record that was just reloaded and stored.
                await _andonController.GetLastAndonCallAsync(DataStorage.Storage.SelectedEquipment.Id);
                token.ThrowIfCancellationRequested();
                DataStorage.Storage.SelectedEquipment.Apps = await _controller.GetEqAppsAsync(DataStorage.Storage.SelectedEquipment.Id);
            }
            catch (OperationCanceledException)
            {
                //cancel caught
            }
        }
    }
}
