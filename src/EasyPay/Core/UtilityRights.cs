using System.Data;

namespace EasyPay.Core
{
    // Placeholder: filled by the issue that owns its jobs.
    public static class UtilityRights
    {
        public static void CheckApplicability(DataTable dt, DataRow employee)
        {
        }
    }
}
