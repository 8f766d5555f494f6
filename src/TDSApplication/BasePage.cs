using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Web.UI;
using Excel = Microsoft.Office.Interop.Excel;

/// <summary>
/// What the pages of the site share: alerts, and writing data into Excel templates.
/// </summary>
public class BasePage : Page
{
    public void ShowAlertMessage(string message)
    {
        // Single quotes are escaped because the message is placed inside a single-quoted script
        // string; any other quote would close it early.
        ScriptManager.RegisterStartupScript(this, GetType(), "Alert", "alert('" + message.Replace("'", "\\'") + "');", true);
    }

    /// <summary>
    /// Writes table i of the data set into range i of the workbook at path; ranges read
    /// "sheet,first row,column offset;" (row 1-based, offset 0 = column A).
    /// </summary>
    public void WriteExcel(DataSet data, string path, string ranges, bool hdrImg, string hdrImgPath, bool deducteeOnly)
    {
        // RemoveEmptyEntries drops the empty piece left after the trailing ';' that callers
        // append.
        string[] rangeList = ranges.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        Excel.ApplicationClass excel = new Excel.ApplicationClass();
        Excel._Workbook workbook = null;
        try
        {
            // The workbook is opened writable so that Save writes the data back to the same path.
            workbook = excel.Workbooks.Open(path,
                                            0, false, 5, "", "", true, Excel.XlPlatform.xlWindows,
                                            "\t", false, false, 0, true, 1, 0);
            // Tables and ranges are paired by position. Tables without a range, and ranges without
            // a table, are ignored.
            for (int i = 0; i < data.Tables.Count && i < rangeList.Length; i++)
            {
                string[] range = rangeList[i].Split(',');
                // Every sheet whose name matches gets the table. A table whose sheet name matches
                // none is skipped without error.
                foreach (object worksht in workbook.Sheets)
                {
                    Excel._Worksheet worksheet = (Excel._Worksheet)worksht;
                    if (worksheet.Name == range[0])
                    {
                        worksheet.Select(Type.Missing);
                        // The address is a single column letter plus the row. "Deduction
                        // Details,3,0" gives A3, and offset 2 gives C. Only offsets 0 to 25 yield
                        // a letter.
                        Excel.Range cell = worksheet.get_Range((char)('A' + Convert.ToInt32(range[2])) + range[1], Type.Missing);
                        cell.CopyFromRecordset(Export.ConvertToRecordset(data.Tables[i]),
                                               data.Tables[i].Rows.Count, data.Tables[i].Columns.Count);
                    }
                }
            }
            workbook.Save();
        }
        finally
        {
            // Excel lives on while a workbook is open or a COM object holds it (stubs/Excel.cs holds none)
            if (workbook != null)
            {
                workbook.Close(false, Type.Missing, Type.Missing);
                if (Marshal.IsComObject(workbook)) Marshal.ReleaseComObject(workbook);
            }
            excel.Quit();
            if (Marshal.IsComObject(excel)) Marshal.ReleaseComObject(excel);
            workbook = null;
            excel = null;
            // The sheet, range and recordset wrappers made in the loop are not released one by
            // one. Collecting and running finalizers drops their hold on Excel.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
