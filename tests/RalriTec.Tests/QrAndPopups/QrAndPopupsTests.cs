/*
 * These tests drive the logged-in app through the QR reader and the popup and navigation services,
 * end to end. Most tests log in through AppHarness and open the reader, either from the menu or
 * straight from INavigationService. They then hold a value up to CameraBarcodeReaderView and wait
 * until the reader page leaves the modal stack. Only then do they check the lines recorded for
 * AppHarness.Saw, the server's CheckIns list, MopupService's PopupStack or the modal stack.
 * Phone.Seen and Phone.SharedFiles are static lists, and the tests lock them before they clear or
 * read them.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using Mopups.Services;
using RalriTec.Common.Data.Services;
using RalriTec.Common.UI.Popup.Error;
using RalriTec.Common.UI.Popup.Undo;
using RalriTec.Data.QrCode.Api.Dto;
using RalriTec.UI.Login;
using RalriTec.UI.Menu;
using RalriTec.UI.ReadQrCode;
using RalriTec.UI.WebView;
using StandIn;
using ZXing.Net.Maui.Controls;

namespace RalriTec.Tests.QrAndPopups;

public class QrAndPopupsTests
{
    /// <summary>
    /// Returns a harness that is already logged in, and the caller owns it: each test disposes it
    /// with await using, so the app and server shut down when the test ends.
    /// </summary>
    private static async Task<(AppHarness, MainMenuViewModel)> LogInAsync()
    {
        var harness = await AppHarness.StartAsync();
        await harness.LogInAsync();
        return (harness, harness.Menu);
    }

    // Waits for the QR page and holds a code in front of the camera until it reads it.
    private static async Task ShowCameraAsync(AppHarness harness, string value)
    {
        // The page is captured by the first wait so that the last wait can watch for that exact
        // instance to leave the modal stack.
        ReadQrCodePage? page = null;
        await AppHarness.WaitUntil(() => (page = harness.MainPage.Navigation.ModalStack.LastOrDefault() as ReadQrCodePage) != null);
        // ShowToCamera is retried until it returns true, because the camera view can appear on the
        // page after the page is pushed.
        await AppHarness.WaitUntil(() => CameraBarcodeReaderView.ShowToCamera(value));
        // The page leaving the stack marks the point where the scan has been handled, so checks
        // made after this see its outcome.
        await AppHarness.WaitUntil(() => !harness.MainPage.Navigation.ModalStack.Contains(page!));
    }

    private static async Task<QrCodeResponse> ScanAsync(AppHarness harness, string value)
    {
        // The navigation task is not awaited here, because it completes only once the reader page
        // returns. Awaiting it before showing the code would wait on a scan that never comes.
        var result = harness.Get<INavigationService>().NavigateToReadQrCodePageWithResultAsync();
        await ShowCameraAsync(harness, value);
        return await result;
    }

    [Fact]
    public async Task Scanning_a_check_in_code_from_the_menu_checks_the_resident_in_and_shows_success()
    {
        var (harness, menu) = await LogInAsync();
        await using var _ = harness;

        // Running the command for menu item 1036 pushes the reader page that ShowCameraAsync waits
        // for.
        menu.ItemClickedCommand.Execute(menu.MenuItemModels.Single(item => item.MenuId == 1036));
        await ShowCameraAsync(harness, "100200300");

        await AppHarness.WaitUntil(() => AppHarness.Saw("Popup: SuccessPopup: You are checked in to Grand Rounds - Sepsis Update."));
        Assert.Contains(harness.Server.CheckIns, c => c.Username == "jdoe" && c.Code == "100200300");
        // Seeing "Loading hidden" shows the loading overlay was taken down once the check-in
        // request finished.
        Assert.True(AppHarness.Saw("Loading hidden"));
    }

    [Fact]
    public async Task Scanning_a_redirect_code_opens_its_page_in_the_web_view()
    {
        var (harness, menu) = await LogInAsync();
        await using var _ = harness;

        menu.ItemClickedCommand.Execute(menu.MenuItemModels.Single(item => item.MenuId == 1036));
        await ShowCameraAsync(harness, "100200301");

        // The pattern matches only a WebViewPage whose URL is set, then compares that URL with the
        // harness base URL plus the path for code 100200301.
        await AppHarness.WaitUntil(() => Shell.Current?.CurrentPage is WebViewPage { ViewModel.Url.Url: { } url }
                                         && url == harness.BaseUrl + "/Conference/Attendance?session=301");
        // A redirect code is still recorded as a check-in before its page opens.
        Assert.Contains(harness.Server.CheckIns, c => c.Username == "jdoe" && c.Code == "100200301");
    }

    [Fact]
    public async Task Scan_results_that_are_not_a_check_in_come_back_as_errors_and_reach_no_server()
    {
        var (harness, menu) = await LogInAsync();
        await using var _ = harness;

        menu.ItemClickedCommand.Execute(menu.MenuItemModels.Single(item => item.MenuId == 1036));
        // A URL-shaped value is turned away with an error popup, and that popup is closed so it is
        // not left on the stack for the next scans.
        await ShowCameraAsync(harness, "https://example.com/wifi?ssid=guest");
        await AppHarness.WaitUntil(() => AppHarness.Saw("Popup: ErrorPopup: This QR code is not a valid ClinicalHours code."));
        ((ErrorPopup)MopupService.Instance.PopupStack.Last()).GetViewModel().CloseCommand.Execute(null);

        // Through ScanAsync the QrCodeResponse comes back to the caller, so each error is read
        // from ErrorMessage rather than from a popup.
        Assert.Equal("Failed to process QR code, please try again.", (await ScanAsync(harness, "")).ErrorMessage);
        Assert.Equal("Attendance for Journal Club is closed.", (await ScanAsync(harness, "100200302")).ErrorMessage);
        // None of the three rejected values left a check-in on the server.
        Assert.Empty(harness.Server.CheckIns);

        // Closing the camera without a scan gives no result.
        var closed = harness.Get<INavigationService>().NavigateToReadQrCodePageWithResultAsync();
        // The test waits for the reader to be on top so that GoBackCommand acts on a page that is
        // shown.
        await AppHarness.WaitUntil(() => harness.MainPage.Navigation.ModalStack.LastOrDefault() is ReadQrCodePage);
        ((ReadQrCodePage)harness.MainPage.Navigation.ModalStack.Last()).ViewModel.GoBackCommand.Execute(null);
        Assert.Null(await closed);
        // Going back pops the reader itself, leaving no modal page behind.
        Assert.Empty(harness.MainPage.Navigation.ModalStack);
    }

    [Fact]
    public async Task Shaking_the_phone_once_the_app_has_started_offers_to_share_the_logs()
    {
        // Built with start: false, the app has not yet had its start event, so a shake at this
        // point must not ask anything.
        await using var harness = await AppHarness.StartAsync(start: false);
        Accelerometer.Stop();
        // SharedFiles is static and outlives a test, so it is cleared here. That way the empty and
        // equal checks below see only this test's shares.
        lock (Phone.SharedFiles) Phone.SharedFiles.Clear();
        Phone.Shake();
        Assert.False(AppHarness.Saw("Confirm: Share logs"));
        harness.App.SendStart();

        // Answering no to the confirm must share nothing, even though the question was asked.
        Phone.ConfirmAnswer = false;
        Phone.Shake();
        Assert.True(AppHarness.Saw("Confirm: Share logs"));
        Assert.Empty(Phone.SharedFiles);

        Phone.ConfirmAnswer = true;
        Phone.Shake();
        await AppHarness.WaitUntil(() => AppHarness.Saw("Share sheet: RalriTec logs"));
        Assert.NotEmpty(Phone.SharedFiles);
        // Distinct and Order make the comparison ignore the order and any repeats in the shared
        // list. Every log file the service lists must be shared, and nothing else.
        Assert.Equal(harness.Get<ILogService>().GetLogFiles().Order(), Phone.SharedFiles.Distinct().Order());
    }

    [Fact]
    public async Task Popups_show_their_text_and_close_on_their_button_or_after_their_delay_and_loading_wraps_a_command()
    {
        await using var harness = await AppHarness.StartAsync();
        var navigation = harness.Get<INavigationService>();
        // Reports whether a popup of type T is anywhere on the popup stack, not just on top.
        bool Open<T>() => MopupService.Instance.PopupStack.Any(p => p is T);

        // ShowError pushes its popup at once, so it can be taken as the last entry on the stack
        // straight away.
        navigation.ShowError("Server unreachable", "Try again later.");
        var error = (ErrorPopup)MopupService.Instance.PopupStack.Last();
        Assert.Equal("Try again later.", error.GetViewModel().Details);
        Assert.True(AppHarness.Saw("Popup: ErrorPopup: Server unreachable"));
        error.GetViewModel().CloseCommand.Execute(null);
        Assert.False(Open<ErrorPopup>());

        // Both popups get a 100 ms delay and no button press, so the empty stack awaited next
        // proves they close on their own.
        navigation.ShowInfoPopup("Location saved", "Details", 100);
        navigation.ShowSuccessPopup("Email Sent", 100);
        Assert.True(AppHarness.Saw("Popup: InfoPopup: Location saved") && AppHarness.Saw("Popup: SuccessPopup: Email Sent"));
        await AppHarness.WaitUntil(() => MopupService.Instance.PopupStack.Count == 0);

        // The undone deletion's time ends before the other one's, which is then executed: the undone one never is.
        var (undone, executedUndone, executed) = (0, 0, 0);
        UndoPopup.Show("Activity Deleted", () => undone++, () => { executedUndone++; return Task.CompletedTask; }, 100);
        ((UndoPopup)MopupService.Instance.PopupStack.Last()).GetViewModel().UndoCommand.Execute(null);
        UndoPopup.Show("Activity Deleted", () => undone++, () => { executed++; return Task.CompletedTask; }, 300);
        await AppHarness.WaitUntil(() => executed == 1 && !Open<UndoPopup>());
        // The first popup (100 ms) had Undo pressed, so its undo ran once and its action never
        // ran. The second (300 ms) ran its action, which set executed to 1.
        Assert.Equal((1, 0), (undone, executedUndone));

        // A command built with loading: logging in with a wrong password.
        var login = ((LoginPage)harness.MainPage).ViewModel;
        (login.Username, login.Password) = ("jdoe", "wrong");
        // Seen is cleared so that its first and last lines belong to this login command alone.
        lock (Phone.Seen) Phone.Seen.Clear();
        await login.LoginCommand.ExecuteAsync(null);
        List<string> seen;
        lock (Phone.Seen) seen = Phone.Seen.ToList();
        // Loading is shown before anything else and hidden last, with the failed login's error
        // popup appearing between the two.
        Assert.Equal("Loading", seen.First());
        Assert.Equal("Loading hidden", seen.Last());
        Assert.Contains(seen, line => line.StartsWith("Popup: ErrorPopup"));
    }
}
