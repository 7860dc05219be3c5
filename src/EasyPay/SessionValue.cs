using System.Web;

namespace EasyPay.Utils
{
    /// <summary>
    /// Values kept in the ASP.NET session of the current request (nothing when the call has no session).
    /// </summary>
    public static class SessionValue
    {
        public static object GetSessionValue(string key)
        {
            return HttpContext.Current?.Session?[key];
        }

        public static void SetSessionValue(string key, object value)
        {
            if (HttpContext.Current?.Session != null) HttpContext.Current.Session[key] = value;
        }

        public static void DeleteSessionValue(string key)
        {
            HttpContext.Current?.Session?.Remove(key);
        }
    }
}
