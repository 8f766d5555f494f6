public partial class Export
{
    protected global::System.Web.UI.WebControls.DropDownList cmbForm;
    protected global::System.Web.UI.WebControls.DropDownList cmbQuarter;
    protected global::System.Web.UI.WebControls.CheckBox chkCustID;
    protected global::System.Web.UI.WebControls.HiddenField hdnShowRefNo;
    protected global::System.Web.UI.WebControls.Button btnExport;
    protected global::System.Web.UI.WebControls.Button btnBlank;

    public new Site Master
    {
        get { return (Site)base.Master; }
    }
}
