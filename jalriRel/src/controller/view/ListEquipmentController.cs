/*
 * Fetches equipment, jobs, file counts and equipment applications from a remote service through
 * BackendManager, parses the replies with GaltaZoDataParser, and keeps the display state of an
 * EquipmentListViewModel up to date. Each async method wraps a blocking request in Task.Run and
 * shares one cancellation token with the request itself. Most fetches swallow parse errors and
 * return an empty list or object, so callers see "nothing found" rather than an error. Two timer
 * handlers rewrite the view model's items in place: one updates a countdown text, the other
 * alternates each item's icon between andon colour and equipment state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using jalriRel.dataproxy;
using jalriRel.datamodel;
using jalriRel.viewmodel;
using System.Threading.Tasks;
using System.Threading;
using jalriRel.Datamodel;
using jalriRel.Dataproxy;

namespace jalriRel.controller.view
{
    public class ListEquipmentController
    {
        /// <summary>
        /// Relative endpoint paths; every request prefixes them with the base URL returned by the
        /// credentials handler.
        /// </summary>
        public const String Url = "/tp/get_equipment_by_org";
        public const String UrlNoOfFiles = "/tp/get_no_of_files";
        public const String UrlGetEqApps = "/tp/get_eq_apps";
        public const String UrlGetJobs = "/tp/get_jobs";
        public const String UrlGetEquipment = "/tp/get_equipment";
        /// <summary>
        /// Created once per controller; the tick handlers and StopIconChangeTimer change its Items
        /// in place rather than replacing them.
        /// </summary>
        private EquipmentListViewModel _equipmentListViewModel;
        public Boolean TimersStarted;
        /// <summary>
        /// _ct is the token of _cts and is passed to every Task.Run and DoRequest call that takes
        /// one, so a single cancel reaches all of them.
        /// </summary>
        private CancellationToken _ct;
        private CancellationTokenSource _cts;
        private ICredentialsHandler _credentialsHandler;
        /// <summary>
        /// Phase flag for the icon timer: when true, the next tick shows andon icons. It starts
        /// false, so the first tick shows state icons.
        /// </summary>
        private bool _displayAndonIcon;

        #region configurables
        /// <summary>
        /// The time in minutes that a problem should be visible.
        /// </summary>
        private double _countdownDurationInMinutes = 10;
        /// <summary>
        /// Icon paths are built as this prefix plus "status_", a code and ".png"; for example,
        /// state 3 gives "/Assets/Icons/status_3.png".
        /// </summary>
        private string _imgpath = "/Assets/Icons/";
        #endregion

        public ListEquipmentController(ICredentialsHandler credentialsHandler)
        {
            if (credentialsHandler == null)
            {
                throw new ArgumentNullException("credentialsHandler");
            }

            _credentialsHandler = credentialsHandler;
            _equipmentListViewModel = new EquipmentListViewModel();
            TimersStarted = false;
            // The source is created only here, so once CancelAsyncTasks runs the token stays
            // cancelled for the rest of this instance's life.
            _cts = new CancellationTokenSource();
            _ct = _cts.Token;
        }

        public void CancelAsyncTasks()
        {
            _cts.Cancel();
        }

        public int GetSelectedIndex()
        {
            return _equipmentListViewModel.SelectedIndex;
        }

        /// <summary>
        /// returns the Equipment with the given Id, 
        /// or null when no such Equipment exists
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public GaltaZoEquipment GetEquipmentById(string id)
        {
            // Linear scan over the locally stored equipment that compares ids with ordinal string
            // equality; if ids repeat, the first match wins.
            foreach (GaltaZoEquipment e in DataStorage.Storage.Equipment)
            {
                if (e.Id == id)
                {
                    return e;
                }
            }
            return null;
        }

        public async Task<List<GaltaZoEquipment>> GetEquipmentAsync()
        {
            // The organisation id is read when the delegate runs on the pool thread, not when this
            // method is called. If the token is already cancelled, the delegate never starts and
            // awaiting throws.
            return await Task.Run(() => { return Getequipment(DataStorage.Storage.CurrentUser.OrganisationId); }, _ct);
        }

        /// <summary>
        /// Fetches the equipment information from the backend
        /// </summary>
        /// <returns></returns>
        public async Task<List<GaltaZoEquipment>> GetEquipmentByOrgIdAsync(string organisationId)
        {
            return await Task.Run(() => { return Getequipment(organisationId); }, _ct);
        }

        /// <summary>
        /// Fetches the equipment information from the backend
        /// </summary>
        /// <returns></returns>
        public List<GaltaZoEquipment> Getequipment(string organisationId)
        {
            // Asks for the given organisation only, with child organisations excluded.
            List<KeyValuePair<String, String>> parameterList = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string,string>("org_id", organisationId),
                new KeyValuePair<string,string>("client", "mob"),
                new KeyValuePair<string,string>("incl_child_orgs", "0")
            };
            // Blocks the calling thread until the response arrives, so the async wrappers exist to
            // move this work off the caller's thread.
            var response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url, parameterList, true, true, true, _ct);
            var dataParser = new GaltaZoDataParser();
            List<GaltaZoEquipment> result = new List<GaltaZoEquipment>();
            try
            {
                // A reply shorter than two characters is treated as empty. Any exception inside
                // this try, including parse errors, leaves the empty list, so a failure looks the
                // same as an organisation with no equipment.
                if (response.Length >= 2)
                {
                    result = dataParser.ParseEquipmentData(response);
                }
            }
            catch (Exception)
            { }
            return result;
        }

        /// <summary>
        /// load Equipment from Backend with eqId
        /// </summary>
        /// <returns></returns>
        public async Task<GaltaZoEquipment> GetSingleEquipmentByIdAsync(String eqId)
        {
            try
            {
                // The outer catch covers what the inner one does not: request failures and
                // cancellation. In those cases the method returns an empty object.
                return await Task.Run(() =>
                {
                    List<KeyValuePair<String, String>> parameterList = new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string,string>("eq_id", eqId)
                    };
                    // The reply is trimmed before the length check, so a reply made only of
                    // whitespace skips parsing.
                    var response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + UrlGetEquipment, parameterList, true, true, true, _ct).Trim();
                    var dataParser = new GaltaZoDataParser();
                    // Returned unchanged when the reply is too short or parsing throws.
                    GaltaZoEquipment newEquipment = new GaltaZoEquipment();
                    try
                    {
                        if (response.Length >= 2)
                        {
                            newEquipment = dataParser.ParseSingleEquipmentDataByDeserialize(response);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    return newEquipment;

                }, _ct);
            }
            catch (Exception)
            {
                // A failed request or a cancelled token gives an empty GaltaZoEquipment rather
                // than null or an exception, so callers must check its fields to detect failure.
                return new GaltaZoEquipment();
            }
        }

        /// <summary>
        /// Fetches the Equipmentjobs from the backend as a list
        /// </summary>
        /// <returns></returns>
        public async Task<List<GaltaZoJob>> GetJobsAsync(string id)
        {
            return await Task.Run(() => { return Getjobs(id); }, _ct);
        }

        /// <summary>
        /// Fetches the Equipmentjobs from the backend as a list
        /// </summary>
        /// <returns></returns>
        public List<GaltaZoJob> Getjobs(string id)
        {
            // Requests open jobs for one equipment node, sorted by id in descending order, taking
            // the first page of up to 300 rows.
            List<KeyValuePair<String, String>> parameterList = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("open_only", "1"),
                new KeyValuePair<string, string>("node_type", "eq"),
                new KeyValuePair<string, string>("node_id", id),
                new KeyValuePair<string, string>("limit", "1000"),
                new KeyValuePair<string, string>("rows", "300"),
                new KeyValuePair<string, string>("page", "1"),
                new KeyValuePair<string, string>("sidx", "id"),
                new KeyValuePair<string, string>("sord", "desc")
            };
            var response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + UrlGetJobs, parameterList, true, true, true, _ct);
            var dataParser = new GaltaZoDataParser();
            List<GaltaZoJob> result = new List<GaltaZoJob>();
            try
            {
                // Emptiness is judged by StringIsNull here, not by the two-character length rule
                // used by the other fetches.
                if (!dataParser.StringIsNull(response))
                {
                    result = dataParser.ParseEquipmentJobData(response);
                }
            }
            catch (Exception)
            { }
            return result;
        }

        /// <summary>
        /// Fetches the number of files for a specific equipment with id eqId
        /// </summary>
        /// <returns></returns>
        public async Task<String> GetNoOfFilesAsync(string eqId)
        {
            try
            {
                return await Task.Run(() =>
                {
                    List<KeyValuePair<String, String>> parameterList = new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string,string>("node_type", "eq"),
                        new KeyValuePair<string,string>("node_id", eqId)
                    };
                    // Returns the raw reply string without parsing it; a failed request or a
                    // cancelled token gives "" through the catch below.
                    return BackendManager.DoRequest(_credentialsHandler.GetUrl() + UrlNoOfFiles, parameterList, true, true, true, _ct);
                }, _ct);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Fetches the applications for a specific equipment with id eqId
        /// </summary>
        /// <returns></returns>
        public async Task<List<GaltaZoEquipment.EqApplication>> GetEqAppsAsync(string eqId)
        {
            // No token is passed to Task.Run here, so the delegate always starts. Cancellation
            // reaches it only through DoRequest, and request exceptions are not caught, so they
            // propagate to the awaiting caller.
            return await Task.Run(() =>
            {
                List<KeyValuePair<String, String>> parameterList = new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string,string>("eq_id", eqId)
                    };
                var response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + UrlGetEqApps, parameterList, true, true, true, _ct);
                var dataParser = new GaltaZoDataParser();
                List<GaltaZoEquipment.EqApplication> applications = new List<GaltaZoEquipment.EqApplication>();
                try
                {
                    // Uses the same two-character minimum as Getequipment; shorter replies give an
                    // empty list.
                    if (response.Length >= 2)
                    {
                        applications = dataParser.ParseEquipmentApplicationsData(response);
                    }
                }
                catch (Exception)
                { }
                return applications;
            });
        }

        public EquipmentListViewModel GetEquipmentListViewModel()
        {
            return _equipmentListViewModel;
        }

        private void DurationTimer_Tick(object sender, System.EventArgs e)
        {
            // Passing true makes each tick advance the problem durations as well as refresh their
            // text.
            ProcessTick(true);
        }

        /// <summary>
        /// Shows the whole minutes left: floor(10 - ProblemDuration). For example, a duration of
        /// 3.25 shows "6 min" and then becomes 3.35. At 9.1 the floor is 0, so the text becomes "0
        /// min" and the duration stops growing.
        /// </summary>
        private void ProcessTick(bool increment)
        {
            ObservableCollection<GaltaZoEquipment> equipmentToProcess;
            equipmentToProcess = _equipmentListViewModel?.Items;
            if (equipmentToProcess != null)
            {
                foreach (GaltaZoEquipment eq in equipmentToProcess)
                {
                    // if no problem timer is set don't display timer
                    if (eq.ProblemDuration == -1)
                    {
                        // A duration of -1 marks an item with no problem timer, so its countdown
                        // text is blanked.
                        eq.ProblemTimeCounter = "";
                    }
                    else
                    {
                        if (Math.Floor(_countdownDurationInMinutes - eq.ProblemDuration) > 0)
                        {
                            eq.ProblemTimeCounter = Math.Floor(_countdownDurationInMinutes - eq.ProblemDuration) + " min";
                            if (increment)
                            {
                                // Ten incrementing ticks add one minute of duration. The 10.0
                                // forces floating-point division; 1 / 10 would be integer 0.
                                eq.ProblemDuration += 1 / 10.0;
                            }
                        }
                        else
                        {
                            eq.ProblemTimeCounter = "0 min";
                        }
                    }
                }
            } // eq list not null
        }

        private void IconChangeTimer_Tick(object sender, EventArgs e)
        {
            // The handler only forwards to the processing method; all the icon logic lives there.
            ProcessIconChangeTimerTick();
        }

        private void ProcessIconChangeTimerTick()
        {
            ObservableCollection<GaltaZoEquipment> equipmentToProcess;
            equipmentToProcess = _equipmentListViewModel?.Items;
            if (equipmentToProcess != null)
            {
                foreach (GaltaZoEquipment eq in equipmentToProcess)
                {
                    // Null entries are skipped so that a single empty slot does not stop the whole
                    // pass.
                    if (eq == null)
                    {
                        continue;
                    }

                    //in the timertick only set andon call
                    if (_displayAndonIcon)
                    {
                        //set the state image to a black square
                        eq.StateImage = _imgpath + "status_1.png";
                        //when andon is pressed: display a signalcolored icon representing the andoncall
                        if (eq.LastAndonCall != null)
                        {
                            eq.StateImage = _imgpath + "status_" + eq.LastAndonCall.AndonColorCode + ".png";
                        }
                    }
                    //otherwise: display the proper icon representing the equipmentstate
                    else
                    {

                        eq.StateImage = _imgpath + "status_" + eq.StateId + ".png";
                    }
                }

                //toggle which icons to display next time
                _displayAndonIcon = !_displayAndonIcon;
            }
        }

        /// <summary>
        /// This method will stop toggling the image and show the correct equipment state icon
        /// </summary>
        public void StopIconChangeTimer()
        {
            // Resets every item to its state icon but leaves _displayAndonIcon as it is, so later
            // ticks continue from the current phase.
            if (_equipmentListViewModel.Items == null)
            {
                return;
            }
            foreach (GaltaZoEquipment eq in _equipmentListViewModel.Items)
            {
                eq.StateImage = _imgpath + "status_" + eq.StateId + ".png";
            }
        }

        public ObservableCollection<GaltaZoOrganisation> GetOrganisations()
        {
            // Builds a new collection from the stored list; adding or removing entries in the
            // result leaves the stored list unchanged.
            return new ObservableCollection<GaltaZoOrganisation>(DataStorage.Storage.LeveledAssetOrganisations);
        }

        public ObservableCollection<GaltaZoOrganisation> GetNewJobOrganisations()
        {
            // Same copying behaviour as GetOrganisations, but reads the organisation list kept for
            // new jobs.
            return new ObservableCollection<GaltaZoOrganisation>(DataStorage.Storage.LeveledNewJobAssetOrganisations);
        }
    }
}
