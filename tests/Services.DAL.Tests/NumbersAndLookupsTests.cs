/*
 * Tests CommonClass's number generators, its transaction helper, its lookups from address to
 * warehouse and city, the express track text and bulk import. Counters live in TB_SysInNum. Each
 * call to a generator takes the next number, and the dated formats start again at 001 for the day.
 * The lookups and the track text are checked against a few seeded rows, and their empty results
 * are checked as well.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DBUtility;
using Xunit;
using Services.DAL;
using Services.DAL.Tests;
using static Services.DAL.Tests.StandIn;

[Collection("db")]
public class NumbersAndLookupsTests
{
    /// <summary>
    /// Today as yyMMdd, e.g. 240612 on 2024-06-12; the date part of every dated number.
    /// </summary>
    static readonly string Day = DateTime.Now.ToString("yyMMdd");

    public NumbersAndLookupsTests(StandIn db) { db.Use("NumbersAndLookupsTests"); }

    [Fact]
    public void SeqNo_ConsecutiveInTheirFormats()
    {
        // Type 2826 gives dash numbers starting at 1000-1000 and going up by one per call.
        Assert.Equal("1000-1000", CommonClass.GetSeqNoWithoutTrans("2826"));
        Assert.Equal("1000-1001", CommonClass.GetSeqNoWithoutTrans("2826"));
        // Dated formats are prefix, yyMMdd, then a three-digit counter from 001.
        Assert.Equal("SHA" + Day + "001", CommonClass.GetSeqNoWithoutTrans("SHA"));

        Assert.Equal("RP" + Day + "001", CommonClass.GetCommonSeqWithDate("RP", null, false));
        // The read-only call shows the next number without taking it, so the following real call
        // still gets 002.
        Assert.Equal("RP" + Day + "002", CommonClass.GetCommonSeqWithDate_ReadOnly("RP"));
        Assert.Equal("RP" + Day + "002", CommonClass.GetCommonSeqWithDate("RP", null, false));

        using (SqlConnection conn = DbHelper.NewConnectionInstance)
        {
            // Both generators run on this transaction's connection; the commit keeps the numbers
            // taken.
            SqlTransaction trans = conn.BeginTransaction();
            Assert.Equal("TC" + Day + "001", CommonClass.GetTcPcSeqNoWithTrans(trans, "TC"));
            Assert.Equal("TC" + Day + "002", CommonClass.GetTcPcSeqNoWithTrans(trans, "TC"));
            // Split numbers append -1, -2, … to the waybill number.
            Assert.Equal("SHA240612001-1", CommonClass.GetWbSplitSeqNoWithTrans(trans, "SHA240612001"));
            Assert.Equal("SHA240612001-2", CommonClass.GetWbSplitSeqNoWithTrans(trans, "SHA240612001"));
            trans.Commit();
        }
    }

    [Fact]
    public void SeqNo_WaybillPastEightDigitsFailsAndKeepsCounter()
    {
        // The counter is at 99999999; the next value, 100000000, has nine digits, so the call
        // throws and the stored counter keeps its old value.
        DbHelper.ExecuteSql("INSERT INTO TB_SysInNum (NUM_TYPE, NUM_START, NUM_DATE) VALUES ('WB_B10', '99999999', '2401')");
        var ex = Assert.Throws<Exception>(() => CommonClass.GetSeqNoWithoutTrans("WB_B10"));
        Assert.StartsWith("取运单号发生错误：100000000", ex.Message);
        Assert.Equal("99999999", CommonClass.getSingleStringFrmSqlQry("SELECT NUM_START FROM TB_SysInNum WHERE NUM_TYPE='WB_B10'"));
    }

    [Fact]
    public void HelpExecSql_FailingStatementRollsBackAll()
    {
        // The second ExecuteNonQuery repeats the insert and breaks the primary key. HelpExecSql
        // returns the error, and the first insert is rolled back with it.
        var rvc = CommonClass.HelpExecSql(cmd =>
        {
            cmd.CommandText = "INSERT INTO TB_BaseWareHouseInfo (STK_CODE) VALUES ('RB1')";
            cmd.ExecuteNonQuery();
            cmd.ExecuteNonQuery();
        });
        Assert.False(rvc.IsOK);
        Assert.Contains("PRIMARY KEY", rvc.Message);
        Assert.Equal(0, CommonClass.getQueryResultCount("TB_BaseWareHouseInfo", " WHERE STK_CODE='RB1'"));
    }

    [Fact]
    public void Lookups_AddressWarehouseAndCity()
    {
        DbHelper.ExecuteSql(@"INSERT INTO TB_BaseAddressInfo (Addr_Code, Addr_Name, AdminCode, STK_Code) VALUES
('KLN', 'Kowloon', 'HKG', 'HKWH'), ('SHA', 'Shanghai', 'CN', 'SHWH');
INSERT INTO TB_BaseWareHouseInfo (STK_CODE, STK_DESC) VALUES ('HKWH', 'HK'), ('SHWH', 'SH');
INSERT INTO T_baseAttem_Area (Area_Code, Area_Name, Area_ParentCode) VALUES ('310000', N'上海市', NULL), ('310115', N'浦东新区', '310000')");

        Assert.True(CommonClass.addrIsInHongKong("KLN"));
        Assert.False(CommonClass.addrIsInHongKong("SHA"));
        Assert.Equal("HKG", CommonClass.getAddrParentCode("Kowloon"));
        // Warehouse SHWH maps to address SHA and the city name; empty or null input gives "".
        Assert.Equal("SHA-上海市", CommonClass.getCityAddrInfoFrmWH("SHWH-上海软通仓"));
        Assert.Equal("", CommonClass.getCityAddrInfoFrmWH(""));
        Assert.Equal("", CommonClass.getCityAddrInfoFrmWH(null));
        Assert.Equal("SH", CommonClass.getStockNameFrmCode("SHWH"));
        // The code before the dash, KLN, maps to warehouse HKWH and its description; an unknown
        // address gives "".
        Assert.Equal("HKWH-HK", CommonClass.getStockNameFrmAddrInfo("KLN-Kowloon"));
        Assert.Equal("", CommonClass.getStockNameFrmAddrInfo("XXX"));

        var cc = new CommonClass();
        // Both methods return the parent area's name and code for a district name, and "" twice
        // when nothing matches.
        Assert.Equal(new[] { "上海市", "310000" }, cc.Selectcity("浦东新区"));
        Assert.Equal(new[] { "上海市", "310000" }, cc.Selectcity2("浦东新区"));
        Assert.Equal(new[] { "", "" }, cc.Selectcity("XXX"));
    }

    [Fact]
    public void TrackInfo_NodesInTimeOrder()
    {
        DbHelper.ExecuteSql(@"INSERT INTO TB_TransTruckInfo (PC_NO, PC_OPT_TYPE, PC_BeginName, PC_StartDateTime, PC_ArriveDateTime)
VALUES ('DS1', 'DS', 'SZX', '2024-06-13 10:00:00', '2024-06-13 15:00:00');
INSERT INTO TB_TransTruckDet (PC_NO, PC_WB_NO) VALUES ('DS1', '9000-1234');
INSERT INTO TB_InStockLabelList (BK_WB_NO, BK_SCAN_INTIME) VALUES ('9000-1234', '2024-06-11 17:30:00')");

        // Nodes in time order, joined by <br>: the scan-in time, the truck start with begin name
        // and PC_NO, then the arrival shown as signed.
        Assert.Equal("2024-06-11 17:30:00  已入仓<br>2024-06-13 10:00:00  SZX 已发车 DS1<br>2024-06-13 15:00:00  已签收",
            new CommonClass().GetExpressGoodsTrackInfo("9000-1234"));
        // A waybill with no nodes gives null, not an empty string.
        Assert.Null(new CommonClass().GetExpressGoodsTrackInfo("9000-0000"));
    }

    [Fact]
    public void ImportData_BulkCopiesRows()
    {
        var cc = new CommonClass();
        // The DataTable takes the target table's name, which the bulk copy writes into.
        Assert.True(cc.ImportData(Table(new DataSet(), "TB_BaseWareHouseInfo", "STK_CODE,STK_DESC", "SZWH", "SZ", "HNWH", "HN").Tables[0]));
        Assert.Equal(2, cc.GetDataSetbysql("SELECT STK_DESC FROM TB_BaseWareHouseInfo").Tables[0].Rows.Count);
        Assert.Equal("SZ", CommonClass.getStockNameFrmCode("SZWH"));
        Assert.Equal("HN", CommonClass.getStockNameFrmCode("HNWH"));
    }
}
