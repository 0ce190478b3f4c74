// Stand-in for the CAD host's API (Autodesk.Revit.*): plain, with real behaviour only where the plug-in's logic runs through it.
using System;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1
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

    /// <summary>What a command is run with; the host builds it.</summary>
    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }

        public UIApplication Application { get; }
    }

    /// <summary>The application as seen during start-up. The host builds it and raises its events.</summary>
    public class UIControlledApplication
    {
        private readonly HashSet<string> m_Tabs = new HashSet<string>();
        private readonly Dictionary<string, List<RibbonPanel>> m_Panels = new Dictionary<string, List<RibbonPanel>>();

        public UIControlledApplication(ControlledApplication controlledApplication = null)
        {
            ControlledApplication = controlledApplication ?? new ControlledApplication();
        }

        public ControlledApplication ControlledApplication { get; }
        public AddInId ActiveAddInId { get; } = new AddInId(Guid.NewGuid());
        public IntPtr MainWindowHandle { get { return IntPtr.Zero; } }

        /// <summary>The panes registered so far; a UIApplication built from this one shares them.</summary>
        internal Dictionary<DockablePaneId, DockablePane> DockablePanes { get; } = new Dictionary<DockablePaneId, DockablePane>();

        public event EventHandler<ViewActivatedEventArgs> ViewActivated;
        public event EventHandler ThemeChanged;

        public void CreateRibbonTab(string tabName)
        {
            if (!m_Tabs.Add(tabName))
            {
                throw new InvalidOperationException("The tab already exists.");
            }
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            RibbonPanel panel = new RibbonPanel(panelName);
            List<RibbonPanel> panels;
            if (!m_Panels.TryGetValue(tabName, out panels))
            {
                panels = new List<RibbonPanel>();
                m_Panels[tabName] = panels;
            }
            panels.Add(panel);
            return panel;
        }

        /// <summary>A panel on the add-ins tab.</summary>
        public RibbonPanel CreateRibbonPanel(string panelName) { return CreateRibbonPanel("Add-Ins", panelName); }

        /// <summary>Host only: the names of the tabs that hold panels.</summary>
        public ICollection<string> RibbonTabNames { get { return m_Panels.Keys; } }

        public List<RibbonPanel> GetRibbonPanels(string tabName)
        {
            List<RibbonPanel> panels;
            return m_Panels.TryGetValue(tabName, out panels) ? panels : new List<RibbonPanel>();
        }

        /// <summary>Asks the provider to set the pane up at once and keeps the pane.</summary>
        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            DockablePaneProviderData data = new DockablePaneProviderData();
            provider.SetupDockablePane(data);
            DockablePanes[id] = new DockablePane(id, title, data);
        }

        /// <summary>Host only.</summary>
        public void RaiseViewActivated(ViewActivatedEventArgs e) { ViewActivated?.Invoke(this, e); }
    }

    /// <summary>The running application. The host builds it, from the start-up application to share its panes.</summary>
    public class UIApplication
    {
        private readonly Dictionary<DockablePaneId, DockablePane> m_DockablePanes;
        private UIDocument m_ActiveUIDocument;

        public UIApplication(UIControlledApplication controlledApplication = null)
        {
            m_DockablePanes = controlledApplication != null ? controlledApplication.DockablePanes : new Dictionary<DockablePaneId, DockablePane>();
        }

        public bool IsValidObject { get { return true; } }

        public IntPtr MainWindowHandle { get { return IntPtr.Zero; } }

        /// <summary>Set by the host; the document is linked back to this application.</summary>
        public UIDocument ActiveUIDocument
        {
            get { return m_ActiveUIDocument; }
            set
            {
                m_ActiveUIDocument = value;
                if (value != null)
                {
                    value.Application = this;
                }
            }
        }

        public event EventHandler<DockableFrameVisibilityChangedEventArgs> DockableFrameVisibilityChanged;

        public DockablePane GetDockablePane(DockablePaneId id)
        {
            DockablePane pane;
            if (id == null || !m_DockablePanes.TryGetValue(id, out pane))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("No dockable pane is registered with this id.");
            }
            return pane;
        }
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }

        public Document Document { get; }
        public UIApplication Application { get; set; }
        public Autodesk.Revit.UI.Selection.Selection Selection { get; } = new Autodesk.Revit.UI.Selection.Selection();

        /// <summary>How often UpdateAllOpenViews was called.</summary>
        public int UpdateAllOpenViewsCount { get; private set; }

        public void UpdateAllOpenViews() { UpdateAllOpenViewsCount++; }
    }

    public enum ExternalEventRequest
    {
        Accepted
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    /// <summary>Raise runs the handler at once, with the application the host set.</summary>
    public class ExternalEvent
    {
        private readonly IExternalEventHandler m_Handler;

        private ExternalEvent(IExternalEventHandler handler) { m_Handler = handler; }

        /// <summary>Set by the host.</summary>
        public static UIApplication HostApplication { get; set; }

        public static ExternalEvent Create(IExternalEventHandler handler) { return new ExternalEvent(handler); }

        public ExternalEventRequest Raise()
        {
            m_Handler.Execute(HostApplication);
            return ExternalEventRequest.Accepted;
        }
    }

    public enum UITheme
    {
        Dark = 0,
        Light = 1
    }

    public static class UIThemeManager
    {
        public static UITheme CurrentTheme { get; set; } = UITheme.Light;
    }
}

namespace Autodesk.Revit.UI.Selection
{
    /// <summary>The selected element ids of a document.</summary>
    public class Selection
    {
        private List<ElementId> m_ElementIds = new List<ElementId>();

        public ICollection<ElementId> GetElementIds() { return new List<ElementId>(m_ElementIds); }

        public void SetElementIds(ICollection<ElementId> elementIds) { m_ElementIds = new List<ElementId>(elementIds); }
    }
}

namespace Autodesk.Revit.DB
{
    /// <summary>Passed to commands; nothing is read from it.</summary>
    public class ElementSet { }

    /// <summary>Passed to command availability checks; nothing is read from it.</summary>
    public class CategorySet { }
}

namespace Autodesk.Revit.UI.Events
{
    public class ViewActivatedEventArgs : EventArgs
    {
        public ViewActivatedEventArgs(Document document) { Document = document; }

        public Document Document { get; }
    }

    public class DockableFrameVisibilityChangedEventArgs : EventArgs
    {
        public DockableFrameVisibilityChangedEventArgs(DockablePaneId paneId, bool dockableFrameShown)
        {
            PaneId = paneId;
            DockableFrameShown = dockableFrameShown;
        }

        public DockablePaneId PaneId { get; }
        public bool DockableFrameShown { get; }
    }
}
