namespace Autodesk.TeldeVan.Excalibur.Pvg
{
	#region RenderGraphGeometryTypeEnum
	/**
		<summary>  DO NOT CHANGE THESE NUMBERS. They affect the internal workings of the library.  </summary>
		<type_code>PointFuse/Enum</type_code>
	*/
	#endregion
	internal enum RenderGraphGeometryTypeEnum
	{
		/// <summary>
		/// Each value is a separate bit, so the types can be combined as flags; for example, Lines
		/// and Surfaces give 0x3.
		/// </summary>
		RenderGraphGeometryType_Unknown = 0x0,
		RenderGraphGeometryType_Lines = 0x1,
		RenderGraphGeometryType_Surfaces = 0x2,
		RenderGraphGeometryType_Points = 0x4,
		RenderGraphGeometryType_Text = 0x8,
		/// <summary>
		/// Adding a type needs the next free bit, 0x20.
		/// </summary>
		RenderGraphGeometryType_Textured_Surfaces = 0x10
	}
}
