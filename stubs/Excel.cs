// Stand-in for Microsoft.Office.Interop.Excel (Excel through COM): the members that the
// Export page and BasePage call, handing on to NPOI so that the values land in the .xls file.
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPlatform { xlWindows = 2 }

    public class ApplicationClass
    {
        public ApplicationClass()
        {
            Workbooks = new Workbooks();
        }

        public Workbooks Workbooks { get; private set; }

        /// <summary>
        /// Quit does nothing in this stub, whereas Excel's Quit shuts the Excel application down.
        /// </summary>
        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        /// <summary>
        /// Every argument but Filename is ignored here, whereas Excel honours ReadOnly, Password,
        /// Format and the rest.
        /// </summary>
        public _Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
            object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            using (FileStream stream = new FileStream(Filename, FileMode.Open, FileAccess.Read))
            {
                return new _Workbook(Filename, new HSSFWorkbook(stream));
            }
        }
    }

    public class _Workbook
    {
        private string _path;
        private IWorkbook _workbook;

        internal _Workbook(string path, IWorkbook workbook)
        {
            _path = path;
            _workbook = workbook;
        }

        public IEnumerable<object> Sheets
        {
            get
            {
                for (int i = 0; i < _workbook.NumberOfSheets; i++)
                {
                    yield return new _Worksheet(_workbook.GetSheetAt(i));
                }
            }
        }

        public void Save()
        {
            using (FileStream stream = new FileStream(_path, FileMode.Create, FileAccess.Write))
            {
                _workbook.Write(stream);
            }
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            if (Convert.ToBoolean(SaveChanges))
            {
                Save();
            }
            _workbook = null;
        }
    }

    public class _Worksheet
    {
        private ISheet _sheet;

        internal _Worksheet(ISheet sheet)
        {
            _sheet = sheet;
        }

        public string Name
        {
            get { return _sheet.SheetName; }
        }

        public void Select(object Replace)
        {
            _sheet.Workbook.SetActiveSheet(_sheet.Workbook.GetSheetIndex(_sheet));
        }

        public Range get_Range(object Cell1, object Cell2)
        {
            CellReference cell = new CellReference(Cell1.ToString());
            return new Range(_sheet, cell.Row, cell.Col);
        }
    }

    /// <summary>
    /// The cells from a top-left cell on.
    /// </summary>
    public class Range
    {
        private ISheet _sheet;
        private int _row;
        private int _column;

        internal Range(ISheet sheet, int row, int column)
        {
            _sheet = sheet;
            _row = row;
            _column = column;
        }

        /// <summary>
        /// Writes at most maxRows rows and maxColumns columns of the recordset from this cell on; returns the rows written.
        /// </summary>
        public int CopyFromRecordset(object Data, object MaxRows, object MaxColumns)
        {
            List<object[]> rows = ((ADODB.Recordset)Data).Rows;
            int rowCount = Math.Min(rows.Count, Convert.ToInt32(MaxRows));
            for (int r = 0; r < rowCount; r++)
            {
                IRow row = _sheet.GetRow(_row + r) ?? _sheet.CreateRow(_row + r);
                for (int c = 0; c < Math.Min(rows[r].Length, Convert.ToInt32(MaxColumns)); c++)
                {
                    object value = rows[r][c];
                    if (value == null || value == DBNull.Value)
                    {
                        continue;
                    }
                    ICell cell = row.CreateCell(_column + c);
                    if (value is DateTime)
                    {
                        // Dates are written as dd/MM/yyyy text in this stub, whereas Excel's
                        // CopyFromRecordset enters them as date values.
                        cell.SetCellValue(((DateTime)value).ToString("dd/MM/yyyy"));
                    }
                    else if (value is bool)
                    {
                        cell.SetCellValue((bool)value);
                    }
                    else if (value is string || value is char)
                    {
                        cell.SetCellValue(value.ToString());
                    }
                    else
                    {
                        cell.SetCellValue(Convert.ToDouble(value));
                    }
                }
            }
            return rowCount;
        }
    }
}
