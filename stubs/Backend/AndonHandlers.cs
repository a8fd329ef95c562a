// Replacement of the maintenance server the app talks to: andon calls (raise, respond, lists),
// fault reports, measurements and the OEE box.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Backend
{
    static partial class Handlers
    {
        static void Andon(Dictionary<string, Func<Call, object>> r)
        {
            // The active calls: each equipment's newest call unless it set the equipment back to normal.
            r["tp/get_active_andon_calls"] = c =>
            {
                var active = c.S.List("equipment").Select(e => c.S.Last("andon_calls", (string)e["id"]))
                    .Where(a => a != null && (string)a["andon_color_code"] != "1").ToList();
                var answer = new JObject { ["checksum"] = string.Join("-", active.Select(a => $"{a["id"]}.{a["responses"].Count()}")) };
                foreach (var a in active) answer[(string)a["id"]] = CallJson(c.S, a);
                return answer;
            };
            r["tp/get_andon_calls"] = c => c.Grid(c.S.List("andon_calls").Where(a => (string)a["equipment_id"] == c["eq_id"]), a => Call.Cell(a,
                (string)a["id"], (string)a["andon_color_code"], (string)a["created"], (string)a["sender"], c.S.UserName((string)a["target_user_id"]),
                c.S.Name("teams", (string)a["target_team_id"]), (string)a["message"], "",
                (string)c.S.List("fault_reports").LastOrDefault(f => (string)f["andon_call_ref"] == (string)a["id"])?["id"] ?? "",
                a["responses"].Count().ToString()));
            r["tp/get_last_andon_call"] = c => c.S.Last("andon_calls", c["equipment_id"]) is JObject a ? CallJson(c.S, a) : JValue.CreateNull();
            r["tp/get_andon_call"] = c => c.S.Find("andon_calls", c["andon_call_id"]) is JObject a ? CallJson(c.S, a) : new JArray();
            r["tp/make_andon_call"] = c =>
            {
                var eq = c.S.Find("equipment", c["equipment_id"]);
                if (eq == null) return "0";
                var call = c.S.Add("andon_calls", new JObject
                {
                    ["equipment_id"] = eq["id"], ["andon_color_code"] = c["andon_color_code"], ["message"] = c["message"] ?? "", ["sender"] = c["sender"] ?? "",
                    ["target_user_id"] = c["target_user_id"] ?? "", ["target_team_id"] = c["target_team_id"] ?? "", ["created"] = State.Now,
                    ["created_by"] = c.UserId, ["responses"] = new JArray(),
                });
                eq["state"] = c["andon_color_code"];
                if (c["andon_color_code"] != "1")
                    c.S.Push(c.S.Targets((string)call["target_user_id"], (string)call["target_team_id"]), $"Andon: {eq["name"]} - {call["message"]} ({call["sender"]})", (string)call["id"]);
                return "1";
            };
            r["tp/respond_to_andoncall"] = c => Respond(c, c.S.Find("andon_calls", c["andoncall_id"]));

            r["tp/submit_fault_report"] = c =>
            {
                var report = new JObject();
                foreach (var field in new[] { "equipment_id", "andon_call_ref", "so_ref", "fault_group_id", "fault_type_id", "fault_loc_id", "reason_id",
                    "consequence_id", "fault_time", "fault_duration", "notes", "reported_by", "create_kaizen" })
                    report[field] = c[field] ?? "";
                if (c.Date("fault_time") is DateTime t) report["fault_time"] = State.Time(t);
                report["created"] = State.Now;
                report["created_by"] = c.UserId;
                c.S.Add("fault_reports", report);
                return "1";
            };
            r["tp/get_fault_report"] = c =>
            {
                var report = (JObject)c.S.Find("fault_reports", c["id"])?.DeepClone() ?? new JObject();
                if (report.HasValues) report["domain_id"] = c.S.Domain;
                return report;
            };
            r["tp/get_faults"] = c => c.Grid(c.S.List("fault_reports").Where(f => (string)f["equipment_id"] == c["id"]), f => Call.Cell(f,
                (string)f["id"], (string)f["created"], c.S.FaultName("faultrptgroup", (string)f["fault_group_id"]),
                c.S.FaultName("faulttype", (string)f["fault_type_id"]), c.S.FaultName("faultlocation", (string)f["fault_loc_id"]),
                c.S.FaultName("faultrptreason", (string)f["reason_id"]), (string)f["notes"], (string)f["so_ref"],
                c.S.FaultName("faultrptconsequence", (string)f["consequence_id"])));
            r["rpt/get_rpt_faults_by_group"] = c => new JObject
            {
                ["data"] = new JArray(c.S.List("fault_reports").Where(f => (string)f["equipment_id"] == c["node_id"]).GroupBy(f => (string)f["fault_group_id"])
                    .Select(g => new JArray(c.S.FaultName("faultrptgroup", g.Key), g.Count().ToString()))),
            };
            // Availability over the period: the share of time not lost to the equipment's reported faults.
            r["rpt/get_oee"] = c =>
            {
                var days = int.TryParse(c["days"], out var d) && d > 0 ? d : 30;
                var since = State.Time(DateTime.Now.AddDays(-days));
                var lost = c.S.List("fault_reports").Where(f => (string)f["equipment_id"] == c["node_id"] && string.CompareOrdinal((string)f["fault_time"], since) >= 0)
                    .Sum(f => State.Number((string)f["fault_duration"]) ?? 0);
                return new JObject { ["value"] = Math.Max(0, 100 - lost * 100 / (days * 24 * 60)).ToString("0.0", CultureInfo.InvariantCulture), ["unit"] = "%" };
            };

            r["tp/get_active_measurements"] = c =>
            {
                var since = State.Time(DateTime.Now.AddDays(-(int.TryParse(c["days"], out var d) ? d : 7)));
                var values = Measurements(c.S, c["eq_id"], null).Where(m => string.CompareOrdinal((string)m["effective_datetime"], since) >= 0).ToList();
                return new JArray(c.S.Types("measurementtype").Select(t => values.LastOrDefault(m => (string)m["measurement_type_id"] == (string)t["types_id"]))
                    .Where(m => m != null).Select(m => new JObject
                    {
                        ["measurement_type_id"] = m["measurement_type_id"], ["measurement_type_name"] = c.S.TypeName("measurementtype", (string)m["measurement_type_id"]),
                        ["value"] = m["value"],
                    }));
            };
            r["tp/get_last_measurement"] = c => Measurements(c.S, c["eq_id"], c["measurement_type_id"]).LastOrDefault() is JObject m ? new JObject
            {
                ["id"] = m["id"], ["value"] = m["value"], ["unit"] = Unit(c.S, m), ["type"] = c.S.TypeName("measurementtype", (string)m["measurement_type_id"]),
                ["time"] = m["effective_datetime"],
            } : new JObject();
            r["tp/get_measurements"] = c => c.Grid(Measurements(c.S, c["eq_id"], c["measurement_type_id"]), m => Call.Cell(m,
                (string)m["id"], (string)m["state"], c.S.Name("equipment", (string)m["equipment_id"]), c.S.TypeName("measurementtype", (string)m["measurement_type_id"]),
                (string)m["value"], (string)m["notes"], Unit(c.S, m), (string)m["effective_datetime"], c.S.UserName((string)m["created_by"])));
            r["rpt/get_measurements_chart_data"] = c =>
            {
                var from = State.Time(c.Date("start_date") ?? DateTime.MinValue);
                var to = State.Time(c.Date("end_date") ?? DateTime.MaxValue);
                var points = Measurements(c.S, c["eq_id"], c["measurement_type_id"])
                    .Where(m => string.CompareOrdinal((string)m["effective_datetime"], from) >= 0 && string.CompareOrdinal((string)m["effective_datetime"], to) <= 0)
                    .Select(m => DateTime.Parse((string)m["effective_datetime"], CultureInfo.InvariantCulture).ToString("yyyy,MM,dd,HH,mm,ss,", CultureInfo.InvariantCulture)
                        + State.Number((string)m["value"])?.ToString(CultureInfo.InvariantCulture));
                return new JObject { ["series"] = new JObject { ["data"] = new JArray { new JArray(points) } } };
            };
        }

        static JObject CallJson(State s, JObject a)
        {
            var responses = a["responses"].Children<JObject>().Select(x => new JObject
            {
                ["user_id"] = x["user_id"], ["user"] = s.UserName((string)x["user_id"]), ["message"] = x["message"], ["created"] = x["created"],
            }).ToList();
            return new JObject
            {
                ["id"] = a["id"], ["equipment_id"] = a["equipment_id"], ["equipment_name"] = s.Name("equipment", (string)a["equipment_id"]),
                ["domain_id"] = s.Domain, ["andon_color_code"] = a["andon_color_code"], ["andon_status_desc"] = "", ["message"] = a["message"],
                ["target_team_id"] = a["target_team_id"], ["target_user_id"] = a["target_user_id"], ["target_team"] = s.Name("teams", (string)a["target_team_id"]),
                ["target_user"] = s.UserName((string)a["target_user_id"]), ["sender"] = a["sender"], ["created"] = a["created"], ["created_by"] = a["created_by"],
                ["created_date"] = a["created"], ["problem_id"] = "", ["txtfld1"] = responses.FirstOrDefault()?["user"] ?? "", ["total"] = "",
                // null while nobody has answered: the client shows the call as open.
                ["responses"] = responses.Count == 0 ? JValue.CreateNull() : new JArray(responses),
            };
        }

        /// <summary>Adds the session user's answer to an andon call or a logistics request.</summary>
        static string Respond(Call c, JObject item)
        {
            if (item == null) return "0";
            var responses = (JArray)item["responses"];
            responses.Add(new JObject
            {
                ["id"] = (c.S.List("andon_calls").Concat(c.S.List("logistics")).SelectMany(o => o["responses"].Select(x => long.Parse((string)x["id"]))).DefaultIfEmpty(0).Max() + 1).ToString(),
                ["user_id"] = c.UserId, ["message"] = c["message"] ?? "", ["created"] = State.Now,
            });
            return "1";
        }

        /// <summary>An equipment's measurements (of one type, unless null), oldest first.</summary>
        static IEnumerable<JObject> Measurements(State s, string eqId, string typeId) => s.List("measurements")
            .Where(m => (string)m["equipment_id"] == eqId && (typeId == null || (string)m["measurement_type_id"] == typeId))
            .OrderBy(m => (string)m["effective_datetime"]);

        static string Unit(State s, JObject m) =>
            (string)s.Types("measurementtype").FirstOrDefault(t => (string)t["types_id"] == (string)m["measurement_type_id"])?["unit_name"] ?? "";
    }
}
