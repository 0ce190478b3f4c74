/*
 * Hosts a Revit external application that links mesh model files into Revit documents, draws them
 * through DirectContext3D servers, and offers ribbon commands and a dockable tree-view pane for
 * them. OnStartup builds the ribbon, registers the pane, subscribes to document, view and license
 * events, and creates the external events that later run loading, geometry injection and
 * visibility persistence. Each document's CoordinationModelSet feeds rebuildServers. That method
 * keeps one render graph and one server per file path across all open documents and keeps the
 * DirectShape bounding boxes held by BoundingBoxManager in step with them. Static wrappers route
 * calls from commands to the single live instance and return a default when there is none.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI.Events;
using Autodesk.TeldeVan.Excalibur.Common;
using Autodesk.TeldeVan.Excalibur.Rcmr;
using Autodesk.TeldeVan.Excalibur.Resources;
using Autodesk.TeldeVan.Excalibur.Serialisation;

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;

using Autodesk.TeldeVan.Excalibur.Licensing;

namespace Autodesk.TeldeVan.Excalibur
{
    /// <summary>
    /// The ReCap Mesh plug-in is an external application that allows the coordination model to be loaded using 
    /// a Revit Direct Context Server and a DockingPane. It also provides commands for converting a coordination 
    /// model to a family, importing and exporting coordination model transformations and resetting a coordination model 
    /// to its original position.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ReCapMeshRevitApp : IExternalApplication
    {
        #region Constants
        /// <summary>
        /// The tab and the panel share this text. When tab creation fails, setupRibbon uses the tab
        /// constant on its own as the panel name.
        /// </summary>
        private const string RECAP_TABNAME = "ReCap Mesh";
        private const string RECAP_PANELNAME = "ReCap Mesh";
        /// <summary>
        /// Internal name given to the PushButtonData of the hidden refresh-view button.
        /// </summary>
        private const string REFRESH_VIEW_COMMANDNAME = "RefreshView";
        #endregion

        #region Fields
        /// <summary>
        /// Each contextual-help address is the localized base address with a query appended.
        /// Several buttons share the same query and so open the same help topic.
        /// </summary>
        private readonly string RECAP_CONTEXTUAL_HELP_GET_LICENSE_URL = Localization.ReCapMeshRevitApp_ContextHelp_URL + "?guid=scan_to_mesh_revit";
        private readonly string RECAP_CONTEXTUAL_HELP_RETURN_LICENSE_URL = Localization.ReCapMeshRevitApp_ContextHelp_URL + "?guid=scan_to_mesh_revit";
        private readonly string RECAP_CONTEXTUAL_HELP_TOGGLE_DOCKING_PANEL_VISIBILITY_URL = Localization.ReCapMeshRevitApp_ContextHelp_URL + "?guid=scan_to_mesh_revit";
        private readonly string RECAP_CONTEXTUAL_HELP_PROMOTE_TO_FAMILY_URL = Localization.ReCapMeshRevitApp_ContextHelp_URL + "?guid=scan_to_mesh_revit_family_promote";
        private readonly string RECAP_CONTEXTUAL_HELP_RESET_TRANSFORM_URL = Localization.ReCapMeshRevitApp_ContextHelp_URL + "?guid=scan_to_mesh_revit_transform";
        private readonly string RECAP_CONTEXTUAL_HELP_IMPORT_TRANSFORM_URL = Localization.ReCapMeshRevitApp_ContextHelp_URL + "?guid=scan_to_mesh_revit_transform";
        private readonly string RECAP_CONTEXTUAL_HELP_EXPORT_TRANSFORM_URL = Localization.ReCapMeshRevitApp_ContextHelp_URL + "?guid=scan_to_mesh_revit_transform";
        private readonly string RECAP_CONTEXTUAL_HELP_SETTINGS_URL = Localization.ReCapMeshRevitApp_ContextHelp_URL + "?guid=scan_to_mesh_revit";
        private readonly string RECAP_CONTEXTUAL_HELP_ADD_TO_DOC_URL = Localization.ReCapMeshRevitApp_ContextHelp_URL + "?guid=scan_to_mesh_revit_add_doc";
        private readonly string RECAP_CONTEXTUAL_HELP_LINK_URL = Localization.ReCapMeshRevitApp_ContextHelp_URL + "?guid=scan_to_mesh_revit_link";
        private readonly string RECAP_CONTEXTUAL_HELP_SHOW_ALL_URL = Localization.ReCapMeshRevitApp_ContextHelp_URL + "?guid=scan_to_mesh_revit";
        private readonly string RECAP_CONTEXTUAL_HELP_HIDE_ALL_URL = Localization.ReCapMeshRevitApp_ContextHelp_URL + "?guid=scan_to_mesh_revit";

        /// <summary>
        /// The setup methods called from setupRibbon fill these fields. licenseActive,
        /// licenseInactive and SetRibbonButtonIcons dereference the buttons they use, so those
        /// methods depend on setupRibbon having run first.
        /// </summary>
        private PushButton m_GetLicenceButton;
        private PushButton m_ReturnLicenceButton;
        private PushButton m_AddToDocumentButton;
        private PushButton m_ConvertToFamilyButton;
        private PushButton m_ExportTransformButton;
        private PushButton m_ImportTransformButton;
        private PushButton m_LinkMeshModelButton;
        private PushButton m_ResetTransformButton;
        private PushButton m_HideAllButton;
        private PushButton m_SettingsButton;
        private PushButton m_ShowAllButton;
        private PushButton m_ToggleDockingPanelVisibilityButton;
        /// <summary>
        /// Hidden and disabled whenever a view of a family document is activated, and made visible
        /// and enabled again when a view of any other document is activated.
        /// </summary>
        private RibbonPanel m_RibbonPanel;

        /// <summary>
        /// Records whether the pane ought to be visible, meaning the active document has loaded
        /// render graphs, apart from the license. licenseActive reads it to choose between Show and
        /// Hide once a license becomes valid.
        /// </summary>
        private bool m_DockingPanelVisible;
        /// <summary>
        /// Stays null until setCoordinationModelSet or restoreCoordinationModelSet stores the
        /// UIApplication taken from a UIDocument. Until then the license handlers and the
        /// scene-visibility handler skip redrawing open views.
        /// </summary>
        private UIApplication m_UIApplication;
        /// <summary>
        /// Coordination models linked into each open document, keyed by the Document object.
        /// Entries are added by the set, restore and get-or-create paths and removed when the
        /// document closes.
        /// </summary>
        private Dictionary<Document, CoordinationModelSet> m_CoordinationModelSets;
        /// <summary>
        /// Loaded render graphs keyed by the exact file path string and shared across all
        /// documents, so two documents linking the same path use one graph. The default string
        /// comparer is ordinal and case-sensitive, so paths that differ only in letter case get
        /// separate graphs.
        /// </summary>
        private Dictionary<String, IRenderGraph> m_RenderGraphs;
        /// <summary>
        /// One DirectContext3D server per render graph. A server keeps properties per document, so
        /// one server can draw the same graph in several documents.
        /// </summary>
        private Dictionary<IRenderGraph, ReCapMeshDirectContext3DServer> m_Servers;
        /// <summary>
        /// A fresh identifier is made in registerDockablePane on every startup. It is used to fetch
        /// the pane and to pick out this pane's DockableFrameVisibilityChanged events.
        /// </summary>
        private DockablePaneId m_DockablePaneId;
        /// <summary>
        /// Null until getDockablePane first succeeds, which needs a UIDocument. While it is null,
        /// showDockingPanel, toggleDockingPanelVisibility and the pane part of the license handlers
        /// do nothing.
        /// </summary>
        private DockablePane m_DockablePane;
        /// <summary>
        /// The page hosted in the pane. It receives the document and render graph list for its
        /// tree, theme changes and show-all or hide-all requests.
        /// </summary>
        private RenderGraphViewPage m_CoordinationModelViewPage;

        /// <summary>
        /// Each handler is paired with an ExternalEvent created from it. Callers put work on the
        /// handler and call Raise, so Revit runs the handler later instead of inside the calling
        /// callback.
        /// </summary>
        private InjectGeometryEventHandler m_InjectGeometryEventHandler;
        private ExternalEvent m_InjectGeometryEvent;
        private LoadCoordinationModelsEventHandler m_LoadCoordinationModelsEventHandler;
        private ExternalEvent m_LoadCoordinationModelsEvent;
        private PersistNodeVisibilityEventHandler m_PersistNodeVisibilityEventHandler;
        private ExternalEvent m_PersistNodeVisibilityEvent;

        /// <summary>
        /// Holds the latest license change args for its external event.
        /// OnModuleSecurity_LicenseChanged overwrites them on each change.
        /// </summary>
        private LicenseChangedEventHandler m_LicenseChangedEventHandler;
        private ExternalEvent m_LicenseChangedEvent;

        /// <summary>
        /// Owns the DirectShape bounding boxes that stand for linked models in documents, together
        /// with their user transforms and persisted node visibility. It raises the transform,
        /// visibility and collection events this class handles.
        /// </summary>
        private BoundingBoxManager m_BoundingBoxManager;

        /// <summary>
        /// Read from the host during OnStartup and exposed through the static RevitVersionNumber
        /// property.
        /// </summary>
        private string m_RevitVersionNumber;

        // static
        private static ReCapMeshRevitApp s_applicationInstance;

        #endregion
        #region Properties
        /// <summary>
        /// The property returns null before OnStartup has stored the instance and after OnShutdown
        /// has cleared it.
        /// </summary>
        internal static string RevitVersionNumber { get { return s_applicationInstance == null ? null : s_applicationInstance.m_RevitVersionNumber; } }
        #endregion

        #region Constructors
        /// <summary>
        /// Default ReCap Mesh Revit App Constructor
        /// </summary>
        public ReCapMeshRevitApp()
        {
            // The three maps start empty. getRenderGraphs, isLoaded and rebuildServers all rely on
            // them never being null.
            m_CoordinationModelSets = new Dictionary<Document, CoordinationModelSet>();
            m_RenderGraphs = new Dictionary<String, IRenderGraph>();
            m_Servers = new Dictionary<IRenderGraph, ReCapMeshDirectContext3DServer>();

            m_UIApplication = null;
        }
        #endregion
        #region Methods

        #region public
        /// <summary>
        /// Called when the Revit application is first started. Sets up the ReCap Mesh UI elements and command 
        /// bindings, and the event handlers and externals for handling coordination models as they are loaded by 
        /// and removed from a document
        /// </summary>
        /// <param name="application">the host Revit application object</param>
        /// <returns>the result of the plug-in start-up</returns>
        public Result OnStartup(UIControlledApplication application)
        {
            // Any exception during startup is caught below, reported to analytics as a crash and
            // returned to the host as Result.Failed.
            try
            {
                // Kill switch!
                if (KillSwitch.Instance.KillSwitchActive)
                {
                    // Returns before any subscription, ribbon or pane is created, so the add-in
                    // adds nothing to the host.
                    return Result.Failed;
                }

                // Subscribed before the ribbon exists. The handler only stores the args and raises
                // an external event, so no UI is touched inside this callback.
                ModuleSecurity.Instance.LicenseChanged += OnModuleSecurity_LicenseChanged;

                AnalyticsManager.Instance.Startup();

                if (application == null)
                {
                    return Result.Failed;
                }

                // UI
                setupRibbon(application);
                // The pane is registered here with the view page as its content. The DockablePane
                // object itself is fetched later from a UIApplication in getDockablePane.
                registerDockablePane(application);

                // Set only after the ribbon and the pane page exist, so static wrappers reached
                // from commands find the buttons and the view page in place.
                s_applicationInstance = this;

                // These handlers cover the model lifecycle. Opening a document triggers loading,
                // closing drops that document's models, save-as passes the new path to the
                // bounding box manager, and view activation refreshes the ribbon and the pane.
                application.ControlledApplication.ApplicationInitialized += new EventHandler<Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs>(ApplicationInitialized);
                application.ControlledApplication.DocumentOpened += new EventHandler<Autodesk.Revit.DB.Events.DocumentOpenedEventArgs>(OnDocumentOpened);
                application.ControlledApplication.DocumentClosing += new EventHandler<Autodesk.Revit.DB.Events.DocumentClosingEventArgs>(OnDocumentClosing);
                application.ControlledApplication.DocumentSavingAs += new EventHandler<Autodesk.Revit.DB.Events.DocumentSavingAsEventArgs>(OnDocumentSavingAs);
                application.ViewActivated += new EventHandler<Autodesk.Revit.UI.Events.ViewActivatedEventArgs>(OnApplicationViewActivated);

                // Register a event handler for when the theme changes
                registerThemeChangeEventHandler(application);

                // A linked resource that is opening raises the same loading event as a document
                // that is opening.
                application.ControlledApplication.LinkedResourceOpening += ControlledApplication_LinkedResourceOpening;
                m_UIApplication = null;

                // Created during OnStartup, an API context in which ExternalEvent.Create is
                // allowed. Each ExternalEvent stays bound to its handler for the session.
                m_InjectGeometryEventHandler = new InjectGeometryEventHandler();
                m_InjectGeometryEvent = ExternalEvent.Create(m_InjectGeometryEventHandler);
                m_LoadCoordinationModelsEventHandler = new LoadCoordinationModelsEventHandler();
                m_LoadCoordinationModelsEvent = ExternalEvent.Create(m_LoadCoordinationModelsEventHandler);
                m_PersistNodeVisibilityEventHandler = new PersistNodeVisibilityEventHandler();
                m_PersistNodeVisibilityEvent = ExternalEvent.Create(m_PersistNodeVisibilityEventHandler);
                m_LicenseChangedEventHandler = new LicenseChangedEventHandler();
                m_LicenseChangedEvent = ExternalEvent.Create(m_LicenseChangedEventHandler);

                m_RevitVersionNumber = application.ControlledApplication.VersionNumber;
                String versionName = application.ControlledApplication.VersionName;
                String versionBuild = application.ControlledApplication.VersionBuild;

                // BoundingBoxManager
                m_BoundingBoxManager = new BoundingBoxManager(application);
                // These three subscriptions carry bounding box edits back to the renderer. A moved
                // box updates the server transform, a visibility change restores node visibility,
                // and a changed set of boxes can trigger reloading.
                m_BoundingBoxManager.TransformChanged += new EventHandler<BoundingBoxManager.TransformChangedEventArgs>(OnBoundingBoxManager_TransformChanged);
                m_BoundingBoxManager.VisibilityChanged += new EventHandler<BoundingBoxManager.VisibilityChangedEventArgs>(OnBoundingBoxManager_VisibilityChanged);
                m_BoundingBoxManager.BoundingBoxCollectionChanged += new EventHandler<BoundingBoxManager.BoundingBoxCollectionChangedEventArgs>(OnBoundingBoxManager_BoundingBoxCollectionChanged);

                // The pane has not been fetched yet, so the toggle button starts with its
                // show-panel icons.
                SetRibbonButtonIcons(UIThemeManager.CurrentTheme);

                bool showDialogs = true;


                // Validation runs last, after every button exists, because both outcomes set the
                // command buttons' enabled state. With a valid license the commands are enabled
                // and the get-license button is hidden. Otherwise the commands are disabled and
                // the get-license button is shown and enabled.
                if (ModuleSecurity.Instance.ValidateLicense(application.MainWindowHandle, showDialogs))
                {
                    licenseActive();
                }
                else
                {
                    bool enableGetLicenceButton = true;
                    licenseInactive(enableGetLicenceButton);
                }
            }
            catch
            {
                AnalyticsManager.Instance.OnCrash();
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        private void ApplicationInitialized(object sender, Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs e)
        {
        }
        /// <summary>
        /// ThemeChanged event added in 2021, to use pre 2021 Revit apps we use reflection 
        /// to check if the ThemeChanged event exists, if it does the event is wired up.
        /// </summary>
        /// <param name="application"></param>
        private void registerThemeChangeEventHandler(UIControlledApplication application)
        {
            try
            {
                // Looks up ThemeChanged by name so the code also runs on hosts that lack the
                // event. On those hosts eventInfo is null and nothing is wired. GetMethod finds
                // Application_ThemeChanged because it is public, is an instance method and takes
                // (object, EventArgs).
                var eventInfo = application.GetType().GetEvent("ThemeChanged");
                var eventHandlerMethodParams = new[] { typeof(object), typeof(EventArgs) };
                var eventHandlerMethod = this.GetType().GetMethod("Application_ThemeChanged", eventHandlerMethodParams);
                if (eventInfo != null && eventHandlerMethod != null)
                {
                    // CreateDelegate binds the (object, EventArgs) method to the event's own
                    // handler type through parameter contravariance when that type's argument
                    // derives from EventArgs. Otherwise it throws, and the empty catch leaves the
                    // event unwired.
                    var eventDelegate = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, eventHandlerMethod);
                    eventInfo.AddEventHandler(application, eventDelegate);
                }
            }
            catch (Exception) { }
        }

        private void OnModuleSecurity_LicenseChanged(object sender, LicenseChangedEventArgs e)
        {
            // Only one args object is held, so when two changes arrive before the external event
            // runs, only the later one is handled.
            m_LicenseChangedEventHandler.Event = e;
            // Raise hands the UI update to Revit's external-event processing instead of running it
            // in this callback.
            m_LicenseChangedEvent.Raise();
        }

        /// <summary>
        /// Public static entry that forwards license changes to the live instance. It does nothing
        /// once OnShutdown has cleared the instance.
        /// </summary>
        public static void HandleLicenseChangedEvent(LicenseChangedEventArgs e)
        {
            if (s_applicationInstance == null)
            {
                return;
            }

            s_applicationInstance.handleLicenseChangedEvent(e);
        }

        private void handleLicenseChangedEvent(LicenseChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // An authorized state maps to licenseActive. Any other state disables the commands but
            // keeps the get-license button enabled so the user can request a license. Null args
            // are ignored.
            if (e.Authorized)
            {
                licenseActive();
            }
            else
            {
                bool enableGetLicenseButton = true;
                licenseInactive(enableGetLicenseButton);
            }
        }

        /// <summary>
        /// LicenseInactive and LicenseActive are static forms of the instance methods for callers
        /// outside this class. Both return silently when no instance exists.
        /// </summary>
        public static void LicenseInactive(bool enableGetLicenseButton)
        {
            if (s_applicationInstance == null)
            {
                return;
            }

            s_applicationInstance.licenseInactive(enableGetLicenseButton);
        }

        /// <summary>
        /// Disables every command button and shows the get-license button, enabled or disabled
        /// according to the argument. The return-license button is left as it is. The pane is then
        /// hidden and views redrawn. A failure in that second part is reported as a crash and does
        /// not undo the button changes.
        /// </summary>
        public void licenseInactive(bool enableGetLicenseButton)
        {
            m_GetLicenceButton.Visible = true;
            m_GetLicenceButton.Enabled = enableGetLicenseButton;
            m_AddToDocumentButton.Enabled = false;
            m_ConvertToFamilyButton.Enabled = false;
            m_ExportTransformButton.Enabled = false;
            m_ImportTransformButton.Enabled = false;
            m_LinkMeshModelButton.Enabled = false;
            m_ResetTransformButton.Enabled = false;
            m_HideAllButton.Enabled = false;
            m_ShowAllButton.Enabled = false;
            m_ToggleDockingPanelVisibilityButton.Enabled = false;

            try
            {
                // IsValidObject guards against a pane object the host has already invalidated.
                // While m_DockablePane is still null this step is skipped.
                if (m_DockablePane != null && m_DockablePane.IsValidObject)
                {
                    m_DockablePane.Hide();
                }
                // Forces every open view of the active document to redraw. This is skipped until
                // m_UIApplication has been stored.
                if (m_UIApplication != null && m_UIApplication.IsValidObject && m_UIApplication.ActiveUIDocument != null)
                {
                    m_UIApplication.ActiveUIDocument.UpdateAllOpenViews();
                }
            }
            catch
            {
                AnalyticsManager.Instance.OnCrash();
            }
        }

        public static void LicenseActive()
        {
            if (s_applicationInstance == null)
            {
                return;
            }

            s_applicationInstance.licenseActive();
        }

        /// <summary>
        /// Mirror of licenseInactive. It enables every command button and hides the get-license
        /// button, leaving it enabled for when it is shown again. The pane is not simply shown: it
        /// follows m_DockingPanelVisible, so a document without loaded graphs keeps the pane
        /// hidden.
        /// </summary>
        public void licenseActive()
        {
            m_GetLicenceButton.Visible = false;
            m_GetLicenceButton.Enabled = true;
            m_AddToDocumentButton.Enabled = true;
            m_ConvertToFamilyButton.Enabled = true;
            m_ExportTransformButton.Enabled = true;
            m_ImportTransformButton.Enabled = true;
            m_LinkMeshModelButton.Enabled = true;
            m_ResetTransformButton.Enabled = true;
            m_HideAllButton.Enabled = true;
            m_ShowAllButton.Enabled = true;
            m_ToggleDockingPanelVisibilityButton.Enabled = true;

            try
            {
                if (m_DockablePane != null && m_DockablePane.IsValidObject)
                {
                    if (m_DockingPanelVisible)
                    {
                        m_DockablePane.Show();
                    }
                    else
                    {
                        m_DockablePane.Hide();
                    }
                }

                if (m_UIApplication != null && m_UIApplication.IsValidObject && m_UIApplication.ActiveUIDocument != null)
                {
                    m_UIApplication.ActiveUIDocument.UpdateAllOpenViews();
                }
            }
            catch
            {
                AnalyticsManager.Instance.OnCrash();
            }
        }

        /// <summary>
        /// Reached only through the reflection wiring in registerThemeChangeEventHandler, so it
        /// must stay public with this exact signature or GetMethod will not find it. It passes the
        /// new theme to the pane page and reloads the ribbon icons.
        /// </summary>
        public void Application_ThemeChanged(object sender, EventArgs e)
        {
            m_CoordinationModelViewPage.SetTheme(UIThemeManager.CurrentTheme);
            SetRibbonButtonIcons(UIThemeManager.CurrentTheme);
        }

        /// <summary>
        /// Takes 32-pixel icons for LargeImage and 16-pixel icons for Image from the theme's
        /// providers. The toggle button's icons follow the pane's current state: hide icons while
        /// it is shown, show icons otherwise, matching what
        /// UiApplication_DockableFrameVisibilityChanged sets.
        /// </summary>
        private void SetRibbonButtonIcons(UITheme theme)
        {
            IIconProvider iconProvider32 = IconProviderManager.Instance.GetIconProvider(theme, IconSizeEnum.IconSize_32);
            m_AddToDocumentButton.LargeImage = iconProvider32.AddToDocumentIcon;
            m_ConvertToFamilyButton.LargeImage = iconProvider32.ConvertToFamilyIcon;
            m_ExportTransformButton.LargeImage = iconProvider32.ExportTransformIcon;
            m_ImportTransformButton.LargeImage = iconProvider32.ImportTransformIcon;
            m_LinkMeshModelButton.LargeImage = iconProvider32.LinkMeshModelIcon;
            m_ResetTransformButton.LargeImage = iconProvider32.ResetTransformIcon;
            m_HideAllButton.LargeImage = iconProvider32.HideAllIcon;
            m_ShowAllButton.LargeImage = iconProvider32.ShowAllIcon;
            m_GetLicenceButton.LargeImage = iconProvider32.GetLicenceIcon;
            m_ReturnLicenceButton.LargeImage = iconProvider32.ReturnLicenceIcon;

            IIconProvider iconProvider16 = IconProviderManager.Instance.GetIconProvider(theme, IconSizeEnum.IconSize_16);
            m_AddToDocumentButton.Image = iconProvider16.AddToDocumentIcon;
            m_ConvertToFamilyButton.Image = iconProvider16.ConvertToFamilyIcon;
            m_ExportTransformButton.Image = iconProvider16.ExportTransformIcon;
            m_ImportTransformButton.Image = iconProvider16.ImportTransformIcon;
            m_LinkMeshModelButton.Image = iconProvider16.LinkMeshModelIcon;
            m_ResetTransformButton.Image = iconProvider16.ResetTransformIcon;
            m_HideAllButton.Image = iconProvider16.HideAllIcon;
            m_ShowAllButton.Image = iconProvider16.ShowAllIcon;
            m_GetLicenceButton.Image = iconProvider16.GetLicenceIcon;
            m_ReturnLicenceButton.Image = iconProvider16.ReturnLicenceIcon;

            // ToggleDockingPanelVisibility button icon is dependent on whether panel is shown
            if (m_DockablePane != null && m_DockablePane.IsShown())
            {
                m_ToggleDockingPanelVisibilityButton.LargeImage = iconProvider32.HideDockingPanelIcon;
                m_ToggleDockingPanelVisibilityButton.Image = iconProvider16.HideDockingPanelIcon;
            }
            else
            {
                m_ToggleDockingPanelVisibilityButton.LargeImage = iconProvider32.ShowDockingPanelIcon;
                m_ToggleDockingPanelVisibilityButton.Image = iconProvider16.ShowDockingPanelIcon;
            }
        }

        /// <summary>
        /// The args are not inspected, so every kind of linked resource that opens raises the
        /// loading event.
        /// </summary>
        private void ControlledApplication_LinkedResourceOpening(object sender, LinkedResourceOpeningEventArgs e)
        {

            // Raise LoadCoordinationModelExternalEvent
            // Refer to _3_2016_ExternalEventsAPITips.doc for detailed information
            m_LoadCoordinationModelsEvent.Raise();

        }

        /// <summary>
        /// Revit API function to shutdown the application.  The framework will call this function when
        /// the application unloads.
        /// </summary>
        /// <param name="application">the host Revit application object</param>
        /// <returns>the result of the plug-in shutdown</returns>
        public Result OnShutdown(UIControlledApplication application)
        {
            // Cleared first, so static wrappers called while shutdown proceeds return their
            // defaults instead of reaching this instance.
            s_applicationInstance = null;

            // Unregister the necessary event handlers.

            application.ControlledApplication.DocumentOpened -= new EventHandler<Autodesk.Revit.DB.Events.DocumentOpenedEventArgs>(OnDocumentOpened);
            application.ControlledApplication.DocumentClosing -= new EventHandler<Autodesk.Revit.DB.Events.DocumentClosingEventArgs>(OnDocumentClosing);
            application.ControlledApplication.DocumentSavingAs -= new EventHandler<Autodesk.Revit.DB.Events.DocumentSavingAsEventArgs>(OnDocumentSavingAs);
            application.ViewActivated -= new EventHandler<Autodesk.Revit.UI.Events.ViewActivatedEventArgs>(OnApplicationViewActivated);

            m_BoundingBoxManager.TransformChanged -= new EventHandler<BoundingBoxManager.TransformChangedEventArgs>(OnBoundingBoxManager_TransformChanged);
            m_BoundingBoxManager.VisibilityChanged -= new EventHandler<BoundingBoxManager.VisibilityChangedEventArgs>(OnBoundingBoxManager_VisibilityChanged);
            m_BoundingBoxManager.BoundingBoxCollectionChanged -= new EventHandler<BoundingBoxManager.BoundingBoxCollectionChangedEventArgs>(OnBoundingBoxManager_BoundingBoxCollectionChanged);

            // The manager's updater is unregistered before the manager's own shutdown runs. The
            // result of that shutdown becomes the add-in's shutdown result.
            UpdaterRegistry.UnregisterUpdater(m_BoundingBoxManager.GetUpdaterId());

            AnalyticsManager.Instance.Shutdown();


            ModuleSecurity.Instance.LicenseChanged -= OnModuleSecurity_LicenseChanged;
            // Unsubscribes before terminating, so a change raised during termination does not
            // reach OnModuleSecurity_LicenseChanged.
            ModuleSecurity.Instance.TerminateLicense();

            return m_BoundingBoxManager.OnShutdown(application);
        }
        #endregion

        #region private
        /// <summary>
        /// Called when a Revit document is opened, tracksANY document opened
        /// </summary>
        /// <param name="Sender">The event source</param>
        /// <param name="args">the event arguments</param>
        private void OnDocumentOpened(Object sender, Autodesk.Revit.DB.Events.DocumentOpenedEventArgs args)
        {
            // Raise LoadCoordinationModelExternalEvent
            // Refer to _3_2016_ExternalEventsAPITips.doc for detailed information
            m_LoadCoordinationModelsEvent.Raise();

        }

        /// <summary>
        /// Called when a Revit document is about to be closed
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="args">The event arguments.</param>
        private void OnDocumentClosing(Object sender, Autodesk.Revit.DB.Events.DocumentClosingEventArgs args)
        {
            // The document's set is dropped and servers are rebuilt without analytics. A render
            // graph whose path is still linked in another open document is kept, because
            // rebuildServers keeps every path that any remaining set references.
            unregisterServers(args.Document);
        }

        /// <summary>
        /// Called when a Revit document's save as event has been triggered
        /// </summary>
        /// <param name="sender">Object raising the event</param>
        /// <param name="args">DocumentSavingAsEventArgs which include 'Document' object reference as well as path to file system</param>
        private void OnDocumentSavingAs(Object sender, DocumentSavingAsEventArgs e)
        {
            // Hands the target path of the save-as to the bounding box manager together with the
            // document that is about to be saved under it.
            m_BoundingBoxManager.UpdateRelativePaths(e.Document, e.PathName);
        }

        /// <summary>
        /// Called whenever a Revit view is activated
        /// </summary>
        /// <param name="sender">Object raising the event</param>
        /// <param name="args">ViewActivatedEventArgs which includes the previous and the newly activated UIViews</param>
        private void OnApplicationViewActivated(Object sender, ViewActivatedEventArgs args)
        {
            // Only show the ribbon panel if it is not a family document
            if (m_RibbonPanel != null)
            {
                // Family documents get the panel hidden and disabled. Activating a view of a
                // project document reverses both settings.
                bool isFamily = args.Document.IsFamilyDocument;
                m_RibbonPanel.Visible = !isFamily;
                m_RibbonPanel.Enabled = !isFamily;
            }

            // Reveal the Docking Panel in response to view activation
            showDockingPanel(args.Document);
        }

        private void OnBoundingBoxManager_TransformChanged(object sender, BoundingBoxManager.TransformChangedEventArgs e)
        {
            // Moving a bounding box reaches the renderer here. The box's path selects the render
            // graph, the graph selects its server, and the server takes the new user transform for
            // that document. Returns quietly when either lookup misses.
            setUserTransform(e.Document, e.BoundingBox, e.UserTransform);
        }

        private void OnBoundingBoxManager_VisibilityChanged(object sender, BoundingBoxManager.VisibilityChangedEventArgs e)
        {
            // Visibility data is read back from the bounding box into the loaded graph for that
            // box's path. Boxes whose file has no loaded graph are ignored.
            String filePath = m_BoundingBoxManager.GetFilePath(e.BoundingBox);

            IRenderGraph renderGraph = null;
            m_RenderGraphs.TryGetValue(filePath, out renderGraph);

            if (renderGraph != null)
            {
                m_BoundingBoxManager.RestoreNodeVisibility(e.BoundingBox, renderGraph);
            }
        }

        private void OnBoundingBoxManager_BoundingBoxCollectionChanged(object sender, BoundingBoxManager.BoundingBoxCollectionChangedEventArgs e)
        {
            // Compares the manager's bounding box paths with the loaded graph paths in both
            // directions and raises the loading event once, on the first mismatch. Example: boxes
            // for a and b with a graph only for a raise from the first loop. A box for a with
            // graphs for a and c raises from the second loop. Equal sets raise nothing.
            ICollection<String> boundingBoxFilePaths = e.BoundingBoxes.Keys;
            ICollection<String> renderGraphFilePaths = m_RenderGraphs.Keys;

            foreach (String filePath in boundingBoxFilePaths)
            {
                if (!renderGraphFilePaths.Contains(filePath))
                {
                    // RenderGraph does not exist for this BoundingBox, so 
                    // update render graphs using the CoordinationModelSets

                    // Raise LoadCoordinationModelExternalEvent
                    // Refer to _3_2016_ExternalEventsAPITips.doc for detailed information
                    m_LoadCoordinationModelsEvent.Raise();

                    // Returning here skips the second loop, so one mismatch produces a single
                    // Raise.
                    return;
                }
            }

            foreach (String filePath in renderGraphFilePaths)
            {
                if (!boundingBoxFilePaths.Contains(filePath))
                {
                    // BoundingBox does not exist for this RenderGraph, so
                    // update render graphs using the CoordinationModelSets

                    // Raise LoadCoordinationModelExternalEvent
                    // Refer to _3_2016_ExternalEventsAPITips.doc for detailed information
                    m_LoadCoordinationModelsEvent.Raise();

                    break;
                }
            }
        }

        /// <summary>
        /// Builds the list in the set's enumeration order and includes only models whose path has a
        /// loaded graph. An unknown document or an empty set gives an empty list, never null. The
        /// static GetRenderGraphs, however, returns null when no instance exists.
        /// </summary>
        private List<IRenderGraph> getRenderGraphs(Document document)
        {
            List<IRenderGraph> renderGraphs = new List<IRenderGraph>();

            CoordinationModelSet coordinationModelSet = null;
            m_CoordinationModelSets.TryGetValue(document, out coordinationModelSet);

            if (coordinationModelSet == null)
            {
                return renderGraphs;
            }

            foreach (CoordinationModel coordinationModel in coordinationModelSet)
            {
                IRenderGraph renderGraph = null;
                m_RenderGraphs.TryGetValue(coordinationModel.FilePath, out renderGraph);

                if (renderGraph != null)
                {
                    renderGraphs.Add(renderGraph);
                }
            }

            return renderGraphs;
        }

        /// <summary>
        /// This method shows the dockable pane only when the document has loaded render graphs and the license is valid.
        /// </summary>
        /// <param name="document">The Revit document.</param>
        private void showDockingPanel(Document document)
        {
            // The page is not updated while the pane is missing either, so views activated before
            // the first link or restore leave the tree untouched.
            if (m_DockablePane == null || !m_DockablePane.IsValidObject)
            {
                return;
            }

            // The empty-layers preference is read on each call, so a changed setting takes effect
            // at the next view activation or tree update.
            bool showEmptyLayers = RegistryUtil.Instance.ShowEmptyLayers;
            List<IRenderGraph> renderGraphs = getRenderGraphs(document);
            m_CoordinationModelViewPage.SetDocument(document);
            m_CoordinationModelViewPage.SetRenderGraphs(renderGraphs, showEmptyLayers);

            // Example: a document with two loaded graphs and an invalid license sets
            // m_DockingPanelVisible to true but hides the pane. When the license becomes valid,
            // licenseActive reads the flag and shows the pane.
            bool showDockingPanel = (renderGraphs != null && renderGraphs.Count > 0);

            // Set a module level variable to reflect the desired visibility of the docking panel
            m_DockingPanelVisible = showDockingPanel;

            // The license is checked on each call rather than cached, so activating a view after
            // the license lapses hides the pane.
            bool licenseValid = ModuleSecurity.Instance.CheckLicenseIsValid();

            if (showDockingPanel && licenseValid)
            {
                // Hide/Show the docking panel as necessary
                m_DockablePane.Show();
                return;
            }

            m_DockablePane.Hide();
        }

        /// <summary>
        /// This method updates the tree view
        /// </summary>
        /// <param name="document">The Revit document.</param>
        private void updateTreeView(Document document)
        {
            // Performs the same page refresh as showDockingPanel without touching pane visibility
            // or m_DockingPanelVisible. It runs even when the pane has not been fetched.
            List<IRenderGraph> renderGraphs = getRenderGraphs(document);
            bool showEmptyLayers = RegistryUtil.Instance.ShowEmptyLayers;
            m_CoordinationModelViewPage.SetDocument(document);
            m_CoordinationModelViewPage.SetRenderGraphs(renderGraphs, showEmptyLayers);
        }

        /// <summary>
        /// This method unregisters servers for a Revit document.
        /// </summary>
        /// <param name="document">The Revit document.</param>
        private void unregisterServers(Document document)
        {
            // The coordination models for this document have been unloaded, so remove from the mapping
            m_CoordinationModelSets.Remove(document);

            // Ensure any old RenderGraphs are removed from scene 
            // and that any new RenderGraphs have been added to scene.
            rebuildServers(null, false);
        }

        private void registerDockablePane(UIControlledApplication application)
        {
            // Store the instance of the RenderGraphViewPage since it is needed when updating transforms
            m_CoordinationModelViewPage = new RenderGraphViewPage(UIThemeManager.CurrentTheme);
            m_DockablePaneId = new DockablePaneId(Guid.NewGuid());

            // Setup dockable pane
            application.RegisterDockablePane(m_DockablePaneId, Localization.ReCapMeshRevitApp_DockingPanel_Title, m_CoordinationModelViewPage);
        }

        private void setUserTransform(Document document, DirectShape boundingBox, Transform userTransform)
        {
            String filePath = m_BoundingBoxManager.GetFilePath(boundingBox);

            IRenderGraph renderGraph = null;
            m_RenderGraphs.TryGetValue(filePath, out renderGraph);

            if (renderGraph == null)
            {
                return;
            }

            ReCapMeshDirectContext3DServer server = null;
            m_Servers.TryGetValue(renderGraph, out server);

            if (server == null)
            {
                return;
            }

            server.SetUserTransform(document, userTransform);
        }

        /// <summary>
        /// This method updates the tree view.
        /// </summary>
        /// <param name="document">The Revit document.</param>
        internal static void UpdateTreeView(Document document)
        {
            if (s_applicationInstance == null)
            {
                return;
            }

            s_applicationInstance.updateTreeView(document);
        }

        /// <summary>
        /// This method determines whether a given DirectShape is a ReCap Mesh bounding box.
        /// </summary>
        /// <param name="directShape">The given DirectShape.</param>
        /// <returns>true if the given DirectShape is a ReCap Mesh bounding box. Otherwise, false.</returns>
        internal static bool IsReCapMeshBoundingBox(DirectShape directShape)
        {
            if (s_applicationInstance == null)
            {
                return false;
            }

            return s_applicationInstance.isReCapMeshBoundingBox(directShape);
        }

        private bool isReCapMeshBoundingBox(DirectShape directShape)
        {
            return m_BoundingBoxManager.IsReCapMeshBoundingBox(directShape);
        }

        /// <summary>
        /// The persist, reset, import, export and bounding-box wrappers all forward to
        /// BoundingBoxManager through a private instance method. Without an instance they do
        /// nothing or return null.
        /// </summary>
        internal static void PersistNodeVisibility(Document document, IRenderGraph renderGraph)
        {
            if (s_applicationInstance == null)
            {
                return;
            }

            s_applicationInstance.persistNodeVisibility(document, renderGraph);
        }

        private void persistNodeVisibility(Document document, IRenderGraph renderGraph)
        {
            m_BoundingBoxManager.PersistNodeVisibility(document, renderGraph);
        }

        internal static void AddLayerGeometryToDocument(Document document, IRenderGraph renderGraph, RcmrBuildingElementNode buildingElementNode, string revitCategory)
        {
            if (s_applicationInstance == null)
            {
                return;
            }

            s_applicationInstance.addLayerGeometryToDocument(document, renderGraph, buildingElementNode, revitCategory);
        }

        internal static void ResetBoundingBoxTransform(Document document, DirectShape directShape)
        {
            if (s_applicationInstance == null)
            {
                return;
            }

            s_applicationInstance.resetBoundingBoxTransform(document, directShape);
        }

        private void resetBoundingBoxTransform(Document document, DirectShape boundingBox)
        {
            m_BoundingBoxManager.ResetBoundingBoxTransform(document, boundingBox);
        }

        internal static void ImportBoundingBoxTransform(Document document, DirectShape boundingBox, String fileName)
        {
            if (s_applicationInstance == null)
            {
                return;
            }

            s_applicationInstance.importBoundingBoxTransform(document, boundingBox, fileName);
        }

        private void importBoundingBoxTransform(Document document, DirectShape boundingBox, String fileName)
        {
            m_BoundingBoxManager.ImportBoundingBoxTransform(document, boundingBox, fileName);
        }

        internal static void ExportBoundingBoxTransform(Document document, DirectShape boundingBox, string fileName)
        {
            if (s_applicationInstance == null)
            {
                return;
            }

            s_applicationInstance.exportBoundingBoxTransform(document, boundingBox, fileName);
        }

        private void exportBoundingBoxTransform(Document document, DirectShape boundingBox, string fileName)
        {
            m_BoundingBoxManager.ExportBoundingBoxTransform(document, boundingBox, fileName);
        }

        private void addLayerGeometryToDocument(Document document, IRenderGraph renderGraph, RcmrBuildingElementNode buildingElementNode, string revitCategory)
        {
            // Returns silently when the graph has no server, that is, when rebuildServers never
            // started one for it. The server's full transform for this document places the node's
            // geometry. Here it is passed to the handler, which runs at once.
            ReCapMeshDirectContext3DServer server = null;
            m_Servers.TryGetValue(renderGraph, out server);

            if (server == null)
            {
                return;
            }

            Transform fullTransform = server.GetFullTransform(document);

            m_InjectGeometryEventHandler.AddLayerGeometryToDocument(document, buildingElementNode, revitCategory, fullTransform);
        }

        /// <summary>
        /// Differs from addLayerGeometryToDocument in timing. This method queues the job and raises
        /// the inject event so the handler runs later. Both use the same full transform from the
        /// server.
        /// </summary>
        private void injectGeometryIntoDocument(Document document, IRenderGraph renderGraph, RcmrBuildingElementNode buildingElementNode, string revitCategory)
        {
            ReCapMeshDirectContext3DServer server = null;
            m_Servers.TryGetValue(renderGraph, out server);

            if (server == null)
            {
                return;
            }

            Transform fullTransform = server.GetFullTransform(document);

            m_InjectGeometryEventHandler.AddJobToQueue(document, buildingElementNode, revitCategory, fullTransform);
            m_InjectGeometryEvent.Raise();
        }

        internal static bool HasClassifiedCoordinationModel(Document document)
        {
            if (s_applicationInstance == null)
            {
                return false;
            }

            return s_applicationInstance.hasClassifiedCoordinationModel(document);
        }

        /// <summary>
        /// This method determines whether there exists a CoordinationModel in the CoordinationModelSet for a given document.
        /// </summary>
        /// <param name="document">The given Revit document.</param>
        /// <returns>true if there is a CoordinationModel in the CoordinationModelSet for the given document. Otherwise, false.</returns>
        internal static bool HasCoordinationModelSet(Document document)
        {
            if (s_applicationInstance == null)
            {
                return false;
            }

            return s_applicationInstance.hasCoordinationModelSet(document);
        }

        internal static CoordinationModelSet GetOrCreateCoordinationModelSet(Document document)
        {
            if (s_applicationInstance == null)
            {
                return null;
            }

            return s_applicationInstance.getOrCreateCoordinationModelSet(document);
        }

        /// <summary>
        /// This method sets the CoordinationModelSet for the Revit document.
        /// </summary>
        /// <param name="uiDocument">The Revit document.</param>
        /// <param name="coordinationModelSet">The CoordinationModelSet.</param>
        internal static void SetCoordinationModelSet(UIDocument uiDocument, CoordinationModelSet coordinationModelSet, Dictionary<String, String> relocatedFileMappings)
        {
            if (s_applicationInstance == null)
            {
                return;
            }

            s_applicationInstance.setCoordinationModelSet(uiDocument, coordinationModelSet, relocatedFileMappings);
        }

        /// <summary>
        /// This method restores the CoordinationModelSet for a Revit document.
        /// </summary>
        /// <param name="uiDocument">The Revit document.</param>
        internal static void RestoreCoordinationModelSet(UIDocument uiDocument)
        {
            if (s_applicationInstance == null)
            {
                return;
            }

            s_applicationInstance.restoreCoordinationModelSet(uiDocument);
        }

        /// <summary>
        /// This method gets all RenderGraphs for a Revit document.
        /// </summary>
        /// <param name="document">The Revit document.</param>
        /// <returns>A list of RenderGraph.</returns>
        internal static List<IRenderGraph> GetRenderGraphs(Document document)
        {
            if (s_applicationInstance == null)
            {
                return null;
            }

            return s_applicationInstance.getRenderGraphs(document);
        }

        /// <summary>
        /// Loaded means a render graph exists for the exact path string. A model whose file was
        /// missing or failed to load reports UnLoaded.
        /// </summary>
        internal static LoadedEnum IsLoaded(String filePath)
        {
            if (s_applicationInstance == null)
            {
                return LoadedEnum.UnLoaded;
            }

            return s_applicationInstance.isLoaded(filePath);
        }

        internal static void HideAll()
        {
            if (s_applicationInstance == null)
            {
                return;
            }

            s_applicationInstance.updateVisibility(false);
        }

        internal static void ShowAll()
        {
            if (s_applicationInstance == null)
            {
                return;
            }

            s_applicationInstance.updateVisibility(true);
        }

        internal static void ShowSettingsHelp(Document document)
        {
            if (s_applicationInstance == null)
            {
                return;
            }

            s_applicationInstance.showSettingsHelp(document);
        }

        internal static void ToggleDockingPanelVisibility()
        {
            if (s_applicationInstance == null)
            {
                return;
            }

            s_applicationInstance.toggleDockingPanelVisibility();
        }

        internal static Dictionary<String, DirectShape> GetAllDocumentBoundingBoxes(Document document)
        {
            if (s_applicationInstance == null)
            {
                return null;
            }

            return s_applicationInstance.getAllDocumentBoundingBoxes(document);
        }

        private Dictionary<String, DirectShape> getAllDocumentBoundingBoxes(Document document)
        {
            return m_BoundingBoxManager.GetAllDocumentBoundingBoxes(document);
        }

        /// <summary>
        /// Toggles the pane regardless of license state. The toggle button's icon and text follow
        /// through DockableFrameVisibilityChanged.
        /// </summary>
        private void toggleDockingPanelVisibility()
        {
            if (m_DockablePane == null || !m_DockablePane.IsValidObject)
            {
                return;
            }

            bool isShown = m_DockablePane.IsShown();
            if (isShown)
            {
                m_DockablePane.Hide();
            }
            else
            {
                m_DockablePane.Show();
            }
        }

        /// <summary>
        /// Launches the contextual help attached to m_SettingsButton. Does nothing when that button
        /// or its help is absent.
        /// </summary>
        private void showSettingsHelp(Document document)
        {
            if (m_SettingsButton == null)
            {
                return;
            }

            if (m_SettingsButton.GetContextualHelp() == null)
            {
                return;
            }

            m_SettingsButton.GetContextualHelp().Launch();
        }

        private LoadedEnum isLoaded(String filePath)
        {
            IRenderGraph graph = null;
            m_RenderGraphs.TryGetValue(filePath, out graph);

            if (graph != null)
            {
                return LoadedEnum.Loaded;
            }

            return LoadedEnum.UnLoaded;
        }

        /// <summary>
        /// A set that exists but is empty counts the same as no set.
        /// </summary>
        private bool hasCoordinationModelSet(Document document)
        {
            CoordinationModelSet coordinationModelSet = null;
            m_CoordinationModelSets.TryGetValue(document, out coordinationModelSet);

            return (coordinationModelSet != null && coordinationModelSet.Count > 0);
        }

        /// <summary>
        /// Counts only graphs that are RcmrRenderGraph instances with classified layers and returns
        /// at the first match. Returns false for unknown documents, empty sets, and models without
        /// a loaded graph.
        /// </summary>
        private bool hasClassifiedCoordinationModel(Document document)
        {
            CoordinationModelSet coordinationModelSet = null;
            m_CoordinationModelSets.TryGetValue(document, out coordinationModelSet);
            if (!(coordinationModelSet != null && coordinationModelSet.Count > 0))
            {
                return false;
            }

            foreach (CoordinationModel coordinationModel in coordinationModelSet)
            {
                IRenderGraph renderGraph = null;
                m_RenderGraphs.TryGetValue(coordinationModel.FilePath, out renderGraph);

                if (renderGraph != null)
                {
                    RcmrRenderGraph rcmrRenderGraph = renderGraph as RcmrRenderGraph;
                    if (rcmrRenderGraph != null && rcmrRenderGraph.HasClassifiedLayers)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Creates and stores an empty set when none exists, so the returned set is the instance
        /// tracked for the document and later changes to it are seen by rebuildServers.
        /// </summary>
        private CoordinationModelSet getOrCreateCoordinationModelSet(Document document)
        {
            CoordinationModelSet coordinationModelSet = null;
            m_CoordinationModelSets.TryGetValue(document, out coordinationModelSet);

            if (coordinationModelSet == null)
            {
                coordinationModelSet = new CoordinationModelSet();
                m_CoordinationModelSets[document] = coordinationModelSet;
            }

            return coordinationModelSet;
        }

        /// <summary>
        /// Without a view page there is nothing to update. Otherwise the page applies the
        /// visibility to all its nodes.
        /// </summary>
        private void updateVisibility(bool isVisible)
        {
            if (m_CoordinationModelViewPage == null)
            {
                return;
            }

            m_CoordinationModelViewPage.UpdateAllVisibilities(isVisible);
        }

        private void getDockablePane(UIDocument uiDocument)
        {
            // Fetched only once. A failed fetch leaves the field null, reports a crash, and lets
            // the next call try again. The visibility subscription is added only after a
            // successful fetch, so it is added at most once.
            if (m_DockablePane == null)
            {
                UIApplication uiApplication = uiDocument.Application;

                try
                {
                    m_DockablePane = uiApplication.GetDockablePane(m_DockablePaneId);
                    uiApplication.DockableFrameVisibilityChanged += UiApplication_DockableFrameVisibilityChanged;
                }
                catch (Autodesk.Revit.Exceptions.ArgumentException)
                {
                    m_DockablePane = null;

                    AnalyticsManager.Instance.OnCrash();
                }
            }
        }

        private void UiApplication_DockableFrameVisibilityChanged(object sender, DockableFrameVisibilityChangedEventArgs e)
        {
            // Events for other panes are ignored. Unlike SetRibbonButtonIcons, this also switches
            // the button text between the hide-panel and show-panel wording.
            if (e.PaneId == m_DockablePaneId)
            {
                UITheme theme = UIThemeManager.CurrentTheme;
                IIconProvider iconProvider32 = IconProviderManager.Instance.GetIconProvider(theme, IconSizeEnum.IconSize_32);
                IIconProvider iconProvider16 = IconProviderManager.Instance.GetIconProvider(theme, IconSizeEnum.IconSize_16);

                if (e.DockableFrameShown)
                {
                    m_ToggleDockingPanelVisibilityButton.LargeImage = iconProvider32.HideDockingPanelIcon;
                    m_ToggleDockingPanelVisibilityButton.Image = iconProvider16.HideDockingPanelIcon;
                    m_ToggleDockingPanelVisibilityButton.ItemText = Localization.ReCapMeshRevitApp_RibbonButton_HidePanel;
                }
                else
                {
                    m_ToggleDockingPanelVisibilityButton.LargeImage = iconProvider32.ShowDockingPanelIcon;
                    m_ToggleDockingPanelVisibilityButton.Image = iconProvider16.ShowDockingPanelIcon;
                    m_ToggleDockingPanelVisibilityButton.ItemText = Localization.ReCapMeshRevitApp_RibbonButton_ShowPanel;
                }
            }
        }

        /// <summary>
        /// Runs before the set is stored. For each model, a relocation mapping from old path to new
        /// path selects the box stored under the new path, and the old path goes into the returned
        /// set. Example: mapping a.rcmr to b.rcmr finds the box for b, removes any box still stored
        /// for a, then updates the box for b from the model, and a.rcmr is returned. Models with no
        /// box under the chosen path are skipped.
        /// </summary>
        private HashSet<String> persistCoordinationModelSet(UIDocument uiDocument, CoordinationModelSet coordinationModelSet, Dictionary<String, String> relocatedFileMappings)
        {
            HashSet<String> relocatedFilePaths = new HashSet<string>();

            foreach (CoordinationModel coordinationModel in coordinationModelSet)
            {
                String filePath;

                if (relocatedFileMappings.TryGetValue(coordinationModel.FilePath, out filePath))
                {
                    relocatedFilePaths.Add(coordinationModel.FilePath);
                }
                else
                {
                    filePath = coordinationModel.FilePath;
                }

                DirectShape boundingBox = m_BoundingBoxManager.GetDocumentBoundingBox(uiDocument.Document, filePath);

                if (boundingBox != null)
                {
                    if (filePath != coordinationModel.FilePath)
                    {
                        DirectShape oldBoundingBox = m_BoundingBoxManager.GetDocumentBoundingBox(uiDocument.Document, coordinationModel.FilePath);

                        if (oldBoundingBox != null)
                        {
                            // Remove the DirectShape related to this file path since it has been relocated to another location.
                            m_BoundingBoxManager.RemoveBoundingBox(uiDocument.Document, oldBoundingBox);
                        }
                    }

                    // FPP-6075 Files with nested render graphs when restored are missing relocated visibility info.
                    // FPP-5559 transform information was not being saved for some nested render graphs
                    m_BoundingBoxManager.UpdateBoundingBox(boundingBox, coordinationModel);
                }
            }

            return relocatedFilePaths;
        }

        private void setCoordinationModelSet(UIDocument uiDocument, CoordinationModelSet coordinationModelSet, Dictionary<String, String> relocatedFileMappings)
        {
            // FPP-6075 Files with nested render graphs when restored are missing relocated visibility info.
            // FPP-5559 transform information was not being saved for some nested render graphs
            // We need to update all the BoundingBoxes before rebuilding all the servers, 
            // because rebuilding the servers and their RenderGraphs also serializes and
            // persists the bounding boxes.
            HashSet<String> relocatedFilePaths = persistCoordinationModelSet(uiDocument, coordinationModelSet, relocatedFileMappings);

            Document document = uiDocument.Document;

            // Replaces any earlier set for the document. rebuildServers then works from every
            // document's set, so graphs used only by the replaced set are disposed.
            m_CoordinationModelSets[document] = coordinationModelSet;

            // Ensure any old RenderGraphs are removed from scene 
            // and that any new RenderGraphs have been added to scene.
            rebuildServers(relocatedFilePaths, true);

            // FBASE-402 Now backwards compatible with file:///\\\ to allow project based models to be shared in Assets
            // FPP-6075 Files with nested render graphs when restored are missing relocated visibility info.
            // FPP-5559 transform information was not being saved for some nested render graphs
            foreach (String filePath in relocatedFilePaths)
            {
                // Only relocated paths get their node visibility restored here. The lookup uses
                // the old paths collected by persistCoordinationModelSet, after the rebuild has
                // loaded the graphs.
                IRenderGraph renderGraph = null;
                m_RenderGraphs.TryGetValue(filePath, out renderGraph);

                if (renderGraph != null)
                {
                    m_BoundingBoxManager.RestoreNodeVisibility(document, renderGraph);
                }
            }

            List<IRenderGraph> renderGraphs = getRenderGraphs(document);

            // The memory checker receives only this document's graphs.
            RenderGraphMemoryUsageChecker renderGraphMemoryUsageChecker = new RenderGraphMemoryUsageChecker();
            renderGraphMemoryUsageChecker.limitMemoryUsage(renderGraphs);

            if (m_DockablePane == null)
            {
                getDockablePane(uiDocument);
            }

            // Refesh the treeview and showDockingPanel
            showDockingPanel(document);

            // Stored last. From here on, the license handlers and the scene-visibility handler can
            // redraw open views.
            m_UIApplication = uiDocument.Application;
        }

        private CoordinationModel restoreCoordinationModel(DirectShape boundingBox, UIDocument uiDocument)
        {
            return CoordinationModelPersistor.Instance.RestoreCoordinationModel(boundingBox);
        }

        /// <summary>
        /// Rebuilds the document's set entirely from the bounding boxes stored in it and replaces
        /// any set already tracked. A box whose model cannot be restored is left out. Because
        /// rebuildServers deletes boxes whose path has no model in the set, such a box is removed
        /// from the document during the rebuild, unless another restored model has that path.
        /// </summary>
        private void restoreCoordinationModelSet(UIDocument uiDocument)
        {
            if (uiDocument == null)
            {
                return;
            }

            Document document = uiDocument.Document;
            CoordinationModelSet coordinationModelSet = new CoordinationModelSet();

            foreach (KeyValuePair<String, DirectShape> entry in m_BoundingBoxManager.GetAllDocumentBoundingBoxes(document))
            {
                DirectShape boundingBox = entry.Value;
                CoordinationModel coordinationModel = restoreCoordinationModel(boundingBox, uiDocument);

                if (coordinationModel != null)
                {
                    coordinationModelSet.AddCoordinationModel(coordinationModel);
                }
            }

            m_CoordinationModelSets[document] = coordinationModelSet;

            // Ensure any old RenderGraphs are removed from scene 
            // and that any new RenderGraphs have been added to scene.
            rebuildServers(null, true);

            List<IRenderGraph> renderGraphs = getRenderGraphs(document);

            // FPP-6075 Files with nested render graphs when restored are missing relocated visibility info.
            // FPP-5559 transform information was not being saved for some nested render graphs
            foreach (IRenderGraph renderGraph in renderGraphs)
            {
                // Unlike setCoordinationModelSet, this restores visibility for every graph of the
                // document, after the rebuild has created the graphs.
                m_BoundingBoxManager.RestoreNodeVisibility(document, renderGraph);
            }

            RenderGraphMemoryUsageChecker renderGraphMemoryUsageChecker = new RenderGraphMemoryUsageChecker();
            renderGraphMemoryUsageChecker.limitMemoryUsage(renderGraphs);

            if (m_DockablePane == null)
            {
                getDockablePane(uiDocument);
            }

            showDockingPanel(document);

            // Also redraws all open views of this document, which setCoordinationModelSet does not
            // do.
            uiDocument.UpdateAllOpenViews();

            m_UIApplication = uiDocument.Application;
        }

        /// <summary>
        /// Every failure path shows a modal TaskDialog and returns null, so callers need only a
        /// null check. An I/O error shows the exception message. Any other exception thrown while
        /// constructing the graph shows a generic message with the path.
        /// </summary>
        private IRenderGraph loadRcmrRenderGraph(String filePath)
        {
            RcmrRenderGraph renderGraph;

            // FBASE-407 [Feature Request] ReCap Revit Plugin : Constrain Node Management Queue to a Max File Load Size 
            try
            {
                renderGraph = new RcmrRenderGraph(filePath);
            }
            catch (System.IO.IOException e)
            {
                TaskDialog.Show(Localization.ReCapMeshRevitApp_Load_Error_Title, e.Message);
                return null;
            }
            catch (Exception) // System.FormatException : Must specify valid information for parsing in the string.
            {
                TaskDialog.Show(Localization.ReCapMeshRevitApp_Load_Error_Title, String.Format(Localization.ReCapMeshRevitApp_Load_Error_1, filePath));
                return null;
            }

            // Check for errors
            if (renderGraph.SerialisationError != RevitPluginSerialisation.SerialisationErrorEnum.SError_NoError)
            {
                // We have an error, display it in a dialog for the user
                String error;

                // SError_FileVersion and SError_FormatVersion produce a message with
                // renderGraph.FileVersion and SoftwareVersion. Any other serialisation error falls
                // to the generic message with the path.
                switch (renderGraph.SerialisationError)
                {
                    // A file version or a record format newer than this reader's reports the file
                    // version alongside the software version.
                    case RevitPluginSerialisation.SerialisationErrorEnum.SError_FileVersion:
                    case RevitPluginSerialisation.SerialisationErrorEnum.SError_FormatVersion:
                        error = String.Format(Localization.ReCapMeshRevitApp_Load_Error_2, filePath, renderGraph.FileVersion, renderGraph.SoftwareVersion);
                        break;

                    default:
                        error = String.Format(Localization.ReCapMeshRevitApp_Load_Error_1, filePath);
                        break;
                }

                renderGraph = null;

                TaskDialog.Show(Localization.ReCapMeshRevitApp_Load_Error_Title, error);
            }

            return renderGraph;
        }

        /// <summary>
        /// This method rebuilds all the servers for this Revit plug-in based upon the CoordinationModelSet for each Revit document.
        /// </summary>
        /// <param name="relocatedFilePaths">The relocated file paths.</param>
        /// <param name="sendAnalytics">true to allow analytics to be sent for new and removed render graphs.</param>
        private void rebuildServers(HashSet<String> relocatedFilePaths, bool sendAnalytics)
        {
            // Gather all coordination models and build map from path to file type
            Dictionary<String, FileTypeEnum> coordinationModelFilePaths = new Dictionary<String, FileTypeEnum>();
            // Step one collects every linked path across all documents with its file type. A path
            // linked in two documents appears once, and if the types differ, the last document
            // enumerated wins.
            foreach (KeyValuePair<Document, CoordinationModelSet> entry in m_CoordinationModelSets)
            {
                // Revit Document object reference
                Document document = entry.Key;
                // Set of referenced coordination models
                CoordinationModelSet coordinationModelSet = entry.Value;
                
                foreach (CoordinationModel coordinationModel in coordinationModelSet)
                {
                    coordinationModelFilePaths[coordinationModel.FilePath] = coordinationModel.FileType;
                }
            }

            // Remove all of the RenderGraphs that are no longer needed
            HashSet<String> renderGraphsToRemove = new HashSet<string>();

            // Paths to remove are collected into renderGraphsToRemove and dropped after the loop,
            // because removing from m_RenderGraphs while enumerating it would throw
            // InvalidOperationException.
            foreach (KeyValuePair<String, IRenderGraph> entry in m_RenderGraphs)
            {
                String filePath = entry.Key;

                if (!coordinationModelFilePaths.ContainsKey(filePath))
                {
                    // The RenderGraph key is not present in the coordination model set, time to bin it.
                    IRenderGraph renderGraph = entry.Value;

                    // Remove the server from the scene, this deregisters the external service for direct context.
                    stopDirectContext3DServer(renderGraph);

                    // The server is stopped and the handler detached before Dispose, so a disposed
                    // graph is neither drawn nor able to raise events into this class.
                    renderGraph.SceneVisibilityChanged -= RenderGraph_SceneVisibilityChanged;
                    renderGraph.Dispose();

                    // Add the key to the list of renderGraphs to remove.
                    renderGraphsToRemove.Add(filePath);
                }
            }

            if (renderGraphsToRemove.Count > 0)
            {
                // Track a detach event for any removed models.
                foreach (string detachedFilePath in renderGraphsToRemove)
                {
                    // Remove it from the RenderGraphs map
                    m_RenderGraphs.Remove(detachedFilePath);

                    if (sendAnalytics)
                    {
                        try
                        {
                            AnalyticsWaypoint filePathWaypoint = new AnalyticsWaypoint(AnalyticsWaypoint.ComponentEnum.COMPONENT_RECAP_MESH_REVIT_PLUGIN, "ReCap.Revit.Mesh.Plugin.UnlinkModel");

                            // data_size is the file length in bytes, or 0 when the file no longer
                            // exists. Any failure while sending is swallowed so analytics cannot
                            // stop the rebuild.
                            long dataSize = 0;
                            FileInfo fileInfo = new FileInfo(detachedFilePath);
                            if (fileInfo.Exists)
                            {
                                dataSize = fileInfo.Length;
                            }

                            filePathWaypoint.setAttribute("data_size", dataSize.ToString());
                            filePathWaypoint.send();
                        }
                        catch
                        {
                            //Ignore all analytics errors.
                        }
                    }
                }

                //Force Garbage Collection after unlinking models
                System.GC.Collect();
            }

            // Now process all the Coordination Models and add any required RenderGraphs if they don't already exist.
            foreach (KeyValuePair<String, FileTypeEnum> entry in coordinationModelFilePaths)
            {
                String filePath = entry.Key;
                FileTypeEnum fileType = entry.Value;

                // Graphs already loaded are reused, so a rebuild loads only paths new to every
                // document. A file missing on disk gets no graph, no analytics and no server, and
                // its models count as unloaded.
                if (!m_RenderGraphs.ContainsKey(filePath))
                {
                    // We do not have a RenderGraph for this coordination model, so build one
                    FileInfo fileInfo = new FileInfo(filePath);

                    if (fileInfo.Exists)
                    {
                        IRenderGraph renderGraph = null;

                        switch (fileType)
                        {
                            case FileTypeEnum.Prf:
                            case FileTypeEnum.Pxf:
                            case FileTypeEnum.Rcmr:
                                // Prf, Pxf and Rcmr files all load through loadRcmrRenderGraph.
                                renderGraph = loadRcmrRenderGraph(filePath);
                                break;

                            // File types other than Prf, Pxf and Rcmr get no
                            // render graph. A link analytics event is still sent for them when
                            // sendAnalytics is true.
                            default:
                                break;
                        }

                        if (sendAnalytics)
                        {
                            try
                            {
                                // A path in relocatedFilePaths is reported as a relink and any
                                // other path as a link. With a null set every load is a link. The
                                // event is sent even when loading failed, because only the file's
                                // existence was checked.
                                String eventName = relocatedFilePaths != null && relocatedFilePaths.Contains(filePath) == true ? "ReCap.Revit.Mesh.Plugin.RelinkModel" : "ReCap.Revit.Mesh.Plugin.LinkModel";
                                AnalyticsWaypoint filePathWaypoint = new AnalyticsWaypoint(AnalyticsWaypoint.ComponentEnum.COMPONENT_RECAP_MESH_REVIT_PLUGIN, eventName);

                                filePathWaypoint.setAttribute("data_size", fileInfo.Length.ToString());
                                filePathWaypoint.send();
                            }
                            catch
                            {
                                //Ignore all analytics errors.
                            }
                        }

                        // A failed load leaves the path out of m_RenderGraphs, so the next rebuild
                        // tries to load it again. A loaded graph gets its server before the
                        // per-document pass below looks the server up.
                        if (renderGraph != null)
                        {
                            // Subscribe to the scene visibility changed event and persist visibility state
                            renderGraph.SceneVisibilityChanged += RenderGraph_SceneVisibilityChanged;
                            // Start the direct context service
                            startDirectContext3DServer(renderGraph);
                            // FBASE-402 Now backwards compatible with file:///\\\ to allow project based models to be shared in Assets
                            // Initialize the RenderGraphs Map with the handled render graph object reference
                            m_RenderGraphs[filePath] = renderGraph;
                        }
                    }
                }
            }

            // Calculate the scene bounding boxes for each document
            foreach (KeyValuePair<Document, CoordinationModelSet> coordinationModelSetPair in m_CoordinationModelSets)
            {
                // Revit document handle
                Document document = coordinationModelSetPair.Key;
                // Set of referenced coordination models
                CoordinationModelSet coordinationModelSet = coordinationModelSetPair.Value;

                // The set contains 0 models
                if (coordinationModelSet.Count == 0)
                {
                    // An empty set keeps whatever bounds it had before, because the assignment
                    // below is skipped.
                    continue;
                }

                XYZ minScenePoint = null;
                XYZ maxScenePoint = null;

                foreach (CoordinationModel coordinationModel in coordinationModelSet)
                {
                    // We are only concerned with models that have a shared location with the parent
                    if (coordinationModel.Positioning != PositioningEnum.BySharedCoordinates)
                    {
                        // Models placed other than by shared coordinates do not contribute to the
                        // document's scene bounds.
                        continue;
                    }

                    String filePath = coordinationModel.FilePath;

                    IRenderGraph renderGraph = null;
                    m_RenderGraphs.TryGetValue(filePath, out renderGraph);

                    if (renderGraph != null)
                    {
                        XYZ sceneOffset = renderGraph.SceneOffset;
                        Outline outline = renderGraph.Outline;

                        // The scene bounds are the union of each shared-coordinate graph's outline
                        // shifted by its scene offset. Example: offset (10,0,0) with outline
                        // (0,0,0)-(5,5,5) gives (10,0,0)-(15,5,5). A second graph at offset
                        // (0,0,0) with outline (-2,1,0)-(4,3,8) makes the union (-2,0,0)-(15,5,8).
                        XYZ minPoint = sceneOffset + outline.MinimumPoint;
                        XYZ maxPoint = sceneOffset + outline.MaximumPoint;

                        // Update the min point
                        if (minScenePoint == null)
                        {
                            minScenePoint = minPoint;
                        }
                        else
                        {
                            double x = minPoint.X < minScenePoint.X ? minPoint.X : minScenePoint.X;
                            double y = minPoint.Y < minScenePoint.Y ? minPoint.Y : minScenePoint.Y;
                            double z = minPoint.Z < minScenePoint.Z ? minPoint.Z : minScenePoint.Z;
                            minScenePoint = new XYZ(x, y, z);
                        }

                        // Update the max point
                        if (maxScenePoint == null)
                        {
                            maxScenePoint = maxPoint;
                        }
                        else
                        {
                            double x = maxPoint.X > maxScenePoint.X ? maxPoint.X : maxScenePoint.X;
                            double y = maxPoint.Y > maxScenePoint.Y ? maxPoint.Y : maxScenePoint.Y;
                            double z = maxPoint.Z > maxScenePoint.Z ? maxPoint.Z : maxScenePoint.Z;
                            maxScenePoint = new XYZ(x, y, z);
                        }
                    }
                }

                // When no model uses shared coordinates, or none of those is loaded, both bounds
                // are set to null.
                coordinationModelSet.LowerBound = minScenePoint;
                coordinationModelSet.UpperBound = maxScenePoint;
            }

            // We need to clear the all of the Document Properties so that we can set them correctly again
            // while processing the scene bounding boxes.
            foreach (KeyValuePair<IRenderGraph, ReCapMeshDirectContext3DServer> entry in m_Servers)
            {
                ReCapMeshDirectContext3DServer server = entry.Value;
                // Every server's per-document properties are cleared first because one server can
                // serve several documents. Adding them back document by document below leaves only
                // current links.
                server.ClearAllDocumentProperties();
            }

            // Create a bounding box for each coordination model and add it and its properties
            // to the direct context servers so that they are rendered within Revit
            foreach (KeyValuePair<Document, CoordinationModelSet> coordinationModelSetPair in m_CoordinationModelSets)
            {
                Document document = coordinationModelSetPair.Key;
                CoordinationModelSet coordinationModelSet = coordinationModelSetPair.Value;
                // uniqueBoundingBoxes starts as every box the manager finds in the document. Each
                // path handled below is taken out of it, so whatever remains afterwards has no
                // model in the set.
                Dictionary<String, DirectShape> uniqueBoundingBoxes = m_BoundingBoxManager.GetAllDocumentBoundingBoxes(document);

                foreach (CoordinationModel coordinationModel in coordinationModelSet)
                {
                    // Each model gets its own properties object carrying its positioning and the
                    // bounds computed above for the whole document, so all models in a document
                    // share the same bounds.
                    DocumentProperties documentProperties = new DocumentProperties();
                    documentProperties.Positioning = coordinationModel.Positioning;
                    documentProperties.LowerBound = coordinationModelSet.LowerBound;
                    documentProperties.UpperBound = coordinationModelSet.UpperBound;

                    String filePath = coordinationModel.FilePath;

                    DirectShape boundingBox = null;
                    uniqueBoundingBoxes.TryGetValue(filePath, out boundingBox);

                    IRenderGraph renderGraph = null;
                    m_RenderGraphs.TryGetValue(filePath, out renderGraph);

                    // A model with no loaded graph, or with no server, keeps its existing box
                    // because it is taken out of the removal list. It receives no properties, box
                    // update or transform.
                    if (renderGraph == null)
                    {
                        if (boundingBox != null)
                        {
                            uniqueBoundingBoxes.Remove(filePath);
                        }

                        continue;
                    }

                    ReCapMeshDirectContext3DServer server = null;
                    m_Servers.TryGetValue(renderGraph, out server);

                    if (server == null)
                    {
                        if (boundingBox != null)
                        {
                            uniqueBoundingBoxes.Remove(filePath);
                        }

                        continue;
                    }

                    server.AddDocumentProperties(document, documentProperties);

                    // Newly created boxes were never in uniqueBoundingBoxes, so only existing
                    // boxes need taking out of it.
                    OrientedBoundingBox orientedBoundingBox = server.GetInitialBoundingBox(document);

                    if (boundingBox == null)
                    {
                        boundingBox = m_BoundingBoxManager.CreateBoundingBox(document, coordinationModel, orientedBoundingBox);
                    }
                    else
                    {
                        m_BoundingBoxManager.UpdateBoundingBoxOutline(document, boundingBox, orientedBoundingBox);
                        uniqueBoundingBoxes.Remove(filePath);
                    }

                    // The user transform is always read from the box, whether new or existing, so
                    // the server draws the model where the box has been placed.
                    Transform boundingBoxUserTransform = m_BoundingBoxManager.GetUserTransform(boundingBox);
                    server.SetUserTransform(document, boundingBoxUserTransform);
                }

                foreach (KeyValuePair<String, DirectShape> entry in uniqueBoundingBoxes)
                {
                    DirectShape boundingBox = entry.Value;
                    // Boxes left over belong to paths no longer linked in this document, and they
                    // are deleted.
                    m_BoundingBoxManager.RemoveBoundingBox(document, boundingBox);
                }
            }
        }

        void RenderGraph_SceneVisibilityChanged(object sender, SceneVisibilityChangedEventArgs e)
        {
            // The external event is raised only when AddJobToQueue returns true. Open views are
            // redrawn in every case once m_UIApplication is known.
            if (m_PersistNodeVisibilityEventHandler.AddJobToQueue(e.RenderGraph) == true)
            {
                m_PersistNodeVisibilityEvent.Raise();
            }

            if (m_UIApplication != null &&
                m_UIApplication.IsValidObject &&
                m_UIApplication.ActiveUIDocument != null)
            {
                m_UIApplication.ActiveUIDocument.UpdateAllOpenViews();
            }
        }

        private void startDirectContext3DServer(IRenderGraph renderGraph)
        {
            // Adds the new server's id to the ids already active, so other DirectContext3D servers
            // stay active. AddServer registers the server before SetActiveServers names it among
            // the active ones. The server is then tracked against its graph.
            ReCapMeshDirectContext3DServer server = new ReCapMeshDirectContext3DServer(renderGraph);
            MultiServerService multiServerService = ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.DirectContext3DService) as MultiServerService;
            IList<Guid> activeServerIds = multiServerService.GetActiveServerIds();
            activeServerIds.Add(server.GetServerId());
            multiServerService.AddServer(server);
            multiServerService.SetActiveServers(activeServerIds);
            m_Servers[renderGraph] = server;
        }

        private void stopDirectContext3DServer(IRenderGraph renderGraph)
        {
            MultiServerService multiServerService = ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.DirectContext3DService) as MultiServerService;
            IList<Guid> activeServerIds = multiServerService.GetActiveServerIds();

            ReCapMeshDirectContext3DServer server = m_Servers[renderGraph];

            if (server == null)
            {
                return;
            }

            activeServerIds.Remove(server.GetServerId());
            multiServerService.RemoveServer(server.GetServerId());

            // The server is removed from the service and its map entry dropped. The graph itself
            // is disposed by the caller.
            m_Servers.Remove(renderGraph);
        }

        private void setupRibbon(UIControlledApplication application)
        {
            RibbonPanel ribbonPanel = null;

            // Tab creation fails, for example, when a tab of this name already exists. The catch
            // then uses the single-argument CreateRibbonPanel, which places a panel named by the
            // tab constant on the Add-Ins tab.
            try
            {
                application.CreateRibbonTab(RECAP_TABNAME);
                ribbonPanel = application.CreateRibbonPanel(RECAP_TABNAME, RECAP_PANELNAME);
            }
            catch (Exception)
            {
                ribbonPanel = application.CreateRibbonPanel(RECAP_TABNAME);
            }

            m_RibbonPanel = ribbonPanel;

            // The call order sets the ribbon layout: link, show and hide all, the transform tools,
            // the pane toggle, add to document, convert to family, then the license buttons and a
            // hidden refresh-view button. Separators group them.
            setupLinkButton(ribbonPanel);
            ribbonPanel.AddSeparator();
            setupShowAllButton(ribbonPanel);
            setupHideAllButton(ribbonPanel);
            ribbonPanel.AddSeparator();
            setupResetTransformButton(ribbonPanel);
            setupImportTransformButton(ribbonPanel);
            setupExportTransformButton(ribbonPanel);
            ribbonPanel.AddSeparator();
            setupToggleDockingPanelVisibilityButton(ribbonPanel);
            ribbonPanel.AddSeparator();
            setupAddToDocumentButton(ribbonPanel);
            ribbonPanel.AddSeparator();
            setupConvertToFamilyButton(ribbonPanel);
            ribbonPanel.AddSeparator();
            setupGetLicenceButton(ribbonPanel);
            setupReturnLicenceButton(ribbonPanel);
            setupRefreshViewButton(ribbonPanel);
        }

        /// <summary>
        /// Each setup method follows one pattern. PushButtonData takes an internal name, the
        /// localized text, this assembly's path and the full class name of the command to run. Then
        /// AvailabilityClassName names the class that decides when the button is enabled, and a
        /// tooltip and contextual help are added. The button is kept in its field for later enable,
        /// icon and visibility changes.
        /// </summary>
        private void setupGetLicenceButton(RibbonPanel panel)
        {
            String AssemblyLocation = Assembly.GetExecutingAssembly().Location;
            var getLicenceButtonData = new PushButtonData("GetLicence", Localization.ReCapMeshRevitApp_RibbonButton_GetLicense, AssemblyLocation, "Autodesk.TeldeVan.Excalibur.GetLicenceCommand");

            PushButton getLicenceButton = panel.AddItem(getLicenceButtonData) as PushButton;
            getLicenceButton.AvailabilityClassName = "Autodesk.TeldeVan.Excalibur.GetLicenceCommand";
            getLicenceButton.ToolTip = Localization.ReCapMeshRevitApp_RibbonButton_GetLicense_Tooltip;

            ContextualHelp contextGetLicense = new ContextualHelp(ContextualHelpType.Url, RECAP_CONTEXTUAL_HELP_GET_LICENSE_URL);
            getLicenceButton.SetContextualHelp(contextGetLicense);

            m_GetLicenceButton = getLicenceButton;
        }

        private void setupReturnLicenceButton(RibbonPanel panel)
        {
            String AssemblyLocation = Assembly.GetExecutingAssembly().Location;
            var returnLicenceButtonData = new PushButtonData("ReturnLicence", Localization.ReCapMeshRevitApp_RibbonButton_ReturnLicense, AssemblyLocation, "Autodesk.TeldeVan.Excalibur.ReturnLicenceCommand");

            PushButton returnLicenceButton = panel.AddItem(returnLicenceButtonData) as PushButton;
            returnLicenceButton.AvailabilityClassName = "Autodesk.TeldeVan.Excalibur.ReturnLicenceCommand";
            returnLicenceButton.ToolTip = Localization.ReCapMeshRevitApp_RibbonButton_ReturnLicense_Tooltip;

            ContextualHelp contextReturnLicense = new ContextualHelp(ContextualHelpType.Url, RECAP_CONTEXTUAL_HELP_RETURN_LICENSE_URL);
            returnLicenceButton.SetContextualHelp(contextReturnLicense);

            //By default button is hidden 
            returnLicenceButton.Visible = false;

            // Hidden at creation. licenseActive and licenseInactive do not change its visibility.
            m_ReturnLicenceButton = returnLicenceButton;
        }

        private void setupToggleDockingPanelVisibilityButton(RibbonPanel panel)
        {
            String AssemblyLocation = Assembly.GetExecutingAssembly().Location;
            // Starts with the show-panel text. UiApplication_DockableFrameVisibilityChanged
            // switches the text later.
            var toggleDockingPanelVisibilityButtonData = new PushButtonData("ToggleDockingPanelVisibility", Localization.ReCapMeshRevitApp_RibbonButton_ShowPanel, AssemblyLocation, "Autodesk.TeldeVan.Excalibur.ToggleDockingPanelVisibilityCommand");

            PushButton toggleDockingPanelVisibilityButton = panel.AddItem(toggleDockingPanelVisibilityButtonData) as PushButton;
            toggleDockingPanelVisibilityButton.AvailabilityClassName = "Autodesk.TeldeVan.Excalibur.ToggleDockingPanelVisibilityCommand";
            toggleDockingPanelVisibilityButton.ToolTip = Localization.ReCapMeshRevitApp_RibbonButton_TogglePanel_Tooltip;

            ContextualHelp contextTogglePanelVisibility = new ContextualHelp(ContextualHelpType.Url, RECAP_CONTEXTUAL_HELP_TOGGLE_DOCKING_PANEL_VISIBILITY_URL);
            toggleDockingPanelVisibilityButton.SetContextualHelp(contextTogglePanelVisibility);

            m_ToggleDockingPanelVisibilityButton = toggleDockingPanelVisibilityButton;
        }

        private void setupConvertToFamilyButton(RibbonPanel panel)
        {
            String AssemblyLocation = Assembly.GetExecutingAssembly().Location;
            var convertToFamilyButtonData = new PushButtonData("ConvertToFamily", Localization.ReCapMeshRevitApp_RibbonButton_ConvertToFamily, AssemblyLocation, "Autodesk.TeldeVan.Excalibur.ConvertToFamilyCommand");

            PushButton convertToFamilyButton = panel.AddItem(convertToFamilyButtonData) as PushButton;
            convertToFamilyButton.AvailabilityClassName = "Autodesk.TeldeVan.Excalibur.ConvertToFamilyCommand";
            convertToFamilyButton.ToolTip = Localization.ReCapMeshRevitApp_RibbonButton_ConvertToFamily_Tooltip;

            ContextualHelp contextConvertToFamily = new ContextualHelp(ContextualHelpType.Url, RECAP_CONTEXTUAL_HELP_PROMOTE_TO_FAMILY_URL);
            convertToFamilyButton.SetContextualHelp(contextConvertToFamily);

            m_ConvertToFamilyButton = convertToFamilyButton;
        }

        private void setupResetTransformButton(RibbonPanel panel)
        {
            String AssemblyLocation = Assembly.GetExecutingAssembly().Location;
            var resetTransformButtonData = new PushButtonData("ResetTransform", Localization.ReCapMeshRevitApp_RibbonButton_ResetTransform, AssemblyLocation, "Autodesk.TeldeVan.Excalibur.ResetTransformCommand");

            PushButton resetTransformButton = panel.AddItem(resetTransformButtonData) as PushButton;
            resetTransformButton.AvailabilityClassName = "Autodesk.TeldeVan.Excalibur.ResetTransformCommand";
            resetTransformButton.ToolTip = Localization.ReCapMeshRevitApp_RibbonButton_ResetTransform_Tooltip;

            ContextualHelp contextResetTransform = new ContextualHelp(ContextualHelpType.Url, RECAP_CONTEXTUAL_HELP_RESET_TRANSFORM_URL);
            resetTransformButton.SetContextualHelp(contextResetTransform);

            m_ResetTransformButton = resetTransformButton;
        }

        private void setupImportTransformButton(RibbonPanel panel)
        {
            String AssemblyLocation = Assembly.GetExecutingAssembly().Location;
            var importTransformButtonData = new PushButtonData("ImportTransform", Localization.ReCapMeshRevitApp_RibbonButton_ImportTransform, AssemblyLocation, "Autodesk.TeldeVan.Excalibur.ImportTransformCommand");

            PushButton importTransformButton = panel.AddItem(importTransformButtonData) as PushButton;
            importTransformButton.AvailabilityClassName = "Autodesk.TeldeVan.Excalibur.ImportTransformCommand";
            importTransformButton.ToolTip = Localization.ReCapMeshRevitApp_RibbonButton_ImportTransform_Tooltip;

            ContextualHelp contextImportTransform = new ContextualHelp(ContextualHelpType.Url, RECAP_CONTEXTUAL_HELP_IMPORT_TRANSFORM_URL);
            importTransformButton.SetContextualHelp(contextImportTransform);

            m_ImportTransformButton = importTransformButton;
        }

        private void setupExportTransformButton(RibbonPanel panel)
        {
            String AssemblyLocation = Assembly.GetExecutingAssembly().Location;
            var exportTransformButtonData = new PushButtonData("ExportTransform", Localization.ReCapMeshRevitApp_RibbonButton_ExportTransform, AssemblyLocation, "Autodesk.TeldeVan.Excalibur.ExportTransformCommand");

            PushButton exportTransformButton = panel.AddItem(exportTransformButtonData) as PushButton;
            exportTransformButton.AvailabilityClassName = "Autodesk.TeldeVan.Excalibur.ExportTransformCommand";
            exportTransformButton.ToolTip = Localization.ReCapMeshRevitApp_RibbonButton_ExportTransform_Tooltip;

            ContextualHelp contextExportTransform = new ContextualHelp(ContextualHelpType.Url, RECAP_CONTEXTUAL_HELP_EXPORT_TRANSFORM_URL);
            exportTransformButton.SetContextualHelp(contextExportTransform);

            m_ExportTransformButton = exportTransformButton;
        }

        private void setupSettingsButton(RibbonPanel panel)
        {
            String AssemblyLocation = Assembly.GetExecutingAssembly().Location;
            var settingsButtonData = new PushButtonData("Settings", Localization.ReCapMeshRevitApp_RibbonButton_Settings, AssemblyLocation, "Autodesk.TeldeVan.Excalibur.SettingsCommand");

            PushButton settingsButton = panel.AddItem(settingsButtonData) as PushButton;
            // No AvailabilityClassName is set, so the button's availability follows the host's
            // default rules.
            settingsButton.ToolTip = Localization.ReCapMeshRevitApp_RibbonButton_Settings_Tooltip;

            ContextualHelp contextSettings = new ContextualHelp(ContextualHelpType.Url, RECAP_CONTEXTUAL_HELP_SETTINGS_URL);
            settingsButton.SetContextualHelp(contextSettings);

            // Kept for showSettingsHelp, which launches this button's contextual help.
            m_SettingsButton = settingsButton;
        }

        private void setupAddToDocumentButton(RibbonPanel panel)
        {
            String AssemblyLocation = Assembly.GetExecutingAssembly().Location;
            var addToDocumentButtonData = new PushButtonData("AddToDocument", Localization.ReCapMeshRevitApp_RibbonButton_AddToDocument, AssemblyLocation, "Autodesk.TeldeVan.Excalibur.AddToDocumentCommand");

            PushButton addToDocumentButton = panel.AddItem(addToDocumentButtonData) as PushButton;
            addToDocumentButton.AvailabilityClassName = "Autodesk.TeldeVan.Excalibur.AddToDocumentCommand";
            addToDocumentButton.ToolTip = Localization.ReCapMeshRevitApp_RibbonButton_AddToDocument_Tooltip;
            ContextualHelp contextAddtoDoc = new ContextualHelp(ContextualHelpType.Url, RECAP_CONTEXTUAL_HELP_ADD_TO_DOC_URL);
            addToDocumentButton.SetContextualHelp(contextAddtoDoc);

            m_AddToDocumentButton = addToDocumentButton;
        }

        private void setupLinkButton(RibbonPanel panel)
        {
            String AssemblyLocation = Assembly.GetExecutingAssembly().Location;
            var linkButtonData = new PushButtonData("Link", Localization.ReCapMeshRevitApp_RibbonButton_Link, AssemblyLocation, "Autodesk.TeldeVan.Excalibur.CoordinationModelCommand");

            PushButton linkButton = panel.AddItem(linkButtonData) as PushButton;
            // The link button also sets no availability class, but licenseInactive still disables
            // it.
            linkButton.ToolTip = Localization.ReCapMeshRevitApp_RibbonButton_Link_Tooltip;
            ContextualHelp contextLink = new ContextualHelp(ContextualHelpType.Url, RECAP_CONTEXTUAL_HELP_LINK_URL);
            linkButton.SetContextualHelp(contextLink);

            m_LinkMeshModelButton = linkButton;
        }

        private void setupRefreshViewButton(RibbonPanel panel)
        {
            String AssemblyLocation = Assembly.GetExecutingAssembly().Location;
            var refreshViewButtonData = new PushButtonData(REFRESH_VIEW_COMMANDNAME, Localization.ReCapMeshRevitApp_RibbonButton_RefreshView, AssemblyLocation, "Autodesk.TeldeVan.Excalibur.RefreshViewCommand");

            PushButton refreshViewButton = panel.AddItem(refreshViewButtonData) as PushButton;
            refreshViewButton.AvailabilityClassName = "Autodesk.TeldeVan.Excalibur.RefreshViewCommand";
            refreshViewButton.ToolTip = Localization.ReCapMeshRevitApp_RibbonButton_RefreshView_Tooltip;
            // Hidden and not stored in a field, so no other code in this class changes it.
            refreshViewButton.Visible = false;
        }
        private void setupShowAllButton(RibbonPanel panel)
        {
            String AssemblyLocation = Assembly.GetExecutingAssembly().Location;
            var showAllButtonData = new PushButtonData("showAll", Localization.ReCapMeshRevitApp_RibbonButton_ShowAll, AssemblyLocation, "Autodesk.TeldeVan.Excalibur.ShowAllCommand");

            PushButton showAllButton = panel.AddItem(showAllButtonData) as PushButton;
            showAllButton.AvailabilityClassName = "Autodesk.TeldeVan.Excalibur.ShowAllCommand";
            showAllButton.ToolTip = Localization.ReCapMeshRevitApp_RibbonButton_ShowAll_Tooltip;
            ContextualHelp contextShowAll = new ContextualHelp(ContextualHelpType.Url, RECAP_CONTEXTUAL_HELP_SHOW_ALL_URL);
            showAllButton.SetContextualHelp(contextShowAll);

            m_ShowAllButton = showAllButton;
        }

        private void setupHideAllButton(RibbonPanel panel)
        {
            String AssemblyLocation = Assembly.GetExecutingAssembly().Location;
            var hideAllButtonData = new PushButtonData("hideAll", Localization.ReCapMeshRevitApp_RibbonButton_HideAll, AssemblyLocation, "Autodesk.TeldeVan.Excalibur.HideAllCommand");

            PushButton hideAllButton = panel.AddItem(hideAllButtonData) as PushButton;
            hideAllButton.AvailabilityClassName = "Autodesk.TeldeVan.Excalibur.HideAllCommand";
            hideAllButton.ToolTip = Localization.ReCapMeshRevitApp_RibbonButton_HideAll_Tooltip;
            ContextualHelp contextHideAll = new ContextualHelp(ContextualHelpType.Url, RECAP_CONTEXTUAL_HELP_HIDE_ALL_URL);
            hideAllButton.SetContextualHelp(contextHideAll);

            m_HideAllButton = hideAllButton;
        }
        #endregion
        #endregion
    }
}
