/*
 * Drives the dispatch-order (DP) operations of DAL_TB_TransTruckInfo: creating, editing and
 * deleting an order built from a booking, bulk creation from an uploaded JSON sheet, and splitting
 * one order in two. Bookings are seeded directly into TB_CustPlan_TruckInfo and
 * TB_CustPlan_TruckDetail. Each test then reads back the order tables and the booking's link and
 * balance columns. Each call returns an object whose IsOK tells success and whose Message holds
 * either the order number or the reason for refusal.
 */
using System;
using System.Data;
using DBUtility;
using Services.DAL.Truck;
using Services.MODEL.Truck;
using Xunit;
using static Services.DAL.Tests.StandIn;

// Standard dispatch orders (DP), bulk creation from a sheet, split.
[Collection("db")]
public class DispatchOrderTests
{
    public DispatchOrderTests(Services.DAL.Tests.StandIn db) { db.Use("DispatchOrderTests"); }

    /// <summary>
    /// Seeds a booking header in status N with one detail per waybill, each of 10 pieces and weight
    /// 500, not yet dispatched.
    /// </summary>
    static void Seed(string tc, string optType, string begin, params string[] wbs)
    {
        DbHelper.ExecuteSql(string.Format("INSERT INTO TB_CustPlan_TruckInfo (TC_NO, TC_Date, TC_OPT_TYPE, TC_STATUS, TC_OUT_STOCK, TC_IN_STOCK, TC_BeginName, TC_EndName) "
            + "VALUES ('{0}', '2024-06-12', '{1}', 'N', 'SHWH-上海软通仓', 'HKWH-香港软通仓', '{2}', 'HKG-香港')", tc, optType, begin));
        foreach (string wb in wbs)
            DbHelper.ExecuteSql(string.Format("INSERT INTO TB_CustPlan_TruckDetail (TC_NO, TC_WB_NO, TC_IN_STOCK, TC_DestCity_Name, TC_PCS, TC_WT, PC_STATUS) "
                + "VALUES ('{0}', '{1}', 'SHWH-上海软通仓', 'HKG-香港', 10, 500, 'N')", tc, wb));
    }

    /// <summary>
    /// Holds one order header with a single 50 HKD cost line, the booked waybill and its booking
    /// row. An empty pcNo is passed when inserting.
    /// </summary>
    static DataSetTB_TransTruckInfo Order(string pcNo, string tc, string wb, decimal amt)
    {
        var ds = new DataSetTB_TransTruckInfo();
        Table(ds, "TB_TransTruckInfo", "PC_NO,PC_OPT_TYPE,PC_DATE,PC_BeginName,PC_EndName,PC_IN_STOCK,PC_CAR_NO,PC_CARTYPE,PC_TruckOperator,PC_AMT,PC_AMT_CCY,Recorder",
            pcNo, "PS", new DateTime(2024, 6, 12), "SHA-上海市", "SHA-上海市", "SHWH-上海软通仓", "沪A12345", "5T", "张三", amt, "RMB", "tester");
        Table(ds, "V_TB_CustPlan_TruckInfo_AndDtl", "TC_NO,TC_WB_NO,TC_IN_STOCK", tc, wb, "SHWH-上海软通仓");
        Table(ds, "TB_TransTruck_Cost", "PC_NO,COST_Name,COST_Type,COST_AMT,COST_CCY", pcNo, "过路费", "3", 50m, "HKD");
        Table(ds, "TB_CustPlan_TruckInfo", "TC_NO", tc);
        return ds;
    }

    [Fact]
    public void IssueEditAndDeleteStandardOrder()
    {
        Seed("TC240612001", "PS", "SHA-上海市", "9000-1234");
        // The expected 845 is 800 plus the 50 HKD cost times 0.9.
        DbHelper.ExecuteSql("INSERT INTO T_baseBalanceExchange_Rate VALUES ('2024-06', N'人民币', N'港币', 0.9)");

        var rvc = DAL_TB_TransTruckInfo.InsertByEntity_DP(Order("", "TC240612001", "9000-1234", 800m));
        Assert.True(rvc.IsOK, rvc.Message);
        string pcNo = rvc.Message;
        Assert.Equal("SHA" + DateTime.Now.ToString("yyMMdd") + "001", pcNo);
        Assert.Equal(845m, One("SELECT PC_TOTAL_AMT_RMB FROM TB_TransTruckInfo WHERE PC_NO='" + pcNo + "'"));
        Assert.Equal("10|500.000|SHWH-上海软通仓", One("SELECT CONVERT(VARCHAR(10),PC_PCS)+'|'+CONVERT(VARCHAR(20),PC_WT)+'|'+PC_IN_STOCK FROM TB_TransTruckDet WHERE PC_NO='" + pcNo + "' AND TC_NO='TC240612001' AND PC_WB_NO='9000-1234'"));
        // The booking is linked to the new number, header and detail are flagged Y, and all 10
        // pieces are taken, leaving a balance of 0.
        Assert.Equal(pcNo + "|Y|Y|0", One("SELECT m.TC_PC_NO+'|'+m.TC_STATUS+'|'+d.PC_STATUS+'|'+CONVERT(VARCHAR(10),d.TC_Bal_PCS) FROM TB_CustPlan_TruckInfo m JOIN TB_CustPlan_TruckDetail d ON d.TC_NO=m.TC_NO WHERE m.TC_NO='TC240612001'"));

        // A booking that is already dispatched is refused, with its TC number in the message. An
        // empty DataSet gets a message from insert but makes update throw.
        var again = DAL_TB_TransTruckInfo.InsertByEntity_DP(Order("", "TC240612001", "9000-1234", 800m));
        Assert.False(again.IsOK);
        Assert.Equal("派车失败，订车单号已做派车：TC240612001", again.Message);
        Assert.Equal("数据集为空。", DAL_TB_TransTruckInfo.InsertByEntity_DP(new DataSet()).Message);
        Assert.Throws<Exception>(() => DAL_TB_TransTruckInfo.UpdateByEntity_DP(new DataSet()));

        rvc = DAL_TB_TransTruckInfo.UpdateByEntity_DP(Order(pcNo, "TC240612001", "9000-1234", 900m));
        Assert.True(rvc.IsOK, rvc.Message);
        // Update replaces rather than appends: the total is 900 + 45, and detail and cost still
        // hold one row each.
        Assert.Equal(945m, One("SELECT PC_TOTAL_AMT_RMB FROM TB_TransTruckInfo WHERE PC_NO='" + pcNo + "'"));
        Assert.Equal(1, One("SELECT COUNT(*) FROM TB_TransTruckDet WHERE PC_NO='" + pcNo + "'"));
        Assert.Equal(1, One("SELECT COUNT(*) FROM TB_TransTruck_Cost WHERE PC_NO='" + pcNo + "'"));

        Assert.True(DAL_TB_TransTruckInfo.DeleteByEntity_DP(pcNo).IsOK);
        Assert.Equal(0, One("SELECT COUNT(*) FROM TB_TransTruckInfo WHERE PC_NO='" + pcNo + "'"));
        Assert.Equal(0, One("SELECT (SELECT COUNT(*) FROM TB_TransTruckDet WHERE PC_NO='" + pcNo + "')+(SELECT COUNT(*) FROM TB_TransTruck_Cost WHERE PC_NO='" + pcNo + "')"));
        // Delete returns the booking to N with its dispatch number emptied.
        Assert.Equal("|N|N", One("SELECT m.TC_PC_NO+'|'+m.TC_STATUS+'|'+d.PC_STATUS FROM TB_CustPlan_TruckInfo m JOIN TB_CustPlan_TruckDetail d ON d.TC_NO=m.TC_NO WHERE m.TC_NO='TC240612001'"));
    }

    /// <summary>
    /// Doubled braces are literal for string.Format: {0} is the plate and {1} fills the WbList
    /// object.
    /// </summary>
    const string Sheet = "[{{\"No\":1,\"TpType\":\"提货\",\"CarNo\":\"{0}\",\"WbList\":{{{1}}},\"_Date\":\"2024-06-12T09:00:00\","
        + "\"TransFee\":800,\"Recorder\":\"tester\",\"OptCode\":\"SHA\",\"Remark\":\"test\"}}]";

    static string Upload(string car, params string[] wbs)
    {
        // For 9000-2001 and 9000-2002 the join gives "9000-2001":"","9000-2002":"", an object
        // keyed by waybill with empty values.
        return DAL_TB_TransTruckInfo.InsertDP_ForBach(string.Format(Sheet, car, "\"" + string.Join("\":\"\",\"", wbs) + "\":\"\"")).Message;
    }

    [Fact]
    public void CreateOrdersFromUploadedSheet()
    {
        DbHelper.ExecuteSql("INSERT INTO T_TransVehicle_Info (Landmass_Mark, Company_Code, Company_Name, Vehicle_Type, Driver_Name, Driver_Phone) "
            + "VALUES ('沪A12345', 'V001', '上海某运输', '5T', '王五', '13800000000'), ('沪B2', 'V1', 'a', '5T', 'b', '1'), ('沪B2', 'V2', 'a', '5T', 'b', '1')");
        Seed("TC240612002", "PS", "SZX-深圳市", "9000-2001", "9000-2002");
        // 9000-2003 is booked only under type DS and is reported as not found. 9000-2004 sits in
        // two PS bookings and is reported as ambiguous.
        Seed("TC240612003", "DS", "SZX-深圳市", "9000-2003");
        Seed("TC240612004", "PS", "SZX-深圳市", "9000-2004");
        Seed("TC240612005", "PS", "SZX-深圳市", "9000-2004");

        Assert.Equal("没有资料。", DAL_TB_TransTruckInfo.InsertDP_ForBach("[]").Message);
        Assert.Equal("车牌沪A99999填写错误。", Upload("沪A99999", "9000-2001"));
        Assert.Equal("车牌沪B2填写错误。", Upload("沪B2", "9000-2001"));
        Assert.Equal("运单9000-2003未找到订车记录。", Upload("沪A12345", "9000-2001", "9000-2003"));
        Assert.Equal("运单9000-2004找到多个订车记录。", Upload("沪A12345", "9000-2004"));
        // None of the refused uploads left an order behind, even the one whose first waybill was
        // valid.
        Assert.Equal(0, One("SELECT COUNT(*) FROM TB_TransTruckInfo WHERE PC_NO LIKE 'SZX%'"));

        string pcNo = Upload("沪A12345", "9000-2001", "9000-2002");
        // The prefix follows the booking's begin city SZX, not the sheet's OptCode SHA.
        Assert.Equal("SZX" + DateTime.Now.ToString("yyMMdd") + "001", pcNo);
        Assert.Equal("3|临时价格|由批量上传生成。test|V001|王五|RMB|800.00", One("SELECT PC_STATUS+'|'+PC_PriceType+'|'+PC_RMK+'|'+PC_VENCODE+'|'+PC_SJ_NAME+'|'+PC_AMT_CCY+'|'+CONVERT(VARCHAR(20),PC_TOTAL_AMT_RMB) FROM TB_TransTruckInfo WHERE PC_NO='" + pcNo + "'"));
        Assert.Equal(2, One("SELECT COUNT(*) FROM TB_TransTruckDet WHERE PC_NO='" + pcNo + "' AND TC_NO='TC240612002' AND PC_PCS=10"));
        Assert.Equal(pcNo + "|Y", One("SELECT TC_PC_NO+'|'+TC_STATUS FROM TB_CustPlan_TruckInfo WHERE TC_NO='TC240612002'"));
    }

    /// <summary>
    /// Loads the stored lines of the order and its splits and moves them onto pcNo. Only selectedWb
    /// is marked Selected, the line the split calls act on.
    /// </summary>
    static void Lines(DataSetTB_TransTruckInfo ds, string pcNo, string selectedWb)
    {
        ds.TB_TransTruckDet.Merge(DbHelper.Query("SELECT * FROM TB_TransTruckDet WHERE PC_NO LIKE 'SHA240612001%'", "TB_TransTruckDet").Tables[0]);
        foreach (DataRow r in ds.TB_TransTruckDet.Rows)
        {
            r["PC_NO"] = pcNo;
            r["Selected"] = r["PC_WB_NO"].Equals(selectedWb);
        }
    }

    [Fact]
    public void SplitOrderInTwo()
    {
        DbHelper.ExecuteSql("INSERT INTO TB_TransTruckInfo (PC_NO, PC_OPT_TYPE, PC_STATUS, PC_CAR_NO) VALUES ('SHA240612001', 'PS', '1', '沪A12345')");
        DbHelper.ExecuteSql("INSERT INTO TB_TransTruckDet (PC_NO, TC_NO, PC_WB_NO, PC_PCS) VALUES ('SHA240612001', 'TC1', '9000-1234', 4), ('SHA240612001', 'TC1', '9000-1235', 6)");
        DbHelper.ExecuteSql("INSERT INTO TB_CustPlan_TruckDetail (TC_NO, TC_WB_NO, TC_PCS) VALUES ('TC1', '9000-1234', 4), ('TC1', '9000-1235', 6)");
        var ds = new DataSetTB_TransTruckInfo();
        ds.TB_TransTruckInfo.Merge(DbHelper.Query("SELECT * FROM TB_TransTruckInfo WHERE PC_NO='SHA240612001'", "TB_TransTruckInfo").Tables[0]);
        Lines(ds, "SHA240612001", "9000-1235");
        // TB_TransTruckDet_O holds the lines that stay on the original order. A DataTable can
        // belong to only one DataSet, so it is removed from Query's result first.
        DataTable stay = DbHelper.Query("SELECT * FROM TB_TransTruckDet WHERE PC_WB_NO='9000-1234'", "TB_TransTruckDet_O").Tables[0];
        stay.DataSet.Tables.Remove(stay);
        ds.Tables.Add(stay);

        var rvc = DAL_TB_TransTruckInfo.InsertByEntity_DP_Split(ds);
        Assert.True(rvc.IsOK, rvc.Message);
        Assert.Equal("SHA240612001-1", rvc.Message);
        // FOR XML PATH('') concatenates the rows: 9000-1234 stays on the original and 9000-1235
        // moves to the -1 order.
        Assert.Equal("SHA240612001:9000-1234,SHA240612001-1:9000-1235,", One("SELECT (SELECT PC_NO+':'+PC_WB_NO+',' FROM TB_TransTruckDet WHERE PC_NO LIKE 'SHA240612001%' ORDER BY PC_NO FOR XML PATH(''))"));
        Assert.Equal("SHA240612001", One("SELECT PC_Next_NO FROM TB_TransTruckInfo WHERE PC_NO='SHA240612001-1'"));
        // Both booking lines still have a balance of 0 after the split.
        Assert.Equal("0,0,", One("SELECT (SELECT CONVERT(VARCHAR(10),TC_Bal_PCS)+',' FROM TB_CustPlan_TruckDetail WHERE TC_NO='TC1' ORDER BY TC_WB_NO FOR XML PATH(''))"));

        ds = new DataSetTB_TransTruckInfo();
        ds.TB_TransTruckInfo.Merge(DbHelper.Query("SELECT * FROM TB_TransTruckInfo WHERE PC_NO='SHA240612001-1'", "TB_TransTruckInfo").Tables[0]);
        ds.TB_TransTruckInfo.Rows[0]["PC_CAR_NO"] = "沪C33333";
        Lines(ds, "SHA240612001-1", "9000-1235");
        rvc = DAL_TB_TransTruckInfo.UpdateByEntity_DP_Split(ds);
        Assert.True(rvc.IsOK, rvc.Message);
        // The plate change is saved, and the split order still holds only 9000-1235 with its 6
        // pieces.
        Assert.Equal("沪C33333|9000-1235|6", One("SELECT t.PC_CAR_NO+'|'+(SELECT d.PC_WB_NO+'|'+CONVERT(VARCHAR(10),d.PC_PCS) FROM TB_TransTruckDet d WHERE d.PC_NO=t.PC_NO) FROM TB_TransTruckInfo t WHERE t.PC_NO='SHA240612001-1'"));
    }
}
