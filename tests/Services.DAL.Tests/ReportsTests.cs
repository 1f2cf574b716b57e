/*
 * Tests the management reports in ReportsQueryFunctions, each against rows seeded inside the test.
 * The reports cover Hong Kong warehouse in/out by month and customer, and vehicle and supplier
 * output in RMB with fuel. They also cover planned trunk departures and arrivals by business area,
 * and receivables against payables by month. Expected values are worked by hand from the seeds:
 * amounts in other currencies are converted at the seeded exchange rate, weights are shown in
 * thousands and money in ten-thousands. The last test checks that bad arguments or empty data give
 * empty results instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DBUtility;
using Newtonsoft.Json;
using Services.DAL.Report;
using Services.MODEL.Reports;
using Xunit;

// Management reports; each test seeds its own year (or future dates) in the class's catalog.
[Collection("db")]
public class ReportsTests
{
    /// <summary>
    /// Rows seeded by other tests stay in the catalog, so a new test needs a year or a date range
    /// that no other test here uses.
    /// </summary>
    public ReportsTests(Services.DAL.Tests.StandIn db) { db.Use("ReportsTests"); }

    [Fact]
    public void HkInOutByMonthAndCustomer_MonthWithOnlyOutboundKeepsItsMonth()
    {
        // HK1 leaves the Hong Kong warehouse in month 3 with a 1500-weight waybill from C001. HK2
        // enters it in month 4 with a 2500-weight waybill from C002, which has no customer record.
        DbHelper.ExecuteSql(@"
INSERT INTO TB_BaseAddressInfo (Addr_Code, Addr_CodeName, BussinArea) VALUES ('HKG', N'HKG-香港', N'华南'), ('SZX', N'SZX-深圳市', N'华南')
INSERT INTO T_custExisting (Cust_Code, Cust_Name) VALUES ('C001', N'客户一')
INSERT INTO TB_CustBookingInfo (BK_WB_NO, BK_BillCustCode, BK_BeginCity_Name, BK_EndCity_Name, BK_ToT_CHG_WT) VALUES
 ('9000-1234', 'C001', N'HKG-香港', N'SZX-深圳市', 1500), ('9000-1235', 'C002', N'SZX-深圳市', N'HKG-香港', 2500)
INSERT INTO TB_TransTruckInfo (PC_NO, PC_IN_STOCK, PC_OUT_STOCK, PC_StartDateTime) VALUES
 ('HK1', NULL, N'HKWH-香港软通仓', '2024-03-05 10:00'), ('HK2', N'HKWH-香港软通仓', NULL, '2024-04-07')
INSERT INTO TB_TransTruckDet (PC_NO, PC_WB_NO) VALUES ('HK1', '9000-1234'), ('HK2', '9000-1235')");

        // The second argument is a business-area filter; an empty string keeps every area.
        DataSet ds = ReportsQueryFunctions.InOutHKStockAnalyze("2024", "");

        DataTable m = ds.Tables["InOutHKStockAnalyze"];
        Assert.Equal(new[] { "03", "04" }, new[] { m.Rows[0]["Bk_Month"], m.Rows[1]["Bk_Month"] });
        // HK1, the order leaving the Hong Kong warehouse, is counted under In, and HK2, the order
        // entering it, under Out.
        Assert.Equal(1, m.Rows[0]["InCts"]);
        // Weight is shown in thousands: 1500 becomes 1.5.
        Assert.Equal(1.5m, m.Rows[0]["InWts"]);
        // Month 4 has only an Out order and still keeps its own year and month values.
        Assert.Equal("2024", m.Rows[1]["Bk_year"]);
        Assert.Equal(2.5m, m.Rows[1]["OutWts"]);
        DataTable cts = ds.Tables["InOutHKStockAnalyze_ByCts"], wts = ds.Tables["InOutHKStockAnalyze_ByWts"];
        // In the count pivot, each month is a column named "03", "04" and so on; this row's sum is
        // 0 + 1 = 1.
        Assert.Equal(new object[] { "出口", 1m, 0m, 1m }, new[] { cts.Rows[1]["types"], cts.Rows[1]["sum"], cts.Rows[1]["03"], cts.Rows[1]["04"] });
        // The total row of the weight pivot is 1.5 + 2.5 = 4.
        Assert.Equal(new object[] { "合计", 4m }, new[] { wts.Rows[2]["types"], wts.Rows[2]["sum"] });
        DataTable cst = ds.Tables["InOutHKStockAnalyze_ByCst"];
        // C002 is listed first and still gets a row although it has no customer record.
        Assert.Equal("C002", cst.Rows[0]["Cust_Code"]);
        Assert.Equal(2.5m, cst.Rows[0]["OutWts04"]);
        Assert.Equal(new object[] { "客户一", 1, 1.5m }, new[] { cst.Rows[1]["Cust_Name"], cst.Rows[1]["InCts03"], cst.Rows[1]["InWtsSum"] });

        // No seeded address is in this area, so the report has no rows.
        Assert.Equal(0, ReportsQueryFunctions.InOutHKStockAnalyze("2024", "华北").Tables[0].Rows.Count);
    }

    [Fact]
    public void TrucksAndSuppliersRankedByOutputInRmbWithFuel()
    {
        // The March rate turns HKD into RMB at 0.9. OV4's amount of 8 does not reach the totals:
        // the second vehicle's AtmSum stays 5000 and its count stays 1.
        DbHelper.ExecuteSql(@"
INSERT INTO T_TransVehicle_Info (Landmass_Mark, Vehicle_Manage_Type, Vehicle_Type, Vehicle_Kind, SystemState) VALUES (N'沪A12345', N'自营', '9.6T', N'厢式', 'Y')
INSERT INTO T_TransCompany_Info (Company_Code, Company_Name, company_kind) VALUES ('V01', N'上海运输', N'企业'), ('V02', N'个人车主', N'个人')
INSERT INTO T_baseBalanceExchange_Rate VALUES ('2023-03', N'人民币', N'港币', 0.9)
INSERT INTO TB_TransTruckInfo (PC_NO, PC_CAR_NO, PC_VENCODE, PC_OPT_TYPE, PC_AMT, PC_AMT_CCY, PC_Addi_Amt, PC_Unusual_Amt, PC_StartDateTime) VALUES
 ('OV1', N'沪A12345', 'V01', 'TL', 3000, 'RMB', 0, 0, '2023-03-05'), ('OV2', N'沪A12345', 'V01', 'TL', 1000, 'HKD', 100, 0, '2023-03-20'),
 ('OV3', N'粤B00001', 'V02', 'PS', 5000, 'RMB', 0, 0, '2023-04-01'), ('OV4', N'粤B00001', 'V02', 'PS', 8, 'RMB', 0, 0, '2023-04-02')
INSERT INTO TB_transVehicleOil (Landmass_Mark, AddOil_Date, Oil_Num, Oil_Money, Oil_CurrencyType) VALUES
 (N'沪A12345', '2023-03-10', 100, 1000, 'HKD'), (N'沪A12345', '2023-04-10', 50, 400, 'RMB')");

        DataTable t = ReportsQueryFunctions.VechileOutputValueAnalyze("2023", "", "", "", "", "", "").Tables[0];
        Assert.Equal("VechileOutputValueAnalyze", t.TableName);
        // The second vehicle, at 5000, ranks above the first at 3990, so rows run from highest RMB
        // output down.
        Assert.Equal(new object[] { "粤B00001", 5000m, 1, 1L }, new[] { t.Rows[0]["PC_CAR_NO"], t.Rows[0]["AtmSum"], t.Rows[0]["CtsSum"], t.Rows[0]["NoSum"] });
        // 3990 = 3000 + (1000 + 100) × 0.9. PC_Addi_Amt is added before converting.
        Assert.Equal(new object[] { 3990m, 2, 1L, 2L }, new[] { t.Rows[1]["Atm03"], t.Rows[1]["Cts03"], t.Rows[1]["No03"], t.Rows[1]["NoSum"] });
        // Fuel is 1000 HKD × 0.9 + 400 RMB = 900 + 400 = 1300.
        Assert.Equal(1300m, t.Rows[1]["Oil_Money"]);
        Assert.Equal(0.325815m, t.Rows[1]["ooRate"]); // 1300 / 3990 at the scale SQL Server gives

        // Each filter is an " AND" fragment written with the report's aliases tv and t, and the
        // last argument is a list of months. With "3", only the March fuel remains: 100 units and
        // 900 RMB.
        t = ReportsQueryFunctions.VechileOutputValueAnalyze("2023", " AND tv.Vehicle_Manage_Type='自营'", " AND t.PC_OPT_TYPE='TL'",
            " AND tv.Vehicle_Kind='厢式'", " AND tv.Vehicle_Type='9.6T'", " AND t.PC_CAR_NO='沪A12345'", "3").Tables[0];
        Assert.Equal(new object[] { 1, "沪A12345", 3990m, 100m, 900m }, new[] { t.Rows.Count, t.Rows[0]["PC_CAR_NO"], t.Rows[0]["AtmSum"], t.Rows[0]["Oil_Num"], t.Rows[0]["Oil_Money"] });

        DbHelper.ExecuteSql("INSERT INTO TB_OilInfo (Car_No, Oil_Date, Oil_QTY, Oil_AMT) VALUES (N'沪A12345', '2023-03-15', 20, 200)");
        t = ReportsQueryFunctions.VechileOutputValueAnalyze("2023", "", "", "", "", "", "").Tables[0];   // fuel in both tables: one row
        // Fuel from TB_OilInfo is added to the same vehicle row instead of a new one: 100 + 50 +
        // 20 = 170 units and 1300 + 200 = 1500 money.
        Assert.Equal(new object[] { 2, 170m, 1500m }, new[] { t.Rows.Count, t.Rows[1]["Oil_Num"], t.Rows[1]["Oil_Money"] });

        // The month list may contain spaces after commas, and the company filter uses the alias
        // com.
        t = ReportsQueryFunctions.VechileOutputValueAnalyze_BySupplier("2023", "", "", "", "", " AND com.Company_Name LIKE '%运输%'", "3, 4").Tables[0];
        Assert.Equal(new object[] { 1, "V01", "上海运输", 3990m, 2 }, new[] { t.Rows.Count, t.Rows[0]["Company_Code"], t.Rows[0]["Company_Name"], t.Rows[0]["Atm03"], t.Rows[0]["CtsSum"] });
    }

    [Fact]
    public void TrunkDeparturesAndArrivalsByAreaAndCityWithTotalLast()
    {
        // The plan dates are set relative to today, so they stay in the report's window whenever
        // the test runs.
        string d1 = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"), d2 = DateTime.Today.AddDays(3).ToString("yyyy-MM-dd");
        DbHelper.ExecuteSql(string.Format(@"
INSERT INTO TB_BaseAddressInfo (Addr_Code, Addr_CodeName, BussinArea, City_CodeName) VALUES ('SHA', N'SHA-上海市', N'华东', N'SHA-上海市'), ('SUZ', N'SUZ-苏州市', N'华中', N'SUZ-苏州市')
INSERT INTO TB_TransTruckInfo (PC_NO, PC_LONG_SHORT, PC_STATUS, PC_BussinType, PC_BeginName, PC_EndName, PC_PLAN_CarType, PC_TRUCK_TYPE, PC_Plan_StartDateTime, PC_Plan_ArriveDateTime) VALUES
 ('TP1', 'LCN', '0', N'正常', N'SHA-上海市', N'SUZ-苏州市', '9.6T', N'陆运', '{0} 08:00', '{1} 18:00'),
 ('TP2', 'LCN', '1', N'正常', N'SHA-上海市', N'SUZ-苏州市', '9.6T', N'陆运', '{0} 09:00', '{1} 18:00'),
 ('TP3', 'LCN', '1', N'异常派车', N'SHA-上海市', N'SUZ-苏州市', '9.6T', N'陆运', '{0} 09:00', '{1} 18:00'),
 ('TP4', 'SCN', '1', N'正常', N'SHA-上海市', N'SUZ-苏州市', '9.6T', N'陆运', '{0} 09:00', '{1} 18:00'),
 ('TP5', 'LCN', '2', N'正常', N'SUZ-苏州市', N'SHA-上海市', N'小车', N'空运', '{0} 09:00', '{0} 20:00')", d1, d2));

        // This report returns a JSON string, so it is deserialized into the summary model.
        var list = JsonConvert.DeserializeObject<List<Mdl_CustPlanVehicleSum>>(ReportsQueryFunctions.GetCustPlanVehicleInf(" AND PC_TRUCK_TYPE='陆运'"));
        Mdl_CustPlanVehicleSum east = list.Find(s => s.bussinArea == "华东"), mid = list.Find(s => s.bussinArea == "华中");
        // The two areas come first and the total row "合计" is always last.
        Assert.Equal(new object[] { 3, "合计" }, new object[] { list.Count, list[2].bussinArea });
        Assert.Equal(new[] { d1, d2 }, east.dateTile);
        // Four land orders start in SHA-上海市, but only two of them are counted in bgsumT1.
        Assert.Equal(new object[] { "SHA-上海市", 2, 2 }, new object[] { east.dtlList[0].city, east.dtlList[0].bgsumT1, east.bgSums });
        Assert.Equal(new object[] { "SUZ-苏州市", 2, 0 }, new object[] { mid.dtlList[0].city, mid.arrSumT2, mid.bgsumT1 });
        Assert.Equal(new[] { 2, 2, 0 }, new[] { list[2].bgsumT1, list[2].arrSumT2, list[2].arrSumC1 });

        // Without the truck-type filter, TP5 (small car, SUZ to SHA) adds 1 to the departure and
        // arrival C1 counts.
        list = JsonConvert.DeserializeObject<List<Mdl_CustPlanVehicleSum>>(ReportsQueryFunctions.GetCustPlanVehicleInf(""));
        Assert.Equal(new[] { 1, 1, 1 }, new[] { list[2].bgsumC1, list[2].arrSumC1, list.Find(s => s.bussinArea == "华中").dtlList[0].bgsumC1 });
    }

    [Fact]
    public void ReceivablePayableAndBalanceByMonthInTenThousands()
    {
        // Rows R1, P1 and P2 are in RMB; R2 and P3 are in HKD, and only March has an exchange
        // rate.
        DbHelper.ExecuteSql(@"
INSERT INTO T_baseBalanceExchange_Rate VALUES ('2022-03', N'人民币', N'港币', 0.9)
INSERT INTO T_Balance_ReceivableInfo (BillNo, TermOfPayment, CurrencyType, AmountReceivable, ReceivedMoney) VALUES
 ('R1', '2022-03-31', 'RMB', 50000, 10000), ('R2', '2022-03-15', 'HKD', 10000, 0)
INSERT INTO T_Balance_PayableInfoOfTrans (BillNo, PayDate, CurrencyType, PayMoney, PayedMoney) VALUES
 ('P1', '2022-03-10', 'RMB', 10000, 5000), ('P2', '2022-03-20', 'RMB', 10000, 0), ('P3', '2022-02-20', 'HKD', 20000, 0)");

        DataTable t = ReportsQueryFunctions.Get_ReceivePayforSumByMonth(2022, false).Tables["V_ReceivableByInfoFollow"];
        // Money is shown in ten-thousands: 50000 becomes 5. The RMB-summed column adds converted
        // HKD: 5 + 1 × 0.9 = 5.9.
        Assert.Equal(new object[] { "应收", 5m, 1m, 5.9m, 5m }, new[] { t.Rows[0]["projects"], t.Rows[0]["c_3R"], t.Rows[0]["c_3H"], t.Rows[0]["c_3RS"], t.Rows[0]["sumR"] });
        // P3's HKD amount of 2 in month 2, which has no rate row, carries into sumRS as 2: 2 + 2 =
        // 4.
        Assert.Equal(new object[] { "应付", 2m, 2m, 2m, 4m }, new[] { t.Rows[1]["projects"], t.Rows[1]["c_3R"], t.Rows[1]["sumR"], t.Rows[1]["c_2H"], t.Rows[1]["sumRS"] });
        // The balance row is receivable minus payable: 5 − 2 = 3, 5.9 − 2 = 3.9 and 5.9 − 4 = 1.9.
        Assert.Equal(new object[] { "结余", 3m, 3.9m, -2m, 1.9m }, new[] { t.Rows[2]["projects"], t.Rows[2]["c_3R"], t.Rows[2]["c_3RS"], t.Rows[2]["c_2RS"], t.Rows[2]["sumRS"] });
        // No column is built for month 4, where nothing was seeded.
        Assert.False(t.Columns.Contains("c_4R"));

        t = ReportsQueryFunctions.Get_ReceivePayforSumByMonth(2022, true).Tables[0];
        // With true, the outstanding amount is used instead: (50000 − 10000) / 10000 = 4 and (5000
        // + 10000) / 10000 = 1.5, leaving a balance of 2.5.
        Assert.Equal(new object[] { 4m, 1.5m, 2.5m }, new[] { t.Rows[0]["c_3R"], t.Rows[1]["c_3R"], t.Rows[2]["c_3R"] });
    }

    [Fact]
    public void Reports_BadArgumentsOrNoDataGiveEmptyResults()
    {
        // Even with this receivable row, the year report below still returns no tables.
        DbHelper.ExecuteSql(@"INSERT INTO T_Balance_ReceivableInfo (BillNo, TermOfPayment, CurrencyType, AmountReceivable, ReceivedMoney) VALUES ('R9', '2021-05-31', 'RMB', 100, 0)");

        // An empty year or a year that is not a number gives a DataSet with no tables, not an
        // exception.
        Assert.Empty(ReportsQueryFunctions.InOutHKStockAnalyze("", "").Tables);
        Assert.Empty(ReportsQueryFunctions.InOutHKStockAnalyze("20x4", "").Tables);
        Assert.Empty(ReportsQueryFunctions.VechileOutputValueAnalyze("year", "", "", "", "", "", "").Tables);
        // A month list with any entry that is not a number makes the whole report empty.
        Assert.Empty(ReportsQueryFunctions.VechileOutputValueAnalyze("2023", "", "", "", "", "", "3,x").Tables);
        Assert.Empty(ReportsQueryFunctions.VechileOutputValueAnalyze_BySupplier("2023", "", "", "", "", "", "March").Tables);
        // With no matching plans this report returns an empty string, not an empty JSON list.
        Assert.Equal("", ReportsQueryFunctions.GetCustPlanVehicleInf(" AND PC_TRUCK_TYPE='海运'"));
        Assert.Empty(ReportsQueryFunctions.Get_ReceivePayforSumByMonth(2021, false).Tables);
        Assert.Empty(ReportsQueryFunctions.Get_ReceivePayforSumByMonth(1999, false).Tables);
    }
}
