/*
 * Replaces each of \ : { } [ ] | ; < > ? ` ~ with an underscore, so "A:B|C" becomes "A_B_C".
 */
using System;
using System.Text.RegularExpressions;

namespace Autodesk.TeldeVan.Excalibur
{
  internal class RevitNameFilterUtil
  {
    public static string GetRevitFriendlyName(string name)
    {
      return Regex.Replace(name, @"[\\\:\{\}\[\]\|\;\<\>\?\`\~]", "_");
    }
  }
}
