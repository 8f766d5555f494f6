/*
 * Builds Excel downloads of tax-deduction data for the branch and financial year held in session.
 * Page_Load fills the form and quarter lists from the license features and sets _financialYear.
 * btnExport_Click fetches the selected form's deduction and challan lists through
 * ImportExportFacade and turns them into DataTables by reflection in GetTableFromList.
 * RemoveDeductionColumns and RemoveChallanColumns then trim those tables to the columns each
 * template expects. The data is written into a copy of a template workbook under UserFiles, and
 * that file, or a zip of several, is streamed back; master lists instead go out as rendered
 * GridView HTML, and btnBlank_Click streams an empty template chosen by the same year, quarter and
 * checkbox rules.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Data;
using System.Collections;
using ADODB;
using DataType = ADODB.DataTypeEnum;
using Jalsano;
using Jalsano.TDS.BusinessLayer;
using Jalsano.TDS.BusinessObjects;
using System.Web.UI;
using Excel = Microsoft.Office.Interop.Excel;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Web.UI.WebControls;
using System.Linq;

using Jalsano.TDS.BusinessLayer.Facade;
using Jalsano.WebLicense;
using Jalsano.Framework;
using Ionic.Zip;

public partial class Export : BasePage
{
    #region Declarations

    /// <summary>
    /// Paths of the workbooks written during one Form24 or Form26 export; the loop resets the list
    /// before writing, and every path in it is added to the zip sent back.
    /// </summary>
    private List<string> excelCreated = new List<string>();
    /// <summary>
    /// Integer financial year from session, assigned at the end of Page_Load. ASP.NET runs
    /// Page_Load before postback event handlers, so the column helpers, GetTableFromList and the
    /// salary file name all see the current year when a button is clicked.
    /// </summary>
    private int _financialYear = 0;
    /// <summary>
    /// Set by each form case of btnExport_Click from the fetched row counts; when it is still false
    /// after the switch, the user gets the no-records alert instead of a file.
    /// </summary>
    private bool _hasRecords;
    #endregion

    #region Events

    /// <summary>
    /// Runs on every request: the theme link and the checker-maker redirect apply on postbacks too,
    /// while the dropdown contents are built only on the first load.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // The stylesheet link is added on every request, postbacks included, because controls
        // added to the header at run time are not restored from view state; Session["SelectTheme"]
        // must hold a value or the ToString call throws.
        Literal litStyle = new Literal();
        litStyle.Text = "<link href=\"" + Page.ResolveUrl("~/App_Themes/Standard/" + Session["SelectTheme"].ToString()) + "\" " +
            " \r\n            type=\"text/css\" rel=\"stylesheet\" />";
        Page.Header.Controls.Add(litStyle);

        // The lists are filled only once; on postback view state restores their items, so filling
        // them again would duplicate every entry.
        if (!IsPostBack)
        {
            Master.PanelHeader = "Import / Export-> Excel Export";

            // Quarter text and value are the same digit; btnExport_Click and the template rules
            // read the value as a number, and index 3 is quarter 4.
            cmbQuarter.Items.Add(new ListItem("1", "1"));
            cmbQuarter.Items.Add(new ListItem("2", "2"));
            cmbQuarter.Items.Add(new ListItem("3", "3"));
            cmbQuarter.Items.Add(new ListItem("4", "4"));

            // The hidden flag defaults to "0" and becomes "1" only when any one of the
            // import/export, correction or e-return flags is licensed for the session year.
            hdnShowRefNo.Value = "0";
            if (ApplicationHelper.Current.License.Features[SessionHelper.Current.FinancialYear].
                        AccessControls[Access.EnableImportExport]
                        || ApplicationHelper.Current.License.Features[SessionHelper.Current.FinancialYear].
                        AccessControls[Access.DoCorrection]
                        || ApplicationHelper.Current.License.Features[SessionHelper.Current.FinancialYear].
                        AccessControls[Access.DoEReturn])
            {
                hdnShowRefNo.Value = "1";
                // Making chkCustID visible matters beyond display: every template and column rule
                // requires the box to be both checked and visible before it uses the R templates
                // or keeps the CustID column.
                chkCustID.Visible = true;            
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "EnableDisable", "EnableDisable();", true);
            }

            /*for continuity of downloading unselected Form types are removed for Logins*/
            if (ApplicationHelper.Current.License.Features[SessionHelper.Current.FinancialYear].
                AccessControls[Access.EnableForm24])
            {
                // The option values are the codes btnExport_Click and btnBlank_Click switch on: 1
                // Form24, 2 Form26, 3 Form27, 7 Form27E, 4 SalaryDetails, 5 Employee Master, 6
                // NonEmployee Master; they must stay in step with those switches.
                cmbForm.Items.Add(new ListItem("Form24", "1"));
            }
            if (ApplicationHelper.Current.License.Features[SessionHelper.Current.FinancialYear].
                AccessControls[Access.EnableForm26])
            {
                cmbForm.Items.Add(new ListItem("Form26", "2"));
            }
            if (ApplicationHelper.Current.License.Features[SessionHelper.Current.FinancialYear].
                AccessControls[Access.EnableForm27])
            {
                cmbForm.Items.Add(new ListItem("Form27", "3"));
            }

            if (ApplicationHelper.Current.License.Features[SessionHelper.Current.FinancialYear].
                AccessControls[Access.EnableForm27E])
            {
                cmbForm.Items.Add(new ListItem("Form27E", "7"));
            }

            // SalaryDetails is added unconditionally, so before the bank-upload rule below runs it
            // is always in the list.
            cmbForm.Items.Add(new ListItem("SalaryDetails", "4"));
            // Bank-upload licences for users who are not super admins lose the three form entries
            // and SalaryDetails. ListItemCollection.Remove matches an item by text and value, so a
            // form that was never added is simply not found and nothing happens.
            if (ApplicationHelper.Current.License.Features[SessionHelper.Current.FinancialYear].
                AccessControls[Access.EnableBankUpload] && !SessionHelper.Current.AuthenticationService.AuthenticatedUser.IsSuperAdmin)
            {
                cmbForm.Items.Remove(new ListItem("Form24", "1"));
                cmbForm.Items.Remove(new ListItem("Form26", "2"));
                cmbForm.Items.Remove(new ListItem("Form27", "3"));
                cmbForm.Items.Remove(new ListItem("SalaryDetails", "4"));
            }

            // The master entries are added after the bank-upload removal, so that rule does not
            // take them out; Employee Master follows the Form24 flag, NonEmployee Master either
            // the Form26 or the Form27 flag.
            if (ApplicationHelper.Current.License.Features[SessionHelper.Current.FinancialYear].
                        AccessControls[Access.EnableForm24])
            {
                cmbForm.Items.Add(new ListItem("Employee Master", "5"));
            }
            if (ApplicationHelper.Current.License.Features[SessionHelper.Current.FinancialYear].
                AccessControls[Access.EnableForm26] || ApplicationHelper.Current.License.Features[SessionHelper.Current.FinancialYear].
                AccessControls[Access.EnableForm27])
            {
                cmbForm.Items.Add(new ListItem("NonEmployee Master", "6"));
            }
            // Selects the first remaining entry, which decides the default form on first display.
            cmbForm.SelectedIndex = 0;
        }
        // Runs on every request, so under checker-maker licensing a user without the
        // ClientDataExport feature assigned is redirected before any button handler on this page
        // can run.
        if (ApplicationHelper.Current.License.Features[SessionHelper.Current.FinancialYear].
            AccessControls[Access.EnableCheckerMaker])
        {
            UserRolesFacade userFacade = new UserRolesFacade();
            UserRoles userRoles = userFacade.GetLicences(SessionHelper.Current.AuthenticationService.AuthenticatedUser.UserID);
            if (!userRoles.Features.Any(item => item.FeatureName == Feature.ClientDataExport.ToString() &&
                item.IsAssigned == true))
                Response.Redirect("../Shared/Home.aspx");
        }
        // Kept here rather than inside the handlers so that every later method, including the
        // private helpers, reads one converted year value.
        _financialYear = Common.ConvertToInt(SessionHelper.Current.FinYear);
    }

    /// <summary>
    /// Builds the export for the selected form and quarter. Forms 24 and 26 write chunked workbooks
    /// and send a zip from inside their cases. Forms 27, 27E and SalaryDetails only copy a template
    /// and leave the writing and sending to the shared code after the switch. The master lists
    /// return early through ExportMaster.
    /// </summary>
    protected void btnExport_Click(object sender, EventArgs e)
    {
        // Fetched once for the branch; forms 26, 27 and 27E pass its negation to the facade when
        // IsMelbeRia is true, and false otherwise, while Form24 always passes false.
        bool getZoroIndStatus = new CompanyFacade().IsBranchZORO(SessionHelper.Current.SelectedBranchID);
        // create a start and stop watch
        var exportWatch = new System.Diagnostics.Stopwatch();

        // begin timing
        exportWatch.Start();
        DataTable dtDedTable = null, dtChallan = null;

        // Templates are read from the Templates folder beside the page's parent folder, while
        // output goes under the application root.
        string templatesPath = Server.MapPath("..") + "\\Templates";
        string rootPath = Server.MapPath("~");
        int brId = SessionHelper.Current.SelectedBranchID;//used directly in the below function calls
        int FYear = Common.ConvertToInt(SessionHelper.Current.FinYear);
        // Turns the integer year into a span label: 2019 gives "2019" + "-" + "2020".Substring(2),
        // that is "2019-20".
        string finYear = Common.ConvertToString(FYear) + "-" + Common.ConvertToString(FYear + 1).Substring(2);
        string exportPath = rootPath + "\\UserFiles";
        // Each level is created separately so a missing parent never stops the next one; the
        // result looks like root\UserFiles\2019-20\<branch id>\ExcelExport.
        CreateFolder(exportPath);

        exportPath = exportPath + "\\" + finYear;
        CreateFolder(exportPath);

        exportPath = exportPath + "\\" + brId;
        CreateFolder(exportPath);

        exportPath = exportPath + "\\ExcelExport";
        CreateFolder(exportPath);
        string saveFilePath = string.Empty;
        string fileName = string.Empty;
        // The quarter digit goes into the output file name, for example TDSForm24Q3.xls.
        int quarterSelectedIndex = Convert.ToInt32(cmbQuarter.SelectedItem.Value);
        string copyFilePath = string.Empty;
        DataSet ds1 = new DataSet();
        string strRange = string.Empty;
        int maxRecCount = 0;
        int noOfExcelsToCreate = 0;
        // The cap on rows per workbook for forms 24 and 26; the deduction row count alone decides
        // how many workbooks are made.
        int maxExcelRecCount = 50000;
        // Collects the sheet descriptors handed to WriteExcel as strRange; each entry is a name
        // and two numbers joined by commas and ended by a semicolon, one entry per table in the
        // data set, in the same order.
        StringBuilder sbHeaders = new StringBuilder();

        #region Export

        // The value comes from cmbForm, so only forms the licence put in the list can reach this
        // switch.
        switch (Convert.ToInt32(cmbForm.SelectedItem.Value)) // Getting record to export according to selected Form Number.
        {
            #region Case 24

            case 1:// Form24

                string excelFilePath = "";
                FileInfo finfo = null;
                // Form24 passes the selected form value and quarter, with false as the last
                // argument regardless of the branch flag.
                ImportExportForm24 values = new ImportExportFacade().ExportForm24(SessionHelper.Current.SelectedBranchID,
                        Convert.ToInt32(cmbForm.SelectedItem.Value),
                        Convert.ToInt32(cmbQuarter.SelectedItem.Value),
                        false);
                // The element type is read from the list's first generic type argument, so
                // DeductionsForm24 must be a constructed generic list; the table's columns follow
                // that type's public properties and are then trimmed for form 1.
                dtDedTable = this.RemoveDeductionColumns(this.GetTableFromList(values.DeductionsForm24.GetType().GetGenericArguments()[0]
                    , values.DeductionsForm24), 1);
                // Challans go through the same reflection, then lose the shared challan columns
                // and the year-dependent ones.
                dtChallan = RemoveChallanColumns(this.GetTableFromList(values.ChallansForm24.GetType().GetGenericArguments()[0]
                    , values.ChallansForm24), 1);

                //_hasRecords is added in the below if clause for displaying alert message 
                //when there are no records to export in front end instead of takin it from back end
                // also continuing export process 
                _hasRecords = dtDedTable.Rows.Count != 0 || dtChallan.Rows.Count != 0;
                // The export proceeds when either table has rows, so a quarter with challans but
                // no deductions still produces a workbook.
                if (_hasRecords)
                {
                    maxRecCount = dtDedTable.Rows.Count;
                    // Integer division plus one: 120000 rows give 120000 / 50000 + 1 = 3
                    // workbooks, 30 rows give 1, and an exact 100000 also gives 3, the last with
                    // no deduction rows left.
                    noOfExcelsToCreate = (maxRecCount / maxExcelRecCount) + 1;
                    sbHeaders.Append("Deduction Details,3,0;");
                    sbHeaders.Append("Challan Details,3,0;");
                    strRange = sbHeaders.ToString();
                    int take = 0;
                  
                    // Cleared here so the zip below holds only this export's workbooks.
                    excelCreated = new List<string>();
                    for (int k = 1; k <= noOfExcelsToCreate; k++)
                    {
                        ds1 = new DataSet();
                        // Each pass takes the next 50000 deduction rows: pass 1 rows 0-49999, pass
                        // 2 rows 50000-99999, and so on, since take grows by the cap at the end of
                        // every pass.
                        IEnumerable<DataRow> dtDeductionRange = dtDedTable.AsEnumerable().Skip(take).Take(maxExcelRecCount);
                        // CopyToDataTable cannot build a table from an empty sequence, so an
                        // exhausted range is replaced by an empty clone with the same columns,
                        // keeping the deduction table first in the data set.
                        if ((dtDeductionRange.Count()) > 0)
                        {
                            DataTable currDDTable = dtDeductionRange.CopyToDataTable<DataRow>();
                            ds1.Tables.Add(currDDTable);
                        }
                        else
                        {
                            ds1.Tables.Add(dtDedTable.Clone());
                        }
                        // Challans are sliced with the same offset as deductions; once this offset
                        // passes the challan count, no challan table is added and the data set for
                        // that workbook holds only deductions.
                        IEnumerable<DataRow> dtChallanRange = dtChallan.AsEnumerable().Skip(take).Take(maxExcelRecCount);
                        if ((dtChallanRange.Count()) > 0)
                        {
                            DataTable currCHTable = dtChallanRange.CopyToDataTable<DataRow>();
                        ds1.Tables.Add(currCHTable);
                    }
                        
                         fileName = "TDSForm24Q" + quarterSelectedIndex + ".xls";
                         saveFilePath = exportPath + "\\" + fileName;
                        // The R templates are chosen only when the box is checked and also
                        // visible, matching the rule that keeps the CustID column.
                        if (chkCustID.Checked == true && chkCustID.Visible == true)
                        {
                            // Years up to 2012 use the original template, later years the _2013
                            // one.
                            copyFilePath = templatesPath + (Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2012 ? "\\TDSForm24R.xls" : "\\TDSForm24R_2013.xls");
                        }
                        else
                        {
                            copyFilePath = templatesPath + (Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2012 ? "\\TDSForm24.xls" : "\\TDSForm24_2013.xls");
                        }
                        take = take + maxExcelRecCount;
                        // Strips ".xls" from the base path and appends the pass number:
                        // …\TDSForm24Q3.xls becomes …\TDSForm24Q3_1.xls for pass 1.
                        excelFilePath = saveFilePath.Substring(0, saveFilePath.Length-4) + "_" + k + ".xls";
                        // Overwrites any workbook left from an earlier export; the template copy
                        // is then made writable so WriteExcel can save into it.
                        File.Copy(copyFilePath, excelFilePath, true);
                        finfo = new FileInfo(excelFilePath);
                        if (finfo.IsReadOnly) finfo.IsReadOnly = false;
                        finfo = null;

                        
                        
                        // Each pass writes its own data set into its own copy of the template, so
                        // one call never holds more than 50000 deduction rows.
                        WriteExcel(ds1, excelFilePath, strRange, false/*hdrImg*/, string.Empty, false/*load only deductee tables*/);
                        excelCreated.Add(excelFilePath);
                    } 
                    // A zip from an earlier export is removed first so a failed save cannot leave
                    // the old archive to be sent.
                    if(File.Exists(exportPath + "\\" + "TDSForm24Q.zip"))
                    {
                        File.Delete(exportPath + "\\" + "TDSForm24Q.zip");
                    }


                    using (ZipFile zip = new ZipFile())
                    {
                        foreach (string excel in excelCreated)
                        {
                            // The empty directory argument places each workbook at the root of the
                            // archive instead of under its server folder path.
                            zip.AddFile(excel, "");
                        }
                        // Saves only when entries exist; the file check below then decides whether
                        // anything is sent.
                        if (zip.Count > 0)
                        {
                            zip.Save(exportPath + "\\" + "TDSForm24Q.zip");
                        }
                    }
                   


                    FileInfo zipFinfo = new FileInfo(exportPath + "\\" + "TDSForm24Q.zip");
                    if (zipFinfo.Exists)
                    {
                        // Response.End ends the request here, so when the zip exists the shared
                        // writing code after the switch is not reached.
                        Response.ClearContent();
                        Response.ContentType = "application/ms-excel";
                        Response.AddHeader("Content-Disposition",
                            "attachment; filename=" + "TDSForm24Q.zip");
                        Response.TransmitFile(exportPath + "\\" + "TDSForm24Q.zip");
                        Response.End();
                    }
                 

                }

                break;

            #endregion

            #region Case 26

            case 2:// Form 26

                string excelFilePath1 = "";
                FileInfo finfo1 = null;
                // The last argument is the negated branch flag only when IsMelbeRia is true,
                // otherwise false.
                ImportExportForm26 values1 = new ImportExportFacade().ExportForm26(SessionHelper.Current.SelectedBranchID,
                        Convert.ToInt32(cmbForm.SelectedItem.Value),
                        Convert.ToInt32(cmbQuarter.SelectedItem.Value),
                        (SessionHelper.Current.IsMelbeRia == true ? !getZoroIndStatus : false));//For Form26  
                // Form 2 trimming also depends on the year and quarter, such as keeping
                // AMTCASHDRAWN only for 2019 onward from quarter 2.
                dtDedTable = RemoveDeductionColumns(GetTableFromList(values1.DeductionsForm26.GetType().GetGenericArguments()[0],
                values1.DeductionsForm26), 2);
                dtChallan = RemoveChallanColumns(GetTableFromList(values1.ChallansForm26.GetType().GetGenericArguments()[0],
                values1.ChallansForm26), 2);

                //_hasRecords is added in the below if clause for displaying alert message 
                //when there are no records to export in front end instead of takin it from back end
                // also continuing export process 
                _hasRecords = dtDedTable.Rows.Count != 0 || dtChallan.Rows.Count != 0;
                if (_hasRecords)
                {
                    maxRecCount = dtDedTable.Rows.Count;
                    // Same chunk count rule as Form24: deduction rows / 50000 + 1.
                    noOfExcelsToCreate = (maxRecCount / maxExcelRecCount) + 1;
                    sbHeaders.Append("Deduction Details,3,0;");
                    sbHeaders.Append("Challan Details,3,0;");
                    strRange = sbHeaders.ToString();
                    int take = 0;

                    excelCreated = new List<string>();
                    for (int k = 1; k <= noOfExcelsToCreate; k++)
                    {
                        ds1 = new DataSet();
                        // Same 50000-row slicing as Form24, with an empty clone when the
                        // deductions run out.
                        IEnumerable<DataRow> dtDeductionRange = dtDedTable.AsEnumerable().Skip(take).Take(maxExcelRecCount);
                        if ((dtDeductionRange.Count()) > 0)
                        {
                            DataTable currDDTable = dtDeductionRange.CopyToDataTable<DataRow>();
                            ds1.Tables.Add(currDDTable);
                        }
                        else
                        {
                            ds1.Tables.Add(dtDedTable.Clone());
                        }
                        // Challan slicing shares the deduction offset, so challan rows beyond each
                        // slice travel with the matching pass.
                        IEnumerable<DataRow> dtChallanRange = dtChallan.AsEnumerable().Skip(take).Take(maxExcelRecCount);
                        if ((dtChallanRange.Count()) > 0)
                        {
                            DataTable currCHTable = dtChallanRange.CopyToDataTable<DataRow>();
                            ds1.Tables.Add(currCHTable);
                        }

                        fileName = "TDSForm26Q" + quarterSelectedIndex + ".xls";
                        saveFilePath = exportPath + "\\" + fileName;
                        if (chkCustID.Checked == true && chkCustID.Visible == true)
                        {
                            // From 2019 on, quarters 2 to 4 use the _2019 template; otherwise
                            // years up to 2012 use the original, 2013-2016 the _2013 one and later
                            // years the _2017 one. For example 2019 quarter 1 falls back to _2017.
                            if (Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2019 && Convert.ToInt16(cmbQuarter.SelectedValue) >= 2)
                            {
                                copyFilePath = templatesPath + "\\TDSForm26R_2019.xls";
                            }
                            else
                            {
                                copyFilePath = templatesPath + (Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2012 ? "\\TDSForm26R.xls" : ((Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2016) ? "\\TDSForm26R_2013.xls" : "\\TDSForm26R_2017.xls"));

                            }
                        }
                        else
                        {
                            if (Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2019 && Convert.ToInt16(cmbQuarter.SelectedValue) >= 2)
                            {
                                copyFilePath = templatesPath + "\\TDSForm26_2019.xls";
                            }
                            else
                            {
                                copyFilePath = templatesPath + (Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2012 ? "\\TDSForm26.xls" : ((Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2016) ? "\\TDSForm26_2013.xls" : "\\TDSForm26_2017.xls"));

                            }
                        }
                        take = take + maxExcelRecCount;
                        // Same naming as Form24: TDSForm26Q2.xls becomes TDSForm26Q2_1.xls, _2.xls
                        // and so on.
                        excelFilePath1 = saveFilePath.Substring(0, saveFilePath.Length - 4) + "_" + k + ".xls";
                        File.Copy(copyFilePath, excelFilePath1, true);
                        finfo1 = new FileInfo(excelFilePath1);
                        if (finfo1.IsReadOnly) finfo1.IsReadOnly = false;
                        finfo1 = null;



                        WriteExcel(ds1, excelFilePath1, strRange, false/*hdrImg*/, string.Empty, false/*load only deductee tables*/);
                        excelCreated.Add(excelFilePath1);

                    }
                    // Stale archive removed before the new one is built.
                    if (File.Exists(exportPath + "\\" + "TDSForm26Q.zip"))
                    {
                        File.Delete(exportPath + "\\" + "TDSForm26Q.zip");
                    }


                    using (ZipFile zip = new ZipFile())
                    {
                        foreach (string excel in excelCreated)
                        {
                            zip.AddFile(excel, "");
                        }
                        if (zip.Count > 0)
                        {
                            zip.Save(exportPath + "\\" + "TDSForm26Q.zip");
                        }
                    }



                    FileInfo zipFinfo = new FileInfo(exportPath + "\\" + "TDSForm26Q.zip");
                    if (zipFinfo.Exists)
                    {
                        // Ends the request once the zip is sent; the code after the switch runs
                        // only if no archive was saved.
                        Response.ClearContent();
                        Response.ContentType = "application/ms-excel";
                        Response.AddHeader("Content-Disposition",
                            "attachment; filename=" + "TDSForm26Q.zip");
                        Response.TransmitFile(exportPath + "\\" + "TDSForm26Q.zip");
                        Response.End();
                    }
                }

                break;

            #endregion

            #region Case 27
                
            case 3:// Form27
                // Form27 data is not split into chunks: both whole tables go into one workbook.
                ImportExportForm27 values2 = new ImportExportFacade().ExportForm27(SessionHelper.Current.SelectedBranchID,
                        Convert.ToInt32(cmbForm.SelectedItem.Value),
                        Convert.ToInt32(cmbQuarter.SelectedItem.Value),
                        (SessionHelper.Current.IsMelbeRia == true ? !getZoroIndStatus : false));//For Form27
                dtDedTable = RemoveDeductionColumns(GetTableFromList(values2.DeductionsForm27.GetType().GetGenericArguments()[0],
                    values2.DeductionsForm27), 3);
                dtChallan = RemoveChallanColumns(GetTableFromList(values2.ChallansForm27.GetType().GetGenericArguments()[0],
                    values2.ChallansForm27), 3);

                //_hasRecords is added in the below if clause for displaying alert message 
                //when there are no records to export in front end instead of takin it from back end
                // also continuing export process 
                _hasRecords = dtDedTable.Rows.Count != 0 || dtChallan.Rows.Count != 0;
                if (_hasRecords)
                {
                    sbHeaders.Append("Deduction Details,3,0;");
                    sbHeaders.Append("Challan Details,3,0;");
                    strRange = sbHeaders.ToString();

                    ds1.Tables.Add(dtDedTable);
                    ds1.Tables.Add(dtChallan);

                    fileName = "TDSForm27Q" + quarterSelectedIndex + ".xls";
                    saveFilePath = exportPath + "\\" + fileName;
                    if (chkCustID.Checked == true && chkCustID.Visible == true)
                    {
                        // Same year and quarter rules as Form26, except that after 2016 the R
                        // template is _2018 while the plain one is _2017.
                        if (Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2019 && Convert.ToInt16(cmbQuarter.SelectedValue) >= 2)
                        {
                            copyFilePath = templatesPath + "\\TDSForm27R_2019.xls";
                        }
                        else
                        {
                            copyFilePath = templatesPath + (Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2012 ? "\\TDSForm27R.xls" : ((Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2016) ? "\\TDSForm27R_2013.xls" : "\\TDSForm27R_2018.xls"));
                        }
                    }
                    else
                    {
                        if (Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2019 && Convert.ToInt16(cmbQuarter.SelectedValue) >= 2)
                        {
                            copyFilePath = templatesPath + "\\TDSForm27_2019.xls";
                        }
                        else
                        {
                            copyFilePath = templatesPath + (Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2012 ? "\\TDSForm27.xls" : ((Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2016) ? "\\TDSForm27_2013.xls" : "\\TDSForm27_2017.xls"));
                        }
                           
                    }
                    // The copy overwrites an earlier file of the same name; WriteExcel fills it
                    // after the switch.
                    File.Copy(copyFilePath, saveFilePath, true);
                }

                break;

            #endregion

            #region Case 4

            case 4: // Export Salary File
                ImportExportFacade salaryFacade = new ImportExportFacade();
                // The last argument is 1 when chkCustID is checked, without the visibility test
                // used by the form cases.
                ds1 = salaryFacade.GetSalaryDetail(SessionHelper.Current.SelectedBranchID,
                                                        Convert.ToInt32(SessionHelper.Current.FinYear),
                                                        chkCustID.Checked == true ? 1 : 0);
                // Only the first table of the returned set is counted to decide whether there is
                // anything to export.
                _hasRecords = ds1.Tables[0].Rows.Count > 0;
                if (_hasRecords)
                {
                    sbHeaders.Append("Salary Details,4,0;");
                    strRange = sbHeaders.ToString(); 
                    // Both branches of the condition give SalaryDetails2018.xls, so every year
                    // uses that template, and the output keeps the same name.
                    fileName = (_financialYear >= 2018) ? "SalaryDetails2018.xls" : "SalaryDetails2018.xls";
                    saveFilePath = exportPath + "\\" + fileName;
                    copyFilePath = templatesPath + "\\" + fileName;
                    // The template is copied into the export folder under its own name and filled
                    // after the switch.
                    File.Copy(copyFilePath, saveFilePath, true);
                }
                break;

            #endregion

            #region Case 5

            case 5:  // Employee Master

                // Passing true asks for the employee master; false below asks for the non-employee
                // one.
                DataTable employeeMaster = new ImportExportFacade().GetMasterDetails(SessionHelper.Current.SelectedBranchID, true);
                ExportMaster(employeeMaster, "Employee");
                // Returning skips the shared tail, whose no-records alert would otherwise be shown
                // in addition to ExportMaster's own.
                return;

            #endregion

            #region Case 6

            case 6:  // NonEmployee Master

                DataTable nonEmployeeMaster = new ImportExportFacade().GetMasterDetails(SessionHelper.Current.SelectedBranchID, false);
                ExportMaster(nonEmployeeMaster, "NonEmployee");
                return;

            #endregion

            #region Case 7

            case 7:// Form27E

                // Form27E uses the Form27 export with form id 4 instead of the list value 7, and
                // form id 4 also selects its column trimming.
                ImportExportForm27 collValues = new ImportExportFacade().ExportForm27(SessionHelper.Current.SelectedBranchID,
                        4,
                        Convert.ToInt32(cmbQuarter.SelectedItem.Value),
                        (SessionHelper.Current.IsMelbeRia == true ? !getZoroIndStatus : false));//For Form27
                dtDedTable = RemoveDeductionColumns(GetTableFromList(collValues.DeductionsForm27.GetType().GetGenericArguments()[0],
                    collValues.DeductionsForm27), 4);
                dtChallan = RemoveChallanColumns(GetTableFromList(collValues.ChallansForm27.GetType().GetGenericArguments()[0],
                    collValues.ChallansForm27), 4);

                //_hasRecords is added in the below if clause for displaying alert message 
                //when there are no records to export in front end instead of takin it from back end
                // also continuing export process 
                _hasRecords = dtDedTable.Rows.Count != 0 || dtChallan.Rows.Count != 0;
                if (_hasRecords)
                {
                    // The first sheet descriptor is Collection Details instead of Deduction
                    // Details; the challan one matches the other forms.
                    sbHeaders.Append("Collection Details,3,0;");
                    sbHeaders.Append("Challan Details,3,0;");
                    strRange = sbHeaders.ToString();

                    ds1.Tables.Add(dtDedTable);
                    ds1.Tables.Add(dtChallan);

                    fileName = "TDSForm27EQ" + quarterSelectedIndex + ".xls";
                    saveFilePath = exportPath + "\\" + fileName;
                    if (chkCustID.Checked == true && chkCustID.Visible == true)
                    {
                        // Years up to 2012 use the original Form27E templates, later years the
                        // _2013 ones.
                        copyFilePath = templatesPath + (Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2012 ? "\\TDSForm27ER.xls" : "\\TDSForm27ER_2013.xls");
                    }
                    else
                    {
                        copyFilePath = templatesPath + (Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2012 ? "\\TDSForm27E.xls" : "\\TDSForm27E_2013.xls");
                    }
                    // Only the template is copied here; the shared tail writes both tables.
                    File.Copy(copyFilePath, saveFilePath, true);
                }

                break;

            #endregion
        }

        #endregion


        // Reached for every form case whose fetch found no rows, and for forms 24 and 26 only when
        // no zip was sent.
        if (!_hasRecords)
        {
            ShowAlertMessage("No records to Export");
            return;

        }

        #region Continuting Writing too Excel

        // Clears the read-only flag the copied template may carry before WriteExcel saves into it.
        FileInfo fInfo = new FileInfo(saveFilePath);
        if (fInfo.IsReadOnly) fInfo.IsReadOnly = false;
        fInfo = null;
        // Writes every table in ds1 into the copied template using the descriptors gathered in
        // strRange.
        WriteExcel(ds1, saveFilePath, strRange, false/*hdrImg*/, string.Empty, false/*load only deductee tables*/);

        FileInfo exportFileInfo = new FileInfo(saveFilePath);

        // The file is sent only if it exists at the path chosen in the case; Response.End finishes
        // the request after sending.
        if (exportFileInfo.Exists)
        {
            Response.ClearContent();
            Response.ContentType = "application/ms-excel";
            Response.AddHeader("Content-Disposition",
                "attachment; filename=" + fileName);
            Response.TransmitFile(saveFilePath);
            Response.End();
        }



        #endregion
    }

    /// <summary>
    /// Sends an empty template for the selected form, chosen by the same year, quarter and CustID
    /// rules btnExport_Click uses.
    /// </summary>
    protected void btnBlank_Click(object sender, EventArgs e)
    {
        string filename = string.Empty;
        // Values 5 and 6 have no case, so filename stays empty and nothing is sent for the master
        // lists.
        switch (cmbForm.SelectedValue)
        {
            case "1":
                // As in the export, the R templates need chkCustID both checked and visible.
                if (chkCustID.Checked == true && chkCustID.Visible == true)
                {
                    filename = Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2012 ? "TDSForm24R.xls" : "TDSForm24R_2013.xls";
                }
                else
                {
                    filename = Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2012 ? "TDSForm24.xls" : "TDSForm24_2013.xls";
                }
                break;
            case "2":
                if (chkCustID.Checked == true && chkCustID.Visible == true)
                {
                    // From 2019 quarters 2 to 4 get the _2019 template; otherwise up to 2012 the
                    // original, 2013-2016 _2013, later _2017.
                    if (Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2019 && Convert.ToInt16(cmbQuarter.SelectedValue) >= 2)
                    {
                        filename = "TDSForm26R_2019.xls";
                    }
                    else
                    {
                        filename = Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2012 ? "TDSForm26R.xls" : ((Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2016) ? "TDSForm26R_2013.xls" : "TDSForm26R_2017.xls");

                    }
                }
                else
                {
                    if (Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2019 && Convert.ToInt16(cmbQuarter.SelectedValue) >= 2)
                    {
                        filename = "TDSForm26_2019.xls";
                    }
                    else
                    {
                        filename = Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2012 ? "TDSForm26.xls" : ((Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2016) ? "TDSForm26_2013.xls" : "TDSForm26_2017.xls");
                    }
                }
                break;
            case "3":
                if (chkCustID.Checked == true && chkCustID.Visible == true)
                {
                    // Form27 follows the Form26 rules, but the R template after 2016 is _2018
                    // while the plain one is _2017.
                    if (Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2019 && Convert.ToInt16(cmbQuarter.SelectedValue) >= 2)
                    {
                        filename = "TDSForm27R_2019.xls";
                    }
                    else
                    {
                        filename = Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2012 ? "TDSForm27R.xls" : ((Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2016) ? "TDSForm27R_2013.xls" : "TDSForm27R_2018.xls");
                    }
                }
                else
                {
                    if (Common.ConvertToInt(SessionHelper.Current.FinYear) >= 2019 && Convert.ToInt16(cmbQuarter.SelectedValue) >= 2)
                    {
                        filename = "TDSForm27_2019.xls";
                    }
                    else
                    {
                        filename = Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2012 ? "TDSForm27.xls" : ((Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2016) ? "TDSForm27_2013.xls" : "TDSForm27_2017.xls");
                    }
                }
                break;

            case "4":
                // Both branches give the same name, so salary always gets SalaryDetails2018.xls.
                filename = (_financialYear >= 2018) ? "SalaryDetails2018.xls" : "SalaryDetails2018.xls";
                break;

            case "7":
                if (chkCustID.Checked == true && chkCustID.Visible == true)
                {
                    filename = Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2012 ? "TDSForm27ER.xls" : "TDSForm27ER_2013.xls";
                }
                else
                {
                    filename = Common.ConvertToInt(SessionHelper.Current.FinYear) <= 2012 ? "TDSForm27E.xls" : "TDSForm27E_2013.xls";
                }
                break;
        }

        if (filename.Length > 0)
        {
            // Existence is checked under the page's parent folder while the file sent is resolved
            // from the application root's Templates folder; nothing is sent unless the check
            // passes.
            if (File.Exists(Server.MapPath("..") + "/Templates/" + filename))
            {
                Response.ClearContent();
                Response.ContentType = "application/ms-excel";
                Response.AddHeader("Content-Disposition",
                    "attachment; filename=" + filename);
                Response.TransmitFile(Server.MapPath("~/Templates/" + filename));
                // Ends the request, so the salary control changes below run only when no template
                // was sent.
                Response.End();
            }
        }

        /* Form 16 Changes */
        if (cmbForm.SelectedValue == "4")
        {
            // Index 3 is quarter 4; the quarter list and the export button are disabled for the
            // salary form, as in EnableDisableControls.
            cmbQuarter.SelectedIndex = 3;
            cmbQuarter.Enabled = false;
            btnExport.Enabled = false;
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Maps each column position to its CLR type name; a table with a string column then an int
    /// column gives {0: "String", 1: "Int32"}.
    /// </summary>
    private Dictionary<int,string> GetList(DataTable table)
	{
		Dictionary<int,string> internalField = new Dictionary<int,string>();
		for (int i = 0; i < table.Columns.Count; i++)
		{
			internalField.Add(i, table.Columns[i].DataType.Name);
		}

		return internalField;
	}

    #region New Import & Export Excel
    /// <summary> 
    /// Returns Datatable for a list. 
    /// </summary> 
    private DataTable GetTableFromList(Type type, IList list)
    {
        // Builds one column per public property of the element type and one row per list item,
        // with special handling for challan cheque fields, dates equal to Common.DefaultDate, zero
        // challan serial numbers and the 2009 transporter flag.
        DataTable dataTable = new DataTable(type.Name);
        foreach (PropertyInfo propInfo in type.GetProperties())
        {
            // Only the Challan business type gets fixed column types for ChequeNumber (string) and
            // ChequeDate (DateTime) whatever its property types are.
            if (String.Compare(type.FullName, "Jalsano.TDS.BusinessObjects.Challan") == 0)
            {
                if (String.Compare(propInfo.Name, "ChequeNumber") == 0)
                {
                    dataTable.Columns.Add(new DataColumn("ChequeNumber", typeof(string)));
                }
                else if (String.Compare(propInfo.Name, "ChequeDate") == 0)
                {
                    dataTable.Columns.Add(new DataColumn("ChequeDate", typeof(DateTime)));
                }
                else
                {
                    dataTable.Columns.Add(new DataColumn(propInfo.Name, propInfo.PropertyType));
                }
            }
            else if (propInfo.Name == "ChallanSerialNo")
            {
                // For the other types ChallanSerialNo is a string column so that a zero serial can
                // be stored as an empty string below.
                dataTable.Columns.Add(new DataColumn(propInfo.Name, typeof(string)));
            }
            else
            {
                dataTable.Columns.Add(new DataColumn(propInfo.Name, propInfo.PropertyType));
            }
        }
        // The property order read here matches the column order built above, since both come from
        // the same type.
        PropertyInfo[] arrProps = type.GetProperties();
        foreach (object item in list)
        {
            DataRow dataRow = dataTable.NewRow();
            foreach (PropertyInfo propInfo in arrProps)
            {
                if (String.Compare(propInfo.Name, "SectionName") == 0)
                {
                    // The value is stored, then rewritten with a trailing space appended; "X"
                    // becomes "X " and a null becomes " ".
                    dataRow[propInfo.Name] = propInfo.GetValue(item, null);
                    dataRow[propInfo.Name] = Convert.ToString(dataRow[propInfo.Name] + " ");
                }
                else if (String.Compare(propInfo.Name, "TaxDeductedDate") == 0)
                {
                    dataRow[propInfo.Name] = propInfo.GetValue(item, null);
                    // A date equal to Common.DefaultDate is stored as DBNull, so the cell stays
                    // empty instead of showing the placeholder date.
                    if (Common.ConvertToDateTime(dataRow[propInfo.Name]) == Common.DefaultDate)
                    {
                        dataRow[propInfo.Name] = DBNull.Value;
                    }
                }
                else if (String.Compare(propInfo.Name, "TCSCertDate") == 0)
                {
                    dataRow[propInfo.Name] = propInfo.GetValue(item, null);
                    if (Common.ConvertToDateTime(dataRow[propInfo.Name]) == Common.DefaultDate)
                    {
                        dataRow[propInfo.Name] = DBNull.Value;
                    }
                }
                else if (String.Compare(propInfo.Name, "ChequeDate") == 0)
                {
                    dataRow[propInfo.Name] = propInfo.GetValue(item, null);
                    if (Common.ConvertToDateTime(dataRow[propInfo.Name]) == Common.DefaultDate)
                    {
                        dataRow[propInfo.Name] = DBNull.Value;
                    }
                }
                else if (String.Compare(propInfo.Name, "ChallanSerialNo") == 0)
                {
                    // A serial number that converts to 0 is replaced by an empty string, so
                    // unassigned challan links show as blank.
                    dataRow[propInfo.Name] = propInfo.GetValue(item, null);
                    if (Common.ConvertToInt(dataRow[propInfo.Name]) == 0)
                    {
                        dataRow[propInfo.Name] = string.Empty;// make column as string
                    }
                }
                else
                {
                    // Only for the 2009 financial year is IsTransporter blanked; in that year
                    // RemoveDeductionColumns keeps IsTransporter for Form26 and drops the string
                    // version.
                    if (_financialYear.Equals(2009))
                    {
                        if (String.Compare(propInfo.Name, "IsTransporter") == 0)
                        {
                            dataRow[propInfo.Name] = DBNull.Value;
                        }
                        else
                        {
                            dataRow[propInfo.Name] = propInfo.GetValue(item, null);
                        }
                    }
                    else
                    {
                        dataRow[propInfo.Name] = propInfo.GetValue(item, null);
                    }
                }

            }
            // Each row is added after all of its properties are set; an empty list gives a table
            // with columns and no rows.
            dataTable.Rows.Add(dataRow);
        }
        return dataTable;
    }

    /// <summary>
    /// Removes, in place, the columns no template uses, and returns the same table.
    /// DataColumnCollection.Remove throws when a name is absent, so every listed name must exist on
    /// the business type for that form, or the export fails.
    /// </summary>
    private DataTable RemoveDeductionColumns(DataTable table, int formID)
    {
        table.Columns.Remove("RowNo");
        table.Columns.Remove("BranchID");
        table.Columns.Remove("FormID");
        table.Columns.Remove("Quarter");
        table.Columns.Remove("Title");
        table.Columns.Remove("StateID");
        table.Columns.Remove("NonDeductionReason");
        table.Columns.Remove("EntryType");
        // CustID is kept only when the box is checked and visible, the same test that picks the R
        // templates with the extra column.
        if (!(chkCustID.Checked == true && chkCustID.Visible == true))
        {
            table.Columns.Remove("CustID");
        }

        // The form ids here are 1 Form24, 2 Form26, 3 Form27 and 4 Form27E; any other id removes
        // only the shared columns above.
        switch (formID)
        {
            #region Case 24

            case 1:
                table.Columns.Remove("DeducteeID");
                table.Columns.Remove("IncomeTaxAmountExport");
                table.Columns.Remove("CessRateExport");
                table.Columns.Remove("CessAmountExport");
                table.Columns.Remove("SurchargeRate");
                table.Columns.Remove("Gender");
                table.Columns.Remove("SeniorCitizen");
                table.Columns.Remove("EmployeeMaxSerialNo");
                table.Columns.Remove("DeductionMaxSerialNo");
                table.Columns.Remove("Mode");
                table.Columns.Remove("Surcharge");
                table.Columns.Remove("DeductionID");
                table.Columns.Remove("SectionID");
                table.Columns.Remove("EmployeeRefNo");
                table.Columns.Remove("NonDeductionEntry");
                table.Columns.Remove("NonDedReason");
                table.Columns.Remove("ChallanSerialNoExport");

                // CertNo is dropped only for years up to 2012, matching the older Form24
                // templates.
                if (_financialYear <= 2012)
                    table.Columns.Remove("CertNo");

                break;
            #endregion

            #region Case 26
            case 2:
                table.Columns.Remove("FormType");
                table.Columns.Remove("IsTaxInfoEditable");
                table.Columns.Remove("UTN");
                table.Columns.Remove("IsPANValidatedByITD");
                table.Columns.Remove("EReturnID");
                table.Columns.Remove("CorrectionStatus");
                table.Columns.Remove("FinancialYear");

                table.Columns.Remove("DeducteeID");
                table.Columns.Remove("DeductionID");
                table.Columns.Remove("IncomeTaxRateExport");
                table.Columns.Remove("IncomeTaxAmountExport");
                table.Columns.Remove("SurchargeRateExport");
                table.Columns.Remove("SurchargeAmountExport");
                table.Columns.Remove("CessRateExport");
                table.Columns.Remove("CessAmountExport");
                table.Columns.Remove("DeducteeCode");

                table.Columns.Remove("SectionID");
                table.Columns.Remove("IsBookEntry");
                table.Columns.Remove("ChallanSerialNoExport");

                // Exactly one transporter column survives: IsTransporter in 2009, which
                // GetTableFromList blanks, and TransporterString in every other year.
                if (_financialYear.Equals(2009))
                {
                    table.Columns.Remove("TransporterString");
                }
                else
                {
                    table.Columns.Remove("IsTransporter");
                }
                table.Columns.Remove("IsGrossingup");
                table.Columns.Remove("Mode");
                table.Columns.Remove("TaxDeductedRate");
                table.Columns.Remove("TaxDeducted");

                if (_financialYear <= 2012)
                    table.Columns.Remove("CertNo");

                table.Columns.Remove("CorrectionType");
                table.Columns.Remove("IDENTNUMDED");
                table.Columns.Remove("ADDRESSDED");
                table.Columns.Remove("CONTACTNODED");
                table.Columns.Remove("EMAILDED");
                table.Columns.Remove("UPDATEINDICATOR");
                table.Columns.Remove("PANREFERENCE");
                table.Columns.Remove("CHALLANERETURNID");
                table.Columns.Remove("PARTICULARS");
                table.Columns.Remove("COUNTRYNAME");
                table.Columns.Remove("COUNTRYID");
                table.Columns.Remove("REMITTANCEID");
                table.Columns.Remove("TDSRATEASPER");
                table.Columns.Remove("ADDRESS5");
                table.Columns.Remove("AckNo");

                // AMTCASHDRAWN is kept only from 2019 on and from quarter 2, the same case that
                // selects the _2019 template; 2019 quarter 1 or 2018 quarter 3 lose the column.
                if ((Common.ConvertToInt(SessionHelper.Current.FinYear) < 2019) || (Convert.ToInt16(cmbQuarter.SelectedValue) < 2))
                {
                    table.Columns.Remove("AMTCASHDRAWN");
                }
                break;

            #endregion

            #region Case 27
            case 3:
                // Form27 keeps neither transporter column and removes both below, whatever the
                // year.
                table.Columns.Remove("VALUEOFPURCHASE");//For Form27

                table.Columns.Remove("IncomeTaxRateExport");
                table.Columns.Remove("IncomeTaxAmountExport");
                table.Columns.Remove("SurchargeRateExport");
                table.Columns.Remove("SurchargeAmountExport");
                table.Columns.Remove("CessRateExport");
                table.Columns.Remove("CessAmountExport");
                table.Columns.Remove("DeducteeCode");

                table.Columns.Remove("SectionID");
                table.Columns.Remove("IsBookEntry");
                table.Columns.Remove("NonDedReason");

                table.Columns.Remove("IsGrossingup");
                table.Columns.Remove("NonDedReasonString");
                table.Columns.Remove("TCSCertDate");
                table.Columns.Remove("Mode");
                table.Columns.Remove("RateAsPer");
                table.Columns.Remove("CountryID");
                table.Columns.Remove("RemittanceID");

                table.Columns.Remove("IDENTNUMDED");
                table.Columns.Remove("ADDRESSDED");
                table.Columns.Remove("CONTACTNODED");
                table.Columns.Remove("EMAILDED");
                table.Columns.Remove("PANREFERENCE");
                table.Columns.Remove("PARTICULARS");
                table.Columns.Remove("COUNTRYNAME");
                table.Columns.Remove("ADDRESS5");

                table.Columns.Remove("TransporterString");
                table.Columns.Remove("IsTransporter");

                table.Columns.Remove("TaxDeducted");
                table.Columns.Remove("CorrectionType");
                table.Columns.Remove("TaxDeductedRate");

                table.Columns.Remove("ChallanSerialNoExport");

                // Years up to 2012 also lose the remittance, acknowledgement and certificate
                // columns that the older Form27 templates lack.
                if (_financialYear <= 2012)
                {
                    table.Columns.Remove("TDSRateAsPer");
                    table.Columns.Remove("AckNo");
                    table.Columns.Remove("Country");
                    table.Columns.Remove("CertNo");
                    table.Columns.Remove("NatureofRemittance");
                }
                // Same AMTCASHDRAWN rule as Form26: kept only for 2019 onward from quarter 2.
                if ((Common.ConvertToInt(SessionHelper.Current.FinYear) < 2019) || (Convert.ToInt16(cmbQuarter.SelectedValue) < 2))
                    {
                        table.Columns.Remove("AMTCASHDRAWN");
                    }
                break;
            #endregion

            #region Case 4
            // Form27E removes no year- or quarter-dependent columns here, so its column set only
            // changes with chkCustID.
            case 4:
                table.Columns.Remove("IncomeTaxRateExport");
                table.Columns.Remove("IncomeTaxAmountExport");
                table.Columns.Remove("SurchargeRateExport");
                table.Columns.Remove("SurchargeAmountExport");
                table.Columns.Remove("CessRateExport");
                table.Columns.Remove("CessAmountExport");
                table.Columns.Remove("DeducteeCode");

                table.Columns.Remove("SectionID");
                table.Columns.Remove("IsBookEntry");
                table.Columns.Remove("NonDedReason");
                table.Columns.Remove("NonDeductionReasonString");

                table.Columns.Remove("GrossingUpIndicatorExport");
                table.Columns.Remove("IsGrossingup");
                table.Columns.Remove("Mode");
                table.Columns.Remove("TDSRateAsPer");
                table.Columns.Remove("AckNo");
                table.Columns.Remove("Country");
                table.Columns.Remove("NatureofRemittance");
                table.Columns.Remove("RateAsPer");
                table.Columns.Remove("CountryID");
                table.Columns.Remove("RemittanceID");

                break;
            #endregion
        }
        return table;
    }

    /// <summary>
    /// Removes in place the challan columns no template uses and returns the same table; every
    /// listed name must exist on the challan type or Remove throws.
    /// </summary>
    private DataTable RemoveChallanColumns(DataTable challanTable, int formID)
    {
        challanTable.Columns.Remove("FormType");
        challanTable.Columns.Remove("ChallanID");
        challanTable.Columns.Remove("BranchID");
        challanTable.Columns.Remove("RowNo");
        challanTable.Columns.Remove("Quarter");
        challanTable.Columns.Remove("eReturnID");
        challanTable.Columns.Remove("LinkDeductionCount");
        challanTable.Columns.Remove("IsNillChallan");
        challanTable.Columns.Remove("IsUpdateChallan");
        challanTable.Columns.Remove("CorrectionStatus");

        challanTable.Columns.Remove("IncomeTaxExport");
        challanTable.Columns.Remove("SurchargeExport");
        challanTable.Columns.Remove("EducationCessExport");
        challanTable.Columns.Remove("InterestExport");
        challanTable.Columns.Remove("PenaltyExport");
        challanTable.Columns.Remove("OthersExport");
        challanTable.Columns.Remove("FeeExport");

        challanTable.Columns.Remove("LastTotalChallanAmount");
        challanTable.Columns.Remove("LastBankChallanNumber");
        challanTable.Columns.Remove("TransferVoucherNumber");
        challanTable.Columns.Remove("LastTransferVoucherNumber");

        challanTable.Columns.Remove("LastChallanPaidDate");

        challanTable.Columns.Remove("BankID");
        challanTable.Columns.Remove("LastBankID");
        challanTable.Columns.Remove("LastBankBsrCode");
        challanTable.Columns.Remove("ModeOfPayment");
        challanTable.Columns.Remove("SectionID");
        challanTable.Columns.Remove("TransactionReferenceNumber");
        challanTable.Columns.Remove("IsLinked");//"If Link Deposited to Challan = 1 Then Y"(24 Q only)
        challanTable.Columns.Remove("IsCompany");//Header Details(26Q Only)
        challanTable.Columns.Remove("TotalDedAmount");
        challanTable.Columns.Remove("DateOfDebit");
        challanTable.Columns.Remove("MinorHead");

        // Years up to 2012 also lose MinorHeadExport and Fee, matching the older templates.
        if (_financialYear <= 2012)
        {
            challanTable.Columns.Remove("MinorHeadExport");
            challanTable.Columns.Remove("Fee");
        }
        return challanTable;
    }

    /// <summary>
    /// Deletes every file directly inside the folder, clearing read-only flags first; a file that
    /// cannot be deleted is skipped and the rest are still tried. Subfolders are left alone.
    /// </summary>
    private void DeleteFiles(string path)
    {
        if (Directory.Exists(path))
        {
            string[] files = Directory.GetFiles(path);
            foreach (string file in files)
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(file);
                    if (fileInfo.IsReadOnly) fileInfo.IsReadOnly = false;
                    File.Delete(file);
                }
                catch { }
            }
        }
    }
    #endregion

    /// <summary>
    /// Same effect as the end of btnBlank_Click: for the salary form it forces quarter 4 and
    /// disables the quarter list and the export button.
    /// </summary>
    private void EnableDisableControls()
    {
        if (cmbForm.SelectedValue == "4")
        {
            cmbQuarter.SelectedIndex = 3;
            cmbQuarter.Enabled = false;
            btnExport.Enabled = false;
        }
    }

    #region Part of New Imp/Exp Excel
    /// <summary>
    /// Builds an in-memory ADO recordset from a DataTable so Excel's CopyFromRecordset can take the
    /// data, as ExportSalary does.
    /// </summary>
    public static Recordset ConvertToRecordset(DataTable inTable)
    {
        Recordset result = new RecordsetClass();
        // A client-side cursor with fields appended before Open gives a recordset held in memory
        // without a database connection.
        result.CursorLocation = CursorLocationEnum.adUseClient;
        ADODB.Fields resultFields = result.Fields;
        DataColumnCollection inColumns = inTable.Columns;

        foreach (DataColumn inColumn in inColumns)
        {
            // Each column becomes a field with a type from TranslateType, the column's MaxLength,
            // and nullable when the column allows DBNull.
            resultFields.Append(inColumn.ColumnName
                , TranslateType(inColumn.DataType)
                , inColumn.MaxLength
                , inColumn.AllowDBNull ? FieldAttributeEnum.adFldIsNullable :
                                         FieldAttributeEnum.adFldUnspecified
                , null);
        }
        // Open is called with missing source and connection once all fields are appended; fields
        // must be defined before the recordset is opened.
        result.Open(System.Reflection.Missing.Value
            , System.Reflection.Missing.Value
            , CursorTypeEnum.adOpenStatic
            , LockTypeEnum.adLockOptimistic, 0);


        foreach (DataRow inRow in inTable.Rows)
        {
            // One new record per row; values are copied by column position, so the recordset's
            // field order matches the table's column order.
            result.AddNew(System.Reflection.Missing.Value, System.Reflection.Missing.Value);
            for (int columnIndex = 0; columnIndex < inColumns.Count; columnIndex++)
            {
                resultFields[columnIndex].Value = inRow[columnIndex];
            }
        }
        return result;
    }

    /// <summary>
    /// Maps CLR types to ADO field types by full name, such as System.Int32 to adInteger and
    /// System.Decimal to adCurrency.
    /// </summary>
    private static DataType TranslateType(Type columnType)
    {
        switch (columnType.UnderlyingSystemType.ToString())
        {
            case "System.Boolean":
                return DataType.adBoolean;
            case "System.Byte":
                return DataType.adUnsignedTinyInt;
            case "System.Char":
                return DataType.adChar;
            case "System.DateTime":
                return DataType.adDate;
            case "System.Decimal":
                return DataType.adCurrency;
            case "System.Double":
                return DataType.adDouble;
            case "System.Int16":
                return DataType.adSmallInt;
            case "System.Int32":
                return DataType.adInteger;
            case "System.Int64":
                return DataType.adBigInt;
            case "System.SByte":
                return DataType.adTinyInt;
            case "System.Single":
                return DataType.adSingle;
            case "System.UInt16":
                return DataType.adUnsignedSmallInt;
            case "System.UInt32":
                return DataType.adUnsignedInt;
            case "System.UInt64":
                return DataType.adUnsignedBigInt;
            case "System.String":
            default:
                // Strings and every type not listed, such as Guid or byte arrays, fall back to
                // adVarChar.
                return DataType.adVarChar;
        }
    }
    #endregion

    /// <summary>
    /// Creates the folder only when it is missing.
    /// </summary>
    private void CreateFolder(string folderPath)
    {
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }
    }

    /// <summary>
    /// For a table with rows, binds it to a new GridView and sends the grid's HTML markup as the
    /// whole response, under an .xls file name with an Excel content type; Response.End stops the
    /// page from rendering after it.
    /// </summary>
    public void ExportMaster(DataTable master, string fileName)
    {
        if (master.Rows.Count > 0)
        {
            GridView gvMaster = new GridView();
            gvMaster.DataSource = master;
            gvMaster.DataBind();

            string strFileName = "attachment; filename=" + fileName + ".xls";

            Response.ClearContent();
            Response.AddHeader("content-disposition", strFileName);
            Response.ContentType = "application/ms-excel";
            System.IO.StringWriter strWriter = new System.IO.StringWriter();
            HtmlTextWriter htmlWriter = new HtmlTextWriter(strWriter);

            // The grid is rendered straight into a string writer, not added to the page, so only
            // its table markup reaches the response.
            gvMaster.RenderControl(htmlWriter);
            Response.Write(strWriter.ToString());
            Response.End();
        }
        else
        {
            // With no rows the user is alerted and the client EnableDisable function is run again
            // through a startup script.
            ShowAlertMessage("No Records to Export");
            ScriptManager.RegisterStartupScript(this.Page, typeof(Page), "", "EnableDisable();", true);
        }
    }
    /// <summary>
    /// Copies a salary template into the branch's Salary folder, fills its Salary Details sheet
    /// through Excel interop from a recordset of the table, and streams the saved file; with no
    /// rows it alerts instead, like ExportMaster.
    /// </summary>
    public void ExportSalary(DataTable master, string fileName)
    {
        if (master.Rows.Count > 0)
        {
            // create salary directory
            if (!Directory.Exists(SalaryFolder()))
            {
                // The folder path is rebuilt from session each time SalaryFolder is called.
                Directory.CreateDirectory(SalaryFolder());
            }

            // copy file from Template folder to Salary folder
            string templatesPath = Server.MapPath("..") + "\\Templates";
            templatesPath = templatesPath + "\\" + fileName + ".xls";
            // The template copy overwrites an earlier salary file, then its read-only flag is
            // cleared so Excel can save it.
            File.Copy(templatesPath, SalaryFolder() + "\\" + fileName + ".xls", true);
            FileInfo fInfo = new FileInfo(SalaryFolder() + "\\" + fileName + ".xls");
            if (fInfo.IsReadOnly) fInfo.IsReadOnly = false;
            fInfo = null;
            // copy data to excel
            Excel.ApplicationClass excel = null;
            Excel._Workbook workbook = null;
            Excel._Worksheet worksheet = null;
            try
            {
                excel = new Excel.ApplicationClass();
                // Opens the copied workbook, not the template, so the template itself is never
                // changed.
                workbook = excel.Workbooks.Open(SalaryFolder() + "\\" + fileName + ".xls", 
                                                0, false, 5, "", "", true, Excel.XlPlatform.xlWindows, 
                                                "\t", false, false, 0, true, 1, 0);

                // Stops at the sheet named Salary Details; if no sheet has that name, the loop
                // ends with the last sheet held in worksheet.
                foreach (object worksht in workbook.Sheets)
                {
                    worksheet = (Excel._Worksheet)worksht;
                    if (worksheet.Name == "Salary Details")
                    {
                        break;
                    }
                }
                worksheet.Select(Type.Missing);
                Excel.Range range = worksheet.get_Range("A4", Type.Missing);
                // Data starts at cell A4, and the row and column counts limit how much of the
                // recordset is copied.
                range.CopyFromRecordset(ConvertToRecordset(master.DefaultView.ToTable()),
                                        master.Rows.Count, master.Columns.Count);

                // The caller's table is cleared and disposed here, so it cannot be reused after
                // this call.
                master.Clear();
                master.Dispose();
                workbook.Save();
            }
            finally
            {
                // The finally block runs even when opening or writing fails, so the workbook is
                // released, Excel is told to quit and its COM object released.
                if (worksheet != null) worksheet = null;
                if (workbook != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(workbook);
                workbook = null;
                if (excel != null)
                {
                    excel.GetType().InvokeMember("Quit",
                    BindingFlags.Public |
                    BindingFlags.InvokeMethod,
                    null, excel, null);

                    System.Runtime.InteropServices.Marshal.ReleaseComObject(excel);
                }
                excel = null;
                // Collecting and waiting for finalizers lets the remaining runtime wrappers of the
                // Excel COM objects be released after Quit.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            // export file from the salary directory
            FileInfo finfo = new FileInfo(templatesPath);
            // Existence is checked on the template path, while the file sent is the filled copy in
            // the salary folder.
            if (finfo.Exists)
            {
                Response.ClearContent();
                Response.ContentType = "application/ms-excel";
                Response.AddHeader("Content-Disposition",
                    "attachment; filename=" + fileName + ".xls");
                Response.TransmitFile(SalaryFolder() + "\\" + fileName + ".xls");
                Response.End();
            }
        }
        else
        {
            ShowAlertMessage("No Records to Export");
            ScriptManager.RegisterStartupScript(this.Page, typeof(Page), "", "EnableDisable();", true);
        }
    }

    /// <summary>
    /// Builds root\UserFiles\&lt;year&gt;-&lt;next year's last two digits&gt;\&lt;branch
    /// id&gt;\Salary, for example 2019 gives …\2019-20\&lt;branch id&gt;\Salary, the same year
    /// label btnExport_Click uses.
    /// </summary>
    public string SalaryFolder()
    {
        string rootPath = Server.MapPath("~");
        string salaryPath = rootPath + "\\UserFiles";
        salaryPath = salaryPath + "\\" + SessionHelper.Current.FinYear + "-"
            + Jalsano.Framework.Common.ConvertToString(Convert.ToInt32(SessionHelper.Current.FinYear) + 1).Substring(2);
        salaryPath = salaryPath + "\\" + SessionHelper.Current.SelectedBranchID;
        salaryPath = salaryPath + "\\" + "Salary";
        return salaryPath;
    }
    #endregion
}
