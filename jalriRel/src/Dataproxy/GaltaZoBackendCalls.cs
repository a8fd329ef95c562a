using jalriRel.Dataproxy;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;


namespace jalriRel.dataproxy
{
    /// <summary>
    /// Class containing all interactions with the Backend.
    /// </summary>
    public class GaltaZoBackendCalls
    {
        /// <summary>
        /// Constant string containing the url section of the Backend request.
        /// </summary>
        public const string Url = "/tp/";

        /// <summary>
        /// Constant string containing the name of the Backend add job end point.
        /// </summary>
        public const string AddJobUrl = "add_so";

        /// <summary>
        /// Constant string containing the name of the Backend add fault report end point.
        /// </summary>
        public const string SubmitFaultReportUrl = "submit_fault_report";

        /// <summary>
        /// Constant string containing the name of the Backend set equipment state call end point.
        /// </summary>
        public const string SetEquipmentStateUrl = "make_andon_call";

        /// <summary>
        /// Constant string containing the name of the Backend add materials end point.
        /// </summary>
        public const string AddMaterialsUrl = "add_mat";

        /// <summary>
        /// Constant string containing the name of the Backend update materials end point.
        /// </summary>
        public const string UpdateMaterialUrl = "update_material";

        /// <summary>
        /// Constant string containing the name of the Backend add expenses end point.
        /// </summary>
        public const string AddExpensesUrl = "add_exp";

        /// <summary>
        /// Constant string containing the name of the Backend update expense end point.
        /// </summary>
        public const string UpdateExpensesUrl = "update_expense";

        /// <summary>
        /// Constant string containing the name of the Backend add worktime end point.
        /// </summary>
        public const string AddWorkTimeUrl = "add_worktime";

        /// <summary>
        /// Constant string containing the name of the Backend update worktime end point.
        /// </summary>
        public const string UpdateWorkTimeUrl = "update_worktime";

        /// <summary>
        /// Constant string containing the name of the Backend update user params end point.
        /// </summary>
        public const string UpdateUserParamsUrl = "update_user_params";

        /// <summary>
        /// Constant string containing the name of the Backend Update Field so.
        /// </summary>
        public const string ChangeJobStateUrl = "update_field_so";

        /// <summary>
        /// Constant string containing the name of the Backend Update responses andoncall end point.
        /// </summary>
        public const string RespondUrl = "respond_to_andoncall";

        private ICredentialsHandler _credentialsHandler;

        /// <summary>
        /// Create iinteractions object with a handler (Needs to contain Url to work).
        /// </summary>
        /// <param name="credentialsHandler">The url factory.</param>
        public GaltaZoBackendCalls(ICredentialsHandler credentialsHandler)
        {
            // The handler supplies the server base address for every call, so a null handler is
            // rejected here rather than failing later on the first request.
            if (credentialsHandler == null)
                throw new ArgumentNullException("credentialsHandler");

            _credentialsHandler = credentialsHandler;
        }
        /// <summary>
        /// Responds to an and.
        /// </summary>
        /// <returns>The to and.</returns>
        /// <param name="pushAndonId">Push Andon identifier.</param>
        /// <param name="message">Message.</param>
        public async Task Respond(string pushAndonId, string message)
        {
            // The synchronous respond method is run on a background task so the network call does
            // not block the calling thread; the returned task completes when the post has been
            // made.
            await Task.Factory.StartNew(() => respond(pushAndonId, message), TaskCreationOptions.PreferFairness);    
        }

        /// <summary>
        /// Responds to and.
        /// </summary>
        /// <param name="pushAndonId">Push Andon identifier.</param>
        /// <param name="message">Message.</param>
        public void respond(string pushAndonId, string message)
        {
            // The response is posted with an "id" of "0" beside the andon call id, so the request
            // always carries both fields.
            var values = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("andoncall_id", pushAndonId),
                new KeyValuePair<string, string>("id", "0"),
                new KeyValuePair<string, string>("message", message),
            };

            // Every address is built as the handler's base address, then the shared "/tp/"
            // section, then the endpoint name, so the base address must not end with a slash of
            // its own.
            BackendManager.DoPostMessage(_credentialsHandler.GetUrl() + Url + RespondUrl, values);
        }

        /// <summary>
        /// Changes the state of the job.
        /// </summary>
        /// <returns>The job state.</returns>
        /// <param name="jobId">Job identifier.</param>
        /// <param name="stateId">State identifier.</param>
        public async Task ChangeJobState(string jobId, string stateId)
        {
            // ChangeJobState only wraps ChangejobState in a background task so callers can await
            // the blocking request.
            await Task.Run(() => ChangejobState(jobId, stateId));
        }

        /// <summary>
        /// Changes the state of the job.
        /// </summary>
        /// <param name="jobId">Job identifier.</param>
        /// <param name="stateId">State identifier.</param>
        public void ChangejobState(string jobId, string stateId)
        {
            var values = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("content_type", "application/json"),
                new KeyValuePair<string, string>("so_id", jobId),
                new KeyValuePair<string, string>("field_name", "status_id"),
                new KeyValuePair<string, string>("value", stateId),
            };

            BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + ChangeJobStateUrl, values, false, true, true);
        }
        /// <summary>
        /// Updates the user parameteres at the Backend.
        /// </summary>
        /// <param name="regid">Regid.</param>
        /// <param name="mobilePlatform">Mobile platform.</param>
        public async void UpdateUserParams(string regid, string mobilePlatform)
        {
            await Task.Factory.StartNew(() => UpdateuserParams(regid, mobilePlatform), TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Updates the user parameteres at the Backend.
        /// </summary>
        /// <param name="regid">Regid.</param>
        /// <param name="mobilePlatform">Mobile platform.</param>
        public void UpdateuserParams(string regid, string mobilePlatform)
        {
            // The registration id and the platform are passed straight to a dedicated backend
            // helper instead of a key-value list.
            BackendManager.DoRequestUserParams(_credentialsHandler.GetUrl(), regid, false, true, true, mobilePlatform);
        }

        /// <summary>
        /// Adds the work time to the selected SO.
        /// </summary>
        /// <param name="edit">If set to <c>true</c> edit existing work time.</param>
        /// <param name="jobId">ID of the Job to add work time to.</param>
        /// <param name="startDate">Date of the work time start.</param>
        /// <param name="duration">Duration of the work by user in minutes</param>
        /// <param name="timeType">Time type Id</param>
        /// <param name="chargeable">if the time if chargeable, parameter string can have values 0 or 1</param>
        /// <param name="userId">User ID.</param>
        /// <param name="description">Description of the work.</param>
        /// <param name="id">ID of the work time object</param>
        public async Task AddWorkTime(bool edit, string jobId, string startDate, string duration, string timeType, string chargeable, string userId, string description, string id=null)
        {
            await Task.Run(() =>
            {
                // Both branches post to the same update endpoint; the "oper" field tells the
                // server whether to add or edit. An add carries the job id, an edit carries the
                // work time id instead.
                if (!edit)
                {
                    var values = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("activity_type", "19"),
                        new KeyValuePair<string, string>("user", userId),
                        new KeyValuePair<string, string>("work_date", startDate),
                        new KeyValuePair<string, string>("duration", duration),
                        new KeyValuePair<string, string>("timeType", timeType),
                        new KeyValuePair<string, string>("chargeable", chargeable),
                        new KeyValuePair<string, string>("description", description),
                        new KeyValuePair<string, string>("oper", "add"),
                        new KeyValuePair<string, string>("so_id", jobId),
                    };

                    BackendManager.DoPost(_credentialsHandler.GetUrl() + Url + UpdateWorkTimeUrl, values, false, true, true);
                }
                else
                {
                    // When edit is true, id must identify the existing work time entry; it
                    // defaults to null, which is posted as is.
                    var values = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("activity_type", "19"),
                        new KeyValuePair<string, string>("user", userId),
                        new KeyValuePair<string, string>("work_date", startDate),
                        new KeyValuePair<string, string>("duration", duration),
                        new KeyValuePair<string, string>("timeType", timeType),
                        new KeyValuePair<string, string>("chargeable", chargeable),
                        new KeyValuePair<string, string>("description", description),
                        new KeyValuePair<string, string>("oper", "edit"),
                        new KeyValuePair<string, string>("id", id),                          
                    };

                    BackendManager.DoPost(_credentialsHandler.GetUrl() + Url + UpdateWorkTimeUrl, values, false, true, true);
                }
            });
        }

        /// <summary>
        /// Adds the expense to the selected SO.
        /// </summary>
        /// <param name="edit">If set to <c>true</c> edit existing work time.</param>
        /// <param name="jobId">ID of the Job to add work time to.</param>
        /// <param name="date">Date of the expense.</param>
        /// <param name="quantity">Quantity of the expense.</param>
        /// <param name="unitPrice">Unit price of the expense.</param>
        /// <param name="totalPrice">Total Price of the expense.</param>
        /// <param name="currency">Currency of the expense.</param>
        /// <param name="type">Type of the expense.</param>
        /// <param name="description">Description of the expense.</param>
        public async Task AddExpenses(bool edit, string jobId, string date, string quantity, string unitPrice, string totalPrice, string currency, string type, string description, string id)
        {
            await Task.Run(() =>
            {
                // Adding and editing an expense use different endpoints and different field names
                // for the same data, such as "exp_date" against "expense_date" and "exp_type"
                // against "expTypeName", so a field cannot be renamed in one branch only.
                if (!edit)
                {
                    var values = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("so_id", jobId),
                        new KeyValuePair<string, string>("currency", currency),
                        new KeyValuePair<string, string>("description", description),
                        new KeyValuePair<string, string>("exp_date", date),
                        new KeyValuePair<string, string>("exp_type", type),
                        new KeyValuePair<string, string>("amount", quantity),
                        new KeyValuePair<string, string>("sum", totalPrice),
                        new KeyValuePair<string, string>("unit_price", unitPrice),
                        new KeyValuePair<string, string>("oper", "add"),
                    };

                    BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + AddExpensesUrl, values, false, true, true);
                }
                else
                {
                    // The edit request names the current user from the shared storage rather than
                    // the job, and sends no total price; the server must take the expense id to
                    // find the job.
                    var values = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("id", id),
                        new KeyValuePair<string, string>("userName", DataStorage.Storage.CurrentUser.UserId),
                        new KeyValuePair<string, string>("expense_date", date),
                        new KeyValuePair<string, string>("expTypeName", type),
                        new KeyValuePair<string, string>("description", description),
                        new KeyValuePair<string, string>("amount", quantity),
                        new KeyValuePair<string, string>("unit_price", unitPrice),
                        new KeyValuePair<string, string>("currency", currency),
                        new KeyValuePair<string, string>("oper", "edit"),
                    };
                    
                    BackendManager.DoPost(_credentialsHandler.GetUrl() + Url + UpdateExpensesUrl, values, false, true, true);                 
                }
            });
        }

        /// <summary>
        /// Adds the materials to the selected SO.
        /// </summary>
        /// <param name="edit">If set to <c>true</c> edit existing work time.</param>
        /// <param name="jobId">ID of the Job to add work time to.</param>
        /// <param name="currency">Currency of the material.</param>
        /// <param name="description">Description of the material.</param>
        /// <param name="partNumber">Part number of the material.</param>
        /// <param name="partSupplier">Supplier of the material.</param>
        /// <param name="quantity">Quantity.</param>
        /// <param name="totalPrice">Total price of the material</param>
        /// <param name="unitPrice">Unit price of the material.</param>
        /// <param name="unitType">Unit type.</param>
        /// <param name="id">Id.</param>
        public async Task AddMaterials(bool edit, string jobId, string currency, string description, string partNumber, string partSupplier, string quantity, string totalPrice, string unitPrice, string unitType, string id)
        {
            await Task.Run(() =>
            {
                // Both branches post to the material update endpoint and differ by "oper"; an add
                // sends the job id and total price, an edit sends the material id and the current
                // user instead.
                if (!edit)
                {
                    var values = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("so_id", jobId),
                        new KeyValuePair<string, string>("currency", currency),
                        new KeyValuePair<string, string>("description", description),
                        new KeyValuePair<string, string>("part_number", partNumber),
                        new KeyValuePair<string, string>("partSupplierName", partSupplier),
                        new KeyValuePair<string, string>("qty", quantity),
                        new KeyValuePair<string, string>("total_price", totalPrice),
                        new KeyValuePair<string, string>("unit_price", unitPrice),
                        new KeyValuePair<string, string>("unitDesc", unitType),
                        new KeyValuePair<string, string>("oper", "add"),
                    };

                    BackendManager.DoPost(_credentialsHandler.GetUrl() + Url + UpdateMaterialUrl, values, false, true, true);
                }
                else
                {
                    var values = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("userName", DataStorage.Storage.CurrentUser.UserId),
                        new KeyValuePair<string, string>("currency", currency),
                        new KeyValuePair<string, string>("description", description),
                        new KeyValuePair<string, string>("part_number", partNumber),
                        new KeyValuePair<string, string>("partSupplierName", partSupplier),
                        new KeyValuePair<string, string>("qty", quantity),
                        new KeyValuePair<string, string>("unit_price", unitPrice),
                        new KeyValuePair<string, string>("unitDesc", unitType),
                        new KeyValuePair<string, string>("oper", "edit"),
                        new KeyValuePair<string, string>("id", id),
                    };

                    BackendManager.DoPost(_credentialsHandler.GetUrl() + Url + UpdateMaterialUrl, values, false, true, true);
                }
            });
        }

        /// <summary>
        /// Add New job.
        /// </summary>
        /// <param name="eqId">EQ identifier.</param>
        /// <param name="orgId">Org identifier.</param>
        /// <param name="taskTypeId">Task type identifier.</param>
        /// <param name="priorityId">Priority identifier.</param>
        /// <param name="name">Name.</param>
        /// <param name="description">Description.</param>
        /// <param name="prodStop">Prod stop.</param>
        /// <param name="customerRefNo">Customer reference no.</param>
        /// <param name="plannedStart">Planned start.</param>
        /// <param name="plannedEnd">Planned end.</param>
        /// <param name="options">Options for the image transfer.</param>
        public async Task AddJob(
            string eqId,
            string orgId,
            string taskTypeId,
            string priorityId,
            string name,
            string description,
            string prodStop,
            string customerRefNo,
            string plannedStart,
            string plannedEnd,
            GaltaZoFileTransfer.TransferOptions options)
        {
            // The lambda is async so that the image upload can be awaited inside the same
            // background task, which keeps AddJob from completing until both the job request and
            // the upload have finished.
            await Task.Run(async () =>
            {
                var values = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("equipment_id", eqId), 
                    new KeyValuePair<string, string>("organisation_id", orgId), 
                    new KeyValuePair<string, string>("task_type_id", taskTypeId), 
                    new KeyValuePair<string, string>("priority_id", priorityId), 
                    new KeyValuePair<string, string>("name", name),
                    new KeyValuePair<string, string>("description", description),
                    new KeyValuePair<string, string>("prod_stop", prodStop),
                    new KeyValuePair<string, string>("customer_ref_no", customerRefNo),
                    new KeyValuePair<string, string>("planned_start", plannedStart),
                    new KeyValuePair<string, string>("planned_end", plannedEnd),
                    new KeyValuePair<string, string>("ordered_by", DataStorage.Storage.CurrentUser.UserName),
                    new KeyValuePair<string, string>("email", "false"),
                };

                // The third argument is true only here among the job calls, and this is the only
                // call whose response text is used; it must be a JSON object, because
                // JObject.Parse throws on anything else and the exception ends the task before any
                // upload starts.
                JObject jobJsonObject = JObject.Parse(BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + AddJobUrl, values, true, true, true));
            // The upload runs only after the job request has returned and its response has been
            // parsed, because the image is attached to the identifier the server assigns to the
            // new job; moving it earlier would leave no job to attach to.
            await UploadImage(jobJsonObject, options);
                });
        }

        /// <summary>
        /// Uploads the image.
        /// </summary>
        /// <returns>Nothing.</returns>
        /// <param name="jobJsonObject">Job JSON object.</param>
        /// <param name="options">Options.</param>
        private async Task UploadImage(JObject jobJsonObject, GaltaZoFileTransfer.TransferOptions options)
        {
            // A new transfer object is built for each upload, sharing the same credentials
            // handler, so the upload goes to the same server base address as the job request.
            GaltaZoFileTransfer ft = new GaltaZoFileTransfer(_credentialsHandler);

            // Every property of the response is visited, and an upload starts only for a key named
            // exactly "so_id"; if the response carries no such key, no image is sent and the
            // method completes without error.
            foreach (var pair in jobJsonObject)
            {
                // The value of "so_id" is passed on as text through ToString, so the server's
                // identifier is forwarded whatever JSON type it arrives as.
                if (pair.Key == "so_id")
                    await ft.UploadFileAsync(
                        null, 
                        options.FilePath, 
                        options.FileName, 
                        options.ParamsObj.descr, 
                        pair.Value.ToString(), 
                        "image/jpeg", 
                        "so-doc");
            }
        }

        /// <summary>
        /// Sets the state of the equipment.
        /// </summary>
        /// <param name="selectedEqColorCode">Selected equipment color code.</param>
        /// <param name="selectedEqId">Selected equipment identifier.</param>
        /// <param name="message">Message.</param>
        /// <param name="sender">Sender.</param>
        /// <param name="teamId">Team identifier. String can be empty.</param>
        /// <param name="userId">User identifier. String can be empty.</param>
        public async Task SetEquipmentState(string selectedEqColorCode, string selectedEqId, string message, string sender, string teamId, string userId)
        {
            // The request runs in the background; the returned task completes once it is made.
            await Task.Factory.StartNew(() =>
            {
                // Null team and user identifiers are turned into empty strings so both target
                // fields are still posted; an empty value leaves the target unset rather than
                // dropping the field.
                if (teamId == null)
                {
                    teamId = "";
                }

                if (userId == null)
                {
                    userId = "";
                }

                // Prepare the values
                var values = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("andon_color_code", selectedEqColorCode),
                    new KeyValuePair<string, string>("equipment_id", selectedEqId),
                    new KeyValuePair<string, string>("message", message),
                    new KeyValuePair<string, string>("sender", sender),
                    new KeyValuePair<string, string>("target_team_id", teamId),
                    new KeyValuePair<string, string>("target_user_id", userId),
                };

                BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + SetEquipmentStateUrl, values, false, true, true);
            }, TaskCreationOptions.PreferFairness);          
        }

        /// <summary>
        /// Submits the fault report.
        /// </summary>
        /// <param name="selectedEqId">Selected equipment identifier.</param>
        /// <param name="faultConsequenceId">Fault consequence identifier.</param>
        /// <param name="faultGroupId">Fault group identifier.</param>
        /// <param name="faultLocId">Fault location identifier.</param>
        /// <param name="faultTypeId">Fault type identifier.</param>
        /// <param name="reasonId">Fault reason identifier.</param>
        /// <param name="faultTimeFormated">Fault time formated.</param>
        /// <param name="faultDuration">Fault duration.</param>
        /// <param name="notes">Notes.</param>
        /// <param name="reportedBy">Reported by.</param>
        /// <param name="soRef">So reference.</param>
        public async Task SubmitFaultReportNew(
            string selectedEqId,
            string faultConsequenceId,
            string faultGroupId,
            string faultLocId,
            string faultTypeId,
            string reasonId,
            string faultTimeFormated,
            string faultDuration,
            string notes,
            string reportedBy,
            string soRef)
        {
            // This version takes the identifiers directly rather than list positions, so no lookup
            // can go out of range here.
            await Task.Run(() =>
            {
                string andonCallRef = "";
                // The reference is read from the stored equipment of that id, on which the active
                // andon calls were set, when the task runs.
                if (DataStorage.Storage.GetEquipmentById(selectedEqId).FaultReportAndonCallRef != null)
                {
                    andonCallRef = DataStorage.Storage.GetEquipmentById(selectedEqId).FaultReportAndonCallRef;
                }

                var values = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("andon_call_ref", andonCallRef),
                    new KeyValuePair<string, string>("create_kaizen", "false"),
                    new KeyValuePair<string, string>("consequence_id", faultConsequenceId),
                    new KeyValuePair<string, string>("equipment_id", selectedEqId),
                    new KeyValuePair<string, string>("fault_duration", faultDuration),
                    new KeyValuePair<string, string>("fault_group_id", faultGroupId),
                    new KeyValuePair<string, string>("fault_loc_id", faultLocId),
                    new KeyValuePair<string, string>("fault_time", faultTimeFormated),
                    new KeyValuePair<string, string>("fault_type_id", faultTypeId),
                    new KeyValuePair<string, string>("notes", notes),
                    new KeyValuePair<string, string>("reason_id", reasonId),
                    new KeyValuePair<string, string>("reported_by", reportedBy),
                    new KeyValuePair<string, string>("so_ref", soRef),
                };
                BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + SubmitFaultReportUrl, values, false, true, true);
            });
        }

        /// <summary>
        /// Submits the fault report.
        /// </summary>
        /// <param name="faultConsequenceIds">Fault consequence identifiers.</param>
        /// <param name="faultGroupIds">Fault group identifiers.</param>
        /// <param name="faultLocationIds">Fault location identifiers.</param>
        /// <param name="faultTypeIds">Fault type identifiers.</param>
        /// <param name="faultReasonIds">Fault reason identifiers.</param>
        /// <param name="consequenceId">Consequence identifier.</param>
        /// <param name="selectedEqId">Selected equipment identifier.</param>
        /// <param name="faultDuration">Fault duration.</param>
        /// <param name="faultGroupId">Fault group identifier.</param>
        /// <param name="faultLocId">Fault location identifier.</param>
        /// <param name="faultTimeFormated">Fault time formated.</param>
        /// <param name="faultTypeId">Fault type identifier.</param>
        /// <param name="notes">Notes.</param>
        /// <param name="reasonId">Reason identifier.</param>
        /// <param name="reportedBy">Reported by.</param>
        /// <param name="soRef">So reference.</param>
        [Obsolete("SubmitFaultReport is deprecated, please use SubmitFaultReportNew instead")]
        public async Task SubmitFaultReport(
            ObservableCollection<string> faultConsequenceIds,
            ObservableCollection<string> faultGroupIds,
            ObservableCollection<string> faultLocationIds,
            ObservableCollection<string> faultTypeIds,
            List<string> faultReasonIds,
            int consequenceId,
            string selectedEqId,
            string faultDuration,
            int faultGroupId,
            int faultLocId,
            string faultTimeFormated,
            int faultTypeId,
            string notes,
            int reasonId,
            string reportedBy,
            string soRef)
        {
            // This deprecated overload only moves SubmitfaultReport onto a background task; all
            // index checks happen inside it.
            await Task.Run(() => 
                SubmitfaultReport(
                    faultConsequenceIds, 
                    faultGroupIds, 
                    faultLocationIds, 
                    faultTypeIds,
                    faultReasonIds,
                    consequenceId,
                    selectedEqId,
                    faultDuration,
                    faultGroupId,
                    faultLocId,
                    faultTimeFormated,
                    faultTypeId,
                    notes,
                    reasonId,
                    reportedBy,
                    soRef));
        }

        /// <summary>
        /// Submits the fault report.
        /// </summary>
        /// <param name="faultConsequenceIds">Fault consequence identifiers.</param>
        /// <param name="faultGroupIds">Fault group identifiers.</param>
        /// <param name="faultLocationIds">Fault location identifiers.</param>
        /// <param name="faultTypeIds">Fault type identifiers.</param>
        /// <param name="faultReasonIds">Fault reason identifiers.</param>
        /// <param name="consequenceId">Consequence identifier.</param>
        /// <param name="selectedEqId">Selected equipment identifier.</param>
        /// <param name="faultDuration">Fault duration.</param>
        /// <param name="faultGroupId">Fault group identifier.</param>
        /// <param name="faultLocId">Fault location identifier.</param>
        /// <param name="faultTimeFormated">Fault time formated.</param>
        /// <param name="faultTypeId">Fault type identifier.</param>
        /// <param name="notes">Notes.</param>
        /// <param name="reasonId">Reason identifier.</param>
        /// <param name="reportedBy">Reported by.</param>
        /// <param name="soRef">So reference.</param>
        public void SubmitfaultReport(
            ObservableCollection<string> faultConsequenceIds,
            ObservableCollection<string> faultGroupIds,
            ObservableCollection<string> faultLocationIds,
            ObservableCollection<string> faultTypeIds,
            List<string> faultReasonIds,
            int consequenceId,
            string selectedEqId,
            string faultDuration,
            int faultGroupId,
            int faultLocId,
            string faultTimeFormated,
            int faultTypeId,
            string notes,
            int reasonId,
            string reportedBy,
            string soRef)
        {
            // An empty string, not null, is sent when the selected equipment has no andon call
            // reference, so the "andon_call_ref" field is always present in the request.
            string andonCallRef = "";
            if (DataStorage.Storage.SelectedEquipment.FaultReportAndonCallRef != null)
            {
                andonCallRef = DataStorage.Storage.SelectedEquipment.FaultReportAndonCallRef;
            }

            var values = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("andon_call_ref", andonCallRef),
                new KeyValuePair<string, string>("create_kaizen", "false"),
                new KeyValuePair<string, string>("consequence_id", faultConsequenceIds[consequenceId]),
                new KeyValuePair<string, string>("equipment_id", selectedEqId),
                new KeyValuePair<string, string>("fault_duration", faultDuration),
                new KeyValuePair<string, string>("fault_group_id", faultGroupIds[faultGroupId]),
                new KeyValuePair<string, string>("fault_loc_id", faultLocationIds[faultLocId]),
                new KeyValuePair<string, string>("fault_time", faultTimeFormated),
                new KeyValuePair<string, string>("fault_type_id", faultTypeIds[faultTypeId]),
                new KeyValuePair<string, string>("notes", notes),
                new KeyValuePair<string, string>("reason_id", faultReasonIds[reasonId]),
                new KeyValuePair<string, string>("reported_by", reportedBy),
                new KeyValuePair<string, string>("so_ref", soRef),
            };

            BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + SubmitFaultReportUrl, values, false, true, true);
        }
    }
}
