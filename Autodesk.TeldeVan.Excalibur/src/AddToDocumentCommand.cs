using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.TeldeVan.Excalibur.Rcmr;
using System.Collections.Generic;

namespace Autodesk.TeldeVan.Excalibur
{
    /// <summary>
    /// Adds the classified layers the user checks in the Add to Document dialog to the active
    /// document, as elements of the category chosen for each layer.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class AddToDocumentCommand : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document document = commandData.Application.ActiveUIDocument.Document;

            AddToDocumentDialog dialog = new AddToDocumentDialog();
            dialog.SetRenderGraphs(ReCapMeshRevitApp.GetRenderGraphs(document), RegistryUtil.Instance.ShowEmptyLayers);

            if (dialog.ShowDialog() != true)
            {
                return Result.Cancelled;
            }

            foreach (KeyValuePair<IRenderGraph, List<RcmrRenderGraphNodeTreeItem>> entry in dialog.GetSelectedTreeItems())
            {
                foreach (RcmrRenderGraphNodeTreeItem treeItem in entry.Value)
                {
                    // Only layers carry geometry of their own; checked hierarchy items add nothing.
                    RcmrBuildingElementNode buildingElementNode = treeItem.Node as RcmrBuildingElementNode;
                    if (buildingElementNode != null)
                    {
                        ReCapMeshRevitApp.AddLayerGeometryToDocument(document, entry.Key, buildingElementNode, treeItem.RevitCategory);
                    }
                }
            }

            CommandUtil.SendWaypoint(AnalyticsWaypoint.WAYPOINT_REVIT_PLUGIN_ADD_LAYER_TO_DOCUMENT);

            return Result.Succeeded;
        }

        /// <summary>
        /// Available with a licence and a document that links a model with classified layers.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return ModuleSecurity.Instance.CheckLicenseIsValid() && CommandUtil.HasClassifiedCoordinationModel(applicationData);
        }
    }
}
