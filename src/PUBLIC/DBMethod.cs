using System;
using System.Collections.Generic;
using System.Data;
using Services.DAL;
using Services.DAL.Common;

namespace Services.PUBLIC
{
    /// <summary>
    /// DataSet、DataTable、DataRow 的辅助方法，可按静态方法或扩展方法调用
    /// </summary>
    public static class DBMethod
    {
        /// <summary>
        /// 为 false 时 ds.Tables[0] 至少有一行
        /// </summary>
        public static bool IsNullOrEmpty(this DataSet ds)
        {
            return null == ds || ds.Tables.Count < 1 || ds.Tables[0].Rows.Count < 1;
        }

        public static void DtForEach(this DataTable dt, Action<DataRow> action)
        {
            if (null == dt) return;
            foreach (DataRow dr in dt.Rows)
            {
                action(dr);
            }
        }

        public static T LoadDataSetFrmDS<T>(this T t, DataSet ds) where T : DataSet
        {
            return CommonClass.LoadDataSetFrmDS(t, ds);
        }

        /// <summary>
        /// 把 ds 的第一个表（无表名查询的 table0）按列名载入 t 中名为 tableName 的表（值转成该表的列类型，表中没有的列不载入）
        /// </summary>
        public static T LoadDataSetFrmDS<T>(this T t, DataSet ds, string tableName) where T : DataSet, new()
        {
            ds.Tables[0].TableName = tableName;
            CommonClass.LoadDataRowFrmDS(t, ds);
            return t;
        }

        public static T LoadDataRowFrmDS<T>(this T t, DataSet ds) where T : DataSet, new()
        {
            CommonClass.LoadDataRowFrmDS(t, ds);
            return t;
        }

        public static T LoadModeValue<T>(DataRow dr) where T : new()
        {
            return VehicleGPS.LoadModeValue<T>(dr);
        }

        public static List<T> LoadModeValue<T>(DataTable dt) where T : new()
        {
            List<T> list = new List<T>();
            foreach (DataRow dr in dt.Rows)
            {
                list.Add(LoadModeValue<T>(dr));
            }
            return list;
        }

        /// <summary>
        /// 表中现有的行都标为选中（Selected 列）
        /// </summary>
        public static void SetSelected(DataTable dt)
        {
            foreach (DataRow dr in dt.Rows)
            {
                dr["Selected"] = true;
            }
        }

        public static T DisposeRowDBNullValue<T>(DataRow dr) where T : DataRow
        {
            return (T)CommonClass.disposeRowDBNullValue(dr);
        }

        public static DataRow disposeRowDBNullValue(DataRow dr)
        {
            return CommonClass.disposeRowDBNullValue(dr);
        }
    }
}
