namespace Autodesk.TeldeVan.Excalibur.Licensing
{
    /// <summary>
    /// The licence mode reported by LicenseManager.getLicenseMode; any licence method it does not
    /// know maps to UNKOWN_LICENSE.
    /// </summary>
    public enum LicenseModeEnum
    {
        NETWORK_LICENSE,
        STANDALONE_LICENSE,
        MSSA_LICENSE,
        USER_LICENSE,
        UNKOWN_LICENSE
    }
}
