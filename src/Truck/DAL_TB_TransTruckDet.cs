/*
 * Provides data access for the TB_TransTruckDet table, one record per PC_NO. Each operation exists
 * as a method that builds SQL text (…Query) and a method that runs it through DbHelper. Most
 * operations have two forms: plain SQL or a call to a stored procedure named
 * P_TB_TransTruckDet_ADD/_Update/_Delete. Write methods read only the first row of the table named
 * by TableName in the supplied DataSet, and skip the work when the DataSet is null or that table
 * is empty. All values are written into the SQL as literals: text goes through EscapeSql and
 * numbers through SqlNumber.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Data.SqlClient;
using Services.PUBLIC;
using Services.MODEL;
using DBUtility;//Please add references

namespace Services.DAL.Truck
{
    /// <summary>
    /// 数据访问类:DAL_TB_TransTruckDet
    /// </summary>
     [ClassFirstLoad(true)]
    public class DAL_TB_TransTruckDet
    {

        /// <summary>
        /// Public and mutable, so changing TableName also redirects the procedure names built from
        /// it.
        /// </summary>
        public static string TableName = "TB_TransTruckDet";
        /// <summary>
        /// GetListByPager appends " DESC", so paging is by PC_NO in descending order; the trailing
        /// space keeps the result "PC_NO  DESC" valid.
        /// </summary>
        public static string OrderBy = "PC_NO ";

        /// <summary>
        /// Doubles single quotes so a value can sit inside '...'; null and DBNull become an empty
        /// string, giving ''.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Formats numbers with invariant culture; DBNull or non-numeric text in a numeric column
        /// throws, which aborts the whole statement build.
        /// </summary>
        private static string SqlNumber(object value)
        {
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }


		#region  BasicMethod
        /// <summary>
        /// Produces a count query for one PC_NO; DbHelper.Exists interprets the count.
        /// </summary>
        public static string ExistsQuery(string PC_NO)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from " + TableName);
            strSql.Append(" where ");
            strSql.Append(string.Format(" PC_NO ='{0}'", EscapeSql(PC_NO)));
            return strSql.ToString();
        }

        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public static bool Exists(string PC_NO)
        {
            // Runs the count query; the check is only by PC_NO and ignores TC_NO and PC_WB_NO.
            return  DbHelper.Exists(ExistsQuery(PC_NO));
        }


        /// <summary>
        /// 增加一条数据
        /// </summary>
        public static void Add(DataSet ds)
        {
            // The null check covers only the DataSet; if the TB_TransTruckDet table is absent,
            // Tables returns null and reading Rows throws.
            if (ds==null||ds.Tables[TableName].Rows.Count < 1)
                return;
            DataRow dr = ds.Tables[TableName].Rows[0];
            // Only the first row is inserted, through the generic insert builder, so the column
            // set follows the DataRow's columns.
            DbHelper.ExecuteSql(CommonClass.getInsertQry(dr));

        }



        /// <summary>
        /// 调用储存过程增加一条数据
        /// </summary>
        public static void AddByProc(DataSet ds)
        {
            // Same guard as Add; the procedure path also inserts just the first row.
            if (ds == null || ds.Tables[TableName].Rows.Count < 1) return;
            DataRow dr = ds.Tables[TableName].Rows[0];
            DbHelper.ExecuteSql(AddByProcQuery(dr));

        }


        /// <summary>
        /// 调用储存过程增加一条数据
        /// </summary>
        public static string AddByProcQuery(DataRow dr)
        {

            // Every parameter is always sent. Text columns are quoted and escaped, and numeric
            // ones such as PC_PCS are unquoted. The parameter list must match
            // P_TB_TransTruckDet_ADD exactly.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("EXEC dbo.P_" + TableName + "_ADD");
            strSql.Append(" @PC_NO =" + "'" + EscapeSql(dr["PC_NO"]) + "',");
            strSql.Append(" @TC_NO =" + "'" + EscapeSql(dr["TC_NO"]) + "',");
            strSql.Append(" @PC_WB_NO =" + "'" + EscapeSql(dr["PC_WB_NO"]) + "',");
            strSql.Append(" @PC_ShipperName =" + "'" + EscapeSql(dr["PC_ShipperName"]) + "',");
            strSql.Append(" @PC_ConsigneeName =" + "'" + EscapeSql(dr["PC_ConsigneeName"]) + "',");
            strSql.Append(" @PC_BeginCity_Name =" + "'" + EscapeSql(dr["PC_BeginCity_Name"]) + "',");
            strSql.Append(" @PC_DestCity_Name =" + "'" + EscapeSql(dr["PC_DestCity_Name"]) + "',");
            strSql.Append(" @PC_InvoiceNumber =" + "'" + EscapeSql(dr["PC_InvoiceNumber"]) + "',");
            strSql.Append(" @PC_GoodsName =" + "'" + EscapeSql(dr["PC_GoodsName"]) + "',");
            // Quantity, volume, weight and value columns go through SqlNumber, so each must hold a
            // number; for example, PC_WT 1250.5 becomes "@PC_WT =1250.5".
            strSql.Append(" @PC_PCS =" + SqlNumber(dr["PC_PCS"]) + ",");
            strSql.Append(" @PC_PLT =" + SqlNumber(dr["PC_PLT"]) + ",");
            strSql.Append(" @PC_CTN =" + SqlNumber(dr["PC_CTN"]) + ",");
            strSql.Append(" @PC_QTY =" + SqlNumber(dr["PC_QTY"]) + ",");
            strSql.Append(" @PC_QTY_UNIT =" + "'" + EscapeSql(dr["PC_QTY_UNIT"]) + "',");
            strSql.Append(" @PC_VOL =" + SqlNumber(dr["PC_VOL"]) + ",");
            strSql.Append(" @PC_VOL_WT =" + SqlNumber(dr["PC_VOL_WT"]) + ",");
            strSql.Append(" @PC_WT =" + SqlNumber(dr["PC_WT"]) + ",");
            strSql.Append(" @PC_NT =" + SqlNumber(dr["PC_NT"]) + ",");
            strSql.Append(" @PC_CHG_WT =" + SqlNumber(dr["PC_CHG_WT"]) + ",");
            strSql.Append(" @PC_Value =" + SqlNumber(dr["PC_Value"]) + ",");
            strSql.Append(" @PC_CCY_Code =" + "'" + EscapeSql(dr["PC_CCY_Code"]) + "'");
            return strSql.ToString();
        }


        /// <summary>
        /// 更新一条数据
        /// </summary>
        public static bool Update(DataSet ds)
        {
            // Returns true only when at least one row was changed. A null or empty input returns
            // false without touching the database.
            if (ds==null||ds.Tables[TableName].Rows.Count < 1) return false;
            DataRow dr = ds.Tables[TableName].Rows[0];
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
        /// 调用存储过程更新一条数据
        /// </summary>
        public static bool UpdateByProc(DataSet ds)
        {
            // Same guard; the true/false result depends on the affected-row count the procedure
            // reports through ExecuteSql.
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
        public static string UpdateQuery(DataRow dr)
        {

            // Rewrites every column, key columns included, from the row's current values.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update " + TableName + " set ");
            strSql.Append(" [PC_NO] =" + "'" + EscapeSql(dr["PC_NO"]) + "',");
            strSql.Append(" [TC_NO] =" + "'" + EscapeSql(dr["TC_NO"]) + "',");
            strSql.Append(" [PC_WB_NO] =" + "'" + EscapeSql(dr["PC_WB_NO"]) + "',");
            strSql.Append(" [PC_ShipperName] =" + "'" + EscapeSql(dr["PC_ShipperName"]) + "',");
            strSql.Append(" [PC_ConsigneeName] =" + "'" + EscapeSql(dr["PC_ConsigneeName"]) + "',");
            strSql.Append(" [PC_BeginCity_Name] =" + "'" + EscapeSql(dr["PC_BeginCity_Name"]) + "',");
            strSql.Append(" [PC_DestCity_Name] =" + "'" + EscapeSql(dr["PC_DestCity_Name"]) + "',");
            strSql.Append(" [PC_InvoiceNumber] =" + "'" + EscapeSql(dr["PC_InvoiceNumber"]) + "',");
            strSql.Append(" [PC_GoodsName] =" + "'" + EscapeSql(dr["PC_GoodsName"]) + "',");
            strSql.Append(" [PC_PCS] =" + SqlNumber(dr["PC_PCS"]) + ",");
            strSql.Append(" [PC_PLT] =" + SqlNumber(dr["PC_PLT"]) + ",");
            strSql.Append(" [PC_CTN] =" + SqlNumber(dr["PC_CTN"]) + ",");
            strSql.Append(" [PC_QTY] =" + SqlNumber(dr["PC_QTY"]) + ",");
            strSql.Append(" [PC_QTY_UNIT] =" + "'" + EscapeSql(dr["PC_QTY_UNIT"]) + "',");
            strSql.Append(" [PC_VOL] =" + SqlNumber(dr["PC_VOL"]) + ",");
            strSql.Append(" [PC_VOL_WT] =" + SqlNumber(dr["PC_VOL_WT"]) + ",");
            strSql.Append(" [PC_WT] =" + SqlNumber(dr["PC_WT"]) + ",");
            strSql.Append(" [PC_NT] =" + SqlNumber(dr["PC_NT"]) + ",");
            strSql.Append(" [PC_CHG_WT] =" + SqlNumber(dr["PC_CHG_WT"]) + ",");
            strSql.Append(" [PC_Value] =" + SqlNumber(dr["PC_Value"]) + ",");
            // The WHERE clause uses the same row values as the SET clause. TC_NO is compared
            // through ISNULL, so a null TC_NO in the row (escaped to '') matches database rows
            // whose TC_NO is NULL or empty. Changing a key value makes the row no longer match,
            // and Update returns false.
            strSql.Append(" [PC_CCY_Code] =" + "'" + EscapeSql(dr["PC_CCY_Code"]) + "'");            strSql.Append(string.Format(" where PC_NO='{0}' and ISNULL(TC_NO,'')='{1}' and PC_WB_NO='{2}'", EscapeSql(dr["PC_NO"]), EscapeSql(dr["TC_NO"]), EscapeSql(dr["PC_WB_NO"])));
            return strSql.ToString();
        }



        /// <summary>
        /// 更新一条数据
        /// </summary>
        public static string UpdateByProcQuery(DataRow dr)
        {
            // Sends the same parameter set as the add procedure, to P_TB_TransTruckDet_Update.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("EXEC dbo.P_" + TableName + "_Update");
            strSql.Append(" @PC_NO =" + "'" + EscapeSql(dr["PC_NO"]) + "',");
            strSql.Append(" @TC_NO =" + "'" + EscapeSql(dr["TC_NO"]) + "',");
            strSql.Append(" @PC_WB_NO =" + "'" + EscapeSql(dr["PC_WB_NO"]) + "',");
            strSql.Append(" @PC_ShipperName =" + "'" + EscapeSql(dr["PC_ShipperName"]) + "',");
            strSql.Append(" @PC_ConsigneeName =" + "'" + EscapeSql(dr["PC_ConsigneeName"]) + "',");
            strSql.Append(" @PC_BeginCity_Name =" + "'" + EscapeSql(dr["PC_BeginCity_Name"]) + "',");
            strSql.Append(" @PC_DestCity_Name =" + "'" + EscapeSql(dr["PC_DestCity_Name"]) + "',");
            strSql.Append(" @PC_InvoiceNumber =" + "'" + EscapeSql(dr["PC_InvoiceNumber"]) + "',");
            strSql.Append(" @PC_GoodsName =" + "'" + EscapeSql(dr["PC_GoodsName"]) + "',");
            strSql.Append(" @PC_PCS =" + SqlNumber(dr["PC_PCS"]) + ",");
            strSql.Append(" @PC_PLT =" + SqlNumber(dr["PC_PLT"]) + ",");
            strSql.Append(" @PC_CTN =" + SqlNumber(dr["PC_CTN"]) + ",");
            strSql.Append(" @PC_QTY =" + SqlNumber(dr["PC_QTY"]) + ",");
            strSql.Append(" @PC_QTY_UNIT =" + "'" + EscapeSql(dr["PC_QTY_UNIT"]) + "',");
            strSql.Append(" @PC_VOL =" + SqlNumber(dr["PC_VOL"]) + ",");
            strSql.Append(" @PC_VOL_WT =" + SqlNumber(dr["PC_VOL_WT"]) + ",");
            strSql.Append(" @PC_WT =" + SqlNumber(dr["PC_WT"]) + ",");
            strSql.Append(" @PC_NT =" + SqlNumber(dr["PC_NT"]) + ",");
            strSql.Append(" @PC_CHG_WT =" + SqlNumber(dr["PC_CHG_WT"]) + ",");
            strSql.Append(" @PC_Value =" + SqlNumber(dr["PC_Value"]) + ",");
            strSql.Append(" @PC_CCY_Code =" + "'" + EscapeSql(dr["PC_CCY_Code"]) + "'");
            return strSql.ToString();
        }



        /// <summary>
        /// 删除一条数据
        /// </summary>
        public static bool Delete(string PC_NO)
        {

            // Runs the delete on its own connection and transaction rather than through
            // DbHelper.ExecuteSql. The method always returns true when no exception occurs, even
            // if no row matched.
            using (SqlConnection conn = new SqlConnection(DbHelper.connectionString))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                // The transaction wraps only the single delete statement; the commit happens only
                // after ExecuteNonQuery succeeds.
                SqlTransaction tans = conn.BeginTransaction();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = tans;
                try
                {
                    cmd.CommandText = DeleteQuery(PC_NO);
                    cmd.ExecuteNonQuery();
                    tans.Commit();
                }
                catch (Exception e)
                {
                    // Rolls back before the exception is rethrown, so the caller sees the failure
                    // and no partial change stays.
                    tans.Rollback();
                    throw e;
                }
            }

            return true;
        }



        /// <summary>
        /// Marks rows as deleted by setting BK_STATUS to 'D' instead of removing them; every row
        /// with this PC_NO is affected, and the affected-row count is discarded.
        /// </summary>
        public static void DeleteByStatus(string PC_NO)
        {
            string strSql = "UPDATE dbo.TB_TransTruckDet SET BK_STATUS='D' WHERE PC_NO='{0}'";
            DbHelper.ExecuteSql(
                  string.Format(strSql, EscapeSql(PC_NO)));
            
        }




        /// <summary>
        /// 调用储存过程删除一条数据
        /// </summary>
        public static bool DeleteByProc(string Unit_Code)
        {
            
            // Despite the parameter name Unit_Code, the value is passed as @PC_NO to the delete
            // procedure; the method returns true only if it reports affected rows.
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
        public static string DeleteQuery(string PC_NO)
        {

            // Removes every row with this PC_NO, whatever its TC_NO or PC_WB_NO.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from " + TableName);
            strSql.Append(string.Format(" where PC_NO='{0}'", EscapeSql(PC_NO)));
            return strSql.ToString();
        }


        /// <summary>
        /// 调用储存过程删除一条数据
        /// </summary>
        public static string DeleteByProcQuery(string PC_NO)
        {

            // Builds the call to P_TB_TransTruckDet_Delete with the escaped PC_NO as its only
            // parameter.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("EXEC dbo.P_" + TableName + "_Delete");
            strSql.Append(string.Format(" @PC_NO='{0}'", EscapeSql(PC_NO)));
            return strSql.ToString();
        }


        /// <summary>
        /// 获得数据列表
        /// </summary>
        public static DataSet GetList(string strWhere)
        {
            // strWhere is passed unchanged to CommonClass.GetList, so the caller is responsible
            // for its content.
            return CommonClass.GetList(TableName, strWhere);
        }


        /// <summary>
        /// 获得前几行数据
        /// </summary>
        public static DataSet GetListByPager(string strWhere, int pageNum, int rowCounts, string selectColumns)
        {
            // The ordering is fixed to PC_NO descending; callers choose the filter, page, page
            // size and the column list passed as selectColumns.
            return CommonClass.GetListByPage(TableName, strWhere, pageNum, rowCounts, OrderBy + " DESC", selectColumns);
        }




        #endregion  BasicMethod


    }
}
