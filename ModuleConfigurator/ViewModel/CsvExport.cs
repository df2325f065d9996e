using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ModuleConfigurator.ViewModel
{
    /// <summary>
    /// Builds a CSV table row by row: AddRow starts a row, the indexer sets a cell of it by column
    /// name, and columns are written in the order they first appear.
    /// </summary>
    public class CsvExport
    {
        private readonly List<string> columns = new List<string>();
        private readonly List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();

        public void AddRow()
        {
            rows.Add(new Dictionary<string, object>());
        }

        public object this[string column]
        {
            set
            {
                if (!columns.Contains(column))
                    columns.Add(column);
                rows[rows.Count - 1][column] = value;
            }
        }

        /// <summary>
        /// Uses the culture's list separator (";" for ru-RU), as spreadsheets of that culture expect.
        /// </summary>
        public string Export()
        {
            var separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            var sb = new StringBuilder();
            sb.AppendLine(string.Join(separator, columns.Select(c => Escape(c, separator))));
            foreach (var row in rows)
                sb.AppendLine(string.Join(separator, columns.Select(c => Escape(row.TryGetValue(c, out var value) ? Convert.ToString(value) : "", separator))));
            return sb.ToString();
        }

        public void ExportToFile(string path)
        {
            File.WriteAllText(path, Export(), new UTF8Encoding(true));
        }

        private static string Escape(string value, string separator)
        {
            if (value == null)
                return "";
            // A cell holding the separator, a quote or a line break is quoted, its quotes doubled.
            if (value.Contains(separator) || value.Contains("\"") || value.Contains("\n") || value.Contains("\r"))
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            return value;
        }
    }
}
