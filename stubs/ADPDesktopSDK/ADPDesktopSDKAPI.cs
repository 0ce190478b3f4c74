// Stand-in for the outside analytics SDK: keeps what it is given, sends nothing.
using System;
using System.Collections.Generic;

namespace ADPDesktopSDK
{
    /// <summary>The product a session is opened for.</summary>
    public class Product
    {
        public string ProductLineName { get; set; }
        public string ProductReleaseId { get; set; }
        public string ProductMasterId { get; set; }
        public string ProductBuildId { get; set; }
        public string ProductIdProvider { get; set; }
        public string ProductId { get; set; }
    }

    /// <summary>An event; its facets are created on first request, one per type.</summary>
    public class Core
    {
        public enum TypeEnum
        {
            EVENT_APPLICATION_ENVIRONMENT,
            EVENT_COMPONENT
        }

        public enum ScopeEnum
        {
            EVENT_SCOPE_APPLICATION_ENVIRONMENT_USAGE,
            EVENT_SCOPE_APPLICATION_SESSION_USAGE,
            EVENT_SCOPE_APPLICATION_OFFERING_USAGE,
            EVENT_SCOPE_APPLICATION_AUTHORIZATION_EVENT
        }

        private readonly Dictionary<Type, object> m_Facets = new Dictionary<Type, object>();

        public TypeEnum Type { get; set; }
        public ScopeEnum Scope { get; set; }

        public T Facet<T>() where T : new()
        {
            object facet;
            if (!m_Facets.TryGetValue(typeof(T), out facet))
            {
                facet = new T();
                m_Facets[typeof(T)] = facet;
            }
            return (T)facet;
        }
    }

    /// <summary>The SDK entry points. Tracked events are kept in a public list; every call returns 0.</summary>
    public static class ADPDesktopSDKAPI
    {
        public enum HeartBeatType
        {
            PASSIVE_HEARTBEAT,
            ACTIVE_HEARTBEAT
        }

        public enum LiFlowType
        {
            LI_FLOW_TYPE_START,
            LI_FLOW_TYPE_STOP
        }

        public static readonly List<KeyValuePair<string, Core>> TrackedEvents = new List<KeyValuePair<string, Core>>();

        public static int Initialize(Product product, out string sessionId)
        {
            sessionId = Guid.NewGuid().ToString();
            return 0;
        }

        public static int TrackEvent(string sessionId, Core core)
        {
            TrackedEvents.Add(new KeyValuePair<string, Core>(sessionId, core));
            return 0;
        }

        public static int OnCrash(string sessionId, uint fileCount, long fileHandle, long fileSize, string fileName) { return 0; }

        public static int HeartBeat(string sessionId, HeartBeatType type) { return 0; }

        public static int UpdateLiFlow(LiFlowType type) { return 0; }
    }
}
