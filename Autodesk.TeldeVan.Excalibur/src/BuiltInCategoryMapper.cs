/*
 * Builds, once per process through a lazy singleton, a two-way lookup between Revit category
 * display labels and BuiltInCategory values for a fixed list of categories. The constructor asks
 * LabelUtils for each category's label and fills a sorted label-to-category map. It then derives a
 * second map, keyed by the enum's text form, from that first map. Lookups in either direction fall
 * back to the Generic Models category when a key is missing, and the sorted labels are exposed for
 * display.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.TeldeVan.Excalibur
{
    /// <summary>
    /// The BuiltInCategoryMapper class allows to convert a BuiltInCategory
    /// integer (-2000xxx) to the actual string category name. Also allows
    /// the conversion from strings to BuiltInCategory integers.
    /// </summary>
    class BuiltInCategoryMapper
    {
        /// <summary>
        /// Resolved once when the type initialises; CategoryMapper, ElementToTypeMapper and
        /// TypeToCategoryMapper also use it as their fallback label.
        /// </summary>
        public static readonly string GENERIC_MODELS = LabelUtils.GetLabelFor(BuiltInCategory.OST_GenericModel);
        #region Singleton
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance on the first read of Instance and
        /// hands every later caller that same instance.
        /// </summary>
        static readonly Lazy<BuiltInCategoryMapper> lazy = new Lazy<BuiltInCategoryMapper>(() => new BuiltInCategoryMapper());
        public static BuiltInCategoryMapper Instance { get { return lazy.Value; } }
        #endregion

        // maps displayable category names to BuiltInCategory
        SortedDictionary<string, BuiltInCategory> m_CategoryNameMappings;
        // maps text representation of BuiltInCategory to displayable name
        Dictionary<string, string> m_BuiltInCategoryNameMappings;

        public BuiltInCategoryMapper()
        {
            // Named members and integer casts are mixed here; both go through the same label
            // lookup, so an entry is kept only when Revit can label it.
            var builtInCategories = new List<BuiltInCategory>() {
            BuiltInCategory.OST_Ramps,
            BuiltInCategory.OST_CableTrayFitting,
            BuiltInCategory.OST_StructConnections,
            BuiltInCategory.OST_Planting,
            BuiltInCategory.OST_Mass,
            BuiltInCategory.OST_DuctTerminal,
            BuiltInCategory.OST_CommunicationDevices,
            BuiltInCategory.OST_PipingSystem,
            BuiltInCategory.OST_PlumbingFixtures,
            BuiltInCategory.OST_Ceilings,
            (BuiltInCategory)(-2008163),
            BuiltInCategory.OST_ConduitFitting,
            BuiltInCategory.OST_Sprinklers,
            BuiltInCategory.OST_Doors,
            BuiltInCategory.OST_LightingDevices,
            (BuiltInCategory)(-2000090),
            BuiltInCategory.OST_Parking,
            BuiltInCategory.OST_DuctCurves,
            BuiltInCategory.OST_Conduit,
            BuiltInCategory.OST_StructuralTruss,
            BuiltInCategory.OST_Site,
            BuiltInCategory.OST_DuctSystem,
            (BuiltInCategory)(-2008160),
            BuiltInCategory.OST_DuctAccessory,
            BuiltInCategory.OST_FurnitureSystems,
            (BuiltInCategory)(-2000051),
            BuiltInCategory.OST_PipeCurves,
            BuiltInCategory.OST_Topography,
            BuiltInCategory.OST_StructuralFraming,
            BuiltInCategory.OST_ElectricalFixtures,
            BuiltInCategory.OST_DataDevices,
            BuiltInCategory.OST_LightingFixtures,
            (BuiltInCategory)(-2008150),
            BuiltInCategory.OST_GenericModel,
            BuiltInCategory.OST_ElectricalEquipment,
            BuiltInCategory.OST_CurtainWallPanels,
            BuiltInCategory.OST_FireAlarmDevices,
            BuiltInCategory.OST_Roads,
            BuiltInCategory.OST_Floors,
            BuiltInCategory.OST_Windows,
            BuiltInCategory.OST_Parts,
            BuiltInCategory.OST_Columns,
            BuiltInCategory.OST_GenericAnnotation,
            BuiltInCategory.OST_CurtainWallMullions,
            BuiltInCategory.OST_Walls,
            BuiltInCategory.OST_PipeFitting,
            BuiltInCategory.OST_StructuralColumns,
            (BuiltInCategory)(-2008161),
            (BuiltInCategory)(-2009060),
            BuiltInCategory.OST_CableTray,
            BuiltInCategory.OST_StructuralStiffener,
            BuiltInCategory.OST_Entourage,
            BuiltInCategory.OST_NurseCallDevices,
            BuiltInCategory.OST_Roofs,
            (BuiltInCategory)(-2009017),
            BuiltInCategory.OST_Rebar,
            BuiltInCategory.OST_DuctFitting,
            BuiltInCategory.OST_SpecialityEquipment,
            BuiltInCategory.OST_PipeAccessory,
            BuiltInCategory.OST_StructuralFoundation,
            BuiltInCategory.OST_SecurityDevices,
            BuiltInCategory.OST_StructuralFramingSystem,
            BuiltInCategory.OST_Casework,
            BuiltInCategory.OST_MechanicalEquipment,
            BuiltInCategory.OST_Furniture,
            BuiltInCategory.OST_Stairs
            };
            // SortedDictionary orders the labels with the default string comparer, which gives
            // RevitCategories its order; if two categories share a label, the later one in the
            // list wins.
            m_CategoryNameMappings = new SortedDictionary<string, BuiltInCategory>();
            foreach(var category in builtInCategories) {
                try 
                { 
                    m_CategoryNameMappings[LabelUtils.GetLabelFor(category)] = category; 
                }
                catch(InvalidOperationException) {     // occurs when the category is not available in this version of Revit
                }
            }

            // Built from the first map rather than from the list, so only categories that received
            // a label appear here.
            m_BuiltInCategoryNameMappings = new Dictionary<string, string>();
            foreach(var pair in m_CategoryNameMappings) 
            {
                var category = pair.Value;
                var categoryName = pair.Key;
                // The key is the enum's text form, so OST_Walls is stored under "OST_Walls" with
                // the walls label as its value.
                m_BuiltInCategoryNameMappings[category.ToString()] = categoryName;
            }
        }

        /// <summary>
        /// A label that is not in the map yields OST_GenericModel instead of an error; a null label
        /// throws ArgumentNullException from the dictionary lookup.
        /// </summary>
        public BuiltInCategory GetBuiltInCategory(string categoryName)
        {
            BuiltInCategory builtInCategory;
            if (!m_CategoryNameMappings.TryGetValue(categoryName, out builtInCategory))
                builtInCategory = BuiltInCategory.OST_GenericModel;
            return builtInCategory;
        }

        /// <summary>
        /// Takes the enum's text form, for example "OST_Walls", and returns its label; any unknown
        /// text returns the Generic Models label.
        /// </summary>
        public string GetCategoryName(string builtInName)
        {
            string categoryName;
            if (!m_BuiltInCategoryNameMappings.TryGetValue(builtInName, out categoryName))
                categoryName = GENERIC_MODELS;
            return categoryName;
        }

        /// <summary>
        /// Returns the live key collection of the sorted map, so the labels come out in sorted
        /// order.
        /// </summary>
        public ICollection<String> RevitCategories { get { return m_CategoryNameMappings.Keys; } }
    }
}
