using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.TeldeVan.Excalibur.Resources;
using System;
using System.IO;
using System.Linq;

namespace Autodesk.TeldeVan.Excalibur
{
    /// <summary>
    /// Turns the selected DirectShape, such as a layer added by Add to Document, into a family
    /// built from the chosen template and places an instance of it where the DirectShape is.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ConvertToFamilyCommand : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDocument = commandData.Application.ActiveUIDocument;
            Document document = uiDocument.Document;
            DirectShape directShape = CommandUtil.GetSelectedDirectShape(uiDocument);

            // A mesh model bounding box stands for a linked model and must stay in the document.
            if (directShape == null || ReCapMeshRevitApp.IsReCapMeshBoundingBox(directShape))
            {
                TaskDialog.Show(Localization.ConvertToFamilyDialog_TaskDialog_Title, Localization.ConvertToFamilyCommand_Error_3);
                return Result.Failed;
            }

            ConvertToFamilyDialog dialog = new ConvertToFamilyDialog();
            dialog.Description = directShape.Name;
            dialog.RevitCategory = directShape.Category.Name;
            dialog.DefaultFamilyTemplatePath = document.Application.FamilyTemplatePath;
            // The names are set before the proposed family name, so that it is made unique.
            dialog.AllFamilyNames = new FilteredElementCollector(document).WherePasses(new ElementClassFilter(typeof(Family))).ToElements().Select(e => e.Name).ToList();
            dialog.Levels = new FilteredElementCollector(document).WherePasses(new ElementClassFilter(typeof(Level))).ToElements().Cast<Level>().OrderBy(level => level.Name);
            dialog.FamilyName = directShape.Name;

            if (dialog.ShowDialog() != true)
            {
                return Result.Cancelled;
            }

            if (CreateFamily(document, directShape, dialog.FamilyTemplateFile, dialog.FamilyName, dialog.UseDirectShapeCategory, dialog.SelectedLevel, dialog.ReplaceElement) == null)
            {
                return Result.Failed;
            }

            CommandUtil.SendWaypoint(AnalyticsWaypoint.WAYPOINT_REVIT_PLUGIN_PROMOTE_TO_FAMILY);

            return Result.Succeeded;
        }

        /// <summary>
        /// Builds a family holding the DirectShape's geometry, loads it into the document and
        /// places one instance at the origin, which leaves the geometry where it was.
        /// </summary>
        /// <param name="document">the document of the DirectShape</param>
        /// <param name="directShape">the DirectShape whose geometry the family takes</param>
        /// <param name="familyTemplateFile">the family template file (.rft)</param>
        /// <param name="familyName">the name of the new family</param>
        /// <param name="useDirectShapeCategory">true for the DirectShape's category, false for the template's</param>
        /// <param name="level">the reference level of the instance, or null for none</param>
        /// <param name="replaceElement">true to delete the DirectShape once the instance is placed</param>
        /// <returns>the new family instance, or null when the geometry could not be applied</returns>
        internal static FamilyInstance CreateFamily(Document document, DirectShape directShape, string familyTemplateFile, string familyName, bool useDirectShapeCategory, Level level, bool replaceElement)
        {
            Document familyDocument = document.Application.NewFamilyDocument(familyTemplateFile);
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

            try
            {
                using (Transaction t = new Transaction(familyDocument, "ConvertToFamily"))
                {
                    t.Start();

                    Category category = useDirectShapeCategory ? familyDocument.Settings.Categories[directShape.Category.BuiltInCategory] : familyDocument.OwnerFamily.FamilyCategory;
                    if (!DirectShape.IsValidCategoryId(category.Id, familyDocument))
                    {
                        TaskDialog.Show(Localization.ConvertToFamilyDialog_TaskDialog_Title, Localization.ConvertToFamilyCommand_Error_2);
                        category = familyDocument.Settings.Categories[BuiltInCategory.OST_GenericModel];
                    }
                    familyDocument.OwnerFamily.FamilyCategory = category;

                    DirectShape familyShape = DirectShape.CreateElement(familyDocument, category.Id);
                    try
                    {
                        familyShape.SetShape(directShape.get_Geometry(new Options()).ToList());
                    }
                    catch (Exception)
                    {
                        TaskDialog.Show(Localization.ConvertToFamilyDialog_TaskDialog_Title, Localization.ConvertToFamilyCommand_Error_4);
                        return null;
                    }

                    t.Commit();
                }

                // The family takes the name of the file it is saved to.
                Directory.CreateDirectory(folder);
                familyDocument.SaveAs(Path.Combine(folder, familyName + ".rfa"));
                Family family = familyDocument.LoadFamily(document);

                using (Transaction t = new Transaction(document, "ConvertToFamily"))
                {
                    t.Start();

                    FamilySymbol familySymbol = document.GetElement(family.GetFamilySymbolIds().First()) as FamilySymbol;
                    familySymbol.Activate();

                    XYZ origin = new XYZ(0, 0, 0);
                    FamilyInstance familyInstance = level != null
                        ? document.Create.NewFamilyInstance(origin, familySymbol, level, StructuralType.NonStructural)
                        : document.Create.NewFamilyInstance(origin, familySymbol, StructuralType.NonStructural);

                    if (replaceElement)
                    {
                        document.Delete(directShape.Id);
                    }

                    t.Commit();
                    return familyInstance;
                }
            }
            finally
            {
                familyDocument.Close(false);
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        /// <summary>
        /// Available with a licence and an active document. The selection is checked when the
        /// command runs, so a wrong selection is explained rather than the button disabled.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return ModuleSecurity.Instance.CheckLicenseIsValid() && applicationData.ActiveUIDocument != null;
        }
    }
}
