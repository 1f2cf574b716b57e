/*
 * Tests the truck-dispatch data layer in DAL_TB_TransTruckInfo: Hong Kong truck orders, route
 * packs built from selected labels or from quantities, help dispatch from waybills, joint trips,
 * and supplier invitations with quotes. Each test seeds plan, booking and label rows with raw SQL,
 * builds a typed DataSet with Header and Table, and calls an insert, update or delete method. It
 * then reads the state back as one pipe-joined string through One, so a single assertion checks
 * many columns. All tests share the "db" collection, so xUnit never runs them in parallel with
 * each other.
 */
using System;
using System.Data;
using DBUtility;
using Services.DAL.Truck;
using Services.MODEL.Truck;
using Xunit;
using static Services.DAL.Tests.StandIn;

// Hong Kong trucks (CnHk), route packs (Cn / Cn_N), help dispatch, joint trips, supplier invitations.
[Collection("db")]
public class DispatchRouteTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this call runs before each test in the class.
    /// </summary>
    public DispatchRouteTests(Services.DAL.Tests.StandIn db) { db.Use("DispatchRouteTests"); }

    /// <summary>
    /// Date part that generated order numbers contain, for example "240612" on 12 June 2024. It is
    /// computed once, when the class loads.
    /// </summary>
    static readonly string Day = DateTime.Now.ToString("yyMMdd");

    /// <summary>
    /// Seeds one open plan (status N) with a single detail line of 20 pieces, 2 pallets, 20 cartons
    /// and weight 800, a booking whose in-stock code is SHWH, and `labels` ready labels marked 'Y';
    /// passing 0 seeds no labels.
    /// </summary>
    static void Seed(string tc, string wb, int labels)
    {
        DbHelper.ExecuteSql(string.Format("INSERT INTO TB_CustPlan_TruckInfo (TC_NO, TC_STATUS) VALUES ('{0}', 'N') "
            + "INSERT INTO TB_CustPlan_TruckDetail (TC_NO, TC_WB_NO, TC_PCS, TC_PLT, TC_CTN, TC_WT, PC_STATUS) VALUES ('{0}', '{1}', 20, 2, 20, 800, 'N') "
            + "INSERT INTO TB_CustBookingInfo (BK_WB_NO, BK_INSTOCK_CODE) VALUES ('{1}', 'SHWH')", tc, wb));
        // Label ids are the waybill plus a counter, so labels = 2 gives "9000-1234-1" and
        // "9000-1234-2".
        for (int i = 1; i <= labels; i++)
            DbHelper.ExecuteSql(string.Format("INSERT INTO TB_LabelList VALUES ('{0}-{1}', '{0}', 'Y')", wb, i));
    }

    /// <summary>
    /// `columns` is pasted into the SELECT as an expression, so callers can join several columns
    /// into one string.
    /// </summary>
    static object Pc(string pcNo, string columns)
    {
        return One("SELECT " + columns + " FROM TB_TransTruckInfo WHERE PC_NO='" + pcNo + "'");
    }

    /// <summary>
    /// Returns SQL text for One, not a value. Each seeded plan has one detail line, so the join
    /// yields one row that mixes header (m.) and detail (d.) columns.
    /// </summary>
    static string Tc(string tc, string columns)
    {
        return "SELECT " + columns + " FROM TB_CustPlan_TruckInfo m JOIN TB_CustPlan_TruckDetail d ON d.TC_NO=m.TC_NO WHERE m.TC_NO='" + tc + "'";
    }

    /// <summary>
    /// Converts the count to VARCHAR so that '+' between these subqueries joins strings rather than
    /// adding numbers. That is how Parts turns counts 1, 1 and 2 into "112".
    /// </summary>
    static string Count(string table, string pcNo)
    {
        return "(SELECT CONVERT(VARCHAR(5),COUNT(*)) FROM " + table + " WHERE PC_NO='" + pcNo + "')";
    }

    // header, lines and labels of the order: "112" = 1 header, 1 line, 2 labels
    static object Parts(string pcNo)
    {
        return One("SELECT " + Count("TB_TransTruckInfo", pcNo) + "+" + Count("TB_TransTruckDet", pcNo) + "+" + Count("TB_TruckForPlt", pcNo));
    }

    /// <summary>
    /// Builds a single-row order header with PC_AMT fixed at 1000. Inserts pass an empty pcNo
    /// because the insert assigns the number and returns it in Message.
    /// </summary>
    static DataSetTB_TransTruckInfo Header(string pcNo, string begin, string outStock, string inStock, string carNo)
    {
        var ds = new DataSetTB_TransTruckInfo();
        Table(ds, "TB_TransTruckInfo", "PC_NO,PC_BeginName,PC_OUT_STOCK,PC_IN_STOCK,PC_CAR_NO,PC_AMT", pcNo, begin, outStock, inStock, carNo, 1000m);
        return ds;
    }

    [Fact]
    public void HongKongTruckLoadsReadyLabels()
    {
        Seed("TC240612002", "9000-1234", 2);
        // Adds a third label flagged 'N'. The expected "112" shows that only the two 'Y' labels
        // are loaded.
        DbHelper.ExecuteSql("INSERT INTO TB_LabelList VALUES ('9000-1234-9', '9000-1234', 'N')");
        var ds = Header("", "SZX-深圳市", "HNWH", "HKWH", "粤Z1234港");
        Table(ds, "TB_TransTruckDet", "TC_NO,PC_WB_NO", "TC240612002", "9000-1234");

        var rvc = DAL_TB_TransTruckInfo.InsertByEntity_CnHk(ds);
        Assert.True(rvc.IsOK, rvc.Message);
        string pcNo = rvc.Message;
        // The number is the city code before the dash, then Day, then a counter. 001 is expected
        // because this is the first such order in the test database.
        Assert.Equal("SZX" + Day + "001", pcNo);
        // Loaded labels take the header's out- and in-stock codes (HNWH, HKWH), not the booking's
        // SHWH. The line takes all 20 pieces from the plan.
        Assert.Equal("HNWH|HKWH|20|112", One("SELECT MAX(BK_OUTSTOCK_CODE)+'|'+MAX(BK_INSTOCK_CODE)+'|'+(SELECT CONVERT(VARCHAR(5),PC_PCS) FROM TB_TransTruckDet WHERE PC_NO='" + pcNo + "') FROM TB_TruckForPlt WHERE PC_NO='" + pcNo + "'") + "|" + Parts(pcNo));
        // The plan header now points at the new order and its car, and both plan header and line
        // are marked Y.
        Assert.Equal(pcNo + "|粤Z1234港|Y|Y", One(Tc("TC240612002", "m.TC_PC_NO+'|'+m.TC_PC_CAR_NO+'|'+m.TC_STATUS+'|'+d.PC_STATUS")));

        // The update finds the order by the number written back into the row; only the car number
        // changes.
        ds.TB_TransTruckInfo.Rows[0]["PC_NO"] = pcNo;
        ds.TB_TransTruckInfo.Rows[0]["PC_CAR_NO"] = "粤Z5678港";
        rvc = DAL_TB_TransTruckInfo.UpdateByEntity_CnHk(ds);
        Assert.True(rvc.IsOK, rvc.Message);
        // Parts is still "112", so the update does not duplicate lines or labels.
        Assert.Equal("粤Z5678港112", Pc(pcNo, "PC_CAR_NO") + "" + Parts(pcNo));

        Assert.True(DAL_TB_TransTruckInfo.DeleteByEntity_CnHk(pcNo).IsOK);
        Assert.Equal("000", Parts(pcNo));
        // After deletion the plan is unlinked and both statuses return to N, so the goods can be
        // dispatched again.
        Assert.Equal("|N|N", One(Tc("TC240612002", "m.TC_PC_NO+'|'+m.TC_STATUS+'|'+d.PC_STATUS")));
        // A plain DataSet lacks the expected tables, and this method throws instead of returning a
        // failed result.
        Assert.Equal("DataSet is null.", Assert.Throws<Exception>(() => DAL_TB_TransTruckInfo.InsertByEntity_CnHk(new DataSet())).Message);
    }

    [Fact]
    public void RoutePackMarksLineDoneWhenAllLabelsLeft()
    {
        Seed("TC240612004", "9000-2001", 3);
        string[] pcs = new string[2];
        // Two orders share three labels: n = 0 selects labels 1 and 2; for n = 1, Math.Min caps
        // the range at 3, so only label 3 is selected.
        for (int n = 0; n < 2; n++)
        {
            var ds = Header("", "SHA-上海市", "SHWH", "HNWH", "沪B55555");
            for (int i = n * 2 + 1; i <= Math.Min(n * 2 + 2, 3); i++)
                Table(ds, "TB_LabelList", "BK_CARGO_ID,BK_WB_NO,Selected", "9000-2001-" + i, "9000-2001", true);
            // The unselected "-x" row must be ignored by the insert.
            Table(ds, "TB_LabelList", "BK_CARGO_ID,BK_WB_NO,Selected", "9000-2001-x", "9000-2001", false);
            Table(ds, "TB_CustPlan_TruckDetail", "TC_NO,TC_WB_NO", "TC240612004", "9000-2001");
            var rvc = DAL_TB_TransTruckInfo.InsertByEntity_Cn(ds);
            Assert.True(rvc.IsOK, rvc.Message);
            pcs[n] = rvc.Message;
            // After the first order, label 3 is still in stock, so the line stays N. Once all
            // three labels have left, it becomes Y.
            Assert.Equal(n == 0 ? "N" : "Y", One("SELECT PC_STATUS FROM TB_CustPlan_TruckDetail WHERE TC_NO='TC240612004'"));
        }
        Assert.Equal("2|Y", One("SELECT CONVERT(VARCHAR(5),COUNT(*))+'|'+MAX(BK_ACTION) FROM TB_TruckForPlt WHERE PC_NO='" + pcs[0] + "'"));
        // The plan header points at the latest order.
        Assert.Equal(pcs[1], One(Tc("TC240612004", "m.TC_PC_NO")));

        Assert.True(DAL_TB_TransTruckInfo.DeleteByEntity_Cn(pcs[1]).IsOK);
        // Deleting the second order removes only its header, keeps the first order's two labels,
        // and reopens the plan header (N).
        Assert.Equal("0|2|N", One(Tc("TC240612004", Count("TB_TransTruckInfo", pcs[1]) + "+'|'+" + Count("TB_TruckForPlt", pcs[0]) + "+'|'+m.TC_STATUS")));
        Assert.Equal("DataSet is null.", Assert.Throws<Exception>(() => DAL_TB_TransTruckInfo.InsertByEntity_Cn(new DataSet())).Message);
        Assert.Equal("DataSet is null.", Assert.Throws<Exception>(() => DAL_TB_TransTruckInfo.UpdateByEntity_Cn(new DataSet())).Message);
    }

    [Fact]
    public void RoutePackByQuantities()
    {
        // Seeds no labels, because this pack is built from quantities and supplies its cargo row
        // directly.
        Seed("TC240612003", "9000-1235", 0);
        var ds = Header("", "SUZ-苏州市", "SHWH", "HNWH", "沪B55555");
        Table(ds, "TB_TruckForPlt", "BK_CARGO_ID,BK_WB_NO,BK_OUTSTOCK_CODE,BK_INSTOCK_CODE,BK_PACKFLAG,BK_ACTION",
            "C0001", "9000-1235", "SHWH", "HNWH", "N", "Y");
        // Loads 10 of the plan's 20 pieces, with the line's in-stock taken from TC_IN_STOCK.
        Table(ds, "TB_CustPlan_TruckDetail", "TC_NO,TC_WB_NO,TC_IN_STOCK,TC_PLT,TC_CTN,TC_VOL,TC_PCS,TC_WT",
            "TC240612003", "9000-1235", "HNWH", 1, 10, 1.5m, 10, 400m);

        var rvc = DAL_TB_TransTruckInfo.InsertByEntity_Cn_N(ds);
        Assert.True(rvc.IsOK, rvc.Message);
        string pcNo = rvc.Message;
        // A partial load gives status P and a balance of 20 - 10 = 10.
        Assert.Equal("P|10|" + pcNo, One(Tc("TC240612003", "d.PC_STATUS+'|'+CONVERT(VARCHAR(5),d.TC_Bal_PCS)+'|'+m.TC_PC_NO")));
        Assert.Equal("C0001|HNWH", One("SELECT BK_CARGO_ID+'|'+PC_IN_STOCK FROM TB_TruckForPlt p JOIN TB_TransTruckDet d ON d.PC_NO=p.PC_NO WHERE p.PC_NO='" + pcNo + "'"));

        ds.TB_TransTruckInfo.Rows[0]["PC_NO"] = pcNo;
        // Doubling gives 20 pieces, 2 pallets, 20 cartons and weight 800, exactly the seeded plan
        // quantities.
        foreach (string c in new[] { "TC_PCS", "TC_PLT", "TC_CTN", "TC_WT" })
            ds.TB_CustPlan_TruckDetail.Rows[0][c] = 2 * Convert.ToDecimal(ds.TB_CustPlan_TruckDetail.Rows[0][c]);
        rvc = DAL_TB_TransTruckInfo.UpdateByEntity_Cn(ds);
        Assert.True(rvc.IsOK, rvc.Message);
        // With the full quantity, the balance is 0 and the line is Y; Parts "111" shows the update
        // replaced rows rather than adding them.
        Assert.Equal("Y|0111", One(Tc("TC240612003", "d.PC_STATUS+'|'+CONVERT(VARCHAR(5),d.TC_Bal_PCS)")) + "" + Parts(pcNo));

        Assert.True(DAL_TB_TransTruckInfo.DeleteByEntity_Cn_N(pcNo).IsOK);
        // The delete restores the balance to 20 and status N and removes header, line and cargo
        // row.
        Assert.Equal("N|20000", One(Tc("TC240612003", "d.PC_STATUS+'|'+CONVERT(VARCHAR(5),d.TC_Bal_PCS)")) + "" + Parts(pcNo));
        // Unlike InsertByEntity_Cn, this variant reports a null DataSet through a failed result
        // instead of throwing.
        Assert.Equal("DataSet is null.", DAL_TB_TransTruckInfo.InsertByEntity_Cn_N(new DataSet()).Message);
    }

    [Fact]
    public void HelpDispatchFromWaybills()
    {
        Seed("TC240612005", "9000-3001", 2);
        // A second booking with no plan line feeds the help order by waybill alone.
        DbHelper.ExecuteSql("INSERT INTO TB_CustBookingInfo (BK_WB_NO, BK_INSTOCK_CODE, BK_RPT_TOTAL_VOL) VALUES ('9000-3002', 'SHWH', 2.5)");
        var ds = Header("", "SZX-深圳市", "", "SHWH", "");
        ds.TB_TransTruckInfo.Rows[0]["PC_LONG_SHORT"] = "L";
        Table(ds, "TB_CustBookingInfo", "BK_WB_NO", "9000-3002");
        // Builds a help order from booking rows; GetEntityByKey_Help returns those waybills in its
        // TB_CustBookingInfo table.
        var rvc = DAL_TB_TransTruckInfo.AddByEntity_Help(ds);
        Assert.True(rvc.IsOK, rvc.Message);
        string pcNo = rvc.Message;
        var got = (DataSetTB_TransTruckInfo)DAL_TB_TransTruckInfo.GetEntityByKey_Help(pcNo);
        Assert.Equal("9000-3002", got.TB_CustBookingInfo.Rows[0]["BK_WB_NO"]);

        ds.TB_TransTruckInfo.Rows[0]["PC_NO"] = pcNo;
        ds.TB_TransTruckInfo.Rows[0]["PC_LONG_SHORT"] = "S";
        // The update attaches a plan line supplied through the view table, and the same view is
        // read back below.
        Table(ds, "V_TB_CustPlan_TruckInfo_AndDtl", "TC_NO,TC_WB_NO", "TC240612005", "9000-3001");
        rvc = DAL_TB_TransTruckInfo.UpdByEntity_Help(ds);
        Assert.True(rvc.IsOK, rvc.Message);
        got = (DataSetTB_TransTruckInfo)DAL_TB_TransTruckInfo.GetEntityByKey_Help(pcNo);
        Assert.Equal("TC240612005|9000-3001", got.V_TB_CustPlan_TruckInfo_AndDtl.Rows[0]["TC_NO"] + "|" + got.V_TB_CustPlan_TruckInfo_AndDtl.Rows[0]["TC_WB_NO"]);

        var dc = Header(pcNo, "SHA-上海市", "SHWH", "HNWH", "沪A12345");
        Table(dc, "TB_CustBookingInfo", "BK_WB_NO", "9000-3001");
        // A separate DataSet carries the order number, route, car and waybill 9000-3001.
        rvc = DAL_TB_TransTruckInfo.UpdtPcByDataSet_DC(dc);
        Assert.True(rvc.IsOK, rvc.Message);
        // Expects status 1, the order line on waybill 9000-3001, and that waybill's two seeded
        // labels.
        Assert.Equal("1|9000-3001|2", Pc(pcNo, "PC_STATUS+'|'+(SELECT PC_WB_NO FROM TB_TransTruckDet WHERE PC_NO='" + pcNo + "')+'|'+" + Count("TB_TruckForPlt", pcNo)));

        Assert.True(DAL_TB_TransTruckInfo.DeleteByEntity_Help(pcNo).IsOK);
        Assert.Equal("000", Parts(pcNo));
        // An empty DataSet gives a failed result here, not an exception.
        Assert.False(DAL_TB_TransTruckInfo.AddByEntity_Help(new DataSet()).IsOK);
    }

    [Fact]
    public void JointTripAssignAndClearTruck()
    {
        var ds = Header("", "SHA-上海市", "", "", "");
        var rvc = DAL_TB_TransTruckInfo.AddByEntity_Union(ds);
        Assert.True(rvc.IsOK, rvc.Message);
        string pcNo = rvc.Message;
        // Joint trip numbers carry an "Un" prefix before the city code.
        Assert.Equal("UnSHA" + Day + "001", pcNo);

        var upd = Header(pcNo, "SHA-上海市", "", "", "沪A12345");
        upd.TB_TransTruckInfo.Rows[0]["PC_VENCODE"] = "V001";
        upd.TB_TransTruckInfo.Rows[0]["PC_AMT"] = 3000m;
        rvc = DAL_TB_TransTruckInfo.AddUpdCarNo(upd);
        Assert.True(rvc.IsOK, rvc.Message);
        // Assigning vendor, car and amount sets status 1, copies 3000 into the RMB total and
        // stamps the operation date with the current year.
        Assert.Equal("1|V001|3000.00|" + DateTime.Now.Year, Pc(pcNo, "PC_STATUS+'|'+PC_VENCODE+'|'+CONVERT(VARCHAR(20),PC_TOTAL_AMT_RMB)+'|'+CONVERT(VARCHAR(4),YEAR(PC_OperatDate))"));
        upd.TB_TransTruckInfo.Rows[0]["PC_StartDateTime"] = new DateTime(2024, 6, 12, 8, 0, 0);
        Assert.True(DAL_TB_TransTruckInfo.AddUpdCarNo(upd).IsOK);
        // Saving again with a start time moves the trip to status 2.
        Assert.Equal("2", Pc(pcNo, "PC_STATUS"));

        Assert.True(DAL_TB_TransTruckInfo.DeleteCarNo(pcNo).IsOK);
        // Status returns to 0. The ISNULL is empty only if at least one of car, vendor, amount or
        // start time is now NULL.
        Assert.Equal("0", Pc(pcNo, "PC_STATUS+ISNULL(PC_CAR_NO+PC_VENCODE+CONVERT(VARCHAR(9),PC_AMT)+CONVERT(VARCHAR(9),PC_StartDateTime),'')"));
    }

    [Fact]
    public void InviteQuoteAndAccept()
    {
        DbHelper.ExecuteSql("INSERT INTO TB_TransTruckInfo (PC_NO, PC_STATUS) VALUES ('Un1', '0')");
        var ds = new DataSet_TransTruckInfo();
        // Invitation rows are keyed by an ID that the database generates; it is read back below.
        Table(ds, "TB_InvitTruckInfo", "PC_NO,PC_STATUS", "Un1", "0");
        var rvc = DAL_TB_TransTruckInfo.SaveVisiteModel(ds);
        Assert.True(rvc.IsOK, rvc.Message);

        var got = (DataSet_TransTruckInfo)DAL_TB_TransTruckInfo.GetVisitModelByKey("Un1");
        object id = got.TB_InvitTruckInfo.Rows[0]["ID"];
        got.TB_InvitTruckInfo.Rows[0]["PC_STATUS"] = "1";
        Assert.True(DAL_TB_TransTruckInfo.UpdateVisiteModel(got).IsOK);
        Assert.Equal("1", One("SELECT PC_STATUS FROM TB_InvitTruckInfo WHERE ID=" + id));
        // Empty filter, page 1, page size 10, all columns; the invited order must appear in the
        // visited list.
        Assert.Equal("Un1", DAL_TB_TransTruckInfo.GetVisitedListByPager("", 1, 10, "*").Tables["TB_TransTruckInfo"].Rows[0]["PC_NO"]);

        DbHelper.ExecuteSql("INSERT INTO TB_InvitTruck_Quote (InvitID, Qstatus) VALUES (" + id + ", '0')");
        got = (DataSet_TransTruckInfo)DAL_TB_TransTruckInfo.GetVisitModelByKey("Un1");
        var accept = new DataSet_TransTruckInfo();
        Table(accept, "TB_TransTruckInfo", "PC_NO,PC_CAR_NO", "Un1", "沪A12345");
        // ItemArray copies the values, because a DataRow can belong to only one DataTable.
        accept.TB_InvitTruck_Quote.Rows.Add(got.TB_InvitTruck_Quote.Rows[0].ItemArray);
        rvc = DAL_TB_TransTruckInfo.AddUpdCarNo_Invit(accept);
        Assert.True(rvc.IsOK, rvc.Message);
        // Accepting sets the order to 1 with the car, the invitation to 2 and the quote to 1, and
        // links the invitation to the quote through PC_ConfirmedID.
        Assert.Equal("1|沪A12345|2|1", One("SELECT t.PC_STATUS+'|'+t.PC_CAR_NO+'|'+i.PC_STATUS+'|'+q.Qstatus FROM TB_TransTruckInfo t "
            + "JOIN TB_InvitTruckInfo i ON i.PC_NO=t.PC_NO JOIN TB_InvitTruck_Quote q ON q.ID=i.PC_ConfirmedID"));
    }

    [Fact]
    public void InvalidateReopenAndDelete()
    {
        // Q1 has a submitted quote (Qstatus 1); Q2 has none.
        DbHelper.ExecuteSql("INSERT INTO TB_InvitTruckInfo (PC_NO, PC_STATUS) VALUES ('Q1', '0') INSERT INTO TB_InvitTruckInfo (PC_NO, PC_STATUS) VALUES ('Q2', '0') "
            + "INSERT INTO TB_InvitTruck_Quote (InvitID, Qstatus) SELECT ID, '1' FROM TB_InvitTruckInfo WHERE PC_NO='Q1'");
        int quoted = (int)One("SELECT ID FROM TB_InvitTruckInfo WHERE PC_NO='Q1'"), open = (int)One("SELECT ID FROM TB_InvitTruckInfo WHERE PC_NO='Q2'");
        // The LEFT JOIN shows '-' when no quote exists; callers append the invitation ID.
        string state = "SELECT i.PC_STATUS+'|'+ISNULL(q.Qstatus,'-') FROM TB_InvitTruckInfo i LEFT JOIN TB_InvitTruck_Quote q ON q.InvitID=i.ID WHERE i.ID=";
        Assert.True(DAL_TB_TransTruckInfo.VisitSetValidate(quoted).IsOK);
        // Invalidating sets the invitation to 9 and resets its quote to 0.
        Assert.Equal("9|0", One(state + quoted));
        Assert.True(DAL_TB_TransTruckInfo.VisitSetAlive(quoted).IsOK);
        Assert.True(DAL_TB_TransTruckInfo.VisitSetAlive(open).IsOK);
        // Reopening gives the quoted invitation 1, while the unquoted one stays at 0.
        Assert.Equal("1|0 0|-", One(state + quoted) + " " + One(state + open));

        var rvc = DAL_TB_TransTruckInfo.VisitDelete(quoted);
        // An invitation with a quote cannot be deleted; the expected message is checked next.
        Assert.False(rvc.IsOK);
        Assert.Equal("供应商已提交报价，不能删除。", rvc.Message);
        Assert.True(DAL_TB_TransTruckInfo.VisitDelete(open).IsOK);
        Assert.Equal(0, One("SELECT COUNT(*) FROM TB_InvitTruckInfo WHERE ID=" + open));
        // The invitation save and update methods report a null DataSet with their own message
        // text.
        Assert.Equal("ds is null.", DAL_TB_TransTruckInfo.SaveVisiteModel(new DataSet()).Message);
        Assert.Equal("ds is null.", DAL_TB_TransTruckInfo.UpdateVisiteModel(new DataSet()).Message);
    }
}
