using Autodesk.Revit.UI;
using System.Collections.Generic;

namespace Autodesk.TeldeVan.Excalibur.Serialisation
{
    /// <summary>
    /// Stores the node visibility of render graphs in the active document's bounding boxes, in
    /// Revit's API context. Each graph is queued once however often its visibility changes before
    /// the event runs.
    /// </summary>
    public class PersistNodeVisibilityEventHandler : IExternalEventHandler
    {
        #region Fields
        private readonly List<IRenderGraph> m_RenderGraphs = new List<IRenderGraph>();
        #endregion

        #region Methods
        /// <summary>
        /// Queues a render graph whose visibility is to be stored.
        /// </summary>
        /// <returns>true when the graph was queued; false when it is already waiting</returns>
        internal bool AddJobToQueue(IRenderGraph renderGraph)
        {
            if (m_RenderGraphs.Contains(renderGraph))
            {
                return false;
            }

            m_RenderGraphs.Add(renderGraph);
            return true;
        }

        public void Execute(UIApplication app)
        {
            // The queue is emptied first, so a graph that changes again while this runs is queued
            // and raised anew.
            List<IRenderGraph> renderGraphs = new List<IRenderGraph>(m_RenderGraphs);
            m_RenderGraphs.Clear();

            if (app.ActiveUIDocument == null)
            {
                return;
            }

            foreach (IRenderGraph renderGraph in renderGraphs)
            {
                ReCapMeshRevitApp.PersistNodeVisibility(app.ActiveUIDocument.Document, renderGraph);
            }
        }

        public string GetName()
        {
            return "PersistNodeVisibilityEventHandler";
        }
        #endregion
    }
}
