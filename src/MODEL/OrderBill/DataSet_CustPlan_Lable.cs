using System;
using System.Data;
using Services.MODEL.Truck;

namespace Services.MODEL.OrderBill
{
    /// <summary>
    /// 报价转计划数据集：派车单、订车单、运单、标签（手写的强类型 DataSet）
    /// </summary>
    public class DataSet_CustPlan_Lable : DataSet
    {
        public DataSet_CustPlan_Lable()
        {
            DataSetName = "DataSet_CustPlan_Lable";
            Tables.Add(new TypedTable<TB_TransTruckInfoRow>("TB_TransTruckInfo", TableColumns.TB_TransTruckInfo, "PC_NO"));
            Tables.Add(new TypedTable<TB_CustPlan_TruckInfoRow>("TB_CustPlan_TruckInfo", TableColumns.TB_CustPlan_TruckInfo, null));
            Tables.Add(new TypedTable<DataRow>("TB_CustBookingInfo", TableColumns.TB_CustBookingInfo, "BK_WB_NO"));
            Tables.Add(new TypedTable<DataRow>("TB_LabelList", TableColumns.TB_LabelList, "BK_CARGO_ID"));
        }

        public TypedTable<TB_TransTruckInfoRow> TB_TransTruckInfo { get { return (TypedTable<TB_TransTruckInfoRow>)Tables["TB_TransTruckInfo"]; } }
        public TypedTable<TB_CustPlan_TruckInfoRow> TB_CustPlan_TruckInfo { get { return (TypedTable<TB_CustPlan_TruckInfoRow>)Tables["TB_CustPlan_TruckInfo"]; } }
        public TypedTable<DataRow> TB_CustBookingInfo { get { return (TypedTable<DataRow>)Tables["TB_CustBookingInfo"]; } }

        public class TB_TransTruckInfoRow : TypedRow
        {
            internal TB_TransTruckInfoRow(DataRowBuilder rb) : base(rb) { }
            public string PC_NO { get { return Get<string>(); } set { Set(value); } }
            public DateTime PC_DATE { get { return Get<DateTime>(); } set { Set(value); } }
            public string PC_LONG_SHORT { get { return Get<string>(); } set { Set(value); } }
            public string PC_OPT_TYPE { get { return Get<string>(); } set { Set(value); } }
            public string PC_TRUCK_TYPE { get { return Get<string>(); } set { Set(value); } }
            public string PC_TYPE { get { return Get<string>(); } set { Set(value); } }
            public string PC_HIGH_TYPE { get { return Get<string>(); } set { Set(value); } }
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
            public DateTime PC_Plan_StartDateTime { get { return Get<DateTime>(); } set { Set(value); } }
            public DateTime PC_Plan_ArriveDateTime { get { return Get<DateTime>(); } set { Set(value); } }
            public string PC_OPT_Info { get { return Get<string>(); } set { Set(value); } }
            public string PC_PickAddrInfo { get { return Get<string>(); } set { Set(value); } }
            public string PC_Pick_Person { get { return Get<string>(); } set { Set(value); } }
            public string PC_Pick_Tel { get { return Get<string>(); } set { Set(value); } }
            public string PC_DeliAddrInfo { get { return Get<string>(); } set { Set(value); } }
            public string PC_Deli_Person { get { return Get<string>(); } set { Set(value); } }
            public string PC_Deli_Tel { get { return Get<string>(); } set { Set(value); } }
            public string PC_PLAN_CarType { get { return Get<string>(); } set { Set(value); } }
            public string PC_OPT_CODE { get { return Get<string>(); } set { Set(value); } }
            public string PC_BussinType { get { return Get<string>(); } set { Set(value); } }
            public string Recorder { get { return Get<string>(); } set { Set(value); } }
            public DateTime RecordDate { get { return Get<DateTime>(); } set { Set(value); } }
            public string Modifier { get { return Get<string>(); } set { Set(value); } }
            public DateTime ModifyDate { get { return Get<DateTime>(); } set { Set(value); } }
        }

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
            public DateTime TC_Plan_StartDateTime { get { return Get<DateTime>(); } set { Set(value); } }
            public DateTime TC_Plan_ArriveDateTime { get { return Get<DateTime>(); } set { Set(value); } }
            public string TC_OPT_Info { get { return Get<string>(); } set { Set(value); } }
            public string TC_PickAddrInfo { get { return Get<string>(); } set { Set(value); } }
            public string TC_Pick_Person { get { return Get<string>(); } set { Set(value); } }
            public string TC_Pick_Tel { get { return Get<string>(); } set { Set(value); } }
            public string TC_DeliAddrInfo { get { return Get<string>(); } set { Set(value); } }
            public string TC_Deli_Person { get { return Get<string>(); } set { Set(value); } }
            public string TC_Deli_Tel { get { return Get<string>(); } set { Set(value); } }
            public string TC_PLAN_CARTYPE { get { return Get<string>(); } set { Set(value); } }
            public string TC_OPT_CODE { get { return Get<string>(); } set { Set(value); } }
            public string TC_BussinType { get { return Get<string>(); } set { Set(value); } }
            public string Recorder { get { return Get<string>(); } set { Set(value); } }
            public DateTime RecordDate { get { return Get<DateTime>(); } set { Set(value); } }
            public string Modifier { get { return Get<string>(); } set { Set(value); } }
            public DateTime ModifyDate { get { return Get<DateTime>(); } set { Set(value); } }
        }
    }
}
