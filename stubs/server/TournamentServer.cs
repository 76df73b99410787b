// Stand-in for the tournament server: the live data endpoints (LORVALOR/*.php, the course PHP pages)
// and the data server (2D map pictures, 3D terrain bundles, player pictures), answered from data/*.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

public static class TournamentServer
{
    // Query endpoints: path ending, table, request field -> record field. LORVALOR ones first, so that
    // "LORVALOR/get_hole_data.php" is not taken for the club's "get_hole_data.php".
    static readonly (string path, string table, string[][] keys)[] Queries =
    {
        ("/LORVALOR/get_channel_data.php", "channels", new[] { new[] { "game_id", "game_id" }, new[] { "round", "round" } }),
        ("/LORVALOR/get_game_data.php", "games", new[] { new[] { "year", "game_year" } }),
        ("/LORVALOR/get_hole_data.php", "holes", new[] { new[] { "game", "game_id" }, new[] { "round", "round" }, new[] { "hole", "hole_no" } }),
        ("/LORVALOR/get_player_data.php", "players", new[] { new[] { "game", "game_id" } }),
        ("/LORVALOR/get_shot_data.php", "shots", new[] { new[] { "game", "game_id" }, new[] { "player", "player_id" }, new[] { "round", "round" }, new[] { "hole", "hole_cur" } }),
        ("/get_course_data_by_game_id.php", "courses", new[] { new[] { "game_id", "game_id" } }),
        ("/get_hole_data.php", "course_holes", new[] { new[] { "course_id", "id_course_data" } }),
    };

    public static readonly string[] Tables = { "games", "channels", "players", "courses", "course_holes", "holes", "shots" };

    static readonly object _lock = new object();
    static readonly JsonSerializerOptions _json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static Dictionary<string, List<JsonObject>> _tables = new Dictionary<string, List<JsonObject>>();
    static readonly Dictionary<string, (int status, string body)> _overrides = new Dictionary<string, (int, string)>();
    static HttpListener _listener;
    static string _dataDir;

    public static int Port { get; private set; }

    /// <summary>http://127.0.0.1:port/ (the server answers any prefix below it).</summary>
    public static string BaseUrl => "http://127.0.0.1:" + Port + "/";

    /// <summary>What "{DATA}" in the data files becomes: the data server root.</summary>
    public static string DataUrl => BaseUrl + "palmgolfdata/";


    /// <summary>Starts listening on 127.0.0.1:port (0 = a free port) and returns the port. dataDir null = the
    /// data folder next to this assembly.</summary>
    public static int Start(int port, string dataDir = null)
    {
        Stop();
        _dataDir = Path.GetFullPath(dataDir ?? DefaultDataDir());
        Reload();
        for (int attempt = 0; ; attempt++)
        {
            int p = port != 0 ? port : FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + p + "/");
            try
            {
                listener.Start();
            }
            catch (HttpListenerException)
            {
                listener.Close();
                if (port != 0 || attempt >= 20) throw;
                continue;
            }
            _listener = listener;
            Port = p;
            break;
        }
        var l = _listener;
        Task.Run(() => AcceptLoop(l));
        return Port;
    }

    public static void Stop()
    {
        var l = _listener;
        _listener = null;
        if (l != null)
        {
            try { l.Stop(); l.Close(); } catch (Exception) { }
        }
    }

    /// <summary>Reads the data files again, dropping changes made through AddRecord/Update/Remove.</summary>
    public static void Reload()
    {
        var tables = new Dictionary<string, List<JsonObject>>();
        foreach (var t in Tables)
        {
            string file = Path.Combine(_dataDir, t + ".json");
            var list = new List<JsonObject>();
            if (File.Exists(file))
            {
                foreach (var node in JsonNode.Parse(File.ReadAllText(file)).AsArray())
                    list.Add(node.AsObject());
            }
            tables[t] = list;
        }
        lock (_lock)
        {
            _tables = tables;
            _overrides.Clear();
        }
    }

    /// <summary>Adds a record (a JSON object) to a table, e.g. a new shot while a test watches live play.</summary>
    public static void AddRecord(string table, string json)
    {
        var rec = JsonNode.Parse(json).AsObject();
        lock (_lock) Table(table).Add(rec);
    }

    /// <summary>Sets the fields of setJson on every record matching all fields of matchJson; returns how many.</summary>
    public static int Update(string table, string matchJson, string setJson)
    {
        var match = JsonNode.Parse(matchJson).AsObject();
        var set = JsonNode.Parse(setJson).AsObject();
        int n = 0;
        lock (_lock)
        {
            foreach (var rec in Table(table).Where(r => Matches(r, match)))
            {
                foreach (var kv in set) rec[kv.Key] = kv.Value?.DeepClone();
                n++;
            }
        }
        return n;
    }

    /// <summary>Removes every record matching all fields of matchJson; returns how many.</summary>
    public static int Remove(string table, string matchJson)
    {
        var match = JsonNode.Parse(matchJson).AsObject();
        lock (_lock) return Table(table).RemoveAll(r => Matches(r, match));
    }

    /// <summary>Answers requests whose path ends with pathEnding with this status (and body) until cleared.</summary>
    public static void SetOverride(string pathEnding, int status, string body = "")
    {
        lock (_lock) _overrides[pathEnding] = (status, body ?? "");
    }

    public static void ClearOverrides()
    {
        lock (_lock) _overrides.Clear();
    }

    // ------------------------------------------------------------------

    static string DefaultDataDir()
    {
        string dir = Path.Combine(AppContext.BaseDirectory, "data");
        if (Directory.Exists(dir)) return dir;
        string asm = Path.GetDirectoryName(typeof(TournamentServer).Assembly.Location) ?? "";
        return Path.Combine(asm, "data");
    }

    static int FreePort()
    {
        var t = new TcpListener(IPAddress.Loopback, 0);
        t.Start();
        int p = ((IPEndPoint)t.LocalEndpoint).Port;
        t.Stop();
        return p;
    }

    static List<JsonObject> Table(string table)
    {
        if (!_tables.TryGetValue(table, out var list))
            throw new ArgumentException("no table " + table + " (tables: " + string.Join(", ", Tables) + ")");
        return list;
    }

    static string Str(JsonNode n)
    {
        if (n == null) return null;
        if (n is JsonValue v)
        {
            var el = v.GetValue<JsonElement>();
            if (el.ValueKind == JsonValueKind.String) return el.GetString();
            return el.GetRawText();
        }
        return n.ToJsonString();
    }

    static bool Matches(JsonObject rec, JsonObject match)
    {
        foreach (var kv in match)
            if (Str(rec[kv.Key]) != Str(kv.Value)) return false;
        return true;
    }

    static async Task AcceptLoop(HttpListener listener)
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try
            {
                ctx = await listener.GetContextAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
                return;
            }
            _ = Task.Run(() => Handle(ctx));
        }
    }

    static void Handle(HttpListenerContext ctx)
    {
        try
        {
            string path = ctx.Request.Url.AbsolutePath;
            string p = ReadP(ctx.Request);

            (int status, string body)? ov = null;
            lock (_lock)
            {
                foreach (var kv in _overrides)
                    if (path.EndsWith(kv.Key, StringComparison.Ordinal)) { ov = kv.Value; break; }
            }
            if (ov != null)
            {
                Send(ctx, ov.Value.status, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(ov.Value.body));
                return;
            }

            foreach (var q in Queries)
            {
                if (path.EndsWith(q.path, StringComparison.Ordinal))
                {
                    AnswerQuery(ctx, q.table, q.keys, p);
                    return;
                }
            }

            byte[] file = FileFor(path, out string type);
            if (file != null)
                Send(ctx, 200, type, file);
            else
                Send(ctx, 404, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("not found"));
        }
        catch (Exception e)
        {
            try { Send(ctx, 500, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(e.Message)); } catch (Exception) { }
        }
    }

    /// <summary>The "p" field of a form-urlencoded body, or of the query string.</summary>
    static string ReadP(HttpListenerRequest req)
    {
        string body = "";
        if (req.HasEntityBody)
        {
            using (var r = new StreamReader(req.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
        }
        foreach (var src in new[] { body, req.Url.Query.TrimStart('?') })
        {
            foreach (var pair in src.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && Uri.UnescapeDataString(pair.Substring(0, eq).Replace('+', ' ')) == "p")
                    return Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
        }
        return null;
    }

    static void AnswerQuery(HttpListenerContext ctx, string table, string[][] keys, string p)
    {
        JsonObject request;
        try
        {
            request = JsonNode.Parse(p ?? "")?.AsObject();
        }
        catch (Exception)
        {
            request = null;
        }
        if (request == null)
        {
            Send(ctx, 400, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("field p must hold a JSON object"));
            return;
        }

        var result = new JsonArray();
        lock (_lock)
        {
            var wanted = new List<(string field, string value)>();
            bool ok = true;
            foreach (var k in keys)
            {
                string value = Str(request[k[0]]);
                if (value == null) { ok = false; break; }
                if (k[0] == "round" && value == "f")
                {
                    // "f": the game's final round (the game record's round).
                    string game = Str(request["game_id"]) ?? Str(request["game"]);
                    value = _tables["games"].Where(g => Str(g["game_id"]) == game).Select(g => Str(g["round"])).FirstOrDefault();
                    if (value == null) { ok = false; break; }
                }
                wanted.Add((k[1], value));
            }
            if (ok)
            {
                foreach (var rec in Table(table))
                    if (wanted.All(w => Str(rec[w.field]) == w.value))
                        result.Add(rec.DeepClone());
            }
        }
        string text = result.ToJsonString(_json).Replace("{DATA}", DataUrl);
        Send(ctx, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(text));
    }

    /// <summary>Map pictures, terrain bundles and player pictures; null for anything else.</summary>
    static byte[] FileFor(string path, out string type)
    {
        type = "application/octet-stream";
        string[] seg = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        int n = seg.Length;
        // .../lanberix/map/<course id>/<hole>.jpg
        if (n >= 4 && seg[n - 4] == "lanberix" && seg[n - 3] == "map" && seg[n - 1].EndsWith(".jpg", StringComparison.Ordinal))
        {
            string course = seg[n - 2];
            string hole = seg[n - 1].Substring(0, seg[n - 1].Length - 4);
            bool known;
            lock (_lock)
                known = _tables["course_holes"].Any(h => Str(h["id_course_data"]) == course && Str(h["hole_num"]) == hole);
            type = "image/jpeg";
            return known ? ReadData("map.jpg") : null;
        }
        // .../lanberix/terrain/Android/<club id>
        if (n >= 4 && seg[n - 4] == "lanberix" && seg[n - 3] == "terrain" && seg[n - 2] == "Android")
        {
            string cc = seg[n - 1];
            if (!cc.All(char.IsAsciiDigit) || cc.Length == 0) return null;
            return ReadData(Path.Combine("terrain", cc + ".json"));
        }
        // .../player/<player id>.png
        if (n >= 2 && seg[n - 2] == "player" && seg[n - 1].EndsWith(".png", StringComparison.Ordinal))
        {
            string id = seg[n - 1].Substring(0, seg[n - 1].Length - 4);
            bool known;
            lock (_lock) known = _tables["players"].Any(pl => Str(pl["player_id"]) == id);
            type = "image/png";
            return known ? ReadData("player.png") : null;
        }
        return null;
    }

    static byte[] ReadData(string name)
    {
        string file = Path.Combine(_dataDir, name);
        return File.Exists(file) ? File.ReadAllBytes(file) : null;
    }

    static void Send(HttpListenerContext ctx, int status, string type, byte[] body)
    {
        var res = ctx.Response;
        res.StatusCode = status;
        res.ContentType = type;
        res.ContentLength64 = body.Length;
        res.OutputStream.Write(body, 0, body.Length);
        res.OutputStream.Close();
    }
}
