/*
 * Stand-in for the package ExcelDataReader.DataSet, which the package registry does not serve.
 * It holds only what ExcelDataImporter calls: AsDataSet with a per-sheet configuration whose one
 * option is UseHeaderRow. It reads through the served ExcelDataReader's IExcelDataReader and makes
 * one DataTable per worksheet, named after the sheet, in workbook order.
 */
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
        /// <summary>
        /// The first row gives the column names; a blank or repeated header gets a unique
        /// generated name.
        /// </summary>
        public bool UseHeaderRow { get; set; }
    }

    public static class ExcelDataReaderExtensions
    {
        public static DataSet AsDataSet(this IExcelDataReader reader, ExcelDataSetConfiguration configuration = null)
        {
            var dataSet = new DataSet();
            reader.Reset();
            do
            {
                var tableConfiguration = configuration?.ConfigureDataTable?.Invoke(reader) ?? new ExcelDataTableConfiguration();
                dataSet.Tables.Add(ReadSheet(reader, tableConfiguration));
            }
            while (reader.NextResult());

            return dataSet;
        }

        private static DataTable ReadSheet(IExcelDataReader reader, ExcelDataTableConfiguration configuration)
        {
            var table = new DataTable(reader.Name);
            var first = true;
            while (reader.Read())
            {
                var isHeader = configuration.UseHeaderRow && first;
                first = false;

                // Rows can be wider than the ones before them, so columns are added as needed.
                while (table.Columns.Count < reader.FieldCount)
                {
                    table.Columns.Add(ColumnName(table, isHeader ? reader.GetValue(table.Columns.Count) : null), typeof(object));
                }

                if (isHeader)
                {
                    continue;
                }

                var row = table.NewRow();
                for (var i = 0; i < reader.FieldCount; i++)
                {
                    row[i] = reader.GetValue(i) ?? DBNull.Value;
                }
                table.Rows.Add(row);
            }

            return table;
        }

        private static string ColumnName(DataTable table, object header)
        {
            var name = Convert.ToString(header);
            if (string.IsNullOrWhiteSpace(name))
            {
                name = "Column" + table.Columns.Count;
            }

            var unique = name;
            for (var suffix = 1; table.Columns.Contains(unique); suffix++)
            {
                unique = name + "_" + suffix;
            }
            return unique;
        }
    }
}
