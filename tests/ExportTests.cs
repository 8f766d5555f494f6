/*
 * Drives the Excel Export page end to end against a hosted copy of the site. Each test seeds rows
 * straight into the MySQL test database, sets a licence on the host, posts the page as a browser
 * would, and reads back the zip, workbook or HTML it returns. The constructor finds the repository
 * root and rebuilds tds_test once per process, then empties the tables before every test, so rows
 * never carry over. Site copies and starts one host per financial year and reuses it in later
 * tests, so each test's licence replaces the one before it. Post must fetch the page first for its
 * hidden state fields. ReturnRows plants matching rows beside decoys, and AssertReturnRows checks
 * that only the matching ones came out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Ionic.Zip;
using Jalsano.WebLicense;
using MySqlConnector;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

/// <summary>
/// Import / Export -> Excel Export, used through the hosted site on the tests' own database, tds_test.
/// The session is branch 1, user 1 (not super admin), financial year 2019 unless a test takes another copy of the site.
/// </summary>
public class ExportTests
{
    #region Site and database

    private const string Page = "ImportExport/Export.aspx";
    private const string Server = "Server=127.0.0.1;User ID=tds;Password=tds;";
    /// <summary>
    /// Hosts are keyed by financial year and held in a static field, so every test instance reuses
    /// a running site instead of copying and starting a new one.
    /// </summary>
    private static Dictionary<string, SiteHost> _sites = new Dictionary<string, SiteHost>();
    /// <summary>
    /// Repository root, found once per process. While it is null, the database has not yet been
    /// rebuilt in this process.
    /// </summary>
    private static string _root;

    public ExportTests()
    {
        // xUnit creates a new instance for each test, so this block runs only for the first one.
        if (_root == null)
        {
            _root = Path.GetDirectoryName(typeof(ExportTests).Assembly.Location);
            // Climbs from the test assembly's folder until it finds a folder holding
            // db/schema.sql; that folder is the root for both the schema and the site source.
            while (!File.Exists(Path.Combine(_root, "db", "schema.sql")))
            {
                _root = Path.GetDirectoryName(_root);
            }
            // This runs against the server with no database selected, because tds_test may not
            // exist yet; USE then points the schema script at the new database. All statements go
            // in one command.
            Sql("DROP DATABASE IF EXISTS tds_test; CREATE DATABASE tds_test; USE tds_test; " +
                File.ReadAllText(Path.Combine(_root, "db", "schema.sql")), Server);
        }
        // Every test starts from empty tables; the database itself is kept.
        Sql("DELETE FROM branch; DELETE FROM deduction; DELETE FROM challan; DELETE FROM salarydetail; DELETE FROM deductee; DELETE FROM userfeature;");
    }

    /// <summary>
    /// The default connection appends Database=tds_test; to Server, which already ends in a
    /// semicolon, so the two join into one valid string.
    /// </summary>
    private static void Sql(string sql, string connection = Server + "Database=tds_test;")
    {
        using (MySqlConnection db = new MySqlConnection(connection))
        {
            db.Open();
            new MySqlCommand(sql, db).ExecuteNonQuery();
        }
    }

    /// <summary>
    /// The site hosted from a copy of the build whose Web.config reads the test database and the year given.
    /// </summary>
    private static SiteHost Site(string finYear = "2019")
    {
        if (!_sites.ContainsKey(finYear))
        {
            string source = Path.Combine(_root, "src", "TDSApplication");
            // A fresh GUID in the folder name keeps each copy apart from copies left in the temp
            // folder by earlier runs.
            string copy = Path.Combine(Path.GetTempPath(), "tds-site-" + finYear + "-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // Keeps each file's path below the source, so source\Templates\x.xls becomes
                // copy\Templates\x.xls.
                string target = copy + file.Substring(source.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // The test assembly goes into the copy's bin because the site's application domain
            // must load the SiteHost type from there.
            File.Copy(typeof(SiteHost).Assembly.Location, Path.Combine(copy, "bin", "TDSApplication.Tests.dll"));
            string config = File.ReadAllText(Path.Combine(copy, "Web.config"));
            // This is a plain text replacement: if Web.config lacks these exact strings it stays
            // unchanged, and the site keeps its own database or year.
            File.WriteAllText(Path.Combine(copy, "Web.config"), config.Replace("Database=tds;", "Database=tds_test;")
                .Replace("\"FinYear\" value=\"2019\"", "\"FinYear\" value=\"" + finYear + "\""));
            _sites[finYear] = SiteHost.Start(copy);
            _sites[finYear].Request(Page, null); // the application starts, with its licence, before a test grants one
        }
        return _sites[finYear];
    }

    /// <summary>
    /// Opens the page, then posts it back with the form, quarter and CustID chosen and the button pressed.
    /// </summary>
    private static Reply Post(SiteHost site, string form, string quarter, string button, bool custID = false)
    {
        // The GET supplies the __VIEWSTATE and __EVENTVALIDATION of a fresh page, which ASP.NET
        // checks the posted dropdown values and button against.
        string page = site.Request(Page, null).Text;
        // Control names are the ctl00$Main$ names with $ encoded as %24. The button is sent with
        // any value so its click handler runs. The checkbox is sent as on only when ticked, since
        // a browser omits an unticked one.
        string body = "ctl00%24Main%24cmbForm=" + form + "&ctl00%24Main%24cmbQuarter=" + quarter +
            "&ctl00%24Main%24" + button + "=x" + (custID ? "&ctl00%24Main%24chkCustID=on" : "");
        // The pattern expects name, id and value in that order, as the hidden fields are rendered.
        foreach (Match field in Regex.Matches(page, "name=\"(__VIEWSTATE|__EVENTVALIDATION)\" id=\"\\w+\" value=\"([^\"]*)\""))
        {
            // Values are URL-encoded because view state can hold +, / and =.
            body += "&" + field.Groups[1].Value + "=" + HttpUtility.UrlEncode(field.Groups[2].Value);
        }
        return site.Request(Page, body);
    }

    /// <summary>
    /// A deduction and a challan of branch 1 for the form and quarter, beside rows of another branch, quarter and form.
    /// </summary>
    private static void ReturnRows(int formID, int quarter)
    {
        // AmtCashDrawn 777 and CustID C77 are markers that later tests look for to tell whether
        // those columns were exported.
        string deduction = "INSERT INTO deduction (BranchID, FormID, Quarter, CustID, DeducteeName, PAN, SectionName, AmountPaid, " +
            "TotalTaxDeducted, TaxDeductedDate, ChallanSerialNo, AmtCashDrawn) VALUES ({0}, {1}, {2}, 'C77', '{3}', 'ABCDE1234F', '194C', 50000, 1000, '2019-07-10', 1, 777);";
        string challan = "INSERT INTO challan (BranchID, FormType, Quarter, ChallanSerialNo, BankBsrCode, BankChallanNumber, " +
            "ChallanPaidDate, TotalChallanAmount) VALUES ({0}, {1}, {2}, '1', '{3}', '00042', '2019-07-07', 1000);";
        // The decoys are branch 2, the next quarter (quarter % 4 + 1, so 2 gives 3 and 4 gives 1)
        // and the next form ID (formID % 4 + 1, so 1 gives 2). Only Asha Rao and BSR code 0510308
        // match branch 1, the form and the quarter.
        Sql(string.Format(deduction, 1, formID, quarter, "Asha Rao") + string.Format(deduction, 2, formID, quarter, "Other Branch") +
            string.Format(deduction, 1, formID, quarter % 4 + 1, "Other Quarter") + string.Format(deduction, 1, formID % 4 + 1, quarter, "Other Form") +
            string.Format(challan, 1, formID, quarter, "0510308") + string.Format(challan, 2, formID, quarter, "9999999"));
    }

    /// <summary>
    /// The workbook holds branch 1's deduction and challan of ReturnRows, from row 3, and nothing else.
    /// </summary>
    private static void AssertReturnRows(IWorkbook workbook, string deductionSheet, string template)
    {
        // The first cell of row 1 names the template the export was written into.
        Assert.Contains(template, Row(workbook, deductionSheet, 1)[0]);
        Assert.Contains("Asha Rao", Row(workbook, deductionSheet, 3));
        // An empty row 4 shows that no decoy deduction was written.
        Assert.Empty(Row(workbook, deductionSheet, 4));
        Assert.Contains("0510308", Row(workbook, "Challan Details", 3));
        // Keeps branch 2's challan (9999999) out.
        Assert.Empty(Row(workbook, "Challan Details", 4));
    }

    private static string[] Row(IWorkbook workbook, string sheet, int rowNumber)
    {
        // Row numbers here are 1-based as in Excel, while NPOI's are 0-based.
        IRow row = workbook.GetSheet(sheet).GetRow(rowNumber - 1);
        // A missing row gives an empty array, so Assert.Empty can test it. Only existing cells are
        // listed, so blank cells are left out rather than given as empty strings.
        return row == null ? new string[0] : row.Cells.Select(cell => cell.ToString()).ToArray();
    }

    /// <summary>
    /// The one workbook that the zip holds, under the name given.
    /// </summary>
    private static IWorkbook ZipEntry(byte[] data, string name)
    {
        using (ZipFile zip = ZipFile.Read(new MemoryStream(data)))
        {
            // The zip must hold exactly this one entry.
            Assert.Equal(new[] { name }, zip.EntryFileNames);
            MemoryStream workbook = new MemoryStream();
            zip[name].Extract(workbook);
            // Extract leaves the stream at its end, so the bytes are copied into a new stream that
            // is read from the start.
            return new HSSFWorkbook(new MemoryStream(workbook.ToArray()));
        }
    }

    private static string[] FormsListed(SiteHost site)
    {
        // The lazy match stops at the first </select> after cmbForm, so only that control's
        // options are read.
        string select = Regex.Match(site.Request(Page, null).Text, "cmbForm\"[^>]*>(.*?)</select>", RegexOptions.Singleline).Groups[1].Value;
        // Only one-digit values are matched, which covers form values 1 to 7, in page order.
        return Regex.Matches(select, "value=\"(\\d)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
    }

    #endregion

    #region Page load

    [Fact]
    public void PageLoad_ListsTheFormsTheLicenceAllows()
    {
        SiteHost site = Site();
        // A licence that grants nothing still lists form 4 and hides the CustID checkbox.
        site.License(2019);
        Assert.Equal(new[] { "4" }, FormsListed(site));
        Assert.DoesNotContain("name=\"ctl00$Main$chkCustID\"", site.Request(Page, null).Text);

        site.License(2019, Access.EnableForm24, Access.EnableForm27E, Access.EnableImportExport);
        // The order 1, 7, 4, 5 is the page's own, not the order of the grants.
        Assert.Equal(new[] { "1", "7", "4", "5" }, FormsListed(site));
        string page = site.Request(Page, null).Text;
        Assert.Contains("name=\"ctl00$Main$chkCustID\"", page);
        Assert.Matches("hdnShowRefNo\" value=\"1\"", page);
        Assert.Contains("Import / Export-> Excel Export", page);
    }

    [Fact]
    public void PageLoad_BankUploadRemovesTheReturnFormsForAUserNotSuperAdmin()
    {
        SiteHost site = Site();
        site.License(2019, Access.EnableBankUpload, Access.EnableForm24, Access.EnableForm26, Access.EnableForm27, Access.EnableForm27E);
        // The session user is not a super admin, so with BankUpload granted, forms 1, 2, 3 and 4
        // are dropped even though Form24, 26 and 27 are granted.
        Assert.Equal(new[] { "7", "5", "6" }, FormsListed(site));
    }

    [Fact]
    public void PageLoad_CheckerMakerSendsAUserWithoutClientDataExportHome()
    {
        SiteHost site = Site();
        site.License(2019, Access.EnableCheckerMaker);
        Reply reply = site.Request(Page, null);
        // Without a userfeature row for the session user, the page redirects home.
        Assert.Equal(302, reply.Status);
        Assert.Contains("/Shared/Home.aspx", reply.Headers);

        // User 1's row is unassigned and user 2's is assigned; neither lets user 1 in.
        Sql("INSERT INTO userfeature VALUES (1, 'ClientDataExport', 0), (2, 'ClientDataExport', 1)");
        Assert.Equal(302, site.Request(Page, null).Status);
        Sql("UPDATE userfeature SET IsAssigned = 1 WHERE UserID = 1");
        // Only the session user's own assigned row lets the page load.
        Assert.Equal(200, site.Request(Page, null).Status);
    }

    #endregion

    #region Exports

    [Fact]
    public void ExportForm24_ZipsTheQuartersDeductionsAndChallans()
    {
        SiteHost site = Site();
        site.License(2019, Access.EnableForm24);
        ReturnRows(1, 2);
        // Form 24 is dropdown value 1, and its zip holds one workbook for quarter 2.
        Reply reply = Post(site, "1", "2", "btnExport");
        Assert.Contains("filename=TDSForm24Q.zip", reply.Headers);
        AssertReturnRows(ZipEntry(reply.Body, "TDSForm24Q2_1.xls"), "Deduction Details", "(TDSForm24_2013)");
    }

    [Fact]
    public void ExportForm26_ZipsTheQuartersDeductionsAndChallans()
    {
        SiteHost site = Site();
        site.License(2019, Access.EnableForm26);
        ReturnRows(2, 2);
        Reply reply = Post(site, "2", "2", "btnExport");
        Assert.Contains("filename=TDSForm26Q.zip", reply.Headers);
        IWorkbook workbook = ZipEntry(reply.Body, "TDSForm26Q2_1.xls");
        AssertReturnRows(workbook, "Deduction Details", "(TDSForm26_2019)");
        // Quarter 2 in 2019 uses the 2019 template, which carries the cash-drawn amount 777.
        Assert.Contains("777", Row(workbook, "Deduction Details", 3));
    }

    [Fact]
    public void ExportForm27_DownloadsTheQuartersWorkbook()
    {
        SiteHost site = Site();
        site.License(2019, Access.EnableForm27);
        ReturnRows(3, 1);
        Reply reply = Post(site, "3", "1", "btnExport");
        Assert.Contains("filename=TDSForm27Q1.xls", reply.Headers);
        // Form 27 comes back as a bare workbook rather than a zip.
        AssertReturnRows(new HSSFWorkbook(new MemoryStream(reply.Body)), "Deduction Details", "(TDSForm27_2017)");
    }

    [Fact]
    public void ExportForm27E_DownloadsTheQuartersCollections()
    {
        SiteHost site = Site();
        site.License(2019, Access.EnableForm27E);
        // Form 27E is dropdown value 7 but FormID 4 in the deduction table, and its rows land on a
        // Collection Details sheet.
        ReturnRows(4, 1);
        Reply reply = Post(site, "7", "1", "btnExport");
        Assert.Contains("filename=TDSForm27EQ1.xls", reply.Headers);
        AssertReturnRows(new HSSFWorkbook(new MemoryStream(reply.Body)), "Collection Details", "(TDSForm27E_2013)");
    }

    [Fact]
    public void ExportSalaryDetails_WritesTheYearsRowsFromRow4()
    {
        SiteHost site = Site();
        site.License(2019, Access.EnableImportExport);
        // The decoys are another branch and the 2018 row.
        Sql("INSERT INTO salarydetail (BranchID, FinYear, CustID, EmployeeName, PAN, GrossSalary, TaxDeducted) VALUES " +
            "(1, 2019, 'C1', 'Asha Rao', 'ABCDE1234F', 600000, 25000), (2, 2019, 'C2', 'Other Branch', 'ZZZZZ9999Z', 1, 1), " +
            "(1, 2018, 'C3', 'Other Year', 'YYYYY8888Y', 1, 1)");
        Reply reply = Post(site, "4", "1", "btnExport");
        // In financial year 2019 the salary template is named 2018.
        Assert.Contains("filename=SalaryDetails2018.xls", reply.Headers);
        IWorkbook workbook = new HSSFWorkbook(new MemoryStream(reply.Body));
        // Data starts at row 4; without CustID each row begins with the name.
        Assert.Equal(new[] { "Asha Rao", "ABCDE1234F", "600000", "25000" }, Row(workbook, "Salary Details", 4));
        Assert.Empty(Row(workbook, "Salary Details", 5));

        // Ticking CustID puts the CustID column first.
        workbook = new HSSFWorkbook(new MemoryStream(Post(site, "4", "1", "btnExport", true).Body));
        Assert.Equal(new[] { "C1", "Asha Rao", "ABCDE1234F", "600000", "25000" }, Row(workbook, "Salary Details", 4));
    }

    [Fact]
    public void ExportMasters_RenderTheBranchsDeducteesOfThatKind()
    {
        SiteHost site = Site();
        site.License(2019, Access.EnableForm24, Access.EnableForm26);
        Sql("INSERT INTO deductee (BranchID, IsEmployee, DeducteeName, PAN, Address) VALUES (1, 1, 'Asha Rao', 'ABCDE1234F', 'Pune'), " +
            "(1, 0, 'Kiran Traders', 'AAAFK1234K', 'Mumbai'), (2, 1, 'Other Branch', 'ZZZZZ9999Z', 'Delhi')");
        // Masters come back as HTML table text under an .xls name, so the test reads Text rather
        // than a workbook.
        Reply employees = Post(site, "5", "1", "btnExport");
        Assert.Contains("filename=Employee.xls", employees.Headers);
        Assert.Contains("<td>Asha Rao</td>", employees.Text);
        Assert.DoesNotContain("Kiran Traders", employees.Text);
        Assert.DoesNotContain("Other Branch", employees.Text);

        Reply nonEmployees = Post(site, "6", "1", "btnExport");
        Assert.Contains("filename=NonEmployee.xls", nonEmployees.Headers);
        Assert.Contains("<td>Kiran Traders</td>", nonEmployees.Text);
        Assert.DoesNotContain("Asha Rao", nonEmployees.Text);
    }

    [Fact]
    public void ExportForm24And26_ChallansOfAQuarterWithoutDeductionsLandOnTheChallanSheet()
    {
        SiteHost site = Site();
        site.License(2019, Access.EnableForm24, Access.EnableForm26);
        // These are only challans in quarter 3, FormType 1 for form 24 and 2 for form 26, with no
        // deductions.
        Sql("INSERT INTO challan (BranchID, FormType, Quarter, ChallanSerialNo, BankBsrCode, BankChallanNumber, ChallanPaidDate, " +
            "TotalChallanAmount) VALUES (1, 1, 3, '1', '0510308', '00042', '2019-10-07', 1000), (1, 2, 3, '1', '0510308', '00043', '2019-10-07', 1000)");
        foreach (string form in new[] { "24", "26" })
        {
            IWorkbook workbook = ZipEntry(Post(site, form == "24" ? "1" : "2", "3", "btnExport").Body, "TDSForm" + form + "Q3_1.xls");
            Assert.Empty(Row(workbook, "Deduction Details", 3));
            Assert.Contains("0510308", Row(workbook, "Challan Details", 3));
        }
    }

    [Fact]
    public void Export_AlertsWhenThereIsNothingToExport()
    {
        SiteHost site = Site();
        site.License(2019, Access.EnableForm24);
        ReturnRows(1, 2);
        // Form 1 has no rows in quarter 1, because ReturnRows used quarter 2 and put its decoys in
        // quarter 3 and form 2. The two alert texts differ in case, so each is matched exactly.
        Assert.Contains("alert('No records to Export');", Post(site, "1", "1", "btnExport").Text);
        // Form 5 reads deductees, and that table is empty here.
        Assert.Contains("alert('No Records to Export');", Post(site, "5", "1", "btnExport").Text);
    }

    [Fact]
    public void ExportColumns_FollowQuarterAndCustID()
    {
        SiteHost site = Site();
        site.License(2019, Access.EnableForm26, Access.EnableImportExport);
        ReturnRows(2, 1);
        // Quarter 1 uses the 2017 template, which has neither the cash-drawn column (777) nor
        // CustID (C77).
        IWorkbook workbook = ZipEntry(Post(site, "2", "1", "btnExport").Body, "TDSForm26Q1_1.xls");
        Assert.Contains("(TDSForm26_2017)", Row(workbook, "Deduction Details", 1)[0]);
        Assert.DoesNotContain("777", Row(workbook, "Deduction Details", 3));
        Assert.DoesNotContain("C77", Row(workbook, "Deduction Details", 3));

        workbook = ZipEntry(Post(site, "2", "1", "btnExport", true).Body, "TDSForm26Q1_1.xls");
        // With CustID, the R variant of the template is used and the CustID is written.
        Assert.Contains("(TDSForm26R_2017)", Row(workbook, "Deduction Details", 1)[0]);
        Assert.Contains("C77", Row(workbook, "Deduction Details", 3));
    }

    #endregion

    #region Blank templates

    [Fact]
    public void Blank_DownloadsTheTemplate()
    {
        // There is no License call: the shared 2019 site keeps whatever licence is in force, and
        // form 4 is listed even under an empty one. The reply must match the template file byte
        // for byte.
        Reply reply = Post(Site(), "4", "1", "btnBlank");
        Assert.Contains("filename=SalaryDetails2018.xls", reply.Headers);
        Assert.Equal(File.ReadAllBytes(Path.Combine(_root, "src", "TDSApplication", "Templates", "SalaryDetails2018.xls")), reply.Body);
    }

    [Fact]
    public void Blank_TemplateFollowsYearQuarterAndCustID()
    {
        SiteHost site = Site();
        site.License(2019, Access.EnableForm26, Access.EnableForm27, Access.EnableForm27E, Access.EnableImportExport);
        // Template names follow year and quarter. For FinYear 2019, quarter 2 takes _2019, quarter
        // 1 takes _2017, and CustID adds R.
        Assert.Contains("filename=TDSForm26_2019.xls", Post(site, "2", "2", "btnBlank").Headers);
        Assert.Contains("filename=TDSForm26_2017.xls", Post(site, "2", "1", "btnBlank").Headers);
        Assert.Contains("filename=TDSForm27R_2019.xls", Post(site, "3", "2", "btnBlank", true).Headers);
        Assert.Contains("filename=TDSForm27E_2013.xls", Post(site, "7", "1", "btnBlank").Headers);

        // A separate host with FinYear 2012 in Web.config; the licence is keyed by the same year.
        site = Site("2012");
        site.License(2012, Access.EnableForm24, Access.EnableForm26, Access.EnableImportExport);
        // In 2012 the templates have no year suffix.
        Assert.Contains("filename=TDSForm24.xls", Post(site, "1", "1", "btnBlank").Headers);
        Assert.Contains("filename=TDSForm26R.xls", Post(site, "2", "1", "btnBlank", true).Headers);

        site = Site("2016");
        site.License(2016, Access.EnableForm27, Access.EnableImportExport);
        // In 2016, the Form 27 CustID template for quarter 1 is _2013.
        Assert.Contains("filename=TDSForm27R_2013.xls", Post(site, "3", "1", "btnBlank", true).Headers);
    }

    #endregion
}
