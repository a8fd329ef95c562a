// Replacement of the maintenance server the app talks to: the server's state, held in memory and
// loaded at start from data.json beside it. Entities are kept as the JSON objects of the seed;
// every answer is computed from them and every write changes them.
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public class State
    {
        public readonly JObject Data;
        public readonly Dictionary<string, string> Sessions = new Dictionary<string, string>();

        /// <summary>
        /// Seed times are written relative to the start, "now-5m" (minutes, hours, days) for a
        /// timestamp and "today-1d" for a date, so the seed stays recent whenever it is loaded.
        /// </summary>
        public State(string path)
        {
            var text = Regex.Replace(File.ReadAllText(path), "\"(now|today)([+-]\\d+)([mhd])\"", m =>
            {
                var n = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
                var unit = m.Groups[3].Value;
                var t = DateTime.Now.Add(unit == "m" ? TimeSpan.FromMinutes(n) : unit == "h" ? TimeSpan.FromHours(n) : TimeSpan.FromDays(n));
                return "\"" + (m.Groups[1].Value == "now" ? Time(t) : t.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)) + "\"";
            });
            Data = JObject.Parse(text);
        }

        public static string Time(DateTime t) => t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        public static string Now => Time(DateTime.Now);

        public string Domain => (string)Data["domain_id"];

        public IEnumerable<JObject> List(string name) => ((JArray)Data[name]).Children<JObject>();

        public JObject Find(string list, string id) => List(list).FirstOrDefault(o => (string)o["id"] == id);

        public JObject Add(string list, JObject item)
        {
            item.AddFirst(new JProperty("id", (List(list).Select(o => long.Parse((string)o["id"])).DefaultIfEmpty(0).Max() + 1).ToString()));
            ((JArray)Data[list]).Add(item);
            return item;
        }

        public JObject User(string id) => List("users").FirstOrDefault(u => (string)u["userId"] == id);

        public string UserName(string id) => (string)User(id)?["userName"] ?? "";

        public string Name(string list, string id) => (string)Find(list, id)?["name"] ?? "";

        public IEnumerable<JObject> Types(string category) => List("types").Where(t => (string)t["category"] == category);

        public string TypeName(string category, string typesId) =>
            (string)Types(category).FirstOrDefault(t => (string)t["types_id"] == typesId)?["typeDescription"] ?? "";

        /// <summary>Name of a fault drop-down entry; reasons are the faultrptreason types.</summary>
        public string FaultName(string category, string id) =>
            category == "faultrptreason" ? TypeName(category, id) : (string)Data["dropdown"][category]?[id ?? ""] ?? "";

        /// <summary>The organisation and all organisations below it.</summary>
        public List<string> SubTree(string orgId)
        {
            var ids = new List<string>();
            if (Find("organisations", orgId) == null) return ids;
            ids.Add(orgId);
            for (var i = 0; i < ids.Count; i++)
                ids.AddRange(List("organisations").Where(o => (string)o["parent"] == ids[i]).Select(o => (string)o["id"]));
            return ids;
        }

        public int Level(JObject org)
        {
            var level = 0;
            for (var p = Find("organisations", (string)org["parent"]); p != null; p = Find("organisations", (string)p["parent"])) level++;
            return level;
        }

        /// <summary>The newest item of a list that belongs to the equipment.</summary>
        public JObject Last(string list, string eqId) =>
            List(list).Where(o => (string)o["equipment_id"] == eqId).OrderBy(o => long.Parse((string)o["id"])).LastOrDefault();

        /// <summary>The target user, or every member of the target team.</summary>
        public IEnumerable<string> Targets(string userId, string teamId) =>
            !string.IsNullOrEmpty(userId) ? new[] { userId } : Find("teams", teamId)?["members"]?.Values<string>() ?? Enumerable.Empty<string>();

        /// <summary>
        /// Prints the push the real server would send through the push service to each registered
        /// device of the users; delivering it is the device's part.
        /// </summary>
        public void Push(IEnumerable<string> userIds, string message, string callId)
        {
            foreach (var userId in userIds)
            {
                var devices = List("push_registrations").Where(r => (string)r["user_id"] == userId).ToList();
                if (devices.Count == 0) Console.WriteLine($"push: {UserName(userId)} has no registered device (message=\"{message}\" andon_call_id={callId})");
                foreach (var d in devices)
                    Console.WriteLine($"push: to {d["mobile_platform"]} {d["reg_id"]} ({UserName(userId)}) message=\"{message}\" andon_call_id={callId}");
            }
        }

        /// <summary>Decimal text as typed on the phone ("2,5" or "2.5").</summary>
        public static decimal? Number(string s) =>
            decimal.TryParse(s?.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var v) ? v : null;

        /// <summary>Quantity times unit price, or "N/A" without a price.</summary>
        public static string Product(string qty, string price) =>
            Number(qty) is decimal q && Number(price) is decimal p ? (q * p).ToString("0.##", CultureInfo.InvariantCulture) : "N/A";
    }
}
