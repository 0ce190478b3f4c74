// Stand-in for the outside analytics SDK: keeps what it is given, sends nothing.
using System.Collections.Generic;

namespace ADPDesktopSDK.Facets
{
    /// <summary>Component facet of an event.</summary>
    public class Component
    {
        public string ComponentName { get; set; }
        public string ComponentType { get; set; }
        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();

        public void SetComponentAttribute(string name, string value) { Attributes[name] = value; }

        public void SetComponentMetric(string name, string value) { }
    }

    /// <summary>Entitlement facet of an event.</summary>
    public class Entitlement
    {
        public string EntitlementLicenseId { get; set; }
        public string EntitlementUsage { get; set; }
        public string EntitlementModel { get; set; }
        public string EntitlementLicenseModel { get; set; }
        public int EntitlementQuantity { get; set; }
        public string EntitlementEnd { get; set; }
        public string EntitlementValidity { get; set; }
        public string EntitlementStatus { get; set; }

        public void SetEntitlementProperty(string name, string value) { }
    }
}
