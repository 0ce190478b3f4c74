/*
 * Declares three node classes that add no members of their own and only forward to their base
 * constructors. The two tile classes also carry ITileRenderGraphNode: the hierarchy tile takes its
 * node type from the caller, while the building-element tile always passes TileLayer.
 */
using System;

using Autodesk.TeldeVan.Excalibur.Pvg;

namespace Autodesk.TeldeVan.Excalibur.Rcmr
{
	// TILE NODES
	
	internal class RcmrHierarchyElementNode_Tile : RcmrHierarchyElementNode, ITileRenderGraphNode
	{
        internal RcmrHierarchyElementNode_Tile(RenderGraphNode parent, String id, String fileVersion, RevitPluginSerialisation revitPluginSerialisation, RcmrRenderGraphNodeTypeEnum type) : base(parent, id, fileVersion, revitPluginSerialisation, type)
		{
		}
	}
	
	internal class RcmrBuildingElementNode_Tile : RcmrBuildingElementNode, ITileRenderGraphNode
	{
        internal RcmrBuildingElementNode_Tile(RenderGraphNode parent, String id, String fileVersion, RevitPluginSerialisation revitPluginSerialisation) : base(parent, id, fileVersion, revitPluginSerialisation, RcmrRenderGraphNodeTypeEnum.TileLayer)
		{
		}
	}
	
	// MODEL NODES

	internal class RcmrHierarchyElementNode_Root : RcmrHierarchyElementNode
	{
        /// <summary>
        /// A root has no parent, so null is passed, and its type is fixed at Root.
        /// </summary>
        internal RcmrHierarchyElementNode_Root(String id, String fileVersion, RevitPluginSerialisation revitPluginSerialisation) : base(null, id, fileVersion, revitPluginSerialisation, RcmrRenderGraphNodeTypeEnum.Root)
		{
		}
	}
}
