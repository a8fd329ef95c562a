using Xunit;

namespace FenreRa.Tests
{
    /// <summary>Starting the app, signing in and out (jobs 1-7), from the launcher.</summary>
    public class StartTests
    {
        [Fact]
        public void LoginWithAddressShowsTheMainMenuWithTheUsersModules()
        {
            using var app = new AppSession();
            Assert.StartsWith("== ActivityLogin", app.Screen);

            var screen = app.LogIn();

            Assert.StartsWith("== ActivityMainMenu", screen);
            Assert.Contains("tabs: *Assets | Jobs | Andon", screen);
        }
    }
}
