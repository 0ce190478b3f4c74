using System;
using System.ComponentModel;
using System.Globalization;

namespace Autodesk.TeldeVan.Excalibur
{
  /// <summary>
  /// Shows an enum value as the Localization text its [Description] key names.
  /// </summary>
  public class EnumDescriptionTypeConverter : EnumConverter
  {
    public EnumDescriptionTypeConverter(Type type) : base(type)
    {
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
      if (destinationType == typeof(string) && value is Enum)
      {
        return ((Enum)value).GetDescription();
      }
      return base.ConvertTo(context, culture, value, destinationType);
    }
  }
}
