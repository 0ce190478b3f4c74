/*
 * Builds one named usage waypoint for a plugin component and forwards it as a component event
 * through the shared AnalyticsManager. A caller creates it with a component and one of the
 * waypoint name constants, then adds string attributes with setAttribute. Calling send looks up
 * the component's registered name, copies the attributes and adds the waypoint name under a fixed
 * key. It then tracks the event with the component type "waypoint".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.TeldeVan.Excalibur
{
    // Used for collecting data from the Revit plugin
    internal class AnalyticsWaypoint
    {
        public enum ComponentEnum {
            COMPONENT_RECAP_MESH_REVIT_PLUGIN = 0
        };

        /// <summary>
        /// This key is reserved: setAttribute refuses it in any letter case, and send fills it with
        /// the waypoint name.
        /// </summary>
        private const string WAYPOINT_NAME_KEY = "waypoint_name";

        private const string COMPONENT_RECAP_MESH_REVIT_PLUGIN_NAME = "ReCap.Revit.Mesh.Plugin";
        private const string COMPONENT_TYPE_WAYPOINT = "waypoint";

        // Waypoint names, available on ReCap.Revit.Mesh.Plugin
        public const string WAYPOINT_REVIT_PLUGIN_LINK_MODEL = "ReCap.Revit.Mesh.Plugin.LinkModel";
        public const string WAYPOINT_REVIT_PLUGIN_RELINK_MODEL = "ReCap.Revit.Mesh.Plugin.RelinkModel";
        public const string WAYPOINT_REVIT_PLUGIN_UNLINK_MODEL = "ReCap.Revit.Mesh.Plugin.UnlinkModel";
        public const string WAYPOINT_REVIT_PLUGIN_ADD_LAYER_TO_DOCUMENT = "ReCap.Revit.Mesh.Plugin.AddLayerToDocument";
        public const string WAYPOINT_REVIT_PLUGIN_PROMOTE_TO_FAMILY = "ReCap.Revit.Mesh.Plugin.PromoteToFamily";
        public const string WAYPOINT_REVIT_PLUGIN_IMPORT_TRANSFORM = "ReCap.Revit.Mesh.Plugin.ImportTransform";
        public const string WAYPOINT_REVIT_PLUGIN_EXPORT_TRANSFORM = "ReCap.Revit.Mesh.Plugin.ExportTransform";
        public const string WAYPOINT_REVIT_PLUGIN_RESET_TRANSFORM = "ReCap.Revit.Mesh.Plugin.ResetTransform";
        public const string WAYPOINT_REVIT_PLUGIN_GET_LICENSE = "ReCap.Revit.Mesh.Plugin.GetLicence";
        public const string WAYPOINT_REVIT_PLUGIN_RETURN_LICENSE = "ReCap.Revit.Mesh.Plugin.ReturnLicence";

        /// <summary>
        /// Only one component is registered here, and an enum value without an entry makes send
        /// return without tracking anything.
        /// </summary>
        private static readonly Dictionary<ComponentEnum, string> m_ComponentNames = new Dictionary<ComponentEnum, string>
        {
            {ComponentEnum.COMPONENT_RECAP_MESH_REVIT_PLUGIN, COMPONENT_RECAP_MESH_REVIT_PLUGIN_NAME},
        };

        private ComponentEnum m_Component;
        private string m_WaypointName;
        /// <summary>
        /// Holds only the caller's attributes, because send works on a copy. Calling send again
        /// therefore tracks another event with the same data.
        /// </summary>
        private Dictionary<string, string> m_Attributes = new Dictionary<string, string>();
        private bool m_Sent = false;

        public AnalyticsWaypoint(ComponentEnum component, string waypoint_name)
        {
            m_Component = component;
            m_WaypointName = waypoint_name;
        }

        public void setAttribute(string attribute_key, string attribute_value)
        {
            // The check ignores case, so a key such as "Waypoint_Name" is dropped too.
            if (WAYPOINT_NAME_KEY.Equals(attribute_key, StringComparison.OrdinalIgnoreCase))
                return; // ignore
            // Dictionary.Add throws ArgumentException when the same key, with the same case, is
            // set twice.
            m_Attributes.Add(attribute_key, attribute_value);
        }

        public void send()
        {
            // An empty waypoint name means nothing is sent.
            if (m_WaypointName.Length <= 0)
                return;

            string component_name = null;
            m_ComponentNames.TryGetValue(m_Component, out component_name);
            if (component_name == null)
                return;

            // Because setAttribute blocks the reserved key in any case, adding the waypoint name
            // to this copy cannot collide with a caller's key.
            Dictionary<string, string> attributesMap = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> kvp in m_Attributes)
            {
                attributesMap.Add(kvp.Key, kvp.Value);
            }

            // Add this on last so that it overrides anything passed in
            attributesMap.Add(WAYPOINT_NAME_KEY, m_WaypointName);
            // Waypoints carry no metrics, and the result code returned by the tracking call is not
            // used.
            AnalyticsManager.Instance.trackComponentEvent(component_name, COMPONENT_TYPE_WAYPOINT, attributesMap, null);
            m_Sent = true;
        }
    }
}
