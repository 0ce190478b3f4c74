/*
 * Three placement modes; each member has a Description string, and EnumDescriptionTypeConverter is
 * attached as the enum's TypeConverter.
 */
using System.ComponentModel;

namespace Autodesk.TeldeVan.Excalibur
{
	#region PositioningEnum
	[TypeConverter(typeof(EnumDescriptionTypeConverter))]
	public enum PositioningEnum
	{
		[Description("PositioningEnum_CenterToCenter")]
		CenterToCenter,

		[Description("PositioningEnum_OriginToInternalOrigin")]
		OriginToInternalOrigin,

		[Description("PositioningEnum_BySharedCoordinates")]
		BySharedCoordinates
	}
	#endregion
}
