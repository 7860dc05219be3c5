namespace Utils
{
    // Placeholder: filled by the issue that owns its jobs.
    public static class QueryConstants
    {
        public static string sqlPlus = "tbl_employee";
        public static string condPlus = "";
    }
}
