/*
 * Receivables row holding the amount due with its payment term, the amount received, and the
 * currency type with its rate.
 */
using System;

namespace Services.MODEL.Reports
{
    /// <summary>
    /// 视图 V_ReceivableByInfoFollow：应收账款
    /// </summary>
    public class V_ReceivableByInfoFollow
    {
        public DateTime TermOfPayment { get; set; }
        public decimal AmountReceivable { get; set; }
        public decimal ReceivedMoney { get; set; }
        public decimal rate { get; set; }
        public string CurrencyType { get; set; }
    }
}
