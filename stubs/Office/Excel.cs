// Stand-in for NetOffice.ExcelApi (NetOffice's wrapper of Excel): Workbooks.Open reads a real .xls/.xlsx with ExcelDataReader, Cells[row, column].Value gives its values.
using System;
using System.Collections.Generic;
using System.IO;
using ExcelDataReader;

namespace NetOffice
{
    public class COMObject : IDisposable
    {
        public void DisposeChildInstances() { }
        /// <summary>
        /// Dispose and DisposeChildInstances do nothing here, whereas in NetOffice they release the
        /// underlying COM proxies.
        /// </summary>
        public void Dispose() { }
    }
}

namespace NetOffice.ExcelApi
{
    public class Application : COMObject
    {
        public bool DisplayAlerts { get; set; }
        public bool Visible { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();
        public void Quit() { }
    }

    public class Workbooks : COMObject
    {
        /// <summary>
        /// Only filename is used here; Excel would also apply the password, read-only and other
        /// arguments.
        /// </summary>
        public Workbook Open(string filename, object updateLinks, object readOnly, object format, object password, object writeResPassword, object ignoreReadOnlyRecommended, object origin, object delimiter, object editable, object notify, object converter, object addToMru, object local, object corruptLoad)
        {
            var wb = new Workbook();
            using (var fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var rd = ExcelReaderFactory.CreateReader(fs))
                do
                {
                    var ws = new Worksheet { Name = rd.Name };
                    for (int r = 1; rd.Read(); r++)
                        for (int c = 0; c < rd.FieldCount; c++)
                            if (rd.GetValue(c) != null) ws.Cells[r, c + 1].Value = rd.GetValue(c);
                    wb.Worksheets.List.Add(ws);
                } while (rd.NextResult());
            return wb;
        }
    }

    public class Workbook : COMObject
    {
        public Sheets Worksheets { get; } = new Sheets();
        public void Close() { }
    }

    public class Sheets : COMObject
    {
        internal List<Worksheet> List = new List<Worksheet>();
        public object this[object index] => index is string s ? List.Find(w => w.Name == s) ?? throw new ArgumentException("没有工作表 " + s) : List[Convert.ToInt32(index) - 1];
    }

    public class Worksheet : COMObject
    {
        public string Name;
        internal Dictionary<(int, int), object> Values = new Dictionary<(int, int), object>();
        public Range Cells => new Range(this, 1, 1);
    }

    public class Range : COMObject
    {
        readonly Worksheet sheet; readonly int row, col;
        internal Range(Worksheet s, int r, int c) { sheet = s; row = r; col = c; }
        public Range this[object rowIndex, object columnIndex] => new Range(sheet, row + Convert.ToInt32(rowIndex) - 1, col + Convert.ToInt32(columnIndex) - 1);
        public object Value
        {
            get => sheet.Values.TryGetValue((row, col), out var v) ? v : null;
            set => sheet.Values[(row, col)] = value;
        }
    }
}
