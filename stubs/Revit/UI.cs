// Stand-in for the Revit host (not the product): the UI surface the add-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using RevitStandIn;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public class ExternalCommandData
    {
        internal ExternalCommandData(UIApplication application) => Application = application;
        public UIApplication Application { get; set; }
    }

    public enum ExternalEventRequest { Accepted, Pending, Denied, TimedOut }

    public class ExternalEvent
    {
        private readonly IExternalEventHandler _handler;
        private readonly RevitSession _session;

        private ExternalEvent(IExternalEventHandler handler, RevitSession session)
        {
            _handler = handler;
            _session = session;
        }

        public static ExternalEvent Create(IExternalEventHandler handler)
        {
            if (handler == null) throw new ArgumentNullException(nameof(handler));
            var session = RevitSession.Current ?? throw new Autodesk.Revit.Exceptions.InvalidOperationException("No running Revit session.");
            return new ExternalEvent(handler, session);
        }

        /// <summary>The handler runs on the Revit thread once it is idle.</summary>
        public ExternalEventRequest Raise()
        {
            // This stub answers Accepted to every raise, even while an earlier raise is still
            // queued; Revit answers Pending then.
            _session.Post(() => _handler.Execute(_session.UIApplication), addinCode: true);
            return ExternalEventRequest.Accepted;
        }
    }

    public enum TaskDialogResult { None, Ok, Cancel }

    public static class TaskDialog
    {
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            RevitSession.Current?.ShowDialog(title, mainInstruction);
            return TaskDialogResult.Ok;
        }
    }

    public class UIApplication
    {
        public UIApplication(Application application) => Application = application;

        public Application Application { get; }

        private RevitSession Session => Application.Session;

        public UIDocument ActiveUIDocument => Session.ActiveDocument == null ? null : new UIDocument(Session.ActiveDocument);

        /// <summary>The stand-in has no window of its own.</summary>
        public IntPtr MainWindowHandle => IntPtr.Zero;

        public UIDocument OpenAndActivateDocument(string fileName)
        {
            var full = System.IO.Path.GetFullPath(fileName);
            var document = Session.Documents.FirstOrDefault(d => string.Equals(d.PathName, full, StringComparison.OrdinalIgnoreCase))
                ?? Application.OpenDocumentFile(ModelPathUtils.ConvertUserVisiblePathToModelPath(full), new OpenOptions());
            Session.ActiveDocument = document;
            return new UIDocument(document);
        }

        public DockablePane GetDockablePane(DockablePaneId id)
        {
            if (id == null || !Session.Panes.TryGetValue(id.Guid, out var pane))
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The dockable pane has not been registered.");
            return pane;
        }
    }

    public class UIControlledApplication
    {
        private readonly UIApplication _application;

        internal UIControlledApplication(UIApplication application) => _application = application;

        private RevitSession Session => _application.Application.Session;

        public ControlledApplication ControlledApplication => Session.ControlledApplication;

        public event EventHandler<ViewActivatedEventArgs> ViewActivated
        {
            add => Session.ViewActivatedHandlers.Add(value);
            remove => Session.ViewActivatedHandlers.Remove(value);
        }

        internal void RaiseViewActivated()
        {
            var args = new ViewActivatedEventArgs(Session.ActiveDocument);
            foreach (var handler in Session.ViewActivatedHandlers.ToList())
                handler(this, args);
        }

        public void CreateRibbonTab(string tabName)
        {
            if (Session.Ribbon.Tabs.Any(t => t.Id == tabName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("A tab named " + tabName + " already exists.");
            Session.Ribbon.Tabs.Add(new Autodesk.Windows.RibbonTab { Id = tabName, Title = tabName });
            Session.Panels[tabName] = new List<RibbonPanel>();
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!Session.Panels.TryGetValue(tabName, out var panels))
                throw new Autodesk.Revit.Exceptions.ArgumentException("No tab named " + tabName + ".");
            if (panels.Any(p => p.Name == panelName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("A panel named " + panelName + " already exists.");
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) =>
            Session.Panels.TryGetValue(tabName, out var panels) ? panels.ToList()
            : throw new Autodesk.Revit.Exceptions.ArgumentException("No tab named " + tabName + ".");

        public DockablePane GetDockablePane(DockablePaneId id) => _application.GetDockablePane(id);

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            // Revit allows registering a pane only during startup. This stub registers it at any
            // time, and the Families tests rely on that.
            if (Session.Panes.ContainsKey(id.Guid))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The dockable pane is already registered.");
            var data = new DockablePaneProviderData();
            provider.SetupDockablePane(data);
            Session.Panes[id.Guid] = new DockablePane(id, title, data);
        }
    }

    public class UIDocument
    {
        internal UIDocument(Document document) => Document = document;

        public Document Document { get; }

        public View ActiveGraphicalView => Document.ActiveView;

        /// <summary>Once the current call into the add-in returns, one instance of the type is placed, as one click of the user would.</summary>
        public void PostRequestForElementTypePlacement(ElementType elementType)
        {
            if (elementType == null || elementType.Document != Document)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The type is not in this document.");
            var session = Document.Application.Session;
            session.Post(() =>
            {
                using (var t = new Transaction(Document, "Place " + elementType.Name))
                {
                    t.Start();
                    Document.PlaceInstance(elementType);
                    t.Commit();
                }
            }, addinCode: false);
        }
    }

    public class ElementSet
    {
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name) => Name = name;
        public string Name { get; }
        public string ToolTip { get; set; }
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name)
        {
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string Text { get; set; }
        public string AssemblyName { get; }
        public string ClassName { get; }
        public ImageSource Image { get => (ImageSource)ImageObject; set => ImageObject = value; }
        public ImageSource LargeImage { get => (ImageSource)LargeImageObject; set => LargeImageObject = value; }
        internal object ImageObject;
        internal object LargeImageObject;
    }

    public abstract class RibbonItem
    {
        public string Name { get; protected set; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data)
        {
            Name = data.Name;
            ItemText = data.Text;
            ToolTip = data.ToolTip;
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
            _image = data.ImageObject;
            _largeImage = data.LargeImageObject;
        }

        private readonly object _image;
        private readonly object _largeImage;
        public string AssemblyName { get; }
        public string ClassName { get; }
        public ImageSource Image => (ImageSource)_image;
        public ImageSource LargeImage => (ImageSource)_largeImage;
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new List<RibbonItem>();

        internal RibbonPanel(string name) => Name = name;

        public string Name { get; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (_items.Any(i => i.Name == itemData.Name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("An item named " + itemData.Name + " already exists.");
            // Only PushButtonData is handled here, and other item data fails the cast. Revit also
            // adds pulldown, split and other items.
            var item = new PushButton((PushButtonData)itemData);
            _items.Add(item);
            return item;
        }

        public IList<RibbonItem> GetItems() => _items.ToList();
    }

    public class DockablePaneId
    {
        public DockablePaneId(Guid guid) => Guid = guid;
        public Guid Guid { get; }
    }

    public enum DockPosition { Top, Left, Right, Bottom, Tabbed, Floating }

    public class DockablePaneState
    {
        public DockPosition DockPosition { get; set; }
        public DockablePaneId TabBehind { get; set; }
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public class DockablePaneProviderData
    {
        private object _element;
        public System.Windows.FrameworkElement FrameworkElement { get => (System.Windows.FrameworkElement)_element; set => _element = value; }
        public DockablePaneState InitialState { get; set; }
    }

    public class DockablePane
    {
        internal DockablePane(DockablePaneId id, string title, DockablePaneProviderData data)
        {
            Id = id;
            Title = title;
            Data = data;
        }

        public DockablePaneId Id { get; }
        public string Title { get; }
        internal DockablePaneProviderData Data { get; }
        private bool _shown = true;

        public void Show()
        {
            RevitSession.Current?.EnsureRevitThread();
            _shown = true;
        }

        public void Hide()
        {
            RevitSession.Current?.EnsureRevitThread();
            _shown = false;
        }
        public bool IsShown() => _shown;
    }
}

namespace Autodesk.Revit.UI.DockablePanes
{
    public static class BuiltInDockablePanes
    {
        public static DockablePaneId ProjectBrowser { get; } = new DockablePaneId(new Guid("00000000-0000-0000-0000-00000000b001"));
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class ViewActivatedEventArgs : EventArgs
    {
        internal ViewActivatedEventArgs(Document document) => Document = document;
        public Document Document { get; }
    }
}
