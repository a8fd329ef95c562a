/*
 * Drives the app screen by screen through an AppSession: every Phone step run through Do returns
 * the new screen as text, and the tests search it for widget lines (id, type, quoted text),
 * numbered list rows "[n] ...", "== Activity" headers, and "-- toast" or "-- request" lines. Each
 * test builds its own session, so server data and the app's data folder start fresh. The Post
 * helpers log in as the second seed user, apart from the app, to add rows or to read back what the
 * server kept. Several tests dispose the backend midway to check how a screen behaves once the
 * server can't be reached.
 */
using Xunit;

namespace FenreRa.Tests
{
    /// <summary>
    /// Equipment details (jobs 29-40) and andon details (jobs 21-22), from the launcher, against the
    /// seed of stubs/Backend/data.json: Press 1 (in alarm, all tabs), Lathe (normal; andon, faults,
    /// jobs and documents). Rows added meanwhile are posted by another user's session, as a second
    /// phone would; what the server keeps is read back the same way.
    /// </summary>
    public class EquipmentTests
    {
        /// <summary>
        /// Rows of the plant's equipment list: Press 1 (server id 101) is row 0 and the Lathe
        /// (server id 102) is row 1. Open and later direct taps on assetListView both use them.
        /// </summary>
        private const int Press1 = 0, Lathe = 1;

        /// <summary>Posts to the backend in a session of mike's own and returns the answer.</summary>
        private static string Post(AppSession app, string path, HttpContent content) => app.Backend.Post("mike@example.com", "andon8", path, content);

        /// <summary>
        /// Turns the pairs into a form body; ToDictionary throws on a repeated key, so each field
        /// may be given only once.
        /// </summary>
        private static string Post(AppSession app, string path, params (string Key, string Value)[] form) =>
            Post(app, path, new FormUrlEncodedContent(form.ToDictionary(f => f.Key, f => f.Value)));

        /// <summary>
        /// Posts an alarm for equipment 102, the Lathe, aimed at user 7 (the account the app logs
        /// in as) and at no team. Color code 2 is what the Alarm button sends; the fault button,
        /// which leaves the equipment in Stop, sends 0.
        /// </summary>
        private static void RaiseAlarmOnTheLathe(AppSession app, string message) => Post(app, "tp/make_andon_call",
            ("andon_color_code", "2"), ("equipment_id", "102"), ("message", message), ("sender", "mike"), ("target_team_id", ""), ("target_user_id", "7"));

        /// <summary>Logs in and opens the equipment at this row of Tampere plant on the equipment tab.</summary>
        private static string Open(AppSession app, int equipment)
        {
            // Row 1 of assetListView is Tampere plant. The second tap also gives the equipment row
            // and returns the equipment screen, which opens on its overview tab.
            app.LogIn();
            app.Do(p => p.Tap("assetListView", 1));
            return app.Do(p => p.Tap("assetListView", 1, equipment));
        }

        [Fact]
        public void OverviewShowsTheEquipmentsOwnDataAndItsBoxesSwitchToTheirTabs()
        {
            using var app = new AppSession();

            var screen = Open(app, Press1);

            // These values come from the seed data: the one document is press1_manual.txt, 44.7°C
            // and 3.1mm/s are the newest Temperature and Vibration readings shown on the
            // Measurements tab, and Oil leak is the message of open call 900.
            foreach (var line in new[]
            {
                "overview_tv_currentState TextView \"Current State: Alarm\"", "overview_tv_doc_count TextView \"1\"",
                "overview_mea_tv_value TextView \"44.7°C\"", "overview_mea_tv_value TextView \"3.1mm/s\"", "overview_oee_tv_amountOf TextView \"99.8%\"",
                "overview_job_plotview PlotView \"Open 1\"", "overview_fault_plotview PlotView \"Electrics 1, Hydraulics 1\"",
                "overview_log_tv_priority TextView \" Tuonti (delivery) - Normal \"", "overview_log_tv_response_detail TextView \"Coming\"",
                "overview_andon_tv_status TextView \" Alarm\"", "overview_andon_tv_message TextView \"Oil leak\"",
            })
            {
                Assert.Contains(line, screen);
            }

            // Each pair is an overview box and the tab title, marked with *, that must show after
            // tapping that box.
            foreach (var (box, tabs) in new[]
            {
                ("overview_andon_box", "*Andon"), ("overview_mea_tv_value", "*Measurements"), ("overview_fault_box", "*Faults"),
                ("overview_jobs_box", "*Jobs"), ("overview_logistics_box", "*Logistics"), ("overview_documents_box", "*Documents"),
            })
            {
                // Goes back to tab 0 first, because the previous tap left the pager on another tab
                // and the boxes are only on the overview.
                app.Do(p => p.Tap("equipmentdetails_viewpager", 0));
                Assert.Contains(tabs, app.Do(p => p.Tap(box)));
            }
        }

        [Fact]
        public void AndonTabListsTheCallsPageByPageAndShowsACallsFaultReport()
        {
            using var app = new AppSession();
            // Fifteen new calls on the Lathe, made before login, fill the first page of its andon
            // list newest first: Alarm 15 is row 0 and Alarm 1 is row 14, and there is no row 15
            // until scrolling.
            for (var i = 1; i <= 15; i++)
            {
                RaiseAlarmOnTheLathe(app, "Alarm " + i);
            }

            Open(app, Lathe);
            var screen = app.Do(p => p.Tap("equipmentdetails_viewpager", 1));
            Assert.Contains("[0] Lathe | Message: Alarm 15 |", screen);
            Assert.Contains("[14] Lathe | Message: Alarm 1 |", screen);
            Assert.DoesNotContain("[15]", screen);

            // Scrolling loads the next page, which holds the Lathe's two seed calls as rows 15 and
            // 16.
            screen = app.Do(p => p.Scroll("fragment_equipment_andon_listview"));
            Assert.Contains("[15] Lathe | Message: Bearing replaced", screen);
            Assert.Contains("[16] Lathe | Message: Strange noise from the spindle | Created: ", screen);

            // A new call has no fault report, and a dialog says so; the seed call in row 16 opens
            // fault report 60.
            Assert.Contains("dialogMessage TextView \"No fault report found\"", app.Do(p => p.Tap("fragment_equipment_andon_listview", 0)));
            app.Do(p => p.Dialog("Close"));
            screen = app.Do(p => p.Tap("fragment_equipment_andon_listview", 16));
            Assert.Contains("errorTextView TextView \"Fault Report 60\"", screen);
            Assert.Contains("fault_group_value TextView \"Mechanics\"", screen);
            Assert.Contains("notes_value TextView \"Spindle bearing worn\"", screen);
        }

        [Fact]
        public void AlarmAndStopGoToTheChosenUserOrTeamAndShowInTheListAndOnTheEquipmentAndNormalFollowsThem()
        {
            using var app = new AppSession();
            Open(app, Lathe);
            app.Do(p => p.Tap("equipmentdetails_viewpager", 1));

            // Alarm asks for a user. Picking entry 1 of the list shows that user's name, and the
            // server records target_user_id 8 with an empty team.
            app.Do(p => p.Tap("fragment_andon_equipment_alarm_button"));
            app.Do(p => p.Tap("users_spinner"));
            Assert.Contains("users_spinner Button \"mike\"", app.Do(p => p.Dialog("1")));
            app.Do(p => p.Type("message_edittext", "Chuck loose"));
            Assert.Contains("[0] Lathe | Message: Chuck loose | Created: ", app.Do(p => p.Dialog("Ok")));
            // The second session reads back the last call on equipment 102 and checks code 2 for
            // Alarm, the typed message, and that only a user is targeted.
            Assert.Matches("\"andon_color_code\":\"2\".*\"message\":\"Chuck loose\",\"target_team_id\":\"\",\"target_user_id\":\"8\"",
                Post(app, "tp/get_last_andon_call", ("equipment_id", "102")));

            // The fault button works like Alarm but with a team: entry 1 of the teams list is
            // Warehouse, team 4, sent with code 0 and no user.
            app.Do(p => p.Tap("fragment_andon_equipment_fault_button"));
            app.Do(p => p.Tap("teams_spinner"));
            Assert.Contains("teams_spinner Button \"Warehouse\"", app.Do(p => p.Dialog("1")));
            app.Do(p => p.Type("message_edittext", "Motor smoking"));
            var screen = app.Do(p => p.Dialog("Ok"));
            Assert.Contains("[0] Lathe | Message: Motor smoking | Created: ", screen);
            Assert.Contains("[1] Lathe | Message: Chuck loose | Created: ", screen);
            Assert.Matches("\"andon_color_code\":\"0\".*\"message\":\"Motor smoking\",\"target_team_id\":\"4\",\"target_user_id\":\"\"",
                Post(app, "tp/get_last_andon_call", ("equipment_id", "102")));

            // The Lathe was normal when its screen opened; after Stop, Normal goes on to the fault report.
            Assert.StartsWith("== ActivityCreateFaultReport", app.Do(p => p.Tap("fragment_andon_equipment_normal_button")));
            // Two Backs leave the fault report unsent and then leave the equipment screen. The
            // reopened Lathe still shows Stop and the Motor smoking message, so leaving the report
            // adds no Normal call.
            app.Do(p => p.Back());
            app.Do(p => p.Back());
            screen = app.Do(p => p.Tap("assetListView", 1, Lathe));
            Assert.Contains("overview_tv_currentState TextView \"Current State: Stop\"", screen);
            Assert.Contains("overview_andon_tv_message TextView \"Motor smoking\"", screen);
        }

        [Fact]
        public void NormalOpensTheFaultReportWhoseChoicesReachTheServerAndTheEquipmentIsNormalAgain()
        {
            using var app = new AppSession();
            Open(app, Press1);
            app.Do(p => p.Tap("equipmentdetails_viewpager", 1));

            // Normal on Press 1, which is in alarm, goes straight to the fault report for that
            // equipment.
            var screen = app.Do(p => p.Tap("fragment_andon_equipment_normal_button"));
            Assert.StartsWith("== ActivityCreateFaultReport", screen);
            Assert.Contains("equipment_name_textview TextView \"Press 1\"", screen);
            // The form's start date must equal the date five minutes ago, and the hours field
            // starts at 0. Setting the date one day earlier turns it into 24, so the hours are
            // counted from the start to now.
            Assert.Contains("start_date_picker DatePicker " + DateTime.Now.AddMinutes(-5).ToString("yyyy-MM-dd"), screen);
            Assert.Contains("edittext_hours EditText \"0\"", screen);
            Assert.Contains("edittext_hours EditText \"24\"", app.Do(p => p.Type("start_date_picker", DateTime.Now.AddMinutes(-5).AddDays(-1).ToString("yyyy-MM-dd"))));
            app.Do(p => p.Tap("fault_type_spinner", 1));
            app.Do(p => p.Tap("fault_location_spinner", 2));
            // Choosing fault group 1 removes the type spinner from the screen, yet the type chosen
            // before it is still sent, as Electrical is read back below.
            Assert.DoesNotContain("fault_type_spinner", app.Do(p => p.Tap("fault_group_spinner", 1)));
            app.Do(p => p.Tap("fault_reason_spinner", 1));
            app.Do(p => p.Tap("fault_consequence_spinner", 1));
            app.Do(p => p.Type("start_date_picker", "2030-01-02"));
            // A time typed as 8:05 is read back as 08:05.
            app.Do(p => p.Type("start_time", "8:05"));
            // A refused duration keeps the form open with what was typed.
            foreach (var hours in new[] { "1.5", "2h" })
            {
                // Both a decimal ("1.5") and a unit suffix ("2h") are refused; the whole number 26
                // below passes.
                app.Do(p => p.Type("edittext_hours", hours));
                Assert.Contains("Please insert duration", app.Do(p => p.Tap("submit_button")));
                Assert.StartsWith("== ActivityCreateFaultReport", app.Do(p => p.Dialog("Close")));
            }
            // 26 hours and 15 minutes are read back as "1d  2 h": 26 h is one day and 2 h, and the
            // minutes don't appear in that text.
            app.Do(p => p.Type("edittext_hours", "26"));
            app.Do(p => p.Type("edittext_minutes", "15"));
            app.Do(p => p.Type("add_notes_edittext", "Seal replaced"));
            app.Do(p => p.Type("reported_by_edittext", "John D"));

            screen = app.Do(p => p.Tap("submit_button"));
            // The notes become the message of a new Normal call at row 0, above the Oil leak call.
            Assert.Contains("[0] Press 1 | Message: Seal replaced | Created: ", screen);
            Assert.Contains("[1] Press 1 | Message: Oil leak | Created: ", screen);
            // The report is attached to the Oil leak call in row 1, the call that was open, not to
            // the new call in row 0.
            screen = app.Do(p => p.Tap("fragment_equipment_andon_listview", 1));
            foreach (var line in new[]
            {
                "fault_group_value TextView \"Electrics\"", "fault_type_value TextView \"Electrical\"", "fault_location_value TextView \"Control cabinet\"",
                "fault_reason_value TextView \"Misuse\"", "fault_consequense_value TextView \"Slowdown\"", "date_value TextView \"2030-01-02\"",
                "time_value TextView \"08:05\"", "duration_value TextView \"1d  2 h\"", "created_by_value TextView \"John D\"", "notes_value TextView \"Seal replaced\"",
            })
            {
                Assert.Contains(line, screen);
            }

            app.Do(p => p.Dialog("Close"));
            app.Do(p => p.Back());
            // Back from the list, reopening Press 1 shows it Normal again.
            Assert.Contains("overview_tv_currentState TextView \"Current State: Normal\"", app.Do(p => p.Tap("assetListView", 1, Press1)));
        }

        [Fact]
        public void AndonDetailsShowTheCallAndTheLastTwoCallsAndResetReturnsTheEquipmentToNormal()
        {
            using var app = new AppSession();
            // The second session raises the alarm before the app logs in, so the call is already
            // open when the list loads.
            RaiseAlarmOnTheLathe(app, "Chuck loose");
            app.LogIn();
            // Tab 2 of the main pager holds the open-andons button, and row 1 of the open calls is
            // the Lathe's new call.
            app.Do(p => p.Tap("pager", 2));
            app.Do(p => p.Tap("BtnOpenAndons"));

            var screen = app.Do(p => p.Tap("ListViewAndons", 1));
            Assert.StartsWith("== ActivityAndonDetails", screen);
            Assert.Contains("NameText TextView \"Lathe\"", screen);
            Assert.Contains("fragment_andon_details_description_text_view TextView \"Description: Alarm\"", screen);
            Assert.Contains("fragment_andon_details_sender_text_view TextView \"Sender: mike\"", screen);
            Assert.Contains("LatestMessageText TextView \"Message: Chuck loose\"", screen);
            // The history tab shows the new call and the seed Bearing replaced call and stops at
            // two rows, although the Lathe has more calls, such as Strange noise from the spindle.
            screen = app.Do(p => p.Tap("viewpager", 1));
            Assert.Matches(@"\[0\] Created: [-0-9 :]+ \| Sender: mike \| Status: Alarm \| Message: Chuck loose", screen);
            Assert.Matches(@"\[1\] Created: [-0-9 :]+ \| Sender: jdoe \| Status: Normal \| Message: Bearing replaced", screen);
            Assert.DoesNotContain("[2]", screen);

            // Reset asks for confirmation and then goes to the fault report; submitting it returns
            // to the details, with a Normal call that carries the notes.
            app.Do(p => p.Tap("reset_button"));
            Assert.StartsWith("== ActivityCreateFaultReport", app.Do(p => p.Dialog("Ok")));
            app.Do(p => p.Type("add_notes_edittext", "Chuck tightened"));
            screen = app.Do(p => p.Tap("submit_button"));
            Assert.StartsWith("== ActivityAndonDetails", screen);
            Assert.Contains("Status: Normal | Message: Chuck tightened", app.Do(p => p.Tap("viewpager", 1)));
            // The server now keeps state 1 for equipment 102.
            Assert.Contains("\"state\":\"1\"", Post(app, "tp/get_equipment", ("eq_id", "102")));
        }

        [Fact]
        public void MeasurementsShowAGraphAndValuesOfEachTypePageByPage()
        {
            using var app = new AppSession();
            Open(app, Press1);

            // Temperature has seven readings, drawn oldest first in the graph but listed newest
            // first, five to a page: 44.7 down to 41.2 on page one, then 40.3 and 39.6 on page
            // two, where Next is disabled.
            var screen = app.Do(p => p.Tap("equipmentdetails_viewpager", 2));
            Assert.Contains("FragmentGraphItem_PlotView PlotView \"Temperature: 39.6 40.3 41.2 42 43.5 45.1 44.7\"", screen);
            Assert.Contains("FragmentGraphItem_PlotView PlotView \"Vibration: 2.8 3.1\"", screen);
            Assert.Contains("[0] Value: 44.7 °C", screen);
            Assert.Contains("[4] Value: 41.2 °C", screen);

            screen = app.Do(p => p.Tap("EquipmentFragment_Button_Next"));
            Assert.Contains("[0] Value: 40.3 °C", screen);
            Assert.Contains("[1] Value: 39.6 °C", screen);
            Assert.Contains("EquipmentFragment_Button_Next Button \"Next Page\" (disabled)", screen);
            Assert.Contains("[0] Value: 44.7 °C", app.Do(p => p.Tap("EquipmentFragment_Button_Back")));
            app.Do(p => p.Tap("EquipmentFragment_Button_Next"));
            // Switching type from page two opens Vibration on its first page; its two readings fit
            // on one page, so Next is disabled.
            screen = app.Do(p => p.Tap("EquipmentFragment_Spinner_Measurementtype", 1));
            Assert.Contains("[0] Value: 3.1 mm/s", screen);
            Assert.Contains("[1] Value: 2.8 mm/s", screen);
            Assert.Contains("EquipmentFragment_Button_Next Button \"Next Page\" (disabled)", screen);

            // From the last page another type starts again on its first page, with its next pages.
            app.Do(p => p.Tap("EquipmentFragment_Spinner_Measurementtype", 0));
            Assert.Contains("[0] Value: 40.3 °C", app.Do(p => p.Tap("EquipmentFragment_Button_Next")));
        }

        [Fact]
        public void FaultsTabListsTheFaultsPageByPageAndPlusOnlyReportsAFault()
        {
            using var app = new AppSession();
            // Three reports posted on Press 1 become faults 63 to 65, listed newest first above
            // the seed faults 62 and 61.
            for (var i = 1; i <= 3; i++)
            {
                Post(app, "tp/submit_fault_report", ("equipment_id", "101"), ("fault_group_id", "23"), ("fault_type_id", "11"), ("fault_loc_id", "31"),
                    ("reason_id", "51"), ("consequence_id", "42"), ("fault_time", "2030-01-01 10:00"), ("fault_duration", "10"), ("notes", "Noise " + i));
            }

            Open(app, Press1);
            // Faults is tab 3 on Press 1, while tab 3 on the Lathe is Jobs, so tab indexes depend
            // on which tabs the equipment has.
            var screen = app.Do(p => p.Tap("equipmentdetails_viewpager", 3));
            // The first screen shows rows 0 to 3, and scrolling brings row 4, fault 61.
            Assert.Contains("[0] Id: 65 | Fault group: Mechanics | Fault location: Motor | Fault Type: Mechanical | Fault reason: Wear | Notes: Noise 3", screen);
            Assert.Contains("[3] Id: 62 | Fault group: Hydraulics", screen);
            Assert.DoesNotContain("[4]", screen);
            Assert.Contains("[4] Id: 61 | Fault group: Electrics", app.Do(p => p.Scroll("fragment_equipment_faults_list_view")));

            // Plus opens the fault report with no andon step. With no spinner touched, the report
            // is sent with Hydraulics, Motor, Mechanical and Wear and becomes fault 66 in row 0.
            Assert.StartsWith("== ActivityCreateFaultReport", app.Do(p => p.Tap("fragment_equipment_faults_new_button")));
            app.Do(p => p.Type("add_notes_edittext", "Guard loose"));
            screen = app.Do(p => p.Tap("submit_button"));
            Assert.Contains("[0] Id: 66 | Fault group: Hydraulics | Fault location: Motor | Fault Type: Mechanical | Fault reason: Wear | Notes: Guard loose", screen);
            Assert.Contains("[5] Id: 61", app.Do(p => p.Scroll("fragment_equipment_faults_list_view")));
            // The last andon call on Press 1 is still the seed alarm with code 2, so reporting
            // from this tab made no Normal call.
            Assert.Contains("\"andon_color_code\":\"2\"", Post(app, "tp/get_last_andon_call", ("equipment_id", "101")));

            // A reload that finds no faults leaves none of the old rows beside its text.
            app.Backend.Dispose();
            // Plus followed by Back makes the tab reload while the server is gone.
            app.Do(p => p.Tap("fragment_equipment_faults_new_button"));
            screen = app.Do(p => p.Back());
            Assert.Contains("fragment_equipment_faults_no_fault_found_text_view TextView \"No data to display\"", screen);
            // No "Id: 6" text may remain, which covers every fault from 61 to 66.
            Assert.DoesNotContain("Id: 6", screen);
        }

        [Fact]
        public void JobsTabListsTheEquipmentsOpenJobsOpensOneAndPlusStartsAJobForIt()
        {
            using var app = new AppSession();
            Open(app, Lathe);

            var screen = app.Do(p => p.Tap("equipmentdetails_viewpager", 3));
            // The Lathe has a single open job, 5002; job 5001 belongs to Press 1.
            Assert.Contains("[0] #SO-5002  | Lathe | Description: Check guards and the spindle | Status: New | Type: Inspection", screen);
            Assert.DoesNotContain("[1]", screen);

            // The second session sets status_id 11 on job 5002 just before its details open. The
            // details still show, and Back reloads the tab without the job.
            Post(app, "tp/update_field_so", ("so_id", "5002"), ("field_name", "status_id"), ("value", "11"));
            screen = app.Do(p => p.Tap("fragment_equipment_jobs_list_view", 0));
            Assert.StartsWith("== ActivityJobDetails", screen);
            Assert.Contains("job_name TextView \"Name: Yearly inspection\"", screen);
            // Completed meanwhile by another user, the job is gone from the tab on return.
            screen = app.Do(p => p.Back());
            Assert.Contains("fragment_equipment_jobs_no_jobs_view TextView \"No jobs found\"", screen);
            Assert.DoesNotContain("[0]", screen);
            // Plus starts a new job with the Lathe already filled in.
            screen = app.Do(p => p.Tap("fragment_equipment_jobs_new_button"));
            Assert.StartsWith("== ActivityNewJob", screen);
            Assert.Contains("newJobAssetNameLabel TextView \"Lathe\"", screen);
        }

        [Fact]
        public void LogisticsTabSendsNormalAndUrgentRequestsAndAnswersAndAdvancesOne()
        {
            using var app = new AppSession();
            Open(app, Press1);
            // Tab 5 of Press 1 is Logistics.
            app.Do(p => p.Tap("equipmentdetails_viewpager", 5));

            // A normal request to entry 1 of the users list, with request type 1, Tuonti
            // (delivery). It is listed at row 0 in state Uusi, with the app's user as sender.
            app.Do(p => p.Tap("fragment_equipment_logistics_normal_button"));
            app.Do(p => p.Tap("users_spinner"));
            app.Do(p => p.Dialog("1"));
            app.Do(p => p.Tap("spinner_Type", 1));
            app.Do(p => p.Type("message_edittext", "Bring oil"));
            Assert.Contains("[0] Tuonti (delivery) |  Uusi  | Message: Bring oil | Sender jdoe | Recipient: mike", app.Do(p => p.Dialog("Ok")));
            // The urgent request goes to team entry 1, Warehouse, with the default type Haku
            // (pick-up), and lands above the first request.
            app.Do(p => p.Tap("fragment_equipment_logistics_urgent_button"));
            app.Do(p => p.Tap("teams_spinner"));
            app.Do(p => p.Dialog("1"));
            app.Do(p => p.Type("message_edittext", "Fetch the drums"));
            var screen = app.Do(p => p.Dialog("Ok"));
            Assert.Contains("[0] Haku (pick-up) |  Uusi  | Message: Fetch the drums | Sender jdoe | Recipient: Warehouse", screen);
            Assert.Contains("[1] Tuonti (delivery) |  Uusi  | Message: Bring oil", screen);

            // Row 1 is the normal request and row 0 the urgent one, as their priority text shows.
            Assert.Contains("priority_content_textview TextView \"Normal\"", app.Do(p => p.Tap("fragment_equipment_logistics_list_view", 1)));
            app.Do(p => p.Dialog("Close"));
            Assert.Contains("priority_content_textview TextView \"Urgent\"", app.Do(p => p.Tap("fragment_equipment_logistics_list_view", 0)));
            app.Do(p => p.Tap("respondButton"));
            app.Do(p => p.Type("description_edittext", "On my way"));
            Assert.Contains("-- toast: Response Sent", app.Do(p => p.Dialog("Ok")));
            // Each tap of nextStateButton moves the request on by one state: Uusi to Kuitattu,
            // then Aloitettu, then Valmis, where the button is gone.
            foreach (var state in new[] { "Kuitattu", "Aloitettu", "Valmis" })
            {
                Assert.Contains("status_content_textview TextView \"" + state + "\"", screen = app.Do(p => p.Tap("nextStateButton")));
            }

            Assert.DoesNotContain("nextStateButton", screen);
            screen = app.Do(p => p.Dialog("Close"));
            Assert.Contains("[0] Haku (pick-up) |  Valmis  | Message: Fetch the drums", screen);
            // The server's last request on Press 1 carries the response text.
            Assert.Contains("\"message\":\"On my way\"", Post(app, "tp/get_last_logistics_req", ("equipment_id", "101")));

            // Without the server: the state stays with its button back, no response is said to be sent, a new request says it failed.
            app.Do(p => p.Tap("fragment_equipment_logistics_list_view", 1));
            app.Backend.Dispose();
            screen = app.Do(p => p.Tap("nextStateButton"));
            Assert.Contains("status_content_textview TextView \"Uusi\"", screen);
            // The NewLine straight after the label means the button has no " (disabled)" suffix,
            // so it can be tapped again.
            Assert.Contains("nextStateButton Button \"Kuitattu\"" + Environment.NewLine, screen);
            app.Do(p => p.Tap("respondButton"));
            app.Do(p => p.Type("description_edittext", "Later"));
            Assert.DoesNotContain("-- toast", app.Do(p => p.Dialog("Ok")));
            app.Do(p => p.Dialog("Close"));
            app.Do(p => p.Tap("fragment_equipment_logistics_normal_button"));
            app.Do(p => p.Tap("users_spinner"));
            app.Do(p => p.Dialog("1"));
            Assert.Contains("dialogMessage TextView \"New Logistics Request\"", app.Do(p => p.Dialog("Ok")));
        }

        [Fact]
        public void LogisticsTabAdvancesARequestFromTheSecondPageToItsEnd()
        {
            using var app = new AppSession();
            // Fifteen requests posted on Press 1 fill the first page, so the seed request Bring 2
            // pallets of oil, in state Kuitattu, appears only as row 15 after scrolling.
            for (var i = 1; i <= 15; i++)
            {
                Post(app, "tp/make_logs_request", ("equipment_id", "101"), ("logs_color_code", "2"), ("message", "Load " + i), ("target_team_id", ""),
                    ("target_user_id", "7"), ("sender", "mike"), ("request_type", "175"));
            }

            Open(app, Press1);
            app.Do(p => p.Tap("equipmentdetails_viewpager", 5));
            Assert.Contains("[15] Tuonti (delivery) |  Kuitattu  | Message: Bring 2 pallets of oil", app.Do(p => p.Scroll("fragment_equipment_logistics_list_view")));
            // Advancing a row from the second page works as on the first: Kuitattu to Aloitettu to
            // Valmis, after which the button is gone.
            app.Do(p => p.Tap("fragment_equipment_logistics_list_view", 15));
            Assert.Contains("status_content_textview TextView \"Aloitettu\"", app.Do(p => p.Tap("nextStateButton")));
            var screen = app.Do(p => p.Tap("nextStateButton"));
            Assert.Contains("status_content_textview TextView \"Valmis\"", screen);
            Assert.DoesNotContain("nextStateButton", screen);
        }

        [Fact]
        public void DocumentsTabOpensADocumentShowsAnotherUsersOnPullAndUploadsAPickedFile()
        {
            using var app = new AppSession();
            Open(app, Press1);
            // Documents is tab 6, and document 77 is the seed manual.
            Assert.Contains("[0] Id: 77 | Name: press1_manual.txt | Description: Operating manual", app.Do(p => p.Tap("equipmentdetails_viewpager", 6)));

            var manual = Path.Combine(app.DataDir, "sdcard", "press1_manual.txt");
            Assert.Contains("-- request: android.intent.action.VIEW file://" + manual + " text/plain", app.Do(p => p.Tap("fragment_equipment_documents_list_view", 0)));
            Assert.StartsWith("Press 1 operating manual", File.ReadAllText(manual));
            app.Do(p => p.Back());

            // The second session uploads wiring.pdf for equipment 101, and it shows as document 79
            // only after a pull on the swipe container.
            Post(app, "uploads/do_upload", new MultipartFormDataContent
            {
                { new StringContent("eq-doc"), "file_type" }, { new StringContent("101"), "ref_id" }, { new StringContent("Wiring"), "descr" },
                { new ByteArrayContent(new byte[] { 1, 2 }), "files[]", "wiring.pdf" },
            });
            Assert.Contains("[0] Id: 79 | Name: wiring.pdf | Description: Wiring", app.Do(p => p.Tap("fragment_equipment_documents_swipeContainer")));

            // A file whose name has two dots is picked from outside the app. Its full name is
            // kept, and after a description and Ok it becomes document 80 at the top.
            var file = Path.Combine(app.DataDir, "spare.parts.txt");
            File.WriteAllText(file, "Seal 40mm");
            app.Do(p => p.Tap("fragment_equipment_documents_new_button"));
            Assert.Contains("errorTextView TextView \"Upload Document\"", app.Do(p => p.Pick(file)));
            app.Do(p => p.Type("description_edittext", "Spare parts"));
            var screen = app.Do(p => p.Dialog("Ok"));
            Assert.Contains("[0] Id: 80 | Name: spare.parts.txt | Description: Spare parts", screen);
            Assert.Contains("[1] Id: 79 | Name: wiring.pdf", screen);
            // Opening the upload saves it under sdcard by its name and again asks to view it as
            // text/plain.
            Assert.Contains("-- request: android.intent.action.VIEW file://" + Path.Combine(app.DataDir, "sdcard", "spare.parts.txt") + " text/plain",
                app.Do(p => p.Tap("fragment_equipment_documents_list_view", 0)));
            app.Do(p => p.Back());

            app.Backend.Dispose();
            // With the server gone, row 2 (the manual) opens nothing, and a pull leaves only the
            // no-data text.
            screen = app.Do(p => p.Tap("fragment_equipment_documents_list_view", 2));
            Assert.DoesNotContain("-- request", screen);
            screen = app.Do(p => p.Tap("fragment_equipment_documents_swipeContainer"));
            Assert.Contains("fragment_equipment_documents_no_document_found_text_view TextView \"No data to display\"", screen);
            Assert.DoesNotContain("press1_manual.txt", screen);
        }
    }
}
