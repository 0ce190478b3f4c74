/*
 * Holds one IFC element's default Revit category and its per-type TypeToCategoryMapper nodes,
 * keyed case-sensitively by type name. AddMapping routes an empty type and instance to the element
 * default, a null instance to the type default, and anything else down to the type node.
 * GetMapping falls back to the element default when the type is empty or unknown.
 */
using System.Collections.Generic;

namespace Autodesk.TeldeVan.Excalibur
{
    class ElementToTypeMapper : IEnumerable<TypeToCategoryMapper>
    {
        string m_Element;
        string m_DefaultCategory;
        Dictionary<string, TypeToCategoryMapper> m_TypeMappings;

        public ElementToTypeMapper(string element, string defaultCategory)
        {
            m_TypeMappings = new Dictionary<string, TypeToCategoryMapper>();
            m_Element = element;
            m_DefaultCategory = defaultCategory;
        }

        public string Element { get { return m_Element; } }

        public string DefaultCategory
        { 
            get { return m_DefaultCategory; } 
            set { m_DefaultCategory = value; } 
        }

        internal void AddMapping(string type, string instance, string category)
        {
            if((type == null || type.Length == 0) 
            && (instance == null || instance.Length == 0))
            {
                // When both type and instance are empty, the row describes the element as a whole.
                DefaultCategory = category;
                return;
            }

            TypeToCategoryMapper typeToCategoryMapper;
            if(!m_TypeMappings.TryGetValue(type, out typeToCategoryMapper)) 
            {
                // New type nodes start at Generic Models rather than at this element's default, so
                // a type added only through instance rows reports Generic Models for unmapped
                // instances.
                typeToCategoryMapper = new TypeToCategoryMapper(type, BuiltInCategoryMapper.GENERIC_MODELS);
                m_TypeMappings[type] = typeToCategoryMapper;
            }

            if(instance == null)
            {
                typeToCategoryMapper.DefaultCategory = category;
                return;
            }
            else
            {
                typeToCategoryMapper.AddMapping(instance, category);
            }
        }

        internal string GetMapping(string type, string instance)
        {
            if(type == null || type.Length == 0)
            {
                return DefaultCategory;
            }

            TypeToCategoryMapper typeToCategoryMapper = null;
            m_TypeMappings.TryGetValue(type, out typeToCategoryMapper);
            if(typeToCategoryMapper == null)
            {
                return DefaultCategory;
            }
            
            // The instance lookup is delegated; an unknown or empty instance yields the type
            // default.
            return typeToCategoryMapper.GetMapping(instance);
        }

        public IEnumerator<TypeToCategoryMapper> GetEnumerator()
        {
            return m_TypeMappings.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_TypeMappings.Values.GetEnumerator();
        }
    }
}
