namespace Autodesk.TeldeVan.Excalibur
{
	#region IconSizeEnum
	/**
		<summary>  Supported ReCap Mesh Revit icon sizes.  </summary>

		<return type="IconSizeEnum"> A designator for the size of an icon. </return>

		<type_code>Rcmr/Icon</type_code>
	*/
	#endregion
	public enum IconSizeEnum
	{
		/// <summary>
		/// Listed largest first, so IconSize_32 is the default value zero.
		/// </summary>
		IconSize_32,

		IconSize_16
	}
}
