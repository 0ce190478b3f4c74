/*
 * Keeps one process-wide instance that turns license state read through the Native class into
 * managed events. The static Raise methods fire the matching event on that instance, always with a
 * null sender. An authorized license change first restarts the heartbeat timer. That restart is
 * marshalled to the synchronization context captured when the instance was created.
 */
using System;
using System.Runtime.InteropServices;

namespace Autodesk.TeldeVan.Excalibur.Licensing
{
    public class LicenseManager
    {
        /// <summary>
        /// Created during type initialization, so the context captured below belongs to whichever
        /// thread first touches the class.
        /// </summary>
        private static LicenseManager m_License = new LicenseManager();

        private System.Threading.SynchronizationContext m_Context;

        private LicenseManager()
        {
            // This can be null on a thread with no synchronization context, and
            // restartHeatbeatTimer then calls the native timer directly.
            this.m_Context = System.Threading.SynchronizationContext.Current;
            GC.KeepAlive(this);
        }

        public static LicenseManager Instance()
        {
            return m_License;
        }

        public LicenseModeEnum getLicenseMode()
        {
            LicenseModeEnum licenseMode;

            // Any native value other than the four listed maps to UNKOWN_LICENSE instead of
            // throwing.
            switch (Native.GetLicenseMethod())
            {
                case adlsdkLicenseMethod.NETWORK:
                    licenseMode = LicenseModeEnum.NETWORK_LICENSE;
                    break;
                case adlsdkLicenseMethod.STANDALONE:
                    licenseMode = LicenseModeEnum.STANDALONE_LICENSE;
                    break;
                case adlsdkLicenseMethod.MSSA:
                    licenseMode = LicenseModeEnum.MSSA_LICENSE;
                    break;
                case adlsdkLicenseMethod.USER:
                    licenseMode = LicenseModeEnum.USER_LICENSE;
                    break;
                default:
                    licenseMode = LicenseModeEnum.UNKOWN_LICENSE;
                    break;
            }

            return licenseMode;
        }

        public event EventHandler<LicenseChangedEventArgs> LicenseChanged;

        public event EventHandler<EventArgs> Heartbeat;

        public event EventHandler<EventArgs> BeforeAuthorize;

        public event EventHandler<EventArgs> AfterAuthorize;

        internal void restartHeatbeatTimer()
        {
            // Post is asynchronous, so this returns before the timer restarts. The restart runs
            // later on the captured context through the object overload.
            if (this.m_Context != null)
            {
                this.m_Context.Post(new System.Threading.SendOrPostCallback(this.restartHeatbeatTimer), (object)null);
            }
            else
            {
                Native.RestartHeatbeatTimer();
            }
            GC.KeepAlive(this);
        }

        internal void restartHeatbeatTimer(object state)
        {
            Native.RestartHeatbeatTimer();
            GC.KeepAlive(this);
        }

        internal void licenseChanged(LicenseChangedEventArgs licenseChangedEventArgs)
        {
            // The timer is restarted only for authorized changes, and before any subscriber is
            // notified.
            if (licenseChangedEventArgs.Authorized)
            {
                this.restartHeatbeatTimer();
            }
            // Copying the delegate to a local keeps a subscriber that leaves between the null
            // check and the call from causing a null invocation.
            var handler = LicenseChanged;
            if (handler != null) handler(null, licenseChangedEventArgs);
        }

        internal static void RaiseLicenseChangedEvent([MarshalAs(UnmanagedType.U1)] bool authorized, Int32 numLicenseTotal, string id, string usage, string model, string userLicSubModel, string expDate, string state, string type, string licenseName, string serialNumber, string oxygenUserName, string licenseMethod)
        {
            // All arguments are passed through unchanged and in the same order.
            LicenseChangedEventArgs licenseChangedEventArgs = new LicenseChangedEventArgs(authorized, numLicenseTotal, id, usage, model, userLicSubModel, expDate, state, type, licenseName, serialNumber, oxygenUserName, licenseMethod);
            LicenseManager.m_License.licenseChanged(licenseChangedEventArgs);
        }

        internal static void RaiseHeartbeatEvent()
        {
            var handler = m_License.Heartbeat;
            if (handler != null) handler(null, EventArgs.Empty);
        }

        internal static void RaiseBeforeAuthorizeEvent()
        {
            var handler = m_License.BeforeAuthorize;
            if (handler != null) handler(null, EventArgs.Empty);
        }

        internal static void RaiseAfterAuthorizeEvent()
        {
            var handler = m_License.AfterAuthorize;
            if (handler != null) handler(null, EventArgs.Empty);
        }
    }
}
