using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Autodesk.TeldeVan.Excalibur
{
    /// <summary>
    /// Returns the licence held, so that it is free for others.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ReturnLicenceCommand : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            CommandUtil.SendWaypoint(AnalyticsWaypoint.WAYPOINT_REVIT_PLUGIN_RETURN_LICENSE);

            if (ModuleSecurity.Instance.CheckLicenseIsValid())
            {
                ModuleSecurity.Instance.ReturnLicense();
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Available only while a licence is held.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return ModuleSecurity.Instance.CheckLicenseIsValid();
        }
    }
}
