/*
 * Typed DataSet holding carrier statement bills and the dispatch rows behind them. The constructor
 * builds both tables from column spec strings, and the properties below fetch them back by name
 * and cast them to their TypedTable types.
 */
using System.Data;
using Services.MODEL.Truck;

namespace Services.MODEL.Balance.Pay
{
    /// <summary>
    /// 承运商对账单数据集（手写的强类型 DataSet）
    /// </summary>
    public class DataSetTransTruckInfo_PayForFee : DataSet
    {
        public DataSetTransTruckInfo_PayForFee()
        {
            DataSetName = "DataSetTransTruckInfo_PayForFee";
            // Bill_Code is the key column. The typed row exposes only the string columns up to
            // TranOwner, so OtherDeductedFee, RecMoneyRemark and the audit fields have no property
            // on T_AttemBlanceBillRow.
            Tables.Add(new TypedTable<T_AttemBlanceBillRow>("T_AttemBlanceBill", @"Bill_Code s20,Bill_Year s4,Bill_Month s2,Bill_Type s20,
                Bill_BalanceCust s100,Bill_BalanceCustCode s20,FirstCarNumber s20,SecondCarNumber s20,TranOwner s50,OtherDeductedFee m,
                RecMoneyRemark s200,WayB_Audit s1,WayB_AuditingMan s30,WayB_AuditingDate d", "Bill_Code"));
            // Plain DataRow table with no key, whose spec entries give a type letter but no
            // length.
            Tables.Add(new TypedTable<DataRow>("V_TransTruckInfo_PayForFee",
                "PC_NO s,PC_VENCODE s,PC_VENNAME s,Vehicle_Manage_Type s,CarFirst s,CarSecond s,Veh_Owner_Name s", null));
        }

        /// <summary>
        /// The cast throws if a table of another type is stored under this name.
        /// </summary>
        public TypedTable<T_AttemBlanceBillRow> T_AttemBlanceBill { get { return (TypedTable<T_AttemBlanceBillRow>)Tables["T_AttemBlanceBill"]; } }
        public TypedTable<DataRow> V_TransTruckInfo_PayForFee { get { return (TypedTable<DataRow>)Tables["V_TransTruckInfo_PayForFee"]; } }

        public class T_AttemBlanceBillRow : TypedRow
        {
            internal T_AttemBlanceBillRow(DataRowBuilder rb) : base(rb) { }
            public string Bill_Code { get { return Get<string>(); } set { Set(value); } }
            public string Bill_Year { get { return Get<string>(); } set { Set(value); } }
            public string Bill_Month { get { return Get<string>(); } set { Set(value); } }
            public string Bill_Type { get { return Get<string>(); } set { Set(value); } }
            public string Bill_BalanceCust { get { return Get<string>(); } set { Set(value); } }
            public string Bill_BalanceCustCode { get { return Get<string>(); } set { Set(value); } }
            public string FirstCarNumber { get { return Get<string>(); } set { Set(value); } }
            public string SecondCarNumber { get { return Get<string>(); } set { Set(value); } }
            public string TranOwner { get { return Get<string>(); } set { Set(value); } }
        }
    }
}
