/*
 * Reads and writes the mapping table as delimited text over a stream supplied by the caller. Load
 * builds columns from the header line and rows from the remaining lines, accepting either tab or
 * comma as a separator, while Save always writes comma-separated text. Update reads the same
 * layout and overwrites the Revit Category of matching rows in an existing table. Each method
 * wraps the stream in a reader or writer whose disposal closes it, so one instance serves one
 * call.
 */
using System;
using System.Linq;
using System.Data;
using System.IO;

namespace Autodesk.TeldeVan.Excalibur
{
    class DataTableSerialisation
    {
        public const Char TAB = '\t';
        public const Char COMMA = ',';

        public readonly char[] SEPARATORS = new char[] { TAB, COMMA };
        Stream m_Stream;

        public DataTableSerialisation(Stream stream)
        {
            m_Stream = stream;
        }

        public System.Data.DataTable Load()
        {
            var dataTable = new System.Data.DataTable();
            using(var reader = new StreamReader(m_Stream))
            {
                // Both separators split every line, so a value that contains a comma or tab is cut
                // into extra fields.
                var headerFields = reader.ReadLine().Split(SEPARATORS);
                foreach(var headerField in headerFields)
                {
                    dataTable.Columns.Add(headerField);
                }

                while(!reader.EndOfStream)
                {
                    var fields = reader.ReadLine().Split(SEPARATORS);
                    var row = dataTable.NewRow();

                    // Only as many fields as there are headers are copied; any extra trailing
                    // fields are dropped.
                    for(int i = 0; i < headerFields.Length; ++i)
                    {
                        row[i] = fields[i];
                    }
                    dataTable.Rows.Add(row);
                }
            }

            return dataTable;
        }

        public void Save(System.Data.DataTable dataTable)
        {  
            char separator = COMMA;
            using(var writer = new StreamWriter(m_Stream))
            {
                var fieldNames = dataTable.Columns.Cast<DataColumn>()
                    .Select(column => column.ColumnName);
                writer.WriteLine(String.Join(separator.ToString(), fieldNames));

                foreach (DataRow row in dataTable.Rows)
                {
                    // DBNull cells are written as empty strings, so a table from ToDataTable
                    // round-trips through Load with empty type and instance fields.
                    var fields = row.ItemArray.Select(field => field.ToString());
                    writer.WriteLine(string.Join(separator.ToString(), fields));
                }

                writer.Flush();
            }
        }

        public void Update(System.Data.DataTable dataTable)
        {
            using(var reader = new StreamReader(m_Stream))
            {
                // Discards the header line; the columns are then taken by position as element,
                // type, instance and category.
                reader.ReadLine().Split(SEPARATORS);
                while(!reader.EndOfStream)
                {
                    var fields = reader.ReadLine().Split(SEPARATORS);
                    if(fields.Length >= 4) 
                    {
                        string element = fields[0]; 
                        string type = fields[1]; 
                        string instance = fields[2]; 
                        string revitCategory = fields[3];
                        UpdateInstanceMapping(dataTable, element, type, instance, revitCategory);
                    }
                }
            }
        }

        private void UpdateInstanceMapping(DataTable dataTable, string element, string type, string instance, string revitCategory)
        {
            string filterText = "[" + CategoryManager.ELEMENT_COLUMN_NAME + "] = '" + EscapeFilterValue(element) + "' and ";
            
            // An empty type in the file matches rows whose type cell is either empty or DBNull.
            // For the line "Wall,,,Walls", the filter matches element 'Wall' with both type and
            // instance empty or null, so only the element-level row changes.
            if(type == null || type.Length == 0)
            {
                filterText += "( ["+CategoryManager.TYPE_COLUMN_NAME+"] = '' or ["+CategoryManager.TYPE_COLUMN_NAME+"] is null) and";
            }
            else
            {
                filterText += "["+CategoryManager.TYPE_COLUMN_NAME+"] = '" + EscapeFilterValue(type) + "' and";
            }

            if(instance == null || instance.Length == 0)
            {
                filterText += "( ["+CategoryManager.INSTANCE_COLUMN_NAME+"] = '' or ["+CategoryManager.INSTANCE_COLUMN_NAME+"] is null)";
            }
            else
            {
                filterText += "["+CategoryManager.INSTANCE_COLUMN_NAME+"] = '" + EscapeFilterValue(instance) + "'";
            }


            if(filterText != null)
            {
                var rowsToUpdate = dataTable.Select(filterText);
                foreach(var row in rowsToUpdate)
                {
                    row[CategoryManager.CATEGORY_COLUMN_NAME] = revitCategory;
                }
            }
        }

        // quotes inside a filter string literal are written twice
        internal static string EscapeFilterValue(string value)
        {
            // For example, Door's becomes Door''s inside the filter literal. A null value passes
            // through unchanged, and string concatenation in the callers renders it as an empty
            // literal.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
