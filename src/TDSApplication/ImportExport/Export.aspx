<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="Export" %>
<asp:Content ContentPlaceHolderID="Main" runat="server">
    <script type="text/javascript">
        // CustID goes with the return forms only, and only where the licence shows it.
        function EnableDisable() {
            var custID = document.getElementById('<%= chkCustID.ClientID %>');
            var form = document.getElementById('<%= cmbForm.ClientID %>').value;
            if (custID) {
                custID.disabled = document.getElementById('<%= hdnShowRefNo.ClientID %>').value != '1' || form == '5' || form == '6';
            }
        }
    </script>
    Form <asp:DropDownList ID="cmbForm" runat="server" onchange="EnableDisable();" />
    Quarter <asp:DropDownList ID="cmbQuarter" runat="server" />
    <asp:CheckBox ID="chkCustID" runat="server" Text="CustID" Visible="false" />
    <asp:HiddenField ID="hdnShowRefNo" runat="server" />
    <asp:Button ID="btnExport" runat="server" Text="Export" OnClick="btnExport_Click" />
    <asp:Button ID="btnBlank" runat="server" Text="Blank Template" OnClick="btnBlank_Click" />
</asp:Content>
