/*
 * Builds report data sets for a logistics reporting screen. Each method composes a SQL Server
 * query string, runs it through CommonClass.GetListNoneTableName and, where needed, reshapes the
 * rows in memory. Each public static method stands alone: it validates or pre-formats its inputs
 * into SQL fragments, runs one or two queries, and then either returns the resulting DataSet
 * directly or adds pivoted total tables and rows to it. GetCustPlanVehicleInf is the exception: it
 * groups rows into model objects and returns them as a JSON string. JoinMonths is the one shared
 * helper, turning a comma-separated month list into the numeric list both vehicle output queries
 * use. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using Services.PUBLIC;
using Services.MODEL.Reports;

namespace Services.DAL.Report
{
    /// <summary>
    /// Holds only static methods and no fields, so calls share nothing but the database and may run
    /// in any order.
    /// </summary>
    public class ReportsQueryFunctions
    {
        /// <summary>
        /// 香港进出仓查询 for 智能报表
        /// </summary>
        /// <param name="queryYear">年份</param>
        /// <param name="businessCode">地区码</param>
        /// <returns></returns>
        public static DataSet InOutHKStockAnalyze(string queryYear, string businessCode)
        {
            // Returns a DataSet in which table 0 is a per-month summary for the given year, table
            // 1 holds per-month counts and table 2 per-month weights, each with months as columns.
            // The per-customer monthly pivot from the second query is merged in as well. An empty
            // or blank year yields an empty DataSet with no tables.
            if (string.IsNullOrEmpty(queryYear)) return new DataSet();

            int year;
            // A year that does not parse as an integer, such as "20x", also yields an empty
            // DataSet; once parsed, the integer rather than the raw text goes into the query.
            if (!int.TryParse(queryYear, out year)) return new DataSet();

            // The area code becomes a complete AND clause with single quotes doubled, so O'K
            // becomes 'O''K' inside the literal; when blank it stays empty and adds nothing. In
            // the first subquery the address row joins on the booking's end city and in the second
            // on its begin city, so the same area is tested against opposite ends of the booking.
            if (!string.IsNullOrEmpty(businessCode)) businessCode = string.Format(" AND ISNULL(addr.BussinArea,'')='{0}'", businessCode.Replace("'", "''"));

            //按月汇总数量重量
            string sSql = string.Format(
  @"SELECT LEFT(ISNULL([_i].bk_Date,_o.bk_Date),4) Bk_year,  RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) Bk_Month,_i.InCts,[_i].InWts,[_o].OutCts,[_o].OutWts
FROM (SELECT    pc.PC_StartDateTime bk_Date
		,COUNT(BK_WB_NO) InCts, SUM(ISNULL(BK_ToT_CHG_WT,0)) / 1000 InWts
	FROM      dbo.TB_CustBookingInfo i
			LEFT JOIN dbo.TB_BaseAddressInfo addr ON addr.Addr_CodeName = i.BK_EndCity_Name
			LEFT JOIN (SELECT PC_WB_NO,CONVERT(CHAR(7),MIN(t.PC_StartDateTime),120) PC_StartDateTime FROM dbo.TB_TransTruckDet dtl INNER JOIN dbo.TB_TransTruckInfo t ON t.PC_NO = dtl.PC_NO 
		WHERE (t.PC_IN_STOCK = 'HKWH-香港软通仓' OR t.PC_OUT_STOCK='HKWH-香港软通仓' )AND YEAR(t.PC_StartDateTime) = {0} GROUP BY PC_WB_NO) pc ON i.BK_WB_NO=pc.PC_WB_NO
	WHERE 1=1 AND pc.PC_StartDateTime IS NOT NULL
		AND i.BK_BeginCity_Name='HKG-香港' {1}
	GROUP BY pc.PC_StartDateTime ) _i

FULL JOIN

	(SELECT    pc.PC_StartDateTime bk_Date
		,COUNT(BK_WB_NO) OutCts, SUM(ISNULL(BK_ToT_CHG_WT,0)) / 1000 OutWts
	FROM      dbo.TB_CustBookingInfo i
			LEFT JOIN dbo.TB_BaseAddressInfo addr ON addr.Addr_CodeName = i.BK_BeginCity_Name
			LEFT JOIN (SELECT PC_WB_NO,CONVERT(CHAR(7),MIN(t.PC_StartDateTime),120) PC_StartDateTime FROM dbo.TB_TransTruckDet dtl INNER JOIN dbo.TB_TransTruckInfo t ON t.PC_NO = dtl.PC_NO 
		WHERE (t.PC_IN_STOCK = 'HKWH-香港软通仓' OR t.PC_OUT_STOCK='HKWH-香港软通仓' ) AND YEAR(t.PC_StartDateTime) = {0} GROUP BY PC_WB_NO) pc ON i.BK_WB_NO=pc.PC_WB_NO
	WHERE 1=1 AND pc.PC_StartDateTime IS NOT NULL
		AND i.BK_EndCity_Name='HKG-香港' {1}
	GROUP BY pc.PC_StartDateTime ) _o  ON _i.bk_Date = [_o].bk_Date 
ORDER by ISNULL([_i].bk_Date,_o.bk_Date)"
, year, businessCode);

            // The query above keys each waybill to the earliest start of any truck trip touching
            // the named warehouse in the year, formatted by CONVERT style 120 into seven-character
            // year-month text; LEFT 4 and RIGHT 2 split that into Bk_year and Bk_Month. Bookings
            // beginning at the named city feed InCts and InWts, those ending there feed OutCts and
            // OutWts, and weight sums are divided by 1000, so 2500 plus 1500 gives 4. The FULL
            // JOIN keeps a month that has only one side, leaving the other side's columns NULL.
            DataSet ds = CommonClass.GetListNoneTableName(sSql, "InOutHKStockAnalyze");
            // When DBMethod.IsNullOrEmpty reports the monthly result as empty, it is returned as
            // it is, without the per-customer query or the count and weight tables.
            if (DBMethod.IsNullOrEmpty(ds)) return ds;
            //按月份汇总分客户
            sSql = string.Format(
@"SELECT 
ISNULL(_i.BK_BillCustCode,[_o].BK_BillCustCode) Cust_Code,MAX(cust.Cust_Name) Cust_Name,
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '01' THEN ISNULL(_i.InCts,0) ELSE 0 END) InCts01, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '01' THEN ISNULL( _i.InWts ,0) ELSE 0 END) InWts01, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '01' THEN ISNULL( _o.OutCts ,0) ELSE 0 END) OutCts01, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '01' THEN ISNULL( _o.OutWts ,0) ELSE 0 END) OutWts01,
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '02' THEN ISNULL( _i.InCts ,0) ELSE 0 END) InCts02, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '02' THEN ISNULL( _i.InWts ,0) ELSE 0 END) InWts02, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '02' THEN ISNULL( _o.OutCts ,0) ELSE 0 END) OutCts02, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '02' THEN ISNULL( _o.OutWts ,0) ELSE 0 END) OutWts02,
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '03' THEN ISNULL( _i.InCts ,0) ELSE 0 END) InCts03, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '03' THEN ISNULL( _i.InWts ,0) ELSE 0 END) InWts03, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '03' THEN ISNULL( _o.OutCts ,0) ELSE 0 END) OutCts03, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '03' THEN ISNULL( _o.OutWts ,0) ELSE 0 END) OutWts03,
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '04' THEN ISNULL( _i.InCts ,0) ELSE 0 END) InCts04, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '04' THEN ISNULL( _i.InWts ,0) ELSE 0 END) InWts04, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '04' THEN ISNULL( _o.OutCts ,0) ELSE 0 END) OutCts04, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '04' THEN ISNULL( _o.OutWts ,0) ELSE 0 END) OutWts04,
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '05' THEN ISNULL( _i.InCts ,0) ELSE 0 END) InCts05, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '05' THEN ISNULL( _i.InWts ,0) ELSE 0 END) InWts05, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '05' THEN ISNULL( _o.OutCts ,0) ELSE 0 END) OutCts05, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '05' THEN ISNULL( _o.OutWts ,0) ELSE 0 END) OutWts05,
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '06' THEN ISNULL( _i.InCts ,0) ELSE 0 END) InCts06, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '06' THEN ISNULL( _i.InWts ,0) ELSE 0 END) InWts06, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '06' THEN ISNULL( _o.OutCts ,0) ELSE 0 END) OutCts06, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '06' THEN ISNULL( _o.OutWts ,0) ELSE 0 END) OutWts06,
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '07' THEN ISNULL( _i.InCts ,0) ELSE 0 END) InCts07, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '07' THEN ISNULL( _i.InWts ,0) ELSE 0 END) InWts07, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '07' THEN ISNULL( _o.OutCts ,0) ELSE 0 END) OutCts07, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '07' THEN ISNULL( _o.OutWts ,0) ELSE 0 END) OutWts07,
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '08' THEN ISNULL( _i.InCts ,0) ELSE 0 END) InCts08, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '08' THEN ISNULL( _i.InWts ,0) ELSE 0 END) InWts08, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '08' THEN ISNULL( _o.OutCts ,0) ELSE 0 END) OutCts08, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '08' THEN ISNULL( _o.OutWts ,0) ELSE 0 END) OutWts08,
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '09' THEN ISNULL( _i.InCts ,0) ELSE 0 END) InCts09, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '09' THEN ISNULL( _i.InWts ,0) ELSE 0 END) InWts09, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '09' THEN ISNULL( _o.OutCts ,0) ELSE 0 END) OutCts09, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '09' THEN ISNULL( _o.OutWts ,0) ELSE 0 END) OutWts09,
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '10' THEN ISNULL( _i.InCts ,0) ELSE 0 END) InCts10, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '10' THEN ISNULL( _i.InWts ,0) ELSE 0 END) InWts10, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '10' THEN ISNULL( _o.OutCts ,0) ELSE 0 END) OutCts10, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '10' THEN ISNULL( _o.OutWts ,0) ELSE 0 END) OutWts10,
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '11' THEN ISNULL( _i.InCts ,0) ELSE 0 END) InCts11, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '11' THEN ISNULL( _i.InWts ,0) ELSE 0 END) InWts11, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '11' THEN ISNULL( _o.OutCts ,0) ELSE 0 END) OutCts11, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '11' THEN ISNULL( _o.OutWts ,0) ELSE 0 END) OutWts11,
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '12' THEN ISNULL( _i.InCts ,0) ELSE 0 END) InCts12, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '12' THEN ISNULL( _i.InWts ,0) ELSE 0 END) InWts12, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '12' THEN ISNULL( _o.OutCts ,0) ELSE 0 END) OutCts12, 
SUM(CASE RIGHT(ISNULL([_i].bk_Date,_o.bk_Date),2) WHEN '12' THEN ISNULL( _o.OutWts ,0) ELSE 0 END) OutWts12,
SUM(ISNULL( _i.InCts ,0)) InCtsSum, 
SUM(ISNULL( _i.InWts ,0)) InWtsSum, 
SUM(ISNULL( _o.OutCts ,0)) OutCtsSum, 
SUM(ISNULL( _o.OutWts ,0)) OutWtsSum
FROM
( SELECT    pc.PC_StartDateTime bk_Date,i.BK_BillCustCode ,COUNT(BK_WB_NO) InCts, SUM(ISNULL(BK_ToT_CHG_WT,0)) / 1000 InWts
	FROM      dbo.TB_CustBookingInfo i
			LEFT JOIN dbo.TB_BaseAddressInfo addr ON addr.Addr_CodeName = i.BK_EndCity_Name
			LEFT JOIN (SELECT PC_WB_NO,CONVERT(CHAR(7),MIN(t.PC_StartDateTime),120) PC_StartDateTime FROM dbo.TB_TransTruckDet dtl INNER JOIN dbo.TB_TransTruckInfo t ON t.PC_NO = dtl.PC_NO 
		WHERE (t.PC_IN_STOCK = 'HKWH-香港软通仓' OR t.PC_OUT_STOCK='HKWH-香港软通仓' )AND YEAR(t.PC_StartDateTime) = {0} GROUP BY PC_WB_NO) pc ON i.BK_WB_NO=pc.PC_WB_NO
	WHERE 1=1 AND pc.PC_StartDateTime IS NOT NULL
		AND i.BK_BeginCity_Name='HKG-香港'{1}
	GROUP BY pc.PC_StartDateTime,i.BK_BillCustCode  ) _i
FULL  JOIN (SELECT    pc.PC_StartDateTime bk_Date,i.BK_BillCustCode,COUNT(BK_WB_NO) OutCts, SUM(ISNULL(BK_ToT_CHG_WT,0)) / 1000 OutWts
	FROM      dbo.TB_CustBookingInfo i
			LEFT JOIN dbo.TB_BaseAddressInfo addr ON addr.Addr_CodeName = i.BK_BeginCity_Name
			LEFT JOIN (SELECT PC_WB_NO,CONVERT(CHAR(7),MIN(t.PC_StartDateTime),120) PC_StartDateTime FROM dbo.TB_TransTruckDet dtl INNER JOIN dbo.TB_TransTruckInfo t ON t.PC_NO = dtl.PC_NO 
		WHERE (t.PC_IN_STOCK = 'HKWH-香港软通仓' OR t.PC_OUT_STOCK='HKWH-香港软通仓' ) AND YEAR(t.PC_StartDateTime) = {0} GROUP BY PC_WB_NO) pc ON i.BK_WB_NO=pc.PC_WB_NO
	WHERE 1=1 AND pc.PC_StartDateTime IS NOT NULL
		AND i.BK_EndCity_Name='HKG-香港' {1}
	GROUP BY pc.PC_StartDateTime,i.BK_BillCustCode) _o ON _i.bk_Date = [_o].bk_Date  AND [_o].BK_BillCustCode = [_i].BK_BillCustCode
		LEFT JOIN dbo.T_custExisting cust ON ISNULL(_i.BK_BillCustCode,[_o].BK_BillCustCode)=cust.Cust_Code
GROUP BY ISNULL(_i.BK_BillCustCode,[_o].BK_BillCustCode)
ORDER by SUM(ISNULL([_i].InWts,0) +ISNULL(_o.OutWts,0)) DESC"
    , year, businessCode);

            // The second query pivots the same data per billing customer. Each month's CASE picks
            // values whose month key ends in that two-digit text, ISNULL turns a missing side into
            // 0, and the FULL JOIN matches on both month and customer. Customers come out ordered
            // by combined in and out weight, largest first, with the name taken from
            // T_custExisting when a row matches.
            DataSet ds1 = CommonClass.GetListNoneTableName(sSql, "InOutHKStockAnalyze_ByCst");
            // These two tables are added before the merge so that they sit at indexes 1 and 2,
            // which the code below addresses by position; table 1 takes counts and table 2 takes
            // weights.
            ds.Tables.Add("InOutHKStockAnalyze_ByCts");
            ds.Tables.Add("InOutHKStockAnalyze_ByWts");

            // Merge brings the per-customer rows from ds1 into ds alongside the tables already
            // present.
            ds.Merge(ds1);

            //增加合计、各月合计行
            for (int m = 1; m < 3; m++)
            {
                // Each of the two tables first gets a text label column and a decimal year-total
                // column, so the three rows below fill those two columns in order.
                ds.Tables[m].Columns.Add("types");
                ds.Tables[m].Columns.Add(new DataColumn("sum", typeof(decimal)));
                // Rows 0, 1 and 2 are the in, out and combined rows; every later write addresses
                // them by these positions.
                ds.Tables[m].Rows.Add(new object[] { "进口", 0 });
                ds.Tables[m].Rows.Add(new object[] { "出口", 0 });
                ds.Tables[m].Rows.Add(new object[] { "合计", 0 });
            }

            // Running year totals for the four measures, shared by every pass of the lambda below.
            decimal sInCts = 0, sOutCts = 0, sInWts = 0, sOutWts = 0;

            // For each monthly row, a column named by its two-digit month is added to tables 1 and
            // 2. The monthly query groups by a year-month key within one year, so each month comes
            // once and Columns.Add meets no duplicate name.
            DBMethod.DtForEach(ds.Tables[0], r =>
            {
                decimal dv = 0, dt = 0;
                ds.Tables[1].Columns.Add(new DataColumn(r["Bk_Month"].ToString(), typeof(decimal)));
                // TryParse on the text form leaves 0 when the value is NULL, since a DBNull prints
                // as an empty string; a month with only outbound data therefore shows 0 in the in
                // row.
                decimal.TryParse(r["InCts"].ToString(), out dv); sInCts += dv;
                decimal.TryParse(r["OutCts"].ToString(), out dt); sOutCts += dt;
                // For example, a month with 5 in and 3 out writes 5, 3 and 8 into rows 0, 1 and 2
                // of that month's column.
                ds.Tables[1].Rows[0][r["Bk_Month"].ToString()] = dv;
                ds.Tables[1].Rows[1][r["Bk_Month"].ToString()] = dt;
                ds.Tables[1].Rows[2][r["Bk_Month"].ToString()] = (dv + dt);

                ds.Tables[2].Columns.Add(new DataColumn(r["Bk_Month"].ToString(), typeof(decimal)));
                dv = 0; dt = 0;
                // Weights follow the same pattern as counts, but go into table 2.
                decimal.TryParse(r["InWts"].ToString(), out dv);
                decimal.TryParse(r["OutWts"].ToString(), out dt);
                sInWts += dv; sOutWts += dt;
                ds.Tables[2].Rows[0][r["Bk_Month"].ToString()] = dv;
                ds.Tables[2].Rows[1][r["Bk_Month"].ToString()] = dt;
                ds.Tables[2].Rows[2][r["Bk_Month"].ToString()] = (dv + dt);

                // The sum cells are rewritten on every row with the running totals, so after the
                // last month they hold the full-year figures; with months of 10 and 20 in, row 0's
                // sum ends at 30.
                ds.Tables[1].Rows[0]["sum"] = sInCts;
                ds.Tables[1].Rows[1]["sum"] = sOutCts;
                ds.Tables[1].Rows[2]["sum"] = (sInCts + sOutCts);

                ds.Tables[2].Rows[0]["sum"] = sInWts;
                ds.Tables[2].Rows[1]["sum"] = sOutWts;
                ds.Tables[2].Rows[2]["sum"] = (sInWts + sOutWts);

            });

            // AcceptChanges marks all added and changed rows as unchanged before the DataSet is
            // returned.
            ds.AcceptChanges();
            return ds;
        }//function

        /// <summary>
        /// Ranks vehicles by billed amount for one year. For each truck trip, PC_AMT, PC_Addi_Amt
        /// and PC_Unusual_Amt are summed and multiplied by that month's exchange rate, or by 1 when
        /// no rate row matches, then split into twelve monthly columns with trip counts.
        /// Vehicle_Manage_Type, PC_OPT_TYPE, Vehicle_Kind, Vehicle_Type and PC_CAR_NO go into the
        /// WHERE clause word for word, so each must be a complete clause starting with AND, or
        /// empty. MONTH must not be null, because it is trimmed before any test.
        /// </summary>
        public static DataSet VechileOutputValueAnalyze(
            string queryYear, string Vehicle_Manage_Type, string PC_OPT_TYPE, string Vehicle_Kind, string Vehicle_Type, string PC_CAR_NO, string MONTH)
        {
            int year;
            // A year that is not an integer returns an empty DataSet and no query runs.
            if (!int.TryParse(queryYear, out year)) return new DataSet();

            // Month clauses for the two fuel sources; they stay empty when no months are given, so
            // the fuel sums then cover the whole year.
            string sOil = "";
            string sOila = "";
            if (!string.IsNullOrEmpty(MONTH.Trim()))
            {
                // JoinMonths normalises the list, so " 3, 07" becomes "3,7". The same list then
                // builds three clauses, one per date column, which keeps trips and both fuel
                // tables limited to the same months.
                MONTH = JoinMonths(MONTH);
                // Any piece that is not an integer makes the whole call return an empty DataSet
                // instead of running a partial filter.
                if (MONTH == null) return new DataSet();
                sOil = string.Format(" AND MONTH(AddOil_Date) IN ({0})", MONTH);
                sOila = string.Format(" AND MONTH(Oil_Date) IN ({0})", MONTH);
                // MONTH is reused to hold the trip clause for placeholder {6}; when it was blank,
                // the blank text itself goes in and adds nothing.
                MONTH = string.Format(" AND MONTH(t.PC_StartDateTime) IN ({0})", MONTH);
            }

            // Trips with PC_AMT of 10 or less are left out. The rate join matches the trip's
            // year-month against Rate_Date and maps the RMB, HKD and USD codes to the currency
            // names held in the rate table; any other code is compared as it is. Fuel from the two
            // tables is stacked with UNION ALL and summed per plate: the first is converted
            // through dbo.getRateMoney_V2, the second is taken as stored. ooRate is fuel money
            // over total amount, with a zero total turned into NULL so the division gives NULL;
            // 3000 over 60000 gives 0.05. Each ROW_NUMBER ranks the returned vehicles by one
            // month's amount, and equal amounts get distinct numbers in no fixed order.
            string sSql = string.Format(//排名采用SQLSERVER2005功能ROW_NUMBER
@"SELECT t.*
, ROW_NUMBER() OVER (ORDER BY t.AtmSum DESC) NoSum
, ROW_NUMBER() OVER (ORDER BY t.Atm01 DESC) No01
, ROW_NUMBER() OVER (ORDER BY t.Atm02 DESC) No02
, ROW_NUMBER() OVER (ORDER BY t.Atm03 DESC) No03
, ROW_NUMBER() OVER (ORDER BY t.Atm04 DESC) No04
, ROW_NUMBER() OVER (ORDER BY t.Atm05 DESC) No05
, ROW_NUMBER() OVER (ORDER BY t.Atm06 DESC) No06
, ROW_NUMBER() OVER (ORDER BY t.Atm07 DESC) No07
, ROW_NUMBER() OVER (ORDER BY t.Atm08 DESC) No08
, ROW_NUMBER() OVER (ORDER BY t.Atm09 DESC) No09
, ROW_NUMBER() OVER (ORDER BY t.Atm10 DESC) No10
, ROW_NUMBER() OVER (ORDER BY t.Atm11 DESC) No11
, ROW_NUMBER() OVER (ORDER BY t.Atm12 DESC) No12
,o.Oil_Num,o.Oil_Money,o.Oil_Money/(CASE WHEN t.AtmSum=0 THEN NULL ELSE t.AtmSum END) ooRate 
FROM 
	(SELECT t.PC_CAR_NO,tv.Vehicle_Manage_Type,Vehicle_Type,Vehicle_Kind,vehicle_LineOrShort
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=1 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm01
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=1 THEN 1 ELSE 0 END) Cts01
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=2 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm02
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=2 THEN 1 ELSE 0 END) Cts02
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=3 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm03
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=3 THEN 1 ELSE 0 END) Cts03
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=4 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm04
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=4 THEN 1 ELSE 0 END) Cts04
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=5 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm05
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=5 THEN 1 ELSE 0 END) Cts05
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=6 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm06
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=6 THEN 1 ELSE 0 END) Cts06
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=7 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm07
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=7 THEN 1 ELSE 0 END) Cts07
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=8 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm08
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=8 THEN 1 ELSE 0 END) Cts08
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=9 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm09
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=9 THEN 1 ELSE 0 END) Cts09
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=10 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm10
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=10 THEN 1 ELSE 0 END) Cts10
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=11 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm11
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=11 THEN 1 ELSE 0 END) Cts11
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=12 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm12
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=12 THEN 1 ELSE 0 END) Cts12
		,SUM(ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt))  AtmSum
		,COUNT(t.PC_NO) CtsSum
	FROM dbo.TB_TransTruckInfo t LEFT JOIN dbo.T_TransVehicle_Info tv ON t.PC_CAR_NO=tv.Landmass_Mark AND ISNULL(tv.SystemState,'Y')='Y' 
		LEFT JOIN T_baseBalanceExchange_Rate rate ON CONVERT(VARCHAR(7),t.PC_StartDateTime,120)=rate.Rate_Date AND Balance_Currency='人民币'
			AND (CASE t.PC_AMT_CCY WHEN 'RMB' THEN '人民币' WHEN 'HKD' THEN '港币' WHEN 'USD' THEN '美元' ELSE t.PC_AMT_CCY END)=rate.Contract_Currency
	WHERE t.PC_AMT>10 AND YEAR(t.PC_StartDateTime)={0} {1} {2} {3} {4} {5} {6}

	GROUP BY t.PC_CAR_NO,tv.Vehicle_Manage_Type,Vehicle_Type,Vehicle_Kind,tv.vehicle_LineOrShort
	) t LEFT JOIN (
	SELECT Landmass_Mark,SUM(Oil_Num) Oil_Num,SUM(Oil_Money) Oil_Money FROM (
	SELECT Landmass_Mark,SUM(Oil_Num) Oil_Num,SUM(dbo.getRateMoney_V2(Oil_CurrencyType,'RMB',CONVERT(VARCHAR(10),AddOil_Date,120), Oil_Money)) Oil_Money FROM dbo.TB_transVehicleOil WHERE YEAR(AddOil_Date)={0} {7} GROUP BY Landmass_Mark
	UNION ALL
	select Car_No Landmass_Mark,SUM(Oil_QTY) Oil_Num,SUM(Oil_AMT) Oil_Money from TB_OilInfo WHERE YEAR(Oil_Date)={0} {8} GROUP BY Car_No
	) oil GROUP BY Landmass_Mark
	) o ON t.PC_CAR_NO=o.Landmass_Mark
	
ORDER BY t.AtmSum DESC", year, Vehicle_Manage_Type, PC_OPT_TYPE, Vehicle_Kind, Vehicle_Type, PC_CAR_NO, MONTH, sOil, sOila);

            // The result is returned as it is, with no in-memory reshaping.
            return CommonClass.GetListNoneTableName(sSql, "VechileOutputValueAnalyze");
        }

        /// <summary>
        /// Same monthly amount and rank layout as VechileOutputValueAnalyze, but grouped by
        /// supplier code and company name and limited to companies whose company_kind equals the
        /// literal shown. It has no fuel columns and no vehicle SystemState test. Company_Name,
        /// like the other filters, is a ready-made AND clause or empty, and MONTH must not be null.
        /// </summary>
        public static DataSet VechileOutputValueAnalyze_BySupplier(
    string queryYear, string Vehicle_Manage_Type, string PC_OPT_TYPE, string Vehicle_Kind, string Vehicle_Type, string Company_Name, string MONTH)
        {
            int year;
            // A non-numeric year returns an empty DataSet and no query runs.
            if (!int.TryParse(queryYear, out year)) return new DataSet();

            if (!string.IsNullOrEmpty(MONTH.Trim())) 
            {
                // Only the trip date is filtered by month here, since this query reads no fuel
                // tables.
                MONTH = JoinMonths(MONTH);
                if (MONTH == null) return new DataSet();
                MONTH = string.Format(" AND MONTH(t.PC_StartDateTime) IN ({0})", MONTH);
            }

            // A trip whose plate matches no vehicle row still counts, because the vehicle join is
            // a LEFT JOIN. The company join is also LEFT, but the company_kind test then drops
            // trips that have no matching company.
            string sSql = string.Format(//排名采用SQLSERVER2005功能ROW_NUMBER
            @"SELECT t.*	
, ROW_NUMBER() OVER (ORDER BY t.AtmSum DESC) NoSum
, ROW_NUMBER() OVER (ORDER BY t.Atm01 DESC) No01
, ROW_NUMBER() OVER (ORDER BY t.Atm02 DESC) No02
, ROW_NUMBER() OVER (ORDER BY t.Atm03 DESC) No03
, ROW_NUMBER() OVER (ORDER BY t.Atm04 DESC) No04
, ROW_NUMBER() OVER (ORDER BY t.Atm05 DESC) No05
, ROW_NUMBER() OVER (ORDER BY t.Atm06 DESC) No06
, ROW_NUMBER() OVER (ORDER BY t.Atm07 DESC) No07
, ROW_NUMBER() OVER (ORDER BY t.Atm08 DESC) No08
, ROW_NUMBER() OVER (ORDER BY t.Atm09 DESC) No09
, ROW_NUMBER() OVER (ORDER BY t.Atm10 DESC) No10
, ROW_NUMBER() OVER (ORDER BY t.Atm11 DESC) No11
, ROW_NUMBER() OVER (ORDER BY t.Atm12 DESC) No12
FROM 
	(SELECT PC_VENCODE Company_Code , com.Company_Name Company_Name 
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=1 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm01
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=1 THEN 1 ELSE 0 END) Cts01
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=2 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm02
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=2 THEN 1 ELSE 0 END) Cts02
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=3 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm03
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=3 THEN 1 ELSE 0 END) Cts03
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=4 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm04
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=4 THEN 1 ELSE 0 END) Cts04
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=5 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm05
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=5 THEN 1 ELSE 0 END) Cts05
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=6 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm06
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=6 THEN 1 ELSE 0 END) Cts06
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=7 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm07
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=7 THEN 1 ELSE 0 END) Cts07
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=8 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm08
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=8 THEN 1 ELSE 0 END) Cts08
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=9 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm09
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=9 THEN 1 ELSE 0 END) Cts09
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=10 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm10
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=10 THEN 1 ELSE 0 END) Cts10
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=11 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm11
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=11 THEN 1 ELSE 0 END) Cts11
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=12 THEN ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt) ELSE 0 END) Atm12
		,SUM(CASE WHEN MONTH(t.PC_StartDateTime)=12 THEN 1 ELSE 0 END) Cts12
		,SUM(ISNULL(rate.Exchange_Rate,1)*( t.PC_AMT+ t.PC_Addi_Amt + t.PC_Unusual_Amt))  AtmSum
		,COUNT(t.PC_NO) CtsSum
	FROM dbo.TB_TransTruckInfo t LEFT JOIN dbo.T_TransVehicle_Info tv ON t.PC_CAR_NO=tv.Landmass_Mark 
		LEFT JOIN dbo.T_TransCompany_Info com ON t.PC_VENCODE=com.Company_Code
		LEFT JOIN T_baseBalanceExchange_Rate rate ON CONVERT(VARCHAR(7),t.PC_StartDateTime,120)=rate.Rate_Date AND Balance_Currency='人民币'
			AND (CASE t.PC_AMT_CCY WHEN 'RMB' THEN '人民币' WHEN 'HKD' THEN '港币' WHEN 'USD' THEN '美元' ELSE t.PC_AMT_CCY END)=rate.Contract_Currency
	WHERE t.PC_AMT>10 AND ISNULL(com.company_kind,'')='企业' AND YEAR(t.PC_StartDateTime)={0} {1} {2} {3} {4} {5} {6}
	GROUP BY PC_VENCODE, com.Company_Name   
	) t	
ORDER BY t.AtmSum DESC
	", year, Vehicle_Manage_Type, PC_OPT_TYPE, Vehicle_Kind, Vehicle_Type, Company_Name, MONTH);

            // The table name passed is the same one the per-vehicle method uses.
            return CommonClass.GetListNoneTableName(sSql, "VechileOutputValueAnalyze");
        }

        /// <summary>
        /// Splits a comma-separated month list, parses each trimmed piece as an integer and joins
        /// the numbers back with commas. It returns null as soon as one piece fails, so "1,,3" or a
        /// trailing comma rejects the whole list. Values are not range-checked: 13 or -1 pass
        /// through and simply match no MONTH() result.
        /// </summary>
        private static string JoinMonths(string months)
        {
            List<string> list = new List<string>();
            foreach (string s in months.Split(','))
            {
                int m;
                if (!int.TryParse(s.Trim(), out m)) return null;
                // Writing back the parsed integer instead of the input text keeps only digits and
                // a sign in the result and drops leading zeros, so "03" becomes "3".
                list.Add(m.ToString());
            }
            return string.Join(",", list.ToArray());
        }


        /// <summary>
        /// [智能报表]希望出发到仓库数量统计
        /// </summary>
        /// <param name="PC_TRUCK_TYPE">航线</param>
        /// <returns>按出发地区、目标城市统计月份</returns>
        public static string GetCustPlanVehicleInf(string PC_TRUCK_TYPE)
        {
            // PC_TRUCK_TYPE is placed after the long-haul test in both subqueries as a ready-made
            // clause, so it must start with AND or be empty. Both subqueries keep planned trips
            // with status 0 to 3, a business type other than the excluded literal, a planned date
            // of today or later, and origin and destination in different business areas; that test
            // also drops trips where either area is NULL. Departures group by planned start day,
            // origin area and city, and arrivals by planned arrival day, destination area and
            // city. Car types ending in T count as sumT and all others as sumC.
            string sSql = string.Format(
            @"SELECT 
	ISNULL(tbl.bgDate,tbl2.arrDate) pDate, ISNULL(tbl.bgBussinArea,tbl2.arrBussinArea) bussinArea
	,ISNULL(tbl.bgCity,tbl2.arrCity) city
	,ISNULL(tbl.sumT,0) bgSumT ,ISNULL(tbl.sumC,0) bgSumC 
	,ISNULL(tbl2.sumT,0) arrSumT ,ISNULL(tbl2.sumC,0) arrSumC	
	FROM
	(
		SELECT CONVERT(CHAR(10),t.PC_Plan_StartDateTime,120) bgDate,frm.BussinArea bgBussinArea,frm.City_CodeName bgCity
		,SUM(CASE WHEN t.PC_PLAN_CarType LIKE '%T' THEN 1 ELSE 0 END) sumT
		,SUM(CASE WHEN t.PC_PLAN_CarType NOT LIKE '%T' THEN 1 ELSE 0 END) sumC
		FROM dbo.TB_TransTruckInfo t 
		LEFT JOIN dbo.TB_BaseAddressInfo frm ON t.PC_BeginName=frm.Addr_CodeName
		LEFT JOIN dbo.TB_BaseAddressInfo e ON t.PC_EndName=e.Addr_CodeName

		WHERE 1=1 
		AND PC_LONG_SHORT LIKE 'L%'  {0}
		AND PC_STATUS IN ('0','1','2','3')
		AND PC_BussinType <>'异常派车'
		AND DATEDIFF(DAY,GETDATE(), PC_Plan_StartDateTime)>=0
		AND frm.BussinArea <> e.BussinArea

		GROUP BY CONVERT(CHAR(10),t.PC_Plan_StartDateTime,120),frm.BussinArea,frm.City_CodeName
	) tbl FULL JOIN 
	(
		SELECT CONVERT(CHAR(10),t.PC_Plan_ArriveDateTime,120) arrDate,e.BussinArea arrBussinArea,e.City_CodeName arrCity
		,SUM(CASE WHEN t.PC_PLAN_CarType LIKE '%T' THEN 1 ELSE 0 END) sumT
		,SUM(CASE WHEN t.PC_PLAN_CarType NOT LIKE '%T' THEN 1 ELSE 0 END) sumC
		FROM dbo.TB_TransTruckInfo t 
		LEFT JOIN dbo.TB_BaseAddressInfo frm ON t.PC_BeginName=frm.Addr_CodeName
		LEFT JOIN dbo.TB_BaseAddressInfo e ON t.PC_EndName=e.Addr_CodeName
		WHERE 1=1 
		AND PC_LONG_SHORT LIKE 'L%'  {0}
		AND PC_STATUS IN ('0','1','2','3')
		AND PC_BussinType <>'异常派车'
		AND DATEDIFF(DAY,GETDATE(), PC_Plan_ArriveDateTime)>=0
		AND frm.BussinArea <> e.BussinArea
		GROUP BY CONVERT(CHAR(10),t.PC_Plan_ArriveDateTime,120),e.BussinArea,e.City_CodeName
	) tbl2 ON tbl.bgDate=tbl2.arrDate AND tbl.bgBussinArea=tbl2.arrBussinArea AND tbl.bgCity=tbl2.arrCity
ORDER BY tbl.sumT+ tbl.sumC + tbl2.sumT + tbl2.sumC DESC", PC_TRUCK_TYPE);

            DataSet dsS = CommonClass.GetListNoneTableName(sSql);

            // With no rows the method returns an empty string rather than a JSON array.
            if (DBMethod.IsNullOrEmpty(dsS)) return "";

            // Each row becomes one Mdl_CustPlanVehicleInf carrying the day, area, city and four
            // counts.
            List<Mdl_CustPlanVehicleInf> list = DBMethod.LoadModeValue<Mdl_CustPlanVehicleInf>(dsS.Tables[0]);
            List<Mdl_CustPlanVehicleSum> lSum = new List<Mdl_CustPlanVehicleSum>();
            List<string> tle = new List<string>();

            // Collects the distinct days. CONVERT style 120 gives yyyy-MM-dd text, so the ordinal
            // sort below is also chronological, and these become the ordered date headings.
            list.ForEach(m =>
            {
                if (!tle.Contains(m.pDate)) tle.Add(m.pDate);
            });

            tle.Sort();
            // Builds a two-level tree: one Mdl_CustPlanVehicleSum per business area, each holding
            // one Mdl_CustPlanVehicleDtl per city. Every row adds its four counts to both its city
            // and its area.
            list.ForEach(m =>
            {
                
                Mdl_CustPlanVehicleSum mSum = null;
                // A linear scan finds the area's existing summary; since a summary is created only
                // when none matches, at most one can match.
                lSum.ForEach(mFd =>
                {
                    if (m.bussinArea.Equals(mFd.bussinArea))
                    {
                        mSum = mFd;
                    }
                });

                Mdl_CustPlanVehicleDtl mDtl = null;
                if (null == mSum)
                {
                    // A new area gets its own copy of the sorted date headings, as ToArray builds
                    // a new array each time.
                    mSum = new Mdl_CustPlanVehicleSum { bussinArea = m.bussinArea };
                    mSum.dateTile = tle.ToArray();

                    lSum.Add(mSum);
                }
                else
                {
                    // Cities are searched only in an existing area; a newly created area has none
                    // yet.
                    mSum.dtlList.ForEach(dl =>
                    {
                        if (dl.city.Equals(m.city)) mDtl = dl;
                    });
                }

                if (null == mDtl)
                {
                    mDtl = new Mdl_CustPlanVehicleDtl { bussinArea= m.bussinArea ,city = m.city,dateTile=tle.ToArray() };
                    mSum.dtlList.Add(mDtl);
                }

                // Departure counts go under T and C and arrival counts under aT and aC, for the
                // city here and for its area below.
                mDtl.addSums(m.pDate, "T", m.bgSumT);
                mDtl.addSums(m.pDate, "C", m.bgSumC);
                mDtl.addSums(m.pDate, "aT", m.arrSumT);
                mDtl.addSums(m.pDate, "aC", m.arrSumC);

                mSum.addSums(m.pDate, "T", m.bgSumT);
                mSum.addSums(m.pDate, "C", m.bgSumC);
                mSum.addSums(m.pDate, "aT", m.arrSumT);
                mSum.addSums(m.pDate, "aC", m.arrSumC);

            });

            // Areas are ordered by bgSums plus arrSums, ascending, because the first argument is
            // compared to the second. List.Sort is not stable, so areas with equal totals may come
            // out in any order.
            lSum.Sort((b,a) => 
            {
                return (b.bgSums + b.arrSums).CompareTo(a.arrSums + a.bgSums);
            });

            // The grand total row is built after sorting and added last, so it always ends the
            // list. It copies only these twenty fields and gets no date headings or city details.
            Mdl_CustPlanVehicleSum mSums = new Mdl_CustPlanVehicleSum { bussinArea = "合计" };
            lSum.ForEach(m=>
            {
                mSums.arrSumC1 += m.arrSumC1;
                mSums.arrSumC2 += m.arrSumC2;
                mSums.arrSumC3 += m.arrSumC3;
                mSums.arrSumC4 += m.arrSumC4;
                mSums.arrSumCo += m.arrSumCo;
                mSums.arrSumT1 += m.arrSumT1;
                mSums.arrSumT2 += m.arrSumT2;
                mSums.arrSumT3 += m.arrSumT3;
                mSums.arrSumT4 += m.arrSumT4;
                mSums.arrSumTo += m.arrSumTo;
                mSums.bgsumT1 += m.bgsumT1;
                mSums.bgsumT2 += m.bgsumT2;
                mSums.bgsumT3 += m.bgsumT3;
                mSums.bgsumT4 += m.bgsumT4;
                mSums.bgsumTo += m.bgsumTo;
                mSums.bgsumC1 += m.bgsumC1;
                mSums.bgsumC2 += m.bgsumC2;
                mSums.bgsumC3 += m.bgsumC3;
                mSums.bgsumC4 += m.bgsumC4;
                mSums.bgsumCo += m.bgsumCo;
            });

            lSum.Add(mSums);

            // The list, totals row included, is returned as the JSON string from
            // JSonMethod.Serialize.
            return JSonMethod.Serialize<List<Mdl_CustPlanVehicleSum>>(lSum);
        }//func

        /// <summary>
        /// 获取截至月份的应收账款
        /// </summary>
        /// <param name="queryYear">查询年份</param>
        /// <param name="rmvReceived">去除已收</param>
        /// <returns></returns>
        public static DataSet Get_ReceivePayforSumByMonth(int queryYear,bool rmvReceived)
        {
            // Builds one table with rows for receivable, payable and their difference. For each
            // month from 1 to the latest month seen, it adds four columns: RMB, HKD, USD and the
            // rate-converted total, all divided by 10000. Each month's column holds only items
            // dated in that month, not a running balance, and a final set of sum columns covers
            // the year. If either query yields nothing, an empty DataSet with no tables is
            // returned, so a year with receivables but no payables also comes back empty.
            DataSet dsS = new DataSet();
            // queryYear is an int, so it is formatted straight into the filter on TermOfPayment.
            DataSet ds = CommonClass.GetListNoneTableName(string.Format(
               "SELECT * FROM V_ReceivableByInfoFollow WHERE YEAR (TermOfPayment)={0}", queryYear));
            if (DBMethod.IsNullOrEmpty(ds)) return dsS;
            // Rows are mapped to V_ReceivableByInfoFollow objects; TermOfPayment, CurrencyType,
            // AmountReceivable, ReceivedMoney and rate are read below.
            List<V_ReceivableByInfoFollow> receiveList = DBMethod.LoadModeValue<V_ReceivableByInfoFollow>(ds.Tables[0]);
            
            ds = CommonClass.GetListNoneTableName(string.Format(
               "SELECT * FROM dbo.V_PayforByInfoFollow WHERE YEAR(payDate)={0}", queryYear));
            if (DBMethod.IsNullOrEmpty(ds)) return dsS;
            List<V_PayforByInfoFollow> payList = DBMethod.LoadModeValue<V_PayforByInfoFollow>(ds.Tables[0]);

            // The table is created only after both lists have loaded.
            DataTable dt = dsS.Tables.Add("V_ReceivableByInfoFollow");
            dt.Columns.Add("projects");
            // Rows 0, 1 and 2 are always receivable, payable and balance; all writes below use
            // these indexes.
            dt.Rows.Add(new object[] { "应收" });
            dt.Rows.Add(new object[] { "应付" });
            dt.Rows.Add(new object[] { "结余" });

            // mMonth is the highest month found among receivable and payable dates. With the
            // latest receivable in March and the latest payable in May it becomes 5, giving
            // columns c_1R through c_5RS; later months get no columns.
            int mMonth = 0;
            receiveList.ForEach(rcv => { if (rcv.TermOfPayment.Month > mMonth) mMonth = rcv.TermOfPayment.Month; });
            payList.ForEach(p => { if (p.payDate.Month > mMonth) mMonth = p.payDate.Month; });

            // Year totals: r, h, u and rs sums for receivables and the Sp set for payables, each
            // in RMB, HKD, USD and converted total.
            decimal rSum = 0, hSum = 0, uSum = 0, rsSum = 0;
            decimal rSp = 0, hSp = 0, uSp = 0, rsSp = 0;

            for (int i = 1; i <= mMonth; i++)
            {//每月底应收应付余额
                // Column names join the month number and a suffix, so c_3R is RMB in month 3 and
                // c_3RS the converted total.
                dt.Columns.Add(new DataColumn("c_" + i + "R", typeof(decimal)));
                dt.Columns.Add(new DataColumn("c_" + i + "H", typeof(decimal)));
                dt.Columns.Add(new DataColumn("c_" + i + "U", typeof(decimal)));
                dt.Columns.Add(new DataColumn("c_" + i + "RS", typeof(decimal)));

                decimal r = 0, h = 0, u = 0, rs = 0;//应收
                decimal rp=0, hp=0, up=0, rsp=0;//应付

                receiveList.ForEach(rcv =>
                {
                    if (rcv.TermOfPayment.Month == i)
                    {
                        // With rmvReceived set, only the part not yet received counts: 8000
                        // receivable with 3000 received adds 5000.
                        decimal ar = rmvReceived ? rcv.AmountReceivable - rcv.ReceivedMoney : rcv.AmountReceivable;
                        // RMB counts at face value in the converted total, HKD and USD are
                        // multiplied by the row's own rate, and any other currency code is skipped
                        // in every column.
                        if (rcv.CurrencyType.Equals("RMB"))
                        {
                            r += ar; rs += ar;
                        }
                        else if (rcv.CurrencyType.Equals("HKD"))
                        {
                            h += ar; rs += ar * rcv.rate;
                        }
                        else if (rcv.CurrencyType.Equals("USD"))
                        {
                            u += ar; rs += ar * rcv.rate;
                        }
                    }
                });

                // Each payable row carries all three currencies at once, so every row adds to all
                // three columns and to the converted total pr + ph × rateHKD + pu × rateUSD.
                payList.ForEach(p =>
                {
                    if (p.payDate.Month == i)
                    {
                        // As with receivables, rmvReceived subtracts the paid part for each
                        // currency.
                        decimal pr = rmvReceived ? p.payRMB - p.payedRMB : p.payRMB;
                        decimal ph = rmvReceived ? p.payHKD - p.payedHKD : p.payHKD;
                        decimal pu = rmvReceived ? p.payUSD - p.payedUSD : p.payUSD;
                        decimal prs = pr + ph * p.rateHKD + pu * p.rateUSD;
                        rp += pr; hp += ph; up += pu; rsp += prs;

                        // These cells are rewritten with the running month totals on each matching
                        // row, so the last write holds the month's total. If no payable falls in
                        // the month they stay DBNull, unlike the receivable row, which is always
                        // written.
                        dt.Rows[1]["c_" + i + "R"] = rp / 10000;
                        dt.Rows[1]["c_" + i + "H"] = hp / 10000;
                        dt.Rows[1]["c_" + i + "U"] = up / 10000;
                        dt.Rows[1]["c_" + i + "RS"] = rsp / 10000;

                        rSp += pr; hSp += ph; uSp += pu; rsSp += prs;
                    }
                });


                // Receivable cells are written once per month, after the scan, with 0 when nothing
                // fell due.
                dt.Rows[0]["c_" + i + "R"] = r / 10000;
                dt.Rows[0]["c_" + i + "H"] = h / 10000;
                dt.Rows[0]["c_" + i + "U"] = u / 10000;
                dt.Rows[0]["c_" + i + "RS"] = rs / 10000;

                rSum += r;hSum += h;uSum += u;rsSum += rs;

                // The balance row is receivable minus payable for the month; 50000 against 20000
                // RMB gives (50000 − 20000) / 10000 = 3.
                dt.Rows[2]["c_" + i + "R"] = (r - rp) / 10000;
                dt.Rows[2]["c_" + i + "H"] = (h - hp) / 10000;
                dt.Rows[2]["c_" + i + "U"] = (u - up) / 10000;
                dt.Rows[2]["c_" + i + "RS"] = (rs - rsp) / 10000;
            }

            // Year-total columns come after all month columns. Every item's month is at most
            // mMonth, so these totals include every loaded payable and every receivable with a
            // recognised currency.
            dt.Columns.Add(new DataColumn("sumR", typeof(decimal)));
            dt.Columns.Add(new DataColumn("sumH", typeof(decimal)));
            dt.Columns.Add(new DataColumn("sumU", typeof(decimal)));
            dt.Columns.Add(new DataColumn("sumRS", typeof(decimal)));
            dt.Rows[0]["sumR"] = rSum / 10000;
            dt.Rows[0]["sumH"] = hSum / 10000;
            dt.Rows[0]["sumU"] = uSum / 10000;
            dt.Rows[0]["sumRS"] = rsSum / 10000;

            dt.Rows[1]["sumR"] = rSp / 10000;
            dt.Rows[1]["sumH"] = hSp / 10000;
            dt.Rows[1]["sumU"] = uSp / 10000;
            dt.Rows[1]["sumRS"] = rsSp / 10000;

            // The year balance uses the same receivable-minus-payable rule as the monthly cells.
            dt.Rows[2]["sumR"] = (rSum - rSp) / 10000;
            dt.Rows[2]["sumH"] = (hSum - hSp) / 10000;
            dt.Rows[2]["sumU"] = (uSum - uSp) / 10000;
            dt.Rows[2]["sumRS"] = (rsSum - rsSp) / 10000;

            // The returned DataSet holds just this one table.
            return dsS;
        }




    }//Class
}
