using System;
using System.Data;
using DAL;
using Services.DAL;

namespace Example
{
    /// <summary>
    /// The service layer's part: calls a few jobs of Services.DAL and prints what comes back.
    /// Needs the SQL Server stand-in on 127.0.0.1,14330 (see README.md).
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // maintain cost items: add one (once), then list them back
            if (!DAL_TB_BaseCostItemInfo.Exists("F01"))
            {
                DataTable item = new DataTable("TB_BaseCostItemInfo");
                foreach (string c in new[] { "CostCode", "CostName", "CostTypeName", "CostType", "CostActType", "CostCcyCode", "CostClass" })
                    item.Columns.Add(c);
                item.Rows.Add("F01", "Road toll", "Other fees", "3", "AP", "RMB", "TRUCK");
                DataSet ds = new DataSet();
                ds.Tables.Add(item);
                DAL_TB_BaseCostItemInfo.Add(ds);
            }
            foreach (DataRow r in DAL_TB_BaseCostItemInfo.GetList("").Tables[0].Rows)
                Console.WriteLine("cost item {0}: {1}, {2} {3}", r["CostCode"], r["CostName"], r["CostActType"], r["CostCcyCode"]);

            // issue document numbers: a dispatch order of Shanghai, a waybill
            Console.WriteLine("dispatch order number: " + CommonClass.GetSeqNoWithoutTrans("SHA"));
            Console.WriteLine("waybill number: " + CommonClass.GetSeqNoWithoutTrans("2826"));

            // bulk-import the warehouses (once), then look one up by its code
            if (CommonClass.getStockNameFrmCode("SHWH") == "")
            {
                DataTable wh = new DataTable("TB_BaseWareHouseInfo");
                wh.Columns.Add("STK_CODE");
                wh.Columns.Add("STK_DESC");
                wh.Rows.Add("SHWH", "Shanghai warehouse");
                wh.Rows.Add("HKWH", "Hong Kong warehouse");
                new CommonClass().ImportData(wh);
            }
            Console.WriteLine("warehouse SHWH: " + CommonClass.getStockNameFrmCode("SHWH"));
        }
    }
}
