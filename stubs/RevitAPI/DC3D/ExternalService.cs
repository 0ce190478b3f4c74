// Stand-in for the CAD host's API (Autodesk.Revit.*): plain, with real behaviour only where the plug-in's logic runs through it.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>A Guid-valued id; equal when the Guids are.</summary>
    public class GuidEnum
    {
        public GuidEnum(Guid guid) { Guid = guid; }

        public Guid Guid { get; }

        public override bool Equals(object obj) { return obj is GuidEnum other && other.GetType() == GetType() && other.Guid == Guid; }
        public override int GetHashCode() { return Guid.GetHashCode(); }
    }
}

namespace Autodesk.Revit.DB.ExternalService
{
    public class ExternalServiceId : GuidEnum
    {
        public ExternalServiceId(Guid guid) : base(guid) { }
    }

    public interface IExternalServer
    {
        string GetDescription();
        string GetName();
        Guid GetServerId();
        ExternalServiceId GetServiceId();
        string GetVendorId();
    }

    public interface IExternalService { }

    /// <summary>Keeps the ids of the active servers.</summary>
    public class MultiServerService : IExternalService
    {
        private List<Guid> m_ActiveServerIds = new List<Guid>();

        public void AddServer(IExternalServer server) { }

        public void RemoveServer(Guid serverId) { m_ActiveServerIds.Remove(serverId); }

        /// <summary>The live list: changes the caller makes to it take effect.</summary>
        public IList<Guid> GetActiveServerIds() { return m_ActiveServerIds; }

        public void SetActiveServers(IList<Guid> serverIds) { m_ActiveServerIds = new List<Guid>(serverIds); }
    }

    /// <summary>One service per id, created on first request.</summary>
    public static class ExternalServiceRegistry
    {
        private static readonly Dictionary<ExternalServiceId, MultiServerService> s_Services = new Dictionary<ExternalServiceId, MultiServerService>();

        public static IExternalService GetService(ExternalServiceId serviceId)
        {
            MultiServerService service;
            if (!s_Services.TryGetValue(serviceId, out service))
            {
                service = new MultiServerService();
                s_Services[serviceId] = service;
            }
            return service;
        }
    }

    public static class ExternalServices
    {
        public static class BuiltInExternalServices
        {
            public static ExternalServiceId DirectContext3DService { get; } = new ExternalServiceId(new Guid("a7d4a0a0-3b4e-4d4c-9d3a-2f0c5e8b1d01"));
        }
    }
}
