/*
 * Registers for push messaging using the username and password.
 */
namespace RalriTec.Data.Login.Manager;

public interface IFirebaseMessagingManager
{
    Task RegisterAsync(string username, string password);
}
