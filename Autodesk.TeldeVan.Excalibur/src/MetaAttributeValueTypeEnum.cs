/*
 * Value types an attribute can hold, with PROPTYPE_UNDEFINED set to -1.
 */
namespace Autodesk.TeldeVan.Excalibur
{
	#region MetaAttributeValueTypeEnum
	/**
		<summary>  Supported ReCap Mesh Revit attribute value types.  </summary>

		<type_code>PointFuse/Enum</type_code>
	 */
	#endregion
	public enum MetaAttributeValueTypeEnum
	{
		PROPTYPE_INTEGER32,
		PROPTYPE_INTEGER64,
		PROPTYPE_BOOL,
		PROPTYPE_ASCII,
		PROPTYPE_SINGLE,
		PROPTYPE_DOUBLE,
		PROPTYPE_VECTOR3D,
		PROPTYPE_UINTEGER32,
		/// <summary>
		/// PROPTYPE_UINTEGER32 is implicitly 7 as well, so the two members share a value, and the
		/// later members run 8 through 13.
		/// </summary>
		PROPTYPE_COLOR = 7,
		PROPTYPE_UINTEGER64,
		PROPTYPE_MATRIX4X4,
		PROPTYPE_VECTOR2D,
		PROPTYPE_UNICODE,
		PROPTYPE_ASCII_ENCRYPTED,
		PROPTYPE_GUID,
		PROPTYPE_UNDEFINED = -1
	}
}
