/*
 * Gathers one branch's data for the export. Each ExportForm method runs the same deduction and
 * challan queries and maps the rows onto that form's deduction class and onto Challan.
 * GetSalaryDetail and GetMasterDetails return raw tables instead. Every call reads the database
 * afresh through DataAccess, with positional parameters.
 */
using System.Data;
using Jalsano.TDS.BusinessObjects;

namespace Jalsano.TDS.BusinessLayer.Facade
{
    /// <summary>
    /// The return data of a branch for the Excel export.
    /// </summary>
    public class ImportExportFacade
    {
        private const string DeductionQuery = "SELECT * FROM deduction WHERE BranchID = @p0 AND FormID = @p1 AND Quarter = @p2 ORDER BY DeductionID";
        /// <summary>
        /// The challan table is filtered on FormType, but it is given the same formID value that
        /// the deduction query matches against FormID.
        /// </summary>
        private const string ChallanQuery = "SELECT * FROM challan WHERE BranchID = @p0 AND FormType = @p1 AND Quarter = @p2 ORDER BY ChallanID";

        public ImportExportForm24 ExportForm24(int branchID, int formID, int quarter, bool isMelbeRia)
        {
            ImportExportForm24 values = new ImportExportForm24();
            values.DeductionsForm24 = DataAccess.GetList<DeductionForm24>(DeductionQuery, branchID, formID, quarter);
            values.ChallansForm24 = DataAccess.GetList<Challan>(ChallanQuery, branchID, formID, quarter);
            return values;
        }

        public ImportExportForm26 ExportForm26(int branchID, int formID, int quarter, bool isMelbeRia)
        {
            ImportExportForm26 values = new ImportExportForm26();
            values.DeductionsForm26 = DataAccess.GetList<DeductionForm26>(DeductionQuery, branchID, formID, quarter);
            values.ChallansForm26 = DataAccess.GetList<Challan>(ChallanQuery, branchID, formID, quarter);
            return values;
        }

        /// <summary>
        /// Form 27Q (form 3) or, with form 4, Form 27EQ.
        /// </summary>
        public ImportExportForm27 ExportForm27(int branchID, int formID, int quarter, bool isMelbeRia)
        {
            ImportExportForm27 values = new ImportExportForm27();
            values.DeductionsForm27 = DataAccess.GetList<DeductionForm27>(DeductionQuery, branchID, formID, quarter);
            values.ChallansForm27 = DataAccess.GetList<Challan>(ChallanQuery, branchID, formID, quarter);
            return values;
        }

        /// <summary>
        /// The salary details of a branch and year; with custID 1 the CustID column comes first.
        /// </summary>
        public DataSet GetSalaryDetail(int branchID, int finYear, int custID)
        {
            DataSet salary = new DataSet();
            // Only the fixed text "CustID, " is concatenated, while branch and year still bind as
            // @p0 and @p1. With custID 1 the table has six columns; with any other value it has
            // five.
            salary.Tables.Add(DataAccess.GetTable("SELECT " + (custID == 1 ? "CustID, " : "") +
                "EmployeeName, PAN, GrossSalary, TaxDeducted FROM salarydetail WHERE BranchID = @p0 AND FinYear = @p1 ORDER BY SalaryDetailID",
                branchID, finYear));
            return salary;
        }

        public DataTable GetMasterDetails(int branchID, bool isEmployee)
        {
            // The bool binds as the IsEmployee parameter, so true selects rows marked 1 and false
            // selects rows marked 0.
            return DataAccess.GetTable("SELECT DeducteeName, PAN, Address FROM deductee WHERE BranchID = @p0 AND IsEmployee = @p1 ORDER BY DeducteeID",
                branchID, isEmployee);
        }
    }
}
