/*
 * Declares the Refit client for the server's HTTP endpoints: login, password reset, push
 * registration, device info, geofencing, QR scanning, menu items and timesheet data. Refit
 * generates the implementation. It fills route placeholders such as {username} from parameters
 * with the same name, puts [Query] values in the query string and sends [Header] values as request
 * headers. Every call returns ApiResponse, so a non-success status code comes back as a response
 * with an error for the caller to check rather than as an exception.
 */
using RalriTec.Common.Data.Api.Dto;
using RalriTec.Data.ClinicalHours.Api.Dto;
using RalriTec.Data.Geofence.Api.Dto;
using RalriTec.Data.QrCode.Api.Dto;
using RalriTec.Data.Login.Api.Dto;
using RalriTec.Data.Menu.Api.Dto;
using Refit;

namespace RalriTec.Common.Data.Api.Services;

public interface ITordaVexApi
{
    /// <summary>
    /// Credentials are sent form-encoded instead of as a serialized body, and the reply is read as
    /// a raw string.
    /// </summary>
    [Post("/Security/IphoneAuth")]
    Task<ApiResponse<string>> LoginAsync([Body(BodySerializationMethod.UrlEncoded)] LoginRequest request);

    [Post("/PasswordReset/ForgotPassword")]
    Task<ApiResponse<ApiStatusResult>> PasswordReset([Body(BodySerializationMethod.Serialized)] PasswordResetRequest request);

    /// <summary>
    /// Uses the same request and response types as SetFirebaseUserRegisterIdAsync below, but posts
    /// them form-encoded to a different route; that method sends a serialized body instead.
    /// </summary>
    [Post("/API/SetAndroidUserRegisterId")]
    Task<ApiResponse<SetFirebaseUserRegisterIdResponse>> SetAndroidUserRegisterIdAsync([Body(BodySerializationMethod.UrlEncoded)] SetFirebaseUserRegisterIdRequest request);

    [Post("/API/SetFirebaseUserRegisterId")]
    Task<ApiResponse<SetFirebaseUserRegisterIdResponse>> SetFirebaseUserRegisterIdAsync([Body(BodySerializationMethod.Serialized)] SetFirebaseUserRegisterIdRequest request);

    [Post("/DeviceInfo/Index")]
    Task<ApiResponse<string>> PostDeviceInfo([Body(BodySerializationMethod.Serialized)] DeviceInfoRequest request);

    [Get("/Geofencing/Receive/{username}")]
    Task<ApiResponse<GeofencingRegionsResponse>> GetGeofencingRegionsAsync(string username);

    /// <summary>
    /// The event id goes in the route, and the post has no body.
    /// </summary>
    [Post("/Geofencing/EventsDelete/{id}")]
    Task<ApiResponse<string>> DeleteEvent(string id);

    [Post("/Geofencing/Events/{username}")]
    Task<ApiResponse<GeofenceEventDto[]>> PostGeofencingEventsAsync(string username, GeofencePostEventRequest request);

    [Get("/Geofencing/Events/{username}")]
    Task<ApiResponse<GeofenceEventDto[]>> GetGeofencingEventsAsync(string username, [Query("fromDate")] DateTime fromDate);

    /// <summary>
    /// The username goes in the route and eventId in the query string; the request object carries
    /// the changed values.
    /// </summary>
    [Post("/Geofencing/EventsUpdate/{username}")]
    Task<ApiResponse<string>> UpdateGeofencingEventAsync(string username, [Query]string eventId, GeofenceUpdateEventRequest request);


    /// <summary>
    /// The username is sent as a UserName header and the scanned id as a query parameter.
    /// </summary>
    [Post("/ScanQRCode/Result2")]
    Task<ApiResponse<QrCodeResponse>> ScanQrCodeAsync([Header("UserName")]string username, [Query] string id);

    [Get("/MenuItems/Receive/")]
    Task<ApiResponse<List<MainMenuItemDto>>> GetMainMenuItemsAsync([Header("UserName")] string username);

    /// <summary>
    /// This is the only call here that takes a CancellationToken, so a pending count request can be
    /// abandoned.
    /// </summary>
    [Get("/MenuItems/Count/")]
    Task<ApiResponse<List<MainMenuItemCountDto>>> GetMainMenuItemsCountAsync([Header("UserName")] string username, CancellationToken cancellationToken);

    /// <summary>
    /// The dates are plain strings, so the caller must format them before the call.
    /// </summary>
    [Get("/MyDhTimeSheet/UserTimesheets")]
    Task<ApiResponse<UserTimesheetDto[]>> GetUserTimesheetsAsync(
        [Header("UserName")] string username,
        [Query]string fromDate,
        [Query]string toDate);

    [Get("/MyDhTimeSheet/Activities")]
    Task<ApiResponse<ActivityDto[]>> GetActivitiesAsync([Header("UserName")] string username);

    [Get("/MyDhTimeSheet/Rotations")]
    Task<ApiResponse<RotationDto[]>> GetRotationsAsync([Header("UserName")] string username);

    [Get("/MyDhTimeSheet/RotationDates")]
    Task<ApiResponse<RotationDatesDto[]>> GetRotationDatesAsync([Header("UserName")] string username, [Query] string fromDate, [Query] string toDate);

    [Get("/MyDhTimeSheet/Locations")]
    Task<ApiResponse<LocationDto[]>> GetLocationsAsync([Header("UserName")] string username);

    [Get("/MyDhTimeSheet/PredefinedExplanations")]
    Task<ApiResponse<PredefinedExplanationDto[]>> GetPredefinedExplanationsAsync([Header("UserName")] string username);

    /// <summary>
    /// The MyDhTimeSheet reads send the username as a header, but these two posts put it in the
    /// query string and send the payload as the body.
    /// </summary>
    [Post("/ClinicalHours/UpdateUserTimesheet")]
    Task<ApiResponse<bool>> UpdateUserTimesheetAsync([Query] string username, [Body] UserTimesheetDto userTimesheet);

    [Post("/ClinicalHours/DeleteUserTimesheets")]
    Task<ApiResponse<bool>> DeleteUserTimesheetsAsync([Query] string username, [Body] int[] userTimesheetIds);

}
