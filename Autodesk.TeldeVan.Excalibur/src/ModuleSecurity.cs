using System;

using Autodesk.TeldeVan.Excalibur.Licensing;

namespace Autodesk.TeldeVan.Excalibur
{
    /// <summary>
    /// The plug-in's front end to the licensing library. It wraps the single LicenseManager and
    /// leaves every decision to the licensing service.
    /// </summary>
    internal class ModuleSecurity
    {
        #region Fields
        private static readonly ModuleSecurity s_Instance = new ModuleSecurity();

        private LicenseManager m_LicenseManager;
        #endregion

        #region Properties
        public static ModuleSecurity Instance { get { return s_Instance; } }
        #endregion

        #region Events
        /// <summary>
        /// Handlers are attached straight to the manager's event, so they see its arguments and
        /// its null sender.
        /// </summary>
        public event EventHandler<LicenseChangedEventArgs> LicenseChanged
        {
            add { m_LicenseManager.LicenseChanged += value; }
            remove { m_LicenseManager.LicenseChanged -= value; }
        }
        #endregion

        #region Constructors
        private ModuleSecurity()
        {
            m_LicenseManager = LicenseManager.Instance();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Asks the licensing service for a licence. The outcome is also reported through
        /// LicenseChanged.
        /// </summary>
        /// <param name="mainWindowHandle">the owner window of any licensing dialog</param>
        /// <param name="showDialogs">whether the service may show its dialogs</param>
        /// <returns>true when a licence is held afterwards</returns>
        public bool ValidateLicense(IntPtr mainWindowHandle, bool showDialogs)
        {
            return Native.Authorize(mainWindowHandle, showDialogs);
        }

        public bool CheckLicenseIsValid()
        {
            return Native.IsAuthorized();
        }

        public void ReturnLicense()
        {
            Native.Return();
        }

        public void TerminateLicense()
        {
            Native.Terminate();
        }
        #endregion
    }
}
