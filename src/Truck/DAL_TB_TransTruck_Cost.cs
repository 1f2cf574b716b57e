/*
 * Builds and runs SQL for the TB_TransTruck_Cost rows that belong to a PC_NO. It inserts or
 * updates one row from a DataSet, and updates are keyed by PC_NO plus COST_CODE. All cost rows of
 * a PC_NO can be removed by a delete in its own transaction, or marked by setting BK_STATUS to
 * 'D'. An existence check and plain or paged lists hand off to DbHelper and CommonClass. Strings
 * go in as quoted literals after EscapeSql, numbers go through CommonClass.sqlNumValue, and
 * procedure names are dbo.P_ plus TableName plus a suffix.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;
using Services.MODEL;
namespace Services.DAL.Truck
{

    [ClassFirstLoad(true)]
    public class DAL_TB_TransTruck_Cost
    {
        #region  ADD
        public static void Add(DataSet ds)
        {
            // Only the first row of the table named TableName is written; a DataSet without that
            // table throws instead of returning.
            if (ds == null || ds.Tables[TableName].Rows.Count < 1)
                return;
            DataRow dr = ds.Tables[TableName].Rows[0];
            DbHelper.ExecuteSql(CommonClass.getInsertQry(dr));
        }
        #endregion

        #region  ADDByProc
        public static void AddByProc(DataSet ds)
        {
            if (ds == null || ds.Tables[TableName].Rows.Count < 1)
                return;
            DataRow dr = ds.Tables[TableName].Rows[0];
            DbHelper.ExecuteSql(AddByProcQuery(dr));
        }


        /// <summary>
        /// Arguments are passed by name, so the procedure must declare each of these parameters;
        /// ModifyDate comes last and has no trailing comma.
        /// </summary>
        public static string AddByProcQuery(DataRow dr)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("EXEC dbo.P_"+TableName+"_ADD");
            strSql.Append(" @PC_NO ='" + EscapeSql(dr["PC_NO"]) + "',");
            strSql.Append(" @COST_CODE ='" + EscapeSql(dr["COST_CODE"]) + "',");
            strSql.Append(" @COST_Name ='" + EscapeSql(dr["COST_Name"]) + "',");
            strSql.Append(" @COST_Type ='" + EscapeSql(dr["COST_Type"]) + "',");
            // Numeric cost fields go in unquoted through sqlNumValue, while currency and text
            // fields are quoted.
            strSql.Append(" @COST_AMT =" + CommonClass.sqlNumValue(dr["COST_AMT"]) + ",");
            strSql.Append(" @COST_CCY ='" + EscapeSql(dr["COST_CCY"]) + "',");
            strSql.Append(" @COST_Rate =" + CommonClass.sqlNumValue(dr["COST_Rate"]) + ",");
            strSql.Append(" @COST_AMT_RMB =" + CommonClass.sqlNumValue(dr["COST_AMT_RMB"]) + ",");
            strSql.Append(" @COST_RMK ='" + EscapeSql(dr["COST_RMK"]) + "',");
            strSql.Append(" @COST_OPT_CODE ='" + EscapeSql(dr["COST_OPT_CODE"]) + "',");
            strSql.Append(" @Recorder ='" + EscapeSql(dr["Recorder"]) + "',");
            // Dates pass through Convert.ToString, so a DateTime is written in the current
            // culture's format and the server must be able to parse that text; an empty cell
            // becomes ''.
            strSql.Append(" @RecordDate ='" + EscapeSql(dr["RecordDate"]) + "',");
            strSql.Append(" @Modifier ='" + EscapeSql(dr["Modifier"]) + "',");
            strSql.Append(" @ModifyDate ='" + EscapeSql(dr["ModifyDate"]) + "'");
            return strSql.ToString();
        }
        #endregion

        #region  Update

        public static bool Update(DataSet ds)
        {
            if (ds == null || ds.Tables[TableName].Rows.Count < 1)
                return false;
            DataRow dr = ds.Tables[TableName].Rows[0];
            // True only when DbHelper reports at least one changed row, that is, when the PC_NO
            // and COST_CODE pair exists.
            int rows = DbHelper.ExecuteSql(UpdateQuery(dr));
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region  UpdateProc
        public static bool UpdateByProc(DataSet ds)
        {
            if (ds == null || ds.Tables[TableName].Rows.Count < 1)
                return false;
            DataRow dr = ds.Tables[TableName].Rows[0];
            int rows = DbHelper.ExecuteSql(UpdateByProcQuery(dr));
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Every column, both key columns included, is set from the row, and the same row supplies
        /// the WHERE keys, so this changes the other fields of an existing cost line but never its
        /// PC_NO or COST_CODE.
        /// </summary>
        public static string UpdateQuery(DataRow dr)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update " + TableName + " set ");
            strSql.Append(" [PC_NO] ='" + EscapeSql(dr["PC_NO"]) + "',");
            strSql.Append(" [COST_CODE] ='" + EscapeSql(dr["COST_CODE"]) + "',");
            strSql.Append(" [COST_Name] ='" + EscapeSql(dr["COST_Name"]) + "',");
            strSql.Append(" [COST_Type] ='" + EscapeSql(dr["COST_Type"]) + "',");
            strSql.Append(" [COST_AMT] =" + CommonClass.sqlNumValue(dr["COST_AMT"]) + ",");
            strSql.Append(" [COST_CCY] ='" + EscapeSql(dr["COST_CCY"]) + "',");
            strSql.Append(" [COST_Rate] =" + CommonClass.sqlNumValue(dr["COST_Rate"]) + ",");
            strSql.Append(" [COST_AMT_RMB] =" + CommonClass.sqlNumValue(dr["COST_AMT_RMB"]) + ",");
            strSql.Append(" [COST_RMK] ='" + EscapeSql(dr["COST_RMK"]) + "',");
            strSql.Append(" [COST_OPT_CODE] ='" + EscapeSql(dr["COST_OPT_CODE"]) + "',");
            strSql.Append(" [Recorder] ='" + EscapeSql(dr["Recorder"]) + "',");
            strSql.Append(" [RecordDate] ='" + EscapeSql(dr["RecordDate"]) + "',");
            strSql.Append(" [Modifier] ='" + EscapeSql(dr["Modifier"]) + "',");
            strSql.Append(" [ModifyDate] ='" + EscapeSql(dr["ModifyDate"]) + "'");
            // If several rows share one PC_NO and COST_CODE pair, they all receive the same
            // values.
            strSql.Append(string.Format(" where PC_NO='{0}' and COST_CODE='{1}'", EscapeSql(dr["PC_NO"]), EscapeSql(dr["COST_CODE"])));
            return strSql.ToString();
        }

        public static string UpdateByProcQuery(DataRow dr)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("EXEC dbo.P_"+TableName+"_Update");
            strSql.Append(" @PC_NO ='" + EscapeSql(dr["PC_NO"]) + "',");
            strSql.Append(" @COST_CODE ='" + EscapeSql(dr["COST_CODE"]) + "',");
            strSql.Append(" @COST_Name ='" + EscapeSql(dr["COST_Name"]) + "',");
            strSql.Append(" @COST_Type ='" + EscapeSql(dr["COST_Type"]) + "',");
            strSql.Append(" @COST_AMT =" + CommonClass.sqlNumValue(dr["COST_AMT"]) + ",");
            strSql.Append(" @COST_CCY ='" + EscapeSql(dr["COST_CCY"]) + "',");
            strSql.Append(" @COST_Rate =" + CommonClass.sqlNumValue(dr["COST_Rate"]) + ",");
            strSql.Append(" @COST_AMT_RMB =" + CommonClass.sqlNumValue(dr["COST_AMT_RMB"]) + ",");
            strSql.Append(" @COST_RMK ='" + EscapeSql(dr["COST_RMK"]) + "',");
            strSql.Append(" @COST_OPT_CODE ='" + EscapeSql(dr["COST_OPT_CODE"]) + "',");
            strSql.Append(" @Recorder ='" + EscapeSql(dr["Recorder"]) + "',");
            strSql.Append(" @RecordDate ='" + EscapeSql(dr["RecordDate"]) + "',");
            strSql.Append(" @Modifier ='" + EscapeSql(dr["Modifier"]) + "',");
            strSql.Append(" @ModifyDate ='" + EscapeSql(dr["ModifyDate"]) + "'");
            return strSql.ToString();
        }
        #endregion

        #region  Delete
        public static bool Delete(string PC_NO)
        {
            // Uses its own connection from DbHelper.connectionString and its own transaction
            // instead of DbHelper.ExecuteSql, so the delete commits or rolls back as one unit.
            using (SqlConnection conn = new SqlConnection( DbHelper.connectionString))
            {
                // A newly built SqlConnection always starts closed, so this check always opens it.
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                SqlTransaction trans = conn.BeginTransaction();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = trans;
                try
                {
                    cmd.CommandText =DeleteQuery(PC_NO);
                    cmd.ExecuteNonQuery();
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    // On any failure the transaction is rolled back and the exception goes to the
                    // caller; the using block still disposes the connection.
                    trans.Rollback(); throw ex;
                }
            }
            // Returns true whenever no exception occurred, even when no row matched the PC_NO.
            return true;
        }
        /// <summary>
        /// Marks all cost rows of the PC_NO with BK_STATUS 'D' and keeps them; the table name is
        /// written out rather than read from TableName, and nothing is returned, so the caller
        /// cannot tell whether any row matched.
        /// </summary>
        public static void DeleteByStatus(string PC_NO)
        {
            //注意！TB_TransTruck不删，将BK_STATUS =‘D' and PC_NO =#{PC_NO}
            string sqlDel = "UPDATE dbo.TB_TransTruck_Cost SET BK_STATUS='D' WHERE PC_NO='{0}'";
            DbHelper.ExecuteSql(string.Format(sqlDel, EscapeSql(PC_NO)));
        }
        #endregion
        #region  DeleteProc
        public static bool DeleteByProc(string Unit_Code)
        {
            int rows = DbHelper.ExecuteSql(DeleteByProcQuery(Unit_Code));
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Removes every cost line of the PC_NO, whatever its COST_CODE.
        /// </summary>
        public static string DeleteQuery(string PC_NO)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from "+TableName);
            strSql.Append(string.Format(" where PC_NO='{0}'", EscapeSql(PC_NO)));
            return strSql.ToString();
        }

        public static string DeleteByProcQuery(string PC_NO)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("EXEC dbo.P_"+TableName+"_Delete");
            strSql.Append(string.Format(" @PC_NO='{0}'", EscapeSql(PC_NO)));
            return strSql.ToString();
        }
        #endregion


        #region  BasicMethod

        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public static string ExistsQuery(string PC_NO)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from "+TableName);
            strSql.Append(" where ");
            strSql.Append(string.Format(" PC_NO ='{0}'", EscapeSql(PC_NO)));
            return strSql.ToString();
        }

        /// <summary>
        /// Checks PC_NO only, so it is true when that PC_NO has any cost line at all.
        /// </summary>
        public static bool Exists(string PC_NO)
        {
            return DbHelper.Exists(ExistsQuery(PC_NO));
        }

        private static string EscapeSql(string value)
        {
            // Doubling single quotes keeps a value such as O'Neil inside its literal as O''Neil;
            // null stays null and adds nothing when concatenated.
            return value == null ? null : value.Replace("'", "''");
        }

        private static string EscapeSql(object value)
        {
            return EscapeSql(Convert.ToString(value));
        }

        #endregion  BasicMethod
        #region  GetList
        public static DataSet GetList(string strWhere)
        {
            // Hands off to CommonClass.GetList, which decides the form strWhere must take.
            return CommonClass.GetList(TableName, strWhere);
        }

        public static DataSet GetListByPager(string strWhere, int pageNum, int rowCounts, string selectColumns)
        {
            // Sorts by OrderBy plus " DESC", which gives "PC_NO  DESC"; the doubled space does not
            // affect the SQL, and the paging window and column list are left to
            // CommonClass.GetListByPage.
            return CommonClass.GetListByPage(TableName, strWhere, pageNum, rowCounts, OrderBy + " DESC", selectColumns);
        }
        #endregion  GetList

        #region  DataSuringe

        /// <summary>
        /// Public and mutable; the query text and procedure names above read it at call time,
        /// except DeleteByStatus.
        /// </summary>
        public static string TableName = "TB_TransTruck_Cost";
        public static string OrderBy = "PC_NO ";
        #endregion

    }
}
