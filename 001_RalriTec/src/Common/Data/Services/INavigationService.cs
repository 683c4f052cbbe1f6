/*
 * Drives the app's screens: the loading indicator, error, success and info popups, and navigation
 * to the login, main menu, geofencing, activity, QR, filter, violation, edit and web-view pages.
 * The void methods only show or navigate. The Task-returning ones yield a bool, a selected
 * activity type id, a QrCodeResponse or an ActivityFilterModel.
 */
using RalriTec.Data.ClinicalHours.Manager.Entity;
using RalriTec.Data.Geofence.Manager.Entity;
using RalriTec.Data.QrCode.Api.Dto;
using RalriTec.UI.ClinicalHours.FilterPages;
using RalriTec.UI.ClinicalHours.Violations;
using RalriTec.UI.Geofencing.EditRecord;
using RalriTec.UI.Menu;
using Microsoft.Maui.ApplicationModel;

namespace RalriTec.Common.Data.Services;

public interface INavigationService
{
    void ShowLoading();

    void HideLoading();

    void ShowError(string message, string details = null);

    /// <summary>
    /// autoCloseDelayMs defaults to 5000 for both the success and info popups.
    /// </summary>
    void ShowSuccessPopup(string message, int autoCloseDelayMs = 5000);

    void ShowInfoPopup(string message, string details, int autoCloseDelayMs = 5000);

    void NavigateToLoginPage();

    void NavigateToForgotPasswordPage();

    void NavigateToMainPage(MainMenuNavigationArgs mainMenuNavigationArgs);

    Task NavigateToGeofencingLocationRecordsAsync(GeofenceRegionEntity location);

    Task<bool> NavigateToActivityInProgressPageWithResult(EditRecordNavigationArgs navigationArgs);

    Task<bool> NavigateToEditRecordPageWithResult(EditRecordNavigationArgs navigationArgs);

    /// <param name="record">Current geofence event</param>
    /// <param name="geofenceRegion">Current geofence region</param>
    /// <returns>Selected Activity Type Id</returns>
    Task<int> NavigateToSelectActivityTypePageAsync(GeofenceRecordEntity record, GeofenceRegionEntity geofenceRegion);

    /// <summary>
    /// Receives the current location PermissionStatus from MAUI.
    /// </summary>
    Task<bool> NavigateToLocationPermissionsPageAsync(PermissionStatus permissionStatus);

    Task<QrCodeResponse> NavigateToReadQrCodePageWithResultAsync();

    Task NavigateToGeofencingTabsPageWithResultAsync();

    /// <summary>
    /// The caller passes in the current filter and gets a filter model back.
    /// </summary>
    Task<ActivityFilterModel> NavigateToActivitiesFilterPageAsync(ActivityFilterModel param);

    Task<bool> NavigateToViolationsPageAsync(ViolationListNavigationArgs navigationArgs);

    Task<bool> NavigateToEditActivityPageAsync(UserTimesheetEntity userTimesheetEntity);
    void NavigateToWebViewPage(string url);
}
