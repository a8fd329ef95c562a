// Replacement of the maintenance server the app talks to: jobs (service orders) and their work
// time, expenses and materials.
using Newtonsoft.Json.Linq;

namespace Backend
{
    static partial class Handlers
    {
        const string Completed = "11";

        static void Jobs(Dictionary<string, Func<Call, object>> r)
        {
            // Jobs of an organisation and those below it, or (user_admin) the jobs assigned to a user.
            r["rpt/get_rpt_so"] = c =>
            {
                var orgs = c.S.SubTree(c["id"]);
                var jobs = c.S.List("jobs").Where(j => c["status"] == null ? (string)j["status_id"] != Completed : (string)j["status_id"] == c["status"])
                    .Where(j => c["node_type"] == "user_admin" ? (string)j["users_id"] == c["id"] : orgs.Contains((string)j["organisation_id"]));
                return new JArray(c.Sorted(jobs).Select(j => JobJson(c.S, j)));
            };
            r["tp/get_jobs"] = c => c.Grid(
                c.S.List("jobs").Where(j => (string)j["equipment_id"] == c["node_id"] && (c["open_only"] != "1" || (string)j["status_id"] != Completed)),
                j => { var job = JobJson(c.S, j); return Call.Cell(j, (string)job["id"], (string)job["so_number"], (string)job["created"], (string)job["typeDesc"], (string)job["eqName"], (string)job["description"], (string)job["statusDesc"]); });
            r["tp/get_so_by_id"] = c => c.S.Find("jobs", c["so_id"]) is JObject j ? new JArray(JobJson(c.S, j)) : new JArray();
            r["rpt/get_rpt_openjobs"] = c =>
            {
                var chart = new JObject { ["data"] = new JArray(), ["colors"] = new JArray(), ["type"] = "pie", ["text"] = "Open jobs", ["name"] = "jobs" };
                foreach (var status in c.S.Types("sostatus").Where(t => (string)t["types_id"] != Completed))
                {
                    var count = c.S.List("jobs").Count(j => (string)j["equipment_id"] == c["node_id"] && (string)j["status_id"] == (string)status["types_id"]);
                    if (count == 0) continue;
                    ((JArray)chart["data"]).Add(new JArray(status["typeDescription"], count.ToString()));
                    ((JArray)chart["colors"]).Add(status["colour_code"]);
                }
                return chart;
            };
            r["tp/add_so"] = c =>
            {
                var eq = c.S.Find("equipment", c["equipment_id"]);
                var job = c.S.Add("jobs", new JObject
                {
                    ["name"] = c["name"], ["description"] = c["description"], ["equipment_id"] = c["equipment_id"],
                    ["organisation_id"] = string.IsNullOrEmpty(c["organisation_id"]) ? eq?["organisation_id"] : c["organisation_id"],
                    ["task_type_id"] = c["task_type_id"], ["priority"] = c["priority_id"], ["status_id"] = "115",
                    ["customer_ref_no"] = c["customer_ref_no"] ?? "", ["planned_start_date"] = c["planned_start"], ["planned_end_date"] = c["planned_end"],
                    ["prod_stop"] = c["prod_stop"], ["ordered_by"] = c["ordered_by"], ["users_id"] = c.UserId, ["created"] = State.Now, ["created_by"] = c.UserId,
                });
                return new JObject { ["so_id"] = job["id"], ["so_number"] = "SO-" + job["id"] };
            };
            r["tp/update_field_so"] = c => SetField(c, c.S.Find("jobs", c["so_id"]), c["field_name"]);

            r["tp/get_worktime"] = c => c.Grid(Of(c.S, "worktime", c["so_id"]), w =>
            {
                var answer = (JObject)w.DeepClone();
                var job = c.S.Find("jobs", (string)w["serviceorder_id"]);
                answer["user"] = c.S.UserName((string)w["user_id"]);
                answer["timeType"] = c.S.TypeName("worktimetype", (string)w["time_type"]);
                answer["created"] = w["work_date"];
                answer["creator_domain_id"] = c.S.Domain;
                answer["owner_org_id"] = job?["organisation_id"];
                answer["equipment_id"] = job?["equipment_id"];
                return answer;
            });
            r["tp/update_worktime"] = c => Write(c, "worktime", new JObject
            {
                ["user_id"] = c["user"] ?? c.UserId, ["activity_type"] = c["activity_type"], ["work_date"] = c["work_date"], ["duration"] = c["duration"],
                ["time_type"] = c["timeType"], ["chargeable"] = c["chargeable"] == "true" || c["chargeable"] == "1" ? "1" : "0", ["description"] = c["description"],
            });

            r["tp/get_exp"] = c => c.Grid(Of(c.S, "expenses", c["so_id"]), e =>
            {
                var answer = (JObject)e.DeepClone();
                answer["sum"] = State.Product((string)e["amount"], (string)e["unit_price"]);
                answer["expTypeName"] = c.S.TypeName("expensetype", (string)e["expense_type"]);
                answer["userName"] = c.S.UserName((string)e["created_by"]);
                answer["creator_domain_id"] = c.S.Domain;
                return answer;
            });
            r["tp/add_exp"] = c => Write(c, "expenses", new JObject
            {
                ["expense_type"] = c["exp_type"], ["description"] = c["description"], ["amount"] = c["amount"], ["unit_price"] = c["unit_price"] ?? "",
                ["currency"] = c["currency"], ["expense_date"] = c["exp_date"],
            });
            r["tp/update_expense"] = c => Write(c, "expenses", new JObject
            {
                ["expense_type"] = c["expTypeName"], ["description"] = c["description"], ["amount"] = c["amount"], ["unit_price"] = c["unit_price"] ?? "",
                ["currency"] = c["currency"], ["expense_date"] = c["expense_date"],
            });

            r["tp/get_mat"] = c => c.Grid(Of(c.S, "materials", c["so_id"]), m =>
            {
                var answer = (JObject)m.DeepClone();
                answer["total_price"] = State.Product((string)m["qty"], (string)m["unit_price"]);
                answer["unitDesc"] = c.S.TypeName("unit", (string)m["unit"]);
                answer["partSupplierName"] = c.S.Name("organisations", (string)m["part_supplier_id"]);
                answer["userName"] = c.S.UserName((string)m["created_by"]);
                answer["domain_id"] = c.S.Domain;
                answer["creator_domain_id"] = c.S.Domain;
                return answer;
            });
            r["tp/update_material"] = c => Write(c, "materials", new JObject
            {
                ["part_number"] = c["part_number"], ["description"] = c["description"], ["qty"] = c["qty"], ["unit"] = c["unitDesc"],
                ["unit_price"] = c["unit_price"] ?? "", ["currency"] = c["currency"], ["part_supplier_id"] = c["partSupplierName"] == "-1" ? "" : c["partSupplierName"],
            });
        }

        static IEnumerable<JObject> Of(State s, string list, string jobId) => s.List(list).Where(o => (string)o["serviceorder_id"] == jobId);

        /// <summary>oper=add adds a row to the job so_id; oper=edit changes the row id.</summary>
        static string Write(Call c, string list, JObject fields)
        {
            if (c["oper"] == "edit")
            {
                var row = c.S.Find(list, c["id"]);
                if (row == null) return "0";
                foreach (var field in fields.Properties().Where(f => (string)f.Value != null)) row[field.Name] = field.Value;
                row["modified"] = State.Now;
                row["modified_by"] = c.UserId;
                return "1";
            }
            if (c.S.Find("jobs", c["so_id"]) == null) return "0";
            fields.AddFirst(new JProperty("serviceorder_id", c["so_id"]));
            fields["created"] = State.Now;
            fields["created_by"] = c.UserId;
            c.S.Add(list, fields);
            return "1";
        }

        /// <summary>Sets one field of a job or logistics request to the parameter value.</summary>
        static string SetField(Call c, JObject item, string field)
        {
            if (item == null || string.IsNullOrEmpty(field)) return "0";
            item[field] = c["value"];
            item["modified"] = State.Now;
            item["modified_by"] = c.UserId;
            return "1";
        }

        static JObject JobJson(State s, JObject j)
        {
            var id = (string)j["id"];
            var eq = s.Find("equipment", (string)j["equipment_id"]);
            var org = s.Name("organisations", (string)j["organisation_id"]);
            var answer = (JObject)j.DeepClone();
            answer["so_number"] = "SO-" + id;
            answer["statusDesc"] = s.TypeName("sostatus", (string)j["status_id"]);
            answer["typeDesc"] = s.TypeName("tasktype", (string)j["task_type_id"]);
            answer["priorityDesc"] = s.TypeName("priority", (string)j["priority"]);
            answer["eqName"] = eq?["name"] ?? "";
            answer["organisation_name"] = org;
            answer["orgName"] = org;
            answer["eqOrgName"] = s.Name("organisations", (string)eq?["organisation_id"]);
            answer["assigned"] = j["users_id"];
            answer["staff_initials"] = s.User((string)j["users_id"])?["initials"] ?? "";
            answer["domain_id"] = s.Domain;
            answer["totalTime"] = Of(s, "worktime", id).Sum(w => State.Number((string)w["duration"]) ?? 0).ToString(System.Globalization.CultureInfo.InvariantCulture);
            answer["expenses"] = Of(s, "expenses", id).Count().ToString();
            answer["materials"] = Of(s, "materials", id).Count().ToString();
            answer["docs"] = Files(s, "so-doc", id).Count().ToString();
            answer["deleted"] = "0";
            answer["isLast"] = false;
            return answer;
        }
    }
}
