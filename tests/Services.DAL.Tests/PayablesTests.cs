/*
 * Tests carrier payables in DAL_PayForFee and Frm_LoansAudit. Covered are a freight review page
 * with cost lines pivoted into columns, and bills made either of orders or one per truck with its
 * monthly management fees. Also covered are bill audit that writes follow-up payable rows, and
 * driver loan approval. Seed writes orders, car records, cost lines and fees under a prefix, so
 * each test's rows stay apart. Bills link back through AP_NO on orders and Bill_Code on fees, and
 * deleting a bill clears those links.
 */
using System;
using System.Data;
using DBUtility;
using Services.DAL;
using Services.DAL.Pay;
using Services.DAL.Truck;
using Xunit;
using static Services.DAL.Tests.StandIn;

// Carrier payables: freight review, payment bills, bill audit, driver loans.
[Collection("db")]
public class PayablesTests
{
    public PayablesTests(Services.DAL.Tests.StandIn db) { db.Use("PayablesTests"); }

    // three orders of carrier V001 on cars p1..p3 (p2 self-operated), one cost line each
    static void Seed(string p)
    {
        // For prefix F: F1 is 1000 RMB on FA, F2 is 900 RMB on FB (自营, commission 300), and F3 is
        // 500 HKD on FC. Costs are 50 (type 1) and 999 (type 4) on F1 and 80 HKD (type 2) on F3.
        // Fees are M01 200 and M15 10 on FA, and M01 150 on FC.
        DbHelper.ExecuteSql(string.Format(@"
INSERT INTO TB_TransTruckInfo (PC_NO, PC_VENCODE, PC_VENNAME, PC_CAR_NO, PC_AMT, PC_AMT_CCY, AP_STATUS) VALUES
 ('{0}1', '{0}V', N'上海某运输', N'{0}A', 1000, 'RMB', 'N'), ('{0}2', '{0}V', N'上海某运输', N'{0}B', 900, 'RMB', 'N'),
 ('{0}3', '{0}V', N'上海某运输', N'{0}C', 500, 'HKD', 'N')
INSERT INTO T_TransVehicle_Info (Landmass_Mark, HongKong_Mark, Vehicle_Manage_Type, Veh_Owner_Name, TiChengFee) VALUES
 (N'{0}A', N'{0}HK', N'国内挂靠', N'赵六', NULL), (N'{0}B', '', N'自营', '', 300)
INSERT INTO TB_TransTruck_Cost (PC_NO, COST_Name, COST_Type, COST_AMT, COST_CCY, COST_RMK) VALUES
 ('{0}1', N'路桥费', '1', 50, 'RMB', N'高速'), ('{0}1', N'罚款', '4', 999, 'RMB', ''), ('{0}3', N'过夜费', '2', 80, 'HKD', '')
INSERT INTO TB_TruckManageFee (COST_CODE, COST_YYMM, Car_Name, COST_AMT, COST_CCY) VALUES
 ('M01', '2024-06', N'{0}A', 200, 'RMB'), ('M15', '2024-06', N'{0}A', 10, 'RMB'), ('M01', '2024-06', N'{0}C', 150, 'RMB')", p));
    }

    [Fact]
    public void ReviewFreightPagesPivotsCostsAndSignsOff()
    {
        Seed("F");
        // Page 1 of size 2; the row count of every page is carried in
        // ExtendedProperties["RowsTotal"].
        DataSet p1 = DAL_PayForFee.GetTrafficPayForFee(" AND PC_VENCODE='FV'", 1, 2);
        DataTable t = p1.Tables["TB_TransTruckInfo"];
        Assert.Equal(new[] { "F1", "F2" }, new[] { t.Rows[0]["PC_NO"], t.Rows[1]["PC_NO"] });
        // Each cost line becomes a column I_<type>_<name>(<currency>), with a 说明 column holding
        // its remark.
        Assert.Equal(50m, Convert.ToDecimal(t.Rows[0]["I_1_路桥费(RMB)"]));
        Assert.Equal("高速", t.Rows[0]["I_1_路桥费(RMB)说明"]);
        // 1000 freight + 50 road toll = 1050; the 999 fine is left out.
        Assert.Equal(1050m, Convert.ToDecimal(t.Rows[0]["Total_RMB"]));   // the type-4 line stays out
        Assert.Equal(300m, Convert.ToDecimal(t.Rows[1]["Total_RMB"]));    // 自营: commission, not PC_AMT
        Assert.Equal(3, p1.ExtendedProperties["RowsTotal"]);

        t = DAL_PayForFee.GetTrafficPayForFee(" AND PC_VENCODE='FV'", 2, 2).Tables["TB_TransTruckInfo"];
        Assert.Equal("F3", ((DataRow)Assert.Single(t.Rows))["PC_NO"]);
        Assert.Equal(80m, Convert.ToDecimal(t.Rows[0]["I_2_过夜费(HKD)"]));
        // F3: 500 + 80 = 580 HKD.
        Assert.Equal(580m, Convert.ToDecimal(t.Rows[0]["Total_HKD"]));

        Assert.True(DAL_PayForFee.Audit(Table(new DataSet(), "t", "PC_NO,AP_SIGN_NAME", "F1", "财务-李四")).IsOK);
        Assert.Equal("Y财务-李四", One("SELECT AP_SIGN_STATUS + AP_SIGN_NAME FROM TB_TransTruckInfo WHERE PC_NO='F1'"));
        // The sign-off shows as an audit state of type P for F1.
        Assert.Equal(1, DAL_TB_TransTruckInfo.GetAuditStateByPcNoS("F1", "P").Tables[0].Rows.Count);
        Assert.True(DAL_PayForFee.UnAudit(Table(new DataSet(), "t", "PC_NO,AP_SIGN_NAME", "F1", "财务-李四")).IsOK);
        Assert.Equal("N", One("SELECT AP_SIGN_STATUS FROM TB_TransTruckInfo WHERE PC_NO='F1'"));
        // An empty DataSet and null are both refused.
        Assert.Equal("DataSet is null.", DAL_PayForFee.Audit(new DataSet()).Message);
        Assert.False(DAL_PayForFee.UnAudit(null).IsOK);
    }

    [Fact]
    public void MakeBillOfOrdersThenDeleteIt()
    {
        Seed("B");
        DataSet ds = CommonClass.GetList("V_TransTruckInfo_PayForFee", " AND PC_NO='B1'");
        // The bill's year and month go in as a second table merged into the orders.
        ds.Merge(Table(new DataSet(), "T_AttemBlanceBill", "Bill_Year,Bill_Month", "2024", "06"));
        var rv = DAL_PayForFee.MakeTrafficBill(ds);
        Assert.True(rv.IsOK, rv.Message);
        string code = rv.Message;
        // Bill codes are AC, yyMMdd, then three digits.
        Assert.Matches("^AC" + DateTime.Now.ToString("yyMMdd") + @"\d{3}$", code);
        // The bill header copies the carrier name, the management type, both plates and the owner
        // from the order's car.
        Assert.Equal("上海某运输|国内挂靠|BA|BHK|赵六", One("SELECT Bill_BalanceCust+'|'+Bill_Type+'|'+FirstCarNumber+'|'+SecondCarNumber+'|'+TranOwner FROM T_AttemBlanceBill WHERE Bill_Code='" + code + "'"));
        // The order is marked billed for period 2024-06.
        Assert.Equal("Y|2024-06", One("SELECT AP_STATUS+'|'+AP_PERIOD FROM TB_TransTruckInfo WHERE AP_NO='" + code + "'"));
        Assert.Equal("B1", ((DataRow)Assert.Single(DAL_PayForFee.GetV_TransTruckInfo_PayForFee(code).Tables[0].Rows))["PC_NO"]);
        Assert.Contains(DAL_PayForFee.GetTrafficPayForBill(" AND Bill_Code='" + code + "'", 1, 20).Tables["V_AttemBlanceBill"].Select(), r => r["Bill_Code"].Equals(code));

        Assert.True(DAL_PayForFee.DeleteTrafficBill(code).IsOK);
        // The concatenation gives "N" only if AP_NO was set back to an empty string.
        Assert.Equal("N", One("SELECT AP_STATUS+AP_NO FROM TB_TransTruckInfo WHERE PC_NO='B1'"));
        Assert.Null(One("SELECT Bill_Code FROM T_AttemBlanceBill WHERE Bill_Code='" + code + "'"));
        // A deleted bill returns no tables at all.
        Assert.Empty(DAL_PayForFee.GetV_TransTruckInfo_PayForFee(code).Tables);
        Assert.Equal("DataSet is null.", DAL_PayForFee.MakeTrafficBill(new DataSet()).Message);
    }

    [Fact]
    public void MakeOneBillPerTruckWithManagementFeesThenDeleteIt()
    {
        Seed("S");
        // Plates and months are passed as quoted SQL lists.
        DataSet fees = DAL_PayForFee.GetTB_TruckManageFee("'SA','SC'", "'2024-06'");
        Assert.Equal(2, fees.Tables[0].Rows.Count);                   // M15 and billed fees stay out
        DataSet ds = CommonClass.GetList("V_TransTruckInfo_PayForFee", " AND PC_NO='S1'");
        ds.Merge(fees);
        // One bill row per truck with an empty Bill_Code. "SA " with a trailing space still
        // matches car SA, as the AP_NO check below shows.
        ds.Merge(Table(new DataSet(), "T_AttemBlanceBill_ST", "Bill_Code,FirstCarNumber,Bill_Year,Bill_Month", "", "SA ", "2024", "06", "", "SC", "2024", "06"));
        Assert.True(DAL_PayForFee.MakeTrafficBill_ST(ds).IsOK);
        // MakeTrafficBill_ST writes the new codes back into the DataSet it was given.
        string a = ds.Tables["T_AttemBlanceBill_ST"].Rows[0]["Bill_Code"].ToString(), c = ds.Tables["T_AttemBlanceBill_ST"].Rows[1]["Bill_Code"].ToString();
        Assert.Equal(a, One("SELECT AP_NO FROM TB_TransTruckInfo WHERE PC_NO='S1'"));
        Assert.Equal(a, One("SELECT Bill_Code FROM TB_TruckManageFee WHERE Car_Name='SA' AND COST_CODE='M01'"));
        Assert.Equal(c, One("SELECT Bill_Code FROM TB_TruckManageFee WHERE Car_Name='SC'"));
        Assert.Null(One("SELECT Bill_Code FROM TB_TruckManageFee WHERE COST_CODE='M15' AND Car_Name='SA'"));

        DataSet bill = DAL_PayForFee.GetV_TransTruckInfo_PayForFee_ST(a);
        Assert.Single(bill.Tables["V_TransTruckInfo_PayForFee"].Rows);
        Assert.Single(bill.Tables["TB_TruckManageFee"].Rows);
        // Bill c has fees but no orders.
        Assert.Single(DAL_PayForFee.GetV_TransTruckInfo_PayForFee_ST(c).Tables["TB_TruckManageFee"].Rows);   // a truck without orders

        Assert.True(DAL_PayForFee.DeleteTrafficBill_ST(a).IsOK);
        Assert.Equal("N", One("SELECT AP_STATUS+AP_NO FROM TB_TransTruckInfo WHERE PC_NO='S1'"));
        // Deleting the bill sets the fee's Bill_Code to an empty string, not null.
        Assert.Equal("", One("SELECT Bill_Code FROM TB_TruckManageFee WHERE Car_Name='SA' AND COST_CODE='M01'"));
        Assert.Null(One("SELECT Bill_Code FROM T_AttemBlanceBill WHERE Bill_Code='" + a + "'"));
    }

    [Fact]
    public void AuditFillsFollowUpUnAuditRefusedOnceRequestedAdjustSetsDeduction()
    {
        Seed("A");
        // Bill ACA holds A1 (1000 + 50 RMB), A3 (500 + 80 HKD) and AA's 200 RMB M01 fee.
        DbHelper.ExecuteSql(@"INSERT INTO T_AttemBlanceBill (Bill_Code, Bill_Year, Bill_Month, WayB_Audit) VALUES ('ACA', '2024', '06', 'N')
UPDATE TB_TransTruckInfo SET AP_NO='ACA', AP_STATUS='Y' WHERE PC_NO IN ('A1','A3')
UPDATE TB_TruckManageFee SET Bill_Code='ACA' WHERE Car_Name='AA' AND COST_CODE='M01'");
        Assert.True(DAL_PayForFee.AdjustTrafficBill("ACA", 100m, "油卡扣款").IsOK);
        // CONVERT shows the deduction with two decimals.
        Assert.Equal("100.00油卡扣款", One("SELECT CONVERT(VARCHAR(20), OtherDeductedFee)+RecMoneyRemark FROM T_AttemBlanceBill WHERE Bill_Code='ACA'"));

        DataSet audit = Table(new DataSet(), "t", "Bill_Code,WayB_AuditingMan", "ACA", "王五");
        Assert.True(DAL_PayForFee.AuditTrafficBill(audit).IsOK);
        Assert.Equal("Y王五", One("SELECT WayB_Audit+WayB_AuditingMan FROM T_AttemBlanceBill WHERE Bill_Code='ACA'"));
        // freight + cost lines (type < 4) per currency, less the management fee and the deduction
        string follow = "SELECT CurrencyType+':'+CONVERT(VARCHAR(20),PayMoney)+':'+CONVERT(VARCHAR(10),PayDate,120) FROM T_Balance_PayableInfoOfTrans WHERE BillNo='ACA' AND CurrencyType=";
        // RMB: 1000 + 50 − 200 fee − 100 deduction = 750. HKD: 500 + 80 = 580. PayDate is the
        // first day of the bill month.
        Assert.Equal("RMB:750.00:2024-06-01", One(follow + "'RMB'"));
        Assert.Equal("HKD:580.00:2024-06-01", One(follow + "'HKD'"));
        Assert.True(DAL_PayForFee.AuditTrafficBill(audit).IsOK);      // audited twice: follow-up rows once
        // Two rows, one per currency, even after two audits.
        Assert.Equal(2, One("SELECT COUNT(*) FROM T_Balance_PayableInfoOfTrans WHERE BillNo='ACA' AND RequestMoney=0"));

        DataSet un = Table(new DataSet(), "t", "Bill_Code", "ACA");
        Assert.True(DAL_PayForFee.ReAuditTrafficBill(un).IsOK);
        Assert.Equal("N", One("SELECT WayB_Audit FROM T_AttemBlanceBill WHERE Bill_Code='ACA'"));
        // Un-audit resets the status and removes the follow-up rows.
        Assert.Equal(0, One("SELECT COUNT(*) FROM T_Balance_PayableInfoOfTrans WHERE BillNo='ACA'"));

        DAL_PayForFee.AuditTrafficBill(audit);
        // A requested amount on one follow-up row blocks the next un-audit.
        DbHelper.ExecuteSql("UPDATE T_Balance_PayableInfoOfTrans SET RequestMoney=100 WHERE BillNo='ACA' AND CurrencyType='RMB'");
        var rv = DAL_PayForFee.ReAuditTrafficBill(un);
        Assert.False(rv.IsOK);
        Assert.StartsWith("跟进表已经请款，不能做改动。账单号：ACA", rv.Message);
        // On refusal both the bill status and the follow-up rows stay as they were.
        Assert.Equal("Y", One("SELECT WayB_Audit FROM T_AttemBlanceBill WHERE Bill_Code='ACA'"));
        Assert.Equal(2, One("SELECT COUNT(*) FROM T_Balance_PayableInfoOfTrans WHERE BillNo='ACA'"));
        Assert.Equal("DataSet is null.", DAL_PayForFee.AuditTrafficBill(new DataSet()).Message);
        Assert.Equal("DataSet is null.", DAL_PayForFee.ReAuditTrafficBill(null).Message);
    }

    [Fact]
    public void ApproveAndWithdrawDriverLoan()
    {
        Seed("L");
        // Takes a JSON array of loan rows; AuditDate comes back as DT below.
        var rv = Frm_LoansAudit.Audit("[{\"PC_NO\":\"L1\",\"Auditor\":\"李四\",\"AuditDate\":\"2024-06-12 10:00:00\"}]");
        Assert.True(rv.IsOK, rv.Message);
        DataRow r = (DataRow)Assert.Single(DAL_TB_TransTruckInfo.GetAuditStateByPcNoS("L1", "LA").Tables[0].Rows);
        Assert.Equal("借款审批|L1|李四", r["AuditType"] + "|" + r["Keys"] + "|" + r["Name"]);
        Assert.Equal(new DateTime(2024, 6, 12, 10, 0, 0), r["DT"]);

        // Withdrawal deletes the TB_LoansAudit row.
        Assert.True(Frm_LoansAudit.UnAudit("[{\"PC_NO\":\"L1\"}]").IsOK);
        Assert.Equal(0, One("SELECT COUNT(*) FROM TB_LoansAudit WHERE PC_NO='L1'"));
        // An empty array is refused with a message naming the method.
        Assert.Equal("未收到有效参数：Frm_LoansAudit.Audit", Frm_LoansAudit.Audit("[]").Message);
        Assert.Equal("未收到有效参数：Frm_LoansAudit.UnAudit", Frm_LoansAudit.UnAudit("[]").Message);
    }
}
