/*
 * Exercises CommonClass's generic data helpers against TB_LoansAudit. Before every test the
 * constructor resets the table to rows W1, W2 and W3, with auditors a, b and c. Static readers,
 * model mappers that build SQL from a Mdl_ object or a DataRow, and instance members that run
 * commands or push a changed DataTable back through adapter commands are each checked against what
 * the rows hold. Later tests cover the pager procedure, DAL_TB_TransTruckInfo's raw SQL methods
 * and Others.DelayOneSecond.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DBUtility;
using Services.MODEL;
using Services.MODEL.Balance.Pay;
using Services.DAL.Common;
using Services.DAL.Truck;
using Xunit;
using Services.DAL;
using Services.DAL.Tests;

[Collection("db")]
public class GenericDataTests
{
    public GenericDataTests(StandIn db)
    {
        db.Use("GenericDataTests");
        // xUnit builds a new instance for each test, so every test starts from exactly these three
        // rows.
        DbHelper.ExecuteSql("DELETE FROM TB_LoansAudit; INSERT INTO TB_LoansAudit (PC_NO, Auditor) VALUES ('W1', 'a'), ('W2', 'b'), ('W3', 'c')");
    }

    [Fact]
    public void StaticReads()
    {
        // The filter is appended after a WHERE, hence its leading AND; the result table takes the
        // source table's name.
        Assert.Equal(2, CommonClass.GetList("TB_LoansAudit", " AND PC_NO<>'W2'").Tables["TB_LoansAudit"].Rows.Count);
        Assert.Equal("W3", CommonClass.GetListWithOrderBy("TB_LoansAudit", "", "PC_NO DESC").Tables[0].Rows[0]["PC_NO"]);
        Assert.Equal(1, CommonClass.getQueryResultCount("TB_LoansAudit", "WHERE PC_NO='W2'"));

        // Page 1 of size 10 over a subquery aliased S. The table is named after the alias, and the
        // filter leaves W2 and W3.
        DataSet ds = CommonClass.GetListByPage("(SELECT PC_NO, Auditor FROM TB_LoansAudit) S", " AND Auditor<>'a'", 1, 10, "PC_NO", "PC_NO");
        Assert.Equal(new object[] { "W2", "W3" }, Column(ds.Tables["S"]));

        // Without a name the table is called "table0"; the second argument sets the name instead.
        Assert.Equal("W1", CommonClass.GetListNoneTableName("SELECT MIN(PC_NO) FROM TB_LoansAudit").Tables["table0"].Rows[0][0]);
        Assert.Equal("b", CommonClass.GetListNoneTableName("SELECT Auditor FROM TB_LoansAudit WHERE PC_NO='W2'", "wh").Tables["wh"].Rows[0][0]);

        Assert.Null(CommonClass.getSingleValueFrmSqlQry("SELECT 1 WHERE 1=0"));
        // COUNT(*) is 3, plus 0.5 gives 3.5.
        Assert.Equal(3.5m, CommonClass.getSingleDecimalFrmSqlQry("SELECT COUNT(*) + 0.5 FROM TB_LoansAudit"));
        // Reads the first column of every row, so three rows give W1, W2 and W3.
        Assert.Equal(new object[] { "W1", "W2", "W3" }, CommonClass.getSingleRowValuesFrmSqlQry("SELECT PC_NO FROM TB_LoansAudit ORDER BY PC_NO"));
    }

    [Fact]
    public void ModelQueries()
    {
        Assert.Equal(3, CommonClass.getListMdlWithSql<Mdl_LoansAudit>("SELECT * FROM TB_LoansAudit").Count);
        Mdl_LoansAudit l = CommonClass.getMdlWithSql<Mdl_LoansAudit>("SELECT * FROM TB_LoansAudit WHERE PC_NO='W2'");
        Assert.Equal("b", l.Auditor);
        // No matching row gives a null model, not an empty one.
        Assert.Null(CommonClass.getMdlWithSql<Mdl_LoansAudit>("SELECT * FROM TB_LoansAudit WHERE PC_NO='none'"));

        l.Auditor = "carl";
        l.AuditDate = new DateTime(2024, 6, 12, 8, 30, 0);
        // The UPDATE built from the model changes exactly one row, the W2 row read above.
        Assert.Equal(1, DbHelper.ExecuteSql(CommonClass.getMdlUpdateQry(l)));
        // CONVERT style 120 cut to 16 characters compares the date down to the minute.
        Assert.Equal("carl|2024-06-12 08:30", CommonClass.getSingleStringFrmSqlQry(
            "SELECT Auditor + '|' + CONVERT(VARCHAR(16), AuditDate, 120) FROM TB_LoansAudit WHERE PC_NO='W2'"));

        DataTable t = new DataTable("TB_LoansAudit");
        t.Columns.Add("PC_NO", typeof(string));
        // A bool column shows how getInsertQry writes booleans into a text column.
        t.Columns.Add("Auditor", typeof(bool));
        t.Rows.Add("W9", true);
        Assert.Equal(1, DbHelper.ExecuteSql(CommonClass.getInsertQry(t.Rows[0])));   // a boolean is written as 1 or 0
        Assert.Equal("1", CommonClass.getSingleStringFrmSqlQry("SELECT Auditor FROM TB_LoansAudit WHERE PC_NO='W9'"));
    }

    [Fact]
    public void InstanceMembers()
    {
        CommonClass cc = new CommonClass();
        Assert.Equal(3, cc.GetDataSetbysqlAndTableName("SELECT * FROM TB_LoansAudit", "wh").Tables["wh"].Rows.Count);
        Assert.Equal(1, cc.excsql("UPDATE TB_LoansAudit SET Auditor='x' WHERE PC_NO='W1'", CommandType.Text));
        Assert.Equal(2, cc.execsql("UPDATE TB_LoansAudit SET Auditor='y' WHERE PC_NO<>'W1'"));
        DataSet ds = cc.SelectDataSet(new SqlCommand("SELECT * FROM TB_LoansAudit; SELECT * FROM TB_LoansAudit WHERE PC_NO='W1'"), new[] { "all", "w1" });
        Assert.Equal(new[] { 3, 1 }, new[] { ds.Tables["all"].Rows.Count, ds.Tables["w1"].Rows.Count });

        // GetDataSetbysql names its table "table".
        DataTable t = cc.GetDataSetbysql("SELECT PC_NO, Auditor FROM TB_LoansAudit ORDER BY PC_NO").Tables["table"];
        t.Rows[0]["Auditor"] = "changed";
        // Rows leave Modified, Deleted and Added, so DBUpdate runs the update, delete and insert.
        // Read back in PC_NO order, W1 changed, W3 y and W4 new give "changed", "y", "new".
        t.Rows[1].Delete();
        t.Rows.Add("W4", "new");
        Assert.True(cc.DBUpdate(t, Cmd("INSERT INTO TB_LoansAudit (PC_NO, Auditor) VALUES (@PC_NO, @Auditor)"),
            Cmd("UPDATE TB_LoansAudit SET Auditor=@Auditor WHERE PC_NO=@PC_NO"), Cmd("DELETE FROM TB_LoansAudit WHERE PC_NO=@PC_NO")));
        Assert.Equal(new object[] { "changed", "y", "new" }, Column(cc.GetDataSetbysql("SELECT Auditor FROM TB_LoansAudit ORDER BY PC_NO").Tables[0]));

        DbHelper.ExecuteSql("DELETE FROM T_baseAttem_Area; INSERT INTO T_baseAttem_Area (Area_Code, Area_Name, Area_ParentCode) VALUES ('A', 'a', NULL), ('B', 'b', 'A')");
        SqlCommand sp = cc.InitSqlSPCommand("P_baseAttem_Area_SlectCityNameandCode", SqlCommandOptEnum.SELECT);
        // The same procedure requested for INSERT gives null.
        Assert.Null(cc.InitSqlSPCommand("P_baseAttem_Area_SlectCityNameandCode", SqlCommandOptEnum.INSERT));
        sp.Parameters.AddWithValue("@Area_Name", "b");
        sp.Parameters.Add("@rstcode", SqlDbType.VarChar, 100).Direction = ParameterDirection.Output;
        // The procedure finds the parent code of area b, which is A, in the output parameter;
        // DBUpdate returns that parameter's value.
        Assert.Equal("A", cc.DBUpdate(sp, "@rstcode"));
        SqlCommand del = new SqlCommand("P_TB_BaseCostItemInfo_Delete") { CommandType = CommandType.StoredProcedure };
        del.Parameters.AddWithValue("@CostCode", "none");
        // Deleting a cost code that has no rows reports 0.
        Assert.Equal(0, cc.DBUpdate(del));
    }

    [Fact]
    public void Page_RunsPagerProcedure()
    {
        int pagenum, totalnum;
        // Page 2 of size 2 over three rows sorted by PC_NO: 2 pages, 3 rows in total, and only W3
        // on the page.
        DataSet ds = new CommonClass().Page(out pagenum, out totalnum, 2, 2, "TB_LoansAudit", "PC_NO");
        Assert.Equal(new[] { 2, 3 }, new[] { pagenum, totalnum });
        Assert.Equal("W3", ((DataRow)Assert.Single(ds.Tables[0].Rows))["PC_NO"]);
    }

    [Fact]
    public void RawSqlDoorsAndDelay()
    {
        // The SQL passed in runs as given, whatever it deletes; only W3 is left.
        Assert.True(DAL_TB_TransTruckInfo.DeleteCustPlan_DP("DELETE FROM TB_LoansAudit WHERE PC_NO<>'W3'").IsOK);
        Assert.Equal("W3", DAL_TB_TransTruckInfo.GetListNoneTableName("SELECT PC_NO FROM TB_LoansAudit").Tables[0].Rows[0][0]);
        var rvc = DAL_TB_TransTruckInfo.DeleteCustPlan_DP("DELETE FROM TB_Nowhere");
        // A failing statement gives IsOK false with the SQL Server message, which names the
        // missing table.
        Assert.False(rvc.IsOK);
        Assert.Contains("TB_Nowhere", rvc.Message);

        DateTime start = DateTime.Now;
        // The returned time is at least one second after start.
        Assert.True(new Others().DelayOneSecond() >= start.AddSeconds(1));
    }

    static SqlCommand Cmd(string sql)
    {
        SqlCommand cmd = new SqlCommand(sql);
        // The fourth argument binds each parameter to its source column, so the adapter fills it
        // from each changed row.
        cmd.Parameters.Add("@PC_NO", SqlDbType.VarChar, 30, "PC_NO");
        cmd.Parameters.Add("@Auditor", SqlDbType.NVarChar, 30, "Auditor");
        return cmd;
    }

    static object[] Column(DataTable t)
    {
        // Copies column 0 of each row into an array so Assert.Equal can compare whole columns.
        object[] values = new object[t.Rows.Count];
        for (int i = 0; i < values.Length; i++) values[i] = t.Rows[i][0];
        return values;
    }
}
