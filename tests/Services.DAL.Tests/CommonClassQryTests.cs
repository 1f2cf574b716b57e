/*
 * Checks the INSERT and UPDATE text that CommonClass builds from typed DataSet rows by parsing it,
 * so no database is used. Values are checked for quoting, doubled apostrophes, date format, NULL
 * for unset or maximum dates, and GETDATE() for the record and modify stamps. Updates must take
 * their WHERE from the primary key, and a table without a primary key is refused.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Services.DAL;
using Services.MODEL.Truck;
using Xunit;

// The SQL that CommonClass builds from rows of the typed DataSets; no database needed.
public class CommonClassQryTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts with a fresh DataSet.
    /// </summary>
    private readonly DataSetTB_TransTruckInfo ds = new DataSetTB_TransTruckInfo();

    /// <summary>
    /// The row is never added to the table; only its values and the table's schema reach
    /// CommonClass.
    /// </summary>
    private DataSetTB_TransTruckInfo.TB_TransTruckInfoRow NewPc(string pcNo)
    {
        var row = (DataSetTB_TransTruckInfo.TB_TransTruckInfoRow)ds.TB_TransTruckInfo.NewRow();
        row.PC_NO = pcNo;
        return row;
    }

    // column -> value of "INSERT INTO T([a],[b]) VALUES (x,y)"; the values used here hold no commas
    private static Dictionary<string, string> Pairs(string sql)
    {
        // Trace for "INSERT INTO T([a],[b]) VALUES (1,2)": names are the text between the first
        // '(' and mid. The 10 characters of ") VALUES (" are skipped and the final ')' is dropped,
        // leaving "1,2".
        int open = sql.IndexOf('('), mid = sql.IndexOf(") VALUES (");
        string[] names = sql.Substring(open + 1, mid - open - 1).Split(',');
        string[] values = sql.Substring(mid + 10, sql.Length - mid - 11).Split(',');
        Assert.Equal(names.Length, values.Length);
        var pairs = new Dictionary<string, string>();
        for (int i = 0; i < names.Length; i++) pairs.Add(names[i].Trim('[', ']'), values[i]);
        return pairs;
    }

    [Fact]
    public void InsertQry_QuotesValuesWritesNullsAndStampsRecordDate()
    {
        var row = NewPc("SHA240612001");
        row.PC_RMK = "driver's note";
        row.PC_AMT = 1200m;
        row.PC_DATE = new DateTime(2024, 6, 12, 8, 30, 0);
        // DateTime.MaxValue is written as NULL, as is PC_STATUS, which is never set.
        row.PC_ArriveDateTime = DateTime.MaxValue;
        // This value is ignored; RecordDate is written as GETDATE().
        row.RecordDate = new DateTime(2020, 1, 1);

        string sql = CommonClass.getInsertQry(row);
        var v = Pairs(sql);

        Assert.StartsWith("INSERT INTO TB_TransTruckInfo(", sql);
        Assert.Equal("'SHA240612001'", v["PC_NO"]);
        Assert.Equal("'driver''s note'", v["PC_RMK"]);
        Assert.Equal("1200", v["PC_AMT"]);
        Assert.Equal("'2024-06-12 08:30:00'", v["PC_DATE"]);
        Assert.Equal("NULL", v["PC_ArriveDateTime"]);
        Assert.Equal("NULL", v["PC_STATUS"]);
        Assert.Equal("GETDATE()", v["RecordDate"]);
    }

    [Fact]
    public void InsertQry_SkipsIdentityAndSelectedColumnsAndRefusesTooLongText()
    {
        DataRow det = ds.TB_TransTruckDet.NewRow();
        det["PC_NO"] = "SHA240612001";
        det["Selected"] = true;
        var v = Pairs(CommonClass.getInsertQry(det));
        Assert.Equal("'SHA240612001'", v["PC_NO"]);
        Assert.False(v.ContainsKey("RowID"));
        Assert.False(v.ContainsKey("Selected"));

        // One character past the column's MaxLength makes the build throw with the column name in
        // the message.
        var row = NewPc(new string('X', ds.TB_TransTruckInfo.Columns["PC_NO"].MaxLength + 1));
        var ex = Assert.Throws<Exception>(() => CommonClass.getInsertQry(row));
        Assert.Contains("PC_NO", ex.Message);
    }

    [Fact]
    public void UpdateQry_TakesWhereFromPrimaryKey()
    {
        var row = NewPc("SHA'001");
        row.PC_STATUS = "2";
        row.PC_OUT_STOCK = "SZWH";
        row.PC_RETURN_AddGood = "Y";
        row.ModifyDate = new DateTime(2020, 1, 1);
        // The key's apostrophe is doubled in the WHERE just as it is in values.
        const string where = " WHERE 1=1  And PC_NO='SHA''001'";

        string sql = CommonClass.getUpdateQry(row);
        Assert.StartsWith("UPDATE TB_TransTruckInfo SET ", sql);
        Assert.EndsWith(where, sql);
        Assert.DoesNotContain("[PC_NO]=", sql);
        Assert.Contains("[PC_STATUS]='2'", sql);
        Assert.Contains("[ModifyDate]=GETDATE()", sql);

        // the column-list form (DAL_TB_TransTruckInfo.InStock) sets only the columns named
        sql = CommonClass.getUpdateQry(row, new[] { "PC_RETURN_AddGood", "PC_OUT_STOCK" });
        Assert.EndsWith(where, sql);
        Assert.Contains("[PC_OUT_STOCK]='SZWH'", sql);
        Assert.Contains("[PC_RETURN_AddGood]='Y'", sql);
        // Splitting on "]=" yields one more piece than there are assignments, so exactly the two
        // named columns are set.
        Assert.Equal(2, sql.Split(new[] { "]=" }, StringSplitOptions.None).Length - 1);
    }

    [Fact]
    public void UpdateQry_RefusesTableWithoutPrimaryKey()
    {
        var row = ds.V_TB_CustPlan_TruckInfo_AndDtl.NewV_TB_CustPlan_TruckInfo_AndDtlRow();
        row.TC_NO = "TC240612001";
        var ex = Assert.Throws<Exception>(() => CommonClass.getUpdateQry(row));
        Assert.Contains("V_TB_CustPlan_TruckInfo_AndDtl", ex.Message);
    }
}
