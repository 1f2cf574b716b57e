/*
 * Records and removes loan audits, one database transaction per call. Each method deserializes a
 * JSON array of Mdl_LoansAudit, rejects a missing or empty list, then runs one SQL statement per
 * model, with the SQL text built by CommonClass. Audit inserts the rows and UnAudit deletes them.
 * Both share one command object across the loop and commit only after every statement has
 * succeeded. Any exception, including a JSON or SQL error, becomes a result carrying the message
 * and false.
 */
using System;
using System.Collections.Generic;
using DBUtility;
using Services.MODEL;
using Services.PUBLIC;
using Services.MODEL.Balance.Pay;
namespace Services.DAL.Pay
{
    [ClassFirstLoad(true)]
    public class Frm_LoansAudit
    {
        public static ReturnValuesClass Audit(string strList)
        {
            try
            {
                var models = Services.PUBLIC.JSonMethod.Deserialize<List<Mdl_LoansAudit>>(strList);
                // A null result and an empty array such as "[]" both fail here, before any
                // connection is opened.
                if (models == null || models.Count < 1)
                {
                    return new ReturnValuesClass("未收到有效参数：Frm_LoansAudit.Audit", false);
                }
                using (var cn = new System.Data.SqlClient.SqlConnection(DbHelper.connectionString))
                {
                    if (cn.State != System.Data.ConnectionState.Open) cn.Open();
                    //开启一个事务
                    System.Data.SqlClient.SqlTransaction tran = cn.BeginTransaction();
                    //创建一个Command对象
                    var cmd = new System.Data.SqlClient.SqlCommand();
                    cmd.Connection = cn;
                    cmd.Transaction = tran;

                    // The same command is reused and only its text changes per model, so every
                    // statement runs on this connection and transaction in list order.
                    models.ForEach(l =>
                    {
                        cmd.CommandText = CommonClass.getMdlInsertQry(l);
                        cmd.ExecuteNonQuery();
                    });
                    // This is reached only if no statement threw. An exception skips the commit
                    // and leaves the using block, which closes the connection.
                    tran.Commit();
                }
                return new ReturnValuesClass();
            }
            catch (Exception ex)
            {
                return new ReturnValuesClass(ex.Message, false);
            }
        }
        public static ReturnValuesClass UnAudit(string strList)
        {
            try
            {
                var models = Services.PUBLIC.JSonMethod.Deserialize<List<Mdl_LoansAudit>>(strList);
                if (models == null || models.Count < 1)
                {
                    return new ReturnValuesClass("未收到有效参数：Frm_LoansAudit.UnAudit", false);
                }
                using (var cn = new System.Data.SqlClient.SqlConnection(DbHelper.connectionString))
                {
                    if (cn.State != System.Data.ConnectionState.Open) cn.Open();
                    //开启一个事务
                    System.Data.SqlClient.SqlTransaction tran = cn.BeginTransaction();
                    //创建一个Command对象
                    var cmd = new System.Data.SqlClient.SqlCommand();
                    cmd.Connection = cn;
                    cmd.Transaction = tran;

                    // This mirrors Audit, but each model yields a delete statement instead of an
                    // insert.
                    models.ForEach(l =>
                    {
                        cmd.CommandText = CommonClass.getMdlDeleteQry(l);
                        cmd.ExecuteNonQuery();
                    });
                    tran.Commit();
                }
                return new ReturnValuesClass();
            }
            catch (Exception ex)
            {
                return new ReturnValuesClass(ex.Message, false);
            }
        }
    }
}
