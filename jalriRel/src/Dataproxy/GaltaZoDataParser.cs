/*
 * Turns JSON replies from a service into the app's model objects, and many methods also write
 * their results into the shared DataStorage.Storage object (equipment, users, teams, currencies,
 * fault lookup lists, suppliers, current user and customer organisations). Two reply shapes recur:
 * grid replies with a "total" value and a "rows" array whose entries hold a positional "cell"
 * array read by index, and plain arrays or objects handed straight to Json.NET. Most methods catch
 * every exception and return whatever they had built so far, often an empty collection, but
 * several grid parsers have no try and let errors reach the caller. Equipment and andon-call
 * parsing look equipment up in storage, so calls are linked to equipment only when that equipment
 * was loaded first. ParseTreeData flattens a nested organisation tree with FlattenLeveled, copies
 * open and selected state by index, then orders the result with OrderByParentId and derives the
 * customer subset with GetCustomerOrgs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using jalriRel.Datamodel;
using jalriRel.datamodel;
using jalriRel.navigation;
using jalriRel.Resources;

namespace jalriRel.dataproxy
{
    /// <summary>
    /// The only instance fields are the icon path prefix and the root-level flag; everything else
    /// the parsers produce leaves through return values or DataStorage.Storage, so one instance can
    /// serve many calls.
    /// </summary>
    public class GaltaZoDataParser
    {
        private const string CategoryTaskType = "tasktype";
        private const string CategoryPriority = "priority";
        private const string CategoryWorkTimeType = "worktimetype";
        private const string CategoryExpenseType = "expenseType";
        /// <summary>
        /// Used as both the JSON key and the dictionary key for the unit field in ParseOeeData and
        /// ParseLastMeasurementData, so changing it changes what those methods read and what
        /// ParseOeeData returns.
        /// </summary>
        private const string CategoryUnit = "unit";
        private const string CategoryExtOrgType = "extorgtype";
        /// <summary>
        /// Both customer node type ids are compared as strings against NodeTypeId in
        /// GetCustomerOrgs and OrderByParentId; a node matching either one goes through the
        /// customer branch of those methods.
        /// </summary>
        private const string CustomerNodeTypeId1 = "125";
        private const string CustomerNodeTypeId2 = "5";
        private readonly bool _showRootLevel;

        /// <summary>
        /// Prefix for status icon paths; callers append "status_", a raw code and ".png", as in
        /// ParseActiveAndonCalls, ParseMessageData and both equipment list parsers.
        /// </summary>
        private string _imgpath = "/Assets/Icons/";

        /// <summary>
        /// Compared with SubType in GetCustomerOrgs; a match marks the node external and adds it to
        /// the customer list even when no external parent precedes it.
        /// </summary>
        private const string CustomerSubType = "customer";

        /// <summary>
        /// Deserializes the chart and then copies each Data entry into Items as a key/value pair.
        /// There is no try here, so malformed JSON throws to the caller, and a null Data makes the
        /// foreach throw.
        /// </summary>
        public GaltaZoJob.ChartData ParseJobsOverviewData(string str)
        {
            var chart = JsonConvert.DeserializeObject<GaltaZoJob.ChartData>(str);

            //for each array inside array add arrays values in a list
            foreach (var ar in chart.Data)
            {
                // Each data entry is a pair: index 0 is the key and index 1 is the value. A
                // shorter entry throws.
                var key = ar[0];
                var value = ar[1];

                chart.Items.Add(new KeyValuePair<string, string>(key, value));
            }

            return chart;
        }

        /// <summary>
        /// Deserializes one logistics record, then derives the display fields Target, State,
        /// NextState, NextStateId and Priority from the raw ids and target fields.
        /// </summary>
        public GaltaZoLogistic ParseLastLogisticsData(string str)
        {
            var logistic = new GaltaZoLogistic();
            try
            {
                // If the reply is the JSON literal null, DeserializeObject returns null, the next
                // line throws, and the catch then returns null rather than the default object
                // created above.
                logistic = JsonConvert.DeserializeObject<GaltaZoLogistic>(str);

                // A null TargetUser is not equal to "", so it is also copied into Target.
                if (logistic.TargetUser != "")
                {
                    logistic.Target = logistic.TargetUser;
                }
                else
                {
                    logistic.Target = logistic.TargetTeam;
                }

                // State ids move forward 7 → 8 → 9 → 11. After 11, NextStateId becomes "0" and
                // NextState is not set.
                if (logistic.StateId == "7")
                {
                    logistic.State = "Uusi";
                    logistic.NextState = "Kuitattu";
                    logistic.NextStateId = "8";
                }
                else if (logistic.StateId == "8")
                {
                    logistic.State = "Kuitattu";
                    logistic.NextState = "Aloitettu";
                    logistic.NextStateId = "9";
                }

                else if (logistic.StateId == "9")
                {
                    logistic.State = "Aloitettu";
                    logistic.NextState = "Valmis";
                    logistic.NextStateId = "11";
                }
                else if (logistic.StateId == "11")
                {
                    logistic.State = "Valmis";
                    logistic.NextStateId = "0";
                }

                // Only priority ids 2 and 0 are mapped, and other ids leave Priority as
                // deserialized. These labels are fixed English text, while ParseLogisticsData
                // takes the same two labels from AppResources.
                if (logistic.PriorityId == "2")
                {
                    logistic.Priority = "Normal";
                }
                else if (logistic.PriorityId == "0")
                {
                    logistic.Priority = "Urgent";
                }
            }
            catch (Exception)
            {
            }
            // On a parse error the caller receives a default GaltaZoLogistic with no fields set.
            return logistic;
        }

        /// <summary>
        /// Reads a grid reply in which each row's cell array is mapped by position 0 to 10 onto one
        /// logistics record. No try: a missing total or rows, or a cell array with fewer than
        /// eleven entries, throws to the caller.
        /// </summary>
        public List<GaltaZoLogistic> ParseLogisticsData(string str)
        {
            var logistics = new List<GaltaZoLogistic>();
            var root = JObject.Parse(str);

            // Read once and repeated on every record built below, so each record carries the
            // reply's total as text.
            var total = root.SelectToken("total").ToString();

            foreach (var row in (JArray) root.SelectToken("rows"))
            {
                var cell = (JArray) row.SelectToken("cell");

                var logistic = new GaltaZoLogistic
                {
                    Id = cell[0].ToString(),
                    PriorityId = cell[1].ToString(),
                    DateCreated = cell[2].ToString(),
                    State = cell[3].ToString(),
                    NextState = cell[4].ToString(),
                    Type = cell[5].ToString(),
                    Message = cell[6].ToString(),
                    ResponsesCount = cell[7].ToString(),
                    Target = cell[8].ToString(),
                    Sender = cell[9].ToString(),
                    NextStateId = cell[10].ToString(),
                    Total = total
                };

                // Priority ids 0 and 2 get localized labels; any other id leaves Priority unset,
                // and the state fields are taken as given by the reply with no mapping.
                if (logistic.PriorityId == "0")
                {
                    logistic.Priority = AppResources.Urgent;
                }
                else if (logistic.PriorityId == "2")
                {
                    logistic.Priority = AppResources.Normal;
                }

                logistics.Add(logistic);
            }

            return logistics;
        }

        /// <summary>
        /// Deserializes a plain array. The empty list from the start is returned only when
        /// deserialization throws; a JSON null reply returns null.
        /// </summary>
        public List<GaltaZoEquipment.EqApplication> ParseEquipmentApplicationsData(string str)
        {
            var list = new List<GaltaZoEquipment.EqApplication>();
            try
            {
              list =  JsonConvert.DeserializeObject<List<GaltaZoEquipment.EqApplication>>(str);
            }
            catch (Exception)
            {
            }
            
            return list;
        }

        /// <summary>
        /// The blank report is returned only when deserialization throws; a successful parse of the
        /// text "null" returns null instead.
        /// </summary>
        public GaltaZoFaultReport ParseFaultReportData(string str)
        {
            var faultReport = new GaltaZoFaultReport();
            try
            {
                faultReport = JsonConvert.DeserializeObject<GaltaZoFaultReport>(str);
            }
            catch (Exception)
            {
            }

            return faultReport;
        }

        public GaltaZoJob ParseJobData(string str)
        {
            var job = new GaltaZoJob();

            // Only the exact text "null" is skipped. An empty string or text that is not an array
            // reaches JArray.Parse, which throws, and nothing here catches it.
            if (str != "null")
            {
                var jarray = JArray.Parse(str);

                // Children<JObject>() passes over array elements that are not objects, such as
                // numbers or nested arrays, so those never replace the job.
                foreach (var jobj in jarray.Children<JObject>())
                {
                    // Only the last object in the array is kept. An empty array gives a blank job,
                    // and so does the literal reply "null".
                    job = JsonConvert.DeserializeObject<GaltaZoJob>(JsonConvert.SerializeObject(jobj));
                }
            }

            return job;
        }

        /// <summary>
        /// Maps each grid row to a measurement value by position. Of the columns named in the
        /// comment below, cells 1, 2 and 5 are not read. There is no try, so rows with fewer than
        /// eight cells throw to the caller.
        /// </summary>
        public List<GaltaZoMeasurementValue> ParseMeasurementsData(string str)
        {
            var valueList = new List<GaltaZoMeasurementValue>();

            var root = JObject.Parse(str);

            var total = root.SelectToken("total").ToString();

            foreach (var row in (JArray) root.SelectToken("rows"))
            {
                var cell = (JArray) row.SelectToken("cell");

                //id state equipmentname type value notes unit time user

                var value = new GaltaZoMeasurementValue
                {
                    Id = cell[0].ToString(),
                    Type = cell[3].ToString(),
                    Value = cell[4].ToString(),
                    Unit = cell[6].ToString(),
                    Time = cell[7].ToString(),
                    CreatedBy = cell[cell.Count - 1].ToString(),
                    Total = total
                };

                valueList.Add(value);
            }

            return valueList;
        }

        /// <summary>
        /// Returns only the "series" part of the reply as chart data. A reply without series makes
        /// SelectToken return null and ToString throw, with no catch.
        /// </summary>
        public GaltaZoMeasurement.ChartData ParseMeasurementsGraphData(string str)
        {

            var root = JObject.Parse(str);
            return JsonConvert.DeserializeObject<GaltaZoMeasurement.ChartData>(root.SelectToken("series").ToString());
        }

        /// <summary>
        /// Straight deserialization with no error handling: malformed JSON throws and a JSON null
        /// reply yields null.
        /// </summary>
        public List<GaltaZoMeasurement.MeasurementType> ParseMeasurementsDescriptionData(string str)
        {
            return JsonConvert.DeserializeObject<List<GaltaZoMeasurement.MeasurementType>>(str);
        }

        /// <summary>
        /// Maps the first seven cells of each grid row to a job. Unlike most grid parsers here it
        /// reads no total, and there is no try, so malformed replies or short rows throw to the
        /// caller.
        /// </summary>
        public ObservableCollection<GaltaZoJob> ParseEquipmentSpecificJobs(string str)
        {

            var jobList = new ObservableCollection<GaltaZoJob>();

            var root = JObject.Parse(str);

            foreach (var row in (JArray) root.SelectToken("rows"))
            {
                var cell = (JArray) row.SelectToken("cell");

                var job = new GaltaZoJob
                {
                    Id = cell[0].ToString(),
                    SoNumber = cell[1].ToString(),
                    DateCreated = cell[2].ToString(),
                    TypeDesc = cell[3].ToString(),
                    EquipmentName = cell[4].ToString(),
                    Description = cell[5].ToString(),
                    StatusDesc = cell[6].ToString(),
                };

                jobList.Add(job);
            }

            return jobList;
        }

        /// <summary>
        /// Reads an object whose keys, apart from checksum, each hold one andon call, then links
        /// each call to its stored equipment and fills display fields. All calls are deserialized
        /// before any is processed, so a bad call object stops the method before any equipment in
        /// storage is changed.
        /// </summary>
        public List<GaltaZoAndonCall> ParseActiveAndonCalls(string str)
        {
            var calls = new List<GaltaZoAndonCall>();
            // calls holds the raw deserialized objects, while returnCalls only receives calls that
            // finished the second loop; if that loop throws partway, the catch returns the calls
            // processed so far.
            var returnCalls = new List<GaltaZoAndonCall>();

            if (!string.IsNullOrEmpty(str))
            {
                try
                {
                    var jsonObject = JObject.Parse(str);
                    foreach (var element in jsonObject)
                    {
                        // Every top-level key except the checksum holds one call object.
                        if (element.Key != "checksum")
                        {
                            calls.Add(JsonConvert.DeserializeObject<GaltaZoAndonCall>(element.Value.ToString()));
                        }
                    }

                    foreach (var call in calls)
                    {
                        // Calls for equipment that is not in storage are still returned, but they
                        // are not linked to any equipment.
                        if (DataStorage.Storage.GetEquipmentById(call.EquipmentId) != null)
                        {
                            // FaultReportAndonCallRef receives the call id and LastAndonCall the
                            // call itself, so a later call for the same equipment in this reply
                            // overwrites both.
                            DataStorage.Storage.GetEquipmentById(call.EquipmentId).FaultReportAndonCallRef = call.Id;
                            DataStorage.Storage.GetEquipmentById(call.EquipmentId).LastAndonCall = call;
                        }
                        
                        // A call counts as open while it has no responses.
                        call.IsOpen = call.Responses == null;

                        // Codes other than 0, 1 and 2 leave AndonStatusDesc unset, but the call
                        // still gets a StateImage path and is still returned.
                        switch (call.AndonColorCode)
                        {
                            case "0":
                                call.AndonStatusDesc = AppResources.Stop;
                                break;
                            case "1":
                                call.AndonStatusDesc = AppResources.Normal;
                                break;
                            case "2":
                                call.AndonStatusDesc = AppResources.Alarm;
                                break;        
                        }

                        // Image path example: colour code "2" gives "/Assets/Icons/status_2.png".
                        call.StateImage = _imgpath + "status_" + call.AndonColorCode + ".png";
                        
                        returnCalls.Add(call);
                    }

                    return returnCalls;
                }
                catch (Exception)
                {
                    return returnCalls;
                }
            }

            return returnCalls;
        }

        /// <summary>
        /// Parses one call and fills its status text and open flag. Unlike ParseMessageData it sets
        /// no StateImage and has no try, so malformed JSON throws, and a JSON null reply makes the
        /// switch throw.
        /// </summary>
        public GaltaZoAndonCall ParseLastAndonCall(string str)
        {
            var call = JsonConvert.DeserializeObject<GaltaZoAndonCall>(str);

            switch (call.AndonColorCode)
            {
                case "0":
                    call.AndonStatusDesc = AppResources.Stop;
                    break;
                case "1":
                    call.AndonStatusDesc = AppResources.Normal;
                    break;
                case "2":
                    call.AndonStatusDesc = AppResources.Alarm;
                    break;
            }

            call.IsOpen = call.Responses == null;
            
            return call;
        }

        /// <summary>
        /// Used as the empty-reply guard by several parsers below; the text "null" and
        /// whitespace-only text are not counted as empty here.
        /// </summary>
        public bool StringIsNull(string str)
        {
            // "[]" counts as empty, the same as null or "".
            return string.IsNullOrEmpty(str) || str == "[]";
        }

        /// <summary>
        /// Builds andon calls for one equipment id from a grid-style reply and fills the equipment
        /// name from storage when the id is known. Any exception is caught, and the calls built
        /// before it are returned.
        /// </summary>
        public List<GaltaZoAndonCall> ParseAndonCallsData(string str, string eqId)
        {
            var andonCalls = new List<GaltaZoAndonCall>();
            // Looked up once before parsing; if the id is not in storage eq is null and every call
            // gets an empty equipment name, but the calls are still built.
            var eq = DataStorage.Storage.GetEquipmentById(eqId);

            if (!StringIsNull(str))
            {
                try
                {
                    var root = JObject.Parse(str);
                    // A missing total makes ToString throw inside the try, so the method returns
                    // an empty list.
                    string total = root.SelectToken("total").ToString();
                    // Stays an empty array when no top-level value contains "[", in which case the
                    // loop below produces no calls.
                    var jarray = new JArray();
                    foreach (var element in root)
                    {
                        
                        // Takes the first top-level value whose text contains "[" as the rows
                        // array. The order of keys in the reply therefore matters.
                        if (element.Value.ToString().Contains("["))
                        {
                            jarray = JArray.Parse(element.Value.ToString());
                            break;
                        }
                    }

                    foreach (var jobj in jarray)
                    {
                        var call = new GaltaZoAndonCall();
                        // Each row is turned back into text and parsed again to reach its cell
                        // array; a row without cell makes SelectToken return null and ToString
                        // throw, ending the loop.
                        var cell = JArray.Parse(JObject.Parse(jobj.ToString()).SelectToken("cell").ToString());
                        var eqName = "";
                        if (eq != null)
                        {
                            eqName = eq.Name;
                        }

                        // The same cells feed more than one constructor argument: cells 2 and 3
                        // are each passed twice. The meaning of each position depends on the
                        // GaltaZoAndonCall constructor.
                        call = new GaltaZoAndonCall(cell[0].ToString(), eqId, eqName, "",cell[1].ToString(),
                        "", cell[6].ToString(), "", "", cell[3].ToString(),
                        cell[2].ToString(), cell[3].ToString(), "", "",
                        "", cell[4].ToString(), cell[2].ToString(), null, cell[9].ToString());

                        // Cells 8 and 9 are read, so each row needs at least ten cells; a shorter
                        // row throws, and the calls already added are kept.
                        call.FaultReportId = cell[8].ToString();
                        call.Total = total;

                        // Status labels follow the same 0, 1, 2 mapping as the other andon
                        // parsers; no StateImage or IsOpen is set here.
                        switch (call.AndonColorCode)
                        {
                            case "0":
                                call.AndonStatusDesc = AppResources.Stop;
                                break;
                            case "1":
                                call.AndonStatusDesc = AppResources.Normal;
                                break;
                            case "2":
                                call.AndonStatusDesc = AppResources.Alarm;
                                break;
                        }

                        andonCalls.Add(call);
                    }
                }
               catch (Exception)
                {
                }
            }

            return andonCalls;
        }

        /// <summary>
        /// Reads an array of equipment objects key by key, adds an unseen id to storage and makes
        /// the equipment handled last the selected equipment. Nothing is returned; callers read
        /// DataStorage.Storage.SelectedEquipment.
        /// </summary>
        public void ParseSingleEquipmentData(string str)
        {
            // Empty input and the literal text "null" are ignored without touching storage or
            // navigation.
            if (!string.IsNullOrEmpty(str) && str != "" && str != "null")
            {
               
                    var eq = new GaltaZoEquipment();
                    try
                {
                    // A reply that is not a JSON array throws here, and the catch sends the user
                    // to the login page.
                    var jarray = JArray.Parse(str);
                    foreach (var jobj in jarray.Children<JObject>())
                    {
                        foreach (var element in jobj)
                        {
                            if (element.Key == "id")
                            {
                                eq.Id = element.Value.ToString();
                            }
                            // Once the id is known and already in storage, the remaining keys of
                            // this object are skipped. That object then only reselects the stored
                            // equipment below.
                            if (eq.Id != null && DataStorage.Storage.GetEquipmentById(eq.Id).Id != null)
                            {
                                break;
                            }
                            if (element.Key == "organisation_id")
                            {
                                eq.OrganisationId = element.Value.ToString();
                            }
                            if (element.Key == "name")
                            {
                                eq.Name = element.Value.ToString();
                            }
                            // States 1, 2 and 0 set a label and highlight one of the three button
                            // colours while greying the other two; any other value keeps only
                            // StateId and the image path.
                            if (element.Key == "state")
                            {
                                eq.StateId = element.Value.ToString();
                                if (element.Value.ToString() == "1")
                                {
                                    eq.State = "Normal";
                                    eq.NormalButtonColor = "LightGreen";
                                    eq.AlarmButtonColor = "LightGray";
                                    eq.FaultButtonColor = "LightGray";
                                }
                                if (element.Value.ToString() == "2")
                                {
                                    eq.State = "Alarm";
                                    eq.AlarmButtonColor = "Orange";
                                    eq.FaultButtonColor = "LightGray";
                                    eq.NormalButtonColor = "LightGray";
                                }
                                if (element.Value.ToString() == "0")
                                {
                                    eq.State = "Fault";
                                    eq.FaultButtonColor = "Red";
                                    eq.AlarmButtonColor = "LightGray";
                                    eq.NormalButtonColor = "LightGray";
                                }
                                // Built for any state value, including ones with no label above,
                                // so an unknown state still yields a status_<id>.png path.
                                eq.StateImage = _imgpath + "status_" + eq.StateId + ".png";
                            }
                            if (element.Key == "organisation_name")
                            {
                                eq.Organisation = element.Value.ToString();
                            }
                            if (element.Key == "eq_type_name")
                            {
                                eq.Type = element.Value.ToString();
                            }
                            if (element.Key == "open_jobs")
                            {
                                eq.OpenJobs = element.Value.ToString();
                            }
                        }
                        // Stripe colour comes from the shared storage count, not from this reply,
                        // so it alternates across everything stored so far.
                        eq.ListBackgroundColor = DataStorage.Storage.Equipment.Count % 2 == 0 ? "#EBEBEB" : "White";

                        // An id counts as unknown here when the stored lookup returns an item
                        // whose Id is null; only then is the parsed equipment added.
                        if (eq.Id != null && DataStorage.Storage.GetEquipmentById(eq.Id).Id == null)
                        {
                            DataStorage.Storage.Equipment.Add(eq);
                            // After an add, the new item is the last entry, so it becomes the
                            // selected equipment.
                            DataStorage.Storage.SelectedEquipment = DataStorage.Storage.Equipment[DataStorage.Storage.Equipment.Count - 1];
                        }
                        else
                        {
                            // For a known id the stored instance, not the newly parsed one,
                            // becomes selected, so fields parsed for it are not copied into
                            // storage.
                            DataStorage.Storage.SelectedEquipment = DataStorage.Storage.GetEquipmentById(eq.Id);
                        }
                    }
                }
             catch (Exception)
                {
                    // Any parse error sends the user back to the login page instead of returning
                    // an error.
                    MaintNavigator.Navigator().NavigateLogin(); //Navigate to login if json has error
            }
            }
        }

        /// <summary>
        /// Reads one equipment object through Json.NET mapping. Unlike ParseSingleEquipmentData it
        /// sets no colours, labels or image path and does not change the selected equipment.
        /// </summary>
        public GaltaZoEquipment ParseSingleEquipmentDataByDeserialize(string json)
        {
            // Removes the surrounding array brackets so a one-element array can be read as a
            // single object. Input shorter than two characters throws.
            var cleanJson = json.Substring(1, json.Length - 2);
            var eq = JsonConvert.DeserializeObject<GaltaZoEquipment>(cleanJson);
            // Adds only unknown ids. The returned object is the freshly parsed one even when
            // storage already holds an entry with that id.
            if (!DataStorage.Storage.Equipment.Where(x => x.Id == eq.Id).Any())
            {
                DataStorage.Storage.Equipment.Add(eq);
            }
            return eq;
        }


        /// <summary>
        /// Builds an equipment list from an array of objects by mapping known keys one by one,
        /// gives rows alternating background colours, then adds ids not yet stored to
        /// DataStorage.Storage.Equipment. The returned list holds every parsed row, including ones
        /// whose ids were already stored; those stored entries are not updated.
        /// </summary>
        public List<GaltaZoEquipment> ParseEquipmentData(string str)
        {
            var eqList = new List<GaltaZoEquipment>();
            // Null, empty or "[]" returns an empty list before storage is touched.
            if (StringIsNull(str))
            {
                return eqList;
            }
            try
            {
                var jarray = JArray.Parse(str);
                foreach (var jobj in jarray.Children<JObject>())
                {
                    var eq = new GaltaZoEquipment();
                    foreach (var element in jobj)
                    {
                        if (element.Key == "andon_status")
                        {
                            // The value "-1" means no andon status. Other values that fail to
                            // parse leave MAndonStatus unset without stopping the row.
                            if (element.Value.ToString() != "-1")
                            {
                                try
                                {
                                    eq.MAndonStatus = JsonConvert.DeserializeObject<GaltaZoEquipment.AndonStatus>(element.Value.ToString());
                                }
                                catch (Exception)
                                {
                                }

                               
                            }
                        }
                        // Keys not tested here are ignored, and a key that appears twice
                        // overwrites the earlier value.
                        if (element.Key == "id")
                        {
                            eq.Id = element.Value.ToString();
                        }
                        if (element.Key == "organisation_id")
                        {
                            eq.OrganisationId = element.Value.ToString();
                        }
                        if (element.Key == "name")
                        {
                            eq.Name = element.Value.ToString();
                        }
                        if (element.Key == "install_date")
                        {
                            eq.InstallDate = element.Value.ToString();
                        }
                        if (element.Key == "state")
                        {
                            eq.StateId = element.Value.ToString();
                            // States 3 to 6 reuse the alarm button colours. An unknown state
                            // leaves State and the colours unset but still builds a StateImage
                            // path from the raw id.
                            switch (element.Value.ToString())
                            {
                                case "1":
                                    eq.State = "Normal";
                                    eq.NormalButtonColor = "LightGreen";
                                    eq.AlarmButtonColor = "LightGray";
                                    eq.FaultButtonColor = "LightGray";
                                    break;
                                case "0":
                                    eq.State = "Fault";
                                    eq.FaultButtonColor = "Red";
                                    eq.AlarmButtonColor = "LightGray";
                                    eq.NormalButtonColor = "LightGray";
                                    break;
                                case "2":
                                    eq.State = "Alarm";
                                    eq.AlarmButtonColor = "Orange";
                                    eq.FaultButtonColor = "LightGray";
                                    eq.NormalButtonColor = "LightGray";
                                    break;
                                case "3":
                                    eq.State = "Operation";
                                    eq.AlarmButtonColor = "Orange";
                                    eq.FaultButtonColor = "LightGray";
                                    eq.NormalButtonColor = "LightGray";
                                    break;
                                case "4":
                                    eq.State = "Maintenance";
                                    eq.AlarmButtonColor = "Orange";
                                    eq.FaultButtonColor = "LightGray";
                                    eq.NormalButtonColor = "LightGray";
                                    break;
                                case "5":
                                    eq.State = "Off";
                                    eq.AlarmButtonColor = "Orange";
                                    eq.FaultButtonColor = "LightGray";
                                    eq.NormalButtonColor = "LightGray";
                                    break;
                                case "6":
                                    eq.State = "Manual operation";
                                    eq.AlarmButtonColor = "Orange";
                                    eq.FaultButtonColor = "LightGray";
                                    eq.NormalButtonColor = "LightGray";
                                    break;
                            }
                            eq.StateImage = _imgpath + "status_" + eq.StateId + ".png";
                        }
                        if (element.Key == "organisation_name")
                        {
                            eq.Organisation = element.Value.ToString();
                        }
                        if (element.Key == "eq_type_name")
                        {
                            eq.Type = element.Value.ToString();
                        }
                        if (element.Key == "open_jobs")
                        {
                            eq.OpenJobs = element.Value.ToString();
                        }
                        if (element.Key == "logreq_status")
                        {
                            eq.LogReqStatus = element.Value.ToString();
                        }
                    }
                    // Even rows get #EBEBEB and odd rows White. For example, rows 0, 1, 2 give
                    // #EBEBEB, White, #EBEBEB.
                    eq.ListBackgroundColor = eqList.Count % 2 == 0 ? "#EBEBEB" : "White";
                    // A row is added only after all its keys are read, so an exception in the
                    // middle of an object drops that row but keeps the earlier ones.
                    eqList.Add(eq);
                }

            }
            catch (Exception)
            {
            }

            // Runs even after a parse error, so rows read before the failure are still added. Ids
            // already in storage are not added again.
            foreach (var eq in eqList.Where(x => DataStorage.Storage.Equipment.All(y => x.Id != y.Id)))
            {
                DataStorage.Storage.Equipment.Add(eq);
            }

            return eqList;
        }

        /// <summary>
        /// Only the deserialization is inside the try. JObject.Parse runs before it, so malformed
        /// JSON throws to the caller, while a missing rows leaves jarray null and jarray.ToString()
        /// then throws inside the try, returning the empty list.
        /// </summary>
        public List<GaltaZoJob> ParseEquipmentJobData(string str)
        {
            var jobList = new List<GaltaZoJob>();
            var root = JObject.Parse(str);
            var jarray = (JArray)root.SelectToken("rows");
            try
            {
                jobList = JsonConvert.DeserializeObject<List<GaltaZoJob>>(jarray.ToString());
            }
            catch (Exception)
            {
            }

            return jobList;
        }

        /// <summary>
        /// Parses one andon call and fills its image path and status text. Empty input, the text
        /// "null" or a parse error returns a blank call.
        /// </summary>
        public GaltaZoAndonCall ParseMessageData(string str)
        {
            var call = new GaltaZoAndonCall();
            if (!string.IsNullOrEmpty(str) && str != "" && str != "null")
            {
                try
                {
                    call = JsonConvert.DeserializeObject<GaltaZoAndonCall>(str);
                    // The image path is built before the status check, so it is set for every
                    // colour code, unknown ones included.
                    call.StateImage = _imgpath + "status_" + call.AndonColorCode + ".png";
                    if (call.AndonColorCode == "0")
                    {
                        call.AndonStatusDesc = AppResources.Stop;
                    }
                    else if (call.AndonColorCode == "1")
                    {
                        call.AndonStatusDesc = AppResources.Normal;
                    }
                    else if (call.AndonColorCode == "2")
                    {
                        call.AndonStatusDesc = AppResources.Alarm;
                    }
                }
                catch (Exception)
                {
                }
            }
            return call;
        }

        /// <summary>
        /// Collects string lists two levels deep. For each top-level value whose text contains "[",
        /// every object in that array is scanned, and each property whose text contains "[" is read
        /// as a list of strings.
        /// </summary>
        public ObservableCollection<ObservableCollection<String>> ParseFiles(string str)
        {
            var fileList = new ObservableCollection<ObservableCollection<String>>();
            try
            {
                var root = JObject.Parse(str);
                foreach (var element in root)
                {
                    if (element.Value.ToString().Contains("["))
                    {
                        // A top-level value whose text contains "[" but is not an array, such as a
                        // string holding a bracket, throws here and ends the parse with the lists
                        // found so far.
                        var jarray = JArray.Parse(element.Value.ToString());

                        foreach (var jobj in jarray.Children<JObject>())
                        {
                            foreach (var el in jobj)
                            {
                                if (el.Value.ToString().Contains("[")) // list inside array
                                {
                                    // Each matching property becomes one inner collection, so an
                                    // object with two list properties adds two entries.
                                    fileList.Add(JsonConvert.DeserializeObject<ObservableCollection<String>>(el.Value.ToString()));
                                }
                            }
                        }
                    }
                }

            }
           catch (Exception)
            {
               
            }

            return fileList;
        }

        /// <summary>
        /// Maps the first five cells of each grid row to a file. No total is read, and there is no
        /// try, so errors reach the caller.
        /// </summary>
        public List<GaltaZoFile> ParseEqFiles(string str)
        {
            var fileList = new List<GaltaZoFile>();

            var root = JObject.Parse(str);

            foreach (var row in (JArray) root.SelectToken("rows"))
            {
                var cell = (JArray) row.SelectToken("cell");

                var file = new GaltaZoFile
                {
                    Id = cell[0].ToString(),
                    Url = cell[1].ToString(),
                    Date = cell[2].ToString(),
                    Filename = cell[3].ToString(),
                    Description = cell[4].ToString()
                };

                fileList.Add(file);
            }

            return fileList;
        }

        /// <summary>
        /// Every property value of every object is added, so the result is a flat list of all
        /// values in reply order. Example: [{"a":"X","b":"Y"}] gives two entries, X and Y.
        /// </summary>
        public ObservableCollection<string> ParseCurrenciesData(string str)
        {
            var currList = new ObservableCollection<string>();

            if (!string.IsNullOrEmpty(str) && str != "" && str != "null")
            {
                try
                {
                    var jarray = JArray.Parse(str);

                    foreach (var jobj in jarray.Children<JObject>())
                    {
                        foreach (var element in jobj)
                        {
                            currList.Add(element.Value.ToString());
                        }
                    }
                }
               catch (Exception)
                {
                } 

                // Storage is replaced even after a parse error, with whatever values were added
                // before the failure.
                DataStorage.Storage.Currencies = currList;
            }

            return currList;
        }

        /// <summary>
        /// Reads the reply's rows array and stripes the rows #EBEBEB and White starting from index
        /// 0. Empty input, "null" or a parse error returns the empty collection, and a missing rows
        /// makes jarray.ToString() throw, which is caught.
        /// </summary>
        public ObservableCollection<GaltaZoWorkTime> ParseWorkTimeData(string str)
        {
            var workTimeList = new ObservableCollection<GaltaZoWorkTime>();

            if (!string.IsNullOrEmpty(str) && str != "" && str != "null")
            {
                try
                {
                    var root = JObject.Parse(str);
                    var jarray = (JArray)root.SelectToken("rows");
                    workTimeList = JsonConvert.DeserializeObject<ObservableCollection<GaltaZoWorkTime>>(jarray.ToString());

                    for (var i = 0; i < workTimeList.Count; i++)
                        {
                            workTimeList[i].ListBackgroundColor = i % 2 == 0 ? "#EBEBEB" : "White";
                        }


                }
                catch (Exception)
                {
                }


            }
            return workTimeList;
        }

        public ObservableCollection<GaltaZoExpense> ParseExpensesData(string str)
        {
            // If the reply is not JSON, jarray stays "". Deserializing "" then gives null, so the
            // loop throws, that exception is caught, and the method returns null rather than an
            // empty list.
            var jarray = "";
            try
            {
                var root = JObject.Parse(str);
                // A reply without rows makes SelectToken return null and ToString throw a
                // NullReferenceException; this catch only handles JsonReaderException, so that
                // error reaches the caller.
                jarray = root.SelectToken("rows").ToString();
            }
            catch (JsonReaderException)
            {
            }
            
            var expenseList = new ObservableCollection<GaltaZoExpense>();
            // Striping below uses the same even and odd rule as the other list parsers: index 0
            // gets #EBEBEB and index 1 gets White.
            if (!StringIsNull(str))
            {
                try
                {
                    expenseList = JsonConvert.DeserializeObject<ObservableCollection<GaltaZoExpense>>(jarray);
                    for (var i = 0; i < expenseList.Count; i++)
                    {
                        expenseList[i].ListBackgroundColor = i % 2 == 0 ? "#EBEBEB" : "White";
                    }
                }
                catch (Exception)
                {
                }

            }
            return expenseList;
        }

        /// <summary>
        /// Same as ParseWorkTimeData except for the guard: StringIsNull treats "[]" as empty, while
        /// the text "null" reaches JObject.Parse, which throws, and the catch returns the empty
        /// collection.
        /// </summary>
        public ObservableCollection<GaltaZoMaterial> ParseMaterialsData(string str)
        {
            var materialList = new ObservableCollection<GaltaZoMaterial>();

            if (!StringIsNull(str))
            {
                try
                {
                    var root = JObject.Parse(str);
                    var jarray = (JArray)root.SelectToken("rows");
                    materialList = JsonConvert.DeserializeObject<ObservableCollection<GaltaZoMaterial>>(jarray.ToString());

                    for (var i = 0; i < materialList.Count; i++)
                    {
                        materialList[i].ListBackgroundColor = i % 2 == 0 ? "#EBEBEB" : "White";
                    }
                }
                catch (Exception)
                {
                }

            }
            return materialList;
        }

        /// <summary>
        /// Replaces the stored user collection with the deserialized array. Nothing is returned, so
        /// callers read DataStorage.Storage.Users afterwards.
        /// </summary>
        public void ParseUsersData(string str)
        {
            if (!string.IsNullOrEmpty(str) && str != "" && str != "null")
            {
                var users = new ObservableCollection<GaltaZoUser>();
                // Users are cleared before parsing. A failed parse stores an empty collection.
                DataStorage.Storage.Users.Clear();

                try
                {
                    users = JsonConvert.DeserializeObject<ObservableCollection<GaltaZoUser>>(str);
                }
                catch (Exception)
                {
                }

                // A new collection object is assigned rather than the cleared one being refilled,
                // so code still holding the old collection sees it empty.
                DataStorage.Storage.Users = users;
            }
        }

        /// <summary>
        /// Same replace pattern as ParseUsersData, and the new collection is also returned. Because
        /// "[]" counts as empty, such a reply leaves the previously stored teams in place.
        /// </summary>
        public ObservableCollection<GaltaZoTeam> ParseTeamData(string str)
        {
            var teams = new ObservableCollection<GaltaZoTeam>();
            if (!StringIsNull(str))
            {
                DataStorage.Storage.Teams.Clear();

                try
                {
                    teams = JsonConvert.DeserializeObject<ObservableCollection<GaltaZoTeam>>(str);
                }
                catch (Exception)
                {
                }
                DataStorage.Storage.Teams = teams;
            }

            return teams;
        }

        /// <summary>
        /// Reads a team's users without touching storage; a parse error returns the empty list.
        /// </summary>
        public IEnumerable<GaltaZoUser> ParseUsersInTeamData(string str)
        {
            var users = new List<GaltaZoUser>();
            if (!StringIsNull(str))
            {


                try
                {
                    users = JsonConvert.DeserializeObject<List<GaltaZoUser>>(str);
                }
                catch (Exception)
                {
                }
                
            }

            return users;
        }

        /// <summary>
        /// Converts each object in the array to a fault reason with ToObject. Non-object elements
        /// are skipped, an error partway returns the reasons converted so far, and only null input
        /// is guarded, so an empty string reaches the catch.
        /// </summary>
        public List<GaltaZoFaultReason> ParseTypesAndDescriptionsData(string str)
        {
            var faultTypeDescriptions = new List<GaltaZoFaultReason>();

            if (str != null)
            {
                try
                {
                    var jarray = JArray.Parse(str);
                    foreach (var jobj in jarray.Children<JObject>())
                    {
                        var fault = jobj.ToObject<GaltaZoFaultReason>();
                        faultTypeDescriptions.Add(fault);
                    }
                }
                catch (Exception)
                {
                }
            }

            return faultTypeDescriptions;
        }

        /// <summary>
        /// Maps grid rows by position. Cell 7 is not read and cell 8 becomes Consequence, so each
        /// row needs at least nine cells; there is no try, so errors reach the caller.
        /// </summary>
        public List<GaltaZoFault> ParseFaultDataIntoList(string str)
        {
            var faultArray = new List<GaltaZoFault>();

            var root = JObject.Parse(str);

            var total = root.SelectToken("total").ToString();

            foreach (var row in (JArray) root.SelectToken("rows"))
            {
                var cell = (JArray) row.SelectToken("cell");

                var fault = new GaltaZoFault
                {
                    Id = cell[0].ToString(),
                    Created = cell[1].ToString(),
                    Group = cell[2].ToString(),
                    Type = cell[3].ToString(),
                    Location = cell[4].ToString(),
                    Reason = cell[5].ToString(),
                    Notes = cell[6].ToString(),
                    Total = total,
                    Consequence = cell[8].ToString()
                };

                faultArray.Add(fault);
            }

            return faultArray;
        }

        /// <summary>
        /// Each Data entry must hold at least two strings. There is no error handling, so malformed
        /// JSON or a short entry throws to the caller.
        /// </summary>
        public List<KeyValuePair<string, string>> ParseFaultOverviewData(string str)
        {
            return JsonConvert.DeserializeObject<FaultsOverviewObject>(str).Data
                .Select(v => new KeyValuePair<string, string>(v[0], v[1])).ToList();
        }

        /// <summary>
        /// Returns a two-entry dictionary keyed "value" and "unit", both as text, read from the top
        /// level of the reply.
        /// </summary>
        public Dictionary<string, string> ParseOeeData(string str)
        {
            var data = new Dictionary<string, string>();

            // Malformed JSON throws from JObject.Parse, and nothing here catches it.
            var root = JObject.Parse(str);
            // Missing "value" or "unit" makes SelectToken return null, and ToString then throws;
            // nothing here catches it.
            var value = root.SelectToken("value").ToString();
            var unit = root.SelectToken(CategoryUnit).ToString();

            data.Add("value", value);
            data.Add(CategoryUnit, unit);
            
            return data;
        }

        public GaltaZoMeasurementValue ParseLastMeasurementData(string str)
        {
            // The value/unit pairs are only built so that SelectToken throws, and the method
            // returns a blank value, when either field is missing. The list itself is never used.
            var parameters = new List<KeyValuePair<String, String>>();

            try
            {
                var root = JObject.Parse(str);
                var value = root.SelectToken("value").ToString();
                var unit = root.SelectToken(CategoryUnit).ToString();

                parameters.Add(new KeyValuePair<string, string>("value", value));
                parameters.Add(new KeyValuePair<string, string>(CategoryUnit, unit));

                // The whole reply is deserialized, not just the two fields checked above.
                return JsonConvert.DeserializeObject<GaltaZoMeasurementValue>(str);
            }
            catch (Exception)
            {
                return new GaltaZoMeasurementValue();
            }
        }

        /// <summary>
        /// Refills five pairs of name and id lookup lists in storage from a reply object whose
        /// values are arrays of objects tagged with a category. Nothing is returned; callers read
        /// the lists from DataStorage.Storage.
        /// </summary>
        public void ParseFaultData(string str)
        {
            if (str != null)
            {
                // All lookup lists are cleared before parsing, so a malformed reply leaves them
                // empty or only partly filled.
                DataStorage.Storage.FaultTypes.Clear();
                DataStorage.Storage.FaultTypeIds.Clear();
                DataStorage.Storage.FaultReasons.Clear();
                DataStorage.Storage.FaultReasonIds.Clear();
                DataStorage.Storage.FaultLocations.Clear();
                DataStorage.Storage.FaultLocationIds.Clear();
                DataStorage.Storage.FaultGroups.Clear();
                DataStorage.Storage.FaultGroupIds.Clear();
                DataStorage.Storage.FaultConsequences.Clear();
                DataStorage.Storage.FaultConsequenceIds.Clear();

                try
                {
                    var root = JObject.Parse(str);
                    foreach (var element in root)
                    {
                        // Every top-level value must be an array. The first one that is not throws
                        // and ends the whole parse.
                        var jarray = JArray.Parse(element.Value.ToString());
                        var category = "";
                        foreach (var jobj in jarray.Children<JObject>())
                        {
                            foreach (var o in jobj)
                            {
                                if (o.Key == "category")
                                {
                                    category = o.Value.ToString();
                                }
                                // The category seen so far decides where each key goes, so
                                // "category" must come before "name" and "id" in each object.
                                // Otherwise those keys are filed under the previous object's
                                // category or dropped. The name and id lists are appended as pairs
                                // and are matched by index.
                                switch (category)
                                {
                                    // Keys other than name and id are ignored in every category.
                                    case "faulttype":
                                        if (o.Key == "name")
                                        {
                                            DataStorage.Storage.FaultTypes.Add(o.Value.ToString());
                                        }
                                        if (o.Key == "id")
                                        {
                                            DataStorage.Storage.FaultTypeIds.Add(o.Value.ToString());
                                        }
                                        break;
                                    case "faultrptreason":
                                        if (o.Key == "name")
                                        {
                                            DataStorage.Storage.FaultReasons.Add(o.Value.ToString());
                                        }
                                        if (o.Key == "id")
                                        {
                                            DataStorage.Storage.FaultReasonIds.Add(o.Value.ToString());
                                        }
                                        break;
                                    case "faultrptconsequence":
                                        if (o.Key == "name")
                                        {
                                            DataStorage.Storage.FaultConsequences.Add(o.Value.ToString());
                                        }
                                        if (o.Key == "id")
                                        {
                                            DataStorage.Storage.FaultConsequenceIds.Add(o.Value.ToString());
                                        }
                                        break;
                                    case "faultlocation":
                                        if (o.Key == "name")
                                        {
                                            DataStorage.Storage.FaultLocations.Add(o.Value.ToString());
                                        }
                                        if (o.Key == "id")
                                        {
                                            DataStorage.Storage.FaultLocationIds.Add(o.Value.ToString());
                                        }
                                        break;
                                    case "faultrptgroup":
                                        if (o.Key == "name")
                                        {
                                            DataStorage.Storage.FaultGroups.Add(o.Value.ToString());
                                        }
                                        if (o.Key == "id")
                                        {
                                            DataStorage.Storage.FaultGroupIds.Add(o.Value.ToString());
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }

                    }

                }
                catch (Exception)
                {
                }

            }
        }

        /// <summary>
        /// Stores and returns the same deserialized collection. Null, empty or "\nnull" instead
        /// store one new empty collection and return another, separate one.
        /// </summary>
        public ObservableCollection<GaltaZoPartSupplier> ParsePartSupplierData(string str)
        {
            // Only the exact text "\nnull" counts as a null reply here; a plain "null" goes on to
            // deserialization.
            if (!string.IsNullOrEmpty(str) && str != "\nnull")
            {
                var suppliers = new ObservableCollection<GaltaZoPartSupplier>();

                try
                {
                    suppliers = JsonConvert.DeserializeObject<ObservableCollection<GaltaZoPartSupplier>>(str);
                }
                catch (Exception)
                {
                }
                // After a parse error the empty collection created above is stored and returned.
                DataStorage.Storage.PartSuppliers = suppliers;

                return suppliers;
            }


            DataStorage.Storage.PartSuppliers = new ObservableCollection<GaltaZoPartSupplier>();

            return new ObservableCollection<GaltaZoPartSupplier>();
        }

        /// <summary>
        /// Collects the name of each object into both the returned list and storage. Storage is
        /// cleared first, so an error partway leaves both holding the names read so far.
        /// </summary>
        public ObservableCollection<string> ParseJobSupplierData(string str)
        {
            var suppliers = new ObservableCollection<String>();
            if (!string.IsNullOrEmpty(str) && str != "" && str != "null")
            {
                DataStorage.Storage.JobSuppliers.Clear();
                
                try
                {
                    var jarray = JArray.Parse(str);
                    foreach (var jobj in jarray.Children<JObject>())
                    {
                        foreach (var element in jobj)
                        {
                            // The entry named "customer_desktop" is left out of both lists.
                            if (element.Key == "name" && element.Value.ToString() != "customer_desktop")
                            {
                                suppliers.Add(element.Value.ToString());
                                DataStorage.Storage.JobSuppliers.Add(element.Value.ToString());
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

            }

            return suppliers;
        }

        public void ParseLoginData(string str)
        {
            // Cuts from the first "{" through the last "}": length is last - first + 1. Example:
            // "xx{a}" gives first 2, last 4, length 3, so "{a}". The cut text is checked by
            // JObject.Parse and is what gets deserialized. A reply with no "{"
            // makes IndexOf return -1 and Substring throws before the try.
            var json = str.Substring(str.IndexOf("{"), (str.LastIndexOf("}") - (str.IndexOf("{") - 1)));
            var user = new GaltaZoUser();
            try
            {
                JObject.Parse(json);
                user = JsonConvert.DeserializeObject<GaltaZoUser>(json);
            }
            catch (Exception)
            {
                
            }
            // CurrentUser is replaced even when parsing fails, so a bad reply leaves an empty
            // GaltaZoUser rather than the previous user.
            DataStorage.Storage.CurrentUser = user;
        }

        /// <summary>
        /// No error handling: malformed JSON throws before storage is touched, and a JSON null
        /// reply stores null.
        /// </summary>
        public void ParseTypeData(string str)
        {
            var userTypesList = JsonConvert.DeserializeObject<List<GaltaZoType>>(str);
            DataStorage.Storage.Types = userTypesList;
        }

        /// <summary>
        /// Turns a single-root organisation tree into a flat ordered list. The root becomes
        /// parentOrg, its descendants are flattened depth first by FlattenLeveled, and open and
        /// selected state is copied onto each organisation. On success it returns the
        /// OrderByParentId result; on any exception it returns items as built so far, without that
        /// ordering.
        /// </summary>
        public List<GaltaZoOrganisation> ParseTreeData(string str)
        {
            var items = new List<GaltaZoOrganisation>();

            try
            {
                var cleanStr = str.Trim();
                // Drops the first and last characters of the trimmed reply, which are taken to be
                // the outer array brackets around a single root node. Shorter than two characters
                // makes Substring throw, and the catch then returns the still-empty list.
                cleanStr = cleanStr.Substring(1, cleanStr.Length - 2);
                // The root's Children must be non-null for HasChildren and for FlattenLeveled
                // below; FlattenLeveled fills in missing Children only for the nodes it pops, not
                // for this root.
                var item = JsonConvert.DeserializeObject<GaltaZoTreeViewItem>(cleanStr);
                var parentOrg = new GaltaZoOrganisation()
                {
                    Name = item.Attributes.Name,
                    Id = item.Attributes.NodeId,
                    ParentOrgId = item.Attributes.ParentId,
                    Level = item.Attributes.Level,
                    SubType = item.Attributes.SubType,
                    Type = item.Attributes.Type,
                    NodeTypeId = item.Attributes.NodeTypeId,
                    ParentOrgType = item.Attributes.ParentType,
                    IsExternal = ParseBool(item.Attributes.ExtDomain),
                    HasChildren = item.Children.Count > 0
                };

                // Opened and Selected are copied only when present, so an absent value keeps the
                // GaltaZoOrganisation default.
                if (item.State != null)
                {
                    if (item.State.Opened != null)
                    {
                        parentOrg.IsOpen = item.State.Opened;
                    }

                    if (item.State.Selected != null)
                    {
                        parentOrg.IsSelected = item.State.Selected;
                    }
                }



                // The flattened list keeps the stack order, so items[i] below lines up with
                // treeItems[i] only because both lists are built in the same order and nothing is
                // inserted before the loop.
                var treeItems = FlattenLeveled<GaltaZoTreeViewItem>(item.Children, s => s.Children).ToList();

                // Each flattened node is mapped with the same attribute fields as the root,
                // producing exactly one organisation per tree item in the same order.
                items.AddRange(treeItems.Select(v => new GaltaZoOrganisation()
                {
                    Name = v.Item.Attributes.Name,
                    Id = v.Item.Attributes.NodeId,
                    ParentOrgId = v.Item.Attributes.ParentId,
                    Level = v.Item.Attributes.Level,
                    SubType = v.Item.Attributes.SubType,
                    Type = v.Item.Attributes.Type,
                    NodeTypeId = v.Item.Attributes.NodeTypeId,
                    ParentOrgType = v.Item.Attributes.ParentType,
                    IsExternal = ParseBool(v.Item.Attributes.ExtDomain),
                    HasChildren = v.Item.Children.Count > 0,
                }));


                // Index i is valid in items because the AddRange above produced one organisation
                // per tree item and the root has not yet been inserted.
                for (var i = 0; i < treeItems.Count; i++)
                {
                    if (treeItems[i]?.Item?.State?.Opened != null)
                    {
                        items[i].IsOpen = treeItems[i].Item.State.Opened;
                    }

                    if (treeItems[i]?.Item?.State?.Selected != null)
                    {
                        items[i].IsSelected = treeItems[i].Item.State.Selected;
                    }
                }

                // The root goes in at index 0 only after the index-matched state copy above, since
                // inserting it first would shift every item by one.
                items.Insert(0, parentOrg);

                // OrderByParentId rebuilds the list, and GetCustomerOrgs runs on that order
                // because it links a child only to a parent that is already in its result.
                var orgs = OrderByParentId(items);
                // Storage receives the customer subset while the caller receives the full ordered
                // list.
                DataStorage.Storage.JobCustomerOrganisations = GetCustomerOrgs(orgs);
                return orgs;
            }
            catch (Exception)
            {
            }

            return items;
        }

        /// <summary>
        /// Collects customer organisations. An external node starts a run and its direct children
        /// are pulled in as external too. Nodes with the customer subtype are also included. A node
        /// can be added twice, once as external and again as a customer_root.
        /// </summary>
        private List<GaltaZoOrganisation> GetCustomerOrgs(List<GaltaZoOrganisation> items)
        {
            // Storage is reset to an empty list at the start; ParseTreeData then overwrites it
            // with the list returned here.
            DataStorage.Storage.JobCustomerOrganisations = new List<GaltaZoOrganisation>();
            var returnList = new List<GaltaZoOrganisation>();
            // Empty until the first external node is seen, so before that only nodes with an empty
            // ParentOrgId, or with the customer subtype, match the second branch.
            var parentExternal = "";

            foreach (var item in items)
            {
                if (item.IsExternal)
                {
                    // Only the latest external node is remembered, so a child whose external
                    // parent came earlier than another external node is not matched by this rule.
                    parentExternal = item.Id;
                    returnList.Add(item);
                }
                else if (item.ParentOrgId == parentExternal || item.SubType == CustomerSubType)
                {
                    item.IsExternal = true;
                    returnList.Add(item);
                }


                // user_org nodes may already have been added above, but they never get ParentOrg
                // linked.
                if (item.Type == "user_org" || item.ParentOrgType == "user_org") continue;

                // For nodes that are not customer_root, this branch only links ParentOrg and does
                // not add the node to the result.
                if (item.NodeTypeId == CustomerNodeTypeId1 || item.NodeTypeId == CustomerNodeTypeId2)
                {
                    if (item.SubType == "customer_root")
                    {
                        item.IsExpanded = true;
                        item.Show = true;

                        returnList.Add(item);
                        var parent = returnList.FindIndex(a => a.Id == item.ParentOrgId);

                        if (parent >= 0)
                        {
                            item.ParentOrg = returnList[parent];
                        }
                        else
                        {
                            item.IsExpanded = true;
                        }
                    }
                    else
                    {

                        var parent = returnList.FindIndex(a => a.Id == item.ParentOrgId);

                        if (parent >= 0)
                        {
                            item.ParentOrg = returnList[parent];
                        }
                        else
                        {
                            // A node whose parent is not in the result is marked expanded and
                            // keeps no ParentOrg.
                            item.IsExpanded = true;
                        }

                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// Used on the ExtDomain attribute to set IsExternal for the root and for every flattened
        /// node.
        /// </summary>
        private bool ParseBool(string str)
        {
            // Accepts "true" in any case, or "1". Null and any other value give false.
            return str?.ToLower() == "true" || str == "1";
        }


        /// <summary>
        /// Builds display order by putting each child right after its parent. A child whose parent
        /// is not yet in the list has FindIndex return -1, so it goes to index 0. Items of type
        /// user_org, or whose parent is user_org, are left out.
        /// </summary>
        private List<GaltaZoOrganisation> OrderByParentId(List<GaltaZoOrganisation> items)
        {
            var returnList = new List<GaltaZoOrganisation>();

            // Items arrive from ParseTreeData with the root first and each node ahead of its
            // descendants, so a node's parent has already been processed, though it may have been
            // left out by the user_org rule.
            foreach (var item in items)
            {
                if (item.Type == "user_org" || item.ParentOrgType == "user_org") continue;
                if (item.NodeTypeId == CustomerNodeTypeId1 || item.NodeTypeId == CustomerNodeTypeId2)
                {
                    // A customer_root is appended at the end rather than placed after its parent,
                    // and it is always shown.
                    if (item.SubType == "customer_root")
                    {
                        item.IsExpanded = true;
                        item.Show = true;

                        returnList.Add(item);
                        var parent = returnList.FindIndex(a => a.Id == item.ParentOrgId);

                        if (parent >= 0)
                        {
                            item.ParentOrg = returnList[parent];
                        }
                        else
                        {
                            item.IsExpanded = true;
                        }
                    }
                    else
                    {
                        // FindIndex + 1 puts the child right after its parent, ahead of earlier
                        // siblings, so siblings end up in reverse of their input order.
                        returnList.Insert(
                            returnList.FindIndex(a => a.Id == item.ParentOrgId) + 1, item);

                        var parent = returnList.FindIndex(a => a.Id == item.ParentOrgId);

                        if (parent >= 0)
                        {
                            item.ParentOrg = returnList[parent];
                        }
                        else
                        {
                            item.IsExpanded = true;
                        }
                    }
                }
                else if (item.ParentOrgId.ToLower() != "false")
                {
                    returnList.Insert(
                        returnList.FindIndex(a => a.Id == item.ParentOrgId) + 1, item);

                    // Searched again after the insert; inserting after the parent leaves the
                    // parent's index unchanged, so the same item is found.
                    var parent = returnList.FindIndex(a => a.Id == item.ParentOrgId);

                    if (parent >= 0)
                    {
                        item.ParentOrg = returnList[parent];
                    }
                    else
                    {
                        item.IsExpanded = true;
                    }

                }
                else
                {
                    // Top-level nodes are appended in input order and flagged as parents.
                    item.IsParent = true;
                    // Top-level nodes stay visible only when _showRootLevel is set. Nothing in
                    // this class assigns it, so it keeps its default of false.
                    if (!_showRootLevel)
                    {
                        item.Show = false;
                    }
                    returnList.Add(item);
                }
            }

            return returnList;
        }

        /// <summary>
        /// Plain deserialization: a parse error returns the empty list, and a JSON null reply
        /// returns null.
        /// </summary>
        public List<GaltaZoMeasurement> ParseActiveMeasurements(string json)
        {
            var measurementList = new List<GaltaZoMeasurement>();
            try
            {
                measurementList = JsonConvert.DeserializeObject<List<GaltaZoMeasurement>>(json);
            }
            catch (Exception)
            {
            }


            return measurementList;
        }

        /// <summary>
        /// Pairs a tree node with its depth so the flattening can yield both together.
        /// </summary>
        public class Leveled<T>
        {
            public T Item { get; set; }
            public int Level { get; set; }
        }


        /// <summary>
        /// Lazy: items are tagged with the given level only as the result is enumerated, and every
        /// item gets the same level.
        /// </summary>
        public IEnumerable<Leveled<T>> ToLeveled<T>(IEnumerable<T> sequence, int level)
        {
            return sequence.Select(item => new Leveled<T> { Item = item, Level = level });
        }

        /// <summary>
        /// Yields each node before its descendants, using an explicit stack instead of recursion.
        /// Example: top children A and B, where A has child C, come out as B (level 0), A (level
        /// 0), then C (level 1).
        /// </summary>
        public IEnumerable<Leveled<GaltaZoTreeViewItem>> FlattenLeveled<T>(
    IEnumerable<GaltaZoTreeViewItem> sequence, Func<GaltaZoTreeViewItem, IEnumerable<GaltaZoTreeViewItem>> childFetcher)
        {

            // A stack pops the last pushed item first, so siblings come out in reverse order and
            // each node is followed depth-first by its own subtree. Level counts from 0 for the
            // top children, one more per step down.
            var itemsToYield = new Stack<Leveled<GaltaZoTreeViewItem>>(ToLeveled(sequence, 0));


            // Runs until every pushed node has been popped, so each node reachable through
            // Children is yielded once per path that reaches it.
            while (itemsToYield.Count > 0)
            {
                var leveledItem = itemsToYield.Pop();

                // Children is filled in before the node is yielded so callers can read
                // Children.Count without a null check.
                if (leveledItem.Item.Children == null)
                {
                    leveledItem.Item.Children = new List<GaltaZoTreeViewItem>();
                }

                yield return leveledItem;

                // ToLeveled is lazy, so this result is never null; a null from childFetcher only
                // fails when the foreach enumerates it, which the Children fix above prevents for
                // the fetcher used here.
                var children = ToLeveled(childFetcher(leveledItem.Item), leveledItem.Level + 1);
                if (children != null)
                {
                    foreach (var child in children)
                    {
                        itemsToYield.Push(child);
                    }
                }

            }



        }
    }
}
