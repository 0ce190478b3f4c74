/*
 * Holds one IFC type's default Revit category and its instance-to-category entries, and answers
 * lookups by falling back to the default when the instance is empty or unknown.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.TeldeVan.Excalibur
{
    class TypeToCategoryMapper : IEnumerable<KeyValuePair<string, string>> 
    {        
        string m_Type;
        string m_DefaultCategory;
        Dictionary<string, string> m_InstanceMappings;

        internal TypeToCategoryMapper(string type, string defaultCategory)
        {
            m_Type = type;
            m_DefaultCategory = defaultCategory;
            // Instance keys are compared ignoring case under the invariant culture, unlike the
            // case-sensitive element and type dictionaries, so STANDARD and standard share one
            // entry.
            m_InstanceMappings = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        }

        public string Type { get { return m_Type; } }
        public string DefaultCategory 
        { 
            get { return m_DefaultCategory; }
            set { m_DefaultCategory = value; } 
        }

        internal void AddMapping(string instance, string category)
        {
            // An empty or null instance means the row describes the type itself, so it replaces
            // the default rather than adding a key.
            if(instance == null || instance.Length == 0)
            {
                DefaultCategory = category;
                return;
            }
            m_InstanceMappings[instance] = category;
        }

        internal string GetMapping(string instance)
        {
            if(instance == null || instance.Length == 0)
            {
                return DefaultCategory;
            }

            string category;
            if(!m_InstanceMappings.TryGetValue(instance, out category))
            {
                category = DefaultCategory;
            }
            return category;
        }

        /// <summary>
        /// Enumerates only the instance entries; the default is exposed separately through
        /// DefaultCategory, which ToDataTable reads for the type row.
        /// </summary>
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return m_InstanceMappings.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_InstanceMappings.GetEnumerator();
        }
    }
    
}
