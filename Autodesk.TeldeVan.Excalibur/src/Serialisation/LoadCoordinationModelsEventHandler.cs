using Autodesk.Revit.UI;

namespace Autodesk.TeldeVan.Excalibur.Serialisation
{
    /// <summary>
    /// Restores the mesh models of the active document from its bounding boxes, in Revit's API
    /// context. Raised when linked resources open and when the bounding boxes and the loaded
    /// render graphs no longer match.
    /// </summary>
    public class LoadCoordinationModelsEventHandler : IExternalEventHandler
    {
        public void Execute(UIApplication app)
        {
            ReCapMeshRevitApp.RestoreCoordinationModelSet(app.ActiveUIDocument);
        }

        public string GetName()
        {
            return "LoadCoordinationModelsEventHandler";
        }
    }
}
