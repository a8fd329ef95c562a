/*
 * Shows the logistics requests for the equipment in DataStorage.Storage.SelectedEquipment and lets
 * the user raise new requests or open existing ones through IDialogService. Entries are fetched
 * through LogisticsController 15 at a time. ResumeAsync loads page 1 and takes the paging limits
 * from the first entry's Total. ListScrollEvent then appends later pages as the user scrolls to
 * the end. NormalButtonClick and UrgentButtonClick share one dialog flow and differ only in the
 * priority code they send. ListItemClickAsync reloads page 1 and resets paging when the dialog
 * reports a change. Until ResumeAsync has filled Items, ListScrollEvent loads nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using jalriRel.Controller.view;
using jalriRel.controller.view;
using jalriRel.datamodel;
using jalriRel.dataproxy;
using jalriRel.Dataproxy;
using jalriRel.Datamodel;
using static jalriRel.dataproxy.DataStorage;
using jalriRel.Resources;

namespace jalriRel.Viewmodel.FragmentViewmodels
{
    public class EquipmentFragmentLogisticsViewModel : INotifyPropertyChanged
    {
        private List<GaltaZoLogistic> _items;

        /// <summary>
        /// Maps logistics type ids to their descriptions. It is built once in the constructor and
        /// passed to every request dialog.
        /// </summary>
        private Dictionary<string, string> _logisticsTypes;

        /// <summary>
        /// Next page to fetch. Page 1 comes from a full reload, so scrolling starts at 2, and each
        /// LoadMoreItems call advances it by one.
        /// </summary>
        private int _page = 2;
        /// <summary>
        /// Upper bound on the entries held. It is recomputed as Total times 15 after a reload that
        /// returns entries; until then the default of 1000 applies.
        /// </summary>
        private int _maxItems = 1000;
        private int _previousTotalItemCount;
        /// <summary>
        /// Set while LoadMoreItems runs so ListScrollEvent does not start a second, overlapping
        /// fetch.
        /// </summary>
        private bool _isLoading;

        private readonly IDialogService _dialogService;
        private readonly LogisticsController _controller;

        //====== Style Labels ======
        public string NoLogisticsFoundString => AppResources.NoDataToDisplay;
        public string NormalString => AppResources.Normal;
        public string UrgentString => AppResources.Urgent;
        public string NewLogisticsRequestString => AppResources.NewLogisticsRequest;
        public string SelectUserString => AppResources.SelectUser;
        public string SelectTeamString => AppResources.SelectTeam;
        public string MessageString => AppResources.Message;
        public string CancelString => AppResources.Cancel;
        public string OkString => AppResources.Ok;
        public string SenderString => AppResources.Sender;
        public string TargetString => AppResources.Recipient;
        public string CreatedString => AppResources.Created;

        /// <summary>
        /// Raises PropertyChanged only when the whole list is replaced. AddRange and RemoveAll on
        /// the current list send no notification.
        /// </summary>
        public List<GaltaZoLogistic> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                OnPropertyChanged();
            }
        }

        //Constructor
        public EquipmentFragmentLogisticsViewModel(IDialogService dialogService, ICredentialsHandler credentialsHandler)
        {
            if (dialogService == null)
                throw new ArgumentNullException(nameof(dialogService));

            if (credentialsHandler == null)
                throw new ArgumentNullException(nameof(credentialsHandler));


            _dialogService = dialogService;
            _controller = new LogisticsController(credentialsHandler);
            Items = new List<GaltaZoLogistic>();

            // Keeps only types of the LogReq category that belong to the current user's domain.
            var types =
                DataStorage.Storage.Types
                    .Where(x => x.CategoryType == GaltaZoType.TypeCategory.LogReq && x.DomainId == DataStorage.Storage.CurrentUser.UserDomain)
                    .ToList();
            _logisticsTypes = new Dictionary<string, string>();

            // Dictionary.Add throws ArgumentException when two types share a TypesId, so duplicate
            // ids make the constructor fail.
            foreach (GaltaZoType type in types)
            {
                _logisticsTypes.Add(type.TypesId, type.TypeDescription);
            }
        }

        public async Task ResumeAsync()
        {
            await LoadItems();
            // Page 1 was just loaded, so the next scroll fetch asks for page 2.
            _page = 2;
            if (Items.Count > 0)
            {
                // Total is treated as a page count. With Total "4", _maxItems becomes 60 and pages
                // 2 to 4 may still be fetched. int.Parse throws FormatException on a non-numeric
                // Total.
                _maxItems = int.Parse(Items[0].Total) * 15;
                _previousTotalItemCount = Items.Count;
            }
            _isLoading = false;
        }

        //----------------Loading of Entries-----------------

        //loading first bunch of Logistics with each request (page 1)
        private async Task LoadItems()
        {
            // This assignment raises PropertyChanged, so bound views see an empty list while the
            // fetch is awaited.
            Items = new List<GaltaZoLogistic>();
            // Requests page "1" with a page size of "15", both passed as strings.
            Items = await _controller.GetLogisticsAsync(DataStorage.Storage.SelectedEquipment.Id, "1", 15.ToString());
            // Runs after the assignment, so the reordering changes the list in place and raises no
            // further PropertyChanged.
            SortCompletedItemsToBottom();
        }

        //separating non completed from completed entries and sort completed ones to the end
        private void SortCompletedItemsToBottom()
        {
            // An empty NextState marks a completed entry. Open A, done B and open C end up as A,
            // C, B, keeping the order within each group.
            var completedEntries = Items.Where(v => v.NextState == "").ToList();
            Items.RemoveAll(x => x.NextState == "");
            Items.AddRange(completedEntries);
        }

        //----------------Setter for Dialog Box-----------------

        //Setter for normal Logistics Request
        public async Task NormalButtonClick()
        {
            Dictionary<string, string> dialogResult = await _dialogService.CreateLogisticsDropdownDialog(AppResources.NewLogisticsRequest, AppResources.SelectTeam,
                AppResources.SelectUser, AppResources.Message,
                AppResources.Ok, AppResources.Cancel, DataStorage.Storage.Teams,
                DataStorage.Storage.Users, _logisticsTypes);
            // TryGetValue leaves the variable null when its key is absent from the dialog result.
            dialogResult.TryGetValue(_dialogService.KeyUser, out string selectedUserId);
            dialogResult.TryGetValue(_dialogService.KeyTeam, out string selectedTeamId);
            dialogResult.TryGetValue(_dialogService.KeyLogisticType, out string selectedLogisticsTypeId);
            dialogResult.TryGetValue(_dialogService.KeyMessage, out string message);
            // If neither a user nor a team was chosen, nothing is sent. The message and type may
            // still be null and are passed on as they are.
            if (selectedUserId == null && selectedTeamId == null) { return; }
            try
            {
                // Sends priority code "2"; UrgentButtonClick sends "0". An exception is answered
                // only with the error dialog, and the list is not reloaded here.
                await _controller.MakeLogisticsRequestAsync(DataStorage.Storage.SelectedEquipment.Id, "2", message, selectedTeamId, selectedUserId, DataStorage.Storage.CurrentUser.UserName, selectedLogisticsTypeId);
            }
            catch (Exception)
            {
                // The request did not reach the server: said in the error dialog the other tabs use.
                _dialogService.CreateSingleButtonDialog(AppResources.Error, AppResources.NewLogisticsRequest, AppResources.Close, () => 0);
            }
        }

        //Setter for urgent Logistics Request
        public async Task UrgentButtonClick()
        {
            Dictionary<string, string> dialogResult = await _dialogService.CreateLogisticsDropdownDialog(AppResources.NewLogisticsRequest, AppResources.SelectTeam,
                AppResources.SelectUser, AppResources.Message,
                AppResources.Ok, AppResources.Cancel, DataStorage.Storage.Teams,
                DataStorage.Storage.Users, _logisticsTypes);
            dialogResult.TryGetValue(_dialogService.KeyUser, out string selectedUserId);
            dialogResult.TryGetValue(_dialogService.KeyTeam, out string selectedTeamId);
            dialogResult.TryGetValue(_dialogService.KeyLogisticType, out string selectedLogisticsTypeId);
            dialogResult.TryGetValue(_dialogService.KeyMessage, out string message);
            if (selectedUserId == null && selectedTeamId == null) { return; }
            try
            {
                // Same flow as NormalButtonClick, except that it sends priority code "0".
                await _controller.MakeLogisticsRequestAsync(DataStorage.Storage.SelectedEquipment.Id, "0", message, selectedTeamId, selectedUserId, DataStorage.Storage.CurrentUser.UserName, selectedLogisticsTypeId);
            }
            catch (Exception)
            {
                // The request did not reach the server: said in the error dialog the other tabs use.
                _dialogService.CreateSingleButtonDialog(AppResources.Error, AppResources.NewLogisticsRequest, AppResources.Close, () => 0);
            }
        }

        //----------------"Infinite" Scrolling-----------------
        //Load next set of items on Scroll
        public async Task<bool> ListScrollEvent(int lastVisiblePosition)
        {
            try
            {
                // Stops once the entries held reach the limit derived from Total.
                if (_maxItems <= Items.Count) { return false; }
                if (Items.Count <= 0) { return false; }
                // Stops once the next page would pass the page count in Total. A non-numeric Total
                // throws, and the catch below turns that into false.
                if (_page > int.Parse(Items[0].Total)) { return false; }
                // Loads only when the last visible row is the final entry or past it and no fetch
                // is running. With 15 entries, position 14 triggers a load and position 13 does
                // not.
                if (lastVisiblePosition >= Items.Count - 1 && !_isLoading)
                {
                    await LoadMoreItems();
                    // True tells the caller that a page was fetched and may have been appended.
                    return true;
                }
            }
            catch (Exception) { return false; }

            return false;
        }

        //Load a maximum of 15 items per request (Page = 15 items)
        private async Task LoadMoreItems()
        {
            _isLoading = true;
            List<GaltaZoLogistic> logistics = await _controller.GetLogisticsAsync(DataStorage.Storage.SelectedEquipment.Id, _page.ToString(), 15.ToString());
            // The batch is dropped if it contains the current first entry, as GaltaZoLogistic's
            // equality decides. _page advances either way, and appending raises no
            // PropertyChanged.
            if (!logistics.Contains(Items[0])) { Items.AddRange(logistics); }
            _page++;
            _isLoading = false;
            _previousTotalItemCount = Items.Count;
        }

        //Change entries after item click
        public async Task ListItemClickAsync(int index)
        {
            // The dialog's result says whether the entry changed. index must be within Items, or
            // the indexer throws.
            bool hasUpdated = await _dialogService.CreateLogisticDialogAsync(Items[index], null, AppResources.LogisticsRequest,
                AppResources.Priority, AppResources.Recipient, AppResources.Sender,
                AppResources.Status, AppResources.Date, AppResources.Time, AppResources.Message,
                AppResources.Respond, AppResources.SendResponse, AppResources.ResponseSent, AppResources.Ok, AppResources.Cancel, AppResources.Close);
            if (!hasUpdated)
                return;
            // Paging restarts at page 2 because the refresh below reloads page 1.
            _page = 2;
            await RefreshLogisticsList();
            if (_items.Count > 0)
            {
                _maxItems = int.Parse(_items[0].Total) * 15;
                _previousTotalItemCount = _items.Count;
            }
        }

        private async Task RefreshLogisticsList()
        {
            // Assigns the backing field, so unlike LoadItems no PropertyChanged is raised and
            // completed entries are not moved to the bottom.
            _items = new List<GaltaZoLogistic>();
            _items = await _controller.GetLogisticsAsync(DataStorage.Storage.SelectedEquipment.Id, "1", 15.ToString());
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
