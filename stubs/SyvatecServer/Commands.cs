// Replacement for the application server, written for this project: the command text the client sends
// ("verb key(value) key(value) ...") and what each verb answers, computed from the store and the request.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace SyvatecServer
{
    /// <summary>"verb key(value) ..." with nested values (filter(field(x) eq('y'))), JSON-quoted or single-quoted values.</summary>
    public sealed class Cmd
    {
        public string Verb = "";
        public readonly List<KeyValuePair<string, string>> Args = new List<KeyValuePair<string, string>>();

        public static Cmd Parse(string text)
        {
            var c = new Cmd();
            text = (text ?? "").Trim();
            int i = 0;
            while (i < text.Length && !char.IsWhiteSpace(text[i])) i++;
            c.Verb = text.Substring(0, i);
            Read(text, i, c.Args);
            return c;
        }

        static void Read(string s, int i, List<KeyValuePair<string, string>> into)
        {
            while (i < s.Length)
            {
                while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                int k = i;
                while (i < s.Length && s[i] != '(' && !char.IsWhiteSpace(s[i])) i++;
                var key = s.Substring(k, i - k);
                if (i < s.Length && s[i] == '(')
                {
                    int start = ++i, depth = 1; char quote = '\0';
                    for (; i < s.Length; i++)
                    {
                        char ch = s[i];
                        // The client escapes a quote inside a value as \" and nothing else.
                        if (quote != '\0') { if (ch == quote && (quote == '\'' || s[i - 1] != '\\')) quote = '\0'; }
                        else if (ch == '"' || (ch == '\'' && s[i - 1] == '(')) quote = ch;
                        else if (ch == '(') depth++;
                        else if (ch == ')' && --depth == 0) break;
                    }
                    into.Add(new KeyValuePair<string, string>(key, s.Substring(start, Math.Min(i, s.Length) - start)));
                    i++;
                }
                else if (key.Length > 0) into.Add(new KeyValuePair<string, string>(key, ""));
            }
        }

        /// <summary>null for null; "text" unquoted with \" back to "; 'text' unquoted; anything else as is.</summary>
        public static string Decode(string raw)
        {
            raw = raw?.Trim();
            if (raw == null || raw == "null") return null;
            if (raw.Length >= 2 && raw[0] == '"' && raw[^1] == '"')
                return raw.Substring(1, raw.Length - 2).Replace("\\\"", "\"");
            if (raw.Length >= 2 && raw[0] == '\'' && raw[^1] == '\'') return raw.Substring(1, raw.Length - 2);
            return raw;
        }

        public string this[string key] => Decode(Args.FirstOrDefault(a => a.Key.Equals(key, StringComparison.OrdinalIgnoreCase)).Value);

        /// <summary>A nested value parsed as arguments, e.g. filter(field(code) eq('x')) or order("field(code) direction(asc)").</summary>
        public Cmd Sub(string key)
        {
            var v = this[key];
            if (string.IsNullOrWhiteSpace(v)) return null;
            var c = new Cmd();
            Read(v, 0, c.Args);
            return c;
        }
    }

    public sealed partial class Store
    {
        const string BoardItem = "kMessageBoardItem";

        public Reply Execute(Session s, Cmd c, byte[] body, string baseUrl)
        {
            var env = s.Env;
            switch (c.Verb.ToLowerInvariant())
            {
                case "getuserinfo":
                    {
                        var u = s.User;
                        s.LockSession ??= "LS-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                        var info = new JsonObject
                        {
                            ["locksession"] = s.LockSession, ["sessionname"] = "S-" + s.Token.Substring(0, 6), ["username"] = (string)u["name"],
                            ["environmentname"] = env.Name, ["languagecode"] = (string)u["language"], ["syvateclanguagecode"] = ((string)u["language"]).ToUpperInvariant(),
                            ["userid"] = (string)u["id"], ["usercode"] = s.Code, ["logEnabled"] = false, ["Avatar"] = $"/res/avatar/{s.Code}.png"
                        };
                        foreach (var p in Data["locales"][(string)u["language"]].AsObject()) info[p.Key] = p.Value.DeepClone();
                        return Reply.Ok(info);
                    }
                case "getapplicationlist":
                    return Reply.Ok(new JsonArray(Apps(s).Select(a => (JsonNode)new JsonObject
                    { ["name"] = (string)a["name"], ["title"] = (string)a["title"], ["menu"] = (string)a["menu"], ["namespace"] = (string)a["namespace"] }).ToArray()));
                case "getviewformat": return Reply.Ok(ViewFormats(c["devicetype"] ?? "default"));
                case "getlanguages":
                    return Reply.Ok(new JsonObject
                    {
                        ["view"] = new JsonObject { ["name"] = "languages", ["columns"] = new JsonArray(), ["details"] = new JsonArray() },
                        ["records"] = Data["languages"].DeepClone(), ["recordcount"] = Data["languages"].AsArray().Count
                    });
                case "gettranslations": return Reply.Ok((Data["translations"][(string)s.User["language"]] ?? Data["translations"]["en"]).DeepClone());
                case "getsysteminfo":
                    {
                        var info = Data["systeminfo"].DeepClone().AsObject();
                        info["websocketurl"] = baseUrl.Substring(baseUrl.IndexOf("://") + 3) + "/ws";
                        return Reply.Ok(info);
                    }
                case "processmenu":
                    {
                        var app = App(s, c["app"]);
                        return Reply.Ok(Menu(app, app["menus"][c["name"] ?? ""]?.AsArray() ?? throw new Exception($"Unknown menu '{c["name"]}'")));
                    }
                case "execfunction": return Reply.Ok(Function(s, c, false));
                case "execsearchpanelfunction": return Reply.Ok(Function(s, c, true));
                case "processview": return Reply.Ok(ProcessView(s, c));
                case "incrementalsearch": return Reply.Ok(View(s, c["class"], c, null));
                case "getobject":
                    lock (env) return Reply.Ok(Find(env, c["class"], c["id"] ?? "") is JsonObject rec ? Expand(env, c["class"], rec) : throw new Exception($"'{c["id"]}' not found"));
                case "newobject": return Reply.Ok(Class(c["class"]) != null ? New(c["class"], "") : throw new Exception($"Unknown class '{c["class"]}'"));
                case "insert": case "update": case "save":
                    {
                        var verb = c.Verb.ToLowerInvariant();
                        if (BoardItem.Equals(c["class"], StringComparison.OrdinalIgnoreCase)) return SaveMessage(s, c, verb == "insert");
                        var values = c.Args.Select(a => new KeyValuePair<string, string>(a.Key, Cmd.Decode(a.Value))).ToList();
                        if (Payload(c) is JsonObject fields) values.AddRange(fields.Select(f => new KeyValuePair<string, string>(f.Key, Text(f.Value))));
                        var rec = Save(s, c["class"], c["id"], values, verb == "insert" ? true : verb == "update" ? false : (bool?)null);
                        JsonObject o;
                        lock (env) o = Expand(env, c["class"], rec);
                        o["response"] = new JsonObject { ["lastObjectId"] = (string)rec["id"] };
                        return Reply.Ok(o);
                    }
                case "delete":
                    if (BoardItem.Equals(c["class"], StringComparison.OrdinalIgnoreCase)) return DeleteMessage(s, c["id"]);
                    Delete(s, c["class"], c["id"]);
                    return Reply.Ok(new JsonObject { ["id"] = c["id"], ["deleted"] = true });
                case "gethistory": case "gettrash":
                    {
                        var from = ParseDate(c["fromdate"]) ?? DateTime.Today.AddDays(-14);
                        var to = ParseDate(c["todate"]) ?? DateTime.Today.AddDays(1).AddSeconds(-1);
                        return Reply.Ok(History(s, c["className"], c.Verb.Equals("gettrash", StringComparison.OrdinalIgnoreCase) ? null : c["id"] ?? "", from, to));
                    }
                case "retrievecustomsearchpanel":
                    lock (env) return Reply.Ok(new JsonObject { ["records"] = new JsonArray(env.Panels.Where(p => Visible(s, p) && string.Equals((string)p["classname"], c["className"], StringComparison.OrdinalIgnoreCase)).Select(p => p.DeepClone()).ToArray()) });
                case "insertcustomsearchpanel":
                    {
                        var p = JsonNode.Parse(body).AsObject();
                        if (string.IsNullOrEmpty((string)p["id"]) || Class((string)p["classname"]) == null) throw new Exception("A search panel needs an id and a known class");
                        var panel = new JsonObject();
                        foreach (var k in new[] { "id", "classname", "description", "customfilter", "users", "usergroups", "properties" }) panel[k] = p[k]?.DeepClone();
                        lock (env) { env.Panels.RemoveAll(x => (string)x["id"] == (string)p["id"]); env.Panels.Add(panel); }
                        return Reply.Ok();
                    }
                case "deletecustomsearchpanel":
                    lock (env) return env.Panels.RemoveAll(x => (string)x["id"] == c["id"]) > 0 ? Reply.Ok() : Reply.Fail($"Search panel '{c["id"]}' not found");
                case "getsubproperties":
                    {
                        var cls = Walk(c["path"]).cls ?? throw new Exception($"'{c["path"]}' has no sub-properties");
                        return Reply.Ok(new JsonObject { ["records"] = new JsonArray(cls["properties"].AsArray().Select(p => (JsonNode)new JsonObject
                        { ["label"] = (string)p["label"], ["name"] = (string)p["name"], ["type"] = Class((string)p["type"]) != null ? "class" : "property" }).ToArray()) });
                    }
                case "getsubpropertieslabel":
                    {
                        var labels = Walk(c["path"]).labels;
                        return Reply.Ok(new JsonArray(labels.Take(labels.Count - 1).Select(l => (JsonNode)l).ToArray()));
                    }
                case "getfiltertypelist": return Reply.Ok(new JsonObject { ["records"] = Data["filtertypes"].DeepClone() });
                case "getkbasictypelist":
                    return Reply.Ok(new JsonObject { ["records"] = new JsonArray(Data["basictypes"].AsArray().Where(t => Match((string)t["name"] + " " + (string)t["lLabel"], "ct", c["contains"])).Select(t => t.DeepClone()).ToArray()) });
                case "getboardrecipients":
                    lock (env)
                    {
                        var board = Board(s, c["boardId"]);
                        return Reply.Ok(new JsonObject
                        {
                            ["public"] = (bool?)board["public"] ?? false,
                            ["records"] = new JsonArray(Recipients(env, board).Select(code => User(code)).Where(u => u != null).Select(u => (JsonNode)new JsonObject
                            { ["name"] = (string)u["code"], ["description"] = (string)u["name"], ["avatar"] = $"/res/avatar/{(string)u["code"]}.png", ["vbid"] = (string)u["id"] }).ToArray())
                        });
                    }
                case "getallowednewmessageboardtype":
                    lock (env)
                    {
                        string cls = c["ElementClassName"], id = c["elementid"];
                        var element = Find(env, cls ?? "", id ?? "") ?? throw new Exception($"Unknown element '{id}'");
                        return Reply.Ok(new JsonObject { ["records"] = new JsonArray(Data["boardtypes"].AsArray()
                            .Where(t => cls.Equals((string)t["class"], StringComparison.OrdinalIgnoreCase) && !env.Boards.Any(b => (string)b["element"] == id && (string)b["boardtype"] == (string)t["id"]))
                            .Select(t => (JsonNode)new JsonObject { ["boardtypeid"] = (string)t["id"], ["description"] = $"{(string)t["description"]}: {Display(env, cls, element)}" }).ToArray()) });
                    }
                case "createmessageboard": return CreateBoard(s, c["ElementClassName"], c["elementid"], c["BoardType"]);
                case "markboardmessageread":
                    {
                        var read = new List<string>();
                        lock (env)
                            foreach (var id in (c["Messages"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                                if (env.Messages.FirstOrDefault(m => (string)m["vbid"] == id) is JsonObject m && Member(s, (string)m["board_vbid"]) && !Readers(m).Contains(s.Code))
                                { m["readers"].AsArray().Add(s.Code); read.Add(id); }
                        foreach (var id in read) Push(env.Name, new[] { s.Code }, u => new JsonObject { ["type"] = "boardmessageread", ["boardmessage"] = id });
                        return Reply.Ok(new JsonObject { ["read"] = read.Count });
                    }
                case "uploadfile":
                    {
                        var name = c["filename"];
                        if (string.IsNullOrWhiteSpace(name) || body == null || body.Length == 0) return Reply.Fail("An upload needs a file name and some content");
                        var id = Guid.NewGuid().ToString("N").Substring(0, 12);
                        env.Files[id] = (name, body);
                        return Reply.Ok(new JsonObject { ["url"] = $"{baseUrl}/files/{Uri.EscapeDataString(env.Name)}/{id}/{Uri.EscapeDataString(name)}" });
                    }
                case "printview":
                    {
                        var view = Data["views"][c["name"] ?? ""] ?? throw new Exception($"Unknown view '{c["name"]}'");
                        c.Args.RemoveAll(a => a.Key.Equals("pagesize", StringComparison.OrdinalIgnoreCase) || a.Key.Equals("start", StringComparison.OrdinalIgnoreCase));
                        var rows = View(s, (string)view["class"], c, (string)view["order"])["records"].AsArray();
                        var cols = view["columns"].AsArray().Select(x => (string)x).ToArray();
                        var lines = new[] { string.Join(" | ", cols) }.Concat(rows.Select(r => string.Join(" | ", cols.Select(col => Flat(r[col]) ?? ""))))
                            .Append($"{rows.Count} record(s), {env.Name}, printed by {s.Code} on {DateTime.Now:yyyy-MM-dd HH:mm}");
                        return new Reply { File = Pdf((string)view["title"], lines), FileName = c["name"] + ".pdf", ContentType = "application/pdf" };
                    }
            }
            return Reply.Fail($"Unknown command '{c.Verb}'");
        }

        IEnumerable<JsonObject> Apps(Session s) => Data["applications"].AsArray().Select(a => a.AsObject())
            .Where(a => a["users"] == null || a["users"].AsArray().Any(u => s.Code.Equals((string)u, StringComparison.OrdinalIgnoreCase)));

        JsonObject App(Session s, string name) => Apps(s).FirstOrDefault(a => string.Equals((string)a["name"], name, StringComparison.OrdinalIgnoreCase)) ?? throw new Exception($"Unknown application '{name}'");

        /// <summary>Menu nodes: groups carry items, leaves run a function of the application.</summary>
        static JsonArray Menu(JsonObject app, JsonArray nodes) => new JsonArray(nodes.Select(n =>
        {
            var fn = (string)n["function"];
            var o = new JsonObject { ["name"] = fn ?? ((string)n["title"]).ToLowerInvariant().Replace(' ', '_'), ["title"] = (string)n["title"], ["type"] = fn == null ? "" : "execfunction", ["datas"] = fn == null ? "" : $"app({(string)app["name"]}) name({fn})" };
            if (n["items"] is JsonArray items) o["items"] = Menu(app, items);
            return (JsonNode)o;
        }).ToArray());

        /// <summary>A function definition; call parameters go into its model object. For the search-panel variant the
        /// list form gains a panel with one field per property of the custom search panels the user may see; a change of
        /// a field reloads the list, whose service call passes the fields on (see View).</summary>
        JsonObject Function(Session s, Cmd c, bool searchPanels)
        {
            var app = App(s, c["app"]);
            var f = app["functions"][c["name"] ?? ""]?.DeepClone().AsObject() ?? throw new Exception($"Unknown function '{c["name"]}'");
            var model = f["modelobject"] as JsonObject ?? (JsonObject)(f["modelobject"] = new JsonObject());
            foreach (var (k, v) in c.Args)
                if (!new[] { "app", "name", "callback" }.Contains(k, StringComparer.OrdinalIgnoreCase)) model[k.ToLowerInvariant()] = Cmd.Decode(v);
            if (searchPanels && f["searchclass"] is JsonNode cls)
            {
                List<JsonObject> panels;
                lock (s.Env) panels = s.Env.Panels.Where(p => Visible(s, p) && string.Equals((string)p["classname"], (string)cls, StringComparison.OrdinalIgnoreCase)).ToList();
                var props = panels.SelectMany(p => p["properties"]?.AsArray() ?? new JsonArray()).Select(p => p.AsObject()).ToList();
                var form = f["view"].AsArray().Select(v => v["component_form"]).First(v => (string)v["name"] == (string)f["searchform"]);
                var vm = f["viewmodel"].AsArray().First(v => (string)v["name"] == (string)f["searchviewmodel"]);
                var reload = (string)vm["oncreate"];
                var load = f["controller"].AsArray().Select(a => a["action"]).FirstOrDefault(a => (string)a["name"] == reload)?["statements"].AsArray()
                    .Select(st => st["servicecall"]).FirstOrDefault(sc => sc != null)?["parameters"] as JsonObject;
                var fields = new JsonArray();
                foreach (var name in props.Select(PanelField).Distinct())
                {
                    var p = props.First(x => PanelField(x) == name);
                    fields.Add(new JsonObject { ["itemEdit_String"] = new JsonObject { ["actions"] = new JsonArray(), ["name"] = name, ["bind"] = "&" + name, ["title"] = (string)p["description"] ?? (string)p["name"] } });
                    vm["properties"].AsArray().Add(new JsonObject { ["name"] = name, ["primitive"] = "string", ["onchange"] = reload });
                    if (load != null) load[name] = "&" + name;
                }
                if (fields.Count > 0)
                    form["formfields"].AsArray().Insert(0, new JsonObject { ["component_panel"] = new JsonObject { ["actions"] = new JsonArray(), ["name"] = "customsearch", ["title"] = "Custom search", ["collapsable"] = true, ["status"] = "expanded", ["formfields"] = fields } });
            }
            foreach (var k in new[] { "searchclass", "searchform", "searchviewmodel" }) f.Remove(k);
            return f;
        }

        /// <summary>The form field a search panel property becomes, e.g. csp_country_description.</summary>
        static string PanelField(JsonObject p) => "csp_" + ((string)p["property"] ?? (string)p["name"]).Replace('.', '_');

        /// <summary>The search modes of getfiltertypelist as filter operators (between: contains).</summary>
        static readonly string[] PanelOps = { "eq", "ne", "sw", "ct", "gt", "lt", "ct" };

        bool Visible(Session s, JsonObject panel)
        {
            var users = panel["users"]?.AsArray().Select(u => (string)u["code"]).ToList() ?? new List<string>();
            var groups = panel["usergroups"]?.AsArray().Select(g => (string)g["id"]).ToList() ?? new List<string>();
            return users.Count + groups.Count == 0 || users.Contains(s.Code, StringComparer.OrdinalIgnoreCase)
                || (s.User["groups"]?.AsArray().Any(g => groups.Contains((string)g)) ?? false);
        }

        JsonObject ViewFormats(string device)
        {
            // For each name the style/device of the asked device type wins over "default".
            bool Fits(JsonNode n) => (string)n["devicetype"] == device || (string)n["devicetype"] == "default";
            JsonNode[] Pick(IEnumerable<JsonNode> items, Func<JsonNode, string> key) =>
                items.Where(Fits).GroupBy(key).Select(g => (g.FirstOrDefault(i => (string)i["devicetype"] == device) ?? g.First()).DeepClone()).ToArray();
            var vf = Data["viewformats"];
            var formats = vf["formats"].AsArray().Select(f =>
            {
                var o = f.DeepClone().AsObject();
                o["viewformatdevices"] = new JsonArray(Pick(f["viewformatdevices"].AsArray(), d => (string)d["orientation"]));
                return (JsonNode)o;
            }).ToArray();
            return new JsonObject { ["styles"] = new JsonArray(Pick(vf["styles"].AsArray(), st => (string)st["name"])), ["formats"] = new JsonArray(formats) };
        }

        JsonObject ProcessView(Session s, Cmd c)
        {
            var env = s.Env;
            var name = c["name"] ?? "";
            JsonObject Wrap(IEnumerable<JsonNode> records)
            {
                var list = records.ToArray();
                return new JsonObject { ["view"] = new JsonObject { ["name"] = name, ["columns"] = new JsonArray(), ["details"] = new JsonArray() }, ["records"] = new JsonArray(list), ["recordcount"] = list.Length, ["formatted"] = false };
            }
            lock (env)
                switch (name.ToLowerInvariant())
                {
                    case "vboard":
                        return Wrap(env.Boards.Where(b => Member(s, (string)b["id"])).Select(b => (JsonNode)new JsonObject { ["id"] = (string)b["id"], ["description"] = (string)b["description"], ["element"] = (string)b["element"] }));
                    case "vcollaboration":
                        return Wrap(env.Messages.Where(m => Member(s, (string)m["board_vbid"])).OrderBy(m => (string)m["CreatedDate"]).Select(m => (JsonNode)Msg(m, s.Code)));
                    case "vnewboardmessageitem":
                        {
                            var f = c.Sub("filter");
                            var after = ParseDate(f == null ? null : (f["gt"] ?? f["ge"])) ?? DateTime.MinValue;
                            return Wrap(env.Messages.Where(m => Member(s, (string)m["board_vbid"]) && ParseDate((string)m["LastModifiedDate"]) > after)
                                .OrderBy(m => (string)m["LastModifiedDate"]).Select(m => (JsonNode)Msg(m, s.Code)));
                        }
                    case "vusers":
                        {
                            var v = View(s, "kUser", c, "code");
                            foreach (var r in v["records"].AsArray())
                            { r["usrid"] = (string)r["id"]; r["usrcode"] = (string)r["code"]; r["usrdescription"] = (string)r["description"]; r["usravatar"] = (string)r["avatar"]; }
                            return v;
                        }
                }
            var view = Data["views"][name] ?? throw new Exception($"Unknown view '{name}'");
            return View(s, (string)view["class"], c, (string)view["order"]);
        }

        // ---- message boards ----

        static List<string> Readers(JsonObject m) => m["readers"].AsArray().Select(r => (string)r).ToList();

        IEnumerable<string> Recipients(Env env, JsonObject board) => (bool?)board["public"] == true
            ? Data["users"].AsArray().Where(u => u["environments"].AsArray().Any(e => env.Name.Equals((string)e, StringComparison.OrdinalIgnoreCase))).Select(u => (string)u["code"])
            : board["recipients"].AsArray().Select(r => (string)r);

        bool Member(Session s, string boardId) => s.Env.Boards.FirstOrDefault(b => (string)b["id"] == boardId) is JsonObject b && Recipients(s.Env, b).Contains(s.Code, StringComparer.OrdinalIgnoreCase);

        JsonObject Board(Session s, string id) => s.Env.Boards.FirstOrDefault(b => (string)b["id"] == id && Member(s, id)) ?? throw new Exception($"Unknown board '{id}'");

        /// <summary>A message as user sees it: Reader is the user when he has read it, else null.</summary>
        static JsonObject Msg(JsonObject m, string user)
        {
            var o = new JsonObject();
            foreach (var k in new[] { "vbid", "board_vbid", "creator", "text", "attachments", "detailconcatattachments", "CreatedDate", "LastModifiedDate" }) o[k] = m[k]?.DeepClone();
            o["Reader"] = Readers(m).Contains(user, StringComparer.OrdinalIgnoreCase) ? user : null;
            return o;
        }

        /// <summary>The fields of parameters("..."): the client's message as JSON (quotes escaped), or plain text.</summary>
        static JsonObject Payload(Cmd c)
        {
            var p = c["parameters"];
            if (p == null) return null;
            try { if (p.TrimStart().StartsWith("{")) return JsonNode.Parse(p).AsObject(); } catch (Exception) { }
            return new JsonObject { ["text"] = p };
        }

        Reply SaveMessage(Session s, Cmd c, bool insert)
        {
            var env = s.Env;
            var p = Payload(c) ?? new JsonObject();
            JsonObject m, board;
            lock (env)
            {
                var now = Iso(DateTime.Now);
                if (insert)
                {
                    board = Board(s, (string)p["board_vbid"]);
                    var vbid = (string)p["vbid"];
                    if (string.IsNullOrEmpty(vbid) || env.Messages.Any(x => (string)x["vbid"] == vbid)) vbid = "M-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                    m = new JsonObject { ["vbid"] = vbid, ["board_vbid"] = (string)board["id"], ["creator"] = s.Code, ["CreatedDate"] = now };
                    env.Messages.Add(m);
                }
                else
                {
                    m = env.Messages.FirstOrDefault(x => (string)x["vbid"] == c["id"]) ?? throw new Exception($"Message '{c["id"]}' not found");
                    if ((string)m["creator"] != s.Code) throw new Exception("Only the author can change a message");
                    board = Board(s, (string)m["board_vbid"]);
                }
                foreach (var k in new[] { "text", "attachments" }) if (insert || p.ContainsKey(k)) m[k] = Text(p[k]);
                m["detailconcatattachments"] = p["detailconcatattachments"] is JsonArray a ? a.DeepClone() : (m["detailconcatattachments"]?.DeepClone() ?? new JsonArray());
                m["LastModifiedDate"] = now;
                m["readers"] = new JsonArray(s.Code);
            }
            var kind = insert ? "newboardmessage" : "updateboardmessage";
            Push(env.Name, Recipients(env, board).ToList(), u => { var o = Msg(m, u); o["type"] = kind; return o; });
            return Reply.Ok(insert ? new JsonObject { ["response"] = new JsonObject { ["lastObjectId"] = (string)m["vbid"] } } : new JsonObject { ["id"] = (string)m["vbid"] });
        }

        Reply DeleteMessage(Session s, string id)
        {
            JsonObject board;
            lock (s.Env)
            {
                var m = s.Env.Messages.FirstOrDefault(x => (string)x["vbid"] == id) ?? throw new Exception($"Message '{id}' not found");
                if ((string)m["creator"] != s.Code) throw new Exception("Only the author can delete a message");
                board = Board(s, (string)m["board_vbid"]);
                s.Env.Messages.Remove(m);
            }
            Push(s.Env.Name, Recipients(s.Env, board).ToList(), u => new JsonObject { ["type"] = "deleteboardmessage", ["vbid"] = id });
            return Reply.Ok(new JsonObject { ["id"] = id, ["deleted"] = true });
        }

        /// <summary>Opens the board of an element for a board type (once per element and type).</summary>
        Reply CreateBoard(Session s, string cls, string element, string type)
        {
            var env = s.Env;
            var bt = Data["boardtypes"].AsArray().FirstOrDefault(t => (string)t["id"] == type && string.Equals((string)t["class"], cls, StringComparison.OrdinalIgnoreCase))
                ?? throw new Exception($"Board type '{type}' is not allowed for {cls}");
            lock (env)
            {
                if (env.Boards.FirstOrDefault(b => (string)b["element"] == element && (string)b["boardtype"] == type) is JsonObject existing)
                    return Reply.Ok(new JsonObject { ["return"] = (string)existing["id"] });
                var rec = Find(env, cls, element ?? "") ?? throw new Exception($"Unknown element '{element}'");
                var who = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { s.Code };
                foreach (var r in bt["recipients"]?.AsArray() ?? new JsonArray()) who.Add((string)r);
                if (cls.Equals("kUser", StringComparison.OrdinalIgnoreCase)) who.Add((string)rec["code"]);
                var board = new JsonObject
                {
                    ["id"] = "B-" + Guid.NewGuid().ToString("N").Substring(0, 8), ["description"] = $"{(string)bt["description"]}: {Display(env, cls, rec)}",
                    ["element"] = element, ["boardtype"] = type, ["recipients"] = new JsonArray(who.Select(w => (JsonNode)w).ToArray())
                };
                env.Boards.Add(board);
                return Reply.Ok(new JsonObject { ["return"] = (string)board["id"] });
            }
        }
    }
}
