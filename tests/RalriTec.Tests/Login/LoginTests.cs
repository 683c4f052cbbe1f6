/*
 * Drives the app's login flow end to end through AppHarness. Each test starts a harness and acts
 * on the view models of whatever page Application.Current.MainPage shows. It then checks which
 * page is shown, the harness server's tokens, push registrations and outbox, and the text recorded
 * for AppHarness.Saw and AppHarness.Count. The helper properties read the current page again on
 * every access, so a test that uses one while an unexpected page is shown fails at that helper's
 * IsType assertion. Static switches such as BiometricAuthenticationService.Answer and
 * FirebaseMessagingTokenProvider.Token are set before the Reopen or login whose outcome they
 * should shape.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Mopups.Services;
using RalriTec.Common.Data.Cache.SqLite;
using RalriTec.Common.Data.Manager;
using RalriTec.Common.UI.Popup.Error;
using RalriTec.Data.Geofence.Manager.Entity;
using RalriTec.Data.Login.Manager;
using RalriTec.Platforms.StandIn;
using RalriTec.UI.Login;
using RalriTec.UI.Login.ForgotPassword;
using RalriTec.UI.Menu;
using RalriTec.UI.SelectActivityType;
using StandIn;

namespace RalriTec.Tests.Login;

public class LoginTests
{
    /// <summary>
    /// Read fresh on each access, so after any navigation or Reopen it reflects the page now shown,
    /// not the one seen when the test began.
    /// </summary>
    private static Page Shown => Application.Current.MainPage;

    /// <summary>
    /// The IsType assertion makes every use of this helper also check that the login page is the
    /// one shown.
    /// </summary>
    private static LoginPageViewModel LoginViewModel => Assert.IsType<LoginPage>(Shown).ViewModel;

    /// <summary>
    /// Only valid once a login has reached the shell; the menu view model is reached through the
    /// shell's binding context.
    /// </summary>
    private static MainMenuViewModel Menu => ((AppShellViewModel)Assert.IsType<AppShell>(Shown).BindingContext).MenuViewModel;

    /// <summary>
    /// Fills the shown login page and awaits its login command directly. The refusal test relies on
    /// this to try several credential pairs in a row while the login page stays shown.
    /// </summary>
    private static async Task LogIn(string username, string password)
    {
        var vm = LoginViewModel;
        vm.Username = username;
        vm.Password = password;
        await vm.LoginCommand.ExecuteAsync(null);
    }

    private static void ForgetSeen()
    {
        // Phone.Seen is locked while it is cleared. Tests call this before a step whose Saw checks
        // must not match text recorded earlier.
        lock (Phone.Seen) Phone.Seen.Clear();
    }

    /// <summary>
    /// Polls until the main page has the given type, for navigations that finish after the awaited
    /// call returns.
    /// </summary>
    private static Task UntilShown<TPage>() => AppHarness.WaitUntil(() => Shown is TPage);

    [Fact]
    public async Task Logging_in_opens_the_menu_of_the_user_and_the_web_view()
    {
        await using var harness = await AppHarness.StartAsync();

        // The username carries surrounding spaces; the assertions below expect the trimmed name at
        // the authenticator and on the server.
        await harness.LogInAsync(" jdoe ", "Resident#1");

        // The menu must list the server's captions for this user in the same order, not just the
        // same set.
        Assert.Equal(harness.Server.MenuOf(harness.Server.FindUser("jdoe")!).Select(m => m.Caption), Menu.MenuItemModels.Select(m => m.Caption));
        Assert.Contains("jdoe", harness.Server.Tokens.Values);
        Assert.Equal("jdoe", harness.Get<IAuthenticatorManager>().Username);
        Assert.True(AppHarness.Saw("Page: WebViewPage"));
        Assert.True(AppHarness.Saw("Web page: Tasks to Do (200)"));
    }

    [Fact]
    public async Task Login_refusals_show_their_message_and_stay_on_the_login_page()
    {
        await using var harness = await AppHarness.StartAsync();

        // An empty username or an empty password is stopped before any request: no popup is raised
        // and the server issues no token.
        await LogIn("", "Resident#1");
        await LogIn("jdoe", "");
        Assert.False(AppHarness.Saw("Popup"));
        Assert.Empty(harness.Server.Tokens);

        await LogIn("jdoe", "wrong");
        Assert.True(AppHarness.Saw("Popup: ErrorPopup: Wrong username or password"));

        // This account passes the credential check but is refused mobile use; the popup's message
        // and details are read from the top of the popup stack.
        await LogIn("admin", "Admin#1");
        var popup = Assert.IsType<ErrorPopupViewModel>(MopupService.Instance.PopupStack.Last().BindingContext);
        Assert.Equal("No Mobile Access", popup.Message);
        Assert.StartsWith("Admin tools aren’t available in the mobile app.", popup.Details);

        // The server issues a token for this user, yet the missing menu makes the app show a
        // server error and stay on the login page.
        await LogIn("nomenu", "NoMenu#1");
        Assert.True(AppHarness.Saw("Popup: ErrorPopup: Server error. Please, try again."));
        Assert.Equal(["nomenu"], harness.Server.Tokens.Values);
        Assert.IsType<LoginPage>(Shown);

        // Remembered, and still without a menu when the app opens again: a later Login tries again and opens the menu once it has one.
        LoginViewModel.AutoLogin = true;
        // Setting AutoLogin alone triggers a second attempt, which fails the same way and raises
        // the count from 1 to 2.
        await AppHarness.WaitUntil(() => AppHarness.Count("Server error. Please, try again.") == 2);
        harness.Reopen();
        await AppHarness.WaitUntil(() => AppHarness.Count("Server error. Please, try again.") == 3);
        // The server's user data is changed under its Gate lock; adding one menu item lets the
        // next attempt succeed.
        lock (harness.Server.Gate) harness.Server.FindUser("nomenu")!.Menu.Add(19);
        await LoginViewModel.LoginCommand.ExecuteAsync(null);
        await UntilShown<AppShell>();
    }

    [Fact]
    public async Task Remember_password_logs_in_after_the_biometric_answer_and_again_when_the_app_is_reopened()
    {
        await using var harness = await AppHarness.StartAsync();

        await harness.LogInAsync(remember: true);
        Assert.True(AppHarness.Saw("Biometric prompt: Authenticate to Access -> accepted"));

        // Cleared so the check after Reopen proves the reopened app prompted again, not that the
        // first prompt is still recorded.
        ForgetSeen();
        harness.Reopen();
        await harness.FirstLoadAsync();
        Assert.True(AppHarness.Saw("Biometric prompt: Authenticate to Access -> accepted"));
        Assert.Single(harness.Server.Tokens); // the stored token, no new log-in

        // A refused prompt after Reopen ends in a toast instead of a login.
        BiometricAuthenticationService.Answer = false;
        harness.Reopen();
        await AppHarness.WaitUntil(() => AppHarness.Saw("Toast: Authentication canceled"));
        Assert.Equal("jdoe", LoginViewModel.Username); // the login page stays, with the remembered user
    }

    [Fact]
    public async Task Another_user_logging_in_clears_the_previous_users_local_data()
    {
        await using var harness = await AppHarness.StartAsync();
        await harness.LogInAsync(); // the web view's first load keeps jdoe's locations and last week's records
        Assert.NotEmpty(await harness.Get<IRepository<GeofenceRecordEntity>>().GetAsync());

        // Reopen returns the new app instance; its service provider is used below because the old
        // one's repositories are no longer the app's.
        var reopened = harness.Reopen();
        Assert.Equal("jdoe", LoginViewModel.Username);
        // Logging in as a different user stops geofence monitoring and empties both geofence
        // tables before the shell is shown.
        await harness.LogInAsync("asmith", "Student#2");

        Assert.True(AppHarness.Saw("Geofencing: monitoring stopped"));
        Assert.Empty(await reopened.Services.GetRequiredService<IRepository<GeofenceRecordEntity>>().GetAsync());
        Assert.Empty(await reopened.Services.GetRequiredService<IRepository<GeofenceRegionEntity>>().GetAsync());
        Assert.IsType<AppShell>(Shown);
    }

    [Fact]
    public async Task Forgot_password_sends_the_reset_mail_and_returns_to_the_login_page()
    {
        await using var harness = await AppHarness.StartAsync();

        // The command runs synchronously here, so the forgot-password page is already shown on the
        // next line.
        LoginViewModel.ForgotPasswordCommand.Execute(null);
        var vm = Assert.IsType<ForgotPasswordPage>(Shown).ViewModel;
        vm.Email = "jdoe@example.com";
        await vm.ForgotPasswordCommand.ExecuteAsync(null);

        // Exactly one mail is sent, to the entered address, and the app returns to the login page.
        Assert.Equal("jdoe@example.com", Assert.Single(harness.Server.Outbox).To);
        Assert.IsType<LoginPage>(Shown);
        Assert.True(AppHarness.Saw("Popup: SuccessPopup: Email Sent"));
    }

    [Fact]
    public async Task Forgot_password_shows_the_servers_refusal_ignores_an_empty_email_and_goes_back()
    {
        await using var harness = await AppHarness.StartAsync();
        LoginViewModel.ForgotPasswordCommand.Execute(null);
        var vm = Assert.IsType<ForgotPasswordPage>(Shown).ViewModel;

        // With no email entered the command returns before any loading indicator is shown.
        await vm.ForgotPasswordCommand.ExecuteAsync(null);
        Assert.False(AppHarness.Saw("Loading"));

        vm.Email = "nobody@example.com";
        await vm.ForgotPasswordCommand.ExecuteAsync(null);
        Assert.True(AppHarness.Saw("Popup: ErrorPopup: No account is registered with this email address."));
        Assert.Empty(harness.Server.Outbox);
        Assert.IsType<ForgotPasswordPage>(Shown);

        vm.BackToLoginCommand.Execute(null);
        Assert.IsType<LoginPage>(Shown);
    }

    [Fact]
    public async Task A_manual_login_registers_the_push_token_once_per_user_and_token()
    {
        await using var harness = await AppHarness.StartAsync();
        FirebaseMessagingTokenProvider.Token = "token-1";

        await harness.LogInAsync();
        // Registration runs in the background after the login, so the test waits for it instead of
        // asserting at once.
        await AppHarness.WaitUntil(() => harness.Server.Registrations.Count == 1);
        var first = harness.Server.Registrations.Single();
        Assert.Equal(("jdoe", "token-1", "Android"), (first.Username, first.RegisterId, first.Platform));

        // The registration starts as the log-in ends, well before the web view's first load has ended.
        harness.Reopen();
        await harness.LogInAsync();
        // Assert.Same shows that logging in again with the same user and token sent no new
        // registration.
        Assert.Same(first, harness.Server.Registrations.Single());

        FirebaseMessagingTokenProvider.Token = "token-2";
        harness.Reopen();
        await harness.LogInAsync();
        // A new token replaces the stored registration: Single still holds, now with the new
        // token.
        await AppHarness.WaitUntil(() => harness.Server.Registrations.Single().RegisterId == "token-2");
    }

    [Fact]
    public async Task Logging_out_from_the_menu_ends_the_session_and_forgets_the_credentials()
    {
        await using var harness = await AppHarness.StartAsync();
        await harness.LogInAsync(remember: true);
        Assert.True(harness.Get<ISessionManager>().IsRunning);

        ForgetSeen();
        // Logout runs synchronously: the session timer, authentication and the remembered username
        // are all gone by the next assertions.
        Menu.LogOutCommand.Execute(null);

        Assert.IsType<LoginPage>(Shown);
        Assert.False(harness.Get<ISessionManager>().IsRunning);
        Assert.False(harness.Get<IAuthenticatorManager>().IsAuthenticated);
        Assert.Null(LoginViewModel.Username);
        Assert.True(AppHarness.Saw("Geofencing: monitoring stopped"));

        // Logging in again takes the password: the login page asked for no biometric meanwhile.
        await harness.LogInAsync();
        Assert.False(AppHarness.Saw("Biometric prompt"));
    }

    [Fact]
    public async Task The_session_ends_after_its_idle_time_and_user_activity_extends_it()
    {
        await using var harness = await AppHarness.StartAsync();
        await harness.LogInAsync();
        // Cast to the concrete class so the test can move LastUserActivityDateTime back in time.
        var session = (SessionManager)harness.Get<ISessionManager>();
        Assert.True(session.IsRunning);

        // At 58 minutes idle, a menu click counts as activity and resets the idle span to under a
        // minute.
        session.LastUserActivityDateTime = DateTime.Now.AddMinutes(-58);
        Menu.ItemClickedCommand.Execute(Menu.MenuItemModels.First(m => m.MenuId == 124));
        await AppHarness.WaitUntil(() => AppHarness.Saw("Web page: Evaluations to Sign (200)"));
        Assert.True(session.SessionTimeSpan < TimeSpan.FromMinutes(1));
        session.LastUserActivityDateTime -= TimeSpan.FromMinutes(2);
        Assert.True(session.CheckSessionExpired());
        Assert.IsType<AppShell>(Shown);

        // About 61 minutes idle in all; the session's timer then shows the login page by itself.
        session.LastUserActivityDateTime -= TimeSpan.FromMinutes(59);
        await UntilShown<LoginPage>();
        await AppHarness.WaitUntil(() => !session.IsRunning); // the timer ends the session just after it shows the login page
        Assert.False(harness.Get<IAuthenticatorManager>().IsAuthenticated);
        // Unlike a logout, an expired session keeps the username on the login page.
        Assert.Equal("jdoe", LoginViewModel.Username);
    }

    [Fact]
    public async Task Resuming_checks_the_session_logs_in_from_the_login_page_and_refreshes_the_tabs_page()
    {
        await using var harness = await AppHarness.StartAsync();
        Phone.PermissionStatuses["LocationAlways"] = Microsoft.Maui.ApplicationModel.PermissionStatus.Granted;
        Phone.MoveTo(0, 0); // outside every location when monitoring starts
        var vm = LoginViewModel;
        (vm.Username, vm.Password, vm.AutoLogin) = ("jdoe", "Resident#1", true);
        var select = (await harness.ModalAsync<SelectActivityTypePage>()).ViewModel; // geofencing's start: last week's record 5003 has no activity
        select.SelectedActivityType = select.ActivityTypes[0];
        select.SaveCommand.Execute(null);
        var tabs = await harness.TabsModalAsync(); // then it shows the log
        await AppHarness.WaitUntil(() => tabs.ViewModel.Records?.Count > 0);
        var count = tabs.ViewModel.Records.Count;

        // Moving while asleep adds no record; the resume that follows adds exactly one.
        harness.App.SendSleep();
        Phone.MoveTo(52.5251, 13.3766); // into "Main Hospital" while the app sleeps
        Assert.Equal(count, tabs.ViewModel.Records.Count);
        harness.App.SendResume();
        await AppHarness.WaitUntil(() => tabs.ViewModel.Records.Count == count + 1);
        Phone.MoveTo(0, 0);

        BiometricAuthenticationService.Answer = false;
        ((SessionManager)harness.Get<ISessionManager>()).LastUserActivityDateTime = DateTime.Now.AddHours(-1);
        harness.App.SendResume();
        await UntilShown<LoginPage>();
        await AppHarness.WaitUntil(() => AppHarness.Saw("Toast: Authentication canceled"));

        BiometricAuthenticationService.Answer = true;
        // On the login page, a resume whose prompt is accepted logs in again and opens the shell.
        harness.App.SendResume();
        await UntilShown<AppShell>();
        await AppHarness.WaitUntil(() => AppHarness.Count("Geofencing: monitoring 3 location(s)") == 2); // the web view's first load
    }

    [Fact]
    public async Task Login_page_shows_the_password_opens_the_seals_and_copies_the_push_token()
    {
        await using var harness = await AppHarness.StartAsync();
        var page = Assert.IsType<LoginPage>(Shown);
        // Invokes a private click handler by name through reflection, with a null sender and empty
        // event args.
        void Tap(string handler) =>
            typeof(LoginPage).GetMethod(handler, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!
                .Invoke(page, [null, EventArgs.Empty]);
        var entry = (Entry)typeof(LoginPage).GetField("PasswordEntry", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.GetValue(page)!;

        // The toggle is checked against the starting state, so the test holds whichever way the
        // entry starts.
        var hidden = entry.IsPassword;
        Tap("ImageButton_OnClicked");
        Assert.Equal(!hidden, entry.IsPassword);
        Tap("ImageButton_OnClicked");
        Assert.Equal(hidden, entry.IsPassword);

        // OpenedUrls is cleared under its lock so the collection check sees only the three taps,
        // in tap order.
        lock (Phone.OpenedUrls) Phone.OpenedUrls.Clear();
        Tap("CertSslTapped");
        Tap("CertPciDssTapped");
        Tap("CertTrusteTapped");
        Assert.Collection(Phone.OpenedUrls, u => Assert.StartsWith("https://secure.ssl.com/", u),
            u => Assert.StartsWith("https://www.securitymetrics.com/", u), u => Assert.StartsWith("https://privacy.truste.com/", u));

        Tap("VersionLabelTapped");
        // The copy to the clipboard completes after the tap returns, so the test polls for it.
        await AppHarness.WaitUntil(() => Phone.Clipboard == FirebaseMessagingTokenProvider.Token);
    }
}
