/*
 * Tests the shell's flyout menu and the web view after a login. Each test logs in through LogIn,
 * then drives MainMenuViewModel commands, WebViewPage navigation, messenger messages and app
 * lifecycle events. It checks the shell's current page, the selected menu items, the stored
 * selected-item preference and the recorded text. Server data is read or changed under
 * h.Server.Gate. Tests that change the static DocumentPreviewService.HasViewerApp, or that
 * register a messenger recipient, undo it in a finally block so later tests start unaffected.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using RalriTec.Common.Data.Constants;
using RalriTec.Common.Data.Messages;
using RalriTec.Data.Geofence.Manager;
using RalriTec.Data.Login.Manager;
using RalriTec.Platforms.StandIn;
using RalriTec.Resources.Languages;
using RalriTec.UI.ClinicalHours.Submit;
using RalriTec.UI.Geofencing.Tabs;
using RalriTec.UI.Login;
using RalriTec.UI.Menu;
using RalriTec.UI.ReadQrCode;
using RalriTec.UI.WebView;

namespace RalriTec.Tests.Menu;

public class MenuTests
{
    // Logs in through the login page as a person would; the web view's first load has ended.
    private static async Task<(AppShell Shell, MainMenuViewModel Menu, WebViewPage Page)> LogIn(AppHarness h, string user = "jdoe", string password = "Resident#1")
    {
        await h.LogInAsync(user, password);
        var shell = (AppShell)Application.Current.MainPage;
        return (shell, h.Menu, (WebViewPage)shell.CurrentPage);
    }

    /// <summary>
    /// Counts are cumulative, so a second occurrence of the same text needs times set to 2.
    /// </summary>
    private static Task SawAsync(string text, int times = 1) => AppHarness.WaitUntil(() => AppHarness.Count(text) >= times);

    [Fact]
    public async Task Menu_lists_the_users_items_from_the_server_opens_on_appearing_and_closes()
    {
        await using var h = await AppHarness.StartAsync();
        var (shell, menu, _) = await LogIn(h);

        string[] expected;
        // Read under the server's Gate lock because the server can be handling requests from the
        // app at the same time.
        lock (h.Server.Gate) expected = h.Server.MenuOf(h.Server.FindUser("jdoe")!).Select(m => m.Caption).ToArray();
        Assert.Equal(expected, menu.MenuItemModels.Select(m => m.Caption));
        Assert.True(shell.FlyoutIsPresented);
        Assert.True(AppHarness.Saw("Flyout menu: open"));

        menu.CloseCommand.Execute(null);

        Assert.False(shell.FlyoutIsPresented);
    }

    [Fact]
    public async Task Opening_the_menu_loads_the_servers_counters_and_the_MyQuickPass_count()
    {
        await using var h = await AppHarness.StartAsync();
        var (shell, menu, _) = await LogIn(h);
        // The counter is set after the login, so only a later opening of the menu can pick it up.
        lock (h.Server.Gate) h.Server.FindUser("jdoe")!.Counters[19] = 7;
        var geofencing = h.Get<IGeofencingManager>();
        await AppHarness.WaitUntil(() => geofencing.GetMenuCountAsync().Result == 1); // the unfilled record the web view's start fetched

        // Closing and opening the flyout again triggers a new load of the counters.
        shell.FlyoutIsPresented = false; // the person closes the menu and opens it again
        shell.FlyoutIsPresented = true;

        int Counter(int id) => menu.MenuItemModels.Single(m => m.MenuId == id).CounterValue;
        await AppHarness.WaitUntil(() => Counter(19) == 7);
        // Item 62, which opens GeofencingTabsPage, shows the geofencing count of 1 awaited above;
        // the other counters come from the server.
        Assert.Equal([7, 2, 1, 4, 0, 1], new[] { 19, 123, 124, 65, 660, 62 }.Select(Counter));
    }

    [Fact]
    public async Task Opening_a_menu_item_navigates_the_web_view_reloads_when_selected_again_and_opens_native_pages()
    {
        await using var h = await AppHarness.StartAsync();
        var (shell, menu, _) = await LogIn(h);
        var item = menu.MenuItemModels.Single(m => m.MenuId == 124);

        menu.ItemClickedCommand.Execute(item);

        await SawAsync("Web page: Evaluations to Sign (200)");
        // The clicked item's id is stored in preferences, it becomes the only selected item, and
        // the flyout closes.
        Assert.Equal(124, h.Get<IPreferences>().Get(MainMenuViewModel.SelectedMenuItemKey, 0, null));
        Assert.Equal([124], menu.MenuItemModels.Where(m => m.IsSelected).Select(m => m.MenuId));
        Assert.False(shell.FlyoutIsPresented);

        // Clicking the selected item again reloads the page, so the page's text is recorded a
        // second time.
        menu.ItemClickedCommand.Execute(item);
        await SawAsync("Web page: Evaluations to Sign (200)", 2);

        h.OpenMenuItem(62);
        await AppHarness.WaitUntil(() => shell.CurrentPage is GeofencingTabsPage);
        h.OpenMenuItem(666);
        await AppHarness.WaitUntil(() => shell.CurrentPage is SubmitClinicalHoursPage);
        // This item opens a modal page, and the stored preference keeps the previous native item
        // 666.
        h.OpenMenuItem(1036);
        await AppHarness.WaitUntil(() => h.MainPage.Navigation.ModalStack.LastOrDefault() is ReadQrCodePage);
        Assert.Equal(666, h.Get<IPreferences>().Get(MainMenuViewModel.SelectedMenuItemKey, 0, null));
    }

    [Fact]
    public async Task Settings_opens_the_settings_page_in_the_web_view()
    {
        await using var h = await AppHarness.StartAsync();
        var (_, menu, _) = await LogIn(h);

        menu.SettingsCommand.Execute(null);

        await SawAsync("Web page: Settings (200)");
        // The settings page belongs to no item, so no item stays selected.
        Assert.DoesNotContain(menu.MenuItemModels, m => m.IsSelected);
    }

    [Fact]
    public async Task Menu_follows_the_web_view_and_tells_when_the_selected_page_loaded()
    {
        await using var h = await AppHarness.StartAsync();
        var (shell, menu, page) = await LogIn(h);
        var loaded = false;
        var recipient = new object();
        // Default is a shared static messenger; the recipient is unregistered in finally so this
        // handler does not outlive the test.
        WeakReferenceMessenger.Default.Register<WebViewLoadedMessage>(recipient, (_, m) => loaded = m.Value);
        try
        {
            page.ViewModel.Navigate(h.BaseUrl + "/Learning/Assignments");
            await AppHarness.WaitUntil(() => loaded);
            // Navigating the web view to a page that an item points to selects that item, here 65.
            Assert.Equal([65], menu.MenuItemModels.Where(m => m.IsSelected).Select(m => m.MenuId));

            // A native page keeps its selection whatever the web view shows.
            menu.ItemClickedCommand.Execute(menu.MenuItemModels.Single(m => m.MenuId == 666));
            await AppHarness.WaitUntil(() => shell.CurrentPage is SubmitClinicalHoursPage);
            page.ViewModel.Navigate(h.BaseUrl + "/Schedule/My");
            await SawAsync("Web page: My Schedule (200)");
            Assert.Equal([666], menu.MenuItemModels.Where(m => m.IsSelected).Select(m => m.MenuId));
        }
        finally
        {
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
        }
    }

    [Fact]
    public async Task Web_view_opens_the_authenticated_start_of_the_selected_item_and_initializes_once_loaded()
    {
        await using var h = await AppHarness.StartAsync();
        var (_, menu, page) = await LogIn(h);

        // The first load goes through the authenticated-start route with username and token and
        // ends with the selected item's id.
        Assert.StartsWith(h.BaseUrl + "/Mobile/AuthenticatedStart?username=jdoe&token=", page.ViewModel.Url.Url);
        Assert.EndsWith("&menuId=123", page.ViewModel.Url.Url);
        Assert.True(AppHarness.Saw($"Web page: Tasks to Do (200) {h.BaseUrl}/Evaluations/ToComplete"));
        // That start leaves an auth cookie in the web view's cookie container, which later
        // requests from the web view reuse.
        Assert.NotNull(page.ViewModel.Cookies.GetCookies(new Uri(h.BaseUrl))["TordaVexAuth"]);
        Assert.Equal([123], menu.MenuItemModels.Where(m => m.IsSelected).Select(m => m.MenuId));
        // Device info reaches the server in the background after the first load, hence the wait
        // under the Gate lock.
        await AppHarness.WaitUntil(() => { lock (h.Server.Gate) return h.Server.DeviceInfo.ContainsKey("jdoe"); });
        await AppHarness.WaitUntil(() => h.Get<IGeofencingManager>().GetMenuCountAsync().Result == 1); // GeofencingManager.Init ran
    }

    [Fact]
    public async Task Deep_link_waits_for_the_web_view_or_navigates_the_open_one()
    {
        await using var h = await AppHarness.StartAsync();
        // Before a login there is no web view, so the link is kept in AppCache.Deeplink until the
        // first load.
        App.NavigateWebViewToUrl(h.BaseUrl + "/Learning/Assignments");
        Assert.NotNull(App.AppCache.Deeplink);

        await LogIn(h);

        await SawAsync("Web page: Learning Assignments (200)");
        Assert.Null(App.AppCache.Deeplink);

        // With the web view open, the link navigates it directly and is never stored.
        App.NavigateWebViewToUrl(h.BaseUrl + "/Schedule/My");
        await SawAsync("Web page: My Schedule (200)");
        Assert.Null(App.AppCache.Deeplink);
    }

    [Fact]
    public async Task Download_links_of_every_form_are_fetched_with_the_web_views_cookies_and_previewed_or_fail()
    {
        await using var h = await AppHarness.StartAsync();
        var (_, _, page) = await LogIn(h, "asmith", "Student#2");

        // The download link carries the file's escaped absolute address in its id; the file is
        // saved under its own name in the cache directory.
        page.ViewModel.Navigate($"{h.BaseUrl}/Home/Download?id={Uri.EscapeDataString(h.BaseUrl + "/Download/2")}");
        var path = Path.Combine(FileSystem.CacheDirectory, "Duty-Hours-Policy.txt");
        await SawAsync($"Document viewer: {path} (text/plain)");
        string text;
        lock (h.Server.Gate) text = h.Server.Data.Documents.Single(d => d.Id == 2).Text!;
        Assert.Equal(text, File.ReadAllText(path));
        page.ViewModel.Navigate(h.BaseUrl + "/Download?id=1");
        await SawAsync("Rotation-Schedule.csv (text/csv)");

        page.ViewModel.Navigate(h.BaseUrl + "/CommentDownloads/3"); // jdoe's document
        await SawAsync($"Popup: ErrorPopup: {Strings.error_general}");

        // Without a viewer app the downloaded file is not kept and an alert is shown; finally
        // restores the static switch.
        DocumentPreviewService.HasViewerApp = false;
        try
        {
            page.ViewModel.Navigate(h.BaseUrl + "/Download/2");
            await SawAsync($"Alert: {Strings.error_open_file_no_app_installed}");
            Assert.False(File.Exists(path));
        }
        finally
        {
            DocumentPreviewService.HasViewerApp = true;
        }

        Assert.False(AppHarness.Saw($"(200) {h.BaseUrl}/Download")); // caught, not shown
    }

    [Fact]
    public async Task Web_page_links_and_calls_run_the_native_actions()
    {
        await using var h = await AppHarness.StartAsync();
        var (_, _, page) = await LogIn(h, "asmith", "Student#2");

        // The hardware back button is passed to the page as a script call.
        h.App.SendBackButtonPressed();
        Assert.True(AppHarness.Saw("Web view script: NativeGoBack();"));

        page.ViewModel.Navigate(h.BaseUrl + "/Learning/Assignments");
        // The QR route opens the scanner modally instead of loading; leaving the scanner sends the
        // web view back to the task page.
        page.ViewModel.Navigate(h.BaseUrl + UrlConstants.Route.ScanQrCode);
        await AppHarness.WaitUntil(() => h.MainPage.Navigation.ModalStack.LastOrDefault() is ReadQrCodePage);
        ((ReadQrCodePage)h.MainPage.Navigation.ModalStack.Last()).ViewModel.GoBackCommand.Execute(null);
        await SawAsync("Web page: Tasks to Do (200)", 2); // the web view went back

        page.ViewModel.Navigate(h.BaseUrl + "/Learning/Assignments");
        // The MyQuickPass route opens the native tabs page, and the web view returns to the task
        // page, neither route being loaded.
        page.ViewModel.Navigate(h.BaseUrl + UrlConstants.Route.MyQuickPass);
        await SawAsync("Page: GeofencingTabsPage");
        await SawAsync("Web page: Tasks to Do (200)", 3);
        Assert.False(AppHarness.Saw("Web page: Scan QR code") || AppHarness.Saw("Web page: MyQuickPass"));

        // The log-off route ends the authentication and shows the login page.
        page.ViewModel.Navigate(h.BaseUrl + UrlConstants.Route.LogOff + "?userInitiated=true");
        await AppHarness.WaitUntil(() => h.MainPage is LoginPage);
        Assert.False(h.Get<IAuthenticatorManager>().IsAuthenticated);
    }
}
