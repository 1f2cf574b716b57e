using System.Data;
using Services.MODEL;

namespace Services.DAL.OrderBill
{
    /// <summary>
    /// 数据访问类:DAL_TB_CustBookingInfo
    /// </summary>
    [ClassFirstLoad(true)]
    public class DAL_TB_CustBookingInfo
    {
        public static string TableName = "TB_CustBookingInfo";

        /// <summary>
        /// 获得数据列表
        /// </summary>
        public DataSet GetList(string strWhere)
        {
            return CommonClass.GetList(TableName, strWhere);
        }
    }
}
