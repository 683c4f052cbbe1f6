/*
 * Tests the app's geofencing against a local server: starting to monitor, the permission and
 * location-service prompts, how Enter and Exit events become stay records that are then posted,
 * the notifications, and the MyQuickPass log with its edit, in-progress, delete and per-location
 * pages. Most tests log in through the private LogInAsync, which leaves the phone outside every
 * location with geofencing monitored. Events are then fed in either by moving the phone or by
 * calling HandleEventsAsync directly through Stay and Event. Results are read from the phone's
 * record repository, from the server's posted events under its Gate lock, and from the Phone.Seen
 * lines that Saw checks for notifications, prompts and popups.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Mopups.Services;
using Plugin.LocalNotification;
using RalriTec.Common.Data.Cache.SqLite;
using RalriTec.Common.UI.Popup.Error;
using RalriTec.Common.UI.Popup.Undo;
using RalriTec.Data.Geofence.Manager;
using RalriTec.Data.Geofence.Manager.Entity;
using RalriTec.UI.Geofencing.ActivityInProgress;
using RalriTec.UI.Geofencing.EditRecord;
using RalriTec.UI.Geofencing.EditRecord.ChangeActivity;
using RalriTec.UI.Geofencing.LocationRecords;
using RalriTec.UI.Geofencing.Tabs;
using RalriTec.UI.LocationPermissions;
using RalriTec.UI.Login;
using RalriTec.UI.SelectActivityType;
using StandIn;
using TordaVexServer;
using static RalriTec.Data.Geofence.Manager.Entity.GeofenceTransition;
using static RalriTec.Tests.AppHarness;

namespace RalriTec.Tests.Geofencing;

public class GeofencingTests
{
    /// <summary>
    /// Read again on each use, so times built in later steps follow the clock.
    /// </summary>
    private static DateTime Now => DateTime.Now;
    private static DateTime Y => DateTime.Today.AddDays(-1); // yesterday, for stays at fixed hours

    [Fact]
    public async Task Start_loads_locations_and_last_week_records_monitors_and_records_where_the_phone_already_is()
    {
        await using var h = await StartAsync(); // location services on: the web view's first load starts geofencing in full
        Phone.MoveTo(52.5251, 13.3766); // at "Main Hospital"
        // Granted beforehand, so start goes on to monitor without showing the permission page.
        Phone.PermissionStatuses["LocationAlways"] = PermissionStatus.Granted;
        var login = ((LoginPage)h.MainPage).ViewModel;
        (login.Username, login.Password) = ("jdoe", "Resident#1");
        await login.LoginCommand.ExecuteAsync(null);
        var select = (await h.ModalAsync<SelectActivityTypePage>()).ViewModel; // the server's record 5003 has no activity yet
        Assert.Equal("Main Hospital", select.Location);
        // Saving the first activity type lets start go on and open the log.
        select.SelectedActivityType = select.ActivityTypes[0];
        select.SaveCommand.Execute(null);
        await h.TabsModalAsync(); // Init ends on the log

        Assert.True(Saw("Geofencing: monitoring 3 location(s)"));
        // The three monitored locations are stored on the phone, and Order makes the check
        // independent of how they are stored.
        Assert.Equal(new[] { "Main Hospital", "Outpatient Clinic", "Simulation Center" }, (await h.Get<IRepository<GeofenceRegionEntity>>().GetAsync()).Select(r => r.Name).Order());
        var records = await Records(h);
        // The server's three records of the last week are copied to the phone with their remote
        // ids.
        Assert.Equal(new[] { "5001", "5002", "5003" }, records.Select(r => r.RemoteId).OfType<string>().Order());
        // The stay at Main Hospital that start found is only a local record: it has no remote id
        // and is still open.
        Assert.Single(records, r => r is { RemoteId: null, LocationId: 10, OriginExitTime: null });
    }

    [Fact]
    public async Task Start_without_locations_or_location_services_says_so_and_resume_starts_again()
    {
        // The callback empties the user's locations under the Gate lock before login, so start has
        // nothing to monitor.
        await using var h = await LogInAsync(monitored: false, server: s => s.FindUser("jdoe")!.Regions = []);
        await WaitUntil(() => ErrorShown("No Locations to monitor"));
        ((ErrorPopup)MopupService.Instance.PopupStack.Last()).GetViewModel().CloseCommand.Execute(null);
        // DeviceInfo is empty until the server has received device info for the user.
        await WaitUntil(() => DeviceInfo(h) != ""); // the first load's device info is sent

        // The locations are restored, and location services are still off from login.
        lock (h.Server.Gate) h.Server.FindUser("jdoe")!.Regions = [10, 11, 12];
        Phone.ConfirmAnswer = true; // the person opens the settings
        // Init asks to enable location services and, when the answer is yes, opens the settings.
        // It does not start to monitor while the services stay off.
        await Within(Manager(h).Init());
        Assert.True(Saw("Confirm: Enable Location Services") && Saw("Settings: location services") && !Saw("Geofencing: monitoring"));
        await WaitUntil(() => DeviceInfo(h).Contains("LocationServicesDisabled"));

        Phone.LocationServicesEnabled = true;
        // Resume starts geofencing again, now with the services on: monitoring begins, and device
        // info reports the permission as granted.
        h.App.SendResume();
        await WaitUntil(() => Saw("Geofencing: monitoring 3 location(s)"));
        await WaitUntil(() => DeviceInfo(h).Contains("Granted"));
    }

    [Fact]
    public async Task Location_permission_page_closes_asks_and_after_a_permanent_denial_opens_settings()
    {
        await using var h = await LogInAsync(monitored: false);
        // With the statuses cleared the permission has no answer yet, so Init opens the permission
        // page.
        Phone.PermissionStatuses.Clear();
        Phone.LocationServicesEnabled = true;
        // Runs Init on the thread pool so that the test can answer the page Init waits on, and
        // Within bounds how long Init may take to end.
        var init = Task.Run(Manager(h).Init);
        (await h.ModalAsync<LocationPermissionsPage>()).ViewModel.CloseCommand.Execute(null);
        await Within(init);
        Assert.Empty(h.MainPage.Navigation.ModalStack);

        // The next request is answered Denied. The action button asks, and Init ends with the page
        // closed.
        Phone.PermissionAnswers["LocationAlways"] = PermissionStatus.Denied;
        init = Task.Run(Manager(h).Init);
        await (await h.ModalAsync<LocationPermissionsPage>()).ViewModel.ActionCommand.ExecuteAsync(null);
        await Within(init);
        Assert.True(Saw("Permission request: LocationAlways -> Denied"));
        Assert.Empty(h.MainPage.Navigation.ModalStack);

        init = Task.Run(Manager(h).Init);
        var page = (await h.ModalAsync<LocationPermissionsPage>()).ViewModel;
        // After a denial the action button opens the app settings instead of asking again.
        Assert.Equal("Open Settings", page.ActionTitle);
        await page.ActionCommand.ExecuteAsync(null);
        Assert.True(Saw("Settings: app settings opened"));
        Phone.PermissionStatuses["LocationAlways"] = PermissionStatus.Granted; // granted in the settings, then back to the app
        // Resume lets the waiting Init read the new status and start to monitor.
        h.App.SendResume();
        await Within(init);
        Assert.True(Saw("Geofencing: monitoring 3 location(s)"));
        Assert.Empty(h.MainPage.Navigation.ModalStack);
        await WaitUntil(() => DeviceInfo(h).Contains("Granted"));
    }

    [Fact]
    public async Task Moving_in_and_out_records_the_stay_and_a_stay_of_five_minutes_or_more_is_posted()
    {
        await using var h = await LogInAsync();
        Phone.MoveTo(52.5251, 13.3766); // into "Main Hospital" (location 10)
        // Entering opens a record with no exit time and shows the enter notification.
        Assert.Null(Assert.Single(await Records(h)).OriginExitTime);
        Assert.True(Saw("Enter Main Hospital - Tap to select Activity Type"));

        // Moving to 0, 0 leaves every location and closes the record.
        Phone.MoveTo(0, 0);
        Assert.NotNull(Assert.Single(await Records(h)).OriginExitTime);
        Assert.True(Saw("Exit Main Hospital - Patient Care"));
        Assert.Empty(Events(h)); // under five minutes: not reported

        await h.Get<IRepository<GeofenceRecordEntity>>().CreateAsync(new("asmith", 12, 1, Now.AddHours(-3)) { OriginExitTime = Now, AdjustedExitTime = Now }); // the phone's previous user
        // A two-hour stay at location 11 is long enough to be posted. The other user's record is
        // not posted, so exactly one event arrives.
        await Stay(h, 11, Now.AddHours(-2), Now.AddHours(-1));
        var posted = Assert.Single(Events(h));
        Assert.Equal((11, 4), (posted.LocationId, posted.ActivityTypeId));
        // The id of the server's event is stored back on the phone's record as its remote id.
        Assert.Equal(posted.Id, (await Records(h)).Single(r => r.LocationId == 11).RemoteId);
    }

    [Fact]
    public async Task Record_rules_repeated_enter_overlaps_and_the_28_hour_limit()
    {
        await using var h = await LogInAsync();
        var m = Manager(h);
        // An Enter from 30 hours ago opens a stay at location 12, Simulation Center.
        await m.HandleEventsAsync(false, Event(12, Enter, Now.AddHours(-30)));
        await m.HandleEventsAsync(false, Event(12, Enter, Now), Event(12, Enter, Now));
        Assert.Equal(2, (await Records(h)).Count); // an old open stay doesn't swallow a new Enter; a repeat within 15 s is the same

        var start = Now.AddMinutes(-90); // two stays from the same moment overlap
        // Main Hospital lasts 60 minutes and Outpatient Clinic 75 minutes. Both start at the same
        // moment, so they overlap, neither is posted, and a notification asks for the times to be
        // adjusted.
        await m.HandleEventsAsync(false, Event(10, Enter, start), Event(11, Enter, start),
            Event(10, Exit, Now.AddMinutes(-30)), Event(11, Exit, Now.AddMinutes(-15)));
        Assert.True(Saw("Some records not sent to the server - Please adjust time for overlapping records"));
        Assert.Empty(Events(h));

        // The activity prompt closes the 30-hour-old stay at its 28-hour mark and posts it, so
        // exit minus enter is exactly 28 hours.
        await Within(m.PromptActivityTypeSelectionAsync());
        Assert.True(Saw("Automatically Exit Simulation Center because 28 hour exceeded"));
        var posted = Assert.Single(Events(h));
        Assert.Equal((12, TimeSpan.FromHours(28)), (posted.LocationId, posted.ExitTime!.Value - posted.EnterTime));
        // The newer Enter at location 12 stays open.
        Assert.Single(await Records(h), r => r.LocationId == 12 && r.OriginExitTime == null);
    }

    [Fact]
    public async Task Tapping_the_notification_asks_the_activity_then_shows_the_log_which_follows_later_taps()
    {
        await using var h = await LogInAsync();
        // An Enter from two hours ago shows the enter notification that the tap below answers.
        await Manager(h).HandleEventsAsync(false, Event(10, Enter, Now.AddHours(-2)));
        Assert.True(LocalNotificationCenter.Tap(Notification("Enter Main Hospital")));

        var select = (await h.ModalAsync<SelectActivityTypePage>()).ViewModel;
        // Save stays disabled until an activity is chosen.
        Assert.False(select.SaveCommand.CanExecute(null));
        select.SelectedActivityType = select.ActivityTypes.Single(a => a.Name == "Didactics");
        select.SaveCommand.Execute(null);
        // The log opens after the save and shows the record under the chosen activity.
        var tabs = (await h.TabsModalAsync()).ViewModel;
        await WaitUntil(() => tabs.Records?.Count == 1);
        Assert.Equal("Didactics", tabs.Records[0].SelectedActivity.Name);

        await Manager(h).HandleEventsAsync(false, Event(10, Exit, Now.AddHours(-1)));
        // The exit posts the stay with the chosen activity, Didactics, whose id is 2.
        Assert.Equal(2, Assert.Single(Events(h)).ActivityTypeId);
        // Tapping the exit notification while the log is open updates that log's record instead of
        // opening another page, so the modal stack still holds one page.
        Assert.True(LocalNotificationCenter.Tap(Notification("Exit Main Hospital")));
        await WaitUntil(() => tabs.Records[0].ExitTime != null);
        Assert.Single(h.MainPage.Navigation.ModalStack);
        await tabs.CloseCommand.ExecuteAsync(null);
        Assert.Empty(h.MainPage.Navigation.ModalStack);
    }

    [Fact]
    public async Task MyQuickPass_menu_item_shows_the_log_with_its_locations_and_refreshes()
    {
        await using var h = await LogInAsync();
        // A stay from 08:00 to 10:00 yesterday.
        await Stay(h, 11, Y.AddHours(8), Y.AddHours(10));
        var tabs = await OpenLogFromMenuAsync(h);
        Assert.Equal((true, false), (tabs.IsEventsTabSelected, tabs.IsLocationsTabSelected)); // the Activities list shows on arrival
        Assert.Equal("Outpatient Clinic", Assert.Single(tabs.Records).Name);

        tabs.SelectLocationsTabCommand.Execute(null);
        // All three monitored locations are listed.
        Assert.Equal(3, tabs.Regions.Count);
        await Stay(h, 10, Y.AddHours(11), Y.AddHours(13));
        await tabs.RefreshEventsCommand.ExecuteAsync(null);
        // After a refresh the 11:00 to 13:00 stay is listed before the 08:00 one, newest first.
        Assert.Equal(new[] { "Main Hospital", "Outpatient Clinic" }, tabs.Records.Select(r => r.Name));
    }

    [Fact]
    public async Task Editing_a_posted_record_saves_times_and_activity_locally_and_on_the_server()
    {
        await using var h = await LogInAsync();
        await Stay(h, 10, Y.AddHours(11), Y.AddHours(13));
        var tabs = await OpenLogFromMenuAsync(h);
        var edit = (await OpenRecordAsync<EditRecordPage>(h, tabs, 0)).ViewModel;
        // Save is disabled until something changes.
        Assert.False(edit.SaveChangesCommand.CanExecute(null));

        // Moves the exit from 13:00 to 14:00 yesterday.
        edit.EndTimeOfDay = new TimeSpan(14, 0, 0);
        var change = edit.ChangeActivityCommand.ExecuteAsync(null);
        // The popup is read off the stack right after the command starts, without waiting for it.
        var popup = ((ChangeGeofencingActivityPopup)MopupService.Instance.PopupStack.Last()).GetViewModel();
        popup.SelectActivityCommand.Execute(popup.Activities.Single(a => a.Name == "On Call"));
        await change;
        Phone.NetworkAccess = Microsoft.Maui.Networking.NetworkAccess.None; // the save fails: said, and the page stays
        await edit.SaveChangesCommand.ExecuteAsync(null);
        Assert.True(ErrorShown("An error has occurred. Please try again later"));
        Assert.IsType<EditRecordPage>(h.MainPage.Navigation.ModalStack.Last());
        Phone.NetworkAccess = Microsoft.Maui.Networking.NetworkAccess.Internet;
        // With the network back, the same changes are saved and the page closes.
        await edit.SaveChangesCommand.ExecuteAsync(null);

        await WaitUntil(() => h.MainPage.Navigation.ModalStack.Count == 0 && tabs.Records[0].ExitTime == Y.AddHours(14));
        var record = Assert.Single(await Records(h));
        // The phone's record keeps the adjusted exit, 14:00, and On Call's id, 3. The server's
        // event carries the same values, and its time is compared in local time.
        Assert.Equal(((DateTime?)Y.AddHours(14), 3), (record.AdjustedExitTime, record.ActivityTypeId));
        var posted = Assert.Single(Events(h));
        Assert.Equal(((DateTime?)Y.AddHours(14), (int?)3), (posted.AdjustedExitTime?.LocalDateTime, posted.AdjustedActivityTypeId));
    }

    [Fact]
    public async Task Refused_edits_show_their_errors_and_change_nothing()
    {
        await using var h = await LogInAsync();
        await Stay(h, 11, Y.AddHours(8), Y.AddHours(10));
        await Stay(h, 10, Y.AddHours(11), Y.AddHours(13));
        // Newest first, so index 0 is the 11:00 to 13:00 stay and index 1 is the 08:00 to 10:00
        // one.
        var tabs = await OpenLogFromMenuAsync(h);

        var edit = (await OpenRecordAsync<EditRecordPage>(h, tabs, 0)).ViewModel;
        // A 09:30 enter would start before the previous stay's 10:00 exit.
        edit.StartTimeOfDay = new TimeSpan(9, 30, 0);
        await edit.SaveChangesCommand.ExecuteAsync(null);
        Assert.True(ErrorShown("Enter time cannot be before Exit time of previous event"));
        // A 13:30 enter is after the record's own 13:00 exit, so both the enter and the exit
        // checks fail and the error lists both.
        edit.StartTimeOfDay = new TimeSpan(13, 30, 0);
        await edit.SaveChangesCommand.ExecuteAsync(null);
        Assert.True(ErrorShown("Enter time cannot be after Exit time\nExit time cannot be before Enter time"));
        edit.CloseCommand.Execute(null);

        edit = (await OpenRecordAsync<EditRecordPage>(h, tabs, 1)).ViewModel;
        // An 11:30 exit on the earlier stay runs past the next stay's 11:00 enter.
        edit.EndTimeOfDay = new TimeSpan(11, 30, 0);
        await edit.SaveChangesCommand.ExecuteAsync(null);
        Assert.True(ErrorShown("Exit time cannot be before Enter time of next event"));
        edit.CloseCommand.Execute(null);

        await WaitUntil(() => h.MainPage.Navigation.ModalStack.Count == 0);
        // Both stays keep their hours. Order sorts the tuples, so the check does not depend on
        // list order.
        Assert.Equal(new[] { (8, 10), (11, 13) }, (await Records(h)).Select(r => (r.AdjustedEnterTime.Hour, r.AdjustedExitTime!.Value.Hour)).Order());
        // The ?? chain is null only when all three adjusted fields are null, so this checks that
        // no edit reached the server.
        Assert.All(Events(h), e => Assert.Null(e.AdjustedActivityTypeId ?? (object?)e.AdjustedEnterTime ?? e.AdjustedExitTime));
    }

    [Fact]
    public async Task Activity_in_progress_shows_elapsed_time_saves_the_activity_and_stops_once_one_is_chosen()
    {
        await using var h = await LogInAsync();
        // An open stay that began an hour ago.
        await Manager(h).HandleEventsAsync(false, Event(10, Enter, Now.AddHours(-1)));
        var tabs = await OpenLogFromMenuAsync(h);

        var page = (await OpenRecordAsync<ActivityInProgressPage>(h, tabs, 0)).ViewModel;
        // The range allows for the time the test takes after the enter.
        Assert.InRange(page.Duration.TotalMinutes, 59, 62);
        // Stop is disabled until an activity is chosen.
        Assert.False(page.StopCommand.CanExecute(null));
        page.SelectActivityCommand.Execute(page.Record.Activities.Single(a => a.Name == "Didactics"));
        Assert.True(page.StopCommand.CanExecute(null));
        // Saving keeps the stay open, now with Didactics, id 2.
        await page.SaveCommand.ExecuteAsync(null);
        await WaitUntil(() => h.MainPage.Navigation.ModalStack.Count == 0);
        var saved = Assert.Single(await Records(h));
        Assert.Equal((2, false), (saved.ActivityTypeId, saved.OriginExitTime.HasValue));

        page = (await OpenRecordAsync<ActivityInProgressPage>(h, tabs, 0)).ViewModel;
        // Stopping closes the stay: its exit shows in the log and an adjusted exit is stored.
        await page.StopCommand.ExecuteAsync(null);
        await WaitUntil(() => h.MainPage.Navigation.ModalStack.Count == 0 && tabs.Records[0].ExitTime != null);
        Assert.NotNull(Assert.Single(await Records(h)).AdjustedExitTime);
    }

    [Fact]
    public async Task Deleting_a_record_can_be_undone_otherwise_it_goes_from_server_and_phone_and_the_list_reloads()
    {
        await using var h = await LogInAsync();
        await Stay(h, 10, Y.AddHours(8), Y.AddHours(10));
        await Stay(h, 10, Y.AddHours(11), Y.AddHours(13));
        var list = (await OpenLocationRecordsAsync(h, 10)).ViewModel;
        // Two stays at Main Hospital, listed newest first.
        await WaitUntil(() => list.Records?.Count == 2);

        // Deleting removes the row from the list at once, and undo puts it back.
        list.Records![1].DeleteRecordCommand.Execute(null);
        Assert.Single(list.Records);
        ((UndoPopup)MopupService.Instance.PopupStack.Last()).GetViewModel().UndoCommand.Execute(null);
        Assert.Equal(2, list.Records.Count);

        // The remote id of the newest stay, used to find it gone from the server.
        var deleted = list.Records[0].Entity.RemoteId;
        list.Records[0].DeleteRecordCommand.Execute(null);
        Assert.True(Saw("Popup: UndoPopup: Activity Deleted"));
        await Stay(h, 10, Y.AddHours(14), Y.AddHours(15)); // arrives while the undo popup is up
        await WaitUntil(() => Events(h).All(e => e.Id != deleted));
        await WaitUntil(() => list.Records.Count == 2); // reloaded from the phone's records
        // What remains is the 14:00 to 15:00 stay and the 08:00 to 10:00 one, with exits at 15 and
        // 10, newest first. The deleted 11:00 to 13:00 stay is gone from the phone as well.
        Assert.Equal(new[] { 15, 10 }, list.Records.Select(r => r.ExitTime!.Value.Hour));
        Assert.Equal(2, (await Records(h)).Count);
    }

    [Fact]
    public async Task Tapping_a_location_lists_that_locations_records()
    {
        await using var h = await LogInAsync();
        await Stay(h, 11, Y.AddHours(8), Y.AddHours(10));
        await Stay(h, 10, Y.AddHours(11), Y.AddHours(13));
        await Stay(h, 10, Y.AddHours(14), Y.AddHours(15));

        // Only location 10's two stays are listed, in order of enter time, newest first.
        var list = (await OpenLocationRecordsAsync(h, 10)).ViewModel;
        Assert.Equal("Main Hospital", list.Location!.Name);
        await WaitUntil(() => list.Records?.Count == 2);
        Assert.Equal(new[] { (14, "Main Hospital"), (11, "Main Hospital") }, list.Records!.Select(r => (r.EnterTime!.Value.Hour, r.Name)));
    }

    // Logs in as the app's user would, on a phone outside every location, with no records on the server. The web view's first load
    // starts geofencing with location services off; monitored, the person turns them on and geofencing starts again, as on resume.
    private static async Task<AppHarness> LogInAsync(bool monitored = true, Action<Store>? server = null)
    {
        var h = await StartAsync();
        Phone.MoveTo(0, 0);
        // Granted so that start can monitor once the services are on.
        Phone.PermissionStatuses["LocationAlways"] = PermissionStatus.Granted;
        lock (h.Server.Gate)
        {
            // Clears any events the server holds, so Events sees only what this test posts. The
            // callback changes the store inside the same lock.
            h.Server.Data.GeofenceEvents.Clear();
            server?.Invoke(h.Server);
        }

        await h.LogInAsync();
        // Unmonitored: location services stay off, as login left them.
        if (!monitored) return h;
        Phone.LocationServicesEnabled = true;
        // Running Init again with the services on starts monitoring.
        await Within(Manager(h).Init());
        return h;
    }

    // Init and the activity prompt wait on the manager's static semaphores: fail rather than hang when an earlier app left one held.
    private static Task Within(Task task) => task.WaitAsync(TimeSpan.FromSeconds(15));

    private static IGeofencingManager Manager(AppHarness h) => h.Get<IGeofencingManager>();

    private static Task<List<GeofenceRecordEntity>> Records(AppHarness h) => h.Get<IRepository<GeofenceRecordEntity>>().GetAsync();

    private static List<GeoEvent> Events(AppHarness h)
    {
        // A copy taken under the lock, so callers can read it after the lock is released.
        lock (h.Server.Gate) return h.Server.Data.GeofenceEvents.ToList();
    }

    private static string DeviceInfo(AppHarness h)
    {
        // Empty when no device info has been sent for the user.
        lock (h.Server.Gate) return h.Server.DeviceInfo.TryGetValue("jdoe", out var info) ? info.ToString() : "";
    }

    private static GeofenceEventEntity Event(int location, GeofenceTransition transition, DateTime time) => new("jdoe", location, 0, 0, transition, time);

    // A stay the platform reports afterwards, as its Enter and then its Exit.
    private static async Task Stay(AppHarness h, int location, DateTime enter, DateTime exit)
    {
        // Enter and Exit go in separate calls, as two platform reports would.
        await Manager(h).HandleEventsAsync(false, Event(location, Enter, enter));
        await Manager(h).HandleEventsAsync(false, Event(location, Exit, exit));
    }

    private static int Notification(string title)
    {
        // The latest notification with that title. Last throws if none was shown.
        lock (LocalNotificationCenter.Shown) return LocalNotificationCenter.Shown.Last(n => n.Title == title).NotificationId;
    }

    /// <summary>
    /// True when any error popup on the stack has the text as its message or its details.
    /// </summary>
    private static bool ErrorShown(string text) =>
        MopupService.Instance.PopupStack.Select(p => p.BindingContext).OfType<ErrorPopupViewModel>().Any(vm => vm.Message == text || vm.Details == text);

    private static Task<TPage> OpenRecordAsync<TPage>(AppHarness h, GeofencingTabsPageViewModel tabs, int index) where TPage : Page
    {
        // Not awaited: the page the command opens is returned once it is on top of the modal
        // stack.
        _ = tabs.SelectRecordCommand.ExecuteAsync(tabs.Records[index]);
        return h.ModalAsync<TPage>();
    }

    private static async Task<GeofencingTabsPageViewModel> OpenLogFromMenuAsync(AppHarness h)
    {
        h.OpenMenuItem(62);
        // Waits until the log page has loaded its records.
        await WaitUntil(() => Shell.Current?.CurrentPage is GeofencingTabsPage { ViewModel.Records: not null });
        return ((GeofencingTabsPage)Shell.Current!.CurrentPage).ViewModel;
    }

    private static async Task<GeofencingLocationRecords> OpenLocationRecordsAsync(AppHarness h, int location)
    {
        var tabs = await OpenLogFromMenuAsync(h);
        tabs.SelectLocationsTabCommand.Execute(null);
        // ShowDetails on the location opens that location's record list page.
        tabs.Regions.Single(r => r.Id == location).ShowDetailsCommand.Execute(null);
        await WaitUntil(() => Shell.Current?.CurrentPage is GeofencingLocationRecords);
        return (GeofencingLocationRecords)Shell.Current!.CurrentPage;
    }
}
