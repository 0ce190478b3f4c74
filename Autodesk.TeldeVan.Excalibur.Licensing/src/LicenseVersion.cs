/*
 * Exposes fixed product identification strings as static read-only properties. The values are
 * compiled in, and instances carry no state.
 */
namespace Autodesk.TeldeVan.Excalibur.Licensing
{
    public class LicenseVersion
    {
        public static string ProductName
        {
            get { return "ReCap Mesh Revit Plugin"; }
        }

        public static string ProductYear
        {
            get { return "2026"; }
        }

        public static string ProductVersion
        {
            get { return "2026.0.0.F"; }
        }

        public static string ProductKey
        {
            get { return "<PRODUCT_KEY>"; }
        }

        public LicenseVersion()
        {
        }
    }
}
