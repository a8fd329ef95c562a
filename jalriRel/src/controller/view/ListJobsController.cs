/*
 * Fetches job lists, single jobs and pie-chart data from the backend, and groups stored jobs under
 * stored organisations. Each fetch builds a list of key/value parameters, passes it to
 * BackendManager.DoRequest with a path appended to the base URL from the credentials handler, and
 * runs inside Task.Run so the blocking request happens on a thread-pool thread. Each of the three
 * list methods sends two requests to the same report path that differ only in status, and merges
 * the new jobs ahead of the open ones through ParseListJobsData. Errors raised while reading a
 * response are caught, so callers get an empty list, an empty collection or a default object
 * instead. GetQueuedJobsAsync also replaces DataStorage.Storage.QueuedJobs, and
 * PopulateOrganisationsWithJobs refills the Jobs of the organisation objects held in DataStorage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using jalriRel.datamodel;
using jalriRel.dataproxy;
using jalriRel.Dataproxy;
using jalriRel.Datamodel;
using Newtonsoft.Json;

namespace jalriRel.controller.view
{
    public class ListJobsController
    {
        /// <summary>
        /// Report path used by all three list methods; within each pair of requests only the
        /// "status" value differs.
        /// </summary>
        public const string Url = "/rpt/get_rpt_so";

        /// <summary>
        /// Static, so one list is shared by every instance of the controller.
        /// </summary>
        public static List<datamodel.GaltaZoJob> Data = new List<datamodel.GaltaZoJob>();

        /// <summary>
        /// Path used by GetJobByIdAsync; GetRptOpenJobs below is used only by
        /// GetJobsPieChartDataAsync.
        /// </summary>
        public const string GetJobByIdUrl = "/tp/get_so_by_id";
        public const string GetRptOpenJobs = @"/rpt/get_rpt_openjobs";

        /// <summary>
        /// Supplies the base URL through GetUrl, which every request in this class prefixes to its
        /// path.
        /// </summary>
        private readonly ICredentialsHandler _credentialsHandler;

        /// <summary>
        /// Sent as the "status" parameter. Results for NewJobStatusId are always placed before
        /// results for OpenJobStatusId in the merged lists.
        /// </summary>
        private string NewJobStatusId = "115";
        private string OpenJobStatusId = "110";

        public ListJobsController(ICredentialsHandler credentialsHandler)
        {
            // Rejected up front because every request method calls GetUrl on this handler and
            // would otherwise fail only later, inside a task.
            if (credentialsHandler == null) throw new ArgumentNullException(nameof(credentialsHandler));
            _credentialsHandler = credentialsHandler;
        }

        /// <summary>
        /// Retrieves all the jobs for a user
        /// </summary>
        /// <param name="orgId">Should be the Employees org id</param>
        /// <param name="isInternal">Is internal employee or external customer</param>
        /// <returns></returns>
        public async Task<List<GaltaZoJob>> GetJobsByOrgAsync(string orgId, bool isInternal)
        {
            // Chooses which flag key is sent with the value "1". For example, isInternal false
            // gives ("cust_org", "1") and isInternal true gives ("int_org", "1").
            var orgType = "int_org";
            if (!isInternal)
                orgType = "cust_org";

            // The two DoRequest calls block, so Task.Run keeps them off the caller's thread; the
            // await only unwraps the worker's result.
            return await Task.Run(() =>
            {

                // Only page 1 with rows 300 is requested, sorted by "created" descending, so each
                // status contributes at most what the backend returns for that one page.
                var openParams = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("node_type", "org"),
                    new KeyValuePair<string, string>("id", orgId),
                    new KeyValuePair<string, string>("assigned_to", "-1"),
                    new KeyValuePair<string, string>("desc", ""),
                    new KeyValuePair<string, string>("start_date", ""),
                    new KeyValuePair<string, string>("end_date", ""),
                    new KeyValuePair<string, string>("so_type", "-1"),
                    new KeyValuePair<string, string>("ref", ""),
                    new KeyValuePair<string, string>("status", OpenJobStatusId),
                    new KeyValuePair<string, string>("so_number", ""),
                    new KeyValuePair<string, string>("limit", "1000"),
                    new KeyValuePair<string, string>("_search", "false"),
                    new KeyValuePair<string, string>("rows", "300"),
                    new KeyValuePair<string, string>("page", "1"),
                    new KeyValuePair<string, string>("sidx", "created"),
                    new KeyValuePair<string, string>("sord", "desc"),
                    new KeyValuePair<string, string>(orgType, "1"),
                    new KeyValuePair<string, string>("src", "mob")
                };


                // Identical to openParams except for the status value; a filter added to one list
                // has to be added to the other as well, or the two batches will be filtered
                // differently.
                var newJobsParams = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("node_type", "org"),
                    new KeyValuePair<string, string>("id", orgId),
                    new KeyValuePair<string, string>("assigned_to", "-1"),
                    new KeyValuePair<string, string>("desc", ""),
                    new KeyValuePair<string, string>("start_date", ""),
                    new KeyValuePair<string, string>("end_date", ""),
                    new KeyValuePair<string, string>("so_type", "-1"),
                    new KeyValuePair<string, string>("ref", ""),
                    new KeyValuePair<string, string>("status", NewJobStatusId),
                    new KeyValuePair<string, string>("so_number", ""),
                    new KeyValuePair<string, string>("limit", "1000"),
                    new KeyValuePair<string, string>("_search", "false"),
                    new KeyValuePair<string, string>("rows", "300"),
                    new KeyValuePair<string, string>("page", "1"),
                    new KeyValuePair<string, string>("sidx", "created"),
                    new KeyValuePair<string, string>("sord", "desc"),
                    new KeyValuePair<string, string>(orgType, "1"),
                    new KeyValuePair<string, string>("src", "mob")
                };

                // The two requests run one after the other, not concurrently. They sit outside the
                // try block, so if DoRequest throws, the exception is not caught here and surfaces
                // at the caller's await.
                var openJobsData = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url, openParams, true, true, true);
                var newJobsData = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url, newJobsParams, true, true, true);
                var jobsToList = new List<GaltaZoJob>();

                // A null response throws NullReferenceException on Length, and the catch below
                // handles it. If newJobsData is null, the open jobs are never added either, and
                // the caller gets an empty list.
                try
                {
                    // "[]" is the shortest possible JSON array, so responses under two characters
                    // are skipped rather than parsed. New jobs are added before open ones, so
                    // the combined list shows them first. Each batch is shaded separately, so both
                    // batches begin with "#EBEBEB".
                    if (newJobsData.Length >= 2)
                        jobsToList.AddRange(ParseListJobsData(newJobsData));

                    if (openJobsData.Length >= 2)
                        jobsToList.AddRange(ParseListJobsData(openJobsData));
                }
                catch (Exception)
                {
                }

                // Whatever was added before an exception is still returned. ParseListJobsData
                // catches its own errors, so a bad JSON body yields no rows for that batch and
                // does not stop the other batch.
                return jobsToList;
            });
        }

        /// <summary>
        /// Retrieves all the jobs for a user
        /// </summary>
        /// <param name="orgId">Should be the Employees org id</param>
        /// <returns></returns>
        public async Task<List<GaltaZoJob>> GetJobsByOrgAsync(string orgId)
        {
            // Same as the overload above, except that neither int_org nor cust_org is sent.
            return await Task.Run(() =>
            {
                var openParams = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("node_type", "org"),
                    new KeyValuePair<string, string>("id", orgId),
                    new KeyValuePair<string, string>("assigned_to", "-1"),
                    new KeyValuePair<string, string>("desc", ""),
                    new KeyValuePair<string, string>("start_date", ""),
                    new KeyValuePair<string, string>("end_date", ""),
                    new KeyValuePair<string, string>("so_type", "-1"),
                    new KeyValuePair<string, string>("ref", ""),
                    new KeyValuePair<string, string>("status", OpenJobStatusId),
                    new KeyValuePair<string, string>("so_number", ""),
                    new KeyValuePair<string, string>("limit", "1000"),
                    new KeyValuePair<string, string>("_search", "false"),
                    new KeyValuePair<string, string>("rows", "300"),
                    new KeyValuePair<string, string>("page", "1"),
                    new KeyValuePair<string, string>("sidx", "created"),
                    new KeyValuePair<string, string>("sord", "desc"),
                    new KeyValuePair<string, string>("src", "mob")
                };

                var newJobsParams = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("node_type", "org"),
                    new KeyValuePair<string, string>("id", orgId),
                    new KeyValuePair<string, string>("assigned_to", "-1"),
                    new KeyValuePair<string, string>("desc", ""),
                    new KeyValuePair<string, string>("start_date", ""),
                    new KeyValuePair<string, string>("end_date", ""),
                    new KeyValuePair<string, string>("so_type", "-1"),
                    new KeyValuePair<string, string>("ref", ""),
                    new KeyValuePair<string, string>("status", NewJobStatusId),
                    new KeyValuePair<string, string>("so_number", ""),
                    new KeyValuePair<string, string>("limit", "1000"),
                    new KeyValuePair<string, string>("_search", "false"),
                    new KeyValuePair<string, string>("rows", "300"),
                    new KeyValuePair<string, string>("page", "1"),
                    new KeyValuePair<string, string>("sidx", "created"),
                    new KeyValuePair<string, string>("sord", "desc"),
                    new KeyValuePair<string, string>("src", "mob")
                };

                // Sequential blocking requests, outside the try block, exactly as in the other
                // overload.
                var openJobsData = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url, openParams, true, true, true);
                var newJobsData = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url, newJobsParams, true, true, true);
                var jobsToList = new List<GaltaZoJob>();

                try
                {
                    // New jobs come first, then open ones. Responses under two characters are
                    // skipped, as in the other overload.
                    if(newJobsData.Length >= 2)
                        jobsToList.AddRange(ParseListJobsData(newJobsData));

                    if(openJobsData.Length >= 2)
                        jobsToList.AddRange(ParseListJobsData(openJobsData));
                }
                catch (Exception)
                {
                }

                // An empty list means both responses were short or null, or both failed to parse.
                return jobsToList;
            });
        }

        /// <summary>
        /// Queries by the current user with node_type "user_admin" and mode "kanban", always
        /// sending the int_org flag. DataStorage.Storage.CurrentUser must be set before the call:
        /// the parameter lists are built outside the try block, so a null user faults the returned
        /// task.
        /// </summary>
        public async Task<List<GaltaZoJob>> GetQueuedJobsAsync()
        {
            return await Task.Run(() =>
                {
                    // Get queued jobs
                    var openParams = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("node_type", "user_admin"),
                        new KeyValuePair<string, string>("mode", "kanban"),
                        new KeyValuePair<string, string>("id", DataStorage.Storage.CurrentUser.UserId),
                        new KeyValuePair<string, string>("assigned_to", "-1"),
                        new KeyValuePair<string, string>("desc", ""),
                        new KeyValuePair<string, string>("start_date", ""),
                        new KeyValuePair<string, string>("end_date", ""),
                        new KeyValuePair<string, string>("so_type", "-1"),
                        new KeyValuePair<string, string>("ref", ""),
                        new KeyValuePair<string, string>("status", OpenJobStatusId),
                        new KeyValuePair<string, string>("so_number", ""),
                        new KeyValuePair<string, string>("limit", "1000"),
                        new KeyValuePair<string, string>("_search", "false"),
                        new KeyValuePair<string, string>("rows", "300"),
                        new KeyValuePair<string, string>("page", "1"),
                        new KeyValuePair<string, string>("sidx", "created"),
                        new KeyValuePair<string, string>("sord", "desc"),
                        new KeyValuePair<string, string>("int_org", "1"),
                        new KeyValuePair<string, string>("src", "mob")
                    };

                    var newJobsParams = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("node_type", "user_admin"),
                        new KeyValuePair<string, string>("mode", "kanban"),
                        new KeyValuePair<string, string>("id", DataStorage.Storage.CurrentUser.UserId),
                        new KeyValuePair<string, string>("assigned_to", "-1"),
                        new KeyValuePair<string, string>("desc", ""),
                        new KeyValuePair<string, string>("start_date", ""),
                        new KeyValuePair<string, string>("end_date", ""),
                        new KeyValuePair<string, string>("so_type", "-1"),
                        new KeyValuePair<string, string>("ref", ""),
                        new KeyValuePair<string, string>("status", NewJobStatusId),
                        new KeyValuePair<string, string>("so_number", ""),
                        new KeyValuePair<string, string>("limit", "1000"),
                        new KeyValuePair<string, string>("_search", "false"),
                        new KeyValuePair<string, string>("rows", "300"),
                        new KeyValuePair<string, string>("page", "1"),
                        new KeyValuePair<string, string>("sidx", "created"),
                        new KeyValuePair<string, string>("sord", "desc"),
                        new KeyValuePair<string, string>("int_org", "1"),
                        new KeyValuePair<string, string>("src", "mob")
                    };

                    // The same report path as the org queries; only the node_type, mode and id
                    // parameters differ.
                    var openJobsData = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url, openParams, true, true, true);
                    var newJobsData = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url, newJobsParams, true, true, true);
                    var jobsToList = new List<GaltaZoJob>();

                    try
                    {
                        // New jobs come first, then open ones. Responses shorter than two
                        // characters are skipped.
                        if (newJobsData.Length >= 2)
                            jobsToList.AddRange(ParseListJobsData(newJobsData));

                        if (openJobsData.Length >= 2)
                            jobsToList.AddRange(ParseListJobsData(openJobsData));
                    }
                    catch (Exception)
                    {
                    }

                    // Assigned on the worker thread, and as a new collection rather than by
                    // editing the old one, so code that still holds the previous collection
                    // instance keeps the old contents.
                    DataStorage.Storage.QueuedJobs = new ObservableCollection<GaltaZoJob>(jobsToList);
                    return jobsToList;
                });
        }

        /// <summary>
        /// Gets all the jobs that correspond to a machine
        /// </summary>
        /// <param name="eqId">Machine Id</param>
        /// <returns></returns>
        public async Task<ObservableCollection<GaltaZoJob>> GetJobsByEquipmentAsync(string eqId)
        {
            // Uses the /tp/get_jobs path with open_only "1", 15 rows on page 1 and sorting by id
            // descending. Parsing is done by GaltaZoDataParser instead of ParseListJobsData.
            return await Task.Run(() =>
            {
                var parameters = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("node_type", "eq"),
                    new KeyValuePair<string, string>("node_id", eqId),
                    new KeyValuePair<string, string>("open_only", "1"),
                    new KeyValuePair<string, string>("sidx", "id"),
                    new KeyValuePair<string, string>("sord", "desc"),
                    new KeyValuePair<string, string>("search", "false"),
                    new KeyValuePair<string, string>("limit", "1500"),
                    new KeyValuePair<string, string>("rows", "15"),
                    new KeyValuePair<string, string>("page", "1")
                };

                var queryResponse = BackendManager.DoRequest(_credentialsHandler.GetUrl() + @"/tp/get_jobs", parameters, true, true, true);
                var jobsData = new ObservableCollection<GaltaZoJob>();
                var parser = new GaltaZoDataParser();

                try
                {
                    // The length check skips "[]" (two characters) and empty bodies, and the
                    // "null" check excludes the four-character literal. In those cases the empty
                    // collection created above is returned.
                    if (queryResponse.Length > 3 && queryResponse != "null")
                        jobsData = parser.ParseEquipmentSpecificJobs(queryResponse);
                }
                catch (Exception)
                {
                }

                return jobsData;
            });
        }


        /// <summary>
        /// Retrieves a job from galtaZo based on a job id
        /// </summary>
        /// <param name="jobId">unique id that belongs to each job in the backend</param>
        /// <returns></returns>
        public async Task<GaltaZoJob> GetJobByIdAsync(string jobId)
        {
            return await Task.Run(() =>
            {
                // The content type is sent as an ordinary parameter next to so_id.
                var parameters = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("content_type", "application/json"),
                    new KeyValuePair<string, string>("so_id", jobId),
                };

                var queryResponse = BackendManager.DoRequest(_credentialsHandler.GetUrl() + GetJobByIdUrl, parameters, true, true, true);
                var currentJob = new GaltaZoJob();
                var parser = new GaltaZoDataParser();

                try
                {
                    // Same guard as in the equipment query: bodies of three characters or fewer,
                    // and the literal "null", leave the empty job in place.
                    if (queryResponse.Length > 3 && queryResponse != "null")
                    {
                        currentJob = parser.ParseJobData(queryResponse);

                        // If ParseJobData yields null, that null is what the method returns, not
                        // the empty job created above, so callers must handle both cases.
                        if (currentJob != null)
                        {
                            // A second blocking request on the same worker thread. If it throws,
                            // the catch keeps the already parsed job, which is then returned
                            // without an EquipmentName.
                            var equipmentController = new ListEquipmentController(_credentialsHandler);
                            var eq = equipmentController.GetEquipmentById(currentJob.MEquipmentId);
                            if (eq != null)
                                currentJob.EquipmentName = eq.Name;
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Returns a default GaltaZoJob when the response was short or when parsing threw
                // before assignment.
                return currentJob;
            });
        }

        /// <summary>
        /// Gets the data to be populated in the overview tab's pie chart
        /// </summary>
        /// <param name="eqId">The Equipment Id of the machine whose data is being retrieved</param>
        /// <returns></returns>
        public async Task<GaltaZoJob.ChartData> GetJobsPieChartDataAsync(string eqId)
        {
            return await Task.Run(() =>
            {
                // pcents "false" and chart_type "pie" are sent along with the equipment node.
                var parameters = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("node_type", "eq"),
                    new KeyValuePair<string, string>("node_id", eqId),
                    new KeyValuePair<string, string>("pcents", "false"),
                    new KeyValuePair<string, string>("chart_type", "pie"),
                };

                var queryResponse = BackendManager.DoRequest(_credentialsHandler.GetUrl() + GetRptOpenJobs, parameters, true, true, true);
                var jobData = new GaltaZoJob.ChartData();
                var parser = new GaltaZoDataParser();

                try
                {
                    // This check only requires two characters, so unlike the other guards a
                    // literal "null" body reaches the parser. Any exception leaves the default
                    // ChartData in place.
                    if (queryResponse.Length >= 2)
                    {
                        jobData = parser.ParseJobsOverviewData((queryResponse));
                    }
                }
                catch (Exception)
                {
                }

                return jobData;
            });
        }

        /// <summary>
        /// Deserializes a JSON array of jobs and shades rows by their position within this batch.
        /// Any failure returns a new empty list instead of throwing, so the callers' catch blocks
        /// never see JSON errors from here.
        /// </summary>
        public List<datamodel.GaltaZoJob> ParseListJobsData(string str)
        {
            try
            {
                // Strips only "\n", so "\r" characters remain, and line breaks inside string
                // values are removed as well. A body of "null" deserializes to null, and the
                // foreach then throws, which produces the empty list below.
                var itemResult = JsonConvert.DeserializeObject<List<datamodel.GaltaZoJob>>(str.Replace("\n", ""));

                var index = 0;

                foreach (var item in itemResult)
                {
                    // Even positions get grey and odd positions get white. For example, three jobs
                    // are coloured #EBEBEB, White, #EBEBEB.
                    if (index % 2 == 0)
                        item.ListBackgroundColor = "#EBEBEB";
                    else
                        item.ListBackgroundColor = "White";
                    index++;
                }

                return itemResult;
            }
            catch (Exception)
            {
                return new List<datamodel.GaltaZoJob>();
            }
        }

        /// <summary>
        /// Organises all the jobs for all of the organisations returned from the database query
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<GaltaZoOrganisation> GetAllOrganisations()
        {
            // No network request is made here: it works only on the jobs already held in
            // DataStorage.Storage.Jobs.
            return PopulateOrganisationsWithJobs(DataStorage.Storage.Jobs);
        }

        /// <summary>
        /// Maps all the queried jobs to the organisation hierarchy returned
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        private ObservableCollection<GaltaZoOrganisation> PopulateOrganisationsWithJobs(ObservableCollection<GaltaZoJob> items)
        {
            // Returns the same organisation instances held in DataStorage, in their stored order,
            // after changing their Jobs and possibly IsExpanded.
            var toReturn = new ObservableCollection<GaltaZoOrganisation>();
            var orgs = DataStorage.Storage.LeveledJobOrganisations;

            var parentOrg = new GaltaZoOrganisation();
            GaltaZoOrganisation firstOrganisation = null;

            foreach (var org in orgs)
            {
                // parentOrg follows the latest organisation without a parent in list order. The
                // check below therefore compares against the root that most recently precedes org.
                if (org.ParentOrg == null)
                    parentOrg = org;

                if (firstOrganisation == null && org.ParentOrgId == parentOrg.Id)
                {
                    firstOrganisation = org;
                }

                // Cleared before refilling, so calling this repeatedly does not add the same jobs
                // again.
                org.Jobs.Clear();

                foreach (var job in items)
                {
                    // A job matches by name or by id, so it can land in more than one
                    // organisation. For example, a job whose EqOrgName is A's name and whose
                    // OrganisationId is B's Id is added to both A and B.
                    if (job.EqOrgName == org.Name || job.OrganisationId == org.Id)
                        org.Jobs.Add(job);
                }

                toReturn.Add(org);
            }

            // Only the first organisation in the list is expanded, and with no organisations
            // nothing is. IsExpanded on the others is left as it was.
            if (toReturn.Count > 0)
                toReturn[0].IsExpanded = true;

            return toReturn;
        }
    }
}
