// Stand-in for a client's SOAP data server, which can't be had here. The app POSTs a SOAP envelope
// (src/Utilities/Soap.cs); the method is the first element in soap:Body, its parameters are that
// element's children. Sign-in checks the users of data/*/soap.json; every other method follows the
// rules of soap.json's "methods" ("store" saves the parameters as a row, "rows" returns a table's rows
// plus the stored ones). Replies are XMLResponse documents echoing the session in JadeSessionHeader.
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace StandInServer
{
    static class DataServer
    {
        static readonly XNamespace Ns = "urn:JadeWebServices/GarneLorWebService/";

        public static async Task<IResult> Handle(HttpContext ctx, DataFiles data, ServerState state)
        {
            var body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            string method = "", session = "", user = "", reply;
            var prms = new Dictionary<string, string>();
            try
            {
                var doc = XDocument.Parse(body);
                var header = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "JadeSessionHeader");
                session = header?.Elements().FirstOrDefault(e => e.Name.LocalName == "sessionId")?.Value.Trim() ?? "";
                var call = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "Body")?.Elements().FirstOrDefault();
                if (call == null)
                {
                    reply = Error(session, "E_REQUEST", "No method in the SOAP body");
                }
                else
                {
                    method = call.Name.LocalName;
                    // The app HTML-encodes each value into the XML text; parsing the XML gives the value back.
                    foreach (var p in call.Elements())
                        prms[p.Name.LocalName] = p.Value;
                    lock (state.Lock)
                    {
                        user = state.Sessions.GetValueOrDefault(session, "");
                        reply = Dispatch(method, prms, session, Merge(data.Clients()), state);
                    }
                }
            }
            catch (Exception e)
            {
                reply = Error(session, "E_REQUEST", "Bad request: " + e.Message);
            }

            state.Record("soap", new
            {
                time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                method,
                @params = prms,
                session,
                user,
                reply
            });
            return Results.Text(reply, "application/xml; charset=utf-8");
        }

        /// <summary>soap.json of every client taken together: users, methods (first wins), tables (joined).</summary>
        class Rules
        {
            public readonly List<(string user, string password)> Users = new();
            public readonly Dictionary<string, JsonObject> Methods = new(StringComparer.Ordinal);
            public readonly Dictionary<string, List<Dictionary<string, string>>> Tables = new();
        }

        static Rules Merge(List<ClientData> clients)
        {
            var rules = new Rules();
            foreach (var c in clients)
            {
                foreach (var u in DataFiles.Objects(c.Soap, "users"))
                    rules.Users.Add((DataFiles.Str(u, "user"), DataFiles.Str(u, "password")));
                if (c.Soap["methods"] is JsonObject methods)
                {
                    foreach (var (name, spec) in methods)
                        if (spec is JsonObject o)
                        {
                            // A reply "@path" is that file's text, relative to the client's folder.
                            if (DataFiles.Str(o, "reply").StartsWith('@'))
                                o["reply"] = DataFiles.Text(c.Dir, o, "reply");
                            rules.Methods.TryAdd(name, o);
                        }
                }
                if (c.Soap["tables"] is JsonObject tables)
                {
                    foreach (var (name, rows) in tables)
                    {
                        if (!rules.Tables.TryGetValue(name, out var list))
                            rules.Tables[name] = list = new List<Dictionary<string, string>>();
                        foreach (var row in (rows as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                            list.Add(row.ToDictionary(kv => kv.Key, kv => DataFiles.Str(row, kv.Key)));
                    }
                }
            }
            return rules;
        }

        static bool IsSignIn(string method) =>
            string.Equals(method, "signIn", StringComparison.OrdinalIgnoreCase) || method.Contains("signInFromApp");

        static string Dispatch(string method, Dictionary<string, string> prms, string session, Rules rules, ServerState state)
        {
            if (IsSignIn(method))
            {
                // As the app does (src/VcareCore.cs): the parameter whose name contains "User", the one containing "Password".
                var user = prms.FirstOrDefault(p => p.Key.Contains("User")).Value ?? "";
                var password = prms.FirstOrDefault(p => p.Key.Contains("Password")).Value ?? "";
                if (!rules.Users.Contains((user, password)))
                    return Reply(null, new XElement(Ns + "signInResponse", "false"));
                // Signing in again within a live session keeps it; otherwise a new one.
                var sid = state.Sessions.ContainsKey(session) ? session : "S-" + ++state.SessionCounter;
                state.Sessions[sid] = user;
                return Reply(sid, new XElement(Ns + "signInResponse", "true"));
            }
            if (string.Equals(method, "signOff", StringComparison.OrdinalIgnoreCase))
            {
                state.Sessions.Remove(session);
                return Reply(session, new XElement(Ns + "signOffResponse", "true"));
            }
            // A session this server doesn't know (ended, or from before a restart): another session id.
            if (session != "" && !state.Sessions.ContainsKey(session))
                return Reply("", new XElement(Ns + method + "Response"));

            if (!rules.Methods.TryGetValue(method, out var spec))
                return Error(session, "E_METHOD", "Unknown method " + method);

            var missing = (spec["required"] as JsonArray ?? new JsonArray())
                .Select(n => n?.ToString() ?? "")
                .Where(n => string.IsNullOrWhiteSpace(prms.GetValueOrDefault(n)))
                .ToList();
            if (missing.Count > 0)
                return Error(session, "E_INPUT", "Missing " + string.Join(", ", missing));

            var node = DataFiles.Str(spec, "node", "row");
            var storeTable = DataFiles.Str(spec, "store");
            if (storeTable != "")
            {
                if (!state.Stored.TryGetValue(storeTable, out var stored))
                    state.Stored[storeTable] = stored = new List<Dictionary<string, string>>();
                var row = new Dictionary<string, string>();
                if (spec["fields"] is JsonObject fields)
                {
                    foreach (var (field, _) in fields)
                        row[field] = Source(DataFiles.Str(fields, field), prms, session, state);
                }
                else
                {
                    foreach (var (k, v) in prms)
                        if (k != "psApplicationName")
                            row[k] = v;
                }
                if (!row.ContainsKey("vOID"))
                    row = new[] { new KeyValuePair<string, string>("vOID", (rules.Tables.GetValueOrDefault(storeTable)?.Count ?? 0) + stored.Count + 1 + "") }
                        .Concat(row).ToDictionary(kv => kv.Key, kv => kv.Value);
                stored.Add(row);
                return Reply(session, new XElement(Ns + method + "Response", DataFiles.Str(spec, "reply", "ok")), RowElement(node, row));
            }

            var table = DataFiles.Str(spec, "rows");
            if (table != "")
            {
                var rows = (rules.Tables.GetValueOrDefault(table) ?? new()).Concat(state.Stored.GetValueOrDefault(table) ?? new());
                foreach (var f in DataFiles.Objects(spec, "filter"))
                {
                    var value = prms.GetValueOrDefault(DataFiles.Str(f, "param"), "").Trim();
                    if (value == "")
                        continue;
                    var names = (f["fields"] as JsonArray ?? new JsonArray()).Select(n => n?.ToString() ?? "").ToList();
                    var exact = DataFiles.Str(f, "exact") == "true";
                    rows = rows.Where(r => names.Any(n => r.TryGetValue(n, out var v) &&
                        (exact ? string.Equals(v, value, StringComparison.OrdinalIgnoreCase)
                               : v.Contains(value, StringComparison.OrdinalIgnoreCase))));
                }
                // "page": {"after", "size"}: the rows whose vOID is past that parameter's, size of them.
                if (spec["page"] is JsonObject paging)
                {
                    long.TryParse(prms.GetValueOrDefault(DataFiles.Str(paging, "after"), ""), out var after);
                    rows = rows.Where(r => long.TryParse(r.GetValueOrDefault("vOID", ""), out var id) && id > after)
                        .Take(int.Parse(DataFiles.Str(paging, "size", "10")));
                }
                object content = rows.Select(r => RowElement(node, r)).ToList();
                var root = DataFiles.Str(spec, "root");
                if (root != "")
                    content = new XElement(Ns + root, content);
                return Reply(session, new XElement(Ns + method + "Response", content));
            }

            // A reply that is XML goes in as its elements (e.g. nested question data).
            var reply = DataFiles.Str(spec, "reply", "ok");
            return Reply(session, new XElement(Ns + method + "Response", reply.TrimStart().StartsWith('<') ? XElement.Parse(reply) : reply));
        }

        /// <summary>A stored field's value: "$user" (the session's user), "$now", "$date", "$time", a
        /// "=literal", else the parameter of that name.</summary>
        static string Source(string source, Dictionary<string, string> prms, string session, ServerState state) => source switch
        {
            "$user" => state.Sessions.GetValueOrDefault(session, ""),
            "$now" => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            "$date" => DateTime.Now.ToString("dd/MM/yyyy"),
            "$time" => DateTime.Now.ToString("HH:mm:ss"),
            _ when source.StartsWith('=') => source[1..],
            _ => prms.GetValueOrDefault(source, "")
        };

        static XElement RowElement(string node, Dictionary<string, string> row) =>
            new(Ns + node, row.Select(kv => new XElement(Ns + kv.Key, kv.Value)));

        /// <summary>XMLResponse in the default namespace, JadeSessionHeader first (with sessionId unless
        /// sessionId is null), then the content.</summary>
        static string Reply(string sessionId, params object[] content)
        {
            var header = new XElement(Ns + "JadeSessionHeader", new XAttribute("xmlns", Ns.NamespaceName));
            if (sessionId != null)
                header.Add(new XElement(Ns + "sessionId", sessionId));
            var root = new XElement(Ns + "XMLResponse", new XAttribute("xmlns", Ns.NamespaceName), header, content);
            return root.ToString(SaveOptions.DisableFormatting);
        }

        static string Error(string session, string code, string message) =>
            Reply(session, new XElement(Ns + "WebError", new XElement(Ns + "code", code), new XElement(Ns + "message", message)));
    }
}
