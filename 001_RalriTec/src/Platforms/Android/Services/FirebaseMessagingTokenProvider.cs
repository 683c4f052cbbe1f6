/*
 * Fetches the device's Firebase Cloud Messaging registration token by awaiting the Play services
 * task and converting its Java string.
 */
using Firebase.Messaging;
using Android.Gms.Extensions;
using RalriTec.Data.Login.PlatformService;

namespace RalriTec.Platforms.Android.Services;
public class FirebaseMessagingTokenProvider : IFirebaseMessagingTokenProvider
{
    public async Task<string> GetTokenAsync()
    {
        return (await FirebaseMessaging.Instance.GetToken().AsAsync<Java.Lang.String>()).ToString();
    }
}
