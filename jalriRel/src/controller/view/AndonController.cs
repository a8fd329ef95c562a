/*
 * Fetches andon calls from the backend, parses them, and prepares them for an andon list view
 * model and for the shared DataStorage.Storage collections. Each synchronous fetch builds a query,
 * calls BackendManager.DoRequest on the credential handler's base URL plus a fixed path, and hands
 * the text to the parser; the Async wrappers only move that work onto Task.Run. LoadAll and
 * LoadQueue then fill in equipment names and alternate row colours, compute problem start and
 * duration through UpdateTimes, and render countdown text through ProcessTick. Both loaders write
 * the same view model's Items, so whichever runs last decides what it shows.
 */
using jalriRel.Dataproxy;
using jalriRel.datamodel;
using jalriRel.dataproxy;
using jalriRel.viewmodel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace jalriRel.controller.view
{
    public class AndonController
    {
        private List<GaltaZoAndonCall> _calls;

        private AndonListViewModel _mViewModel;

        private MainMenuViewModel _menuViewModel;

        private readonly ICredentialsHandler _credentialsHandler;

        private string _getLastAndonCallUrl = "/tp/get_last_andon_call";
        public string GetAndonCallsUrl = "/tp/get_andon_calls";
        private string _getActiveAndonCallsUrl = "/tp/get_active_andon_calls";

        /// <summary>
        /// Length of the countdown shown by ProcessTick: the counter text is this value minus a
        /// call's elapsed minutes, floored.
        /// </summary>
        private double _countdownDurationInMinutes = 10.0;

        public AndonController(ICredentialsHandler credentialsHandler)
        {
            if (credentialsHandler == null)
            {
                throw new ArgumentNullException("credentialsHandler");
            }

            _credentialsHandler = credentialsHandler;

            _calls = new List<GaltaZoAndonCall>();

            // Default view model with an empty list, so the loaders and ProcessTick have a target
            // before SetViewModel supplies another one.
            _mViewModel = new AndonListViewModel("All andon calls", new List<GaltaZoAndonCall>());
        }

        /*
         Method: Gets the last 2 andons from a specific equipment and highlights
         the most recent one
         */
        public async Task<List<GaltaZoAndonCall>> GetLastTwoAndons(GaltaZoAndonCall andon)
        {
            return await Task.Run(async () =>
            {
                // Asks for page 1 with a limit of 2, and GetandonCalls requests them sorted by id
                // descending, so the first entry is the one treated as most recent. A null andon
                // throws inside the task and surfaces through the await.
                var andonCalls = await GetAndonCallsAsync(andon.EquipmentId, "1", "2");
                if (andonCalls.Count > 0)
                {
                    andonCalls.First().ListBackgroundColor = "#EBEBEB";
                }
                return andonCalls;
            }
            );
        }

        public async Task RefreshList()
        {
            //load active andons and set the global variables
            await LoadAll();
            // Runs after LoadAll and overwrites the view model's Items, so after a refresh the
            // list holds only the current user's queue while DataStorage.Storage.Andons keeps
            // every active call; each loader issues its own active-calls request.
            await LoadQueue();
        }

        /*
         Method: Called to load all active andon calls.
         */
        public async Task LoadAll()
        {
            _mViewModel.IsLoading = true;
            List<GaltaZoAndonCall> activeAndons = new List<GaltaZoAndonCall>();

            activeAndons = await GetActiveAndonCallsAsync();

            List<GaltaZoAndonCall> allAndons = new List<GaltaZoAndonCall>();

            foreach (GaltaZoAndonCall call in activeAndons)
            {
                // The colour is chosen before the call is added, so rows alternate starting with
                // grey: index 0 gets #EBEBEB, index 1 White, index 2 #EBEBEB.
                call.ListBackgroundColor = allAndons.Count % 2 == 0 ? "#EBEBEB" : "White";

                GaltaZoEquipment equipment = DataStorage.Storage.GetEquipmentById(call.EquipmentId);

                // A stored equipment without an Id is treated as not yet loaded and is fetched
                // singly from the backend before its name is read.
                if (equipment.Id == null)
                {
                    ListEquipmentController equipmentController = new ListEquipmentController(_credentialsHandler);
                    equipment = await equipmentController.GetSingleEquipmentByIdAsync(call.EquipmentId);

                }
                equipment.DisplayAndonTimer = true;

                call.EquipmentName = equipment.Name;
                allAndons.Add(call);
            }

            _mViewModel.Items = allAndons;
            if (allAndons.Count > 0)
            {

                UpdateTimes(allAndons);

                // Passing false renders the countdown text without advancing any duration.
                ProcessTick(false);
            }

            // A new collection is assigned instead of clearing the old one, so anything still
            // holding the previous instance keeps the old calls.
            DataStorage.Storage.Andons = new System.Collections.ObjectModel.ObservableCollection<GaltaZoAndonCall>();

            foreach (GaltaZoAndonCall call in allAndons)
            {
                DataStorage.Storage.Andons.Add(call);
            }

            _mViewModel.IsLoading = false;
        }

        /*
 Method: This function is called to fetch andons that are aimed at the current user.
 */
        public async Task LoadQueue()
        {
            _mViewModel.IsLoading = true;

            List<GaltaZoAndonCall> activeAndons = await GetActiveAndonCallsAsync();

            List<GaltaZoAndonCall> queuedAndons = new List<GaltaZoAndonCall>();

            DataStorage.Storage.AndonQueue = new System.Collections.ObjectModel.ObservableCollection<GaltaZoAndonCall>();
            foreach (GaltaZoAndonCall call in activeAndons)
            {
                // Only calls whose target user matches the logged-in user's id enter the queue.
                if (call.TargetUserId == DataStorage.Storage.CurrentUser.UserId)
                {
                    if (DataStorage.Storage.GetEquipmentById(call.EquipmentId).Id == null)
                    {
                        ListEquipmentController equipmentController = new ListEquipmentController(_credentialsHandler);
                        await equipmentController.GetSingleEquipmentByIdAsync(call.EquipmentId);
                    }
                    call.EquipmentName = DataStorage.Storage.GetEquipmentById(call.EquipmentId).Name;
                    queuedAndons.Add(call);
                    // Here the colour is set after adding, so the count is already 1 for the first
                    // row: 1 is odd and gives #EBEBEB, 2 gives White, the same pattern as LoadAll.
                    queuedAndons[queuedAndons.Count - 1].ListBackgroundColor = (queuedAndons.Count % 2 == 0) ? "White" : "#EBEBEB";
                    DataStorage.Storage.AndonQueue.Add(call);
                }
            }

            _mViewModel.Items = queuedAndons;
            if (queuedAndons.Count > 0)
            {

                UpdateTimes(queuedAndons);

                ProcessTick(false);
            }

            _mViewModel.IsLoading = false;
        }

        public async Task<String> GetLastAndonCallAsync(string eqId)
        {
            return await Task.Run(() =>
            {
                return GetLastAndonCall(eqId);
            });
        }

        /*
         Method: Called to fetch the latest andon from the server.
         */
        public String GetLastAndonCall(string eqId)
        {
            List<KeyValuePair<string, string>> queryParams = new List<KeyValuePair<string, string>>();
            queryParams.Add(new KeyValuePair<string, string>("equipment_id", eqId));

            // The raw response text is what the method returns, whether or not parsing succeeds.
            string fetched = BackendManager.DoRequest(_credentialsHandler.GetUrl() + _getLastAndonCallUrl, queryParams, true, true, true);
            GaltaZoDataParser parser = new GaltaZoDataParser();

            // Any exception from parsing or from updating storage is caught and ignored.
            try
            {
                GaltaZoAndonCall andonCall = parser.ParseLastAndonCall(fetched);
                if (andonCall != null)
                {
                    // UpdateTimes reads no controller fields, so this extra instance only serves
                    // as the receiver for that call.
                    AndonController controller = new AndonController(_credentialsHandler);
                    controller.UpdateTimes(andonCall);


                    // The last call and its derived start date, start time and duration are copied
                    // onto the currently selected equipment in shared storage.
                    DataStorage.Storage.SelectedEquipment.LastAndonCall = andonCall;
                    DataStorage.Storage.SelectedEquipment.ProblemStartDate = andonCall.ProblemStartDate;
                    DataStorage.Storage.SelectedEquipment.ProblemStartTime = andonCall.ProblemStartTime;
                    DataStorage.Storage.SelectedEquipment.ProblemDuration = andonCall.ProblemDuration;
                }


            }
            catch (Exception)
            {

            }

            return fetched;
        }

        public async Task<List<GaltaZoAndonCall>> GetAndonCallsAsync(string eqId, string page, string limit)
        {
            return await Task.Run(() =>
            {
                return GetandonCalls(eqId, page, limit);
            });
        }

        public List<GaltaZoAndonCall> GetandonCalls(string eqId, string page, string limit)
        {
            List<KeyValuePair<string, string>> queryParams = new List<KeyValuePair<string, string>>();
            queryParams.Add(new KeyValuePair<string, string>("eq_id", eqId));
            queryParams.Add(new KeyValuePair<string, string>("_search", "false"));
            queryParams.Add(new KeyValuePair<string, string>("limit", limit));
            queryParams.Add(new KeyValuePair<string, string>("page", page));
            // rows stays fixed at 1 while limit and page come from the caller; sidx and sord ask
            // for descending order by id.
            queryParams.Add(new KeyValuePair<string, string>("rows", "1"));
            queryParams.Add(new KeyValuePair<string, string>("sidx", "id"));
            queryParams.Add(new KeyValuePair<string, string>("sord", "desc"));

            string fetched = BackendManager.DoRequest(_credentialsHandler.GetUrl() + GetAndonCallsUrl, queryParams, true, true, true);
            GaltaZoDataParser parser = new GaltaZoDataParser();

            List<GaltaZoAndonCall> andonCalls = new List<GaltaZoAndonCall>();
            try
            {
                // Responses shorter than two characters, or the literal text null, leave the list
                // empty; a null response also ends empty because the Length check throws inside
                // the try and is caught.
                if (fetched.Length >= 2 && fetched != "null")
                {
                    andonCalls = parser.ParseAndonCallsData(fetched, eqId);

                }
            }
            catch (Exception)
            {

            }

            return andonCalls;
        }

        public void UpdateTimes(List<GaltaZoAndonCall> calls)
        {
            if (calls != null)
            {
                foreach (GaltaZoAndonCall call in calls)
                {
                    // Calls that are not open keep whatever start and duration they already had.
                    if (call.IsOpen == true)
                    {
                        call.ProblemStartDate = DateTime.Parse(call.Created).ToString("yyyy-MM-dd");
                        call.ProblemStartTime = DateTime.Parse(call.Created).ToString("HH:mm:ss");

                        TimeSpan durationTimespan = DateTime.Now - DateTime.Parse(call.Created);

                        // Elapsed minutes since Created, rounded to a whole number: created at
                        // 10:00:00 with now at 10:07:40 gives 7.67, stored as 8. Math.Round rounds
                        // halves to even, so 2.5 becomes 2.
                        call.ProblemDuration = Math.Round(durationTimespan.TotalMinutes);
                    }

                }
            }
        }

        public void UpdateTimes(GaltaZoAndonCall call)
        {
            // Unlike the list overload, this one filters on the colour code rather than IsOpen: a
            // call with code "1" is left unchanged.
            if (call != null && call.AndonColorCode != "1")
            {
                call.ProblemStartDate = DateTime.Parse(call.Created).ToString("yyyy-MM-dd");
                call.ProblemStartTime = DateTime.Parse(call.Created).ToString("HH:mm:ss");

                TimeSpan durationTimespan = DateTime.Now - DateTime.Parse(call.Created);

                call.ProblemDuration = Math.Round(durationTimespan.TotalMinutes);
            }
        }

        /*
       Method: responsible to get all active andons from the backend. 
       */
        public async Task<List<GaltaZoAndonCall>> GetActiveAndonCallsAsync()
        {
            return await Task.Run(() =>
            {
                return GetactiveAndonCalls();
            }
            );
        }

        /*
        Method: responsible to get all active andons from the backend. 
        */
        public List<GaltaZoAndonCall> GetactiveAndonCalls()
        {
            List<KeyValuePair<string, string>> queryParams = new List<KeyValuePair<string, string>>();
            string fetchedAndons = BackendManager.DoRequest(_credentialsHandler.GetUrl() + _getActiveAndonCallsUrl, queryParams, true, true, true);
            GaltaZoDataParser parser = new GaltaZoDataParser();

            List<GaltaZoAndonCall> andonCalls = new List<GaltaZoAndonCall>();
            try
            {
                // Responses shorter than two characters yield an empty list; unlike GetandonCalls
                // there is no check for the text null.
                if (fetchedAndons.Length >= 2)
                {
                    andonCalls = parser.ParseActiveAndonCalls(fetchedAndons);
                }
            }
            catch (Exception)
            {

            }

            return andonCalls;
        }

        private void DurationTimer_Tick(object sender, EventArgs e)
        {
            // Passes true, so durations advance, unlike the calls made after loading.
            ProcessTick(true);
        }

        public void ProcessTick(bool increment)
        {

            List<GaltaZoAndonCall> andonList = _mViewModel?.Items;
            if (andonList != null)
            {
                foreach (GaltaZoAndonCall call in andonList)
                {
                    if (call.IsOpen == true)
                    {
                        // A duration of -1 shows an empty counter.
                        if (call.ProblemDuration == -1)
                        {
                            call.ProblemTimeCounter = "";
                        }
                        else if (Math.Floor(_countdownDurationInMinutes - call.ProblemDuration) > 0)
                        {
                            // Example: a duration of 3.4 gives Floor(10 - 3.4) = 6, shown as "6
                            // min"; once the floor reaches 0, as for a duration of 9.2, the else
                            // branch shows "0 min".
                            call.ProblemTimeCounter = (Math.Floor(_countdownDurationInMinutes - call.ProblemDuration)) + " min";
                            if (increment)
                            {
                                // Each incrementing tick adds 0.1 minutes, and only while the
                                // counter is still positive, so the duration stops growing once it
                                // shows 0.
                                call.ProblemDuration += 0.1;
                            }
                        }
                        else
                        {
                            call.ProblemTimeCounter = "0 min";
                        }
                    }
                }
            }
        }

        public void SetViewModel(AndonListViewModel vm)
        {
            // Replaces the view model that the loaders fill and ProcessTick reads.
            _mViewModel = vm;
        }

        public AndonListViewModel GetViewModel()
        {
            return _mViewModel;
        }

        public void SetMainMenuViewModel(MainMenuViewModel vm)
        {
            _menuViewModel = vm;
        }

        public MainMenuViewModel GetMainMenuViewModel()
        {
            return _menuViewModel;
        }

    }
}
