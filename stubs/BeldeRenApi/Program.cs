// Local replacement for the BeldeRen web API (not the vendor's service): serves the routes the
// add-in calls, on 127.0.0.1 only, from the data files beside it and from what it is sent.
// Usage: dotnet run --project stubs/BeldeRenApi -- [port] [event-log-file]
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

var port = args.Length > 0 ? args[0] : "5081";
var eventLog = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "belderen-api-events.jsonl"));
var data = Path.Combine(AppContext.BaseDirectory, "data");

var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Logging.ClearProviders();
// Names go out as the add-in's models spell them.
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

var users = new ConcurrentDictionary<Guid, JsonObject>();
var zips = new ConcurrentDictionary<string, byte[]>();
var logLock = new object();

JsonNode Read(string file) => JsonNode.Parse(File.ReadAllText(Path.Combine(data, file)))!;
IResult DataFile(string file) => Results.Text(File.ReadAllText(Path.Combine(data, file)), "application/json");
IResult NotFound(string what) => Results.NotFound(new { message = what + " not found" });
string DownloadUrl(HttpRequest request, string kind, string key) => $"{request.Scheme}://{request.Host}/Downloads/{kind}/{key}.zip";

// Zips are built once per key from their folder, so the hash handed out is that of the bytes served.
byte[] Zip(string kind, string key) => zips.GetOrAdd(kind + "/" + key, _ =>
{
    var folder = Path.Combine(data, kind, key);
    using var buffer = new MemoryStream();
    using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, leaveOpen: true))
    {
        foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
        {
            var entry = zip.CreateEntry(Path.GetRelativePath(folder, file).Replace('\\', '/'));
            entry.LastWriteTime = new DateTimeOffset(2024, 1, 1, 0, 0, 0, TimeSpan.Zero);
            using var target = entry.Open();
            using var source = File.OpenRead(file);
            source.CopyTo(target);
        }
    }
    return buffer.ToArray();
});

JsonObject? Country(int id) => Read("countries.json").AsArray().OfType<JsonObject>().FirstOrDefault(c => (int?)c["Id"] == id);

JsonObject User(Guid id, JsonObject request, DateTime createdAt)
{
    var country = Country((int?)request["countryId"] ?? 0);
    return new JsonObject
    {
        ["UserId"] = id,
        ["UserName"] = (string?)request["userName"],
        ["Email"] = (string?)request["email"],
        ["Company"] = (string?)request["company"],
        ["UnitSystem"] = (string?)country?["UnitSystem"],
        ["Language"] = (string?)country?["Language"],
        ["Anonymous"] = (bool?)request["anonymous"] ?? false,
        ["Location"] = (string?)request["location"],
        ["CountryId"] = (int?)request["countryId"] ?? 0,
        ["CreatedAt"] = createdAt
    };
}

bool EmailTaken(string email, Guid except) =>
    users.Values.Any(u => (Guid)u["UserId"]! != except && string.Equals((string?)u["Email"], email, StringComparison.OrdinalIgnoreCase));

app.MapGet("/Countries", () => DataFile("countries.json"));
app.MapGet("/Types", () => DataFile("types.json"));
app.MapGet("/Templates", () => DataFile("templates.json"));
app.MapGet("/Bundles", () => DataFile("bundles.json"));

app.MapGet("/Templates/{key}", (string key, HttpRequest request) =>
{
    var template = Read("templates.json")["Templates"]!.AsArray().OfType<JsonObject>().FirstOrDefault(t => (string?)t["Key"] == key);
    if (template == null || !Directory.Exists(Path.Combine(data, "templates", key))) return NotFound("Template");
    return Results.Ok(new JsonObject
    {
        ["templateKey"] = key,
        ["presignedUrl"] = DownloadUrl(request, "templates", key),
        ["expiresInSeconds"] = 900,
        ["version"] = template["Version"]!.ToString(),
        ["updatedAtUtc"] = File.GetLastWriteTimeUtc(Path.Combine(data, "templates.json")),
        ["isActive"] = (bool?)template["Active"] ?? false
    });
});

app.MapGet("/Bundles/{key}", (string key, HttpRequest request) =>
{
    var bundle = Read("bundles.json")["bundles"]!.AsArray().OfType<JsonObject>().FirstOrDefault(b => (string?)b["key"] == key);
    if (bundle == null || !Directory.Exists(Path.Combine(data, "bundles", key))) return NotFound("Bundle");
    var zip = Zip("bundles", key);
    return Results.Ok(new JsonObject
    {
        ["bundleKey"] = key,
        ["presignedUrl"] = DownloadUrl(request, "bundles", key),
        ["expiresInSeconds"] = 900,
        ["sizeBytes"] = zip.LongLength,
        ["sha256"] = Convert.ToHexString(SHA256.HashData(zip)).ToLowerInvariant(),
        ["version"] = bundle["version"]!.ToString(),
        ["updatedAtUtc"] = (string?)bundle["updatedAtUtc"]
    });
});

app.MapGet("/Downloads/{kind}/{file}", (string kind, string file) =>
{
    var key = Path.GetFileNameWithoutExtension(file);
    if ((kind != "bundles" && kind != "templates") || !file.EndsWith(".zip") || !Directory.Exists(Path.Combine(data, kind, key))) return NotFound("File");
    return Results.File(Zip(kind, key), "application/zip", file);
});

app.MapPost("/Users", (JsonObject request) =>
{
    var email = (string?)request["email"];
    if (string.IsNullOrWhiteSpace((string?)request["userName"]) || string.IsNullOrWhiteSpace(email))
        return Results.BadRequest(new { message = "userName and email are required" });
    if (EmailTaken(email, Guid.Empty))
        return Results.Conflict(new { message = "A user with this email is already registered" });
    var user = User(Guid.NewGuid(), request, DateTime.UtcNow);
    users[(Guid)user["UserId"]!] = user;
    return Results.Ok(user);
});

app.MapGet("/Users/{userId:guid}", (Guid userId) => users.TryGetValue(userId, out var user) ? Results.Ok(user) : NotFound("User"));

app.MapPatch("/Users/{userId:guid}", (Guid userId, JsonObject request) =>
{
    if (!users.TryGetValue(userId, out var existing)) return NotFound("User");
    var email = (string?)request["email"];
    if (string.IsNullOrWhiteSpace((string?)request["userName"]) || string.IsNullOrWhiteSpace(email))
        return Results.BadRequest(new { message = "userName and email are required" });
    if (EmailTaken(email, userId))
        return Results.Conflict(new { message = "A user with this email is already registered" });
    var user = User(userId, request, (DateTime)existing["CreatedAt"]!);
    users[userId] = user;
    return Results.Ok(user);
});

app.MapPost("/Logs", (JsonObject record) =>
{
    lock (logLock) File.AppendAllText(eventLog, record.ToJsonString() + Environment.NewLine);
    return Results.Ok(new { success = true });
});

app.MapFallback(() => NotFound("Resource"));

Console.WriteLine($"BeldeRen API replacement on http://127.0.0.1:{port}/, events to {eventLog}");
app.Run();
