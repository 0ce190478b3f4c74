/*
 * Builds file dialog filter strings in the "description|pattern" form, pairing a localized
 * description from Localization with one extension wildcard per property.
 */
using Autodesk.TeldeVan.Excalibur.Resources;

namespace Autodesk.TeldeVan.Excalibur
{
  /// <summary>
  /// This class provides static properties for our frequently used FileDialog filters.
  /// Localization is taken into account.
  /// </summary>
  internal class FileDialogFilters
  {
    public static string CSV_Filter
    {
      // For example, a description "CSV files" yields "CSV files|*.csv".
      get { return Localization.FileDialog_CSV_Filter + "|*.csv"; }
    }

    public static string PRF_Filter
    {
      get { return Localization.FileDialog_RCMR_Filter + "|*.prf"; }
    }

    public static string PXF_Filter
    {
      get { return Localization.FileDialog_RCMR_Filter + "|*.pxf"; }
    }

    public static string RCMR_Filter
    {
      get { return Localization.FileDialog_RCMR_Filter + "|*.rcmr"; }
    }

    public static string RFT_Filter
    {
      get { return Localization.FileDialog_RFT_Filter + "|*.rft"; }
    }

    public static string TXT_Filter
    {
      get { return Localization.FileDialog_TXT_Filter + "|*.txt"; }
    }

  }
}
