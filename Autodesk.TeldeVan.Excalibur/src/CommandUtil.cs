using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.TeldeVan.Excalibur
{
    /// <summary>
    /// Selection and document lookups and analytics shared by the ribbon commands.
    /// </summary>
    internal static class CommandUtil
    {
        /// <summary>
        /// The DirectShape that is the only selected element of the active document.
        /// </summary>
        /// <returns>the selected DirectShape, or null without a document, with no or several
        /// selected elements, or when the selected element is no DirectShape</returns>
        internal static DirectShape GetSelectedDirectShape(UIDocument uiDocument)
        {
            if (uiDocument == null)
            {
                return null;
            }

            ICollection<ElementId> elementIds = uiDocument.Selection.GetElementIds();
            if (elementIds.Count != 1)
            {
                return null;
            }

            return uiDocument.Document.GetElement(elementIds.First()) as DirectShape;
        }

        /// <summary>
        /// The ReCap Mesh bounding box that is the only selected element of the active document.
        /// </summary>
        /// <returns>the selected bounding box, or null</returns>
        internal static DirectShape GetSelectedBoundingBox(UIDocument uiDocument)
        {
            DirectShape directShape = GetSelectedDirectShape(uiDocument);
            return ReCapMeshRevitApp.IsReCapMeshBoundingBox(directShape) ? directShape : null;
        }

        /// <summary>
        /// Whether the active document links mesh models.
        /// </summary>
        internal static bool HasCoordinationModelSet(UIApplication application)
        {
            return application.ActiveUIDocument != null && ReCapMeshRevitApp.HasCoordinationModelSet(application.ActiveUIDocument.Document);
        }

        /// <summary>
        /// Whether the active document links a mesh model with classified layers.
        /// </summary>
        internal static bool HasClassifiedCoordinationModel(UIApplication application)
        {
            return application.ActiveUIDocument != null && ReCapMeshRevitApp.HasClassifiedCoordinationModel(application.ActiveUIDocument.Document);
        }

        /// <summary>
        /// Sends the plug-in's analytics waypoint of a command.
        /// </summary>
        internal static void SendWaypoint(string waypointName)
        {
            try
            {
                new AnalyticsWaypoint(AnalyticsWaypoint.ComponentEnum.COMPONENT_RECAP_MESH_REVIT_PLUGIN, waypointName).send();
            }
            catch
            {
                //Ignore all analytics errors.
            }
        }
    }
}
