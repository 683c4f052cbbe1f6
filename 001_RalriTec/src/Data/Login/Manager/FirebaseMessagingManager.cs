/*
 * Registers the device's push messaging token with the server for a user. The call is skipped when
 * this device already registered the same user and token. The last successful pair is stored as
 * JSON in SecureStorage and compared on each RegisterAsync, and Android devices use a separate
 * endpoint. Failures are logged and swallowed. Nothing is stored unless the server answers "ok",
 * so the next call retries.
 */
using RalriTec.Common.Data.Api.Services;
using RalriTec.Common.Data.Extensions;
using RalriTec.Data.Login.Api.Dto;
using RalriTec.Data.Login.PlatformService;
using Newtonsoft.Json;

namespace RalriTec.Data.Login.Manager;

public class FirebaseMessagingManager : IFirebaseMessagingManager
{
    /// <summary>
    /// Stored as JSON; Newtonsoft rebuilds it through the constructor, matching parameter names to
    /// properties without regard to case.
    /// </summary>
    private class UserRegistrationToken
    {
        public UserRegistrationToken(string username, string registrationsToken)
        {
            Username = username;
            RegistrationsToken = registrationsToken;
        }

        public string Username { get; }

        public string RegistrationsToken { get; }
    }

    private const string UserRegistrationTokenKey = "USER_REGISTRATION_TOKEN";

    private readonly IFirebaseMessagingTokenProvider _firebaseMessagingTokenProvider;
    private readonly ITordaVexApi _tordaVexApi;

    public FirebaseMessagingManager(
        IFirebaseMessagingTokenProvider firebaseMessagingTokenProvider,
        ITordaVexApi tordaVexApi)
    {
        _firebaseMessagingTokenProvider = firebaseMessagingTokenProvider;
        _tordaVexApi = tordaVexApi;
    }

    public async Task RegisterAsync(string username, string password)
    {
        try
        {
            // Get firebase messaging registration token
            var registrationToken = await _firebaseMessagingTokenProvider.GetTokenAsync();
            // With no token from the provider there is nothing to register.
            if (registrationToken.IsNullOrEmpty())
                return;

            // Check if this user was just registered to the platform notification service
            var userRegistrationTokenEntity = await GetUserRegistrationTokenAsync();
            // Exact, case-sensitive matches on both fields; a new token or a different user
            // triggers registration again.
            if (userRegistrationTokenEntity != null &&
                userRegistrationTokenEntity.RegistrationsToken == registrationToken &&
                userRegistrationTokenEntity.Username == username)
                return;

            var request = new SetFirebaseUserRegisterIdRequest(username, password, registrationToken);

            var response = DeviceInfo.Platform == DevicePlatform.Android
                ? await _tordaVexApi.SetAndroidUserRegisterIdAsync(request)
                : await _tordaVexApi.SetFirebaseUserRegisterIdAsync(request);

            // Needs both an HTTP success and Result "ok"; a null body counts as failure.
            if (response.IsSuccessStatusCode && response.Content?.IsSuccessful == true)
            {
                // Save user token information 
                await SetRegistrationTokenAsync(
                    new UserRegistrationToken(username, registrationToken));
            }
        }
        catch (Exception e)
        {
            e.Log();
        }
    }

    private static async Task<UserRegistrationToken> GetUserRegistrationTokenAsync()
    {
        var str = await SecureStorage.GetAsync(UserRegistrationTokenKey);
        // When nothing is saved yet this returns null, so the first call always registers.
        if (str.IsNullOrEmpty())
            return null;

        return JsonConvert.DeserializeObject<UserRegistrationToken>(str);
    }

    private static Task SetRegistrationTokenAsync(UserRegistrationToken userRegistrationToken)
    {
        return SecureStorage.SetAsync(UserRegistrationTokenKey, JsonConvert.SerializeObject(userRegistrationToken));
    }
}
