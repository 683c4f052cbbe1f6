/*
 * Manages the user session: it logs in against the API and keeps the username in Preferences. On
 * auto-login it also keeps the token in SecureStorage, and it caches both values in memory after
 * first read. Logging in as a different user stops geofence monitoring and clears the local SQLite
 * cache before the new credentials are stored. Every logout drops the cached values, but only a
 * user-initiated one cancels the session token, stops monitoring and wipes preferences and secure
 * storage. Device info updates are sent separately, and their errors are logged and swallowed.
 */
using System.Net;
using RalriTec.Common.Data.Api.Dto;
using RalriTec.Common.Data.Api.Services;
using RalriTec.Common.Data.Extensions;
using RalriTec.Common.Data.Services;
using RalriTec.Data.Geofence.PlatformService;
using RalriTec.Data.Login.Api.Dto;
using RalriTec.Resources.Languages;

namespace RalriTec.Data.Login.Manager;

public class AuthenticatorManager : IAuthenticatorManager
{
    private const string Tag = nameof(AuthenticatorManager);
    private const string SecureStorageAuthTokenKey = "AUTH_TOKEN";
    private const string PreferencesUsernameKey = "USER_NAME";

    private readonly ILogService _logService;
    private readonly ITordaVexApi _tordaVexApi;
    private readonly IGeofencingService _geofencingService;

    private string _username;
    private string _token;

    /// <summary>
    /// Replaced after each successful login, so a token handed out earlier stays tied to the
    /// session it came from.
    /// </summary>
    private CancellationTokenSource _logoutCts = new();

    public AuthenticatorManager(
        ILogService logService,
        ITordaVexApi tordaVexApi,
        IGeofencingService geofencingService)
    {
        _logService = logService;
        _tordaVexApi = tordaVexApi;
        _geofencingService = geofencingService;
    }

    /// <summary>
    /// Read lazily from Preferences; because of ??=, a missing stored value is looked up again on
    /// every access.
    /// </summary>
    public string Username => _username ??= InitUsername();

    /// <summary>
    /// Blocks the calling thread until SecureStorage answers, with Task.Run keeping the await off
    /// the caller's context. The token is cached only once a non-null value is found.
    /// </summary>
    public string Token => _token ??= Task.Run(async () => await InitToken()).Result;

    /// <summary>
    /// True when both values are present locally; the token is not checked with the server here.
    /// </summary>
    public bool IsAuthenticated => Username.NotNullNorEmpty() && Token.NotNullNorEmpty();

    public CancellationToken LogoutCancellationToken => _logoutCts.Token;

    public async Task<Response<bool>> LoginAsync(string username, string password, bool autoLogin)
    {
        _logService.LogInfo($"{Tag} {nameof(LoginAsync)} autoLogin {autoLogin}");

        try
        {
            var response = await _tordaVexApi.LoginAsync(new LoginRequest(username, password));
            // A success status with an empty body also fails, since the body is the token.
            if (!response.IsSuccessStatusCode || response.Content.IsNullOrEmpty())
            {
                _logService.LogError($"AuthenticatorManager {nameof(LoginAsync)} Fail");
                
                // A 403 means the account has no mobile access; every other failure, including an
                // empty token, reports wrong credentials.
                if (response.StatusCode == HttpStatusCode.Forbidden)
                    return Response<bool>.Fail("No Mobile Access", "Admin tools aren’t available in the mobile app. Use the desktop version on webportal.example or log in using a different account.");
                    return Response<bool>.Fail(Strings.login_wrong_username_or_password);
            }
            
            // Username still holds the previous user here, so this check must run before
            // SetCredentials. Switching users clears the old user's geofencing and cached data,
            // while the same user or a first login keeps it. The comparison is case-sensitive.
            if (Username.NotNullNorEmpty() && Username != username)
            {
                _logService.LogError($"AuthenticatorManager {nameof(LoginAsync)} Remove previous user data");

                _geofencingService.StopMonitoring();
                await Common.Data.Cache.SqLite.SqLiteDatabaseBase.ClearAsync();
            }
            else
            {
                _logService.LogError($"AuthenticatorManager {nameof(LoginAsync)} No need to remove previous user data");
            }
            
            SetCredentials(username, response.Content, autoLogin);

            // Prepare a new logout cancellation token for the new session
            _logoutCts = new CancellationTokenSource();

            return Response<bool>.Success(true);
        }
        catch (Exception e)
        {
            e.Log();
            // The error text depends on connectivity at the moment the exception is handled.
            var message = Connectivity.NetworkAccess == NetworkAccess.Internet ? Strings.error_general : Strings.error_no_internet;
            _logService.LogError($"{Tag} {nameof(LoginAsync)} Fail {message}");
            return Response<bool>.Fail(message);
        }
    }

    public async Task<ApiStatusResult> PasswordReset(string email)
    {
        var response = await _tordaVexApi.PasswordReset(new PasswordResetRequest(email));
        // A null body becomes a synthetic status "400" with the general error text.
        return response.Content ?? new ApiStatusResult
        {
            StatusCode = "400",
            StatusMessage = Strings.error_general
        };
    }


    public async Task UpdateDeviceInfo(string locationPermissionType = null)
    {
        try
        {
            // With no value passed, the current LocationAlways status is sent as its enum name.
            locationPermissionType ??= (await Permissions.CheckStatusAsync<Permissions.LocationAlways>()).ToString();
            var request = DeviceInfoRequestFactory.Produce(Username, locationPermissionType);
            var response = await _tordaVexApi.PostDeviceInfo(request);
            _logService.LogInfo($"{Tag} {nameof(UpdateDeviceInfo)} {response.Content}");
        }
        catch (Exception e)
        {
            e.Log();
        }
    }

    public void LogOut(bool isUserInitiated)
    {
        _logService.LogError($"{Tag} {nameof(LogOut)} {nameof(isUserInitiated)} {isUserInitiated}");

        // Cleared on every logout so the next read goes back to storage; a logout the user did not
        // start keeps the stored values, so the session can be restored.
        _username = _token = null;

        if (!isUserInitiated)
            return;

        // Preferences.Clear removes every preference, not only the username key.
        _logoutCts?.Cancel();
        _geofencingService.StopMonitoring();
        Preferences.Clear();
        SecureStorage.RemoveAll();
    }

    private static string InitUsername()
    {
        return Preferences.Get(PreferencesUsernameKey, null);
    }

    private static void SaveUsername(string username)
    {
        Preferences.Set(PreferencesUsernameKey, username);
    }

    private static Task<string> InitToken()
    {
        return SecureStorage.GetAsync(SecureStorageAuthTokenKey);
    }

    private static Task SaveToken(string token)
    {
        return SecureStorage.SetAsync(SecureStorageAuthTokenKey, token);
    }

    private void SetCredentials(string username, string token, bool autoLogin)
    {
        _username = username;
        SaveUsername(_username);
        _token = token;

        // Without autoLogin the new token lives only in memory and SecureStorage is left as it
        // was.
        if (!autoLogin)
            return;

        SaveToken(_token);
    }
}
