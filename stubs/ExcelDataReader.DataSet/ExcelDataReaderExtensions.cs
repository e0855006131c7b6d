// Replacement for the ExcelDataReader.DataSet package, which NuGet does not serve here.
// Reads every sheet of an IExcelDataReader (ExcelDataReader 3.6.0) into a DataSet:
// one DataTable per sheet, named after the sheet.
using System;
using System.Data;

namespace ExcelDataReader
{
    public class ExcelDataSetConfiguration
    {
        public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }
    }

    public class ExcelDataTableConfiguration
    {
        // The sheet's first row gives the column names.
        public bool UseHeaderRow { get; set; }
    }

    public static class ExcelDataReaderExtensions
    {
        /// <summary>
        /// In the library, configuration may be left out or passed as null, and columns can be
        /// given detected data types; here a null configuration throws and every column is typed
        /// object.
        /// </summary>
        public static DataSet AsDataSet(this IExcelDataReader self, ExcelDataSetConfiguration configuration)
        {
            DataSet result = new DataSet();
            do
            {
                ExcelDataTableConfiguration tableConfiguration = configuration.ConfigureDataTable == null ? new ExcelDataTableConfiguration() : configuration.ConfigureDataTable(self);
                DataTable table = new DataTable(self.Name);
                while (self.Read())
                {
                    if (table.Columns.Count == 0)
                    {
                        for (int i = 0; i < self.FieldCount; i++)
                        {
                            string name = tableConfiguration.UseHeaderRow ? Convert.ToString(self.GetValue(i)) : null;
                            if (string.IsNullOrEmpty(name) || table.Columns.Contains(name))
                                name = "Column" + i;
                            table.Columns.Add(name, typeof(object));
                        }
                        if (tableConfiguration.UseHeaderRow)
                            continue;
                    }
                    object[] values = new object[table.Columns.Count];
                    for (int i = 0; i < values.Length; i++)
                    {
                        values[i] = self.GetValue(i) ?? DBNull.Value;
                    }
                    table.Rows.Add(values);
                }
                result.Tables.Add(table);
            } while (self.NextResult());
            return result;
        }
    }
}
