/*
 * Runs the core's controllers, parser and register view model over HTTP against a BackendHost
 * server started in this process. xUnit makes a new class instance for every test, so each test
 * gets its own server on seed data, the constructor calls InitializeVariables on the shared
 * DataStorage.Storage, and Dispose stops the server. Reads only return data after a successful
 * Login in the same test: the wrong-password test gets an empty equipment list. TestCredentials
 * supplies the server address, and Recorder proxies take the place of dialogs and navigation.
 */
using System.Reflection;
using jalriRel.controller.view;
using jalriRel.Controller.view;
using jalriRel.Dataproxy;
using jalriRel.dataproxy;
using jalriRel.navigation;
using jalriRel.Viewmodel;
using Xunit;

namespace FenreRa.Tests
{
    /// <summary>
    /// The core's own controllers and parser against the backend replacement, logged in as the seed
    /// user jdoe (stubs/Backend/data.json).
    /// </summary>
    public class BackendTests : IDisposable
    {
        private readonly BackendHost _backend = new BackendHost();
        private readonly ICredentialsHandler _credentials;

        public BackendTests()
        {
            DataStorage.Storage.InitializeVariables();
            // The address ends in /index.php and Login appends /auth/login, so the controllers
            // reach the same routes that BackendHost.Post uses.
            _credentials = new TestCredentials(_backend.Url + "/index.php");
        }

        public void Dispose() => _backend.Dispose();

        /// <summary>
        /// Returns BackendManager's result string, which the tests compare with its LoginSuccess
        /// and ConnectionFailure constants; the seed account's password is "secret".
        /// </summary>
        private string Login(string password) =>
            BackendManager.DoRequest(_credentials.GetUrl() + "/auth/login", "jdoe@example.com", password);

        [Fact]
        public void LoginWithTheRightPasswordGivesTheUserAndItsModules()
        {
            Assert.Equal(BackendManager.LoginSuccess, Login("secret"));

            var user = DataStorage.Storage.CurrentUser;
            Assert.Equal("7", user.UserId);
            Assert.Equal("jdoe", user.UserName);
            Assert.Equal("1", user.UserDomain);
            // The seed account has modules 67, 68 and 69 all active; CoreTests shows how a module
            // missing from the answer reads.
            Assert.True(user.GetModuleActiveByParam("67") && user.GetModuleActiveByParam("68") && user.GetModuleActiveByParam("69"));
        }

        [Fact]
        public async Task LoginWithAWrongPasswordFailsAndLeavesNoSessionForReads()
        {
            // A wrong password is reported as ConnectionFailure, and the read that follows yields
            // an empty list rather than throwing.
            Assert.Equal(BackendManager.ConnectionFailure, Login("wrong"));

            Assert.Empty(await new ListEquipmentController(_credentials).GetEquipmentByOrgIdAsync("2"));
        }

        [Fact]
        public async Task DataControllerReadsTheOrganisationTree()
        {
            Login("secret");

            await new DataController(_credentials).GetTreeDataAsync();

            var plant = DataStorage.Storage.LeveledAssetOrganisations.Single(o => o.Name == "Tampere plant");
            var line = DataStorage.Storage.LeveledAssetOrganisations.Single(o => o.Name == "Assembly line");
            // Assert.Same requires ParentOrg to be the very object held in the organisation list,
            // not an equal copy.
            Assert.Same(plant, line.ParentOrg);
            Assert.Contains(DataStorage.Storage.JobCustomerOrganisations, o => o.Name == "Customer Oy" && o.IsExternal);
        }

        [Fact]
        public async Task ListJobsControllerReadsTheOpenJobsOfAnOrganisationNewFirst()
        {
            Login("secret");

            var jobs = await new ListJobsController(_credentials).GetJobsByOrgAsync("2");

            // Organisation 2 has jobs 5001 and 5002, and the newer 5002 must come first.
            Assert.Equal(new[] { "5002", "5001" }, jobs.Select(j => j.Id));
            Assert.Equal("New", jobs[0].StatusDesc);
            Assert.Equal("Press 1", jobs[1].EquipmentName);
        }

        [Fact]
        public async Task ListEquipmentControllerReadsTheEquipmentOfAnOrganisation()
        {
            Login("secret");

            var equipment = await new ListEquipmentController(_credentials).GetEquipmentByOrgIdAsync("2");

            Assert.Equal(new[] { "Press 1", "Lathe" }, equipment.Select(e => e.Name));
            Assert.Equal("Alarm", equipment[0].State);
            Assert.Equal("1", equipment[0].OpenJobs);
            // 900 is the open andon call on Press 1, the same call the andon test below reads as
            // open.
            Assert.Equal("900", equipment[0].MAndonStatus.Id);
        }

        [Fact]
        public async Task AndonControllerReadsActiveCallsOpenAndAnswered()
        {
            Login("secret");

            var calls = await new AndonController(_credentials).GetActiveAndonCallsAsync();

            var open = calls.Single(c => c.Id == "900");
            var answered = calls.Single(c => c.Id == "901");
            Assert.True(open.IsOpen);
            Assert.Equal("7", open.TargetUserId);
            Assert.False(answered.IsOpen);
            Assert.Equal("mike", answered.Responses[0].User);
        }

        [Fact]
        public async Task AndonQueueNamesTheEquipmentOfACallOnEquipmentNotYetLoaded()
        {
            Login("secret");

            // No equipment was read earlier in this test, yet the queued call 900 must still carry
            // the name Press 1.
            await new AndonController(_credentials).LoadQueue();

            Assert.Equal("Press 1", DataStorage.Storage.AndonQueue.Single(c => c.Id == "900").EquipmentName);
        }

        [Fact]
        public async Task LogisticsControllerReadsTheRequestsOfAnEquipment()
        {
            Login("secret");

            // Equipment 101 is Press 1; request 300 is newer than 299 and comes first.
            var requests = await new LogisticsController(_credentials).GetLogisticsAsync("101", "1", "15");

            Assert.Equal(new[] { "300", "299" }, requests.Select(r => r.Id));
            Assert.Equal(("Kuitattu", "Aloitettu", "9", "mike"), (requests[0].State, requests[0].NextState, requests[0].NextStateId, requests[0].Target));
            // Request 299 has no next state, so its NextStateId is an empty string, not null.
            Assert.Equal("", requests[1].NextStateId);
        }

        [Fact]
        public async Task AddedWorkTimeIsShownByTheNextRead()
        {
            Login("secret");

            // Time type 62 comes back named Overtime, and the duration keeps the text "1.25"
            // exactly as sent.
            await new GaltaZoBackendCalls(_credentials).AddWorkTime(false, "5001", "2024-03-05", "1.25", "62", "true", "7", "Replaced seal");
            var worktimes = await new DataController(_credentials).GetWorkTimeAsync("5001");

            var added = worktimes.Single(w => w.Description == "Replaced seal");
            Assert.Equal(("2024-03-05", "1.25", "62", "Overtime"), (added.Created, added.Duration, added.TimeTypeId, added.TimeType));
        }

        [Fact]
        public async Task SignUpSucceedsOnceForAnEmail()
        {
            // DispatchProxy.Create returns an object of a generated subclass of Recorder that
            // implements the interface, so every call on it goes to Recorder.Invoke; the cast
            // through object below relies on that.
            var dialogs = DispatchProxy.Create<IDialogService, Recorder>();
            var register = new RegisterViewModel(DispatchProxy.Create<INavigation, Recorder>(), dialogs, _credentials)
            {
                AccountName = "New Company", Email = "new@example.com", AcceptedAgreement = true
            };

            await register.RegisterAsync();
            // The second registration uses the same email, so its dialog must be titled Error; no
            // Login is made before either call.
            await register.RegisterAsync();

            Assert.Equal(new[] { "Success", "Error" }, ((Recorder)(object)dialogs).Titles);
        }

        /// <summary>
        /// Keeps only the server address; the stored user name and password are always null and the
        /// language is fixed at en-US.
        /// </summary>
        private class TestCredentials : ICredentialsHandler
        {
            private string _url;

            public TestCredentials(string url) { _url = url; }

            public void SaveCredentials(string username, string password) { }
            public void RemoveCredentials() { }
            public string GetUsername() => null;
            public string GetPassword() => null;
            public void SetLanguage(string language) { }
            public string GetLanguage() => "en-US";
            public void SaveUrl(string url) { _url = url; }
            public void ClearUrl() { _url = null; }
            public string GetUrl() => _url;
        }

        /// <summary>Stands in for the dialogs and navigation, keeping the title of each dialog shown.</summary>
        public class Recorder : DispatchProxy
        {
            public List<string> Titles { get; } = new List<string>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // Every call on the proxy adds exactly one entry: its first argument if that is a
                // string, otherwise null.
                Titles.Add(args?.FirstOrDefault() as string);
                return null;
            }
        }
    }
}
