using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.TeldeVan.Excalibur.Resources;
using Microsoft.Win32;
using System;

namespace Autodesk.TeldeVan.Excalibur
{
    /// <summary>
    /// Places the selected mesh model by a transform read from a CSV or text file, in the format
    /// the Export Transform command writes.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ImportTransformCommand : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDocument = commandData.Application.ActiveUIDocument;
            DirectShape boundingBox = CommandUtil.GetSelectedBoundingBox(uiDocument);

            if (boundingBox == null)
            {
                TaskDialog.Show(Localization.ImportTransformCommand_Title, Localization.ImportTransformCommand_Error_1);
                return Result.Failed;
            }

            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = FileDialogFilters.CSV_Filter + "|" + FileDialogFilters.TXT_Filter,
                Title = Localization.ImportTransformCommand_Title
            };

            if (dialog.ShowDialog() != true)
            {
                return Result.Cancelled;
            }

            if (!Import(uiDocument.Document, boundingBox, dialog.FileName))
            {
                return Result.Failed;
            }

            CommandUtil.SendWaypoint(AnalyticsWaypoint.WAYPOINT_REVIT_PLUGIN_IMPORT_TRANSFORM);

            return Result.Succeeded;
        }

        /// <summary>
        /// Applies the transform in the file to the bounding box. A file that cannot be read or
        /// parsed is reported to the user and changes nothing.
        /// </summary>
        /// <returns>true when the transform was applied</returns>
        internal static bool Import(Document document, DirectShape boundingBox, string fileName)
        {
            try
            {
                ReCapMeshRevitApp.ImportBoundingBoxTransform(document, boundingBox, fileName);
            }
            catch (Exception e)
            {
                TaskDialog.Show(Localization.ImportTransformCommand_Title, e.Message);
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
