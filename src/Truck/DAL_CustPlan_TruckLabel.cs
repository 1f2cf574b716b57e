using System.Data;
using Services.MODEL;

namespace Services.DAL.Truck
{
    /// <summary>
    /// 数据访问类:DAL_CustPlan_TruckLabel
    /// </summary>
    [ClassFirstLoad(true)]
    public class DAL_CustPlan_TruckLabel
    {
        public static string TableName = "TB_CustPlan_TruckInfo";

        /// <summary>
        /// 获得数据列表
        /// </summary>
        public static DataSet GetList(string strWhere)
        {
            return CommonClass.GetList(TableName, strWhere);
        }
    }
}
