/*
 * Typed DataSet for turning a quote into a plan: dispatch orders, booking orders, waybills and
 * labels. Its row classes derive from those of DataSetTB_TransTruckInfo, so code written against
 * those rows also works here. The table specs come from TableColumns, which that DataSet also
 * uses.
 */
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
            // No key is given, unlike the PC_NO key of the dispatch table.
            Tables.Add(new TypedTable<TB_CustPlan_TruckInfoRow>("TB_CustPlan_TruckInfo", TableColumns.TB_CustPlan_TruckInfo, null));
            Tables.Add(new TypedTable<DataRow>("TB_CustBookingInfo", TableColumns.TB_CustBookingInfo, "BK_WB_NO"));
            Tables.Add(new TypedTable<DataRow>("TB_LabelList", TableColumns.TB_LabelList, "BK_CARGO_ID"));
        }

        public TypedTable<TB_TransTruckInfoRow> TB_TransTruckInfo { get { return (TypedTable<TB_TransTruckInfoRow>)Tables["TB_TransTruckInfo"]; } }
        public TypedTable<TB_CustPlan_TruckInfoRow> TB_CustPlan_TruckInfo { get { return (TypedTable<TB_CustPlan_TruckInfoRow>)Tables["TB_CustPlan_TruckInfo"]; } }
        public TypedTable<DataRow> TB_CustBookingInfo { get { return (TypedTable<DataRow>)Tables["TB_CustBookingInfo"]; } }

        /// <summary>
        /// Adds no members, but gives this DataSet's dispatch table a row type distinct from the
        /// base one.
        /// </summary>
        public class TB_TransTruckInfoRow : DataSetTB_TransTruckInfo.TB_TransTruckInfoRow
        {
            internal TB_TransTruckInfoRow(DataRowBuilder rb) : base(rb) { }
        }

        /// <summary>
        /// Adds Recorder, RecordDate, Modifier and ModifyDate, which the base
        /// TB_CustPlan_TruckInfoRow does not expose.
        /// </summary>
        public class TB_CustPlan_TruckInfoRow : DataSetTB_TransTruckInfo.TB_CustPlan_TruckInfoRow
        {
            internal TB_CustPlan_TruckInfoRow(DataRowBuilder rb) : base(rb) { }
            public string Recorder { get { return Get<string>(); } set { Set(value); } }
            public DateTime RecordDate { get { return Get<DateTime>(); } set { Set(value); } }
            public string Modifier { get { return Get<string>(); } set { Set(value); } }
            public DateTime ModifyDate { get { return Get<DateTime>(); } set { Set(value); } }
        }
    }
}
