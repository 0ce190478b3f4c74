// Stand-in for the native licensing service (a native library that cannot be had here): it
// always refuses. It authorizes nothing, whatever the key, setting, date or start, and reports
// each attempt through LicenseManager as not authorized.
using System;

namespace Autodesk.TeldeVan.Excalibur.Licensing
{
    public static class Native
    {
        /// <summary>
        /// The method reported by GetLicenseMethod. Nothing here sets it; only a caller inside the
        /// assembly (or a test) can.
        /// </summary>
        internal static adlsdkLicenseMethod LicenseMethod { get; set; } = adlsdkLicenseMethod.UNKNOWN;

        internal static adlsdkLicenseMethod GetLicenseMethod()
        {
            return LicenseMethod;
        }

        /// <summary>
        /// No licence is ever held, so there is no heartbeat to restart.
        /// </summary>
        internal static void RestartHeatbeatTimer()
        {
        }

        /// <summary>
        /// Always refuses. The attempt is bracketed by BeforeAuthorize and AfterAuthorize and
        /// reported as a LicenseChanged that is not authorized. No dialog is shown.
        /// </summary>
        public static bool Authorize(IntPtr parentWindow, bool showDialogs)
        {
            LicenseManager.RaiseBeforeAuthorizeEvent();
            LicenseManager.RaiseLicenseChangedEvent(false, 0, null, null, null, null, null, null, null, null, null, null, null);
            LicenseManager.RaiseAfterAuthorizeEvent();
            return false;
        }

        public static bool IsAuthorized()
        {
            return false;
        }

        /// <summary>
        /// Nothing is held, so there is nothing to return.
        /// </summary>
        public static void Return()
        {
        }

        /// <summary>
        /// Nothing is held, so there is nothing to release.
        /// </summary>
        public static void Terminate()
        {
        }
    }
}
