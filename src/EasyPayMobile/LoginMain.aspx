<%@ Page Language="C#" AutoEventWireup="true" Inherits="EasyPayMobile.LoginMain" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>EasyPay Login</title>
    <script type="text/javascript">
        // refuses the login when the company code, user name or password is empty
        function CheckValidation() {
            var fields = [["txtCompanyCode", "Company code"], ["txtLoginUsername", "User name"], ["txtLoginPassword", "Password"]];
            for (var i = 0; i < fields.length; i++) {
                var ctl = document.getElementById(fields[i][0]);
                if (ctl != null && ctl.value.replace(/^\s+|\s+$/g, "") == "") {
                    var msg = document.getElementById("lblMessage");
                    msg.innerHTML = fields[i][1] + " is required.";
                    msg.style.color = "Red";
                    ctl.focus();
                    return false;
                }
            }
            return true;
        }

        // opens the window to add a company; when it closes, the company list is fetched again
        function OpenCompanyWindow() {
            var win = window.open("Default.aspx", "AddCompany", "width=600,height=400");
            var timer = setInterval(function () {
                if (win == null || win.closed) {
                    clearInterval(timer);
                    document.getElementById("btnRefreshCompanyDdl").click();
                }
            }, 500);
            return false;
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <table id="pnlLoginDE" runat="server">
            <tr id="trDatabaseList" runat="server">
                <td><asp:Label ID="lblList" runat="server" Text="Database" /></td>
                <td><asp:DropDownList ID="cboDatabaseList" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="lblApplication" runat="server" Text="Application" /></td>
                <td>
                    <asp:DropDownList ID="cboModule" runat="server">
                        <asp:ListItem Value="ESS" Text="Employee Self Service" />
                        <asp:ListItem Value="MSS" Text="Manager Self Service" />
                    </asp:DropDownList>
                </td>
            </tr>
            <tr>
                <td><asp:Label ID="lblCompCode" runat="server" Text="Company Code" /></td>
                <td><asp:TextBox ID="txtCompanyCode" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label6" runat="server" Text="User Name" /></td>
                <td><asp:TextBox ID="txtLoginUsername" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label7" runat="server" Text="Password" /></td>
                <td><asp:TextBox ID="txtLoginPassword" runat="server" TextMode="Password" /></td>
            </tr>
            <tr>
                <td><asp:LinkButton ID="lbnForgotPassword" runat="server" Text="Forgot Password?" /></td>
                <td><asp:LinkButton ID="btnLoginSubmit" runat="server" Text="Login" OnClick="btnLoginSubmit_Click" /></td>
            </tr>
        </table>
        <table id="pnlSuperAdmin" runat="server">
            <tr>
                <td colspan="2"><asp:Label ID="Label2" runat="server" Text="Select Company" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label1" runat="server" Text="Company" /></td>
                <td><asp:DropDownList ID="cboCompanyList" runat="server" /></td>
            </tr>
            <tr>
                <td>
                    <asp:LinkButton ID="lbnAddCompany" runat="server" Text="Add Company" />
                    <asp:LinkButton ID="lbnConfig" runat="server" Text="Configuration" />
                    <asp:LinkButton ID="lbnBack" runat="server" Text="Back" OnClick="lbnBack_Click" />
                </td>
                <td><asp:LinkButton ID="btnCompanySubmit" runat="server" Text="Submit" OnClick="btnCompanySubmit_Click" /></td>
            </tr>
        </table>
        <table id="pnlKey" runat="server">
            <tr>
                <td colspan="2"><asp:Label ID="Label8" runat="server" Text="Super Admin" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label9" runat="server" Text="Key" /></td>
                <td><asp:TextBox ID="txtKey" runat="server" TextMode="Password" /></td>
            </tr>
            <tr>
                <td></td>
                <td><asp:LinkButton ID="btnKeySubmit" runat="server" Text="Submit" OnClick="btnKeySubmit_Click" /></td>
            </tr>
        </table>
        <asp:Label ID="Label4" runat="server" Text="EasyPay" />
        <asp:Button ID="btnRefreshCompanyDdl" runat="server" OnClick="btnRefreshCompanyDdl_Click" style="display:none" />
        <asp:HiddenField ID="hdnCompanyID" runat="server" />
        <asp:Label ID="lblMessage" runat="server" />
    </form>
</body>
</html>
