/*
 * Flat booking statistics row: a date, business area and city, with booked and arrived counts
 * split into T and C kinds.
 */
namespace Services.MODEL.Reports
{
    /// <summary>
    /// 订车统计的一行：日期、业务区域、城市及订车/到车数
    /// </summary>
    public class Mdl_CustPlanVehicleInf
    {
        public string pDate { get; set; }
        public string bussinArea { get; set; }
        public string city { get; set; }
        public int bgSumT { get; set; }
        public int bgSumC { get; set; }
        public int arrSumT { get; set; }
        public int arrSumC { get; set; }
    }
}
