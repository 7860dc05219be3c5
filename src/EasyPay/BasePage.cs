/*
 * Gives the application's pages one way to move values in and out of controls, whatever their
 * kind, and to read the query string. GetTextData and SetTextData choose the value member by
 * control type: list controls first, then text controls, then hidden fields. SetListData binds a
 * DataTable to a list's items, which a later SetTextData can then select from.
 */
using System.Collections.Specialized;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EasyPay
{
    /// <summary>
    /// Base of the application's pages: the request's parameters and the reading and filling of controls.
    /// </summary>
    public class BasePage : Page
    {
        public HybridDictionary Hash = new HybridDictionary();

        public object QS(string key)
        {
            return Request.QueryString[key];
        }

        public string GetTextData(Control ctl)
        {
            // List controls are tested first, so a list answers with its SelectedValue.
            if (ctl is ListControl) return ((ListControl)ctl).SelectedValue;
            if (ctl is ITextControl) return ((ITextControl)ctl).Text;
            if (ctl is HiddenField) return ((HiddenField)ctl).Value;
            // Any other kind of control answers with an empty string, never null.
            return "";
        }

        public void SetTextData(Control ctl, string value)
        {
            if (ctl is ListControl)
            {
                // A value that is not among the items leaves the current selection as it is
                // instead of being assigned.
                ListItem item = ((ListControl)ctl).Items.FindByValue(value);
                if (item != null) ((ListControl)ctl).SelectedValue = value;
            }
            else if (ctl is ITextControl) ((ITextControl)ctl).Text = value;
            else if (ctl is HiddenField) ((HiddenField)ctl).Value = value;
        }

        public void SetListData(ListControl ctl, DataTable dt, string textField, string valueField)
        {
            ctl.DataSource = dt;
            ctl.DataTextField = textField;
            ctl.DataValueField = valueField;
            ctl.DataBind();
        }

        public void RenderCtl(Control ctl, bool visible)
        {
            ctl.Visible = visible;
        }
    }
}
