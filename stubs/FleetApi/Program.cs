// Stand-in for the operator's web service: the passenger app's fleet API (login, bus list, favourites, live track, stops, attendance track)
// and the units' logos.
using System.Diagnostics;
using System.Globalization;
using System.Text.Json;

namespace FleetApi;

public record Unit(string unit_id, string unit_name, string logo, string lat, string lang, string map_refresh);
public record Passenger(string id, string employee_id, string name, string phone, string unit_id);
public record Stop(string stop_id, string unit_id, string stop_name, string stop_number, string lat, string lang);
public record Bus(string bus_id, string unit_id, string bus_number, string vehicle_number, string description, string login_status, string bus_type, string[] route);
public record Fav(string employee_id, string bus_id);
public record TrackPoint(string employee_id, string date, string time, string lat, string lang);
public record FleetData(Unit[] units, Passenger[] passengers, Stop[] stops, Bus[] buses, Fav[] favourites, TrackPoint[] tracks);

/// <summary>Starts the stand-in; each Start has its own data, favourites and clock.</summary>
public static class FleetApiHost
{
    public const string DefaultUrl = "http://127.0.0.1:443";
    /// <summary>Seconds a bus takes from one stop of its route to the next (the route loops).</summary>
    public const double LegSeconds = 20;
    static readonly JsonSerializerOptions Json = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static WebApplication Start(string url)
    {
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        app.Urls.Clear();
        app.Urls.Add(url);

        var data = JsonSerializer.Deserialize<FleetData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
        var favs = new HashSet<(string, string)>(data.favourites.Select(f => (f.employee_id, f.bus_id)));
        var clock = Stopwatch.StartNew();

        app.MapPost("/fleet/api/index.php", async (HttpContext ctx) =>
        {
            var form = await ctx.Request.ReadFormAsync();
            string F(string key) => form[key].ToString();
            var endpoint = Uri.UnescapeDataString(ctx.Request.QueryString.Value ?? "").TrimStart('?').Split('&')[0];
            return endpoint switch
            {
                "admin/passenger_login" => Login(data, F("phone"), F("uuid")),
                "admin/employee_bus_list_v1" => BusList(data, favs, F("unit_id"), F("employee_id")),
                "admin/favorites_bus" => Favourite(data, favs, F("employee_id"), F("bus_id"), F("status")),
                "admin/bus_track" => Track(data, clock.Elapsed.TotalSeconds, F("bus_id")),
                "admin/bus_stops" => BusStops(data, F("bus_id"), F("unit_id")),
                "admin/employee_stop_list" => UnitStops(data, F("unit_id")),
                "admin/employee_track" => EmployeeTrack(data, F("employee_id"), F("date")),
                _ => Reply("failed", "Unknown endpoint."),
            };
        });
        // A unit's logo (ServiceConstants.userphotoURL + logo): a blank placeholder image per unit.
        app.MapGet("/fleet/uploads/business_unit_image/{logo}", (string logo) => data.units.Any(u => u.logo == logo)
            ? Results.File(Path.Combine(AppContext.BaseDirectory, "uploads", "business_unit_image", logo), "image/png")
            : Results.NotFound());
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    static IResult Reply(string status, string message, params (string key, object value)[] extra)
    {
        var body = new Dictionary<string, object> { ["status"] = status, ["message"] = message };
        foreach (var (key, value) in extra) body[key] = value;
        return Results.Json(body, Json);
    }

    static Passenger FindPassenger(FleetData d, string id) =>
        id == "" ? null : d.passengers.FirstOrDefault(p => p.id == id || p.employee_id == id);

    static object StopOut(Stop s) => new { s.stop_id, s.stop_name, s.stop_number, s.lat, s.lang };

    static IResult Login(FleetData d, string phone, string uuid)
    {
        if (phone == "" || uuid == "") return Reply("failed", "Phone number and device id are required.");
        var p = d.passengers.FirstOrDefault(x => x.phone == phone);
        if (p == null) return Reply("failed", "Phone number is not registered.");
        var unit = d.units.First(u => u.unit_id == p.unit_id);
        return Reply("success", "Login successful.", ("unit", unit),
            ("passenger", new { p.id, p.employee_id, p.name, p.phone }));
    }

    static IResult BusList(FleetData d, HashSet<(string, string)> favs, string unitId, string employeeId)
    {
        if (!d.units.Any(u => u.unit_id == unitId)) return Reply("failed", "Unit not found.");
        var pid = FindPassenger(d, employeeId)?.id ?? employeeId;
        lock (favs)
        {
            var list = d.buses.Where(b => b.unit_id == unitId).Select(b => new
            {
                b.bus_id, b.bus_number, b.vehicle_number, b.description, b.login_status, b.bus_type,
                fav = favs.Contains((pid, b.bus_id)) ? "1" : "0",
            }).ToList();
            return Reply("success", list.Count == 0 ? "No buses found." : "Bus list found.", ("list", list));
        }
    }

    static IResult Favourite(FleetData d, HashSet<(string, string)> favs, string employeeId, string busId, string status)
    {
        var p = FindPassenger(d, employeeId);
        if (p == null) return Reply("failed", "Passenger not found.");
        if (!d.buses.Any(b => b.bus_id == busId)) return Reply("failed", "Bus not found.");
        if (status != "1" && status != "0") return Reply("failed", "Status must be 1 or 0.");
        lock (favs)
        {
            if (status == "1") favs.Add((p.id, busId)); else favs.Remove((p.id, busId));
        }
        return Reply("success", status == "1" ? "Bus added to favourites." : "Bus removed from favourites.");
    }

    static IResult Track(FleetData d, double seconds, string busId)
    {
        var bus = d.buses.FirstOrDefault(b => b.bus_id == busId);
        if (bus == null) return Reply("failed", "Bus not found.");
        if (bus.login_status != "1") return Reply("failed", "Bus is offline.");
        var route = bus.route.Select(id => d.stops.First(s => s.stop_id == id)).ToArray();
        // Each bus starts at a different stop of its route so they are not all in step.
        var leg = ((long)(seconds / LegSeconds) + int.Parse(bus.bus_id)) % route.Length;
        var t = seconds % LegSeconds / LegSeconds;
        Stop a = route[leg], b = route[(leg + 1) % route.Length];
        string Lerp(string x, string y) => (Num(x) + (Num(y) - Num(x)) * t).ToString("F6", CultureInfo.InvariantCulture);
        return Reply("success", "Bus location found.", ("bus_location", new { lat = Lerp(a.lat, b.lat), lang = Lerp(a.lang, b.lang) }));
    }

    static double Num(string s) => double.Parse(s, CultureInfo.InvariantCulture);

    static IResult BusStops(FleetData d, string busId, string unitId)
    {
        var bus = d.buses.FirstOrDefault(b => b.bus_id == busId);
        if (bus == null) return Reply("failed", "Bus not found.");
        if (unitId != "" && unitId != bus.unit_id) return Reply("failed", "Bus does not belong to this unit.");
        var list = bus.route.Select(id => StopOut(d.stops.First(s => s.stop_id == id))).ToList();
        return Reply("success", "Stop list found.", ("stop_list", list));
    }

    static IResult UnitStops(FleetData d, string unitId)
    {
        if (!d.units.Any(u => u.unit_id == unitId)) return Reply("failed", "Unit not found.");
        var list = d.stops.Where(s => s.unit_id == unitId).Select(StopOut).ToList();
        return Reply("success", list.Count == 0 ? "No stops found." : "Stop list found.", ("stop_list", list));
    }

    static IResult EmployeeTrack(FleetData d, string employeeId, string date)
    {
        var p = FindPassenger(d, employeeId);
        if (p == null) return Reply("failed", "Passenger not found.");
        if (!DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
            return Reply("failed", "Date must be yyyy-MM-dd.");
        var track = d.tracks.Where(x => x.employee_id == p.id && x.date == date)
            .Select(x => new { x.lat, x.lang, x.time }).ToList();
        return track.Count == 0 ? Reply("failed", "No track found for this date.") : Reply("success", "Track found.", ("track", track));
    }
}

static class Program
{
    static void Main(string[] args)
    {
        var cfg = new ConfigurationBuilder().AddCommandLine(args).Build();
        var url = string.IsNullOrWhiteSpace(cfg["urls"]) ? FleetApiHost.DefaultUrl : cfg["urls"];
        var app = FleetApiHost.Start(url);
        Console.WriteLine($"FleetApi listening on {string.Join(", ", app.Urls)} (Ctrl+C to stop)");
        app.WaitForShutdown();
    }
}
