namespace EasyPayMobile
{
    public partial class LoginMain
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.HtmlControls.HtmlTable pnlLoginDE;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow trDatabaseList;
        protected global::System.Web.UI.WebControls.Label lblList;
        protected global::System.Web.UI.WebControls.DropDownList cboDatabaseList;
        protected global::System.Web.UI.WebControls.LinkButton btnLoginSubmit;
        protected global::System.Web.UI.WebControls.Label lblApplication;
        protected global::System.Web.UI.WebControls.DropDownList cboModule;
        protected global::System.Web.UI.WebControls.Label lblCompCode;
        protected global::System.Web.UI.WebControls.TextBox txtCompanyCode;
        protected global::System.Web.UI.WebControls.Label Label6;
        protected global::System.Web.UI.WebControls.TextBox txtLoginUsername;
        protected global::System.Web.UI.WebControls.Label Label7;
        protected global::System.Web.UI.WebControls.TextBox txtLoginPassword;
        protected global::System.Web.UI.WebControls.LinkButton lbnForgotPassword;
        protected global::System.Web.UI.HtmlControls.HtmlTable pnlSuperAdmin;
        protected global::System.Web.UI.WebControls.Label Label2;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.LinkButton btnCompanySubmit;
        protected global::System.Web.UI.WebControls.DropDownList cboCompanyList;
        protected global::System.Web.UI.WebControls.LinkButton lbnAddCompany;
        protected global::System.Web.UI.WebControls.LinkButton lbnConfig;
        protected global::System.Web.UI.WebControls.LinkButton lbnBack;
        protected global::System.Web.UI.HtmlControls.HtmlTable pnlKey;
        protected global::System.Web.UI.WebControls.Label Label8;
        protected global::System.Web.UI.WebControls.Label Label9;
        protected global::System.Web.UI.WebControls.LinkButton btnKeySubmit;
        protected global::System.Web.UI.WebControls.TextBox txtKey;
        protected global::System.Web.UI.WebControls.Label Label4;
        protected global::System.Web.UI.WebControls.Button btnRefreshCompanyDdl;
        protected global::System.Web.UI.WebControls.HiddenField hdnCompanyID;
        protected global::System.Web.UI.WebControls.Label lblMessage;
    }
}
