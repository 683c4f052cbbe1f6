namespace RalriTec.Data.Login.PlatformService
{
    /// <summary>
    /// Should be implemented in the platform specific projects depending on the Firebase vendor used for the platform.
    /// </summary>
    public interface IFirebaseMessagingTokenProvider
    {
        Task<string> GetTokenAsync();
    }
}
