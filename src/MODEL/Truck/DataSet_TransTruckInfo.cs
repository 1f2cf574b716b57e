using System.Data;

namespace Services.MODEL.Truck
{
    /// <summary>
    /// 派车单邀请供应商报价数据集（手写的强类型 DataSet）
    /// </summary>
    public class DataSet_TransTruckInfo : DataSet
    {
        public DataSet_TransTruckInfo()
        {
            DataSetName = "DataSet_TransTruckInfo";
            Tables.Add(new TypedTable<DataRow>("TB_InvitTruckInfo", "ID a,PC_NO s30,PC_STATUS s2,PC_ConfirmedID i", "ID"));
            Tables.Add(new TypedTable<DataRow>("TB_InvitTruck_Quote", "ID a,InvitID i,Qstatus s1", "ID"));
            Tables.Add(new TypedTable<DataRow>("TB_TransTruckInfo", TableColumns.TB_TransTruckInfo, "PC_NO"));
        }

        public TypedTable<DataRow> TB_TransTruckInfo { get { return (TypedTable<DataRow>)Tables["TB_TransTruckInfo"]; } }
        public TypedTable<DataRow> TB_InvitTruckInfo { get { return (TypedTable<DataRow>)Tables["TB_InvitTruckInfo"]; } }
        public TypedTable<DataRow> TB_InvitTruck_Quote { get { return (TypedTable<DataRow>)Tables["TB_InvitTruck_Quote"]; } }
    }
}
