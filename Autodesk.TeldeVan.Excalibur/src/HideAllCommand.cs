using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Autodesk.TeldeVan.Excalibur
{
    /// <summary>
    /// Hides every layer of the mesh models listed in the docking panel.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class HideAllCommand : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            ReCapMeshRevitApp.HideAll();
            return Result.Succeeded;
        }

        /// <summary>
        /// Available with a licence and a document that links mesh models.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return ModuleSecurity.Instance.CheckLicenseIsValid() && CommandUtil.HasCoordinationModelSet(applicationData);
        }
    }
}
