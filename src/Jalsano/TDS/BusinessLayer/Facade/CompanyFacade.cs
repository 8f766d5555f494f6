namespace Jalsano.TDS.BusinessLayer.Facade
{
    public class CompanyFacade
    {
        /// <summary>
        /// Whether the branch is a zonal or regional office.
        /// </summary>
        public bool IsBranchZORO(int branchID)
        {
            return DataAccess.GetTable("SELECT BranchID FROM branch WHERE BranchID = @p0 AND IsZORO = 1", branchID).Rows.Count > 0;
        }
    }
}
