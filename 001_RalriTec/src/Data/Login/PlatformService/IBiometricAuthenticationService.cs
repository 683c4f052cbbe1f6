/*
 * Runs a platform biometric check and returns whether it succeeded.
 */
namespace RalriTec.Data.Login.PlatformService;

public interface IBiometricAuthenticationService
{
    Task<bool> AuthenticateAsync();
}
