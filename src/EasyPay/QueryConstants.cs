namespace Utils
{
    /// <summary>
    /// Pieces shared by the employee list queries: the source they select the employees from (joined on by the
    /// name tbl_employee) and the condition added after their company condition.
    /// </summary>
    public static class QueryConstants
    {
        public static string sqlPlus = "tbl_employee";
        public static string condPlus = "";
    }
}
