namespace Autodesk.TeldeVan.Excalibur.Rcmr
{
	#region RcmrRenderGraphNodeTypeEnum
	/**
		<summary>  Custom metadata (RIMA) values.  </summary>

		<return type="RcmrRenderGraphNodeTypeEnum"> A designator for ReCap Mesh Revit hierarcy node type. </return>
		
		<type_code>Rcmr/Enum</type_code>
	 */
	#endregion
	public enum RcmrRenderGraphNodeTypeEnum
	{
		/// <summary>
		/// Unknown is zero, so a default node type reads as Unknown.
		/// </summary>
		Unknown,

		#region AECMODEL
		
		/// <summary>
		/// Members in the region have implicit values from 1 upward, in order.
		/// </summary>
		Root,

		TileRoot,

		TileGroup,

		TileLayer,

		ModelRoot,

		ModelGroup,

		ModelLayer

		#endregion
	}
}
