using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Autodesk.TeldeVan.Excalibur
{
    /// <summary>
    /// Moves the selected mesh model back to its original position.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ResetTransformCommand : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDocument = commandData.Application.ActiveUIDocument;
            DirectShape boundingBox = CommandUtil.GetSelectedBoundingBox(uiDocument);

            if (boundingBox == null)
            {
                return Result.Cancelled;
            }

            ReCapMeshRevitApp.ResetBoundingBoxTransform(uiDocument.Document, boundingBox);
            CommandUtil.SendWaypoint(AnalyticsWaypoint.WAYPOINT_REVIT_PLUGIN_RESET_TRANSFORM);

            return Result.Succeeded;
        }

        /// <summary>
        /// Available with a licence and a selected mesh model bounding box.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return ModuleSecurity.Instance.CheckLicenseIsValid() && CommandUtil.GetSelectedBoundingBox(applicationData.ActiveUIDocument) != null;
        }
    }
}
