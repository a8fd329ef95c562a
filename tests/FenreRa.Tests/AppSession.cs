using Android.App;
using Device;

namespace FenreRa.Tests
{
    /// <summary>
    /// Test helper: the app started from its launcher on the phone stand-in (stubs/Device), with a
    /// data folder of its own, against a fresh backend replacement. Screen is the last screen read.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public BackendHost Backend { get; } = new BackendHost();

        public string DataDir { get; } = Directory.CreateTempSubdirectory("fenrera-").FullName;

        public Phone Phone { get; }

        public string Screen { get; private set; }

        public AppSession()
        {
            Phone = new Phone(DataDir);
            Screen = Phone.Start();
        }

        /// <summary>Does one step as the user would and keeps the screen it leads to.</summary>
        public string Do(Func<Phone, string> step) => Screen = step(Phone);

        /// <summary>Logs in on the login screen with the server address of the backend replacement.</summary>
        public string LogIn(string user = "jdoe@example.com", string password = "secret")
        {
            Do(p => p.Type("activity_login_username_edittext", user));
            Do(p => p.Type("activity_login_password_edittext", password));
            Do(p => p.Type("activity_login_address_edittext", Backend.Url));
            return Do(p => p.Tap("activity_login_login_button"));
        }

        /// <summary>Starts the app again as a new process, on the same data folder.</summary>
        public string Restart() => Screen = Phone.Start();

        public void Dispose()
        {
            AndroidHost.Kill();
            Backend.Dispose();
            Directory.Delete(DataDir, true);
        }
    }
}
