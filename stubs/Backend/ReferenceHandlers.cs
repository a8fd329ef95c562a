// Replacement of the maintenance server the app talks to: login, sign-up, the reference data the
// app loads after login (organisations, tree, types, fault lists, teams, users, currencies,
// suppliers) and the device's push registration.
using Newtonsoft.Json.Linq;

namespace Backend
{
    static partial class Handlers
    {
        static void Reference(Dictionary<string, Func<Call, object>> r)
        {
            r["auth/login"] = c =>
            {
                var user = c.S.List("users").FirstOrDefault(u =>
                    ((string)u["email"] == c["login"] || (string)u["userName"] == c["login"]) && (string)u["password"] == c["password"]);
                if (user == null) return Results.Text("0", statusCode: 401);
                var sid = Guid.NewGuid().ToString("N");
                c.S.Sessions[sid] = (string)user["userId"];
                c.Http.Response.Cookies.Append("sid", sid, new CookieOptions { Path = "/", HttpOnly = true });
                var answer = (JObject)user.DeepClone();
                answer.Remove("password");
                answer.Remove("modules");
                answer["userDomain"] = c.S.Domain;
                answer["Acl_mod"] = new JArray(((JObject)user["modules"]).Properties().Select(m => new JObject
                {
                    ["domain_id"] = c.S.Domain, ["module"] = m.Name, ["user_id"] = user["userId"], ["active"] = m.Value,
                }));
                answer["Acl_func"] = new JArray();
                answer["Acl_sam"] = new JArray();
                return answer;
            };
            r["auth/signup_check"] = c =>
                c.S.List("users").Concat(c.S.List("signups")).Any(u => (string)u["email"] == c["value"]) ? "0" : "1";
            r["auth/sign_up"] = c =>
            {
                ((JArray)c.S.Data["signups"]).Add(new JObject { ["acc_name"] = c["acc_name"], ["email"] = c["email"], ["src"] = c["src"], ["created"] = State.Now });
                return "1";
            };

            r["tp/get_organisations"] = c => new JArray(c.S.List("organisations").Select(o =>
            {
                var parent = c.S.Find("organisations", (string)o["parent"]);
                return new JObject
                {
                    ["id"] = o["id"], ["domain_id"] = c.S.Domain, ["level"] = c.S.Level(o).ToString(), ["name"] = o["name"],
                    ["parent_organisation_id"] = o["parent"], ["active"] = "1", ["show_in_supplier_dd"] = o["supplier"] != null ? "1" : "0",
                    ["parent_organization_name"] = parent?["name"] ?? "", ["org_type_name"] = o["supplier"] ?? (o["ext_domain"] != null ? "customer" : "internal"),
                };
            }));
            r["tp/get_treeview"] = c => new JArray(TreeNode(c.S, c.S.List("organisations").First(o => (string)o["parent"] == "" && o["supplier"] == null)));
            r["tp/get_types"] = c => new JArray(c.S.List("types").Select(t => TypeJson(c.S, t)));
            r["tp/get_types_and_descriptions"] = c => new JArray(c.S.Types(c["category"]).Select(t => TypeJson(c.S, t)));
            r["tp/get_dropdown_list"] = c =>
            {
                var lists = new JObject();
                foreach (var list in ((JObject)c.S.Data["dropdown"]).Properties())
                    lists[list.Name] = new JArray(((JObject)list.Value).Properties().Select(e => new JObject { ["category"] = list.Name, ["id"] = e.Name, ["name"] = e.Value }));
                lists["faultrptreason"] = new JArray(c.S.Types("faultrptreason").Select(t => new JObject
                {
                    ["category"] = "faultrptreason", ["id"] = t["types_id"], ["name"] = t["typeDescription"],
                }));
                return lists;
            };
            r["tp/get_teams"] = c => new JArray(c.S.List("teams").Select(t => new JObject
            {
                ["id"] = t["id"], ["name"] = t["name"], ["organisationId"] = t["organisation_id"], ["domainId"] = c.S.Domain,
                ["active"] = "1", ["organisationName"] = c.S.Name("organisations", (string)t["organisation_id"]),
            }));
            r["tp/get_team_members"] = c => UsersJson(c.S, c.S.Find("teams", c["id"])?["members"]?.Values<string>() ?? Enumerable.Empty<string>());
            r["tp/get_users_by_org_deep"] = c =>
            {
                var orgs = c.S.SubTree(c["org_id"]);
                return UsersJson(c.S, c.S.List("users").Where(u => orgs.Contains((string)u["organisationId"])).Select(u => (string)u["userId"]));
            };
            r["tp/get_currencies"] = c => new JArray(c.S.Data["currencies"].Values<string>().Select(code => new JObject { ["currency"] = code }));
            r["tp/get_part_suppliers"] = c => new JArray(c.S.List("organisations").Where(o => (string)o["supplier"] == "part").Select(o => new JObject
            {
                ["id"] = o["id"], ["name"] = o["name"], ["domainId"] = c.S.Domain, ["active"] = "1",
            }));
            r["tp/get_supplier_organisations"] = c => new JArray(c.S.List("organisations")
                .Where(o => (string)o["supplier"] == c["supplier_type"]).Select(o => new JObject { ["id"] = o["id"], ["name"] = o["name"] }));

            // The device's push registration: one entry per registration id, the newest user owning it.
            r["tp/update_user_params"] = c =>
            {
                var regId = c["user_params[reg_id]"];
                var registrations = (JArray)c.S.Data["push_registrations"];
                if (string.IsNullOrEmpty(regId)) return "0";
                foreach (var old in registrations.Children<JObject>().Where(d => (string)d["reg_id"] == regId).ToList()) old.Remove();
                registrations.Add(new JObject
                {
                    ["user_id"] = c.UserId, ["mobile_platform"] = c["user_params[mobile_platform]"], ["reg_id"] = regId, ["updated"] = State.Now,
                });
                return "1";
            };
        }

        /// <summary>A jsTree node of the organisation with its children below it.</summary>
        static JObject TreeNode(State s, JObject org)
        {
            var parent = (string)org["parent"];
            return new JObject
            {
                ["li_attr"] = new JObject
                {
                    ["id"] = "org_" + org["id"], ["did"] = s.Domain, ["node_id"] = org["id"], ["node_type_id"] = org["node_type_id"] ?? "1",
                    ["name"] = org["name"], ["type"] = "org", ["class"] = "", ["parent"] = parent == "" ? "false" : parent,
                    ["parent_type"] = parent == "" ? "" : "org", ["sub_type"] = org["sub_type"] ?? "", ["level"] = s.Level(org).ToString(),
                    ["ext_domain"] = org["ext_domain"] ?? "0",
                },
                ["state"] = new JObject { ["opened"] = parent == "", ["selected"] = false },
                ["children"] = new JArray(s.List("organisations").Where(o => (string)o["parent"] == (string)org["id"]).Select(o => TreeNode(s, o))),
            };
        }

        static JObject TypeJson(State s, JObject type)
        {
            var answer = (JObject)type.DeepClone();
            answer.AddFirst(new JProperty("id", type["types_id"]));
            answer["domain_id"] = s.Domain;
            answer["active"] = "1";
            answer["sort_order"] = (s.Types((string)type["category"]).ToList().IndexOf(type) + 1).ToString();
            answer["description_en"] = type["typeDescription"];
            return answer;
        }

        static JArray UsersJson(State s, IEnumerable<string> ids) => new JArray(ids.Select(s.User).Where(u => u != null).Select(u => new JObject
        {
            ["user_id"] = u["userId"], ["userName"] = u["userName"], ["first_name"] = u["first_name"], ["last_name"] = u["last_name"], ["email"] = u["email"],
        }));
    }
}
