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
            bool validated = true;
            List<LicenseChangedEventArgs> reported = reportedWhile(() => validated = ModuleSecurity.Instance.ValidateLicense(IntPtr.Zero, true));

            Assert.False(validated);
            Assert.False(Assert.Single(reported).Authorized);
            Assert.False(ModuleSecurity.Instance.CheckLicenseIsValid());
        }

        /// <summary>
        /// LicenseChangedEventHandler.Execute calls ReCapMeshRevitApp.HandleLicenseChangedEvent, and
        /// Mono cannot load ReCapMeshRevitApp (WPF field) even for that static call. So the layer
        /// beneath is tested: a change the service reports reaches the subscriber as raised, and a
        /// detached subscriber (as at shutdown) gets nothing more.
        /// </summary>
        [Fact]
        public void ReportedChange_ReachesSubscribersUntilTheyDetach()
        {
            List<LicenseChangedEventArgs> reported = reportedWhile(() => LicenseManager.RaiseLicenseChangedEvent(false, 2, "id", null, null, null, null, null, null, null, null, null, "NETWORK"));
            LicenseManager.RaiseLicenseChangedEvent(false, 0, null, null, null, null, null, null, null, null, null, null, null);

            LicenseChangedEventArgs e = Assert.Single(reported);
            Assert.Equal(2, e.NumLicenseTotal);
            Assert.Equal("id", e.Id);
        }

        [Fact]
        public void GetLicence_AsksAgainAndIsRefused_SoOnlyGetLicenceStaysAvailable()
        {
            var getLicence = new GetLicenceCommand();
            var application = new UIApplication();
            string message = null;

            Result result = Result.Failed;
            List<LicenseChangedEventArgs> reported = reportedWhile(() => result = getLicence.Execute(new ExternalCommandData(application), ref message, new ElementSet()));

            Assert.Equal(Result.Succeeded, result);
            Assert.False(Assert.Single(reported).Authorized);
            Component waypoint = ADPDesktopSDKAPI.TrackedEvents.Last().Value.Facet<Component>();
            Assert.Equal(AnalyticsWaypoint.WAYPOINT_REVIT_PLUGIN_GET_LICENSE, waypoint.Attributes["waypoint_name"]);
            Assert.True(getLicence.IsCommandAvailable(application, new CategorySet()));
            Assert.False(new ReturnLicenceCommand().IsCommandAvailable(application, new CategorySet()));
        }
    }
}
