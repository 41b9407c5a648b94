// Stand-in for the Revit host (not the product): one running session with the single
// "Revit thread" that runs everything the host runs. This class is the stand-in's own public
// surface, for the host example and the tests.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitStandIn
{
    public sealed class RevitSession : IDisposable
    {
        private readonly BlockingCollection<(Action Work, bool AddinCode)> _queue = new BlockingCollection<(Action, bool)>();
        private readonly Thread _thread;
        private readonly object _idleLock = new object();
        private int _pending;

        public static RevitSession Current { get; private set; }

        public Application Application { get; }
        public UIApplication UIApplication { get; }
        public UIControlledApplication UIControlledApplication { get; }
        public ExternalCommandData CommandData { get; }

        /// <summary>Every TaskDialog shown, as (title, text).</summary>
        public ConcurrentQueue<(string Title, string Text)> Dialogs { get; } = new ConcurrentQueue<(string, string)>();

        internal ControlledApplication ControlledApplication { get; } = new ControlledApplication();
        internal List<EventHandler<Autodesk.Revit.UI.Events.ViewActivatedEventArgs>> ViewActivatedHandlers { get; } = new List<EventHandler<Autodesk.Revit.UI.Events.ViewActivatedEventArgs>>();
        internal List<Document> Documents { get; } = new List<Document>();

        /// <summary>The documents open in the session, the active one and those opened in the background.</summary>
        public IReadOnlyList<Document> OpenDocuments => Documents;
        internal Document ActiveDocument { get; set; }
        internal Autodesk.Windows.RibbonControl Ribbon { get; } = new Autodesk.Windows.RibbonControl();
        internal Dictionary<string, List<RibbonPanel>> Panels { get; } = new Dictionary<string, List<RibbonPanel>>();
        internal Dictionary<Guid, DockablePane> Panes { get; } = new Dictionary<Guid, DockablePane>();

        private RevitSession()
        {
            Application = new Application(this);
            UIApplication = new UIApplication(Application);
            UIControlledApplication = new UIControlledApplication(UIApplication);
            CommandData = new ExternalCommandData(UIApplication);
            _thread = new Thread(Loop) { IsBackground = true, Name = "Revit thread" };
            _thread.SetApartmentState(ApartmentState.STA);
        }

        /// <summary>Starts the session; the host's internal assemblies are loaded and bound to it.</summary>
        public static RevitSession Start()
        {
            Current?.Dispose();
            var session = new RevitSession();
            Autodesk.Revit.Proxy.ApplicationServices.ApplicationProxy.Current = session;
            GC.KeepAlive(APICallDepthManager.Instance);
            Current = session;
            session._thread.Start();
            return session;
        }

        /// <summary>Runs add-in code on the Revit thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (Thread.CurrentThread == _thread)
                throw new InvalidOperationException("Invoke cannot be called from the Revit thread.");
            var done = new TaskCompletionSource<T>();
            Post(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception ex) { done.SetException(ex); }
            }, addinCode: true);
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() => { action(); return true; });

        /// <summary>Runs an external command as a ribbon click does.</summary>
        public Result RunCommand(IExternalCommand command, out string message)
        {
            string text = string.Empty;
            var result = Invoke(() => command.Execute(CommandData, ref text, new ElementSet()));
            message = text;
            return result;
        }

        public void RaiseApplicationInitialized() =>
            Invoke(() => ControlledApplication.RaiseApplicationInitialized(Application));

        public void RaiseViewActivated() =>
            Invoke(() => UIControlledApplication.RaiseViewActivated());

        /// <summary>Opens a project file as the active document.</summary>
        public Document OpenActiveDocument(string path) =>
            Invoke(() => UIApplication.OpenAndActivateDocument(path).Document);

        /// <summary>A button the add-in put on the ribbon, by its name.</summary>
        public PushButton FindButton(string name) =>
            Panels.Values.SelectMany(panels => panels).SelectMany(panel => panel.GetItems()).OfType<PushButton>().FirstOrDefault(b => b.Name == name);

        /// <summary>Waits until nothing is queued for or running on the Revit thread.</summary>
        public bool WaitUntilIdle(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            lock (_idleLock)
            {
                while (_pending > 0)
                {
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(_idleLock, left))
                        return false;
                }
            }
            return true;
        }

        /// <summary>Queues work for when the Revit thread is idle.</summary>
        internal void Post(Action work, bool addinCode)
        {
            lock (_idleLock) _pending++;
            _queue.Add((work, addinCode));
        }

        /// <summary>The host's API answers only on the Revit thread.</summary>
        internal void EnsureRevitThread()
        {
            if (Thread.CurrentThread != _thread)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The Revit API was called from outside the Revit thread.");
        }

        internal void ShowDialog(string title, string text)
        {
            Console.WriteLine($"[TaskDialog] {title}: {text}");
            Dialogs.Enqueue((title, text));
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new RevitSynchronizationContext(this));
            foreach (var (work, addinCode) in _queue.GetConsumingEnumerable())
            {
                if (addinCode) APICallDepthManager.Depth++;
                try { work(); }
                catch (Exception ex) { ShowDialog("Revit", "An add-in raised: " + ex.Message); }
                finally
                {
                    if (addinCode) APICallDepthManager.Depth--;
                    lock (_idleLock)
                    {
                        _pending--;
                        Monitor.PulseAll(_idleLock);
                    }
                }
            }
        }

        public void Dispose()
        {
            _queue.CompleteAdding();
            if (Current == this) Current = null;
        }

        /// <summary>Continuations of awaits started on the Revit thread come back to it, outside API mode.</summary>
        private sealed class RevitSynchronizationContext : SynchronizationContext
        {
            private readonly RevitSession _session;
            public RevitSynchronizationContext(RevitSession session) => _session = session;
            public override void Post(SendOrPostCallback d, object state) => _session.Post(() => d(state), addinCode: false);
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
