/*
 * Plain data classes for the return export. DataAccess.GetList fills them by matching each public
 * property name to a query column, so renaming a property without renaming its column leaves the
 * property at 0, "" or its default. Deduction holds the fields every form shares; DeductionForm24
 * adds the salary-form fields, and NonSalaryDeduction adds those shared by DeductionForm26 and
 * DeductionForm27. Each ImportExportForm class pairs one form's deduction list with its challans.
 */
using System;
using System.Collections.Generic;

namespace Jalsano.TDS.BusinessObjects
{
    #region Export sets

    /// <summary>
    /// Filled by ImportExportFacade.ExportForm24, which assigns both lists, so a list is null only
    /// on an instance built some other way.
    /// </summary>
    public class ImportExportForm24
    {
        public List<DeductionForm24> DeductionsForm24 { get; set; }
        public List<Challan> ChallansForm24 { get; set; }
    }

    public class ImportExportForm26
    {
        public List<DeductionForm26> DeductionsForm26 { get; set; }
        public List<Challan> ChallansForm26 { get; set; }
    }

    public class ImportExportForm27
    {
        public List<DeductionForm27> DeductionsForm27 { get; set; }
        public List<Challan> ChallansForm27 { get; set; }
    }

    #endregion

    #region Deductions

    /// <summary>
    /// A deduction (or collection) of a quarterly return, as every form has it.
    /// </summary>
    public class Deduction
    {
        public string DeducteeName { get; set; }
        public string PAN { get; set; }
        public string SectionName { get; set; }
        /// <summary>
        /// Money amounts are decimal, so GetList converts the column value through
        /// Convert.ChangeType, and a null column leaves 0.
        /// </summary>
        public decimal AmountPaid { get; set; }
        public decimal TotalTaxDeducted { get; set; }
        /// <summary>
        /// A DateTime property gets DateTime.MinValue when its column is null, missing or
        /// unparsable, so that value stands for no date.
        /// </summary>
        public DateTime AmountPaidDate { get; set; }
        public DateTime TaxDeductedDate { get; set; }
        /// <summary>
        /// This is an int, while Challan.ChallanSerialNo is a string, so comparing the two needs a
        /// conversion.
        /// </summary>
        public int ChallanSerialNo { get; set; }

        /// <summary>
        /// The fields below are filled whenever the table has matching columns; any the table lacks
        /// stay 0, "" or false.
        /// </summary>
        public int RowNo { get; set; }
        public int BranchID { get; set; }
        public int FormID { get; set; }
        public int Quarter { get; set; }
        public string Title { get; set; }
        public int StateID { get; set; }
        public string NonDeductionReason { get; set; }
        public string EntryType { get; set; }
        public string CustID { get; set; }
        public string Mode { get; set; }
        public int SectionID { get; set; }
        public string ChallanSerialNoExport { get; set; }
        public string CertNo { get; set; }
        public decimal IncomeTaxAmountExport { get; set; }
        public decimal CessRateExport { get; set; }
        public decimal CessAmountExport { get; set; }
    }

    public class DeductionForm24 : Deduction
    {
        /// <summary>
        /// DeductionForm24 and DeductionForm26 each declare their own DeducteeID and DeductionID
        /// because no base class has them. DeductionForm27 declares neither, so a DeductionID
        /// column is not stored for it.
        /// </summary>
        public int DeducteeID { get; set; }
        public int DeductionID { get; set; }
        public decimal SurchargeRate { get; set; }
        public decimal Surcharge { get; set; }
        public string Gender { get; set; }
        /// <summary>
        /// A bool property can be filled from a numeric column too, because Convert.ChangeType
        /// turns 1 into true and 0 into false.
        /// </summary>
        public bool SeniorCitizen { get; set; }
        public int EmployeeMaxSerialNo { get; set; }
        public int DeductionMaxSerialNo { get; set; }
        public string EmployeeRefNo { get; set; }
        public bool NonDeductionEntry { get; set; }
        /// <summary>
        /// NonDedReason sits beside the inherited NonDeductionReason, and each is filled only from
        /// the column of its own name.
        /// </summary>
        public string NonDedReason { get; set; }
    }

    /// <summary>
    /// What the non-salary forms (26Q, 27Q, 27EQ) hold beside a deduction.
    /// </summary>
    public class NonSalaryDeduction : Deduction
    {
        /// <summary>
        /// DataTable column lookup ignores case, so these upper-case names still match lower-case
        /// columns; renaming a property changes which column it reads.
        /// </summary>
        public decimal AMTCASHDRAWN { get; set; }
        public decimal IncomeTaxRateExport { get; set; }
        public decimal SurchargeRateExport { get; set; }
        public decimal SurchargeAmountExport { get; set; }
        public string DeducteeCode { get; set; }
        public bool IsBookEntry { get; set; }
        public string TransporterString { get; set; }
        public bool IsTransporter { get; set; }
        public bool IsGrossingup { get; set; }
        public decimal TaxDeductedRate { get; set; }
        public decimal TaxDeducted { get; set; }
        public string CorrectionType { get; set; }
        public string IDENTNUMDED { get; set; }
        public string ADDRESSDED { get; set; }
        public string CONTACTNODED { get; set; }
        public string EMAILDED { get; set; }
        public string PANREFERENCE { get; set; }
        public string PARTICULARS { get; set; }
        public string COUNTRYNAME { get; set; }
        public int COUNTRYID { get; set; }
        public int REMITTANCEID { get; set; }
        public string TDSRATEASPER { get; set; }
        public string ADDRESS5 { get; set; }
        public string AckNo { get; set; }
    }

    public class DeductionForm26 : NonSalaryDeduction
    {
        public int DeducteeID { get; set; }
        public int DeductionID { get; set; }
        public string FormType { get; set; }
        public bool IsTaxInfoEditable { get; set; }
        public string UTN { get; set; }
        public bool IsPANValidatedByITD { get; set; }
        public int EReturnID { get; set; }
        public string CorrectionStatus { get; set; }
        public int FinancialYear { get; set; }
        public string UPDATEINDICATOR { get; set; }
        public int CHALLANERETURNID { get; set; }
    }

    /// <summary>
    /// A deduction of Form 27Q, or a collection of Form 27EQ.
    /// </summary>
    public class DeductionForm27 : NonSalaryDeduction
    {
        public decimal VALUEOFPURCHASE { get; set; }
        /// <summary>
        /// DeductionForm27 declares NonDedReason itself, as DeductionForm24 does, while
        /// DeductionForm26 has only the inherited NonDeductionReason.
        /// </summary>
        public string NonDedReason { get; set; }
        public string NonDedReasonString { get; set; }
        public string NonDeductionReasonString { get; set; }
        public string GrossingUpIndicatorExport { get; set; }
        public DateTime TCSCertDate { get; set; }
        public string RateAsPer { get; set; }
        public string Country { get; set; }
        public string NatureofRemittance { get; set; }
    }

    #endregion

    /// <summary>
    /// A challan deposited against the deductions of a quarter.
    /// </summary>
    public class Challan
    {
        /// <summary>
        /// The serial number is a string, so a DBNull column gives "" rather than 0.
        /// </summary>
        public string ChallanSerialNo { get; set; }
        public string BankBsrCode { get; set; }
        public string BankChallanNumber { get; set; }
        public DateTime ChallanPaidDate { get; set; }
        public decimal TotalChallanAmount { get; set; }

        public int FormType { get; set; }
        public int ChallanID { get; set; }
        public int BranchID { get; set; }
        public int RowNo { get; set; }
        public int Quarter { get; set; }
        /// <summary>
        /// The lower-case e still matches an EReturnID column, because the lookup ignores case.
        /// </summary>
        public int eReturnID { get; set; }
        public int LinkDeductionCount { get; set; }
        public bool IsNillChallan { get; set; }
        public bool IsUpdateChallan { get; set; }
        public string CorrectionStatus { get; set; }
        public decimal IncomeTaxExport { get; set; }
        public decimal SurchargeExport { get; set; }
        public decimal EducationCessExport { get; set; }
        public decimal InterestExport { get; set; }
        public decimal PenaltyExport { get; set; }
        public decimal OthersExport { get; set; }
        public decimal FeeExport { get; set; }
        /// <summary>
        /// Each Last field pairs with a current field of the same name, for example
        /// LastTotalChallanAmount with TotalChallanAmount, and each is filled independently from
        /// its own column.
        /// </summary>
        public decimal LastTotalChallanAmount { get; set; }
        public string LastBankChallanNumber { get; set; }
        public string TransferVoucherNumber { get; set; }
        public string LastTransferVoucherNumber { get; set; }
        public DateTime LastChallanPaidDate { get; set; }
        public int BankID { get; set; }
        public int LastBankID { get; set; }
        public string LastBankBsrCode { get; set; }
        public string ModeOfPayment { get; set; }
        public int SectionID { get; set; }
        public string TransactionReferenceNumber { get; set; }
        public bool IsLinked { get; set; }
        public bool IsCompany { get; set; }
        public decimal TotalDedAmount { get; set; }
        public DateTime DateOfDebit { get; set; }
        public string MinorHead { get; set; }
        public string MinorHeadExport { get; set; }
        public decimal Fee { get; set; }
    }
}
