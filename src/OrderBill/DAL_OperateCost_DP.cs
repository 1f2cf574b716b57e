/*
 * Pages, deletes and inserts rows of T_OperateCost_DP. DeleteDP and SaveRecorders walk every row
 * of the DataSet's first table inside one CommonClass.HelpExecSql callback, reusing the single
 * SqlCommand it supplies for each row. A null or empty DataSet returns a failed ReturnValuesClass
 * without touching the database.
 */
using System.Data;
using Services.PUBLIC;
using Services.MODEL;

namespace Services.DAL.OrderBill
{
    /// <summary>
    /// 数据访问类:DAL_OperateCost_DP
    /// </summary>
    [ClassFirstLoad(true)]
    public class DAL_OperateCost_DP
    {
        #region Method

        public static string TableName = "T_OperateCost_DP";
        public static string OrderBy = "RowID ";


        /// <summary>
        /// 分页
        /// </summary>
        public static DataSet GetListByPager(string strWhere, int pageNum, int rowCounts)
        {
            // Returns all columns, with the highest RowID first.
            return CommonClass.GetListByPage(TableName, strWhere, pageNum, rowCounts, OrderBy + " DESC", "*");
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        public static ReturnValuesClass DeleteDP(DataSet ds)
        {
            if (!ds.IsNullOrEmpty())
            {
                return CommonClass.HelpExecSql(delegate(System.Data.SqlClient.SqlCommand cmd)
                {
                    ds.Tables[0].DtForEach(delegate(DataRow dr)
                    {
                        cmd.CommandText = "DELETE dbo.T_OperateCost_DP "
                                        + "WHERE RowID =@RowID";
                        // The same command object serves every row, so the previous row's @RowID
                        // must be removed before the new one is added; otherwise the parameter
                        // would be declared twice.
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@RowID", dr["RowID"]);
                        cmd.ExecuteNonQuery();
                    });
                });
            }
            // Reached only when the DataSet check fails; the success path returns HelpExecSql's
            // result above.
            return new ReturnValuesClass("DataSet is null.", false);
        }

        public static ReturnValuesClass SaveRecorders(DataSet ds)
        {
            if (!ds.IsNullOrEmpty())
            {
                return CommonClass.HelpExecSql(delegate(System.Data.SqlClient.SqlCommand cmd)
                {
                    ds.Tables[0].DtForEach(delegate(DataRow dr)
                    {
                        // The insert text comes from CommonClass.getInsertQry for this row, so any
                        // parameters left on the command are not used here.
                        cmd.CommandText = CommonClass.getInsertQry(dr);
                        cmd.ExecuteNonQuery();
                    });
                });
            }
            return new ReturnValuesClass("DataSet is null.", false);
        }
        #endregion  Method
    }
}
