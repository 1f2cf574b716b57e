using System;
using System.Security.Cryptography;
using System.Text;

namespace Services.PUBLIC
{
    public static class StringMethod
    {
        /// <summary>
        /// null、DBNull 或空串
        /// </summary>
        public static bool IsNullOrEmpty(object value)
        {
            return string.IsNullOrEmpty(Convert.ToString(value));
        }

        public static bool IsNotNullAndEmpty(object value)
        {
            return !IsNullOrEmpty(value);
        }

        /// <summary>
        /// "编码-名称" 取编码；没有 '-' 时原样返回
        /// </summary>
        public static string ParseDelemeter(string s)
        {
            return ParseDelemeter(s, true);
        }

        /// <summary>
        /// "编码-名称"：firstPart 为 true 取编码，否则取名称；没有 '-' 时原样返回
        /// </summary>
        public static string ParseDelemeter(string s, bool firstPart)
        {
            int i = null == s ? -1 : s.IndexOf('-');
            if (i < 0) return s;
            return firstPart ? s.Substring(0, i) : s.Substring(i + 1);
        }

        public static string Left(string s, int length)
        {
            return null == s || s.Length <= length ? s : s.Substring(0, length);
        }

        /// <summary>
        /// UTF-8 字节的 MD5，32位十六进制
        /// </summary>
        public static string Encrypt(this string s)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(s)))
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
