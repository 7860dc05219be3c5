using System;
using System.Web.UI;
using EasyPay;
using EasyPay.View;
using System.Collections.Specialized;
using EasyPay.Controller;
using EasyPay.Core;
using Conversion;
using System.Drawing;
using System.Data;
using System.Web.UI.WebControls;


namespace EasyPayMobile
{
    /// <summary>
    /// This class associates the HTML layout of the Login screen
    /// </summary>
    public partial class LoginMain : BasePage, IView
    {
        /// <summary>
        /// Rebuilt in Page_Load on every request, postbacks included, because a page instance does
        /// not keep fields between requests. Page_Load runs before postback click handlers, so the
        /// handlers below can rely on it.
        /// </summary>
        private EasyPay.Controller.IController Ctr;

        /// <summary>
        /// To decipher the key
        /// </summary>
        public string Key
        {
            // Filled when btnKeySubmit_Click redirects back to this page with ?Key= in the URL.
            get
            {
                return C.Str(QS("Key"));
            }
        }
        #region Events

        /// <summary>
        /// Page Init event
        /// </summary>
        protected void Page_Init(object sender, System.EventArgs e)
        {
            // Runs in Init so that configuration is loaded before Page_Load reads and sets the
            // AppManager flags.
            AppManager.LoadConfigFile();
        }

        /// <summary>
        /// Page Load event, Initializes Controller and settes up default visibility and initial values of the controls
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            Response.CacheControl = "no-cache";  // Set the header to disable the back button
            lbnAddCompany.Attributes.Add("onclick", "return OpenCompanyWindow();");
            // Must come before any Ctr.Load call, including those in the click handlers that run
            // after Page_Load.
            Ctr = new C_Default(this);
            Ctr.DataModel = new EasyPay.Model.M_Login();
            btnLoginSubmit.Attributes.Add("onclick", "return CheckValidation();");

            if (!IsPostBack)
            {


                txtCompanyCode.Text = "evtevo";
                txtLoginUsername.Text = "00110";
                txtLoginPassword.Text = "<password>";

                AppManager.MultiDatabase = false;
                AppManager.ESS = true;
                AppManager.MSS = false;
                LoadModules();
                if (AppManager.MultiDatabase && Key != "")
                {
                    Hash = new HybridDictionary();
                    Hash["Mode"] = "D";
                    Hash["Type"] = "DatabaseList";
                    Hash["Key"] = Key;
                    Ctr.Load(Hash);
                }
            }

            // In multi-database mode, when no Key is given, only the key panel is shown and both
            // login panels are hidden.
            if (AppManager.MultiDatabase && Key == "")  // Display password form for superadmin
            {
                pnlKey.Visible = true;
                pnlSuperAdmin.Visible = false;
                pnlLoginDE.Visible = false;
            }
            else
            {
                pnlKey.Visible = false;

                // On the first request this shows the login table and hides company selection. On
                // postbacks the panels keep the visibility they had before.
                if (!IsPostBack)
                    ControlVisibility(false);
                // Inside this branch the first half of the test is always false, so the database
                // list is hidden exactly when MultiDatabase is off.
                if (AppManager.MultiDatabase && Key == "" || !AppManager.MultiDatabase)
                {
                    cboDatabaseList.Visible = false;
                    lblList.Visible = false;
                }
            }

            // A mod value in the URL fixes the module and hides the selector. This runs on
            // postbacks too, so the URL value wins over any choice the user made.
            if (Request.QueryString["mod"] != null)
            {
                try
                {
                    cboModule.SelectedValue = Request.QueryString["mod"];
                    cboModule.Visible = false;
                    lblApplication.Visible = false;
                }
                finally
                {
                }
            }

            // Posted values are loaded before Page_Load, so on a postback a usn in the URL
            // replaces the username the user typed.
            if (Request.QueryString["usn"] != null)
            {
                txtLoginUsername.Text = Request.QueryString["usn"];
            }

            if (Request.QueryString["code"] != null)
            {
                txtCompanyCode.Text = Request.QueryString["code"];

                // The comparison ignores case. The company code is hidden only when a code is
                // given and mod is ESS or MSS.
                if (Request.QueryString["mod"] != null && (Request.QueryString["mod"].ToLower() == "ESS".ToLower() || Request.QueryString["mod"].ToLower() == "MSS".ToLower()))
                {
                    txtCompanyCode.Visible = false;
                    lblCompCode.Visible = false;
                }
            }
        }

        /// <summary>
        /// Loads all active modules for a company, and displays in the ddl
        /// </summary>
        private void LoadModules()
        {

        }

        System.Configuration.Configuration config = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration("~");
        #endregion

        /// <summary>
        /// To make the form visible according to whether its a login or a super admin company selection screen
        /// </summary>
        /// <param name="isvisible"></param>
        private void ControlVisibility(bool isvisible)
        {
            // true shows the super-admin company selection; false shows the login form.
            pnlSuperAdmin.Visible = isvisible;
            pnlLoginDE.Visible = !isvisible;
        }

        /// <summary>
        /// This event is fired when the back button is pressed in the superadmin form
        /// </summary>
        protected void lbnBack_Click(object sender, System.EventArgs e)
        {
            SetTextData(lblMessage, "");
            ControlVisibility(false);
        }

        /// <summary>
        /// This event is fired when the submit button in the superadmin key form is pressed.
        /// </summary>
        protected void btnKeySubmit_Click(object sender, System.EventArgs e)
        {
            // An empty key does nothing. Otherwise the page reloads with the key in the query
            // string, and Page_Load then skips the key panel.
            if (txtKey.Text != "")
                Response.Redirect("LoginMain.aspx?Key=" + txtKey.Text);
        }

        /// <summary>
        /// This event is fired when the submit button in the Login form is clicked.
        /// </summary>
        protected void btnLoginSubmit_Click(object sender, System.EventArgs e)
        {
            SetTextData(lblMessage, "");
            // Counts every submit, before the controller has checked anything.
            Users.LoginTried++;
            Users.ModuleName = C.Str(GetTextData(cboModule));
            AppManager.DBProvider = "MsSql";
            Hash = new HybridDictionary();
            Hash["LoginName"] = GetTextData(txtLoginUsername);
            Hash["LoginPassword"] = GetTextData(txtLoginPassword);
            Hash["ModuleName"] = GetTextData(cboModule);
            Hash["CompanyCode"] = GetTextData(txtCompanyCode);

            // The database has to be chosen before Ctr.Load so that the login check runs against
            // it.
            if (AppManager.MultiDatabase)
                AppManager.CurrentDatabase = GetTextData(cboDatabaseList);

            // Type picks the controller operation. RenderView later branches on the same Type
            // value.
            Hash["Type"] = "CheckLogIn";
            Hash["Mode"] = "D";
            Ctr.Load(Hash);
        }

        /// <summary>
        /// This event is fired when the submit button in the company selection (SuperAdmin) form is clicked.
        /// </summary>
        protected void btnCompanySubmit_Click(object sender, System.EventArgs e)
        {
            SetTextData(lblMessage, "");
            Hash = new HybridDictionary();
            // Uses the credentials stored in Users, because the login text boxes sit in a panel
            // that is hidden while company selection is shown.
            Hash["LoginName"] = Users.LoginUsername;
            Hash["LoginPassword"] = Users.LoginPassword;
            Hash["ModuleName"] = GetTextData(cboModule);
            Hash["CompanyCode"] = GetTextData(cboCompanyList);
            Hash["Type"] = "GetCompanyDataSuper";
            Hash["Mode"] = "D";
            Ctr.Load(Hash);
        }

        /// <summary>
        /// To refetch the company information list and rebind to the company dropdown, to be called after adding a new company
        /// </summary>
        protected void btnRefreshCompanyDdl_Click(object sender, System.EventArgs e)
        {
            Hash = new HybridDictionary();
            Hash["Type"] = "CompanyList";
            Hash["Mode"] = "D";
            Ctr.Load(Hash);
            // Reselects the company whose ID is held in hdnCompanyID, after the CompanyList load
            // has asked for the list to be rebound.
            SetTextData(cboCompanyList, hdnCompanyID.Value);
        }

        #region IView Members

        /// <summary>
        /// Not used, has to implemented and inherited by the IView interface
        /// </summary>
        void IView.Initialize()
        {
        }

        /// <summary>
        /// Shows messages according to the error messages received from Success or Error objects.
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="resultType"></param>
        /// <param name="errorCode"></param>
        void IView.Notify(string strMessage, string excMessage, Enums.Result resultType, string errorCode)
        {
            if (resultType == Enums.Result.Error)
            {
                // Encoded because Label.Text renders as raw HTML and exception text can contain
                // markup.
                lblMessage.Text = System.Web.HttpUtility.HtmlEncode(excMessage);
                lblMessage.ForeColor = Color.Red;
                // Exact text match. If the controller's wording changes, the submit button is no
                // longer disabled.
                if (excMessage == "You have exceeded maximum tries, please contact your administrator.")
                    RenderCtl(btnLoginSubmit, false);
            }

        }

        /// <summary>
        /// To Render the page as per the parameters in the Hash object from superadmin to login form
        /// </summary>
        /// <param name="obj"></param>
        void IView.RenderView(object obj)
        {
            // obj must be a HybridDictionary; any other type throws InvalidCastException.
            Hash = (HybridDictionary)obj;
            if (C.Str(Hash["Type"]) == "FetchMenu")
            {
                #region Store in session variable for menus
                // store pages in sessions
                DataSet Dspages = (DataSet)Ctr.DataModel.DataSource;

                // Expects at least four tables, in this order: pages, app resources, custom data,
                // employee. The primary keys let Rows.Find look rows up by page_id and res_pid.
                Users.dtPages = Dspages.Tables[0];
                Users.dtPages.PrimaryKey = new DataColumn[] { Users.dtPages.Columns["page_id"] };

                Users.DtAppResources = Dspages.Tables[1];
                Users.DtAppResources.PrimaryKey = new DataColumn[] { Users.DtAppResources.Columns["res_pid"] };

                Users.DtCustomData = Dspages.Tables[2];
                Users.DtEmployee = Dspages.Tables[3];

                // When the employee table is empty, null is passed instead of a row.
                UtilityRights.CheckApplicability(Users.DtAppResources, Users.DtEmployee.Rows.Count > 0 ? Users.DtEmployee.Rows[0] : null);

                AppManager.ActiveUsers++;

                // "?1=1" gives a first parameter so that each optional one can begin with "&". For
                // example, mod=ESS and code=X give "?1=1&mod=ESS&code=X".
                string qString = "?1=1";

                if (Request.QueryString["mod"] != null)
                    qString = qString + "&mod=" + Request.QueryString["mod"];
                if (Request.QueryString["code"] != null)
                    qString = qString + "&code=" + Request.QueryString["code"];
                if (Request.QueryString["usn"] != null)
                    qString = qString + "&usn=" + Request.QueryString["usn"];

                // Response.Redirect(string) ends the response, so nothing after it runs for
                // FetchMenu.
                Response.Redirect("EmployeeProfile.htm" + qString);
                #endregion
            }

            // superadmin to login form
            else if (C.Str(Hash["Type"]) == "CompanyList")
            {
                ControlVisibility(true);
                SetListData(cboCompanyList, (DataTable)Ctr.DataModel.DataSource, "companyname", "companycode");
            }
            #region FetchDatabaseList
            // A separate if, not an else-if; it only matches Type "DatabaseList".
            if (C.Str(Hash["Type"]) == "DatabaseList")
            {
                if (Ctr.DataModel.DataSource == null)
                    return;
                DataTable DT = (DataTable)Ctr.DataModel.DataSource;
                if (DT.Rows.Count > 0)
                {
                    // Holds a comma-separated list. "db1,db2" gives "Please Select" (value "0"),
                    // then db1 and db2, with db1 preselected.
                    string value = C.Str(DT.Rows[0]["databaselist"]);
                    cboDatabaseList.Items.Clear();
                    if (value.Length > 0)
                    {
                        String[] strTemp = value.Split(char.Parse(","));
                        ListItem li;
                        for (int i = 0; i < strTemp.GetLength(0); i++)
                        {
                            li = new ListItem();
                            li.Text = strTemp[i];
                            li.Value = strTemp[i];
                            cboDatabaseList.Items.Add(li);

                        }
                        cboDatabaseList.Items.Insert(0, new ListItem("Please Select", "0"));
                        if (cboDatabaseList.Items.Count > 1)
                            cboDatabaseList.SelectedIndex = 1;
                    }

                }
            }
            #endregion


        }
        #endregion
    }
}
