using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Autodesk.Revit.UI;
using RevitStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BeldeRen.LandaZo.Revit.Addin.Tests
{
    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<AddinHost>
    {
    }

    /// <summary>
    /// What the tests run in: the local API replacement on the port the add-in's config names, a
    /// Revit stand-in session with the add-in started in it as the host starts it, and a
    /// throw-away application-data folder.
    /// </summary>
    public sealed class AddinHost : IDisposable
    {
        private Process _api;

        public AddinHost()
        {
            Root = Path.Combine(Path.GetTempPath(), "belderen-tests-" + Guid.NewGuid().ToString("N"));
            // This is set before the add-in is created and started, so anything it reads during
            // startup already sees the temporary folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            EventLog = Path.Combine(Root, "events.jsonl");
            Directory.CreateDirectory(Root);
            // The API runs before the session and OnStartup, so the add-in can reach it while
            // starting.
            StartApi();

            Session = RevitSession.Start();
            var appType = typeof(Commands.GetStartedCommand).Assembly.GetType("BeldeRen.LandaZo.Revit.Addin.App");
            // nonPublic: true lets a non-public constructor of App be used.
            App = (IExternalApplication)Activator.CreateInstance(appType, nonPublic: true);
            StartupResult = Session.Invoke(() => App.OnStartup(Session.UIControlledApplication));
        }

        public string Root { get; }
        public string EventLog { get; }
        public RevitSession Session { get; }
        public IExternalApplication App { get; }
        public Result StartupResult { get; }

        public static string RepositoryRoot
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // If no folder up to the root holds BeldeRen.slnx, dir becomes null and this
                // throws.
                while (!File.Exists(Path.Combine(dir.FullName, "BeldeRen.slnx")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        public string NewFolder(string name)
        {
            var path = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Directory.CreateDirectory(path);
            return path;
        }

        public void StartApi()
        {
            // This is the name of the folder above the output folder, e.g. bin/Debug/net10.0/
            // gives "Debug", so the API is taken from the same build configuration.
            var configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
            var dll = Path.Combine(RepositoryRoot, "stubs", "BeldeRenApi", "bin", configuration, "net10.0", "BeldeRenApi.dll");
            _api = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" 5081 \"{EventLog}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            using (var http = new HttpClient())
            {
                // 150 tries at 200 ms each allow about 30 s for the API to answer.
                for (var i = 0; i < 150; i++)
                {
                    try
                    {
                        if (http.GetAsync("http://127.0.0.1:5081/Countries").Result.IsSuccessStatusCode) return;
                    }
                    catch (AggregateException) { }
                    Thread.Sleep(200);
                }
            }
            throw new InvalidOperationException("The local API replacement did not start.");
        }

        public void StopApi()
        {
            _api.Kill();
            _api.WaitForExit();
        }

        /// <summary>The events the add-in posted to the API, waiting a while for one of the given type.</summary>
        public string[] Events(string eventType)
        {
            // 100 tries at 100 ms each give about 10 s. Lines are matched as text, so the event
            // type must appear exactly as "EventType":"x", without spaces.
            for (var i = 0; i < 100; i++)
            {
                var lines = File.Exists(EventLog) ? File.ReadAllLines(EventLog).Where(l => l.Contains("\"EventType\":\"" + eventType + "\"")).ToArray() : new string[0];
                if (lines.Length > 0) return lines;
                Thread.Sleep(100);
            }
            return new string[0];
        }

        public void Dispose()
        {
            // The add-in is shut down before the session goes and before the API is stopped, so it
            // can still post events while shutting down.
            Session.Invoke(() => App.OnShutdown(Session.UIControlledApplication));
            Session.Dispose();
            StopApi();
        }
    }
}
