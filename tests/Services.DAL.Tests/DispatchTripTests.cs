/*
 * Tests the rest of the dispatch-order operations: departure and arrival times that drive order
 * status, chaining a next leg, adding planned goods to an order, turning a quoted order into pick
 * and delivery plans and back, freight and extra costs, and single-field setters. It also covers
 * the plain row operations of DAL_TB_TransTruck_Cost and DAL_TB_TransTruckDet. The constructor
 * empties the seven tables these tests touch, so each test starts with no orders. Pc seeds an
 * order header dated 2024-06-12 with 800 RMB freight, which the cost assertions build on.
 */
using System;
using System.Data;
using DBUtility;
using Services.DAL.Pay;
using Services.DAL.Truck;
using Services.MODEL.OrderBill;
using Services.MODEL.Truck;
using Xunit;
using static Services.DAL.Tests.StandIn;

// Trip times, next leg, added goods, quote to plan, costs, single fields and raw rows.
[Collection("db")]
public class DispatchTripTests
{
    public DispatchTripTests(Services.DAL.Tests.StandIn db)
    {
        db.Use("DispatchTripTests");
        // Runs before every test, because xUnit creates a new instance per test.
        foreach (string t in "TB_TransTruckInfo,TB_TransTruckDet,TB_TransTruck_Cost,TB_CustPlan_TruckInfo,TB_CustPlan_TruckDetail,TB_CustBookingInfo,TB_CustBookingDetail".Split(','))
            DbHelper.ExecuteSql("DELETE FROM " + t);
    }

    const string P = "SHA240612001";

    static void Pc(string pcNo)
    {
        DbHelper.ExecuteSql("INSERT INTO TB_TransTruckInfo (PC_NO, PC_DATE, PC_AMT, PC_AMT_CCY) VALUES ('" + pcNo + "', '2024-06-12', 800, 'RMB')");
    }

    /// <summary>
    /// Empty strings ask SaveStartArrveTime to clear a time.
    /// </summary>
    static DataSet Times(string pcNo, string start, string arrive)
    {
        return Table(new DataSet(), "TB_TransTruckInfo", "PC_NO,PC_StartDateTime,PC_ArriveDateTime", pcNo, start, arrive);
    }

    [Fact]
    public void DepartureArrivalAndAudit()
    {
        Pc(P); Pc("PC-240612001");
        DbHelper.ExecuteSql("INSERT INTO TB_TransTruckDet (PC_NO, TC_NO, PC_WB_NO) VALUES ('" + P + "', 'TC1', '9000-1234'); INSERT INTO TB_CustBookingInfo (BK_WB_NO) VALUES ('9000-1234'); "
            + "INSERT INTO TB_CustBookingDetail (BK_WB_NO, BK_LINENO, BK_ITM_NAME) VALUES ('9000-1234', 1, N'笔记本电脑')");
        string q = "SELECT PC_STATUS+'|'+ISNULL(CONVERT(VARCHAR(16),PC_StartDateTime,120),'')+'|'+ISNULL(CONVERT(VARCHAR(16),PC_ArriveDateTime,120),'') FROM TB_TransTruckInfo WHERE PC_NO='";
        Assert.True(DAL_TB_TransTruckInfo.SaveStartArrveTime(Times(P, "2024-06-12 08:00", "")).IsOK);
        // A start time alone gives status 2; adding the arrival gives 3, and clearing both drops
        // back to 1.
        Assert.Equal("2|2024-06-12 08:00|", One(q + P + "'"));
        DAL_TB_TransTruckInfo.SaveStartArrveTime(Times(P, "2024-06-12 08:00", "2024-06-12 15:30"));
        Assert.Equal("3|2024-06-12 08:00|2024-06-12 15:30", One(q + P + "'"));
        DAL_TB_TransTruckInfo.SaveStartArrveTime(Times(P, "", ""));
        Assert.Equal("1||", One(q + P + "'"));
        DAL_TB_TransTruckInfo.SaveStartArrveTime(Times("PC-240612001", "2024-06-12 08:00", ""));
        // The same start time on the second order, which has no lines, gives status 9 instead.
        Assert.Equal("9|2024-06-12 08:00|", One(q + "PC-240612001'"));
        // This method returns a failed result with the message rather than throwing.
        Assert.Equal("DataSet is null,SaveStartArrveTime", DAL_TB_TransTruckInfo.SaveStartArrveTime(new DataSet()).Message);

        // Returns the booking header and detail for the order's waybills and, as the next check
        // shows, sets the order to status 3.
        DataSet bk = DAL_TB_TransTruckInfo.AuditDispchingBooking(P);
        Assert.Equal("9000-1234", bk.Tables["TB_CustBookingInfo"].Rows[0]["BK_WB_NO"]);
        Assert.Equal("笔记本电脑", bk.Tables["TB_CustBookingDetail"].Rows[0]["BK_ITM_NAME"]);
        Assert.Equal("3||", One(q + P + "'"));
        // An order without lines yields null.
        Assert.Null(DAL_TB_TransTruckInfo.AuditDispchingBooking("PC-240612001"));
    }

    [Fact]
    public void NextLegTakesTheNewNumber()
    {
        Pc("SHA240611005");
        DataSet ds = new DataSet();
        Table(ds, "TB_TransTruckInfo", "PC_NO,PC_Next_NO,PC_AMT,PC_AMT_CCY", P, "SHA240611005", 500m, "RMB");
        Table(ds, "TB_TransTruckDet", "PC_NO,TC_NO,PC_WB_NO,PC_PCS", P, "TC240612001", "9000-1234", 10);
        // The next leg is stored under P plus "-1", with its total RMB taken from PC_AMT (500) and
        // its line copied under the new number.
        Assert.True(DAL_TB_TransTruckInfo.AddByEntity_NextRailWay(ds).IsOK);
        Assert.Equal("SHA240612001-1|500.00|9000-1234", One("SELECT t.PC_NO+'|'+CONVERT(VARCHAR(20),t.PC_TOTAL_AMT_RMB)+'|'+d.PC_WB_NO FROM TB_TransTruckInfo t JOIN TB_TransTruckDet d ON d.PC_NO=t.PC_NO"));
        // The previous leg gets the new number in PC_Next_NO, which links the two legs.
        Assert.Equal("SHA240612001-1", One("SELECT PC_Next_NO FROM TB_TransTruckInfo WHERE PC_NO='SHA240611005'"));

        ds.Tables["TB_TransTruckInfo"].Rows[0]["PC_Next_NO"] = "";
        // An empty previous number is rejected with the expected message.
        Assert.Equal("前程单号错误", DAL_TB_TransTruckInfo.AddByEntity_NextRailWay(ds).Message);
    }

    [Fact]
    public void AddGoodsToOrder()
    {
        Pc(P);
        // An open plan line of 10 pieces that is not on any order yet.
        DbHelper.ExecuteSql("INSERT INTO TB_CustPlan_TruckDetail (TC_NO, TC_WB_NO, TC_PCS, TC_WT, PC_STATUS) VALUES ('TC240612005', '9000-1240', 10, 500, 'N')");
        var ds = new DataSetTB_TransTruckInfo();
        Table(ds, "TB_TransTruckInfo", "PC_NO,PC_IN_STOCK", P, "SHWH-上海软通仓");
        Table(ds, "TB_CustPlan_TruckDetail", "TC_NO,TC_WB_NO", "TC240612005", "9000-1240");
        Assert.True(DAL_TB_TransTruckInfo.ScheduleTruck_Dtl_AddGoods(ds).IsOK);
        // The order line takes all 10 pieces and the header's in-stock code; the plan line closes
        // (Y, balance 0) and the order is flagged PC_RETURN_AddGood = Y.
        Assert.Equal("10|SHWH-上海软通仓|Y|0|Y", One("SELECT CONVERT(VARCHAR(10),d.PC_PCS)+'|'+d.PC_IN_STOCK+'|'+t.PC_STATUS+'|'+CONVERT(VARCHAR(10),t.TC_Bal_PCS)+'|'+p.PC_RETURN_AddGood "
            + "FROM TB_TransTruckDet d JOIN TB_CustPlan_TruckDetail t ON t.TC_NO=d.TC_NO AND t.TC_WB_NO=d.PC_WB_NO JOIN TB_TransTruckInfo p ON p.PC_NO=d.PC_NO"));
        Assert.Equal("DataSet is null.", Assert.Throws<Exception>(() => DAL_TB_TransTruckInfo.ScheduleTruck_Dtl_AddGoods(new DataSet())).Message);
    }

    [Fact]
    public void QuoteToPlanAndBack()
    {
        Pc("SHA240612009");
        DbHelper.ExecuteSql("INSERT INTO TB_CustBookingInfo (BK_WB_NO, BK_INSTOCK_CODE, BK_EndCity_Name) VALUES ('9000-1234', 'HNWH-深圳仓', 'SZX-深圳市'); "
            + "INSERT INTO TB_CustBookingDetail (BK_WB_NO, BK_LINENO, BK_RPT_PCS) VALUES ('9000-1234', 1, 10)");
        var ds = new DataSet_CustPlan_Lable();
        Table(ds, "TB_TransTruckInfo", "PC_NO,PC_OPT_TYPE,PC_OUT_STOCK,PC_BeginName,PC_EndName", "SHA240612009", "TS", "", "SHA-上海市", "SZX-深圳市");
        Table(ds, "TB_CustPlan_TruckInfo", "TC_NO,TC_TYPE,TC_IN_STOCK,TC_BeginName", "TC240612009", "TZ-整拼", "SHWH-上海软通仓", "SHA-上海市");
        // The conversion needs exactly one booking row and fails before writing anything.
        Assert.Equal("TB_CustBookingInfo.Rows.Count !=1", DAL_TB_TransTruckInfo.TransTpType(ds).Message);
        Table(ds, "TB_CustBookingInfo", "BK_WB_NO", "9000-1234");

        var rvc = DAL_TB_TransTruckInfo.TransTpType(ds);
        Assert.Equal("SHA240612009", rvc.Message);
        DataRow pc = DbHelper.Query("SELECT * FROM TB_TransTruckInfo WHERE PC_NO='SHA240612009'").Tables[0].Rows[0];
        // The quoted order goes to status 6, and its type combines the order's TS with the plan
        // template's type text.
        Assert.Equal("6|TS|TS-整车(整拼)", pc["PC_STATUS"] + "|" + pc["PC_OPT_TYPE"] + "|" + pc["PC_TYPE"]);
        // A pick order is created (PC_Pick_NO) carrying the same next-plan number and 10 pieces
        // from BK_RPT_PCS.
        Assert.Equal("本地提派|" + pc["PC_Next_NO"] + "|10", One("SELECT p.PC_BussinType+'|'+p.PC_Next_NO+'|'+CONVERT(VARCHAR(10),d.PC_PCS) FROM TB_TransTruckInfo p JOIN TB_TransTruckDet d ON d.PC_NO=p.PC_NO WHERE p.PC_NO='" + pc["PC_Pick_NO"] + "'"));
        // The next plan's out-stock is the template's in-stock, and its line is open with all 10
        // pieces outstanding.
        Assert.Equal("TZ-整拼|SHWH-上海软通仓|N|10", One("SELECT t.TC_TYPE+'|'+t.TC_OUT_STOCK+'|'+d.PC_STATUS+'|'+CONVERT(VARCHAR(10),d.TC_Bal_PCS) FROM TB_CustPlan_TruckInfo t JOIN TB_CustPlan_TruckDetail d ON d.TC_NO=t.TC_NO WHERE t.TC_NO='" + pc["PC_Next_NO"] + "'"));
        Assert.Equal("本地提派|Y|Y", One("SELECT t.TC_BussinType+'|'+t.TC_STATUS+'|'+d.PC_STATUS FROM TB_CustPlan_TruckInfo t JOIN TB_CustPlan_TruckDetail d ON d.TC_NO=t.TC_NO WHERE t.TC_PC_NO='" + pc["PC_Pick_NO"] + "'"));
        // The booking's in-stock becomes the template's warehouse, and both pick and delivery
        // flags are set.
        Assert.Equal("SHWH-上海软通仓|Y|Y", One("SELECT BK_INSTOCK_CODE+'|'+BK_Pick_Flag+'|'+BK_Deli_Flag FROM TB_CustBookingInfo"));

        Assert.True(DAL_TB_TransTruckInfo.ReTransTpType("SHA240612009").IsOK);
        Assert.Equal("0||", One("SELECT PC_STATUS+'|'+PC_Pick_NO+'|'+PC_Next_NO FROM TB_TransTruckInfo WHERE PC_NO='SHA240612009'"));
        // The sum is 0 only when the original header is the one order left and no lines, plans or
        // plan lines remain.
        Assert.Equal(0, One("SELECT (SELECT COUNT(*) FROM TB_TransTruckInfo) - 1 + (SELECT COUNT(*) FROM TB_TransTruckDet) + (SELECT COUNT(*) FROM TB_CustPlan_TruckInfo) + (SELECT COUNT(*) FROM TB_CustPlan_TruckDetail)"));
        // A second reversal is refused because nothing is converted any more.
        Assert.StartsWith("派车单未转计划", DAL_TB_TransTruckInfo.ReTransTpType("SHA240612009").Message);
        Assert.Equal("DataSet is null.", DAL_TB_TransTruckInfo.TransTpType(new DataSet()).Message);
    }

    /// <summary>
    /// Each line is "code,name,type,amount,remark". The amount fills both COST_AMT and COST_AMT_RMB
    /// at rate 1, with recorder "tester".
    /// </summary>
    static DataSetTB_TransTruckInfo Costs(string pcNo, params string[] lines)
    {
        var ds = new DataSetTB_TransTruckInfo();
        Table(ds, "TB_TransTruckInfo", "PC_NO,PC_DATE,PC_AMT,PC_AMT_CCY", pcNo, new DateTime(2024, 6, 12), 800m, "RMB");
        foreach (string l in lines)
        {
            string[] f = l.Split(',');
            Table(ds, "TB_TransTruck_Cost", "PC_NO,COST_CODE,COST_Name,COST_Type,COST_AMT,COST_CCY,COST_Rate,COST_AMT_RMB,COST_RMK,COST_OPT_CODE,Recorder,RecordDate",
                pcNo, f[0], f[1], f[2], decimal.Parse(f[3]), "RMB", 1m, decimal.Parse(f[3]), f[4], "", "tester", new DateTime(2024, 6, 12));
        }
        return ds;
    }

    [Fact]
    public void FreightAndExtraCosts()
    {
        Pc(P);
        // Total RMB, number of cost rows, and the highest Modifier ('-' while none is set).
        string q = "SELECT CONVERT(VARCHAR(20),PC_TOTAL_AMT_RMB)+'|'+CONVERT(VARCHAR(10),(SELECT COUNT(*) FROM TB_TransTruck_Cost))+'|'+(SELECT MAX(ISNULL(Modifier, '-')) FROM TB_TransTruck_Cost) FROM TB_TransTruckInfo";
        var ds = Costs(P, "F01,过路费,3,50,夜间", "F02,装卸费,2,100,现场");
        Assert.Equal(1, DAL_TB_TransTruckInfo.UpdateFreesByEntity(ds));
        // The first save inserts both rows: 800 + 50 + 100 = 950.
        Assert.Equal("950.00|2|-", One(q));
        DAL_TB_TransTruckInfo.UpdateFreesByEntity(ds);
        // Saving the same rows again updates them, so there are still two rows, and it sets
        // Modifier.
        Assert.Equal("950.00|2|tester", One(q));
        ds = Costs(P, "F01,过路费,3,60,夜间");
        ds.ExtendedProperties["COST_Type"] = "2";
        DAL_TB_TransTruckInfo.UpdateFreesByEntity(ds);
        // With COST_Type "2" supplied and only F01 at 60, the total becomes 800 + 60 = 860 and one
        // row remains, so type-2 F02 is gone.
        Assert.Equal("860.00|1|tester", One(q));
        Assert.Equal("DataSet is null.", Assert.Throws<Exception>(() => DAL_TB_TransTruckInfo.UpdateFreesByEntity(new DataSet())).Message);

        ds = Costs(P, "F01,过路费,3,70,夜间", "F02,装卸费,2,100,现场");
        Table(ds, "V_InputDpData", "PC_NO", P);
        Assert.True(DAL_TB_TransTruckInfo.SaveInputDpData(ds).IsOK);
        // PC_Oth_Amt becomes 70, the F01 amount, while PC_Oth_Reason lists both lines as
        // name:amount+currency,remark;.
        Assert.Equal("70.00|过路费:70.00RMB,夜间;装卸费:100.00RMB,现场;|2", One("SELECT CONVERT(VARCHAR(20),PC_Oth_Amt)+'|'+PC_Oth_Reason+'|'+CONVERT(VARCHAR(10),(SELECT COUNT(*) FROM TB_TransTruck_Cost)) FROM TB_TransTruckInfo"));
        Assert.True(DAL_PayForFee.EditTrafficFee(P, 900m).IsOK);
        // EditTrafficFee replaces the freight amount on the header.
        Assert.Equal(900m, One("SELECT PC_AMT FROM TB_TransTruckInfo"));
    }

    [Fact]
    public void CostRowsCrud()
    {
        var ds = Costs(P, "F01,过路费,3,50,");
        DataRow r = ds.TB_TransTruck_Cost.Rows[0];
        // The same DataRow is saved twice with different codes, leaving rows F01 and F02.
        DAL_TB_TransTruck_Cost.Add(ds);
        r["COST_CODE"] = "F02";
        DAL_TB_TransTruck_Cost.AddByProc(ds);
        Assert.True(DAL_TB_TransTruck_Cost.Exists(P));
        string w = " AND PC_NO='" + P + "'";
        Assert.Equal(2, DAL_TB_TransTruck_Cost.GetList(w).Tables[0].Rows.Count);
        // Page 2 with page size 1 returns the second of the two rows.
        Assert.Single(DAL_TB_TransTruck_Cost.GetListByPager(w, 2, 1, "*").Tables[0].Rows);
        r["COST_AMT"] = 70m;
        // Updates match rows by code, so F02 becomes 70 and then F01 becomes 55.
        Assert.True(DAL_TB_TransTruck_Cost.UpdateByProc(ds));
        r["COST_CODE"] = "F01"; r["COST_AMT"] = 55m;
        Assert.True(DAL_TB_TransTruck_Cost.Update(ds));
        Assert.Equal("F01:55.00;F02:70.00;", One("SELECT COST_CODE+':'+CONVERT(VARCHAR(20),COST_AMT)+';' FROM TB_TransTruck_Cost ORDER BY COST_CODE FOR XML PATH('')"));
        DAL_TB_TransTruck_Cost.DeleteByStatus(P);
        // DeleteByStatus only marks rows with BK_STATUS 'D'; they stay in the table.
        Assert.Equal(2, One("SELECT COUNT(*) FROM TB_TransTruck_Cost WHERE BK_STATUS='D'"));
        Assert.True(DAL_TB_TransTruck_Cost.DeleteByProc(P));
        Assert.False(DAL_TB_TransTruck_Cost.Exists(P));
        // Delete reports true even though DeleteByProc has already removed the rows.
        Assert.True(DAL_TB_TransTruck_Cost.Delete(P));

        r["COST_Rate"] = DBNull.Value; r["COST_AMT_RMB"] = DBNull.Value;   // a cost row without rate writes NULL
        DAL_TB_TransTruck_Cost.AddByProc(ds);
        Assert.True(DAL_TB_TransTruck_Cost.UpdateByProc(ds));
        Assert.True(DAL_TB_TransTruck_Cost.Update(ds));
        // Only F01 exists now, and its rate stays NULL through insert and both updates.
        Assert.Equal("F01:55.00:-", One("SELECT COST_CODE+':'+CONVERT(VARCHAR(20),COST_AMT)+':'+ISNULL(CONVERT(VARCHAR(20),COST_Rate),'-') FROM TB_TransTruck_Cost"));
    }

    [Fact]
    public void SingleFieldsAndRawRows()
    {
        Pc(P);
        var ds = new DataSetTB_TransTruckInfo();
        Table(ds, "TB_TransTruckInfo", "PC_NO,PC_ContNo,PC_RETURN_AddGood,PC_OUT_STOCK", P, "CONT1234567", "Y", "SHWH-上海软通仓");
        // SetContNo returns "OK" and writes only the container number; the return flag stays NULL
        // and the amount stays 800.
        Assert.Equal("OK", DAL_TB_TransTruckInfo.SetContNo(ds));
        Assert.Equal("CONT1234567|800.00|-", One("SELECT PC_ContNo+'|'+CONVERT(VARCHAR(20),PC_AMT)+'|'+ISNULL(PC_RETURN_AddGood, '-') FROM TB_TransTruckInfo"));
        DAL_TB_TransTruckInfo.InStock(ds);
        Assert.True(DAL_TB_TransTruckInfo.ChangeOperatTeam(P, "Joe's 调度A组").IsOK);
        // InStock writes the return flag and out-stock code, and the team name keeps its
        // apostrophe and Chinese text.
        Assert.Equal("Y|SHWH-上海软通仓|Joe's 调度A组|800.00", One("SELECT PC_RETURN_AddGood+'|'+PC_OUT_STOCK+'|'+PC_OperatTeam+'|'+CONVERT(VARCHAR(20),PC_AMT) FROM TB_TransTruckInfo"));
        // InStock reports a null DataSet with the same message text as SaveStartArrveTime, and it
        // throws.
        Assert.Equal("DataSet is null,SaveStartArrveTime", Assert.Throws<Exception>(() => DAL_TB_TransTruckInfo.InStock(new DataSet())).Message);
        ds.TB_TransTruckInfo.Rows[0]["PC_NO"] = "SHA240612002";
        DAL_TB_TransTruckInfo.Add(ds);
        Assert.Equal(2, One("SELECT COUNT(*) FROM TB_TransTruckInfo"));
        Assert.True(DAL_TB_TransTruckInfo.Delete("SHA240612002"));
        Assert.Equal(1, One("SELECT COUNT(*) FROM TB_TransTruckInfo"));
        // A key containing an apostrophe must still insert and delete.
        ds.TB_TransTruckInfo.Rows[0]["PC_NO"] = "SHA'0612003";
        DAL_TB_TransTruckInfo.Add(ds);
        Assert.True(DAL_TB_TransTruckInfo.Delete("SHA'0612003"));
        Assert.Equal(1, One("SELECT COUNT(*) FROM TB_TransTruckInfo"));

        Table(ds, "TB_TransTruckDet", "PC_NO,TC_NO,PC_WB_NO,PC_PCS,PC_PLT,PC_CTN,PC_QTY,PC_VOL,PC_VOL_WT,PC_WT,PC_NT,PC_CHG_WT,PC_Value",
            P, "TC1", "9000-1234", 1, 1, 1, 1m, 1m, 1m, 1m, 1m, 1m, 1m);
        DataRow d = ds.TB_TransTruckDet.Rows[0];
        // Two detail rows come from one DataRow saved with different waybills.
        DAL_TB_TransTruckDet.Add(ds);
        d["PC_WB_NO"] = "9000-1235";
        DAL_TB_TransTruckDet.AddByProc(ds);
        Assert.True(DAL_TB_TransTruckDet.Exists(P));
        d["PC_PCS"] = 7;
        Assert.True(DAL_TB_TransTruckDet.Update(ds));
        d["PC_WB_NO"] = "9000-1234"; d["PC_PCS"] = 5;
        // Update and UpdateByProc match rows by waybill, giving 9000-1235 7 pieces and 9000-1234
        // 5.
        Assert.True(DAL_TB_TransTruckDet.UpdateByProc(ds));
        Assert.Equal("9000-1234:5;9000-1235:7;", One("SELECT PC_WB_NO+':'+CONVERT(VARCHAR(10),PC_PCS)+';' FROM TB_TransTruckDet ORDER BY PC_WB_NO FOR XML PATH('')"));
        DAL_TB_TransTruckDet.DeleteByStatus(P);
        // As with costs, DeleteByStatus only marks rows 'D' before DeleteByProc removes them.
        Assert.Equal(2, One("SELECT COUNT(*) FROM TB_TransTruckDet WHERE BK_STATUS='D'"));
        Assert.True(DAL_TB_TransTruckDet.DeleteByProc(P));
        Assert.False(DAL_TB_TransTruckDet.Exists(P));
        Assert.True(DAL_TB_TransTruckDet.Delete(P));
    }
}
