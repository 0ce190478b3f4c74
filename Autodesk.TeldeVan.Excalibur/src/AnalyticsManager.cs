/*
 * Acts as the one shared bridge between the plugins and the ADPDesktopSDKAPI usage-tracking
 * library. Startup opens an SDK session using the fixed product identity in AnalyticsVersion and
 * logs a session-start event. It then subscribes to the license manager's heartbeat, authorization
 * and license-change events and starts a one-minute timer for passive heartbeats. Every later call
 * (component events, crashes, heartbeats, license events) passes the stored session id, so Startup
 * has to succeed first. Shutdown or Dispose unhooks the handlers, stops and disposes the timer,
 * logs a session-end event and clears the id.
 */
using System;
using System.Timers;
using System.Collections.Generic;
using System.Linq;

// ADP/SDK Initialization

namespace Autodesk.TeldeVan.Excalibur
{
    using ADPDesktopSDK;
    using ADPDesktopSDK.Facets;

    // Used for collecting data from all Excalibur Plugins
    internal class AnalyticsManager : IDisposable
    {
        /// <summary>
        /// The instance is built on the first read of Instance. Lazy&lt;T&gt; in its default mode
        /// creates exactly one instance even when several threads read it at once, and the private
        /// constructor stops other code from making more.
        /// </summary>
        public static AnalyticsManager Instance
        {
            get
            {
                return lazy.Value;
            }
        }

        /// <summary>
        /// Once started, the timer ticks every HEART_BEAT_TIME ms (60000, one minute).
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so passive heartbeats can
        /// run at the same time as other calls on this class.
        /// </summary>
        private System.Timers.Timer machineHeartBeatTimer = new System.Timers.Timer(HEART_BEAT_TIME);
        private const int HEART_BEAT_TIME = 60000;
        /// <summary>
        /// The id is null until SDK initialization succeeds and becomes null again after Dispose,
        /// and both Startup and Dispose test it as their guard.
        /// </summary>
        private string m_SessionId;
        /// <summary>
        /// Counts calls to OnCrash, and the value before each increment is what gets sent to the
        /// SDK as the crash file count.
        /// </summary>
        private uint m_CrashCount;

        private static readonly System.Lazy<AnalyticsManager> lazy =
            new System.Lazy<AnalyticsManager>(() => new AnalyticsManager());

        private AnalyticsManager()
        {
        }

        public void Startup()
        {
            // A non-null session id means a session is already open, so a second Startup call does
            // nothing.
            if (m_SessionId == null)
            {
                Product product = new Product();
                product.ProductLineName = AnalyticsVersion.ProductLineName;
                product.ProductReleaseId = AnalyticsVersion.ProductReleaseId;
                product.ProductMasterId = AnalyticsVersion.ProductMasterId;
                product.ProductBuildId = AnalyticsVersion.ProductBuildId;
                product.ProductIdProvider = "upi2";
                product.ProductId = "";

                // Only a result of 0 counts as success; for any other value no start event,
                // handlers or timer are set up.
                int result = ADPDesktopSDKAPI.Initialize(product, out m_SessionId);

                if (result == 0)
                {
                    // Track the fact that the session has just started
                    Core core = new Core()
                    {
                        Type = Core.TypeEnum.EVENT_APPLICATION_ENVIRONMENT,
                        Scope = Core.ScopeEnum.EVENT_SCOPE_APPLICATION_ENVIRONMENT_USAGE
                    };

                    ADPDesktopSDKAPI.TrackEvent(m_SessionId, core);

                    // Hook up the event handlers
                    Licensing.LicenseManager.Instance().Heartbeat += new EventHandler<EventArgs>(AnalyticsManager_LicenseManagerHeartbeat);
                    Licensing.LicenseManager.Instance().BeforeAuthorize += new EventHandler<EventArgs>(AnalyticsManager_BeforeAuthorize);
                    Licensing.LicenseManager.Instance().AfterAuthorize += new EventHandler<EventArgs>(AnalyticsManager_AfterAuthorize);
                    Licensing.LicenseManager.Instance().LicenseChanged += new EventHandler<Licensing.LicenseChangedEventArgs>(AnalyticsManager_LicenseChanged);

                    startMachineHeartbeat();
                }
            }
        }

        private void startMachineHeartbeat()
        {
            machineHeartBeatTimer.Elapsed += new ElapsedEventHandler(MachineHeartBeatTimer_Elapsed);
            // AutoReset makes Elapsed repeat at every interval instead of firing once. Setting
            // Enabled to true and calling Start both start the timer.
            machineHeartBeatTimer.AutoReset = true;
            machineHeartBeatTimer.Enabled = true;
            machineHeartBeatTimer.Start();
        }

        private void stopMachineHeartbeat()
        {
            // Detaching the handler first means no passive heartbeat is sent from any Elapsed
            // raised after this point.
            machineHeartBeatTimer.Elapsed -= MachineHeartBeatTimer_Elapsed;
            machineHeartBeatTimer.Stop();
        }

        public void Shutdown()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Check to see if init succeeded
            if (m_SessionId != null)
            {
                // Un-hook event handlers
                Licensing.LicenseManager.Instance().Heartbeat -= new EventHandler<EventArgs>(AnalyticsManager_LicenseManagerHeartbeat);
                // Removing fresh delegate instances works because delegates compare equal by
                // target and method, so these match the ones added in Startup.
                Licensing.LicenseManager.Instance().BeforeAuthorize -= new EventHandler<EventArgs>(AnalyticsManager_BeforeAuthorize);
                Licensing.LicenseManager.Instance().AfterAuthorize -= new EventHandler<EventArgs>(AnalyticsManager_AfterAuthorize);
                Licensing.LicenseManager.Instance().LicenseChanged -= new EventHandler<Licensing.LicenseChangedEventArgs>(AnalyticsManager_LicenseChanged);

                // Stop this last so that we don't loose any data from the Dispose event
                stopMachineHeartbeat();
                // The session-end event below is tracked only after every heartbeat source has
                // been detached.
                machineHeartBeatTimer.Dispose();

                // Track when the session has ended
                Core core = new Core()
                {
                    Type = Core.TypeEnum.EVENT_APPLICATION_ENVIRONMENT,
                    Scope = Core.ScopeEnum.EVENT_SCOPE_APPLICATION_SESSION_USAGE
                };

                ADPDesktopSDKAPI.TrackEvent(m_SessionId, core);
                // Clearing the id makes a second Dispose or Shutdown a no-op.
                m_SessionId = null;
            }
        }

        /// <summary>
        /// Builds one component-usage event by setting the name and type on the Component facet,
        /// then copying each attribute and each optional metric in dictionary order. It returns the
        /// result code from TrackEvent unchanged.
        /// </summary>
        public int trackComponentEvent(string componentName, string componentType, Dictionary<string, string> attributesMap,
                                                                                    Dictionary<string, string> metricsMap = null)
        {
            Core core = new Core()
            {
                Type = Core.TypeEnum.EVENT_COMPONENT,
                Scope = Core.ScopeEnum.EVENT_SCOPE_APPLICATION_OFFERING_USAGE
            };

            Component component = core.Facet<Component>();
            component.ComponentName = componentName;
            component.ComponentType = componentType;

            // A null map is skipped, and an empty map adds nothing.
            if (attributesMap != null)
            {
                foreach (KeyValuePair<string, string> entry in attributesMap)
                {
                    component.SetComponentAttribute(entry.Key, entry.Value);
                }
            }

            if (metricsMap != null)
            {
                foreach (KeyValuePair<string, string> entry in metricsMap)
                {
                    component.SetComponentMetric(entry.Key, entry.Value);
                }
            }

            return ADPDesktopSDKAPI.TrackEvent(m_SessionId, core);
        }

        public void OnCrash()
        {
            // The increment happens after the read, so the first crash reports 0 and leaves the
            // counter at 1, the second reports 1, and so on.
            uint fileCount = m_CrashCount++;
            // No crash file is attached: the handle and size are zero and the name is null.
            long fileHandle = 0;
            long fileSize = 0;
            string fileName = null;
            ADPDesktopSDKAPI.OnCrash(m_SessionId, fileCount, fileHandle, fileSize, fileName);
        }

        void AnalyticsManager_LicenseManagerHeartbeat(object sender, EventArgs e)
        {
            // Heartbeats from the license manager are reported as ACTIVE, while timer ticks are
            // reported as PASSIVE.
            heartBeat(ADPDesktopSDKAPI.HeartBeatType.ACTIVE_HEARTBEAT);
        }

        void MachineHeartBeatTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            heartBeat(ADPDesktopSDKAPI.HeartBeatType.PASSIVE_HEARTBEAT);
        }

        /// <summary>
        /// The check relies on the enum ordering from PASSIVE_HEARTBEAT to ACTIVE_HEARTBEAT, and
        /// any value outside that range is dropped without calling the SDK.
        /// </summary>
        void heartBeat(ADPDesktopSDKAPI.HeartBeatType type)
        {
            // Check that the type is valid
            if (type < ADPDesktopSDKAPI.HeartBeatType.PASSIVE_HEARTBEAT || type > ADPDesktopSDKAPI.HeartBeatType.ACTIVE_HEARTBEAT)
                return;

            ADPDesktopSDKAPI.HeartBeat(m_SessionId, type);
        }

        /// <summary>
        /// This handler pairs with the one below: BeforeAuthorize opens a licensing flow and
        /// AfterAuthorize closes it, so each authorization attempt appears to the SDK as one
        /// START/STOP span.
        /// </summary>
        void AnalyticsManager_AfterAuthorize(object sender, EventArgs e)
        {
            ADPDesktopSDKAPI.UpdateLiFlow(ADPDesktopSDKAPI.LiFlowType.LI_FLOW_TYPE_STOP);
        }

        void AnalyticsManager_BeforeAuthorize(object sender, EventArgs e)
        {
            ADPDesktopSDKAPI.UpdateLiFlow(ADPDesktopSDKAPI.LiFlowType.LI_FLOW_TYPE_START);
        }

        /// <summary>
        /// Reports each license change as an authorization event, with an Entitlement facet filled
        /// from the event args.
        /// </summary>
        void AnalyticsManager_LicenseChanged(object sender, Licensing.LicenseChangedEventArgs e)
        {
            Core core = new Core()
            {
                Type = Core.TypeEnum.EVENT_APPLICATION_ENVIRONMENT,
                Scope = Core.ScopeEnum.EVENT_SCOPE_APPLICATION_AUTHORIZATION_EVENT
            };

            Entitlement entitlement = core.Facet<ADPDesktopSDK.Facets.Entitlement>();
            // Falls back to the serial number when Id is null or empty, so Id "" with SerialNumber
            // "123-45678901" gives the license id "123-45678901".
            if (e.Id == null || e.Id.Length == 0)
            {
                entitlement.EntitlementLicenseId = e.SerialNumber;
            }
            else
            {
                entitlement.EntitlementLicenseId = e.Id;
            }
            entitlement.EntitlementUsage = e.Usage;

            entitlement.EntitlementModel = e.Model;
            entitlement.EntitlementLicenseModel = e.UserLicSubModel;
            entitlement.EntitlementQuantity = e.NumLicenseTotal;
            entitlement.EntitlementEnd = e.ExpDate;
            entitlement.EntitlementValidity = e.Authorized.ToString();
            entitlement.EntitlementStatus = e.State;

            // Missing fields needed for new DPC recipe
            entitlement.SetEntitlementProperty("entitlement_license_type", e.Type);
            entitlement.SetEntitlementProperty("entitlement_license_name", e.LicenseName);
            entitlement.SetEntitlementProperty("entitlement_serial_number", e.SerialNumber);
            entitlement.SetEntitlementProperty("entitlement_license_method", e.LicenseMethod);

            // The event is tagged with the current session id, and once Dispose has run this
            // handler is detached and no longer called.
            ADPDesktopSDKAPI.TrackEvent(m_SessionId, core);
        }
    }
}
