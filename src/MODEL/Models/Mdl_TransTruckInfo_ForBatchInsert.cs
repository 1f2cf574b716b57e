/*
 * One uploaded dispatch order within a batch, carrying the truck number, date, fee, recorder and
 * the waybills it covers.
 */
using System;
using System.Collections.Generic;

namespace Services.MODEL.Models
{
    /// <summary>
    /// 批量上传派车单的一条记录
    /// </summary>
    public class Mdl_TransTruckInfo_ForBatchInsert
    {
        public string No { get; set; }
        public string TpType { get; set; }
        public string CarNo { get; set; }
        public DateTime _Date { get; set; }
        public decimal TransFee { get; set; }
        public string Recorder { get; set; }
        public string OptCode { get; set; }
        public string Remark { get; set; }
        /// <summary>
        /// 运单号 -> 订车单号
        /// </summary>
        public Dictionary<string, string> WbList { get; set; }
    }
}
