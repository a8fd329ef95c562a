/*
 * Drives the main menu's three tabs from login and checks each list against the seeded backend.
 * Other users then post rows straight to the backend, and the tests check that a refresh shows
 * them. Post sends a form as the given user, and the two named helpers build the requests for a
 * new andon call and a new job. TapGroupTwiceAtOnce taps one group twice inside a single
 * AndroidHost.Run, so a later check that Press 1 is listed once shows the group's load was not
 * doubled.
 */
using Android.App;
using Android.Widget;
using Xunit;

namespace FenreRa.Tests
{
    /// <summary>
    /// The main menu and its equipment, jobs and andon tabs (jobs 8-20), from the launcher, against
    /// the seed of stubs/Backend/data.json. Rows added meanwhile are posted to the backend by
    /// another user's session, as a second phone would.
    /// </summary>
    public class MainMenuTests
    {
        /// <summary>
        /// Login of a second user, apart from the app's logged-in user, who raises and answers
        /// andon calls.
        /// </summary>
        private const string Mike = "mike@example.com", MikesPassword = "andon8";

        private static void Post(AppSession app, string user, string password, string path, Dictionary<string, string> form) =>
            app.Backend.Post(user, password, path, new FormUrlEncodedContent(form));

        /// <summary>
        /// Posted by the second user, the call is on equipment 102, which the lists show as the
        /// Lathe, and targets user id 7; after a refresh it appears in the app user's queued calls.
        /// </summary>
        private static void RaiseAlarmOnTheLatheForJdoe(AppSession app) => Post(app, Mike, MikesPassword, "tp/make_andon_call", new Dictionary<string, string>
        {
            ["andon_color_code"] = "2", ["equipment_id"] = "102", ["message"] = "Chuck loose", ["sender"] = "mike", ["target_team_id"] = "", ["target_user_id"] = "7",
        });

        /// <summary>
        /// Posted with the app user's own login, the new job shows after a refresh as SO-5005 on
        /// the Conveyor.
        /// </summary>
        private static void AddJobOnTheConveyor(AppSession app) => Post(app, "jdoe@example.com", "secret", "tp/add_so", new Dictionary<string, string>
        {
            ["equipment_id"] = "103", ["organisation_id"] = "3", ["task_type_id"] = "31", ["priority_id"] = "41", ["name"] = "Belt check",
            ["description"] = "Check tension", ["prod_stop"] = "0", ["planned_start"] = "2030-01-02 08:00", ["planned_end"] = "2030-01-02 10:00", ["ordered_by"] = "jdoe",
        });

        /// <summary>Two taps on a group of the top screen's list, the second while the first one's load runs.</summary>
        private static void TapGroupTwiceAtOnce(int list, int group) => AndroidHost.Run(() =>
        {
            // Both clicks run in one Run call, so the second one reaches the list before the first
            // one's load can finish.
            var groups = AndroidHost.Top.FindViewById<ExpandableListView>(list);
            groups.PerformGroupClick(group);
            groups.PerformGroupClick(group);
        });

        [Fact]
        public void MainMenuShowsATabForEachModuleWithTheLoadedTreeAndBackAsksToQuit()
        {
            using var app = new AppSession();

            var screen = app.LogIn();

            // The asterisk marks the selected tab, which is Assets on start, and row 1 of the tree
            // is the plant organisation.
            Assert.Contains("tabs: *Assets | Jobs | Andon", screen);
            Assert.Contains("[1]      Tampere plant", screen);
            // Back on the main menu asks whether to quit, and Ok ends the app.
            Assert.Contains("Do you want to quit galtaZo?", app.Do(p => p.Back()));
            Assert.StartsWith("== (the app has ended)", app.Do(p => p.Dialog("Ok")));
        }

        [Fact]
        public void AUserWithNoModulesGetsTheNoModulesText()
        {
            using var app = new AppSession();

            // This seeded user has no modules, so only the text is shown and there are no tabs.
            var screen = app.LogIn("anna@example.com", "guest9");

            Assert.Contains("activity_menu_no_modules_found_textview TextView \"There are no modules available\"", screen);
            Assert.DoesNotContain("Assets", screen);
        }

        [Fact]
        public void EquipmentTabListsAnOrganisationsEquipmentShowsANewAlarmAfterRefreshAndOpensOne()
        {
            using var app = new AppSession();
            app.LogIn();

            TapGroupTwiceAtOnce(FenreRa.Resource.Id.assetListView, 1);
            // A further tap on the same group reads the screen, which must hold a single Press 1
            // row despite the double tap.
            var screen = app.Do(p => p.Tap("assetListView", 1));
            // In the seed only Press 1 has an open call, and it is shown as a countdown in
            // minutes.
            Assert.Matches(@"\[1\.0\] Press 1 \| Organisation: Tampere plant \| Open Jobs: 1 \| \d+ min", screen);
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(screen, "Press 1 \\|"));
            Assert.Contains("[1.1] Lathe | Organisation: Tampere plant | Open Jobs: 1" + Environment.NewLine, screen);

            RaiseAlarmOnTheLatheForJdoe(app);
            // Refresh collapses the tree, so the Lathe row stays hidden until group 1 is opened
            // again.
            Assert.DoesNotContain("Lathe", app.Do(p => p.Tap("buttonRefresh")));
            // The new call's countdown may read 10 or 9 min, since a minute can pass between
            // posting the call and reading the row.
            Assert.Matches(@"\[1\.1\] Lathe \| Organisation: Tampere plant \| Open Jobs: 1 \| (10|9) min", app.Do(p => p.Tap("assetListView", 1)));

            screen = app.Do(p => p.Tap("assetListView", 1, 1));
            Assert.StartsWith("== ActivityEquipmentDetails", screen);
            Assert.Contains("overview_tv_eqName TextView \"Lathe\"", screen);
        }

        [Fact]
        public void TheSettingsButtonOfEachTabOpensSettings()
        {
            using var app = new AppSession();
            app.LogIn();

            // The andon tab's settings button has its own id, BtnSettings.
            foreach (var (tab, button) in new[] { (0, "buttonSettings"), (1, "buttonSettings"), (2, "BtnSettings") })
            {
                app.Do(p => p.Tap("pager", tab));
                Assert.StartsWith("== ActivitySettings", app.Do(p => p.Tap(button)));
                Assert.StartsWith("== ActivityMainMenu", app.Do(p => p.Back()));
            }
        }

        [Fact]
        public void MyJobsListsTheQueueShowsANewJobAfterRefreshAndOpensAFilteredJob()
        {
            using var app = new AppSession();
            app.LogIn();

            var screen = app.Do(p => p.Tap("pager", 1));
            Assert.Contains("[0] #SO-5002  | Lathe | Description: Check guards and the spindle | Status: New", screen);
            Assert.Contains("[1] #SO-5001  | Press 1 | Description: Hydraulic oil leaking under the press | Status: Open", screen);
            // SO-5003 is left out of My Jobs; the All Jobs test finds it under group 4.
            Assert.DoesNotContain("SO-5003", screen);

            AddJobOnTheConveyor(app);
            Assert.Contains("[0] #SO-5005  | Conveyor | Description: Check tension | Status: New", app.Do(p => p.Tap("buttonRefresh")));

            // Filtering keeps only the matching rows and numbers them from 0, so row 0 now opens
            // SO-5001.
            screen = app.Do(p => p.Type("filterTextField", "oil"));
            Assert.Contains("[0] #SO-5001", screen);
            Assert.DoesNotContain("SO-5002", screen);
            screen = app.Do(p => p.Tap("myJobsList", 0));
            Assert.StartsWith("== ActivityJobDetails", screen);
            Assert.Contains("job_name TextView \"Name: Oil leak\"", screen);
        }

        [Fact]
        public void AllJobsAreGroupedByOrganisationShowANewJobAfterRefreshAndOpenAFilteredJob()
        {
            using var app = new AppSession();
            app.LogIn();
            app.Do(p => p.Tap("pager", 1));
            // buttonOpenJobs switches the jobs tab to all open jobs, grouped by organisation.
            app.Do(p => p.Tap("buttonOpenJobs"));

            Assert.Contains("[4.0] #SO-5003  | Pump", app.Do(p => p.Tap("jobListView", 4)));
            AddJobOnTheConveyor(app);
            app.Do(p => p.Tap("buttonRefresh"));
            var screen = app.Do(p => p.Tap("jobListView", 2));
            Assert.Contains("[2.0] #SO-5005  | Conveyor", screen);
            // The new job takes child 0 of group 2, which moves SO-5001 down to child 2.
            Assert.Contains("[2.2] #SO-5001  | Press 1", screen);

            // The filter renumbers the children within the group, so a tap on child 0 opens the
            // filtered job.
            Assert.Contains("[2.0] #SO-5001  | Press 1", app.Do(p => p.Type("filterTextField", "oil")));
            Assert.Contains("job_name TextView \"Name: Oil leak\"", app.Do(p => p.Tap("jobListView", 2, 0)));
        }

        [Fact]
        public void PlusStartsANewJobOnTheEquipmentListWhoseTreeIsNotTheJobTabs()
        {
            using var app = new AppSession();
            app.LogIn();
            app.Do(p => p.Tap("pager", 1));
            app.Do(p => p.Tap("buttonOpenJobs"));
            // Group 3 of the jobs tree lacks the customer organisation that the new-job equipment
            // tree lists at row 4, so that tree is not a copy of the jobs tree.
            Assert.DoesNotContain("Customer Oy", app.Do(p => p.Tap("jobListView", 3)));

            var screen = app.Do(p => p.Tap("buttonNewJob"));
            Assert.StartsWith("== ActivityNewJobEquipmentList", screen);
            Assert.Contains("[4]           Customer Oy", screen);
            // The same double tap as on the equipment tab, checked the same way by a single Press
            // 1 row.
            TapGroupTwiceAtOnce(FenreRa.Resource.Id.newJobAssetListView, 1);
            screen = app.Do(p => p.Tap("newJobAssetListView", 1));
            Assert.Contains("[1.0] Press 1 | Organisation: Tampere plant", screen);
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(screen, "Press 1 \\|"));
        }

        [Fact]
        public void AndonTabShowsMyQueueAndAllOpenCallsANewCallAfterRefreshAndOpensOne()
        {
            using var app = new AppSession();
            app.LogIn();

            var screen = app.Do(p => p.Tap("pager", 2));
            // The queue shows only the call on Press 1 with its countdown. The Conveyor call
            // appears among all open calls but not in the queue.
            Assert.Matches(@"\[0\] Press 1 \| Message: Oil leak \| Created: [-0-9 :]+ \| Report Available: No \| \d+ min", screen);
            Assert.DoesNotContain("Conveyor", screen);
            Assert.Contains("[1] Conveyor | Message: Belt stopped", app.Do(p => p.Tap("BtnOpenAndons")));

            RaiseAlarmOnTheLatheForJdoe(app);
            // After a refresh, the all-calls view lists the new Lathe call. The queue shows it
            // too, with its countdown and still without the Conveyor call.
            Assert.Contains("[1] Lathe | Message: Chuck loose", app.Do(p => p.Tap("BtnRefresh")));
            screen = app.Do(p => p.Tap("BtnQueuedAndons"));
            Assert.Matches(@"\[1\] Lathe \| Message: Chuck loose \| .* \| (10|9) min", screen);
            Assert.DoesNotContain("Conveyor", screen);

            // Row 1 of the queue opens the Lathe call's details with its latest message.
            screen = app.Do(p => p.Tap("ListViewAndons", 1));
            Assert.StartsWith("== ActivityAndonDetails", screen);
            Assert.Contains("LatestMessageText TextView \"Message: Chuck loose\"", screen);
        }

        [Fact]
        public void AnAnsweredAlarmShowsNoCountdownAfterRefresh()
        {
            using var app = new AppSession();
            app.LogIn();
            Assert.Matches(@"Oil leak .* \d+ min", app.Do(p => p.Tap("pager", 2)));

            // The second user answers call 900, the Press 1 call. After a refresh its row stays,
            // but the countdown is gone.
            Post(app, Mike, MikesPassword, "tp/respond_to_andoncall", new Dictionary<string, string> { ["andoncall_id"] = "900", ["id"] = "0", ["message"] = "On my way" });

            var screen = app.Do(p => p.Tap("BtnRefresh"));
            Assert.Contains("[0] Press 1 | Message: Oil leak", screen);
            Assert.DoesNotContain(" min", screen);
        }
    }
}
