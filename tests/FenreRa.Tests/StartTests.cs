/*
 * Runs the app from the launcher through start-up, sign-in, registration and sign-out. Each test
 * builds its own AppSession and checks the screen text returned after each step. Restart launches
 * the app again, so tests that call it check what was saved: credentials, the address, or nothing.
 * Some tests dispose the session's backend so the saved sign-in fails, and one of them uses a
 * second BackendHost instead.
 */
using Xunit;

namespace FenreRa.Tests
{
    /// <summary>Starting the app, signing in and out (jobs 1-7), from the launcher.</summary>
    public class StartTests
    {
        [Fact]
        public void SavedCredentialsSignInBehindTheSplashAndShowTheMainMenuOnce()
        {
            using var app = new AppSession();
            app.LogIn();

            var screen = app.Restart();

            // Line endings are normalised so the header must be followed by a newline on any
            // platform, meaning the main menu is the first screen shown after the splash.
            Assert.StartsWith("== ActivityMainMenu\n", screen.ReplaceLineEndings("\n"));
            Assert.Contains("tabs: *Assets | Jobs | Andon", screen);
        }

        [Fact]
        public void LoginWithAddressShowsTheMainMenuWithTheUsersModules()
        {
            using var app = new AppSession();
            // A new session opens on the login screen.
            Assert.StartsWith("== ActivityLogin", app.Screen);

            var screen = app.LogIn();

            Assert.StartsWith("== ActivityMainMenu", screen);
            Assert.Contains("tabs: *Assets | Jobs | Andon", screen);
        }

        [Fact]
        public void AUserLoggedInAfterTheSavedSignInFailedIsTheOneSignedInByANotification()
        {
            using var app = new AppSession();
            app.LogIn();
            // With the backend gone, the saved sign-in at restart fails and the app stays on
            // login.
            app.Backend.Dispose();
            app.Restart();
            using var other = new BackendHost();
            // Reset clears the stored address so a new one can be typed.
            app.Do(p => p.Tap("address_reset_address_button"));
            app.Do(p => p.Type("activity_login_username_edittext", "mike@example.com"));
            app.Do(p => p.Type("activity_login_password_edittext", "andon8"));
            app.Do(p => p.Type("activity_login_address_edittext", other.Url));
            app.Do(p => p.Tap("activity_login_login_button"));
            app.Do(p => p.Push(new Dictionary<string, string> { ["message"] = "Service break at noon" }));
            app.Do(p => p.Dialog("Close"));

            // The notification opens the main menu of the account typed here, with only the Andon
            // tab, not the one saved earlier.
            var screen = app.Do(p => p.Notification(1));
            Assert.StartsWith("== ActivityMainMenu", screen);
            Assert.Contains("tabs: *Andon", screen);
        }

        [Fact]
        public void WrongPasswordShowsTheLoginErrorAndSavesNothing()
        {
            using var app = new AppSession();

            // A rejected password shows the error, and the restart still lands on login, so
            // nothing was saved.
            Assert.Contains("Invalid user or password", app.LogIn(password: "wrong"));
            Assert.StartsWith("== ActivityLogin", app.Restart());
        }

        [Fact]
        public void EmptyFieldsAreEachAskedFor()
        {
            using var app = new AppSession();
            // The address field is cleared too, so all three messages must appear, in this order.
            app.Do(p => p.Type("activity_login_address_edittext", ""));

            var screen = app.Do(p => p.Tap("activity_login_login_button"));

            Assert.Contains("Please insert username\nPlease insert password\nPlease insert url", screen.ReplaceLineEndings("\n"));
        }

        [Fact]
        public void ResetOnTheLoginScreenForgetsTheStoredAddress()
        {
            using var app = new AppSession();
            app.LogIn();
            app.Backend.Dispose();
            // The saved sign-in fails, and login shows no address field because an address is
            // stored.
            Assert.DoesNotContain("activity_login_address_edittext", app.Restart());

            var screen = app.Do(p => p.Tap("address_reset_address_button"));

            Assert.Contains("activity_login_address_edittext EditText \"\"", screen);
            // After reset and a restart the register button shows, so the address was not kept.
            Assert.Contains("activity_login_register_button", app.Restart());
        }

        [Fact]
        public void BackOnTheLoginScreenAsksToQuitAndOkEndsTheApp()
        {
            using var app = new AppSession();

            // Back on login asks to quit; Ok ends the app.
            Assert.Contains("Do you want to quit galtaZo?", app.Do(p => p.Back()));
            Assert.StartsWith("== (the app has ended)", app.Do(p => p.Dialog("Ok")));
        }

        [Fact]
        public void RegisteringACompanyAccountLeadsBackToLoginAndTheEmailIsThenTaken()
        {
            using var app = new AppSession();

            // The same email is sent twice: the first registration succeeds, and the second fails
            // because it is taken.
            Assert.Contains("\"Success!\"", Register(app));
            Assert.StartsWith("== ActivityLogin", app.Do(p => p.Dialog("Close")));
            Assert.Contains("Failed to register", Register(app));
        }

        /// <summary>
        /// Fills the company form with fixed values and ticks the agreement, so every call submits
        /// the same email; returns the screen after submitting.
        /// </summary>
        private static string Register(AppSession app)
        {
            app.Do(p => p.Tap("activity_login_register_button"));
            app.Do(p => p.Type("AccountNameEditText", "Acme Oy"));
            app.Do(p => p.Type("EmailEditText", "boss@acme.example"));
            app.Do(p => p.Tap("AgreementCheckbox"));
            return app.Do(p => p.Tap("registerButton"));
        }

        [Fact]
        public void LogoutShowsLoginAndTheNextStartDoesNotSignIn()
        {
            using var app = new AppSession();
            app.LogIn();
            // Logout asks for confirmation; after Ok, a restart also stays on login, so the
            // credentials were dropped.
            app.Do(p => p.Tap("baselayout_logout_button"));

            Assert.StartsWith("== ActivityLogin", app.Do(p => p.Dialog("Ok")));
            Assert.StartsWith("== ActivityLogin", app.Restart());
        }

        [Fact]
        public void HomeButtonOfAnInnerScreenGoesBackToTheMainMenu()
        {
            using var app = new AppSession();
            app.LogIn();
            // Settings is an inner screen whose home button returns to the main menu.
            Assert.StartsWith("== ActivitySettings", app.Do(p => p.Tap("buttonSettings")));

            Assert.StartsWith("== ActivityMainMenu", app.Do(p => p.Tap("baselayout_home_button")));
        }
    }
}
