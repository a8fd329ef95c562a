/*
 * Drives a reply screen that works in one of two modes, chosen on each resume: alert replies or
 * logistics requests. ResumeAsync records the mode and loads the matching record, putting the
 * alert into shared storage or the logistics request into a field, and swallows any failure.
 * SendButtonClick then branches on that stored mode. For alerts it asks for confirmation, sends
 * the reply and moves to the alert details screen; for logistics it hands the loaded request to
 * the dialog service.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using jalriRel.Controller.view;
using jalriRel.controller.view;
using jalriRel.dataproxy;
using jalriRel.Dataproxy;
using jalriRel.datamodel;
using jalriRel.navigation;
using jalriRel.Resources;

namespace jalriRel.viewmodel
{
    /// <summary>
    /// Respond screen: sends a reply to an alert call, or opens the dialog for a logistics request.
    /// </summary>
    public class RespondViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// False until ResumeAsync runs, so a send before any resume takes the alert path.
        /// </summary>
        private bool _isLogistics;

        private readonly IDialogService _dialogService;
        private readonly AndonController _andonController;
        private readonly LogisticsController _logisticsController;
        private readonly DataController _dataController;
        /// <summary>
        /// Used only for the alert reply in SendButtonClick.
        /// </summary>
        private readonly GaltaZoBackendCalls _backend;

        /// <summary>
        /// Null until a logistics ResumeAsync succeeds; a failed load leaves any earlier value in
        /// place.
        /// </summary>
        private GaltaZoLogistic _selectedLogistic;

        public string TitleString => AppResources.Respond;
        public string MessageString => AppResources.Message;
        public string ResponseString => AppResources.Response;
        public string SendButtonString => AppResources.Send;
        public string BackString => AppResources.Back;

        public RespondViewModel(IDialogService dialogService, ICredentialsHandler credentialsHandler)
        {
            if (dialogService == null)
            {
                throw new ArgumentNullException(nameof(dialogService));
            }
            if (credentialsHandler == null)
            {
                throw new ArgumentNullException(nameof(credentialsHandler));
            }
            _dialogService = dialogService;
            _backend = new GaltaZoBackendCalls(credentialsHandler);

            // Each controller gets the same credentials handler as the backend wrapper.
            _andonController = new AndonController(credentialsHandler);
            _logisticsController = new LogisticsController(credentialsHandler);
            _dataController = new DataController(credentialsHandler);
        }

        public async Task ResumeAsync(bool isLogistics, string callId)
        {
            try
            {
                // The mode is stored first so SendButtonClick picks the right path even if loading
                // below fails.
                _isLogistics = isLogistics;

                if (isLogistics)
                {
                    // Only the logistics path fills this field; shared storage is left untouched.
                    _selectedLogistic = await _logisticsController.GetLogisticsReqByIdAsync(callId);
                }
                else
                {
                    // The alert is kept in shared storage because the confirm callback and the
                    // details screen read it from there.
                    DataStorage.Storage.SelectedAndon = await _dataController.GetMessageAsync(callId);
                    // If the stored alert is null, reading EquipmentId throws and the empty catch
                    // swallows it. Whatever this call returns is not kept here.
                    await _andonController.GetLastAndonCallAsync(DataStorage.Storage.SelectedAndon.EquipmentId);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// For alerts nothing happens until a message has loaded; for logistics the dialog handles
        /// sending itself.
        /// </summary>
        public void SendButtonClick(string message)
        {
            if (!_isLogistics)
            {
                // An alert left in storage by an earlier screen also passes this check, since
                // storage is overwritten only when a load succeeds.
                if (DataStorage.Storage.SelectedAndon != null)
                { 
                    _dialogService.CreateTwoButtonDialog(
                        AppResources.Confirm, 
                        AppResources.AndonResponseConfirmation, 
                        AppResources.Cancel, 
                        AppResources.Ok,
                        () =>
                        {
                            return 0;
                        },
                        () =>
                        {
                            // The response call is not awaited, so navigation happens before it
                            // completes.
                            _backend.Respond(DataStorage.Storage.SelectedAndon.Id, message);
                            MaintNavigator.Navigator().NavigateAndonDetails();
                            return 0;
                        });
                }
            }
            else
            {
                // Not awaited. The dialog receives the loaded request even if it is still null
                // after a failed load, and all its labels come from resources.
                _dialogService.CreateLogisticDialogAsync(_selectedLogistic, null, AppResources.LogisticsRequest,AppResources.Priority,AppResources.Recipient,AppResources.Sender,AppResources.Status,AppResources.Date,AppResources.Time,AppResources.Message,AppResources.Respond,AppResources.SendResponse,AppResources.ResponseSent, AppResources.Ok, AppResources.Cancel,AppResources.Close);
            }
        }

        /// <summary>
        /// Raised only through NotifyPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
