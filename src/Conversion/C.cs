using System;
using System.Globalization;

namespace Conversion
{
    /// <summary>
    /// Tolerant conversions of the values read from requests, sessions and data rows:
    /// null, DBNull and unreadable strings give the type's empty value.
    /// </summary>
    public static class C
    {
        public static string Str(object o)
        {
            return o == null || o is DBNull ? "" : Convert.ToString(o);
        }

        public static int Int(object o)
        {
            // A bool counts as 1 or 0. Other values are rounded to the nearest integer, with
            // halves going to the even one: 2.5 gives 2 and 3.5 gives 4. A value outside the int
            // range gives 0 and does not overflow.
            if (o is bool) return (bool)o ? 1 : 0;
            double d = Dbl(o);
            return d > int.MaxValue || d < int.MinValue ? 0 : (int)Math.Round(d);
        }

        public static double Dbl(object o)
        {
            if (o == null || o is DBNull) return 0;
            if (o is bool) return (bool)o ? 1 : 0;
            // Non-string convertible values go through Convert. A value it cannot turn into a
            // number, such as a DateTime, gives 0 and does not throw.
            if (o is IConvertible && !(o is string)) try { return Convert.ToDouble(o); } catch { return 0; }
            double d;
            // Strings are read with the invariant culture whatever the server's culture is, so the
            // comma is a thousands separator: "1,234.5" gives 1234.5.
            return double.TryParse(Str(o).Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        public static decimal Dec(object o)
        {
            if (o is decimal) return (decimal)o;
            decimal d;
            // Strings are parsed straight to decimal so that they keep the digits a double would
            // lose. Everything else goes through Dbl.
            if (o is string) return decimal.TryParse(((string)o).Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? d : 0;
            return (decimal)Dbl(o);
        }

        public static float Flt(object o)
        {
            return (float)Dbl(o);
        }

        public static DateTime Date(object o)
        {
            if (o is DateTime) return (DateTime)o;
            DateTime d;
            string s = Str(o).Trim();
            // as this server's DateTime.ToString() writes it (dates handed to the app come back so), then day-first, then any invariant form
            if (DateTime.TryParseExact(s, "G", CultureInfo.CurrentCulture, DateTimeStyles.None, out d)) return d;
            if (DateTime.TryParseExact(s, new[] { "dd/MM/yyyy", "dd-MM-yyyy", "dd/MM/yyyy HH:mm:ss", "dd-MM-yyyy HH:mm:ss", "dd MMM yyyy" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
            // DateTime.MinValue is the empty value of a date. Callers test against it.
            return DateTime.MinValue;
        }

        public static bool Bool(object o)
        {
            if (o == null || o is DBNull) return false;
            if (o is bool) return (bool)o;
            string s = Str(o).Trim().ToLower();
            // Only these words count as true. Any other text counts by its number, so "no", "off",
            // "false" and "" are false, while "2" and "-1" are true.
            if (s == "true" || s == "yes" || s == "y" || s == "on") return true;
            return Dbl(o) != 0;
        }

        public static bool IsBlank(object o)
        {
            // A byte array counts by its length, because its text form is the type name and is
            // never blank.
            if (o is byte[]) return ((byte[])o).Length == 0;
            return Str(o).Trim() == "";
        }

        /// <summary>The value as text fit to stand between quotes in SQL.</summary>
        public static string StrDBSafe(object o)
        {
            return Str(o).Replace("'", "''");
        }
    }
}
