/*
 * Two-state load flag; each member has a Description string, and EnumDescriptionTypeConverter is
 * its TypeConverter.
 */
using System.ComponentModel;

namespace Autodesk.TeldeVan.Excalibur
{
	#region LoadedEnum

	[TypeConverter(typeof(EnumDescriptionTypeConverter))]
	public enum LoadedEnum
	{
		[Description("LoadedEnum_UnLoad")]
		UnLoaded,

		[Description("LoadedEnum_Loaded")]
		Loaded
	}

	#endregion
}
