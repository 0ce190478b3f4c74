/*
 * Holds a mapping tree that runs from element to type to instance to Revit category label, with a
 * default label at the element and type levels. It also converts that tree to and from the
 * four-column DataTable. FromDataTable feeds each row into AddMapping, which creates an element
 * node defaulting to Generic Models when needed and passes the type and instance down to
 * ElementToTypeMapper. GetMapping walks the same path and returns the most specific label it
 * finds. ToDataTable walks the tree back into rows: one per element default, one per type default
 * and one per instance mapping.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Autodesk.TeldeVan.Excalibur
{
    class CategoryMapper : IEnumerable<ElementToTypeMapper>
    {
        /// <summary>
        /// Keyed with the default comparer, so element lookups are case-sensitive.
        /// </summary>
        Dictionary<string, ElementToTypeMapper> m_ElementMappings;

        public CategoryMapper()
        {
            m_ElementMappings = new Dictionary<string,ElementToTypeMapper>();
        }

        internal void Clear()
        {
            m_ElementMappings.Clear();
        }

        /// <summary>
        /// Sets only the element default; an existing node keeps its type mappings.
        /// </summary>
        internal void AddMapping(string element, string defaultCategory)
        {
            ElementToTypeMapper elementToTypeMapper;
            if (m_ElementMappings.TryGetValue(element, out elementToTypeMapper))
            {
                elementToTypeMapper.DefaultCategory = defaultCategory;
            }
            else
            {
                elementToTypeMapper = new ElementToTypeMapper(element, defaultCategory);
                m_ElementMappings[element] = elementToTypeMapper;
            }
        }

        internal void AddMapping(string element, string type, string category)
        {
            // A null instance makes ElementToTypeMapper set the type's default instead of adding
            // an instance entry.
            AddMapping(element, type, null, category);
        }

        internal void AddMapping(string element, string type, string instance, string category)
        {
            ElementToTypeMapper elementToTypeMapper;
            if(!m_ElementMappings.TryGetValue(element, out elementToTypeMapper))
            {
                // A node made here has Generic Models as its default until a row with an empty
                // type and an empty instance sets it.
                elementToTypeMapper = new ElementToTypeMapper(element, BuiltInCategoryMapper.GENERIC_MODELS);
                m_ElementMappings[element] = elementToTypeMapper;
            }
            elementToTypeMapper.AddMapping(type, instance, category);
        }

        public string GetMapping(string element)
        {
            ElementToTypeMapper elementToTypeMapper = null;
            m_ElementMappings.TryGetValue(element, out elementToTypeMapper);
            if(elementToTypeMapper == null)
            {
                return BuiltInCategoryMapper.GENERIC_MODELS;
            }

            return elementToTypeMapper.DefaultCategory;
        }

        /// <summary>
        /// An unknown element gives Generic Models; otherwise ElementToTypeMapper falls back from
        /// the instance entry to the type default and then to the element default.
        /// </summary>
        public string GetMapping(string element, string type, string instance)
        {
            ElementToTypeMapper elementToTypeMapper = null;
            m_ElementMappings.TryGetValue(element, out elementToTypeMapper);
            if(elementToTypeMapper == null)
            {
                return BuiltInCategoryMapper.GENERIC_MODELS;
            }

            return elementToTypeMapper.GetMapping(type, instance);
        }

        public IEnumerator<ElementToTypeMapper> GetEnumerator()
        {
            return m_ElementMappings.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_ElementMappings.Values.GetEnumerator();
        }
    }
    
    class CategoryMapperConverter
    {
        public static System.Data.DataTable ToDataTable(CategoryMapper categoryMapper)
        {
            var dataTable = new System.Data.DataTable("Import Mappings");

            dataTable.Columns.Add(CategoryManager.ELEMENT_COLUMN_NAME);
            dataTable.Columns.Add(CategoryManager.TYPE_COLUMN_NAME);
            dataTable.Columns.Add(CategoryManager.INSTANCE_COLUMN_NAME);
            dataTable.Columns.Add(CategoryManager.CATEGORY_COLUMN_NAME);

            foreach(var elementMapping in categoryMapper)
            {   
                // Nodes created by the four-argument AddMapping start with Generic Models, so they
                // produce this row even when the source table had no element-level row.
                if(elementMapping.DefaultCategory != null)
                {
                    var row = dataTable.NewRow();
                    // The type and instance cells are left unset, so they hold DBNull and are read
                    // back as empty strings by FromDataTable.
                    row[CategoryManager.ELEMENT_COLUMN_NAME] = elementMapping.Element;
                    row[CategoryManager.CATEGORY_COLUMN_NAME] = elementMapping.DefaultCategory;
                    dataTable.Rows.Add(row);
                }

                foreach(var typeMapping in elementMapping)
                {
                    if(typeMapping.DefaultCategory != null)
                    {
                        var row = dataTable.NewRow();
                        row[CategoryManager.ELEMENT_COLUMN_NAME] = elementMapping.Element;
                        row[CategoryManager.TYPE_COLUMN_NAME] = typeMapping.Type;
                        row[CategoryManager.CATEGORY_COLUMN_NAME] = typeMapping.DefaultCategory;
                        dataTable.Rows.Add(row);
                    }

                    foreach(var instanceMapping in typeMapping)
                    {   
                        var row = dataTable.NewRow();
                        row[CategoryManager.ELEMENT_COLUMN_NAME] = elementMapping.Element;
                        row[CategoryManager.TYPE_COLUMN_NAME] = typeMapping.Type;
                        row[CategoryManager.INSTANCE_COLUMN_NAME] = instanceMapping.Key;
                        row[CategoryManager.CATEGORY_COLUMN_NAME] = instanceMapping.Value;
                        dataTable.Rows.Add(row);
                    }
                }
            }

            return dataTable;
        }

        public static CategoryMapper FromDataTable(System.Data.DataTable dataTable)
        {
            
            // check all of the column names are available
            if(!dataTable.Columns.Contains(CategoryManager.ELEMENT_COLUMN_NAME)
            || !dataTable.Columns.Contains(CategoryManager.TYPE_COLUMN_NAME)
            || !dataTable.Columns.Contains(CategoryManager.INSTANCE_COLUMN_NAME)
            || !dataTable.Columns.Contains(CategoryManager.CATEGORY_COLUMN_NAME))
            { 
                // The CategoryManager constructor treats null as a rejected table and falls back
                // to its defaults.
                return null;
            }

            CategoryMapper categoryMapper = new CategoryMapper();
            // go through the DataTable copying relevant data into the dictionary 
            foreach(System.Data.DataRow row in dataTable.Rows)
            {
                var element = row[CategoryManager.ELEMENT_COLUMN_NAME].ToString();
                var type = row[CategoryManager.TYPE_COLUMN_NAME].ToString();
                // Empty or DBNull cells become empty strings, never null. A row with an empty type
                // and instance therefore sets the element default, and a row with a type but an
                // empty instance sets that type's default.
                var instance = row[CategoryManager.INSTANCE_COLUMN_NAME].ToString();
                var revitCategory = row[CategoryManager.CATEGORY_COLUMN_NAME].ToString();
                // A later row with the same element, type and instance overwrites an earlier one.
                categoryMapper.AddMapping(element, type, instance, revitCategory);
            }

            return categoryMapper;
        }

    }
}
