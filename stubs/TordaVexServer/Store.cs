// Stand-in for the RalriTec (TordaVex) server: its data, loaded from the JSON seed and changed in memory as requests come in.
using System.Text.Json;

namespace TordaVexServer;

/// <summary>
/// Holds the server's data: Store.Load deserializes the seed into these types and turns day offsets
/// into dates counted from today, so a timesheet with Day -1, Start "08:00" and Hours 8 runs from
/// yesterday 08:00 to 16:00, and it sets the id counters one above the highest seeded id, at least
/// 5001 for events and 9001 for timesheets. Tokens, device info, registrations, check-ins and mail
/// live only in memory. Store takes no lock itself; the endpoints lock Gate around their use of it.
/// AddEvent numbers an event, gives it its user and passes it to SyncTimesheet, which keeps one
/// timesheet per event while the event has both an activity and an exit time and removes it
/// otherwise, taking the rotation whose dates contain the start, else the first rotation, else 0.
/// DeleteEvent removes an event together with its timesheet.
/// </summary>
public class User
{
    public string Username { get; set; } = "";
    public string Password { get; set; } = "";
    public string Email { get; set; } = "";
    public string FullName { get; set; } = "";
    public bool MobileAccess { get; set; }
    public List<int> Menu { get; set; } = [];
    public Dictionary<int, int> Counters { get; set; } = [];
    public List<int>? Regions { get; set; }
}

public class MenuItem
{
    public int MenuId { get; set; }
    public string Caption { get; set; } = "";
    public string Url { get; set; } = "";
}

public class Activity
{
    public int ActivityId { get; set; }
    public string Name { get; set; } = "";
    public string Color { get; set; } = "";
}

public class Rotation
{
    public int RotationId { get; set; }
    public string Name { get; set; } = "";
}

public class RotationDates
{
    public int RotationId { get; set; }
    public int StartDay { get; set; }
    public int EndDay { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
}

public class Location
{
    public int LocationId { get; set; }
    public string LocationName { get; set; } = "";
}

public class PredefinedExplanation
{
    public int DepartmentExplanationId { get; set; }
    public string Explanation { get; set; } = "";
}

public class Violation
{
    public int ViolationId { get; set; }
    public int ViolationStatus { get; set; }
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
}

public class LocationPoint
{
    public double Longitude { get; set; }
    public double Latitude { get; set; }
}

public class Timesheet
{
    public int UserTimesheetId { get; set; }
    public int ActivityId { get; set; }
    public int RotationId { get; set; }
    public int? LocationId { get; set; }
    public bool IsMyQuickPass { get; set; }
    public DateTime StartDateTime { get; set; }
    public DateTime EndDateTime { get; set; }
    public List<Violation>? Violations { get; set; }
    public string Username { get; set; } = "";
    public string? EventId { get; set; }
    public string? Start { get; set; }
    public int Day { get; set; }
    public double Hours { get; set; }
}

public class Region
{
    public int LocationId { get; set; }
    public int DefaultActivityId { get; set; }
    public string LocationName { get; set; } = "";
    public List<LocationPoint> Coordinates { get; set; } = [];
    public List<int> ActivityIds { get; set; } = [];
}

public class GeoEvent
{
    public string? Id { get; set; }
    public string? Username { get; set; }
    public string? Start { get; set; }
    public int LocationId { get; set; }
    public int ActivityTypeId { get; set; }
    public int Day { get; set; }
    public int Minutes { get; set; }
    public int? AdjustedActivityTypeId { get; set; }
    public DateTimeOffset EnterTime { get; set; }
    public DateTimeOffset? AdjustedEnterTime { get; set; }
    public DateTimeOffset? ExitTime { get; set; }
    public DateTimeOffset? AdjustedExitTime { get; set; }
}

public class QrCode
{
    public string Code { get; set; } = "";
    public string? RedirectUrl { get; set; }
    public string? SuccessMessage { get; set; }
    public string? ErrorMessage { get; set; }
}

public class Document
{
    public int Id { get; set; }
    public string? Username { get; set; }
    public string? Text { get; set; }
    public string? Base64 { get; set; }
    public string FileName { get; set; } = "";
    public string ContentType { get; set; } = "";
    public bool Comment { get; set; }
}

public class Seed
{
    public List<User> Users { get; set; } = [];
    public List<MenuItem> MenuItems { get; set; } = [];
    public List<Activity> Activities { get; set; } = [];
    public List<Rotation> Rotations { get; set; } = [];
    public List<RotationDates> RotationDates { get; set; } = [];
    public List<Location> Locations { get; set; } = [];
    public List<PredefinedExplanation> PredefinedExplanations { get; set; } = [];
    public List<Timesheet> Timesheets { get; set; } = [];
    public List<Region> GeofenceRegions { get; set; } = [];
    public List<GeoEvent> GeofenceEvents { get; set; } = [];
    public List<QrCode> QrCodes { get; set; } = [];
    public List<Document> Documents { get; set; } = [];
}

public record CheckIn(string Username, string Code, DateTime At);
public record Mail(string To, string Subject, DateTime At);
public record Registration(string Username, string RegisterId, string Platform, bool Enabled, DateTime At);

public class Store
{
    private int _nextEventId = 5000;
    private int _nextTimesheetId = 9000;

    public object Gate { get; } = new();
    public Seed Data { get; private set; } = new();
    public Dictionary<string, string> Tokens { get; } = [];
    public Dictionary<string, JsonElement> DeviceInfo { get; } = new(StringComparer.OrdinalIgnoreCase);
    public List<Registration> Registrations { get; } = [];
    public List<CheckIn> CheckIns { get; } = [];
    public List<Mail> Outbox { get; } = [];

    public static Store Load(string path)
    {
        var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), ServerApp.Json) ?? new Seed();
        var today = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Unspecified);
        foreach (var rotationDates in seed.RotationDates)
        {
            rotationDates.StartDate = today.AddDays(rotationDates.StartDay);
            rotationDates.EndDate = today.AddDays(rotationDates.EndDay);
        }
        foreach (var timesheet in seed.Timesheets.Where(t => t.Start != null))
        {
            timesheet.StartDateTime = today.AddDays(timesheet.Day) + TimeSpan.Parse(timesheet.Start!);
            timesheet.EndDateTime = timesheet.StartDateTime.AddHours(timesheet.Hours);
        }
        foreach (var geoEvent in seed.GeofenceEvents.Where(e => e.Start != null))
        {
            geoEvent.EnterTime = new DateTimeOffset(DateTime.Today.AddDays(geoEvent.Day) + TimeSpan.Parse(geoEvent.Start!));
            if (geoEvent.Minutes > 0) geoEvent.ExitTime = geoEvent.EnterTime.AddMinutes(geoEvent.Minutes);
        }
        var store = new Store { Data = seed };
        store._nextEventId = seed.GeofenceEvents.Select(e => int.TryParse(e.Id, out var id) ? id : 0).Append(5000).Max() + 1;
        store._nextTimesheetId = seed.Timesheets.Select(t => t.UserTimesheetId).Append(9000).Max() + 1;
        return store;
    }

    public User? FindUser(string? name) =>
        string.IsNullOrWhiteSpace(name) ? null : Data.Users.FirstOrDefault(u => u.Username.Equals(name.Trim(), StringComparison.OrdinalIgnoreCase));

    public User? UserOfToken(string? token) => token != null && Tokens.TryGetValue(token, out var name) ? FindUser(name) : null;

    public string IssueToken(User user)
    {
        var token = Guid.NewGuid().ToString("N");
        Tokens[token] = user.Username;
        return token;
    }

    public IEnumerable<MenuItem> MenuOf(User user) => user.Menu.Select(id => Data.MenuItems.FirstOrDefault(m => m.MenuId == id)).OfType<MenuItem>();

    public IEnumerable<Timesheet> TimesheetsOf(User user) => Data.Timesheets.Where(t => t.Username.Equals(user.Username, StringComparison.OrdinalIgnoreCase));

    public IEnumerable<GeoEvent> EventsOf(User user) => Data.GeofenceEvents.Where(e => user.Username.Equals(e.Username, StringComparison.OrdinalIgnoreCase));

    public GeoEvent AddEvent(User user, GeoEvent geoEvent)
    {
        geoEvent.Id = (_nextEventId++).ToString();
        geoEvent.Username = user.Username;
        Data.GeofenceEvents.Add(geoEvent);
        SyncTimesheet(geoEvent);
        return geoEvent;
    }

    // A MyQuickPass event that has ended and has an activity shows as a timesheet row (isMyQuickPass) of its owner.
    public void SyncTimesheet(GeoEvent geoEvent)
    {
        var timesheet = Data.Timesheets.FirstOrDefault(t => t.EventId == geoEvent.Id);
        var activity = geoEvent.AdjustedActivityTypeId ?? geoEvent.ActivityTypeId;
        var exit = geoEvent.AdjustedExitTime ?? geoEvent.ExitTime;
        if (activity == 0 || exit == null)
        {
            if (timesheet != null) Data.Timesheets.Remove(timesheet);
            return;
        }
        if (timesheet == null)
        {
            timesheet = new Timesheet { UserTimesheetId = _nextTimesheetId++, EventId = geoEvent.Id, Username = geoEvent.Username!, IsMyQuickPass = true };
            Data.Timesheets.Add(timesheet);
        }
        timesheet.ActivityId = activity;
        timesheet.LocationId = geoEvent.LocationId;
        timesheet.StartDateTime = (geoEvent.AdjustedEnterTime ?? geoEvent.EnterTime).DateTime;
        timesheet.EndDateTime = exit.Value.DateTime;
        timesheet.RotationId = Data.RotationDates.FirstOrDefault(r => r.StartDate <= timesheet.StartDateTime && timesheet.StartDateTime < r.EndDate.AddDays(1))?.RotationId
                               ?? Data.Rotations.FirstOrDefault()?.RotationId ?? 0;
    }

    public void DeleteEvent(GeoEvent geoEvent)
    {
        Data.GeofenceEvents.Remove(geoEvent);
        Data.Timesheets.RemoveAll(t => t.EventId == geoEvent.Id);
    }
}
