/*
 * Saves, updates and deletes a vehicle's fuel, repair and insurance records, and runs the
 * insurance audit and re-audit procedures. Each public method builds a lambda that sets the SQL
 * text on a supplied SqlCommand and executes it. CommonClass.HelpExecSql runs that lambda and
 * supplies the ReturnValuesClass result. Deletes and audits bind parameters; inserts and updates
 * take their SQL from CommonClass.getInsertQry/getUpdateQry, built from the first row of the named
 * table. Insurance saves first check that the dates make sense and do not overlap an existing
 * policy, and return a failure result without touching the table when either check fails.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using Services.PUBLIC;
using DBUtility;
using Services.MODEL;//Please add references

namespace Services.DAL.Truck
{
	/// <summary>
	/// 数据访问类:DAL_OwnerVehicleManage
	/// </summary>
     [ClassFirstLoad(true)]
	public class DAL_OwnerVehicleManage
	{

        /// <summary>
        /// Turns any value into text for a quoted SQL literal by doubling single quotes, so O'Neil
        /// becomes O''Neil; null and DBNull both become an empty string.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Renders a number with invariant culture so 12.5 always prints as "12.5" and never
        /// "12,5"; null gives 0, while DBNull or non-numeric text throws instead of producing SQL.
        /// </summary>
        private static string SqlNumber(object value)
        {
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// Deletes one fuel record by RowID; a null rowID is sent as DBNull, which matches no row,
        /// so nothing is removed.
        /// </summary>
        public static ReturnValuesClass DeleteTB_transVehicleOil(object rowID)
        {
            System.Action<SqlCommand> Proc = (cmd) =>
                                                 {
                                                     cmd.CommandText =
                                                         "DELETE TB_transVehicleOil WHERE RowID=@RowID";
                                                     // Cleared first because HelpExecSql supplies the
                                                     // command, and leftover parameters from earlier use
                                                     // would make the second @RowID add fail.
                                                     cmd.Parameters.Clear();
                                                     cmd.Parameters.AddWithValue("@RowID", rowID ?? DBNull.Value);
                                                     cmd.ExecuteNonQuery();
                                                 };

            return CommonClass.HelpExecSql(Proc);


        }


        /// <summary>
        /// Inserts only the first row of the TB_transVehicleOil table; further rows in the DataSet
        /// are ignored, and a missing table or empty table throws inside the lambda.
        /// </summary>
        public static ReturnValuesClass SaveTB_transVehicleOil(DataSet ds)
        {
            //保存解析
            System.Action<SqlCommand> Proc = (cmd) =>
                                                 {
                                                     cmd.CommandText =
                                          CommonClass.getInsertQry(ds.Tables["TB_transVehicleOil"].Rows[0]);
                                                     cmd.ExecuteNonQuery();
                                                 };
            return CommonClass.HelpExecSql(Proc);


        }


        /// <summary>
        /// Updates the fuel record from the first row of TB_transVehicleOil, using whatever key
        /// getUpdateQry derives from that row.
        /// </summary>
        public static ReturnValuesClass UpdateTB_transVehicleOil(DataSet ds)
        {

            //更新解析
            //更新车辆加油记录

            System.Action<SqlCommand> Proc = (cmd) =>
                                                 {
                                                     cmd.CommandText =
                                                         CommonClass.getUpdateQry(
                                                             ds.Tables["TB_transVehicleOil"].Rows[0]);
                                                     cmd.ExecuteNonQuery();
                                                 };

            return CommonClass.HelpExecSql(Proc);


        }



        /// <summary>
        /// Deletes one repair record by RowID, following the same pattern as the fuel delete.
        /// </summary>
        public static ReturnValuesClass DeleteTB_transVehicleRepair(object rowID)
        {

            //删除维修记录
            System.Action<SqlCommand> Proc = (cmd) =>
                                                 {
                                                     cmd.CommandText =
                                                         "DELETE TB_transVehicleRepair WHERE RowID=@RowID";
                                                     cmd.Parameters.Clear();
                                                     cmd.Parameters.AddWithValue("@RowID", rowID ?? DBNull.Value);
                                                     cmd.ExecuteNonQuery();
                                                 };

            return CommonClass.HelpExecSql(Proc);
        }




        /// <summary>
        /// Inserts the first row of TB_transVehicleRepair; other rows are not saved.
        /// </summary>
        public static ReturnValuesClass SaveTB_transVehicleRepair(DataSet ds)
        {

            System.Action<SqlCommand> Proc = (cmd) =>
                                                 {
                                                     cmd.CommandText = CommonClass.getInsertQry(
                                                ds.Tables["TB_transVehicleRepair"].Rows[0]);
                                                     cmd.ExecuteNonQuery();
                                                 };

            return CommonClass.HelpExecSql(Proc);

        }






        /// <summary>
        /// Updates the repair record described by the first row of TB_transVehicleRepair.
        /// </summary>
        public static ReturnValuesClass UpdateTB_transVehicleRepair(DataSet ds)
        {

            //更新上法
            //更新车辆维修记录

            System.Action<SqlCommand> Proc = (cmd) =>
                                                 {
                                                     cmd.CommandText =
                                                         CommonClass.getUpdateQry(
                                                             ds.Tables["TB_transVehicleRepair"].Rows[0]);
                                                     cmd.ExecuteNonQuery();
                                                 };
            return CommonClass.HelpExecSql(Proc);

        }



        /// <summary>
        /// Deletes one insurance record by RowID; no audit state is checked here.
        /// </summary>
        public static ReturnValuesClass DeleteTB_TransVehicleInsurance(object rowID)
        {
            System.Action<SqlCommand> Proc = (cmd) =>
                                                 {
                                                     cmd.CommandText =
                                                         "DELETE TB_TransVehicleInsurance WHERE RowID=@RowID";
                                                     cmd.Parameters.Clear();
                                                     cmd.Parameters.AddWithValue("@RowID", rowID ?? DBNull.Value);
                                                     cmd.ExecuteNonQuery();
                                                 };

            return CommonClass.HelpExecSql(Proc);
        }




        /// <summary>
        /// Validates, then inserts, one insurance policy taken from the first row of
        /// TB_TransVehicleInsurance.
        /// </summary>
        public static ReturnValuesClass SaveTB_TransVehicleInsurance(DataSet ds)
        {
            DataRow r = ds.Tables["TB_TransVehicleInsurance"].Rows[0];
            // A new policy must end strictly after it starts; equal start and end dates are
            // rejected. Unparseable or empty dates throw rather than return a failure result.
            if (DateTime.Parse(r["InsuranceStartDate"].ToString()) >= DateTime.Parse(r["InsuranceEndDate"].ToString()))
            {
                return new ReturnValuesClass("保险日期填写错误。", false);

            }

            // Looks for another policy with the same Landmass_Mark, Vehicle_Part and
            // Insurance_Type whose range touches the new one. Ends are inclusive: an existing
            // policy covering day 10 to day 20 blocks a new one from day 20 to day 30, because 20
            // >= 20 and 10 <= 30. The format indexes are out of order, so {3} is Insurance_Type
            // and {4} is Vehicle_Part.
            var obj =
                CommonClass.getSingleValueFrmSqlQry(
                    string.Format(
@"SELECT TOP 1 InsuranceStartDate FROM dbo.TB_TransVehicleInsurance WHERE Landmass_Mark='{0}' AND Vehicle_Part='{4}' AND Insurance_Type='{3}' AND InsuranceEndDate>='{1}' AND InsuranceStartDate<='{2}'"
                        , EscapeSql(r["Landmass_Mark"]), EscapeSql(r["InsuranceStartDate"]), EscapeSql(r["InsuranceEndDate"]), EscapeSql(r["Insurance_Type"]), EscapeSql(r["Vehicle_Part"])));

            // Any value returned means an overlapping policy exists, and the insert is refused
            // with the same message as a bad date range.
            if (StringMethod.IsNotNullAndEmpty(obj))
            {
                return new ReturnValuesClass("保险日期填写错误。", false);


            }


            // Reached only when both checks pass; the insert reuses the validated row r.
            System.Action<SqlCommand> Proc = (cmd) =>
                                                 {
                                                     cmd.CommandText = CommonClass.getInsertQry(r);
                                                     cmd.ExecuteNonQuery();
                                                 };

            return CommonClass.HelpExecSql(Proc);

        }


        public static ReturnValuesClass UpdateTB_TransVehicleInsurance(DataSet ds)
        {
            DataRow r = ds.Tables["TB_TransVehicleInsurance"].Rows[0];
            // Unlike the insert, this uses a strict greater-than, so an updated policy may start
            // and end on the same date.
            if (DateTime.Parse(r["InsuranceStartDate"].ToString()) > DateTime.Parse(r["InsuranceEndDate"].ToString()))
            {
                return new ReturnValuesClass("保险日期填写错误。",false);
 
            }


            // Same overlap test as the insert, except that RowID <> {3} leaves out the record
            // being edited so it cannot clash with itself. RowID goes through SqlNumber because it
            // is compared unquoted.
            var obj =
               CommonClass.getSingleValueFrmSqlQry(
                   string.Format(
@"SELECT TOP 1 InsuranceStartDate FROM dbo.TB_TransVehicleInsurance WHERE Landmass_Mark='{0}' AND Vehicle_Part='{5}'  AND Insurance_Type='{4}' AND RowID <>{3} AND InsuranceEndDate>='{1}' AND InsuranceStartDate<='{2}'"
                       , EscapeSql(r["Landmass_Mark"]), EscapeSql(r["InsuranceStartDate"]), EscapeSql(r["InsuranceEndDate"]), SqlNumber(r["RowID"]), EscapeSql(r["Insurance_Type"]), EscapeSql(r["Vehicle_Part"])));

            if (StringMethod.IsNotNullAndEmpty(obj))
            {
                return new ReturnValuesClass("保险日期填写错误。",false);
 

            }


            System.Action<SqlCommand> Proc = (cmd) =>
                                                 {
                                                     cmd.CommandText = CommonClass.getUpdateQry(r);
                                                     cmd.ExecuteNonQuery();
                                                 };

            return CommonClass.HelpExecSql(Proc);

        }





        /// <summary>
        /// Delegates auditing entirely to P_TransVehicleInsuranceAudit, passing the record id and
        /// the user name. A null user name becomes an empty string, not DBNull.
        /// </summary>
        public static ReturnValuesClass AuditTB_TransVehicleInsurance(object RowId, object UserName)
        {
            System.Action<SqlCommand> Proc = (cmd) =>
                                                 {
                                                     cmd.CommandText =
@"EXEC dbo.P_TransVehicleInsuranceAudit @rowID=@rowID,@userName=@userName";
                                                     cmd.Parameters.Clear();
                                                     cmd.Parameters.AddWithValue("@rowID", RowId ?? DBNull.Value);
                                                     cmd.Parameters.AddWithValue("@userName", Convert.ToString(UserName));
                                                     cmd.ExecuteNonQuery();
                                                 };

            return CommonClass.HelpExecSql(Proc);

        }


        /// <summary>
        /// Counterpart that calls P_TransVehicleInsuranceReAudit with the same two parameters; any
        /// state rules live in that procedure.
        /// </summary>
        public static ReturnValuesClass ReAuditTB_TransVehicleInsurance(object RowId, object UserName)
        {
            System.Action<SqlCommand> Proc = (cmd) =>
                                                 {
                                                     cmd.CommandText =
@"EXEC dbo.P_TransVehicleInsuranceReAudit @rowID=@rowID,@userName=@userName";
                                                     cmd.Parameters.Clear();
                                                     cmd.Parameters.AddWithValue("@rowID", RowId ?? DBNull.Value);
                                                     cmd.Parameters.AddWithValue("@userName", Convert.ToString(UserName));
                                                     cmd.ExecuteNonQuery();
                                                 };

            return CommonClass.HelpExecSql(Proc);
        }


    }
}
