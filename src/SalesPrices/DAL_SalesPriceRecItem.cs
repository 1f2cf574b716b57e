/*
 * Reads and saves the receiving items, routes, vehicle requirements and time requirements of one
 * inquiry number, with RP_NO as the shared key.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Services.PUBLIC;
using Services.MODEL;
using Services.MODEL.PricesSales;

namespace Services.DAL.SalesPrices
{
    [ClassFirstLoad(true)]
    public class DAL_SalesPriceRecItem
    {
        private static string SqlStr(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// 根据询价单号获取 收货点、送货线路、车辆要求、时间要求
        /// </summary>
        public DataSet GetPriceRecItemInfo(string RpNo)
        {
            DataSet_SalesPrice rstDs = new DataSet_SalesPrice();
            // Only receiving items with RP_Rec_Code 'TIN' are read. Each empty result is skipped,
            // so the typed DataSet holds only the tables that returned data.
            DataSet ds = CommonClass.GetList("TB_SalesPriceRecItem", string.Format(" AND RP_NO='{0}' AND RP_Rec_Code='TIN'", SqlStr(RpNo)));
            if (!DBMethod.IsNullOrEmpty(ds)) rstDs.Merge(ds);
            ds = CommonClass.GetList("TB_SalesPriceRoute", string.Format(" AND RP_NO='{0}'", SqlStr(RpNo)));
            if (!DBMethod.IsNullOrEmpty(ds)) rstDs.Merge(ds);
            ds = CommonClass.GetList("TB_SalesPriceForCarInfo", string.Format(" AND RP_NO='{0}'", SqlStr(RpNo)));
            if (!DBMethod.IsNullOrEmpty(ds)) rstDs.Merge(ds);
            ds = CommonClass.GetList("TB_SalesPriceRouteTime", string.Format(" AND RP_NO='{0}'", SqlStr(RpNo)));
            if (!DBMethod.IsNullOrEmpty(ds)) rstDs.Merge(ds);
            return rstDs;
        }

        /// <summary>
        /// 保存时，收货点批量修改
        /// </summary>
        public ReturnValuesClass SaveRecItems(DataSet ds)
        {
            string tNm = "TB_SalesPriceRecItem";
            if (ds.Tables.Contains(tNm) && ds.Tables[tNm].Rows.Count > 0)
            {
                // The inquiry number is taken from the first row only.
                var RpNo = ds.Tables[tNm].Rows[0]["RP_NO"];
                return CommonClass.HelpExecSql(comm =>
                {
                    // Replaces rather than merges: all TIN items for that number are deleted, then
                    // every row of the table is inserted, all inside the same HelpExecSql
                    // callback.
                    comm.CommandText = string.Format("DELETE {1} WHERE RP_Rec_Code='TIN' AND RP_NO='{0}'", SqlStr(RpNo), tNm);
                    comm.ExecuteNonQuery();
                    DBMethod.DtForEach(ds.Tables[tNm], row => {
                        comm.CommandText = CommonClass.getInsertQry(row);
                        comm.ExecuteNonQuery();
                    });
                });
            }
            else return new ReturnValuesClass("参数错误。", false);
        }
    }
}
