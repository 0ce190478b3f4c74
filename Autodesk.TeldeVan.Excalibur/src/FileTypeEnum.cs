/*
 * Names the supported file formats; each member carries a display string in a Description
 * attribute.
 */
using System.ComponentModel;

namespace Autodesk.TeldeVan.Excalibur
{
	#region FileTypeEnum
	/**
		<type_code>Rcmr/File</type_code>
	 */
	#endregion
	public enum FileTypeEnum
	{
		[Description("GL Transmission Format")] GlTF,

		[Description("PointFuse Vector Graphics Format")] Pvg,

		/// <summary>
		/// Prf, Pxf and Rcmr all carry this same description text.
		/// </summary>
		[Description("ReCap Mesh Revit Format")] Prf,
		
		[Description("ReCap Mesh Revit Format")] Pxf,
		
		[Description("ReCap Mesh Revit Format")] Rcmr
	}
}
