/*
 * Reads and writes truck transport fee settlement data: it lists trips with a per-cost breakdown,
 * builds payable bills from those trips, links trips and monthly manage fees to bill codes, and
 * audits, reverts or deletes those bills. The trip table's AP_NO column ties each trip to its
 * bill, so creating, deleting and re-auditing bills all read or change that link. Multi-row writes
 * go either through CommonClass.HelpExecSql or through an explicit SqlTransaction that is rolled
 * back on any exception. Every write returns a ReturnValuesClass, which carries the message and
 * false on failure.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.SqlClient;

using DBUtility;
using Services.MODEL;
using Services.MODEL.Balance.Pay;

using Services.PUBLIC;

namespace Services.DAL.Pay
{
    [ClassFirstLoadAttribute(true)]
    public class DAL_PayForFee
    {
        /// <summary>
        /// Name given to the dynamic breakdown table when GetTrafficPayForFee merges it into the
        /// result, so callers look up the breakdown under this name.
        /// </summary>
        public static string TableName = "TB_TransTruckInfo";
        /// <summary>
        /// Passed as both ordering arguments to GetListByPage. The dynamic SQL's ROW_NUMBER also
        /// orders by PC_NO, so both queries number the same trips the same way.
        /// </summary>
        public static string OrderBy = "PC_NO ";
        /// <summary>
        /// Uses two queries: the first pages the view only to learn the effective current page, and
        /// the second is a generated batch that returns the same page with one column pair per
        /// distinct cost name and currency, plus per-currency totals.
        /// </summary>
        public static DataSet GetTrafficPayForFee(string strWhere, int pageNum, int rowCounts)
        {
            DataSet ds = CommonClass.GetListByPage("V_TransTruckInfo_PayForFee", strWhere, pageNum, rowCounts, OrderBy, OrderBy);

            // The row range comes from the clamped CurrentPage. For example, page 3 with rowCounts
            // 20 gives {1}=41 and {2}=60. {0} puts the filter straight into the cursor query,
            // while {3} doubles its quotes because it lands inside the @sql literal that runs
            // later. Only cost types 1 to 3 get a SUM column and a remark column. Each currency
            // total adds the trip's own amount, counted only when PC_AMT_CCY matches, to the sum
            // of costs whose COST_Type sorts below '4' as a string.
            string sqlDynamic = string.Format(@"
DECLARE @sql VARCHAR(MAX)
DECLARE @COST_Name VARCHAR(20)
DECLARE @COST_Type VARCHAR(20)
DECLARE @COST_CCY VARCHAR(20)

DECLARE cur CURSOR
FOR
    SELECT  COST_Type ,
            COST_CCY ,
            COST_Name
    FROM    dbo.TB_TransTruck_Cost
    WHERE   1 = 1
            AND PC_NO IN (SELECT PC_NO FROM ( SELECT   PC_NO,ROW_NUMBER() OVER ( ORDER BY PC_NO) AS RN
                           FROM     dbo.V_TransTruckInfo_PayForFee
                           WHERE    1 = 1 {0}) t WHERE t.RN BETWEEN {1} AND {2})
    GROUP BY COST_Type , COST_CCY , COST_Name
    ORDER BY COST_Type , COST_Name ,COST_CCY
OPEN cur
SET @sql = 'SELECT t.* ,f.* ,(CASE t.PC_AMT_CCY  WHEN ''RMB'' THEN ( CASE WHEN t.Vehicle_Manage_Type LIKE ''%自营%''  THEN ISNULL(t.TiChengFee,0)  ELSE ISNULL(t.PC_AMT,0) END ) ELSE 0 END +ISNULL(f.Total_RMB_,0)) AS Total_RMB,(CASE t.PC_AMT_CCY  WHEN ''HKD''  THEN ( CASE WHEN t.Vehicle_Manage_Type LIKE ''%自营%''  THEN ISNULL(t.TiChengFee,0) ELSE ISNULL(t.PC_AMT,0) END ) ELSE 0 END +ISNULL(f.Total_HKD_,0)) AS Total_HKD,(CASE t.PC_AMT_CCY  WHEN ''USD''  THEN ( CASE WHEN t.Vehicle_Manage_Type LIKE ''%自营%''  THEN ISNULL(t.TiChengFee,0)  ELSE ISNULL(t.PC_AMT,0) END ) ELSE 0 END +ISNULL(f.Total_USD_,0)) AS Total_USD
FROM (SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY PC_NO) AS _ID, * FROM dbo.V_TransTruckInfo_PayForFee WHERE 1=1 {3})tbl WHERE tbl.[_ID] BETWEEN {1} AND {2}) t 
	LEFT JOIN ( SELECT  c.PC_NO PC_NO2, SUM(CASE WHEN c.COST_CCY = ''HKD'' AND c.COST_Type <''4'' THEN c.COST_AMT ELSE 0 END) AS Total_HKD_ ,SUM(CASE WHEN c.COST_CCY = ''RMB'' AND c.COST_Type <''4'' THEN c.COST_AMT ELSE 0 END) AS Total_RMB_ , SUM(CASE WHEN c.COST_CCY = ''USD'' AND c.COST_Type <''4'' THEN c.COST_AMT ELSE 0 END) AS Total_USD_  '

FETCH NEXT FROM cur INTO @COST_Type, @COST_CCY, @COST_Name

WHILE @@FETCH_STATUS = 0
    BEGIN
        IF(@COST_Type IN ('1','2','3'))
        SET @sql = @sql + ',SUM(CASE WHEN c.COST_Name = ''' + @COST_Name
            + ''' AND c.COST_CCY=''' + @COST_CCY
            + ''' THEN c.COST_AMT ELSE 0 END) AS ' + '''' + 'I_' + @COST_Type
            +'_'+ @COST_Name + '(' + @COST_CCY + ')' + ''''
		IF(@COST_Type IN ('1','2','3'))
        SET @sql = @sql + ',MAX(CASE WHEN c.COST_Name = ''' + @COST_Name
            + ''' AND c.COST_CCY=''' + @COST_CCY
            + ''' THEN c.COST_RMK ELSE '''' END) AS ' + '''' + 'I_' + @COST_Type
            +'_'+ @COST_Name + '(' + @COST_CCY + ')说明' + ''''
        FETCH NEXT FROM cur INTO @COST_Type, @COST_CCY, @COST_Name
    END
CLOSE cur
DEALLOCATE cur
SET @sql = @sql + '  
		FROM    dbo.TB_TransTruck_Cost c GROUP BY c.PC_NO ) f ON t.PC_NO = f.PC_NO2'      
exec ( @sql )", strWhere, ((int)ds.ExtendedProperties["CurrentPage"] - 1) * rowCounts + 1, (int)ds.ExtendedProperties["CurrentPage"] * rowCounts, strWhere.Replace("'", "''"));

            // Drops the paged table so that after the merge only the breakdown table remains. The
            // ExtendedProperties, including CurrentPage, stay on ds for the caller.
            if (ds != null && ds.Tables.Count > 0)
                ds.Tables.RemoveAt(0);

            DataSet resultDS = CommonClass.GetListNoneTableName(sqlDynamic, DAL_PayForFee.TableName);
            // The merge brings in the generated table under TableName, which has a varying column
            // set that depends on which costs appear on the page.
            ds.Merge(resultDS);
            return ds;
        }
        /// <summary>
        /// Lists bills a page at a time, with the highest bill code first.
        /// </summary>
        public static DataSet GetTrafficPayForBill(string strWhere, int pageNum, int rowCounts)
        {
            return CommonClass.GetListByPage("V_AttemBlanceBill", strWhere, pageNum, rowCounts
                , " Bill_Code DESC", "*");
        }
        public static DataSet GetV_TransTruckInfo_PayForFee(string Bill_Code)
        {
            // Quotes are doubled because the code is embedded in a literal. A null code becomes an
            // empty string and matches trips with an empty AP_NO.
            DataSet ds = CommonClass.GetList("V_TransTruckInfo_PayForFee",
                string.Format(" AND AP_NO ='{0}'", (Bill_Code ?? "").Replace("'", "''")));
            if (DBMethod.IsNullOrEmpty(ds))
            {
                return new DataSet();
            }
            return ds;
        }

        /// <summary>
        /// carNos and billRange are inserted as-is into IN lists, so each must already be a
        /// comma-separated list of quoted values. Only fee rows not yet on a bill are returned, and
        /// COST_CODE M15 is always excluded.
        /// </summary>
        public static DataSet GetTB_TruckManageFee(string carNos, string billRange)
        {
            DataSet ds = CommonClass.GetList("TB_TruckManageFee", string.Format(" AND ISNULL(Bill_Code,'')='' AND COST_YYMM IN({0}) AND COST_CODE <>'M15' AND Car_Name IN ({1})",billRange,carNos));
            if (DBMethod.IsNullOrEmpty(ds))
            {
                return new DataSet();
            }
            return ds;  
        }
        /// <summary>
        /// Returns the trips and the manage fees that carry the given bill code, merged into one
        /// DataSet so the caller gets both tables.
        /// </summary>
        public static DataSet GetV_TransTruckInfo_PayForFee_ST(string Bill_Code)
        {
            string billCode = (Bill_Code ?? "").Replace("'", "''");
            DataSet ds = CommonClass.GetList("V_TransTruckInfo_PayForFee",
                string.Format(" AND AP_NO ='{0}'", billCode));
            if (DBMethod.IsNullOrEmpty(ds))
            {
                ds = new DataSet();
            }
            DataSet fee = CommonClass.GetList("TB_TruckManageFee", 
                string.Format(" AND Bill_Code='{0}'",billCode));

            // When neither query found rows, the empty DataSet created above is returned without
            // merging.
            if (DBMethod.IsNullOrEmpty(ds) && DBMethod.IsNullOrEmpty(fee))
            {
                
                return ds;
            }
            ds.Merge(fee);
            return ds;
        }
        /// <summary>
        /// Marks every trip in the first table as signed. The signer name comes from each row, and
        /// the date is always the server's current time.
        /// </summary>
        public static ReturnValuesClass Audit(DataSet ds)
        {
            if (DBMethod.IsNullOrEmpty(ds))
            {
                return new ReturnValuesClass("DataSet is null.", false);
            }
            return CommonClass.HelpExecSql(cmd =>
            {
                DBMethod.DtForEach(ds.Tables[0], dr =>
                {
                    cmd.CommandText = string.Format(@"UPDATE dbo.TB_TransTruckInfo SET AP_SIGN_STATUS='{0}' ,AP_SIGN_NAME=@AP_SIGN_NAME,AP_SIGN_DATE=GETDATE() WHERE PC_NO=@PC_NO", "Y");
                    // The same command is reused for every row, so parameters from the previous
                    // row are cleared before new ones are added.
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@PC_NO", dr["PC_NO"].ToString());
                    cmd.Parameters.AddWithValue("@AP_SIGN_NAME", dr["AP_SIGN_NAME"].ToString());
                    cmd.ExecuteNonQuery();
                });
            });
        }
        /// <summary>
        /// Mirrors Audit with status N. The signer name and date are still overwritten, so the last
        /// unsigner is the one recorded.
        /// </summary>
        public static ReturnValuesClass UnAudit(DataSet ds)
        {
            if (DBMethod.IsNullOrEmpty(ds))
            {
                return new ReturnValuesClass("DataSet is null.", false);
            }
            return CommonClass.HelpExecSql(cmd =>
            {
                DBMethod.DtForEach(ds.Tables[0], dr =>
                {
                    cmd.CommandText = string.Format(@"UPDATE dbo.TB_TransTruckInfo SET AP_SIGN_STATUS='{0}' ,AP_SIGN_NAME=@AP_SIGN_NAME,AP_SIGN_DATE=GETDATE() WHERE PC_NO=@PC_NO", "N");
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@PC_NO", dr["PC_NO"].ToString());
                    cmd.Parameters.AddWithValue("@AP_SIGN_NAME", dr["AP_SIGN_NAME"].ToString());
                    cmd.ExecuteNonQuery();
                });
            });
        }

        /// <summary>
        /// Sets a trip's amount in its own transaction. A null PC_NO becomes an empty string, and
        /// when no trip has that number no row is updated.
        /// </summary>
        public static ReturnValuesClass EditTrafficFee(string PC_NO, decimal f)
        {
            using (var cnn = DbHelper.NewConnectionInstance)
            {
                SqlTransaction trans = cnn.BeginTransaction();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = trans.Connection;
                cmd.Transaction = trans;
                try
                {
                    cmd.CommandText = @"UPDATE dbo.TB_TransTruckInfo SET PC_AMT=@PC_AMT WHERE PC_NO=@PC_NO";
                    cmd.Parameters.AddWithValue("@PC_AMT", f);
                    cmd.Parameters.AddWithValue("@PC_NO", PC_NO ?? "");
                    cmd.ExecuteNonQuery();
                    trans.Commit();
                    return new ReturnValuesClass();

                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    return new ReturnValuesClass(ex.Message, false);

                }
            }
        }
        public static ReturnValuesClass MakeTrafficBill(DataSet dataSet)
        {
            DataSetTransTruckInfo_PayForFee ds = new DataSetTransTruckInfo_PayForFee();
            // Constraints are off so partial rows from the caller load into the typed set without
            // key or null checks failing.
            ds.EnforceConstraints = false;
            ds.LoadDataRowFrmDS(dataSet);
            if (DBMethod.IsNullOrEmpty(ds)) return new ReturnValuesClass("DataSet is null.", false);

            // The bill header is the first T_AttemBlanceBill row after disposeRowDBNullValue.
            // Vendor and bill type are taken from the first trip only, so all trips passed in are
            // treated as one vendor's bill.
            DataSetTransTruckInfo_PayForFee.T_AttemBlanceBillRow R = (DataSetTransTruckInfo_PayForFee.T_AttemBlanceBillRow)DBMethod.disposeRowDBNullValue(ds.T_AttemBlanceBill.Rows[0]);
            DataRow r = ds.V_TransTruckInfo_PayForFee.Rows[0];
            R.Bill_BalanceCust = r["PC_VENNAME"].ToString();
            R.Bill_BalanceCustCode = r["PC_VENCODE"].ToString();
            R.Bill_Type = r["Vehicle_Manage_Type"].ToString();
            //国内挂靠
            if (R.Bill_Type.Contains("国内挂靠"))
            {
                R.FirstCarNumber = r["CarFirst"].ToString();
                R.SecondCarNumber = r["CarSecond"].ToString();
                R.TranOwner = r["Veh_Owner_Name"].ToString();
            }


            using (var cnn = DbHelper.NewConnectionInstance)
            {
                SqlTransaction trans = cnn.BeginTransaction();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = trans.Connection;
                cmd.Transaction = trans;
                try
                {
                    // The code is drawn on the same transaction before the insert, because
                    // getInsertQry builds the INSERT from R and the trip updates then reuse
                    // R.Bill_Code.
                    R.Bill_Code = CommonClass.GetTcPcSeqNoWithTrans(trans, "AC");
                    cmd.CommandText = CommonClass.getInsertQry(R);
                    cmd.ExecuteNonQuery();

                    DBMethod.DtForEach(ds.V_TransTruckInfo_PayForFee, row =>
                    {
                        cmd.CommandText = @"UPDATE dbo.TB_TransTruckInfo SET AP_STATUS='Y',AP_NO=@AP_NO,AP_PERIOD=@AP_PERIOD WHERE PC_NO=@PC_NO";
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@AP_NO", R.Bill_Code ?? "");
                        // The period is year and month joined by a hyphen with no zero padding, so
                        // month 5 becomes "-5", not "-05".
                        cmd.Parameters.AddWithValue("@AP_PERIOD", R.Bill_Year + "-" + R.Bill_Month);
                        cmd.Parameters.AddWithValue("@PC_NO", row["PC_NO"].ToString());
                        cmd.ExecuteNonQuery();
                    });
                    trans.Commit();
                    // On success the new bill code is returned to the caller.
                    return new ReturnValuesClass(R.Bill_Code);
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    return new ReturnValuesClass(ex.Message, false);
                }
            }


        }

        /// <summary>
        /// Creates one bill per row of T_AttemBlanceBill_ST, keyed by that row's trimmed
        /// FirstCarNumber. Trips whose CarFirst and fees whose Car_Name equal that key get the new
        /// code. Only the bill side is trimmed, so a padded value on a trip or fee row does not
        /// match.
        /// </summary>
        public static ReturnValuesClass MakeTrafficBill_ST(DataSet ds)
        {
            return CommonClass.HelpExecSql(cmd =>
            {
                DBMethod.DtForEach(ds.Tables["T_AttemBlanceBill_ST"], R =>
                {
                    string carNo = R["FirstCarNumber"].ToString().Trim();
                    // The code is written back into the row so the generated INSERT includes it,
                    // and so the nested updates below can read it.
                    R["Bill_Code"] = CommonClass.GetTcPcSeqNoWithTrans(cmd.Transaction, "AC");
                    // Clears parameters left over from the previous bill's updates before the
                    // insert command is built.
                    cmd.Parameters.Clear();
                    cmd.CommandText = CommonClass.getInsertQry(R, "T_AttemBlanceBill");
                    cmd.ExecuteNonQuery();
                    DBMethod.DtForEach(ds.Tables["V_TransTruckInfo_PayForFee"], r =>
                    {
                        // CarFirst is compared as an object against the string, which matches only
                        // when the column holds an equal string.
                        if(r["CarFirst"].Equals(carNo))
                        {
                            cmd.CommandText = @"UPDATE dbo.TB_TransTruckInfo SET AP_STATUS='Y',AP_NO=@AP_NO,AP_PERIOD=@AP_PERIOD WHERE PC_NO=@PC_NO";
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@AP_NO", R["Bill_Code"].ToString());
                            cmd.Parameters.AddWithValue("@AP_PERIOD", R["Bill_Year"] + "-" + R["Bill_Month"]);
                            cmd.Parameters.AddWithValue("@PC_NO", r["PC_NO"].ToString());
                            cmd.ExecuteNonQuery();
                        }
                        
                    });
                    DBMethod.DtForEach(ds.Tables["TB_TruckManageFee"], r =>
                    {
                        if(r["Car_Name"].Equals(carNo))
                        {
                            // A fee row is identified by cost code, month and car together, so
                            // each matching monthly fee gets this bill's code.
                            cmd.CommandText = @"UPDATE TB_TruckManageFee SET Bill_Code=@Bill_Code WHERE COST_CODE=@COST_CODE AND COST_YYMM=@COST_YYMM AND Car_Name=@Car_Name";
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@Bill_Code", R["Bill_Code"].ToString());
                            cmd.Parameters.AddWithValue("@COST_CODE", r["COST_CODE"].ToString());
                            cmd.Parameters.AddWithValue("@COST_YYMM", r["COST_YYMM"].ToString());
                            cmd.Parameters.AddWithValue("@Car_Name", r["Car_Name"].ToString());
                            cmd.ExecuteNonQuery();
                        }
                    });

                });

            });
        }

        public static ReturnValuesClass DeleteTrafficBill(string Bill_Code)
        {
            return CommonClass.HelpExecSql(cmd =>
            {
                // One batch unlinks the trips, resetting them to N with an empty period, and then
                // deletes the bill row.
                cmd.CommandText = @"UPDATE dbo.TB_TransTruckInfo SET AP_NO='',AP_STATUS='N',AP_PERIOD='' WHERE AP_NO=@Bill_Code
                DELETE dbo.T_AttemBlanceBill WHERE Bill_Code=@Bill_Code";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@Bill_Code", Bill_Code ?? "");
                cmd.ExecuteNonQuery();
            });
        }

        public static ReturnValuesClass DeleteTrafficBill_ST(string Bill_Code)
        {
            return CommonClass.HelpExecSql(cmd =>
            {
                cmd.CommandText = @"UPDATE dbo.TB_TransTruckInfo SET AP_NO='',AP_STATUS='N',AP_PERIOD='' WHERE AP_NO=@Bill_Code
                DELETE dbo.T_AttemBlanceBill WHERE Bill_Code=@Bill_Code";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@Bill_Code", Bill_Code ?? "");
                cmd.ExecuteNonQuery();
                // The @Bill_Code parameter is still on the command, so this third statement also
                // returns the bill's manage fees to the unbilled state that GetTB_TruckManageFee
                // selects.
                cmd.CommandText = @"UPDATE TB_TruckManageFee SET Bill_Code='' WHERE Bill_Code=@Bill_Code";
                cmd.ExecuteNonQuery();
            });
        }

        public static ReturnValuesClass AuditTrafficBill(DataSet ds)
        {
            if (DBMethod.IsNullOrEmpty(ds))
            {
                return new ReturnValuesClass("DataSet is null.", false);
            }
            return CommonClass.HelpExecSql(cmd =>
            {
                DBMethod.DtForEach(ds.Tables[0], r =>
                {
                    // Marks the bill audited with the auditor's name from the row, then runs the
                    // after-audit procedure.
                    cmd.CommandText = @"
                    UPDATE dbo.T_AttemBlanceBill SET WayB_Audit='Y',WayB_AuditingMan=@WayB_AuditingMan,WayB_AuditingDate=GETDATE() WHERE Bill_Code=@Bill_Code";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@WayB_AuditingMan", r["WayB_AuditingMan"].ToString());
                    cmd.Parameters.AddWithValue("@Bill_Code", r["Bill_Code"].ToString());
                    cmd.ExecuteNonQuery();

                    // This reuses the @Bill_Code parameter added for the UPDATE, so parameters
                    // must not be cleared between these two statements.
                    cmd.CommandText = @"EXEC P_T_AttemBlanceBill_AfterAudit  @Bill_Code=@Bill_Code";
                    cmd.ExecuteNonQuery();
                });
            });
        }
        public static ReturnValuesClass ReAuditTrafficBill(DataSet ds)
        {
            if (DBMethod.IsNullOrEmpty(ds))
            {
                return new ReturnValuesClass("DataSet is null.", false);
            }
            return CommonClass.HelpExecSql(cmd =>
            {
                DBMethod.DtForEach(ds.Tables[0], r =>
                {
                    // When any payable row for the bill already has a positive RequestMoney,
                    // RAISERROR at severity 16 makes ExecuteNonQuery throw, and the bill stays
                    // audited. Otherwise the payable rows are deleted and the bill goes back to
                    // unaudited.
                    cmd.CommandText = @"
DECLARE @ErrorMsg NVARCHAR(MAX)
IF ( EXISTS ( SELECT TOP 1
                        'a' a
              FROM      T_Balance_PayableInfoOfTrans
              WHERE     BillNo = @Bill_Code
                        AND ISNULL(RequestMoney, 0) > 0 ) )
    BEGIN
        SET @ErrorMsg = '跟进表已经请款，不能做改动。账单号：' + @Bill_Code 
        RAISERROR(@ErrorMsg,16,1)
        RETURN;
    END
DELETE  dbo.T_Balance_PayableInfoOfTrans
WHERE   BillNo = @Bill_Code
                UPDATE dbo.T_AttemBlanceBill SET WayB_Audit='N' WHERE Bill_Code=@Bill_Code";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@Bill_Code", r["Bill_Code"].ToString());
                    cmd.ExecuteNonQuery();
                });
            });
        }

        public static ReturnValuesClass AdjustTrafficBill(string Bill_Code, decimal Bill_Money, string Bill_Remk)
        {
            return CommonClass.HelpExecSql(cmd =>
            {
                // The amount replaces OtherDeductedFee and is not added to it. The remark replaces
                // RecMoneyRemark, with null becoming an empty string.
                cmd.CommandText = @"UPDATE dbo.T_AttemBlanceBill SET OtherDeductedFee = @Bill_Money,RecMoneyRemark=@Bill_Remk WHERE Bill_Code=@Bill_Code";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@Bill_Code", Bill_Code ?? "");
                cmd.Parameters.AddWithValue("@Bill_Money", Bill_Money);
                cmd.Parameters.AddWithValue("@Bill_Remk", Bill_Remk ?? "");
                cmd.ExecuteNonQuery();
            });
        }
    }
}
