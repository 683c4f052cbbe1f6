/*
 * Small general helpers: emptiness checks, exception logging through the service locator, rounding
 * times to minute intervals, calendar-day differences and native menu detection.
 */
using RalriTec.Common.Data.Helpers;
using RalriTec.Common.Data.Services;
using RalriTec.Data.Menu.Manager.Entity;

namespace RalriTec.Common.Data.Extensions;

public static class CommonExtensions
{
    public static bool IsEmpty<T>(this IEnumerable<T> items) => !items.Any();

    public static void Log(this Exception exception) => ServiceHelper.GetService<ILogService>().Log(exception);

    /// <summary>
    /// Rounds to a multiple of intervalMinutes, so 70 minutes with an interval of 15 gives 75 here
    /// and 60 with RoundDown.
    /// </summary>
    public static TimeSpan RoundUp(this TimeSpan time, int intervalMinutes) =>
        TimeSpan.FromMinutes(Math.Ceiling(time.TotalMinutes / intervalMinutes) * intervalMinutes);

    public static TimeSpan RoundDown(this TimeSpan time, int intervalMinutes) =>
        TimeSpan.FromMinutes(Math.Floor(time.TotalMinutes / intervalMinutes) * intervalMinutes);

    /// <summary>
    /// Compares dates only, so 23:59 to 00:01 on the next day counts as 1.
    /// </summary>
    public static int GetDaysDiff(this DateTime start, DateTime end) => (end.Date - start.Date).Days;

    public static bool IsNative(this int menuId) =>
        (MainMenuIdType)menuId == MainMenuIdType.ReviewMyQuickPassLog
        || (MainMenuIdType)menuId == MainMenuIdType.SubmitClinicalHours;
}
