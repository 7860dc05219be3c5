using System;
using System.Web;
using System.Web.SessionState;
using Conversion;

namespace EasyPayMobile
{
    /// <summary>
    /// This class provided APPLICATION Level Functionality
    /// </summary>
    public class Global : System.Web.HttpApplication
    {
        /// <summary>
        ///  Code that runs on application startup
        /// </summary>
        protected void Application_Start(Object sender, EventArgs e)
        {
            EasyPay.AppManager.LoadConfigFile();
        }



        /// <summary>
        ///  Code that runs on Session startup
        /// </summary>
        protected void Session_Start(Object sender, EventArgs e)
        {
        }

        protected void Application_BeginRequest(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Called on attempt to authenticate the user
        /// </summary>
        protected void Application_AuthenticateRequest(Object sender, EventArgs e)
        {
        }

        /// <summary>
        ///  Code that runs on Error
        /// </summary>
        protected void Application_Error(Object sender, EventArgs e)
        {
        }

        /// <summary>
        ///  Code that runs on Session end
        /// </summary>
        protected void Session_End(Object sender, EventArgs e)
        {
        }

        /// <summary>
        ///  Code that runs on application shutdown
        /// </summary>
        protected void Application_End(Object sender, EventArgs e)
        {
        }
    }
}
