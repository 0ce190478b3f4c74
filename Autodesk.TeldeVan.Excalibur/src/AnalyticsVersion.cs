// Some fields need to be set by configuration/release
// to allow for easy versioning

namespace Autodesk.TeldeVan.Excalibur
{
    /// <summary>
    /// These values fill the Product in Startup. Release and build ids change with each release.
    /// </summary>
    internal class AnalyticsVersion
    {
        internal const string ProductLineName = "RECAPREVIT";
        internal const string ProductMasterId = "{A5A72F34-98AF-4BD7-A9D2-6E5FAFEE3EA9}";
        internal const string ProductReleaseId = "2026";
        internal const string ProductBuildId = "2026.0.0.222";
    }
}
