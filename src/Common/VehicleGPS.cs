/*
 * Serves the newest GPS position of a vehicle as a JSON envelope and maintains the QunZhi tracking
 * windows that decide which positions may be shown. getGPS_Qunzhi first applies a per-plate rate
 * limit held in _QryStore. It then returns only a record whose time falls inside a non-deleted
 * window for that plate, or inside a window the plate is bound to, and counts the visit on that
 * record. The insert, update and soft-delete methods take JSON, check for date overlap where they
 * run a check, and write window rows together with their binding rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Services.MODEL;
using Services.MODEL.Models;
using System.Data;
using Services.PUBLIC;
using System.Reflection;

namespace Services.DAL.Common
{
    [ClassFirstLoad(true)]
    public class VehicleGPS
    {
        /// <summary>
        /// Maps a plate number to the time of its last accepted query. It is static and shared by
        /// all callers, with the dictionary itself used as the lock.
        /// </summary>
        private static Dictionary<String, DateTime> _QryStore = new Dictionary<String, DateTime>();

        /// <summary>
        /// 查询最新的车辆位置
        /// </summary>
        /// <param name="carNo">车牌号</param>
        /// <returns></returns>
        public static string getGPS_Qunzhi(string carNo)
        {
            ReturnValuesClass<GpsRecorder> rtnCl;
            
            #region 查询次数控制
            //一分钟没有查询的从库中清除掉
            lock (_QryStore)
            {
                // Pruning runs only when more than 1000 plates are stored, and then it drops those
                // not queried for over a minute. Younger entries stay, so the count can remain
                // above 1000.
                if (_QryStore.Count > 1000)
                {
                    Dictionary<String, DateTime>.KeyCollection qKeys = _QryStore.Keys;

                    // The keys are copied to a list first, because removing from the dictionary
                    // while enumerating its live key collection throws.
                    foreach (String qKey in new List<String>(qKeys))
                    {
                        DateTime qDt = DateTime.MinValue;
                        _QryStore.TryGetValue(qKey, out qDt);

                        if (qDt.AddMinutes(1) < DateTime.Now) _QryStore.Remove(qKey);
                    }
                }

                //被查询的车辆10秒钟之内不能再被查询
                if (!string.IsNullOrEmpty(carNo))
                {
                    //被查询过的
                    if (_QryStore.ContainsKey(carNo))
                    {
                        DateTime dt = DateTime.MinValue;
                        _QryStore.TryGetValue(carNo, out dt);

                        //已经被查询，10秒之内
                        if (dt.AddSeconds(10) > DateTime.Now)
                        {
                            rtnCl = new ReturnValuesClass<GpsRecorder>("同一车牌10秒钟之内只能查询一次。");
                            return JSonMethod.Serialize<ReturnValuesClass<GpsRecorder>>(rtnCl);
                        }
                        //10秒之外
                        else
                        {
                            _QryStore.Remove(carNo);
                            _QryStore.Add(carNo, DateTime.Now);
                        }
                    }
                    else
                    {
                        _QryStore.Add(carNo, DateTime.Now);
                    }
                }
            }
            #endregion

            try
            {
                // Null or empty plates skipped the rate limit above and are answered here.
                if (string.IsNullOrEmpty(carNo))
                {
                    rtnCl = new ReturnValuesClass<GpsRecorder>("参数为空。");
                }
                else
                {
                    //查询GPS陆基牌照和GPS牌照两个字段
                    DataSet ds = CommonClass.GetListNoneTableName(string.Format(@"SELECT TOP 1 ID,'{0}' CarNo,GPSTime GpsDateTime,Speed,Lat,Lon,PlaceName,RoadName
FROM   dbo.T_VehicleGPSRecorder
WHERE  ID IN (
    SELECT  TOP 1 rcd.ID
    FROM    dbo.T_VehicleGPSRecorder rcd
            INNER JOIN dbo.T_TransVehicle_Info inf ON rcd.Vehicle = inf.GpsCarNO OR rcd.Vehicle = inf.Landmass_Mark
            INNER JOIN dbo.TB_GpsRecorderForQunZhi qz ON qz.VehicleNo = inf.Landmass_Mark
    WHERE   1=1 AND ISNULL(qz.Rstate,'') <> 'D' AND rcd.GPSTime >= qz.BeginDate AND rcd.GPSTime <=qz.EndDate 
    AND (qz.VehicleNo = '{0}' OR qz.ID IN (SELECT ParentID FROM TB_GpsRecorderQunZhiBindings WHERE VehicleNo = '{0}'))
    ORDER BY rcd.GPSTime DESC
		)", SqlText(carNo)));

                    if (DBMethod.IsNullOrEmpty(ds))
                    {
                        rtnCl = new ReturnValuesClass<GpsRecorder>(string.Format("未查到相关GPS记录。"));
                    }
                    else
                    {
                        // Rows[0][0] is the ID, because it is the first selected column, and the
                        // record's visit count and time are bumped before the row is mapped.
                        new CommonClass().execsql(string.Format("UPDATE dbo.T_VehicleGPSRecorder SET VisitTms=ISNULL(VisitTms,0) +1,VisitDateTime=GETDATE() WHERE ID={0}", ds.Tables[0].Rows[0][0]));

                        // Columns are matched to GpsRecorder properties by name, so PlaceName,
                        // RoadName and ID have no matching property and are dropped.
                        GpsRecorder gr = LoadModeValue<GpsRecorder>(ds.Tables[0].Rows[0]);

                        rtnCl = new ReturnValuesClass<GpsRecorder>(1, gr);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the visit update, yields this generic message,
                // and the exception itself is not logged.
                rtnCl = new ReturnValuesClass<GpsRecorder>("软通系统发生了内部错误，有需要请与软通IT联系");
            }

            return JSonMethod.Serialize<ReturnValuesClass<GpsRecorder>>(rtnCl);
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' literal; for example a'b
        /// becomes a''b, and null stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Sets every public property of a new T whose name is a column of the row and whose value
        /// isn't DBNull. A Nullable&lt;DateTime&gt; property goes through ToString and
        /// Convert.ToDateTime, because Convert.ChangeType can't target a Nullable type. Every other
        /// type uses ChangeType, for example a decimal column into an int property.
        /// </summary>
        internal static T LoadModeValue<T>(DataRow row) where T : new()
        {
            T modle = new T();
            Type typeModel = typeof(T);
            PropertyInfo[] pArr = typeModel.GetProperties();
            foreach (PropertyInfo pi in pArr)
            {
                if (row.Table.Columns.Contains(pi.Name))
                    if (row[pi.Name] != null && row[pi.Name] != DBNull.Value)
                    {
                        if (pi.PropertyType == typeof(Nullable<DateTime>))
                        {
                            pi.SetValue(modle, Convert.ToDateTime(row[pi.Name].ToString()), null);
                        }
                        else
                        {
                            pi.SetValue(modle, Convert.ChangeType(row[pi.Name], pi.PropertyType), null);
                        }
                    }
            }
            return modle;
        }

        #region aboutQZ...
        /// <summary>
        /// Rejects a window that overlaps a non-deleted one for the same vehicle, meaning an
        /// existing BeginDate before the new EndDate and an existing EndDate after the new
        /// BeginDate. For example, with an existing window from the 1st to the 10th, a new
        /// 10th–15th window is accepted because touching ends don't overlap, while a new 5th–12th
        /// window is refused.
        /// </summary>
        public static ReturnValuesClass InsertTB_GpsRecorderForQunZhi(string modelStr)
        {
            Mdl_GpsRecorderForQunZhi model = JSonMethod.Deserialize<Mdl_GpsRecorderForQunZhi>(modelStr);
            object ochk = CommonClass.getSingleValueFrmSqlQry(
                string.Format(@"SELECT TOP 1 ID FROM dbo.TB_GpsRecorderForQunZhi WHERE VehicleNo='{0}' AND ISNULL(Rstate,'')<>'D' AND BeginDate<'{2}' AND EndDate >'{1}' ",
                SqlText(model.VehicleNo), model.BeginDate, model.EndDate));
            if (StringMethod.IsNotNullAndEmpty(ochk)) return new ReturnValuesClass("日期重复。", false);

            return CommonClass.HelpExecSql(cmd =>
            {
                // SELECT @@IDENTITY returns the new window's ID, which becomes the ParentID of
                // every binding row. If the scalar isn't an integer, TryParse leaves id at 0.
                cmd.CommandText = CommonClass.getMdlInsertQry(model) + " SELECT @@IDENTITY";
                object rtn = cmd.ExecuteScalar();
                int id = -1;
                int.TryParse(rtn.ToString(), out id);
                if (model.mdl_Bindings != null)
                model.mdl_Bindings.ForEach(m =>
                {
                    m.ParentID = id;
                    cmd.CommandText = CommonClass.getMdlInsertQry(m);
                    cmd.ExecuteNonQuery();
                });
            });
        }

        public static ReturnValuesClass InsertTB_GpsRecorderForQunZhi_Batch(string modelStr)
        {
            // No overlap check runs here, so each window is inserted in list order and its
            // bindings get that window's own new ID.
            List<Mdl_GpsRecorderForQunZhi> modelL = JSonMethod.Deserialize<List<Mdl_GpsRecorderForQunZhi>>(modelStr);

            return CommonClass.HelpExecSql(cmd =>
            {
                modelL.ForEach(model =>
                {
                    cmd.CommandText = CommonClass.getMdlInsertQry(model) + " SELECT @@IDENTITY";
                    object rtn = cmd.ExecuteScalar();
                    int id = -1;
                    int.TryParse(rtn.ToString(), out id);
                    if (model.mdl_Bindings != null)
                    model.mdl_Bindings.ForEach(m =>
                    {
                        m.ParentID = id;
                        cmd.CommandText = CommonClass.getMdlInsertQry(m);
                        cmd.ExecuteNonQuery();
                    });
                });
            });
        }

        public static ReturnValuesClass UpdateTB_GpsRecorderForQunZhi(string modelStr)
        {
            // This is the same overlap test as the insert, except that ID<>{3} stops the window
            // being updated from matching itself.
            Mdl_GpsRecorderForQunZhi model = JSonMethod.Deserialize<Mdl_GpsRecorderForQunZhi>(modelStr);
            object ochk = CommonClass.getSingleValueFrmSqlQry(
                string.Format(@"SELECT TOP 1 ID FROM dbo.TB_GpsRecorderForQunZhi WHERE VehicleNo='{0}' AND ID<>{3} AND ISNULL(Rstate,'')<>'D' AND BeginDate<'{2}' AND EndDate >'{1}' ",
                SqlText(model.VehicleNo), model.BeginDate, model.EndDate, model.ID));
            if (StringMethod.IsNotNullAndEmpty(ochk)) return new ReturnValuesClass("日期重复。", false);

            return CommonClass.HelpExecSql(cmd =>
            {
                cmd.CommandText = CommonClass.getMdlUpdateQry(model);
                cmd.ExecuteNonQuery();
                // Bindings are replaced wholesale: all existing ones are deleted and the model's
                // list is reinserted, so a null mdl_Bindings leaves the window with none.
                cmd.CommandText = string.Format("DELETE TB_GpsRecorderQunZhiBindings WHERE ParentID={0}", model.ID);
                cmd.ExecuteNonQuery();
                if (model.mdl_Bindings != null)
                model.mdl_Bindings.ForEach(m =>
                {
                    m.ParentID = model.ID;
                    cmd.CommandText = CommonClass.getMdlInsertQry(m);
                    cmd.ExecuteNonQuery();
                });
            });
        }

        public static ReturnValuesClass DeleteTB_GpsRecorderForQunZhi(string modelStr)
        {
            Mdl_GpsRecorderForQunZhi model = JSonMethod.Deserialize<Mdl_GpsRecorderForQunZhi>(modelStr);

            // Soft delete: setting Rstate to 'D' hides the window from the overlap checks and the
            // GPS query, while its binding rows remain. Only ID and Modifier are read from the
            // model.
            return CommonClass.HelpExecSql(cmd =>
            {
                cmd.CommandText = string.Format("UPDATE dbo.TB_GpsRecorderForQunZhi SET Rstate='D',Modifier='{1}',ModifyDate=GETDATE() WHERE ID={0}",
                    model.ID, SqlText(model.Modifier));
                cmd.ExecuteNonQuery();
            });
        }
        #endregion
    }
    /// <summary>
    /// Envelope serialized to JSON: either isOK 0 with errMsg set and rtnVl at its default, or isOK
    /// 1 with an empty errMsg and the value.
    /// </summary>
    [Serializable]
    public class ReturnValuesClass<T>
    {
        public int isOK { get; set; }
        public string errMsg { get; set; }
        public T rtnVl { get; set; }

        public ReturnValuesClass(string _errMsg)
        {
            isOK = 0;
            errMsg = _errMsg;
            rtnVl = default(T);
        }

        /// <summary>
        /// isOK is set to 1 whatever value _isOK is passed.
        /// </summary>
        public ReturnValuesClass(int _isOK, T t)
        {
            isOK = 1;
            errMsg = "";
            rtnVl = t;
        }
    }
    /// <summary>
    /// Property names must match the column aliases in the GPS query, since LoadModeValue maps by
    /// name.
    /// </summary>
    [Serializable]
    class GpsRecorder
    {
        public String CarNo { get; set; }
        public DateTime GpsDateTime { get; set; }
        public int Speed { get; set; }
        public Decimal Lat { get; set; }
        public Decimal Lon { get; set; }
    }
}
