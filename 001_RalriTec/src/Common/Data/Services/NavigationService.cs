/*
 * Drives app navigation: swaps the application's root page for login, password reset, main shell
 * and web view, navigates Shell routes, pushes modal pages, and shows loading indicators and
 * popups. Most modal screens go through NavigateModalWithResultAsync, which pushes a page, awaits
 * its view model's ResultTask and pops the page if it is still on top, so callers receive the
 * screen's result as a task. Modal stack access reads Navigation from the current main page, and
 * pushes are marshaled to the main thread. The constructor registers two Shell routes so GoToAsync
 * can resolve them by page type name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Maui.ApplicationModel;
using Mopups.PreBaked.Interfaces;
using RalriTec.Common.Data.Helpers;
using RalriTec.Common.UI.Abstract;
using RalriTec.Common.UI.Popup.Error;
using RalriTec.Common.UI.Popup.Info;
using RalriTec.Common.UI.Popup.Success;
using RalriTec.Data.Geofence.Manager.Entity;
using RalriTec.Data.QrCode.Api.Dto;
using RalriTec.UI.Geofencing.ActivityInProgress;
using RalriTec.UI.Geofencing.EditRecord;
using RalriTec.UI.Geofencing.LocationRecords;
using RalriTec.UI.Geofencing.Tabs;
using RalriTec.Data.ClinicalHours.Manager.Entity;
using RalriTec.UI.ClinicalHours.Edit;
using RalriTec.UI.ClinicalHours.FilterPages;
using RalriTec.UI.ClinicalHours.Violations;
using RalriTec.UI.Login;
using RalriTec.UI.Login.ForgotPassword;
using RalriTec.UI.LocationPermissions;
using RalriTec.UI.Menu;
using RalriTec.UI.ReadQrCode;
using RalriTec.UI.SelectActivityType;
using RalriTec.UI.WebView;

namespace RalriTec.Common.Data.Services;

/// <summary>
/// https://learn.microsoft.com/dotnet/maui/fundamentals/shell/navigation
/// </summary>
public class NavigationService : INavigationService
{
    private readonly IPreBakedMopupService _mopupService;

    public NavigationService(IPreBakedMopupService mopupService)
    {
        _mopupService = mopupService;
        Routing.RegisterRoute(nameof(GeofencingLocationRecords), typeof(GeofencingLocationRecords));
        Routing.RegisterRoute(nameof(EditRecordPage), typeof(EditRecordPage));
    }

    /// <summary>
    /// Read fresh on every access, so it follows whatever page is the current root.
    /// </summary>
    private static INavigation? Navigation => Application.Current?.MainPage?.Navigation;
    
    public void ShowLoading()
    {
        UserDialogs.Instance.ShowLoading();
    }

    public void HideLoading()
    {
        UserDialogs.Instance.HideLoading();
    }

    public void ShowError(string message, string? details = null)
    {
        var vm = new ErrorPopupViewModel(_mopupService, message, details);
        // The push is not awaited, so ShowError returns before the popup appears, and its bool
        // result is not used.
        _mopupService.PushAsync<ErrorPopupViewModel, ErrorPopup, bool>(vm);
    }

    public void ShowSuccessPopup(string message, int autoCloseDelayMs = 5000)
    {
        // Auto-closes after autoCloseDelayMs; the default of 5000 is five seconds.
        SuccessPopup.Show(message, autoCloseDelayMs);
    }

    public void ShowInfoPopup(string message, string? details, int autoCloseDelayMs = 5000)
    {
        InfoPopup.Show(message, details, autoCloseDelayMs);
    }
    
    #region Menu / Login

    public void NavigateToLoginPage()
    {
        var page = ServiceHelper.GetService<LoginPage>();
        SetMainPage(page);
    }

    public void NavigateToForgotPasswordPage()
    {
        var page = ServiceHelper.GetService<ForgotPasswordPage>();
        SetMainPage(page);
    }

    public void NavigateToMainPage(MainMenuNavigationArgs mainMenuNavigationArgs)
    {
        var mainMenuViewModel = ServiceHelper.GetService<MainMenuViewModel>();
        // The menu view model is prepared before the shell is built, so the shell starts with the
        // navigation arguments already applied.
        mainMenuViewModel.Prepare(mainMenuNavigationArgs);
        
        // Configure the main window
        var appShell = new AppShell(new AppShellViewModel(mainMenuViewModel));
        SetMainPage(appShell);
    }

    #endregion

    #region Geofencing
    public Task NavigateToGeofencingLocationRecordsAsync(GeofenceRegionEntity location)
    {
        var parameters = new Dictionary<string, object> { { nameof(GeofencingLocationRecordsViewModel.Location), location } };
        // Location is passed as a Shell navigation parameter keyed by the view model's property
        // name; this relies on Shell.Current, so the current root must be a Shell.
        return Shell.Current.GoToAsync(nameof(GeofencingLocationRecords), parameters); // relative route
    }

    public Task<bool> NavigateToEditRecordPageWithResult(EditRecordNavigationArgs navigationArgs)
    {
        if (!navigationArgs.CurrentRecord.ExitTime.HasValue)
        {
            // The record doesn't have an exit time.
            return NavigateToActivityInProgressPageWithResult(navigationArgs);
        }
        
        var editRecordPage = new EditRecordPage(navigationArgs);
        return NavigateModalWithResultAsync<EditRecordPageViewModel, bool>(editRecordPage);
    }

    public Task<bool> NavigateToActivityInProgressPageWithResult(EditRecordNavigationArgs navigationArgs)
    {
        var activityInProgressPage = new ActivityInProgressPage(navigationArgs);
        return NavigateModalWithResultAsync<ActivityInProgressPageViewModel, bool>(activityInProgressPage);
    }

    public Task<int> NavigateToSelectActivityTypePageAsync(GeofenceRecordEntity record, GeofenceRegionEntity geofenceRegion)
    {
        var navArgs = new SelectActivityTypeNavigationArgs(record, geofenceRegion);
        var selectActivityTypePage = new SelectActivityTypePage(navArgs);
        return NavigateModalWithResultAsync<SelectActivityTypePageViewModel, int>(selectActivityTypePage);
    }

    public Task<bool> NavigateToLocationPermissionsPageAsync(PermissionStatus permissionStatus)
    {
        var page = new LocationPermissionsPage(permissionStatus);
        return NavigateModalWithResultAsync<LocationPermissionsPageViewModel, bool>(page);
    }
    
    /// <summary>
    /// Only navigate to tabs page if it's not already in the tab stack.
    /// </summary>
    public Task NavigateToGeofencingTabsPageWithResultAsync()
    {
        // The tabs page is already the visible page of the top modal NavigationPage, so nothing
        // happens. If it is instead the current Shell page, its view model is re-initialised
        // rather than a duplicate being pushed. Otherwise a new instance is pushed modally inside
        // a NavigationPage.
        var topNavigationPage = Navigation?.ModalStack?.LastOrDefault() as NavigationPage;
        if (topNavigationPage?.CurrentPage is GeofencingTabsPage)
        {
            return Task.CompletedTask;
        }
        
        var currentPage = Shell.Current?.CurrentPage as GeofencingTabsPage;
        if (currentPage != null)
        {
            return currentPage.ViewModel.InitializeAsync();
        }

        var page = new GeofencingTabsPage(ServiceHelper.GetService<GeofencingTabsPageViewModel>(), true);
        return PushModalAsync(WrapInNavigationPage(page));
    }

    #endregion

    #region Qr Code
    
    public Task<QrCodeResponse> NavigateToReadQrCodePageWithResultAsync()
    {
        var readQrCodePage = new ReadQrCodePage();
        return NavigateModalWithResultAsync<ReadQrCodePageViewModel,QrCodeResponse>(readQrCodePage);
    }
    #endregion

    #region Clinical Hours

    public Task<ActivityFilterModel?> NavigateToActivitiesFilterPageAsync(ActivityFilterModel param)
    {
        var activitiesFilterPage = new ActivitiesFilterPage(param);
        return NavigateModalWithResultAsync<ActivitiesFilterPageViewModel, ActivityFilterModel?>(activitiesFilterPage);
    }

    public Task<bool> NavigateToViolationsPageAsync(ViolationListNavigationArgs navigationArgs)
    {
        var page = new ViolationsListPage(navigationArgs);
        return NavigateModalWithResultAsync<ViolationsListPageViewModel, bool>(page);
    }

    public Task<bool> NavigateToEditActivityPageAsync(UserTimesheetEntity userTimesheetEntity)
    {
        var page = new EditUserTimesheetPage(userTimesheetEntity);
        return NavigateModalWithResultAsync<EditUserTimesheetPageViewModel, bool>(page);
    }
    #endregion

    #region WebView Page

    public void NavigateToWebViewPage(string url)
    {
        // Configure the main window
        var page = ServiceHelper.GetService<WebViewPage>();
        // Navigation starts on the view model before the page becomes the root.
        page.ViewModel.Navigate(url);
        SetMainPage(page);
    }

    #endregion

    /// <summary>
    /// Sets the root page of the current application.
    /// </summary>
    /// <param name="page">The page to set as the root of the application</param>
    private static void SetMainPage(Page page)
    {
        // The swap is queued on the main thread, so the caller continues before MainPage actually
        // changes.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            Application.Current!.MainPage = page;
        });
    }
    
    private static Task PushAsync(Page page)
    {
        return MainThread.InvokeOnMainThreadAsync(() => Navigation!.PushAsync(page));
    }

    private static Task PushModalAsync(Page page)
    {
        return MainThread.InvokeOnMainThreadAsync(() => Navigation!.PushModalAsync(page));
    }
    
    /// <summary>
    /// Turns a modal page into an awaitable result. The page's view model completes ResultTask,
    /// this method returns that value, and the page is closed here unless it was already removed.
    /// </summary>
    private static async Task<TResult> NavigateModalWithResultAsync<TViewModel, TResult>(BasePage<TViewModel> page, bool wrapInNavPage = false) 
        where TViewModel : BaseViewModelWithResult<TResult>
    {
        // Close a previous page of the same type that is still open
        var navigationStack = Navigation!.ModalStack;
        // If the top modal is already a page for the same view model type, it is popped first so
        // repeated calls don't stack duplicates; the pop is animated on iOS and not animated
        // elsewhere.
        if (navigationStack?.LastOrDefault() is BasePage<TViewModel>)
        {
            if (Microsoft.Maui.Devices.DeviceInfo.Platform == DevicePlatform.iOS)
                await Navigation!.PopModalAsync(true);
            else
                await Navigation!.PopModalAsync(false);
        }
        
        Page navPage = page;
       
        if (wrapInNavPage)
            navPage = WrapInNavigationPage(page);
       
        await PushModalAsync(navPage);
        // The page stays open until its view model completes ResultTask.
        var result = await page.ViewModel.ResultTask;
        // Pops only if this page is still on top, because it may already have been closed or
        // covered by another modal; popping blindly would remove a different page.
        if (Navigation!.ModalStack.LastOrDefault() == navPage)
        {
            await MainThread.InvokeOnMainThreadAsync(() => Navigation!.PopModalAsync());
        }

        return result;
    }

    private static Page WrapInNavigationPage(Page page)
    {
        // Pages pushed on top of this one inside the wrapper show a back button with no text.
        NavigationPage.SetBackButtonTitle(page, string.Empty);
        return new NavigationPage(page);
    }
}
