using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Autodesk.TeldeVan.Excalibur
{
    /// <summary>
    /// Redraws the open views of the active document, so the mesh models are drawn again.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class RefreshViewCommand : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            commandData.Application.ActiveUIDocument.UpdateAllOpenViews();
            return Result.Succeeded;
        }

        /// <summary>
        /// Available with an active document. The licence is not needed, so the views can also be
        /// redrawn after it is lost.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return applicationData.ActiveUIDocument != null;
        }
    }
}
