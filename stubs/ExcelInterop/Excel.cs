// Stand-in for the Excel primary interop assembly: like the real one it only declares the COM
// interfaces of the Excel automation server (the members PubConsole's export calls). The work is
// done by an installed Excel (CLSID 00024500-0000-0000-C000-000000000046); where none is
// installed, creating the server fails as it would on a machine without Excel.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlWBATemplate
    {
        xlWBATChart = -4109,
        xlWBATExcel4IntlMacroSheet = 4,
        xlWBATExcel4MacroSheet = 3,
        xlWBATWorksheet = -4167
    }

    public enum XlFileFormat
    {
        xlExcel8 = 56,
        xlWorkbookNormal = -4143,
        xlCSV = 6
    }

    public enum XlSaveAsAccessMode
    {
        xlExclusive = 3,
        xlNoChange = 1,
        xlShared = 2
    }

    [ComImport, Guid("000208D5-0000-0000-C000-000000000046")]
    public interface Application
    {
        Workbooks Workbooks { get; }
        void Quit();
    }

    [ComImport, Guid("000208DB-0000-0000-C000-000000000046")]
    public interface Workbooks
    {
        Workbook Add(object Template);
    }

    [ComImport, Guid("000208DA-0000-0000-C000-000000000046")]
    public interface Workbook
    {
        Sheets Worksheets { get; }
        bool Saved { get; set; }
        void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local);
    }

    [ComImport, Guid("000208D7-0000-0000-C000-000000000046")]
    public interface Sheets
    {
        object this[object Index] { get; }
    }

    [ComImport, Guid("000208D8-0000-0000-C000-000000000046")]
    public interface Worksheet
    {
        Range Cells { get; }
        Range Columns { get; }
        Range get_Range(object Cell1, object Cell2);
    }

    [ComImport, Guid("00020846-0000-0000-C000-000000000046")]
    public interface Range
    {
        object this[object RowIndex, object ColumnIndex] { get; set; }
        object NumberFormatLocal { get; set; }
        Range EntireColumn { get; }
        object AutoFit();
    }
}
