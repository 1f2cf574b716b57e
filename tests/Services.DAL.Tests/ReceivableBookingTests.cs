/*
 * Tests four groups of data access against this class's catalog. Receivable traffic fees are read
 * as a page of the receivables view together with the fee lines of that page's waybills.
 * Sales-price receivable items are saved, replacing earlier rows, and read back. Booking detail
 * and packing lines are written through inline SQL and through stored procedures. Operating costs
 * are saved, paged and deleted. Set builds all input DataSets with the static Table and One
 * helpers, turning every value into text first, and the result objects report success through IsOK
 * and Message.
 */
using System;
using System.Data;
using DBUtility;
using Services.DAL.OrderBill;
using Services.DAL.Receivable;
using Services.DAL.SalesPrices;
using Xunit;
using static Services.DAL.Tests.StandIn;

namespace Services.DAL.Tests
{
    [Collection("db")]
    public class ReceivableBookingTests
    {
        /// <summary>
        /// The constructor clears no tables; only the first test deletes the tables it counts
        /// before seeding.
        /// </summary>
        public ReceivableBookingTests(StandIn db) { db.Use("ReceivableBookingTests"); }

        // a DataSet of string columns (getInsertQry then quotes every value)
        private static DataSet Set(string name, string columns, params object[] values)
        {
            // Null is passed on as it is, because calling ToString on null would throw; any other
            // value becomes its ToString text, so 120.5 is sent as "120.5".
            return Table(new DataSet(), name, columns, Array.ConvertAll(values, v => v == null ? null : (object)v.ToString()));
        }

        [Fact]
        public void Receivables_PageOfViewWithFeeLinesOfItsWaybills()
        {
            // Waybill 9000-1234 gets two RMB fee lines with tax rates 0.06 and 0.09; 9000-1235
            // gets one HKD line. Each waybill has one receivable row.
            DbHelper.ExecuteSql("DELETE FROM TB_AR_Info; DELETE FROM TB_CustBookingInfo; DELETE FROM TB_BillReceiptForDetailAll;"
                + "INSERT INTO TB_CustBookingInfo (BK_WB_NO) VALUES ('9000-1234'); INSERT INTO TB_CustBookingInfo (BK_WB_NO) VALUES ('9000-1235');"
                + "INSERT INTO TB_AR_Info (BK_WB_NO, BK_CHG_WB_NO, BK_CHG_WB_NO_S) VALUES ('9000-1234', 'AR01', 1);"
                + "INSERT INTO TB_AR_Info (BK_WB_NO, BK_CHG_WB_NO, BK_CHG_WB_NO_S) VALUES ('9000-1235', 'AR02', 1);"
                + "INSERT INTO TB_BillReceiptForDetailAll (BK_NO, BK_Rec_Code, BK_CcyCode, BK_TaxRate, BK_Amt) VALUES ('9000-1234', 'TRK', 'RMB', 0.06, 800);"
                + "INSERT INTO TB_BillReceiptForDetailAll (BK_NO, BK_Rec_Code, BK_CcyCode, BK_TaxRate, BK_Amt) VALUES ('9000-1234', 'MISC', 'RMB', 0.09, 50);"
                + "INSERT INTO TB_BillReceiptForDetailAll (BK_NO, BK_Rec_Code, BK_CcyCode, BK_TaxRate, BK_Amt) VALUES ('9000-1235', 'TRK', 'HKD', 0, 300)");

            // Arguments are the filter, page and page size; the fee table holds only the lines of
            // waybills on the returned page.
            DataSet ds = DAL_ReceivAbleTrafficFee.Get_V_TB_AR_Info_B0809(" AND BK_WB_NO='9000-1234'", 1, 20);
            Assert.Equal("AR01", ds.Tables["V_TB_AR_Info_B0809"].Rows[0]["BK_CHG_WB_NO"]);
            DataTable fee = ds.Tables["TB_BillReceiptForDetailAll"];
            // Both lines are 9000-1234's; the 9000-1235 line is left out because that waybill is
            // filtered off the page.
            Assert.Equal(2, fee.Rows.Count);
            Assert.Equal("MISC", fee.Rows[0]["BK_Rec_Code"]);   // highest tax rate first

            // page 2 of size 1 holds the second waybill; a page past the end is clamped to the last page, fee lines too
            ds = DAL_ReceivAbleTrafficFee.Get_V_TB_AR_Info("V_TB_AR_Info_B0809", "", 2, 1);
            Assert.Equal("9000-1235", ds.Tables[0].Rows[0]["BK_WB_NO"]);
            Assert.Equal("TRK", ds.Tables["TB_BillReceiptForDetailAll"].Rows[0]["BK_Rec_Code"]);
            ds = DAL_ReceivAbleTrafficFee.Get_V_TB_AR_Info_B0809("", 5, 1);
            // Page 5 of size 1 over 2 rows is clamped to ceil(2/1) = 2, and CurrentPage reports
            // the clamped page.
            Assert.Equal(2, ds.ExtendedProperties["CurrentPage"]);
            Assert.Equal("9000-1235", ds.Tables[0].Rows[0]["BK_WB_NO"]);
            Assert.Equal("TRK", ds.Tables["TB_BillReceiptForDetailAll"].Rows[0]["BK_Rec_Code"]);
        }

        [Fact]
        public void SalesPriceRecItems_SaveReplacesTinRowsAndReadBack()
        {
            // Seeds a TOUT item and a route row for RP2406001, and a route-time row only for
            // RP2406002, so the read below finds no route time.
            DbHelper.ExecuteSql("INSERT INTO TB_SalesPriceRecItem (RP_NO, RP_Rec_Code) VALUES ('RP2406001', 'TOUT');"
                + "INSERT INTO TB_SalesPriceRoute (RP_NO) VALUES ('RP2406001'); INSERT INTO TB_SalesPriceRouteTime (RP_NO) VALUES ('RP2406002')");
            var dal = new DAL_SalesPriceRecItem();
            // Two TIN rows are saved with RowIDs 7 and 8.
            var rvc = dal.SaveRecItems(Set("TB_SalesPriceRecItem", "RP_RowID,RP_NO,RP_Rec_Code", 7, "RP2406001", "TIN", 8, "RP2406001", "TIN"));
            Assert.True(rvc.IsOK, rvc.Message);
            DataSet ds = dal.GetPriceRecItemInfo("RP2406001");
            // Only the two TIN rows come back; the seeded TOUT row stays in the table, as the
            // count below confirms, but this read does not return it.
            Assert.Equal(2, ds.Tables["TB_SalesPriceRecItem"].Rows.Count);
            Assert.Single(ds.Tables["TB_SalesPriceRoute"].Rows);
            Assert.Empty(ds.Tables["TB_SalesPriceRouteTime"].Rows);

            // Saving one TIN row replaces the earlier TIN rows of the same RP_NO instead of adding
            // to them, leaving 1.
            Assert.True(dal.SaveRecItems(Set("TB_SalesPriceRecItem", "RP_NO,RP_Rec_Code", "RP2406001", "TIN")).IsOK);
            Assert.Single(dal.GetPriceRecItemInfo("RP2406001").Tables["TB_SalesPriceRecItem"].Rows);
            Assert.Equal(1, One("SELECT COUNT(*) FROM TB_SalesPriceRecItem WHERE RP_Rec_Code='TOUT'"));

            // Both an empty DataSet and a table with no rows fail with the same parameter-error
            // message.
            Assert.Equal("参数错误。", dal.SaveRecItems(new DataSet()).Message);
            Assert.Equal("参数错误。", dal.SaveRecItems(Set("TB_SalesPriceRecItem", "RP_NO,RP_Rec_Code")).Message);
        }

        [Fact]
        public void BookingDetail_AddUpdateListDeleteInlineAndByProc()
        {
            const string cols = "BK_WB_NO,BK_LINENO,BK_OLD_NO,BK_ITM_NO,BK_ITM_NAME,BK_PO_NO,BK_INV_NO,BK_ITM_QTY,BK_ITM_QTY_UNIT,"
                + "BK_ITM_PRICE,BK_ITM_AMT,BK_ITM_CcyCode,BK_ITM_PLT,BK_ITM_CTN,BK_ITM_WT,BK_ITM_NT,BK_ITM_VOL";
            // Builds a one-row detail set for waybill 9000-1234 with the given line number and
            // item name; every other column is fixed.
            Func<int, string, DataSet> line = (no, name) => Set("TB_CustBookingDetail", cols,
                "9000-1234", no, "", "P01", name, "PO1", "INV1", 10, "台", 100, 1000, "RMB", 1, 10, 120.5, 110, 0.8);

            DAL_TB_CustBookingDetail.Add(line(1, "笔记本电脑"));
            Assert.True(DAL_TB_CustBookingDetail.Exists("9000-1234"));
            DAL_TB_CustBookingDetail.AddByProc(line(2, "显示器"));
            Assert.True(DAL_TB_CustBookingDetail.Update(line(1, "平板电脑")));
            Assert.True(DAL_TB_CustBookingDetail.UpdateByProc(line(2, "键盘")));
            Assert.False(DAL_TB_CustBookingDetail.UpdateByProc(line(3, "鼠标")));
            DataTable dt = DAL_TB_CustBookingDetail.GetListByPage(" AND BK_WB_NO='9000-1234'", "BK_LINENO", 1, 10, "").Tables[0];
            Assert.Equal(new object[] { "平板电脑", "键盘" }, new[] { dt.Rows[0]["BK_ITM_NAME"], dt.Rows[1]["BK_ITM_NAME"] });
            // The weight was sent as the text "120.5" and reads back as the decimal 120.5m.
            Assert.Equal(120.5m, dt.Rows[1]["BK_ITM_WT"]);
            DataSet noPlt = line(3, "鼠标");
            noPlt.Tables[0].Rows[0]["BK_ITM_PLT"] = DBNull.Value;   // a line without pallets writes NULL
            // Both the add and the update procedure must accept DBNull for the pallet count; the
            // count query then finds the single NULL row.
            DAL_TB_CustBookingDetail.AddByProc(noPlt);
            Assert.True(DAL_TB_CustBookingDetail.UpdateByProc(noPlt));
            Assert.Equal(1, One("SELECT COUNT(*) FROM TB_CustBookingDetail WHERE BK_LINENO=3 AND BK_ITM_PLT IS NULL"));

            // Delete takes the waybill number and removes all of its lines at once.
            Assert.True(DAL_TB_CustBookingDetail.Delete("9000-1234"));
            Assert.Empty(DAL_TB_CustBookingDetail.GetList(" AND BK_WB_NO='9000-1234'").Tables[0].Rows);
            DAL_TB_CustBookingDetail.AddByProc(line(1, "笔记本电脑"));
            Assert.True(DAL_TB_CustBookingDetail.DeleteByProc("9000-1234"));
            Assert.False(DAL_TB_CustBookingDetail.Exists("9000-1234"));
            // A null DataSet makes Update return false instead of throwing.
            Assert.False(DAL_TB_CustBookingDetail.Update(null));
        }

        [Fact]
        public void BookingPacking_AddUpdateListDeleteInlineAndByProc()
        {
            // Builds a one-row packing set for waybill 9000-1234 with the given line number and
            // package type; the sizes, quantity and volume are fixed.
            Func<int, string, DataSet> line = (no, type) => Set("TB_CustBookingPacking",
                "BK_WB_NO,BK_Line,BK_PK_TYPE,BK_PLT_NO,BK_PK_LH,BK_PK_WH,BK_PK_HH,BK_PK_QTY,BK_PK_VOL",
                "9000-1234", no, type, "PLT1", 1.2, 1.0, 1.5, 2, 3.6);

            DAL_TB_CustBookingPacking.Add(line(1, "木箱"));
            DAL_TB_CustBookingPacking.AddByProc(line(2, "纸箱"));
            Assert.True(DAL_TB_CustBookingPacking.Exists("9000-1234"));
            Assert.True(DAL_TB_CustBookingPacking.Update(line(2, "托盘")));
            Assert.True(DAL_TB_CustBookingPacking.UpdateByProc(line(1, "铁架")));
            DataTable dt = DAL_TB_CustBookingPacking.GetListByPage("", "", 1, 1, "BK_Line,BK_PK_TYPE").Tables[0];
            Assert.Equal("托盘", ((DataRow)Assert.Single(dt.Rows))["BK_PK_TYPE"]);   // default order RowID desc
            Assert.Equal(2, DAL_TB_CustBookingPacking.GetList(" AND BK_PK_TYPE IN ('铁架','托盘')").Tables[0].Rows.Count);
            DataSet noVol = line(3, "散货");
            noVol.Tables[0].Rows[0]["BK_PK_VOL"] = DBNull.Value;   // a package without volume writes NULL
            DAL_TB_CustBookingPacking.AddByProc(noVol);
            Assert.True(DAL_TB_CustBookingPacking.UpdateByProc(noVol));
            Assert.Equal(1, One("SELECT COUNT(*) FROM TB_CustBookingPacking WHERE BK_Line=3 AND BK_PK_VOL IS NULL"));

            Assert.True(DAL_TB_CustBookingPacking.DeleteByProc("9000-1234"));
            Assert.False(DAL_TB_CustBookingPacking.Exists("9000-1234"));
            // Delete returns false once the procedure has already removed every row of the
            // waybill.
            Assert.False(DAL_TB_CustBookingPacking.Delete("9000-1234"));
        }

        [Fact]
        public void OperateCostDp_SavePageDelete()
        {
            // A null RowID marks the row as new, so SaveRecorders inserts it.
            DataSet ds = Set("T_OperateCost_DP", "RowID,PC_NO,COST_CODE,COST_Name,COST_AMT,COST_CCY", null, "SHA240612001", "F01", "过路费", 120, "RMB");
            // RecordDate is added empty, yet it reads back filled, so the save supplies it.
            ds.Tables[0].Columns.Add("RecordDate", typeof(DateTime));
            var rvc = DAL_OperateCost_DP.SaveRecorders(ds);
            Assert.True(rvc.IsOK, rvc.Message);

            DataSet page = DAL_OperateCost_DP.GetListByPager("", 1, 20);
            DataRow row = page.Tables["T_OperateCost_DP"].Rows[0];
            Assert.Equal(1, page.ExtendedProperties["RowsTotal"]);
            Assert.Equal(120m, row["COST_AMT"]);
            Assert.NotEqual(DBNull.Value, row["RecordDate"]);

            // DeleteDP takes the paged DataSet itself and removes the rows in its T_OperateCost_DP
            // table.
            Assert.True(DAL_OperateCost_DP.DeleteDP(page).IsOK);
            Assert.Equal(0, DAL_OperateCost_DP.GetListByPager("", 1, 20).ExtendedProperties["RowsTotal"]);
            // An empty DataSet and a null argument give the same message.
            Assert.Equal("DataSet is null.", DAL_OperateCost_DP.SaveRecorders(new DataSet()).Message);
            Assert.Equal("DataSet is null.", DAL_OperateCost_DP.DeleteDP(null).Message);
        }
    }
}
