// SKELETON - to be filled in
using System;
using System.Data;
using System.IO;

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
        public PrintSettings PrintSettings { get; } = new PrintSettings();
        public void LoadFromString(string frx) { throw new NotImplementedException(); }
        public void RegisterData(DataSet data) { throw new NotImplementedException(); }
        public void SetParameterValue(string name, object value) { throw new NotImplementedException(); }
        public bool Prepare() { throw new NotImplementedException(); }
        public void Export(Export.ExportBase export, Stream stream) { throw new NotImplementedException(); }
        public void Print() { throw new NotImplementedException(); }
        public void Dispose() { }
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
    }
}

namespace FastReport.Export.Text
{
    public class TextExport : ExportBase
    {
    }
}
