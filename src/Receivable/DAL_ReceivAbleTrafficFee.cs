/*
 * Reads one page of receivable rows from a view and attaches the fee detail rows for exactly those
 * rows to the same DataSet. Get_V_TB_AR_Info_B0809 is the entry point for the fixed view. It
 * passes through Get_V_TB_AR_Info, which pages the master rows with CommonClass.GetListByPage. It
 * then reuses the same paging query as a subquery to pull matching rows from
 * TB_BillReceiptForDetailAll, and merges them in as a second table.
 */
using System.Data;
using System.Data.SqlClient;
using Services.PUBLIC;
using Services.MODEL;
using DBUtility;//Please add references

namespace Services.DAL.Receivable
{
    /// <summary>
    /// 应收账款查询
    /// </summary>
    [ClassFirstLoad(true)]
    public class DAL_ReceivAbleTrafficFee
    {


        #region  BasicMethod

      

        public static string TableName = "V_TB_AR_Info_B0809";
        public static string OrderBy = "BK_CHG_WB_NO,BK_CHG_WB_NO_S ASC";

        /// <summary>
        /// 由视图获得数据列表
        /// </summary>
        public static DataSet Get_V_TB_AR_Info(string ViewName, string strWhere, int pageNum, int rowCounts)
        {
            DataSet ds = CommonClass.GetListByPage(ViewName, strWhere, pageNum, rowCounts, OrderBy, "*");

            if (!DBMethod.IsNullOrEmpty(ds))
            {
                // The subquery uses the CurrentPage value stored on the result, not pageNum, so
                // the detail rows belong to the page actually returned; it selects only BK_WB_NO
                // so it can sit inside IN.
                string sql = CommonClass.GetListByPageQuery(ViewName, strWhere, (int)ds.ExtendedProperties["CurrentPage"], rowCounts, OrderBy, "BK_WB_NO");

                sql = string.Format("SELECT fee.* FROM TB_BillReceiptForDetailAll fee WHERE fee.BK_NO IN ( {0}) ORDER BY BK_TaxRate DESC,BK_Rec_Code DESC,BK_CcyCode ,BK_NO", sql);

                DataSet detailDs = CommonClass.GetListNoneTableName(sql, "TB_BillReceiptForDetailAll");

                // The merge adds the detail rows under the table name TB_BillReceiptForDetailAll.
                // An empty master page skips this step, so callers get no detail table then.
                if (detailDs != null) ds.Merge(detailDs);
            }

            return ds;
        }


        /// <summary>
        /// 获得主、杂运价数据列表
        /// </summary>
        public static DataSet Get_V_TB_AR_Info_B0809(string strWhere, int pageNum, int rowCounts)
        {
            return Get_V_TB_AR_Info(TableName, strWhere, pageNum, rowCounts);
        }



  

        #endregion  BasicMethod


    }
}
