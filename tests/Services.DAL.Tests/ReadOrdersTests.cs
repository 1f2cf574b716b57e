/*
 * Tests the read side of the dispatch-order data access, run against one seeded dispatch order.
 * Before each test the constructor clears every table these reads touch and seeds that order with
 * one cost, one waybill line and two pallet rows. It also seeds a plan with three plan lines in
 * different dispatch states, a booking volume and three labels. Each test calls a group of
 * DAL_TB_TransTruckInfo or DAL_TB_TransTruckDet reads and pins row counts, derived quantities,
 * paging properties and label selection to that seed. The "db" collection runs these tests one at
 * a time, so the DELETE and INSERT script of one test cannot interleave with another test's reads.
 */
using System;
using System.Data;
using DBUtility;
using Services.DAL.Truck;
using Services.MODEL.Truck;
using Services.DAL.Tests;
using Xunit;

// Reading, listing and paging dispatch orders, the waybill pool, labels and audit state.
[Collection("db")]
public class ReadOrdersTests
{
    /// <summary>
    /// Pc is the seeded dispatch order and Tc the plan tied to it through TC_PC_NO, so reads keyed
    /// by either one reach the same rows.
    /// </summary>
    const string Pc = "SHA240612001", Tc = "TC240612001";

    /// <summary>
    /// xUnit builds a new instance for each Fact, so this constructor reseeds before every test and
    /// inserts made in one test never reach the next.
    /// </summary>
    public ReadOrdersTests(StandIn db)
    {
        // Runs before the script, so the deletes and inserts act on the catalog selected under
        // this class's name.
        db.Use("ReadOrdersTests");
        // The three plan lines cover the dispatch cases: 9000-1234 is partly sent, with balance 6
        // pieces and 300 weight and status P. 9000-1235 is unsent, with no balance and a booking
        // volume of 2.5. 9000-1236 has status Y and no stock codes. Label C0003 sits on this
        // order's pallets and C0001 on another order's.
        DbHelper.ExecuteSql(@"DELETE TB_TransTruckInfo; DELETE TB_TransTruck_Cost; DELETE TB_TransTruckDet; DELETE TB_TruckForPlt;
DELETE TB_CustPlan_TruckInfo; DELETE TB_CustPlan_TruckDetail; DELETE TB_CustBookingInfo; DELETE TB_LabelList;
DELETE TB_CustBookingSignStatus; DELETE TB_LoansAudit; DELETE T_TransVehicle_Info;
INSERT INTO TB_TransTruckInfo(PC_NO,PC_DATE,PC_LONG_SHORT,PC_OPT_TYPE,PC_STATUS,PC_OUT_STOCK,PC_IN_STOCK,PC_Trans_STOCK,PC_VENCODE,AP_SIGN_STATUS,AP_SIGN_NAME,AP_SIGN_DATE)
VALUES ('SHA240612001','2024-06-12','LCN','TL','1','SHWH-上海软通仓','HKWH-香港软通仓','SZWH-苏州软通仓','V001','Y','Ann','2024-06-13');
INSERT INTO T_TransVehicle_Info(Landmass_Mark,HongKong_Mark) VALUES (N'沪A12345','HK1234');
INSERT INTO TB_TransTruck_Cost(PC_NO,COST_Type,COST_Name,COST_AMT,COST_CCY) VALUES ('SHA240612001','3',N'过路费',50,'RMB');
INSERT INTO TB_TransTruckDet(PC_NO,TC_NO,PC_WB_NO,PC_IN_STOCK,PC_PCS,PC_WT) VALUES ('SHA240612001','TC240612001','9000-1234','HKWH-香港软通仓',4,200);
INSERT INTO TB_CustPlan_TruckInfo(TC_NO,TC_Date,TC_OPT_TYPE,TC_OUT_STOCK,TC_IN_STOCK,TC_PC_NO) VALUES ('TC240612001','2024-06-12','TC','SHWH-上海软通仓','HKWH-香港软通仓','SHA240612001');
INSERT INTO TB_CustPlan_TruckDetail(TC_NO,TC_WB_NO,TC_DestCity_Name,TC_OUT_STOCK,TC_IN_STOCK,TC_PCS,TC_WT,TC_Bal_PCS,TC_Bal_WT,PC_STATUS)
VALUES ('TC240612001','9000-1234','HKG-香港','SHWH-上海软通仓','HKWH-香港软通仓',10,500,6,300,'P');
INSERT INTO TB_CustPlan_TruckDetail(TC_NO,TC_WB_NO,TC_DestCity_Name,TC_OUT_STOCK,TC_IN_STOCK,TC_PCS,TC_WT)
VALUES ('TC240612001','9000-1235','HKG-香港','SHWH-上海软通仓','HKWH-香港软通仓',10,500);
INSERT INTO TB_CustPlan_TruckDetail(TC_NO,TC_WB_NO,TC_PCS,PC_STATUS) VALUES ('TC240612001','9000-1236',10,'Y');
INSERT INTO TB_CustBookingInfo(BK_WB_NO,BK_RPT_TOTAL_VOL) VALUES ('9000-1235',2.5);
INSERT INTO TB_LabelList(BK_CARGO_ID,BK_WB_NO) VALUES ('C0001','9000-1234');
INSERT INTO TB_LabelList(BK_CARGO_ID,BK_WB_NO) VALUES ('C0002','9000-1234');
INSERT INTO TB_LabelList(BK_CARGO_ID,BK_WB_NO) VALUES ('C0003','9000-1234');
INSERT INTO TB_TruckForPlt(PC_NO,BK_CARGO_ID,BK_WB_NO,BK_OUTSTOCK_CODE,BK_INSTOCK_CODE) VALUES ('SHA240612001','C0003','9000-1234','SHWH-上海软通仓','HKWH-香港软通仓');
INSERT INTO TB_TruckForPlt(PC_NO,BK_CARGO_ID,BK_WB_NO,BK_OUTSTOCK_CODE,BK_INSTOCK_CODE) VALUES ('SZX240612009','C0001','9000-1234','SZWH-苏州软通仓','HKWH-香港软通仓');");
    }

    /// <summary>
    /// DataTableCollection returns null for an unknown name, so a misspelled table name fails here
    /// with NullReferenceException rather than a count of zero.
    /// </summary>
    static int Rows(DataSet ds, string table)
    {
        return ds.Tables[table].Rows.Count;
    }

    [Fact]
    public void ReadOrder_HeaderCostsLinesLabelsAndPlanLines()
    {
        // The plan-line count is 3 even though the order carries only one waybill, because every
        // line of the linked plan is returned, including the line with status Y.
        DataSet ds = DAL_TB_TransTruckInfo.GetEntityByKey(Pc);
        Assert.Equal(new[] { 1, 1, 1, 1, 3 }, new[] { Rows(ds, "TB_TransTruckInfo"), Rows(ds, "TB_TransTruck_Cost"),
            Rows(ds, "TB_TransTruckDet"), Rows(ds, "TB_CustPlan_TruckInfo"), Rows(ds, "TB_CustPlan_TruckDetail") });
        // COST_AMT comes back as decimal, so the expected value must be 50m; an int 50 would not
        // be equal.
        Assert.Equal(50m, ds.Tables["TB_TransTruck_Cost"].Rows[0]["COST_AMT"]);

        ds = DAL_TB_TransTruckInfo.GetEntityByKey_WhEdit(Pc);
        Assert.Equal("9000-1234", ds.Tables["V_TB_CustPlan_TruckInfo_AndDtl"].Rows[0]["TC_WB_NO"]);
        // The product of two non-negative counts is 1 only when both are 1, so one assert pins the
        // view row and the cost row together.
        Assert.Equal(1, Rows(ds, "V_TB_CustPlan_TruckInfo_AndDtl") * Rows(ds, "TB_TransTruck_Cost"));

        ds = DAL_TB_TransTruckInfo.GetModelFreeByKey(Pc);
        Assert.Equal(1, Rows(ds, "TB_TransTruckInfo") * Rows(ds, "TB_TransTruck_Cost"));
        // GetModelByKey is typed as a plain object here, so the cast to the typed DataSet is
        // needed to reach the TB_TransTruckInfo table property.
        Assert.Equal("TL", ((DataSetTB_TransTruckInfo)DAL_TB_TransTruckInfo.GetModelByKey(Pc)).TB_TransTruckInfo.Rows[0]["PC_OPT_TYPE"]);
        // GetList takes a WHERE fragment that starts with " AND ", the same form used for every
        // filter in these tests.
        Assert.Equal(1, DAL_TB_TransTruckDet.GetList(" AND PC_NO='" + Pc + "'").Tables[0].Rows.Count);

        // An unknown key still returns every table, just with no rows, so callers can index tables
        // without checking for null.
        ds = DAL_TB_TransTruckInfo.GetEntityByKey("SHA000000000");
        foreach (DataTable dt in ds.Tables) Assert.Empty(dt.Rows);
    }

    [Fact]
    public void ListOrders_PagesClampAndReport()
    {
        // Adds orders 002 and 003 as type TS with status 0 and later dates, giving three TL or TS
        // orders for vendor V001.
        for (int i = 2; i <= 3; i++)
            DbHelper.ExecuteSql(string.Format("INSERT INTO TB_TransTruckInfo(PC_NO,PC_DATE,PC_OPT_TYPE,PC_STATUS,PC_VENCODE) VALUES ('SHA24061200{0}','2024-06-2{0}','TS','0','V001')", i));
        // T_TransVehicle_Info has only one row, so MAX(RowID) points every order at that vehicle;
        // CarNo2 is later read from its HongKong_Mark.
        DbHelper.ExecuteSql("UPDATE TB_TransTruckInfo SET PC_CAR_SYS_CODE=(SELECT CONVERT(VARCHAR(10),MAX(RowID)) FROM T_TransVehicle_Info)");
        // This PS order with status Y is left out of the TL/TS lists but counted by the plain
        // pager, which is why RowsTotal is 3 in one place and 4 in another.
        DbHelper.ExecuteSql("INSERT INTO TB_TransTruckInfo(PC_NO,PC_OPT_TYPE,PC_STATUS,PC_VENCODE) VALUES ('SHA240612009','PS','Y','V001')");

        // Arguments are the filter, page, page size and columns; RowsTotal counts the filtered
        // rows across all pages, not the rows on this page.
        DataSet ds = DAL_TB_TransTruckInfo.GetTlTsListByPager(" AND PC_VENCODE='V001'", 1, 2, "*");
        Assert.Equal(2, Rows(ds, "TB_TransTruckInfo"));
        Assert.Equal(3, ds.ExtendedProperties["RowsTotal"]);
        Assert.Equal("SHA240612003", ds.Tables[0].Rows[0]["PC_NO"]);

        // Page 9 of size 3 over 4 rows is past the end. It is clamped to the last page, ceil(4/3)
        // = 2, which holds 4 − 3 = 1 row.
        ds = DAL_TB_TransTruckInfo.GetListByPager(" AND PC_VENCODE='V001'", 9, 3, "*");
        Assert.Equal(new object[] { 2, 4, 1 }, new object[] { ds.ExtendedProperties["CurrentPage"], ds.ExtendedProperties["RowsTotal"], Rows(ds, "TB_TransTruckInfo") });

        ds = DAL_TB_TransTruckInfo.GetTlTsListByPager_NextState(" AND PC_VENCODE='V001'", 1, 10, "*");
        Assert.Equal(3, ds.Tables["TB_TransTruckInfo"].Rows.Count);
        Assert.Equal("SHA240612003", ds.Tables[0].Rows[0]["PC_NO"]);
        // Row 2 is the seeded TL order, listed after the two newer TS orders.
        Assert.Equal("HK1234", ds.Tables[0].Rows[2]["CarNo2"]);

        ds = DAL_TB_TransTruckDet.GetListByPager(" AND PC_NO='" + Pc + "'", 1, 10, "*");
        Assert.Equal(1, ds.ExtendedProperties["RowsTotal"]);
        ds = DAL_TB_TransTruckInfo.GetList_V_TransTruckDet_RPT(" AND PC_VENCODE='V001'");
        Assert.Equal("9000-1234", ds.Tables["V_TransTruckDet_RPT"].Rows[0]["PC_WB_NO"]);
        // PC_OPT_TYPE is a header column, so the report view is joining each waybill line to its
        // order header.
        Assert.Equal("TL", ds.Tables["V_TransTruckDet_RPT"].Rows[0]["PC_OPT_TYPE"]);
    }

    [Fact]
    public void OutStockPool_BalancesSummaryClassesAndTakingLinesOut()
    {
        // Only 9000-1234 and 9000-1235 are returned. 9000-1236 has status Y and no out-stock site,
        // so the site filter drops it.
        var ds = (DataSetTB_TransTruckInfo)DAL_TB_TransTruckInfo.GetOutStockList(" AND m.TC_OUT_STOCK='SHWH-上海软通仓' AND m.TC_Date>='2024-06-12'");
        DataTable dtl = ds.TB_CustPlan_TruckDetail, sum = ds.Tables["TV_DC_Summary"];
        Assert.Equal(2, dtl.Rows.Count);
        // Rows.Find with two values works only because the returned table has (TC_NO, TC_WB_NO) as
        // its primary key.
        DataRow part = dtl.Rows.Find(new object[] { Tc, "9000-1234" }), full = dtl.Rows.Find(new object[] { Tc, "9000-1235" });
        // For a partly sent line, TC_PCS and TC_WT carry the balance (6 and 300) instead of the
        // planned 10 and 500. The begin date comes from the plan header.
        Assert.Equal(new object[] { 6, 300m, new DateTime(2024, 6, 12) }, new[] { part["TC_PCS"], part["TC_WT"], part["TC_WB_BeginDate"] });
        Assert.Equal(new object[] { 10, 2.5m }, new[] { full["TC_PCS"], full["TC_VOL"] });
        Assert.Equal(1, sum.Rows.Count);
        // The summary adds the pool's quantities: 6 + 10 = 16 pieces and 300 + 500 = 800 weight.
        Assert.Equal(new object[] { 16, 800m, 0, 0 }, new[] { sum.Rows[0]["TC_PCS"], sum.Rows[0]["TC_WT"], part["Classes"], full["Classes"] });
        // The _Qry variant drops the status rule and returns all three lines of the plan.
        Assert.Equal(3, DAL_TB_TransTruckInfo.GetOutStockList_Qry(" AND m.TC_NO='" + Tc + "'").Tables["TB_CustPlan_TruckDetail"].Rows.Count);
        // An empty filter returns null rather than the whole pool, so callers must check for null
        // before reading tables.
        Assert.Null(DAL_TB_TransTruckInfo.GetOutStockList(""));
        Assert.Empty(DAL_TB_TransTruckInfo.GetOutStockList(" AND m.TC_NO='none'").Tables["TB_CustPlan_TruckDetail"].Rows);

        // Rows.Remove drops the row from the collection without marking it deleted, so the copy
        // below carries only 9000-1235.
        dtl.Rows.Remove(part);
        var sel = new DataSet();
        sel.Tables.Add(dtl.Copy());
        // The first table of the DataSet lists the lines to take out of the pool; afterwards only
        // one line of Tc remains there.
        Assert.True(DAL_TB_TransTruckInfo.DeleteTcForOutStock(sel).IsOK);
        Assert.Equal(1, DAL_TB_TransTruckInfo.GetOutStockList(" AND m.TC_NO='" + Tc + "'").Tables["TB_CustPlan_TruckDetail"].Rows.Count);
        Assert.Equal("Parameter is null.", DAL_TB_TransTruckInfo.DeleteTcForOutStock(new DataSet()).Message);
    }

    [Fact]
    public void Labels_ForLoadingArrivalAndTransfer()
    {
        // C0001 is on another order from SZWH, which counts as the same site as SHWH; C0003 is on this order
        DataSet ds = DAL_TB_TransTruckInfo.GetLabels_ForSchedule("'9000-1234'", "SHWH-上海软通仓", Pc);
        // Ids sorts the label ids, so the expected string does not depend on the order the rows
        // come back in.
        Assert.Equal("C0002,C0003", string.Join(",", Ids(ds)));
        // With an empty out-stock site, no label matches.
        Assert.Empty(DAL_TB_TransTruckInfo.GetLabels_ForSchedule("'9000-1234'", "", Pc).Tables["TB_LabelList"].Rows);
        // The _N variant takes a quoted plan-number list and returns all three labels, without the
        // pallet rule.
        Assert.Equal(3, Rows(DAL_TB_TransTruckInfo.GetLabels_ForSchedule_N("'9000-1234'", "'" + Tc + "'", Pc), "TB_LabelList"));

        ds = DAL_TB_TransTruckInfo.GetPcLabel_End(Pc);
        Assert.Equal(1, Rows(ds, "TB_CustPlan_TruckDetail"));
        // Rows.Find by cargo id means the labels table is keyed on BK_CARGO_ID. Selected is true
        // only for labels already on this order's pallets and stays DBNull for the rest.
        Assert.Equal(true, ds.Tables["TB_LabelList"].Rows.Find("C0003")["Selected"]);
        Assert.Equal(DBNull.Value, ds.Tables["TB_LabelList"].Rows.Find("C0002")["Selected"]);

        ds = DAL_TB_TransTruckInfo.GetEntityByKey_TransEnd(Pc, true);
        // With true, TC_PCS comes from the order line's PC_PCS (4), not from the plan's 10.
        Assert.Equal(4, ds.Tables["TB_CustPlan_TruckDetail"].Rows[0]["TC_PCS"]);
        Assert.Equal(1, Rows(ds, "TB_TransTruck_Cost"));
        Assert.Equal(0, Rows(DAL_TB_TransTruckInfo.GetEntityByKey_TransEnd(Pc, false), "TB_CustPlan_TruckDetail"));
        Assert.Equal(0, Rows(DAL_TB_TransTruckInfo.GetPcLabel_Transfer(Pc), "TB_CustPlan_TruckDetail"));
        // For an order that does not exist this read throws instead of returning empty tables,
        // unlike GetEntityByKey.
        Assert.Throws<IndexOutOfRangeException>(() => DAL_TB_TransTruckInfo.GetPcLabel_End("SHA000000000"));

        ds = DAL_TB_TransTruckInfo.GetEntityByKey_TransPcType(Pc);
        Assert.Equal(3, Rows(ds, "TB_LabelList"));
    }

    static string[] Ids(DataSet ds)
    {
        // An empty filter selects every row, and the sort argument orders them by BK_CARGO_ID.
        DataRow[] rows = ds.Tables["TB_LabelList"].Select("", "BK_CARGO_ID");
        return Array.ConvertAll(rows, r => r["BK_CARGO_ID"].ToString());
    }

    [Fact]
    public void AuditState_ByTypeLetters()
    {
        // Adds a booking sign-and-lock row for the order's waybill and a loans-audit row for the
        // order, so every audit source has one entry.
        DbHelper.ExecuteSql(@"INSERT INTO TB_CustBookingSignStatus(BK_WB_NO,AR_OPT_STATUS,AR_OPT_NAME,AR_OPT_DATE,System_LockStatus,System_LockDate)
VALUES ('9000-1234','Y','Bob','2024-06-14','Y','2024-06-15');
INSERT INTO TB_LoansAudit(PC_NO,Auditor,AuditDate) VALUES ('SHA240612001','Cat','2024-06-16')");

        DataTable dt = DAL_TB_TransTruckInfo.GetAuditStateByPcNo(Pc).Tables[0];
        // Rows come in a fixed order: the order's sign, then the booking operation, then the
        // system lock, whose Name is the literal "System".
        Assert.Equal(new object[] { "Ann", "Bob", "System" }, new[] { dt.Rows[0]["Name"], dt.Rows[1]["Name"], dt.Rows[2]["Name"] });
        // DT is the order's AP_SIGN_DATE returned as a DateTime.
        Assert.Equal(new DateTime(2024, 6, 13), dt.Rows[0]["DT"]);
        // The type string picks which audit sources are returned, and "PLA" yields the order sign
        // followed by the loans audit.
        dt = DAL_TB_TransTruckInfo.GetAuditStateByPcNoS(Pc, "PLA").Tables[0];
        Assert.Equal(new object[] { "Ann", "Cat" }, new[] { dt.Rows[0]["Name"], dt.Rows[1]["Name"] });
        Assert.Equal(2, DAL_TB_TransTruckInfo.GetAuditStateByPcNoS(Pc, "RS").Tables[0].Rows.Count);
        Assert.Equal(1, DAL_TB_TransTruckInfo.GetAuditStateByPcNo_PayFor(Pc).Tables[0].Rows.Count);
        // A type string with no known letter throws InvalidOperationException instead of returning
        // an empty table.
        Assert.Throws<InvalidOperationException>(() => DAL_TB_TransTruckInfo.GetAuditStateByPcNoS(Pc, "X"));
    }
}
