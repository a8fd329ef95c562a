/*
 * Loads data from a remote service. Each Get method posts key-value parameters to an address made
 * of the credentials handler's host, a base path and an endpoint name, using
 * BackendManager.DoRequest on a background task, and passes the response text to one shared
 * parser. Results are returned, written into the shared DataStorage.Storage object, or both. The
 * Load methods copy fetched lists into storage and into the job details view model that this
 * controller owns. LoadDataFromLoginPage fixes the order of the startup requests,
 * LoadJobDetailsDataAsync gathers everything for the selected job, and the getters at the end
 * return what storage holds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using jalriRel.Datamodel;
using jalriRel.datamodel;
using jalriRel.dataproxy;
using jalriRel.viewmodel;
using Newtonsoft.Json;

namespace jalriRel.controller.view
{
    /// <summary>
    /// Holds one parser and one job details view model for its whole life. All of its methods share
    /// state through DataStorage.Storage, so a loader run from one screen can replace the lists
    /// another screen reads through the getters. Most loaders wrap a synchronous request in
    /// Task.Factory.StartNew, so they can be awaited without blocking the calling thread.
    /// </summary>
    public class DataController
    {
        /// <summary>
        /// Error code used when there is no connection.
        /// </summary>
        public const string ErrorNoConnection = "404";

        #region static variables
        /// <summary>
        /// Base path joined to the host from the credentials handler and one of the endpoint names
        /// below.
        /// </summary>
        public const string Url = "/tp/";
        /// <summary>
        /// Every endpoint name is appended to the host and Url, e.g. host + "/tp/" + "get_types".
        /// The exceptions are the faults-by-group, OEE and chart endpoints, which the report
        /// methods join to "/rpt/" instead.
        /// </summary>
        public const string GetTypesUrl = "get_types";
        public const string GetJobSuppliersUrl = "get_supplier_organisations";
        public const string GetPartSuppliersUrl = "get_part_suppliers";
        public const string GetFaultDataUrl = "get_dropdown_list";
        public const string AddJobUrl = "add_so";
        public const string SubmitFaultReportUrl = "submit_fault_report";
        public const string GetTeamsUrl = "get_teams";
        public const string GetUsersUrl = "get_users_by_org_deep";
        public const string GetUsersInTeamUrl = "get_team_members";
        public const string GetMaterialsUrl = "get_mat";
        public const string GetExpensesUrl = "get_exp";
        public const string GetWorkTimeUrl = "get_worktime";
        public const string GetCurrenciesUrl = "get_currencies";
        /// <summary>
        /// Shared by three file loaders. They tell job and equipment documents apart only through
        /// the "file_type" parameter ("so-doc" or "eq-doc") and differ in page size.
        /// </summary>
        public const string GetFilesJqgUrl = "get_files_jqg";
        public const string GetMessageUrl = "get_andon_call";
        /// <summary>
        /// Used by two requests that differ only in their "category" parameter: "faultrptreason"
        /// for fault reasons and "measurementtype" for measurement descriptions.
        /// </summary>
        public const string GetTypesAndDescriptionsUrl = "get_types_and_descriptions";
        public const string GetFaultsUrl = "get_faults";
        public const string GetFaultsByGroupUrl = "get_rpt_faults_by_group";
        public const string GetOeeUrl = "get_oee";
        public const string GetOrgsUrl = "get_organisations";
        public const string GetLastMeasurementUrl = "get_last_measurement";
        public const string GetMeasurementsUrl = "get_measurements";
        public const string GetActiveMeasurementsUrl = "get_active_measurements";
        /// <summary>
        /// Used by both chart requests, always under "/rpt/". The initial chart and the date-range
        /// chart send the same parameters apart from how start_date and end_date are built.
        /// </summary>
        public const string GetMeasurementGraphData = "get_measurements_chart_data";
        public const string GetFaultReportUrl = "get_fault_report";
        /// <summary>
        /// Both tree loaders call this endpoint with "incl_assets" set to "0"; they differ only in
        /// which stored trees they replace.
        /// </summary>
        public const string GetTreeViewUrl = "get_treeview";
        public const string GetLastAndonCallUrl = "get_last_andon_call";
        /// <summary>
        /// Sent with a single "eq_id" parameter by GetsingleEquipment.
        /// </summary>
        public const string GetSingleEquipmentUrl = "get_equipment";

        /// <summary>
        /// Measurement type ids for temperature, vibration and humidity.
        /// </summary>
        public const string TemperatureId = "143";
        public const string VibrationId = "139";
        public const string HumidityId = "140";

        /// <summary>
        /// Page size for measurement lists.
        /// </summary>
        public const int ItemsPerPage = 15;
        #endregion

        /// <summary>
        /// Created once in the constructor and never replaced. GetJobDetailsViewModel hands out
        /// this same instance, so a view bound to it sees the lists and the loading flag that the
        /// Load methods set later.
        /// </summary>
        private readonly JobDetailsViewModel _jobDetailsViewModel;
        /// <summary>
        /// Set to true by LoadData and LoadJobData. Nothing in this class sets it back to false
        /// after construction.
        /// </summary>
        public bool IsDataLoaded;

        /// <summary>
        /// GetUrl is called again for every request rather than being cached here, so each request
        /// uses whatever host the handler reports at that moment.
        /// </summary>
        private readonly Dataproxy.ICredentialsHandler _credentialsHandler;
        /// <summary>
        /// One parser instance serves every loader. Loaders started together by
        /// LoadDataFromLoginPage and LoadJobDetailsDataAsync run on separate tasks, so its methods
        /// can be called from several threads at once.
        /// </summary>
        private readonly GaltaZoDataParser _dataParser = new GaltaZoDataParser();

        /// <summary>
        /// Throws when no credentials handler is given, because every request builds its URL from
        /// it.
        /// </summary>
        public DataController(Dataproxy.ICredentialsHandler credentialsHandler)
        {
            if (credentialsHandler == null)
            {
                throw new ArgumentNullException("credentialsHandler");
            }

            _credentialsHandler = credentialsHandler;
            // The view model gets the same credentials handler as the requests made here.
            _jobDetailsViewModel = new JobDetailsViewModel(credentialsHandler);

            // Set explicitly even though a bool field already starts as false.
            IsDataLoaded = false;
        }

        /// <summary>
        /// Organisations and the tree are awaited first and the fault reasons are stored before the
        /// rest start; the remaining loaders are started without awaiting, so this method returns
        /// while they may still be running and their exceptions go unobserved.
        /// </summary>
        public async Task LoadDataFromLoginPage()
        {
            // If this task faults, the await rethrows and none of the later loaders start. The
            // organisation lists in storage are set before the tree request begins.
            await GetOrganisationsAsync();
            // Awaited as well, so the leveled trees are in storage before any of the unawaited
            // loaders below start.
            await GetTreeDataAsync();
            // The stored fault reasons become null when the response is null, because
            // GetTypesAndDescriptionsAsync returns null in that case.
            DataStorage.Storage.FaultReasonObjects = await GetTypesAndDescriptionsAsync();
            // GetTeamsAsync also looks up the current user's teams, which needs CurrentUser.UserId
            // to be set.
            GetTeamsAsync();
            // This and GetFaultDataAsync each write raw text into storage from a background task.
            // The unawaited loaders can finish in any order.
            GetTypesAsync();
            // With a null response this loader gives an empty collection rather than null. Its
            // returned value is not read by this method.
            GetJobSuppliersAsync();
            GetFaultDataAsync();
            // GetUsersAsync reads CurrentUser.OrganisationId, so the current user must already be
            // set when this runs.
            GetUsersAsync();
            GetCurrenciesAsync();
            GetPartSuppliersAsync();
        }

        /// <summary>
        /// Awaits GetfaultReport on a separate task. A null response gives null, and an exception
        /// from the request or parser surfaces to the awaiting caller.
        /// </summary>
        public async Task<GaltaZoFaultReport> GetFaultReportAsync(string id)
        {
            // Each request runs on its own long-running task, because BackendManager.DoRequest
            // blocks.
            return await Task.Factory.StartNew(() => GetfaultReport(id),
                                               TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Synchronous version, which blocks the calling thread until the response is parsed. The
        /// async wrapper above moves it off the caller's thread.
        /// </summary>
        public GaltaZoFaultReport GetfaultReport(string id)
        {
            // The report is chosen by the single "id" parameter.
            List<KeyValuePair<string, string>> extraRequestData = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("id", id)
                };

            // Every request in this class passes the same three true flags to DoRequest. Only the
            // address and the parameter list change.
            string response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + GetFaultReportUrl,
                                                    extraRequestData, true, true, true);

            // A null response means the report could not be loaded, and null is returned.
            if (_dataParser.StringIsNull(response))
            {
                return null;
            }
            // The parser builds the report object from the response text. Parse exceptions are not
            // caught here.
            return _dataParser.ParseFaultReportData(response);
        }

        /// <summary>
        /// The task carries no value. It completes when the request and the parse have both ended,
        /// so callers await it only to know the equipment has been handled.
        /// </summary>
        public async Task GetSingleEquipmentAsync(string eqId)
        {
            await Task.Factory.StartNew(() => GetsingleEquipment(eqId),
                                               TaskCreationOptions.LongRunning);
        }

        public void GetsingleEquipment(string eqId)
        {
            // The equipment is selected by "eq_id".
            List<KeyValuePair<string, string>> extraRequestData = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("eq_id", eqId)
                };

            string response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + GetSingleEquipmentUrl,
                                                    extraRequestData, true, true, true);

            // The parsed equipment is not returned; the parser is expected to store it.
            if (!_dataParser.StringIsNull(response))
            {
                // Skipped for a null response, so the method then ends without any effect.
                _dataParser.ParseSingleEquipmentData(response);
            }
        }

        /// <summary>
        /// Awaits Getmessage on its own long-running task. The result is null when the response is
        /// null.
        /// </summary>
        public async Task<GaltaZoAndonCall> GetMessageAsync(string callId)
        {
            return await  Task.Factory.StartNew(() => Getmessage(callId),
                                               TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Fetches one call record by its id, blocking until the parser returns.
        /// </summary>
        public GaltaZoAndonCall Getmessage(string callId)
        {
            // The call is chosen only by "andon_call_id".
            List<KeyValuePair<string, string>> extraRequestData = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("andon_call_id", callId)
                };

            string response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + GetMessageUrl,
                                                    extraRequestData, true, true, true);

            // A null response gives null.
            if (_dataParser.StringIsNull(response))
            {
                return null;
            }
            // Parse exceptions are not caught here and reach the awaiting caller.
            return _dataParser.ParseMessageData(response);
        }

        /// <summary>
        /// Asks for the first page of up to ten job documents, newest id first. Returns an empty
        /// collection when the response is null and null when the request throws.
        /// </summary>
        public async Task<ObservableCollection<ObservableCollection<string>>> GetFilesAsync(string jobId)
        {
            try
            {
                // The await sits inside the try, so an exception thrown inside the task, from the
                // request or from ParseFiles, is caught below, and the method then returns null.
                return await Task.Factory.StartNew(() =>
                {
                    // "limit" and "rows" both carry 10. LoadDetailsImagesAsync builds its images
                    // from this one page, so only job files on this page can become images.
                    var extraRequestData = new List<KeyValuePair<string, string>>
                        {
                            new KeyValuePair<string, string>("file_type", "so-doc"),
                            new KeyValuePair<string, string>("ref_id", jobId),
                            new KeyValuePair<string, string>("page", "1"),
                            new KeyValuePair<string, string>("limit", "10"),
                            new KeyValuePair<string, string>("sidx", "id"),
                            new KeyValuePair<string, string>("sord", "desc"),
                            new KeyValuePair<string, string>("rows", "10")
                        };

                    string response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + GetFilesJqgUrl,
                                                            extraRequestData, true, true, true);

                    // An empty collection makes LoadDetailsImagesAsync skip its loop, whereas null
                    // from a thrown exception makes its Count check throw.
                    if (_dataParser.StringIsNull(response))
                    {
                        return new ObservableCollection<ObservableCollection<string>>();
                    }
                    // Each row is a collection of strings. LoadDetailsImagesAsync reads index 1 as
                    // a URL and index 3 as a file name.
                    return _dataParser.ParseFiles(response);
                },
                    TaskCreationOptions.LongRunning);
            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception)
            {

            }
            // Reached only after one of the catch blocks, because the try always returns
            // otherwise.
            return null;
        }

        /// <summary>
        /// Asks for up to 200 equipment documents on the first page, newest id first. Returns null
        /// when the request throws, otherwise a list that may be empty.
        /// </summary>
        public async Task<List<GaltaZoFile>> GetEquipmentFilesAsync(string eqId)
        {
            try
            {
                #region get data

                // Awaited inside the try, so a request or parse failure inside the task ends in
                // the catch blocks and the method returns null.
                return await Task.Factory.StartNew(() =>
                                                       {
                                                           #region params
                                                           // "limit" and "rows" are both 200, so up to 200
                                                           // equipment documents are asked for in one page.
                                                           var extraRequestData = new List<KeyValuePair<string, string>>
                                                                                      {
                                                                                          new KeyValuePair<string, string>("file_type", "eq-doc"),
                                                                                          new KeyValuePair<string, string>("ref_id", eqId),
                                                                                          new KeyValuePair<string, string>("page", "1"),
                                                                                          new KeyValuePair<string, string>("limit", "200"),
                                                                                          new KeyValuePair<string, string>("sidx", "id"),
                                                                                          new KeyValuePair<string, string>("sord", "desc"),
                                                                                          new KeyValuePair<string, string>("rows", "200")
                                                                                      };
                                                           #endregion

                                                           #region request
                                                           string response =
                                                               BackendManager.DoRequest(
                                                                   _credentialsHandler.GetUrl() +
                                                                   Url +
                                                                   GetFilesJqgUrl,
                                                                   extraRequestData, true, true, true);

                                                           // Starts empty so that a null response returns an
                                                           // empty list instead of null.
                                                           var images = new List<GaltaZoFile>();
                                                           if (!_dataParser.StringIsNull(response))
                                                           {
                                                               // The parser's list replaces the empty one. If the
                                                               // parser returns null, null is returned.
                                                               images = _dataParser.ParseEqFiles(response);
                                                           }
                                                           #endregion

                                                           return images;
                                                       },
                                                   TaskCreationOptions.LongRunning);
                #endregion
            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception)
            {

            }
            // Only reached after an exception, which lets callers tell a failed request (null)
            // from no documents (empty list).
            return null;
        }

        /// <summary>
        /// Same request as the equipment file list but for job documents, parsed with the same
        /// equipment file parser.
        /// </summary>
        public async Task<List<GaltaZoFile>> GetJobFilesAsync(string jobId)
        {
            try
            {
                #region get data

                // Failures inside the task reach the catch blocks through this await, giving null.
                return await Task.Factory.StartNew(() =>
                {
                    #region params

                    // Same "so-doc" file type as GetFilesAsync, but with a page size of 200
                    // instead of 10. The result is file objects rather than string rows.
                    var extraRequestData = new List<KeyValuePair<string, string>>
                        {
                            new KeyValuePair<string, string>("file_type", "so-doc"),
                            new KeyValuePair<string, string>("ref_id", jobId),
                            new KeyValuePair<string, string>("page", "1"),
                            new KeyValuePair<string, string>("limit", "200"),
                            new KeyValuePair<string, string>("sidx", "id"),
                            new KeyValuePair<string, string>("sord", "desc"),
                            new KeyValuePair<string, string>("rows", "200")
                        };

                    #endregion

                    #region request

                    string response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + GetFilesJqgUrl,
                                                            extraRequestData, true, true, true);

                    // The empty default keeps a null response from giving null.
                    var images = new List<GaltaZoFile>();
                    if (!_dataParser.StringIsNull(response))
                    {
                        images = _dataParser.ParseEqFiles(response);
                    }

                    #endregion

                    return images;
                },
                    TaskCreationOptions.LongRunning);

                #endregion
            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Unlike the file loaders there is no try here, so a request or parse exception faults the
        /// task and is raised to whoever awaits it.
        /// </summary>
        public async Task<ObservableCollection<GaltaZoPartSupplier>> GetPartSuppliersAsync()
        {
            return await Task.Factory.StartNew(()=>
                                                   {
                                                       #region get data

                                                       // No extra parameters are sent for part suppliers.
                                                       var extraRequestData = new List<KeyValuePair<string, string>>();

                                                       string response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + GetPartSuppliersUrl,
                                                                                               extraRequestData, true, true, true);

                                                       if (_dataParser.StringIsNull(response))
                                                       {
                                                           // A null response gives null rather than an empty
                                                           // collection, so callers must check for null.
                                                           return null;
                                                       }
                                                       return _dataParser.ParsePartSupplierData(response);

                                                       #endregion
                                                   },
                                               TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Same pattern as part suppliers: no parameters, null for a null response, and exceptions
        /// raised to the caller.
        /// </summary>
        public async Task<ObservableCollection<string>> GetCurrenciesAsync()
        {
            return await Task.Factory.StartNew(()=>
                                                   {
                                                       #region get data

                                                       var extraRequestData = new List<KeyValuePair<string, string>>();

                                                       string response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + GetCurrenciesUrl,
                                                                                               extraRequestData, true, true, true);

                                                       if (_dataParser.StringIsNull(response))
                                                       {
                                                           return null;
                                                       }
                                                       return _dataParser.ParseCurrenciesData(response);

                                                       #endregion
                                                   },
                                               TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Fetches the expenses of one job. The caller supplies the job id, usually the selected
        /// job's id via LoadExpensesDataAsync.
        /// </summary>
        public async Task<ObservableCollection<GaltaZoExpense>> GetExpensesAsync(string jobId)
        {
            return await Task.Factory.StartNew(() =>
                                                   {
                                                       #region get data

                                                       // Page 1 with a limit of 9999 asks for all expenses
                                                       // in a single page, sorted by "id".
                                                       var extraRequestData = new List<KeyValuePair<string, string>>
                                                           {
                                                               new KeyValuePair<string, string>("so_id", jobId),
                                                               new KeyValuePair<string, string>("page", "1"),
                                                               new KeyValuePair<string, string>("limit", "9999"),
                                                               new KeyValuePair<string, string>("sidx", "id")
                                                           };

                                                       string response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + GetExpensesUrl,
                                                                                               extraRequestData, true, true, true);

                                                       // The null check is written the other way round from
                                                       // most loaders, but the outcome is the same: parsed
                                                       // data, or null for a null response.
                                                       if (!_dataParser.StringIsNull(response))
                                                       {
                                                           return _dataParser.ParseExpensesData(response);
                                                       }
                                                       return null;

                                                       #endregion
                                                   },
                                               TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Fetches expenses for the selected job and then copies them into storage and the view
        /// model.
        /// </summary>
        public async Task LoadExpensesDataAsync()
        {
            // Throws if no job is selected, because SelectedJob.Id is read first.
            ObservableCollection<GaltaZoExpense> data = await GetExpensesAsync(DataStorage.Storage.SelectedJob.Id);

            // When the fetch returned null, the call below changes nothing.
            LoadExpensesData(data);
        }

        /// <summary>
        /// A null argument leaves both the storage and the view model unchanged. Each item is
        /// copied into a new collection, so the fetched objects are not shared with the view.
        /// </summary>
        public void LoadExpensesData(ObservableCollection<GaltaZoExpense> data)
        {
            #region remove old

            if (data != null)
            {
                // A new collection is built each time, so views bound to the previous Expenses
                // collection keep showing the old items.
                var newExpenses = new ObservableCollection<GaltaZoExpense>();
                foreach (GaltaZoExpense expense in data)
                {
                    newExpenses.Add(new GaltaZoExpense
                    {
                        Amount = expense.Amount,
                        UserName = expense.UserName,
                        UnitPrice = expense.UnitPrice,
                        Sum = expense.Sum,
                        Created = expense.Created,
                        CreatedBy = expense.CreatedBy,
                        CreatorDomainId = expense.CreatorDomainId,
                        Currency = expense.Currency,
                        Description = expense.Description,
                        ExpenseDate = expense.ExpenseDate,
                        ExpenseType = expense.ExpenseType,
                        ExpTypeName = expense.ExpTypeName,
                        IconDelUrl = expense.IconDelUrl,
                        IconEditUrl = expense.IconEditUrl,
                        Id = expense.Id,
                        Modified = expense.Modified,
                        ModifiedBy = expense.ModifiedBy,
                        ServiceorderId = expense.ServiceorderId,
                        ListBackgroundColor = expense.ListBackgroundColor
                    });
                }

                // Storage and the view model receive the same new collection instance, so a later
                // change to one is seen through the other.
                DataStorage.Storage.Expenses = newExpenses;
                _jobDetailsViewModel.LoadExpenses(newExpenses);
            }
            #endregion
        }

        /// <summary>
        /// Same request shape as expenses: the job id, page 1, a limit of 9999 and sorting by "id".
        /// Only the endpoint and the parser differ.
        /// </summary>
        public async Task<ObservableCollection<GaltaZoMaterial>> GetMaterialsAsync(string jobId)
        {
            return await Task.Factory.StartNew(() =>
                                                   {
                                                       #region get data

                                                       var extraRequestData = new List<KeyValuePair<string, string>>
                                                           {
                                                               new KeyValuePair<string, string>("so_id", jobId),
                                                               new KeyValuePair<string, string>("page", "1"),
                                                               new KeyValuePair<string, string>("limit", "9999"),
                                                               new KeyValuePair<string, string>("sidx", "id")
                                                           };

                                                       string response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + GetMaterialsUrl,
                                                                                               extraRequestData, true, true, true);

                                                       // Parsed data, or null when the response is null.
                                                       // Parse exceptions fault the task.
                                                       if (!_dataParser.StringIsNull(response))
                                                       {
                                                           return _dataParser.ParseMaterialsData(response);
                                                       }
                                                       return null;

                                                       #endregion
                                                   },
                                               TaskCreationOptions.LongRunning);
        }

        public async Task LoadMaterialsDataAsync()
        {
            // Throws if no job is selected, because SelectedJob.Id is read before the request
            // starts.
            ObservableCollection<GaltaZoMaterial> data = await GetMaterialsAsync(DataStorage.Storage.SelectedJob.Id);

            // A null result leaves the current materials in place.
            LoadMaterialsData(data);
        }

        /// <summary>
        /// A null argument leaves both the storage and the view model unchanged. Each item is
        /// copied, so the stored list does not share objects with the fetched list.
        /// </summary>
        public void LoadMaterialsData(ObservableCollection<GaltaZoMaterial> data)
        {
            #region remove old

            if (data != null)
            {
                // Every field is copied by assignment into fresh objects. A field added to
                // GaltaZoMaterial must also be added to this list, or it is lost in the copy.
                var newMaterials = new ObservableCollection<GaltaZoMaterial>();
                foreach (GaltaZoMaterial material in data)
                {
                    newMaterials.Add(new GaltaZoMaterial
                    {
                        Id = material.Id,
                        Modified = material.Modified,
                        ModifiedBy = material.ModifiedBy,
                        Created = material.Created,
                        CreatedBy = material.CreatedBy,
                        CreatorDomainId = material.CreatorDomainId,
                        Description = material.Description,
                        ServiceorderId = material.ServiceorderId,
                        IconDelUrl = material.IconDelUrl,
                        IconEditUrl = material.IconEditUrl,
                        Currency = material.Currency,
                        DomainId = material.DomainId,
                        PartNumber = material.PartNumber,
                        PartSupplierId = material.PartSupplierId,
                        PartSupplierName = material.PartSupplierName,
                        Qty = material.Qty,
                        SparepartId = material.SparepartId,
                        TotalPrice = material.TotalPrice,
                        Unit = material.Unit,
                        UnitPrice = material.UnitPrice,
                        UnitDesc = material.UnitDesc,
                        UserName = material.UserName,
                        ListBackgroundColor = material.ListBackgroundColor
                    });
                }

                // Storage and the view model end up holding the same new collection.
                DataStorage.Storage.Materials = newMaterials;
                _jobDetailsViewModel.LoadMaterials(newMaterials);
            }

            #endregion
        }

        /// <summary>
        /// Copies six display fields of the selected job into the view model. It does not run again
        /// on its own when the selection changes, and it throws if no job is selected.
        /// </summary>
        public void SetJobDetailsStaticData()
        {
            _jobDetailsViewModel.EquipmentName = DataStorage.Storage.SelectedJob.EquipmentName;
            _jobDetailsViewModel.Name = DataStorage.Storage.SelectedJob.Name;
            _jobDetailsViewModel.Description = DataStorage.Storage.SelectedJob.Description;
            _jobDetailsViewModel.Date = DataStorage.Storage.SelectedJob.DateCreated;
            _jobDetailsViewModel.TypeDescription = DataStorage.Storage.SelectedJob.TypeDesc;
            _jobDetailsViewModel.Priority = DataStorage.Storage.SelectedJob.PriorityDesc;
        }

        /// <summary>
        /// All four loaders run at the same time; the loading flag is cleared even if any of them
        /// fails, because the exceptions from WhenAll are swallowed.
        /// </summary>
        public async Task LoadJobDetailsDataAsync(CancellationToken ct)
        {
            // Set before the tasks start, so the view can show the loading state for the whole
            // time the four loaders run.
            _jobDetailsViewModel.IsDataLoading = true;

            // Each loader reads SelectedJob.Id, so a job must be selected before this is called.
            var tasks = new[]
                            {
                                LoadWorkTimeDataAsync(),
                                LoadMaterialsDataAsync(),
                                LoadExpensesDataAsync(),
                                LoadDetailsImagesAsync(ct)
                            };
            
            // Without this catch, a failure in any one loader would skip the line that clears the
            // loading flag.
            try
            {
                // WhenAll waits for every task, even after one has failed, before the flag is
                // cleared.
                await Task.WhenAll(tasks);
            }
            catch (Exception)
            {

            }

            // Runs after every loader has finished or failed, so the flag never stays true because
            // one of them failed.
            _jobDetailsViewModel.IsDataLoading = false;
        }

        /// <summary>
        /// Only files whose name ends in an image extension are downloaded; each one is fetched in
        /// turn and added to Images in the same order as the file list.
        /// </summary>
        public async Task LoadDetailsImagesAsync(CancellationToken ct)
        {
            // This empty collection is always replaced by the awaited result, which can be null.
            var files = new ObservableCollection<ObservableCollection<string>>();

            // GetFilesAsync returns null when the request fails, and files.Count then throws; that
            // exception goes to LoadJobDetailsDataAsync, where it is swallowed.
            files = await GetFilesAsync(DataStorage.Storage.SelectedJob.Id);

            // Old images are removed before the download, so the list is empty while new images
            // arrive.
            _jobDetailsViewModel.Images.Clear();

            // With an empty file list nothing is downloaded and Images stays empty after the Clear
            // above.
            if (files.Count > 0)
            {
                // Files are handled one after another: each download is awaited before the next
                // row is examined, so the total time is the sum of the downloads.
                foreach (ObservableCollection<string> file in files)
                {
                    // Index 3 of each file row is taken as the file name and index 1 as the
                    // download URL; a shorter row throws here.
                    if (IsFileImage(file[3]))
                    {
                        // Reset for every file, so an image whose download fails never reuses the
                        // bytes of the previous image.
                        byte[] bytes = null;

                        // A new HttpClient is created for each image and disposed when its
                        // download ends.
                        using (var client = new HttpClient())
                        {
                            try
                            {
                                // The token cancels only the download; a cancelled or failed
                                // download leaves bytes null and the image is still added without
                                // data.
                                HttpResponseMessage response = await client.GetAsync(file[1], ct);

                                // Any status other than 200 leaves the image without bytes.
                                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    // The whole body is read into memory before the image model is
                                    // built.
                                    bytes = await response.Content.ReadAsByteArrayAsync();
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // Created before the try so that Images always receives a non-null object,
                        // even if building the model below throws.
                        var image = new JobImageModelAndroid();

                        try
                        {
                            // The model pairs the download URL with the bytes, which are null when
                            // the download failed or was cancelled.
                            image = new JobImageModelAndroid
                            {
                                Url = file[1],
                                Image = bytes,
                            };
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            // Images are added as each download finishes, so the list fills one
                            // item at a time in file order.
                            _jobDetailsViewModel.Images.Add(image);
                        }
                        catch (Exception)
                        {
                        }

                        // Clears the local reference after the image has taken the array.
                        bytes = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when the name has no dot. The check is case sensitive, so ".JPG" is not
        /// matched.
        /// </summary>
        private bool IsFileImage(string filename)
        {
            // Ordinal search for the final dot, e.g. "scan.v2.bmp" gives index 7 and the extension
            // ".bmp". A null name throws here.
            int dotIndex = filename.LastIndexOf(".", StringComparison.Ordinal);
            // A name with no dot, e.g. "README", gives -1 and is not treated as an image.
            if (dotIndex < 0)
            {
                return false;
            }

            // The extension is taken from the last dot onwards, e.g. "photo.final.png" gives
            // ".png".
            string ext = filename.Substring(dotIndex);

            // Contains rather than an exact match, so ".jpgx" also counts as an image.
            return ext.Contains(".jpg") ||
                   ext.Contains(".png") ||
                   ext.Contains(".jpeg") ||
                   ext.Contains(".tiff") ||
                   ext.Contains(".bmp");
        }

        /// <summary>
        /// Fetches the work time entries of one job in one page of up to 1000, newest id first.
        /// </summary>
        public async Task<ObservableCollection<GaltaZoWorkTime>> GetWorkTimeAsync(string jobId)
        {
            return await Task.Factory.StartNew(() => 
                                                   {
                                                       #region get data
                                                       // "sidx" is sent twice with the same value.
                                                       var extraRequestData = new List<KeyValuePair<string, string>>
                                                           {
                                                               new KeyValuePair<string, string>("_search", "false"),
                                                               new KeyValuePair<string, string>("sord", "desc"),
                                                               new KeyValuePair<string, string>("limit", "1000"),
                                                               new KeyValuePair<string, string>("sidx", "id"),
                                                               new KeyValuePair<string, string>("so_id", jobId),
                                                               new KeyValuePair<string, string>("page", "1"),
                                                               new KeyValuePair<string, string>("sidx", "id")
                                                           };

                                                       // Sent to the work time endpoint with the same flags
                                                       // as every other request.
                                                       string response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + GetWorkTimeUrl,
                                                                                               extraRequestData, true, true, true);

                                                       // Unlike the other loaders this checks the text
                                                       // directly: Length is never negative, so only the
                                                       // literal "null" is caught, and a null response
                                                       // throws here and fails the task.
                                                       if (response.Length < 0 || response == "null")
                                                       {
                                                           return null;
                                                       }
                                                       // Parse exceptions are not caught, so they fault the
                                                       // task and reach LoadJobDetailsDataAsync, which
                                                       // swallows them.
                                                       return _dataParser.ParseWorkTimeData(response);
                                                       #endregion
                                                   },
                                               TaskCreationOptions.LongRunning);
        }

        public async Task LoadWorkTimeDataAsync()
        {
            // SelectedJob must be set, or reading its Id throws before the request is sent.
            ObservableCollection<GaltaZoWorkTime> data = await GetWorkTimeAsync(DataStorage.Storage.SelectedJob.Id);
            // A null result leaves the stored work times and the view model unchanged.
            LoadWorkTimeData(data);
        }

        /// <summary>
        /// A null argument leaves both the storage and the view model unchanged. Each entry is
        /// copied into a new list before it is stored.
        /// </summary>
        public void LoadWorkTimeData(ObservableCollection<GaltaZoWorkTime> data)
        {
            #region remove old

            if (data != null)
            {
                // A fresh collection replaces the old one instead of being cleared and refilled,
                // so bindings to the previous collection are not updated.
                var newWorktimes = new ObservableCollection<GaltaZoWorkTime>();
                foreach (GaltaZoWorkTime work in data)
                {
                    newWorktimes.Add(new GaltaZoWorkTime
                    {
                        ActivityType = work.ActivityType,
                        Chargeable = work.Chargeable,
                        Id = work.Id,
                        Modified = work.Modified,
                        ModifiedBy = work.ModifiedBy,
                        Completed = work.Completed,
                        CompletedBy = work.CompletedBy,
                        Created = work.Created,
                        CreatedBy = work.CreatedBy,
                        CreatorDomainId = work.CreatorDomainId,
                        Description = work.Description,
                        Duration = work.Duration,
                        User = work.User,
                        UsersId = work.UsersId,
                        WorkDate = work.WorkDate,
                        TimeType = work.TimeType,
                        EquipmentId = work.EquipmentId,
                        OwnerOrgId = work.OwnerOrgId,
                        ServiceorderId = work.ServiceorderId,
                        IconDelUrl = work.IconDelUrl,
                        IconEditUrl = work.IconEditUrl,
                        ListBackgroundColor = work.ListBackgroundColor
                    });
                }

                // Storage and the view model share this one new collection.
                DataStorage.Storage.Worktimes = newWorktimes;
                _jobDetailsViewModel.LoadWorkTimes(newWorktimes);
            }

            #endregion
        }

        /// <summary>
        /// Fetches the fault report reasons. LoadDataFromLoginPage stores the result directly as
        /// FaultReasonObjects.
        /// </summary>
        public async Task<List<GaltaZoFaultReason>> GetTypesAndDescriptionsAsync()
        {
            return await Task.Factory.StartNew(() =>
                    {
                        #region get data
                        // The "category" value selects fault report reasons.
                        // GetMeasurementDescriptions uses the same endpoint with another category.
                        var extraRequestData = new List<KeyValuePair<string, string>>
                            {
                                new KeyValuePair<string, string>("category", "faultrptreason")
                            };

                        string response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + GetTypesAndDescriptionsUrl,
                                                                extraRequestData, true, true, true);

                        // Null is returned, not an empty list, so the stored fault reasons become
                        // null after a null response at login.
                        if (_dataParser.StringIsNull(response))
                            return null;

                        return _dataParser.ParseTypesAndDescriptionsData(response);
                        #endregion
                    },
                    TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// The raw response is stored before parsing, even when it is null, so LoadData can parse
        /// it again later.
        /// </summary>
        public async Task<string> GetTypesAsync()
        {
            // Fetches the type data and returns the raw text, which may be null.
            return await Task.Factory.StartNew(() =>
                {
                    #region get data

                    var extraRequestData = new List<KeyValuePair<string, string>>();

                    string response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + GetTypesUrl,
                                                               extraRequestData, true, true, true);

                    // Stored even when null, which makes a later LoadData parse null.
                    DataStorage.Storage.TypeData = response;

                    if (!_dataParser.StringIsNull(response))
                    {
                        // The parse result is not kept here. The parser stores what it extracts,
                        // and this method returns only the raw text.
                        _dataParser.ParseTypeData(response);
                    }

                    return response;
                    #endregion
                },
                TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Loads all type data; the parser fills the job types from it.
        /// </summary>
        public async Task LoadJobTypeDataAsync()
        {
            // Does not call LoadJobTypeData. The stored job types change only through the parse
            // inside GetTypesAsync.
            await GetTypesAsync();
        }

        /// <summary>
        /// A null argument leaves the stored job types unchanged; otherwise they are replaced with
        /// a copy.
        /// </summary>
        public void LoadJobTypeData(ObservableCollection<string> data)
        {
            if (data != null)
            {
                // Strings are copied one by one into a new collection, so later changes to the
                // argument do not reach storage.
                var newTypes = new ObservableCollection<string>();
                foreach (string type in data)
                {
                    newTypes.Add(type);
                }

                // Replaces the stored instance, so collections returned earlier by GetJobTypes are
                // no longer the stored ones.
                DataStorage.Storage.JobTypes = newTypes;
            }
        }

        /// <summary>
        /// Uses the same type request as LoadJobTypeDataAsync.
        /// </summary>
        public async Task LoadJobPriorityDataAsync()
        {
            // Sends the same request as LoadJobTypeDataAsync, so calling both sends the type
            // request twice.
            await GetTypesAsync();
        }

        /// <summary>
        /// A null argument leaves the stored priorities unchanged; otherwise they are replaced with
        /// a copy.
        /// </summary>
        public void LoadJobPriorityData(ObservableCollection<string> data)
        {
            if (data != null)
            {
                // The stored priorities get a new collection that shares no instance with the
                // argument.
                var newPriorities = new ObservableCollection<string>();
                foreach (string priority in data)
                {
                    newPriorities.Add(priority);
                }

                DataStorage.Storage.JobPriorities = newPriorities;
            }
        }

        /// <summary>
        /// The raw fault data is stored before parsing, even when null, and LoadData parses it
        /// again later.
        /// </summary>
        public async Task<string> GetFaultDataAsync()
        {
            // Fetches the fault dropdown data and returns the raw text.
            return await Task.Factory.StartNew(() =>
                {
                    #region get data

                    // Asks the dropdown endpoint for entries of type "fault" using the "like"
                    // operator.
                    var extraRequestData = new List<KeyValuePair<string, string>>
                        {
                            new KeyValuePair<string, string>("type", "fault"),
                            new KeyValuePair<string, string>("oper", "like")
                        };

                    string response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + GetFaultDataUrl,
                                                               extraRequestData, true, true, true);

                    // Stored before the parse and even when null, so LoadData can parse the same
                    // text again later.
                    DataStorage.Storage.FaultData = response;

                    if (!_dataParser.StringIsNull(response))
                    {
                        // The parse result is not kept by this method. The parser stores what it
                        // extracts.
                        _dataParser.ParseFaultData(response);
                    }

                    return response;
                    #endregion
                },
                TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// The page argument is sent but limit is not: the request always uses a limit of 4 and
        /// rows of 1. Only open faults are asked for, and parse errors give an empty list.
        /// </summary>
        public async Task<List<GaltaZoFault>> GetFaultsAsync(string eqId, string page, string limit)
        {
            // Fetches open faults for one equipment, newest id first, for the given page number.
            return await Task.Factory.StartNew(() =>
                    {
                        #region get data

                        // "content_type" travels as an ordinary parameter alongside the others.
                        var extraRequestData = new List<KeyValuePair<string, string>>
                            {
                                new KeyValuePair<string, string>("content_type", "application/json"),
                                new KeyValuePair<string, string>("type", "eq"),
                                new KeyValuePair<string, string>("id", eqId),
                                new KeyValuePair<string, string>("open_only", "1"),
                                new KeyValuePair<string, string>("sidx", "id"),
                                new KeyValuePair<string, string>("sord", "desc"),
                                new KeyValuePair<string, string>("search", "false"),
                                new KeyValuePair<string, string>("limit", "4"),
                                new KeyValuePair<string, string>("rows", "1"),
                                new KeyValuePair<string, string>("page", page)
                            };

                        String response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + GetFaultsUrl,
                                                                extraRequestData, true, true, true);

                        // The empty default is returned for a null response and for a parse
                        // exception, so callers never receive null from this method unless the
                        // parser itself returns null.
                        var result = new List<GaltaZoFault>();
                        try
                        {
                            if (!_dataParser.StringIsNull(response))
                            {
                                result = _dataParser.ParseFaultDataIntoList(response);
                            }
                        }
                        catch (Exception)
                        {
                            ;
                        }

                        return result;
                        #endregion
                    },
                TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// This report lives under "/rpt/" rather than the usual path. Parse errors give an empty
        /// list, never null.
        /// </summary>
        public async Task<List<KeyValuePair<string,string>>> GetFaultsByGroupAsync(string eqId)
        {
            // Fetches fault counts grouped for one equipment as key-value pairs.
            return await Task.Factory.StartNew(() =>
                    {
                        #region get data

                        // "pcents" is sent as "false". The node is selected by type "eq" and the
                        // equipment id.
                        var extraRequestData = new List<KeyValuePair<string, string>>
                            {
                                new KeyValuePair<string, string>("node_type", "eq"),
                                new KeyValuePair<string, string>("node_id", eqId),
                                new KeyValuePair<string, string>("pcents", "false")
                            };

                        String response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + "/rpt/" + GetFaultsByGroupUrl,
                                                                extraRequestData, true, true, true);

                        // Returned unchanged when the response is null or parsing throws.
                        var result = new List<KeyValuePair<string, string>>();
                        try
                        {
                            if (!_dataParser.StringIsNull(response))
                            {
                                result = _dataParser.ParseFaultOverviewData(response);
                            }
                        }
                        catch (Exception)
                        {
                            ;
                        }
                        return result;
                        #endregion
                    },
                TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// OEE is asked for over the last 30 days; parse errors give an empty dictionary.
        /// </summary>
        public async Task<Dictionary<string, string>> GetOeeAsync(string eqId)
        {
            // Fetches OEE values for one equipment as a string dictionary.
            return await Task.Factory.StartNew(() =>
                                                   {
                                                       #region get data

                                                       var extraRequestData = new List<KeyValuePair<string, string>>
                                                           {
                                                               new KeyValuePair<string, string>("node_type", "eq"),
                                                               new KeyValuePair<string, string>("node_id", eqId),
                                                               new KeyValuePair<string, string>("days", "30")
                                                           };

                                                       String response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + "/rpt/" + GetOeeUrl,
                                                                                               extraRequestData, true, true, true);

                                                       // A null response or a parse exception leaves this
                                                       // empty dictionary as the result.
                                                       var result = new Dictionary<string, string>();
                                                       try
                                                       {
                                                           if (!_dataParser.StringIsNull(response))
                                                           {
                                                               result = _dataParser.ParseOeeData(response);
                                                           }
                                                       }
                                                       catch (Exception)
                                                       {
                                                           ;
                                                       }
                                                       return result;
                                                       #endregion
                                                   },
                TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// The response goes to the parser without a null check, so a null response depends on how
        /// the parser handles it.
        /// </summary>
        public async Task<GaltaZoMeasurementValue> GetLastMeasurementAsync(string eqId, string measurementId)
        {
            // Fetches the latest value of one measurement type for one equipment.
            return await Task.Factory.StartNew(() =>
                                                   {
                                                       #region get data

                                                       // The measurement type id is sent as
                                                       // "measurement_type_id" together with "eq_id".
                                                       var extraRequestData = new List<KeyValuePair<string, string>>
                                                           {
                                                               new KeyValuePair<string, string>(
                                                                   "measurement_type_id", measurementId),
                                                               new KeyValuePair<string, string>("eq_id", eqId)
                                                           };

                                                       string response =
                                                           BackendManager.DoRequest(
                                                               _credentialsHandler.GetUrl() +
                                                               Url + GetLastMeasurementUrl,
                                                               extraRequestData, true, true, true);
                                                       // Parse exceptions are not caught and fault the
                                                       // task.
                                                       return _dataParser.ParseLastMeasurementData(response);

                                                       #endregion
                                                   },
                TaskCreationOptions.LongRunning);
        }
        
        /// <summary>
        /// Created without LongRunning, unlike most loaders here. A null parse result becomes an
        /// empty list.
        /// </summary>
        public async Task<List<GaltaZoMeasurement>> GetActiveMeasurementsAsync(string eqId, string days)
        {
            // Fetches the measurements active for one equipment over the given number of days,
            // passed through as a string.
            return await Task.Factory.StartNew(() =>
                                                   {
                                                       #region get data

                                                       var extraRequestData = new List<KeyValuePair<string, string>>
                                                           {
                                                               new KeyValuePair<string, string>("eq_id", eqId),
                                                               new KeyValuePair<string, string>("days", days)
                                                           };

                                                       string response =
                                                           BackendManager.DoRequest(
                                                               _credentialsHandler.GetUrl() +
                                                               Url + GetActiveMeasurementsUrl,
                                                               extraRequestData, true, true, true);
                                                       // The response is not null-checked before parsing,
                                                       // and parse exceptions are not caught.
                                                       List<GaltaZoMeasurement> data =
                                                           _dataParser.ParseActiveMeasurements(response);

                                                       if (data == null)
                                                       {
                                                           return new List<GaltaZoMeasurement>();
                                                       }
                                                       return data;

                                                       #endregion
                                                   });
        }

        /// <summary>
        /// The page and page size are passed through as strings, e.g. "2" and "15" for the second
        /// page of ItemsPerPage items. Results are newest first, and every failure gives an empty
        /// list.
        /// </summary>
        public async Task<List<GaltaZoMeasurementValue>> GetMeasurementValuesAsync(string eqId, string measurementId,
                                                                                    string page, string itemsPerPage)
        {
            // Fetches one page of values of a measurement type for one equipment.
            return await Task.Factory.StartNew(() =>
                                                   {
                                                       #region get data

                                                       // The values are sorted by "effective_datetime",
                                                       // descending.
                                                       var extraRequestData = new List<KeyValuePair<string, string>>
                                                           {
                                                               new KeyValuePair<string, string>(
                                                                   "measurement_type_id", measurementId),
                                                               new KeyValuePair<string, string>("eq_id", eqId),
                                                               new KeyValuePair<string, string>(
                                                                   "api_key", "undefined"),
                                                               new KeyValuePair<string, string>(
                                                                   "username", "undefined"),
                                                               new KeyValuePair<string, string>("page", page),
                                                               new KeyValuePair<string, string>(
                                                                   "rows", itemsPerPage),
                                                               new KeyValuePair<string, string>(
                                                                   "sidx", "effective_datetime"),
                                                               new KeyValuePair<string, string>("sord", "desc")
                                                           };

                                                       string response =
                                                           BackendManager.DoRequest(
                                                               _credentialsHandler.GetUrl() +
                                                               Url + GetMeasurementsUrl,
                                                               extraRequestData, true, true, true);

                                                       // Starts empty and is returned unchanged for a null
                                                       // response.
                                                       var result = new List<GaltaZoMeasurementValue>();
                                                       try
                                                       {
                                                           if (!_dataParser.StringIsNull(response))
                                                           {
                                                               result = _dataParser.ParseMeasurementsData(response);
                                                           }
                                                       }
                                                       catch (Exception)
                                                       {
                                                           // A parse exception resets the result to an empty
                                                           // list.
                                                           result = new List<GaltaZoMeasurementValue>();
                                                       }

                                                       // Also covers a parser that returns null, so null
                                                       // never leaves this method.
                                                       if (result == null)
                                                       {
                                                           result = new List<GaltaZoMeasurementValue>();
                                                       }
                                                       return result;

                                                       #endregion
                                                   },
                TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Fetches chart data around the latest value: from one hour before it to the day after it.
        /// </summary>
        public async Task<GaltaZoMeasurement.ChartData> GetInitialMeasurementGraphDataAsync(string eqId,
                                                                                             string measurementTypeId,
                                                                                             string
                                                                                                 latestDataValueTime)
        {
            // Created without LongRunning, like the active measurements request.
            return await Task.Factory.StartNew(() =>
                                                   {
                                                       #region get data

                                                       // The latest value time must be exactly "yyyy-MM-dd
                                                       // HH:mm:ss" or ParseExact throws; that exception is
                                                       // raised inside the task, so it surfaces to the
                                                       // awaiting caller rather than being swallowed like
                                                       // the parse errors below.
                                                       var date = DateTime.ParseExact(latestDataValueTime, "yyyy-MM-dd HH:mm:ss",
                                                                                      new CultureInfo("en-US"));
                                                       // The window starts one hour before the latest
                                                       // value, e.g. "2020-03-05 14:30:00" gives a start of
                                                       // "2020-03-05+13:30".
                                                       date = date.Subtract(new TimeSpan(0, 1, 0, 0));
                                                       // The plus sign stands between date and time in the
                                                       // start value; the en-US culture keeps the digits
                                                       // and separators fixed whatever the device locale
                                                       // is.
                                                       string start = date.ToString("yyyy-MM-dd+HH:mm", new CultureInfo("en-US"));

                                                       // The time is parsed again because the first parse
                                                       // was shifted back by an hour; the end must be
                                                       // measured from the original value.
                                                       date = DateTime.ParseExact(latestDataValueTime, "yyyy-MM-dd HH:mm:ss",
                                                                                  new CultureInfo("en-US"));
                                                       // The end is one day after the latest value and
                                                       // carries only the date, e.g. "2020-03-05 14:30:00"
                                                       // gives "2020-03-06".
                                                       date = date.Add(new TimeSpan(1, 0, 0, 0));
                                                       // This format has no culture argument, so the
                                                       // current culture's calendar is used for the end
                                                       // date while the start uses en-US.
                                                       string end = date.ToString("yyyy-MM-dd");
                                         
                                                       // "src" is sent as "mob", and the node is always an
                                                       // equipment ("eq").
                                                       var extraRequestData = new List<KeyValuePair<string, string>>
                                                           {
                                                               new KeyValuePair<string, string>("node_type", "eq"),
                                                               new KeyValuePair<string, string>("eq_id", eqId),
                                                               new KeyValuePair<string, string>("measurement_type_id",
                                                                                                measurementTypeId),
                                                               new KeyValuePair<string, string>("start_date", start),
                                                               new KeyValuePair<string, string>("end_date", end),
                                                               new KeyValuePair<string, string>("username",
                                                                                                "undefined"),
                                                               new KeyValuePair<string, string>("api_key", "undefined"),
                                                               new KeyValuePair<string, string>("src", "mob")
                                                           };

                                                       string response =
                                                           BackendManager.DoRequest(
                                                               _credentialsHandler.GetUrl() +
                                                               "/rpt/" + GetMeasurementGraphData,
                                                               extraRequestData, true, true, true);

                                                       // Stays empty for a null response or a parse
                                                       // exception.
                                                       var result = new GaltaZoMeasurement.ChartData();
                                                       try
                                                       {
                                                           if (!_dataParser.StringIsNull(response))
                                                           {
                                                               result = _dataParser.ParseMeasurementsGraphData(response);
                                                           }
                                                       }
                                                       catch (Exception)
                                                       {
                                                           ;
                                                       }
                                                       // A parser that returns null is turned into an empty
                                                       // chart, so callers never receive null from this
                                                       // method.
                                                       if (result == null)
                                                       {
                                                           return new GaltaZoMeasurement.ChartData();
                                                       }
                                                       return result;

                                                       #endregion
                                                   });
        }

        /// <summary>
        /// Fetches chart data for an explicit window. Unlike the initial chart, both bounds come
        /// from the caller's DateTime values, so no string parsing can fail here.
        /// </summary>
        public async Task<GaltaZoMeasurement.ChartData> GetMeasurementGraphDataBetweenDates(string eqId,
                                                                                             string measurementTypeId,
                                                                                             DateTime startDateTime,
                                                                                             DateTime endDateTime)
        {
            return await Task.Factory.StartNew(() =>
                                                   {
                                                       #region get data

                                                       // Both bounds use the same "yyyy-MM-dd+HH:mm" form
                                                       // as the start of the initial window, so minutes are
                                                       // kept and seconds are dropped.
                                                       string start = startDateTime.ToString("yyyy-MM-dd+HH:mm", new CultureInfo("en-US"));
                                                       // E.g. 5 March 2020 09:07:45 becomes
                                                       // "2020-03-05+09:07".
                                                       string end = endDateTime.ToString("yyyy-MM-dd+HH:mm", new CultureInfo("en-US"));

                                                       // Same parameters as the initial chart request, so
                                                       // the two differ only in their date bounds.
                                                       var extraRequestData = new List<KeyValuePair<string, string>>
                                                           {
                                                               new KeyValuePair<string, string>("node_type", "eq"),
                                                               new KeyValuePair<string, string>("eq_id", eqId),
                                                               new KeyValuePair<string, string>("measurement_type_id",
                                                                                                measurementTypeId),
                                                               new KeyValuePair<string, string>("start_date", start),
                                                               new KeyValuePair<string, string>("end_date", end),
                                                               new KeyValuePair<string, string>("username",
                                                                                                "undefined"),
                                                               new KeyValuePair<string, string>("api_key", "undefined"),
                                                               new KeyValuePair<string, string>("src", "mob")
                                                           };

                                                       string response =
                                                           BackendManager.DoRequest(
                                                               _credentialsHandler.GetUrl() +
                                                               "/rpt/" + GetMeasurementGraphData,
                                                               extraRequestData, true, true, true);

                                                       // The empty chart is the result for a null response
                                                       // or a parse exception.
                                                       var result = new GaltaZoMeasurement.ChartData();
                                                       try
                                                       {
                                                           if (!_dataParser.StringIsNull(response))
                                                           {
                                                               result = _dataParser.ParseMeasurementsGraphData(response);
                                                           }
                                                       }
                                                       catch (Exception)
                                                       {
                                                           ;
                                                       }
                                                       // A parser that returns null is turned into an empty
                                                       // chart, so callers never receive null from this
                                                       // method.
                                                       if (result == null)
                                                       {
                                                           return new GaltaZoMeasurement.ChartData();
                                                       }
                                                       return result;

                                                       #endregion
                                                   });
        }

        /// <summary>
        /// The result is always written to storage, even when empty after a failed parse.
        /// </summary>
        public async Task<List<GaltaZoMeasurement.MeasurementType>> GetMeasurementDescriptions()
        {
            // Fetches the measurement type descriptions and stores them in MeasurementTypes as
            // well as returning them.
            return await Task.Factory.StartNew(() =>
                                                   {
                                                       #region get data

                                                       // Uses the types-and-descriptions endpoint with the
                                                       // "measurementtype" category.
                                                       var extraRequestData = new List<KeyValuePair<string, string>>
                                                           {
                                                               new KeyValuePair<string, string>(
                                                                   "category", "measurementtype")
                                                           };

                                                       String response =
                                                           BackendManager.DoRequest(
                                                               _credentialsHandler.GetUrl() +
                                                               Url + GetTypesAndDescriptionsUrl,
                                                               extraRequestData, true, true, true);

                                                       // The empty default goes into storage when the
                                                       // response is null or parsing fails, replacing any
                                                       // earlier types.
                                                       var result = new List<GaltaZoMeasurement.MeasurementType>();
                                                       try
                                                       {
                                                           if (!_dataParser.StringIsNull(response))
                                                           {
                                                               result =
                                                                   _dataParser.ParseMeasurementsDescriptionData(response);
                                                           }
                                                       }
                                                       catch (Exception)
                                                       {
                                                           ;
                                                       }
                                                       DataStorage.Storage.MeasurementTypes = result;
                                                       return result;

                                                       #endregion
                                                   });
        }

        /// <summary>
        /// Gives an empty collection when the response is null. The result is not stored here; the
        /// parser may do that.
        /// </summary>
        public async Task<ObservableCollection<string>> GetJobSuppliersAsync()
        {
            // Fetches service suppliers and returns the parsed names.
            return await Task.Factory.StartNew(() =>
                                                   {
                                                       #region get data

                                                       // Only suppliers of type "service" are asked for.
                                                       var extraRequestData = new List<KeyValuePair<string, string>>
                                                           {
                                                               new KeyValuePair<string, string>(
                                                                   "supplier_type", "service")
                                                           };

                                                       string response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + GetJobSuppliersUrl,
                                                                                               extraRequestData, true, true, true);

                                                       var result = new ObservableCollection<string>();
                                                       if (!_dataParser.StringIsNull(response))
                                                       {
                                                           // The parser's collection replaces the empty
                                                           // default. If the parser returns null, null is
                                                           // returned.
                                                           result = _dataParser.ParseJobSupplierData(response);
                                                       }

                                                       return result;

                                                       #endregion
                                                   },
                TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// The stored suppliers are copied into a new collection, so any view bound to the old
        /// collection no longer sees changes.
        /// </summary>
        public async Task LoadJobSupplierDataAsync()
        {
            // The returned collection is ignored; the next line reads JobSuppliers from storage,
            // so this relies on the parser having stored it.
            await GetJobSuppliersAsync();

            LoadJobSupplierData(DataStorage.Storage.JobSuppliers);
        }

        public void LoadJobSupplierData(ObservableCollection<string> data)
        {
            // A null argument, for example when nothing was stored, leaves storage unchanged.
            if (data != null)
            {
                var newSuppliers = new ObservableCollection<string>();
                foreach (string sup in data)
                {
                    newSuppliers.Add(sup);
                }

                DataStorage.Storage.JobSuppliers = newSuppliers;
            }
        }

        /// <summary>
        /// The raw team text is stored before parsing. The team lookup for the current user is
        /// started but not awaited.
        /// </summary>
        public async Task<string> GetTeamsAsync()
        {
            // Fetches all teams, stores the raw text and starts looking up the current user's
            // teams.
            return await Task.Factory.StartNew(() =>
                {
                    #region get data

                    // No extra parameters are sent.
                    var extraRequestData = new List<KeyValuePair<string, string>>();

                    var response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + GetTeamsUrl,
                                                            extraRequestData, true, true, true);

                    // Stored before parsing, even when null.
                    DataStorage.Storage.TeamData = response;

                    if (!_dataParser.StringIsNull(response))
                    {
                        ObservableCollection<GaltaZoTeam> teams = _dataParser.ParseTeamData(response);
                        // The returned task is not awaited, so this request's task completes while
                        // the member lookups are still running.
                        SetCurrentUserTeams(teams);
                    }

                    return response;
                    #endregion
                },
                TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Fetches the organisations, stores them in three lists and returns a second deserialized
        /// copy.
        /// </summary>
        public async Task<List<GaltaZoOrganisation>> GetOrganisationsAsync()
        {
            return await Task.Factory.StartNew(() =>
                                                   {
                                                       #region get data

                                                       // "init" is sent as "true" along with a
                                                       // "content_type" value.
                                                       var extraRequestData = new List<KeyValuePair<string, string>>
                                                           {
                                                               new KeyValuePair<string, string>("content_type",
                                                                                                "application/json"),
                                                               new KeyValuePair<string, string>("init", "true")
                                                           };

                                                       string response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + GetOrgsUrl,
                                                                                               extraRequestData, true, true, true);

                                                       // This default is replaced by the first
                                                       // deserialization. It is not what the method
                                                       // returns.
                                                       var result = new List<GaltaZoOrganisation>();
                                                       try
                                                       {
                                                           // All three organisation lists in storage are set to
                                                           // the same list instance, so a change to one is seen
                                                           // through the others.
                                                           result =
                                                               JsonConvert.DeserializeObject
                                                                   <List<GaltaZoOrganisation>>(response);

                                                           // Storage is only updated when deserialization
                                                           // succeeds; on failure the previous lists stay in
                                                           // place.
                                                           DataStorage.Storage.AssetOrganisations = result;
                                                           // Same instance as AssetOrganisations.
                                                           DataStorage.Storage.JobOrganisations = result;
                                                           DataStorage.Storage.NewJobAssetOrganisations = result;
                                                       }
                                                       catch (Exception)
                                                       {
                                                           ;
                                                       }

                                                       // The response is deserialized a second time for the
                                                       // return value, so a parse failure caught above is
                                                       // raised again here and faults the task.
                                                       return
                                                           JsonConvert.DeserializeObject<List<GaltaZoOrganisation>>(response);
                                                       #endregion
                                                   },
                TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Fetches the members of one team by its id.
        /// </summary>
        public async Task<IEnumerable<GaltaZoUser>> GetUsersInTeamAsync(String teamId)
        {
            return await Task.Factory.StartNew(() =>
                                                   {
                                                       #region get data

                                                       var extraRequestData = new List<KeyValuePair<string, string>>
                                                           {
                                                               new KeyValuePair<string, string>("id", teamId)
                                                           };

                                                       string response =
                                                           BackendManager.DoRequest(
                                                               _credentialsHandler.GetUrl() +
                                                               Url + GetUsersInTeamUrl,
                                                               extraRequestData, true, true, true);

                                                       // The response is not null-checked here.
                                                       // SetCurrentUserTeams treats a null result as the
                                                       // end of its lookup.
                                                       return _dataParser.ParseUsersInTeamData(response);

                                                       #endregion
                                                   },
                TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// The raw user text is stored before parsing, even when the response is null.
        /// </summary>
        public async Task<String> GetUsersAsync()
        {
            // Fetches the users of the current user's organisation and stores the raw text.
            return await Task.Factory.StartNew(() =>
                {
                    #region get data

                    // If CurrentUser is not set yet, reading OrganisationId throws inside the task
                    // and faults it.
                    var extraRequestData = new List<KeyValuePair<string, string>>
                        {
                            new KeyValuePair<string, string>("org_id",
                                                             DataStorage.Storage.CurrentUser.OrganisationId)
                        };

                    var response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + GetUsersUrl,
                                                            extraRequestData, true, true, true);

                    // Stored before parsing, even when null.
                    DataStorage.Storage.UsersData = response;

                    if (!_dataParser.StringIsNull(response))
                    {
                        // The parse result is not kept here. The parser stores what it extracts.
                        _dataParser.ParseUsersData(response);
                    }

                    return response;
                    #endregion
                },
                TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Fetches the organisation tree and replaces all three leveled trees in storage.
        /// </summary>
        public async Task<String> GetTreeDataAsync()
        {
            return await Task.Factory.StartNew(() =>
                {
                    #region get data

                    var extraRequestData = new List<KeyValuePair<string, string>>
                        {
                            new KeyValuePair<string, string>("incl_assets", "0")
                        };

                    // "incl_assets" is "0", the same value GetJobTreeDataAsync sends.
                    var response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + GetTreeViewUrl,
                                                            extraRequestData, true, true, true);

                    if (!_dataParser.StringIsNull(response))
                    {
                        // Each tree property gets its own parse of the same text, so the three
                        // trees are separate objects and can be changed independently.
                        DataStorage.Storage.LeveledAssetOrganisations = _dataParser.ParseTreeData(response);
                        DataStorage.Storage.LeveledNewJobAssetOrganisations = _dataParser.ParseTreeData(response);
                        DataStorage.Storage.LeveledJobOrganisations = _dataParser.ParseTreeData(response);
                    }

                    // Returns the raw text even when nothing was stored because it was null.
                    return response;
                    #endregion
                },
                TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Same request as GetTreeDataAsync, but it refreshes only two of the trees.
        /// </summary>
        public async Task<String> GetJobTreeDataAsync() //Get all organisations for job list
        {
            return await Task.Factory.StartNew(() =>
                {
                    #region get data

                    var extraRequestData = new List<KeyValuePair<string, string>>
                        {
                            new KeyValuePair<string, string>("incl_assets", "0")
                        };

                    var response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + GetTreeViewUrl,
                                                            extraRequestData, true, true, true);

                    if (!_dataParser.StringIsNull(response))
                    {
                        // Only the job and new-job trees are refreshed here; the asset tree keeps
                        // whatever was stored before.
                        DataStorage.Storage.LeveledNewJobAssetOrganisations = _dataParser.ParseTreeData(response);
                        DataStorage.Storage.LeveledJobOrganisations = _dataParser.ParseTreeData(response);
                    }

                    // The raw text is returned whether or not the trees were replaced.
                    return response;
                    #endregion
                },
                TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// GetTeamsAsync does not await it, so the teams are set some time after GetTeamsAsync
        /// returns; an exception here faults the returned task and ends only this lookup.
        /// </summary>
        public async Task SetCurrentUserTeams(ObservableCollection<GaltaZoTeam> teams)
        {
            // Collects matching teams and is assigned to the user only once, at the end.
            var usersTeams = new List<GaltaZoTeam>();

            // A null team list leaves CurrentUser.Teams unchanged.
            if (teams == null)
            {
                return;
            }

            // For teams A and B where only B lists the current user once, the result is [B].
            foreach (GaltaZoTeam team in teams)
            {
                // Team members are fetched one team at a time, so the wait grows with the number
                // of teams.
                IEnumerable<GaltaZoUser> usersInTeam = await GetUsersInTeamAsync(team.Id);

                // A null member list ends the whole method early, so CurrentUser.Teams is left
                // unchanged even for teams already checked.
                if (usersInTeam == null)
                {
                    return;
                }

                // A team is added once for each member entry matching the current user, so
                // duplicate entries in a team's member list add that team more than once.
                usersTeams.AddRange(
                    usersInTeam
                        .Where(user => user.UserId == DataStorage.Storage.CurrentUser.UserId)
                        .Select(user => team));
            }

            // The list is replaced only after every team has been checked.
            DataStorage.Storage.CurrentUser.Teams = usersTeams;
        }

        /// <summary>
        /// Parses the data kept by GetTypesAsync and GetFaultDataAsync, so those must have finished
        /// first or the stored text may be null.
        /// </summary>
        public void LoadData()
        {
            // If TypeData is null because GetTypesAsync has not finished, the parser receives
            // null.
            _dataParser.ParseTypeData(DataStorage.Storage.TypeData);
            _dataParser.ParseFaultData(DataStorage.Storage.FaultData);

            // Set even when the stored text was null, so the flag only shows that this method ran.
            IsDataLoaded = true;
        }

        /// <summary>
        /// Only sets the flag; no data is fetched or parsed.
        /// </summary>
        public void LoadJobData()
        {
            IsDataLoaded = true;
        }

        /// <summary>
        /// Returns the stored collection itself, not a copy. LoadJobTypeData later replaces that
        /// instance, so a reference taken earlier no longer matches storage.
        /// </summary>
        public ObservableCollection<string> GetJobTypes()
        {
            return DataStorage.Storage.JobTypes;
        }

        /// <summary>
        /// Returns whatever LoadJobSupplierData last stored. A reference taken earlier goes stale
        /// when that method replaces the collection.
        /// </summary>
        public ObservableCollection<string> GetJobSuppliers()
        {
            return DataStorage.Storage.JobSuppliers;
        }

        public ObservableCollection<string> GetJobPriorities()
        {
            return DataStorage.Storage.JobPriorities;
        }

        public ObservableCollection<string> GetFaultLocations()
        {
            return DataStorage.Storage.FaultLocations;
        }

        public ObservableCollection<string> GetFaultTypes()
        {
            return DataStorage.Storage.FaultTypes;
        }

        public ObservableCollection<string> GetFaultGroups()
        {
            return DataStorage.Storage.FaultGroups;
        }

        public ObservableCollection<string> GetFaultReasons()
        {
            return DataStorage.Storage.FaultReasons;
        }

        public ObservableCollection<string> GetFaultConsequences()
        {
            return DataStorage.Storage.FaultConsequences;
        }

        public ObservableCollection<string> GetWorkTimeTypes()
        {
            return DataStorage.Storage.WorkTimeTypes;
        }

        /// <summary>
        /// Read from storage separately from GetWorkTimeTypes. This class neither fills nor lines
        /// up the two collections.
        /// </summary>
        public ObservableCollection<string> GetWorkTimeTypeIds()
        {
            return DataStorage.Storage.WorkTimeTypeIds;
        }

        public ObservableCollection<string> GetExpenseTypes()
        {
            return DataStorage.Storage.ExpenseTypes;
        }

        public ObservableCollection<string> GetExpenseTypeIds()
        {
            // Like the other getters, returns the storage instance directly, which may be null
            // until something fills it.
            return DataStorage.Storage.ExpenseTypeIds;
        }

        public ObservableCollection<string> GetCurrencies()
        {
            return DataStorage.Storage.Currencies;
        }

        public ObservableCollection<string> GetUnitTypes()
        {
            return DataStorage.Storage.UnitTypes;
        }

        public ObservableCollection<string> GetUnitTypeIds()
        {
            return DataStorage.Storage.UnitTypeIds;
        }

        /// <summary>
        /// Always the instance created in the constructor, so views bound to it receive the copies
        /// the Load methods push.
        /// </summary>
        public JobDetailsViewModel GetJobDetailsViewModel()
        {
            return _jobDetailsViewModel;
        }
    }
}
