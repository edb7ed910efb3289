/*
 * End-to-end xUnit tests for the account screens, each starting its own app with StartAsync and
 * disposing it through await using. Each test drives the app as a user would: it types into
 * entries, taps buttons, and presses hardware back. It then checks both sides of each action. The
 * server side is read from the API stub's State under a lock on that object, and the device side
 * from the app's UserTable and the shown page or screen. The private helpers at the end find views
 * by x:Name, label, watermark or text, and answer alerts. Most tests reach the profile through
 * SignedInAliceAsync and OpenProfileAsync.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using RapidServiceRequest.Common;
using RapidServiceRequest.Droid;
using RapidServiceRequest.Host;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Views;
using RapidServiceRequest.Views.Auth;
using RapidServiceRequest.Views.Controls;
using RapidServiceRequest.Views.Dialogs;
using RapidServiceRequest.Views.Documnets;
using RapidServiceRequest.Views.Home;
using RapidServiceRequest.Views.Payments;
using RapidServiceRequest.Views.Profile;
using Rg.Plugins.Popup.Services;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static RapidServiceRequest.Tests.AppFixture;

namespace RapidServiceRequest.Tests
{
    /// <summary>The account jobs: sign in, sign up, password reset, log out, profile, change password, support, documents, payments.</summary>
    public class AccountJobsTests
    {
        [Fact]
        public async Task SignInStoresTheUserRegistersTheDeviceAndShowsHome()
        {
            // The fixture is disposed when the test ends, so no app is shared between tests.
            await using var app = await StartAsync();
            await StartTests.SignInAsync(app);
            await Until(() => Shown(app) is MainPage);

            Assert.IsType<HomeView>(await Ui(() => Screen(app)));
            // The signed-in user is written to the local user table as well as being shown on the
            // home screen.
            Assert.Equal("alice@example.com", app.App.Data.UserTable.GetLoggedUser().Username);
            // Push registration is checked on the server record, and is waited for rather than
            // asserted at once.
            await Until(() => Alice(app).PushTokens.Contains("host-push-token"));
        }

        [Fact]
        public async Task SignInSendsNothingWithABlankFieldAndShowsTheServersMessageForAWrongPassword()
        {
            await using var app = await StartAsync();
            await Until(() => Shown(app) is AuthPage);

            // The first pair has an empty username and the second a password of only a space; each
            // must be stopped before any request is made.
            foreach (var (user, password) in new[] { ("", "Alice#2024"), ("alice@example.com", " ") })
            {
                // The button is returned from the delegate so that its IsEnabled can be read after
                // the tap has been handled.
                var login = await Ui(() =>
                {
                    var page = (AuthPage)Shown(app);
                    page.FindByName<RadEntry>("SignInUsername").Text = user;
                    page.FindByName<RadEntry>("SignInPassword").Text = password;
                    var button = ViewTree.Find<IconButton>(page, b => b.Text == AppResources.SignInCapitalized);
                    ViewTree.Tap(button);
                    return button;
                });
                await Ui(() => { });
                // The password is cleared and the loading dialog shown only when the login goes out.
                Assert.False(await Ui(() => login.IsEnabled));
                Assert.Equal(password, await Ui(() => ((AuthPage)Shown(app)).FindByName<RadEntry>("SignInPassword").Text));
                Assert.Empty(PopupNavigation.Instance.PopupStack);
            }

            // This password differs from the seeded one, so the stub answers with its
            // bad-credentials message.
            await StartTests.SignInAsync(app, password: "Alice#2025");
            var alert = await AnswerAlertAsync();
            // Comparing a tuple checks the alert's title and message in one assertion; the message
            // is the app's localized text for the server's message ID.
            Assert.Equal((AppResources.Error, ServerMessage(ApiStub.ApiServer.Msg.BadCredentials)), (alert.Title, alert.Message));
            Assert.IsType<AuthPage>(await Ui(() => Shown(app)));
            // A failed sign-in must not leave a logged user behind in the local table.
            Assert.Null(app.App.Data.UserTable.GetLoggedUser());
        }

        [Fact]
        public async Task SignUpShowsTheFormsErrorsThenCreatesTheAccountAndSignsIn()
        {
            await using var app = await StartAsync();
            await Until(() => Shown(app) is AuthPage);
            var page = await Ui(() => (AuthPage)Shown(app));
            var signUp = await Ui(() => ViewTree.Find<IconButton>(page, b => b.Text == AppResources.SignUpCapitalized));

            await Ui(() =>
            {
                // Each bad value is followed by a focus change, so validation runs as it would
                // when the user leaves the field.
                TypeAndLeave(page, "SignUpFirstName", " ");
                TypeAndLeave(page, "SignUpLastName", "");
                TypeAndLeave(page, "SignUpEmail", "jane.doe");
                TypeAndLeave(page, "SignUpPhoneCountryCode", "44");
                TypeAndLeave(page, "SignUpPhone", "217-555-0199");
                TypeAndLeave(page, "SignUpUsername", "");
                TypeAndLeave(page, "SignUpCompany", "");
                TypeAndLeave(page, "SignUpPassword", "janedoe2024");
                TypeAndLeave(page, "SignUpConfirmPassword", "Jane#2024");
            });
            // The country code field is left out of this list; it is checked later on its own.
            var fields = new[] { "SignUpFirstName", "SignUpLastName", "SignUpEmail", "SignUpPhone", "SignUpUsername",
                "SignUpCompany", "SignUpPassword", "SignUpConfirmPassword" };
            // Each field's RadBorder is two parents above its entry. The query collects the fields
            // whose border is not red, so an empty list means all eight were marked as bad.
            Assert.Equal(Array.Empty<string>(), await Ui(() => fields.Where(f => ((RadBorder)page.FindByName<RadEntry>(f).Parent.Parent).BorderColor != Color.Red).ToList()));
            Assert.False(await Ui(() => signUp.IsEnabled));

            await Ui(() =>
            {
                // The confirmation keeps its earlier value; only the password is corrected here,
                // so the two now match.
                TypeAndLeave(page, "SignUpFirstName", "Jane");
                TypeAndLeave(page, "SignUpLastName", "Doe");
                TypeAndLeave(page, "SignUpEmail", "jane.doe@example.com");
                TypeAndLeave(page, "SignUpPhone", "2175550199");
                TypeAndLeave(page, "SignUpUsername", "jane");
                TypeAndLeave(page, "SignUpCompany", "Doe Paving");
                TypeAndLeave(page, "SignUpPassword", "Jane#2024");
            });
            // The country code is checked apart from the number: "44" has no plus.
            Assert.False(await Ui(() => signUp.IsEnabled));
            // Once the code has a leading plus, the only remaining bad field is cleared.
            await Ui(() => TypeAndLeave(page, "SignUpPhoneCountryCode", "+1"));
            await Ui(() => TypeAndLeave(page, "SignUpConfirmPassword", "Jane#2024"));
            Assert.True(await Ui(() => signUp.IsEnabled));
            await Ui(() => ViewTree.Tap(signUp));

            await Until(() => Shown(app) is MainPage);
            // Single throws if no user or more than one user has this username, so this also
            // proves exactly one account was created.
            var jane = app.Api.State.Users.Single(u => u.Username == "jane");
            // The stored phone is the country code joined to the digits: "+1" plus "2175550199"
            // gives "+12175550199".
            Assert.Equal(("Jane", "Doe", "jane.doe@example.com", "+12175550199", "Doe Paving", "Jane#2024"),
                (jane.FirstName, jane.LastName, jane.Email, jane.Phone, jane.Company, jane.Password));
            // The new account is signed in straight away: the local logged user has the server's
            // new ID.
            Assert.Equal(jane.UserID, app.App.Data.UserTable.GetLoggedUser().UserID);
        }

        [Fact]
        public async Task PasswordResetWithTheMailedCodeChangesThePasswordAndAWrongCodeIsRefused()
        {
            await using var app = await StartAsync();
            await Until(() => Shown(app) is AuthPage);
            // The forgot-password control is a plain Button, so SendClicked triggers it directly.
            await Ui(() => ViewTree.Find<Button>(Shown(app), b => b.Text == AppResources.Password_ForgotCapitalized).SendClicked());
            await Until(() => Shown(app) is ResetPasswordPage);
            var page = await Ui(() => Shown(app));

            await Ui(() =>
            {
                Entry(page, AppResources.Username).Text = "bob@example.com";
                ViewTree.Tap(ActionButton(page, AppResources.RequestVerificationCodeCapitalized));
            });
            // The verification-code entry's border only becomes visible once the code request has
            // been answered.
            await Until(() => Entry(page, AppResources.VerificationCode).Parent.Parent is RadBorder { IsVisible: true });
            string code;
            // The code is read under the same lock object the other state reads use, so it is not
            // read while the stub is writing it.
            lock (app.Api.State)
            {
                code = app.Api.State.VerificationCodes["bob@example.com"];
            }

            await Ui(() =>
            {
                // A made-up code must be refused with the server's message before the real one is
                // tried.
                Entry(page, AppResources.VerificationCode).Text = "WRONG1";
                ViewTree.Tap(ActionButton(page, AppResources.VerifyCodeCapitalized));
            });
            Assert.Equal(ServerMessage(ApiStub.ApiServer.Msg.BadVerificationCode), (await AnswerAlertAsync()).Message);

            await Ui(() =>
            {
                // The lower-cased copy of the mailed code is expected to pass, so the check must
                // not depend on letter case.
                Entry(page, AppResources.VerificationCode).Text = code.ToLowerInvariant();
                ViewTree.Tap(ActionButton(page, AppResources.VerifyCodeCapitalized));
            });
            var change = await Ui(() => ActionButton(page, AppResources.Password_ChangeCapitalized));
            await Until(() => change.IsVisible);
            // The first pair matches but is still rejected by the form, and the second differs
            // only in the last letter's case. Change must stay disabled for both.
            foreach (var (password, confirmation) in new[] { ("bobnew2025", "bobnew2025"), ("Bob#2025new", "Bob#2025neW") })
            {
                await Ui(() =>
                {
                    Entry(page, AppResources.Password).Text = password;
                    Entry(page, AppResources.Password_Confirm).Text = confirmation;
                });
                Assert.False(await Ui(() => change.IsEnabled));
            }
            await Ui(() =>
            {
                // The confirmation is corrected to match the password left in the entry from the
                // last loop round.
                Entry(page, AppResources.Password_Confirm).Text = "Bob#2025new";
                ViewTree.Tap(change);
            });
            // The success dialog must be confirmed before the app returns to the sign-in page.
            await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is OkayDialog);
            await Ui(() => ViewTree.Find<CustomRadButton>(PopupNavigation.Instance.PopupStack.Last()).SendClicked());
            await Until(() => Shown(app) is AuthPage);

            // The old password must now fail, and the new one must then sign in.
            await StartTests.SignInAsync(app, "bob@example.com", "Bob#2024x");
            Assert.Equal(ServerMessage(ApiStub.ApiServer.Msg.BadCredentials), (await AnswerAlertAsync()).Message);
            await StartTests.SignInAsync(app, "bob@example.com", "Bob#2025new");
            await Until(() => Shown(app) is MainPage);
        }

        [Fact]
        public async Task HardwareBackOnTheResetPageReturnsToSignInOnceAndOnlyThereLetsTheAppClose()
        {
            await using var app = await StartAsync();
            await Until(() => Shown(app) is AuthPage);
            await Ui(() => ViewTree.Find<Button>(Shown(app), b => b.Text == AppResources.Password_ForgotCapitalized).SendClicked());
            await Until(() => Shown(app) is ResetPasswordPage);

            // The press goes to the navigation page as the platform sends it: handled, one page popped.
            Assert.True(await Ui(() => app.App.MainPage.SendBackButtonPressed()));
            await Until(() => Shown(app) is AuthPage);
            // A single page on the stack shows that exactly one page was popped, not more.
            Assert.Single(await Ui(() => app.App.MainPage.Navigation.NavigationStack));
            // On the root page the press is left to the platform, which closes the app.
            Assert.False(await Ui(() => app.App.MainPage.SendBackButtonPressed()));
            Assert.IsType<AuthPage>(await Ui(() => Shown(app)));
        }

        [Fact]
        public async Task LogoutShowsSignInForgetsTheUserStopsTheSyncAndPrefillsTheName()
        {
            await using var app = await StartAsync();
            await StartTests.SignInAsync(app, "bob@example.com", "Bob#2024x");
            await Until(() => Shown(app) is MainPage);
            // The logout only needs the profile screen, so the wait for synced clients is skipped.
            await OpenProfileAsync(app, waitForClients: false);

            await Ui(() => ViewTree.Tap(ViewTree.Find<IconButton>(Screen(app), b => b.Text == AppResources.Logout)));

            await Until(() => Shown(app) is AuthPage);
            Assert.Null(app.App.Data.UserTable.GetLoggedUser());
            // The sign-in username entry is refilled with the user that just logged out.
            Assert.Equal("bob@example.com", await Ui(() => ((AuthPage)Shown(app)).FindByName<RadEntry>("SignInUsername").Text));
            // Reflection reads the processor's private syncTimer field; null shows the periodic
            // sync was stopped on logout.
            Assert.Null(typeof(RSRSynchronizationProcessor).GetField("syncTimer", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(app.App.SynchronizationProcessor));
        }

        [Fact]
        public async Task ProfileShowsTheUserAndThePrimaryClientsCompany()
        {
            // The app is started already signed in.
            await using var app = await SignedInAliceAsync();
            // The wait for the primary client matters here, because its company name is one of the
            // expected labels.
            await OpenProfileAsync(app);

            // All label texts on the profile screen are collected once, and the asserts below
            // search this list.
            var texts = await Ui(() => ViewTree.All(Screen(app)).OfType<Label>().Select(l => l.Text).ToList());
            Assert.Equal(AppResources.Profile, await Ui(() => HeaderTitle(app)));
            Assert.Contains("Alice Walker", texts);
            Assert.Contains("alice@example.com", texts);
            Assert.Contains("+1 217 555 0101", texts);
            Assert.Contains("Acme Builders", texts);
        }

        [Fact]
        public async Task EditProfileKeepsSaveDisabledOnBadInputAndStoresAValidEdit()
        {
            await using var app = await SignedInAliceAsync();
            await OpenProfileAsync(app);
            await Ui(() => ViewTree.Tap(ViewTree.Find<IconButton>(Screen(app), b => b.Text == AppResources.ProfileEdit_Title)));
            await Until(() => Screen(app) is ProfileEditView);
            var edit = await Ui(() => Screen(app));

            // Each pair is a label and a bad value for the field with that label; the values cover
            // blank, empty, an email without an at sign, and a one-digit phone.
            foreach (var (label, bad) in new[] { (AppResources.FirstName, " "), (AppResources.LastName, ""),
                (AppResources.Email, "alice.example.com"), (AppResources.PhoneNumber, "5") })
            {
                // The old text is saved and put back after the checks, so each bad value is tested
                // with all other fields valid.
                var before = await Ui(() => Field(edit, label).EntryText);
                // Only the inner entry named "Entry" is changed; the field's IsValid is then read
                // from the EntryWithIcon wrapper.
                await Ui(() => Field(edit, label).FindByName<RadEntry>("Entry").Text = bad);
                Assert.False(await Ui(() => SaveEnabled(app)));
                Assert.False(await Ui(() => Field(edit, label).IsValid));
                await Ui(() => Field(edit, label).FindByName<RadEntry>("Entry").Text = before);
            }

            await Ui(() =>
            {
                Field(edit, AppResources.FirstName).FindByName<RadEntry>("Entry").Text = "Alicia";
                Field(edit, AppResources.PhoneNumber).FindByName<RadEntry>("Entry").Text = "+1 217 555 0199";
            });
            Assert.True(await Ui(() => SaveEnabled(app)));
            // The header's Save is a RadBorder, so it is tapped rather than clicked.
            await Ui(() => ViewTree.Tap(Header(app).FindByName<RadBorder>("SaveButton")));

            await Until(() => Screen(app) is ProfileView);
            // The edit must reach the server record and the local user table, and must also be
            // redrawn on the profile screen.
            Assert.Equal(("Alicia", "+1 217 555 0199"), (Alice(app).FirstName, Alice(app).Phone));
            var stored = app.App.Data.UserTable.GetLoggedUser();
            Assert.Equal(("Alicia", "+1 217 555 0199"), (stored.FirstName, stored.Phone));
            Assert.Contains("Alicia Walker", await Ui(() => ViewTree.All(Screen(app)).OfType<Label>().Select(l => l.Text).ToList()));
        }

        [Fact]
        public async Task ChangePasswordChecksTheOldOneWithTheServerAndTheNewOneWorksAtTheNextSignIn()
        {
            await using var app = await SignedInAliceAsync();
            await OpenProfileAsync(app);
            await Ui(() => ViewTree.Tap(ViewTree.Find<IconButton>(Screen(app), b => b.Text == AppResources.Password_Change)));
            await Until(() => Screen(app) is ChangePasswordView);
            var view = await Ui(() => Screen(app));

            // The rest of the old password is typed while the server still answers the check of its first part.
            var vm = await Ui(() => (ViewModels.Profile.ChangePasswordViewModel)view.BindingContext);
            // The event keeps the lock held until it is set.
            var release = new System.Threading.ManualResetEventSlim();
            var holding = false;
            // The task takes the lock on the stub state and then blocks, so any server step that
            // locks the same object stalls. LongRunning gives the blocking wait its own thread.
            // The flag is set inside the lock, so waiting for it proves the lock is held before
            // typing starts.
            var server = Task.Factory.StartNew(() => { lock (app.Api.State) { holding = true; release.Wait(); } }, TaskCreationOptions.LongRunning);
            await Until(() => holding);
            // This is a prefix of the real password, and its check is left hanging on the held
            // lock.
            await Ui(() => Field(view, AppResources.Password_Old).FindByName<RadEntry>("Entry").Text = "Alice#202");
            await Until(() => vm.IsBusy);
            // The full password is typed while the prefix's check is still pending. Save must
            // still become enabled below, so the late answer about the prefix must not decide the
            // field's state.
            await Ui(() => Field(view, AppResources.Password_Old).FindByName<RadEntry>("Entry").Text = "Alice#2024");
            release.Set();
            // Awaiting the task ensures the lock is released before the test goes on.
            await server;
            await Ui(() => Field(view, AppResources.Password_New).FindByName<RadEntry>("Entry").Text = "Alice#2025");
            await Ui(() => Field(view, AppResources.Password_Confirm).FindByName<RadEntry>("Entry").Text = "Alice#2025");
            await Until(() => SaveEnabled(app));
            await Ui(() => ViewTree.Tap(Header(app).FindByName<RadBorder>("SaveButton")));
            // The test waits for both the return to the profile and every popup closing before it
            // reads the server record.
            await Until(() => Screen(app) is ProfileView && PopupNavigation.Instance.PopupStack.Count == 0);
            // The stub now holds the new password.
            Assert.Equal("Alice#2025", Alice(app).Password);

            // After logout the old session is gone, so the sign-in below really tests the new
            // password.
            await Ui(() => ViewTree.Tap(ViewTree.Find<IconButton>(Screen(app), b => b.Text == AppResources.Logout)));
            await StartTests.SignInAsync(app, password: "Alice#2025");
            await Until(() => Shown(app) is MainPage);
        }

        [Fact]
        public async Task ChangePasswordKeepsSaveDisabledForAWrongOldPasswordOrBadNewOne()
        {
            await using var app = await SignedInAliceAsync();
            await OpenProfileAsync(app);
            await Ui(() => ViewTree.Tap(ViewTree.Find<IconButton>(Screen(app), b => b.Text == AppResources.Password_Change)));
            await Until(() => Screen(app) is ChangePasswordView);
            var view = await Ui(() => Screen(app));

            // New password and confirmation first: Save waits for the server's answer on the old one.
            await Ui(() => Field(view, AppResources.Password_New).FindByName<RadEntry>("Entry").Text = "Alice#2025");
            await Ui(() => Field(view, AppResources.Password_Confirm).FindByName<RadEntry>("Entry").Text = "Alice#2025");
            await Ui(() => Field(view, AppResources.Password_Old).FindByName<RadEntry>("Entry").Text = "Alice#2023");
            // The old password is judged by the server, so the test waits for the field to turn
            // invalid instead of asserting at once.
            await Until(() => !Field(view, AppResources.Password_Old).IsValid);
            Assert.False(await Ui(() => SaveEnabled(app)));
            await Ui(() => Field(view, AppResources.Password_Old).FindByName<RadEntry>("Entry").Text = "Alice#2024");
            await Until(() => SaveEnabled(app));

            // A new password typed after its confirmation shows the confirmation as wrong again.
            await Ui(() => Field(view, AppResources.Password_New).FindByName<RadEntry>("Entry").Text = "Alice#2026");
            // The confirmation still holds the earlier value, so changing the new password must
            // mark it wrong again.
            Assert.False(await Ui(() => Field(view, AppResources.Password_Confirm).IsValid));
            // The three pairs are: a new password equal to the old one, a matching pair the form
            // rejects, and a pair that does not match.
            foreach (var (password, confirmation) in new[] { ("Alice#2024", "Alice#2024"), ("alice2025", "alice2025"), ("Alice#2025", "Alice#2026") })
            {
                await Ui(() => Field(view, AppResources.Password_New).FindByName<RadEntry>("Entry").Text = password);
                await Ui(() => Field(view, AppResources.Password_Confirm).FindByName<RadEntry>("Entry").Text = confirmation);
                Assert.False(await Ui(() => SaveEnabled(app)));
            }
            // None of the rejected attempts reached the server; the stored password is unchanged.
            Assert.Equal("Alice#2024", Alice(app).Password);
        }

        [Fact]
        public async Task SupportDialogDialsTheNumberAndLaunchesQuickSupportOrItsStorePage()
        {
            await using var app = await SignedInAliceAsync();
            await OpenProfileAsync(app);
            await Ui(() => ViewTree.Tap(ViewTree.Find<IconButton>(Screen(app), b => b.Text == AppResources.Support)));
            await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is RequestSupportDialog);
            var dialog = PopupNavigation.Instance.PopupStack.Last();

            // The dialer and launcher records are static and shared, so they are emptied before
            // this test counts entries.
            PhoneDialer.DialedNumbers.Clear();
            Launcher.OpenedUris.Clear();
            await Ui(() => ViewTree.Tap(ViewTree.Find<Views.Controls.ImageButton>(dialog, b => b.Text == AppResources.CallSupport)));
            Assert.Equal(new[] { AppResources.SupportPhoneNumber }, PhoneDialer.DialedNumbers);

            var quick = await Ui(() => ViewTree.Find<Views.Controls.ImageButton>(dialog, b => b.Text == AppResources.TeamViewerQuickSupport));
            await Ui(() => ViewTree.Tap(quick));
            await Until(() => Launcher.OpenedUris.Count == 1);
            // With the support app not installed, its store page is opened instead.
            Assert.Equal("market://details?id=com.teamviewer.quicksupport.market", Launcher.OpenedUris[0]);
            // This marks the app's URI scheme as installed for the second tap. The finally block
            // removes it, so the shared static set does not affect other tests.
            Platform.AppLauncher.InstalledApps.Add("tvsqcustomer1://");
            try
            {
                await Ui(() => ViewTree.Tap(quick));
                await Until(() => Platform.AppLauncher.Launched.Contains("tvsqcustomer1://"));
                // Still one opened URI: when the app is installed it is launched directly and the
                // store page is not opened again.
                Assert.Single(Launcher.OpenedUris);
            }
            finally
            {
                Platform.AppLauncher.InstalledApps.Remove("tvsqcustomer1://");
            }

            // A back press on the popup itself closes it.
            await Ui(() => dialog.SendBackButtonPressed());
            await Until(() => PopupNavigation.Instance.PopupStack.Count == 0);
        }

        [Fact]
        public async Task TheResetPagesHelpIconOpensTheSupportDialog()
        {
            await using var app = await StartAsync();
            await Until(() => Shown(app) is AuthPage);
            await Ui(() => ViewTree.Find<Button>(Shown(app), b => b.Text == AppResources.Password_ForgotCapitalized).SendClicked());
            await Until(() => Shown(app) is ResetPasswordPage);

            // The help icon is a Label whose text is "help", so it is found by that text and
            // tapped.
            await Ui(() => ViewTree.Tap(ViewTree.Find<Label>(Shown(app), l => l.Text == "help")));
            await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is RequestSupportDialog);
            await Ui(() => PopupNavigation.Instance.PopupStack.Last().SendBackButtonPressed());
            await Until(() => PopupNavigation.Instance.PopupStack.Count == 0);
        }

        [Theory]
        [InlineData("Documents")]
        [InlineData("Payments")]
        public async Task DocumentsAndPaymentsOpenFromProfileAndBackReturnsToIt(string screen)
        {
            await using var app = await SignedInAliceAsync();
            await OpenProfileAsync(app);
            // The theory's string picks both the button text to tap and the view type expected.
            var title = screen == "Documents" ? AppResources.Documents : AppResources.Payments;

            await Ui(() => ViewTree.Tap(ViewTree.Find<IconButton>(Screen(app), b => b.Text == title)));
            // The wait accepts either view, and the next line checks it is the right one.
            await Until(() => Screen(app) is DocumentsView || Screen(app) is PaymentsView);
            Assert.Equal(screen == "Documents" ? typeof(DocumentsView) : typeof(PaymentsView), await Ui(() => Screen(app).GetType()));
            Assert.Equal(title, await Ui(() => HeaderTitle(app)));

            // Back is sent to the MainPage, which must return to the profile screen rather than
            // leave it.
            await Ui(() => ((MainPage)Shown(app)).SendBackButtonPressed());
            await Until(() => Screen(app) is ProfileView);
            Assert.Equal(AppResources.Profile, await Ui(() => HeaderTitle(app)));
        }

        /// <summary>
        /// Starts a fresh app, signs in with the StartTests defaults and returns after the main
        /// page shows; the caller owns and disposes the fixture.
        /// </summary>
        private static async Task<AppFixture> SignedInAliceAsync()
        {
            var app = await StartAsync();
            await StartTests.SignInAsync(app);
            await Until(() => Shown(app) is MainPage);
            return app;
        }

        /// <summary>The header's person icon; for alice once the first sync has brought her clients.</summary>
        private static async Task OpenProfileAsync(AppFixture app, bool waitForClients = true)
        {
            // When waitForClients is false the condition is true at once, so only the tap and the
            // wait for ProfileView remain.
            await Until(() => !waitForClients || app.App.Data.ServiceClientTable.GetPrimary() != null);
            await Ui(() => ViewTree.Tap(Header(app).FindByName<Label>("ProfileButton")));
            await Until(() => Screen(app) is ProfileView);
        }

        private static ApiStub.UserRecord Alice(AppFixture app)
        {
            lock (app.Api.State)
            {
                // The seeded user has ID 1; Single throws if that ID is missing or repeated. The
                // copy is read under the state lock like other reads.
                return app.Api.State.Users.Single(u => u.UserID == 1);
            }
        }

        /// <summary>Waits for an alert not answered yet, answers it (OK) and returns it.</summary>
        private static async Task<Xamarin.Forms.Internals.AlertArguments> AnswerAlertAsync()
        {
            Xamarin.Forms.Internals.AlertArguments alert = null;
            // The assignment inside the predicate keeps the last alert whose result task is still
            // open, so alerts answered earlier are never returned twice.
            await Until(() => (alert = Alerts.Shown.LastOrDefault(a => !a.Result.Task.IsCompleted)) != null);
            // Setting the result completes the alert's task, which lets the app's awaiting code
            // continue.
            alert.SetResult(true);
            return alert;
        }

        /// <summary>The app's text for a server message ID (APIMessages.resx).</summary>
        private static string ServerMessage(string id) =>
            new System.Resources.ResourceManager("RapidServiceRequest.Resx.APIMessages", typeof(RSRApp).Assembly).GetString(id);

        /// <summary>The page shown (on the main thread).</summary>
        private static Page Shown(AppFixture app) => AppStart.ShownPage(app.App);

        /// <summary>
        /// Every header and screen helper starts here; they assume the shown page is a MainPage,
        /// and the cast throws otherwise.
        /// </summary>
        private static MainContentView MainView(AppFixture app) => ((MainPage)Shown(app)).FindByName<MainContentView>("MainContent");

        private static GeneralHeader Header(AppFixture app) => MainView(app).FindByName<GeneralHeader>("Header");

        private static string HeaderTitle(AppFixture app) => Header(app).FindByName<Label>("TextLabel").Text;

        /// <summary>
        /// Save counts as enabled only when the button is visible and the header's flags include
        /// ActionEnabled.
        /// </summary>
        private static bool SaveEnabled(AppFixture app) =>
            Header(app).FindByName<RadBorder>("SaveButton").IsVisible && Header(app).Flags.HasFlag(UIHeaderFlags.ActionEnabled);

        /// <summary>The screen the user sees: the top full-screen view, else the one in the main area.</summary>
        private static View Screen(AppFixture app)
        {
            var full = MainView(app).FindByName<Grid>("FullScreenHolder");
            // The full-screen holder wins only when it is visible and has children; otherwise the
            // main holder's last child is returned, or null when it is empty.
            return full.IsVisible && full.Children.Count > 0 ? full.Children.Last() : MainView(app).FindByName<Grid>("Holder").Children.LastOrDefault();
        }

        /// <summary>
        /// Fields are matched by their label text, so the resource strings must match the labels
        /// the view sets.
        /// </summary>
        private static EntryWithIcon Field(View screen, string label) => ViewTree.Find<EntryWithIcon>(screen, f => f.EntryLabel == label);

        private static RadEntry Entry(Page page, string watermark) => ViewTree.Find<RadEntry>(page, e => e.WatermarkText == watermark);

        private static IconButton ActionButton(Page page, string text) => ViewTree.Find<IconButton>(page, b => b.Text == text);

        /// <summary>Types into a sign-up entry and leaves it: focus in and out as the renderer reports it.</summary>
        private static void TypeAndLeave(AuthPage page, string name, string text)
        {
            // The entry is found by its x:Name on the page.
            var entry = page.FindByName<RadEntry>(name);
            ((IElementController)entry).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            entry.Text = text;
            ((IElementController)entry).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }
    }
}
