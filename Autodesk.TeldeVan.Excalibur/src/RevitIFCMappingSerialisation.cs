/*
 * Applies an IFC-to-Revit category mapping text file to an existing four-column mapping table.
 * Update reads tab-separated lines, normalises each IFC entity name and sorts each line into one
 * of four lists: elements, element types, types with an instance value, and elements with an
 * instance value. Only after the whole stream is read does it apply the lists in that order. Each
 * list is applied through a DataTable.Select filter that overwrites the Revit Category of every
 * matching row. Rows the file never matches keep their existing category.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace Autodesk.TeldeVan.Excalibur
{
    // used to import IFC to Revit category mappings
    class RevitIFCMappingSerialisation
    {
        // maps IFC4 element to IFC2x3
        static Dictionary<string, string> m_Ifc4toIfc2x3BuildingElementMappings;
        Stream m_Stream;

        /// <summary>
        /// Runs once before the class is first used and fills the IFC4-to-IFC2x3 name table; each
        /// key may appear only once, since Add throws on a duplicate.
        /// </summary>
        static RevitIFCMappingSerialisation()
        {
            m_Ifc4toIfc2x3BuildingElementMappings = new Dictionary<string, string>();
            m_Ifc4toIfc2x3BuildingElementMappings.Add("AirTerminal", "FlowTerminal");
            m_Ifc4toIfc2x3BuildingElementMappings.Add("CableCarrierFitting", "FlowFitting");
            m_Ifc4toIfc2x3BuildingElementMappings.Add("CableCarrierSegment", "FlowSegment");
            m_Ifc4toIfc2x3BuildingElementMappings.Add("ColumnStandardCase", "Column");
            m_Ifc4toIfc2x3BuildingElementMappings.Add("Interceptor", "FlowTreatmentDevice");
            m_Ifc4toIfc2x3BuildingElementMappings.Add("JunctionBox", "FlowFitting");
            m_Ifc4toIfc2x3BuildingElementMappings.Add("PipeFitting", "FlowFitting");
            m_Ifc4toIfc2x3BuildingElementMappings.Add("PipeSegment", "FlowSegment");
            m_Ifc4toIfc2x3BuildingElementMappings.Add("PlateStandardCase", "Plate");
            m_Ifc4toIfc2x3BuildingElementMappings.Add("LightFixture", "FlowTerminal");
            m_Ifc4toIfc2x3BuildingElementMappings.Add("MemberStandardCase", "Member");
            m_Ifc4toIfc2x3BuildingElementMappings.Add("SlabStandardCase", "Slab");
            m_Ifc4toIfc2x3BuildingElementMappings.Add("WasteTerminal", "FlowTerminal");
        }
        
        public RevitIFCMappingSerialisation(Stream stream)
        {
            m_Stream = stream;
        }

        public void Update(System.Data.DataTable dataTable)
        {
            var cachedInstances = new List<CachedInstance>();
            var cachedElements = new List<CachedElement>();
            var cachedTypes = new List<CachedType>();
            var cachedTypeInstances = new List<CachedTypeInstance>();

            // go through the IFC-Revit category mapping file, caching the mappings
            // so the elements can be updated before the types and instances
            using(var reader = new StreamReader(m_Stream))
            {
                // Disposing the reader closes the caller's stream, so each instance can run Update
                // only once.
                while(!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    if(line.StartsWith("#")) // comment
                    {
                        continue;
                    }

                    var separators = new Char[] {'\t'};
                    var fields = line.Split(separators);
                    // Lines with fewer than three tab-separated fields, including blank lines, are
                    // ignored; fields beyond the third are not read.
                    if(fields.Length >= 3)
                    {
                        var ifcElement = fields[0].Trim(); // IFC entity, i.e. WallStandardCase or WallStandardCaseType
                        var ifcType =  fields[1].Trim(); // instance name
                        var revitCategory = fields[2].Trim(); // Revit category

                        if(ifcType.StartsWith("[")) 
                        {
                            // lines starting with a '[' aren't valid mappings
                            continue;
                        }

                        // Underscores are removed from the instance value, so a field of
                        // SOME_VALUE is matched as SOMEVALUE against the table.
                        ifcType = ifcType.Replace("_", "");
                        // This is judged after the underscores are removed, so a second field made
                        // only of underscores counts as empty.
                        bool hasInstanceProperty = ifcType != null && ifcType.Length > 0;

                        // The prefix check ignores case, so IfcWall, ifcWall and IFCWall all
                        // become Wall.
                        if(ifcElement.StartsWith("ifc", true, CultureInfo.CurrentCulture))
                        {
                            ifcElement = ifcElement.Remove(0, 3);
                        }

                        // A name ending in Type, checked case-insensitively after the prefix is
                        // removed, is treated as a type: IfcWallType with an empty second field
                        // becomes a CachedType of WallType.
                        if(ifcElement.EndsWith("Type", true, CultureInfo.CurrentCulture))
                        {
                            if(hasInstanceProperty)
                            {
                                // With an instance value, a type line is later matched on type and
                                // instance only, without the element.
                                cachedTypeInstances.Add(new CachedTypeInstance(ifcElement, ifcType, revitCategory));
                            }
                            else
                            {
                                // The name keeps its Type suffix and is matched as-is against the
                                // type column.
                                cachedTypes.Add(new CachedType(ifcElement, revitCategory));
                            }
                        }
                        else
                        {
                            // For entities that are not types, the second field is read as an
                            // instance value under that element.
                            var element = ifcElement;
                            var instance = ifcType;
                            if(hasInstanceProperty)
                            {
                                cachedInstances.Add(new CachedInstance(element, instance, revitCategory));
                            }
                            else
                            {
                                cachedElements.Add(new CachedElement(element, revitCategory));
                            }
                        }
                    }
                }
            }

            // update existing mappings with cached values, IFC elements first
            // so the more specific type and instance mappings override them
            foreach(var cachedElement in cachedElements)
            {
                // UpdateElementMapping matches on the element column alone, so it also overwrites
                // the type and instance rows of that element.
                UpdateElementMapping(dataTable, cachedElement.element, cachedElement.revitCategory);
            }
            foreach(var cachedType in cachedTypes)
            {
                // Types are matched on the type column only, across all elements and instances; a
                // WallType line rewrites every row whose type cell is WallType, including its
                // instance rows.
                UpdateTypeMapping(dataTable, cachedType.type, cachedType.revitCategory);
            }
            foreach(var cachedTypeInstance in cachedTypeInstances)
            {
                UpdateTypeInstanceMapping(dataTable, cachedTypeInstance.type, cachedTypeInstance.instance, cachedTypeInstance.revitCategory);
            }
            foreach(var cachedInstance in cachedInstances)
            {
                // Element-instance lines run last, so where one of them and a type-instance line
                // hit the same row, the element-instance line's category is the one that stays.
                UpdateInstanceMapping(dataTable, cachedInstance.element, cachedInstance.instance, cachedInstance.revitCategory);
            }
        }

        void UpdateElementMapping(DataTable dataTable, string element, string revitCategory)
        {
            string filterText = "[" + CategoryManager.ELEMENT_COLUMN_NAME + "] = '" + DataTableSerialisation.EscapeFilterValue(element) + "'";
            if(filterText != null)
            {
                // DataTable.Select returns the matching rows of the table itself, so writing to
                // them changes the table in place; when nothing matches, the table is left
                // unchanged.
                var rowsToUpdate = dataTable.Select(filterText);
                foreach(var row in rowsToUpdate)
                {
                    row[CategoryManager.CATEGORY_COLUMN_NAME] = revitCategory;
                }
            }
        }

        /// <summary>
        /// The type name is derived by appending Type to the element, so the line IfcWall,
        /// STANDARD, Walls only matches rows with element Wall, type WallType and instance
        /// STANDARD.
        /// </summary>
        void UpdateInstanceMapping(DataTable dataTable, string element, string instance, string revitCategory)
        {
            string type = element + "Type";
            string filterText = "[" 
                + CategoryManager.ELEMENT_COLUMN_NAME + "] = '" + DataTableSerialisation.EscapeFilterValue(element) + "' and [" 
                + CategoryManager.TYPE_COLUMN_NAME + "] = '" + DataTableSerialisation.EscapeFilterValue(type) + "' and [" 
                + CategoryManager.INSTANCE_COLUMN_NAME + "] = '" + DataTableSerialisation.EscapeFilterValue(instance) + "'";

            if(filterText != null)
            {
                var rowsToUpdate = dataTable.Select(filterText);
                foreach(var row in rowsToUpdate)
                {
                    row[CategoryManager.CATEGORY_COLUMN_NAME] = revitCategory;
                }
            }
        }

        /// <summary>
        /// Matches on type and instance without the element column, so every element sharing that
        /// type name and instance is updated.
        /// </summary>
        void UpdateTypeInstanceMapping(DataTable dataTable, string type, string instance, string revitCategory)
        {
            string filterText = "[" 
                + CategoryManager.TYPE_COLUMN_NAME + "] = '" + DataTableSerialisation.EscapeFilterValue(type) + "' and [" 
                + CategoryManager.INSTANCE_COLUMN_NAME + "] = '" + DataTableSerialisation.EscapeFilterValue(instance) + "'";

            if(filterText != null)
            {
                var rowsToUpdate = dataTable.Select(filterText);
                foreach(var row in rowsToUpdate)
                {
                    row[CategoryManager.CATEGORY_COLUMN_NAME] = revitCategory;
                }
            }
        }

        void UpdateTypeMapping(DataTable dataTable, string type, string revitCategory)
        {
            
            string filterText = "[" + CategoryManager.TYPE_COLUMN_NAME + "] = '" + DataTableSerialisation.EscapeFilterValue(type) + "'";

            if(filterText != null)
            {
                var rowsToUpdate = dataTable.Select(filterText);
                foreach(var row in rowsToUpdate)
                {
                    row[CategoryManager.CATEGORY_COLUMN_NAME] = revitCategory;
                }
            }
        }

        /// <summary>
        /// Plain holders for parsed lines, kept so that the order of updates depends on the kind of
        /// line and not on its position in the file.
        /// </summary>
        struct CachedInstance
        {
            public readonly string element, instance, revitCategory;
            public CachedInstance(string element,string instance, string revitCategory)
            {
                this.element = element;
                this.instance = instance;
                this.revitCategory = revitCategory;
            }
        }
        struct CachedElement
        {
            public readonly string element, revitCategory;
            public CachedElement(string element, string revitCategory)
            {
                this.element = element;
                this.revitCategory = revitCategory;
            }
        }

        struct CachedType
        {
            public readonly string type, revitCategory;
            public CachedType(string type, string revitCategory)
            {
                this.type = type;
                this.revitCategory = revitCategory;
            }
        }

        struct CachedTypeInstance
        {
            public readonly string type, instance, revitCategory;
            public CachedTypeInstance(string type, string instance, string revitCategory)
            {
                this.type = type;
                this.instance = instance;
                this.revitCategory = revitCategory;
            }
        }

    }
}
