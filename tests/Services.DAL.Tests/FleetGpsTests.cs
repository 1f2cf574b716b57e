/*
 * Tests DAL_OwnerVehicleManage's fuel, repair and insurance records and VehicleGPS's tracking
 * windows and GPS lookup. Records go in as one-row DataSets built by Row, shaped like those the
 * service layer sends, or as JSON strings built by Win. Results are read back with direct SQL
 * through StandIn.One. Whether a row carries a primary key decides if an update is accepted. Date
 * rules are checked by showing which saves are refused with which message and that refused saves
 * leave the tables unchanged. The last test seeds GPS points and shows which one getGPS_Qunzhi
 * returns and how it counts visits.
 */
using System;
using System.Data;
using DBUtility;
using Services.DAL.Common;
using Services.DAL.Truck;
using Xunit;
using static Services.DAL.Tests.StandIn;

namespace Services.DAL.Tests
{
    [Collection("db")]
    public class FleetGpsTests
    {
        public FleetGpsTests(StandIn db) { db.Use("FleetGpsTests"); }

        // a one-row DataSet as the service layer sends it, with primary key pk unless null
        static DataSet Row(string table, string pk, string columns, params object[] values)
        {
            DataSet ds = Table(new DataSet(), table, columns, values);
            // Updates locate the row through this key; passing null builds the keyless row that
            // the update path refuses with 表没有设主键.
            if (pk != null) ds.Tables[0].PrimaryKey = new[] { ds.Tables[0].Columns[pk] };
            return ds;
        }

        /// <summary>
        /// One gives null when no row matches (as the last assert of the first test relies on), and
        /// Convert.ToInt32 turns null into 0.
        /// </summary>
        static int Int(string sql) { return Convert.ToInt32(One(sql)); }

        [Fact]
        public void OilAndRepairRecords_SaveUpdateDelete()
        {
            // No key on insert: the database assigns RowID, which is read back by plate below.
            Assert.True(DAL_OwnerVehicleManage.SaveTB_transVehicleOil(Row("TB_transVehicleOil", null, "Landmass_Mark,AddOil_Date,Oil_Num,Oil_Money,Oil_CurrencyType",
                "沪A12345", new DateTime(2024, 6, 10), 200m, 1500m, "RMB")).IsOK);
            int oil = Int("SELECT RowID FROM TB_transVehicleOil WHERE Landmass_Mark=N'沪A12345'");
            Assert.True(DAL_OwnerVehicleManage.UpdateTB_transVehicleOil(Row("TB_transVehicleOil", "RowID", "RowID,Oil_Money", oil, 1600m)).IsOK);
            // Finds the row by Oil_Num and currency rather than RowID, so it also shows the other
            // columns kept their saved values.
            Assert.Equal(1600m, One("SELECT Oil_Money FROM TB_transVehicleOil WHERE Oil_Num=200 AND Oil_CurrencyType='RMB'"));

            Assert.True(DAL_OwnerVehicleManage.SaveTB_transVehicleRepair(Row("TB_transVehicleRepair", null, "Landmass_Mark,Repair_Date,Repair_Item,Repair_Money",
                "沪A12345", new DateTime(2024, 6, 11), "换轮胎", 800m)).IsOK);
            int rep = Int("SELECT RowID FROM TB_transVehicleRepair WHERE Landmass_Mark=N'沪A12345'");
            Assert.True(DAL_OwnerVehicleManage.UpdateTB_transVehicleRepair(Row("TB_transVehicleRepair", "RowID", "RowID,Repair_Item", rep, "刹车片")).IsOK);
            Assert.Equal("刹车片", One("SELECT Repair_Item FROM TB_transVehicleRepair WHERE RowID=" + rep));

            // an update without a primary key is refused
            Assert.Contains("表没有设主键", DAL_OwnerVehicleManage.UpdateTB_transVehicleOil(Row("TB_transVehicleOil", null, "RowID,Oil_Money", oil, 1m)).Message);

            Assert.True(DAL_OwnerVehicleManage.DeleteTB_transVehicleOil(oil).IsOK);
            Assert.True(DAL_OwnerVehicleManage.DeleteTB_transVehicleRepair(rep).IsOK);
            // The UNION ALL returns no row, and so null, only when both deletes removed their
            // records.
            Assert.Null(One("SELECT RowID FROM TB_transVehicleOil UNION ALL SELECT RowID FROM TB_transVehicleRepair"));
        }

        static DataSet Policy(int rowId, DateTime start, DateTime end)
        {
            // Every policy has the same plate, part and type, so the date checks compare all of
            // them with one another.
            return Row("TB_TransVehicleInsurance", "RowID", "RowID,Landmass_Mark,Vehicle_Part,Insurance_Type,InsuranceStartDate,InsuranceEndDate",
                rowId, "沪A12345", "车头", "交强险", start, end);
        }

        [Fact]
        public void InsurancePolicies_RefuseWrongOrOverlappingDates_AuditAndReAudit()
        {
            // Policy 1 covers 2024 and policy 2 runs from 2025-01-01 to 2025-12-31; they touch but
            // do not overlap, so both saves pass.
            DateTime jan = new DateTime(2024, 1, 1), dec = new DateTime(2024, 12, 31);
            Assert.True(DAL_OwnerVehicleManage.SaveTB_TransVehicleInsurance(Policy(0, jan, dec)).IsOK);
            int id = Int("SELECT RowID FROM TB_TransVehicleInsurance");
            Assert.True(DAL_OwnerVehicleManage.SaveTB_TransVehicleInsurance(Policy(0, dec.AddDays(1), dec.AddYears(1))).IsOK);

            // All four calls run before the loop starts; each must fail with the same message.
            foreach (var refused in new[] {
                DAL_OwnerVehicleManage.SaveTB_TransVehicleInsurance(Policy(0, jan, dec)),                   // same period again
                DAL_OwnerVehicleManage.SaveTB_TransVehicleInsurance(Policy(0, dec.AddYears(2), dec.AddYears(2))), // start = end
                DAL_OwnerVehicleManage.UpdateTB_TransVehicleInsurance(Policy(id, dec, jan)),                // start > end
                DAL_OwnerVehicleManage.UpdateTB_TransVehicleInsurance(Policy(id, jan, dec.AddDays(5))) })   // overlaps the next policy
            {
                Assert.False(refused.IsOK);
                Assert.Equal("保险日期填写错误。", refused.Message);
            }
            // Still two rows: none of the refused saves wrote anything.
            Assert.Equal(2, Int("SELECT COUNT(*) FROM TB_TransVehicleInsurance"));

            // Moving policy 1's start to Feb 1 passes, because its own stored dates are not
            // counted as an overlap.
            Assert.True(DAL_OwnerVehicleManage.UpdateTB_TransVehicleInsurance(Policy(id, jan.AddMonths(1), dec)).IsOK);
            Assert.Equal(jan.AddMonths(1), One("SELECT InsuranceStartDate FROM TB_TransVehicleInsurance WHERE RowID=" + id));

            Assert.True(DAL_OwnerVehicleManage.AuditTB_TransVehicleInsurance(id, "auditor").IsOK);
            // The AuditDate IS NOT NULL filter checks that audit also stamps the date along with
            // status Y and the auditor.
            Assert.Equal("Y|auditor", One("SELECT Audit_Status+'|'+Auditor FROM TB_TransVehicleInsurance WHERE AuditDate IS NOT NULL AND RowID=" + id));
            Assert.True(DAL_OwnerVehicleManage.ReAuditTB_TransVehicleInsurance(id, "boss").IsOK);
            // Re-audit sets status N and overwrites Auditor with the re-auditor's name.
            Assert.Equal("N|boss", One("SELECT Audit_Status+'|'+Auditor FROM TB_TransVehicleInsurance WHERE RowID=" + id));

            Assert.True(DAL_OwnerVehicleManage.DeleteTB_TransVehicleInsurance(id).IsOK);
            // Only the deleted policy is gone; the 2025 policy remains.
            Assert.Equal(1, Int("SELECT COUNT(*) FROM TB_TransVehicleInsurance"));
        }

        // the JSON of Mdl_GpsRecorderForQunZhi with one bound plate
        static string Win(string vehicle, string bound, int id = 0, string end = "2024-06-30")
        {
            // The window runs from 2024-06-01 00:00:00 to end plus 23:59:59. An id of 0 serves
            // inserts; updates pass the stored ID.
            return "{\"ID\":" + id + ",\"VehicleNo\":\"" + vehicle + "\",\"BeginDate\":\"2024-06-01 00:00:00\",\"EndDate\":\"" + end
                + " 23:59:59\",\"Modifier\":\"tester\",\"mdl_Bindings\":[{\"VehicleNo\":\"" + bound + "\"}]}";
        }

        [Fact]
        public void TrackingWindows_InsertBatchUpdateDelete_RefuseOverlap()
        {
            // The window row and its binding rows are linked by ParentID, as the next query shows.
            Assert.True(VehicleGPS.InsertTB_GpsRecorderForQunZhi(Win("沪B10001", "粤Z1001港")).IsOK);
            int id = Int("SELECT ID FROM TB_GpsRecorderForQunZhi WHERE VehicleNo=N'沪B10001'");
            Assert.Equal("粤Z1001港", One("SELECT VehicleNo FROM TB_GpsRecorderQunZhiBindings WHERE ParentID=" + id));

            // A second window for the same vehicle and dates is refused even though it binds
            // another plate.
            Assert.Equal("日期重复。", VehicleGPS.InsertTB_GpsRecorderForQunZhi(Win("沪B10001", "粤Z1002港")).Message);

            // The batch takes a JSON array and stores each window with its binding.
            Assert.True(VehicleGPS.InsertTB_GpsRecorderForQunZhi_Batch("[" + Win("沪B10002", "粤Z1003港") + "," + Win("沪B10003", "粤Z1004港") + "]").IsOK);
            Assert.Equal(2, Int("SELECT COUNT(*) FROM TB_GpsRecorderForQunZhi g JOIN TB_GpsRecorderQunZhiBindings b ON b.ParentID=g.ID AND g.VehicleNo LIKE N'沪B1000%' AND g.ID<>" + id));

            // moving the second window onto the first vehicle's dates overlaps; its own dates do not
            int id2 = Int("SELECT ID FROM TB_GpsRecorderForQunZhi WHERE VehicleNo=N'沪B10002'");
            // Moving window id2 onto 沪B10001 would overlap window id, so the update is refused.
            Assert.Equal("日期重复。", VehicleGPS.UpdateTB_GpsRecorderForQunZhi(Win("沪B10001", "x", id2)).Message);
            // Window id keeps its own vehicle, and its end date moves to July 15.
            Assert.True(VehicleGPS.UpdateTB_GpsRecorderForQunZhi(Win("沪B10001", "粤Z1009港", id, "2024-07-15")).IsOK);
            Assert.Equal(new DateTime(2024, 7, 15, 23, 59, 59), One("SELECT EndDate FROM TB_GpsRecorderForQunZhi WHERE ID=" + id));
            // HAVING COUNT(*)=1 yields null unless exactly one binding remains, so the update
            // replaced the old binding instead of adding a second.
            Assert.Equal("粤Z1009港", One("SELECT MAX(VehicleNo) FROM TB_GpsRecorderQunZhiBindings WHERE ParentID=" + id + " HAVING COUNT(*)=1"));

            Assert.True(VehicleGPS.DeleteTB_GpsRecorderForQunZhi("{\"ID\":" + id + ",\"Modifier\":\"boss\"}").IsOK);
            // The delete is soft: the row stays with Rstate D, the modifier and a ModifyDate.
            Assert.Equal("D|boss", One("SELECT Rstate+'|'+Modifier FROM TB_GpsRecorderForQunZhi WHERE ModifyDate IS NOT NULL AND ID=" + id));
            // After the soft delete the same dates are free again, so windows marked D are left
            // out of the overlap check.
            Assert.True(VehicleGPS.InsertTB_GpsRecorderForQunZhi(Win("沪B10001", "粤Z1002港")).IsOK);
        }

        [Fact]
        public void LatestGpsPosition_InsideTheWindow_ByPlateOrBinding()
        {
            // The 06-10 point is stored under the GPS device number that T_TransVehicle_Info links
            // to the plate, the 06-12 point under the plate itself, and the 07-05 point lies
            // outside the June window.
            DbHelper.ExecuteSql(@"INSERT INTO T_TransVehicle_Info (Landmass_Mark, GpsCarNO) VALUES (N'沪A12345', 'GPS12345')
INSERT INTO T_VehicleGPSRecorder (Vehicle, GPSTime, Speed, Lat, Lon, PlaceName) VALUES
 ('GPS12345', '2024-06-10 08:00:00', 40, 31.1, 121.1, N'上海'), (N'沪A12345', '2024-06-12 09:30:00', 60, 31.23, 121.47, N'上海'),
 (N'沪A12345', '2024-07-05 10:00:00', 80, 30.5, 120.5, N'杭州')");
            Assert.True(VehicleGPS.InsertTB_GpsRecorderForQunZhi(Win("沪A12345", "粤Z1234港")).IsOK);

            // The expected reply is the 06-12 09:30 point, the latest one inside the window. {0}
            // is replaced with the queried plate.
            const string hit = "{\"isOK\":1,\"errMsg\":\"\",\"rtnVl\":{\"CarNo\":\"{0}\",\"GpsDateTime\":\"2024-06-12T09:30:00\",\"Speed\":60,\"Lat\":31.230000,\"Lon\":121.470000}}";
            Assert.Equal(hit.Replace("{0}", "沪A12345"), VehicleGPS.getGPS_Qunzhi("沪A12345"));
            // A successful query stamps VisitDateTime and adds one to VisitTms on the returned
            // point.
            Assert.Equal(1, One("SELECT VisitTms FROM T_VehicleGPSRecorder WHERE VisitDateTime IS NOT NULL AND Speed=60"));
            // The bound plate finds the same point, and the reply echoes the bound plate as CarNo.
            Assert.Equal(hit.Replace("{0}", "粤Z1234港"), VehicleGPS.getGPS_Qunzhi("粤Z1234港"));  // a plate bound to the window
            Assert.Equal(2, One("SELECT VisitTms FROM T_VehicleGPSRecorder WHERE Speed=60"));

            Assert.Equal("{\"isOK\":0,\"errMsg\":\"参数为空。\",\"rtnVl\":null}", VehicleGPS.getGPS_Qunzhi(""));
            // Querying 沪A12345 again right away is refused with the 10-second limit message.
            Assert.Contains("同一车牌10秒钟之内只能查询一次。", VehicleGPS.getGPS_Qunzhi("沪A12345"));
            // A plate with no window and no points gets the not-found message.
            Assert.Contains("未查到相关GPS记录。", VehicleGPS.getGPS_Qunzhi("沪C99999"));
        }
    }
}
