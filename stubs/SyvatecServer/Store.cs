// Replacement for the application server, written for this project: the state it answers from. The data
// file is loaded once; each environment gets its own copy of the records, boards and search panels, and every
// change made through the commands is kept in memory (with its history) while the server runs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace SyvatecServer
{
    /// <summary>State of one environment, seeded from the data file.</summary>
    public sealed class Env
    {
        public string Name;
        public readonly Dictionary<string, List<JsonObject>> Records = new Dictionary<string, List<JsonObject>>(StringComparer.OrdinalIgnoreCase);
        public readonly List<JsonObject> History = new List<JsonObject>(), Boards = new List<JsonObject>(), Messages = new List<JsonObject>(), Panels = new List<JsonObject>();
        public readonly ConcurrentDictionary<string, (string, byte[])> Files = new ConcurrentDictionary<string, (string, byte[])>();
    }

    public sealed partial class Store
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        public JsonObject Data;
        public Action<string, ICollection<string>, Func<string, JsonObject>> Push = (e, u, m) => { };
        readonly ConcurrentDictionary<string, Env> _envs = new ConcurrentDictionary<string, Env>(StringComparer.OrdinalIgnoreCase);

        public static Store Load(string file) => new Store { Data = JsonNode.Parse(System.IO.File.ReadAllText(file)).AsObject() };

        public JsonObject User(string code) => string.IsNullOrEmpty(code) ? null
            : Data["users"].AsArray().Select(u => u.AsObject()).FirstOrDefault(u => code.Equals((string)u["code"], StringComparison.OrdinalIgnoreCase));

        JsonObject Class(string name) => name == null ? null : Data["classes"].AsObject().FirstOrDefault(c => c.Key.Equals(name, StringComparison.OrdinalIgnoreCase)).Value?.AsObject();

        static JsonObject Prop(JsonObject cls, string name) => cls["properties"].AsArray().Select(p => p.AsObject()).FirstOrDefault(p => name.Equals((string)p["name"], StringComparison.OrdinalIgnoreCase));

        public Env EnvOf(string name) => _envs.GetOrAdd(name, n =>
        {
            var env = new Env { Name = n };
            foreach (var c in Data["classes"].AsObject())
                env.Records[c.Key] = (c.Value["records"]?.AsArray() ?? new JsonArray()).Select(r => r.DeepClone().AsObject()).ToList();
            // The users are the records of kUser.
            env.Records["kUser"] = Data["users"].AsArray().Select(u => new JsonObject
            {
                ["id"] = (string)u["id"], ["code"] = (string)u["code"], ["description"] = (string)u["name"], ["avatar"] = $"/res/avatar/{(string)u["code"]}.png"
            }).ToList();
            foreach (var (key, list) in new[] { ("boards", env.Boards), ("messages", env.Messages), ("searchpanels", env.Panels) })
                list.AddRange(Data[key].AsArray().Select(b => b.DeepClone().AsObject()));
            return env;
        });

        public (string, byte[])? File(string env, string id) => _envs.TryGetValue(env, out var e) && e.Files.TryGetValue(id, out var f) ? f : null;

        public static string MediaType(string name) => Path.GetExtension(name).ToLowerInvariant() switch
        {
            ".pdf" => "application/pdf", ".png" => "image/png", ".jpg" or ".jpeg" => "image/jpeg", ".gif" => "image/gif", ".txt" => "text/plain", _ => "application/octet-stream"
        };

        static string Iso(DateTime d) => d.ToString("yyyy-MM-dd'T'HH:mm:ss", Inv);

        /// <summary>Reads the client's date texts (yyyy-MM-ddTHH:mm:ss.fff with any time separator, optional Z) as local time.</summary>
        public static DateTime? ParseDate(string s)
        {
            var m = Regex.Match(s ?? "", @"^\s*(\d{4})-(\d\d)-(\d\d)(?:[T ](\d\d)\D(\d\d)(?:\D(\d\d))?)?");
            if (!m.Success) return null;
            int G(int i) => m.Groups[i].Success ? int.Parse(m.Groups[i].Value, Inv) : 0;
            return new DateTime(G(1), G(2), G(3), G(4), G(5), G(6));
        }

        static string Text(JsonNode n) => n == null ? null : n is JsonValue v && v.TryGetValue(out string s) ? s : n.ToJsonString();

        /// <summary>A stored record as the client sees it: references to other classes expanded to {id, code, description}.</summary>
        JsonObject Expand(Env env, string cls, JsonObject rec)
        {
            var o = rec.DeepClone().AsObject();
            var def = Class(cls);
            foreach (var p in def?["properties"]?.AsArray() ?? new JsonArray())
                if (Class((string)p["type"]) != null && Text(o[(string)p["name"]]) is string id)
                    o[(string)p["name"]] = Find(env, (string)p["type"], id) is JsonObject r ? Ref(env, (string)p["type"], r) : null;
            return o;
        }

        JsonObject Ref(Env env, string cls, JsonObject r) => new JsonObject
        {
            ["id"] = (string)r["id"], ["code"] = Text(r["code"]), ["description"] = Display(env, cls, r)
        };

        string Display(Env env, string cls, JsonObject r) => Text(r[(string)Class(cls)?["display"] ?? "description"]) ?? Text(r["code"]) ?? (string)r["id"];

        JsonObject Find(Env env, string cls, string id) => env.Records.TryGetValue(cls, out var l) ? l.FirstOrDefault(r => id.Equals((string)r["id"], StringComparison.OrdinalIgnoreCase)) : null;

        /// <summary>Converts a value sent by the client to the type of the class property.</summary>
        JsonNode Convert(Env env, JsonObject prop, string value)
        {
            string type = (string)prop["type"], label = (string)prop["label"];
            if (value == null || (value.Length == 0 && type != "string")) return null;
            switch (type)
            {
                case "string": return value;
                // A time of day travels as a date-time on 1899-12-30; the client sends it as "HH:mm:ss.fff" (quoted).
                case "time": return TimeSpan.TryParse(value.Trim('"'), Inv, out var tod) || (ParseDate(value) is DateTime dtt && (tod = dtt.TimeOfDay) >= TimeSpan.Zero) ? Iso(new DateTime(1899, 12, 30) + tod) : throw new Exception($"{label}: '{value}' is not a time");
                case "int": return long.TryParse(value, NumberStyles.Any, Inv, out var l) ? l : throw new Exception($"{label}: '{value}' is not a whole number");
                case "decimal": return decimal.TryParse(value, NumberStyles.Any, Inv, out var d) ? d : throw new Exception($"{label}: '{value}' is not a number");
                case "bool": return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
                case "date": return ParseDate(value) is DateTime dt ? Iso(dt.Date) : throw new Exception($"{label}: '{value}' is not a date");
                case "datetime": return ParseDate(value) is DateTime t ? Iso(t) : throw new Exception($"{label}: '{value}' is not a date");
            }
            // A reference to another class: the client sends the selected object (JSON) or its id.
            var id = value.TrimStart().StartsWith("{") ? (string)JsonNode.Parse(value)["id"] : value;
            return id != null && Find(env, type, id) != null ? id : throw new Exception($"{label}: unknown value '{value}'");
        }

        /// <summary>Inserts (no or unknown id) or updates a record from the given values; checks the class rules; records history.</summary>
        public JsonObject Save(Session s, string cls, string id, IEnumerable<KeyValuePair<string, string>> values, bool? insert)
        {
            var def = Class(cls) ?? throw new Exception($"Unknown class '{cls}'");
            var env = s.Env;
            lock (env)
            {
                var list = env.Records[cls];
                var old = string.IsNullOrEmpty(id) ? null : Find(env, cls, id);
                if (insert == false && old == null) throw new Exception($"{(string)def["label"]} '{id}' not found");
                if (insert == true && old != null) throw new Exception($"{(string)def["label"]} '{id}' already exists");
                var rec = old?.DeepClone().AsObject() ?? New(cls, string.IsNullOrEmpty(id) ? $"{(string)def["prefix"]}-{Guid.NewGuid().ToString("N").Substring(0, 8)}" : id);
                foreach (var (k, v) in values)
                    if (Prop(def, k) is JsonObject p) rec[(string)p["name"]] = Convert(env, p, v);
                foreach (var p in def["properties"].AsArray())
                {
                    var name = (string)p["name"];
                    if ((bool?)p["required"] == true && string.IsNullOrWhiteSpace(Text(rec[name]))) throw new Exception($"{(string)p["label"]} is required");
                    if ((bool?)p["unique"] == true && list.Any(r => r != old && string.Equals(Text(r[name]), Text(rec[name]), StringComparison.OrdinalIgnoreCase)))
                        throw new Exception($"{(string)p["label"]} '{Text(rec[name])}' already exists");
                }
                var changes = new JsonObject();
                foreach (var p in def["properties"].AsArray())
                {
                    string name = (string)p["name"], type = (string)p["type"], a = Shown(env, type, old?[name]), b = Shown(env, type, rec[name]);
                    if (a == b) continue;
                    var c = new JsonObject();
                    if (old != null) c["Old"] = a;
                    c["New"] = b; c["_class"] = type;
                    changes[name] = c;
                }
                if (old != null) list[list.IndexOf(old)] = rec; else list.Add(rec);
                if (old == null || changes.Count > 0) Log(s, cls, (string)rec["id"], old == null ? "inserted" : "changes", changes);
                return rec;
            }
        }

        JsonObject New(string cls, string id)
        {
            var rec = new JsonObject { ["id"] = id };
            foreach (var p in Class(cls)["properties"].AsArray()) rec[(string)p["name"]] = p["default"]?.DeepClone();
            return rec;
        }

        string Shown(Env env, string type, JsonNode v) => Text(v) is string t && Class(type) != null && Find(env, type, t) is JsonObject r ? Display(env, type, r) : Text(v);

        public void Delete(Session s, string cls, string id)
        {
            var env = s.Env;
            lock (env)
            {
                var def = Class(cls) ?? throw new Exception($"Unknown class '{cls}'");
                var rec = Find(env, cls, id ?? "") ?? throw new Exception($"{(string)def["label"]} '{id}' not found");
                env.Records[cls].Remove(rec);
                var gone = new JsonObject();
                foreach (var p in def["properties"].AsArray())
                    if (Shown(env, (string)p["type"], rec[(string)p["name"]]) is string v) gone[(string)p["name"]] = new JsonObject { ["Old"] = v, ["_class"] = (string)p["type"] };
                Log(s, cls, id, "deleted", gone);
            }
        }

        void Log(Session s, string cls, string id, string kind, JsonObject props) =>
            s.Env.History.Add(new JsonObject { ["class"] = cls, ["id"] = id, ["username"] = s.Code, ["when"] = Iso(DateTime.Now), ["kind"] = kind, ["props"] = props });

        /// <summary>History of one record (id) or deletions of a class (id null), between two dates.</summary>
        public JsonArray History(Session s, string cls, string id, DateTime from, DateTime to)
        {
            lock (s.Env)
                return new JsonArray(s.Env.History
                    .Where(h => cls.Equals((string)h["class"], StringComparison.OrdinalIgnoreCase) && (id == null ? (string)h["kind"] == "deleted" : id.Equals((string)h["id"], StringComparison.OrdinalIgnoreCase)))
                    .Where(h => ParseDate((string)h["when"]) is DateTime w && w >= from && w <= to)
                    .Select(h => (JsonNode)new JsonObject { ["id"] = (string)h["id"], ["username"] = (string)h["username"], ["when"] = (string)h["when"], [(string)h["kind"]] = h["props"].DeepClone() })
                    .ToArray());
        }

        /// <summary>Records of a class filtered by query text, property equality, a field filter, sorted and paged.</summary>
        public JsonObject View(Session s, string cls, Cmd c, string defaultOrder)
        {
            var def = Class(cls) ?? throw new Exception($"Unknown class '{cls}'");
            List<JsonObject> rows;
            lock (s.Env) rows = s.Env.Records[cls].Select(r => Expand(s.Env, cls, r)).ToList();
            string q = c["query"], prop = c["searchproperty"], mode = c["searchmode"];
            if (!string.IsNullOrEmpty(q))
                rows = rows.Where(r => string.IsNullOrEmpty(prop) ? r.Any(p => Match(Flat(p.Value), "ct", q)) : Match(Flat(r[prop]), mode, q)).ToList();
            foreach (var (k, v) in c.Args)
                if (!Reserved.Contains(k) && Prop(def, k) != null && !string.IsNullOrEmpty(Cmd.Decode(v)))
                    rows = rows.Where(r => string.Equals(Cmd.Decode(v), r[k] is JsonObject o ? (string)o["id"] : Text(r[k]), StringComparison.OrdinalIgnoreCase)).ToList();
            // Search panel fields (csp_...): the panel property's path compared in its search mode.
            foreach (var (k, v) in c.Args.Where(a => a.Key.StartsWith("csp_", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(Cmd.Decode(a.Value))))
            {
                JsonObject p;
                lock (s.Env) p = s.Env.Panels.Where(x => cls.Equals((string)x["classname"], StringComparison.OrdinalIgnoreCase)).SelectMany(x => x["properties"]?.AsArray() ?? new JsonArray())
                    .Select(x => x.AsObject()).FirstOrDefault(x => (string)x["property"] != null && PanelField(x).Equals(k, StringComparison.OrdinalIgnoreCase));
                if (p == null) continue;
                int sm = (int?)p["searchmode"] ?? 0;
                rows = rows.Where(r => Match(Flat(((string)p["property"]).Split('.').Aggregate((JsonNode)r, (n, seg) => (n as JsonObject)?[seg])), PanelOps[sm >= 0 && sm < PanelOps.Length ? sm : 0], Cmd.Decode(v))).ToList();
            }
            if (c.Sub("filter") is Cmd f && f["field"] is string field)
                foreach (var (op, v) in f.Args.Where(a => !a.Key.Equals("field", StringComparison.OrdinalIgnoreCase)))
                    rows = rows.Where(r => Match(Flat(r[field]), op, Cmd.Decode(v))).ToList();
            var order = c.Sub("order");
            var by = order?["field"] ?? defaultOrder ?? "id";
            var cmp = Comparer<string>.Create(Compare);
            rows = (order?["direction"] == "desc" ? rows.OrderByDescending(r => Flat(r[by]) ?? "", cmp) : rows.OrderBy(r => Flat(r[by]) ?? "", cmp)).ToList();
            int total = rows.Count, start = Int(c["start"]) ?? 0, size = Int(c["pagesize"]) ?? Int(c["limit"]) ?? 0;
            if (size > 0) rows = rows.Skip(start).Take(size).ToList();
            var cols = new JsonArray(def["properties"].AsArray().Select(p => (JsonNode)new JsonObject { ["name"] = (string)p["name"], ["vb_primitive"] = Primitive((string)p["type"]) }).ToArray());
            var view = new JsonObject { ["view"] = new JsonObject { ["name"] = c["name"] ?? cls, ["columns"] = cols, ["details"] = new JsonArray() }, ["records"] = new JsonArray(rows.ToArray()), ["recordcount"] = rows.Count, ["formatted"] = false };
            if (size > 0) view["totalrecord"] = total;
            return view;
        }

        static readonly HashSet<string> Reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "name", "app", "class", "query", "start", "pagesize", "limit", "page", "order", "filter", "searchproperty", "searchmode", "recordcount", "additionaldisplayfields", "rawresponse", "forcomposite", "dependsonfilter" };

        static string Primitive(string type) => type switch { "int" or "decimal" or "bool" or "date" or "datetime" or "time" or "string" => type, _ => "object" };

        static int? Int(string s) => int.TryParse(s, NumberStyles.Integer, Inv, out var i) ? i : (int?)null;

        static string Flat(JsonNode n) => n is JsonObject o ? (string)o["description"] ?? (string)o["id"] : Text(n);

        static int Compare(string a, string b) => decimal.TryParse(a, NumberStyles.Any, Inv, out var x) && decimal.TryParse(b, NumberStyles.Any, Inv, out var y) ? x.CompareTo(y)
            : ParseDate(a) is DateTime p && ParseDate(b) is DateTime q ? p.CompareTo(q) : string.Compare(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>Search modes and filter operators: eq ne sw ew ct (default) gt ge lt le; numbers and dates compare as such.</summary>
        public static bool Match(string a, string op, string b)
        {
            if (a == null) return false;
            int Cmp() => Compare(a, b);
            switch ((op ?? "").ToLowerInvariant())
            {
                case "eq": return Cmp() == 0;
                case "ne": return Cmp() != 0;
                case "sw": return a.StartsWith(b ?? "", StringComparison.OrdinalIgnoreCase);
                case "ew": return a.EndsWith(b ?? "", StringComparison.OrdinalIgnoreCase);
                case "gt": return Cmp() > 0;
                case "ge": case "gte": return Cmp() >= 0;
                case "lt": return Cmp() < 0;
                case "le": case "lte": return Cmp() <= 0;
                default: return a.IndexOf(b ?? "", StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        /// <summary>Sub-properties of a class path ("kCustomer" or "kCustomer.country"): references to classes can be drilled into.</summary>
        public (JsonObject cls, List<string> labels) Walk(string path)
        {
            var parts = (path ?? "").Split('.');
            var cls = Class(parts[0]) ?? throw new Exception($"Unknown class '{parts[0]}'");
            var labels = new List<string>();
            foreach (var part in parts.Skip(1))
            {
                var p = Prop(cls, part) ?? throw new Exception($"Unknown property '{part}'");
                labels.Add((string)p["label"]);
                cls = Class((string)p["type"]);
                if (cls == null) break;
            }
            return (cls, labels);
        }

        /// <summary>A one-page-per-50-lines PDF listing the rows, written by hand (Helvetica, WinAnsi text).</summary>
        public static byte[] Pdf(string title, IEnumerable<string> lines)
        {
            var pages = lines.Select((l, i) => (l, i)).GroupBy(x => x.i / 50).Select(g => g.Select(x => x.l).ToList()).DefaultIfEmpty(new List<string>()).ToList();
            var objs = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>" };
            var kids = new List<string>();
            foreach (var page in pages)
            {
                var sb = new StringBuilder($"BT /F1 14 Tf 40 800 Td ({Esc(title)}) Tj /F1 9 Tf 0 -24 Td 12 TL\n");
                foreach (var l in page) sb.Append($"({Esc(l)}) Tj T*\n");
                sb.Append("ET");
                objs.Add($"<< /Length {Encoding.Latin1.GetByteCount(sb.ToString())} >>\nstream\n{sb}\nendstream");
                objs.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {objs.Count} 0 R >>");
                kids.Add($"{objs.Count} 0 R");
            }
            objs[1] = $"<< /Type /Pages /Kids [{string.Join(" ", kids)}] /Count {kids.Count} >>";
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objs.Count; i++)
            {
                offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objs[i]}\nendobj\n");
            }
            int xref = Encoding.Latin1.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objs.Count + 1}\n0000000000 65535 f \n");
            foreach (var o in offsets) pdf.Append($"{o:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objs.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }

        static string Esc(string s) => new string((s ?? "").Select(ch => ch > 255 ? '?' : ch).ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
    }
}
