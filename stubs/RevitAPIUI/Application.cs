// Stand-in for Autodesk's RevitAPIUI.dll (Revit's user-interface API).
// This is NOT the real assembly: it holds only the types and members this add-in calls. Revit's
// session is reduced to plain objects that hold what they are given.
using System;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    /// <summary>Outcome of an external command or application call.</summary>
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    /// <summary>A command Revit runs from a ribbon button.</summary>
    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    /// <summary>An add-in application Revit starts and shuts down.</summary>
    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    /// <summary>What Revit hands an external command.</summary>
    public class ExternalCommandData
    {
        internal ExternalCommandData(UIApplication application) { Application = application; }

        public UIApplication Application { get; }
    }

    /// <summary>
    /// The running Revit session as seen by a command. Every UIApplication over the same
    /// Application shares that session's active document.
    /// </summary>
    public class UIApplication
    {
        private static readonly Dictionary<Autodesk.Revit.ApplicationServices.Application, UIDocument> ActiveDocuments =
            new Dictionary<Autodesk.Revit.ApplicationServices.Application, UIDocument>();

        private readonly Autodesk.Revit.ApplicationServices.Application _application;

        public UIApplication(Autodesk.Revit.ApplicationServices.Application application) { _application = application; }


        /// <summary>The document shown in the active window; null when none is open.</summary>
        public UIDocument ActiveUIDocument
        {
            get
            {
                lock (ActiveDocuments)
                {
                    return _application != null && ActiveDocuments.TryGetValue(_application, out UIDocument uiDocument) ? uiDocument : null;
                }
            }
            set
            {
                lock (ActiveDocuments)
                {
                    if (value == null) ActiveDocuments.Remove(_application);
                    else ActiveDocuments[_application] = value;
                }
            }
        }

        /// <summary>There is no host window here.</summary>
        public IntPtr MainWindowHandle => IntPtr.Zero;

        /// <summary>Queues the command; Revit would run it once the API call returns.</summary>
        public void PostCommand(RevitCommandId commandId)
        {
            if (commandId == null) throw new ArgumentNullException(nameof(commandId));
        }

        /// <summary>Returns the pane registered under the id; throws if there is none.</summary>
        public DockablePane GetDockablePane(DockablePaneId id)
        {
            if (id == null) throw new ArgumentNullException(nameof(id));
            return DockablePane.Find(id) ?? throw new ArgumentException("No dockable pane is registered with id " + id.Guid + ".", nameof(id));
        }
    }

    /// <summary>A document as shown in the user interface.</summary>
    public class UIDocument
    {
        internal UIDocument(Document document)
        {
            Document = document ?? throw new ArgumentNullException(nameof(document));
            Selection = new Selection.Selection();
        }

        public Document Document { get; }

        public Selection.Selection Selection { get; }

        public UIApplication Application => new UIApplication(Document.Application);

        public View ActiveView => Document.ActiveView;

        /// <summary>One open view: the document's active view, if any.</summary>
        public IList<UIView> GetOpenUIViews()
        {
            var views = new List<UIView>();
            if (Document.ActiveView != null) views.Add(new UIView(Document.ActiveView.Id));
            return views;
        }

        /// <summary>Remembers the elements asked to be shown.</summary>
        public void ShowElements(ICollection<ElementId> elementIds)
        {
            if (elementIds == null) throw new ArgumentNullException(nameof(elementIds));
        }

        /// <summary>No user places anything here: it ends as the user's Esc does, with OperationCanceledException.</summary>
        public void PromptForFamilyInstancePlacement(FamilySymbol familySymbol)
        {
            if (familySymbol == null) throw new ArgumentNullException(nameof(familySymbol));
            throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user ended the placement.");
        }

        /// <summary>Nothing is drawn, so there is nothing to redraw.</summary>
        public void RefreshActiveView() { }

        /// <summary>Nothing is drawn, so there is nothing to redraw.</summary>
        public void UpdateAllOpenViews() { }
    }

    /// <summary>A view window; nothing is drawn, so zooming changes nothing.</summary>
    public class UIView
    {
        internal UIView(ElementId viewId) { ViewId = viewId; }

        public ElementId ViewId { get; }

        public void Zoom(double zoomFactor)
        {
            if (zoomFactor <= 0) throw new ArgumentOutOfRangeException(nameof(zoomFactor));
        }

        public void ZoomAndCenterRectangle(XYZ viewCorner1, XYZ viewCorner2)
        {
            if (viewCorner1 == null) throw new ArgumentNullException(nameof(viewCorner1));
            if (viewCorner2 == null) throw new ArgumentNullException(nameof(viewCorner2));
        }
    }

    /// <summary>The application as handed to an IExternalApplication at startup.</summary>
    public class UIControlledApplication
    {
        private readonly HashSet<string> _tabs = new HashSet<string>();
        private readonly List<RibbonPanel> _panels = new List<RibbonPanel>();
        private readonly Dictionary<RevitCommandId, AddInCommandBinding> _bindings = new Dictionary<RevitCommandId, AddInCommandBinding>();

        internal UIControlledApplication(ControlledApplication controlledApplication, AddInId activeAddInId)
        {
            ControlledApplication = controlledApplication;
            ActiveAddInId = activeAddInId;
        }

        public ControlledApplication ControlledApplication { get; }

        public AddInId ActiveAddInId { get; }

        public event EventHandler<IdlingEventArgs> Idling;

        public event EventHandler<ViewActivatedEventArgs> ViewActivated;

        public void CreateRibbonTab(string tabName)
        {
            if (string.IsNullOrEmpty(tabName)) throw new ArgumentException("A tab needs a name.", nameof(tabName));
            if (!_tabs.Add(tabName)) throw new ArgumentException("Tab " + tabName + " already exists.", nameof(tabName));
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!_tabs.Contains(tabName)) throw new ArgumentException("Tab " + tabName + " does not exist.", nameof(tabName));
            if (_panels.Exists(p => p.TabName == tabName && p.Name == panelName))
                throw new ArgumentException("Panel " + panelName + " already exists in tab " + tabName + ".", nameof(panelName));

            var panel = new RibbonPanel(tabName, panelName);
            _panels.Add(panel);
            return panel;
        }

        /// <summary>Registers the pane and asks its provider to set it up.</summary>
        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            if (id == null) throw new ArgumentNullException(nameof(id));
            if (provider == null) throw new ArgumentNullException(nameof(provider));
            DockablePane.Register(id, provider);
        }

        public AddInCommandBinding CreateAddInCommandBinding(RevitCommandId revitCommandId)
        {
            if (revitCommandId == null) throw new ArgumentNullException(nameof(revitCommandId));
            if (_bindings.ContainsKey(revitCommandId)) throw new ArgumentException("Command " + revitCommandId.Name + " is already bound.");
            return _bindings[revitCommandId] = new AddInCommandBinding();
        }
    }

    /// <summary>A Revit command, named as in the journal or by an add-in command's id.</summary>
    public class RevitCommandId
    {
        private RevitCommandId(string name) { Name = name; }

        internal string Name { get; }

        /// <summary>Returns the id for a command name; null when the name is empty.</summary>
        public static RevitCommandId LookupCommandId(string name)
        {
            return string.IsNullOrEmpty(name) ? null : new RevitCommandId(name);
        }

        public override bool Equals(object obj) => obj is RevitCommandId other && other.Name == Name;

        public override int GetHashCode() => Name.GetHashCode();
    }

    /// <summary>Hooks an add-in onto a built-in command.</summary>
    public class AddInCommandBinding
    {
        internal AddInCommandBinding() { }

        public event EventHandler<BeforeExecutedEventArgs> BeforeExecuted;
    }

    /// <summary>Outcome of ExternalEvent.Raise.</summary>
    public enum ExternalEventRequest { Accepted }

    /// <summary>Work a modeless window hands back to Revit.</summary>
    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    /// <summary>An event a modeless window raises so that its handler runs in API context.</summary>
    public class ExternalEvent
    {
        private ExternalEvent() { }

        public static ExternalEvent Create(IExternalEventHandler handler)
        {
            if (handler == null) throw new ArgumentNullException(nameof(handler));
            return new ExternalEvent();
        }

        public ExternalEventRequest Raise()
        {
            return ExternalEventRequest.Accepted;
        }
    }
}
