using Backend;
using Microsoft.AspNetCore.Builder;

namespace FenreRa.Tests
{
    /// <summary>
    /// Test helper: the maintenance server's replacement (stubs/Backend) started in this process on
    /// 127.0.0.1 with a free port and a fresh state from data.json. Url is "http://127.0.0.1:PORT";
    /// the app's address is Url + "/index.php". The sign-up host (FENRERA_SIGNUP_HOST) points at it
    /// while it runs.
    /// </summary>
    public sealed class BackendHost : IDisposable
    {
        private readonly WebApplication _app;

        public string Url { get; }

        public BackendHost()
        {
            _app = BackendServer.Start("http://127.0.0.1:0");
            Url = _app.Urls.First();
            Environment.SetEnvironmentVariable("FENRERA_SIGNUP_HOST", Url);
        }

        /// <summary>
        /// What a second phone does: logs in as the user and posts the content (may be null; the
        /// parameters can also stand in the path's query) to the path under /index.php/.
        /// </summary>
        public string Post(string user, string password, string path, HttpContent content)
        {
            using var http = new HttpClient { BaseAddress = new Uri(Url + "/index.php/") };
            http.PostAsync("auth/login", new FormUrlEncodedContent(new Dictionary<string, string> { ["login"] = user, ["password"] = password })).Result.EnsureSuccessStatusCode();
            return http.PostAsync(path, content).Result.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("FENRERA_SIGNUP_HOST", null);
            _app.StopAsync().GetAwaiter().GetResult();
            _app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }
}
