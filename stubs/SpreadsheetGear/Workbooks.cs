// Stand-in for the SpreadsheetGear assembly (not the real library): opening a workbook hands the work
// on to DocumentFormat.OpenXml's SpreadsheetDocument.
using System.IO;
using DocumentFormat.OpenXml.Packaging;

namespace SpreadsheetGear
{
    public static class Factory
    {
        /// <summary>A new, empty set of workbooks.</summary>
        public static IWorkbookSet GetWorkbookSet() => new WorkbookSet();
    }

    public interface IWorkbookSet
    {
        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks
    {
        IWorkbook Open(string filename);
        IWorkbook OpenFromStream(Stream stream);
    }

    /// <summary>An open workbook: an editable xlsx package held in memory.</summary>
    public interface IWorkbook
    {
    }

    internal sealed class WorkbookSet : IWorkbookSet, IWorkbooks
    {
        public IWorkbooks Workbooks => this;

        /// <summary>Reads the file, which other readers may keep open, into memory.</summary>
        public IWorkbook Open(string filename)
        {
            using (var file = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return OpenFromStream(file);
            }
        }

        /// <summary>Copies the stream, so the caller may close it.</summary>
        public IWorkbook OpenFromStream(Stream stream)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            copy.Position = 0;
            return new Workbook(SpreadsheetDocument.Open(copy, true));
        }
    }

    internal sealed class Workbook : IWorkbook
    {
        internal Workbook(SpreadsheetDocument document) { }
    }
}
