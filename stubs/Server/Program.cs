// Stand-in for two servers that can't be had here: the app's content server (the PHP endpoints under
// /VCareappAPIL/api/, answering JSON arrays into the app's transfer classes, ContentServer.cs) and a
// client's SOAP data server (POST /soap, DataServer.cs). Every answer is computed from the files in
// data/ and from what was posted to it. This file: start-up, the data files, the in-memory state and
// the /admin endpoints that tests use. See README.md.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using StandInServer;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var data = new DataFiles(app.Configuration["data"]);
var state = new ServerState();
app.Logger.LogInformation("Data folder: {0}", data.Root);

app.MapMethods("/VCareappAPIL/api/{file}", new[] { "GET", "POST" },
    (HttpContext ctx, string file) => ContentServer.Handle(ctx, file, data, state));
app.MapPost("/soap/{**rest}", (Func<HttpContext, Task<IResult>>)(ctx => DataServer.Handle(ctx, data, state)));

// What the servers received: GET /admin/received?name=saveDiagnostics (a content endpoint without
// ".php") or name=soap; without a name, everything by name.
app.MapGet("/admin/received", (string name = null) =>
{
    lock (state.Lock)
    {
        if (string.IsNullOrEmpty(name))
            return Results.Json(state.Received);
        name = name.EndsWith(".php", StringComparison.OrdinalIgnoreCase) ? name[..^4] : name;
        var key = state.Received.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
        return Results.Json(key == null ? new List<object>() : state.Received[key]);
    }
});

// While on, the content server answers 503 (heartbeat and every content endpoint). With after=<endpoint>
// it stays online until it has answered that endpoint once more (e.g. after=getURL: offline once the
// download of the app's content starts).
app.MapPost("/admin/offline", (string on = null, string after = null) =>
{
    lock (state.Lock)
    {
        bool turnOn = on == "1" || string.Equals(on, "true", StringComparison.OrdinalIgnoreCase);
        state.OfflineAfter = turnOn && !string.IsNullOrEmpty(after) ? (after.EndsWith(".php", StringComparison.OrdinalIgnoreCase) ? after[..^4] : after) : null;
        state.Offline = turnOn && state.OfflineAfter == null;
        return Results.Json(new { offline = state.Offline, after = state.OfflineAfter });
    }
});

// Changes urlDate or updateContent in updateChecker's answer for that access code.
app.MapPost("/admin/touch", (string code = null, string what = null) =>
{
    if (what != "urlDate" && what != "updateContent")
        return Results.BadRequest("what must be urlDate or updateContent");
    var client = data.ClientByCode(code);
    if (client == null)
        return Results.NotFound("unknown code " + code);
    lock (state.Lock)
    {
        var key = client.Code + "|" + what;
        state.Touches[key] = state.Touches.GetValueOrDefault(key) + 1;
        return Results.Json(ContentServer.UpdateCheck(client, state));
    }
});

// Ends every data-server session (the app's next call then gets another session id and returns to login).
app.MapPost("/admin/endsessions", () =>
{
    lock (state.Lock)
    {
        var ended = state.Sessions.Count;
        state.Sessions.Clear();
        return Results.Json(new { ended });
    }
});

// Forgets everything received, stored and switched since the start.
app.MapPost("/admin/reset", () =>
{
    lock (state.Lock)
    {
        state.Offline = false;
        state.OfflineAfter = null;
        state.Received.Clear();
        state.Sessions.Clear();
        state.Stored.Clear();
        state.Touches.Clear();
        return Results.Json(new { reset = true });
    }
});

app.Run();

namespace StandInServer
{
    /// <summary>What the server keeps in memory while it runs. Guard every use with Lock.</summary>
    class ServerState
    {
        public readonly object Lock = new();
        public bool Offline;
        /// <summary>The endpoint whose next answer is the last before going offline, or null.</summary>
        public string OfflineAfter;
        public readonly Dictionary<string, List<object>> Received = new();
        /// <summary>Data-server session id → user name.</summary>
        public readonly Dictionary<string, string> Sessions = new();
        public int SessionCounter;
        /// <summary>Rows saved by "store" methods, by table name.</summary>
        public readonly Dictionary<string, List<Dictionary<string, string>>> Stored = new();
        /// <summary>"code|urlDate" or "code|updateContent" → times touched.</summary>
        public readonly Dictionary<string, int> Touches = new();

        public void Record(string name, object entry)
        {
            lock (Lock)
            {
                if (!Received.TryGetValue(name, out var list))
                    Received[name] = list = new List<object>();
                list.Add(entry);
            }
        }
    }

    /// <summary>
    /// The data folder: one sub-folder per client holding client.json, soap.json and apps/&lt;app&gt;/app.json.
    /// Files are read on every request, so edits apply at once. A string value "@path" stands for the
    /// text of that file (path relative to the folder of the JSON file naming it).
    /// </summary>
    class DataFiles
    {
        public readonly string Root;

        public DataFiles(string dir)
        {
            if (string.IsNullOrEmpty(dir))
            {
                dir = Assembly.GetExecutingAssembly().GetCustomAttributes<AssemblyMetadataAttribute>()
                    .FirstOrDefault(a => a.Key == "DataDir")?.Value;
                if (dir == null || !Directory.Exists(dir))
                    dir = Path.Combine(AppContext.BaseDirectory, "data");
            }
            Root = Path.GetFullPath(dir);
        }

        static readonly JsonDocumentOptions Options = new() { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

        public static JsonObject Load(string file) =>
            File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file), null, Options).AsObject() : new JsonObject();

        public List<ClientData> Clients()
        {
            var clients = new List<ClientData>();
            foreach (var dir in Directory.GetDirectories(Root).OrderBy(d => d, StringComparer.Ordinal))
            {
                if (!File.Exists(Path.Combine(dir, "client.json")))
                    continue;
                var client = new ClientData { Dir = dir, Json = Load(Path.Combine(dir, "client.json")) };
                client.Soap = Load(Path.Combine(dir, "soap.json"));
                var appsDir = Path.Combine(dir, "apps");
                if (Directory.Exists(appsDir))
                {
                    foreach (var appDir in Directory.GetDirectories(appsDir).OrderBy(d => d, StringComparer.Ordinal))
                    {
                        if (File.Exists(Path.Combine(appDir, "app.json")))
                            client.Apps.Add(new AppData { Dir = appDir, Json = Load(Path.Combine(appDir, "app.json")), Client = client });
                    }
                }
                clients.Add(client);
            }
            return clients;
        }

        public ClientData ClientByCode(string code) =>
            string.IsNullOrWhiteSpace(code) ? null : Clients().FirstOrDefault(c => c.Code == code.Trim());

        public AppData AppById(string appId) =>
            string.IsNullOrWhiteSpace(appId) ? null
                : Clients().SelectMany(c => c.Apps).FirstOrDefault(a => a.Id == appId.Trim());

        /// <summary>A string member of a JSON object ("" when absent); numbers and booleans as text.</summary>
        public static string Str(JsonObject o, string name, string dflt = "")
        {
            if (o == null || !o.TryGetPropertyValue(name, out var v) || v == null)
                return dflt;
            return v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : v.ToJsonString();
        }

        /// <summary>As Str, with "@path" replaced by that file's text.</summary>
        public static string Text(string dir, JsonObject o, string name, string dflt = "")
        {
            var s = Str(o, name, dflt);
            return s.StartsWith('@') ? File.ReadAllText(Path.Combine(dir, s[1..])) : s;
        }

        public static IEnumerable<JsonObject> Objects(JsonObject o, string name) =>
            o != null && o[name] is JsonArray a ? a.OfType<JsonObject>() : Enumerable.Empty<JsonObject>();
    }

    class ClientData
    {
        public string Dir;
        public JsonObject Json;
        public JsonObject Soap;
        public readonly List<AppData> Apps = new();
        public string Code => DataFiles.Str(Json, "code");
        public string IdClient => DataFiles.Str(Json, "idclient", "3");
    }

    class AppData
    {
        public string Dir;
        public JsonObject Json;
        public ClientData Client;
        public string Id => DataFiles.Str(Json, "appList_id");
        public string Name => DataFiles.Str(Json, "appList_name");
        public string LastUpdate => DataFiles.Str(Json, "lastUpdate", "2024-01-01 00:00:00");
    }
}
