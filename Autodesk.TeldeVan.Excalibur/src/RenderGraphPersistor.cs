namespace Autodesk.TeldeVan.Excalibur
{
    using Autodesk.Revit.DB;
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    /// <summary>
    /// Keeps the visibility of a render graph's nodes, by node id, in its bounding box's data, next
    /// to the coordination model kept by CoordinationModelPersistor. Only nodes that are not
    /// visible (false or undetermined) are listed; every other node is visible.
    /// </summary>
    internal class RenderGraphPersistor
    {
        #region Singleton
        private static readonly Lazy<RenderGraphPersistor> lazy = new Lazy<RenderGraphPersistor>(() => new RenderGraphPersistor());
        public static RenderGraphPersistor Instance { get { return lazy.Value; } }

        private RenderGraphPersistor() { }
        #endregion Singleton

        #region Public Methods

        /// <summary>
        /// Returns the box's data holding the graph's node visibility; the caller writes it to
        /// ApplicationDataId.
        /// </summary>
        internal string PersistNodeVisibility(DirectShape directShape, IRenderGraph renderGraph)
        {
            XElement visibility = new XElement(VISIBILITY);
            foreach (RenderGraphNode node in getNodes(renderGraph.SceneRoot))
            {
                if (node.IsVisible != true)
                {
                    // No attribute stands for an undetermined (null) visibility.
                    visibility.Add(new XElement(NODE, new XAttribute(ID, node.Id), node.IsVisible.HasValue ? new XAttribute(IS_VISIBLE, false) : null));
                }
            }
            return DirectShapeDataPersistor.Instance.Write(directShape, visibility);
        }

        /// <summary>
        /// Sets the visibility kept in the box on the graph's nodes; a box without kept visibility
        /// leaves the graph as it is.
        /// </summary>
        internal void RestoreNodeVisibility(DirectShape boundingBox, IRenderGraph renderGraph)
        {
            XElement data = DirectShapeDataPersistor.Instance.Read(boundingBox);
            XElement visibility = (data == null) ? null : data.Element(VISIBILITY);
            if (visibility == null)
            {
                return;
            }

            Dictionary<Guid, bool?> hiddenNodes = new Dictionary<Guid, bool?>();
            foreach (XElement node in visibility.Elements(NODE))
            {
                hiddenNodes[(Guid)node.Attribute(ID)] = (bool?)node.Attribute(IS_VISIBLE);
            }

            foreach (RenderGraphNode node in getNodes(renderGraph.SceneRoot))
            {
                bool? isVisible;
                node.IsVisible = hiddenNodes.TryGetValue(node.Id, out isVisible) ? isVisible : true;
            }
        }

        #endregion Public Methods

        #region Private Methods
        private static List<RenderGraphNode> getNodes(RenderGraphNode root)
        {
            List<RenderGraphNode> nodes = new List<RenderGraphNode>();
            Stack<RenderGraphNode> pending = new Stack<RenderGraphNode>();
            pending.Push(root);
            while (pending.Count > 0)
            {
                RenderGraphNode node = pending.Pop();
                nodes.Add(node);
                foreach (RenderGraphNode child in node.Children)
                {
                    pending.Push(child);
                }
            }
            return nodes;
        }
        #endregion Private Methods

        #region Member Variables
        private static readonly XName VISIBILITY = "Visibility";
        private static readonly XName NODE = "Node";
        private static readonly XName ID = "Id";
        private static readonly XName IS_VISIBLE = "IsVisible";
        #endregion Member Variables
    }
}
