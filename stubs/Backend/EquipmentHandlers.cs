// Replacement of the maintenance server the app talks to: equipment (lists, details, the apps that
// open its tabs) and files (lists, upload, download).
using Newtonsoft.Json.Linq;

namespace Backend
{
    static partial class Handlers
    {
        static void Equipment(Dictionary<string, Func<Call, object>> r)
        {
            r["tp/get_equipment_by_org"] = c =>
            {
                var orgs = c["incl_child_orgs"] == "1" ? c.S.SubTree(c["org_id"]) : new List<string> { c["org_id"] };
                return new JArray(c.S.List("equipment").Where(e => orgs.Contains((string)e["organisation_id"])).Select(e =>
                {
                    var answer = EquipmentJson(c.S, e);
                    var call = c.S.Last("andon_calls", (string)e["id"]);
                    var responses = call?["responses"].Children<JObject>().Select(x => new JObject
                    {
                        ["id"] = x["id"], ["users_id"] = x["user_id"], ["user"] = c.S.UserName((string)x["user_id"]),
                        ["domain_id"] = c.S.Domain, ["created"] = x["created"], ["message"] = x["message"],
                    }).ToList();
                    // As a joined query gives it: an unanswered call has one response of nulls.
                    answer["andon_status"] = call == null ? "-1" : (JToken)new JObject
                    {
                        ["id"] = call["id"], ["andon_color_code"] = call["andon_color_code"], ["created"] = call["created"],
                        ["responses"] = responses.Count > 0 ? new JArray(responses) : JArray.Parse(
                            "[{\"id\":null,\"users_id\":null,\"user\":null,\"domain_id\":null,\"created\":null,\"message\":null}]"),
                    };
                    return answer;
                }));
            };
            r["tp/get_equipment"] = c =>
            {
                var e = c.S.Find("equipment", c["eq_id"]);
                return e == null ? new JArray() : new JArray(EquipmentJson(c.S, e));
            };
            r["tp/get_eq_apps"] = c => new JArray(c.S.Find("equipment", c["eq_id"])?["apps"]?.Values<string>().Select((app, i) => new JObject
            {
                ["id"] = (i + 1).ToString(), ["domain_id"] = c.S.Domain, ["types_id"] = "", ["node_type"] = "eq", ["param_name"] = app,
            }) ?? Enumerable.Empty<JObject>());
            r["tp/get_no_of_files"] = c => Files(c.S, c["node_type"] + "-doc", c["node_id"]).Count().ToString();

            r["tp/get_files_jqg"] = c => c.Grid(Files(c.S, c["file_type"], c["ref_id"]), f => Call.Cell(f,
                (string)f["id"], FileUrl(c, f), (string)f["created"], (string)f["file_name"], (string)f["descr"]));
            r["uploads/do_upload"] = c =>
            {
                var file = c.Form?.Files.GetFile("files[]");
                var name = string.IsNullOrEmpty(c["file_name"]) ? file?.FileName : c["file_name"];
                if (file == null) return new JObject { ["files"] = new JArray(new JObject { ["name"] = name, ["error"] = "No file" }) };
                using var bytes = new MemoryStream();
                file.CopyTo(bytes);
                var stored = c.S.Add("files", new JObject
                {
                    ["file_type"] = c["file_type"], ["ref_id"] = c["ref_id"], ["file_name"] = name, ["descr"] = c["descr"] ?? "",
                    ["mime"] = file.ContentType, ["created"] = State.Now, ["created_by"] = c.UserId, ["content"] = Convert.ToBase64String(bytes.ToArray()),
                });
                return new JObject
                {
                    ["files"] = new JArray(new JObject { ["name"] = name, ["size"] = bytes.Length.ToString(), ["url"] = FileUrl(c, stored), ["id"] = stored["id"] }),
                };
            };
            // files/<id>/<name>: readable without a session, as the client fetches it without cookies.
            r["files"] = c =>
            {
                var f = c.S.Find("files", c.Http.Request.Path.Value.Split('/')[2]);
                return f == null ? Results.NotFound()
                    : Results.Bytes(Convert.FromBase64String((string)f["content"]), string.IsNullOrEmpty((string)f["mime"]) ? "application/octet-stream" : (string)f["mime"]);
            };
        }

        static JObject EquipmentJson(State s, JObject e)
        {
            var id = (string)e["id"];
            var logistics = s.Last("logistics", id);
            return new JObject
            {
                ["id"] = id, ["name"] = e["name"], ["state"] = e["state"], ["organisation_id"] = e["organisation_id"],
                ["organisation_name"] = s.Name("organisations", (string)e["organisation_id"]), ["eq_type"] = e["eq_type"],
                ["eq_type_name"] = e["eq_type_name"], ["eq_number"] = e["eq_number"], ["install_date"] = e["install_date"],
                ["domain_id"] = s.Domain, ["deleted"] = "0",
                ["open_jobs"] = s.List("jobs").Count(j => (string)j["equipment_id"] == id && (string)j["status_id"] != "11").ToString(),
                ["logreq_status"] = logistics == null || NextStatus(s, (string)logistics["status_id"]) == null ? "" : logistics["status_id"],
            };
        }

        static IEnumerable<JObject> Files(State s, string fileType, string refId) =>
            s.List("files").Where(f => (string)f["file_type"] == fileType && (string)f["ref_id"] == refId);

        static string FileUrl(Call c, JObject f) => $"{c.BaseUrl}/files/{f["id"]}/{Uri.EscapeDataString((string)f["file_name"] ?? "")}";
    }
}
