using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace Velneto.RISr2.DataWindow.DataWindowBase
{
    /// <summary>
    /// Holds one TextBox per field name "TABLE.COLUMN", showing that column's value.
    /// </summary>
    public class DWContainer : Panel
    {
        /// <summary>
        /// Takes each value from the first row of the first table TABLE, in any of the data sets,
        /// that has a value for COLUMN; a name that finds none gets an empty text.
        /// </summary>
        public void LoadData(ArrayList dataSets, List<string> fieldNames)
        {
            foreach (string name in fieldNames)
            {
                string[] parts = name.Split('.');
                object value = parts.Length != 2 ? null : dataSets.OfType<DataSet>().Select(ds => FirstValue(ds, parts[0], parts[1])).FirstOrDefault(v => v != null);
                Box(name).Text = Convert.ToString(value);
            }
        }

        /// <summary>
        /// Loads the mapped columns from the data set of the mapping's name and returns their
        /// controls.
        /// </summary>
        public List<Control> LoadControls(List<FieldMapping> columnsToUpdate, ArrayList dataSets)
        {
            List<Control> controls = new List<Control>();
            foreach (FieldMapping mapping in columnsToUpdate)
            {
                DataSet dataSet = dataSets.OfType<DataSet>().FirstOrDefault(ds => ds.DataSetName == mapping.DataSetName);
                TextBox box = Box(mapping.TableName + "." + mapping.ColumnName);
                box.Text = Convert.ToString(dataSet == null ? null : FirstValue(dataSet, mapping.TableName, mapping.ColumnName));
                controls.Add(box);
            }
            return controls;
        }

        private TextBox Box(string name)
        {
            TextBox box = Controls[name] as TextBox;
            if (box == null)
            {
                box = new TextBox { Name = name };
                Controls.Add(box);
            }
            return box;
        }

        private static object FirstValue(DataSet dataSet, string tableName, string columnName)
        {
            DataTable table = dataSet.Tables[tableName];
            if (table == null || !table.Columns.Contains(columnName) || table.Rows.Count == 0) return null;
            return table.Rows[0][columnName];
        }
    }

    public class FieldMapping
    {
        public FieldMapping(string dataSetName, string tableName, string columnName)
        {
            DataSetName = dataSetName;
            TableName = tableName;
            ColumnName = columnName;
        }

        public string DataSetName { get; private set; }
        public string TableName { get; private set; }
        public string ColumnName { get; private set; }
    }
}
