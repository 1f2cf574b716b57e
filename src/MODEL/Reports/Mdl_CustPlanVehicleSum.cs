/*
 * Booking statistics for one business area, laid out as fixed columns. There is one column for
 * each of the first four dates of dateTile and one overflow column, each split by kind T or C for
 * booked and arrived vehicles. addSums picks its target property by building the property name and
 * setting it through reflection, so the property names below must keep their exact spelling.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Services.MODEL.Reports
{
    /// <summary>
    /// 按业务区域汇总的订车统计，列 1-4 为 dateTile 的前四个日期，o 为其后的日期
    /// </summary>
    public class Mdl_CustPlanVehicleSum
    {
        public string bussinArea { get; set; }
        public string[] dateTile { get; set; }
        public List<Mdl_CustPlanVehicleDtl> dtlList { get; set; }
        public int bgSums { get; set; }
        public int arrSums { get; set; }

        public int bgsumT1 { get; set; }
        public int bgsumT2 { get; set; }
        public int bgsumT3 { get; set; }
        public int bgsumT4 { get; set; }
        public int bgsumTo { get; set; }
        public int bgsumC1 { get; set; }
        public int bgsumC2 { get; set; }
        public int bgsumC3 { get; set; }
        public int bgsumC4 { get; set; }
        public int bgsumCo { get; set; }
        public int arrSumT1 { get; set; }
        public int arrSumT2 { get; set; }
        public int arrSumT3 { get; set; }
        public int arrSumT4 { get; set; }
        public int arrSumTo { get; set; }
        public int arrSumC1 { get; set; }
        public int arrSumC2 { get; set; }
        public int arrSumC3 { get; set; }
        public int arrSumC4 { get; set; }
        public int arrSumCo { get; set; }

        public Mdl_CustPlanVehicleSum()
        {
            dtlList = new List<Mdl_CustPlanVehicleDtl>();
        }

        /// <summary>
        /// 累加一个日期的数量
        /// </summary>
        /// <param name="date">日期，在 dateTile 中的位置决定列</param>
        /// <param name="kind">T、C：订车；aT、aC：到车</param>
        /// <param name="value">数量</param>
        public void addSums(string date, string kind, int value)
        {
            // A null dateTile, or a date not found in it, gives -1, which lands in the overflow
            // column.
            int i = null == dateTile ? -1 : Array.IndexOf(dateTile, date);
            bool arrive = kind.StartsWith("a");
            // Example: with dateTile {d1..d5}, addSums("d2","aC",5) builds arrSumC2 and adds 5 to
            // it and to arrSums, while addSums("d5","T",3) builds bgsumTo. A kind ending in
            // anything other than T or C names no property, so GetProperty returns null.
            string name = (arrive ? "arrSum" : "bgsum") + kind.Substring(kind.Length - 1) + (i >= 0 && i < 4 ? (i + 1).ToString() : "o");
            PropertyInfo p = GetType().GetProperty(name);
            p.SetValue(this, (int)p.GetValue(this, null) + value, null);
            if (arrive) arrSums += value; else bgSums += value;
        }
    }
}
