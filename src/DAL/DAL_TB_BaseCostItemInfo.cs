/*
 * Builds and runs SQL for the TB_BaseCostItemInfo table, keyed by CostCode, either as direct
 * insert, update and delete statements or as EXEC calls to stored procedures whose names are built
 * from TableName. The *Query methods only assemble strings, passing each value through SqlText,
 * and the matching public methods hand those strings to DbHelper or to a local transaction. Add,
 * AddByProc, Update and UpdateByProc read only the first row of the DataSet table named TableName,
 * so callers must put the record there. Listing and paging go through CommonClass and use the
 * shared OrderBy column.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;
using Services.DAL;
using Services.MODEL;

namespace DAL
{
    /// <summary>
    /// 数据访问类:DAL_TB_BaseCostItemInfo
    /// </summary>
    [ClassFirstLoad(true)]
    public class DAL_TB_BaseCostItemInfo
    {
        public DAL_TB_BaseCostItemInfo()
        { }
        #region  BasicMethod

        /// <summary>
        /// Public, mutable static read at call time by every query builder and procedure name, so
        /// changing it redirects them all except DeleteByStatus, which names the table literally.
        /// </summary>
        public static string TableName = "TB_BaseCostItemInfo";
        /// <summary>
        /// The trailing space keeps the sort clause well formed when GetListByPager appends "
        /// DESC", giving "CostCode  DESC".
        /// </summary>
        public static string OrderBy = "CostCode ";

        /// <summary>
        /// Converts any value with Convert.ToString and doubles each single quote so it fits inside
        /// a quoted SQL literal, e.g. it's becomes it''s; a null value becomes an empty literal.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Only builds the text; for CostCode A1 it returns "select count(1) from
        /// TB_BaseCostItemInfo where  CostCode ='A1'", which Exists passes to DbHelper.Exists.
        /// </summary>
        public static string ExistsQuery(string CostCode)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from " + TableName);
            strSql.Append(" where ");
            strSql.Append(string.Format(" CostCode ='{0}'", SqlText(CostCode)));
            return strSql.ToString();
        }
        /// <summary>
        /// 是否存在
        /// </summary>
        /// <param name="CostCode"></param>
        /// <returns></returns>
        public static bool Exists(string CostCode)
        {

            return DbHelper.Exists(ExistsQuery(CostCode));
        }

        /// <summary>
        /// 增加新记录
        /// </summary>
        /// <param name="ds"></param>
        public static void Add(DataSet ds)
        {
            //记录集为空则返回
            if (ds == null || ds.Tables[TableName].Rows.Count < 1) return;
            // The DataSet must hold a table named TableName, because the guard above reads its
            // Rows; only row 0 is written and any further rows are ignored.
            DataRow dr = ds.Tables[TableName].Rows[0];
            DbHelper.ExecuteSql(CommonClass.getInsertQry(dr));
        }

        /// <summary>
        /// 增加新记录
        /// </summary>
        /// <param name="ds"></param>
        public static void AddByProc(DataSet ds)
        {
            //记录集为空则返回
            if (ds == null || ds.Tables[TableName].Rows.Count < 1) return;
            DataRow dr = ds.Tables[TableName].Rows[0];
            DbHelper.ExecuteSql(AddByProcQuery(dr));
        }

        /// <summary>
        /// Calls dbo.P_TB_BaseCostItemInfo_ADD with named parameters, every value sent as a quoted
        /// string, so the procedure receives text for all seven columns.
        /// </summary>
        public static string AddByProcQuery(DataRow dr)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("EXEC dbo.P_" + TableName + "_ADD");
            strSql.Append(" @CostCode ='" + SqlText(dr["CostCode"]) + "',");
            strSql.Append(" @CostName ='" + SqlText(dr["CostName"]) + "',");
            strSql.Append(" @CostTypeName ='" + SqlText(dr["CostTypeName"]) + "',");
            strSql.Append(" @CostType ='" + SqlText(dr["CostType"]) + "',");
            strSql.Append(" @CostActType ='" + SqlText(dr["CostActType"]) + "',");
            strSql.Append(" @CostCcyCode ='" + SqlText(dr["CostCcyCode"]) + "',");
            strSql.Append(" @CostClass ='" + SqlText(dr["CostClass"]) + "'");
            return strSql.ToString();
        }

        /// <summary>
        /// 更新一条记录
        /// </summary>
        /// <param name="ds"></param>
        public static bool Update(DataSet ds)
        {
            if (ds == null || ds.Tables[TableName].Rows.Count < 1) return false;
            DataRow dr = ds.Tables[TableName].Rows[0];
            // ExecuteSql's affected-row count decides the result: zero, for example when no stored
            // row has this CostCode, returns false.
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

        /// <summary>
        /// 更新一条记录
        /// </summary>
        /// <param name="ds"></param>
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

        public static string UpdateQuery(DataRow dr)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update " + TableName + " set ");
            strSql.Append(" [CostCode] ='" + SqlText(dr["CostCode"]) + "',");
            strSql.Append(" [CostName] ='" + SqlText(dr["CostName"]) + "',");
            strSql.Append(" [CostTypeName] ='" + SqlText(dr["CostTypeName"]) + "',");
            strSql.Append(" [CostType] ='" + SqlText(dr["CostType"]) + "',");
            strSql.Append(" [CostActType] ='" + SqlText(dr["CostActType"]) + "',");
            strSql.Append(" [CostCcyCode] ='" + SqlText(dr["CostCcyCode"]) + "',");
            strSql.Append(" [CostClass] ='" + SqlText(dr["CostClass"]) + "'");
            // The WHERE uses the same CostCode value that the SET writes, so this statement can
            // change only the other columns of an existing row and cannot move a row to a new
            // code.
            strSql.Append(string.Format(" where CostCode='{0}'", SqlText(dr["CostCode"])));
            return strSql.ToString();
        }

        /// <summary>
        /// Same parameter list as AddByProcQuery, sent to the _Update procedure instead of _ADD.
        /// </summary>
        public static string UpdateByProcQuery(DataRow dr)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("EXEC dbo.P_" + TableName + "_Update");
            strSql.Append(" @CostCode ='" + SqlText(dr["CostCode"]) + "',");
            strSql.Append(" @CostName ='" + SqlText(dr["CostName"]) + "',");
            strSql.Append(" @CostTypeName ='" + SqlText(dr["CostTypeName"]) + "',");
            strSql.Append(" @CostType ='" + SqlText(dr["CostType"]) + "',");
            strSql.Append(" @CostActType ='" + SqlText(dr["CostActType"]) + "',");
            strSql.Append(" @CostCcyCode ='" + SqlText(dr["CostCcyCode"]) + "',");
            strSql.Append(" @CostClass ='" + SqlText(dr["CostClass"]) + "'");

            return strSql.ToString();
        }
        /// <summary>
        /// 删除一条数据
        /// </summary>
        public static bool Delete(string CostCode)
        {

            // Opens its own connection rather than going through DbHelper, runs the single delete
            // inside a transaction, and rolls back and rethrows on any error; it returns true
            // whenever no exception occurs, even if no row matched.
            using (SqlConnection connection = new SqlConnection(DbHelper.connectionString))
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                SqlTransaction transaction = connection.BeginTransaction();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = connection;
                cmd.Transaction = transaction;
                try
                {
                    cmd.CommandText = DeleteQuery(CostCode);
                    cmd.ExecuteNonQuery();

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    throw ex;
                }
            }
            return true;
        }

        public static void DeleteByStatus(string CostCode)
        {
            // Marks the row with BK_STATUS 'D' instead of removing it, so the record stays in the
            // table; the affected-row count is not returned.
            string sql = "UPDATE dbo.TB_BaseCostItemInfo SET BK_STATUS='D' WHERE CostCode='{0}'";

            DbHelper.ExecuteSql(string.Format(sql, SqlText(CostCode)));
        }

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

        public static string DeleteQuery(string CostCode)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from " + TableName);
            strSql.Append(string.Format(" where CostCode='{0}'", SqlText(CostCode)));
            return strSql.ToString();
        }

        public static string DeleteByProcQuery(string CostCode)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("EXEC dbo.P_" + TableName + "_Delete");
            strSql.Append(string.Format(" @CostCode='{0}'", SqlText(CostCode)));
            return strSql.ToString();
        }
        /// <summary>
        /// 获得数据列表
        /// </summary>
        public static DataSet GetList(string strWhere)
        {
            // Rows are sorted by CostCode in the database's default ascending order, while the
            // paged list below sorts descending.
            return CommonClass.GetListWithOrderBy(TableName, strWhere, OrderBy);
        }
        /// <summary>
        /// 分页
        /// </summary>
        public static DataSet GetListByPager(string strWhere, int pageNum, int rowCounts, string selectColumns)
        {
            // selectColumns goes through unchanged as the column list, and the page is sorted by
            // CostCode descending.
            return CommonClass.GetListByPage(TableName, strWhere, pageNum, rowCounts, OrderBy + " DESC", selectColumns);
        }

        #endregion  BasicMethod
    }
}
