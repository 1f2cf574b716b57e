/*
 * Payables row for one date, holding payable and paid amounts in RMB, HKD and USD; rates are kept
 * only for HKD and USD.
 */
using System;

namespace Services.MODEL.Reports
{
    /// <summary>
    /// 视图 V_PayforByInfoFollow：应付账款
    /// </summary>
    public class V_PayforByInfoFollow
    {
        public DateTime payDate { get; set; }
        public decimal payRMB { get; set; }
        public decimal payedRMB { get; set; }
        public decimal payHKD { get; set; }
        public decimal payedHKD { get; set; }
        public decimal payUSD { get; set; }
        public decimal payedUSD { get; set; }
        public decimal rateHKD { get; set; }
        public decimal rateUSD { get; set; }
    }
}
