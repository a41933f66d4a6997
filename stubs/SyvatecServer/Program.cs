// Replacement for the application server, written for this project: the HTTP host, login/session handling,
// the /api|debug/v2.0 endpoints the client posts to, plain GETs for avatars and uploaded files, and the
// WebSocket that pushes board notifications to registered clients.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace SyvatecServer
{
    public static class Program
    {
        public static void Main(string[] args) => ServerApp.Create(args).Run();
    }

    public static class ServerApp
    {
        /// <summary>Builds the server; the data file is --data, else data.json next to the program.</summary>
        public static WebApplication Create(string[] args, string dataFile = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var server = new Server(Store.Load(dataFile ?? builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json")));
            builder.Services.AddSingleton(server);
            var app = builder.Build();
            app.UseWebSockets();
            app.Run(server.Handle);
            return app;
        }
    }

    public sealed class Session
    {
        public string Token, LockSession;
        public JsonObject User;
        public Env Env;
        public string Code => (string)User["code"];
    }

    /// <summary>What a command answers: a JSON envelope, or a file (PDF).</summary>
    public sealed class Reply
    {
        public bool Success = true;
        public string Message;
        public JsonNode Data;
        public byte[] File;
        public string FileName, ContentType;
        public static Reply Ok(JsonNode data = null, string message = null) => new Reply { Data = data, Message = message };
        public static Reply Fail(string message) => new Reply { Success = false, Message = message };
    }

    public sealed class Server
    {
        // The client drops the first nine characters of the Authorization reply header (RestService.UpdateToken).
        const string TokenPrefix = "Syvatec: ";
        static readonly System.Text.Json.JsonSerializerOptions Json = new System.Text.Json.JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        readonly Store _store;
        readonly ConcurrentDictionary<string, Session> _sessions = new ConcurrentDictionary<string, Session>();
        readonly ConcurrentDictionary<WebSocket, Client> _sockets = new ConcurrentDictionary<WebSocket, Client>();

        sealed class Client { public string User, Env; public readonly SemaphoreSlim Lock = new SemaphoreSlim(1, 1); }

        public Server(Store store) { _store = store; _store.Push = Push; }
        public Store Store => _store;

        public async Task Handle(HttpContext ctx)
        {
            var path = ctx.Request.Path.Value ?? "";
            if (ctx.WebSockets.IsWebSocketRequest) { await Socket(ctx); return; }
            if (HttpMethods.IsGet(ctx.Request.Method)) { await Get(ctx, path); return; }
            var m = Regex.Match(path, @"^/(api|debug)/v2\.0/(execlogin|execlogout|execservice)\.vcmd", RegexOptions.IgnoreCase);
            if (!m.Success || !HttpMethods.IsPost(ctx.Request.Method)) { ctx.Response.StatusCode = 404; return; }
            switch (m.Groups[2].Value.ToLowerInvariant())
            {
                case "execlogin": await Login(ctx); return;
                case "execlogout":
                    if (Find(ctx) is Session old) _sessions.TryRemove(old.Token, out _);
                    await Write(ctx, Reply.Ok()); return;
            }
            var session = Find(ctx);
            if (session == null) { ctx.Response.StatusCode = 401; return; }
            var extra = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // The client does not encode the query: split only at "&name=" and percent-decode (no '+' → space).
            foreach (var part in Regex.Split(ctx.Request.QueryString.Value?.TrimStart('?') ?? "", @"&(?=[A-Za-z_]\w*=)"))
            {
                int eq = part.IndexOf('=');
                if (eq > 0) extra[part.Substring(0, eq)] = Uri.UnescapeDataString(part.Substring(eq + 1));
            }
            byte[] body = null;
            if (!extra.TryGetValue("commands", out var text) && ctx.Request.HasFormContentType)
                text = (await ctx.Request.ReadFormAsync())["commands"];
            else
            {
                using var ms = new MemoryStream();
                await ctx.Request.Body.CopyToAsync(ms);
                body = ms.ToArray();
            }
            Reply reply;
            try
            {
                var cmd = Cmd.Parse(text);
                foreach (var e in extra) if (!e.Key.Equals("commands", StringComparison.OrdinalIgnoreCase)) cmd.Args.Add(new KeyValuePair<string, string>(e.Key, e.Value));
                reply = _store.Execute(session, cmd, body, $"{ctx.Request.Scheme}://{ctx.Request.Host}");
            }
            catch (Exception e) { reply = Reply.Fail(e.Message); }
            await Write(ctx, reply);
        }

        Session Find(HttpContext ctx)
        {
            string auth = ctx.Request.Headers.Authorization;
            var token = auth != null && auth.StartsWith("Syvatec ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(8).Trim() : ctx.Request.Cookies["syvatec"];
            return token != null && _sessions.TryGetValue(token, out var s) ? s : null;
        }

        async Task Login(HttpContext ctx)
        {
            var form = await ctx.Request.ReadFormAsync();
            var user = _store.User(form["v_username"]);
            if (user == null || (string)user["password"] != (string)form["v_password"]) { await Write(ctx, Reply.Fail("Invalid user name or password")); return; }
            var envs = user["environments"].AsArray().Select(e => (string)e).ToArray();
            string env = form["v_environmentname"];
            if (string.IsNullOrEmpty(env))
            {
                // No environment chosen yet: the client picks one (or asks) and logs in again.
                var name = envs.Length == 1 ? envs[0] : (string)user["environment"] ?? "***NOTDEFINED***";
                await Write(ctx, Reply.Ok(new JsonObject { ["envName"] = name, ["envList"] = new JsonArray(envs.Select(e => (JsonNode)e).ToArray()) }));
                return;
            }
            env = envs.FirstOrDefault(e => e.Equals(env, StringComparison.OrdinalIgnoreCase));
            if (env == null) { await Write(ctx, Reply.Fail($"Environment '{(string)form["v_environmentname"]}' is not available for {(string)user["code"]}")); return; }
            var session = new Session { Token = Guid.NewGuid().ToString("N"), User = user, Env = _store.EnvOf(env) };
            _sessions[session.Token] = session;
            ctx.Response.Headers["Authorization"] = TokenPrefix + session.Token;
            ctx.Response.Cookies.Append("syvatec", session.Token);
            await Write(ctx, Reply.Ok(new JsonObject { ["envName"] = env, ["envList"] = new JsonArray(env) }));
        }

        async Task Get(HttpContext ctx, string path)
        {
            var m = Regex.Match(path, @"^/res/avatar/([^/.]+)\.png$");
            if (m.Success && _store.User(m.Groups[1].Value) != null)
            {
                ctx.Response.ContentType = "image/png";
                await ctx.Response.Body.WriteAsync(Convert.FromBase64String((string)_store.Data["avatar"]));
                return;
            }
            m = Regex.Match(path, @"^/files/([^/]+)/([^/]+)/[^/]+$");
            if (m.Success && _store.File(m.Groups[1].Value, m.Groups[2].Value) is (string name, byte[] bytes))
            {
                ctx.Response.ContentType = Store.MediaType(name);
                await ctx.Response.Body.WriteAsync(bytes);
                return;
            }
            ctx.Response.StatusCode = 404;
        }

        static async Task Write(HttpContext ctx, Reply r)
        {
            if (r.File != null)
            {
                ctx.Response.ContentType = r.ContentType;
                ctx.Response.Headers.ContentDisposition = $"attachment; filename=\"{r.FileName}\"";
                await ctx.Response.Body.WriteAsync(r.File);
                return;
            }
            var o = new JsonObject { ["success"] = r.Success };
            // An informational message pops an alert on the client, so only send one when there is something to say.
            if (r.Success && !string.IsNullOrEmpty(r.Message)) o["message"] = r.Message;
            if (r.Success && r.Data != null) o["data"] = r.Data;
            if (!r.Success) o["error"] = new JsonObject { ["code"] = 1, ["message"] = r.Message };
            ctx.Response.ContentType = "application/json; charset=utf-8";
            await ctx.Response.WriteAsync(o.ToJsonString(Json));
        }

        async Task Socket(HttpContext ctx)
        {
            using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
            var client = new Client();
            _sockets[ws] = client;
            var buffer = new byte[4096];
            using var text = new MemoryStream();
            try
            {
                while (ws.State == WebSocketState.Open)
                {
                    var r = await ws.ReceiveAsync(buffer, ctx.RequestAborted);
                    if (r.MessageType == WebSocketMessageType.Close) { await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None); break; }
                    text.Write(buffer, 0, r.Count);
                    if (!r.EndOfMessage) continue;
                    var s = Encoding.UTF8.GetString(text.ToArray()); text.SetLength(0);
                    // {"method":"register","data":{"clientId":"<user code>","container":"<environment>"}}
                    var reg = Regex.Match(s, "\"method\"\\s*:\\s*\"register\".*\"clientId\"\\s*:\\s*\"([^\"]*)\".*\"container\"\\s*:\\s*\"([^\"]*)\"", RegexOptions.Singleline);
                    if (reg.Success) { client.User = reg.Groups[1].Value; client.Env = reg.Groups[2].Value; }
                }
            }
            catch (Exception) { }
            finally { _sockets.TryRemove(ws, out _); }
        }

        /// <summary>How many sockets have registered for this user and environment.</summary>
        public int Registered(string env, string user) => _sockets.Values.Count(c => env.Equals(c.Env, StringComparison.OrdinalIgnoreCase) && user.Equals(c.User, StringComparison.OrdinalIgnoreCase));

        /// <summary>Sends {"type":"notification","message":...} to the sockets registered for env by one of users.</summary>
        void Push(string env, ICollection<string> users, Func<string, JsonObject> message)
        {
            foreach (var (ws, c) in _sockets.ToArray())
            {
                if (c.User == null || !env.Equals(c.Env, StringComparison.OrdinalIgnoreCase) || !users.Contains(c.User, StringComparer.OrdinalIgnoreCase)) continue;
                var bytes = Encoding.UTF8.GetBytes(new JsonObject { ["type"] = "notification", ["message"] = message(c.User) }.ToJsonString(Json));
                _ = Task.Run(async () =>
                {
                    await c.Lock.WaitAsync();
                    try { await ws.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None); }
                    catch (Exception) { }
                    finally { c.Lock.Release(); }
                });
            }
        }
    }
}
