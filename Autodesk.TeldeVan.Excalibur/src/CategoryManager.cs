/*
 * Holds the process-wide IFC-to-Revit category mapping table and the CategoryMapper built from it.
 * On first use it loads a default table from an embedded CSV resource. It then prefers a user copy
 * in the product's app-data directory, and falls back to a copy of the defaults when that file is
 * absent, unreadable or missing a required column. Assigning DataTable rebuilds the mapper and
 * rewrites the user file, and GetMapping answers lookups from the current mapper.
 */
using System;
using System.IO;
using System.Data;
using System.Reflection;
using System.Linq;

namespace Autodesk.TeldeVan.Excalibur
{
    /// <summary>
    /// Singleton that contains the IFC to Revit category mappings.
    /// </summary>
    class CategoryManager
    {
        /// <summary>
        /// All four header names must be present for CategoryMapperConverter.FromDataTable to
        /// accept a table; the serialisers' row filters use the same names.
        /// </summary>
        public const string ELEMENT_COLUMN_NAME = "IFC Element";
        public const string TYPE_COLUMN_NAME = "IFC Type";
        public const string INSTANCE_COLUMN_NAME = "Instance";
        public const string CATEGORY_COLUMN_NAME = "Revit Category";

        #region Singleton
        static readonly Lazy<CategoryManager> lazy = new Lazy<CategoryManager>(() => new CategoryManager());
        public static CategoryManager Instance { get { return lazy.Value; } }
        #endregion

        CategoryMapper m_CategoryMapper;
        DataTable m_RevitCategoryMappingsTable;
        DataTable m_DefaultRevitCategoryMappingsTable;

        const string resourcePath = "Autodesk.TeldeVan.Excalibur.Resources.Csv.";
        const string defaultRevitCategoryMappingFilename = "defaultRevitCategoryMappings.csv";
        const string revitCategoryMappingFilename = "revitCategoryMappings.csv";

        CategoryManager()
        {
            var assembly = Assembly.GetExecutingAssembly();

            var resourceName = resourcePath + defaultRevitCategoryMappingFilename;
            // The embedded resource is the baseline that every fallback copies from, so it is
            // loaded outside the try block and a failure here is not caught.
            var serialiser = new DataTableSerialisation(assembly.GetManifestResourceStream(resourceName));
            m_DefaultRevitCategoryMappingsTable = serialiser.Load();

            try
            {
                string categoryMappingFilePath = getRevitCategoryMappingFilePath();

                if(File.Exists(categoryMappingFilePath))
                {
                    var fileStream = File.OpenRead(categoryMappingFilePath);
                    serialiser = new DataTableSerialisation(fileStream);
                    m_RevitCategoryMappingsTable = serialiser.Load();
                }
                else
                {
                    // The copy keeps the default table untouched when the working table is later
                    // edited.
                    m_RevitCategoryMappingsTable = m_DefaultRevitCategoryMappingsTable.Copy();
                }
            }
            catch
            {
                // Any failure while locating, opening or parsing the user file ends up here.
                m_RevitCategoryMappingsTable = m_DefaultRevitCategoryMappingsTable.Copy();
            }

            m_CategoryMapper = CategoryMapperConverter.FromDataTable(m_RevitCategoryMappingsTable);
            // A user copy that lacks one of the columns gives no mapper; the defaults serve instead.
            if (m_CategoryMapper == null)
            {
                m_RevitCategoryMappingsTable = m_DefaultRevitCategoryMappingsTable.Copy();
                m_CategoryMapper = CategoryMapperConverter.FromDataTable(m_RevitCategoryMappingsTable);
            }
        }

        /// <summary>
        /// Returns the held default table itself rather than a copy.
        /// </summary>
        public DataTable DefaultDataTable { get { return m_DefaultRevitCategoryMappingsTable; } }

        public DataTable DataTable
        { 
            // Callers get a copy, so their edits change neither the stored table nor the mapper
            // until the table is assigned back through the setter.
            get{return m_RevitCategoryMappingsTable.Copy();} 
            set 
            { 
                m_RevitCategoryMappingsTable = value;
                m_CategoryMapper = CategoryMapperConverter.FromDataTable(m_RevitCategoryMappingsTable);

                try
                {
                    // FileMode.Create truncates an existing file, so the saved table replaces the
                    // previous user mappings entirely.
                    var stream = new FileStream(getRevitCategoryMappingFilePath(), FileMode.Create);
                    var serialiser = new DataTableSerialisation(stream);
                    serialiser.Save(value);
                }
                catch{} // ignored as don't want to stop Revit from running if can't save to disk
            } 
        }

        internal string GetMapping(string element, string type, string instance)
        {
            return m_CategoryMapper.GetMapping(element,type,instance);
        }

        string getRevitCategoryMappingFilePath()
        {
            return Path.Combine(AppDataUtil.Instance.GetOrCreateProductAppDataDirectory(), revitCategoryMappingFilename);
        }
    }
}
