// Replacement of the maintenance server the app talks to (the real one is not to be had). It serves
// under /index.php what the client calls: /auth/*, /tp/*, /rpt/*, /uploads/do_upload and the
// uploaded files, answering from the state in State.cs. Start:
//   dotnet run --project stubs/Backend -- --urls http://127.0.0.1:5080
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public static class BackendServer
    {
        public static void Main(string[] args) => Build(args).Run();

        /// <summary>
        /// Starts the server on the url with a fresh state from data.json; with port 0 the bound
        /// address is read back from the returned application's Urls.
        /// </summary>
        public static WebApplication Start(string url)
        {
            var app = Build(new[] { "--urls", url });
            app.Start();
            return app;
        }

        static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();
            var state = new State(Path.Combine(AppContext.BaseDirectory, "data.json"));
            var routes = new Dictionary<string, Func<Call, object>>();
            Handlers.Map(routes);

            app.UsePathBase("/index.php");
            app.Run(async ctx =>
            {
                var path = ctx.Request.Path.Value?.Trim('/') ?? "";
                var key = path.StartsWith("files/") ? "files" : path;
                if (!routes.TryGetValue(key, out var handler))
                {
                    ctx.Response.StatusCode = 404;
                    return;
                }
                var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
                IResult result;
                lock (state)
                {
                    var call = new Call(ctx, state, form);
                    var open = key.StartsWith("auth/") || key == "files";
                    result = !open && call.User == null ? Results.Text("", statusCode: 401) : Reply(handler(call));
                }
                await result.ExecuteAsync(ctx);
            });
            return app;
        }

        static IResult Reply(object answer) => answer switch
        {
            IResult result => result,
            JToken json => Results.Text(json.ToString(Formatting.None), "application/json; charset=utf-8"),
            _ => Results.Text(answer?.ToString() ?? "", "text/plain; charset=utf-8"),
        };
    }

    static partial class Handlers
    {
        /// <summary>Each path under /index.php, without slashes at its ends, to its handler.</summary>
        public static void Map(Dictionary<string, Func<Call, object>> r)
        {
            Reference(r);
            Equipment(r);
            Jobs(r);
            Andon(r);
            Logistics(r);
        }
    }

    /// <summary>One request: its parameters (query and form), the session user and the state.</summary>
    public class Call
    {
        public readonly HttpContext Http;
        public readonly State S;
        public readonly IFormCollection Form;
        public readonly JObject User;

        public Call(HttpContext http, State state, IFormCollection form)
        {
            Http = http;
            S = state;
            Form = form;
            var sid = http.Request.Cookies["sid"];
            User = sid != null && state.Sessions.TryGetValue(sid, out var userId) ? state.User(userId) : null;
        }

        public string this[string key] =>
            Form != null && Form.ContainsKey(key) ? Form[key].FirstOrDefault() : Http.Request.Query[key].FirstOrDefault();

        public string UserId => (string)User?["userId"];

        /// <summary>Absolute address of the server as the client reached it, with /index.php.</summary>
        public string BaseUrl => $"{Http.Request.Scheme}://{Http.Request.Host}{Http.Request.PathBase}";

        /// <summary>
        /// jqGrid answer: items sorted by sidx/sord (default id desc), one page of limit (else
        /// rows) items, total = number of pages.
        /// </summary>
        public JObject Grid(IEnumerable<JObject> items, Func<JObject, JToken> row)
        {
            var list = Sorted(items).ToList();
            var page = int.TryParse(this["page"], out var p) && p > 0 ? p : 1;
            var size = int.TryParse(this["limit"] ?? this["rows"], out var n) && n > 0 ? n : Math.Max(list.Count, 1);
            return new JObject
            {
                ["page"] = page.ToString(),
                ["total"] = ((list.Count + size - 1) / size).ToString(),
                ["records"] = list.Count.ToString(),
                ["rows"] = new JArray(list.Skip((page - 1) * size).Take(size).Select(row)),
            };
        }

        public static JObject Cell(JObject item, params string[] cells) =>
            new JObject { ["id"] = item["id"], ["cell"] = new JArray(cells.Select(v => v ?? "")) };

        public IEnumerable<JObject> Sorted(IEnumerable<JObject> items)
        {
            var field = this["sidx"] ?? "id";
            Func<JObject, string> key = o => (string)(o[field] ?? o["id"]);
            Comparison<JObject> compare = (a, b) => long.TryParse(key(a), out var x) && long.TryParse(key(b), out var y)
                ? x.CompareTo(y) : string.CompareOrdinal(key(a), key(b));
            var list = items.ToList();
            list.Sort(this["sord"] == "asc" ? compare : (a, b) => compare(b, a));
            return list;
        }

        /// <summary>A timestamp parameter in the client's forms, e.g. "2024-01-02 9:5" or "2024-01-02+13:30".</summary>
        public DateTime? Date(string key) =>
            DateTime.TryParseExact(this[key]?.Replace('+', ' '), new[] { "yyyy-M-d H:m", "yyyy-M-d H:m:s", "yyyy-M-d" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t : null;
    }
}
