/*
 * Builds and runs SQL text for the TB_CustBookingDetail table. It can insert or update one row
 * taken from a DataSet, delete or check rows by BK_WB_NO, and run plain or paged selects. Each
 * write has a direct-SQL form and a stored-procedure form; the procedure name is dbo.P_ plus
 * TableName plus a suffix. Most operations also have a ...Query twin that returns the text without
 * running it. String values go in as quoted literals after EscapeSql doubles single quotes,
 * numbers go through CommonClass.sqlNumValue, and everything runs through DbHelper.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using DBUtility;
using System.Data.SqlClient;
using Services.MODEL;

namespace Services.DAL.OrderBill
{
    [ClassFirstLoad(true)]
    public class DAL_TB_CustBookingDetail
    {
        #region  ADD

        public static void Add(DataSet ds)
        {
            // Only the first row of the table named TableName is used and any further rows are
            // ignored; the table must exist, because a missing name makes the Tables indexer
            // return null and the Rows access throws.
            if (ds == null || ds.Tables[TableName].Rows.Count < 1)
                return;
            DataRow dr = ds.Tables[TableName].Rows[0];
            DbHelper.ExecuteSql(CommonClass.getInsertQry(dr));
        }

        #endregion  ADD

        #region  ADDByProc

        public static void AddByProc(DataSet ds)
        {
            if (ds == null || ds.Tables[TableName].Rows.Count < 1)
                return;
            DataRow dr = ds.Tables[TableName].Rows[0];
            DbHelper.ExecuteSql(AddByProcQuery(dr));
        }

        public static string AddByProcQuery(DataRow dr)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("EXEC dbo.P_" + TableName + "_ADD");
            strSql.Append(" @BK_WB_NO ='" + EscapeSql(dr["BK_WB_NO"]) + "',");
            strSql.Append(" @BK_LINENO =" + CommonClass.sqlNumValue(dr["BK_LINENO"]) + ",");
            strSql.Append(" @BK_OLD_NO ='" + EscapeSql(dr["BK_OLD_NO"]) + "',");
            strSql.Append(" @BK_ITM_NO ='" + EscapeSql(dr["BK_ITM_NO"]) + "',");
            strSql.Append(" @BK_ITM_NAME ='" + EscapeSql(dr["BK_ITM_NAME"]) + "',");
            strSql.Append(" @BK_PO_NO ='" + EscapeSql(dr["BK_PO_NO"]) + "',");
            strSql.Append(" @BK_INV_NO ='" + EscapeSql(dr["BK_INV_NO"]) + "',");
            strSql.Append(" @BK_ITM_QTY =" + CommonClass.sqlNumValue(dr["BK_ITM_QTY"]) + ",");
            strSql.Append(" @BK_ITM_QTY_UNIT ='" + EscapeSql(dr["BK_ITM_QTY_UNIT"]) + "',");
            strSql.Append(" @BK_ITM_PRICE =" + CommonClass.sqlNumValue(dr["BK_ITM_PRICE"]) + ",");
            strSql.Append(" @BK_ITM_AMT =" + CommonClass.sqlNumValue(dr["BK_ITM_AMT"]) + ",");
            strSql.Append(" @BK_ITM_CcyCode ='" + EscapeSql(dr["BK_ITM_CcyCode"]) + "',");
            strSql.Append(" @BK_ITM_PLT =" + CommonClass.sqlNumValue(dr["BK_ITM_PLT"]) + ",");
            strSql.Append(" @BK_ITM_CTN =" + CommonClass.sqlNumValue(dr["BK_ITM_CTN"]) + ",");
            strSql.Append(" @BK_ITM_WT =" + CommonClass.sqlNumValue(dr["BK_ITM_WT"]) + ",");
            strSql.Append(" @BK_ITM_NT =" + CommonClass.sqlNumValue(dr["BK_ITM_NT"]) + ",");
            // The last argument has no trailing comma, so a column appended after it must add the
            // comma here.
            strSql.Append(" @BK_ITM_VOL =" + CommonClass.sqlNumValue(dr["BK_ITM_VOL"]) + "");
            return strSql.ToString();
        }

        #endregion  ADDByProc

        #region  Update

        public static bool Update(DataSet ds)
        {
            if (ds == null || ds.Tables[TableName].Rows.Count < 1)
                return false;
            DataRow dr = ds.Tables[TableName].Rows[0];
            int rows = DbHelper.ExecuteSql(CommonClass.getUpdateQry(dr,
                string.Format(" And BK_WB_NO='{0}' And BK_LINENO={1}",EscapeSql(dr["BK_WB_NO"]), dr["BK_LINENO"])));
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion  Update

        #region  UpdateProc

        public static bool UpdateByProc(DataSet ds)
        {
            if (ds == null || ds.Tables[TableName].Rows.Count < 1)
                return false;
            DataRow dr = ds.Tables[TableName].Rows[0];
            // True only when DbHelper reports at least one affected row.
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

        public static string UpdateByProcQuery(DataRow dr)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("EXEC dbo.P_" + TableName + "_Update");
            strSql.Append(" @BK_WB_NO ='" + EscapeSql(dr["BK_WB_NO"]) + "',");
            strSql.Append(" @BK_LINENO =" + CommonClass.sqlNumValue(dr["BK_LINENO"]) + ",");
            strSql.Append(" @BK_OLD_NO ='" + EscapeSql(dr["BK_OLD_NO"]) + "',");
            strSql.Append(" @BK_ITM_NO ='" + EscapeSql(dr["BK_ITM_NO"]) + "',");
            strSql.Append(" @BK_ITM_NAME ='" + EscapeSql(dr["BK_ITM_NAME"]) + "',");
            strSql.Append(" @BK_PO_NO ='" + EscapeSql(dr["BK_PO_NO"]) + "',");
            strSql.Append(" @BK_INV_NO ='" + EscapeSql(dr["BK_INV_NO"]) + "',");
            strSql.Append(" @BK_ITM_QTY =" + CommonClass.sqlNumValue(dr["BK_ITM_QTY"]) + ",");
            strSql.Append(" @BK_ITM_QTY_UNIT ='" + EscapeSql(dr["BK_ITM_QTY_UNIT"]) + "',");
            strSql.Append(" @BK_ITM_PRICE =" + CommonClass.sqlNumValue(dr["BK_ITM_PRICE"]) + ",");
            strSql.Append(" @BK_ITM_AMT =" + CommonClass.sqlNumValue(dr["BK_ITM_AMT"]) + ",");
            strSql.Append(" @BK_ITM_CcyCode ='" + EscapeSql(dr["BK_ITM_CcyCode"]) + "',");
            strSql.Append(" @BK_ITM_PLT =" + CommonClass.sqlNumValue(dr["BK_ITM_PLT"]) + ",");
            strSql.Append(" @BK_ITM_CTN =" + CommonClass.sqlNumValue(dr["BK_ITM_CTN"]) + ",");
            strSql.Append(" @BK_ITM_WT =" + CommonClass.sqlNumValue(dr["BK_ITM_WT"]) + ",");
            strSql.Append(" @BK_ITM_NT =" + CommonClass.sqlNumValue(dr["BK_ITM_NT"]) + ",");
            strSql.Append(" @BK_ITM_VOL =" + CommonClass.sqlNumValue(dr["BK_ITM_VOL"]) + "");
            return strSql.ToString();
        }

        #endregion  UpdateProc

        #region  Delete

        public static bool Delete(string BK_WB_NO)
        {
            // Removes every detail line of the given BK_WB_NO, not a single line, and reports true
            // when at least one row was deleted.
            int rows = DbHelper.ExecuteSql(DeleteQuery(BK_WB_NO));
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion  Delete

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

        public static string DeleteQuery(string BK_WB_NO)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from " + TableName);
            strSql.Append(string.Format(" where BK_WB_NO='{0}'", EscapeSql(BK_WB_NO)));
            return strSql.ToString();
        }

        public static string DeleteByProcQuery(string BK_WB_NO)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("EXEC dbo.P_" + TableName + "_Delete");
            strSql.Append(string.Format(" @BK_WB_NO='{0}'", EscapeSql(BK_WB_NO)));
            return strSql.ToString();
        }

        #endregion  DeleteProc

        #region  BasicMethod

        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public static string ExistsQuery(string BK_WB_NO)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from " + TableName);
            strSql.Append(" where ");
            strSql.Append(string.Format(" BK_WB_NO ='{0}'", EscapeSql(BK_WB_NO)));
            return strSql.ToString();
        }

        public static bool Exists(string BK_WB_NO)
        {
            return DbHelper.Exists(ExistsQuery(BK_WB_NO));
        }

        private static string EscapeSql(string value)
        {
            // Doubling each single quote keeps the value inside its '...' literal, e.g. O'Neil
            // becomes O''Neil; null passes through and then concatenates as nothing.
            return value == null ? null : value.Replace("'", "''");
        }

        private static string EscapeSql(object value)
        {
            // Takes raw DataRow cells; both null and DBNull come out as an empty string.
            return EscapeSql(Convert.ToString(value));
        }

        #endregion  BasicMethod

        #region  GetList

        /// <summary>
        /// strWhere is appended after "where 1=1 ", so it must begin with a joiner such as "and
        /// BK_WB_NO='X1'"; a blank string selects the whole table, a null one throws on Trim, and
        /// the result table is named TableName.
        /// </summary>
        public static DataSet GetList(string strWhere)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select * ");
            strSql.Append(" FROM " + TableName);
            if (strWhere.Trim() != "")
            {
                strSql.Append(" where 1=1 " + strWhere);
            }
            return DbHelper.Query(strSql.ToString(), TableName);
        }

        /// <summary>
        /// Returns the same text GetList would run, without running it.
        /// </summary>
        public static string GetListQuery(string strWhere)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select * ");
            strSql.Append(" FROM " + TableName);
            if (strWhere.Trim() != "")
            {
                strSql.Append(" where  1=1 " + strWhere);
            }
            return strSql.ToString();
        }

        public static DataSet GetListByPage(string strWhere, string orderby, int pageNum, int rowCounts, string selectColumns)
        {
            return DbHelper.Query(GetListByPageQuery(strWhere, orderby, pageNum, rowCounts, selectColumns), TableName);
        }

        public static string GetListByPageQuery(string strWhere, string orderby, int pageNum, int rowCounts, string selectColumns)
        {
            // With pageNum 2 and rowCounts 20 the window is rows 21 to 40; if either is zero or
            // negative both bounds stay 0, and since ROW_NUMBER starts at 1 no rows come back.
            int begin = 0;
            int end = 0;
            if (pageNum > 0 && rowCounts > 0)
            {
                begin = (pageNum - 1) * rowCounts + 1;
                end = (pageNum) * rowCounts;
            }
            if (string.IsNullOrEmpty(selectColumns))
                selectColumns = "*";
            StringBuilder strSql = new StringBuilder();
            // With "*" as selectColumns, the result carries the computed Row column along with
            // every table column.
            strSql.Append("SELECT " + selectColumns + " FROM ( ");
            strSql.Append(" SELECT ROW_NUMBER() OVER (");
            // orderby is prefixed with "T.", so it must start with a column of this table, e.g.
            // "BK_LINENO desc" gives "order by T.BK_LINENO desc"; null throws on Trim, and an
            // empty value falls back to RowID descending, which needs a RowID column.
            if (!string.IsNullOrEmpty(orderby.Trim()))
            {
                strSql.Append("order by T." + orderby);
            }
            else
            {
                strSql.Append("order by T.RowID desc");
            }
            strSql.Append(")AS Row, T.*  from " + TableName + " T ");
            if (!string.IsNullOrEmpty(strWhere.Trim()))
            {
                // No space follows 1=1 here, so strWhere needs its own leading space, e.g. " and
                // BK_WB_NO='X1'".
                strSql.Append(" WHERE 1=1" + strWhere);
            }
            strSql.Append(" ) TT");
            strSql.AppendFormat(" WHERE TT.Row between {0} and {1}", begin, end);
            return strSql.ToString();
        }

        #endregion  GetList

        #region  DataSuring

        /// <summary>
        /// Public and mutable; every table, procedure and result-table name above is read from it
        /// at call time.
        /// </summary>
        public static string TableName = "TB_CustBookingDetail";

        #endregion  DataSuring
    }
}
