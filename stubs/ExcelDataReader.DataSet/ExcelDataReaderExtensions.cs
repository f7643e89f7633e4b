// Stand-in for ExcelDataReader.DataSet (the AsDataSet extension of ExcelDataReader, not served by NuGet here):
// one DataTable per sheet, named after the sheet; with UseHeaderRow the first row gives the column names.
using System;
using System.Collections.Generic;
using System.Data;

namespace ExcelDataReader
{
    public class ExcelDataSetConfiguration
    {
        public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }
    }

    public class ExcelDataTableConfiguration
    {
        public bool UseHeaderRow { get; set; }
    }

    public static class ExcelDataReaderExtensions
    {
        public static DataSet AsDataSet(this IExcelDataReader reader, ExcelDataSetConfiguration configuration = null)
        {
            var set = new DataSet();
            reader.Reset();
            do
            {
                var useHeader = configuration?.ConfigureDataTable?.Invoke(reader)?.UseHeaderRow ?? false;
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    for (int i = 0; i < row.Length; i++) row[i] = reader.GetValue(i);
                    rows.Add(row);
                }
                set.Tables.Add(ToTable(reader.Name, rows, useHeader));
            } while (reader.NextResult());
            return set;
        }

        static DataTable ToTable(string name, List<object[]> rows, bool useHeader)
        {
            var table = new DataTable(name);
            object[] header = useHeader && rows.Count > 0 ? rows[0] : new object[0];
            int width = 0;
            foreach (var r in rows) width = Math.Max(width, r.Length);
            for (int i = 0; i < width; i++)
            {
                string col = i < header.Length ? Convert.ToString(header[i]) : null;
                if (string.IsNullOrEmpty(col)) col = "Column" + i;
                string unique = col;
                for (int n = 1; table.Columns.Contains(unique); n++) unique = col + "_" + n;
                // Every column is typed object here, while ExcelDataReader's own AsDataSet, with
                // its default UseColumnDataType, types a column after the values it holds.
                table.Columns.Add(unique, typeof(object));
            }
            int last = rows.FindLastIndex(r => Array.Exists(r, v => v != null && !(v is DBNull) && !(v is string s && s.Length == 0)));
            for (int r = useHeader ? 1 : 0; r <= last; r++)
            {
                var values = new object[width];
                for (int i = 0; i < width; i++) values[i] = i < rows[r].Length && rows[r][i] != null ? rows[r][i] : DBNull.Value;
                table.Rows.Add(values);
            }
            return table;
        }
    }
}
