using System;

namespace EasyPay.Model.DAO
{
    /// <summary>
    /// Creates a DAO by name for the configured provider (AppManager.DBProvider): "Login" gives EasyPay.Model.DAO.MsSql.Login.
    /// </summary>
    public static class ObjectFactory
    {
        public static object CreateObject(string name)
        {
            return Activator.CreateInstance(Type.GetType("EasyPay.Model.DAO." + AppManager.DBProvider + "." + name, true));
        }
    }
}
