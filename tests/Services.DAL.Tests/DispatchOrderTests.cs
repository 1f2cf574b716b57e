using System;
using System.Data;
using DBUtility;
using Services.DAL.Truck;
using Services.MODEL.Truck;
using Xunit;

// Issue 5: standard dispatch orders (DP), bulk creation from a sheet, split.
[Collection("db")]
public class DispatchOrderTests
{
    public DispatchOrderTests(Services.DAL.Tests.StandIn db) { db.Use("DispatchOrderTests"); }

    static void Seed(string tc, string optType, params string[] wbs)
    {
        DbHelper.ExecuteSql(string.Format("INSERT INTO TB_CustPlan_TruckInfo (TC_NO, TC_Date, TC_OPT_TYPE, TC_STATUS, TC_OUT_STOCK, TC_IN_STOCK, TC_BeginName, TC_EndName) "
            + "VALUES ('{0}', '2024-06-12', '{1}', 'N', 'SHWH-上海软通仓', 'HKWH-香港软通仓', 'SHA-上海市', 'HKG-香港')", tc, optType));
        foreach (string wb in wbs)
            DbHelper.ExecuteSql(string.Format("INSERT INTO TB_CustPlan_TruckDetail (TC_NO, TC_WB_NO, TC_IN_STOCK, TC_DestCity_Name, TC_PCS, TC_WT, PC_STATUS) "
                + "VALUES ('{0}', '{1}', 'SHWH-上海软通仓', 'HKG-香港', 10, 500, 'N')", tc, wb));
    }

    static object One(string sql)
    {
        return DbHelper.GetSingle(sql);
    }

    static DataSetTB_TransTruckInfo Order(string pcNo, string tc, string wb, decimal amt)
    {
        var ds = new DataSetTB_TransTruckInfo();
        DataRow m = ds.TB_TransTruckInfo.NewRow();
        m["PC_NO"] = pcNo; m["PC_OPT_TYPE"] = "PS"; m["PC_DATE"] = new DateTime(2024, 6, 12);
        m["PC_BeginName"] = "SHA-上海市"; m["PC_EndName"] = "SHA-上海市"; m["PC_IN_STOCK"] = "SHWH-上海软通仓";
        m["PC_CAR_NO"] = "沪A12345"; m["PC_CARTYPE"] = "5T"; m["PC_TruckOperator"] = "张三";
        m["PC_AMT"] = amt; m["PC_AMT_CCY"] = "RMB"; m["Recorder"] = "tester";
        ds.TB_TransTruckInfo.Rows.Add(m);
        DataRow v = ds.V_TB_CustPlan_TruckInfo_AndDtl.NewRow();
        v["TC_NO"] = tc; v["TC_WB_NO"] = wb; v["TC_IN_STOCK"] = "SHWH-上海软通仓";
        ds.V_TB_CustPlan_TruckInfo_AndDtl.Rows.Add(v);
        DataRow c = ds.TB_TransTruck_Cost.NewRow();
        c["PC_NO"] = pcNo; c["COST_Name"] = "过路费"; c["COST_Type"] = "3"; c["COST_AMT"] = 50m; c["COST_CCY"] = "HKD";
        ds.TB_TransTruck_Cost.Rows.Add(c);
        DataRow t = ds.TB_CustPlan_TruckInfo.NewRow();
        t["TC_NO"] = tc;
        ds.TB_CustPlan_TruckInfo.Rows.Add(t);
        return ds;
    }

    [Fact]
    public void IssueEditAndDeleteStandardOrder()
    {
        Seed("TC240612001", "PS", "9000-1234");
        DbHelper.ExecuteSql("INSERT INTO T_baseBalanceExchange_Rate VALUES ('2024-06', N'人民币', N'港币', 0.9)");

        var rvc = DAL_TB_TransTruckInfo.InsertByEntity_DP(Order("", "TC240612001", "9000-1234", 800m));
        Assert.True(rvc.IsOK, rvc.Message);
        string pcNo = rvc.Message;
        Assert.Equal("SHA" + DateTime.Now.ToString("yyMMdd") + "001", pcNo);
        Assert.Equal(845m, One("SELECT PC_TOTAL_AMT_RMB FROM TB_TransTruckInfo WHERE PC_NO='" + pcNo + "'"));
        Assert.Equal("10|500.000|SHWH-上海软通仓", One("SELECT CONVERT(VARCHAR(10),PC_PCS)+'|'+CONVERT(VARCHAR(20),PC_WT)+'|'+PC_IN_STOCK FROM TB_TransTruckDet WHERE PC_NO='" + pcNo + "' AND TC_NO='TC240612001' AND PC_WB_NO='9000-1234'"));
        Assert.Equal(pcNo + "|Y|Y|0", One("SELECT m.TC_PC_NO+'|'+m.TC_STATUS+'|'+d.PC_STATUS+'|'+CONVERT(VARCHAR(10),d.TC_Bal_PCS) FROM TB_CustPlan_TruckInfo m JOIN TB_CustPlan_TruckDetail d ON d.TC_NO=m.TC_NO"));

        var again = DAL_TB_TransTruckInfo.InsertByEntity_DP(Order("", "TC240612001", "9000-1234", 800m));
        Assert.False(again.IsOK);
        Assert.Equal("派车失败，订车单号已做派车：TC240612001", again.Message);
        Assert.Equal("数据集为空。", DAL_TB_TransTruckInfo.InsertByEntity_DP(new DataSet()).Message);
        Assert.Throws<Exception>(() => DAL_TB_TransTruckInfo.UpdateByEntity_DP(new DataSet()));

        rvc = DAL_TB_TransTruckInfo.UpdateByEntity_DP(Order(pcNo, "TC240612001", "9000-1234", 900m));
        Assert.True(rvc.IsOK, rvc.Message);
        Assert.Equal(945m, One("SELECT PC_TOTAL_AMT_RMB FROM TB_TransTruckInfo WHERE PC_NO='" + pcNo + "'"));
        Assert.Equal(1, One("SELECT COUNT(*) FROM TB_TransTruckDet WHERE PC_NO='" + pcNo + "'"));
        Assert.Equal(1, One("SELECT COUNT(*) FROM TB_TransTruck_Cost WHERE PC_NO='" + pcNo + "'"));

        Assert.True(DAL_TB_TransTruckInfo.DeleteByEntity_DP(pcNo).IsOK);
        Assert.Equal(0, One("SELECT COUNT(*) FROM TB_TransTruckInfo") );
        Assert.Equal(0, One("SELECT (SELECT COUNT(*) FROM TB_TransTruckDet)+(SELECT COUNT(*) FROM TB_TransTruck_Cost)"));
        Assert.Equal("|N|N", One("SELECT m.TC_PC_NO+'|'+m.TC_STATUS+'|'+d.PC_STATUS FROM TB_CustPlan_TruckInfo m JOIN TB_CustPlan_TruckDetail d ON d.TC_NO=m.TC_NO"));
    }
}
