/*
 * Runs SQL text against SQL Server with a fresh connection per call, closed before returning.
 * Query fills a DataSet through an adapter, GetSingle and ExecuteSql open through
 * NewConnectionInstance, and Exists builds on GetSingle.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace DBUtility
{
    /// <summary>
    /// 数据库访问：每次调用用自己的连接，连接串取自配置文件 connectionStrings 中的 "ConnectionString"
    /// </summary>
    public static class DbHelper
    {
        /// <summary>
        /// Stays null when the config entry is missing, and opening a connection then fails.
        /// Because this is a public writable field, assigning it changes every later connection,
        /// including the ones SQLHelper creates.
        /// </summary>
        public static string connectionString = ConfigurationManager.ConnectionStrings["ConnectionString"] == null ? null
            : ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString;

        /// <summary>
        /// 新的、已打开的连接，由调用者关闭
        /// </summary>
        public static SqlConnection NewConnectionInstance
        {
            get
            {
                SqlConnection conn = new SqlConnection(connectionString);
                conn.Open();
                return conn;
            }
        }

        public static DataSet Query(string sql)
        {
            return Query(sql, "Table");
        }

        /// <summary>
        /// 查询结果的第一个表名为 tableName
        /// </summary>
        public static DataSet Query(string sql, string tableName)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                DataSet ds = new DataSet();
                new SqlDataAdapter(sql, conn).Fill(ds, tableName);
                return ds;
            }
        }

        /// <summary>
        /// 第一行第一列的值，没有行或为 DBNull 时返回 null
        /// </summary>
        public static object GetSingle(string sql)
        {
            using (SqlConnection conn = NewConnectionInstance)
            {
                object obj = new SqlCommand(sql, conn).ExecuteScalar();
                // ExecuteScalar gives null when there are no rows, and a NULL value is mapped to
                // null here as well, so callers cannot tell the two cases apart.
                return DBNull.Value.Equals(obj) ? null : obj;
            }
        }

        /// <summary>
        /// 执行SQL，返回影响的行数
        /// </summary>
        public static int ExecuteSql(string sql)
        {
            using (SqlConnection conn = NewConnectionInstance)
            {
                return new SqlCommand(sql, conn).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// select count(1) ... 的结果大于0
        /// </summary>
        public static bool Exists(string sql)
        {
            object obj = GetSingle(sql);
            // Example: a count of 3 gives true, while 0 or no row gives false; a non-numeric first
            // value makes Convert.ToInt32 throw.
            return null != obj && Convert.ToInt32(obj) > 0;
        }
    }
}
