/*
 * Drives the Submit Clinical Hours screen end to end through its view models, with the app logged
 * in against a local server: the list, the date range and activities filters, editing, deleting
 * with undo, and the violations page. Each test opens the screen through OpenAsync and disposes
 * the harness with await using, so each test gets a new server and app. A command that opens a
 * popup or modal is started without being awaited. The test finds that page with Shown, drives its
 * view model, and only then awaits the command, which ends once the page has closed. Server rows
 * are read under the store's Gate lock.
 */
using Microsoft.Maui.Controls;
using Mopups.Services;
using RalriTec.Common.UI.Popup.Error;
using RalriTec.Common.UI.Popup.Undo;
using RalriTec.UI.ClinicalHours.Delete;
using RalriTec.UI.ClinicalHours.Edit;
using RalriTec.UI.ClinicalHours.FilterPages;
using RalriTec.UI.ClinicalHours.Submit;
using RalriTec.UI.ClinicalHours.Violations;
using RalriTec.UI.WebView;
using Syncfusion.Maui.ListView;
using TordaVexServer;

namespace RalriTec.Tests.ClinicalHours;

public class ClinicalHoursTests
{
    // jdoe logs in as on the login page, taps menu item 666 and the Submit Clinical Hours page shows its loaded list.
    private static async Task<(AppHarness, SubmitClinicalHoursPageViewModel)> OpenAsync()
    {
        // StartAsync also sends the app's start, so the login page that LogInAsync fills in is
        // already up.
        var harness = await AppHarness.StartAsync();
        // Logs in as the default user and waits for the web view's first load to end, with
        // location services left off.
        await harness.LogInAsync();
        harness.OpenMenuItem(666);
        SubmitClinicalHoursPage? page = null;
        // The lambda assigns page as it tests it, so the page that met the condition is returned
        // without a second lookup. The wait ends only once loading is over and the list exists,
        // which Ids and Tap rely on.
        await AppHarness.WaitUntil(() => (page = Shell.Current?.CurrentPage as SubmitClinicalHoursPage) is { ViewModel: { IsLoading: false, UserTimesheetsModels: not null } });
        return (harness, page!.ViewModel);
    }

    // The popup or modal page of that type now on screen.
    private static async Task<T> Shown<T>(AppHarness harness) where T : Page
    {
        T? page = null;
        // Popups are searched before modal pages, and on each stack the last page of the type is
        // taken, so the newest one is found.
        await AppHarness.WaitUntil(() => (page = MopupService.Instance.PopupStack.OfType<T>().LastOrDefault()
                                                 ?? harness.MainPage.Navigation.ModalStack.OfType<T>().LastOrDefault()) != null);
        return page!;
    }

    /// <summary>
    /// Ids in list order, which the tests compare against the order shown.
    /// </summary>
    private static int[] Ids(SubmitClinicalHoursPageViewModel vm) => vm.UserTimesheetsModels.Select(t => t.UserTimesheetId).ToArray();

    /// <summary>
    /// Passes the one timesheet with that id as the only added item, as a list tap would, and
    /// Single throws if the id is not in the list. Outside delete mode the task ends only when the
    /// edit page it opens closes. In delete mode the tap ticks the row.
    /// </summary>
    private static Task Tap(SubmitClinicalHoursPageViewModel vm, int id) =>
        vm.ItemClickedCommand.ExecuteAsync(new ItemSelectionChangedEventArgs { AddedItems = [vm.UserTimesheetsModels.Single(t => t.UserTimesheetId == id)] });

    private static Timesheet? OnServer(AppHarness harness, int id)
    {
        // Returns null once the row is gone from the server, which the delete tests wait for.
        lock (harness.Server.Gate) return harness.Server.Data.Timesheets.SingleOrDefault(t => t.UserTimesheetId == id);
    }

    // The filter page shows its activities once loaded.
    private static async Task<ActivitiesFilterPageViewModel> OpenFilterAsync(AppHarness harness)
    {
        var filter = (await Shown<ActivitiesFilterPage>(harness)).ViewModel;
        // Activities stays null until the filter's load ends, and the tests tick items in it.
        await AppHarness.WaitUntil(() => filter.Activities != null);
        return filter;
    }

    [Fact]
    public async Task Menu_item_shows_the_users_timesheets_of_the_last_four_weeks_with_their_names()
    {
        var (harness, vm) = await OpenAsync();
        // await using logs the app out and stops the server at the end, even when an assert fails.
        await using var _ = harness;

        Assert.True(AppHarness.Saw("Page: SubmitClinicalHoursPage"));
        Assert.Equal("Last 4 Weeks", vm.DateFilterDisplayName);
        // Range(1001, 11).Reverse() runs from 1011 down to 1001: the eleven rows of the last four
        // weeks, highest id first.
        Assert.Equal(Enumerable.Range(1001, 11).Reverse(), Ids(vm));
        var shift = vm.UserTimesheetsModels.Single(t => t.UserTimesheetId == 1005);
        Assert.Equal(("Patient Care", "General Surgery", "Main Hospital"), (shift.Activity?.Name, shift.Rotation?.Name, shift.Location?.LocationName));
        Assert.False(vm.IsLoading);
    }

    [Fact]
    public async Task Reopened_from_the_menu_the_list_shows_the_servers_current_rows()
    {
        var (harness, vm) = await OpenAsync();
        await using var _ = harness;
        // The store is also used by the server's request handling, so it is changed under Gate.
        lock (harness.Server.Gate)
            harness.Server.Data.Timesheets.Add(new Timesheet
                { UserTimesheetId = 2001, Username = "jdoe", ActivityId = 1, RotationId = 1, StartDateTime = DateTime.Today.AddHours(6), EndDateTime = DateTime.Today.AddHours(9) });

        // Leaving for menu item 19 and coming back makes the screen load again. The wait for the
        // web view page in between makes the second tap a new navigation.
        harness.OpenMenuItem(19);
        await AppHarness.WaitUntil(() => Shell.Current.CurrentPage is WebViewPage);
        harness.OpenMenuItem(666);

        await AppHarness.WaitUntil(() => Ids(vm).Contains(2001));
        // The page shown again keeps the same view model, so the reload fills the list the test
        // already holds.
        Assert.Same(vm, ((SubmitClinicalHoursPage)Shell.Current.CurrentPage).ViewModel);
    }

    [Fact]
    public async Task Chosen_date_range_reloads_the_list_and_shows_its_name()
    {
        var (harness, vm) = await OpenAsync();
        await using var _ = harness;

        // Not awaited: the command ends only after the range popup closes.
        var choosing = vm.DateFilterTappedCommand.ExecuteAsync(null);
        var range = (await Shown<ChangeDateRangePopupPage>(harness)).GetViewModel();
        Assert.Equal(DateRangeType.LastFourWeeks, range.SelectedType);
        range.SelectedType = DateRangeType.Custom;
        (range.CustomFromDate, range.CustomToDate) = (DateTime.Today.AddDays(-5), DateTime.Today);
        range.ApplyCommand.Execute(null);
        await choosing;

        // Of the eleven rows, only these three fall inside that range.
        Assert.Equal([1003, 1002, 1001], Ids(vm));
        Assert.Equal("Custom", vm.DateFilterDisplayName);
        Assert.Empty(MopupService.Instance.PopupStack);
    }

    [Fact]
    public async Task Activities_filter_narrows_the_list_by_MyQuickPass_location_and_activities_until_reset()
    {
        var (harness, vm) = await OpenAsync();
        await using var _ = harness;

        var filtering = vm.ActivitiesFilterTappedCommand.ExecuteAsync(null);
        var filter = await OpenFilterAsync(harness);
        // All comes first, followed by the three locations.
        Assert.Equal(["All", "Main Hospital", "Outpatient Clinic", "Simulation Center"], filter.Locations);
        // MyQuickPass on, together with the Clinic and Research activities, leaves two rows.
        filter.IsMyQuickPassOn = true;
        filter.Activities!.Where(a => a.Name is "Clinic" or "Research").ToList().ForEach(a => a.IsChecked = true);
        filter.ApplyCommand.Execute(null);
        await filtering;
        Assert.Equal([1010, 1007], Ids(vm));
        Assert.True(vm.IsActivityFilterActive);

        filtering = vm.ActivitiesFilterTappedCommand.ExecuteAsync(null);
        filter = await OpenFilterAsync(harness);
        // The filter page reopens with the choices that were last applied.
        Assert.True(filter.IsMyQuickPassOn);
        Assert.Equal(["Clinic", "Research"], filter.Activities!.Where(a => a.IsChecked).Select(a => a.Name));
        filter.DeselectAllCommand.Execute(null);
        // With every activity unticked and MyQuickPass still on, choosing Main Hospital leaves
        // only 1005.
        filter.SelectedLocation = "Main Hospital";
        filter.ApplyCommand.Execute(null);
        await filtering;
        Assert.Equal([1005], Ids(vm));

        filtering = vm.ActivitiesFilterTappedCommand.ExecuteAsync(null);
        filter = await OpenFilterAsync(harness);
        Assert.True(filter.IsResetButtonAvailable);
        // Reset clears every choice and closes the page, which brings back all eleven rows.
        filter.ResetCommand.Execute(null);
        await filtering;
        Assert.Equal(11, vm.UserTimesheetsModels.Count);
        Assert.False(vm.IsActivityFilterActive);
        Assert.Empty(harness.MainPage.Navigation.ModalStack);
    }

    [Fact]
    public async Task Edited_timesheet_is_saved_to_the_server_and_shown_in_the_list()
    {
        var (harness, vm) = await OpenAsync();
        await using var _ = harness;
        // A week ago, used as the new start day.
        var day = DateTime.Today.AddDays(-7);

        var editing = Tap(vm, 1004);
        var edit = (await Shown<EditUserTimesheetPage>(harness)).ViewModel;
        Assert.Equal(("Didactics", "General Surgery"), (edit.UserTimesheet.Activity?.Name, edit.UserTimesheet.Rotation?.Name));
        edit.StartDateTime = day;
        edit.StartTimeOfDay = new TimeSpan(22, 0, 0);
        // A 22:00 start on the same day lies after the timesheet's end time, so the end is invalid
        // until it moves to the next day.
        Assert.False(edit.EndTimeIsValid);
        edit.EndsNextDay = true;
        // With the end on the next day, 22:00 to the unchanged 12:00 end is 14 hours. Setting
        // Duration to 10 hours then moves the end to 08:00 on the next day, which the server check
        // below expects.
        Assert.Equal((true, TimeSpan.FromHours(14)), (edit.EndTimeIsValid, edit.Duration));
        edit.Duration = TimeSpan.FromHours(10);

        // Each picker popup loads its list before anything can be chosen, and the change command
        // ends once the choice closes the popup.
        var picking = edit.ChangeActivityCommand.ExecuteAsync(null);
        var activities = (await Shown<ChangeActivityPopupPage>(harness)).GetViewModel();
        await AppHarness.WaitUntil(() => activities.Activities != null);
        activities.ActivitySelectedCommand.Execute(activities.Activities!.Single(a => a.Name == "On Call"));
        await picking;
        picking = edit.ChangeRotationCommand.ExecuteAsync(null);
        var rotations = (await Shown<ChangeRotationPopupPage>(harness)).GetViewModel();
        await AppHarness.WaitUntil(() => rotations.Rotations != null);
        rotations.RotationSelectedCommand.Execute(rotations.Rotations!.Single(r => r.Name == "Emergency Medicine"));
        await picking;

        // Saving closes the edit page, which ends the tap's task.
        await edit.SaveCommand.ExecuteAsync(null);
        await editing;

        var saved = OnServer(harness, 1004)!;
        // On Call and Emergency Medicine both have id 3 on the server, and the 10-hour duration
        // puts the end at 08:00 on the next day.
        Assert.Equal((3, 3, day.AddHours(22), day.AddDays(1).AddHours(8)), (saved.ActivityId, saved.RotationId, saved.StartDateTime, saved.EndDateTime));
        var shown = vm.UserTimesheetsModels.Single(t => t.UserTimesheetId == 1004);
        Assert.Equal(("On Call", "Emergency Medicine", day.AddHours(22)), (shown.Activity?.Name, shown.Rotation?.Name, shown.StartDateTime));
        Assert.Empty(harness.MainPage.Navigation.ModalStack);
    }

    [Fact]
    public async Task Delete_on_the_edit_page_deletes_that_timesheet()
    {
        var (harness, vm) = await OpenAsync();
        await using var _ = harness;

        var editing = Tap(vm, 1001);
        // Delete on the edit page removes the row from the server and from the list, and closes
        // the page.
        await (await Shown<EditUserTimesheetPage>(harness)).ViewModel.DeleteCommand.ExecuteAsync(null);
        await editing;

        Assert.Null(OnServer(harness, 1001));
        Assert.DoesNotContain(1001, Ids(vm));
        Assert.Empty(harness.MainPage.Navigation.ModalStack);
    }

    [Fact]
    public async Task Ticked_and_single_timesheets_are_deleted_after_the_undo_time_and_undo_puts_them_back()
    {
        var (harness, vm) = await OpenAsync();
        await using var _ = harness;

        // Delete mode shows a bar popup, and taps then tick rows instead of opening the edit page.
        vm.DeleteTappedCommand.Execute(null);
        var bar = (await Shown<DeleteUserTimesheetsPopup>(harness)).GetViewModel();
        bar.SelectAllCommand.Execute(null);
        Assert.All(vm.UserTimesheetsModels, t => Assert.True(t.IsChecked));
        // Deselect unticks every row and a tap then ticks 1001. Closing the bar leaves delete mode
        // with nothing ticked.
        bar.DeselectCommand.Execute(null);
        await Tap(vm, 1001);
        bar.CloseCommand.Execute(null);
        Assert.False(vm.IsDeleteMode);
        Assert.DoesNotContain(vm.UserTimesheetsModels, t => t.IsChecked);

        vm.DeleteTappedCommand.Execute(null);
        bar = (await Shown<DeleteUserTimesheetsPopup>(harness)).GetViewModel();
        await Tap(vm, 1001);
        await Tap(vm, 1002);
        // Both rows leave the list at once and an undo popup counts them. The server removes them
        // only after the undo time, as the wait further down shows.
        await bar.DeleteCommand.ExecuteAsync(null);
        Assert.True(AppHarness.Saw("Popup: UndoPopup: 2 Activities Deleted"));
        Assert.Equal(9, vm.UserTimesheetsModels.Count);
        (await Shown<UndoPopup>(harness)).GetViewModel().UndoCommand.Execute(null);
        Assert.Equal(11, vm.UserTimesheetsModels.Count);

        vm.DeleteTappedCommand.Execute(null);
        bar = (await Shown<DeleteUserTimesheetsPopup>(harness)).GetViewModel();
        await Tap(vm, 1001);
        await Tap(vm, 1002);
        await bar.DeleteCommand.ExecuteAsync(null);
        // Without undo, both rows go from the server once the undo time has run out.
        await AppHarness.WaitUntil(() => OnServer(harness, 1001) == null && OnServer(harness, 1002) == null);
        // DeleteSingleItemCommand deletes one row outside delete mode, with its own undo popup.
        vm.DeleteSingleItemCommand.Execute(vm.UserTimesheetsModels.Single(t => t.UserTimesheetId == 1003));
        Assert.True(AppHarness.Saw("Popup: UndoPopup: 1 Activities Deleted"));
        await AppHarness.WaitUntil(() => OnServer(harness, 1003) == null);
        // 1004 was never deleted, so it is still on the server.
        Assert.NotNull(OnServer(harness, 1004));

        // Opening and then closing the filter without a change leaves the eight rows that remain
        // after 1001 to 1003 are deleted: Range(1004, 8) reversed runs from 1011 down to 1004.
        var filtering = vm.ActivitiesFilterTappedCommand.ExecuteAsync(null);
        (await OpenFilterAsync(harness)).CloseCommand.Execute(null);
        await filtering;
        Assert.Equal(Enumerable.Range(1004, 8).Reverse(), Ids(vm));
    }

    [Fact]
    public async Task Violations_page_opens_with_its_sample_data_and_closes()
    {
        var (harness, vm) = await OpenAsync();
        await using var _ = harness;

        var opening = vm.OpenViolationsPageCommand.ExecuteAsync(null);
        var page = await Shown<ViolationsListPage>(harness);
        // The heading is found by its position in the layout: the grid's single ScrollView, the
        // third child of that view's content, and then the first child of the first block.
        var rotationBlocks = (Layout)((Layout)((Grid)page.Content).Children.OfType<ScrollView>().Single().Content).Children[2];
        var heading = (Label)((Layout)rotationBlocks.Children[0]).Children[0];
        Assert.Equal("Rotation Block: Jul 1, 2022–Jul 31, 2022", heading.FormattedText.ToString());
        // Closing the page returns to the list page and ends the open command.
        page.ViewModel.CloseCommand.Execute(null);
        await opening;

        Assert.Empty(harness.MainPage.Navigation.ModalStack);
        Assert.IsType<SubmitClinicalHoursPage>(Shell.Current.CurrentPage);
    }

    [Fact]
    public async Task End_before_start_closing_without_a_choice_and_cancel_change_nothing()
    {
        var (harness, vm) = await OpenAsync();
        await using var _ = harness;
        // The end time before the edit, used to show that the refused save left it unchanged.
        var before = OnServer(harness, 1001)!.EndDateTime;

        var editing = Tap(vm, 1001);
        var edit = (await Shown<EditUserTimesheetPage>(harness)).ViewModel;
        // An 06:00 end on the start day lies before the start, so the end is invalid.
        edit.EndTimeOfDay = new TimeSpan(6, 0, 0);
        Assert.False(edit.EndTimeIsValid);
        // The refused save shows an error popup and keeps the edit page open, so the tap's task is
        // still running.
        await edit.SaveCommand.ExecuteAsync(null);
        Assert.False(editing.IsCompleted);
        (await Shown<ErrorPopup>(harness)).GetViewModel().CloseCommand.Execute(null);
        // Closing the edit page without saving ends the tap.
        edit.CloseCommand.Execute(null);
        await editing;
        Assert.Equal(before, OnServer(harness, 1001)!.EndDateTime);

        var filtering = vm.ActivitiesFilterTappedCommand.ExecuteAsync(null);
        var filter = await OpenFilterAsync(harness);
        // MyQuickPass alone keeps 1010, 1007 and 1005.
        filter.IsMyQuickPassOn = true;
        filter.ApplyCommand.Execute(null);
        await filtering;
        filtering = vm.ActivitiesFilterTappedCommand.ExecuteAsync(null);
        await OpenFilterAsync(harness);
        // The back button closes the filter page without changing the filter already applied.
        harness.App.SendBackButtonPressed();
        await filtering;
        Assert.Equal([1010, 1007, 1005], Ids(vm));
        Assert.True(vm.IsActivityFilterActive);

        var choosing = vm.DateFilterTappedCommand.ExecuteAsync(null);
        (await Shown<ChangeDateRangePopupPage>(harness)).GetViewModel().CloseCommand.Execute(null);
        await choosing;
        // Closing the range popup without a choice keeps Last 4 Weeks and the rows already
        // filtered.
        Assert.Equal("Last 4 Weeks", vm.DateFilterDisplayName);
        Assert.Equal([1010, 1007, 1005], Ids(vm));
        Assert.Empty(harness.MainPage.Navigation.ModalStack);
    }
}
