/*
 * Typed DataSet for an inquiry's receiving points, delivery routes, vehicle requirements and time
 * requirements. It holds four plain DataRow tables, each keyed by RP_RowID and each also carrying
 * RP_NO.
 */
using System.Data;
using Services.MODEL.Truck;

namespace Services.MODEL.PricesSales
{
    /// <summary>
    /// 询价单数据集：收货点、送货线路、车辆要求、时间要求（手写的强类型 DataSet）
    /// </summary>
    public class DataSet_SalesPrice : DataSet
    {
        public DataSet_SalesPrice()
        {
            DataSetName = "DataSet_SalesPrice";
            // Only the receiving-point table declares a column beyond RP_RowID and RP_NO.
            Tables.Add(new TypedTable<DataRow>("TB_SalesPriceRecItem", "RP_RowID a,RP_NO s30,RP_Rec_Code s10", "RP_RowID"));
            Tables.Add(new TypedTable<DataRow>("TB_SalesPriceRoute", "RP_RowID a,RP_NO s30", "RP_RowID"));
            Tables.Add(new TypedTable<DataRow>("TB_SalesPriceForCarInfo", "RP_RowID a,RP_NO s30", "RP_RowID"));
            Tables.Add(new TypedTable<DataRow>("TB_SalesPriceRouteTime", "RP_RowID a,RP_NO s30", "RP_RowID"));
        }
    }
}
