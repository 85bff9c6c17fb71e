// Stand-in for the Revit API (Autodesk.Revit.UI), the host program's own library: the add-in interfaces, the UI
// application (active document, idling, view activation, posted commands), the ribbon it builds (tabs and panels kept
// in lists), external events whose pending handlers run when the host idles, and task dialogs; only the members the
// Eltador Revit plug-in calls, holding plain state so the plug-in can run without Revit.
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Succeeded=0,
        Failed=-1,
        Cancelled=1
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    /// <summary>
    /// An event an add-in raises from any thread; the host runs the handler of each raised event once, on its own
    /// thread, when it next idles (<see cref="UIApplication.RaiseIdling"/>).
    /// </summary>
    public class ExternalEvent : IDisposable
    {
        private static readonly List<ExternalEvent> Events = new List<ExternalEvent>();
        private readonly IExternalEventHandler _handler;

        private ExternalEvent(IExternalEventHandler handler) { _handler = handler; }

        public bool IsPending { get; private set; }

        public static ExternalEvent Create(IExternalEventHandler handler)
        {
            var externalEvent = new ExternalEvent(handler);
            lock (Events) Events.Add(externalEvent);
            return externalEvent;
        }

        public ExternalEventRequest Raise()
        {
            lock (Events)
            {
                if (!Events.Contains(this)) return ExternalEventRequest.Denied;
                IsPending = true;
                return ExternalEventRequest.Accepted;
            }
        }

        /// <summary>Runs the handlers of the pending events (the host's part); returns how many ran.</summary>
        public static int ExecutePending(UIApplication application)
        {
            ExternalEvent[] pending;
            lock (Events)
            {
                pending = Events.Where(e => e.IsPending).ToArray();
                foreach (var e in pending) e.IsPending = false;
            }
            foreach (var e in pending) e._handler.Execute(application);
            return pending.Length;
        }

        public void Dispose() { lock (Events) Events.Remove(this); }
    }

    public enum ExternalEventRequest
    {
        Accepted,
        Pending,
        Denied,
        TimedOut
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
        public IDictionary<string, string> JournalData { get; } = new Dictionary<string, string>();
        public View View => Application.ActiveUIDocument?.ActiveView;
    }

    public class AddInId
    {
        private readonly Guid _guid;
        public AddInId(Guid guid) { _guid = guid; }
        public Guid GetGUID() => _guid;
    }

    /// <summary>The running host as add-ins see it after start-up: the active document, idling and view activation.</summary>
    public class UIApplication
    {
        private readonly List<RevitCommandId> _postedCommands = new List<RevitCommandId>();

        public UIApplication(Application application) { Application = application; }

        public Application Application { get; }
        public UIDocument ActiveUIDocument { get; private set; }
        public IReadOnlyList<RevitCommandId> PostedCommands => _postedCommands;

        public event EventHandler<IdlingEventArgs> Idling;
        public event EventHandler<ViewActivatingEventArgs> ViewActivating;
        public event EventHandler<ViewActivatedEventArgs> ViewActivated;

        /// <summary>Opens a document and makes it the active one, showing the given view (the host's part).</summary>
        public UIDocument OpenAndActivateDocument(Document document, View view)
        {
            if (!Application.Documents.Contains(document)) Application.OpenDocument(document);
            ActiveUIDocument = new UIDocument(this, document);
            ActiveUIDocument.ActiveView = view;
            return ActiveUIDocument;
        }

        /// <summary>The host idles: Idling is raised, then the pending external events run.</summary>
        public bool RaiseIdling()
        {
            var args = new IdlingEventArgs();
            Idling?.Invoke(this, args);
            RunPostedCommands();
            ExternalEvent.ExecutePending(this);
            return args.IsRaiseWithoutDelay;
        }

        public bool CanPostCommand(RevitCommandId commandId) => commandId != null;

        public void PostCommand(RevitCommandId commandId) => _postedCommands.Add(commandId);

        /// <summary>The commands posted since the last idle run now: the default 3D view becomes the active view.</summary>
        private void RunPostedCommands()
        {
            var posted = _postedCommands.ToArray();
            _postedCommands.Clear();
            foreach (var command in posted)
            {
                if (command.Command == PostableCommand.Default3DView && ActiveUIDocument != null)
                {
                    var document = ActiveUIDocument.Document;
                    var view = document.Elements.OfType<View3D>().FirstOrDefault(v => !v.IsTemplate)
                               ?? View3D.CreateIsometric(document, ElementId.InvalidElementId);
                    ActiveUIDocument.ActiveView = view;
                }
            }
        }

        internal void OnViewActivating(UIDocument document, View current, View next) =>
            ViewActivating?.Invoke(this, new ViewActivatingEventArgs(document.Document, current, next));

        internal void OnViewActivated(UIDocument document, View previous, View current) =>
            ViewActivated?.Invoke(this, new ViewActivatedEventArgs(document.Document, previous, current));
    }

    /// <summary>The host as add-ins see it during start-up: application events, the add-in's id and the ribbon.</summary>
    public class UIControlledApplication
    {
        private readonly UIApplication _application;
        private readonly List<string> _tabs = new List<string>();
        private readonly Dictionary<string, List<RibbonPanel>> _panels = new Dictionary<string, List<RibbonPanel>>();

        public UIControlledApplication(UIApplication application, AddInId activeAddInId)
        {
            _application = application;
            ActiveAddInId = activeAddInId;
            ControlledApplication = new ControlledApplication(application.Application);
        }

        public ControlledApplication ControlledApplication { get; }
        public AddInId ActiveAddInId { get; set; }
        public IReadOnlyList<string> RibbonTabs => _tabs;

        public event EventHandler<IdlingEventArgs> Idling { add => _application.Idling += value; remove => _application.Idling -= value; }
        public event EventHandler<ViewActivatingEventArgs> ViewActivating { add => _application.ViewActivating += value; remove => _application.ViewActivating -= value; }
        public event EventHandler<ViewActivatedEventArgs> ViewActivated { add => _application.ViewActivated += value; remove => _application.ViewActivated -= value; }

        public void CreateRibbonTab(string tabName)
        {
            if (_tabs.Contains(tabName)) throw new Exceptions.ArgumentException($"A tab named {tabName} exists already.");
            _tabs.Add(tabName);
            _panels[tabName] = new List<RibbonPanel>();
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!_panels.TryGetValue(tabName, out var panels)) throw new Exceptions.ArgumentException($"No tab named {tabName}.");
            if (panels.Any(p => p.Name == panelName)) throw new Exceptions.ArgumentException($"A panel named {panelName} exists already.");
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) =>
            _panels.TryGetValue(tabName, out var panels) ? panels.ToList() : throw new Exceptions.ArgumentException($"No tab named {tabName}.");
    }

    public class UIDocument
    {
        private readonly UIApplication _application;
        private readonly List<UIView> _openViews = new List<UIView>();
        private View _activeView;

        public UIDocument(UIApplication application, Document document)
        {
            _application = application;
            Document = document;
        }

        public Document Document { get; }
        public Selection.Selection Selection { get; } = new Selection.Selection();

        /// <summary>Setting it opens the view (if not yet open) and raises ViewActivated.</summary>
        public View ActiveView
        {
            get => _activeView;
            set
            {
                if (value == null || value == _activeView) return;
                var previous = _activeView;
                _application?.OnViewActivating(this, previous, value);
                _activeView = value;
                if (_openViews.All(v => v.ViewId != value.Id)) _openViews.Add(new UIView(value));
                _application?.OnViewActivated(this, previous, value);
            }
        }

        public View ActiveGraphicalView => _activeView is ViewSchedule ? null : _activeView;

        public IList<UIView> GetOpenUIViews() => _openViews.ToList();

        /// <summary>
        /// The user places instances of the symbol: one at each point queued in <see cref="Selection"/>, each committed in
        /// its own transaction (so DocumentChanged reports it); with no point queued the user cancelled.
        /// </summary>
        public void PromptForFamilyInstancePlacement(FamilySymbol symbol)
        {
            if (Selection.PendingPointPicks.Count == 0) throw new Exceptions.OperationCanceledException("The user cancelled the placement.");
            while (Selection.PendingPointPicks.Count > 0)
            {
                using var transaction = new Transaction(Document, "Place " + symbol.Name);
                transaction.Start();
                Document.Create.NewFamilyInstance(Selection.PendingPointPicks.Dequeue(), symbol, DB.Structure.StructuralType.NonStructural);
                transaction.Commit();
            }
        }
    }

    public class UIView
    {
        private readonly View _view;

        public UIView(View view) { _view = view; }

        public ElementId ViewId => _view.Id;

        /// <summary>The corners of the view's window in model space: the view outline around its eye position.</summary>
        public IList<XYZ> GetZoomCorners()
        {
            var eye = (_view as View3D)?.GetOrientation().EyePosition ?? XYZ.Zero;
            var outline = _view.Outline;
            return new List<XYZ> { eye + new XYZ(outline.Min.U, outline.Min.V, 0), eye + new XYZ(outline.Max.U, outline.Max.V, 0) };
        }
    }

    public enum TaskDialogResult
    {
        None,
        Ok,
        Cancel,
        Yes,
        No,
        Close
    }

    /// <summary>A message box; the stand-in writes it to the console and keeps it in <see cref="Shown"/>.</summary>
    public class TaskDialog
    {
        public static List<(string Title, string Text)> Shown { get; } = new List<(string, string)>();

        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            lock (Shown) Shown.Add((title, mainInstruction));
            Console.WriteLine($"[TaskDialog] {title}: {mainInstruction}");
            return TaskDialogResult.Close;
        }
    }

    public class RevitCommandId
    {
        private RevitCommandId(PostableCommand command) { Command = command; }

        public PostableCommand Command { get; }

        public static RevitCommandId LookupPostableCommandId(PostableCommand command) => new RevitCommandId(command);
    }

    public enum PostableCommand
    {
        None,
        Default3DView
    }

    public enum UITheme
    {
        Light,
        Dark
    }

    public static class UIThemeManager
    {
        public static UITheme CurrentTheme { get; set; } = UITheme.Light;
    }
}
