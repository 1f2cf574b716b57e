/*
 * City-level row that inherits all the area totals and addSums from Mdl_CustPlanVehicleSum.
 */
namespace Services.MODEL.Reports
{
    /// <summary>
    /// 业务区域下按城市的订车统计
    /// </summary>
    public class Mdl_CustPlanVehicleDtl : Mdl_CustPlanVehicleSum
    {
        public string city { get; set; }
    }
}
