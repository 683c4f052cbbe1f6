/*
 * Turns a start and end time into display strings for one timesheet row: the date, a time range,
 * the separate start and end times and a compact duration. Create builds all of them in one call,
 * and each private helper emits one unit of the duration or empty text when that unit is zero.
 */
using RalriTec.Common.Data.Extensions;

namespace RalriTec.Data.ClinicalHours.Manager.Entity;

public class UserTimesheetDateModel
{
    public string? Day { get; set; }
    public string? Hours { get; set; }
    public string? StartHour { get; set; }
    public string? EndHour { get; set; }
    public string? Duration { get; set; }

    public static UserTimesheetDateModel Create(DateTime startDate, DateTime endDate)
    {
        var date = startDate.ToString("MMM dd, yyyy");
        // hh is the 12-hour clock and tt is lowercased, so 9:05 PM to 11:30 PM gives "09:05 pm -
        // 11:30 pm".
        var hours = $"{startDate.ToString("hh:mm")} {startDate.ToString("tt").ToLower()} - {endDate.ToString("hh:mm")} {endDate.ToString("tt").ToLower()}";
        var startHour = $"{startDate.ToString("hh:mm") + " " + startDate.ToString("tt").ToLower()}";
        var endHour = $"{endDate.ToString("hh:mm") + " " + endDate.ToString("tt").ToLower()}";

        var daysDiff = startDate.GetDaysDiff(endDate);
        // A positive day difference adds a suffix such as " + 1 d" after the range.
        if (daysDiff > 0)
        {
            hours += $" + {daysDiff} d";
        }

        var duration = endDate.Subtract(startDate);
        // Example: 1 day, 2 hours and 30 seconds gives "1 d 2 h 1 m". A span under one second, or
        // a negative span, gives an empty string.
        var durationString = GetDays(duration) + GetHours(duration) + GetMinutes(duration);

        return new UserTimesheetDateModel
        {
            Day = date,
            Hours = hours,
            StartHour = startHour,
            EndHour = endHour,
            Duration = durationString
        };
    }

    private static string GetDays(TimeSpan time)
    {
        if (time.Days <= 0)
        {
            return string.Empty;
        }

        return $"{time.Days} d ";
    }

    private static string GetHours(TimeSpan time)
    {
        if (time.Hours <= 0)
        {
            return string.Empty;
        }

        return $"{time.Hours} h ";
    }

    private static string GetMinutes(TimeSpan time)
    {
        if (time.Minutes > 0)
        {
            return $"{time.Minutes} m";
        }

        // Leftover seconds round up to one minute only when the whole-minute part is zero, so 45
        // seconds shows "1 m" but 2 minutes 45 seconds shows "2 m".
        if (time.Seconds > 0)
        {
            return $"1 m";
        }

        return string.Empty;
    }
}
