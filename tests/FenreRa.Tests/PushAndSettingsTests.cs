/*
 * Raises andon and logistics calls as a second account straight on the backend, and captures the
 * console text the backend prints for each push it would send. That text is parsed for the message
 * and call id, then handed to the simulated phone as a push payload. Each test can then follow the
 * data from the backend call to the notification, the pop-up and the screens that come after. Each
 * test owns an AppSession disposed at its end, and every check is made on the screen text an
 * action returns.
 */
using System.Text.RegularExpressions;
using Android.App;
using Xunit;

namespace FenreRa.Tests
{
    /// <summary>
    /// Push registration, andon and logistics pushes, responding to them, and settings (jobs 23-27,
    /// 55-56), from the launcher. Calls are raised by mike's session, as a second phone would; the
    /// device is handed the push that the backend prints.
    /// </summary>
    public class PushAndSettingsTests
    {
        /// <summary>
        /// Shared by several tests so the same call, and so the same printed push, is raised each
        /// time; %20 is a URL-encoded space, which is why screens show the message with a plain
        /// space.
        /// </summary>
        private const string LatheAlarmForJdoe = "tp/make_andon_call?andon_color_code=2&equipment_id=102&message=Chuck%20loose&sender=mike&target_team_id=&target_user_id=7";

        /// <summary>Calls the backend as mike; returns its answer and what it printed meanwhile (the pushes it would send).</summary>
        private static string AsMike(AppSession app, string pathAndQuery)
        {
            // The backend reports pushes only by printing them, so Console.Out is swapped for the
            // call and the old writer kept.
            var console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                // The printed text is appended after the reply, so callers can search one string
                // for both, as Push does.
                return app.Backend.Post("mike@example.com", "andon8", pathAndQuery, null) + printed;
            }
            finally
            {
                // Console.Out is process-wide, so it is restored in finally; otherwise a throwing
                // call would leave later output going into this writer.
                Console.SetOut(console);
            }
        }

        /// <summary>Hands the device the push printed by the backend (message="..." andon_call_id=N).</summary>
        private static string Push(AppSession app, string printed)
        {
            // The greedy (.*) runs to the last quote followed by andon_call_id, so quotes inside
            // the message stay part of it.
            var push = Regex.Match(printed, "message=\"(.*)\" andon_call_id=(\\d+)");
            // Only the two fields the backend prints are sent; the result is the screen after the
            // push arrives.
            return app.Do(p => p.Push(new Dictionary<string, string> { ["message"] = push.Groups[1].Value, ["andon_call_id"] = push.Groups[2].Value }));
        }

        [Fact]
        public void SignInAtStartRegistersTheDeviceForTheUsersPushes()
        {
            using var app = new AppSession();
            app.LogIn();
            // The restart signs in from saved credentials; the push line must name the host's
            // registration id, proving that start-up sign-in registered the device.
            app.Restart();

            Assert.Contains("push: to android " + AndroidHost.RegistrationId + " (jdoe)", AsMike(app, LatheAlarmForJdoe));
        }

        [Fact]
        public void APushShowsANotificationAndThePopUpWhoseCloseClosesItAndTheNotificationOpensTheCall()
        {
            using var app = new AppSession();
            app.LogIn();

            // Signed in, the push both opens the pop-up and posts notification 1; closing the
            // pop-up returns to the main menu.
            var screen = Push(app, AsMike(app, LatheAlarmForJdoe));
            Assert.StartsWith("== ActivityDialog", screen);
            Assert.Contains("dialogMessage TextView \"New Andon received\"", screen);
            Assert.Contains("-- notification 1: FLiQ: Andon: Lathe - Chuck loose (mike)", screen);
            Assert.StartsWith("== ActivityMainMenu", app.Do(p => p.Dialog("Close")));

            // Opening the notification removes it, so a second tap throws.
            screen = app.Do(p => p.Notification(1));
            Assert.StartsWith("== ActivityRespond", screen);
            Assert.Contains("Andon: Lathe - Chuck loose (mike)", screen);
            Assert.Throws<InvalidOperationException>(() => app.Phone.Notification(1));
        }

        [Fact]
        public void TheNotificationTappedWhenSignedOutOpensTheCallAfterLogin()
        {
            using var app = new AppSession();
            app.LogIn();
            // Signing out first, so the push arrives with no session.
            app.Do(p => p.Tap("baselayout_logout_button"));
            app.Do(p => p.Dialog("Ok"));

            // Signed out, only a notification is posted; tapping it leads to login, and logging in
            // then goes on to the call.
            Assert.DoesNotContain("-- dialog", Push(app, AsMike(app, LatheAlarmForJdoe)));
            Assert.StartsWith("== ActivityLogin", app.Do(p => p.Notification(1)));

            var screen = app.LogIn();
            Assert.StartsWith("== ActivityRespond", screen);
            Assert.Contains("Andon: Lathe - Chuck loose (mike)", screen);
        }

        [Fact]
        public void ANotificationWithNoCallOpensTheMainMenuOnlySignedInOrAfterLogin()
        {
            using var app = new AppSession();
            app.LogIn();
            // No andon_call_id, so the notification has no call to open.
            var push = new Dictionary<string, string> { ["message"] = "Service break at noon" };
            app.Do(p => p.Push(push));
            app.Do(p => p.Dialog("Close"));
            Assert.StartsWith("== ActivityMainMenu", app.Do(p => p.Notification(1)));

            app.Do(p => p.Tap("baselayout_logout_button"));
            app.Do(p => p.Dialog("Ok"));
            app.Do(p => p.Push(push));
            // The first notification is still counted, so this one is number 2; signed out it
            // leads to login, and login to the main menu.
            Assert.StartsWith("== ActivityLogin", app.Do(p => p.Notification(2)));
            Assert.StartsWith("== ActivityMainMenu", app.LogIn());
        }

        [Fact]
        public void AnAnswerToAnAndonPushReachesTheCallAndShowsItsDetails()
        {
            using var app = new AppSession();
            app.LogIn();
            // A push in the printed form for a call this test never raised; View on the pop-up
            // opens the respond screen.
            Push(app, "message=\"Andon: Press 1 - Oil leak (mike)\" andon_call_id=900");
            Assert.StartsWith("== ActivityRespond", app.Do(p => p.Dialog("View")));
            app.Do(p => p.Type("messageEditText", "On my way"));
            app.Do(p => p.Tap("viewButton"));

            // Confirming the answer opens the details of the call id carried by the push.
            var screen = app.Do(p => p.Dialog("Ok"));
            Assert.StartsWith("== ActivityAndonDetails", screen);
            Assert.Contains("fragment_andon_details_id_text_view TextView \"Id: 900\"", screen);
            app.Do(p => p.Tap("baselayout_home_button"));
            // Tab 2 of the pager lists the call with its message, and no text containing " min" is
            // expected on it.
            screen = app.Do(p => p.Tap("pager", 2));
            Assert.Contains("[0] Press 1 | Message: Oil leak", screen);
            Assert.DoesNotContain(" min", screen);
        }

        [Fact]
        public void ALogisticsPushOpensTheRequestWhichIsAnsweredAndAdvanced()
        {
            using var app = new AppSession();
            app.LogIn();
            // A logistics request prints its push in the same message/andon_call_id form, so Push
            // handles it too; the text is kept to replay later.
            var printed = AsMike(app, "tp/make_logs_request?equipment_id=101&logs_color_code=2&message=Bring%20oil&target_team_id=&target_user_id=7&sender=mike&request_type=175");
            Push(app, printed);
            var screen = app.Do(p => p.Dialog("View"));
            Assert.Contains("Logistiikkakutsu: Press 1 - Bring oil", screen);
            Assert.Contains("viewButton Button \"View\"", screen);

            screen = app.Do(p => p.Tap("viewButton"));
            Assert.Contains("status_content_textview TextView \"Uusi\"", screen);
            Assert.Contains("respondButton Button \"Respond\"", screen);
            app.Do(p => p.Tap("respondButton"));
            app.Do(p => p.Type("description_edittext", "Coming now"));
            Assert.Contains("-- toast: Response Sent", app.Do(p => p.Dialog("Ok")));
            // Advancing changes the status label, and the request read back from the backend holds
            // the typed answer.
            Assert.Contains("status_content_textview TextView \"Kuitattu\"", app.Do(p => p.Tap("nextStateButton")));
            Assert.Contains("\"message\":\"Coming now\"", AsMike(app, "tp/get_logistics_req?logreq_id=302"));

            // Done by the time its push is opened again: no next state or answer is offered.
            AsMike(app, "tp/update_field_logreq?field=status_id&value=11&logreq_id=302");
            app.Do(p => p.Dialog("Close"));
            Push(app, printed);
            app.Do(p => p.Dialog("View"));
            screen = app.Do(p => p.Tap("viewButton"));
            Assert.Contains("status_content_textview TextView \"Valmis\"", screen);
            Assert.DoesNotContain("nextStateButton", screen);
        }

        [Fact]
        public void AChosenLanguageShowsTheMainMenuInItAndIsKept()
        {
            using var app = new AppSession();
            app.LogIn();
            app.Do(p => p.Tap("buttonSettings"));
            // The language list shows an entry at index 2; picking entry 0 goes straight to the
            // main menu with no dialog left, in other tab names.
            Assert.Contains("[2] Svenska", app.Do(p => p.Tap("settings_language_button")));

            var screen = app.Do(p => p.Dialog("0"));
            Assert.StartsWith("== ActivityMainMenu", screen);
            Assert.Contains("tabs: *Laitteet | Työt | Andon", screen);
            Assert.DoesNotContain("-- dialog", screen);
            // After a restart the tabs keep the chosen language.
            Assert.Contains("tabs: *Laitteet | Työt | Andon", app.Restart());
        }

        [Fact]
        public void ClearInSettingsForgetsTheLoginAndShowsTheLoginScreen()
        {
            using var app = new AppSession();
            app.LogIn();
            app.Do(p => p.Tap("buttonSettings"));

            // Clear asks to log out; confirming shows login, and after a restart the username is
            // empty and register is offered, so nothing saved remains.
            Assert.Contains("Do you want to logout?", app.Do(p => p.Tap("settings_clear_button")));
            Assert.StartsWith("== ActivityLogin", app.Do(p => p.Dialog("Ok")));

            var screen = app.Restart();
            Assert.StartsWith("== ActivityLogin", screen);
            Assert.Contains("activity_login_username_edittext EditText \"\"", screen);
            Assert.Contains("activity_login_register_button", screen);
        }
    }
}
