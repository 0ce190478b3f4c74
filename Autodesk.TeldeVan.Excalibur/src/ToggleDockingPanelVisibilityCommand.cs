using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Autodesk.TeldeVan.Excalibur
{
    /// <summary>
    /// Shows the docking panel when it is hidden, and hides it when it is shown.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ToggleDockingPanelVisibilityCommand : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            ReCapMeshRevitApp.ToggleDockingPanelVisibility();
            return Result.Succeeded;
        }

        /// <summary>
        /// Available with a licence.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return ModuleSecurity.Instance.CheckLicenseIsValid();
        }
    }
}
