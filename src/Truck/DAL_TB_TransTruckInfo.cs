/*
 * Reads and writes dispatch records in TB_TransTruckInfo and the tables linked to them: dispatch
 * lines, costs, label allocations, booking plans and supplier invitations. Read methods load the
 * header by PC_NO through GetList, merge related rows into a typed DataSet, and call AcceptChanges
 * so callers get unmodified rows. Write methods open a SqlConnection with a transaction, or run
 * through CommonClass.HelpExecSql. They write the header, add one line per waybill through stored
 * procedures, mark plan rows as dispatched, then run the goods, total and core-line procedures for
 * that number. Public wrappers commit or roll back according to the IsOK flag their private
 * helpers return.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;//Please add references
using Services.MODEL;
using Services.MODEL.Truck;
using Services.PUBLIC;
using Services.DAL.OrderBill;
using Services.MODEL.OrderBill;
using Services.DAL.Common;

namespace Services.DAL.Truck
{
    /// <summary>
    /// 数据访问类:DAL_TB_TransTruckInfo
    /// </summary>
    [ClassFirstLoad(true)]
    public class DAL_TB_TransTruckInfo
    {
        /// <summary>
        /// Table name shared by GetList, the pagers, Add, DeleteQuery, SaveStartArrveTime and
        /// InStock. Those methods use it both in SQL and to find the header table inside incoming
        /// DataSets, so renaming it changes every one of them.
        /// </summary>
        public static string TableName = "TB_TransTruckInfo";
        /// <summary>
        /// Sort column for the pagers. They append " DESC" to it, so paged lists come back with the
        /// highest dispatch numbers first.
        /// </summary>
        public static string OrderBy="PC_NO ";

        /// <summary>
        /// One shared booking data-access instance, created when the class is first used.
        /// GetEntityByKey_Help, GetEntityByKey_TransPcType and AuditDispchingBooking all read
        /// waybill bookings through it.
        /// </summary>
        static Services.DAL.OrderBill.DAL_TB_CustBookingInfo dalCustBk = new Services.DAL.OrderBill.DAL_TB_CustBookingInfo();
        #region 车次订单操作
        /// <summary>
        /// Returns a typed set holding only the header row, or an empty header table when the
        /// number is not found.
        /// </summary>
        public static System.Data.DataSet GetModelByKey(string PC_NO)
        {
            DataSetTB_TransTruckInfo dsRes = new DataSetTB_TransTruckInfo();
            // The filter starts with " And", the form every GetList call in this file uses to
            // append its condition. PC_NO goes inside a quoted literal.
            dsRes.Merge(GetList(string.Format(" And PC_NO='{0}'", PC_NO)));
            // Marks the merged rows Unchanged, so a set that is later sent back for saving starts
            // with no pending row states.
            dsRes.AcceptChanges();
            return dsRes;
        }
        /// <summary>
        /// Loads a supplier invitation for the dispatch number from TB_InvitTruckInfo. It adds that
        /// invitation's quotes only when a header row exists.
        /// </summary>
        public static System.Data.DataSet GetVisitModelByKey(string PC_NO)
        {
            var dsRes = new DataSet_TransTruckInfo();
            dsRes.Merge(CommonClass.GetList("TB_InvitTruckInfo", string.Format(" And PC_NO='{0}'", PC_NO)));
            // Without this check, Rows[0] would throw for an unknown number. When several
            // invitations share the PC_NO, only the first one's quotes are loaded.
            if (dsRes.TB_InvitTruckInfo.Rows.Count > 0)
            {
                // InvitID is numeric, so the ID is put into the filter without quotes.
                dsRes.Merge(CommonClass.GetList("TB_InvitTruck_Quote", string.Format(" And InvitID={0}", dsRes.TB_InvitTruckInfo.Rows[0]["ID"])));
            }
            dsRes.AcceptChanges();
            return dsRes;
        }
        /// <summary>
        /// 取得
        /// </summary>
        /// <param name="PC_NO"></param>
        /// <returns></returns>
        public static DataSet GetEntityByKey(string PC_NO)
        {
            DataSetTB_TransTruckInfo dsRes = new DataSetTB_TransTruckInfo();
            dsRes.Merge(GetList(string.Format(" And PC_NO='{0}'", PC_NO)));
            dsRes.Merge(DAL_TB_TransTruck_Cost.GetList(string.Format(" And PC_NO='{0}'", PC_NO)));
            dsRes.Merge(DAL_TB_TransTruckDet.GetList(string.Format(" And PC_NO='{0}'", PC_NO)));
            dsRes.Merge(DAL_CustPlan_TruckLabel.GetList(string.Format(" And TC_PC_NO='{0}'", PC_NO)));
            // The detail rows are reached through the plan header table, not through
            // TB_TransTruckDet. Plans are found by the dispatch number stored on them.
            dsRes.Merge(DAL_TB_CustPlan_TruckDetail.GetList(string.Format(" And  TC_NO IN (SELECT TC_NO FROM dbo.TB_CustPlan_TruckInfo WHERE TC_PC_NO='{0}' )", PC_NO)));
            dsRes.AcceptChanges();
            return dsRes;


        }
        /// <summary>
        ///提派取得 
        /// </summary>
        /// <param name="PC_NO"></param>
        /// <returns></returns>
        public static DataSet GetEntityByKey_Help(string PC_NO)
        {
            DataSetTB_TransTruckInfo dsRes = new DataSetTB_TransTruckInfo();
            dsRes.Merge(GetList(string.Format(" And PC_NO='{0}'", PC_NO)));
            // The early return makes sure Rows[0] below exists.
            if (DBMethod.IsNullOrEmpty(dsRes)) return dsRes;

            dsRes.Merge(DAL_TB_TransTruck_Cost.GetList(string.Format(" And PC_NO='{0}'", PC_NO)));
            string PC_LONG_SHORT = dsRes.TB_TransTruckInfo.Rows[0]["PC_LONG_SHORT"].ToString();
            if (PC_LONG_SHORT.StartsWith("L"))
            {
                dsRes.Merge(dalCustBk.GetList(string.Format(" And BK_WB_NO IN (SELECT PC_WB_NO FROM dbo.TB_TransTruckDet WHERE PC_NO='{0}')", PC_NO)));
            }
            else if (PC_LONG_SHORT.StartsWith("S"))
            {
                // Waybill and plan number are matched by two independent IN lists. With dispatch
                // lines (T1,W1) and (T2,W2), a view row (T1,W2) is also returned. PC_NO fills both
                // {0} slots.
                var ds = CommonClass.GetListNoneTableName(string.Format("SELECT * FROM dbo.V_TB_CustPlan_TruckInfo_AndDtl WHERE TC_WB_NO IN (SELECT PC_WB_NO FROM dbo.TB_TransTruckDet WHERE PC_NO='{0}') AND TC_NO IN (SELECT TC_NO FROM dbo.TB_TransTruckDet WHERE PC_NO='{0}')", PC_NO)
                    , dsRes.V_TB_CustPlan_TruckInfo_AndDtl.TableName);
                // The query result is already named after the view table, and LoadDataSetFrmDS
                // copies it into the typed set.
                dsRes.LoadDataSetFrmDS(ds);
            }
            dsRes.AcceptChanges();
            return dsRes;
        }
        /// <summary>
        ///派车修改取得派车取得
        /// </summary>
        /// <param name="PC_NO"></param>
        /// <returns></returns>
        public static DataSet GetEntityByKey_WhEdit(string PC_NO)
        {
            DataSetTB_TransTruckInfo dsRes = new DataSetTB_TransTruckInfo();
            dsRes.Merge(GetList(string.Format(" And PC_NO='{0}'", PC_NO)));
            var ds = CommonClass.GetListNoneTableName(string.Format("SELECT * FROM dbo.V_TB_CustPlan_TruckInfo_AndDtl WHERE TC_WB_NO IN (SELECT PC_WB_NO FROM dbo.TB_TransTruckDet WHERE PC_NO='{0}') AND TC_NO IN (SELECT TC_NO FROM dbo.TB_TransTruckDet WHERE PC_NO='{0}')", PC_NO)
                    , dsRes.V_TB_CustPlan_TruckInfo_AndDtl.TableName);
            dsRes.Merge(DAL_TB_TransTruck_Cost.GetList(string.Format(" And PC_NO='{0}'", PC_NO)));
            // The view rows are loaded after the costs are merged. Both end up in separate typed
            // tables, so the order does not change the result.
            dsRes.LoadDataSetFrmDS(ds);
            dsRes.AcceptChanges();
            return dsRes;


        }
        /// <summary>
        /// 派车单到 --完成做订单更新状态，运单更新状态
        /// </summary>
        /// <param name="PC_NO"></param>
        /// <returns></returns>
        public static DataSet GetEntityByKey_TransEnd(string PC_NO, bool isEnd)
        {
            DataSetTB_TransTruckInfo dsRes = new DataSetTB_TransTruckInfo();
            dsRes.Merge(GetList(string.Format(" And PC_NO='{0}'", PC_NO)));
            if (isEnd)
                dsRes.Merge(DAL_TB_TransTruck_Cost.GetList(string.Format(" And PC_NO='{0}'", PC_NO)));
            // No empty check, so an unknown PC_NO throws IndexOutOfRangeException here.
            var dr = dsRes.TB_TransTruckInfo.Rows[0];
            object instock = dr["PC_IN_STOCK"];
            if (!isEnd)
                instock = dr["PC_Trans_STOCK"];
            // Dispatch-line quantities (p.PC_*) are aliased to TC_* names so the rows fit the
            // TB_CustPlan_TruckDetail table. Only lines whose PC_IN_STOCK equals the chosen stock
            // are returned. For example, with isEnd false and PC_Trans_STOCK 'W2', only lines
            // stored with PC_IN_STOCK 'W2' appear.
            dsRes.Merge(CommonClass.GetListNoneTableName(string.Format(@" SELECT  t.TC_NO ,
        t.TC_WB_NO ,
        t.TC_WB_BusinessType ,
        t.TC_WB_OptSel ,
        t.TC_WB_BeginDate ,
        t.TC_WB_EndDate ,
        t.TC_ShipperName ,
        t.TC_ConsigneeName ,
        t.TC_BeginCity_Name ,
        t.TC_DestCity_Name ,
        t.TC_InvoiceNumber ,
        t.TC_GoodsName ,
        t.TC_WB_KRNO ,
        t.TC_IN_STOCK ,
        t.TC_OUT_STOCK ,
        p.PC_PCS TC_PCS ,
        p.PC_PLT TC_PLT ,
        p.PC_CTN TC_CTN ,
        p.PC_QTY TC_QTY ,
        p.PC_QTY_UNIT TC_QTY_UNIT ,
        p.PC_VOL TC_VOL ,
        p.PC_VOL_WT TC_VOL_WT ,
        p.PC_WT TC_WT ,
        p.PC_NT TC_NT ,
        p.PC_CHG_WT TC_CHG_WT ,
        p.PC_Value TC_Value ,
        p.PC_CCY_Code TC_CCY_Code ,
        t.PC_STATUS ,
        t.TC_CD_NO ,
        t.TC_BK_NO ,
        t.TC_BK_Status ,
        t.TC_Cust_Rmk ,
        t.TC_Bal_PCS ,
        t.TC_Bal_PLT ,
        t.TC_Bal_CTN ,
        t.TC_Bal_QTY ,
        t.TC_Bal_VOL ,
        t.TC_Bal_VOL_WT ,
        t.TC_Bal_WT ,
        t.TC_Bal_NT ,
        t.TC_Bal_CHG_WT ,
        t.TC_Bal_Value ,
        t.TC_Old_WB_NO
FROM    dbo.TB_TransTruckDet p
        INNER JOIN dbo.TB_CustPlan_TruckDetail t ON t.TC_NO = p.TC_NO
                                                    AND t.TC_WB_NO = p.PC_WB_NO
WHERE   p.PC_NO = '{0}' AND p.PC_IN_STOCK='{1}'", PC_NO, instock), 
                        "TB_CustPlan_TruckDetail"));

            dsRes.AcceptChanges();
            return dsRes;


        }

        /// <summary>
        /// 派车单到 --完成做订单更新状态，运单更新状态
        /// </summary>
        /// <param name="PC_NO"></param>
        /// <returns></returns>
        public static DataSet GetEntityByKey_TransPcType(string PC_NO)
        {
            var dsRes = new DataSet_CustPlan_Lable();
            dsRes.Merge(GetList(string.Format(" And PC_NO='{0}'", PC_NO)));
            dsRes.Merge(dalCustBk.GetList(string.Format(" And BK_WB_NO IN (SELECT PC_WB_NO FROM dbo.TB_TransTruckDet WHERE PC_NO='{0}')", PC_NO)));
            dsRes.Merge(DAL_TB_LabelList.GetList(string.Format(" And  BK_WB_NO IN (SELECT PC_WB_NO FROM dbo.TB_TransTruckDet WHERE PC_NO='{0}')", PC_NO)));
            dsRes.AcceptChanges();
            return dsRes;


        }

        /// <summary>
        /// 派车作业取ｌａｂｅｌ
        /// </summary>
        /// <param name="WB_NOs"></param>
        /// <returns></returns>
        public static DataSet GetLabels_ForSchedule(string BK_WB_NOs,string BK_OUTSTOCK_CODE,string PC_NO)
        {
            var ds = new DataSetTB_TransTruckInfo();
            // With no out-stock code there is nothing to match, so an empty typed set is returned.
            if (string.IsNullOrEmpty(BK_OUTSTOCK_CODE)) return ds;
            // Turns the code into a quoted IN list, for example XYZ becomes 'XYZ'. Codes
            // containing either of the two special warehouse codes expand to a fixed pair of
            // quoted codes.
            BK_OUTSTOCK_CODE =SZ_SHwarehouse(BK_OUTSTOCK_CODE);
            ds.Merge(DAL_TB_LabelList.GetList(string.Format(@" 
AND BK_WB_NO IN ({0})
AND BK_CARGO_ID NOT IN (SELECT BK_CARGO_ID FROM dbo.TB_TruckForPlt WHERE BK_OUTSTOCK_CODE IN ({1}) AND PC_NO<>'{2}')", BK_WB_NOs, BK_OUTSTOCK_CODE,PC_NO)));


            ds.AcceptChanges();
            return ds;


        }
        /// <summary>
        /// 派车作业取ｌａｂｅｌ
        /// </summary>
        /// <param name="WB_NOs"></param>
        /// <returns></returns>
        public static DataSet GetLabels_ForSchedule_N(string BK_WB_NOs, string TC_NOs, string PC_NO)
        {
            var ds = new DataSetTB_TransTruckInfo();

            ds.Merge(DAL_TB_LabelList.GetList(string.Format(@" 
AND BK_WB_NO IN ({0})
AND BK_CARGO_ID NOT IN (SELECT BK_CARGO_ID FROM dbo.TB_TruckForPlt WHERE PC_NO<>'{2}' AND PC_NO IN (SELECT PC_NO FROM dbo.TB_TransTruckDet WHERE TC_NO IN ({1}) AND PC_WB_NO IN ({0})  ))", BK_WB_NOs, TC_NOs,PC_NO)));

            ds.AcceptChanges();
            return ds;


        }


        /// <summary>
        ///派车单处理 -- 到仓，出仓处理
        /// </summary>
        /// <param name="WB_NOs"></param>
        /// <returns></returns>
        public static DataSet GetPcLabel_End(string PC_NO)
        {
            var ds= new DataSetTB_TransTruckInfo();
            ds.Merge(GetList(string.Format(" And PC_NO='{0}'", PC_NO)));
            // Throws when the dispatch does not exist, because Rows[0] is read without a check.
            object instock = ds.TB_TransTruckInfo.Rows[0]["PC_IN_STOCK"] ;
            // A plan detail row qualifies when its waybill and its plan number each appear on a
            // dispatch line stored under this in-stock.
            ds.Merge(DAL_TB_CustPlan_TruckDetail.GetList(string.Format(@" AND (TC_WB_NO) IN  (SELECT PC_WB_NO FROM dbo.TB_TransTruckDet WHERE PC_NO='{0}' AND PC_IN_STOCK='{1}')
AND (TC_NO) IN  (SELECT TC_NO FROM dbo.TB_TransTruckDet WHERE PC_NO='{0}' AND PC_IN_STOCK='{1}')", PC_NO, instock)));
            ds.Merge(DAL_TB_LabelList.GetList(string.Format(@" AND  BK_CARGO_ID IN (SELECT BK_CARGO_ID FROM dbo.TB_TruckForPlt WHERE PC_NO='{0}'  AND BK_INSTOCK_CODE='{1}')", PC_NO, instock)));
            // SetSelected runs before the last Merge, so the flag is applied only to the rows
            // loaded so far.
            DBMethod.SetSelected( ds.TB_CustPlan_TruckDetail);
            DBMethod.SetSelected(ds.TB_LabelList);

            // The first subquery finds waybills allocated to this dispatch at its in-stock. The
            // NOT IN list is joined on stock code alone, so it holds every cargo ID recorded with
            // an out-stock equal to this dispatch's PC_OUT_STOCK, on any dispatch.
            ds.Merge(DAL_TB_LabelList.GetList(string.Format(@" AND  BK_WB_NO IN (
        SELECT  BK_WB_NO
        FROM    dbo.TB_TruckForPlt plt
                LEFT JOIN dbo.TB_TransTruckInfo pc ON pc.PC_NO = plt.PC_NO
                                                      AND pc.PC_IN_STOCK = plt.BK_INSTOCK_CODE 
       WHERE pc.PC_NO='{0}' )
       AND BK_CARGO_ID NOT IN (
        SELECT  BK_CARGO_ID
        FROM    dbo.TB_TruckForPlt plt
                LEFT JOIN dbo.TB_TransTruckInfo pc ON  pc.PC_OUT_STOCK = plt.BK_OUTSTOCK_CODE 
       WHERE pc.PC_NO='{0}' )", PC_NO)));
            
            ds.AcceptChanges();
            return ds;


        }

        /// <summary>
        ///派车单处理 -- 到仓，出仓处理
        /// </summary>
        /// <param name="WB_NOs"></param>
        /// <returns></returns>
        public static DataSet GetPcLabel_Transfer(string PC_NO)
        {
            var ds = new DataSetTB_TransTruckInfo();
            ds.Merge(GetList(string.Format(" And PC_NO='{0}'", PC_NO)));
            object instock = ds.TB_TransTruckInfo.Rows[0]["PC_Trans_STOCK"];
            ds.Merge(DAL_TB_CustPlan_TruckDetail.GetList(string.Format(@" AND (TC_WB_NO) IN  (SELECT PC_WB_NO FROM dbo.TB_TransTruckDet WHERE PC_NO='{0}' AND PC_IN_STOCK='{1}')
AND (TC_NO) IN  (SELECT TC_NO FROM dbo.TB_TransTruckDet WHERE PC_NO='{0}' AND PC_IN_STOCK='{1}')", PC_NO, instock)));
            ds.Merge(DAL_TB_LabelList.GetList(string.Format(" AND  BK_CARGO_ID IN (SELECT BK_CARGO_ID FROM dbo.TB_TruckForPlt WHERE PC_NO='{0}'  AND BK_INSTOCK_CODE='{1}')", PC_NO, instock)));
            DBMethod.SetSelected(ds.TB_CustPlan_TruckDetail);
            DBMethod.SetSelected(ds.TB_LabelList);

            // Waybills are found through TB_TruckForPlt rows whose BK_INSTOCK_CODE equals this
            // dispatch's transfer stock. Cargo already recorded with the dispatch's out-stock code
            // is excluded.
            ds.Merge(DAL_TB_LabelList.GetList(string.Format(@" AND BK_WB_NO IN (
        SELECT  BK_WB_NO
        FROM    dbo.TB_TruckForPlt plt
                LEFT JOIN dbo.TB_TransTruckInfo pc ON pc.PC_NO = plt.PC_NO
                                                      AND pc.PC_Trans_STOCK = plt.BK_INSTOCK_CODE 
       WHERE pc.PC_NO='{0}' )
       AND BK_CARGO_ID NOT IN (
        SELECT  BK_CARGO_ID
        FROM    dbo.TB_TruckForPlt plt
                LEFT JOIN dbo.TB_TransTruckInfo pc ON  pc.PC_OUT_STOCK = plt.BK_OUTSTOCK_CODE 
       WHERE pc.PC_NO='{0}' )", PC_NO)));

            ds.AcceptChanges();
            return ds;


        }

        #endregion

        #region 取得信息
        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public static DataSet GetList(string strWhere)
        {
            return CommonClass.GetList(TableName, strWhere);
        }
        /// <summary>
        /// 分页获取数据列表
        /// </summary>
        public static DataSet GetListByPager(string strWhere, int pageNum, int rowCounts, string selectColumns)
        {

            return CommonClass.GetListByPage(TableName, strWhere, pageNum, rowCounts, OrderBy + " DESC", selectColumns);
        }
        /// <summary>
        /// Pages through the view V_TransTruckInfo_Visited. The first table is renamed to
        /// TB_TransTruckInfo so callers can read it like the plain header list. When the result is
        /// empty, no rename happens.
        /// </summary>
        public static DataSet GetVisitedListByPager(string strWhere, int pageNum, int rowCounts, string selectColumns)
        {

            var dsRes= CommonClass.GetListByPage("V_TransTruckInfo_Visited", strWhere, pageNum, rowCounts, OrderBy + " DESC", selectColumns);
           if(!DBMethod.IsNullOrEmpty(dsRes)) dsRes.Tables[0].TableName = TableName;
           return dsRes;
        }
        /// <summary>
        /// 
        ///车次单查询
        /// </summary>
        public static DataSet GetTlTsListByPager(string strWhere, int pageNum, int rowCounts, string selectColumns)
        {
            if (string.IsNullOrEmpty(strWhere))
            {
                // Replacing null with an empty string lets the fixed condition be appended with
                // +=.
                strWhere = "";
            }

            strWhere += "   AND  PC_OPT_TYPE in ('TL','TS')";
            return CommonClass.GetListByPage(TableName, strWhere, pageNum, rowCounts, OrderBy + " DESC", "*");
        }


        /// <summary>
        /// 
        ///车次单查询
        /// </summary>
        public static DataSet GetTlTsListByPager_NextState(string strWhere, int pageNum, int rowCounts, string selectColumns)
        {
            // The whole parenthesised SELECT followed by TableName acts as a derived table named
            // TB_TransTruckInfo. The pager's filter and " PC_DATE DESC" ordering then apply to its
            // columns. Rows are kept when PC_STATUS is 0, 1, 2, 3 or 6, or when the number starts
            // with "PC-". CarNo2 comes from the vehicle whose RowID, as varchar(10), equals
            // PC_CAR_SYS_CODE.
            string sqlQry = @"(SELECT  '' AS TC_NEXT_STATE ,
        vcl.HongKong_Mark CarNo2,
        t.*
FROM    dbo.TB_TransTruckInfo t
LEFT JOIN dbo.T_TransVehicle_Info vcl ON t.PC_CAR_SYS_CODE=CONVERT(VARCHAR(10),vcl.RowID)
        LEFT JOIN dbo.TB_BaseAddressInfo a ON t.PC_EndName = a.Addr_CodeName
WHERE t.PC_STATUS IN ('0','1','2','3','6')  OR LEFT(PC_NO,3)='PC-' )" + TableName;
            return CommonClass.GetListByPage(sqlQry, strWhere, pageNum, rowCounts, " PC_DATE DESC", "*");
        }

        /// <summary>
        /// 取得可派车的运单
        /// </summary>
        /// <param name="strWhere"></param>
        /// <returns></returns>
        public static DataSet GetOutStockList(string strWhere)
        {
            // An empty filter returns null rather than an empty set, so callers must test for
            // null.
            if (string.IsNullOrEmpty(strWhere))
                return null;

            var dsRes = new DataSetTB_TransTruckInfo();
            // Constraints are switched off so joined rows that do not meet the typed table's keys
            // or nullability can still be loaded.
            dsRes.EnforceConstraints = false;
            // These two columns are not in the typed detail table, and the query returns them, so
            // they are added before loading.
            dsRes.TB_CustPlan_TruckDetail.Columns.Add("TC_OneTruckFlag", typeof(string));
            dsRes.TB_CustPlan_TruckDetail.Columns.Add("TC_SPECList", typeof(string));
            // For a line whose PC_STATUS is 'P', the balance columns (TC_Bal_*) are reported;
            // otherwise the full quantities are. Volume and volumetric weight of non-'P' lines
            // come from the booking's report totals instead. NULL status counts as 'N', and lines
            // with status 'Y' are excluded. For example, a 'P' line with TC_PCS 10 and TC_Bal_PCS
            // 4 reports 4.
            string sql = string.Format(@"SELECT  dtl.TC_NO ,
        m.TC_OneTruckFlag ,
        dtl.TC_WB_NO ,
        m.TC_BussinType TC_WB_BusinessType ,
        dtl.TC_WB_OptSel ,
        CONVERT(VARCHAR(10), m.TC_Date, 120) TC_WB_BeginDate ,
        dtl.TC_WB_EndDate ,
        dtl.TC_ShipperName ,
        dtl.TC_ConsigneeName ,
        dtl.TC_BeginCity_Name ,
        dtl.TC_DestCity_Name ,
        dtl.TC_InvoiceNumber ,
        dtl.TC_GoodsName ,
        dtl.TC_WB_KRNO ,
        dtl.TC_IN_STOCK ,
        dtl.TC_OUT_STOCK ,
        CASE ISNULL(dtl.PC_STATUS, 'N')
          WHEN 'P' THEN dtl.TC_Bal_PCS
          ELSE dtl.TC_PCS
        END TC_PCS ,
        CASE ISNULL(dtl.PC_STATUS, 'N')
          WHEN 'P' THEN dtl.TC_Bal_PLT
          ELSE dtl.TC_PLT
        END TC_PLT ,
        CASE ISNULL(dtl.PC_STATUS, 'N')
          WHEN 'P' THEN dtl.TC_Bal_CTN
          ELSE dtl.TC_CTN
        END TC_CTN ,
        CASE ISNULL(dtl.PC_STATUS, 'N')
          WHEN 'P' THEN dtl.TC_Bal_QTY
          ELSE dtl.TC_QTY
        END TC_QTY ,
        dtl.TC_QTY_UNIT ,
        CASE ISNULL(dtl.PC_STATUS, 'N')
          WHEN 'P' THEN dtl.TC_Bal_VOL
          ELSE b.BK_RPT_TOTAL_VOL
        END TC_VOL ,
        CASE ISNULL(dtl.PC_STATUS, 'N')
          WHEN 'P' THEN dtl.TC_Bal_VOL_WT
          ELSE b.BK_RPT_TOTAL_VOL_WT
        END TC_VOL_WT ,
        CASE ISNULL(dtl.PC_STATUS, 'N')
          WHEN 'P' THEN dtl.TC_Bal_WT
          ELSE dtl.TC_WT
        END TC_WT ,
        CASE ISNULL(dtl.PC_STATUS, 'N')
          WHEN 'P' THEN dtl.TC_Bal_NT
          ELSE dtl.TC_NT
        END TC_NT ,
        CASE ISNULL(dtl.PC_STATUS, 'N')
          WHEN 'P' THEN dtl.TC_Bal_CHG_WT
          ELSE dtl.TC_CHG_WT
        END TC_CHG_WT ,
        CASE ISNULL(dtl.PC_STATUS, 'N')
          WHEN 'P' THEN dtl.TC_Bal_Value
          ELSE dtl.TC_Value
        END TC_Value ,
        CONVERT(VARCHAR(500),b.BK_RPT_SPECList) TC_SPECList,
        dtl.TC_CCY_Code ,
        dtl.PC_STATUS ,
        dtl.TC_CD_NO ,
        dtl.TC_BK_NO ,
        dtl.TC_BK_Status ,
        m.TC_OPT_Info TC_Cust_Rmk
FROM    dbo.TB_CustPlan_TruckDetail dtl
        INNER JOIN dbo.TB_CustPlan_TruckInfo m ON m.TC_NO = dtl.TC_NO
                                                  AND m.TC_OPT_TYPE IN ( 'TC',
                                                              'TZ', 'TP' )
        LEFT JOIN dbo.TB_CustBookingInfo b ON dtl.TC_WB_NO=b.BK_WB_NO
WHERE   1 = 1
        AND ISNULL(dtl.PC_STATUS, 'N') <> 'Y' {0}", strWhere);
            // Rows are loaded into the typed detail table by name, and the spec list is truncated
            // to 500 characters by the CONVERT.
            dsRes.LoadDataSetFrmDS(CommonClass.GetListNoneTableName(sql), dsRes.TB_CustPlan_TruckDetail.TableName);
            // With no open lines there is nothing to group, so the summary query is skipped.
            if (dsRes.Tables[dsRes.TB_CustPlan_TruckDetail.TableName].Rows.Count < 1)
                return dsRes;
            // Uses the same joins, status rules and filter as the detail query, so every group is
            // made of rows that query returned. Null quantities count as 0 in the sums.
            sql = string.Format(@"SELECT  CONVERT(VARCHAR(10), m.TC_Date, 120) TC_WB_BeginDate ,
        dtl.TC_DestCity_Name ,
        dtl.TC_OUT_STOCK ,
        dtl.TC_IN_STOCK ,
        SUM(ISNULL(( CASE ISNULL(dtl.PC_STATUS, 'N')
                       WHEN 'P' THEN dtl.TC_Bal_PCS
                       ELSE dtl.TC_PCS
                     END ), 0)) TC_PCS ,
        SUM(ISNULL(( CASE ISNULL(dtl.PC_STATUS, 'N')
                       WHEN 'P' THEN dtl.TC_Bal_PLT
                       ELSE dtl.TC_PLT
                     END ), 0)) TC_PLT ,
        SUM(ISNULL(( CASE ISNULL(dtl.PC_STATUS, 'N')
                       WHEN 'P' THEN dtl.TC_Bal_CTN
                       ELSE dtl.TC_CTN
                     END ), 0)) TC_CTN ,
        SUM(ISNULL(( CASE ISNULL(dtl.PC_STATUS, 'N')
                       WHEN 'P' THEN dtl.TC_Bal_QTY
                       ELSE dtl.TC_QTY
                     END ), 0)) TC_QTY ,
        SUM(ISNULL(( CASE ISNULL(dtl.PC_STATUS, 'N')
                       WHEN 'P' THEN dtl.TC_Bal_VOL
                       ELSE b.BK_RPT_TOTAL_VOL
                     END ), 0)) TC_VOL ,
        SUM(ISNULL(( CASE ISNULL(dtl.PC_STATUS, 'N')
                       WHEN 'P' THEN dtl.TC_Bal_WT
                       ELSE dtl.TC_WT
                     END ), 0)) TC_WT
FROM    dbo.TB_CustPlan_TruckDetail dtl
        INNER JOIN dbo.TB_CustPlan_TruckInfo m ON m.TC_NO = dtl.TC_NO
                                                  AND m.TC_OPT_TYPE IN ( 'TC',
                                                              'TZ', 'TP' )
        LEFT JOIN dbo.TB_CustBookingInfo b ON dtl.TC_WB_NO = b.BK_WB_NO
WHERE   1 = 1
        AND ISNULL(dtl.PC_STATUS, 'N') <> 'Y' {0}
GROUP BY CONVERT(VARCHAR(10), m.TC_Date, 120) ,
        dtl.TC_DestCity_Name ,
        dtl.TC_OUT_STOCK ,
        dtl.TC_IN_STOCK ", strWhere);

            // The summary lands in TV_DC_Summary, which is expected to have a Classes column
            // because one is written below.
            dsRes.LoadDataSetFrmDS(CommonClass.GetListNoneTableName(sql), "TV_DC_Summary");
            // Groups are numbered by their position. With two summary rows, matching detail rows
            // get Classes 0 or 1.
            for (int i = 0; i < dsRes.Tables["TV_DC_Summary"].Rows.Count; i++)
            {
                DataRow rowSum = dsRes.Tables["TV_DC_Summary"].Rows[i];
                rowSum["Classes"] = i;
                bool canCmp;
                foreach (DataRow row in dsRes.Tables["TB_CustPlan_TruckDetail"].Rows)
                {
                    canCmp = true;
                    // Dates are compared with IsSameDate because the detail date is a converted
                    // yyyy-mm-dd string. The three checks are chained, so one mismatch leaves
                    // canCmp false.
                    if (DateTimeMethod.IsSameDate(row["TC_WB_BeginDate"], rowSum["TC_WB_BeginDate"])) canCmp = true; else canCmp = false;
                    if (canCmp && row["TC_DestCity_Name"].Equals(rowSum["TC_DestCity_Name"])) canCmp = true; else canCmp = false;
                    // Equals on the raw cell values treats two DBNull cells as equal. Lines with
                    // no destination or stock therefore still match a group whose key is also
                    // null.
                    if (canCmp && row["TC_OUT_STOCK"].Equals(rowSum["TC_OUT_STOCK"]) && row["TC_IN_STOCK"].Equals(rowSum["TC_IN_STOCK"])) canCmp = true; else canCmp = false;

                    if (canCmp)
                    {
                        row["Classes"] = i;
                    }
                }

            }
            dsRes.AcceptChanges();
            return dsRes;
        }

        /// <summary>
        /// 查询时取得可派车的运单
        /// </summary>
        /// <param name="strWhere"></param>
        /// <returns></returns>
        public static DataSet GetOutStockList_Qry(string strWhere)
        {
            if (string.IsNullOrEmpty(strWhere))
                return null;

            var dsRes = new DataSetTB_TransTruckInfo();
            dsRes.EnforceConstraints = false;
            dsRes.TB_CustPlan_TruckDetail.Columns.Add("TC_OneTruckFlag", typeof(string));
            dsRes.TB_CustPlan_TruckDetail.Columns.Add("TC_SPECList", typeof(string));
            string sql = string.Format(@"SELECT  dtl.TC_NO ,
        m.TC_OneTruckFlag ,
        dtl.TC_WB_NO ,
        m.TC_BussinType TC_WB_BusinessType ,
        dtl.TC_WB_OptSel ,
        CONVERT(VARCHAR(10), m.TC_Date, 120) TC_WB_BeginDate ,
        dtl.TC_WB_EndDate ,
        dtl.TC_ShipperName ,
        dtl.TC_ConsigneeName ,
        dtl.TC_BeginCity_Name ,
        dtl.TC_DestCity_Name ,
        dtl.TC_InvoiceNumber ,
        dtl.TC_GoodsName ,
        dtl.TC_WB_KRNO ,
        dtl.TC_IN_STOCK ,
        dtl.TC_OUT_STOCK ,
        CASE ISNULL(dtl.PC_STATUS, 'N')
          WHEN 'P' THEN dtl.TC_Bal_PCS
          ELSE dtl.TC_PCS
        END TC_PCS ,
        CASE ISNULL(dtl.PC_STATUS, 'N')
          WHEN 'P' THEN dtl.TC_Bal_PLT
          ELSE dtl.TC_PLT
        END TC_PLT ,
        CASE ISNULL(dtl.PC_STATUS, 'N')
          WHEN 'P' THEN dtl.TC_Bal_CTN
          ELSE dtl.TC_CTN
        END TC_CTN ,
        CASE ISNULL(dtl.PC_STATUS, 'N')
          WHEN 'P' THEN dtl.TC_Bal_QTY
          ELSE dtl.TC_QTY
        END TC_QTY ,
        dtl.TC_QTY_UNIT ,
        CASE ISNULL(dtl.PC_STATUS, 'N')
          WHEN 'P' THEN dtl.TC_Bal_VOL
          ELSE b.BK_RPT_TOTAL_VOL
        END TC_VOL ,
        CASE ISNULL(dtl.PC_STATUS, 'N')
          WHEN 'P' THEN dtl.TC_Bal_VOL_WT
          ELSE b.BK_RPT_TOTAL_VOL_WT
        END TC_VOL_WT ,
        CASE ISNULL(dtl.PC_STATUS, 'N')
          WHEN 'P' THEN dtl.TC_Bal_WT
          ELSE dtl.TC_WT
        END TC_WT ,
        CASE ISNULL(dtl.PC_STATUS, 'N')
          WHEN 'P' THEN dtl.TC_Bal_NT
          ELSE dtl.TC_NT
        END TC_NT ,
        CASE ISNULL(dtl.PC_STATUS, 'N')
          WHEN 'P' THEN dtl.TC_Bal_CHG_WT
          ELSE dtl.TC_CHG_WT
        END TC_CHG_WT ,
        CASE ISNULL(dtl.PC_STATUS, 'N')
          WHEN 'P' THEN dtl.TC_Bal_Value
          ELSE dtl.TC_Value
        END TC_Value ,
        CONVERT(VARCHAR(500),b.BK_RPT_SPECList) TC_SPECList,
        dtl.TC_CCY_Code ,
        dtl.PC_STATUS ,
        dtl.TC_CD_NO ,
        dtl.TC_BK_NO ,
        dtl.TC_BK_Status ,
        m.TC_OPT_Info TC_Cust_Rmk
FROM    dbo.TB_CustPlan_TruckDetail dtl
        INNER JOIN dbo.TB_CustPlan_TruckInfo m ON m.TC_NO = dtl.TC_NO
                                                  AND m.TC_OPT_TYPE IN ( 'TC',
                                                              'TZ', 'TP' )
        LEFT JOIN dbo.TB_CustBookingInfo b ON dtl.TC_WB_NO=b.BK_WB_NO
WHERE   1 = 1 {0}", strWhere);
            dsRes.LoadDataSetFrmDS(CommonClass.GetListNoneTableName(sql), dsRes.TB_CustPlan_TruckDetail.TableName);

            dsRes.AcceptChanges();
            return dsRes;
        }
        /// <summary>
        /// 派车报表
        /// </summary>
        /// <param name="strWhere"></param>
        /// <returns></returns>
        public static DataSet GetList_V_TransTruckDet_RPT(string strWhere)
        {

            return CommonClass.GetList("V_TransTruckDet_RPT", strWhere);
        }
        /// <summary>
        /// 取得车次审核状态
        /// </summary>
        /// <param name="PC_NO"></param>
        /// <returns></returns>
        public static DataSet GetAuditStateByPcNo(string PC_NO)
        {
            return CommonClass.GetListNoneTableName(string.Format(@"    SELECT  '应付审核' AuditType ,PC_NO Keys,
            AP_SIGN_NAME Name ,
            AP_SIGN_DATE DT
    FROM    dbo.TB_TransTruckInfo
    WHERE   PC_NO = '{0}'
            AND AP_SIGN_STATUS = 'Y'
    UNION ALL
SELECT  '应收操作审核' AuditType ,
        BK_WB_NO Keys ,
        AR_OPT_NAME Name ,
        AR_OPT_DATE DT
FROM    dbo.TB_CustBookingSignStatus
WHERE   BK_WB_NO IN ( SELECT    PC_WB_NO
                      FROM      dbo.TB_TransTruckDet
                      WHERE     PC_NO = '{0}' )
        AND ISNULL(AR_OPT_STATUS, 'N') = 'Y'
UNION ALL
SELECT  '系统锁定' AuditType ,
        BK_WB_NO Keys ,
        'System' Name ,
        System_LockDate DT
FROM    dbo.TB_CustBookingSignStatus
WHERE   BK_WB_NO IN ( SELECT    PC_WB_NO
                      FROM      dbo.TB_TransTruckDet
                      WHERE     PC_NO = '{0}' )
        AND ISNULL(System_LockStatus, 'N') = 'Y'",PC_NO));





        }/// <summary>
        /// 取得车次审核状态
        /// </summary>
        /// <param name="PC_NO"></param>
        /// <returns></returns>
        public static DataSet GetAuditStateByPcNoS(string PC_NO,string type)
        {
            string sql = "";

            if (type.Contains("P"))
            {
                // UNION ALL is added only before a second or later part, so the finished text
                // never starts with it.
                if (!string.IsNullOrEmpty(sql)) sql += "  UNION ALL ";
                sql += @"SELECT  '应付审核' AuditType ,PC_NO Keys,
            AP_SIGN_NAME Name ,
            AP_SIGN_DATE DT
    FROM    dbo.TB_TransTruckInfo
    WHERE   PC_NO = '{0}'
            AND AP_SIGN_STATUS = 'Y'";
            }
            if (type.Contains("R"))
            {
                if (!string.IsNullOrEmpty(sql)) sql += "  UNION ALL ";
                sql += @"SELECT  '应收操作审核' AuditType ,
        BK_WB_NO Keys ,
        AR_OPT_NAME Name ,
        AR_OPT_DATE DT
FROM    dbo.TB_CustBookingSignStatus
WHERE   BK_WB_NO IN ( SELECT    PC_WB_NO
                      FROM      dbo.TB_TransTruckDet
                      WHERE     PC_NO = '{0}' )
        AND ISNULL(AR_OPT_STATUS, 'N') = 'Y'";
            }
            if (type.Contains("S"))
            {
                if (!string.IsNullOrEmpty(sql)) sql += "  UNION ALL ";
                sql += @"SELECT  '系统锁定' AuditType ,
        BK_WB_NO Keys ,
        'System' Name ,
        System_LockDate DT
FROM    dbo.TB_CustBookingSignStatus
WHERE   BK_WB_NO IN ( SELECT    PC_WB_NO
                      FROM      dbo.TB_TransTruckDet
                      WHERE     PC_NO = '{0}' )
        AND ISNULL(System_LockStatus, 'N') = 'Y'";
            }

            if (type.Contains("LA"))
            {
                if (!string.IsNullOrEmpty(sql)) sql += "  UNION ALL ";
                sql += @"SELECT  '借款审批' AuditType ,
        PC_NO Keys ,
        Auditor Name ,
        AuditDate DT
FROM    TB_LoansAudit 
WHERE PC_NO='{0}'";
            }
            // Every part uses {0}, so one Format call puts PC_NO into all of them.
            return CommonClass.GetListNoneTableName(string.Format(sql, PC_NO));





        }


        /// <summary>
        /// 取得车次审核状态
        /// </summary>
        /// <param name="PC_NO"></param>
        /// <returns></returns>
        public static DataSet GetAuditStateByPcNo_PayFor(string PC_NO)
        {
            return CommonClass.GetListNoneTableName(string.Format(@"    SELECT  '应付审核' AuditType ,PC_NO Keys,
            AP_SIGN_NAME Name ,
            AP_SIGN_DATE DT
    FROM    dbo.TB_TransTruckInfo
    WHERE   PC_NO = '{0}'
            AND AP_SIGN_STATUS = 'Y'
    ", PC_NO));
        }
        #endregion

        #region 派车单操作

        /// <summary>
        /// New dispatch. The input is copied into the typed set and validated with CheckSaving, and
        /// SaveByEntity_DP runs in a fresh transaction that commits only on IsOK. An AddPc task
        /// carrying the original DataSet is queued only after a successful commit.
        /// </summary>
        public static ReturnValuesClass InsertByEntity_DP(DataSet ds)
        {
            ReturnValuesClass rvc;
            DataSetTB_TransTruckInfo enty = new DataSetTB_TransTruckInfo();
            // Copying into DataSetTB_TransTruckInfo makes the typed tables such as
            // V_TB_CustPlan_TruckInfo_AndDtl available to the save helper, whatever set the caller
            // sent.
            CommonClass.LoadDataSetFrmDS(enty, ds);
            //验证数据是否可保存
            ReturnValuesClass rvcSave = CheckSaving(enty, false);
            // Fails before any connection is opened when the set is empty or a plan number is
            // already dispatched.
            if (!rvcSave.IsOK) return rvcSave;

            using (var conn = new SqlConnection(DbHelper.connectionString))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                var trans = conn.BeginTransaction();
                try
                {
                    // isInsert true means a new number is generated and the plan view rows are
                    // used as lines. isUnual false means no "Un" prefix.
                    rvc = SaveByEntity_DP(enty, trans, true, false);
                    if (rvc.IsOK)
                        trans.Commit();
                    else
                        trans.Rollback();
                }
                catch (Exception err)
                {
                    // Errors that escape the helper are turned into a failed result after
                    // rollback, so callers always get a ReturnValuesClass.
                    trans.Rollback();
                    rvc = new ReturnValuesClass(err.Message, false);
                }
                finally
                {
                    conn.Close();
                }
            }

            // By the time the task is queued, the rows are already committed. Anything that
            // happens while queuing cannot undo the save.
            if (rvc.IsOK)
                WebApi_Elnevan.AddElnevanTask(new ElnevanTask() { ActionTime = DateTime.Now, sopAction = SopActionType.AddPc, dataSet = ds });
            return rvc;
        }


        /// <summary>
        /// Edit by replace. Inside one transaction the old schedule is removed through
        /// DeleteByEntity_DP, then the set is saved again as an insert that keeps its PC_NO. No
        /// CheckSaving runs here.
        /// </summary>
        public static ReturnValuesClass UpdateByEntity_DP(DataSet ds)
        {
            ReturnValuesClass rvc;
            DataSetTB_TransTruckInfo enty = new DataSetTB_TransTruckInfo();
            CommonClass.LoadDataSetFrmDS(enty, ds);
            // An empty set throws instead of returning a failure value.
            if (DBMethod.IsNullOrEmpty(enty))
                throw new Exception("DataSet is null.");

            DataRow rowM = enty.TB_TransTruckInfo.Rows[0];
            using (var conn = new SqlConnection(DbHelper.connectionString))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                var trans = conn.BeginTransaction();
                try
                {
                    rvc = DeleteByEntity_DP(rowM["PC_NO"].ToString(), trans);
                    // Throwing here moves control to the catch block, which rolls back the delete.
                    if (!rvc.IsOK)
                        throw new Exception(rvc.Message);

                    // isInsert false keeps the existing number, stamps ModifyDate, and takes lines
                    // from TB_CustPlan_TruckDetail, falling back to the view rows when that table
                    // is empty.
                    rvc = SaveByEntity_DP(enty, trans, false, false);
                    if (!rvc.IsOK)
                        throw new Exception(rvc.Message);
                    trans.Commit();
                }
                catch (Exception err)
                {
                    trans.Rollback();
                    rvc = new ReturnValuesClass(err.Message, false);
                }
                finally
                {
                    conn.Close();
                }
            }
            if (rvc.IsOK)
                WebApi_Elnevan.AddElnevanTask(new ElnevanTask() { ActionTime = DateTime.Now, sopAction = SopActionType.EditPc, dataSet = ds });
            return rvc;
        }


        /// <summary>
        /// Public delete in its own transaction. The DelPc task is queued before the delete runs,
        /// so it is queued even when the delete later fails.
        /// </summary>
        public static ReturnValuesClass DeleteByEntity_DP(string PC_NO)
        {
            WebApi_Elnevan.AddElnevanTask(new ElnevanTask() { ActionTime = DateTime.Now, sopAction = SopActionType.DelPc, PC_NO = PC_NO });

            ReturnValuesClass rvc;
            using (var conn = new SqlConnection(DbHelper.connectionString))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                var trans = conn.BeginTransaction();
                try
                {
                    rvc = DeleteByEntity_DP(PC_NO, trans);
                    if (rvc.IsOK)
                        trans.Commit();
                    else
                        trans.Rollback();
                }
                catch (Exception err)
                {
                    trans.Rollback();
                    rvc = new ReturnValuesClass(err.Message, false);
                }
                finally
                {
                    conn.Close();
                }
            }
            return rvc;
        }
        /// <summary>
        /// Runs the SQL text it is given outside any transaction. A failure comes back as a failed
        /// result instead of an exception.
        /// </summary>
        public static ReturnValuesClass DeleteCustPlan_DP(string sql)
        {
            ReturnValuesClass rvc;
            try
            {
                DbHelper.ExecuteSql(sql);
                rvc = new ReturnValuesClass();
            }
            catch (Exception err)
            {
                rvc = new ReturnValuesClass(err.Message, false);
            }
            return rvc;
        }

        /// <summary>
        /// Runs P_Goods_DeleteSchedule for the number within the caller's transaction. Errors are
        /// returned, not thrown, so the caller decides whether to roll back.
        /// </summary>
        private static ReturnValuesClass DeleteByEntity_DP(string PC_NO, SqlTransaction trans)
        {
            ReturnValuesClass rvc = new ReturnValuesClass();
            SqlConnection conn = trans.Connection;
            if (conn.State != ConnectionState.Open)
                conn.Open();
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            cmd.Transaction = trans;
            try
            {
                string sql = string.Format("EXEC dbo.P_Goods_DeleteSchedule @PC_NO = '{0}'", PC_NO);
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
                rvc = new ReturnValuesClass();
            }
            catch (Exception er)
            {
                rvc = new ReturnValuesClass(er.Message, false);
            }
            return rvc;
        }

        /// <summary>
        /// Writes a dispatch within the caller's transaction. Steps: number (on insert), header
        /// row, per-waybill lines, plan status, label rows for DS, then goods refresh, cost rows,
        /// total recalculation and core line. Any exception becomes a failed result carrying the
        /// message. The caller relies on that result to roll back.
        /// </summary>
        private static ReturnValuesClass SaveByEntity_DP(DataSetTB_TransTruckInfo enty, SqlTransaction trans, bool isInsert, bool isUnual)
        {
            ReturnValuesClass rvc;
            string pcNo = "";
            // Placeholders: {0} dispatch number, {1} car number, {2} car type, {3} plan number,
            // {4} waybill. The first statement links the plan header to the dispatch, and the
            // second marks that waybill's plan line as dispatched ('Y').
            string upRow = @"UPDATE dbo.TB_CustPlan_TruckInfo SET TC_PC_NO='{0}',TC_PC_CAR_NO='{1}',TC_PC_CAR_TYPE='{2}',TC_STATUS='Y' WHERE TC_NO='{3}';UPDATE dbo.TB_CustPlan_TruckDetail SET PC_STATUS='Y' WHERE TC_NO='{3}' AND TC_WB_NO='{4}'";
            DataRow rowM = enty.TB_TransTruckInfo.Rows[0];
            string carNo = rowM["PC_CAR_NO"].ToString();

            SqlConnection conn = trans.Connection;
            if (conn.State != ConnectionState.Open)
                conn.Open();
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            cmd.Transaction = trans;
            try
            {
                //获取单号
                pcNo = rowM["PC_NO"].ToString();
                // Only new dispatches get a number. On edit, the PC_NO already in the row is
                // written back unchanged.
                if (isInsert)
                {
                    string prefix = "";
                    if(isUnual)prefix="Un";
                    
                    // The begin name is used first, then the end name when it is empty.
                    string endName = rowM["PC_BeginName"].ToString();
                    if (StringMethod.IsNullOrEmpty(endName))
                        endName = rowM["PC_EndName"].ToString();
                    string shortName = StringMethod.ParseDelemeter(endName);
                    // When ParseDelemeter yields nothing, the first three characters of the name
                    // are the prefix. For example, "Shenzhen" gives "She".
                    if (string.IsNullOrEmpty(shortName)) shortName = StringMethod.Left(endName, 3);
                    // The sequence number is drawn with the same transaction, so a rollback leaves
                    // no header using it.
                    pcNo = CommonClass.GetSeqNoWithTrans(cmd.Transaction,prefix+shortName );
                    rowM["PC_NO"] = pcNo;
                }
                List<string> fields = new List<string>();
                List<string> fieldValues = new List<string>();
                // PC_OperatDate is stamped only on the first save that has both a car number and
                // an operator while the date is still empty. Later saves keep the original time.
                if (!string.IsNullOrEmpty(carNo) && !string.IsNullOrEmpty(rowM["PC_TruckOperator"].ToString()) && DateTimeMethod.IsNotDate(rowM["PC_OperatDate"]))
                {
                    fields.Add("PC_OperatDate");
                    fieldValues.Add("'" + DateTimeMethod.GetDate() + "'");
                }
                DataRow[] rows=null;
                if (isInsert)
                {
                    // New dispatches take their lines from the plan view rows the screen supplied.
                    rows = enty.V_TB_CustPlan_TruckInfo_AndDtl.Select();
                    fields.Add("RecordDate");
                    fieldValues.Add("'" + DateTimeMethod.GetDate() + "'");
                }
                else
                {
                    rows = enty.TB_CustPlan_TruckDetail.Select();
                    // Edits prefer the plan detail table, so a set that only carries view rows
                    // still saves its lines.
                    if (rows.Length < 1) rows = enty.V_TB_CustPlan_TruckInfo_AndDtl.Select();
                    fields.Add("ModifyDate");
                    fieldValues.Add("'" + DateTimeMethod.GetDate() + "'");
                }
                
                // The header is always inserted, even on edit. The edit path works only because
                // DeleteByEntity_DP has already removed the old row in the same transaction.
                cmd.CommandText = CommonClass.getInsertQry(rowM, "", fields.ToArray(), fieldValues.ToArray());
                cmd.ExecuteNonQuery();

                // With no lines, the per-waybill steps and the goods refresh are skipped. Costs,
                // totals and the core line still run.
                if (rows.Length > 0)
                {
                    //目的与提的出仓地是否相同
                    bool outStockIsNotEqul = rowM["PC_OPT_TYPE"].Equals("PS") && !rowM["PC_IN_STOCK"].Equals(rows[0]["TC_IN_STOCK"]);
                    foreach (DataRow row in rows)
                    {
                        object wb_no = row["TC_WB_NO"];
                        if (outStockIsNotEqul)
                        {
                            // The booking's in-stock is moved to the header's PC_IN_STOCK.
                            cmd.CommandText = string.Format("UPDATE dbo.TB_CustBookingInfo SET BK_INSTOCK_CODE='{0}' WHERE BK_WB_NO='{1}'", rowM["PC_IN_STOCK"], wb_no);
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = string.Format(@"UPDATE dbo.TB_CustPlan_TruckInfo SET TC_OUT_STOCK='{0}' WHERE TC_NO in (SELECT TC_NO FROM dbo.TB_CustPlan_TruckDetail WHERE TC_WB_NO='{1}')
AND ISNULL(TC_OUT_STOCK,'')='{0}' ;
UPDATE dbo.TB_CustPlan_TruckDetail SET TC_OUT_STOCK='{0}' WHERE  TC_WB_NO='{1}'
AND ISNULL(TC_OUT_STOCK,'')='{0}' ", rowM["PC_IN_STOCK"], wb_no);
                            cmd.ExecuteNonQuery();
                        }
                        // Note the argument order: {1} is the waybill and {2} the plan number.
                        cmd.CommandText = string.Format(@"EXEC dbo.P_Goods_AddPcDtlFrmTc @PC_NO = '{0}', 
    @TC_NO = '{2}', 
    @BK_WB_NO = '{1}', 
    @PC_IN_STOCK = '{3}'", pcNo, wb_no, row["TC_NO"], rowM["PC_IN_STOCK"]);
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = string.Format(upRow, pcNo, carNo, rowM["PC_CARTYPE"], row["TC_NO"], wb_no);
                        cmd.ExecuteNonQuery();
                        // For "DS" dispatches, the label rows prepared in TB_TruckDeliForPlt for
                        // this plan and waybill are copied into TB_TruckForPlt. Each copy gets the
                        // dispatch number and the header's out-stock.
                        if (rowM["PC_OPT_TYPE"].Equals("DS"))
                        {
                            string sql = @"INSERT INTO dbo.TB_TruckForPlt
        ( PC_NO ,
          BK_CARGO_ID ,
          BK_WB_NO ,
          BK_OUTSTOCK_CODE ,
          BK_INSTOCK_CODE ,
          BK_PACKFLAG ,
          BK_New_CARGO_ID ,
          BK_ACTION
        )
SELECT  '{0}' PC_NO ,
        BK_CARGO_ID ,
        BK_WB_NO ,
        '{1}' BK_OUTSTOCK_CODE ,
        BK_INSTOCK_CODE ,
        BK_PACKFLAG ,
        BK_New_CARGO_ID ,
        BK_ACTION FROM dbo.TB_TruckDeliForPlt
        WHERE TC_NO='{2}' AND BK_WB_NO='{3}'";
                            cmd.CommandText = string.Format(sql, pcNo, rowM["PC_OUT_STOCK"], row["TC_NO"], wb_no);
                            cmd.ExecuteNonQuery();
                        }

                    }
                    // Runs once after all lines exist, so the refresh sees the complete set of
                    // lines.
                    cmd.CommandText = string.Format("EXEC dbo.P_Goods_FreshPcGoodsFrmPcNo @PC_NO = '{0}'", pcNo);
                    cmd.ExecuteNonQuery();
                }
                if (enty.TB_TransTruck_Cost.Rows.Count > 0)
                {
                    for (int i = 0; i < enty.TB_TransTruck_Cost.Rows.Count; i++)
                    {
                        // On insert, cost rows take the new number. On edit, they keep the PC_NO
                        // they already carry.
                        if (isInsert) enty.TB_TransTruck_Cost.Rows[i]["PC_NO"] = pcNo;
                        cmd.CommandText = CommonClass.getInsertQry(enty.TB_TransTruck_Cost.Rows[i]);
                        cmd.ExecuteNonQuery();
                    }
                }
                // Runs after the cost rows are written, so the recalculation reads the costs of
                // this save.
                cmd.CommandText = string.Format("EXEC dbo.P_ReCaculatePC_TOTAL_AMT_RMB @PC_NO = '{0}'", pcNo);
                cmd.ExecuteNonQuery();
                cmd.CommandText = string.Format("EXEC dbo.P_TransTruckInfoSetCoreLine @PC_NO = '{0}' ", pcNo);
                cmd.ExecuteNonQuery();
                // A successful result carries the dispatch number, which callers receive as the
                // new or kept PC_NO.
                rvc = new ReturnValuesClass(pcNo);
            }
            catch (Exception er)
            {
                rvc = new ReturnValuesClass(er.Message, false);
            }
            return rvc;
        }



        /// <summary>
        /// Splits a dispatch. The next free child number is derived from the highest stored number
        /// starting with the original. Selected lines go to a new header under that number, the
        /// original's lines are replaced by the TB_TransTruckDet_O rows, and both dispatches are
        /// refreshed and linked.
        /// </summary>
        public static ReturnValuesClass InsertByEntity_DP_Split(DataSet ds)
        {
            object pcNo = ds.Tables["TB_TransTruckInfo"].Rows[0]["PC_NO"];
            string nPcNo;
            string lastPcNo = CommonClass.getSingleStringFrmSqlQry(string.Format("SELECT TOP 1 PC_NO FROM dbo.TB_TransTruckInfo WHERE PC_NO LIKE '{0}%' ORDER BY PC_NO DESC", pcNo));
            // Example: the highest match is "P100-2", so the split gives ["P100","2"], iNo becomes
            // 3 and the new number is "P100-3". If only "P100" exists, there is one item and the
            // child becomes "P100-1". A non-numeric tail leaves iNo at 0 before the increment.
            var items = lastPcNo.Split('-');
            int iNo = 0;
            if (items.Length > 1)
            {
                int.TryParse(items[items.Length - 1], out iNo);
            }
            iNo++;
            nPcNo = pcNo + "-" + iNo;

            return CommonClass.HelpExecSql(delegate(SqlCommand cmd)
            {
                // The incoming header row is reused for the new dispatch, so the caller's DataSet
                // now carries the child number.
                ds.Tables["TB_TransTruckInfo"].Rows[0]["PC_NO"] = nPcNo;
                cmd.CommandText = CommonClass.getInsertQry(ds.Tables["TB_TransTruckInfo"].Rows[0]);
                cmd.ExecuteNonQuery();
                DBMethod.DtForEach(ds.Tables["TB_TransTruckDet"], r =>
                    {
                        // Only lines flagged Selected move to the child dispatch.
                        if (r["Selected"].Equals(true))
                        {
                            r["PC_NO"] = nPcNo;
                            cmd.CommandText = CommonClass.getInsertQry(r);
                            cmd.ExecuteNonQuery();
                        }
                    });


                // All existing lines of the original are removed first, then rebuilt from the rows
                // the caller kept in TB_TransTruckDet_O.
                cmd.CommandText = string.Format("DELETE dbo.TB_TransTruckDet WHERE PC_NO='{0}'", pcNo);
                cmd.ExecuteNonQuery();
                DBMethod.DtForEach(ds.Tables["TB_TransTruckDet_O"], r =>
                    {
                        r["PC_NO"] = pcNo;
                        // The explicit table name lets rows from TB_TransTruckDet_O be written
                        // into TB_TransTruckDet.
                        cmd.CommandText = CommonClass.getInsertQry(r, "TB_TransTruckDet");
                        cmd.ExecuteNonQuery();
                    });
                cmd.CommandText = string.Format("EXEC dbo.P_Goods_FreshPcGoodsFrmPcNo @PC_NO = '{0}'", pcNo);
                cmd.ExecuteNonQuery();
                cmd.CommandText = string.Format("EXEC dbo.P_Goods_FreshPcGoodsFrmPcNo @PC_NO = '{0}'", nPcNo);
                cmd.ExecuteNonQuery();
                //更新派车单上下园
                cmd.CommandText = string.Format("UPDATE dbo.TB_TransTruckInfo SET PC_Next_NO='{0}' WHERE PC_NO IN ('{0}','{1}')", pcNo, nPcNo);
                cmd.ExecuteNonQuery();
                return new ReturnValuesClass(nPcNo, true);

            });
        }
        /// <summary>
        /// Saves a split dispatch. The header is updated and the lines are rewritten. A number
        /// without "-" (the original) keeps every row, while a child number such as "P100-3" keeps
        /// only Selected rows.
        /// </summary>
        public static ReturnValuesClass UpdateByEntity_DP_Split(DataSet ds)
        {
            object pcNo = ds.Tables["TB_TransTruckInfo"].Rows[0]["PC_NO"];

            return CommonClass.HelpExecSql(cmd =>
            {
                cmd.CommandText = CommonClass.getUpdateQry(ds.Tables["TB_TransTruckInfo"].Rows[0]);
                cmd.ExecuteNonQuery();
                cmd.CommandText = string.Format("DELETE dbo.TB_TransTruckDet WHERE PC_NO='{0}'", pcNo);
                cmd.ExecuteNonQuery();
                DBMethod.DtForEach(ds.Tables["TB_TransTruckDet"], r =>
                        {
                            if (!pcNo.ToString().Contains("-") || r["Selected"].Equals(true))//只有件和原单才会保对明细
                            {
                                cmd.CommandText = CommonClass.getInsertQry(r);
                                cmd.ExecuteNonQuery();
                            }
                        });
                cmd.CommandText = string.Format("EXEC dbo.P_Goods_FreshPcGoodsFrmPcNo @PC_NO = '{0}'", pcNo);
                cmd.ExecuteNonQuery();
            });

        }
        /// <summary>
        /// Batch-creates dispatches from a JSON list. Each item becomes one dispatch whose header
        /// is built from the plan of its first waybill, with the vehicle looked up by plate. Every
        /// waybill must map to exactly one open plan of the item's type. All dispatches are saved
        /// through one HelpExecSql call, and processing stops at the first failure.
        /// </summary>
        public static ReturnValuesClass InsertDP_ForBach(string sMds)
        {
            var lDpInfos = JSonMethod.Deserialize<List<Services.MODEL.Models.Mdl_TransTruckInfo_ForBatchInsert>>(sMds);
            if (lDpInfos == null || lDpInfos.Count < 1) return new ReturnValuesClass("没有资料。", false);
            ReturnValuesClass rvc = new ReturnValuesClass();
            List<DataSetTB_TransTruckInfo> lDs = new List<DataSetTB_TransTruckInfo>();
            string wbSql = "SELECT tc.* FROM dbo.TB_CustPlan_TruckDetail dtl INNER JOIN dbo.TB_CustPlan_TruckInfo tc ON tc.TC_NO = dtl.TC_NO WHERE dtl.TC_WB_NO='{0}' AND ISNULL(tc.TC_STATUS,'')<>'Y' AND tc.TC_OPT_TYPE='{1}'";
            string carSql = "SELECT RowID,Company_Code,Company_Name,Landmass_Mark,Vehicle_Type,Driver_Name,Driver_Phone FROM dbo.T_TransVehicle_Info WHERE Landmass_Mark='{0}'";
            // tpType is declared outside the loop, so an item whose TpType matches neither text
            // keeps the previous item's value, or "" for the first item.
            string tpType = "";
            for (int i = 0; i < lDpInfos.Count; i++)
            {
                var item = lDpInfos[i];
                if (!rvc.IsOK) return rvc;
                if (item.TpType.Contains("派送") || item.TpType.Contains("派送"))
                    tpType = "DS";
                else if (item.TpType.Contains("提貨") || item.TpType.Contains("提货"))
                    tpType = "PS";
                bool insert = true;
                DataSetTB_TransTruckInfo ds = new DataSetTB_TransTruckInfo();
                var dsCar = CommonClass.GetListNoneTableName(string.Format(carSql, item.CarNo));
                // The plate must match exactly one vehicle. Zero or several matches stop the whole
                // batch.
                if (dsCar == null || dsCar.Tables.Count < 1 || dsCar.Tables[0].Rows.Count != 1)
                {
                    rvc = new ReturnValuesClass(string.Format("车牌{0}填写错误。", item.CarNo), false);
                    return rvc;
                }
                var rowCar = dsCar.Tables[0].Rows[0];
                // The keys are copied so the loop can write WbList[wb] without enumerating the
                // dictionary it changes.
                var lwb = new List<string>(item.WbList.Keys);
                foreach (var wb in lwb)
                {
                    if (!rvc.IsOK) return rvc;
                    // Only plan headers not yet dispatched (TC_STATUS not 'Y') and of the item's
                    // type are looked up. Exactly one must match.
                    var dsTc = CommonClass.GetListNoneTableName(string.Format(wbSql, wb, tpType), "TB_CustPlan_TruckInfo");
                    if (dsTc == null || dsTc.Tables.Count < 1 || dsTc.Tables[0].Rows.Count < 1)
                    {
                        rvc = new ReturnValuesClass(string.Format("运单{0}未找到订车记录。", wb), false);
                        return rvc;
                    }
                    if (dsTc.Tables[0].Rows.Count > 1)
                    {
                        rvc = new ReturnValuesClass(string.Format("运单{0}找到多个订车记录。", wb), false);
                        return rvc;
                    }
                    // Extra columns from the query are ignored, and the merged plan row is the
                    // last row of the typed table.
                    ds.TB_CustPlan_TruckInfo.Merge(dsTc.Tables[0], true, MissingSchemaAction.Ignore);
                    var rowTc = DBMethod.DisposeRowDBNullValue<DataSetTB_TransTruckInfo.TB_CustPlan_TruckInfoRow>(ds.TB_CustPlan_TruckInfo.Rows[ds.TB_CustPlan_TruckInfo.Rows.Count - 1]);
                    // The plan number found is written back into the item's waybill map.
                    item.WbList[wb] = rowTc.TC_NO;
                    // Only the first waybill of an item creates the header. Later waybills just
                    // add lines to it.
                    if (insert)
                    {
                        DataSetTB_TransTruckInfo.TB_TransTruckInfoRow rowPc = DBMethod.DisposeRowDBNullValue<DataSetTB_TransTruckInfo.TB_TransTruckInfoRow>(ds.TB_TransTruckInfo.NewRow());
                        transTcToPcByRow(rowTc, rowPc);
                        // This number is replaced later, because SaveByEntity_DP runs with
                        // isInsert true and generates its own.
                        rowPc.PC_NO = item.No.ToString();
                        rowPc.PC_DATE = item._Date;
                        rowPc.PC_StartDateTime = item._Date;
                        rowPc.PC_ArriveDateTime = item._Date;
                        rowPc.PC_STATUS = "3";
                        rowPc.PC_AMT = item.TransFee;
                        rowPc.PC_TruckOperator=rowPc.Recorder = item.Recorder;
                        // RecordDate was just set to the current time by transTcToPcByRow, so the
                        // operate date equals the creation time.
                        rowPc.PC_OperatDate = rowPc.RecordDate;
                        rowPc.PC_OPT_CODE = item.OptCode;
                        rowPc.PC_RMK = "由批量上传生成。" + item.Remark;

                        rowPc.PC_CAR_SYS_CODE = rowCar["RowID"].ToString();
                        rowPc.PC_CAR_NO = rowCar["Landmass_Mark"].ToString();
                        rowPc.PC_CARTYPE = rowPc.PC_Pay_CarType = rowCar["Vehicle_Type"].ToString();
                        rowPc.PC_SJ_NAME = rowCar["Driver_Name"].ToString();
                        rowPc.PC_SJ_PHONE = rowCar["Driver_Phone"].ToString();
                        rowPc.PC_VENCODE = rowCar["Company_Code"].ToString();
                        rowPc.PC_VENNAME = rowCar["Company_Name"].ToString();

                        // An OptCode containing "HKG" gives HKD; every other code gives RMB.
                        if (item.OptCode.Contains("HKG"))
                            rowPc.PC_AMT_CCY = "HKD";
                        else
                            rowPc.PC_AMT_CCY = "RMB";
                        rowPc.PC_PriceType="临时价格";


                        ds.TB_TransTruckInfo.Rows.Add(rowPc);
                    }
                    // SaveByEntity_DP reads view rows on insert, so each waybill is added there
                    // with its plan number and Selected set.
                    var rowDtl = ds.V_TB_CustPlan_TruckInfo_AndDtl.NewV_TB_CustPlan_TruckInfo_AndDtlRow();
                    rowDtl.Selected = true;
                    rowDtl.TC_NO = rowTc.TC_NO;
                    rowDtl.TC_WB_NO = wb;
                    ds.V_TB_CustPlan_TruckInfo_AndDtl.Rows.Add(rowDtl);
                    insert = false;
                }
                if (!rvc.IsOK) return rvc;
                ds.AcceptChanges();
                lDs.Add(ds);
            }
            if (!rvc.IsOK) return rvc;
            // All prepared sets are saved on one command. Once a save fails, the remaining sets
            // are skipped and that failure is what the delegate returns.
            return CommonClass.HelpExecSql(delegate(SqlCommand cmd)
            {
                lDs.ForEach(ds =>
                    {
                        if (!rvc.IsOK)
                            return;
                        rvc = SaveByEntity_DP(ds, cmd, true, false);
                    });
                return rvc;
            });
        }

        /// <summary>
        /// Same steps as the transaction-based SaveByEntity_DP, but it runs on a command the caller
        /// has already bound to a connection and transaction, so several dispatches can share one.
        /// Exceptions become a failed result, which the batch loop checks before each further save.
        /// </summary>
        private static ReturnValuesClass SaveByEntity_DP(DataSetTB_TransTruckInfo enty, SqlCommand cmd, bool isInsert, bool isUnual)
        {
            ReturnValuesClass rvc;
            string pcNo = "";
            string upRow = @"UPDATE dbo.TB_CustPlan_TruckInfo SET TC_PC_NO='{0}',TC_PC_CAR_NO='{1}',TC_PC_CAR_TYPE='{2}',TC_STATUS='Y' WHERE TC_NO='{3}';UPDATE dbo.TB_CustPlan_TruckDetail SET PC_STATUS='Y' WHERE TC_NO='{3}' AND TC_WB_NO='{4}'";
            DataRow rowM = enty.TB_TransTruckInfo.Rows[0];
            string carNo = rowM["PC_CAR_NO"].ToString();
            try
            {
                //获取单号
                pcNo = rowM["PC_NO"].ToString();
                if (isInsert)
                {
                    string prefix = "";
                    if (isUnual) prefix = "Un";

                    string endName = rowM["PC_BeginName"].ToString();
                    if (StringMethod.IsNullOrEmpty(endName))
                        endName = rowM["PC_EndName"].ToString();
                    string shortName = StringMethod.ParseDelemeter(endName);
                    if (string.IsNullOrEmpty(shortName)) shortName = StringMethod.Left(endName, 3);
                    // The number is drawn with the command's own transaction.
                    pcNo = CommonClass.GetSeqNoWithTrans(cmd.Transaction, prefix + shortName);
                    rowM["PC_NO"] = pcNo;
                }
                List<string> fields = new List<string>();
                List<string> fieldValues = new List<string>();
                if (!string.IsNullOrEmpty(carNo) && !string.IsNullOrEmpty(rowM["PC_TruckOperator"].ToString()) && DateTimeMethod.IsNotDate(rowM["PC_OperatDate"]))
                {
                    fields.Add("PC_OperatDate");
                    fieldValues.Add("'" + DateTimeMethod.GetDate() + "'");
                }
                DataRow[] rows = null;
                if (isInsert)
                {
                    rows = enty.V_TB_CustPlan_TruckInfo_AndDtl.Select();
                    fields.Add("RecordDate");
                    fieldValues.Add("'" + DateTimeMethod.GetDate() + "'");
                }
                else
                {
                    rows = enty.TB_CustPlan_TruckDetail.Select();
                    if (rows.Length < 1) rows = enty.V_TB_CustPlan_TruckInfo_AndDtl.Select();
                    fields.Add("ModifyDate");
                    fieldValues.Add("'" + DateTimeMethod.GetDate() + "'");
                }

                // Always an insert, so it is only used here with isInsert true, where no row with
                // this number exists yet.
                cmd.CommandText = CommonClass.getInsertQry(rowM, "", fields.ToArray(), fieldValues.ToArray());
                cmd.ExecuteNonQuery();

                if (rows.Length > 0)
                {
                    //目的与提的出仓地是否相同
                    bool outStockIsNotEqul = rowM["PC_OPT_TYPE"].Equals("PS") && !rowM["PC_IN_STOCK"].Equals(rows[0]["TC_IN_STOCK"]);
                    foreach (DataRow row in rows)
                    {
                        object wb_no = row["TC_WB_NO"];
                        if (outStockIsNotEqul)
                        {
                            cmd.CommandText = string.Format("UPDATE dbo.TB_CustBookingInfo SET BK_INSTOCK_CODE='{0}' WHERE BK_WB_NO='{1}'", rowM["PC_IN_STOCK"], wb_no);
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = string.Format(@"UPDATE dbo.TB_CustPlan_TruckInfo SET TC_OUT_STOCK='{0}' WHERE TC_NO in (SELECT TC_NO FROM dbo.TB_CustPlan_TruckDetail WHERE TC_WB_NO='{1}')
AND ISNULL(TC_OUT_STOCK,'')='{0}' ;
UPDATE dbo.TB_CustPlan_TruckDetail SET TC_OUT_STOCK='{0}' WHERE  TC_WB_NO='{1}'
AND ISNULL(TC_OUT_STOCK,'')='{0}' ", rowM["PC_IN_STOCK"], wb_no);
                            cmd.ExecuteNonQuery();
                        }
                        cmd.CommandText = string.Format(@"EXEC dbo.P_Goods_AddPcDtlFrmTc @PC_NO = '{0}', 
    @TC_NO = '{2}', 
    @BK_WB_NO = '{1}', 
    @PC_IN_STOCK = '{3}'", pcNo, wb_no, row["TC_NO"], rowM["PC_IN_STOCK"]);
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = string.Format(upRow, pcNo, carNo, rowM["PC_CARTYPE"], row["TC_NO"], wb_no);
                        cmd.ExecuteNonQuery();
                        if (rowM["PC_OPT_TYPE"].Equals("DS"))
                        {
                            string sql = @"INSERT INTO dbo.TB_TruckForPlt
        ( PC_NO ,
          BK_CARGO_ID ,
          BK_WB_NO ,
          BK_OUTSTOCK_CODE ,
          BK_INSTOCK_CODE ,
          BK_PACKFLAG ,
          BK_New_CARGO_ID ,
          BK_ACTION
        )
SELECT  '{0}' PC_NO ,
        BK_CARGO_ID ,
        BK_WB_NO ,
        '{1}' BK_OUTSTOCK_CODE ,
        BK_INSTOCK_CODE ,
        BK_PACKFLAG ,
        BK_New_CARGO_ID ,
        BK_ACTION FROM dbo.TB_TruckDeliForPlt
        WHERE TC_NO='{2}' AND BK_WB_NO='{3}'";
                            cmd.CommandText = string.Format(sql, pcNo, rowM["PC_OUT_STOCK"], row["TC_NO"], wb_no);
                            cmd.ExecuteNonQuery();
                        }

                    }
                    cmd.CommandText = string.Format("EXEC dbo.P_Goods_FreshPcGoodsFrmPcNo @PC_NO = '{0}'", pcNo);
                    cmd.ExecuteNonQuery();
                }
                if (enty.TB_TransTruck_Cost.Rows.Count > 0)
                {
                    for (int i = 0; i < enty.TB_TransTruck_Cost.Rows.Count; i++)
                    {
                        if (isInsert) enty.TB_TransTruck_Cost.Rows[i]["PC_NO"] = pcNo;
                        cmd.CommandText = CommonClass.getInsertQry(enty.TB_TransTruck_Cost.Rows[i]);
                        cmd.ExecuteNonQuery();
                    }
                }
                cmd.CommandText = string.Format("EXEC dbo.P_ReCaculatePC_TOTAL_AMT_RMB @PC_NO = '{0}'", pcNo);
                cmd.ExecuteNonQuery();
                cmd.CommandText = string.Format("EXEC dbo.P_TransTruckInfoSetCoreLine @PC_NO = '{0}' ", pcNo);
                cmd.ExecuteNonQuery();
                rvc = new ReturnValuesClass(pcNo);
            }
            catch (Exception er)
            {
                rvc = new ReturnValuesClass(er.Message, false);
            }
            return rvc;
        }


        /// <summary>
        /// Removes the vehicle, vendor, times and charges from a dispatch and returns it to status
        /// '0'. This runs as one statement outside any transaction. The oil-card fee is set to 0
        /// and the driver and operator fields to empty strings instead of NULL, and PC_OPT_CODE is
        /// left as it is.
        /// </summary>
        public static ReturnValuesClass DeleteCarNo(string PC_NO)
        {
            ReturnValuesClass rvc = new ReturnValuesClass();
            try
            {
                string sql = string.Format(@"UPDATE  dbo.TB_TransTruckInfo
SET     PC_StartDateTime = NULL ,
        PC_TransArriveDateTime = NULL ,
        PC_ArriveDateTime = NULL ,
        PC_VENCODE = NULL ,
        PC_VENNAME = NULL ,
        PC_QuoteCode = NULL ,
        PC_PriceType = NULL ,
        PC_Pay_CarType = NULL ,
        PC_AMT = NULL ,
        PC_AMT_CCY = NULL ,
        PC_Addi_Amt = NULL ,
        PC_Addi_Reason = NULL ,
        PC_Unusual_Amt = NULL ,
        PC_Unusual_Reason = NULL ,
        PC_Oth_Amt = NULL ,
        PC_Oth_Reason = NULL ,
        PC_AMT_RATE = NULL ,
        PC_AMT_RMB = NULL ,
        PC_TOTAL_AMT_RMB = NULL ,
        PC_DriverLoan = NULL ,
        PC_DriverLoan_Amt = NULL ,
        PC_DriverLoan_Reason = NULL ,
        PC_OilCardFee=0,
        PC_CARTYPE = NULL ,
        PC_CAR_SYS_CODE = NULL ,
        PC_CAR_NO = NULL,
        PC_SJ_NAME='',
        PC_SJ_PHONE='',
--        PC_OPT_CODE=NULL,
        PC_STATUS='0',
        PC_TruckOperator='',
        PC_OperatDate=NULL
WHERE   PC_NO = '{0}'", PC_NO);
                DbHelper.ExecuteSql(sql);
                rvc = new ReturnValuesClass();
            }
            catch (Exception er)
            {
                rvc = new ReturnValuesClass(er.Message, false);
            }
            return rvc;

        }

        #endregion

        #region 联合操作订车
        /// <summary>
        /// Creates a header-only dispatch. The number comes from GetTcPcSeqNoWithTrans with the
        /// prefix "Un". The header is inserted, totals are recalculated and the transaction is
        /// committed. No lines are added.
        /// </summary>
        public static ReturnValuesClass AddByEntity_Union(DataSet ds)
        {
            DataSetTB_TransTruckInfo enty = new DataSetTB_TransTruckInfo();
            CommonClass.LoadDataSetFrmDS(enty, ds);
            ReturnValuesClass rvc;
            string pcNo = "";
            DataRow rowM = enty.TB_TransTruckInfo.Rows[0];

            string carNo = rowM["PC_CAR_NO"].ToString();

            // Always true here, so a number is always generated.
            bool isInsert = true;
            using (var conn = new SqlConnection(DbHelper.connectionString))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                var trans = conn.BeginTransaction();

                try
                {
                    SqlCommand cmd = null;
                    try
                    {

                        cmd = new SqlCommand();
                        cmd.Connection = conn;
                        cmd.Transaction = trans;


                        //获取单号
                        DataRow rowMain = enty.TB_TransTruckInfo.Rows[0];
                        if (isInsert)
                        {
                            string prefix = "Un";
                            string endName = rowMain["PC_BeginName"].ToString();
                            if (StringMethod.IsNullOrEmpty(endName))
                                endName = rowMain["PC_EndName"].ToString();
                            // The ParseDelemeter result is used directly, without the
                            // three-character fallback of SaveByEntity_DP.
                            pcNo = CommonClass.GetTcPcSeqNoWithTrans(trans, prefix + StringMethod.ParseDelemeter(endName));
                            rowMain["PC_NO"] = pcNo;
                        }
                        else
                        {
                            pcNo = rowMain["PC_NO"].ToString();
                        }
                        List<string> fields = new List<string>();
                        List<string> fieldValues = new List<string>();
                        // PC_OperatDate is stamped only when there is a car number and an operator
                        // and no date yet.
                        if (!string.IsNullOrEmpty(carNo) && !string.IsNullOrEmpty(rowMain["PC_TruckOperator"].ToString()) && DateTimeMethod.IsNotDate(rowMain["PC_OperatDate"]))
                        {
                            fields.Add("PC_OperatDate");
                            fieldValues.Add("'" + DateTimeMethod.GetDate() + "'");
                        }
                        if (isInsert)
                        {
                            fields.Add("RecordDate");
                            fieldValues.Add("'" + DateTimeMethod.GetDate() + "'");
                        }
                        else
                        {
                            fields.Add("ModifyDate");
                            fieldValues.Add("'" + DateTimeMethod.GetDate() + "'");
                        }
                        cmd.CommandText = CommonClass.getInsertQry(rowMain, "", fields.ToArray(), fieldValues.ToArray());
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = string.Format("EXEC dbo.P_ReCaculatePC_TOTAL_AMT_RMB @PC_NO = '{0}'", pcNo);
                        cmd.ExecuteNonQuery();
                        trans.Commit();
                        rvc = new ReturnValuesClass(pcNo);
                    }
                    catch (Exception er)
                    {
                        rvc = new ReturnValuesClass(er.Message, false);
                    }
                }
                catch (Exception er)
                {
                    trans.Rollback();
                    rvc = new ReturnValuesClass(er.Message, false);
                }
                finally
                {
                    conn.Close();
                }
            }
            return rvc;
        }
        /// <summary>
        /// Updates an existing header, forcing PC_OperatDate to now, then derives PC_STATUS from
        /// the stored data and recalculates totals in one transaction. isInsert is false, so the
        /// number in the row is kept.
        /// </summary>
        public static ReturnValuesClass AddUpdCarNo(DataSet ds)
        {
            DataSetTB_TransTruckInfo enty = new DataSetTB_TransTruckInfo();
            CommonClass.LoadDataSetFrmDS(enty, ds);
            ReturnValuesClass rvc;
            string pcNo = "";
            DataRow rowM = enty.TB_TransTruckInfo.Rows[0];
            string carNo = rowM["PC_CAR_NO"].ToString();

            bool isInsert = false;
            using (var conn = new SqlConnection(DbHelper.connectionString))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                var trans = conn.BeginTransaction();

                try
                {

                    SqlCommand cmd = null;
                    try
                    {

                        cmd = new SqlCommand();
                        cmd.Connection = conn;
                        cmd.Transaction = trans;


                        //获取单号
                        DataRow rowMain = enty.TB_TransTruckInfo.Rows[0];
                        if (isInsert)
                        {
                            string prefix = "Un";
                            string endName = rowMain["PC_BeginName"].ToString();
                            if (StringMethod.IsNullOrEmpty(endName))
                                endName = rowMain["PC_EndName"].ToString();
                            pcNo = CommonClass.GetTcPcSeqNoWithTrans(trans, prefix + StringMethod.ParseDelemeter(endName) );
                            rowMain["PC_NO"] = pcNo;
                        }
                        else
                        {
                            pcNo = rowMain["PC_NO"].ToString();
                        }
                         
                        // The extra field pair overrides PC_OperatDate in the UPDATE with the
                        // current date.
                        cmd.CommandText = CommonClass.getUpdateQry(rowMain, "", new string[] { "PC_OperatDate" }, new string[] { "'" + DateTimeMethod.GetDate() + "'" });
                        cmd.ExecuteNonQuery();

                        // Status is derived from the saved row. An arrival time gives '3',
                        // otherwise a start time gives '2', otherwise a non-empty car number gives
                        // '1', else '0'. For example, a start time with no arrival gives '2'
                        // whatever the car number.
                        cmd.CommandText = string.Format(@"UPDATE  dbo.TB_TransTruckInfo
SET     PC_STATUS = CASE WHEN PC_ArriveDateTime IS NOT NULL THEN '3'
                         ELSE ( CASE WHEN PC_StartDateTime IS NOT NULL
                                     THEN '2'
                                     ELSE ( CASE WHEN ISNULL(PC_CAR_NO, '') <> ''
                                                 THEN '1'
                                                 ELSE '0'
                                            END )
                                END )
                    END
WHERE PC_NO='{0}'", pcNo);
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = string.Format("EXEC dbo.P_ReCaculatePC_TOTAL_AMT_RMB @PC_NO = '{0}'", pcNo);
                        cmd.ExecuteNonQuery();
                        trans.Commit();
                        rvc = new ReturnValuesClass(pcNo);
                    }
                    catch (Exception er)
                    {
                        rvc = new ReturnValuesClass(er.Message, false);
                    }
                }
                catch (Exception er)
                {
                    trans.Rollback();
                    rvc = new ReturnValuesClass(er.Message, false);
                }
                finally
                {
                    conn.Close();
                }
            }
            return rvc;
        }
        #endregion

        #region 联合操作订车 邀请

        /// <summary>
        /// Confirms a supplier quote. The header is updated and its status derived as in
        /// AddUpdCarNo. The invitation becomes status '2' with the quote ID as PC_ConfirmedID, and
        /// that quote gets Qstatus '1'. Only the first quote row is used.
        /// </summary>
        public static ReturnValuesClass AddUpdCarNo_Invit(DataSet ds)
        {
            var enty = new DataSet_TransTruckInfo();
            CommonClass.LoadDataSetFrmDS(enty, ds);
            return CommonClass.HelpExecSql(delegate(SqlCommand cmd)
            {

                DataRow rowMain = enty.TB_TransTruckInfo.Rows[0];
                object ID = enty.TB_InvitTruck_Quote.Rows[0]["ID"];
                string pcNo = rowMain["PC_NO"].ToString();

                cmd.CommandText = CommonClass.getUpdateQry(rowMain);
                cmd.ExecuteNonQuery();

                cmd.CommandText = string.Format(@"UPDATE  dbo.TB_TransTruckInfo
SET     PC_STATUS = CASE WHEN PC_ArriveDateTime IS NOT NULL THEN '3'
                         ELSE ( CASE WHEN PC_StartDateTime IS NOT NULL
                                     THEN '2'
                                     ELSE ( CASE WHEN ISNULL(PC_CAR_NO, '') <> ''
                                                 THEN '1'
                                                 ELSE '0'
                                            END )
                                END )
                    END
WHERE PC_NO='{0}'", pcNo);
                cmd.ExecuteNonQuery();
                // The quote ID is numeric and goes in unquoted. The two UPDATE statements run as
                // one batch.
                cmd.CommandText = string.Format(@"UPDATE dbo.TB_InvitTruckInfo SET PC_STATUS='2',PC_ConfirmedID={1} WHERE PC_NO='{0}'
UPDATE dbo.TB_InvitTruck_Quote SET Qstatus='1' WHERE ID={1}", pcNo, ID);
                cmd.ExecuteNonQuery();

                return new ReturnValuesClass(pcNo);

            });

        }


        #endregion
        #region 帮派操作

        /// <summary>
        /// Creates a dispatch with a generated "Un" number, stamping PC_OperatDate and RecordDate.
        /// Lines come from the plan view rows when any exist; otherwise they come from the booking
        /// rows with an empty plan number. With neither, only the header is saved.
        /// </summary>
        public static ReturnValuesClass AddByEntity_Help(DataSet ds)
        {
            DataSetTB_TransTruckInfo enty = new DataSetTB_TransTruckInfo();
            CommonClass.LoadDataSetFrmDS(enty, ds);
            return CommonClass.HelpExecSql(cmd=>
                {
                    DataRow rMain = enty.TB_TransTruckInfo.Rows[0];
                    string prefix = "Un";
                    string endName = rMain["PC_BeginName"].ToString();
                    if (StringMethod.IsNullOrEmpty(endName))
                        endName = rMain["PC_EndName"].ToString();
                    // The number is drawn with the command's transaction.
                    string pcNo = CommonClass.GetTcPcSeqNoWithTrans(cmd.Transaction, prefix + StringMethod.ParseDelemeter(endName));
                    rMain["PC_NO"] = pcNo;
                    List<string> fields = new List<string>();
                    List<string> fieldValues = new List<string>();
                    fields.Add("PC_OperatDate");
                    fieldValues.Add("'" + DateTimeMethod.GetDate() + "'");
                    fields.Add("RecordDate");
                    fieldValues.Add("'" + DateTimeMethod.GetDate() + "'");
                    cmd.CommandText = CommonClass.getInsertQry(rMain, "", fields.ToArray(), fieldValues.ToArray());
                    cmd.ExecuteNonQuery();

                    // Placeholder order: {1} waybill, {2} plan number, {3} in-stock.
                    string sqlAddDtl = "EXEC dbo.P_Goods_AddPcDtlFrmWb @PC_NO = '{0}', \r\n    @TC_NO = '{2}', \r\n    @BK_WB_NO = '{1}', \r\n    @PC_IN_STOCK = '{3}'";
                    if (enty.V_TB_CustPlan_TruckInfo_AndDtl.Rows.Count > 0)
                    {
                        DBMethod.DtForEach(enty.V_TB_CustPlan_TruckInfo_AndDtl, r =>
                            {
                                cmd.CommandText = string.Format(sqlAddDtl, pcNo, r["TC_WB_NO"], r["TC_NO"], rMain["PC_IN_STOCK"]);
                                cmd.ExecuteNonQuery();
                            });
                    }
                    else if (enty.TB_CustBookingInfo.Rows.Count > 0)
                    {
                        DBMethod.DtForEach(enty.TB_CustBookingInfo, r =>
                            {
                                cmd.CommandText = string.Format(sqlAddDtl, pcNo, r["BK_WB_NO"], "", rMain["PC_IN_STOCK"]);
                                cmd.ExecuteNonQuery();
                            });
                    }

                    cmd.CommandText = string.Format("EXEC dbo.P_Goods_FreshPcGoodsFrmPcNo @PC_NO = '{0}'", pcNo);
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = string.Format("EXEC dbo.P_ReCaculatePC_TOTAL_AMT_RMB @PC_NO = '{0}'", pcNo);
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = string.Format("EXEC dbo.P_TransTruckInfoSetCoreLine @PC_NO = '{0}' ", pcNo);
                    cmd.ExecuteNonQuery();
                    return new ReturnValuesClass(pcNo);
                });
        }

        /// <summary>
        /// Updates the header, deletes all its lines, and rebuilds them from the same two sources
        /// as AddByEntity_Help. The core-line procedure is not run on this path.
        /// </summary>
        public static ReturnValuesClass UpdByEntity_Help(DataSet ds)
        {
            DataSetTB_TransTruckInfo enty = new DataSetTB_TransTruckInfo();
            CommonClass.LoadDataSetFrmDS(enty, ds);

            string pcNo = "";
            DataRow rowMain = enty.TB_TransTruckInfo.Rows[0];
            string carNo = rowMain["PC_CAR_NO"].ToString();
            return CommonClass.HelpExecSql(cmd =>
            {
                DataRow rMain = enty.TB_TransTruckInfo.Rows[0];
                pcNo = rMain["PC_NO"].ToString();
                cmd.CommandText = CommonClass.getUpdateQry(rMain);
                cmd.ExecuteNonQuery();
                cmd.CommandText = string.Format("DELETE dbo.TB_TransTruckDet WHERE PC_NO='{0}'", pcNo);
                cmd.ExecuteNonQuery();

                string sqlAddDtl = "EXEC dbo.P_Goods_AddPcDtlFrmWb @PC_NO = '{0}', \r\n    @TC_NO = '{2}', \r\n    @BK_WB_NO = '{1}', \r\n    @PC_IN_STOCK = '{3}'";
                if (enty.V_TB_CustPlan_TruckInfo_AndDtl.Rows.Count > 0)
                {
                    DBMethod.DtForEach(enty.V_TB_CustPlan_TruckInfo_AndDtl, r =>
                        {
                            cmd.CommandText = string.Format(sqlAddDtl, pcNo, r["TC_WB_NO"], r["TC_NO"], rMain["PC_IN_STOCK"]);
                            cmd.ExecuteNonQuery();
                        });
                }
                else if (enty.TB_CustBookingInfo.Rows.Count > 0)
                {
                    DBMethod.DtForEach(enty.TB_CustBookingInfo, r =>
                        {
                            cmd.CommandText = string.Format(sqlAddDtl, pcNo, r["BK_WB_NO"], "", rMain["PC_IN_STOCK"]);
                            cmd.ExecuteNonQuery();
                        });
                }

                cmd.CommandText = string.Format("EXEC dbo.P_Goods_FreshPcGoodsFrmPcNo @PC_NO = '{0}'", pcNo);
                cmd.ExecuteNonQuery();
                cmd.CommandText = string.Format("EXEC dbo.P_ReCaculatePC_TOTAL_AMT_RMB @PC_NO = '{0}'", pcNo);
                cmd.ExecuteNonQuery();
                return new ReturnValuesClass(pcNo);
            });
        }

        /// <summary>
        /// Deletes the dispatch lines, label allocations, costs and then the header in one batch.
        /// Plan rows keep their link and status.
        /// </summary>
        public static ReturnValuesClass DeleteByEntity_Help(string PC_NO)
        {
       
            return CommonClass.HelpExecSql(cmd =>
            {
                string sql = string.Format(@"
DELETE dbo.TB_TransTruckDet WHERE PC_NO='{0}'
DELETE dbo.TB_TruckForPlt WHERE PC_NO='{0}'
DELETE dbo.TB_TransTruck_Cost WHERE PC_NO='{0}'
DELETE dbo.TB_TransTruckInfo WHERE PC_NO='{0}'", PC_NO);
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
                return new ReturnValuesClass();
            });
        }

        #endregion

        #region 港车操作
        /// <summary>
        /// Same transaction pattern as InsertByEntity_DP, but it uses SaveByEntity_CnHk, skips
        /// CheckSaving, and throws when the set is empty.
        /// </summary>
        public static ReturnValuesClass InsertByEntity_CnHk(DataSet ds)
        {
            ReturnValuesClass rvc;
            DataSetTB_TransTruckInfo enty = new DataSetTB_TransTruckInfo();
            CommonClass.LoadDataSetFrmDS(enty, ds);
            if (DBMethod.IsNullOrEmpty(enty)) throw new Exception("DataSet is null.");

            using (var conn = new SqlConnection(DbHelper.connectionString))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                var trans = conn.BeginTransaction();
                try
                {
                    rvc = SaveByEntity_CnHk(enty, trans, true);
                    if (rvc.IsOK)
                        trans.Commit();
                    else
                        trans.Rollback();
                }
                catch (Exception err)
                {
                    trans.Rollback();
                    rvc = new ReturnValuesClass(err.Message, false);
                }
                finally
                {
                    conn.Close();
                }
            }
            if (rvc.IsOK)
                WebApi_Elnevan.AddElnevanTask(new ElnevanTask() { ActionTime = DateTime.Now, sopAction = SopActionType.AddPc, dataSet = ds });
            return rvc;
        }


        /// <summary>
        /// Replaces the dispatch within one transaction: DeleteByEntity_CnHk, then
        /// SaveByEntity_CnHk with the existing number. An EditPc task is queued after a commit.
        /// </summary>
        public static ReturnValuesClass UpdateByEntity_CnHk(DataSet ds)
        {
            ReturnValuesClass rvc;
            DataSetTB_TransTruckInfo enty = new DataSetTB_TransTruckInfo();
            CommonClass.LoadDataSetFrmDS(enty, ds);
            if (DBMethod.IsNullOrEmpty(enty)) throw new Exception("DataSet is null.");

            DataRow rowM = enty.TB_TransTruckInfo.Rows[0];
            using (var conn = new SqlConnection(DbHelper.connectionString))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                var trans = conn.BeginTransaction();
                try
                {
                    rvc = DeleteByEntity_CnHk(rowM["PC_NO"].ToString(), trans);
                    if (!rvc.IsOK)
                        throw new Exception(rvc.Message);

                    rvc = SaveByEntity_CnHk(enty, trans, false);
                    if (!rvc.IsOK)
                        throw new Exception(rvc.Message);
                    trans.Commit();
                }
                catch (Exception err)
                {
                    trans.Rollback();
                    rvc = new ReturnValuesClass(err.Message, false);
                }
                finally
                {
                    conn.Close();
                }
            }
            if (rvc.IsOK)
                WebApi_Elnevan.AddElnevanTask(new ElnevanTask() { ActionTime = DateTime.Now, sopAction = SopActionType.EditPc, dataSet = ds });
            return rvc;
        }


        /// <summary>
        /// Deletes in its own transaction and queues the DelPc task first. The connection is
        /// disposed in an outer finally instead of a using block.
        /// </summary>
        public static ReturnValuesClass DeleteByEntity_CnHk(string PC_NO)
        {
            WebApi_Elnevan.AddElnevanTask(new ElnevanTask() { ActionTime = DateTime.Now, sopAction = SopActionType.DelPc, PC_NO = PC_NO });

            ReturnValuesClass rvc=new ReturnValuesClass();
            SqlConnection conn = new SqlConnection(DbHelper.connectionString);
            SqlTransaction trans;
            try
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                trans = conn.BeginTransaction();
                try
                {
                    rvc = DeleteByEntity_CnHk(PC_NO, trans);
                    if (rvc.IsOK)
                        trans.Commit();
                    else
                        trans.Rollback();
                }
                catch (Exception err)
                {
                    trans.Rollback();
                    rvc = new ReturnValuesClass(err.Message, false);
                }
                finally
                {
                    conn.Close();
                }
            }
            finally { conn.Dispose(); }
            return rvc;
        }

        /// <summary>
        /// Unlinks and removes a dispatch. The plan lines are reset to 'N' before the plan headers
        /// are cleared, because the first statement finds them through TC_PC_NO, which the second
        /// statement blanks. Then the lines, label allocations and header are deleted. Cost rows
        /// are not touched.
        /// </summary>
        private static ReturnValuesClass DeleteByEntity_CnHk(string PC_NO, SqlTransaction trans)
        {
            ReturnValuesClass rvc = new ReturnValuesClass();
            SqlConnection conn = trans.Connection;
            if (conn.State != ConnectionState.Open)
                conn.Open();
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            cmd.Transaction = trans;
            try
            {
                string sql = string.Format(@"UPDATE  dbo.TB_CustPlan_TruckDetail SET PC_STATUS='N' WHERE TC_NO IN (SELECT TC_NO FROM dbo.TB_CustPlan_TruckInfo WHERE TC_PC_NO='{0}')
UPDATE dbo.TB_CustPlan_TruckInfo SET TC_PC_NO='',TC_PC_CAR_NO='',TC_PC_CAR_TYPE='',TC_STATUS='N' WHERE TC_PC_NO='{0}'
DELETE dbo.TB_TransTruckDet WHERE PC_NO='{0}'
DELETE dbo.TB_TruckForPlt WHERE PC_NO='{0}'
DELETE dbo.TB_TransTruckInfo WHERE PC_NO='{0}'", PC_NO);
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
                rvc = new ReturnValuesClass();
            }
            catch (Exception er)
            {
                rvc = new ReturnValuesClass(er.Message, false);
            }
            return rvc;
        }

        /// <summary>
        /// Writes a dispatch whose lines come from TB_TransTruckDet. For each line it adds the
        /// dispatch line, links and marks the plan, and allocates every label of the waybill with
        /// BK_Label_Status 'Y'. The allocations use the header's out- and in-stock, pack flag 'N'
        /// and action 'N'.
        /// </summary>
        private static ReturnValuesClass SaveByEntity_CnHk(DataSetTB_TransTruckInfo enty, SqlTransaction trans, bool isInsert)
        {
            ReturnValuesClass rvc;
            string pcNo = "";
            string upRow = @"UPDATE dbo.TB_CustPlan_TruckInfo SET TC_PC_NO='{0}',TC_PC_CAR_NO='{1}',TC_PC_CAR_TYPE='{2}',TC_STATUS='Y' WHERE TC_NO='{3}';UPDATE dbo.TB_CustPlan_TruckDetail SET PC_STATUS='Y' WHERE TC_NO='{3}' AND TC_WB_NO='{4}'";
            DataRow rowM = enty.TB_TransTruckInfo.Rows[0];
            string carNo = rowM["PC_CAR_NO"].ToString();

            SqlConnection conn = trans.Connection;
            if (conn.State != ConnectionState.Open)
                conn.Open();
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            cmd.Transaction = trans;
            try
            {
                //获取单号
                DataRow rowMain = enty.TB_TransTruckInfo.Rows[0];
                if (isInsert)
                {
                    string prefix = "";

                    string endName = rowMain["PC_BeginName"].ToString();
                    if (StringMethod.IsNullOrEmpty(endName))
                        endName = rowMain["PC_EndName"].ToString();
                    // No fallback when ParseDelemeter returns nothing, and the prefix is always
                    // empty here.
                    pcNo = CommonClass.GetSeqNoWithTrans(trans, prefix + StringMethod.ParseDelemeter(endName));
                    rowMain["PC_NO"] = pcNo;
                }
                else
                {
                    pcNo = rowMain["PC_NO"].ToString();
                }
                List<string> fields = new List<string>();
                List<string> fieldValues = new List<string>();
                if (!string.IsNullOrEmpty(carNo) && !string.IsNullOrEmpty(rowMain["PC_TruckOperator"].ToString()) && DateTimeMethod.IsNotDate(rowMain["PC_OperatDate"]))
                {
                    fields.Add("PC_OperatDate");
                    fieldValues.Add("'" + DateTimeMethod.GetDate() + "'");
                }
                if (isInsert)
                {
                    fields.Add("RecordDate");
                    fieldValues.Add("'" + DateTimeMethod.GetDate() + "'");
                }
                else
                {
                    fields.Add("ModifyDate");
                    fieldValues.Add("'" + DateTimeMethod.GetDate() + "'");
                }

                cmd.CommandText = CommonClass.getInsertQry(rowMain, "", fields.ToArray(), fieldValues.ToArray());
                cmd.ExecuteNonQuery();

                foreach (DataRow row in enty.TB_TransTruckDet.Rows)
                {
                    object wb_no = row["PC_WB_NO"];
                    // Here {1} is the plan number and {2} the waybill, the reverse of the
                    // SaveByEntity_DP template.
                    cmd.CommandText = string.Format(@"EXEC dbo.P_Goods_AddPcDtlFrmTc @PC_NO = '{0}', 
    @TC_NO = '{1}', 
    @BK_WB_NO = '{2}', 
    @PC_IN_STOCK = '{3}'", pcNo, row["TC_NO"], wb_no, rowMain["PC_IN_STOCK"]);
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = string.Format(upRow, pcNo, carNo, rowMain["PC_CARTYPE"], row["TC_NO"], wb_no);
                    cmd.ExecuteNonQuery();

                    string sql = @"INSERT  INTO dbo.TB_TruckForPlt
            ( PC_NO ,
              BK_CARGO_ID ,
              BK_WB_NO ,
              BK_OUTSTOCK_CODE ,
              BK_INSTOCK_CODE ,
              BK_PACKFLAG ,
              BK_New_CARGO_ID ,
              BK_ACTION
            )
            SELECT  '{0}' PC_NO ,
                    BK_CARGO_ID ,
                    BK_WB_NO ,
                    '{1}' BK_OUTSTOCK_CODE ,
                    '{2}' BK_INSTOCK_CODE ,
                    'N' BK_PACKFLAG ,
                    '' BK_New_CARGO_ID ,
                    'N' BK_ACTION
            FROM    dbo.TB_LabelList
            WHERE   BK_WB_NO = '{3}'
                    AND BK_Label_Status = 'Y'";
                    cmd.CommandText = string.Format(sql, pcNo, rowMain["PC_OUT_STOCK"], rowMain["PC_IN_STOCK"], wb_no);
                    cmd.ExecuteNonQuery();

                }

                cmd.CommandText = string.Format("EXEC dbo.P_Goods_FreshPcGoodsFrmPcNo @PC_NO = '{0}'", pcNo);
                cmd.ExecuteNonQuery();
                cmd.CommandText = string.Format("EXEC dbo.P_ReCaculatePC_TOTAL_AMT_RMB @PC_NO = '{0}'", pcNo);
                cmd.ExecuteNonQuery();
                cmd.CommandText = string.Format("EXEC dbo.P_TransTruckInfoSetCoreLine @PC_NO = '{0}' ", pcNo);
                cmd.ExecuteNonQuery();
                rvc = new ReturnValuesClass(pcNo);
            }
            catch (Exception er)
            {
                rvc = new ReturnValuesClass(er.Message, false);
            }
            return rvc;
        }
        #endregion



        #region Cn 累加线路包上下园

        /// <summary>
        /// Creates a dispatch through SaveByEntity_Cn in one transaction, throwing on an empty set
        /// and queuing an AddPc task after commit.
        /// </summary>
        public static ReturnValuesClass InsertByEntity_Cn(DataSet ds)
        {
            ReturnValuesClass rvc;
            DataSetTB_TransTruckInfo enty = new DataSetTB_TransTruckInfo();
            CommonClass.LoadDataSetFrmDS(enty, ds);
            if (DBMethod.IsNullOrEmpty(enty)) throw new Exception("DataSet is null.");

            using (var conn = new SqlConnection(DbHelper.connectionString))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                var trans = conn.BeginTransaction();
                try
                {
                    rvc = SaveByEntity_Cn(enty, trans, true);
                    if (rvc.IsOK)
                        trans.Commit();
                    else
                        trans.Rollback();
                }
                catch (Exception err)
                {
                    trans.Rollback();
                    rvc = new ReturnValuesClass(err.Message, false);
                }
                finally
                {
                    conn.Close();
                }
            }
            if (rvc.IsOK)
                WebApi_Elnevan.AddElnevanTask(new ElnevanTask() { ActionTime = DateTime.Now, sopAction = SopActionType.AddPc, dataSet = ds });
            return rvc;
        }

        /// <summary>
        ///  N
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        public static ReturnValuesClass InsertByEntity_Cn_N(DataSet ds)
        {
            ReturnValuesClass rvc;
            DataSetTB_TransTruckInfo enty = new DataSetTB_TransTruckInfo();
            CommonClass.LoadDataSetFrmDS(enty, ds);
            if (DBMethod.IsNullOrEmpty(enty)) return new ReturnValuesClass("DataSet is null.",false);

            using (var conn = new SqlConnection(DbHelper.connectionString))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                var trans = conn.BeginTransaction();
                try
                {
                    rvc = SaveByEntity_Cn_N(enty, trans, true);
                    if (rvc.IsOK)
                        trans.Commit();
                    else
                        trans.Rollback();
                }
                catch (Exception err)
                {
                    trans.Rollback();
                    rvc = new ReturnValuesClass(err.Message, false);
                }
                finally
                {
                    conn.Close();
                }
            }
            if (rvc.IsOK)
                WebApi_Elnevan.AddElnevanTask(new ElnevanTask() { ActionTime = DateTime.Now, sopAction = SopActionType.AddPc, dataSet = ds });
            return rvc;
        }


        /// <summary>
        /// Edits through P_Goods_DeleteSchedule_ForUpdate followed by SaveByEntity_Cn_N as a
        /// non-insert, both in one transaction. On success the result is replaced by a plain OK
        /// value, so no number is returned.
        /// </summary>
        public static ReturnValuesClass UpdateByEntity_Cn(DataSet ds)
        {
            ReturnValuesClass rvc;
            DataSetTB_TransTruckInfo enty = new DataSetTB_TransTruckInfo();
            CommonClass.LoadDataSetFrmDS(enty, ds);
            if (DBMethod.IsNullOrEmpty(enty)) throw new Exception("DataSet is null.");

            DataRow rowM = enty.TB_TransTruckInfo.Rows[0];
            using (var conn = new SqlConnection(DbHelper.connectionString))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                var trans = conn.BeginTransaction();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = trans;
                try
                {
                    // Must run before the save, because the save inserts the header again under
                    // the same number.
                    string sql = string.Format("EXEC P_Goods_DeleteSchedule_ForUpdate @PC_NO='{0}'", rowM["PC_NO"]);
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();

                    rvc = SaveByEntity_Cn_N(enty, trans, false);
                    if (!rvc.IsOK)
                        throw new Exception(rvc.Message);
                    trans.Commit();
                    rvc = new ReturnValuesClass();
                }
                catch (Exception err)
                {
                    trans.Rollback();
                    rvc = new ReturnValuesClass(err.Message, false);
                }
                finally
                {
                    conn.Close();
                }
            }
            if (rvc.IsOK)
                WebApi_Elnevan.AddElnevanTask(new ElnevanTask() { ActionTime = DateTime.Now, sopAction = SopActionType.EditPc, dataSet = ds });
            return rvc;
        }


        /// <summary>
        /// Deletes through the private DeleteByEntity_Cn in its own transaction, queuing the DelPc
        /// task before any work.
        /// </summary>
        public static ReturnValuesClass DeleteByEntity_Cn(string PC_NO)
        {
            WebApi_Elnevan.AddElnevanTask(new ElnevanTask() { ActionTime = DateTime.Now, sopAction = SopActionType.DelPc, PC_NO = PC_NO });

            ReturnValuesClass rvc;
            SqlConnection conn = new SqlConnection(DbHelper.connectionString);
            SqlTransaction trans;
            try
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                trans = conn.BeginTransaction();
                try
                {
                    rvc = DeleteByEntity_Cn(PC_NO, trans);
                    if (rvc.IsOK)
                        trans.Commit();
                    else
                        trans.Rollback();
                }
                catch (Exception err)
                {
                    trans.Rollback();
                    rvc = new ReturnValuesClass(err.Message, false);
                }
                finally
                {
                    conn.Close();
                }
            }
            finally { conn.Dispose(); }
            return rvc;
        }
        /// <summary>
        /// 删除派车单
        /// </summary>
        /// <param name="PC_NO">派车单号</param>
        /// <returns></returns>
        public static ReturnValuesClass DeleteByEntity_Cn_N(string PC_NO)
        {
            WebApi_Elnevan.AddElnevanTask(new ElnevanTask() { ActionTime = DateTime.Now, sopAction = SopActionType.DelPc, PC_NO = PC_NO });

            ReturnValuesClass rvc;
            SqlConnection conn = new SqlConnection(DbHelper.connectionString);
            SqlTransaction trans;
            SqlCommand cmd;
            string sql;
            try
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                trans = conn.BeginTransaction();
                cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = trans;
                try
                {
                    sql = string.Format("EXEC P_Goods_DeleteSchedule @PC_NO='{0}'",PC_NO);
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                    trans.Commit();
                    rvc = new ReturnValuesClass();
                }
                catch (Exception err)
                {
                    trans.Rollback();
                    rvc = new ReturnValuesClass(err.Message, false);
                }
                finally
                {
                    conn.Close();
                }
            }
            finally { conn.Dispose(); }
            return rvc;
        }


        /// <summary>
        /// Same unlink-then-delete batch as DeleteByEntity_CnHk. Plan lines are reset before
        /// TC_PC_NO is cleared, since the first statement finds them through it.
        /// </summary>
        private static ReturnValuesClass DeleteByEntity_Cn(string PC_NO, SqlTransaction trans)
        {
            ReturnValuesClass rvc = new ReturnValuesClass();
            SqlConnection conn = trans.Connection;
            if (conn.State != ConnectionState.Open)
                conn.Open();
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            cmd.Transaction = trans;
            try
            {
                string sql = string.Format(@"UPDATE  dbo.TB_CustPlan_TruckDetail SET PC_STATUS='N' WHERE TC_NO IN (SELECT TC_NO FROM dbo.TB_CustPlan_TruckInfo WHERE TC_PC_NO='{0}')
UPDATE dbo.TB_CustPlan_TruckInfo SET TC_PC_NO='',TC_PC_CAR_NO='',TC_PC_CAR_TYPE='',TC_STATUS='N' WHERE TC_PC_NO='{0}'
DELETE dbo.TB_TransTruckDet WHERE PC_NO='{0}'
DELETE dbo.TB_TruckForPlt WHERE PC_NO='{0}'
DELETE dbo.TB_TransTruckInfo WHERE PC_NO='{0}'", PC_NO);
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
                rvc = new ReturnValuesClass();
            }
            catch (Exception er)
            {
                rvc = new ReturnValuesClass(er.Message, false);
            }
            return rvc;
        }

        /// <summary>
        /// Writes a dispatch from four sources, in order: selected label rows, prepared
        /// TB_TruckForPlt rows, plan detail rows and TB_TransTruckDet rows. The allocations are
        /// written first, so the upRow check that counts them already sees this dispatch's labels.
        /// </summary>
        private static ReturnValuesClass SaveByEntity_Cn(DataSetTB_TransTruckInfo enty, SqlTransaction trans, bool isInsert)
        {
            ReturnValuesClass rvc;
            string pcNo = "";
            // Placeholders: {3} plan, {4} waybill, {5} out-stock. The line is marked 'Y' when the
            // waybill has no labels at all. It is also marked 'Y' when its label count equals the
            // count allocated from that out-stock. For example, 10 labels with 10 allocated gives
            // 'Y', and 6 allocated gives 'N'.
            string upRow = @"UPDATE dbo.TB_CustPlan_TruckInfo SET TC_PC_NO='{0}',TC_PC_CAR_NO='{1}',TC_PC_CAR_TYPE='{2}',TC_STATUS='Y' WHERE TC_NO='{3}';IF NOT EXISTS(SELECT    TOP 1 'a'
                      FROM      dbo.TB_LabelList
                       WHERE BK_WB_NO='{4}'  ) or EXISTS ( SELECT TOP 1
                    '' a
            FROM    ( SELECT    BK_WB_NO ,
                                COUNT(BK_CARGO_ID) cts
                      FROM      dbo.TB_LabelList
                      GROUP BY  BK_WB_NO
                    ) lb
                    INNER JOIN ( SELECT BK_WB_NO ,
                                        COUNT(BK_CARGO_ID) cts
                                 FROM   dbo.TB_TruckForPlt
                                 WHERE  BK_OUTSTOCK_CODE = '{5}'
                                 GROUP BY BK_WB_NO
                               ) plt ON plt.BK_WB_NO = lb.BK_WB_NO
                                        AND plt.BK_WB_NO = '{4}'
                                        AND plt.cts = lb.cts )
    BEGIN
        UPDATE  dbo.TB_CustPlan_TruckDetail
        SET     PC_STATUS = 'Y'
        WHERE   TC_NO = '{3}'
                AND TC_WB_NO = '{4}'
    END
ELSE
    BEGIN
        UPDATE  dbo.TB_CustPlan_TruckDetail
        SET     PC_STATUS = 'N'
        WHERE   TC_NO = '{3}'
                AND TC_WB_NO = '{4}'
    END";
            DataRow rowM = enty.TB_TransTruckInfo.Rows[0];
            string carNo = rowM["PC_CAR_NO"].ToString();

            SqlConnection conn = trans.Connection;
            if (conn.State != ConnectionState.Open)
                conn.Open();
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            cmd.Transaction = trans;
            try
            {
                //获取单号
                DataRow rowMain = enty.TB_TransTruckInfo.Rows[0];
                pcNo = rowMain["PC_NO"].ToString();
                if (isInsert)
                {
                    string prefix = "";

                    string endName = rowMain["PC_BeginName"].ToString();
                    if (StringMethod.IsNullOrEmpty(endName))
                        endName = rowMain["PC_EndName"].ToString();
                    pcNo = CommonClass.GetSeqNoWithTrans(trans, prefix + StringMethod.ParseDelemeter(endName));
                    rowMain["PC_NO"] = pcNo;
                }
                List<string> fields = new List<string>();
                List<string> fieldValues = new List<string>();
                if (!string.IsNullOrEmpty(carNo) && !string.IsNullOrEmpty(rowMain["PC_TruckOperator"].ToString()) && DateTimeMethod.IsNotDate(rowMain["PC_OperatDate"]))
                {
                    fields.Add("PC_OperatDate");
                    fieldValues.Add("'" + DateTimeMethod.GetDate() + "'");
                }
                if (isInsert)
                {
                    fields.Add("RecordDate");
                    fieldValues.Add("'" + DateTimeMethod.GetDate() + "'");
                }
                else
                {
                    fields.Add("ModifyDate");
                    fieldValues.Add("'" + DateTimeMethod.GetDate() + "'");
                }

                cmd.CommandText = CommonClass.getInsertQry(rowMain, "", fields.ToArray(), fieldValues.ToArray());
                cmd.ExecuteNonQuery();
                foreach (DataRow row in enty.TB_LabelList.Rows)
                {
                    // Only labels ticked on screen are allocated.
                    if (row["Selected"].Equals(true))
                    {
                        string sql = @"INSERT INTO dbo.TB_TruckForPlt
        ( PC_NO ,
          BK_CARGO_ID ,
          BK_WB_NO ,
          BK_OUTSTOCK_CODE ,
          BK_INSTOCK_CODE ,
          BK_PACKFLAG ,
          BK_New_CARGO_ID ,
          BK_ACTION
        )
VALUES  ( '{0}' ,     '{1}' ,    '{2}' , '{3}' , '{4}' ,  'N' , '' ,  '{5}')";
                        // BK_ACTION is 'Y' when the dispatch has a car number and 'N' otherwise.
                        // The header's in-stock is used for these rows.
                        cmd.CommandText = string.Format(sql, pcNo, row["BK_CARGO_ID"], row["BK_WB_NO"], rowMain["PC_OUT_STOCK"],
                                                            rowMain["PC_IN_STOCK"],string.IsNullOrEmpty(carNo) ? "N" : "Y");
                        cmd.ExecuteNonQuery();
                    }
                }
                foreach (DataRow row in enty.TB_TruckForPlt.Rows)
                {
                    string sql = @"INSERT INTO dbo.TB_TruckForPlt
        ( PC_NO ,
          BK_CARGO_ID ,
          BK_WB_NO ,
          BK_OUTSTOCK_CODE ,
          BK_INSTOCK_CODE ,
          BK_PACKFLAG ,
          BK_New_CARGO_ID ,
          BK_ACTION
        )
VALUES  ( '{0}' , 
          '{1}' , 
          '{2}' ,
          '{3}' , 
          '{4}' , 
          'N' , 
          '' , 
          '{5}'  
        )";
                    // Prepared allocations keep their own BK_INSTOCK_CODE but take the header's
                    // out-stock.
                    cmd.CommandText = string.Format(sql, pcNo, row["BK_CARGO_ID"], row["BK_WB_NO"], rowMain["PC_OUT_STOCK"],
                                                          row["BK_INSTOCK_CODE"], string.IsNullOrEmpty(carNo) ? "N" : "Y");
                    cmd.ExecuteNonQuery();
                }
                foreach (DataRow row in enty.TB_CustPlan_TruckDetail.Rows)
                {
                    object wb_no = row["TC_WB_NO"];
                    cmd.CommandText = string.Format(@"EXEC dbo.P_Goods_AddPcDtlFrmWb @PC_NO = '{0}', 
    @TC_NO = '{2}', 
    @BK_WB_NO = '{1}', 
    @PC_IN_STOCK = '{3}'", pcNo, wb_no, row["TC_NO"], rowMain["PC_IN_STOCK"]);
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = string.Format(upRow, pcNo, carNo, rowMain["PC_CARTYPE"], row["TC_NO"], wb_no, rowMain["PC_OUT_STOCK"]);
                    cmd.ExecuteNonQuery();
                }
                //线路主表
                foreach (DataRow row in enty.TB_TransTruckDet.Rows)
                {
                    // Lines from TB_TransTruckDet use their own PC_IN_STOCK, not the header's.
                    cmd.CommandText = string.Format(@"EXEC dbo.P_Goods_AddPcDtlFrmTc @PC_NO = '{0}', 
    @TC_NO = '{1}', 
    @BK_WB_NO = '{2}', 
    @PC_IN_STOCK = '{3}'", pcNo, row["TC_NO"], row["PC_WB_NO"], row["PC_IN_STOCK"]);
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = string.Format(upRow, pcNo, carNo, rowMain["PC_CARTYPE"], row["TC_NO"], row["PC_WB_NO"], rowMain["PC_OUT_STOCK"]);
                    cmd.ExecuteNonQuery();
                }

                cmd.CommandText = string.Format("EXEC dbo.P_Goods_FreshPcGoodsFrmPcNo @PC_NO = '{0}'", pcNo);
                cmd.ExecuteNonQuery();
                cmd.CommandText = string.Format("EXEC dbo.P_ReCaculatePC_TOTAL_AMT_RMB @PC_NO = '{0}'", pcNo);
                cmd.ExecuteNonQuery();
                cmd.CommandText = string.Format("EXEC dbo.P_TransTruckInfoSetCoreLine @PC_NO = '{0}' ", pcNo);
                cmd.ExecuteNonQuery();

                rvc = new ReturnValuesClass(pcNo);
            }
            catch (Exception er)
            {
                rvc = new ReturnValuesClass(er.Message, false);
            }
            return rvc;
        }


        /// <summary>
        ///  N
        /// </summary>
        /// <param name="enty"></param>
        /// <param name="trans"></param>
        /// <param name="isInsert"></param>
        private static ReturnValuesClass SaveByEntity_Cn_N(DataSetTB_TransTruckInfo enty, SqlTransaction trans, bool isInsert)
        {
            ReturnValuesClass rvc;
            string pcNo = "";
            DataSetTB_TransTruckInfo.TB_TransTruckInfoRow rowMain = DBMethod.DisposeRowDBNullValue<DataSetTB_TransTruckInfo.TB_TransTruckInfoRow>(enty.TB_TransTruckInfo.Rows[0]);

            string carNo = rowMain.PC_CAR_NO;

            SqlConnection conn = trans.Connection;
            if (conn.State != ConnectionState.Open)
                conn.Open();
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            cmd.Transaction = trans;
            try
            {
                //获取单号
                pcNo = rowMain["PC_NO"].ToString();
                if (isInsert)
                {
                    string prefix = "";

                    string endName = rowMain["PC_BeginName"].ToString();
                    if (StringMethod.IsNullOrEmpty(endName))
                        endName = rowMain["PC_EndName"].ToString();
                    pcNo = CommonClass.GetSeqNoWithTrans(trans, prefix + StringMethod.ParseDelemeter(endName));
                    rowMain["PC_NO"] = pcNo;
                }
                List<string> fields = new List<string>();
                List<string> fieldValues = new List<string>();
                // Unlike the other save helpers, the existing operate date is tested by its string
                // form being empty.
                if (!string.IsNullOrEmpty(carNo) && !string.IsNullOrEmpty(rowMain["PC_TruckOperator"].ToString()) && string.IsNullOrEmpty(rowMain["PC_OperatDate"].ToString()))
                {
                    fields.Add("PC_OperatDate");
                    fieldValues.Add("'" + DateTimeMethod.GetDate() + "'");
                }
                if (isInsert)
                {
                    fields.Add("RecordDate");
                    fieldValues.Add("'" + DateTimeMethod.GetDate() + "'");
                }
                else
                {
                    fields.Add("ModifyDate");
                    fieldValues.Add("'" + DateTimeMethod.GetDate() + "'");
                }

                cmd.CommandText = CommonClass.getInsertQry(rowMain, "", fields.ToArray(), fieldValues.ToArray());
                cmd.ExecuteNonQuery();
                foreach (DataRow row in enty.TB_TruckForPlt.Rows)
                {
                    // Each allocation row takes the dispatch number before insert, so new
                    // dispatches get the generated number.
                    row["PC_NO"] = pcNo;
                    cmd.CommandText = CommonClass.getInsertQry(row);
                    cmd.ExecuteNonQuery();
                }
                StringBuilder tcNos = new StringBuilder();
                foreach (DataRow row in enty.TB_CustPlan_TruckDetail.Rows)
                {
                    var rowDtl = DBMethod.DisposeRowDBNullValue<DataSetTB_TransTruckInfo.TB_CustPlan_TruckDetailRow>(row);
                    object wb_no = row["TC_WB_NO"];
                    string tcNo = row["TC_NO"].ToString();
                    if (tcNos.Length > 0) tcNos.Append(",");
                    // Collects a quoted list for the IN clause below. For example, plans T1 and T2
                    // give 'T1','T2', and a plan repeated on two lines is simply listed twice.
                    tcNos.Append(string.Format("'{0}'", tcNo));
                    string sql = "EXEC dbo.P_Goods_AddPcDtlFrmTcDtl @PC_NO = '{0}', @TC_NO = '{1}',\r\n    @BK_WB_NO = '{2}', @PC_IN_STOCK = '{3}', @TC_PLT = {4}, @TC_CTN = {5},\r\n    @TC_VOL = {6}, @TC_PCS = {7}, @TC_WT = {8}, @TC_VOL_WT = {9} ";
                    // The quantities go into the EXEC unquoted as numbers, and the volumetric
                    // weight is always passed as 0.
                    cmd.CommandText = string.Format(sql, pcNo, tcNo, wb_no, rowDtl.TC_IN_STOCK, rowDtl.TC_PLT, rowDtl.TC_CTN,
                                                    rowDtl.TC_VOL, rowDtl.TC_PCS, rowDtl.TC_WT, 0);
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = string.Format("EXEC dbo.P_Goods_FreshTcDtlForSchedule @TC_NO='{0}',@TC_WB_NO='{1}'", tcNo, wb_no);
                    cmd.ExecuteNonQuery();
                }
                // Skipped when there were no plan lines, since an empty IN () would not be valid
                // SQL.
                if (tcNos.Length > 0)
                {
                    cmd.CommandText = string.Format("UPDATE dbo.TB_CustPlan_TruckInfo SET TC_PC_NO='{0}',TC_PC_CAR_NO='{1}',TC_PC_CAR_TYPE='{2}',TC_STATUS='Y' WHERE TC_NO IN ({3})",
                        pcNo, carNo, rowMain["PC_CARTYPE"], tcNos.ToString());
                    cmd.ExecuteNonQuery();
                }

                cmd.CommandText = string.Format("EXEC dbo.P_Goods_FreshPcGoodsFrmPcNo @PC_NO = '{0}'", pcNo);
                cmd.ExecuteNonQuery();
                cmd.CommandText = string.Format("EXEC dbo.P_ReCaculatePC_TOTAL_AMT_RMB @PC_NO = '{0}'", pcNo);
                cmd.ExecuteNonQuery();
                cmd.CommandText = string.Format("EXEC dbo.P_TransTruckInfoSetCoreLine @PC_NO = '{0}' ", pcNo);
                cmd.ExecuteNonQuery();
                cmd.CommandText = string.Format("EXEC dbo.P_UpdateWbOptSelByPc @PC_NO = '{0}' ", pcNo);
                cmd.ExecuteNonQuery();
                rvc = new ReturnValuesClass(pcNo);
            }
            catch (Exception er)
            {
                rvc = new ReturnValuesClass(er.Message, false);
            }
            return rvc;
        }
        #endregion

        #region NextRailWay
        /// <summary>
        /// 填写前程单号后，NextWay
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        public static ReturnValuesClass AddByEntity_NextRailWay(DataSet ds)
        {
            DataRow row = ds.Tables["TB_TransTruckInfo"].Rows[0];
            string previousNo = "",pcNo=row["PC_NO"].ToString();
            if (!StringMethod.IsNullOrEmpty(row["PC_Next_NO"]))
            {                
                previousNo = row["PC_Next_NO"].ToString();
                // The new record starts with no successor.
                row["PC_Next_NO"] = "";
            }
            else return new Services.PUBLIC.ReturnValuesClass("前程单号错误", false);
           
            return CommonClass.HelpExecSql(delegate(SqlCommand cmd)
            {
                row["PC_NO"] = pcNo = CommonClass.GetWbSplitSeqNoWithTrans(cmd.Transaction, StringMethod.ParseDelemeter(pcNo));
                cmd.CommandText = CommonClass.getInsertQry(row);
                cmd.ExecuteNonQuery();
                DBMethod.DtForEach(ds.Tables["TB_TransTruckDet"], r =>
                    {
                        r["PC_NO"] = pcNo;
                        cmd.CommandText = CommonClass.getInsertQry(r);
                        cmd.ExecuteNonQuery();
                    });
                // {0} is the previous number in the WHERE clause and {1} the new number. For
                // example, previous "A" and new "B" leave A.PC_Next_NO = 'B'.
                cmd.CommandText = string.Format("UPDATE dbo.TB_TransTruckInfo SET PC_Next_NO='{1}' WHERE PC_NO='{0}'",previousNo,pcNo);
                cmd.ExecuteNonQuery();

                cmd.CommandText = string.Format("EXEC dbo.P_Goods_FreshPcGoodsFrmPcNo @PC_NO = '{0}'", pcNo);
                cmd.ExecuteNonQuery();
                cmd.CommandText = string.Format("EXEC dbo.P_ReCaculatePC_TOTAL_AMT_RMB @PC_NO = '{0}'", pcNo);
                cmd.ExecuteNonQuery();
                cmd.CommandText = string.Format("EXEC dbo.P_TransTruckInfoSetCoreLine @PC_NO = '{0}' ", pcNo);
                cmd.ExecuteNonQuery();
            });
        }
        #endregion
        #region 承运付商派车单修复
        /// <summary>
        /// 
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns> 
        public static ReturnValuesClass ScheduleTruck_Dtl_AddGoods(DataSet ds)
        {
            ReturnValuesClass rvc;
            DataSetTB_TransTruckInfo enty = new DataSetTB_TransTruckInfo();
            CommonClass.LoadDataSetFrmDS(enty, ds);
            if (DBMethod.IsNullOrEmpty(enty)) throw new Exception("DataSet is null.");

            string pcNo = enty.TB_TransTruckInfo.Rows[0]["PC_NO"].ToString();
            using (var conn = new SqlConnection(DbHelper.connectionString))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                var trans = conn.BeginTransaction();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = trans;
                try
                {
                    foreach (DataRow row in enty.TB_CustPlan_TruckDetail.Rows)
                    {
                        DataSetTB_TransTruckInfo.TB_CustPlan_TruckDetailRow rowDlt = DBMethod.DisposeRowDBNullValue<DataSetTB_TransTruckInfo.TB_CustPlan_TruckDetailRow>(row);
                        // Plan rows whose TC_NO equals the dispatch number are skipped.
                        if (rowDlt.TC_NO.Equals(pcNo)) continue;

                        cmd.CommandText = string.Format(@"EXEC dbo.P_Goods_AddPcDtlFrmWb @PC_NO = '{0}',    @TC_NO = '{1}', @BK_WB_NO = '{2}', @PC_IN_STOCK = '{3}' ",
                            pcNo, rowDlt.TC_NO, rowDlt.TC_WB_NO, enty.TB_TransTruckInfo.Rows[0]["PC_IN_STOCK"]);
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = string.Format("EXEC dbo.P_Goods_FreshTcDtlForSchedule @TC_NO='{0}',@TC_WB_NO='{1}'", rowDlt.TC_NO, rowDlt.TC_WB_NO);
                        cmd.ExecuteNonQuery();
                    }
                    cmd.CommandText = string.Format("UPDATE dbo.TB_TransTruckInfo SET PC_RETURN_AddGood='Y' WHERE PC_NO='{0}'", pcNo);
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = string.Format("EXEC dbo.P_Goods_FreshPcGoodsFrmPcNo @PC_NO = '{0}'", pcNo);
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = string.Format("EXEC dbo.P_ReCaculatePC_TOTAL_AMT_RMB @PC_NO = '{0}'", pcNo);
                    cmd.ExecuteNonQuery();
                    trans.Commit();
                    rvc = new ReturnValuesClass();
                }
                catch (Exception err)
                {
                    trans.Rollback();
                    rvc = new ReturnValuesClass(err.Message, false);
                }
                finally
                {
                    conn.Close();
                }
            }
            return rvc;
        }

        /// <summary>
        /// 验证派车数据是否可保存
        /// </summary>
        /// <param name="enty"></param>
        /// <param name="isUpt"></param>
        /// <returns></returns>
        public static ReturnValuesClass CheckSaving(DataSetTB_TransTruckInfo enty, bool isUpt)
        {
            if (DBMethod.IsNullOrEmpty(enty)) return new ReturnValuesClass("数据集为空。", false);
            string res;
            if (isUpt)
            {
                res = CommonClass.getSingleStringFrmSqlQry(string.Format("SELECT TOP 1 PC_NO FROM dbo.TB_TransTruckInfo WHERE PC_NO='{0}'", enty.TB_TransTruckInfo.Rows[0]["PC_NO"]));
                if (StringMethod.IsNullOrEmpty(res))
                {
                    return new ReturnValuesClass("修改失败，派车单号不存在：" + enty.TB_TransTruckInfo.Rows[0]["PC_NO"], false);
                }
            }
            string tcNos = "";
            foreach (DataRow row in enty.TB_CustPlan_TruckInfo.Rows)
            {
                if (!string.IsNullOrEmpty(tcNos)) tcNos += ",";
                // Builds a quoted list such as 'T1','T2' for the IN clause.
                tcNos += string.Format("'{0}'", row["TC_NO"]);
            }
            if (!string.IsNullOrEmpty(tcNos))
            {
                string sql = string.Format("SELECT TOP 1 TC_NO FROM dbo.TB_TransTruckDet WHERE TC_NO IN ({0}){1}", tcNos,
                    isUpt ? string.Format(" AND PC_NO <>'{0}'", enty.TB_TransTruckInfo.Rows[0]["PC_NO"]) : "");
                res = CommonClass.getSingleStringFrmSqlQry(sql);
                if (!StringMethod.IsNullOrEmpty(res))
                {
                    return new ReturnValuesClass("派车失败，订车单号已做派车：" + res, false);
                }
            }
            return new ReturnValuesClass();
        }

        /// <summary>
        /// Rebuilds a dispatch from booking rows. The header is updated and its core line set,
        /// lines and allocations are deleted, and each waybill is re-added with an empty plan
        /// number. Labels are allocated when an out-stock is set, then goods are refreshed and the
        /// status derived.
        /// </summary>
        public static ReturnValuesClass UpdtPcByDataSet_DC(DataSet ds)
        {
            DataSetTB_TransTruckInfo enty = new DataSetTB_TransTruckInfo();
            DBMethod.LoadDataSetFrmDS(enty, ds);
            DataRow rowM = enty.TB_TransTruckInfo.Rows[0];
            string pcNo;
            SqlConnection conn = DbHelper.NewConnectionInstance;
            try
            {
                // BeginTransaction is called without Open, so this depends on
                // NewConnectionInstance returning an open connection.
                SqlTransaction trans = conn.BeginTransaction();
                SqlCommand cmd = conn.CreateCommand();
                cmd.Transaction = trans;
                try
                {
                    pcNo = rowM["PC_NO"].ToString();
                    cmd.CommandText = CommonClass.getUpdateQry(enty.TB_TransTruckInfo.Rows[0]);
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = string.Format("EXEC dbo.P_TransTruckInfoSetCoreLine @PC_NO = '{0}' ", pcNo);
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = string.Format("DELETE dbo.TB_TransTruckDet WHERE PC_NO='{0}'\r\n                      DELETE  dbo.TB_TruckForPlt WHERE PC_NO='{0}'", pcNo);
                    cmd.ExecuteNonQuery();
                    foreach (DataRow row in enty.TB_CustBookingInfo.Rows)
                    {
                        object wb_no = row["BK_WB_NO"];
                        // The in-stock is passed as SQL NULL, not as a quoted value.
                        cmd.CommandText = string.Format("EXEC dbo.P_Goods_AddPcDtlFrmWb @PC_NO = '{0}', \r\n    @TC_NO = '', \r\n    @BK_WB_NO = '{1}', \r\n    @PC_IN_STOCK = NULL", pcNo, wb_no);
                        cmd.ExecuteNonQuery();
                        // Without an out-stock, no labels are allocated for the waybill.
                        if (!StringMethod.IsNullOrEmpty(rowM["PC_OUT_STOCK"]))
                        {
                            string sql = @"INSERT  INTO dbo.TB_TruckForPlt
            ( PC_NO ,
              BK_CARGO_ID ,
              BK_WB_NO ,
              BK_OUTSTOCK_CODE ,
              BK_INSTOCK_CODE ,
              BK_PACKFLAG ,
              BK_New_CARGO_ID ,
              BK_ACTION
            )
            SELECT  '{0}' PC_NO ,
                    BK_CARGO_ID ,
                    BK_WB_NO ,
                    '{1}' BK_OUTSTOCK_CODE ,
                    '{2}' BK_INSTOCK_CODE ,
                    'N' BK_PACKFLAG ,
                    '' BK_New_CARGO_ID ,
                    'N' BK_ACTION
            FROM    dbo.TB_LabelList
            WHERE   BK_WB_NO = '{3}'
                    AND BK_Label_Status = 'Y'";
                            cmd.CommandText = string.Format(sql, pcNo, rowM["PC_OUT_STOCK"], rowM["PC_IN_STOCK"], wb_no);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    cmd.CommandText = string.Format("EXEC dbo.P_Goods_FreshPcGoodsFrmPcNo @PC_NO = '{0}'", pcNo);
                    cmd.ExecuteNonQuery();
                    // Same derivation as AddUpdCarNo: arrival '3', start '2', car number '1', else
                    // '0'.
                    cmd.CommandText = string.Format(@"UPDATE  dbo.TB_TransTruckInfo
SET     PC_STATUS = CASE WHEN PC_ArriveDateTime IS NOT NULL THEN '3'
                         ELSE ( CASE WHEN PC_StartDateTime IS NOT NULL
                                     THEN '2'
                                     ELSE ( CASE WHEN ISNULL(PC_CAR_NO, '') <> ''
                                                 THEN '1'
                                                 ELSE '0'
                                            END )
                                END )
                    END
WHERE PC_NO='{0}'", pcNo);
                    cmd.ExecuteNonQuery();
                    trans.Commit();
                    return new ReturnValuesClass(pcNo);
                }
                catch (Exception err)
                {
                    trans.Rollback();
                    return new ReturnValuesClass(err.Message, false);
                }
            }
            finally { conn.Dispose(); }
        }

        #endregion
        #region 供应商报价

        /// <summary>
        /// Saves start and arrival times and the matching status outside any transaction. No start
        /// gives '1' with both times cleared, and a start only gives '2'. An arrival gives '3' and
        /// replaces the earlier SQL. Numbers starting with "PC-" always get '9'. A PcArrive task is
        /// queued when an arrival time is present.
        /// </summary>
        public static ReturnValuesClass SaveStartArrveTime(DataSet ds)
        {
            if (DBMethod.IsNullOrEmpty(ds))
                return new ReturnValuesClass("DataSet is null,SaveStartArrveTime", false);
            DataRow row = ds.Tables[TableName].Rows[0];
            string StatusCol = "0";
            string sql = "";
            bool isSpcFlag = row["PC_NO"].ToString().StartsWith("PC-");
            //判断状态
            if (string.IsNullOrEmpty(row["PC_StartDateTime"].ToString()))
            {
                StatusCol = "1";
                if (isSpcFlag) StatusCol = "9";
                sql = string.Format("UPDATE dbo.TB_TransTruckInfo SET PC_StartDateTime=NULL,PC_ArriveDateTime=NULL,PC_STATUS='{2}' WHERE PC_NO='{1}' ; ", "" ,
                             row["PC_NO"], StatusCol);
            }
                
            else
            {
                StatusCol = "2";
                if (isSpcFlag) StatusCol = "9";
                sql = string.Format("UPDATE dbo.TB_TransTruckInfo SET PC_StartDateTime='{0}',PC_ArriveDateTime=NULL,PC_STATUS='{2}' WHERE PC_NO='{1}' ; ",
                    row["PC_StartDateTime"], row["PC_NO"], StatusCol);
            }
               

            // Checked last, so an arrival time always decides the statement that runs.
            if (!string.IsNullOrEmpty(row["PC_ArriveDateTime"].ToString()))
            {
                StatusCol = "3";
                if (isSpcFlag) StatusCol = "9";
                sql = string.Format("UPDATE dbo.TB_TransTruckInfo SET PC_StartDateTime='{0}',PC_ArriveDateTime='{1}',PC_STATUS='{3}' WHERE PC_NO='{2}' ; ",
                row["PC_StartDateTime"], row["PC_ArriveDateTime"],
                row["PC_NO"], StatusCol);
            }
            
            DbHelper.ExecuteSql(sql);
            if (!string.IsNullOrEmpty(row["PC_ArriveDateTime"].ToString()))
                WebApi_Elnevan.AddElnevanTask(new ElnevanTask() { ActionTime = DateTime.Now, sopAction = SopActionType.PcArrive, dataSet = ds, PC_NO = row["PC_NO"].ToString() });
            return new ReturnValuesClass();
        }



        #region 报价转计划

        /// <summary>
        /// Converts a dispatch into a plan chain. A new plan (nextNo) is created from the dispatch
        /// and receives every waybill. When the dispatch has no out-stock, a local plan and a local
        /// dispatch are also created from the existing plan row. The original dispatch is then set
        /// to status '6' and linked through PC_Pick_NO and PC_Next_NO.
        /// </summary>
        public static ReturnValuesClass TransTpType(DataSet ds)
        {
            DataSet_CustPlan_Lable enty = new DataSet_CustPlan_Lable();
            DBMethod.LoadDataSetFrmDS(enty, ds);
            if (DBMethod.IsNullOrEmpty(enty)) return new ReturnValuesClass("DataSet is null.", false);
            if (enty.TB_CustBookingInfo.Rows.Count < 1) return new ReturnValuesClass("TB_CustBookingInfo.Rows.Count !=1", false);

            // Adds a second header row built from the first plan row, so Rows[1] below is that new
            // row, provided the input held exactly one header.
            transTcToPc(enty);

            var row = enty.TB_TransTruckInfo.Rows[0];
            var rowNew = enty.TB_TransTruckInfo.Rows[1];


            var rowTc = enty.TB_CustPlan_TruckInfo.Rows[0];
            // Builds a new plan row from the original dispatch header, which becomes the plan
            // numbered nextNo.
            DataSet_CustPlan_Lable.TB_CustPlan_TruckInfoRow rowAdd = transPcToTc(enty);
            string tcType, tcOpt;
            bool mod = false;
            // "TS" dispatches become the TZ plan type, and every other type becomes TC.
            if (row["PC_OPT_TYPE"].Equals("TS"))
            {
                tcType = "TS-整车(整拼)";
                tcOpt = "TZ-整拼";
            }
            else
            {
                tcType = "TL-专车(专拼)";
                tcOpt = "TC-专拼";
            }
            // mod is true only when the dispatch has no out-stock, which adds the local plan and
            // dispatch.
            if (string.IsNullOrEmpty(row["PC_OUT_STOCK"].ToString())) mod = true;
            rowAdd.TC_TYPE = tcOpt;
            rowAdd.TC_OPT_TYPE = StringMethod.ParseDelemeter(tcOpt);
            // The new plan leaves from the stock where the original plan arrives, and its in-stock
            // is looked up from its end name.
            rowAdd.TC_OUT_STOCK = rowTc["TC_IN_STOCK"].ToString();
            rowAdd.TC_BeginName = CommonClass.getCityAddrInfoFrmWH(rowAdd.TC_OUT_STOCK);
            rowAdd.TC_IN_STOCK = CommonClass.getStockNameFrmAddrInfo(rowAdd.TC_EndName);
            string tcNo = "";
            string pcNo = "";
            string nextNo="";
            string upRow = "UPDATE dbo.TB_CustPlan_TruckInfo SET TC_PC_NO='{0}',TC_PC_CAR_NO='{1}',TC_PC_CAR_TYPE='{2}',TC_STATUS='Y' WHERE TC_NO='{3}';UPDATE dbo.TB_CustPlan_TruckDetail SET PC_STATUS='Y' WHERE TC_NO='{3}' AND TC_WB_NO='{4}'";
            ReturnValuesClass rvc;

            SqlConnection conn = DbHelper.NewConnectionInstance;
            try
            {
                SqlTransaction trans = conn.BeginTransaction();
                SqlCommand cmd = conn.CreateCommand();
                cmd.Transaction = trans;
                try
                {
                    nextNo = CommonClass.GetTcPcSeqNoWithTrans(trans,StringMethod.ParseDelemeter( "TC-" + rowAdd.TC_TYPE) );                    
                    rowAdd.TC_NO = nextNo;
                    // Accepts changes on the caller's DataSet, not on the typed copy being
                    // written.
                    ds.AcceptChanges();
                    cmd.CommandText = CommonClass.getInsertQry(rowAdd);
                    cmd.ExecuteNonQuery();
                    if (mod)
                    {
                        // The existing plan row is reused under a fresh number as the local plan,
                        // recorded by System.
                        tcNo = CommonClass.GetTcPcSeqNoWithTrans(trans, StringMethod.ParseDelemeter( "TC-" + rowTc["TC_TYPE"]) );
                        rowTc["TC_NO"] = tcNo;
                        rowTc["TC_BussinType"] = "本地提派";
                        rowTc["Recorder"] = "System";
                        pcNo = CommonClass.GetSeqNoWithTrans(trans,StringMethod.ParseDelemeter(  rowNew["PC_BeginName"].ToString()));
                        rowNew["PC_NO"] = pcNo;
                        rowNew["PC_BussinType"] = "本地提派";
                        // The local dispatch points to the new plan as its successor.
                        rowNew["PC_Next_NO"] = nextNo;
                        cmd.CommandText = CommonClass.getInsertQry(rowTc);
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = CommonClass.getInsertQry(rowNew);
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = string.Format("EXEC dbo.P_TransTruckInfoSetCoreLine @PC_NO = '{0}' ", pcNo);
                        cmd.ExecuteNonQuery();



                    }
                    foreach (DataRow r in enty.TB_CustBookingInfo.Rows)
                    {
                        string wbNo = r["BK_WB_NO"].ToString();
                        if (mod)
                        {
                            cmd.CommandText = string.Format("EXEC dbo.P_Goods_AddDcDtlFrmWb @TC_NO = '{0}', @BK_WB_NO = '{1}',@TC_IN_STOCK = '{2}'", tcNo, r["BK_WB_NO"], rowAdd.TC_IN_STOCK);
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = string.Format("EXEC dbo.P_Goods_AddPcDtlFrmWb @PC_NO = '{0}', @TC_NO = '{2}',  @BK_WB_NO = '{1}',  @PC_IN_STOCK = '{3}'",
                            pcNo, wbNo, tcNo, rowNew["PC_IN_STOCK"]);
                            cmd.ExecuteNonQuery();
                            // The local dispatch has no car yet, so the car-number slot is empty.
                            cmd.CommandText = string.Format(upRow, pcNo, "", rowNew["PC_CARTYPE"], tcNo, wbNo);
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = string.Format("EXEC dbo.P_Goods_FreshPcGoodsFrmPcNo @PC_NO = '{0}'", pcNo);
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = string.Format("EXEC dbo.P_Goods_FreshTcGoodsFrmTcNo @TC_NO = '{0}'", tcNo);
                            cmd.ExecuteNonQuery();
                        }
                        // Runs for every waybill, whatever mod is, so the new plan always carries
                        // all bookings.
                        cmd.CommandText = string.Format("EXEC dbo.P_Goods_AddDcDtlFrmWb @TC_NO = '{0}', @BK_WB_NO = '{1}',@TC_IN_STOCK = NULL", nextNo, r["BK_WB_NO"]);
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = string.Format("EXEC dbo.P_Goods_FreshTcGoodsFrmTcNo @TC_NO = '{0}'", nextNo);
                        cmd.ExecuteNonQuery();

                        // Each booking's in-stock is set to the original plan's in-stock and both
                        // pick and deliver flags to 'Y'.
                        cmd.CommandText = string.Format("UPDATE dbo.TB_CustBookingInfo SET BK_INSTOCK_CODE='{0}',BK_Pick_Flag='Y',BK_Deli_Flag='Y' WHERE BK_WB_NO='{1}'", rowTc["TC_IN_STOCK"], wbNo);
                        cmd.ExecuteNonQuery();
                    }
                    //更新车次状态，订单状态
                    cmd.CommandText = string.Format(@"UPDATE dbo.TB_TransTruckInfo SET PC_STATUS='6',PC_OPT_TYPE='{3}',PC_TYPE='{1}',PC_Pick_NO='{2}',PC_Next_NO='{4}' WHERE PC_NO='{0}'", row["PC_NO"], tcType, pcNo,
                        StringMethod.ParseDelemeter(tcType), nextNo);
                    cmd.ExecuteNonQuery();

                    trans.Commit();
                    rvc = new ReturnValuesClass(row["PC_NO"].ToString());
                }
                catch (Exception err)
                {
                    trans.Rollback();
                    rvc = new ReturnValuesClass(err.Message, false);
                }

            }

            finally { conn.Dispose(); }
            return rvc;
        }

        /// <summary>
        /// Undoes a conversion by running P_PcReTransTc for the number.
        /// </summary>
        public static ReturnValuesClass ReTransTpType(string PC_NO)
        {
            return CommonClass.HelpExecSql(cmd =>
                {
                    cmd.CommandText = string.Format("EXEC dbo.P_PcReTransTc @PC_NO='{0}'", PC_NO);
                    cmd.ExecuteNonQuery();
                });
        }
        /// <summary>
        /// Appends a new header row built from the first plan row and returns the same set
        /// instance. An empty set is returned untouched.
        /// </summary>
        private static DataSet_CustPlan_Lable transTcToPc(DataSet_CustPlan_Lable ds)
        {
            if (DBMethod.IsNullOrEmpty(ds)) return ds;
            var rowTc = DBMethod.DisposeRowDBNullValue<DataSet_CustPlan_Lable.TB_CustPlan_TruckInfoRow>(ds.TB_CustPlan_TruckInfo.Rows[0]);
            var rowPc = DBMethod.DisposeRowDBNullValue<DataSet_CustPlan_Lable.TB_TransTruckInfoRow>(ds.TB_TransTruckInfo.NewRow());
            transTcToPcByRow(rowTc, rowPc);
            ds.TB_TransTruckInfo.Rows.Add(rowPc);
            ds.AcceptChanges();
            return ds;
        }
        /// <summary>
        /// Copies plan header fields onto a dispatch row, including the plan number as PC_NO.
        /// Recorder is set to "System", RecordDate to now, and ModifyDate to DateTime.MaxValue.
        /// </summary>
        private static void transTcToPcByRow(DataSet_CustPlan_Lable.TB_CustPlan_TruckInfoRow tcR, DataSet_CustPlan_Lable.TB_TransTruckInfoRow pcR)
        {
            pcR.PC_NO = tcR.TC_NO;
            pcR.PC_DATE = tcR.TC_Date;
            pcR.PC_LONG_SHORT = tcR.TC_Long_Short;
            pcR.PC_OPT_TYPE = tcR.TC_OPT_TYPE;
            pcR.PC_TRUCK_TYPE = tcR.TC_TRUCK_TYPE;
            pcR.PC_TYPE = tcR.TC_TYPE;
            pcR.PC_HIGH_TYPE = tcR.TC_HIGH_TYPE;
            pcR.PC_Next_NO = tcR.TC_Next_NO;
            pcR.PC_BeginName = tcR.TC_BeginName;
            pcR.PC_TransName = tcR.TC_TransName;
            pcR.PC_EndName = tcR.TC_EndName;
            pcR.PC_IN_STOCK = tcR.TC_IN_STOCK;
            pcR.PC_OUT_STOCK = tcR.TC_OUT_STOCK;
            pcR.PC_Trans_STOCK = tcR.TC_Trans_STOCK;
            pcR.PC_INOUT_CARGO_NO = tcR.TC_INOUT_CARGO_NO;
            pcR.PC_RETURN_AddGood = tcR.TC_RETURN_AddGood;
            pcR.PC_PickDeli_CarNoFlag = tcR.TC_PickDeli_CarNoFlag;
            pcR.PC_OneTruckFlag = tcR.TC_OneTruckFlag;
            pcR.PC_PickCont_Flag = tcR.TC_PickCont_Flag;
            pcR.PC_PickContDesc = tcR.TC_PickContDesc;
            pcR.PC_Plan_StartDateTime = tcR.TC_Plan_StartDateTime;
            pcR.PC_Plan_ArriveDateTime = tcR.TC_Plan_ArriveDateTime;
            pcR.PC_OPT_Info = tcR.TC_OPT_Info;
            pcR.PC_PickAddrInfo = tcR.TC_PickAddrInfo;
            pcR.PC_Pick_Person = tcR.TC_Pick_Person;
            pcR.PC_Pick_Tel = tcR.TC_Pick_Tel;
            pcR.PC_DeliAddrInfo = tcR.TC_DeliAddrInfo;
            pcR.PC_Deli_Person = tcR.TC_Deli_Person;
            pcR.PC_Deli_Tel = tcR.TC_Deli_Tel;
            pcR.PC_HIGH_TYPE = tcR.TC_HIGH_TYPE;
            pcR.PC_PLAN_CarType = tcR.TC_PLAN_CARTYPE;
            pcR.PC_OneTruckFlag = tcR.TC_OneTruckFlag;
            pcR.PC_PickDeli_CarNoFlag = tcR.TC_PickDeli_CarNoFlag;
            pcR.PC_OPT_CODE = tcR.TC_OPT_CODE;
            pcR.PC_BussinType = tcR.TC_BussinType;
            pcR.Recorder = "System";
            pcR.RecordDate = DateTime.Now;
            pcR.Modifier = "";
            pcR.ModifyDate = DateTime.MaxValue;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="tcR"></param>
        /// <param name="pcR"></param>
        private static void transTcToPcByRow(DataSetTB_TransTruckInfo.TB_CustPlan_TruckInfoRow tcR, DataSetTB_TransTruckInfo.TB_TransTruckInfoRow pcR)
        {
            pcR.PC_NO = tcR.TC_NO;
            pcR.PC_DATE = tcR.TC_Date;
            pcR.PC_LONG_SHORT = tcR.TC_Long_Short;
            pcR.PC_OPT_TYPE = tcR.TC_OPT_TYPE;
            pcR.PC_TRUCK_TYPE = tcR.TC_TRUCK_TYPE;
            pcR.PC_TYPE = tcR.TC_TYPE;
            pcR.PC_HIGH_TYPE = tcR.TC_HIGH_TYPE;
            pcR.PC_Next_NO = tcR.TC_Next_NO;
            pcR.PC_BeginName = tcR.TC_BeginName;
            pcR.PC_TransName = tcR.TC_TransName;
            pcR.PC_EndName = tcR.TC_EndName;
            pcR.PC_IN_STOCK = tcR.TC_IN_STOCK;
            pcR.PC_OUT_STOCK = tcR.TC_OUT_STOCK;
            pcR.PC_Trans_STOCK = tcR.TC_Trans_STOCK;
            pcR.PC_INOUT_CARGO_NO = tcR.TC_INOUT_CARGO_NO;
            pcR.PC_RETURN_AddGood = tcR.TC_RETURN_AddGood;
            pcR.PC_PickDeli_CarNoFlag = tcR.TC_PickDeli_CarNoFlag;
            pcR.PC_OneTruckFlag = tcR.TC_OneTruckFlag;
            pcR.PC_PickCont_Flag = tcR.TC_PickCont_Flag;
            pcR.PC_PickContDesc = tcR.TC_PickContDesc;
            pcR.PC_Plan_StartDateTime = tcR.TC_Plan_StartDateTime;
            pcR.PC_Plan_ArriveDateTime = tcR.TC_Plan_ArriveDateTime;
            pcR.PC_OPT_Info = tcR.TC_OPT_Info;
            pcR.PC_PickAddrInfo = tcR.TC_PickAddrInfo;
            pcR.PC_Pick_Person = tcR.TC_Pick_Person;
            pcR.PC_Pick_Tel = tcR.TC_Pick_Tel;
            pcR.PC_DeliAddrInfo = tcR.TC_DeliAddrInfo;
            pcR.PC_Deli_Person = tcR.TC_Deli_Person;
            pcR.PC_Deli_Tel = tcR.TC_Deli_Tel;
            pcR.PC_HIGH_TYPE = tcR.TC_HIGH_TYPE;
            pcR.PC_PLAN_CarType = tcR.TC_PLAN_CARTYPE;
            pcR.PC_OneTruckFlag = tcR.TC_OneTruckFlag;
            pcR.PC_PickDeli_CarNoFlag = tcR.TC_PickDeli_CarNoFlag;
            pcR.PC_OPT_CODE = tcR.TC_OPT_CODE;
            pcR.PC_BussinType = tcR.TC_BussinType;
            pcR.Recorder = "System";
            pcR.RecordDate = DateTime.Now;
            pcR.Modifier = "";
            pcR.ModifyDate = DateTime.MaxValue;
        }
        /// <summary>
        /// Builds a plan row from the first dispatch header, adds it to the plan table and accepts
        /// it. TC_NO is left for the caller to set. Returns null for an empty set.
        /// </summary>
        private static DataSet_CustPlan_Lable.TB_CustPlan_TruckInfoRow transPcToTc(DataSet_CustPlan_Lable ds)
        {
            if (DBMethod.IsNullOrEmpty(ds)) return null;            
            var rowTc = DBMethod.DisposeRowDBNullValue<DataSet_CustPlan_Lable.TB_CustPlan_TruckInfoRow>(ds.TB_CustPlan_TruckInfo.NewRow());
            var rowPc = DBMethod.DisposeRowDBNullValue<DataSet_CustPlan_Lable.TB_TransTruckInfoRow>(ds.TB_TransTruckInfo.Rows[0]);
            rowTc.TC_Date = rowPc.PC_DATE;
            rowTc.TC_Long_Short = rowPc.PC_LONG_SHORT;
            rowTc.TC_OPT_TYPE = rowPc.PC_OPT_TYPE;
            rowTc.TC_TRUCK_TYPE = rowPc.PC_TRUCK_TYPE;
            rowTc.TC_TYPE = rowPc.PC_TYPE;
            rowTc.TC_HIGH_TYPE = rowPc.PC_HIGH_TYPE;
            rowTc.TC_Next_NO = rowPc.PC_Next_NO;
            rowTc.TC_BeginName = rowPc.PC_BeginName;
            rowTc.TC_TransName = rowPc.PC_TransName;
            rowTc.TC_EndName = rowPc.PC_EndName;
            rowTc.TC_IN_STOCK = rowPc.PC_IN_STOCK;
            rowTc.TC_OUT_STOCK = rowPc.PC_OUT_STOCK;
            rowTc.TC_Trans_STOCK = rowPc.PC_Trans_STOCK;
            rowTc.TC_INOUT_CARGO_NO = rowPc.PC_INOUT_CARGO_NO;
            rowTc.TC_RETURN_AddGood = rowPc.PC_RETURN_AddGood;
            rowTc.TC_PickDeli_CarNoFlag = rowPc.PC_PickDeli_CarNoFlag;
            rowTc.TC_OneTruckFlag = rowPc.PC_OneTruckFlag;
            rowTc.TC_PickCont_Flag = rowPc.PC_PickCont_Flag;
            rowTc.TC_PickContDesc = rowPc.PC_PickContDesc;
            rowTc.TC_Plan_StartDateTime = rowPc.PC_Plan_StartDateTime;
            rowTc.TC_Plan_ArriveDateTime = rowPc.PC_Plan_ArriveDateTime;
            rowTc.TC_OPT_Info = rowPc.PC_OPT_Info;
            rowTc.TC_PickAddrInfo = rowPc.PC_PickAddrInfo;
            rowTc.TC_Pick_Person = rowPc.PC_Pick_Person;
            rowTc.TC_Pick_Tel = rowPc.PC_Pick_Tel;
            rowTc.TC_DeliAddrInfo = rowPc.PC_DeliAddrInfo;
            rowTc.TC_Deli_Person = rowPc.PC_Deli_Person;
            rowTc.TC_Deli_Tel = rowPc.PC_Deli_Tel;
            rowTc.TC_HIGH_TYPE = rowPc.PC_HIGH_TYPE;
            rowTc.TC_PLAN_CARTYPE = rowPc.PC_PLAN_CarType;
            rowTc.TC_OneTruckFlag = rowPc.PC_OneTruckFlag;
            rowTc.TC_PickDeli_CarNoFlag = rowPc.PC_PickDeli_CarNoFlag;
            rowTc.TC_OPT_CODE = rowPc.PC_OPT_CODE;
            rowTc.TC_BussinType = rowPc.PC_BussinType;
            rowTc.Recorder = "System";
            rowTc.RecordDate = DateTime.Now;
            rowTc.Modifier = "";
            rowTc.ModifyDate = DateTime.MaxValue;
            ds.TB_CustPlan_TruckInfo.Rows.Add(rowTc);
            ds.TB_CustPlan_TruckInfo.AcceptChanges();
            return rowTc;
        }

        #endregion 
        #endregion


        #region 需要核对计费
        /// <summary>
        /// 更新费用
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        public static int UpdateFreesByEntity(DataSet ds)
        {
            DataSetTB_TransTruckInfo enty = new DataSetTB_TransTruckInfo();
            CommonClass.LoadDataSetFrmDS(enty, ds);
            if (DBMethod.IsNullOrEmpty(enty)) throw new Exception("DataSet is null.");

            DataRow rowM = enty.TB_TransTruckInfo.Rows[0];
            bool costMod = false;
            using (var conn = new SqlConnection(DbHelper.connectionString))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                var trans = conn.BeginTransaction();
                try
                {
                    SqlCommand cmd = new SqlCommand();
                    cmd.Connection = conn;
                    cmd.Transaction = trans;
                    cmd.CommandText = CommonClass.getUpdateQry(enty.TB_TransTruckInfo.Rows[0]);
                    cmd.ExecuteNonQuery();
                    string COST_Type = "0";
                    // When the caller names a type in ExtendedProperties, that type's rows are
                    // cleared first, even if no new rows of that type follow.
                    if (ds.ExtendedProperties.ContainsKey("COST_Type"))
                    {
                        cmd.CommandText = string.Format("DELETE dbo.TB_TransTruck_Cost WHERE PC_NO='{0}' AND COST_Type='{1}'"
                        , rowM["PC_NO"], ds.ExtendedProperties["COST_Type"]);
                        costMod = cmd.ExecuteNonQuery() > 0;
                    }
                  
                    foreach (DataRow row in enty.TB_TransTruck_Cost.Rows)
                    {
                        // A delete runs whenever the type differs from the previous row's, so rows
                        // must arrive grouped by type. For example, types 1,1,3 delete type 1 once
                        // and type 3 once. A later return to type 1 would delete the rows just
                        // inserted.
                        if (!row["COST_Type"].ToString().Equals(COST_Type))
                        {
                            cmd.CommandText = string.Format("DELETE dbo.TB_TransTruck_Cost WHERE PC_NO='{0}' AND COST_Type='{1}'"
                                , rowM["PC_NO"], row["COST_Type"]);
                            // Once any delete removed rows, costMod stays true and every following
                            // row is stamped as modified.
                            costMod = cmd.ExecuteNonQuery() > 0 | costMod;                          
                            COST_Type = row["COST_Type"].ToString();
                        }

                        row["PC_NO"] = rowM["PC_NO"];
                        if (costMod)
                        {
                            row["Modifier"] = row["Recorder"];
                            row["ModifyDate"] = DateTimeMethod.GetDate();
                        }
                        cmd.CommandText = CommonClass.getInsertQry(row);
                        cmd.ExecuteNonQuery();
                    }
                    cmd.CommandText = string.Format("EXEC dbo.P_ReCaculatePC_TOTAL_AMT_RMB @PC_NO = '{0}'", rowM["PC_NO"]);
                    cmd.ExecuteNonQuery();

                    trans.Commit();


                }
                catch (Exception er)
                {
                    trans.Rollback();
                    throw er;
                }
                finally
                {
                    conn.Close();
                }


            }

            return 1;
        }
        #endregion


        #region 录入改派车单操作
        /// <summary>
        /// Replaces the costs of every dispatch listed in V_InputDpData and rebuilds its
        /// other-charge summary, all in one transaction.
        /// </summary>
        public static ReturnValuesClass SaveInputDpData(DataSet ds)
        {
            if (DBMethod.IsNullOrEmpty(ds)) throw new Exception("DataSet is null.");
            ReturnValuesClass rvc;
            using (var conn = new SqlConnection(DbHelper.connectionString))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                var trans = conn.BeginTransaction();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = trans;
                try
                {
                  
                        // All old costs go before any insert, so rows for a dispatch listed twice
                        // are not deleted after being written.
                        DBMethod.DtForEach(ds.Tables["V_InputDpData"], r =>
                            {
                                cmd.CommandText = string.Format(@"DELETE dbo.TB_TransTruck_Cost WHERE PC_NO='{0}'
", r["PC_NO"]);
                                cmd.ExecuteNonQuery();
                            });
                        DBMethod.DtForEach(ds.Tables["TB_TransTruck_Cost"], r =>
                            {
                                cmd.CommandText = CommonClass.getInsertQry(r);
                                cmd.ExecuteNonQuery();

                            });

                        DBMethod.DtForEach(ds.Tables["V_InputDpData"], r =>
                            {
                                // The reason text concatenates "name:amount currency,remark;" for
                                // every cost row and is cut to 180 characters. PC_Oth_Amt sums
                                // only COST_Type '3', so a dispatch without such costs gets NULL
                                // from the LEFT JOIN.
                                cmd.CommandText = string.Format(@"DECLARE @rsn VARCHAR(MAX)
SELECT  @rsn = ( SELECT COST_Name + ':' + CONVERT(VARCHAR(20), COST_AMT)
                        + COST_CCY +','+COST_RMK+ ';'
                 FROM   dbo.TB_TransTruck_Cost
                 WHERE  PC_NO = '{0}'
               FOR
                 XML PATH('')
               )
UPDATE  t
SET     PC_Oth_Amt = cost.AMT ,
        PC_Oth_Reason = LEFT(@rsn, 180)
FROM    dbo.TB_TransTruckInfo t
        LEFT JOIN ( SELECT  PC_NO,SUM(COST_AMT) AMT
                    FROM    dbo.TB_TransTruck_Cost
                    WHERE   COST_Type = '3'
                    GROUP BY PC_NO
                  ) cost ON t.PC_NO = cost.PC_NO
WHERE   t.PC_NO = '{0}'
", r["PC_NO"]);
                                cmd.ExecuteNonQuery();
                            });


                    trans.Commit();
                    rvc = new ReturnValuesClass();
                }
                catch (Exception er)
                {
                    trans.Rollback();
                    rvc = new ReturnValuesClass(er.Message, false);
                }
                finally
                {
                    conn.Close();
                }


            }
            return rvc;
        }
        #endregion

        #region 更新柜号
        /// <summary>
        /// Updates only PC_ContNo from the first header row. It returns "OK" or the error message
        /// as a string instead of throwing.
        /// </summary>
        public static string SetContNo(DataSet ds)
        {
            DataSetTB_TransTruckInfo enty = new DataSetTB_TransTruckInfo();
            DBMethod.LoadDataSetFrmDS(enty, ds);
            if (DBMethod.IsNullOrEmpty(enty)) throw new Exception("DataSet is null.");
            string sql = CommonClass.getUpdateQry(enty.TB_TransTruckInfo.Rows[0], new[] { "PC_ContNo" });
            try
            {
                DbHelper.ExecuteSql(sql);
                return "OK";
            }
            catch (Exception er)
            {
                return er.Message;
            }

        }
        #endregion

        #region tools
        /// <summary>
        /// 仓库代码
        /// </summary>
        /// <param name="Stock"></param>
        /// <returns></returns>
        private static string SZ_SHwarehouse(string Stock)
        {
            return (Stock.Contains("SZWH") || Stock.Contains("SHWH"))?
                "'SHWH-上海软通仓','SZWH-苏州软通仓'":
                string.Format("'{0}'", Stock);
        }
        #endregion

        #region 邀請供應商

        /// <summary>
        /// Inserts the first TB_InvitTruckInfo row.
        /// </summary>
        public static ReturnValuesClass SaveVisiteModel(DataSet ds)
        {
            if (DBMethod.IsNullOrEmpty(ds)) return new ReturnValuesClass("ds is null.", false);
            return CommonClass.HelpExecSql(cmd =>
                {
                    cmd.CommandText = CommonClass.getInsertQry(ds.Tables["TB_InvitTruckInfo"].Rows[0]);
                    cmd.ExecuteNonQuery();
                });



        }
        /// <summary>
        /// Updates the first TB_InvitTruckInfo row.
        /// </summary>
        public static ReturnValuesClass UpdateVisiteModel(DataSet ds)
        {
            if (DBMethod.IsNullOrEmpty(ds)) return new ReturnValuesClass("ds is null.", false);
            return CommonClass.HelpExecSql(cmd =>
            {
                cmd.CommandText = CommonClass.getUpdateQry(ds.Tables["TB_InvitTruckInfo"].Rows[0]);
                cmd.ExecuteNonQuery();
            });
        }

        /// <summary>
        /// Sets the invitation to status '9' and all its quotes to Qstatus '0' in one batch.
        /// </summary>
        public static ReturnValuesClass VisitSetValidate(int id)
        {
            return CommonClass.HelpExecSql(cmd =>
            {
                cmd.CommandText = string.Format("UPDATE dbo.TB_InvitTruckInfo SET PC_STATUS='9' WHERE ID={0} UPDATE TB_InvitTruck_Quote SET Qstatus='0' WHERE InvitID={0}",
                    id);
                cmd.ExecuteNonQuery();
            }); 



        }
        /// <summary>
        /// Reopens an invitation: status '1' when it already has quotes, otherwise '0'.
        /// </summary>
        public static ReturnValuesClass VisitSetAlive(int id)
        {
            return CommonClass.HelpExecSql(cmd =>
            {
                //更新状态--无报价，派车状态
                cmd.CommandText =
                    string.Format(@"IF(EXISTS (SELECT TOP 1 1 FROM dbo.TB_InvitTruck_Quote  WHERE InvitID={0}))
UPDATE dbo.TB_InvitTruckInfo SET PC_STATUS='1' WHERE ID={0}
ELSE 
UPDATE dbo.TB_InvitTruckInfo SET PC_STATUS='0' WHERE ID={0}", id);
                cmd.ExecuteNonQuery();
            }); 



        }
        /// <summary>
        /// Refuses the delete once any quote exists. The count is taken before the delete's own
        /// command runs.
        /// </summary>
        public static ReturnValuesClass VisitDelete(int id)
        {
            //检查有无报价
            var cts= CommonClass.getQueryResultCount("TB_InvitTruck_Quote",string.Format(" AND InvitID={0}",id));
            if (cts > 0) return new ReturnValuesClass("供应商已提交报价，不能删除。", false);


            return CommonClass.HelpExecSql(cmd =>
            {
                cmd.CommandText =
                    string.Format(@" DELETE dbo.TB_InvitTruckInfo WHERE ID={0}", id);
                cmd.ExecuteNonQuery();
            }); 



        }
        /// <summary>
        /// Uses SQL parameters for both values rather than formatted text.
        /// </summary>
        public static ReturnValuesClass ChangeOperatTeam(string PC_NO,string team)
        {
            return CommonClass.HelpExecSql(cmd =>
            {
                cmd.CommandText = "UPDATE dbo.TB_TransTruckInfo SET PC_OperatTeam=@team WHERE PC_NO=@PC_NO";
                cmd.Parameters.AddWithValue("@PC_NO", PC_NO);
                cmd.Parameters.AddWithValue("@team", team);
                cmd.ExecuteNonQuery();
            }); 



        }
        #endregion
        #region  出仓
        /// <summary>
        /// Sets PC_STATUS to 'Y' on each listed plan line; no rows are deleted.
        /// </summary>
        public static ReturnValuesClass DeleteTcForOutStock(DataSet ds)
        {
            if (DBMethod.IsNullOrEmpty(ds))
                return new ReturnValuesClass("Parameter is null.", false);
            return CommonClass.HelpExecSql(cmd =>
                {
                    DBMethod.DtForEach(ds.Tables["TB_CustPlan_TruckDetail"], r =>
                        {
                            cmd.CommandText = string.Format(@"UPDATE dbo.TB_CustPlan_TruckDetail SET PC_STATUS='Y' WHERE TC_NO='{0}' AND TC_WB_NO='{1}'",r["TC_NO"],r["TC_WB_NO"]);
                            cmd.ExecuteNonQuery();
                        });
                });
        }

        #endregion

        /// <summary>
        /// 取得派车单审核状态
        /// </summary>
        /// <param name="PC_NO"></param>
        /// <returns></returns>
        public static DataSet AuditDispchingBooking(string PC_NO)
        {
            string sqlQry = string.Format(" AND BK_WB_NO IN (SELECT PC_WB_NO FROM dbo.TB_TransTruckDet WHERE PC_NO='{0}')", PC_NO);
            var dsBooking = dalCustBk.GetList(sqlQry);
            if (DBMethod.IsNullOrEmpty(dsBooking)) return null;
            var dsBookingDetail = Services.DAL.OrderBill.DAL_TB_CustBookingDetail.GetList(sqlQry);
            dsBooking.Merge(dsBookingDetail);

            DbHelper.ExecuteSql(string.Format("UPDATE dbo.TB_TransTruckInfo SET PC_STATUS='3' WHERE PC_NO='{0}'", PC_NO));
            
            return dsBooking;

        }



        /// <summary>
        /// Inserts the first header row outside any transaction, doing nothing for a null or empty
        /// table.
        /// </summary>
        public static void Add(DataSet ds)
        {
            if (ds == null || ds.Tables[TableName].Rows.Count < 1) return;
            DataRow dr = ds.Tables[TableName].Rows[0];
            DbHelper.ExecuteSql(CommonClass.getInsertQry(dr));
        }

        /// <summary>
        /// 删除一条数据
        /// </summary>
        public static bool Delete(string PC_NO)
        {
            using (SqlConnection conn = new SqlConnection(DbHelper.connectionString))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                var trans = conn.BeginTransaction();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = trans;
                try
                {
                    cmd.CommandText = DeleteQuery(PC_NO);
                    cmd.Parameters.AddWithValue("@PC_NO", PC_NO);
                    cmd.ExecuteNonQuery();
                     trans.Commit();
                }
                catch (Exception er)
                {
                    trans.Rollback();
                    throw er;
                }
            }
            return true;
        }
        /// <summary>
        /// 查询语句返回
        /// </summary>
        /// <param name="PC_NO"></param>
        /// <returns></returns>
        public static string DeleteQuery(string PC_NO)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from " + TableName);
            strSql.Append(" where PC_NO=@PC_NO");



            return strSql.ToString();
        }

        /// <summary>
        /// 派列入库返单金额和装入对象
        /// </summary>
        /// <param name="ds"></param>
        public static void InStock(DataSet ds)
        {
            if (DBMethod.IsNullOrEmpty(ds))
                throw new Exception("DataSet is null,SaveStartArrveTime");
            DbHelper.ExecuteSql(CommonClass.getUpdateQry(ds.Tables[TableName].Rows[0], new string[] { "PC_RETURN_AddGood", "PC_OUT_STOCK" }));
        }




        #region 轨迹查询
        /// <summary>
        /// 轨迹查询
        /// </summary>
        /// <param name="sqlQry"></param>
        /// <returns></returns>
        public static System.Data.DataSet GetListNoneTableName(string sqlQry)
        {
            return CommonClass.GetListNoneTableName(sqlQry);
        }
        #endregion

        /// <summary>
        /// Loads the header and its cost rows, the pair needed to edit charges.
        /// </summary>
        public static System.Data.DataSet GetModelFreeByKey(string PC_NO)
        {
            DataSetTB_TransTruckInfo dsRes = new DataSetTB_TransTruckInfo();
            dsRes.Merge(GetList(string.Format(" And PC_NO='{0}'", PC_NO)));
            dsRes.Merge(DAL_TB_TransTruck_Cost.GetList(string.Format(" And PC_NO='{0}'", PC_NO)));
            dsRes.AcceptChanges();
            return dsRes;


        }


    }
}
