/*
 * Typed DataSet built around dispatch orders. It holds the header, its costs and detail lines,
 * booking orders and their waybill details, a booking-plus-detail view, labels, pallet cargo rows,
 * waybills and a summary table. The constructor registers every table by name, mostly through
 * TypedTable with a comma-separated column spec and a key column list. Each accessor below fetches
 * a table by that name and casts it to its registered type. Row classes give typed properties over
 * a subset of each table's columns, with property names matching the spec.
 */
using System;
using System.Data;

namespace Services.MODEL.Truck
{
    /// <summary>
    /// 派车单数据集（手写的强类型 DataSet）
    /// </summary>
    public class DataSetTB_TransTruckInfo : DataSet
    {
        /// <summary>
        /// Table names must be unique inside a DataSet, and the accessors depend on these exact
        /// names, so renaming a table here means renaming it in its accessor too.
        /// </summary>
        public DataSetTB_TransTruckInfo()
        {
            DataSetName = "DataSetTB_TransTruckInfo";
            // The column spec comes from TableColumns and is shared with DataSet_CustPlan_Lable,
            // so both DataSets build this table the same way; PC_NO is its key.
            Tables.Add(new TypedTable<TB_TransTruckInfoRow>("TB_TransTruckInfo", TableColumns.TB_TransTruckInfo, "PC_NO"));
            // Cost lines are keyed by RowID rather than by PC_NO, so one dispatch order can have
            // many cost rows; the amount, rate and RMB amount are the m columns.
            Tables.Add(new TypedTable<DataRow>("TB_TransTruck_Cost", @"RowID a,PC_NO s30,COST_CODE s20,COST_Name s20,COST_Type s2,
                COST_AMT m,COST_CCY s10,COST_Rate m,COST_AMT_RMB m,COST_RMK s200,COST_OPT_CODE s20,BK_STATUS s1,Recorder s30,
                RecordDate d,Modifier s30,ModifyDate d", "RowID"));
            // Detail lines carry PC_NO, TC_NO and PC_WB_NO alongside the goods quantities; RowID
            // is the key, so the same PC_NO can repeat.
            Tables.Add(new TypedTable<DataRow>("TB_TransTruckDet", @"RowID a,PC_NO s30,TC_NO s30,PC_WB_NO s30,PC_IN_STOCK s50,
                PC_ShipperName s100,PC_ConsigneeName s100,PC_BeginCity_Name s50,PC_DestCity_Name s50,PC_InvoiceNumber s200,
                PC_GoodsName s200,PC_PCS i,PC_PLT i,PC_CTN i,PC_QTY m,PC_QTY_UNIT s10,PC_VOL m,PC_VOL_WT m,PC_WT m,PC_NT m,
                PC_CHG_WT m,PC_Value m,PC_CCY_Code s10,BK_STATUS s1,Selected b", "RowID"));
            // Booking-order header with no key column given; its spec also comes from
            // TableColumns.
            Tables.Add(new TypedTable<TB_CustPlan_TruckInfoRow>("TB_CustPlan_TruckInfo", TableColumns.TB_CustPlan_TruckInfo, null));
            // The key list pairs TC_NO with TC_WB_NO, so a booking order may have one detail row
            // per waybill and TC_NO is not unique on its own. The TC_Bal_ columns sit beside the
            // TC_ quantity columns and use the same type letters.
            Tables.Add(new TypedTable<TB_CustPlan_TruckDetailRow>("TB_CustPlan_TruckDetail", @"TC_NO s30,TC_WB_NO s30,
                TC_WB_BusinessType s20,TC_WB_OptSel s50,TC_WB_BeginDate d,TC_WB_EndDate d,TC_ShipperName s100,TC_ConsigneeName s100,
                TC_BeginCity_Name s50,TC_DestCity_Name s50,TC_InvoiceNumber s200,TC_GoodsName s200,TC_WB_KRNO s50,TC_IN_STOCK s50,
                TC_OUT_STOCK s50,TC_PCS i,TC_PLT i,TC_CTN i,TC_QTY m,TC_QTY_UNIT s10,TC_VOL m,TC_VOL_WT m,TC_WT m,TC_NT m,
                TC_CHG_WT m,TC_Value m,TC_CCY_Code s10,TC_Bal_PCS i,TC_Bal_PLT i,TC_Bal_CTN i,TC_Bal_QTY m,TC_Bal_VOL m,
                TC_Bal_VOL_WT m,TC_Bal_WT m,TC_Bal_NT m,TC_Bal_CHG_WT m,TC_Bal_Value m,PC_STATUS s1,TC_CD_NO s30,TC_BK_NO s30,
                TC_BK_Status s10,TC_Cust_Rmk s500,TC_Old_WB_NO s30,Selected b,Classes i", "TC_NO,TC_WB_NO"));
            // Registered through its own subclass so that the V_TB_CustPlan_TruckInfo_AndDtl
            // accessor can cast to V_TB_CustPlan_TruckInfo_AndDtlDataTable.
            Tables.Add(new V_TB_CustPlan_TruckInfo_AndDtlDataTable());
            // Uses the same TableColumns spec and BK_CARGO_ID key as the label table in
            // DataSet_CustPlan_Lable.
            Tables.Add(new TypedTable<DataRow>("TB_LabelList", TableColumns.TB_LabelList, "BK_CARGO_ID"));
            // Rows tie a PC_NO to a BK_CARGO_ID and a BK_WB_NO, with stock codes and a
            // BK_New_CARGO_ID. RowID is the key, so the same cargo ID may repeat.
            Tables.Add(new TypedTable<DataRow>("TB_TruckForPlt", @"RowID a,PC_NO s30,BK_CARGO_ID s50,BK_WB_NO s30,BK_OUTSTOCK_CODE s50,
                BK_INSTOCK_CODE s50,BK_PACKFLAG s1,BK_New_CARGO_ID s50,BK_ACTION s1", "RowID"));
            // Waybill table keyed by BK_WB_NO, with its spec shared through TableColumns.
            Tables.Add(new TypedTable<DataRow>("TB_CustBookingInfo", TableColumns.TB_CustBookingInfo, "BK_WB_NO"));
            // GetOutStockList 的汇总结果，不是数据库表
            Tables.Add(new TypedTable<DataRow>("TV_DC_Summary", "TC_WB_BeginDate s,TC_DestCity_Name s,TC_OUT_STOCK s,TC_IN_STOCK s,TC_PCS i,TC_PLT i,TC_CTN i,TC_QTY m,TC_VOL m,TC_WT m,Classes i", null));
        }

        /// <summary>
        /// Each accessor looks its table up by name on every call and casts it; the cast throws if
        /// a different table type was registered under that name.
        /// </summary>
        public TypedTable<TB_TransTruckInfoRow> TB_TransTruckInfo { get { return (TypedTable<TB_TransTruckInfoRow>)Tables["TB_TransTruckInfo"]; } }
        public TypedTable<DataRow> TB_TransTruck_Cost { get { return (TypedTable<DataRow>)Tables["TB_TransTruck_Cost"]; } }
        public TypedTable<DataRow> TB_TransTruckDet { get { return (TypedTable<DataRow>)Tables["TB_TransTruckDet"]; } }
        public TypedTable<TB_CustPlan_TruckInfoRow> TB_CustPlan_TruckInfo { get { return (TypedTable<TB_CustPlan_TruckInfoRow>)Tables["TB_CustPlan_TruckInfo"]; } }
        public TypedTable<TB_CustPlan_TruckDetailRow> TB_CustPlan_TruckDetail { get { return (TypedTable<TB_CustPlan_TruckDetailRow>)Tables["TB_CustPlan_TruckDetail"]; } }
        /// <summary>
        /// The cast to the subclass holds because the constructor adds a
        /// V_TB_CustPlan_TruckInfo_AndDtlDataTable under this name.
        /// </summary>
        public V_TB_CustPlan_TruckInfo_AndDtlDataTable V_TB_CustPlan_TruckInfo_AndDtl { get { return (V_TB_CustPlan_TruckInfo_AndDtlDataTable)Tables["V_TB_CustPlan_TruckInfo_AndDtl"]; } }
        public TypedTable<DataRow> TB_LabelList { get { return (TypedTable<DataRow>)Tables["TB_LabelList"]; } }
        public TypedTable<DataRow> TB_TruckForPlt { get { return (TypedTable<DataRow>)Tables["TB_TruckForPlt"]; } }
        public TypedTable<DataRow> TB_CustBookingInfo { get { return (TypedTable<DataRow>)Tables["TB_CustBookingInfo"]; } }

        /// <summary>
        /// Named table subclass over TypedTable with a four-column spec and no key; it provides a
        /// typed factory for its rows.
        /// </summary>
        public class V_TB_CustPlan_TruckInfo_AndDtlDataTable : TypedTable<V_TB_CustPlan_TruckInfo_AndDtlRow>
        {
            public V_TB_CustPlan_TruckInfo_AndDtlDataTable()
                : base("V_TB_CustPlan_TruckInfo_AndDtl", "TC_NO s,TC_WB_NO s,TC_IN_STOCK s,Selected b", null) { }

            /// <summary>
            /// Casts the result of NewRow to the typed row, which holds only if the table builds
            /// rows of its type parameter. A DataTable's new row is not in Rows until it is added.
            /// </summary>
            public V_TB_CustPlan_TruckInfo_AndDtlRow NewV_TB_CustPlan_TruckInfo_AndDtlRow()
            {
                return (V_TB_CustPlan_TruckInfo_AndDtlRow)NewRow();
            }
        }

        /// <summary>
        /// Typed view of a dispatch-order header row. Codes and names are strings, plan and actual
        /// start and arrival times are DateTime, and PC_AMT is a decimal with PC_AMT_CCY beside it.
        /// DataSet_CustPlan_Lable derives its own row type from this class.
        /// </summary>
        public class TB_TransTruckInfoRow : TypedRow
        {
            /// <summary>
            /// A DataRowBuilder comes only from a DataTable, so these rows are created through
            /// their table and not with new by other code.
            /// </summary>
            internal TB_TransTruckInfoRow(DataRowBuilder rb) : base(rb) { }
            public string PC_NO { get { return Get<string>(); } set { Set(value); } }
            public DateTime PC_DATE { get { return Get<DateTime>(); } set { Set(value); } }
            public string PC_LONG_SHORT { get { return Get<string>(); } set { Set(value); } }
            public string PC_OPT_TYPE { get { return Get<string>(); } set { Set(value); } }
            public string PC_TRUCK_TYPE { get { return Get<string>(); } set { Set(value); } }
            public string PC_TYPE { get { return Get<string>(); } set { Set(value); } }
            public string PC_HIGH_TYPE { get { return Get<string>(); } set { Set(value); } }
            public string PC_STATUS { get { return Get<string>(); } set { Set(value); } }
            public string PC_BussinType { get { return Get<string>(); } set { Set(value); } }
            public string PC_Next_NO { get { return Get<string>(); } set { Set(value); } }
            public string PC_BeginName { get { return Get<string>(); } set { Set(value); } }
            public string PC_TransName { get { return Get<string>(); } set { Set(value); } }
            public string PC_EndName { get { return Get<string>(); } set { Set(value); } }
            public string PC_IN_STOCK { get { return Get<string>(); } set { Set(value); } }
            public string PC_OUT_STOCK { get { return Get<string>(); } set { Set(value); } }
            public string PC_Trans_STOCK { get { return Get<string>(); } set { Set(value); } }
            public string PC_INOUT_CARGO_NO { get { return Get<string>(); } set { Set(value); } }
            public string PC_RETURN_AddGood { get { return Get<string>(); } set { Set(value); } }
            public string PC_PickDeli_CarNoFlag { get { return Get<string>(); } set { Set(value); } }
            public string PC_OneTruckFlag { get { return Get<string>(); } set { Set(value); } }
            public string PC_PickCont_Flag { get { return Get<string>(); } set { Set(value); } }
            public string PC_PickContDesc { get { return Get<string>(); } set { Set(value); } }
            public string PC_OPT_Info { get { return Get<string>(); } set { Set(value); } }
            public string PC_PickAddrInfo { get { return Get<string>(); } set { Set(value); } }
            public string PC_Pick_Person { get { return Get<string>(); } set { Set(value); } }
            public string PC_Pick_Tel { get { return Get<string>(); } set { Set(value); } }
            public string PC_DeliAddrInfo { get { return Get<string>(); } set { Set(value); } }
            public string PC_Deli_Person { get { return Get<string>(); } set { Set(value); } }
            public string PC_Deli_Tel { get { return Get<string>(); } set { Set(value); } }
            public DateTime PC_Plan_StartDateTime { get { return Get<DateTime>(); } set { Set(value); } }
            public DateTime PC_Plan_ArriveDateTime { get { return Get<DateTime>(); } set { Set(value); } }
            public DateTime PC_StartDateTime { get { return Get<DateTime>(); } set { Set(value); } }
            public DateTime PC_ArriveDateTime { get { return Get<DateTime>(); } set { Set(value); } }
            public string PC_PLAN_CarType { get { return Get<string>(); } set { Set(value); } }
            public string PC_CARTYPE { get { return Get<string>(); } set { Set(value); } }
            public string PC_Pay_CarType { get { return Get<string>(); } set { Set(value); } }
            public string PC_CAR_SYS_CODE { get { return Get<string>(); } set { Set(value); } }
            public string PC_CAR_NO { get { return Get<string>(); } set { Set(value); } }
            public string PC_SJ_NAME { get { return Get<string>(); } set { Set(value); } }
            public string PC_SJ_PHONE { get { return Get<string>(); } set { Set(value); } }
            public string PC_VENCODE { get { return Get<string>(); } set { Set(value); } }
            public string PC_VENNAME { get { return Get<string>(); } set { Set(value); } }
            public string PC_PriceType { get { return Get<string>(); } set { Set(value); } }
            public decimal PC_AMT { get { return Get<decimal>(); } set { Set(value); } }
            public string PC_AMT_CCY { get { return Get<string>(); } set { Set(value); } }
            public string PC_TruckOperator { get { return Get<string>(); } set { Set(value); } }
            public DateTime PC_OperatDate { get { return Get<DateTime>(); } set { Set(value); } }
            public string PC_OPT_CODE { get { return Get<string>(); } set { Set(value); } }
            public string PC_RMK { get { return Get<string>(); } set { Set(value); } }
            public string Recorder { get { return Get<string>(); } set { Set(value); } }
            /// <summary>
            /// Recorder, RecordDate, Modifier and ModifyDate are exposed on this header row but not
            /// on the booking-order row below.
            /// </summary>
            public DateTime RecordDate { get { return Get<DateTime>(); } set { Set(value); } }
            public string Modifier { get { return Get<string>(); } set { Set(value); } }
            public DateTime ModifyDate { get { return Get<DateTime>(); } set { Set(value); } }
        }

        /// <summary>
        /// Booking-order header whose properties repeat the dispatch header's with a TC_ prefix,
        /// though a few differ in case, such as TC_Long_Short against PC_LONG_SHORT. It has no
        /// actual start and arrival times, no PC_AMT counterpart and no audit columns.
        /// </summary>
        public class TB_CustPlan_TruckInfoRow : TypedRow
        {
            internal TB_CustPlan_TruckInfoRow(DataRowBuilder rb) : base(rb) { }
            public string TC_NO { get { return Get<string>(); } set { Set(value); } }
            public DateTime TC_Date { get { return Get<DateTime>(); } set { Set(value); } }
            public string TC_Long_Short { get { return Get<string>(); } set { Set(value); } }
            public string TC_OPT_TYPE { get { return Get<string>(); } set { Set(value); } }
            public string TC_TRUCK_TYPE { get { return Get<string>(); } set { Set(value); } }
            public string TC_TYPE { get { return Get<string>(); } set { Set(value); } }
            public string TC_HIGH_TYPE { get { return Get<string>(); } set { Set(value); } }
            public string TC_BussinType { get { return Get<string>(); } set { Set(value); } }
            public string TC_Next_NO { get { return Get<string>(); } set { Set(value); } }
            public string TC_BeginName { get { return Get<string>(); } set { Set(value); } }
            public string TC_TransName { get { return Get<string>(); } set { Set(value); } }
            public string TC_EndName { get { return Get<string>(); } set { Set(value); } }
            public string TC_IN_STOCK { get { return Get<string>(); } set { Set(value); } }
            public string TC_OUT_STOCK { get { return Get<string>(); } set { Set(value); } }
            public string TC_Trans_STOCK { get { return Get<string>(); } set { Set(value); } }
            public string TC_INOUT_CARGO_NO { get { return Get<string>(); } set { Set(value); } }
            public string TC_RETURN_AddGood { get { return Get<string>(); } set { Set(value); } }
            public string TC_PickDeli_CarNoFlag { get { return Get<string>(); } set { Set(value); } }
            public string TC_OneTruckFlag { get { return Get<string>(); } set { Set(value); } }
            public string TC_PickCont_Flag { get { return Get<string>(); } set { Set(value); } }
            public string TC_PickContDesc { get { return Get<string>(); } set { Set(value); } }
            public string TC_OPT_Info { get { return Get<string>(); } set { Set(value); } }
            public string TC_PickAddrInfo { get { return Get<string>(); } set { Set(value); } }
            public string TC_Pick_Person { get { return Get<string>(); } set { Set(value); } }
            public string TC_Pick_Tel { get { return Get<string>(); } set { Set(value); } }
            public string TC_DeliAddrInfo { get { return Get<string>(); } set { Set(value); } }
            public string TC_Deli_Person { get { return Get<string>(); } set { Set(value); } }
            public string TC_Deli_Tel { get { return Get<string>(); } set { Set(value); } }
            public DateTime TC_Plan_StartDateTime { get { return Get<DateTime>(); } set { Set(value); } }
            public DateTime TC_Plan_ArriveDateTime { get { return Get<DateTime>(); } set { Set(value); } }
            /// <summary>
            /// Spelled TC_PLAN_CARTYPE here, against PC_PLAN_CarType on the dispatch row.
            /// </summary>
            public string TC_PLAN_CARTYPE { get { return Get<string>(); } set { Set(value); } }
            public string TC_OPT_CODE { get { return Get<string>(); } set { Set(value); } }
        }

        /// <summary>
        /// Gives typed access only to the key pair and the main quantities. The TC_Bal_ columns,
        /// Selected and Classes have no property and are read through the DataRow indexer by column
        /// name.
        /// </summary>
        public class TB_CustPlan_TruckDetailRow : TypedRow
        {
            internal TB_CustPlan_TruckDetailRow(DataRowBuilder rb) : base(rb) { }
            public string TC_NO { get { return Get<string>(); } set { Set(value); } }
            public string TC_WB_NO { get { return Get<string>(); } set { Set(value); } }
            public string TC_IN_STOCK { get { return Get<string>(); } set { Set(value); } }
            /// <summary>
            /// TC_PCS, TC_PLT and TC_CTN are i in the spec and are read as int; TC_VOL and TC_WT
            /// are m and are read as decimal.
            /// </summary>
            public int TC_PCS { get { return Get<int>(); } set { Set(value); } }
            public int TC_PLT { get { return Get<int>(); } set { Set(value); } }
            public int TC_CTN { get { return Get<int>(); } set { Set(value); } }
            public decimal TC_VOL { get { return Get<decimal>(); } set { Set(value); } }
            public decimal TC_WT { get { return Get<decimal>(); } set { Set(value); } }
        }

        /// <summary>
        /// Row for the view table; TC_IN_STOCK is in the table spec but has no property here, and
        /// Selected is its only bool column.
        /// </summary>
        public class V_TB_CustPlan_TruckInfo_AndDtlRow : TypedRow
        {
            internal V_TB_CustPlan_TruckInfo_AndDtlRow(DataRowBuilder rb) : base(rb) { }
            public string TC_NO { get { return Get<string>(); } set { Set(value); } }
            public string TC_WB_NO { get { return Get<string>(); } set { Set(value); } }
            /// <summary>
            /// Selected is a b column in the spec and is read as bool.
            /// </summary>
            public bool Selected { get { return Get<bool>(); } set { Set(value); } }
        }
    }
}
