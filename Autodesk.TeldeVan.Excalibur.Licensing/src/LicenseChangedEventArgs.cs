/*
 * Carries a snapshot of license status to handlers of a license-change event. The constructor
 * copies thirteen values into private fields, and read-only properties return them unchanged.
 * Since nothing assigns the fields after construction, the snapshot cannot be altered once the
 * event is raised.
 */
using System;
using System.Runtime.InteropServices;

namespace Autodesk.TeldeVan.Excalibur.Licensing;

public class LicenseChangedEventArgs : EventArgs
{
    private bool m_Authorized;

    private int m_NumLicenseTotal;

    private string m_Id;

    private string m_Usage;

    private string m_Model;

    private string m_UserLicSubModel;

    private string m_ExpDate;

    private string m_State;

    private string m_Type;

    private string m_LicenseName;

    private string m_SerialNumber;

    private string m_OxygenUserName;

    private string m_LicenseMethod;

    public bool Authorized
    {
        // The returned bool is marshalled as a one-byte value when it crosses to unmanaged code,
        // matching the U1 marshalling on the constructor parameter.
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return m_Authorized;
        }
    }

    public int NumLicenseTotal => m_NumLicenseTotal;

    public string Id => m_Id;

    public string Usage => m_Usage;

    public string Model => m_Model;

    public string UserLicSubModel => m_UserLicSubModel;

    /// <summary>
    /// Returns the raw string that was passed in; no date parsing or validation happens here.
    /// </summary>
    public string ExpDate => m_ExpDate;

    public string State => m_State;

    public string Type => m_Type;

    public string LicenseName => m_LicenseName;

    public string SerialNumber => m_SerialNumber;

    public string OxygenUserName => m_OxygenUserName;

    public string LicenseMethod => m_LicenseMethod;

    /// <summary>
    /// Stores every argument as given, with no null checks or validation, so a null passed here
    /// comes back from the matching property.
    /// </summary>
    public LicenseChangedEventArgs([MarshalAs(UnmanagedType.U1)] bool authorized, int numLicenseTotal, string id, string usage, string model, string userLicSubModel, string expDate, string state, string type, string licenseName, string serialNumber, string oxygenUserName, string licenseMethod)
    {
        m_Authorized = authorized;
        m_NumLicenseTotal = numLicenseTotal;
        m_Id = id;
        m_Usage = usage;
        m_Model = model;
        m_UserLicSubModel = userLicSubModel;
        m_ExpDate = expDate;
        m_State = state;
        m_Type = type;
        m_LicenseName = licenseName;
        m_SerialNumber = serialNumber;
        m_OxygenUserName = oxygenUserName;
        m_LicenseMethod = licenseMethod;
    }
}
