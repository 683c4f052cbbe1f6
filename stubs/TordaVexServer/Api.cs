// Stand-in for the RalriTec (TordaVex) server: the endpoints of ITordaVexApi, answered from the Store.
using System.Globalization;
using System.Text.Json;

namespace TordaVexServer;

public static class Api
{
    public static void Map(WebApplication app, Store s)
    {
        app.MapPost("/Security/IphoneAuth", async (HttpRequest r) =>
        {
            if (!r.HasFormContentType) return Results.BadRequest();
            var f = await r.ReadFormAsync();
            lock (s.Gate)
            {
                var u = s.FindUser(f["u"]);
                if (u == null || u.Password != f["p"].ToString()) return Results.Unauthorized();
                return u.MobileAccess ? Text(s.IssueToken(u)) : Results.StatusCode(403);
            }
        });

        app.MapPost("/PasswordReset/ForgotPassword", async (HttpRequest r) =>
        {
            var email = Str(await Body(r), "email")?.Trim();
            lock (s.Gate)
            {
                if (string.IsNullOrEmpty(email)) return Status("400", "Please enter your email address.");
                var u = s.Data.Users.FirstOrDefault(x => x.Email.Equals(email, StringComparison.OrdinalIgnoreCase));
                if (u == null) return Status("404", "No account is registered with this email address.");
                var code = Guid.NewGuid().ToString("N");
                s.ResetCodes[code] = u.Username;
                s.Outbox.Add(new Mail(u.Email, "Reset your TordaVex password", $"{Base(r)}/PasswordReset/Reset?code={code}", DateTime.Now));
                return Status("200", "Email Sent");
            }
        });

        app.MapPost("/API/SetAndroidUserRegisterId", async (HttpRequest r) =>
        {
            if (!r.HasFormContentType) return Results.BadRequest();
            var f = await r.ReadFormAsync();
            return Register(s, f["userId"], f["password"], f["registerId"], f["is_enabled"], "Android");
        });

        app.MapPost("/API/SetFirebaseUserRegisterId", async (HttpRequest r) =>
        {
            var b = await Body(r);
            return Register(s, Str(b, "userId"), Str(b, "password"), Str(b, "registerId"), Str(b, "is_enabled", "isEnabled"), "Firebase");
        });

        app.MapPost("/DeviceInfo/Index", async (HttpRequest r) =>
        {
            var b = await Body(r);
            lock (s.Gate)
            {
                if (s.FindUser(Str(b, "userName")) is not { } u) return Text("Unknown user", 404);
                s.DeviceInfo[u.Username] = b;
                return Text($"Device info saved for {u.Username}");
            }
        });

        app.MapGet("/Geofencing/Receive/{username}", (string username, HttpRequest r) =>
        {
            lock (s.Gate)
            {
                if (Caller(s, r, username) is not { } u) return Results.Unauthorized();
                if (u.Regions == null) return Results.NotFound();
                var regions = s.Data.GeofenceRegions.Where(g => u.Regions.Contains(g.LocationId)).Select(g => new
                {
                    locationId = g.LocationId, locationName = g.LocationName, coordinates = g.Coordinates, polygonPoints = g.Coordinates,
                    defaultActivityId = g.DefaultActivityId,
                    activities = s.Data.Activities.Where(a => g.ActivityIds.Contains(a.ActivityId)).Select(a => new { id = a.ActivityId, name = a.Name, color = a.Color }).ToList()
                }).ToList();
                return Ok(new { locations = regions });
            }
        });

        app.MapGet("/Geofencing/Events/{username}", (string username, string? fromDate, HttpRequest r) =>
        {
            lock (s.Gate)
            {
                if (Caller(s, r, username) is not { } u) return Results.Unauthorized();
                var from = Date(fromDate) ?? DateTime.MinValue;
                return Ok(s.EventsOf(u).Where(e => e.EnterTime.LocalDateTime >= from).OrderBy(e => e.EnterTime).Select(EventDto).ToList());
            }
        });

        app.MapPost("/Geofencing/Events/{username}", async (string username, HttpRequest r) =>
        {
            var events = As<List<GeoEvent>>(Prop(await Body(r), "GeoLocations", "Events"));
            lock (s.Gate)
            {
                if (Caller(s, r, username) is not { } u) return Results.Unauthorized();
                if (events is not { Count: > 0 } || events.Any(e => e.EnterTime == default || u.Regions?.Contains(e.LocationId) != true))
                    return Results.BadRequest();
                return Ok(events.Select(e => EventDto(s.AddEvent(u, e))).ToList());
            }
        });

        app.MapPost("/Geofencing/EventsUpdate/{username}", async (string username, string? eventId, HttpRequest r) =>
        {
            var b = await Body(r);
            lock (s.Gate)
            {
                if (Caller(s, r, username) is not { } u) return Results.Unauthorized();
                if (s.EventsOf(u).FirstOrDefault(x => x.Id == eventId) is not { } e) return Text("Event not found", 404);
                if (int.TryParse(Str(b, "adjustedActivityTypeId"), out var a)) e.AdjustedActivityTypeId = a;
                e.AdjustedEnterTime = Offset(Str(b, "adjustedEnterTime")) ?? e.AdjustedEnterTime;
                e.AdjustedExitTime = Offset(Str(b, "adjustedExitTime")) ?? e.AdjustedExitTime;
                s.SyncTimesheet(e);
                return Text("ok");
            }
        });

        app.MapPost("/Geofencing/EventsDelete/{id}", (string id) =>
        {
            lock (s.Gate)
            {
                if (s.Data.GeofenceEvents.FirstOrDefault(x => x.Id == id) is not { } e) return Text("Event not found", 404);
                s.DeleteEvent(e);
                return Text("ok");
            }
        });

        app.MapPost("/ScanQRCode/Result2", (string? id, HttpRequest r) =>
        {
            lock (s.Gate)
            {
                if (Caller(s, r) is not { } u) return Results.Unauthorized();
                var q = s.Data.QrCodes.FirstOrDefault(c => c.Code.Equals(id?.Trim(), StringComparison.OrdinalIgnoreCase));
                if (q == null) return Ok(new { errorMessage = "This QR code is not known to TordaVex." });
                if (q.ErrorMessage != null) return Ok(new { errorMessage = q.ErrorMessage });
                if (q.SuccessMessage != null && s.CheckIns.Any(c => c.Username == u.Username && c.Code == q.Code))
                    return Ok(new { errorMessage = q.AlreadyMessage ?? $"You are already checked in to {q.Title}." });
                s.CheckIns.Add(new CheckIn(u.Username, q.Code, DateTime.Now));
                var url = q.RedirectUrl is { } x && !x.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? Base(r) + x : q.RedirectUrl;
                return Ok(new { redirectUrl = url, successMessage = q.SuccessMessage });
            }
        });

        void List(string path, Func<User, object> answer) => app.MapGet(path, (HttpRequest r) =>
        {
            lock (s.Gate) return Caller(s, r) is { } u ? Ok(answer(u)) : Results.Unauthorized();
        });
        List("/MenuItems/Receive/", u => s.MenuOf(u).Select(m => new { menuId = m.MenuId, caption = m.Caption, url = m.Url }).ToList());
        List("/MenuItems/Count/", u => s.CountersOf(u).Select(c => new { menuId = c.Key, count = c.Value }).ToList());
        List("/MyDhTimeSheet/Activities", _ => s.Data.Activities.ToList());
        List("/MyDhTimeSheet/Rotations", _ => s.Data.Rotations.ToList());
        List("/MyDhTimeSheet/Locations", _ => s.Data.Locations.ToList());
        List("/MyDhTimeSheet/PredefinedExplanations", _ => s.Data.PredefinedExplanations.ToList());

        app.MapGet("/MyDhTimeSheet/UserTimesheets", (string? fromDate, string? toDate, HttpRequest r) =>
        {
            lock (s.Gate)
            {
                if (Caller(s, r) is not { } u) return Results.Unauthorized();
                if (Date(fromDate) is not { } from || Date(toDate) is not { } to) return Results.BadRequest();
                return Ok(s.TimesheetsOf(u).Where(t => t.StartDateTime >= from && t.StartDateTime < to.Date.AddDays(1))
                    .OrderBy(t => t.StartDateTime).Select(TimesheetDto).ToList());
            }
        });

        app.MapGet("/MyDhTimeSheet/RotationDates", (string? fromDate, string? toDate, HttpRequest r) =>
        {
            lock (s.Gate)
            {
                if (Caller(s, r) is not { } u) return Results.Unauthorized();
                if (Date(fromDate) is not { } from || Date(toDate) is not { } to) return Results.BadRequest();
                return Ok(s.Data.RotationDates.Where(d => d.StartDate < to.Date.AddDays(1) && d.EndDate >= from.Date)
                    .Select(d => new { rotationId = d.RotationId, startDate = d.StartDate, endDate = d.EndDate }).ToList());
            }
        });

        app.MapPost("/ClinicalHours/UpdateUserTimesheet", async (string? username, HttpRequest r) =>
        {
            var dto = As<Timesheet>(await Body(r));
            lock (s.Gate)
            {
                if (Caller(s, r, username) is not { } u) return Results.Unauthorized();
                if (dto == null || dto.EndDateTime <= dto.StartDateTime || s.Data.Activities.All(a => a.ActivityId != dto.ActivityId)) return Ok(false, 400);
                if (s.TimesheetsOf(u).FirstOrDefault(x => x.UserTimesheetId == dto.UserTimesheetId) is not { } t) return Ok(false, 404);
                (t.ActivityId, t.IsMyQuickPass, t.LocationId) = (dto.ActivityId, dto.IsMyQuickPass, dto.LocationId);
                (t.StartDateTime, t.EndDateTime) = (Clock(dto.StartDateTime), Clock(dto.EndDateTime));
                if (s.Data.Rotations.Any(x => x.RotationId == dto.RotationId)) t.RotationId = dto.RotationId;
                return Ok(true);
            }
        });

        app.MapPost("/ClinicalHours/DeleteUserTimesheets", async (string? username, HttpRequest r) =>
        {
            var ids = As<int[]>(await Body(r));
            lock (s.Gate)
            {
                if (Caller(s, r, username) is not { } u) return Results.Unauthorized();
                if (ids is not { Length: > 0 }) return Ok(false, 400);
                var rows = s.TimesheetsOf(u).Where(t => ids.Contains(t.UserTimesheetId)).ToList();
                if (rows.Count != ids.Distinct().Count()) return Ok(false, 404);
                s.Data.Timesheets.RemoveAll(rows.Contains);
                return Ok(true);
            }
        });

        app.MapGet("/StandIn/State", () =>
        {
            lock (s.Gate)
                return Results.Text(JsonSerializer.Serialize(new { s.Data, s.Tokens, s.DeviceInfo, s.Registrations, s.CheckIns, s.Outbox }, ServerApp.Json), "application/json");
        });
    }

    // The user a request speaks for: the UserName header or the {username}/?username= value; an Authorization token, if sent, must be that user's.
    static User? Caller(Store s, HttpRequest r, string? name = null)
    {
        var u = s.FindUser(name ?? r.Headers["UserName"].ToString());
        var auth = r.Headers.Authorization.ToString();
        return auth.Length == 0 || s.UserOfToken(auth.Split(' ')[^1]) == u ? u : null;
    }

    static IResult Register(Store s, string? user, string? password, string? registerId, string? enabled, string platform)
    {
        lock (s.Gate)
        {
            if (s.FindUser(user) is not { } u || u.Password != password) return Results.Unauthorized();
            if (string.IsNullOrEmpty(registerId)) return Results.BadRequest();
            s.Registrations.RemoveAll(x => x.Username == u.Username && x.Platform == platform);
            s.Registrations.Add(new Registration(u.Username, registerId, platform, !bool.TryParse(enabled, out var on) || on, DateTime.Now));
            return Ok(new { result = "ok" });
        }
    }

    static object EventDto(GeoEvent e) => new
    {
        id = e.Id, locationId = e.LocationId, activityTypeId = e.ActivityTypeId, adjustedActivityTypeId = e.AdjustedActivityTypeId,
        enterTime = e.EnterTime, adjustedEnterTime = e.AdjustedEnterTime, exitTime = e.ExitTime, adjustedExitTime = e.AdjustedExitTime
    };

    static object TimesheetDto(Timesheet t) => new
    {
        userTimesheetId = t.UserTimesheetId, activityId = t.ActivityId, rotationId = t.RotationId,
        startDateTime = Clock(t.StartDateTime), endDateTime = Clock(t.EndDateTime), isMyQuickPass = t.IsMyQuickPass,
        locationId = t.LocationId, violations = t.Violations?.ToList()
    };

    public static string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}{r.PathBase}";
    static DateTime Clock(DateTime d) => DateTime.SpecifyKind(d, DateTimeKind.Unspecified);
    static DateTime? Date(string? v) => DateTime.TryParse(v, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
    static DateTimeOffset? Offset(string? v) => DateTimeOffset.TryParse(v, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var d) ? d : null;
    static IResult Ok(object o, int status = 200) => Results.Json(o, ServerApp.Json, statusCode: status);
    static IResult Text(string text, int status = 200) => Results.Text(text, "text/plain", statusCode: status);
    static IResult Status(string code, string message) => Ok(new { statusCode = code, statusMessage = message, isSuccessful = code == "200" });

    static async Task<JsonElement> Body(HttpRequest r)
    {
        try { return (await JsonDocument.ParseAsync(r.Body)).RootElement; }
        catch (JsonException) { return default; }
    }

    static JsonElement Prop(JsonElement e, params string[] names) =>
        e.ValueKind != JsonValueKind.Object ? default
            : e.EnumerateObject().FirstOrDefault(p => names.Any(n => n.Equals(p.Name, StringComparison.OrdinalIgnoreCase))).Value;

    static string? Str(JsonElement e, params string[] names) => Prop(e, names) switch
    {
        { ValueKind: JsonValueKind.String } v => v.GetString(),
        { ValueKind: JsonValueKind.Number or JsonValueKind.True or JsonValueKind.False } v => v.GetRawText(),
        _ => null
    };

    static T? As<T>(JsonElement e)
    {
        try { return e.ValueKind == JsonValueKind.Undefined ? default : e.Deserialize<T>(ServerApp.Json); }
        catch (Exception ex) when (ex is JsonException or FormatException or InvalidOperationException) { return default; }
    }
}
