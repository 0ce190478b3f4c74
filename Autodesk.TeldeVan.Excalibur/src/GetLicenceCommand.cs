using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Autodesk.TeldeVan.Excalibur
{
    /// <summary>
    /// Asks the licensing service for a licence again. The buttons follow the outcome through
    /// ModuleSecurity.LicenseChanged, not through this command's result.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class GetLicenceCommand : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            CommandUtil.SendWaypoint(AnalyticsWaypoint.WAYPOINT_REVIT_PLUGIN_GET_LICENSE);

            // The host's main window owns any licensing dialog, as at startup.
            bool showDialogs = true;
            ModuleSecurity.Instance.ValidateLicense(commandData.Application.MainWindowHandle, showDialogs);

            return Result.Succeeded;
        }

        /// <summary>
        /// Available only while no licence is held.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return !ModuleSecurity.Instance.CheckLicenseIsValid();
        }
    }
}
