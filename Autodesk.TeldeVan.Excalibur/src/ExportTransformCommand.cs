using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.TeldeVan.Excalibur.Resources;
using Microsoft.Win32;
using System;

namespace Autodesk.TeldeVan.Excalibur
{
    /// <summary>
    /// Writes the transform of the selected mesh model to a CSV or text file, which the Import
    /// Transform command can read back.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ExportTransformCommand : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDocument = commandData.Application.ActiveUIDocument;
            DirectShape boundingBox = CommandUtil.GetSelectedBoundingBox(uiDocument);

            if (boundingBox == null)
            {
                TaskDialog.Show(Localization.ExportTransformCommand_Title, Localization.ExportTransformCommand_Error_1);
                return Result.Failed;
            }

            SaveFileDialog dialog = new SaveFileDialog
            {
                Filter = FileDialogFilters.CSV_Filter + "|" + FileDialogFilters.TXT_Filter,
                Title = Localization.ExportTransformCommand_Title
            };

            if (dialog.ShowDialog() != true)
            {
                return Result.Cancelled;
            }

            if (!Export(uiDocument.Document, boundingBox, dialog.FileName))
            {
                return Result.Failed;
            }

            CommandUtil.SendWaypoint(AnalyticsWaypoint.WAYPOINT_REVIT_PLUGIN_EXPORT_TRANSFORM);

            return Result.Succeeded;
        }

        /// <summary>
        /// Writes the bounding box's transform to the file. A file that cannot be written is
        /// reported to the user.
        /// </summary>
        /// <returns>true when the file was written</returns>
        internal static bool Export(Document document, DirectShape boundingBox, string fileName)
        {
            try
            {
                ReCapMeshRevitApp.ExportBoundingBoxTransform(document, boundingBox, fileName);
            }
            catch (Exception e)
            {
                TaskDialog.Show(Localization.ExportTransformCommand_Title, e.Message);
                return false;
            }

            return true;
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
