// Stand-in for the FastReport .NET report engine, which cannot be had here: only the members that
// TorraRo.Reports calls. It reads the .frx XML and renders the text objects of its report page's
// bands in document order as plain text: the objects of a band with the same Top on one line,
// ordered by Left and joined with a space. [Table.Column] is replaced with the value of the
// current row of that table (the row of the DataBand being repeated, else row 0), [Name] with the
// value of the parameter Name; unknown names render empty. A DataBand with a DataSource is
// repeated once per row of that table. The text export writes the text in UTF-8; printing hands
// it to the printer stand-in.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace FastReport
{
    public class PrintSettings
    {
        public bool ShowDialog { get; set; }

        public string Printer { get; set; }
    }

    public class ReportSettings
    {
        public bool ShowProgress { get; set; }
    }

    public class Report : IDisposable
    {
        private XmlDocument _Frx;
        private DataSet _Data;
        private Dictionary<string, object> _Parameters = new Dictionary<string, object>();
        private Dictionary<DataTable, DataRow> _CurrentRows = new Dictionary<DataTable, DataRow>();
        private string _PreparedText;

        public PrintSettings PrintSettings { get; } = new PrintSettings();

        public void LoadFromString(string frx)
        {
            _Frx = new XmlDocument();
            _Frx.LoadXml(frx);
        }

        /// <summary>
        /// Registers all the tables of data, found later by name.
        /// </summary>
        public void RegisterData(DataSet data)
        {
            _Data = data;
        }

        public void SetParameterValue(string name, object value)
        {
            _Parameters[name] = value;
        }

        public bool Prepare()
        {
            StringBuilder sb = new StringBuilder();
            foreach (XmlElement page in _Frx.DocumentElement.SelectNodes("ReportPage"))
            {
                RenderBands(page, sb);
            }
            _PreparedText = sb.ToString();
            return true;
        }

        public void Export(Export.ExportBase export, Stream stream)
        {
            export.Write(_PreparedText, stream);
        }

        public void Print()
        {
            string name = _Frx.DocumentElement.GetAttribute("ReportInfo.Name");
            if (string.IsNullOrEmpty(name))
            {
                name = "Report";
            }
            PrinterStandIn.PrintedFiles.Write(PrintSettings.Printer, name + ".txt", Encoding.UTF8.GetBytes(_PreparedText));
        }

        public void Dispose()
        {
        }

        private void RenderBands(XmlElement parent, StringBuilder sb)
        {
            foreach (XmlElement band in parent.ChildNodes.OfType<XmlElement>().Where(p => p.Name.EndsWith("Band")))
            {
                string dataSource = band.GetAttribute("DataSource");
                if (band.Name == "DataBand" && !string.IsNullOrEmpty(dataSource))
                {
                    DataTable table = FindTable(dataSource);
                    if (table == null)
                    {
                        continue;
                    }
                    foreach (DataRow row in table.Rows)
                    {
                        _CurrentRows[table] = row;
                        RenderBand(band, sb);
                    }
                    _CurrentRows.Remove(table);
                }
                else
                {
                    RenderBand(band, sb);
                }
            }
        }

        /// <summary>
        /// One line per distinct Top of the band's text objects, then the bands it holds.
        /// </summary>
        private void RenderBand(XmlElement band, StringBuilder sb)
        {
            var lines = band.ChildNodes.OfType<XmlElement>()
                .Where(p => p.Name == "TextObject")
                .GroupBy(p => Coordinate(p, "Top"))
                .OrderBy(g => g.Key);
            foreach (var line in lines)
            {
                sb.AppendLine(string.Join(" ", line.OrderBy(p => Coordinate(p, "Left")).Select(p => Evaluate(p.GetAttribute("Text")))));
            }
            RenderBands(band, sb);
        }

        private static float Coordinate(XmlElement textObject, string name)
        {
            string value = textObject.GetAttribute(name);
            return string.IsNullOrEmpty(value) ? 0 : float.Parse(value, CultureInfo.InvariantCulture);
        }

        private string Evaluate(string text)
        {
            return Regex.Replace(text, @"\[([^\[\]]+)\]", m => Convert.ToString(GetValue(m.Groups[1].Value.Trim())));
        }

        private object GetValue(string name)
        {
            int dot = name.IndexOf('.');
            if (dot < 0)
            {
                object value;
                return _Parameters.TryGetValue(name, out value) ? value : null;
            }
            DataTable table = FindTable(name.Substring(0, dot));
            string column = name.Substring(dot + 1);
            if (table == null || !table.Columns.Contains(column))
            {
                return null;
            }
            DataRow row;
            if (!_CurrentRows.TryGetValue(table, out row))
            {
                row = table.Rows.Count > 0 ? table.Rows[0] : null;
            }
            return row == null ? null : row[column];
        }

        private DataTable FindTable(string name)
        {
            return _Data != null && _Data.Tables.Contains(name) ? _Data.Tables[name] : null;
        }
    }
}

namespace FastReport.Utils
{
    public static class Config
    {
        public static ReportSettings ReportSettings { get; } = new ReportSettings();
    }
}

namespace FastReport.Export
{
    public abstract class ExportBase
    {
        internal abstract void Write(string text, Stream stream);
    }
}

namespace FastReport.Export.Text
{
    public class TextExport : ExportBase
    {
        internal override void Write(string text, Stream stream)
        {
            byte[] data = new UTF8Encoding(false).GetBytes(text);
            stream.Write(data, 0, data.Length);
        }
    }
}
