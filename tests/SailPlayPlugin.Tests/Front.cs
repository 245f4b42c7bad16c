/*
 * Tests start the plug-in the way the host does, against a local server on a free port, with a
 * fresh temporary config folder for each instance. The constructor captures console output for
 * ServerLog, writes the seed and config files, starts the server and host, clears the plug-in's
 * static module and cached configs, and only then creates the entry point. Tests then drive the
 * host and use Guest to read the guest's state directly from the server. Dispose stops the plug-in
 * before closing the server, restores the console and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Awesome.Iiko.MtsClients.Models;
using Awesome.Iiko.SailPlayClients.Clients;
using Awesome.Iiko.SailPlayClients.Models;
using Awesome.Iiko.SailPlayClients.Params;
using Awesome.Iiko.SailPlayClients.ResponceContent;
using Resto.Front.Api.InMemory;
using SailPlayPlugin.App.Extensions;
using PluginConfig = SailPlayPlugin.App.Models.PluginConfig;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SailPlayPlugin.Tests
{
    /// <summary>The plug-in started as the stand-in iikoFront starts it, against the stand-in server on a free port.</summary>
    public sealed class Front : IDisposable
    {
        public const string Phone = "79161234567";
        public static readonly Guid Borscht = new Guid("11111111-1111-1111-1111-111111111111");
        public static readonly Guid Pelmeni = new Guid("22222222-2222-2222-2222-222222222222");
        public static readonly string PluginDir = Path.GetDirectoryName(typeof(SailPlayPlugin.Plugin).Assembly.Location);

        private readonly HttpListener _server;
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _out = new StringWriter();
        private global::Plugin.EntryPoint _plugin;

        public Front(bool settings = true, string version = null, string pin = Consts.IikoUserPin)
        {
            // The server writes its request log to the console, which ServerLog reads back. The
            // writer is synchronized because server threads write while test code reads.
            Console.SetOut(TextWriter.Synchronized(_out));
            var port = FreePort();
            Url = $"http://127.0.0.1:{port}";
            // A new GUID in the folder name keeps each instance's config files apart, so Dispose
            // can delete the whole folder.
            Configs = Path.Combine(Path.GetTempPath(), "sailplay-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Configs);
            var seed = Path.Combine(PluginDir, "seed.json");
            if (version != null)
            {
                // The seed is copied into the config folder with its version string replaced, and
                // the server reads the copy. The shared seed in the plug-in folder is never
                // changed.
                File.WriteAllText(seed = Path.Combine(Configs, "seed.json"), File.ReadAllText(Path.Combine(PluginDir, "seed.json")).Replace("1.4.12", version));
            }

            // With settings false no config files are written, so the plug-in falls back to
            // whatever it finds in its own folder or to its defaults.
            if (settings)
            {
                var config = PluginConfig.Default;
                config.SailPlayServer = config.UpdateServer = Url;
                File.WriteAllText(Path.Combine(Configs, "sail_play_plugin_config.xml"), config.ToXml());
                File.WriteAllText(Path.Combine(Configs, "mts_config.xml"), new MtsConfig { Server = Url }.ToXml());
            }

            _server = SailPlayServer.Program.Start(port, seed);
            Host = new FrontHost(Configs, pin, new[]
            {
                new Product(Borscht, "Borscht", 350),
                new Product(Pelmeni, "Pelmeni", 420),
                new Product(new Guid("33333333-3333-3333-3333-333333333333"), "Kompot", 120)
            });
            // The module and both cached configs are cleared before the entry point is created.
            // Otherwise the plug-in would reuse the previous test's URL and settings.
            PluginContext.ResetModule();
            PluginContext.AppCache.Remove(nameof(PluginConfig));
            PluginContext.AppCache.Remove(nameof(MtsConfig));
            _plugin = new global::Plugin.EntryPoint();
        }

        public FrontHost Host { get; }

        public string Url { get; }

        public string Configs { get; }

        public string ServerLog => _out.ToString();

        public bool Logged(string text) => Host.LogEntries.Any(entry => entry.Message.Contains(text));

        public Guid NewOrder(params Guid[] products)
        {
            var id = Host.CreateOrder().Id;
            foreach (var product in products)
            {
                Host.AddProduct(id, product, 1);
            }

            return id;
        }

        /// <summary>
        /// Builds its own client on Url, separate from the plug-in's clients, so the result
        /// reflects only what the server has stored.
        /// </summary>
        public UserData Guest(string phone = Phone) =>
            new UserClient(new SailPlayConfig { Server = Url, PinCode = "0", StoreDepartmentId = "0", StoreDepartmentKey = "0" })
                .GetUserInfo(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, phone), 1).Data;

        /// <summary>
        /// Polls every 50 ms and checks once more after the loop, so a condition that becomes true
        /// on the last sleep still counts. With the default of 10000 this means at most 200 sleeps.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            for (var waited = 0; !condition() && waited < milliseconds; waited += 50)
            {
                Thread.Sleep(50);
            }

            return condition();
        }

        public void StopServer() => _server.Close();

        public void Stop()
        {
            // Nulling the field makes Stop safe to call twice, since Dispose calls it again after
            // a test has already stopped the plug-in.
            _plugin?.Dispose();
            _plugin = null;
        }

        public void Dispose()
        {
            Stop();
            _server.Close();
            Console.SetOut(_console);
            Directory.Delete(Configs, true);
        }

        private static int FreePort()
        {
            // Port 0 asks the OS for a free loopback port. The listener is stopped at once so the
            // server can bind the same number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
