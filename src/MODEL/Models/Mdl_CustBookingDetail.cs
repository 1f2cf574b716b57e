/*
 * Plain booking-detail line with a line number, an item name, decimal BK_RPT_WT and BK_RPT_VOL,
 * and integer BK_RPT_CTN, BK_RPT_PCS and BK_RPT_PLT. Unlike the other models, it has no BaseModel
 * base and no _TableName.
 */
namespace Services.MODEL.Models
{
    /// <summary>
    /// 订单明细 TB_CustBookingDetail
    /// </summary>
    public class Mdl_CustBookingDetail
    {
        public int BK_LINENO { get; set; }
        public string BK_ITM_NAME { get; set; }
        public decimal BK_RPT_WT { get; set; }
        public decimal BK_RPT_VOL { get; set; }
        public int BK_RPT_CTN { get; set; }
        public int BK_RPT_PCS { get; set; }
        public int BK_RPT_PLT { get; set; }
    }
}
