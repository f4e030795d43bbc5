// Stand-in for the game's server, not the real one: a plain HTTP server on the loopback address
// that answers the client's calls (src/ConfigUrl.cs, after "index.php/") from the data files
// beside it and a player state kept for the run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
    public class Server : IDisposable
    {
        private readonly Dictionary<string, Func<Call, JsonNode>> routes = new Dictionary<string, Func<Call, JsonNode>>();
        private HttpListener listener;
        private Thread thread;
        private int requestCount;

        internal readonly Data Data;
        internal readonly Players Players;

        /// <summary>The summon draws, seeded for each server so that its runs repeat.</summary>
        internal readonly Random SummonRoll = new Random(11);

        public int RequestCount { get { return requestCount; } }

        /// <summary>One line per request: method, route, status.</summary>
        public List<string> Log { get; } = new List<string>();

        public Server()
        {
            Data = new Data(Path.Combine(AppContext.BaseDirectory, "data"));
            Players = new Players(Data);
            Routes.Add(routes);
        }

        /// <summary>Starts listening; port 0 takes a free loopback port. Returns "http://127.0.0.1:PORT".</summary>
        public string Start(int port = 0)
        {
            for (int attempt = 0; ; attempt++)
            {
                int p = port != 0 ? port : FreePort();
                var l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + p + "/");
                try
                {
                    l.Start();
                }
                catch (HttpListenerException)
                {
                    l.Close();
                    if (port != 0 || attempt >= 5) throw;
                    continue;
                }
                listener = l;
                thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
                thread.Start();
                return "http://127.0.0.1:" + p;
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    Console.WriteLine("[server] " + e);
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            Interlocked.Increment(ref requestCount);
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            int index = path.IndexOf("index.php/", StringComparison.Ordinal);
            string route = index >= 0 ? path.Substring(index + "index.php/".Length) : path.TrimStart('/');
            route = Uri.UnescapeDataString(route);

            byte[] placeholder = Placeholder.For(route);
            if (placeholder != null)
            {
                Write(context.Response, placeholder, Placeholder.ContentType(route));
                Record(request.HttpMethod, route, "ok");
                return;
            }

            Call call = new Call(this, Form.Read(request));
            string status;
            JsonObject answer;
            try
            {
                Func<Call, JsonNode> handler = index >= 0 ? Match(route, call) : null;
                if (handler == null)
                {
                    throw new ServerError(404, "Not found: " + route);
                }
                JsonNode data = handler(call);
                answer = new JsonObject
                {
                    ["status"] = "ok",
                    ["rand"] = call.Field("rand"),
                    ["data"] = data ?? new JsonObject(),
                };
                if (call.Update.Count > 0) answer["a_update"] = call.Update;
                if (call.Alert.Count > 0) answer["a_alert"] = call.Alert;
                status = "ok";
            }
            catch (Exception e)
            {
                ServerError error = e as ServerError ?? new ServerError(500, e.Message);
                if (!(e is ServerError)) Console.WriteLine("[server] " + e);
                answer = new JsonObject
                {
                    ["status"] = "error",
                    ["error_code"] = error.Code,
                    ["message"] = error.Message,
                };
                status = "error " + error.Code;
            }
            Write(context.Response, Encoding.UTF8.GetBytes(answer.ToJsonString()), "application/json; charset=utf-8");
            Record(request.HttpMethod, route, status);
        }

        /// <summary>The longest registered route that the path starts with; the segments after it are the call's arguments.</summary>
        private Func<Call, JsonNode> Match(string route, Call call)
        {
            string[] segments = route.Split('/');
            for (int count = segments.Length; count > 0; count--)
            {
                string key = string.Join("/", segments, 0, count);
                Func<Call, JsonNode> handler;
                if (routes.TryGetValue(key, out handler))
                {
                    call.Route = key;
                    call.Args = segments[count..];
                    return handler;
                }
            }
            return null;
        }

        private static void Write(HttpListenerResponse response, byte[] body, string contentType)
        {
            response.StatusCode = 200;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.OutputStream.Close();
        }

        private void Record(string method, string route, string status)
        {
            string line = method + " " + route + " -> " + status;
            lock (Log)
            {
                Log.Add(line);
            }
            Console.WriteLine("[server] " + line);
        }

        public void Dispose()
        {
            HttpListener l = listener;
            listener = null;
            if (l != null)
            {
                try { l.Stop(); } catch (Exception) { }
                l.Close();
            }
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join(2000);
            }
            thread = null;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            using (var server = new Server())
            {
                Console.WriteLine(server.Start(port));
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }

    /// <summary>An answer in the error shape: {"status":"error","error_code":...,"message":...}.</summary>
    public class ServerError : Exception
    {
        public readonly int Code;

        public ServerError(int code, string message) : base(message)
        {
            Code = code;
        }
    }
}
