namespace EasyPayMobile
{
	public partial class WF_LA
	{
		protected global::System.Web.UI.HtmlControls.HtmlForm form1;
	}
}
