/*
 * Plain dispatch-order header with a number, a date, type and status codes, and start, arrival and
 * record times. Unset DateTime properties hold DateTime.MinValue rather than null.
 */
using System;

namespace Services.MODEL.Models
{
    /// <summary>
    /// 派车单 TB_TransTruckInfo
    /// </summary>
    public class Mdl_TransTruckInfo
    {
        public string PC_NO { get; set; }
        public DateTime PC_DATE { get; set; }
        public string PC_OPT_TYPE { get; set; }
        public string PC_STATUS { get; set; }
        public string PC_LONG_SHORT { get; set; }
        public DateTime PC_StartDateTime { get; set; }
        public DateTime PC_ArriveDateTime { get; set; }
        public DateTime RecordDate { get; set; }
    }
}
