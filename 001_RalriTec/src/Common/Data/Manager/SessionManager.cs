/*
 * Logs the user out after 59 minutes without activity. StartSession stamps the activity time and
 * starts a five-second dispatcher timer that calls CheckSessionExpired; ExtendSession moves the
 * stamp forward on activity. Once the idle span reaches the threshold, the check logs out, returns
 * to the login page and ends the session. The stamp is also stored in Preferences, which is read
 * back whenever the in-memory field is unset.
 */
using RalriTec.Common.Data.Services;
using RalriTec.Data.Login.Manager;

namespace RalriTec.Common.Data.Manager;

public class SessionManager(ILogService logService, INavigationService navigationService, IAuthenticatorManager authenticatorManager)
    : ISessionManager
{
    private const string Tag = nameof(SessionManager);
    private readonly TimeSpan _sessionDuration = TimeSpan.FromMinutes(SessionThresholdMinutes);
    private DateTime _lastUserActivityDateTime;

    private const int SessionThresholdMinutes = 59;

    public bool IsRunning { get; private set; }

    /// <summary>
    /// Example: last activity at 10:00, check at 10:59:00 gives 59 ≥ 59, so the session is expired.
    /// This is never true while IsRunning is false.
    /// </summary>
    public bool IsSessionExpired => IsRunning && SessionTimeSpan.TotalMinutes >= _sessionDuration.Minutes;

    public TimeSpan SessionTimeSpan => DateTime.Now - LastUserActivityDateTime;

    public DateTime LastUserActivityDateTime
    {
        get
        {
            // A default value means no stamp has been set in this process, so the persisted one is
            // used.
            if (_lastUserActivityDateTime != default)
            {
                return _lastUserActivityDateTime;
            }

            return Preferences.Get(nameof(LastUserActivityDateTime), default(DateTime));
        }
        set
        {
            _lastUserActivityDateTime = value;
            Preferences.Set(nameof(LastUserActivityDateTime), value);
        }
    }

    public void StartSession()
    {
        IsRunning = true;
        LastUserActivityDateTime = DateTime.Now;
        logService.LogInfo("Session Started at " + DateTime.Now.ToLongTimeString());
        Microsoft.Maui.Dispatching.IDispatcher? dispatcher = Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread();
        // Returning false from the callback stops the timer; GetForCurrentThread returns null on a
        // thread without a dispatcher, and then no timer runs. Each call starts a separate timer.
        dispatcher?.StartTimer(new TimeSpan(0, 0, 5), CheckSessionExpired);

    }

    public bool CheckSessionExpired()
    {
        if (IsSessionExpired)
        {
            logService.LogInfo($"{Tag} {nameof(CheckSessionExpired)} Current Time Elapsed (TotalMinutes): {SessionTimeSpan.TotalMinutes}");
            RedirectAndInformInactivity();
            EndSession();
            return false;
        }
        return IsRunning;
    }

    public void ExtendSession()
    {
        // Skips updates within one second of the last stamp, so rapid activity doesn't rewrite
        // Preferences each time.
        if (DateTime.Now - LastUserActivityDateTime <= TimeSpan.FromSeconds(1))
        {
            return;
        }
        LastUserActivityDateTime = DateTime.Now;
    }

    public void EndSession()
    {
        logService.LogInfo($"SessionManager EndSession");
        IsRunning = false;
    }

    private void RedirectAndInformInactivity()
    {
        authenticatorManager.LogOut(false);

        navigationService.NavigateToLoginPage();
    }
}
