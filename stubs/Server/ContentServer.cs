// Stand-in for the app's content server, which can't be had here: the endpoints under
// /VCareappAPIL/api/<name>.php as src/Network and src/Service call them (form-encoded POSTs and GETs).
// Answers are JSON arrays whose fields are those of the app's transfer classes, built from data/
// (looked up by access code or app id); what is posted is recorded for /admin/received.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.WebUtilities;

namespace StandInServer
{
    static class ContentServer
    {
        public static async Task<IResult> Handle(HttpContext ctx, string file, DataFiles data, ServerState state)
        {
            if (!file.EndsWith(".php", StringComparison.OrdinalIgnoreCase))
                return Results.NotFound();
            var name = file[..^4];

            var body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            var form = new Dictionary<string, string>();
            if (ctx.Request.HasFormContentType)
            {
                foreach (var kv in QueryHelpers.ParseQuery(body))
                    form[kv.Key] = kv.Value.ToString();
            }
            var query = ctx.Request.Query.ToDictionary(kv => kv.Key, kv => kv.Value.ToString());
            state.Record(name, new
            {
                time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                method = ctx.Request.Method,
                query,
                form,
                body = ctx.Request.HasFormContentType ? null : body
            });

            bool offline;
            lock (state.Lock)
            {
                offline = state.Offline;
                // "offline?on=1&after=<name>": this answer is the last one before going offline.
                if (!offline && string.Equals(state.OfflineAfter, name, StringComparison.OrdinalIgnoreCase))
                {
                    state.Offline = true;
                    state.OfflineAfter = null;
                }
            }
            if (offline)
                return Results.StatusCode(503);

            var code = form.GetValueOrDefault("code");
            var app = data.AppById(form.GetValueOrDefault("appId"));
            switch (name)
            {
                case "hartbeat":
                    return Json(new JsonArray());
                case "getClintVersion":
                case "getURL":
                    // An access code no client has is refused (the app shows its activation error).
                    var byCode = data.ClientByCode(code);
                    if (byCode == null)
                        return Results.Text("Unknown access code", "text/plain", statusCode: 404);
                    return Json(name == "getURL" ? Urls(byCode, ctx.Request) : Configuration(byCode));
                case "getFileList":
                    return Json(Images(app));
                case "getImage":
                    return Image(data.AppById(query.GetValueOrDefault("appImage_appid")), query.GetValueOrDefault("appImage_imageName"));
                case "getMetaData":
                    return Json(MetaData(app));
                case "getFormTemplatesMeta":
                    return Json(FormTemplatesMeta(app));
                case "getFormTemplates":
                    return Json(FormTemplates(app));
                case "sendCode":
                    return Json(Pages(app));
                case "getWebData":
                    return Json(Html(ClientsOf(data, app, form.GetValueOrDefault("idclient") ?? query.GetValueOrDefault("a"))));
                case "getQuickModes":
                    return Json(QuickModes(ClientsOf(data, app, form.GetValueOrDefault("idclient") ?? query.GetValueOrDefault("a"))));
                case "updateChecker":
                    var client = data.ClientByCode(query.GetValueOrDefault("key"));
                    lock (state.Lock)
                        return Json(client == null ? new JsonArray() : new JsonArray(UpdateCheck(client, state)));
                case "saveDiagnostics":
                case "saveDeviceInfo":
                case "saveerrors":
                    // Recorded above; the app does not parse the answer.
                    return Json(new JsonArray());
                default:
                    return Results.NotFound();
            }
        }

        static readonly JsonSerializerOptions Relaxed = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static IResult Json(JsonNode node) => Results.Text(node.ToJsonString(Relaxed), "application/json");

        static JsonObject Obj(params (string name, JsonNode value)[] fields)
        {
            var o = new JsonObject();
            foreach (var (n, v) in fields)
                o[n] = v;
            return o;
        }

        /// <summary>The app's per-app call belongs to the app's client; getWebData (appId "") to the client
        /// with that idclient, or to every client when none has it.</summary>
        static List<ClientData> ClientsOf(DataFiles data, AppData app, string idclient)
        {
            if (app != null)
                return new List<ClientData> { app.Client };
            var clients = data.Clients();
            var mine = clients.Where(c => c.IdClient == idclient).ToList();
            return mine.Count > 0 ? mine : clients;
        }

        // [ClientConfiguration]
        static JsonArray Configuration(ClientData client)
        {
            var c = client.Json["configuration"] as JsonObject;
            string F(string n, string d) => DataFiles.Str(c, n, d);
            return new JsonArray(Obj(
                ("client_version", F("client_version", "0")),
                ("client_vcaredev", F("client_vcaredev", "0")),
                ("client_server", F("client_server", "")),
                ("client_estimote", F("client_estimote", "0")),
                ("client_appServer", F("client_appServer", "")),
                ("client_has_correspondence", F("client_has_correspondence", "0")),
                ("client_use_alternative", F("client_use_alternative", "0"))));
        }

        // [ClientUrl]: one row per (server, app). A server without "URL" points back at this server.
        static JsonArray Urls(ClientData client, HttpRequest request)
        {
            var rows = new JsonArray();
            foreach (var server in DataFiles.Objects(client.Json, "servers"))
            {
                var url = DataFiles.Str(server, "URL");
                if (url == "")
                    url = $"{request.Scheme}://{request.Host}{DataFiles.Str(server, "path", "/soap")}";
                int.TryParse(DataFiles.Str(server, "servertype", "2"), out var servertype);
                foreach (var app in client.Apps)
                {
                    rows.Add(Obj(
                        ("URL", url),
                        ("urlname", DataFiles.Str(server, "urlname", "Local")),
                        ("app_id", app.Id),
                        ("app_version", DataFiles.Str(app.Json, "app_version", "1")),
                        ("isDefult", DataFiles.Str(server, "isDefult", "0")),
                        ("servertype", servertype),
                        ("color", DataFiles.Str(server, "color", "#6696C8"))));
                }
            }
            return rows;
        }

        // [ImageNode]
        static JsonArray Images(AppData app)
        {
            var rows = new JsonArray();
            if (app == null)
                return rows;
            foreach (var image in DataFiles.Objects(app.Json, "images"))
            {
                rows.Add(Obj(
                    ("appImage_imageName", DataFiles.Str(image, "appImage_imageName")),
                    ("appImage_appid", app.Id),
                    ("appImage_clientId", app.Client.IdClient),
                    ("appImage_lastUpdate", DataFiles.Str(image, "appImage_lastUpdate", app.LastUpdate))));
            }
            return rows;
        }

        // The bytes of one image, from the file the app's "images" entry names.
        static IResult Image(AppData app, string imageName)
        {
            var image = app == null ? null
                : DataFiles.Objects(app.Json, "images").FirstOrDefault(i => DataFiles.Str(i, "appImage_imageName") == imageName);
            if (image == null)
                return Results.NotFound();
            var path = Path.Combine(app.Dir, DataFiles.Str(image, "file"));
            var type = path.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? "image/png" : "application/octet-stream";
            return Results.Bytes(File.ReadAllBytes(path), type);
        }

        // [MetaDataNode]; metaApp is the app id, metaAppName its name (the app looks rows up by name).
        static JsonArray MetaData(AppData app)
        {
            var rows = new JsonArray();
            if (app == null)
                return rows;
            foreach (var m in DataFiles.Objects(app.Json, "metadata"))
            {
                rows.Add(Obj(
                    ("metaApp", app.Id),
                    ("metaAppName", app.Name),
                    ("metaPage", DataFiles.Str(m, "metaPage")),
                    ("metaTag", DataFiles.Str(m, "metaTag")),
                    ("metaAction", DataFiles.Str(m, "metaAction")),
                    ("metaDisplay", DataFiles.Text(app.Dir, m, "metaDisplay")),
                    ("metaData_data", DataFiles.Text(app.Dir, m, "metaData_data")),
                    ("metaData_lastUpdate", DataFiles.Str(m, "metaData_lastUpdate", app.LastUpdate))));
            }
            return rows;
        }

        // [FromTemplateMetaDataNode]
        static JsonArray FormTemplatesMeta(AppData app)
        {
            var rows = new JsonArray();
            if (app == null)
                return rows;
            foreach (var m in DataFiles.Objects(app.Json, "formTemplatesMeta"))
            {
                rows.Add(Obj(
                    ("ftm_appName", app.Name),
                    ("ftm_templateName", DataFiles.Str(m, "ftm_templateName")),
                    ("ftm_tag", DataFiles.Str(m, "ftm_tag")),
                    ("ftm_display", DataFiles.Text(app.Dir, m, "ftm_display")),
                    ("ftm_data", DataFiles.Text(app.Dir, m, "ftm_data")),
                    ("ftm_lastUpdate", DataFiles.Str(m, "ftm_lastUpdate", app.LastUpdate)),
                    ("ftm_app", app.Id)));
            }
            return rows;
        }

        // [FromTemplateNode]
        static JsonArray FormTemplates(AppData app)
        {
            var rows = new JsonArray();
            if (app == null)
                return rows;
            foreach (var t in DataFiles.Objects(app.Json, "formTemplates"))
            {
                rows.Add(Obj(
                    ("ft_name", DataFiles.Str(t, "ft_name")),
                    ("ft_template", DataFiles.Text(app.Dir, t, "ft_template")),
                    ("ft_page", DataFiles.Str(t, "ft_page")),
                    ("ft_lastUpdate", DataFiles.Str(t, "ft_lastUpdate", app.LastUpdate)),
                    ("ft_app", app.Id)));
            }
            return rows;
        }

        // [InstallAppNode], one per page; the app-wide fields are the same on every page.
        // A page without page_page is read from pages/<page_name>.xml.
        static JsonArray Pages(AppData app)
        {
            var rows = new JsonArray();
            if (app == null)
                return rows;
            var n = 0;
            foreach (var p in DataFiles.Objects(app.Json, "pages"))
            {
                n++;
                var pageName = DataFiles.Str(p, "page_name");
                rows.Add(Obj(
                    ("appList_id", app.Id),
                    ("appList_name", app.Name),
                    ("appList_description", DataFiles.Str(app.Json, "appList_description", app.Name)),
                    ("page_id", DataFiles.Str(p, "page_id", (int.Parse(app.Id) * 100 + n).ToString())),
                    ("page_server", DataFiles.Str(app.Json, "page_server", "1")),
                    ("page_version", DataFiles.Str(p, "page_version", DataFiles.Str(app.Json, "page_version", "1"))),
                    ("page_idclient", app.Client.IdClient),
                    ("page_name", pageName),
                    ("page_page", DataFiles.Text(app.Dir, p, "page_page", "@pages/" + pageName + ".xml")),
                    ("appList_appList_id", DataFiles.Str(app.Json, "appList_appList_id", app.Id)),
                    ("config", DataFiles.Str(app.Json, "config")),
                    ("pages_lastUpdate", DataFiles.Str(p, "pages_lastUpdate", app.LastUpdate))));
            }
            return rows;
        }

        // [htmlNode]
        static JsonArray Html(List<ClientData> clients)
        {
            var rows = new JsonArray();
            foreach (var client in clients)
            {
                foreach (var h in DataFiles.Objects(client.Json, "html"))
                {
                    rows.Add(Obj(
                        ("appHTML_name", DataFiles.Str(h, "appHTML_name")),
                        ("appHTML_type", DataFiles.Str(h, "appHTML_type", "html")),
                        ("appHTML_data", DataFiles.Text(client.Dir, h, "appHTML_data")),
                        ("appHTML_lastUpdated", DataFiles.Str(h, "appHTML_lastUpdated", "2024-01-01 00:00:00"))));
                }
            }
            return rows;
        }

        // [QuickMode] (src/nodes/quickMode.cs)
        static JsonArray QuickModes(List<ClientData> clients)
        {
            var rows = new JsonArray();
            foreach (var client in clients)
            {
                foreach (var q in DataFiles.Objects(client.Json, "quickModes"))
                {
                    rows.Add(Obj(
                        ("mod_name", DataFiles.Str(q, "mod_name")),
                        ("mod_data", DataFiles.Text(client.Dir, q, "mod_data")),
                        ("mode_timestamp", DataFiles.Str(q, "mode_timestamp", "2024-01-01 00:00:00"))));
                }
            }
            return rows;
        }

        // RemoteUpdateNode: the data file's values, each with "-<n>" once touched n times. Call under state.Lock.
        public static JsonObject UpdateCheck(ClientData client, ServerState state)
        {
            var u = client.Json["update"] as JsonObject;
            string Value(string what, string dflt)
            {
                var v = DataFiles.Str(u, what, dflt);
                var n = state.Touches.GetValueOrDefault(client.Code + "|" + what);
                return n == 0 ? v : v + "-" + n;
            }
            return Obj(("urlDate", Value("urlDate", "2024-01-01 00:00:00")),
                       ("updateContent", Value("updateContent", "2024-01-01 00:00:00")));
        }
    }
}
