/*
 * Tracks a timed user session that can be started, extended, checked for expiry and ended.
 */
namespace RalriTec.Common.Data.Manager;

public interface ISessionManager
{
    bool IsRunning { get; }
    bool IsSessionExpired { get; }
    TimeSpan SessionTimeSpan { get; }
    void StartSession();
    void ExtendSession();
    bool CheckSessionExpired();
    void EndSession();
}
