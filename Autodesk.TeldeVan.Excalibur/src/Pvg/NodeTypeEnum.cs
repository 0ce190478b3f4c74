/*
 * Kinds of node, implicitly numbered 0 to 4 in declaration order.
 */
namespace Autodesk.TeldeVan.Excalibur.Pvg
{
	public enum NodeTypeEnum
	{
		GroupNode,
		GeometryNode,
		RootNode,
		PointCloud,
		Legacy_Renderable_Root
	}
}
