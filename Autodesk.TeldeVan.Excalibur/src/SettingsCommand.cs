using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Autodesk.TeldeVan.Excalibur
{
    /// <summary>
    /// Opens the help topic of the plug-in's settings.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class SettingsCommand : IExternalCommand
    {
        /// <summary>
        /// Reads the document through ActiveUIDocument, so it expects an open document. Always
        /// reports success.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            ReCapMeshRevitApp.ShowSettingsHelp(commandData.Application.ActiveUIDocument.Document);
            return Result.Succeeded;
        }
    }
}
