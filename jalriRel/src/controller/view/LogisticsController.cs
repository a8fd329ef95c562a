/*
 * Wraps the logistics-request endpoints of the backend: each async method builds a list of form
 * pairs and runs a blocking BackendManager call inside Task.Run. The request URL is rebuilt on
 * every call from the credentials handler's current URL, the "/tp/" segment and an endpoint
 * constant. The three read methods pass the response text to one shared GaltaZoDataParser. They
 * swallow parse exceptions and fall back to an empty list, null or an empty item. The three write
 * methods return nothing and let failures fault their task. GetPriorityById maps priority codes to
 * display words.
 */
using System;
using System.Collections.Generic;
using jalriRel.datamodel;
using jalriRel.dataproxy;
using jalriRel.Dataproxy;
using System.Threading.Tasks;

namespace jalriRel.controller.view
{
    public class LogisticsController
    {
        /// <summary>
        /// Path segment placed between the base URL from GetUrl and every endpoint name below.
        /// </summary>
        private const string Url = "/tp/";
        private const string GetLogisticsUrl = "get_logistics_reqs";
        private const string UpdateLogisticsUrl = "update_field_logreq";
        private const string MakeLogsRequestUrl = "make_logs_request";
        private const string RespondToLogisticsReqUrl = "respond_to_logistics_req";
        private const string GetLastLogisticsReqUrl = "get_last_logistics_req";
        private const string GetLogisticsRequestByIdUrl = "get_logistics_req";

        private GaltaZoDataParser _parser;
        /// <summary>
        /// GetUrl is read on every request rather than stored, so a URL saved later through SaveUrl
        /// applies to the next call.
        /// </summary>
        private ICredentialsHandler _credentialsHandler;

        /// <summary>
        /// Rejects a null handler up front, so no method needs a null check before GetUrl. The
        /// parser is created once here and used by all three read methods.
        /// </summary>
        public LogisticsController(ICredentialsHandler credentialsHandler)
        {
            if (credentialsHandler == null)
            {
                throw new ArgumentNullException("credentialsHandler");
            }
            this._credentialsHandler = credentialsHandler;
            _parser = new GaltaZoDataParser();
        }

        /// <summary>
        /// Maps a priority code to its label: "0" gives "Urgent" and "2" gives "Normal". Any other
        /// code, including "1" or null, gives an empty string.
        /// </summary>
        public string GetPriorityById(string id)
        {
            switch (id)
            {
                case "0":
                    return "Urgent";
                case "2":
                    return "Normal";
                default:
                    return "";
            }
        }

        public async Task<List<GaltaZoLogistic>> GetLogisticsAsync(string eqId, string page, string limit)
        {
            // Task.Run moves the blocking DoRequest off the caller's thread. Anything DoRequest
            // throws still faults the task, because only the parse step is guarded.
            return await Task.Run(() =>
            {
                // page and limit pass through unchanged as strings, while sidx and sord ask for
                // results sorted by id, descending.
                var parameters = new List<KeyValuePair<string, string>>()
                {
                   new KeyValuePair<string, string>("eq_id", eqId),
                   new KeyValuePair<string, string>("limit", limit),
                   new KeyValuePair<string, string>("rows", "1"),
                   new KeyValuePair<string, string>("sidx", "id"),
                   new KeyValuePair<string, string>("sord", "desc"),
                   new KeyValuePair<string, string>("page", page)
                };

                // If GetUrl returns B, the request goes to B + "/tp/get_logistics_reqs". The three
                // true flags are passed to DoRequest as they are.
                String response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + GetLogisticsUrl, parameters, true, true, true);
                List<GaltaZoLogistic> list = new List<GaltaZoLogistic>();

                try
                {
                    // Any exception from parsing is swallowed, so a bad or missing response yields
                    // the empty list created above instead of a fault.
                    list = _parser.ParseLogisticsData(response);
                }
                catch (Exception e)
                {

                }
                return list;
            });
        }


        public async Task<GaltaZoLogistic> GetLastLogisticsReqAsync(string eqId)
        {
            return await Task.Run(() =>
            {
                var parameters = new List<KeyValuePair<string, string>>()
                {
                   new KeyValuePair<string, string>("equipment_id", eqId)
                };

                String response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + GetLastLogisticsReqUrl, parameters, true, true, true);
                try
                {
                    return _parser.ParseLastLogisticsData(response);
                }
                catch (Exception e)
                {

                }
                // Reached only when parsing throws, so callers of this method must handle null,
                // unlike GetLogisticsAsync's empty list.
                return null;
            });
        }

        public async Task<GaltaZoLogistic> GetLogisticsReqByIdAsync(string id)
        {
            return await Task.Run(() =>
            {
                var parameters = new List<KeyValuePair<string, string>>()
                {
                   new KeyValuePair<string, string>("logreq_id", id)
                };

                String response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + GetLogisticsRequestByIdUrl, parameters, true, true, true);
                // Uses the same parser as GetLastLogisticsReqAsync but falls back to this new,
                // empty GaltaZoLogistic instead of null, so callers always get an object when
                // parsing fails.
                GaltaZoLogistic item = new GaltaZoLogistic();
                try
                {
                    item = _parser.ParseLastLogisticsData(response);
                }
                catch (Exception e)
                {

                }
                return item;
            });
        }


        /// <summary>
        /// All values are sent as given; a request that fails or gets no answer fails the task.
        /// </summary>
        public async Task MakeLogisticsRequestAsync(string eqId, string colorCode, string message, string targetTeamId, string targetUserId, string sender, string reqType)
        {
            await Task.Run(() =>
            {
                var parameters = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("equipment_id", eqId),
                    new KeyValuePair<string, string>("logs_color_code", colorCode),
                    new KeyValuePair<string, string>("message", message),
                    new KeyValuePair<string, string>("target_team_id", targetTeamId),
                    new KeyValuePair<string, string>("target_user_id", targetUserId),
                    new KeyValuePair<string, string>("sender", sender),
                    new KeyValuePair<string, string>("request_type", reqType)
                };

                String response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + MakeLogsRequestUrl, parameters, true, true, true);
                // DoRequest answers null when the server could not be reached.
                if (response == null)
                {
                    // Only a null response counts as failure; any non-null text, whatever it
                    // contains, completes the task normally.
                    throw new Exception("No answer to " + MakeLogsRequestUrl);
                }
            });
        }

        /// <summary>
        /// Changes only the status field of one request, named through the "field" and "value"
        /// pair; a request that fails or gets no answer fails the task.
        /// </summary>
        public async Task UpdateLogisticsCallStatusAsync(string callId, string statusId)
        {
            await Task.Run(() =>
            {
                // Example: callId "17" and statusId "3" send field=status_id, value=3 and
                // logreq_id=17.
                var parameters = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("field", "status_id"),
                    new KeyValuePair<string, string>("value", statusId),
                    new KeyValuePair<string, string>("logreq_id", callId)
                };

                String response = BackendManager.DoRequest(_credentialsHandler.GetUrl() + Url + UpdateLogisticsUrl, parameters, true, true, true);
                // Same null-only check as MakeLogisticsRequestAsync; a non-null response is
                // neither parsed nor inspected.
                if (response == null)
                {
                    throw new Exception("No answer to " + UpdateLogisticsUrl);
                }

            });
        }

        /// <summary>
        /// Sent through DoPostMessage rather than DoRequest, with "oper" set to "edit" and "id" to
        /// "0" alongside the request id; a failed post fails the task.
        /// </summary>
        public async Task RespondToLogisticsReqAsync(string callId, string message)
        {
            await Task.Run(() =>
            {
                var parameters = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("oper", "edit"),
                    new KeyValuePair<string, string>("id", "0"),
                    new KeyValuePair<string, string>("logreq_id", callId),
                    new KeyValuePair<string, string>("message", message)
                };

                // Nothing after this call looks at its outcome, so the task completes as soon as
                // DoPostMessage returns.
                BackendManager.DoPostMessage(_credentialsHandler.GetUrl() + Url + RespondToLogisticsReqUrl, parameters);

            });
        }
    }
}
