/*
 * These tests check startup: the app opens on the login page, and its service container can build
 * each page and view model that navigation asks for. The container test uses start: false, so the
 * services are resolved from harness.MauiApp.Services before the app's start event. The
 * WebViewPage is resolved first because its view model starts a load as soon as it is created. The
 * test waits for that load before the harness is disposed.
 */
using RalriTec.Common.Data.Services;
using RalriTec.UI.Login;
using RalriTec.UI.Login.ForgotPassword;
using RalriTec.UI.Menu;
using RalriTec.UI.WebView;
using RalriTec.UI.Geofencing.Tabs;
using RalriTec.UI.Geofencing.LocationRecords;
using RalriTec.UI.ClinicalHours.Submit;
using RalriTec.UI.ClinicalHours.Edit;
using RalriTec.UI.ClinicalHours.FilterPages;
using RalriTec.UI.ClinicalHours.Violations;
using RalriTec.UI.Geofencing.ActivityInProgress;
using RalriTec.UI.Geofencing.EditRecord;
using RalriTec.UI.LocationPermissions;
using RalriTec.UI.ReadQrCode;
using RalriTec.UI.SelectActivityType;

namespace RalriTec.Tests.Start;

public class StartTests
{
    [Fact]
    public async Task App_starts_on_the_login_page()
    {
        await using var harness = await AppHarness.StartAsync();

        Assert.IsType<LoginPage>(harness.MainPage);
        Assert.True(AppHarness.Saw("Page: LoginPage"));
    }

    [Fact]
    public async Task Container_resolves_every_page_and_view_model_the_navigation_creates()
    {
        // Resolving the types needs only the built container, so the app's start event is not
        // sent.
        await using var harness = await AppHarness.StartAsync(start: false);
        var services = harness.MauiApp.Services;

        var webViewPage = Assert.IsType<WebViewPage>(services.GetService(typeof(WebViewPage)));
        foreach (var type in new[]
                 {
                     typeof(INavigationService), typeof(LoginPage), typeof(ForgotPasswordPage), typeof(MainMenuViewModel),
                     typeof(GeofencingTabsPage), typeof(GeofencingLocationRecords), typeof(SubmitClinicalHoursPage),
                     typeof(EditRecordPageViewModel), typeof(ActivityInProgressPageViewModel), typeof(SelectActivityTypePageViewModel),
                     typeof(LocationPermissionsPageViewModel), typeof(ReadQrCodePageViewModel), typeof(ActivitiesFilterPageViewModel),
                     typeof(ViolationsListPageViewModel), typeof(EditUserTimesheetPageViewModel)
                 })
        {
            // A null from GetService means the type is not registered, so that type fails the
            // test.
            Assert.NotNull(services.GetService(type));
        }

        await AppHarness.WaitUntil(() => webViewPage.ViewModel.InitializationTask.IsCompleted); // the first load it started as it was created
    }
}
