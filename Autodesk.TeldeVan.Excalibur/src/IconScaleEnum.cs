namespace Autodesk.TeldeVan.Excalibur
{
	#region IconScaleEnum
	/**
		<summary>  Supported ReCap Mesh Revit icon scales.  </summary>

		<return type="IconScaleEnum"> A designator for the scale of a icon. </return>

		<type_code>Rcmr/Icon</type_code>
	*/
	#endregion
	public enum IconScaleEnum
	{
		/// <summary>
		/// The number in each name gives the scale in percent; the members themselves number from
		/// zero in order.
		/// </summary>
		IconScale_100,

		IconScale_150,

		IconScale_200,

		IconScale_300,

		IconScale_400
	}
}
