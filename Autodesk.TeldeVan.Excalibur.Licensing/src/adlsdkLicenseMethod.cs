namespace Autodesk.TeldeVan.Excalibur.Licensing
{
    /// <summary>
    /// The licence method as the native licensing service reports it. UNKNOWN is reported while
    /// no licence is held.
    /// </summary>
    internal enum adlsdkLicenseMethod
    {
        UNKNOWN,
        NETWORK,
        STANDALONE,
        MSSA,
        USER
    }
}
