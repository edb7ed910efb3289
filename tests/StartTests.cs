/*
 * Runs the app from its start page through sign-in, sleep and resume, and then starts it again on
 * the same data. SignInAsync fills the AuthPage entries and taps its sign-in button. The test then
 * checks that MainPage shows the signed-in user, and uses SyncRuns to see the sync timer set after
 * sign-in, cleared by sleep and set again by resume. The second start must open MainPage directly.
 */
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using RapidServiceRequest.Views;
using RapidServiceRequest.Views.Auth;
using RapidServiceRequest.Views.Controls;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xunit;
using static RapidServiceRequest.Tests.AppFixture;

namespace RapidServiceRequest.Tests
{
    public class StartTests
    {
        /// <summary>Signs alice in through AuthPage's own entries and Login button.</summary>
        public static async Task SignInAsync(AppFixture app, string user = "alice@example.com", string password = "Alice#2024")
        {
            // Until and Ui come from the statically imported AppFixture; the entries are only
            // looked up once AuthPage is the shown page.
            await Until(() => RapidServiceRequest.Host.AppStart.ShownPage(app.App) is AuthPage);
            await Ui(() =>
            {
                var page = (AuthPage)RapidServiceRequest.Host.AppStart.ShownPage(app.App);
                page.FindByName<RadEntry>("SignInUsername").Text = user;
                page.FindByName<RadEntry>("SignInPassword").Text = password;
                // The button is matched by its resource text, and Tap raises its tap gestures
                // rather than a click.
                ViewTree.Tap(ViewTree.Find<IconButton>(page, b => b.Text == Resx.AppResources.SignInCapitalized));
            });
        }

        [Fact]
        public async Task SignInShowsHomeAndASecondStartKeepsTheSession()
        {
            await using var first = await StartAsync();
            Assert.IsType<AuthPage>(first.Shown);

            await SignInAsync(first);
            await Until(() => RapidServiceRequest.Host.AppStart.ShownPage(first.App) is MainPage);
            Assert.Equal("alice@example.com", first.App.Data.LoggedUser.Username);
            Assert.True(SyncRuns(first.App));
            await first.SleepAsync();
            Assert.False(SyncRuns(first.App));
            await Ui(() => first.App.SendResume());
            Assert.True(SyncRuns(first.App));
            await first.SleepAsync();

            // sameDataAs reuses the first run's stored data, so MainPage here shows the session
            // survived the first app going to sleep.
            await using var second = await StartAsync(sameDataAs: first);
            Assert.IsType<MainPage>(second.Shown);
        }

        /// <summary>
        /// Reads the private syncTimer field by reflection. If that field is renamed, GetField
        /// returns null and this call throws.
        /// </summary>
        private static bool SyncRuns(RSRApp app) =>
            typeof(RSRSynchronizationProcessor).GetField("syncTimer", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(app.SynchronizationProcessor) != null;
    }
}
