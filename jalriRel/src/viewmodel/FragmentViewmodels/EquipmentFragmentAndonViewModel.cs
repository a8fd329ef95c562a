/*
 * Drives the equipment view's andon tab. ResumeAsync loads the first 15 andon calls for the
 * equipment selected in DataStorage and resets paging, then ListScrollEvent and LoadMoreItems
 * append further 15-item pages as the list is scrolled to its end. ListItemClickAsync opens the
 * fault report linked to a tapped call. The three status buttons compare the equipment's last
 * andon call with a color code: Normal opens fault-report creation, while Alarm and Fault collect
 * a message, team and user in a dropdown dialog and post state "2" or "0" through the backend.
 * Requesting the state that is already current shows an error dialog instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using jalriRel.Controller.view;
using jalriRel.controller.view;
using jalriRel.datamodel;
using jalriRel.dataproxy;
using jalriRel.Dataproxy;
using jalriRel.Resources;
using jalriRel.navigation;

namespace jalriRel.Viewmodel.FragmentViewmodels
{
    public class EquipmentFragmentAndonViewModel
    {
        private int _previousTotalItemCount;

        /// <summary>
        /// Set only while LoadMoreItems runs, so a scroll event that arrives during a load does not
        /// request the same page again.
        /// </summary>
        private bool _isLoading;

        private readonly IDialogService _dialogService;
        private readonly AndonController _andonController;
        private readonly DataController _dataController;
        private readonly GaltaZoBackendCalls _backend;


        public string FaultReportString
        {
            get { return AppResources.FaultReport; }
        }

        public string NoFaultReportFoundString
        {
            get { return AppResources.NoFaultReportFound; }
        }

        public string OkString
        {
            get { return AppResources.Ok; }
        }

        public string ProjectNoString
        {
            get { return AppResources.ProjectNumber; }
        }
        public string FaultGroupString
        {
            get { return AppResources.FaultGroup; }
        }
        public string FaultTypeString
        {
            get { return AppResources.Type; }
        }
        public string FaultLocationString
        {
            get { return AppResources.FaultLocation; }
        }
        public string FaultReasonString
        {
            get { return AppResources.FaultReason; }
        }
        public string ConsequenceString
        {
            get { return AppResources.Consequence; }
        }
        public string DateString
        {
            get { return AppResources.Date; }
        }
        public string TimeString
        {
            get { return AppResources.Time; }
        }
        public string CreatedByString
        {
            get { return AppResources.CreatedBy; }
        }
        public string DurationString
        {
            get { return AppResources.Duration; }
        }
        public string NotesString
        {
            get { return AppResources.Notes; }
        }
        public string CloseString
        {
            get { return AppResources.Close; }
        }
        public string NormalString
        {
            get { return AppResources.Normal; }
        }
        public string AlarmString
        {
            get { return AppResources.Alarm; }
        }
        public string StopString
        {
            get { return AppResources.Stop; }
        }


        public string NoItemsFoundString
        {
            get { return AppResources.NoDataToDisplay; }
        }

        /// <summary>
        /// Replaced by ResumeAsync and extended in place by LoadMoreItems; item 0's Total sets the
        /// paging limit, and item 0 also marks a repeated page.
        /// </summary>
        public List<GaltaZoAndonCall> Andons { get; private set; }


        /// <summary>
        /// _page is the next page to fetch and starts at 2 because ResumeAsync supplies page 1;
        /// _maxItems stops further requests once the list holds 1000 items.
        /// </summary>
        private int _page = 2;
        private int _maxItems = 1000;

        public EquipmentFragmentAndonViewModel(IDialogService dialogService, ICredentialsHandler credentialsHandler)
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
            _andonController = new AndonController(credentialsHandler);
            _dataController = new DataController(credentialsHandler);
            _backend = new GaltaZoBackendCalls(credentialsHandler);

            Andons = new List<GaltaZoAndonCall>();
        }

        public async Task ResumeAsync()
        {
            // Replaces the list with page 1, so scrolling continues from page 2.
            Andons = await _andonController.GetAndonCallsAsync(DataStorage.Storage.SelectedEquipment.Id, "1", "15");
            _page = 2;
            // The status buttons check the last call, so it is refreshed with the list.
            await _andonController.GetLastAndonCallAsync(DataStorage.Storage.SelectedEquipment.Id);
        } 

        /// <summary>
        /// Returns true only when another page was actually loaded. Each guard returns false: an
        /// empty list, a list at the 1000-item cap, a next page beyond the first item's Total, or a
        /// last visible position short of the final index. The comparison treats Total as a page
        /// count, so with Total "3" pages 2 and 3 load and page 4 is refused. Any exception,
        /// including a Total that int.Parse rejects or a failed request, is swallowed and reported
        /// as false.
        /// </summary>
        public async Task<bool> ListScrollEvent(int lastVisiblePosition)
        {
            try
            {
                if (_maxItems <= Andons.Count || Andons.Count <= 0)
                {
                    return false;
                }

                if (_page > int.Parse(Andons[0].Total))
                {
                    return false;
                }

                // With 15 items the last index is 14, so a lastVisiblePosition of 14 or more
                // starts the next page when no load is running.
                if (lastVisiblePosition >= (Andons.Count - 1) && !_isLoading)
                {
                    await LoadMoreItems();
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
        /// Fetches page _page for the selected equipment and appends it. If the returned page
        /// already contains the list's first item, as judged by the item type's Equals, the whole
        /// result is dropped so a repeated first page does not duplicate rows. _page advances in
        /// either case. The finally block clears _isLoading even when the request throws, so later
        /// scrolls are not blocked, and the exception then goes on to ListScrollEvent.
        /// </summary>
        private async Task LoadMoreItems()
        {            
            _isLoading = true;

            try
            {
                var result = await _andonController.GetAndonCallsAsync(DataStorage.Storage.SelectedEquipment.Id, _page.ToString(), "15");
                if (!result.Contains(Andons[0]))
                {
                    Andons.AddRange(result);
                }
                _page++;
            }
            finally
            {
                _isLoading = false;
            }
            _previousTotalItemCount = Andons.Count;
        }

        /// <summary>
        /// Calls with color code "1" are ignored. For any other call, a missing report id (null,
        /// empty or the literal text "null") shows a single-button notice and stops. Otherwise the
        /// report is fetched by its id and shown in the fault report dialog with its localized
        /// field labels.
        /// </summary>
        public async Task ListItemClickAsync(int position)
        {
            if (Andons[position].AndonColorCode != "1")
            {
                if (Andons[position].FaultReportId == "null" || Andons[position].FaultReportId == null ||  Andons[position].FaultReportId == "")
                {
                    _dialogService.CreateSingleButtonDialog(AppResources.FaultReport + " " + Andons[position].FaultReportId,
                        AppResources.NoFaultReportFound,
                        AppResources.Close, () =>
                        {
                            return 0;
                        });
                    return;
                }
                var fault = await _dataController.GetFaultReportAsync(Andons[position].FaultReportId);
                _dialogService.CreateFaultReportDialog(fault, AppResources.FaultReport, AppResources.ProjectNumber,
                    AppResources.FaultGroup, AppResources.FaultType, AppResources.FaultLocation,
                    AppResources.FaultReason, AppResources.Consequence,
                    AppResources.Date, AppResources.Time, AppResources.CreatedBy, AppResources.Duration,
                    AppResources.Notes, AppResources.Close);
            }
        }

        /// <summary>
        /// When no last call is known or its code is not "1", the user is sent to fault-report
        /// creation with false as the flag; the faults tab passes true. When the code is already
        /// "1", an error dialog names the current status description instead.
        /// </summary>
        public async Task NormalButtonClick()
        {
            if (DataStorage.Storage.SelectedEquipment.LastAndonCall == null || DataStorage.Storage.SelectedEquipment.LastAndonCall.AndonColorCode != "1")
            {
                MaintNavigator.Navigator().NavigateCreateFaultReport(false);
            }
            else
            {
                await Task.Run(() =>
                {
                    _dialogService.CreateSingleButtonDialog(AppResources.Error,
                    AppResources.StatusIsAlready + " " + DataStorage.Storage.SelectedEquipment.LastAndonCall.AndonStatusDesc,
                    AppResources.Close,
                    () =>
                    {
                        return 0;
                    });
                });
            }
        }

        /// <summary>
        /// Posts state "2" unless the last call already has that code. The dropdown dialog is given
        /// every user name and team name held in DataStorage, and its result dictionary is read
        /// with the dialog service's own key names.
        /// </summary>
        public async Task AlarmButtonClickAsync()
        {
            if (DataStorage.Storage.SelectedEquipment.LastAndonCall == null || DataStorage.Storage.SelectedEquipment.LastAndonCall.AndonColorCode != "2")
            {
                List<string> usersStrings = DataStorage.Storage.Users.Select(x => x.UserName).ToList();

                List<string> teamsStrings = DataStorage.Storage.Teams.Select(x => x.Name).ToList();

                Dictionary<string, string> inputs = await _dialogService.CreateDropDownListDialog(AppResources.Alarm,
                    usersStrings,
                    teamsStrings, AppResources.SelectTeam, AppResources.SelectUser, AppResources.Ok,
                    AppResources.Cancel, AppResources.Message);

                // TryGetValue leaves a value null when the dialog returned no entry for that key,
                // so message, user and team can each reach SetEquipmentState as null.
                inputs.TryGetValue(_dialogService.KeyMessage, out var message);
                inputs.TryGetValue(_dialogService.KeyUser, out var user);
                inputs.TryGetValue(_dialogService.KeyTeam, out var team);

                // The request carries the new code, the equipment id, the message and the current
                // user's name, followed by the team and user picked in the dialog.
                await _backend.SetEquipmentState("2", DataStorage.Storage.SelectedEquipment.Id, message,
                    DataStorage.Storage.CurrentUser.UserName, team, user);
            }
            else
            {
                _dialogService.CreateSingleButtonDialog(AppResources.Error,
                    AppResources.StatusIsAlready + " " + DataStorage.Storage.SelectedEquipment.LastAndonCall.AndonStatusDesc,
                    AppResources.Close,
                    () =>
                    {
                        return 0;
                    });
            }
        }

        /// <summary>
        /// Follows the same flow as AlarmButtonClickAsync but checks for and posts code "0"; the
        /// dialog reuses the Alarm title.
        /// </summary>
        public async Task FaultButtonClickAsync()
        {
            if (DataStorage.Storage.SelectedEquipment.LastAndonCall == null || DataStorage.Storage.SelectedEquipment.LastAndonCall.AndonColorCode != "0")
            {
                List<string> usersStrings = DataStorage.Storage.Users.Select(x => x.UserName).ToList();

                List<string> teamsStrings = DataStorage.Storage.Teams.Select(x => x.Name).ToList();

                Dictionary<string, string> inputs = await _dialogService.CreateDropDownListDialog(AppResources.Alarm,
                    usersStrings,
                    teamsStrings, AppResources.SelectTeam, AppResources.SelectUser, AppResources.Ok,
                    AppResources.Cancel, AppResources.Message);

                inputs.TryGetValue(_dialogService.KeyMessage, out var message);
                inputs.TryGetValue(_dialogService.KeyUser, out var user);
                inputs.TryGetValue(_dialogService.KeyTeam, out var team);

                await _backend.SetEquipmentState("0", DataStorage.Storage.SelectedEquipment.Id, message,
                    DataStorage.Storage.CurrentUser.UserName, team, user);
            }
            else
            {
                _dialogService.CreateSingleButtonDialog(AppResources.Error,
                    AppResources.StatusIsAlready + " " + DataStorage.Storage.SelectedEquipment.LastAndonCall.AndonStatusDesc,
                    AppResources.Close,
                    () =>
                    {
                        return 0;
                    });
            }
        }
    }
}
