/*
 * Runs add, update, list, soft delete, hard delete and paging of cost items through
 * DAL_TB_BaseCostItemInfo, using both the plain methods and the ByProc ones. Results are read back
 * directly from TB_BaseCostItemInfo.
 */
using System.Data;
using DAL;
using DBUtility;
using Xunit;
using Services.DAL;
using Services.DAL.Tests;
using static Services.DAL.Tests.StandIn;

[Collection("db")]
public class CostItemTests
{
    public CostItemTests(StandIn db) { db.Use("CostItemTests"); }

    /// <summary>
    /// Builds a one-row TB_BaseCostItemInfo table in which only code and name vary. The other five
    /// columns take the fixed values in the listed order.
    /// </summary>
    static DataSet Item(string code, string name)
    {
        return Table(new DataSet(), "TB_BaseCostItemInfo", "CostCode,CostName,CostTypeName,CostType,CostActType,CostCcyCode,CostClass",
            code, name, "other", "3", "AP", "RMB", "TRUCK");
    }

    static string Name(string code)
    {
        return CommonClass.getSingleStringFrmSqlQry("SELECT CostName FROM TB_BaseCostItemInfo WHERE CostCode='" + code + "'");
    }

    [Fact]
    public void AddUpdateListAndDelete()
    {
        DAL_TB_BaseCostItemInfo.Add(Item("F01", "toll"));
        Assert.True(DAL_TB_BaseCostItemInfo.Exists("F01"));
        Assert.True(DAL_TB_BaseCostItemInfo.Update(Item("F01", "bridge")));
        DataSet ds = DAL_TB_BaseCostItemInfo.GetList(" AND CostType='3'");
        Assert.Equal("bridge", ds.Tables["TB_BaseCostItemInfo"].Select("CostCode='F01'")[0]["CostName"]);

        // DeleteByStatus only sets BK_STATUS to 'D' and leaves the row, so the hard Delete after
        // it still finds it.
        DAL_TB_BaseCostItemInfo.DeleteByStatus("F01");
        Assert.Equal("D", CommonClass.getSingleStringFrmSqlQry("SELECT BK_STATUS FROM TB_BaseCostItemInfo WHERE CostCode='F01'"));
        Assert.True(DAL_TB_BaseCostItemInfo.Delete("F01"));
        Assert.False(DAL_TB_BaseCostItemInfo.Exists("F01"));
    }

    [Fact]
    public void ByProc_AndUnknownCodeGivesFalse()
    {
        DAL_TB_BaseCostItemInfo.AddByProc(Item("P01", "parking"));
        Assert.Equal("parking", Name("P01"));
        Assert.True(DAL_TB_BaseCostItemInfo.UpdateByProc(Item("P01", "loading")));
        Assert.Equal("loading", Name("P01"));
        Assert.True(DAL_TB_BaseCostItemInfo.DeleteByProc("P01"));
        Assert.False(DAL_TB_BaseCostItemInfo.Exists("P01"));

        // A code with no row makes Update, UpdateByProc and DeleteByProc return false rather than
        // throw.
        Assert.False(DAL_TB_BaseCostItemInfo.Update(Item("NONE", "x")));
        Assert.False(DAL_TB_BaseCostItemInfo.UpdateByProc(Item("NONE", "x")));
        Assert.False(DAL_TB_BaseCostItemInfo.DeleteByProc("NONE"));
    }

    [Fact]
    public void Pager_SecondPageAndClampPastEnd()
    {
        DbHelper.ExecuteSql("INSERT INTO TB_BaseCostItemInfo (CostCode, CostName, CostClass) VALUES ('G1','a','PG'),('G2','b','PG'),('G3','c','PG')");
        // There are 3 rows at 2 per page, so page 2 holds a single row, G1.
        DataSet ds = DAL_TB_BaseCostItemInfo.GetListByPager(" AND CostClass='PG'", 2, 2, "*");
        Assert.Equal(2, ds.ExtendedProperties["CurrentPage"]);
        Assert.Equal(3, ds.ExtendedProperties["RowsTotal"]);
        Assert.Equal("G1", ((DataRow)Assert.Single(ds.Tables["TB_BaseCostItemInfo"].Rows))["CostCode"]);

        // Page 9 is past the end and comes back as the last page, ceil(3/2) = 2; this shows the
        // first number is the page and the second the size.
        ds = DAL_TB_BaseCostItemInfo.GetListByPager(" AND CostClass='PG'", 9, 2, "*");
        Assert.Equal(2, ds.ExtendedProperties["CurrentPage"]);
    }
}
