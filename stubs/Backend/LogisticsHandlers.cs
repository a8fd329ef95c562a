// Replacement of the maintenance server the app talks to: logistics requests (list, send, respond,
// move to the next status).
using Newtonsoft.Json.Linq;

namespace Backend
{
    static partial class Handlers
    {
        static void Logistics(Dictionary<string, Func<Call, object>> r)
        {
            r["tp/get_logistics_reqs"] = c => c.Grid(c.S.List("logistics").Where(l => (string)l["equipment_id"] == c["eq_id"]), l =>
            {
                var next = NextStatus(c.S, (string)l["status_id"]);
                return Call.Cell(l, (string)l["id"], (string)l["logreq_color_code"], (string)l["created"], c.S.TypeName("logreqstatus", (string)l["status_id"]),
                    (string)next?["typeDescription"], c.S.TypeName("logreqtype", (string)l["request_type_id"]), (string)l["message"],
                    l["responses"].Count().ToString(), c.S.UserName((string)l["target_user_id"]) is var user && user != "" ? user : c.S.Name("teams", (string)l["target_team_id"]),
                    (string)l["sender"], (string)next?["types_id"]);
            });
            r["tp/get_last_logistics_req"] = c => c.S.Last("logistics", c["equipment_id"]) is JObject l ? LogisticsJson(c.S, l) : new JObject();
            r["tp/get_logistics_req"] = c => c.S.Find("logistics", c["logreq_id"]) is JObject l ? LogisticsJson(c.S, l) : new JObject();
            r["tp/make_logs_request"] = c =>
            {
                var eq = c.S.Find("equipment", c["equipment_id"]);
                if (eq == null) return "0";
                var request = c.S.Add("logistics", new JObject
                {
                    ["equipment_id"] = eq["id"], ["logreq_color_code"] = c["logs_color_code"], ["request_type_id"] = c["request_type"], ["message"] = c["message"] ?? "",
                    ["sender"] = c["sender"] ?? "", ["target_user_id"] = c["target_user_id"] ?? "", ["target_team_id"] = c["target_team_id"] ?? "",
                    ["status_id"] = c.S.Types("logreqstatus").First()["types_id"], ["created"] = State.Now, ["created_by"] = c.UserId, ["responses"] = new JArray(),
                });
                c.S.Push(c.S.Targets((string)request["target_user_id"], (string)request["target_team_id"]), $"Logistiikkakutsu: {eq["name"]} - {request["message"]}", (string)request["id"]);
                return "1";
            };
            r["tp/update_field_logreq"] = c => SetField(c, c.S.Find("logistics", c["logreq_id"]), c["field"]);
            r["tp/respond_to_logistics_req"] = c => Respond(c, c.S.Find("logistics", c["logreq_id"]));
        }

        /// <summary>The status after this one in the logreqstatus list; null for the last.</summary>
        static JObject NextStatus(State s, string statusId) =>
            s.Types("logreqstatus").SkipWhile(t => (string)t["types_id"] != statusId).Skip(1).FirstOrDefault();

        static JObject LogisticsJson(State s, JObject l) => new JObject
        {
            ["id"] = l["id"], ["equipment_id"] = l["equipment_id"], ["sender"] = l["sender"], ["target_user"] = s.UserName((string)l["target_user_id"]),
            ["target_team"] = s.Name("teams", (string)l["target_team_id"]), ["target_user_id"] = l["target_user_id"], ["target_team_id"] = l["target_team_id"],
            ["message"] = l["message"], ["request_type"] = s.TypeName("logreqtype", (string)l["request_type_id"]), ["request_type_id"] = l["request_type_id"],
            ["created"] = l["created"], ["created_by"] = l["created_by"], ["modified"] = l["modified"] ?? "", ["modified_by"] = l["modified_by"] ?? "",
            ["status"] = s.TypeName("logreqstatus", (string)l["status_id"]), ["status_id"] = l["status_id"], ["logreq_color_code"] = l["logreq_color_code"],
            // null without answers: the client shows "no responses yet" (an empty list would break its box).
            ["responses"] = l["responses"].Any() ? new JArray(l["responses"].Select(x => new JObject
            {
                ["user_id"] = x["user_id"], ["user"] = s.UserName((string)x["user_id"]), ["message"] = x["message"], ["created"] = x["created"],
            })) : JValue.CreateNull(),
        };
    }
}
