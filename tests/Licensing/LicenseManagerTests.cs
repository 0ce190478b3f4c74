using System;
using Autodesk.TeldeVan.Excalibur.Licensing;
using Xunit;

namespace Autodesk.TeldeVan.Excalibur.Tests.Licensing
{
    public class LicenseManagerTests
    {
        /// <summary>
        /// Enum members are passed by name through nameof and parsed back in the test.
        /// </summary>
        [Theory]
        [InlineData(nameof(adlsdkLicenseMethod.NETWORK), LicenseModeEnum.NETWORK_LICENSE)]
        [InlineData(nameof(adlsdkLicenseMethod.STANDALONE), LicenseModeEnum.STANDALONE_LICENSE)]
        [InlineData(nameof(adlsdkLicenseMethod.MSSA), LicenseModeEnum.MSSA_LICENSE)]
        [InlineData(nameof(adlsdkLicenseMethod.USER), LicenseModeEnum.USER_LICENSE)]
        [InlineData(nameof(adlsdkLicenseMethod.UNKNOWN), LicenseModeEnum.UNKOWN_LICENSE)]
        public void GetLicenseMode_MapsTheReportedMethod(string method, LicenseModeEnum expected)
        {
            // Native.LicenseMethod is static, so the finally block puts back UNKNOWN for the other
            // tests.
            Native.LicenseMethod = (adlsdkLicenseMethod)Enum.Parse(typeof(adlsdkLicenseMethod), method);
            try
            {
                Assert.Equal(expected, LicenseManager.Instance().getLicenseMode());
            }
            finally
            {
                Native.LicenseMethod = adlsdkLicenseMethod.UNKNOWN;
            }
        }
    }
}
