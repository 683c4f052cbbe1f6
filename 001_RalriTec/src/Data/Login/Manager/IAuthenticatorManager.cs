/*
 * Holds the username, token and authenticated state. It performs login, password reset, device
 * info updates and logout, and exposes LogoutCancellationToken.
 */
namespace RalriTec.Data.Login.Manager;

public interface IAuthenticatorManager
{
    string Username { get; }
    string Token { get; }
    Task<RalriTec.Common.Data.Api.Dto.Response<bool>> LoginAsync(string username, string password, bool autoLogin);
    Task<RalriTec.Common.Data.Api.Dto.ApiStatusResult> PasswordReset(string email);
    Task UpdateDeviceInfo(string locationPermissionType = null);
    bool IsAuthenticated { get; }
    void LogOut(bool isUserInitiated);
    CancellationToken LogoutCancellationToken { get; }
}
