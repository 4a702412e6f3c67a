// Stand-in for Microsoft.Office.Interop.Excel: Excel is a host program with no COM here.
// Only the members fae_tool calls. Workbooks live in memory; SaveAs writes them as plain text
// (see WorkbookText below) and Open reads that text back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSaveAsAccessMode { xlNoChange = 1, xlShared = 2, xlExclusive = 3 }

    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        public bool DisplayAlerts { get; set; } = true;

        public Workbooks Workbooks { get; }

        // The sheet last activated, directly or through its workbook's Activate.
        public object ActiveSheet { get; internal set; }

        public void Quit() => ActiveSheet = null;
    }

    public class Workbooks
    {
        private readonly Application application;
        private readonly List<Workbook> workbooks = new List<Workbook>();

        internal Workbooks(Application application)
        {
            this.application = application;
        }

        // 1-based, as in Excel.
        public Workbook this[int index] => workbooks[index - 1];

        // A new workbook has three sheets, Sheet1 to Sheet3, as Excel's default.
        public Workbook Add(object Template)
        {
            var workbook = new Workbook(application, null);
            for (int i = 0; i < 3; i++)
                workbook.Worksheets.Add(null, null, null, null);
            workbooks.Add(workbook);
            return workbook;
        }

        // A file not in the form SaveAs writes opens with no sheets.
        public Workbook Open(string Filename)
        {
            var workbook = new Workbook(application, Filename);
            WorkbookText.Read(workbook, File.ReadAllText(Filename, Encoding.UTF8));
            workbooks.Add(workbook);
            return workbook;
        }
    }

    public interface _Workbook
    {
        Sheets Worksheets { get; }
        void Activate();
        void SaveAs(object Filename, object FileFormat = null, object Password = null, object WriteResPassword = null,
            object ReadOnlyRecommended = null, object CreateBackup = null,
            XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange, object ConflictResolution = null,
            object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null);
        void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null);
    }

    // Close does not save: the callers close without saving.
    public class Workbook : _Workbook
    {
        private string path;

        internal Workbook(Application application, string path)
        {
            Application = application;
            this.path = path;
            Worksheets = new Sheets(this);
        }

        public Sheets Worksheets { get; }

        internal Application Application { get; }

        internal Worksheet ActiveSheet { get; set; }

        // Makes this workbook's active sheet (the last activated, else the first) the application's.
        public void Activate()
        {
            if (ActiveSheet == null && Worksheets.Count > 0)
                ActiveSheet = (Worksheet)Worksheets[1];
            Application.ActiveSheet = ActiveSheet;
        }

        // Only Filename is used; a name without an extension gets ".xlsx", as Excel does.
        public void SaveAs(object Filename, object FileFormat = null, object Password = null, object WriteResPassword = null,
            object ReadOnlyRecommended = null, object CreateBackup = null,
            XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange, object ConflictResolution = null,
            object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null)
        {
            string name = Filename as string ?? path;
            int start = Math.Max(name.LastIndexOf('/'), name.LastIndexOf('\\')) + 1;
            if (name.IndexOf('.', start) < 0)
                name += ".xlsx";
            File.WriteAllText(name, WorkbookText.Write(this), new UTF8Encoding(false));
            path = name;
        }

        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            if (Application.ActiveSheet is Worksheet sheet && sheet.Workbook == this)
                Application.ActiveSheet = null;
        }
    }

    public class Sheets
    {
        private readonly Workbook workbook;
        private readonly List<Worksheet> sheets = new List<Worksheet>();

        internal Sheets(Workbook workbook)
        {
            this.workbook = workbook;
        }

        public int Count => sheets.Count;

        // 1-based; asking for a sheet past the last adds sheets up to it.
        public object this[int index]
        {
            get
            {
                while (sheets.Count < index)
                    Add(null, null, null, null);
                return sheets[index - 1];
            }
        }

        // Adds one sheet at the end, named SheetN; the arguments are ignored.
        public object Add(object Before, object After, object Count, object Type) => Add("Sheet" + (sheets.Count + 1));

        internal Worksheet Add(string name)
        {
            var sheet = new Worksheet(workbook, name);
            sheets.Add(sheet);
            return sheet;
        }
    }

    public interface _Worksheet
    {
        string Name { get; set; }
        Range Cells { get; }
        void Activate();
    }

    public class Worksheet : _Worksheet
    {
        internal Worksheet(Workbook workbook, string name)
        {
            Workbook = workbook;
            Name = name;
        }

        public string Name { get; set; }

        public Range Cells { get; } = new Range();

        internal Workbook Workbook { get; }

        public void Activate()
        {
            Workbook.ActiveSheet = this;
            Workbook.Application.ActiveSheet = this;
        }
    }

    // The cells of one sheet: Cells[row, column], 1-based, holding any value; null when empty.
    // An index below 1 throws ArgumentOutOfRangeException.
    public class Range
    {
        private readonly List<List<object>> rows = new List<List<object>>();

        public object this[int row, int column]
        {
            get
            {
                return row <= rows.Count && column <= rows[row - 1].Count ? rows[row - 1][column - 1] : null;
            }
            set
            {
                while (rows.Count < row)
                    rows.Add(new List<object>());
                List<object> cells = rows[row - 1];
                while (cells.Count < column)
                    cells.Add(null);
                cells[column - 1] = value;
            }
        }

        internal int RowCount => rows.Count;

        internal int ColumnCount(int row) => rows[row - 1].Count;
    }

    // The saved form: for each sheet a line "[sheet] Name", then one line per row with the cells
    // separated by tabs (an empty cell is empty). Every line ends with "\n". In names and cells a
    // backslash, tab, newline and carriage return are written \\, \t, \n, \r, and a leading '['
    // is written \[ so no row can be taken for a sheet line. Values are written with the
    // invariant culture and read back as strings.
    internal static class WorkbookText
    {
        private const string SheetMark = "[sheet] ";
        private const string Specials = "\\\t\n\r";
        private const string Codes = "\\tnr";

        public static string Write(Workbook workbook)
        {
            var text = new StringBuilder();
            for (int i = 1; i <= workbook.Worksheets.Count; i++)
            {
                var sheet = (Worksheet)workbook.Worksheets[i];
                text.Append(SheetMark).Append(Escape(sheet.Name)).Append('\n');
                for (int row = 1; row <= sheet.Cells.RowCount; row++)
                {
                    for (int column = 1; column <= sheet.Cells.ColumnCount(row); column++)
                    {
                        if (column > 1)
                            text.Append('\t');
                        object value = sheet.Cells[row, column];
                        if (value != null)
                            text.Append(Escape(Convert.ToString(value, CultureInfo.InvariantCulture)));
                    }
                    text.Append('\n');
                }
            }
            return text.ToString();
        }

        public static void Read(Workbook workbook, string text)
        {
            if (!text.StartsWith(SheetMark, StringComparison.Ordinal))
                return;
            string[] lines = text.Split('\n');
            int count = text.EndsWith("\n", StringComparison.Ordinal) ? lines.Length - 1 : lines.Length;
            Worksheet sheet = null;
            int row = 0;
            for (int i = 0; i < count; i++)
            {
                if (lines[i].StartsWith(SheetMark, StringComparison.Ordinal))
                {
                    sheet = workbook.Worksheets.Add(Unescape(lines[i].Substring(SheetMark.Length)));
                    row = 0;
                    continue;
                }
                row++;
                string[] cells = lines[i].Split('\t');
                for (int column = 1; column <= cells.Length; column++)
                {
                    if (cells[column - 1].Length > 0)
                        sheet.Cells[row, column] = Unescape(cells[column - 1]);
                }
            }
        }

        private static string Escape(string value)
        {
            var text = new StringBuilder(value.StartsWith("[", StringComparison.Ordinal) ? "\\" : "");
            foreach (char c in value)
            {
                int special = Specials.IndexOf(c);
                if (special < 0)
                    text.Append(c);
                else
                    text.Append('\\').Append(Codes[special]);
            }
            return text.ToString();
        }

        private static string Unescape(string value)
        {
            var text = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] != '\\' || i + 1 == value.Length)
                {
                    text.Append(value[i]);
                    continue;
                }
                int code = Codes.IndexOf(value[++i]);
                text.Append(code < 0 ? value[i] : Specials[code]);
            }
            return text.ToString();
        }
    }
}
