using System.Data;
using Services.MODEL;

namespace Services.DAL.OrderBill
{
    /// <summary>
    /// 数据访问类:DAL_TB_LabelList
    /// </summary>
    [ClassFirstLoad(true)]
    public class DAL_TB_LabelList
    {
        public static string TableName = "TB_LabelList";

        /// <summary>
        /// 获得数据列表
        /// </summary>
        public static DataSet GetList(string strWhere)
        {
            return CommonClass.GetList(TableName, strWhere);
        }
    }
}
