using System.Data;
using Services.MODEL;

namespace Services.DAL.Truck
{
    /// <summary>
    /// 数据访问类:DAL_TB_CustPlan_TruckDetail
    /// </summary>
    [ClassFirstLoad(true)]
    public class DAL_TB_CustPlan_TruckDetail
    {
        public static string TableName = "TB_CustPlan_TruckDetail";

        /// <summary>
        /// 获得数据列表
        /// </summary>
        public static DataSet GetList(string strWhere)
        {
            return CommonClass.GetList(TableName, strWhere);
        }
    }
}
