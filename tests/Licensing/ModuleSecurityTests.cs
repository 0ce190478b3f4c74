/*
 * Tests the refused-licence path. ModuleSecurity's singleton rejects validation and raises
 * LicenseChanged with Authorized false. GetLicenceCommand asks again, still succeeds as a command,
 * and records an analytics waypoint; afterwards only that command stays available. reportedWhile
 * collects the LicenseChanged events raised while an action runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ADPDesktopSDK;
using ADPDesktopSDK.Facets;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.TeldeVan.Excalibur.Licensing;
using Xunit;

namespace Autodesk.TeldeVan.Excalibur.Tests.Licensing
{
    public class ModuleSecurityTests
    {
        /// <summary>
        /// Subscribes only for the length of the action; the finally block unsubscribes even if the
        /// action throws, so later tests on the shared singleton see no stray handler.
        /// </summary>
        private static List<LicenseChangedEventArgs> reportedWhile(Action action)
        {
            var reported = new List<LicenseChangedEventArgs>();
            EventHandler<LicenseChangedEventArgs> onChanged = (sender, e) => reported.Add(e);
            ModuleSecurity.Instance.LicenseChanged += onChanged;
            try
            {
                action();
            }
            finally
            {
                ModuleSecurity.Instance.LicenseChanged -= onChanged;
            }
            return reported;
        }

        [Fact]
        public void ValidateLicense_IsRefusedAndReportedAsNotAuthorized()
        {
            // Starts true so the assert proves the call returned false.
            bool validated = true;
            List<LicenseChangedEventArgs> reported = reportedWhile(() => validated = ModuleSecurity.Instance.ValidateLicense(IntPtr.Zero, true));

            Assert.False(validated);
            Assert.False(Assert.Single(reported).Authorized);
            Assert.False(ModuleSecurity.Instance.CheckLicenseIsValid());
        }

        [Fact]
        public void GetLicence_AsksAgainAndIsRefused_SoOnlyGetLicenceStaysAvailable()
        {
            var getLicence = new GetLicenceCommand();
            var application = new UIApplication();
            string message = null;

            // Starts as Failed so that Succeeded can only come from Execute.
            Result result = Result.Failed;
            List<LicenseChangedEventArgs> reported = reportedWhile(() => result = getLicence.Execute(new ExternalCommandData(application), ref message, new ElementSet()));

            Assert.Equal(Result.Succeeded, result);
            Assert.False(Assert.Single(reported).Authorized);
            // The most recent tracked analytics event; its Component facet holds the waypoint
            // name.
            Component waypoint = ADPDesktopSDKAPI.TrackedEvents.Last().Value.Facet<Component>();
            Assert.Equal(AnalyticsWaypoint.WAYPOINT_REVIT_PLUGIN_GET_LICENSE, waypoint.Attributes["waypoint_name"]);
            Assert.True(getLicence.IsCommandAvailable(application, new CategorySet()));
            // Without a licence, returning one is not offered.
            Assert.False(new ReturnLicenceCommand().IsCommandAvailable(application, new CategorySet()));
        }
    }
}
