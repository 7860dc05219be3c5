using System;
using System.Configuration;

namespace EasyPay
{
    /// <summary>
    /// Application settings (Web.config appSettings) and the database of the current user session.
    /// </summary>
    public static class AppManager
    {
        public static bool MultiDatabase;
        public static bool ESS;
        public static bool MSS;
        public static string DatabaseName = "";
        public static string DBProvider = "MsSql";
        public static string ServerName = "";
        public static string DbUser = "";
        public static string DbPass = "";
        public static string DbDateFormat = "yyyy-MM-dd";
        public static string DbDateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        public static int ActiveUsers;

        /// <summary>
        /// A key missing from appSettings keeps the default above. A key that is present but empty
        /// sets the value to "".
        /// </summary>
        public static void LoadConfigFile()
        {
            var s = ConfigurationManager.AppSettings;
            ServerName = s["ServerName"] ?? ServerName;
            DatabaseName = s["DatabaseName"] ?? DatabaseName;
            DbUser = s["DbUser"] ?? DbUser;
            DbPass = s["DbPass"] ?? DbPass;
            DBProvider = s["DBProvider"] ?? DBProvider;
            DbDateFormat = s["DbDateFormat"] ?? DbDateFormat;
            DbDateTimeFormat = s["DbDateTimeFormat"] ?? DbDateTimeFormat;
            MultiDatabase = Conversion.C.Bool(s["MultiDatabase"]);
            // ESS is on unless the setting says otherwise. MultiDatabase and MSS are off unless
            // they are set.
            ESS = Conversion.C.Bool(s["ESS"] ?? "true");
            MSS = Conversion.C.Bool(s["MSS"]);
        }

        /// <summary>The database of this user session; the configured one until a login names another.</summary>
        public static string CurrentDatabase
        {
            get
            {
                string db = Conversion.C.Str(Utils.SessionValue.GetSessionValue("CurrentDatabase"));
                // An empty or missing session value falls back to the configured database.
                return db == "" ? DatabaseName : db;
            }
            set { Utils.SessionValue.SetSessionValue("CurrentDatabase", value); }
        }

        /// <summary>Connection string of the current database.</summary>
        public static string ConnectionString
        {
            get { return ConnectionStringOf(CurrentDatabase); }
        }

        /// <summary>Connection string of a database on this server; the name stays one value, whatever it holds.</summary>
        public static string ConnectionStringOf(string database)
        {
            return new System.Data.SqlClient.SqlConnectionStringBuilder { DataSource = ServerName, InitialCatalog = database, UserID = DbUser, Password = DbPass }.ConnectionString;
        }

        public static string GetUniqueString(bool withTime)
        {
            // With the time, this is 17 digits, "_" and 32 hex digits, 50 characters in all.
            // Without the time, it is the 32 hex digits alone.
            return (withTime ? DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" : "") + Guid.NewGuid().ToString("N");
        }
    }
}
