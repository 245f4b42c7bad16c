// Stand-in for the SailPlay, MTS Premium and plug-in update servers: the HTTP host (usage: SailPlayServer.exe PORT [seed.json]).
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Awesome.Iiko.SailPlayClients.Base;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SailPlayServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: SailPlayServer.exe PORT [SEED_JSON]");
                return 2;
            }

            var seedPath = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json");
            var listener = Start(port, seedPath);

            // Runs until killed; when stdin is a pipe or terminal, also until it closes.
            if (StdinIsDevNull())
                Thread.Sleep(Timeout.Infinite);
            while (Console.In.ReadLine() != null)
            {
            }

            Print("stdin closed, stopping");
            listener.Stop();
            return 0;
        }

        /// <summary>Serves the seeded state on a background thread until the listener is stopped (used by Main and the tests).</summary>
        public static HttpListener Start(int port, string seedPath)
        {
            var state = new ServerState(JsonConvert.DeserializeObject<Seed>(File.ReadAllText(seedPath), WireFormat.Settings));

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Print($"Listening on http://127.0.0.1:{port}/, seed {seedPath}");

            new Thread(() => Serve(listener, state)) { IsBackground = true }.Start();
            return listener;
        }

        public static void Print(string line)
        {
            lock (Console.Out)
                Console.WriteLine($"{DateTime.Now:HH:mm:ss} {line}");
        }

        private static void Serve(HttpListener listener, ServerState state)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }

                try
                {
                    Handle(context, state);
                }
                catch (Exception e)
                {
                    Print($"  !! {e}");
                    Reply(context, 500, "text/plain", e.Message);
                }
            }
        }

        private static void Handle(HttpListenerContext context, ServerState state)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            Print($"{request.HttpMethod} {request.Url.PathAndQuery} {body}");

            var path = request.Url.AbsolutePath.Trim('/');
            var parts = path.Split('/');

            if (request.HttpMethod == "GET" && parts.Length == 4 && parts[0] == "premium" && parts[1] == "links" && parts[3] == "status")
            {
                ReplyJson(context, JsonConvert.SerializeObject(state.PremiumStatus(parts[2])));
                return;
            }

            if (request.HttpMethod == "GET" && parts.Length == 4 && parts[1] == "plugin" && parts[3] == "version")
            {
                var version = state.LatestVersion(parts[0], parts[2]);
                Print($"  -> version {version ?? "(none)"}");
                if (version == null)
                    Reply(context, 404, "text/plain", "unknown project or release type");
                else
                    Reply(context, 200, "text/plain", version);
                return;
            }

            if (request.HttpMethod != "POST" || !state.Handles(path))
            {
                Reply(context, 404, "text/plain", "not found");
                return;
            }

            var answer = state.Handle(path, string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body));
            Print($"  -> {answer.Status}{(answer.Message == null ? "" : ": " + answer.Message)}");
            ReplyJson(context, JsonConvert.SerializeObject(answer, WireFormat.Settings));
        }

        private static void ReplyJson(HttpListenerContext context, string json) => Reply(context, 200, "application/json", json);

        private static void Reply(HttpListenerContext context, int status, string contentType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        // Started with stdin from /dev/null (e.g. in the background), EOF must not stop the server.
        private static bool StdinIsDevNull()
        {
            try
            {
                var buffer = new byte[256];
                var length = readlink("/proc/self/fd/0", buffer, buffer.Length);
                return length > 0 && Encoding.ASCII.GetString(buffer, 0, length) == "/dev/null";
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
