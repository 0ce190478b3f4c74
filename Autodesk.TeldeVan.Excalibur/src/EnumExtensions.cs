using System;
using System.ComponentModel;
using System.Reflection;
using Autodesk.TeldeVan.Excalibur.Resources;

namespace Autodesk.TeldeVan.Excalibur
{
  internal static class EnumExtensions
  {
    /// <summary>
    /// The [Description] of an enum value is a Localization key; this returns its text. A value
    /// without a Description gives its name.
    /// </summary>
    internal static string GetDescription(this Enum value)
    {
      FieldInfo field = value.GetType().GetField(value.ToString());
      DescriptionAttribute description = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
      if (description == null)
      {
        return value.ToString();
      }
      return Localization.ResourceManager.GetString(description.Description, Localization.Culture);
    }
  }
}
