// Stand-in for the RalriTec (TordaVex) server: the endpoints of ITordaVexApi, answered from the Store.
// EventsDelete/{id} carries no user in the app's contract: the event is deleted by its id, whoever owns it.
using System.Globalization;
using System.Text.Json;

namespace TordaVexServer;

/// <summary>
/// Maps the API endpoints onto the app, all working on the one Store: handlers that read a body do
/// so before taking lock(store.Gate), and all store work happens inside that lock. IphoneAuth
/// checks the form's u and p and issues a token, or answers 403 when the user lacks MobileAccess;
/// endpoints acting for a user go through CallingUser and answer 401 when it gives null. JSON
/// bodies are read by ReadBody, FindProperty, ReadString and ReadObject, which match property names
/// ignoring case, give numbers and booleans as their raw text and return null or default instead of
/// throwing on bad JSON, so a bad body ends in a rejection or in fields left unchanged. Event
/// writes go through Store.AddEvent, SyncTimesheet and DeleteEvent so each event's timesheet row
/// follows it, and timesheet times go out and come in with an Unspecified kind. Push registrations
/// keep one entry per user and platform, enabled unless is_enabled parses as false.
/// </summary>
public static class Api
{
    public static void Map(WebApplication app, Store store)
    {
        app.MapPost("/Security/IphoneAuth", async (HttpRequest request) =>
        {
            if (!request.HasFormContentType) return Results.BadRequest();
            var form = await request.ReadFormAsync();
            lock (store.Gate)
            {
                var user = store.FindUser(form["u"]);
                if (user == null || user.Password != form["p"].ToString()) return Results.Unauthorized();
                return user.MobileAccess ? Text(store.IssueToken(user)) : Results.StatusCode(403);
            }
        });

        app.MapPost("/PasswordReset/ForgotPassword", async (HttpRequest request) =>
        {
            var email = ReadString(await ReadBody(request), "email")?.Trim();
            lock (store.Gate)
            {
                if (string.IsNullOrEmpty(email)) return StatusResult("400", "Please enter your email address.");
                var user = store.Data.Users.FirstOrDefault(u => u.Email.Equals(email, StringComparison.OrdinalIgnoreCase));
                if (user == null) return StatusResult("404", "No account is registered with this email address.");
                store.Outbox.Add(new Mail(user.Email, "Reset your TordaVex password", DateTime.Now));
                return StatusResult("200", "Email Sent");
            }
        });

        app.MapPost("/API/SetAndroidUserRegisterId", async (HttpRequest request) =>
        {
            if (!request.HasFormContentType) return Results.BadRequest();
            var form = await request.ReadFormAsync();
            return Register(store, form["userId"], form["password"], form["registerId"], form["is_enabled"], "Android");
        });

        app.MapPost("/API/SetFirebaseUserRegisterId", async (HttpRequest request) =>
        {
            var body = await ReadBody(request);
            return Register(store, ReadString(body, "userId"), ReadString(body, "password"), ReadString(body, "registerId"),
                ReadString(body, "is_enabled", "isEnabled"), "Firebase");
        });

        app.MapPost("/DeviceInfo/Index", async (HttpRequest request) =>
        {
            var body = await ReadBody(request);
            lock (store.Gate)
            {
                if (store.FindUser(ReadString(body, "userName")) is not { } user) return Text("Unknown user", 404);
                store.DeviceInfo[user.Username] = body;
                return Text($"Device info saved for {user.Username}");
            }
        });

        app.MapGet("/Geofencing/Receive/{username}", (string username, HttpRequest request) =>
        {
            lock (store.Gate)
            {
                if (CallingUser(store, request, username) is not { } user) return Results.Unauthorized();
                if (user.Regions == null) return Results.NotFound();
                var regions = store.Data.GeofenceRegions.Where(g => user.Regions.Contains(g.LocationId)).Select(g => new
                {
                    locationId = g.LocationId, locationName = g.LocationName, coordinates = g.Coordinates, polygonPoints = g.Coordinates,
                    defaultActivityId = g.DefaultActivityId,
                    activities = store.Data.Activities.Where(a => g.ActivityIds.Contains(a.ActivityId)).Select(a => new { id = a.ActivityId, name = a.Name, color = a.Color }).ToList()
                }).ToList();
                return Json(new { locations = regions });
            }
        });

        app.MapGet("/Geofencing/Events/{username}", (string username, string? fromDate, HttpRequest request) =>
        {
            lock (store.Gate)
            {
                if (CallingUser(store, request, username) is not { } user) return Results.Unauthorized();
                var from = ParseDate(fromDate) ?? DateTime.MinValue;
                return Json(store.EventsOf(user).Where(e => e.EnterTime.LocalDateTime >= from).OrderBy(e => e.EnterTime).Select(EventDto).ToList());
            }
        });

        app.MapPost("/Geofencing/Events/{username}", async (string username, HttpRequest request) =>
        {
            var events = ReadObject<List<GeoEvent>>(FindProperty(await ReadBody(request), "GeoLocations", "Events"));
            lock (store.Gate)
            {
                if (CallingUser(store, request, username) is not { } user) return Results.Unauthorized();
                if (events is not { Count: > 0 } || events.Any(e => e.EnterTime == default || user.Regions?.Contains(e.LocationId) != true))
                    return Results.BadRequest();
                return Json(events.Select(e => EventDto(store.AddEvent(user, e))).ToList());
            }
        });

        app.MapPost("/Geofencing/EventsUpdate/{username}", async (string username, string? eventId, HttpRequest request) =>
        {
            var body = await ReadBody(request);
            lock (store.Gate)
            {
                if (CallingUser(store, request, username) is not { } user) return Results.Unauthorized();
                if (store.EventsOf(user).FirstOrDefault(e => e.Id == eventId) is not { } geoEvent) return Text("Event not found", 404);
                if (int.TryParse(ReadString(body, "adjustedActivityTypeId"), out var activityId)) geoEvent.AdjustedActivityTypeId = activityId;
                geoEvent.AdjustedEnterTime = ParseOffset(ReadString(body, "adjustedEnterTime")) ?? geoEvent.AdjustedEnterTime;
                geoEvent.AdjustedExitTime = ParseOffset(ReadString(body, "adjustedExitTime")) ?? geoEvent.AdjustedExitTime;
                store.SyncTimesheet(geoEvent);
                return Text("ok");
            }
        });

        app.MapPost("/Geofencing/EventsDelete/{id}", (string id) =>
        {
            lock (store.Gate)
            {
                if (store.Data.GeofenceEvents.FirstOrDefault(e => e.Id == id) is not { } geoEvent) return Text("Event not found", 404);
                store.DeleteEvent(geoEvent);
                return Text("ok");
            }
        });

        app.MapPost("/ScanQRCode/Result2", (string? id, HttpRequest request) =>
        {
            lock (store.Gate)
            {
                if (CallingUser(store, request) is not { } user) return Results.Unauthorized();
                var qrCode = store.Data.QrCodes.FirstOrDefault(c => c.Code.Equals(id?.Trim(), StringComparison.OrdinalIgnoreCase));
                if (qrCode == null) return Json(new { errorMessage = "This QR code is not known to TordaVex." });
                if (qrCode.ErrorMessage != null) return Json(new { errorMessage = qrCode.ErrorMessage });
                store.CheckIns.Add(new CheckIn(user.Username, qrCode.Code, DateTime.Now));
                var redirectUrl = qrCode.RedirectUrl;
                if (redirectUrl != null && !redirectUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase)) redirectUrl = BaseUrl(request) + redirectUrl;
                return Json(new { redirectUrl, successMessage = qrCode.SuccessMessage });
            }
        });

        void MapList(string path, Func<User, object> answer) => app.MapGet(path, (HttpRequest request) =>
        {
            lock (store.Gate) return CallingUser(store, request) is { } user ? Json(answer(user)) : Results.Unauthorized();
        });
        MapList("/MenuItems/Receive/", user => store.MenuOf(user).Select(m => new { menuId = m.MenuId, caption = m.Caption, url = m.Url }).ToList());
        MapList("/MenuItems/Count/", user => user.Counters.Select(c => new { menuId = c.Key, count = c.Value }).ToList());
        MapList("/MyDhTimeSheet/Activities", _ => store.Data.Activities.ToList());
        MapList("/MyDhTimeSheet/Rotations", _ => store.Data.Rotations.ToList());
        MapList("/MyDhTimeSheet/Locations", _ => store.Data.Locations.ToList());
        MapList("/MyDhTimeSheet/PredefinedExplanations", _ => store.Data.PredefinedExplanations.ToList());

        app.MapGet("/MyDhTimeSheet/UserTimesheets", (string? fromDate, string? toDate, HttpRequest request) =>
        {
            lock (store.Gate)
            {
                if (CallingUser(store, request) is not { } user) return Results.Unauthorized();
                if (ParseDate(fromDate) is not { } from || ParseDate(toDate) is not { } to) return Results.BadRequest();
                return Json(store.TimesheetsOf(user).Where(t => t.StartDateTime >= from && t.StartDateTime < to.Date.AddDays(1))
                    .OrderBy(t => t.StartDateTime).Select(TimesheetDto).ToList());
            }
        });

        app.MapGet("/MyDhTimeSheet/RotationDates", (string? fromDate, string? toDate, HttpRequest request) =>
        {
            lock (store.Gate)
            {
                if (CallingUser(store, request) is null) return Results.Unauthorized();
                if (ParseDate(fromDate) is not { } from || ParseDate(toDate) is not { } to) return Results.BadRequest();
                return Json(store.Data.RotationDates.Where(d => d.StartDate < to.Date.AddDays(1) && d.EndDate >= from.Date)
                    .Select(d => new { rotationId = d.RotationId, startDate = d.StartDate, endDate = d.EndDate }).ToList());
            }
        });

        app.MapPost("/ClinicalHours/UpdateUserTimesheet", async (string? username, HttpRequest request) =>
        {
            var changed = ReadObject<Timesheet>(await ReadBody(request));
            lock (store.Gate)
            {
                if (CallingUser(store, request, username) is not { } user) return Results.Unauthorized();
                if (changed == null || changed.EndDateTime <= changed.StartDateTime || store.Data.Activities.All(a => a.ActivityId != changed.ActivityId)) return Json(false, 400);
                if (store.TimesheetsOf(user).FirstOrDefault(t => t.UserTimesheetId == changed.UserTimesheetId) is not { } timesheet) return Json(false, 404);
                timesheet.ActivityId = changed.ActivityId;
                timesheet.IsMyQuickPass = changed.IsMyQuickPass;
                timesheet.LocationId = changed.LocationId;
                timesheet.StartDateTime = WithoutKind(changed.StartDateTime);
                timesheet.EndDateTime = WithoutKind(changed.EndDateTime);
                if (store.Data.Rotations.Any(r => r.RotationId == changed.RotationId)) timesheet.RotationId = changed.RotationId;
                return Json(true);
            }
        });

        app.MapPost("/ClinicalHours/DeleteUserTimesheets", async (string? username, HttpRequest request) =>
        {
            var ids = ReadObject<int[]>(await ReadBody(request));
            lock (store.Gate)
            {
                if (CallingUser(store, request, username) is not { } user) return Results.Unauthorized();
                if (ids is not { Length: > 0 }) return Json(false, 400);
                var timesheets = store.TimesheetsOf(user).Where(t => ids.Contains(t.UserTimesheetId)).ToList();
                if (timesheets.Count != ids.Distinct().Count()) return Json(false, 404);
                store.Data.Timesheets.RemoveAll(timesheets.Contains);
                return Json(true);
            }
        });
    }

    // The user a request speaks for: the UserName header or the {username}/?username= value; an Authorization token, if sent, must be that user's.
    static User? CallingUser(Store store, HttpRequest request, string? username = null)
    {
        var user = store.FindUser(username ?? request.Headers["UserName"].ToString());
        var authorization = request.Headers.Authorization.ToString();
        return authorization.Length == 0 || store.UserOfToken(authorization.Split(' ')[^1]) == user ? user : null;
    }

    static IResult Register(Store store, string? username, string? password, string? registerId, string? enabled, string platform)
    {
        lock (store.Gate)
        {
            if (store.FindUser(username) is not { } user || user.Password != password) return Results.Unauthorized();
            if (string.IsNullOrEmpty(registerId)) return Results.BadRequest();
            store.Registrations.RemoveAll(r => r.Username == user.Username && r.Platform == platform);
            store.Registrations.Add(new Registration(user.Username, registerId, platform, !bool.TryParse(enabled, out var isEnabled) || isEnabled, DateTime.Now));
            return Json(new { result = "ok" });
        }
    }

    static object EventDto(GeoEvent geoEvent) => new
    {
        id = geoEvent.Id, locationId = geoEvent.LocationId, activityTypeId = geoEvent.ActivityTypeId, adjustedActivityTypeId = geoEvent.AdjustedActivityTypeId,
        enterTime = geoEvent.EnterTime, adjustedEnterTime = geoEvent.AdjustedEnterTime, exitTime = geoEvent.ExitTime, adjustedExitTime = geoEvent.AdjustedExitTime
    };

    static object TimesheetDto(Timesheet timesheet) => new
    {
        userTimesheetId = timesheet.UserTimesheetId, activityId = timesheet.ActivityId, rotationId = timesheet.RotationId,
        startDateTime = WithoutKind(timesheet.StartDateTime), endDateTime = WithoutKind(timesheet.EndDateTime), isMyQuickPass = timesheet.IsMyQuickPass,
        locationId = timesheet.LocationId, violations = timesheet.Violations?.ToList()
    };

    public static string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}";
    static DateTime WithoutKind(DateTime dateTime) => DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified);
    static DateTime? ParseDate(string? value) => DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : null;
    static DateTimeOffset? ParseOffset(string? value) => DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var date) ? date : null;
    static IResult Json(object value, int status = 200) => Results.Json(value, ServerApp.Json, statusCode: status);
    static IResult Text(string text, int status = 200) => Results.Text(text, "text/plain", statusCode: status);
    static IResult StatusResult(string code, string message) => Json(new { statusCode = code, statusMessage = message, isSuccessful = code == "200" });

    static async Task<JsonElement> ReadBody(HttpRequest request)
    {
        try { return (await JsonDocument.ParseAsync(request.Body)).RootElement; }
        catch (JsonException) { return default; }
    }

    static JsonElement FindProperty(JsonElement element, params string[] names) =>
        element.ValueKind != JsonValueKind.Object ? default
            : element.EnumerateObject().FirstOrDefault(p => names.Any(n => n.Equals(p.Name, StringComparison.OrdinalIgnoreCase))).Value;

    static string? ReadString(JsonElement element, params string[] names) => FindProperty(element, names) switch
    {
        { ValueKind: JsonValueKind.String } value => value.GetString(),
        { ValueKind: JsonValueKind.Number or JsonValueKind.True or JsonValueKind.False } value => value.GetRawText(),
        _ => null
    };

    static T? ReadObject<T>(JsonElement element)
    {
        try { return element.ValueKind == JsonValueKind.Undefined ? default : element.Deserialize<T>(ServerApp.Json); }
        catch (Exception exception) when (exception is JsonException or FormatException or InvalidOperationException) { return default; }
    }
}
