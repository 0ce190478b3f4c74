using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.TeldeVan.Excalibur.Rcmr;
using Autodesk.TeldeVan.Excalibur.Resources;
using System;
using System.Collections.Generic;

namespace Autodesk.TeldeVan.Excalibur
{
    /// <summary>
    /// Adds the geometry of mesh model layers to a document: each surface of a layer becomes a
    /// DirectShape of the layer's category. A layer is added at once, or queued and added when
    /// the external event runs.
    /// </summary>
    public class InjectGeometryEventHandler : IExternalEventHandler
    {
        #region Fields
        private readonly Queue<Action> m_Jobs = new Queue<Action>();
        #endregion

        #region Methods
        /// <summary>
        /// Adds the layer's surfaces to the document in one transaction, placed by the full
        /// transform of its model. Failures are reported to the user.
        /// </summary>
        /// <param name="document">the document that receives the geometry</param>
        /// <param name="buildingElementNode">the layer</param>
        /// <param name="revitCategory">the display name of the category of the new elements</param>
        /// <param name="fullTransform">the model's placement in the document</param>
        internal void AddLayerGeometryToDocument(Document document, RcmrBuildingElementNode buildingElementNode, string revitCategory, Transform fullTransform)
        {
            try
            {
                IList<RevitSurface> surfaces = buildingElementNode.GetRevitSurfaces(new RevitMaterial(ElementId.InvalidElementId), fullTransform);

                // A layer without geometry adds nothing.
                if (surfaces == null)
                {
                    return;
                }

                Category category = document.Settings.Categories[BuiltInCategoryMapper.Instance.GetBuiltInCategory(revitCategory)];
                string name = RevitNameFilterUtil.GetRevitFriendlyName(buildingElementNode.Name);

                using (Transaction t = new Transaction(document, "InjectGeometry"))
                {
                    t.Start();
                    foreach (RevitSurface surface in surfaces)
                    {
                        DirectShape directShape = DirectShape.CreateElement(document, category.Id);
                        directShape.ApplicationId = AssemblyUtil.Instance.Product;
                        directShape.ApplicationDataId = surface.Guid.ToString();
                        directShape.Name = name;
                        directShape.SetShape(surface.Geometries);
                    }
                    t.Commit();
                }
            }
            catch (Exception e)
            {
                // Geometry read errors carry the failing step as the inner exception.
                string error = e.InnerException != null
                    ? String.Format(Localization.InjectGeometryEventHandler_Exception_1, e.Message, e.InnerException.Message)
                    : String.Format(Localization.InjectGeometryEventHandler_Exception_2, e.Message);
                TaskDialog.Show(Localization.InjectGeometryEventHandler_TaskDialog_Title, error);
            }
        }

        /// <summary>
        /// Queues a layer to be added when the external event runs.
        /// </summary>
        internal void AddJobToQueue(Document document, RcmrBuildingElementNode buildingElementNode, string revitCategory, Transform fullTransform)
        {
            m_Jobs.Enqueue(() => AddLayerGeometryToDocument(document, buildingElementNode, revitCategory, fullTransform));
        }

        /// <summary>
        /// Adds every queued layer, in the order queued.
        /// </summary>
        public void Execute(UIApplication app)
        {
            while (m_Jobs.Count > 0)
            {
                m_Jobs.Dequeue()();
            }
        }

        public string GetName()
        {
            return "InjectGeometryEventHandler";
        }
        #endregion
    }
}
