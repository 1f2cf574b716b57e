/*
 * Builds and runs SQL Server statements, mostly as literal SQL text assembled from DataRows, model
 * objects and strings, with single quotes doubled by escapeSqlValue. Number generators read and
 * advance a per-type counter row in TB_SysInNum, either inside the caller's SqlTransaction or in
 * one they open and commit themselves. INSERT, UPDATE and DELETE builders turn DataRow cells or
 * BaseModel properties into value literals through getFieldValueByDataRow or getColumnValue. The
 * model-based builders first load the table's column list from the system catalogs and cache it in
 * _tbDict. Static query helpers go through DbHelper, while instances wrap a SQLHelper (DALL) for
 * stored procedures, bulk import and paging. HelpExecSql runs a delegate on one fresh transaction
 * and commits or rolls back around it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using Services.PUBLIC;
using System.Reflection;
using DBUtility;
using Services.MODEL;
using System.Configuration;

namespace Services.DAL
{
    /// <summary>
    /// Static helpers need no instance and share _configs and _tbDict across all callers; the
    /// instance members work through DALL and DBOperation.
    /// </summary>
    public class CommonClass
    {
        public static readonly string _websvsConnPasswd = "PLACEHOLDER_PASSWORD";

        /// <summary>
        /// Lazily filled copy of all appSettings entries, built on the first read of configs and
        /// never refreshed afterwards.
        /// </summary>
        private static Dictionary<string, string> _configs = null;
        /// <summary>
        /// Column metadata cache for the model-based builders, keyed by table name plus "_" plus
        /// the long date string at load time; getTblData compares only the part before the last
        /// underscore.
        /// </summary>
        private static ConcurrentDictionary<string, List<TableDataModel>> _tbDict = new ConcurrentDictionary<string, List<TableDataModel>>();
        /// <summary>
        /// Reads the TB_SysInNum row for DH_TYPE, writes the advanced counter back and formats it,
        /// all on sqlTrans, so the read and the write commit or roll back with the caller's work.
        /// Types 2826 and WB_B10 start from a fixed 8-digit base and never reset; every other type
        /// restarts at 1 when the stored yyMM differs from the current month.
        /// </summary>
        public static string GetSeqNoWithTrans(SqlTransaction sqlTrans, string DH_TYPE)
        {
            SqlConnection conn = sqlTrans.Connection;
            // The transaction's connection is normally already open; it is reopened only if it was
            // found closed.
            if (conn.State != ConnectionState.Open) conn.Open();

            SqlCommand cmd01 = new SqlCommand();
            cmd01.Connection = conn;
            cmd01.Transaction = sqlTrans;
            try
            {
                // This WHERE clause is reused by the SELECT and appended to the UPDATE, so both
                // touch only this type's row.
                string stemp = " WHERE NUM_TYPE = '" + escapeSqlValue(DH_TYPE) + "'";
                string NUM_START = "1";
                if (DH_TYPE.Equals("2826"))     //运单号
                {
                    // The 8-digit base matters: the branch for these two types below accepts only
                    // 8-character results, so the first 2826 number comes out as "1000-1000".
                    NUM_START = "10001000";
                }
                else if (DH_TYPE.Equals("WB_B10"))      //WBOX运单号
                {
                    NUM_START = "90001000";
                }

                DataSet ds;
                // The adapter only wraps cmd01 to fill ds; cmd01 stays bound to the transaction
                // and is reused below for the write.
                using (SqlDataAdapter data = new SqlDataAdapter())
                {
                    cmd01.CommandText = "SELECT * FROM TB_SysInNum " + stemp;
                    data.SelectCommand = cmd01;

                    ds = new DataSet();
                    data.Fill(ds, "table");
                }

                string sql = "UPDATE dbo.TB_SysInNum SET NUM_START='{0}' ,NUM_DATE='{1}',NUM_MD_DATE=GETDATE()";
                // An existing row means update; no row means this is the first number for the
                // type, and a row is inserted holding NUM_START unchanged.
                if (ds.Tables[0].Rows.Count > 0)  //update
                {
                    // For ordinary types, a stored NUM_DATE from another month resets the counter
                    // to "1"; 2826 and WB_B10 always take the increment branch whatever the month.
                    if (!(DH_TYPE.Equals("2826") || DH_TYPE.Equals("WB_B10")) && ds.Tables[0].Rows[0]["NUM_DATE"].ToString() != DateTime.Now.ToString("yyMM"))     //运单号不以年月来判断是否需要将序列归1
                    {
                        sql = string.Format(sql, NUM_START, DateTime.Now.ToString("yyMM")) + stemp;
                    }
                    else
                    {
                        // Example: a stored NUM_START of "10001005" becomes 10001006, so a 2826
                        // request returns "1000-1006".
                        int si = Convert.ToInt32(ds.Tables[0].Rows[0]["NUM_START"].ToString()) + 1;

                        // NUM_START now holds the incremented value, used both in the UPDATE and
                        // in the returned number.
                        NUM_START = si + "";
                        sql = string.Format(sql, NUM_START, DateTime.Now.ToString("yyMM")) + stemp;
                    }
                }
                else //insert
                {
                    // DH_TYPE is written as both NUM_TYPE and NUM_DESC, which is why {0} appears
                    // twice.
                    sql = @"INSERT INTO dbo.TB_SysInNum ( NUM_TYPE,NUM_DESC,NUM_START,NUM_DATE,NUM_MD_DATE )
	VALUES ( '{0}', '{0}','{1}', '{2}',GETDATE() )";
                    sql = String.Format(sql, escapeSqlValue(DH_TYPE), NUM_START, DateTime.Now.ToString("yyMM"));
                }

                cmd01.CommandText = sql;
                // The write happens before formatting, so an exception thrown below leaves the
                // update pending in sqlTrans; the owner of the transaction has to roll it back, as
                // GetSeqNoWithoutTrans does.
                cmd01.ExecuteNonQuery();

                //对于运单号特殊处理
                if (DH_TYPE.Equals("2826") || DH_TYPE.Equals("WB_B10"))
                {
                    // Once the counter passes 99999999 it has 9 digits, e.g. "100000000", and the
                    // method throws instead of returning.
                    if (NUM_START.Length == 8)
                    {
                        // A dash is inserted after the fourth digit: "90001000" becomes
                        // "9000-1000".
                        return NUM_START.Insert(4, "-");
                    }
                    else
                        throw new Exception("取运单号发生错误：" + NUM_START);
                }
                else
                {
                    // Three-character types return type + yyMMdd + counter padded to 3 digits;
                    // counter 8 gives the type, yyMMdd, then "008". The counter itself still
                    // resets only by month.
                    if (DH_TYPE.Length == 3)
                    {
                        return DH_TYPE + DateTime.Now.ToString("yyMMdd") + (NUM_START.Length > 2 ? NUM_START : NUM_START.PadLeft(3, '0'));
                    }

                    // All other types return yyMM followed by the counter padded to 5 digits, so
                    // counter 42 gives yyMM then "00042"; a 6-digit counter such as 123456 is kept
                    // whole.
                    return DateTime.Now.ToString("yyMM") + (NUM_START.Length > 4 ? NUM_START : NUM_START.PadLeft(5, '0'));
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Same read-advance-write cycle on the TB_SysInNum row whose NUM_TYPE is opComCd, except
        /// that the counter restarts at 1 whenever the stored NUM_DATE is not today's yyMMdd. The
        /// result is opComCd + yyMMdd + counter padded to 3 digits; the fifth call on one day
        /// returns opComCd, yyMMdd, then "005".
        /// </summary>
        public static string GetTcPcSeqNoWithTrans(SqlTransaction sqlTrans, string opComCd)
        {
            SqlConnection conn = sqlTrans.Connection;
            if (conn.State != ConnectionState.Open) conn.Open();

            SqlCommand cmd01 = new SqlCommand();
            cmd01.Connection = conn;
            cmd01.Transaction = sqlTrans;
            try
            {
                string stemp = " WHERE NUM_TYPE = '" + escapeSqlValue(opComCd) + "'";
                string NUM_START = "1";

                DataSet ds;
                using (SqlDataAdapter data = new SqlDataAdapter())
                {
                    cmd01.CommandText = "SELECT * FROM TB_SysInNum " + stemp;
                    data.SelectCommand = cmd01;

                    ds = new DataSet();
                    data.Fill(ds, "table");
                }

                string sql = "UPDATE dbo.TB_SysInNum SET NUM_START='{0}' ,NUM_DATE='{1}',NUM_MD_DATE=GETDATE()";
                if (ds.Tables[0].Rows.Count > 0)  //update
                {
                    // This is plain string equality against yyMMdd; the first call on a new day
                    // writes "1" together with today's date.
                    if (ds.Tables[0].Rows[0]["NUM_DATE"].ToString() != DateTime.Now.ToString("yyMMdd"))
                    {
                        sql = string.Format(sql, NUM_START, DateTime.Now.ToString("yyMMdd")) + stemp;
                    }
                    else
                    {
                        int si = Convert.ToInt32(ds.Tables[0].Rows[0]["NUM_START"].ToString()) + 1;
                        NUM_START = si + "";
                        sql = string.Format(sql, NUM_START, DateTime.Now.ToString("yyMMdd")) + stemp;
                    }
                }
                else //insert
                {
                    sql = @"INSERT INTO dbo.TB_SysInNum ( NUM_TYPE,NUM_DESC,NUM_START,NUM_DATE,NUM_MD_DATE )
	VALUES ( '{0}', '{0}','{1}', '{2}',GETDATE() )";
                    // The new row stores today's yyMMdd, so the next call on the same day takes
                    // the increment branch.
                    sql = String.Format(sql, escapeSqlValue(opComCd), NUM_START, DateTime.Now.ToString("yyMMdd"));
                }

                cmd01.CommandText = sql;
                cmd01.ExecuteNonQuery();

                // Padding applies only to 1- and 2-digit counters; 1000 is appended as "1000".
                return opComCd + DateTime.Now.ToString("yyMMdd") + (NUM_START.Length > 2 ? NUM_START : NUM_START.PadLeft(3, '0'));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Per-opComCd counter in TB_SysInNum that never resets: NUM_DATE is rewritten with today's
        /// yyMMdd but never compared. The result is opComCd + "-" + counter with no padding; a
        /// stored 4 gives opComCd + "-5", and a missing row gives opComCd + "-1".
        /// </summary>
        public static string GetWbSplitSeqNoWithTrans(SqlTransaction sqlTrans, string opComCd)
        {
            SqlConnection conn = sqlTrans.Connection;
            if (conn.State != ConnectionState.Open) conn.Open();

            SqlCommand cmd01 = new SqlCommand();
            cmd01.Connection = conn;
            cmd01.Transaction = sqlTrans;
            try
            {
                string stemp = " WHERE NUM_TYPE = '" + escapeSqlValue(opComCd) + "'";
                string NUM_START = "1";

                DataSet ds;
                using (SqlDataAdapter data = new SqlDataAdapter())
                {
                    cmd01.CommandText = "SELECT * FROM TB_SysInNum " + stemp;
                    data.SelectCommand = cmd01;

                    ds = new DataSet();
                    data.Fill(ds, "table");
                }

                string sql = "UPDATE dbo.TB_SysInNum SET NUM_START='{0}' ,NUM_DATE='{1}',NUM_MD_DATE=GETDATE()";
                if (ds.Tables[0].Rows.Count > 0)  //update
                {
                    // The increment is unconditional; the date written alongside it is
                    // informational only.
                    int si = Convert.ToInt32(ds.Tables[0].Rows[0]["NUM_START"].ToString()) + 1;
                    NUM_START = si + "";
                    sql = string.Format(sql, NUM_START, DateTime.Now.ToString("yyMMdd")) + stemp;
                }
                else //insert
                {
                    sql = @"INSERT INTO dbo.TB_SysInNum ( NUM_TYPE,NUM_DESC,NUM_START,NUM_DATE,NUM_MD_DATE )
	VALUES ( '{0}', '{0}','{1}', '{2}',GETDATE() )";
                    sql = String.Format(sql, escapeSqlValue(opComCd), NUM_START, DateTime.Now.ToString("yyMMdd"));
                }

                cmd01.CommandText = sql;
                cmd01.ExecuteNonQuery();

                return opComCd + "-" + NUM_START;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Opens its own connection and transaction, so the counter update commits as soon as the
        /// number is issued. If GetSeqNoWithTrans throws, including the 9-digit guard, the update
        /// is rolled back and the exception rethrown.
        /// </summary>
        public static string GetSeqNoWithoutTrans(string DH_TYPE)
        {
            string rtnSeqno = "";

            using (SqlConnection conn = new SqlConnection(DbHelper.connectionString))
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                SqlTransaction sqlTrans = conn.BeginTransaction();

                try
                {
                    rtnSeqno = GetSeqNoWithTrans(sqlTrans, DH_TYPE);
                    sqlTrans.Commit();
                }
                catch (Exception)
                {
                    sqlTrans.Rollback();
                    throw;
                }
            }

            return rtnSeqno;
        }

        /// <summary>
        /// 获取一般形式的带日期单号，规则：单据类型+日期(yyMMdd)+3位流水号
        /// </summary>
        /// <param name="DH_TYPE"></param>
        /// <returns></returns>
        public static string GetCommonSeqWithDate(string DH_TYPE, SqlCommand command, bool readOnly)
        {
            // NUM_DATE tells whether the day has changed, and NUM_START holds the last issued
            // counter. The next number is last + 1 on the same day, or 1 on a new day, formatted
            // as DH_TYPE + yyMMdd + at least 3 digits. With readOnly the number is computed but
            // nothing is written, so repeated read-only calls return the same value.
            string sqlqry = "SELECT NUM_START FROM TB_SysInNum WHERE NUM_TYPE ='{0}' AND NUM_DATE='{1}'";

            string sqlqryDate = "SELECT NUM_DATE FROM TB_SysInNum WHERE NUM_TYPE ='{0}'";
            string sqlUpdate = "UPDATE dbo.TB_SysInNum SET NUM_DATE='{1}',NUM_START='{2}' WHERE NUM_TYPE='{0}'";
            string sqlInsert = @"INSERT INTO dbo.TB_SysInNum ( NUM_TYPE,NUM_DESC,NUM_START,NUM_DATE,NUM_MD_DATE )VALUES  ( '{0}', '{0}',  '1',  '{1}',  GETDATE()  )";

            string newDate = DateTime.Now.ToString("yyMMdd");
            string retSeqNo = DH_TYPE + newDate;

            SqlConnection conn = null;
            SqlTransaction sqlTrans = null;
            // A null command means the method owns the work: it takes a connection from
            // DbHelper.NewConnectionInstance and begins a transaction on it at once (so that
            // connection comes back open), then commits or rolls back and closes it itself. A
            // supplied command is used as is, its CommandText is overwritten, and its transaction
            // is left to the caller.
            bool blnHelpTrans = (null == command);
            if (blnHelpTrans)
            {
                conn = DbHelper.NewConnectionInstance;
                sqlTrans = conn.BeginTransaction();

                command = new SqlCommand();
                command.Connection = conn;
                command.Transaction = sqlTrans;
            }

            try
            {
                command.CommandText = string.Format(sqlqryDate, escapeSqlValue(DH_TYPE));
                object obj = command.ExecuteScalar();

                // No row for the type: the day's first number ends in "001" and, unless readOnly,
                // a row is inserted with NUM_START '1' and today's date.
                if (null == obj)
                {
                    retSeqNo += "001";
                    if (!readOnly)
                    {
                        command.CommandText = string.Format(sqlInsert, escapeSqlValue(DH_TYPE), newDate);
                        command.ExecuteNonQuery();
                    }
                }
                else
                {
                    int seqCount = 0;
                    // A stored date equal to today means today's counter is read. Any other date
                    // leaves seqCount at 0, so the increment yields 1, which is the daily reset.
                    // An unparsable counter also leaves 0.
                    if (obj.ToString().Equals(newDate))
                    {
                        command.CommandText = string.Format(sqlqry, escapeSqlValue(DH_TYPE), newDate);
                        obj = command.ExecuteScalar();
                        int.TryParse(obj.ToString(), out seqCount);
                    }
                    seqCount++;
                    // "d3" pads to at least three digits: 7 gives "007", and 1234 stays "1234".
                    retSeqNo += seqCount.ToString("d3");
                    if (!readOnly)
                    {
                        // Date and counter are rewritten together, so a reset day stores today's
                        // date with counter 1.
                        command.CommandText = string.Format(sqlUpdate, escapeSqlValue(DH_TYPE), newDate, seqCount);
                        command.ExecuteNonQuery();
                    }
                }

                // Commit and close happen only on the self-owned path; with a caller's command
                // neither happens here.
                if (blnHelpTrans)
                {
                    if (null != sqlTrans) sqlTrans.Commit();
                    if (null != conn) conn.Close();
                }
            }
            catch
            {
                // On failure the owned transaction is rolled back and its connection closed before
                // rethrowing; with a caller's command the exception just propagates.
                if (blnHelpTrans)
                {
                    if (null != sqlTrans) sqlTrans.Rollback();
                    if (null != conn) conn.Close();
                }
                throw;
            }

            return retSeqNo;
        }
        /// <summary>
        /// Previews the next dated number for DH_TYPE in a transaction of its own without advancing
        /// the counter, so a later real call can issue the same value.
        /// </summary>
        public static string GetCommonSeqWithDate_ReadOnly(string DH_TYPE)
        {
            return GetCommonSeqWithDate(DH_TYPE, null, true);
        }

        /// <summary>
        /// Uses the row's own DataTable name as the target table.
        /// </summary>
        public static string getInsertQry(DataRow dr)
        {
            return getInsertQry(dr, null);
        }



        /// <summary>
        /// Builds a literal INSERT for every column of dr's table. Names containing "selected",
        /// names equal to "id" or "rowid" in any case, and exactly "RP_RowID" are skipped, leaving
        /// those columns to the database. Example: Name="O'Neil", Qty=3 and a datetime RecordDate
        /// give INSERT INTO T([Name],[Qty],[RecordDate]) VALUES ('O''Neil',3,GETDATE()).
        /// </summary>
        public static string getInsertQry(DataRow dr, string tableName)
        {
            System.Text.StringBuilder fields = new StringBuilder();
            System.Text.StringBuilder fVales = new StringBuilder();
            for (int i = 0; i < dr.Table.Columns.Count; i++)
            {
                DataColumn dc = dr.Table.Columns[i];


                if (dc.ColumnName.ToLower().Contains("selected") || dc.ColumnName.ToLower().Equals("id") || dc.ColumnName.ToLower().Equals("rowid") || dc.ColumnName.Equals("RP_RowID"))
                {
                    continue;
                }


                if (fields.Length > 0) fields.Append(",");
                fields.Append("[").Append(dc.ColumnName).Append("]");

                if (fVales.Length > 0) fVales.Append(",");
                // The value is computed for every kept column, so getFieldValueByDataRow's length
                // check can throw here before the SQL is finished.
                string fv = getFieldValueByDataRow(dr, i);
                // Datetime columns whose name contains "recorddate" are stamped by the server with
                // GETDATE(), and the row's value is discarded.
                if (dc.ColumnName.ToLower().Contains("recorddate") && dc.DataType.Name.ToLower().Contains("datetime"))
                {
                    fVales.Append("GETDATE()");
                }
                else
                {
                    fVales.Append(fv);
                }
            }

            // A non-empty tableName overrides dr.Table.TableName, so a row from a differently
            // named DataTable can target the real table.
            return new StringBuilder().Append("INSERT INTO ")
                            .Append(string.IsNullOrEmpty(tableName) ? dr.Table.TableName : tableName)
                            .Append("(").Append(fields)
                            .Append(") VALUES (")
                            .Append(fVales)
                            .Append(")").ToString();

        }
        /// <summary>
        /// 获取插入的语句，把fields和fvalues字段的键值对插入
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="tableName"></param>
        /// <param name="fields"></param>
        /// <param name="fVales"></param>
        /// <returns></returns>
        public static string getInsertQry(DataRow dr, string tableName, string[] fields, string[] fVales, params string[] exceptFs)
        {
            // Exact, case-sensitive position of str in array, or -1 for a null or empty array or
            // an empty str. fields and fVales are parallel: a column found at position k takes
            // fVales[k], so fVales must be at least as long as fields.
            Func<string[], string, int> indexOf = delegate(string[] array, string str)
            {
                if (null == array || array.Length < 1 || string.IsNullOrEmpty(str)) return -1;

                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Equals(str)) return i;
                }

                return -1;
            };

            System.Text.StringBuilder fStr = new StringBuilder();
            System.Text.StringBuilder vStr = new StringBuilder();
            for (int i = 0; i < dr.Table.Columns.Count; i++)
            {
                DataColumn dc = dr.Table.Columns[i];


                // exceptFs match column names exactly and case-sensitively; unlike the
                // two-argument overload, RP_RowID is not skipped here.
                if (null != exceptFs && exceptFs.Contains(dc.ColumnName))
                {
                    continue;
                }

                if (dc.ColumnName.ToLower().Contains("selected") || dc.ColumnName.ToLower().Equals("id") || dc.ColumnName.ToLower().Equals("rowid"))
                {
                    continue;
                }


                if (fStr.Length > 0) fStr.Append(",");
                fStr.Append("[").Append(dc.ColumnName).Append("]");

                if (vStr.Length > 0) vStr.Append(",");
                int i1 = indexOf(fields, dc.ColumnName);
                object fv = null;
                // Supplied values go in verbatim, neither quoted nor escaped, so the caller writes
                // complete SQL literals such as "'A'" or "GETDATE()". An explicit value also wins
                // over the recorddate stamp.
                if (i1 > -1)
                {
                    fv = fVales[i1];
                }
                else
                {
                    if (dc.ColumnName.ToLower().Contains("recorddate") && dc.DataType.Name.ToLower().Contains("datetime"))
                    {
                        fv = "GETDATE()";
                    }
                    else
                    {
                        fv = getFieldValueByDataRow(dr, i);
                    }
                }
                vStr.Append(fv);
            }

            return new StringBuilder().Append("INSERT INTO ")
                            .Append(string.IsNullOrEmpty(tableName) ? dr.Table.TableName : tableName)
                            .Append("(").Append(fStr)
                            .Append(") VALUES (")
                            .Append(vStr)
                            .Append(")").ToString();
        }

        /// <summary>
        /// Resolves the column by index and defers to the DataColumn overload.
        /// </summary>
        private static string getFieldValueByDataRow(DataRow dr, int columnIndex)
        {
            return getFieldValueByDataRow(dr, dr.Table.Columns[columnIndex]);
        }
        /// <summary>
        /// Turns one cell into the text of a SQL literal. DBNull gives NULL; string-like types are
        /// length-checked and quoted with quotes doubled; bool gives 1 or 0; date types are
        /// reparsed and written in DateTimeMethod.LongFormat. Any other type, numbers included, is
        /// written as the cell's ToString() without quotes.
        /// </summary>
        private static string getFieldValueByDataRow(DataRow dr, DataColumn dc)
        {
            string fv = null;
            string cName = dc.ColumnName;
            string dtName = dc.DataType.Name.ToLower();
            if (dr[cName] == DBNull.Value)
            {
                fv = "NULL";
            }
            else
            {
                fv = dr[cName].ToString();

                if (dtName.Contains("char") || dtName.Contains("text") || dtName.Contains("string"))
                {
                    // A MaxLength of -1 means no limit and skips the check; with MaxLength 10, a
                    // 12-character value throws, and the message reports both lengths.
                    if (dc.MaxLength > 0 && dc.MaxLength < fv.Length)
                    {
                        throw new Exception("字段：" + dc.ColumnName + "太长，允许最大" + dc.MaxLength + "个英文字符，实际存储字符数：" + fv.Length);
                    }
                    fv = "'" + escapeSqlValue(fv) + "'";
                }
                else if (dtName.Contains("bool"))
                {
                    fv = (bool)dr[cName] ? "1" : "0";
                }
                else if (dtName.Contains("date"))
                {
                    // TryParse overwrites dt1; on failure dt1 becomes DateTime.MinValue, year 1,
                    // which is out of range and so becomes NULL.
                    DateTime dt1 = DateTime.MaxValue;
                    DateTime.TryParse(fv, out dt1);
                    // Years outside 1980–2050 are written as NULL, which also turns the
                    // DateTime.MaxValue placeholder set by disposeRowDBNullValue back into NULL.
                    if (dt1.Year > 2050 || dt1.Year < 1980)
                    {
                        fv = "NULL";
                    }
                    else
                    {
                        fv = dt1.ToString(DateTimeMethod.LongFormat);
                        fv = "'" + fv + "'";
                    }
                }
            }
            return fv;
        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string escapeSqlValue(string value)
        {
            // Doubles each single quote so the value can sit inside '...': "O'Neil" becomes
            // "O''Neil". Null stays null, which string.Format renders as empty text.
            return null == value ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// SQL数值常量：DBNull 写 NULL，小数点固定为“.”
        /// </summary>
        internal static string sqlNumValue(object value)
        {
            // Example: 1.5m gives "1.5" in every culture, and DBNull gives NULL; for a null
            // reference Convert.ToString returns empty text.
            return Convert.IsDBNull(value) ? "NULL" : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// 生成更新语句,update rows except exceptions
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="exceptions"></param>
        /// <returns></returns>
        public static string getUpdateQry_Except(DataRow dr, params string[] exceptions)
        {
            // The WHERE clause comes from the table's PrimaryKey, and a DataTable without one
            // throws before any SQL is built. Key values go through getFieldValueByDataRow, so a
            // string key A'1 is written as 'A''1'.
            DataColumn[] pks = dr.Table.PrimaryKey;
            if (pks.Length < 1) throw new Exception(dr.Table.TableName + "表没有设主键，不能进行更新。");
            StringBuilder where = new StringBuilder();
            foreach (DataColumn pk in pks)
            {
                where.Append(" And ").Append(pk.ColumnName).Append("=").Append(getFieldValueByDataRow(dr, pk));
            }

            // Example: key ID=5, plus columns Name='B' and a datetime ModifyDate, gives UPDATE T
            // SET [Name]='B',[ModifyDate]=GETDATE() WHERE 1=1  And ID=5.
            StringBuilder fVals = new StringBuilder();
            for (int i = 0; i < dr.Table.Columns.Count; i++)
            {
                DataColumn dc = dr.Table.Columns[i];
                if (dc.ColumnName.ToLower().Contains("selected") || dc.ColumnName.ToLower().Equals("id") || dc.ColumnName.ToLower().Equals("rowid")) continue;
                // Key columns go only into WHERE, never into SET.
                if (pks.Contains(dc)) continue;
                // exceptions are compared exactly and case-sensitively.
                if (null != exceptions && exceptions.Contains(dc.ColumnName)) continue;

                if (fVals.Length > 0) fVals.Append(",");
                fVals.Append("[").Append(dc.ColumnName).Append("]=");
                string fv = getFieldValueByDataRow(dr, dc);
                // Datetime columns whose name contains "modifydate" are set to GETDATE() on the
                // server instead of the row's value.
                if (dc.ColumnName.ToLower().Contains("modifydate") && dc.DataType.Name.ToLower().Contains("datetime"))
                {
                    fVals.Append("GETDATE()");
                }
                else
                {
                    fVals.Append(fv);
                }
            }

            //update
            return new StringBuilder().Append("UPDATE ")
                .Append(dr.Table.TableName)
                .Append(" SET ")
                .Append(fVals).Append(" WHERE 1=1 ")
                .Append(where).ToString();
        }

        /// <summary>
        /// Writes every non-key column except names containing "selected"; unlike the other
        /// overloads, id and rowid are not skipped. where is appended after WHERE 1=1, with " And "
        /// prefixed unless its trimmed text already starts with "and", so "ID=5" and " and ID=5"
        /// give the same clause. where must not be null.
        /// </summary>
        public static string getUpdateQry(DataRow dr, string where)
        {
            System.Text.StringBuilder fVals = new StringBuilder();
            DataColumn[] pks = dr.Table.PrimaryKey;
            for (int i = 0; i < dr.Table.Columns.Count; i++)
            {
                DataColumn dc = dr.Table.Columns[i];
                if (dc.ColumnName.ToLower().Contains("selected")) continue;
                if (pks.Contains(dc)) continue;

                if (fVals.Length > 0) fVals.Append(",");
                fVals.Append("[").Append(dc.ColumnName).Append("]=");
                string fv = getFieldValueByDataRow(dr, dc);
                if (dc.ColumnName.ToLower().Contains("modifydate") && dc.DataType.Name.ToLower().Contains("datetime"))
                {
                    fVals.Append("GETDATE()");
                }
                else
                {
                    fVals.Append(fv);
                }
            }

            //update
            return new StringBuilder().Append("UPDATE ")
                .Append(dr.Table.TableName)
                .Append(" SET ")
                .Append(fVals).Append(" WHERE 1=1 ")
                 .Append((where.ToLower().Trim().StartsWith("and") ? where : " And " + where))
                .ToString();
        }

        /// <summary>
        /// A column is written only when it is listed in fields and absent from exceptions, on top
        /// of the usual selected/id/rowid and key exclusions, so a null fields array leaves nothing
        /// to set. where is handled as in the two-argument overload.
        /// </summary>
        public static string getUpdateQry(DataRow dr, string[] fields, string[] exceptions, string where)
        {
            System.Text.StringBuilder fVals = new StringBuilder();
            DataColumn[] pks = dr.Table.PrimaryKey;
            for (int i = 0; i < dr.Table.Columns.Count; i++)
            {
                DataColumn dc = dr.Table.Columns[i];
                if (dc.ColumnName.ToLower().Contains("selected") || dc.ColumnName.ToLower().Equals("id") || dc.ColumnName.ToLower().Equals("rowid")) continue;
                if (pks.Contains(dc)) continue;
                if (fields == null || !fields.Contains(dc.ColumnName)) continue;
                if (null != exceptions && exceptions.Contains(dc.ColumnName)) continue;

                if (fVals.Length > 0) fVals.Append(",");
                fVals.Append("[").Append(dc.ColumnName).Append("]=");
                string fv = getFieldValueByDataRow(dr, dc);
                if (dc.ColumnName.ToLower().Contains("modifydate") && dc.DataType.Name.ToLower().Contains("datetime"))
                {
                    fVals.Append("GETDATE()");
                }
                else
                {
                    fVals.Append(fv);
                }
            }

            //update
            return new StringBuilder().Append("UPDATE ")
                .Append(dr.Table.TableName)
                .Append(" SET ")
                .Append(fVals).Append(" WHERE 1=1 ")
                 .Append((where.ToLower().Trim().StartsWith("and") ? where : " And " + where))
                .ToString();
        }

        /// <summary>
        /// 生成更新语句,按主键更新
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static string getUpdateQry(DataRow dr)
        {
            // Builds " And KEY=value" for each primary-key column and passes it to
            // getUpdateQry(dr, where); that text trims to a string starting with "and", so it is
            // appended unchanged.
            DataColumn[] pks = dr.Table.PrimaryKey;
            if (pks.Length < 1) throw new Exception(dr.Table.TableName + "表没有设主键，不能进行更新。");
            StringBuilder where = new StringBuilder();
            foreach (DataColumn pk in pks)
            {
                where.Append(" And ").Append(pk.ColumnName).Append("=").Append(getFieldValueByDataRow(dr, pk));
            }

            return getUpdateQry(dr, where.ToString());
        }

        /// <summary>
        /// Works like the insert overload that takes fields and fVales: explicit values are written
        /// verbatim and win over the modifydate stamp, while exceptFs and selected/id/rowid names
        /// are skipped. Key columns are not excluded from SET here, so they appear both in SET and
        /// in the primary-key WHERE.
        /// </summary>
        public static string getUpdateQry(DataRow dr, string tableName, string[] fields, string[] fVales, params string[] exceptFs)
        {
            Func<string[], string, int> indexOf = delegate(string[] array, string str)
            {
                if (null == array || array.Length < 1 || string.IsNullOrEmpty(str)) return -1;

                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Equals(str)) return i;
                }

                return -1;
            };

            DataColumn[] pks = dr.Table.PrimaryKey;
            if (pks.Length < 1) throw new Exception(dr.Table.TableName + "表没有设主键，不能进行更新。");
            StringBuilder where = new StringBuilder();
            foreach (DataColumn pk in pks)
            {
                where.Append(" And ").Append(pk.ColumnName).Append("=").Append(getFieldValueByDataRow(dr, pk));
            }

            StringBuilder fVals = new StringBuilder();
            for (int i = 0; i < dr.Table.Columns.Count; i++)
            {
                DataColumn dc = dr.Table.Columns[i];

                if (null != exceptFs && exceptFs.Contains(dc.ColumnName))
                {
                    continue;
                }

                if (dc.ColumnName.ToLower().Contains("selected") || dc.ColumnName.ToLower().Equals("id") || dc.ColumnName.ToLower().Equals("rowid"))
                {
                    continue;
                }


                if (fVals.Length > 0) fVals.Append(",");
                fVals.Append("[").Append(dc.ColumnName).Append("]=");

                int i1 = indexOf(fields, dc.ColumnName);
                object fv = null;
                if (i1 > -1)
                {
                    fv = fVales[i1];
                }
                else
                {
                    if (dc.ColumnName.ToLower().Contains("modifydate") && dc.DataType.Name.ToLower().Contains("datetime"))
                    {
                        fv = "GETDATE()";
                    }
                    else
                    {
                        fv = getFieldValueByDataRow(dr, i);
                    }
                }

                fVals.Append(fv);
            }

            //update
            return new StringBuilder().Append("UPDATE ")
                .Append(string.IsNullOrEmpty(tableName) ? dr.Table.TableName : tableName)
                .Append(" SET ")
                .Append(fVals).Append(" WHERE 1=1 ")
                .Append(where).ToString();
        }

        /// <summary>
        /// 生成更新语句,update columns
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        public static string getUpdateQry(DataRow dr, string[] columns)
        {
            // Updates only the named columns of a keyed row, with the WHERE built from its primary
            // key and no exceptions.
            DataColumn[] pks = dr.Table.PrimaryKey;
            if (pks.Length < 1) throw new Exception(dr.Table.TableName + "表没有设主键，不能进行更新。");
            StringBuilder where = new StringBuilder();
            foreach (DataColumn pk in pks)
            {
                where.Append(" And ").Append(pk.ColumnName).Append("=").Append(getFieldValueByDataRow(dr, pk));
            }

            return getUpdateQry(dr, columns, new string[0], where.ToString());
        }

        /// <summary>
        /// A clause that starts with "where" is appended as is, one that starts with "and" gets "
        /// WHERE  1=1 " in front, and anything else gets just " WHERE ". Example: "and A=1" gives
        /// SELECT COUNT(*) FROM T  WHERE  1=1 and A=1. DbHelper.GetSingle's result is cast straight
        /// to int.
        /// </summary>
        public static int getQueryResultCount(string TableName, string QryWhere)
        {
            StringBuilder sqlStr = new StringBuilder();
            sqlStr.Append("SELECT COUNT(*) FROM " + TableName + " ");
            if (!string.IsNullOrEmpty(QryWhere))
            {
                if (!QryWhere.ToLower().Trim().StartsWith("where"))
                {
                    sqlStr.Append(" WHERE ");
                    if (QryWhere.ToLower().Trim().StartsWith("and")) sqlStr.Append(" 1=1 ");
                }

                sqlStr.Append(QryWhere);
            }
            return (int)DbHelper.GetSingle(sqlStr.ToString());
        }

        public static DataSet GetListByPage(string TableName, string strWhere, int pageNum, int rowCounts, string orderby, string selectColumns)
        {
            // strWhere is used twice: here, and after WHERE 1=1 in GetListByPageQuery, so it must
            // begin with AND (or be empty) to be valid in both.
            int count = getQueryResultCount(TableName, strWhere);
            int page = 1;
            DataSet ds;

            // 得到实际的表名,子查询或视图或普通的表
            string trueTableName = "";
            // For a derived table such as "(SELECT ...) X", the text after the last ')' ("X")
            // names the result table; a plain table name is used unchanged.
            string[] tableNameSplit = TableName.Split(new char[] { ')' });
            if (tableNameSplit.Length > 1)
                trueTableName = tableNameSplit[tableNameSplit.Length - 1].Trim();
            else
                trueTableName = TableName;

            if (count > 0)
            {
                // The requested page is clamped to the last page: 45 rows at 20 per page gives 3
                // pages, so pageNum 5 fetches page 3 (rows 41–60) and CurrentPage reports 3. A
                // pageNum of 0 or less passes through unchanged and yields no rows.
                page = (int)Math.Ceiling((double)count / (double)rowCounts);
                if (pageNum < page) page = pageNum;

                ds = DbHelper.Query(GetListByPageQuery(TableName, strWhere, page, rowCounts, orderby, selectColumns), trueTableName);
            }
            else
            {
                // With no matching rows the DataSet has no tables but still carries CurrentPage 1
                // and RowsTotal 0.
                ds = new DataSet();
            }
            // Callers read the paging results from ExtendedProperties under these two keys.
            ds.ExtendedProperties.Add("CurrentPage", page);
            ds.ExtendedProperties.Add("RowsTotal", count);

            return ds;
        }

        public static DataSet GetList(string TableName, string strWhere)
        {
            // No ordering; strWhere is placed after "where 1=1", so it must begin with AND.
            return GetListWithOrderBy(TableName, strWhere, "");
        }

        public static DataSet GetListWithOrderBy(string TableName, string strWhere, string order)
        {
            // The result DataTable is named after TableName.
            return DbHelper.Query(GetListQuery(TableName, strWhere, order), TableName);
        }

        /// <summary>
        /// 获取无表名的数据集合
        /// </summary>
        /// <param name="sqlQry"></param>
        /// <returns></returns>
        public static DataSet GetListNoneTableName(string sqlQry)
        {
            // The single result table is named "table0".
            return GetListNoneTableName(sqlQry, "table0");
        }
        /// <summary>
        /// 获取无表名的数据集合
        /// </summary>
        /// <param name="sqlQry"></param>
        /// <param name="tableName">自动命名的表名</param>
        /// <returns></returns>
        public static DataSet GetListNoneTableName(string sqlQry, string tableName)
        {
            return DbHelper.Query(sqlQry, tableName);
        }

        #region

        /// <summary>
        /// 获取分页数据sql语句
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="strWhere"></param>
        /// <param name="pageNum"></param>
        /// <param name="rowCounts"></param>
        /// <param name="orderby">即order by 后面的字符串，如“date DESC”</param>
        /// <param name="selectColumns">要检索的字段</param>
        /// <returns></returns>
        public static string GetListByPageQuery(string TableName, string strWhere, int pageNum, int rowCounts, string orderby, string selectColumns)
        {
            // Row numbers are 1-based and inclusive, so page 3 at 20 rows covers rows 41 to 60. A
            // non-positive page or size leaves both bounds at 0, and "between 0 and 0" matches
            // nothing.
            int startRow = 0; //记录起始位置
            int endRow = 0;   //结束的索引

            if (pageNum > 0 && rowCounts > 0)
            {
                startRow = (pageNum - 1) * rowCounts + 1; //计算开始行
                endRow = pageNum * rowCounts;   //计算结束行
            }

            if (string.IsNullOrEmpty(selectColumns)) selectColumns = "*";

            System.Text.StringBuilder strSql = new System.Text.StringBuilder();
            strSql.Append("SELECT " + selectColumns + " FROM ( ");
            strSql.Append(" SELECT ROW_NUMBER() OVER (");
            // orderby is prefixed with "T.", so only its first column is qualified. An empty value
            // orders by T.RowID descending, which needs a RowID column in the source. orderby must
            // not be null.
            if (!string.IsNullOrEmpty(orderby.Trim()))
            {
                strSql.Append("order by T." + orderby);
            }
            else
            {
                strSql.Append("order by T.RowID desc");
            }

            // The source is aliased T below, so the text after the last ')' of a derived table is
            // cut off: "(SELECT * FROM A) X" becomes "(SELECT * FROM A) T".
            if (TableName.Contains(")"))
            {
                TableName = TableName.Substring(0, TableName.LastIndexOf(')') + 1);
            }
            strSql.Append(")AS Row, T.*  from " + TableName + " T ");
            // strWhere follows "WHERE 1=1" directly, so it must begin with AND, and it must not be
            // null.
            if (!string.IsNullOrEmpty(strWhere.Trim()))
            {
                strSql.Append(" WHERE 1=1 " + strWhere);
            }
            strSql.Append(" ) TT");
            // The outer query filters on the computed Row column; with selectColumns "*", Row is
            // returned along with the table's own columns.
            strSql.AppendFormat(" WHERE TT.Row between {0} and {1}", startRow, endRow);

            return strSql.ToString();
        }

        private static string GetListQuery(string TableName, string strWhere)
        {
            return GetListQuery(TableName, strWhere, "");
        }

        /// <summary>
        /// order is appended after "order by" only when non-empty; strWhere must begin with AND.
        /// </summary>
        private static string GetListQuery(string TableName, string strWhere, string order)
        {
            System.Text.StringBuilder strSql = new System.Text.StringBuilder();
            strSql.Append("select * ");
            strSql.Append(" FROM " + TableName);
            if (strWhere.Trim() != "")
            {
                strSql.Append(" where 1=1 " + strWhere);
            }

            if (!string.IsNullOrEmpty(order))
                strSql.Append("  order by " + order);
            return strSql.ToString();
        }
        #endregion

        /// <summary>
        /// 执行SQL语句，返回第1行第1列的值，就是结果中的第一个值
        /// </summary>
        /// <param name="sqlQry"></param>
        /// <returns></returns>
        public static object getSingleValueFrmSqlQry(string sqlQry)
        {
            // Returns null when DBMethod.IsNullOrEmpty reports no data; otherwise returns the
            // first cell, which may be DBNull.
            DataSet ds = DbHelper.Query(sqlQry);
            if (DBMethod.IsNullOrEmpty(ds)) return null;

            return ds.Tables[0].Rows[0][0];
        }

        /// <summary>
        /// 对于sql中结果第1行第1列单值无需类型转换的，直接转换为decimal类型
        /// </summary>
        /// <param name="sqlQry"></param>
        /// <returns></returns>
        public static decimal getSingleDecimalFrmSqlQry(string sqlQry)
        {
            object obj = DbHelper.GetSingle(sqlQry);
            // A null or empty-string result gives 0; anything else is parsed as a decimal and
            // throws if it is not numeric text.
            if (null == obj || obj.Equals("")) return 0;

            return decimal.Parse(obj.ToString());
        }

        /// <summary>
        /// 对于sql中结果第1行第1列单值无需类型转换的，直接转换为string类型
        /// </summary>
        /// <param name="sqlQry"></param>
        /// <returns></returns>
        public static string getSingleStringFrmSqlQry(string sqlQry)
        {
            object obj = DbHelper.GetSingle(sqlQry);
            // A null or empty-string result gives "".
            if (null == obj || obj.Equals("")) return "";

            return obj.ToString();
        }

        /// <summary>
        /// 执行SQL语句，返回各行的第1列值
        /// </summary>
        /// <param name="sqlQry"></param>
        /// <returns></returns>
        public static object[] getSingleRowValuesFrmSqlQry(string sqlQry)
        {
            DataSet ds = DbHelper.Query(sqlQry);
            if (DBMethod.IsNullOrEmpty(ds)) return null;

            // Holds the first column of each row in row order; the method returns null instead
            // when the query yields no data.
            object[] retArry = new object[ds.Tables[0].Rows.Count];
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                retArry[i] = ds.Tables[0].Rows[i][0];
            }
            return retArry;
        }

        /// <summary>
        /// Replaces every DBNull in the row in place with a type default: "" for string-like
        /// columns, DateTime.MaxValue for date types and 0 for everything else. Writing a value
        /// marks an unchanged row as modified. getFieldValueByDataRow later writes the MaxValue
        /// dates out as NULL, because year 9999 is beyond 2050.
        /// </summary>
        public static T disposeRowDBNullValue<T>(T dr) where T : DataRow
        {
            if (null == dr) return dr;

            for (int i = 0; i < dr.Table.Columns.Count; i++)
            {
                if (dr[i] == DBNull.Value)
                {
                    string dataType = dr.Table.Columns[i].DataType.Name.ToLower();
                    if (dataType.Contains("char") || dataType.Contains("text") || dataType.Contains("string"))
                    {
                        dr[i] = "";
                    }
                    else if (dataType.Contains("date"))
                    {
                        dr[i] = DateTime.MaxValue;
                    }
                    else
                    {
                        dr[i] = 0;
                    }
                }
            }
            return dr;
        }

        #region 2014-12-22 对数据集初始化的需求

        /// <summary>
        /// 从不一定正确初始化过的数据集对象中初始化，最终得到一个正确初始化过的
        /// </summary>
        /// <typeparam name="T">数据集类型</typeparam>
        /// <param name="t">数据集对象，需要被初始化</param>
        /// <param name="ds">被初始化的数据集对象，初始化完毕即可合并</param>
        /// <returns>已初始化过的数据集对象</returns>
        public static T LoadDataSetFrmDS<T>(T t, DataSet ds) where T : DataSet
        {
            // Merges each table of ds into the same-named table of t, but only when ds has rows
            // for it, then calls AcceptChanges so every row counts as unchanged and none is sent
            // as an insert by an adapter update. Constraint checking is switched off first, so
            // merged rows need not satisfy keys or relations, and it stays off on return. A null t
            // comes back as null, and ds must not be null.
            if (null == t) return t;

            t.EnforceConstraints = false;
            foreach (DataTable dt in t.Tables)
            {
                string tName = dt.TableName;
                if (ds.Tables.Contains(tName) && ds.Tables[tName].Rows.Count > 0)
                    t.Tables[tName].Merge(ds.Tables[tName]);
            }

            t.AcceptChanges();

            return t;
        }

        /// <summary>
        /// 用上相应的数据行
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="ds"></param>
        public static void LoadDataRowFrmDS<T>(T t,DataSet ds) where T:DataSet,new()
        {
            // Copies rows by column name: each table of t with a same-named, non-empty table in ds
            // receives one new row per source row, filled from the columns present in both, while
            // other columns keep their defaults. Values must convert to the target column types,
            // or the assignment or Rows.Add throws. AcceptChanges then marks the new rows
            // unchanged.
            if(null == t) t = new T();

            t.EnforceConstraints = false;
            foreach(DataTable dt in t.Tables)
            {
                string tName = dt.TableName;
                if(ds.Tables.Contains(tName) && ds.Tables[tName].Rows.Count > 0)
                {
                    foreach(DataRow sDr in ds.Tables[tName].Rows)
                    {
                        DataRow dr = dt.NewRow();
                        for(int i = 0 ; i < ds.Tables[tName].Columns.Count ; i++)
                        {
                            string cName = ds.Tables[tName].Columns[i].ColumnName;
                            if(dt.Columns.Contains(cName))
                            {
                                dr[cName] = sDr[cName];
                            }
                        }

                        dt.Rows.Add(dr);
                    }
                }
            }

            t.AcceptChanges();
        }

        #endregion 2014-12-22 对数据集初始化的需求

        #region

        /// <summary>
        /// 根据sql语句获取值列表，列顺序 -> Table.Columns[0],Table.Columns[1].....
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static List<T> getListMdlWithSql<T>(string sql) where T : new()
        {
            // Never returns null: an empty result gives an empty list, and DBMethod.LoadModeValue
            // maps the columns onto T.
            List<T> mdls = new List<T>();
            DataSet ds = CommonClass.GetListNoneTableName(sql);
            if (!DBMethod.IsNullOrEmpty(ds))
            {
                mdls.AddRange(DBMethod.LoadModeValue<T>(ds.Tables[0]));
            }

            return mdls;
        }

        /// <summary>
        /// 获取指定类型的Model,当不存在任何数据返回null
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static T getMdlWithSql<T>(string sql) where T : new()
        {
            // Maps only the first row, and returns default(T), which is null for reference types,
            // when the query returns nothing.
            DataSet ds = CommonClass.GetListNoneTableName(sql);
            if (!DBMethod.IsNullOrEmpty(ds))
            {
                return DBMethod.LoadModeValue<T>(ds.Tables[0].Rows[0]);
            }

            return default(T);
        }
        #endregion

        #region 2015年9月30日 星期三 实现保证原子性

        /// <summary>
        /// 辅助执行sql，保证原子性
        /// </summary>
        /// <param name="action">数据库操作</param>
        public static ReturnValuesClass HelpExecSql(Action<SqlCommand> action)
        {
            // Runs action on a command bound to the transaction of a new connection. A normal
            // return commits and yields a parameterless ReturnValuesClass. Any exception rolls
            // back and becomes a ReturnValuesClass carrying its message and false, so exceptions
            // from action never reach the caller.
            using (SqlConnection conn = DbHelper.NewConnectionInstance)
            {
                SqlTransaction sqlTrans = conn.BeginTransaction();
                SqlCommand command = new SqlCommand();
                command.Connection = sqlTrans.Connection;
                command.Transaction = sqlTrans;
                try
                {
                    action(command);
                    sqlTrans.Commit();

                    return new ReturnValuesClass();
                }
                catch (Exception e)
                {
                    sqlTrans.Rollback();
                    return new ReturnValuesClass(e.Message, false);
                }
            }
        }

        public static ReturnValuesClass HelpExecSql(Func<SqlCommand, ReturnValuesClass> func)
        {
            using (SqlConnection conn = DbHelper.NewConnectionInstance)
            {
                SqlTransaction sqlTrans = conn.BeginTransaction();
                SqlCommand command = new SqlCommand();
                command.Connection = sqlTrans.Connection;
                command.Transaction = sqlTrans;
                try
                {
                    ReturnValuesClass rtnValue = func(command);
                    // The transaction commits only when func reports IsOK. A result that is not OK
                    // is returned without commit, and the pending work is rolled back when the
                    // using block closes the connection. A null result throws inside the try and
                    // is reported as a failure after rollback.
                    if (rtnValue.IsOK)
                        sqlTrans.Commit();

                    return rtnValue;
                }
                catch (Exception e)
                {
                    sqlTrans.Rollback();
                    return new ReturnValuesClass(e.Message, false);
                }
            }
        }

        #endregion

        #region 2014年10月02号 星期四 加入地区三字码相关操作
        /// <summary>
        /// 检测是否在香港，香港的特殊地区编码名称为HKG
        /// </summary>
        /// <param name="addrCodeOrName"></param>
        /// <returns></returns>
        public static bool addrIsInHongKong(string addrCodeOrName)
        {
            // Walks up the address hierarchy: the input is checked against "HKG", then replaced
            // again and again by its AdminCode parent until a lookup yields empty (false) or "HKG"
            // (true). A district whose parent city has parent HKG returns true after two lookups.
            // Each level costs one query, and the loop ends only where the parent chain ends.
            string HKG = "HKG";
            if (addrCodeOrName == HKG)
                return true;

            while (true)
            {
                addrCodeOrName = getAddrParentCode(addrCodeOrName);
                if (string.IsNullOrEmpty(addrCodeOrName))
                    return false;

                if (addrCodeOrName == HKG)
                    return true;
            }
        }

        public static string getAddrParentCode(string addrCodeOrName)
        {
            // Empty input returns "" without querying, which also ends addrIsInHongKong's loop.
            if (string.IsNullOrEmpty(addrCodeOrName)) return "";

            // Matches on either Addr_Code or Addr_Name and takes the first returned row's
            // AdminCode; no row and a DBNull AdminCode both produce "".
            string sql = string.Format("SELECT [AdminCode] FROM [TB_BaseAddressInfo] WHERE Addr_Code='{0}' OR Addr_Name='{0}'", escapeSqlValue(addrCodeOrName));
            object obj = getSingleValueFrmSqlQry(sql);
            if(obj != null)return obj.ToString();
            return "";
        }

        #endregion

        #region 2014年10月29日 根据分拨中心信息查询地区编码和名称

        /// <summary>
        /// 根据分拨中心信息查询地区编码和名称
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <returns>地区编码-地区名称</returns>
        public static string getCityAddrInfoFrmWH(string warehouseCode)
        {
            // Codes containing '-' are first reduced by StringMethod.ParseDelemeter. The matching
            // below is a case-insensitive substring test checked in this order, so "shwh01"
            // returns "SHA-上海市"; unmatched or empty codes give "".
            if (!string.IsNullOrEmpty(warehouseCode) && warehouseCode.Contains("-"))
                warehouseCode = StringMethod.ParseDelemeter(warehouseCode, true);

            if (string.IsNullOrEmpty(warehouseCode))
            {
                return "";
            }
            else
                if (warehouseCode.ToUpper().Contains("SHWH") || warehouseCode.ToUpper().Contains("SJIT"))
                {
                    return "SHA-上海市";
                }
                else
                    if (warehouseCode.ToUpper().Contains("SZWH"))
                    {
                        return "SUZ-苏州市";
                    }
                    else
                        if (warehouseCode.ToUpper().Contains("HNWH"))
                        {
                            return "SZX-深圳市";
                        }
                        else
                            if (warehouseCode.ToUpper().Contains("HKWH"))
                            {
                                return "HKG-香港";
                            }
                            else
                                return "";
        }
        #endregion

        #region 2014年11月11日 星期二 仓库编码和名字的获取方式调整
        public static string getStockNameFrmCode(string code)
        {
            // Empty code gives "" without a query; otherwise the STK_DESC of the first match, or
            // "" when there is none.
            if (string.IsNullOrEmpty(code)) return "";

            string sql = string.Format("SELECT TOP 1 STK_DESC FROM dbo.TB_BaseWareHouseInfo WHERE STK_CODE='{0}'", escapeSqlValue(code));
            object obj = getSingleValueFrmSqlQry(sql);
            if (obj != null) return obj.ToString();
            return "";
        }

        public static string getStockNameFrmAddrInfo(string addrCodeOrName)
        {
            if (string.IsNullOrEmpty(addrCodeOrName)) return "";

            // The input may be a code, a name or the combined "code-name" form. The result joins
            // STK_Code with its description, so code W01 with description D gives "W01-D", and a
            // code with no warehouse row gives "W01-".
            string sql = string.Format(@"SELECT TOP 1 STK_Code FROM dbo.TB_BaseAddressInfo
WHERE Addr_Code='{0}' OR Addr_Name='{0}' OR Addr_Code+'-'+Addr_Name='{0}'", escapeSqlValue(addrCodeOrName));
            string code = getSingleStringFrmSqlQry(sql);
            if (!string.IsNullOrEmpty(code))
            {
                string stkName = getStockNameFrmCode(code);
                return code + "-" + stkName;
            }
            return "";
        }
        #endregion

        #region Services.DAL.Common

        /// <summary>
        /// A separate SQLHelper built with the parameterless constructor; the DBUpdate overloads
        /// use it instead of DALL.
        /// </summary>
        SQLHelper DBOperation = new SQLHelper();
        /// <summary>
        /// Protected state for subclasses; the constructors shown pass their arguments to SQLHelper
        /// and do not set these fields.
        /// </summary>
        protected bool _IsAutonomy = true;
        protected SqlTransaction _tran = null;
        protected SqlConnection _conn = null;

        /// <summary>
        /// The SQLHelper behind most instance methods, created once by whichever constructor runs.
        /// </summary>
        public SQLHelper DALL = null;
        public CommonClass()
        {
            if (null == DALL)
                DALL = new SQLHelper();
        }

        /// <summary>
        /// DALL receives the caller's IsAutonomy flag, transaction and connection instead of the
        /// defaults used by the parameterless constructor.
        /// </summary>
        public CommonClass(bool IsAutonomy, SqlTransaction trans, SqlConnection conn)
        {
            if (null == DALL)
                DALL = new SQLHelper(IsAutonomy, trans, conn);
        }

        /// <summary>
        /// 根据sql返回DataSet
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataSet GetDataSetbysql(string sql)
        {
            // The result table is named "table".
            return DALL.ExecuteDataSet(sql, "table");
        }

        /// <summary>
        /// 根据sql返回DataSet
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="tableName">返回值表名</param>
        /// <returns></returns>
        public DataSet GetDataSetbysqlAndTableName(string sql, string tableName)
        {
            // A null or empty tableName falls back to "table".
            return DALL.ExecuteDataSet(sql, string.IsNullOrEmpty(tableName) ? "table" : tableName);
        }

        /// <summary>
        /// Bulk-copies every row of dt into the server table named dt.TableName, 100 rows per
        /// batch. Without ColumnMappings, SqlBulkCopy matches columns by position, so dt's column
        /// order must follow the destination table. Returns true on success, rethrows on failure,
        /// and disposes sqlconn in finally.
        /// </summary>
        public bool ImportData(DataTable dt)
        {
            SqlConnection sqlconn = null;
            try
            {
                sqlconn = DALL.GetSqlConnection();
                if (sqlconn.State != System.Data.ConnectionState.Open)
                    sqlconn.Open();

                // GetSqlConnection is called a second time for SqlBulkCopy; only the instance held
                // in sqlconn is opened and disposed here.
                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(DALL.GetSqlConnection()))
                {
                    bulkCopy.BatchSize = 100;
                    bulkCopy.NotifyAfter = 100;
                    bulkCopy.DestinationTableName = dt.TableName;
                    bulkCopy.WriteToServer(dt);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (sqlconn != null)
                    sqlconn.Dispose();
            }
            return true;
        }

        /// <summary>
        /// 为命令添加参数
        /// </summary>
        /// <param name="objSqlCommand"></param>
        /// <param name="optType"></param>
        public virtual void AddCommandParam(SqlCommand objSqlCommand, SqlCommandOptEnum optType) { }

        /// <summary>
        /// Builds a stored-procedure command for SELECT, DELETE or UPDATE and lets AddCommandParam,
        /// which does nothing unless overridden, attach the parameters. Any other OptType returns
        /// null. The command carries no connection; whoever executes it must supply one.
        /// </summary>
        public virtual SqlCommand InitSqlSPCommand(string sqlCommandText, SqlCommandOptEnum OptType)
        {
            if (OptType == SqlCommandOptEnum.SELECT || OptType == SqlCommandOptEnum.DELETE || OptType == SqlCommandOptEnum.UPDATE)
            {
                SqlCommand objSqlCommand = new SqlCommand();

                objSqlCommand.CommandText = sqlCommandText;
                objSqlCommand.CommandType = CommandType.StoredProcedure;

                //添加参数
                this.AddCommandParam(objSqlCommand, OptType);

                return objSqlCommand;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 执行（增、删、改）
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public int excsql(string sql, CommandType type)
        {
            // Runs with the given CommandType, whereas execsql keeps the default Text type; both
            // return DALL's affected-row count.
            SqlCommand cmd = new SqlCommand(sql);

            cmd.CommandType = type;
            return DALL.ExecuteNonQuery(cmd);
        }

        public int execsql(string sql)
        {
            SqlCommand cmd = new SqlCommand(sql);
            return DALL.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// 分页
        /// </summary>
        /// <param name="pagenum">传出参数 总页数</param>
        /// <param name="totalnum">传出参数 总行数</param>
        /// <param name="PageNo">页数</param>
        /// <param name="pageSize">每页显示记录数量=基础加载</param>
        /// <param name="TableName">表名tablename</param>
        /// <param name="OrderColumns">要排序的列名</param>
        /// <returns></returns>
        public DataSet Page(out int pagenum, out int totalnum, int PageNo, int pageSize, string TableName, string OrderColumns)
        {
            // Calls procedure p_pagee with page number, page size, table and order columns, and
            // reads the total pages and total rows from its output parameters. ExecuteNonQuery
            // runs first so the outputs are filled, then the same command goes to ConvertToDS for
            // the DataSet.
            SqlCommand cmd = new SqlCommand();
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "p_pagee";

            cmd.Parameters.AddWithValue("@PageNo", PageNo);
            cmd.Parameters.AddWithValue("@pageSize", pageSize);
            cmd.Parameters.AddWithValue("@TableName", TableName);
            cmd.Parameters.AddWithValue("@OrderColumns", OrderColumns);
            cmd.Parameters.Add("@pagenum", SqlDbType.Int).Direction = ParameterDirection.Output;
            cmd.Parameters.Add("@totalnum", SqlDbType.Int).Direction = ParameterDirection.Output;

            DALL.ExecuteNonQuery(cmd);

            // Both outputs are cast straight to int.
            pagenum = (int)cmd.Parameters["@pagenum"].Value;
            totalnum = (int)cmd.Parameters["@totalnum"].Value;
            return DALL.ConvertToDS(cmd);
        }

        /// <summary>
        /// 查询市区城市名称和对应的代码
        /// </summary>
        /// <param name="inArea_Name">区名</param>
        /// <returns></returns>
        public string[] Selectcity(string inArea_Name)
        {
            // Returns the procedure's two VarChar(100) output values as strings, @rst at index 0
            // and @rstcode at index 1.
            SqlCommand cmd = new SqlCommand();
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "P_baseAttem_Area_SlectCityNameandCode";
            cmd.Parameters.Add(new SqlParameter("@rst", SqlDbType.VarChar, 100));
            cmd.Parameters.AddWithValue("@Area_Name", inArea_Name);

            cmd.Parameters["@rst"].Direction = ParameterDirection.Output;
            cmd.Parameters.Add(new SqlParameter("@rstcode", SqlDbType.VarChar, 100)).Direction = ParameterDirection.Output;

            DALL.ExecuteNonQuery(cmd);

            return new string[] { cmd.Parameters["@rst"].Value.ToString(), cmd.Parameters["@rstcode"].Value.ToString() };
        }

        public string[] Selectcity2(string inArea_Name)//查询省份、市的代码和名字
        {
            // Calls the same procedure but reads its result set: Area_Name and Area_Code of the
            // first row, leaving both entries null when there are no rows.
            string[] rst = new string[2];
            SqlCommand cmd = new SqlCommand();
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "P_baseAttem_Area_SlectCityNameandCode";
            cmd.Parameters.AddWithValue("@Area_Name", inArea_Name);

            DataSet ds = DALL.SelectDataSet(cmd, new string[] { "T_P_baseAttem_Area_SlectCityNameandCode" });
            if (ds.Tables["T_P_baseAttem_Area_SlectCityNameandCode"].Rows.Count > 0)
            {
                rst[0] = ds.Tables["T_P_baseAttem_Area_SlectCityNameandCode"].Rows[0]["Area_Name"].ToString();
                rst[1] = ds.Tables["T_P_baseAttem_Area_SlectCityNameandCode"].Rows[0]["Area_Code"].ToString();
            }

            return rst;
        }

        /// <summary>
        /// 指定表的名字
        /// </summary>
        /// <param name="selectCommand"></param>
        /// <param name="tableNames"></param>
        /// <returns></returns>
        public DataSet SelectDataSet(SqlCommand selectCommand, string[] tableNames)
        {
            return DALL.SelectDataSet(selectCommand, tableNames);
        }

        /// <summary>
        /// 利用 SqlDataAdapter 类调用存储过程,传DataTable返回执行状态-增仓
        /// </summary>
        /// <returns></returns>
        public bool DBUpdate(System.Data.DataTable updataTable, SqlCommand commandInsert, SqlCommand commandUpdate, SqlCommand commandDelete)
        {
            // Applies updataTable's pending changes through the given insert, update and delete
            // commands via DBOperation.
            return DBOperation.DBAdapterUpdate(updataTable, commandInsert, commandUpdate, commandDelete);
        }

        /// <summary>
        /// 利用 SqlCommand 类调用存储过程，获取指定OutPut的值
        /// </summary>
        /// <returns></returns>
        public string DBUpdate(SqlCommand sqlComm, string strOutParaName)
        {
            //增仓
            return DBOperation.ExecuteNonQuery(sqlComm, strOutParaName);
        }

        /// <summary>
        /// 利用 SqlCommand 类调用存储过程，获取Int返回值
        /// </summary>
        /// <returns></returns>
        public int DBUpdate(SqlCommand sqlComm)
        {
            return DBOperation.ExecuteNonQuery(sqlComm);
        }

        /// <summary>
        /// 获取路由信息描述
        /// </summary>
        /// <param name="businessCode">运单号</param>
        /// <returns></returns>
        public string GetExpressGoodsTrackInfo(string businessCode)
        {
            // Each row of the GetExpressGoodsTrackInfo table-valued function becomes a "date
            // node" line, joined with "<br>", so two rows give "d1  n1<br>d2  n2". No rows returns
            // null, and an error while building returns whatever text was built so far.
            DataSet ds = DALL.ExecuteDataSet(string.Format("SELECT TrackNodeDate,TrackNode FROM dbo.GetExpressGoodsTrackInfo('{0}')", escapeSqlValue(businessCode)), "ds");
            string str = null;
            if (ds.Tables[0].Rows.Count == 0)
                return str;

            try
            {
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    str += ds.Tables[0].Rows[i]["TrackNodeDate"].ToString() + "  " + ds.Tables[0].Rows[i]["TrackNode"].ToString();
                    // The separator goes only between rows, never after the last one.
                    if (i != ds.Tables[0].Rows.Count - 1)
                        str += "<br>";
                }
                return str;

            }
            catch { }
            finally
            {
                ds.Dispose();
            }

            return str;
        }

        #endregion

        #region 读取配置项

        /// <summary>
        /// web.config或APP.config中所有appsettings节点中的键值对
        /// </summary>
        public static Dictionary<string, string> configs
        {
            get
            {
                // Built once on first access, so later appSettings changes are not seen;
                // AppSettings keys are unique, so Add meets no duplicates.
                if (null == _configs)
                {
                    var cfgs = new Dictionary<string, string>();
                    var appkeys = ConfigurationManager.AppSettings.AllKeys;
                    foreach (var key in appkeys)
                    {
                        cfgs.Add(key, ConfigurationManager.AppSettings.Get(key));
                    }
                    _configs = cfgs;
                }

                return _configs;
            }
        }

        /// <summary>
        /// 得到配置项目
        /// </summary>
        /// <param name="cfgName"></param>
        /// <returns></returns>
        public static string GetConfigValue(string cfgName)
        {
            string value = string.Empty;
            // A missing key returns null rather than empty text; a null cfgName throws
            // ArgumentNullException from TryGetValue.
            if (configs.TryGetValue(cfgName, out value)) return value;

            return null;
        }
        #endregion

        #region 2015年8月23日 星期天 数据表结构
        /// <summary>
        /// 得到表结构
        /// </summary>
        /// <param name="TableName"></param>
        /// <returns></returns>
        private static List<TableDataModel> getTblData(string TableName)
        {
            // Looks for any cached entry whose key, with the text after its last underscore
            // removed, equals TableName, and uses the first match whatever day it was stored;
            // otherwise the schema is loaded. Table names may contain underscores, because only
            // the last one is cut.
            List<TableDataModel> tbDataMdls = null;
            var flts = from d in _tbDict where d.Key.Remove(d.Key.LastIndexOf('_')) == TableName select d;
            if (null == flts || flts.Count() < 1)
            {
                tbDataMdls = AddTblData(TableName);
            }
            else
            {
                tbDataMdls = flts.First().Value;
            }

            return tbDataMdls;
        }

        /// <summary>
        /// 添加指定表名的数据结构
        /// </summary>
        /// <param name="TableName"></param>
        /// <returns></returns>
        private static List<TableDataModel> AddTblData(string TableName)
        {

            // Lists the table's columns in column order with type name, length (syscolumns.length,
            // a byte count), nullability and a description (MS_Description, else the column name).
            // The flag named IsIdentity is 1 when the column belongs to the table's primary-key
            // index.
            string qryTbScript = string.Format(@"SELECT  col.name AS ColumnName ,
        t.name AS DataType ,
        col.length AS MaxLength ,
        col.isnullable  AS NullAble ,
		CASE WHEN EXISTS ( SELECT   1
				   FROM     dbo.sysindexes si
							INNER JOIN dbo.sysindexkeys sik ON si.id = sik.id
																  AND si.indid = sik.indid
							INNER JOIN dbo.syscolumns sc ON sc.id = sik.id
																  AND sc.colid = sik.colid
							INNER JOIN dbo.sysobjects so ON so.name = si.name
																  AND so.xtype = 'PK'
				   WHERE    sc.id = col.id
							AND sc.colid = col.colid ) THEN 1
			 ELSE 0
        END AS IsIdentity ,       
        ISNULL(ep.[value], col.name) AS ColumnComments        
FROM    dbo.syscolumns col
        LEFT  JOIN dbo.systypes t ON col.xtype = t.xusertype
        inner JOIN dbo.sysobjects obj ON col.id = obj.id
                                         AND obj.xtype = 'U'
                                         AND obj.status >= 0
        LEFT  JOIN dbo.syscomments comm ON col.cdefault = comm.id
        LEFT  JOIN sys.extended_properties ep ON col.id = ep.major_id
                                                      AND col.colid = ep.minor_id
                                                      AND ep.name = 'MS_Description'
        LEFT  JOIN sys.extended_properties epTwo ON obj.id = epTwo.major_id
                                                         AND epTwo.minor_id = 0
                                                         AND epTwo.name = 'MS_Description'
WHERE   obj.name = '{0}'--表名
ORDER BY col.colorder ;", escapeSqlValue(TableName));
            DataSet ds = CommonClass.GetListNoneTableName(qryTbScript);

            // An unknown table returns null and nothing is cached, so the next call queries again;
            // the builders throw on null.
            if (DBMethod.IsNullOrEmpty(ds))
            {
                return null;
            }
            else
            {
                List<TableDataModel> tbDataMdls = new List<TableDataModel>();
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    tbDataMdls.Add(DBMethod.LoadModeValue<TableDataModel>(dr));
                }

                // The indexer, unlike an add, replaces any entry already stored under the same
                // table-and-date key.
                _tbDict[TableName + "_" + DateTime.Now.ToLongDateString()] = tbDataMdls;
                return tbDataMdls;
            }
        }
        #endregion

        #region 2015年8月23日 星期天 生成实体类对应的单表插入SQL语句(1.2.* 修改为使用TableData)
        /// <summary>
        /// 生成实体类对应的单表插入SQL语句
        /// 
        /// 2015年9月15日 限制下Identity插入，不加入Identity字段
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <returns></returns>
        public static string getMdlInsertQry<T>(T t) where T : BaseModel
        {
            // Builds an INSERT for t._TableName from the cached column list. id, ID and RowID
            // (exact case) are skipped, as is any column without a same-named public property on
            // t, and columns whose name contains "recorddate" get GETDATE(). Columns follow the
            // table's order; Name='A', Qty=2 and RecordDate give INSERT INTO T (
            // Name,Qty,RecordDate ) VALUES ( 'A',2,GETDATE() ).
            if (null == t) throw new Exception("t is null. getUpdateQry.");
            List<TableDataModel> tbDataMdls = getTblData(t._TableName);
            if (null == tbDataMdls || tbDataMdls.Count < 1) throw new Exception("getInsertQry Error,No TableData.");

            //获得并列出字段
            StringBuilder fields = new StringBuilder();
            StringBuilder fVals = new StringBuilder();
            tbDataMdls.ForEach(delegate(TableDataModel d)
            {
                if (d.ColumnName.Equals("id") || d.ColumnName.Equals("ID") || d.ColumnName.Equals("RowID")) return;

                object objValue = null;
                if (false == getColumnValue<T>(t, d, out objValue)) return;

                if (fields.Length > 0) fields.Append(",");
                fields.Append(d.ColumnName);

                if (fVals.Length > 0) fVals.Append(",");
                if (d.ColumnName.ToLower().Contains("recorddate"))
                {
                    fVals.Append("GETDATE()");
                }
                else
                {
                    fVals.Append(objValue);
                }
            });

            return "INSERT INTO " + t._TableName
                + " ( " + fields.ToString() + " ) VALUES ( "
                + fVals.ToString() + " )";
        }
        #endregion

        #region 2015年8月23日 星期天 生成实体类对应的单表更新SQL语句
        public static string getMdlUpdateQry<T>(T t) where T : BaseModel
        {
            if (null == t) throw new Exception("t is null. getUpdateQry.");
            // Columns flagged IsIdentity, meaning primary-key members as AddTblData's query sets
            // them, build the WHERE clause, and every other mapped column goes into SET, with
            // "modifydate" columns set to GETDATE(). A table with no mapped key column throws.
            List<TableDataModel> tbDataMdls = getTblData(t._TableName);
            if (null == tbDataMdls || tbDataMdls.Count < 1) throw new Exception("getInsertQry Error,No TableData.");

            //获得并列出字段
            StringBuilder setStr = new StringBuilder();
            StringBuilder where = new StringBuilder();
            tbDataMdls.ForEach(delegate(TableDataModel d)
            {
                object objValue = null;
                if (false == getColumnValue<T>(t, d, out objValue)) return;

                if (d.IsIdentity)
                {
                    where.Append(" AND ").Append(d.ColumnName).Append("=").Append(objValue);
                }
                else
                {
                    if (setStr.Length > 0) setStr.Append(",");
                    setStr.Append(d.ColumnName).Append("=");
                    if (d.ColumnName.ToLower().Contains("modifydate"))
                    {
                        setStr.Append("GETDATE()");
                    }
                    else
                    {
                        setStr.Append(objValue);
                    }
                }
            });

            if (where.Length < 1) throw new Exception(string.Format("Table {0} No Identity.", t._TableName));

            return "UPDATE " + t._TableName + " SET " + setStr.ToString() + " WHERE 1=1 " + where.ToString();
        }
        #endregion

        #region 2015年8月23日 星期天 生成实体类对应的单表删除SQL语句
        public static string getMdlDeleteQry<T>(T t) where T : BaseModel
        {
            if (null == t) throw new Exception("t is null. DeleteQry.");
            // Deletes by the mapped primary-key columns only, using T-SQL's DELETE without FROM;
            // it throws when no key column maps to a property.
            List<TableDataModel> tbDataMdls = getTblData(t._TableName);
            if (null == tbDataMdls || tbDataMdls.Count < 1) throw new Exception("getMdlDeleteQry Error,No TableData.");

            //获得并列出字段
            StringBuilder where = new StringBuilder();
            tbDataMdls.ForEach(delegate(TableDataModel d)
            {
                object objValue = null;
                if (false == getColumnValue<T>(t, d, out objValue)) return;

                if (d.IsIdentity)
                {
                    where.Append(" AND ").Append(d.ColumnName).Append("=").Append(objValue);
                }
            });

            if (where.Length < 1) throw new Exception(string.Format("Table {0} No Identity.", t._TableName));

            return "DELETE " + t._TableName + " WHERE 1=1 " + where.ToString();
        }

        #region private
        /// <summary>
        /// 得到指定属性值串
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="d"></param>
        /// <returns></returns>
        private static bool getColumnValue<T>(T t, TableDataModel d, out object rtn)
        {
            // Looks up the property by exact column name; when there is none, rtn is null, false
            // is returned, and the caller leaves the column out.
            PropertyInfo obj = t.GetType().GetProperty(d.ColumnName);

            object cv = "NULL";
            if (null != obj) cv = obj.GetValue(t, null);
            else
            {
                rtn = null;
                return false;
            }

            string dtName = d.DataType.ToLower();
            // For string types the value goes through Convert.ToString, is quoted, and has its
            // quotes doubled; a null property becomes ''.
            if (dtName.Contains("char") || dtName.Contains("text") || dtName.Contains("string"))
            {
                rtn = string.Format("'{0}'", Convert.ToString(cv).Replace("'", "''"));
            }
            else if (dtName.Contains("date") || dtName.Contains("time"))
            {
                // Values that parse to year 1 or year 9999 (a default DateTime, a failed parse or
                // DateTime.MaxValue) become NULL; any other value is quoted using cv's own
                // ToString text.
                DateTime dt = DateTime.MinValue;
                DateTime.TryParse(cv.ToString(), out dt);
                if (dt.Year == DateTime.MinValue.Year || dt.Year == DateTime.MaxValue.Year)
                {
                    rtn = "NULL";
                }
                else
                {
                    rtn = string.Format("'{0}'", cv);
                }
            }
            else
            {
                // Other types return the raw value, which the builders append with
                // StringBuilder.Append, so it is written as its ToString().
                rtn = cv;
            }

            return (null != obj);
        }
        #endregion
        #endregion 
    }
}
