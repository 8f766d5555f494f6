-- The TDS database: branches, the deductions and challans of each return, salary details,
-- deductee masters and the features assigned to each user.

CREATE TABLE IF NOT EXISTS branch (
    BranchID INT PRIMARY KEY,
    BranchName VARCHAR(100) NOT NULL,
    IsZORO TINYINT(1) NOT NULL DEFAULT 0
);

-- FormID: 1 Form 24Q, 2 Form 26Q, 3 Form 27Q, 4 Form 27EQ
CREATE TABLE IF NOT EXISTS deduction (
    DeductionID INT AUTO_INCREMENT PRIMARY KEY,
    BranchID INT NOT NULL,
    FormID INT NOT NULL,
    Quarter INT NOT NULL,
    DeducteeID INT,
    CustID VARCHAR(20),
    DeducteeName VARCHAR(100),
    PAN VARCHAR(10),
    SectionName VARCHAR(10),
    AmountPaid DECIMAL(15,2),
    TotalTaxDeducted DECIMAL(15,2),
    AmountPaidDate DATE,
    TaxDeductedDate DATE,
    ChallanSerialNo INT,
    AmtCashDrawn DECIMAL(15,2),
    KEY (BranchID, FormID, Quarter)
);

CREATE TABLE IF NOT EXISTS challan (
    ChallanID INT AUTO_INCREMENT PRIMARY KEY,
    BranchID INT NOT NULL,
    FormType INT NOT NULL,
    Quarter INT NOT NULL,
    ChallanSerialNo VARCHAR(10),
    BankBsrCode VARCHAR(7),
    BankChallanNumber VARCHAR(5),
    ChallanPaidDate DATE,
    TotalChallanAmount DECIMAL(15,2),
    KEY (BranchID, FormType, Quarter)
);

CREATE TABLE IF NOT EXISTS salarydetail (
    SalaryDetailID INT AUTO_INCREMENT PRIMARY KEY,
    BranchID INT NOT NULL,
    FinYear INT NOT NULL,
    CustID VARCHAR(20),
    EmployeeName VARCHAR(100),
    PAN VARCHAR(10),
    GrossSalary DECIMAL(15,2),
    TaxDeducted DECIMAL(15,2),
    KEY (BranchID, FinYear)
);

CREATE TABLE IF NOT EXISTS deductee (
    DeducteeID INT AUTO_INCREMENT PRIMARY KEY,
    BranchID INT NOT NULL,
    IsEmployee TINYINT(1) NOT NULL,
    DeducteeName VARCHAR(100),
    PAN VARCHAR(10),
    Address VARCHAR(200),
    KEY (BranchID, IsEmployee)
);

CREATE TABLE IF NOT EXISTS userfeature (
    UserID INT NOT NULL,
    FeatureName VARCHAR(50) NOT NULL,
    IsAssigned TINYINT(1) NOT NULL,
    PRIMARY KEY (UserID, FeatureName)
);
