// Stand-in for the RalriTec (TordaVex) server: its data, loaded from the JSON seed and changed in memory as requests come in.
using System.Text.Json;

namespace TordaVexServer;

public class User
{
    public string Username = "", Password = "", Email = "", FullName = "";
    public bool MobileAccess;
    public List<int> Menu = [];
    public Dictionary<int, int> Counters = [];
    public List<int>? Regions;
}

public class MenuItem { public int MenuId; public string Caption = "", Url = ""; }
public class Activity { public int ActivityId; public string Name = "", Color = ""; }
public class Rotation { public int RotationId; public string Name = ""; }
public class RotationDates { public int RotationId, StartDay, EndDay; public DateTime StartDate, EndDate; }
public class Location { public int LocationId; public string LocationName = ""; }
public class PredefinedExplanation { public int DepartmentExplanationId; public string Explanation = ""; }
public class Violation { public int ViolationId, ViolationStatus; public string Name = "", Description = ""; }
public class LocationPoint { public double Longitude, Latitude; }

public class Timesheet
{
    public int UserTimesheetId, ActivityId, RotationId;
    public int? LocationId;
    public bool IsMyQuickPass;
    public DateTime StartDateTime, EndDateTime;
    public List<Violation>? Violations;
    public string Username = "";
    public string? EventId, Start;
    public int Day;
    public double Hours;
}

public class Region
{
    public int LocationId, DefaultActivityId;
    public string LocationName = "";
    public List<LocationPoint> Coordinates = [];
    public List<int> ActivityIds = [];
}

public class GeoEvent
{
    public string? Id, Username, Start;
    public int LocationId, ActivityTypeId, Day, Minutes;
    public int? AdjustedActivityTypeId;
    public DateTimeOffset EnterTime;
    public DateTimeOffset? AdjustedEnterTime, ExitTime, AdjustedExitTime;
}

public class QrCode { public string Code = "", Title = ""; public string? RedirectUrl, SuccessMessage, ErrorMessage, AlreadyMessage; }
public class Document { public int Id; public string? Username, Text, Base64; public string FileName = "", ContentType = ""; public bool Comment; }

public class Seed
{
    public List<User> Users = [];
    public List<MenuItem> MenuItems = [];
    public List<Activity> Activities = [];
    public List<Rotation> Rotations = [];
    public List<RotationDates> RotationDates = [];
    public List<Location> Locations = [];
    public List<PredefinedExplanation> PredefinedExplanations = [];
    public List<Timesheet> Timesheets = [];
    public List<Region> GeofenceRegions = [];
    public List<GeoEvent> GeofenceEvents = [];
    public List<QrCode> QrCodes = [];
    public List<Document> Documents = [];
}

public record CheckIn(string Username, string Code, DateTime At);
public record Mail(string To, string Subject, string Link, DateTime At);
public record Registration(string Username, string RegisterId, string Platform, bool Enabled, DateTime At);

public class Store
{
    public object Gate { get; } = new();
    public Seed Data { get; private set; } = new();
    public Dictionary<string, string> Tokens { get; } = [];
    public Dictionary<string, JsonElement> DeviceInfo { get; } = new(StringComparer.OrdinalIgnoreCase);
    public List<Registration> Registrations { get; } = [];
    public List<CheckIn> CheckIns { get; } = [];
    public List<Mail> Outbox { get; } = [];
    public Dictionary<string, string> ResetCodes { get; } = [];
    private int _nextEventId = 5000, _nextTimesheetId = 9000;

    public static Store Load(string path)
    {
        var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), ServerApp.Json) ?? new Seed();
        var today = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Unspecified);
        foreach (var r in seed.RotationDates)
            (r.StartDate, r.EndDate) = (today.AddDays(r.StartDay), today.AddDays(r.EndDay));
        foreach (var t in seed.Timesheets.Where(t => t.Start != null))
        {
            t.StartDateTime = today.AddDays(t.Day) + TimeSpan.Parse(t.Start!);
            t.EndDateTime = t.StartDateTime.AddHours(t.Hours);
        }
        foreach (var e in seed.GeofenceEvents.Where(e => e.Start != null))
        {
            e.EnterTime = new DateTimeOffset(DateTime.Today.AddDays(e.Day) + TimeSpan.Parse(e.Start!));
            if (e.Minutes > 0) e.ExitTime = e.EnterTime.AddMinutes(e.Minutes);
        }
        var store = new Store { Data = seed };
        store._nextEventId = seed.GeofenceEvents.Select(e => int.TryParse(e.Id, out var i) ? i : 0).Append(5000).Max() + 1;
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

    public IEnumerable<MenuItem> MenuOf(User u) => u.Menu.Select(id => Data.MenuItems.FirstOrDefault(m => m.MenuId == id)).OfType<MenuItem>();

    public IEnumerable<Timesheet> TimesheetsOf(User u) => Data.Timesheets.Where(t => t.Username.Equals(u.Username, StringComparison.OrdinalIgnoreCase));

    public IEnumerable<GeoEvent> EventsOf(User u) => Data.GeofenceEvents.Where(e => u.Username.Equals(e.Username, StringComparison.OrdinalIgnoreCase));

    public Dictionary<int, int> CountersOf(User u)
    {
        var counts = new Dictionary<int, int>(u.Counters);
        int Count(Func<Timesheet, bool> f) => TimesheetsOf(u).Count(f);
        counts[24] = Count(t => t.Violations?.Any(v => v.ViolationStatus == 2) == true);
        counts[665] = Count(t => t.Violations?.Any(v => v.ViolationStatus == 3) == true);
        counts[62] = EventsOf(u).Count(e => (e.AdjustedActivityTypeId ?? e.ActivityTypeId) == 0);
        return counts.Where(c => u.Menu.Contains(c.Key)).ToDictionary();
    }

    public GeoEvent AddEvent(User u, GeoEvent e)
    {
        e.Id = (_nextEventId++).ToString();
        e.Username = u.Username;
        Data.GeofenceEvents.Add(e);
        SyncTimesheet(e);
        return e;
    }

    // A MyQuickPass event that has ended and has an activity shows as a timesheet row (isMyQuickPass) of its owner.
    public void SyncTimesheet(GeoEvent e)
    {
        var t = Data.Timesheets.FirstOrDefault(t => t.EventId == e.Id);
        var activity = e.AdjustedActivityTypeId ?? e.ActivityTypeId;
        var exit = e.AdjustedExitTime ?? e.ExitTime;
        if (activity == 0 || exit == null)
        {
            if (t != null) Data.Timesheets.Remove(t);
            return;
        }
        if (t == null) Data.Timesheets.Add(t = new Timesheet { UserTimesheetId = _nextTimesheetId++, EventId = e.Id, Username = e.Username!, IsMyQuickPass = true });
        t.ActivityId = activity;
        t.LocationId = e.LocationId;
        t.StartDateTime = (e.AdjustedEnterTime ?? e.EnterTime).DateTime;
        t.EndDateTime = exit.Value.DateTime;
        t.RotationId = Data.RotationDates.FirstOrDefault(r => r.StartDate <= t.StartDateTime && t.StartDateTime < r.EndDate.AddDays(1))?.RotationId
                       ?? Data.Rotations.FirstOrDefault()?.RotationId ?? 0;
    }

    public void DeleteEvent(GeoEvent e)
    {
        Data.GeofenceEvents.Remove(e);
        Data.Timesheets.RemoveAll(t => t.EventId == e.Id);
    }
}
