using System;

namespace Services.PUBLIC
{
    public static class DateTimeMethod
    {
        public const string LongFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// 当前时间，可直接放入SQL的 '...' 中
        /// </summary>
        public static string GetDate()
        {
            return DateTime.Now.ToString(LongFormat);
        }

        /// <summary>
        /// 空值、不是日期，或是1980年前、2050年后的占位日期（同 CommonClass 写为NULL的规则）
        /// </summary>
        public static bool IsNotDate(object value)
        {
            DateTime d;
            if (value is DateTime) d = (DateTime)value;
            else if (!DateTime.TryParse(Convert.ToString(value), out d)) return true;
            return d.Year > 2050 || d.Year < 1980;
        }

        public static bool IsSameDate(object a, object b)
        {
            DateTime d1, d2;
            return DateTime.TryParse(Convert.ToString(a), out d1) && DateTime.TryParse(Convert.ToString(b), out d2) && d1.Date == d2.Date;
        }
    }
}
