using System;
using System.Data;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Services.MODEL.Truck
{
    /// <summary>
    /// 手写的强类型表（无设计器）：列由 "列名 类型" 列表生成。
    /// 类型：s长度 字符串（s 不限长），d DateTime，m decimal，i int，a int 自增（IDENTITY），b bool
    /// </summary>
    public class TypedTable<TRow> : TypedTableBase<TRow> where TRow : DataRow
    {
        private readonly string columns, keys;

        public TypedTable(string name, string columns, string keys)
        {
            TableName = name;
            this.columns = columns;
            this.keys = keys;
            foreach (string item in columns.Split(','))
            {
                string[] p = item.Trim().Split(' ');
                char k = p[1][0];
                DataColumn dc = Columns.Add(p[0], k == 's' ? typeof(string) : k == 'd' ? typeof(DateTime)
                    : k == 'm' ? typeof(decimal) : k == 'b' ? typeof(bool) : typeof(int));
                if (k == 's' && p[1].Length > 1) dc.MaxLength = int.Parse(p[1].Substring(1));
                if (k == 'a')
                {
                    dc.AutoIncrement = true;
                    dc.AutoIncrementSeed = -1;
                    dc.AutoIncrementStep = -1;
                }
            }
            if (!string.IsNullOrEmpty(keys)) PrimaryKey = Array.ConvertAll(keys.Split(','), c => Columns[c]);
        }

        protected override Type GetRowType()
        {
            return typeof(TRow);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return (DataRow)Activator.CreateInstance(typeof(TRow), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { builder }, null);
        }

        protected override DataTable CreateInstance()
        {
            return GetType() == typeof(TypedTable<TRow>) ? new TypedTable<TRow>(TableName, columns, keys) : (DataTable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>
    /// 强类型行的基类：属性名即列名，DBNull 读作默认值
    /// </summary>
    public class TypedRow : DataRow
    {
        protected internal TypedRow(DataRowBuilder rb) : base(rb) { }

        protected T Get<T>([CallerMemberName] string column = null)
        {
            object v = this[column];
            return v == DBNull.Value ? default(T) : (T)v;
        }

        protected void Set(object value, [CallerMemberName] string column = null)
        {
            this[column] = value;
        }
    }

    /// <summary>
    /// 几个数据集共用的表的列，与 db/schema.sql 一致
    /// </summary>
    internal static class TableColumns
    {
        public const string TB_TransTruckInfo = @"PC_NO s30,PC_DATE d,PC_LONG_SHORT s10,PC_OPT_TYPE s10,PC_TRUCK_TYPE s50,PC_TYPE s50,
            PC_HIGH_TYPE s50,PC_STATUS s2,PC_BussinType s20,PC_Next_NO s30,PC_Pick_NO s30,PC_BeginName s50,PC_TransName s50,
            PC_EndName s50,PC_IN_STOCK s50,PC_OUT_STOCK s50,PC_Trans_STOCK s50,PC_INOUT_CARGO_NO s50,PC_RETURN_AddGood s10,
            PC_PickDeli_CarNoFlag s10,PC_OneTruckFlag s10,PC_PickCont_Flag s10,PC_PickContDesc s500,PC_OPT_Info s500,
            PC_PickAddrInfo s500,PC_Pick_Person s50,PC_Pick_Tel s50,PC_DeliAddrInfo s500,PC_Deli_Person s50,PC_Deli_Tel s50,
            PC_Plan_StartDateTime d,PC_Plan_ArriveDateTime d,PC_StartDateTime d,PC_TransArriveDateTime d,PC_ArriveDateTime d,
            PC_PLAN_CarType s30,PC_CARTYPE s30,PC_Pay_CarType s30,PC_CAR_SYS_CODE s10,PC_CAR_NO s20,PC_ContNo s30,PC_SJ_NAME s30,
            PC_SJ_PHONE s30,PC_VENCODE s20,PC_VENNAME s100,PC_QuoteCode s30,PC_PriceType s20,PC_AMT m,PC_AMT_CCY s10,PC_AMT_RATE m,
            PC_AMT_RMB m,PC_Addi_Amt m,PC_Addi_Reason s200,PC_Unusual_Amt m,PC_Unusual_Reason s200,PC_Oth_Amt m,PC_Oth_Reason s200,
            PC_TOTAL_AMT_RMB m,PC_DriverLoan s10,PC_DriverLoan_Amt m,PC_DriverLoan_Reason s200,PC_OilCardFee m,PC_TruckOperator s30,
            PC_OperatDate d,PC_OperatTeam s30,PC_OPT_CODE s20,PC_RMK s500,AP_SIGN_STATUS s1,AP_SIGN_NAME s30,AP_SIGN_DATE d,
            AP_STATUS s1,AP_NO s20,AP_PERIOD s10,Recorder s30,RecordDate d,Modifier s30,ModifyDate d";

        public const string TB_CustPlan_TruckInfo = @"TC_NO s30,TC_Date d,TC_Long_Short s10,TC_OPT_TYPE s10,TC_TRUCK_TYPE s50,
            TC_TYPE s50,TC_HIGH_TYPE s50,TC_STATUS s1,TC_BussinType s20,TC_Next_NO s30,TC_BeginName s50,TC_TransName s50,
            TC_EndName s50,TC_IN_STOCK s50,TC_OUT_STOCK s50,TC_Trans_STOCK s50,TC_INOUT_CARGO_NO s50,TC_RETURN_AddGood s10,
            TC_PickDeli_CarNoFlag s10,TC_OneTruckFlag s10,TC_PickCont_Flag s10,TC_PickContDesc s500,TC_OPT_Info s500,
            TC_PickAddrInfo s500,TC_Pick_Person s50,TC_Pick_Tel s50,TC_DeliAddrInfo s500,TC_Deli_Person s50,TC_Deli_Tel s50,
            TC_Plan_StartDateTime d,TC_Plan_ArriveDateTime d,TC_PLAN_CARTYPE s30,TC_OPT_CODE s20,TC_PC_NO s30,TC_PC_CAR_NO s20,
            TC_PC_CAR_TYPE s30,Recorder s30,RecordDate d,Modifier s30,ModifyDate d";

        public const string TB_CustBookingInfo = @"BK_WB_NO s30,BK_BillCustCode s20,BK_BeginCity_Name s50,BK_EndCity_Name s50,
            BK_INSTOCK_CODE s50,BK_Pick_Flag s1,BK_Deli_Flag s1,BK_ToT_CHG_WT m,BK_RPT_TOTAL_VOL m,BK_RPT_TOTAL_VOL_WT m,BK_RPT_SPECList s";

        public const string TB_LabelList = "BK_CARGO_ID s50,BK_WB_NO s30,BK_Label_Status s1,Selected b";
    }
}
