/*
 * Builds and runs SQL for TB_CustBookingPacking, either as direct statements or as calls to the
 * procedures P_TB_CustBookingPacking_ADD, _Update and _Delete. Each write method uses only the
 * first row of the DataSet table named TableName. Each *Query method returns the SQL text without
 * running it, so callers can run or batch it themselves. Text columns are quoted after SqlStr
 * doubles their single quotes, while numeric columns go through CommonClass.sqlNumValue and are
 * written unquoted. Listing and paging accept caller-written WHERE fragments that are appended
 * after "1=1".
 */
using System;
using System.Data;
using System.Text;
using Services.MODEL;
using DBUtility;
namespace Services.DAL.OrderBill
{
    [ClassFirstLoad(true)]
    public class DAL_TB_CustBookingPacking
    {
        /// <summary>
        /// Also the key used to find the table inside incoming DataSets, and part of every stored
        /// procedure name.
        /// </summary>
        public static string TableName = "TB_CustBookingPacking";

        private static string SqlStr(object value)
        {
            // Doubles single quotes so a value can sit inside a '...' literal; null becomes "".
            return Convert.ToString(value).Replace("'", "''");
        }

        #region ExistsQuery
        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public static string ExistsQuery(string BK_WB_NO)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from " + TableName);
            strSql.Append(" where ");
            // Matches every line of the waybill number, whatever its BK_Line.
            strSql.Append(string.Format(" BK_WB_NO ='{0}'", SqlStr(BK_WB_NO)));
            return strSql.ToString();
        }
        #endregion
        #region ExistsQuery
        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public static bool Exists(string BK_WB_NO)
        {
            return DbHelper.Exists(ExistsQuery(BK_WB_NO));
        }
        #endregion
        #region AddQuery
        /// <summary>
        /// 增加一条数据
        /// </summary>
        public static void Add(DataSet ds)
        {
            // A null DataSet or an empty table is ignored silently; rows after the first are never
            // written.
            if (ds == null || ds.Tables[TableName].Rows.Count < 1) return;
            DataRow dr = ds.Tables[TableName].Rows[0];
            DbHelper.ExecuteSql(CommonClass.getInsertQry(dr));
        }
        /// <summary>
        /// 增加一条数据
        /// </summary>
        public static void AddByProc(DataSet ds)
        {
            if (ds == null || ds.Tables[TableName].Rows.Count < 1) return;
            DataRow dr = ds.Tables[TableName].Rows[0];
            DbHelper.ExecuteSql(AddByProcQuery(dr));
        }
        /// <summary>
        /// 增加一条数据
        /// </summary>
        public static string AddByProcQuery(DataRow dr)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("EXEC dbo.P_" + TableName + "_ADD");
            // Parameters are passed by name, so their order here does not have to match the
            // procedure's declaration; BK_PK_VOL comes last and has no trailing comma.
            strSql.Append(" @BK_WB_NO ='" + SqlStr(dr["BK_WB_NO"]) + "',");
            strSql.Append(" @BK_Line =" + CommonClass.sqlNumValue(dr["BK_Line"]) + ",");
            strSql.Append(" @BK_PK_TYPE ='" + SqlStr(dr["BK_PK_TYPE"]) + "',");
            strSql.Append(" @BK_PLT_NO ='" + SqlStr(dr["BK_PLT_NO"]) + "',");
            strSql.Append(" @BK_PK_LH =" + CommonClass.sqlNumValue(dr["BK_PK_LH"]) + ",");
            strSql.Append(" @BK_PK_WH =" + CommonClass.sqlNumValue(dr["BK_PK_WH"]) + ",");
            strSql.Append(" @BK_PK_HH =" + CommonClass.sqlNumValue(dr["BK_PK_HH"]) + ",");
            strSql.Append(" @BK_PK_QTY =" + CommonClass.sqlNumValue(dr["BK_PK_QTY"]) + ",");
            strSql.Append(" @BK_PK_VOL =" + CommonClass.sqlNumValue(dr["BK_PK_VOL"]) + "");
            return strSql.ToString();
        }
        #endregion
        #region UpdateQuery

        /// <summary>
        /// 更新一条数据
        /// </summary>
        public static bool Update(DataSet ds)
        {
            if (ds == null || ds.Tables[TableName].Rows.Count < 1) return false;
            DataRow dr = ds.Tables[TableName].Rows[0];
            // The row is matched on BK_WB_NO plus BK_Line, so only that one line changes; BK_Line
            // goes into the condition as raw text, without quotes.
            int rows = DbHelper.ExecuteSql(CommonClass.getUpdateQry(dr, string.Format(" And BK_WB_NO='{0}' And BK_Line={1}", SqlStr(dr["BK_WB_NO"]), dr["BK_Line"])));
            // True only when at least one row was affected, so updating a missing line returns
            // false.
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
        /// 更新一条数据
        /// </summary>
        public static bool UpdateByProc(DataSet ds)
        {
            if (ds == null || ds.Tables[TableName].Rows.Count < 1) return false;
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
        /// 更新一条数据
        /// </summary>
        public static string UpdateByProcQuery(DataRow dr)
        {
            StringBuilder strSql = new StringBuilder();
            // Same parameter list as AddByProcQuery; no WHERE is built here, so the procedure
            // decides which line to change.
            strSql.Append("EXEC dbo.P_" + TableName + "_Update");
            strSql.Append(" @BK_WB_NO ='" + SqlStr(dr["BK_WB_NO"]) + "',");
            strSql.Append(" @BK_Line =" + CommonClass.sqlNumValue(dr["BK_Line"]) + ",");
            strSql.Append(" @BK_PK_TYPE ='" + SqlStr(dr["BK_PK_TYPE"]) + "',");
            strSql.Append(" @BK_PLT_NO ='" + SqlStr(dr["BK_PLT_NO"]) + "',");
            strSql.Append(" @BK_PK_LH =" + CommonClass.sqlNumValue(dr["BK_PK_LH"]) + ",");
            strSql.Append(" @BK_PK_WH =" + CommonClass.sqlNumValue(dr["BK_PK_WH"]) + ",");
            strSql.Append(" @BK_PK_HH =" + CommonClass.sqlNumValue(dr["BK_PK_HH"]) + ",");
            strSql.Append(" @BK_PK_QTY =" + CommonClass.sqlNumValue(dr["BK_PK_QTY"]) + ",");
            strSql.Append(" @BK_PK_VOL =" + CommonClass.sqlNumValue(dr["BK_PK_VOL"]) + "");
            return strSql.ToString();
        }

        #endregion
        #region DELETE
        /// <summary>
        /// 删除一条数据
        /// </summary>
        public static bool Delete(string BK_WB_NO)
        {
            // Deletes every line of the waybill number at once, because DeleteQuery filters on
            // BK_WB_NO only.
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
        /// <summary>
        /// 删除一条数据
        /// </summary>
        public static bool DeleteByProc(string Unit_Code)
        {
            // The argument is sent to the procedure as @BK_WB_NO.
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
        /// 删除一条数据
        /// </summary>
        public static string DeleteQuery(string BK_WB_NO)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from " + TableName);
            strSql.Append(string.Format(" where BK_WB_NO='{0}'", SqlStr(BK_WB_NO)));
            return strSql.ToString();
        }
        /// <summary>
        /// 删除一条数据
        /// </summary>
        public static string DeleteByProcQuery(string BK_WB_NO)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("EXEC dbo.P_" + TableName + "_Delete");
            strSql.Append(string.Format(" @BK_WB_NO='{0}'", SqlStr(BK_WB_NO)));
            return strSql.ToString();
        }
        #endregion
        #region Select
        /// <summary>
        /// 获得数据列表
        /// </summary>
        public static DataSet GetList(string strWhere)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select * ");
            strSql.Append(" FROM " + TableName);
            // strWhere must begin with its own connector, e.g. " AND BK_Line=1", because it is
            // appended right after "1=1"; a blank value returns the whole table.
            if (strWhere.Trim() != "")
            {
                strSql.Append(" where  1=1 " + strWhere);
            }
            return DbHelper.Query(strSql.ToString(), TableName);
        }
        /// <summary>
        /// 获得数据列表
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
        /// <summary>
        /// 获得数据列表
        /// </summary>
        public static DataSet GetListByPage(string strWhere, string orderby, int pageNum, int rowCounts, string selectColumns)
        {
            return DbHelper.Query(GetListByPageQuery(strWhere, orderby, pageNum, rowCounts, selectColumns), TableName);
        }
        /// <summary>
        /// 获得数据列表
        /// </summary>
        public static string GetListByPageQuery(string strWhere, string orderby, int pageNum, int rowCounts, string selectColumns)
        {
            int startRow = 0;
            int endRow = 0;
            // Pages start at 1: pageNum 3 with rowCounts 20 gives rows 41 to 60. If either value
            // is zero or negative the range stays 0 to 0, and because ROW_NUMBER starts at 1, no
            // row is returned.
            if (pageNum > 0 && rowCounts > 0)
            {
                startRow = (pageNum - 1) * rowCounts + 1;
                endRow = pageNum * rowCounts;
            }
            if (string.IsNullOrEmpty(selectColumns)) selectColumns = "*";
            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT " + selectColumns + " FROM ( ");
            strSql.Append(" SELECT ROW_NUMBER() OVER (");
            // orderby is prefixed with "T.", so it must start with a column of the table, e.g.
            // "BK_Line desc" becomes "order by T.BK_Line desc"; a blank value falls back to RowID
            // descending.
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
                // No space is added after "1=1", so the fragment needs a leading space as well as
                // its AND.
                strSql.Append(" WHERE 1=1" + strWhere);
            }
            strSql.Append(" ) TT");
            // Row is the alias of the inner ROW_NUMBER; the filter sits in the outer query because
            // a window result cannot be filtered in the WHERE of its own query.
            strSql.AppendFormat(" WHERE TT.Row between {0} and {1}", startRow, endRow);
            return strSql.ToString();
        }
        #endregion  DELETE
    }

}
