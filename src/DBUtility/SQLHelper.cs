/*
 * Runs SQL Server commands either on its own connection or inside a caller's connection and
 * transaction. Every method passes its command through Attach, which sets the connection from
 * GetSqlConnection and, when not autonomous, also sets the transaction. The connection is cached
 * in _conn and reused. It is opened only around one ExecuteNonQuery call or by the adapter during
 * Fill and Update, unless it is already open.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DBUtility
{
    /// <summary>
    /// CommonClass 实例方法用的数据库访问。自主时用自己的连接（连接串同 DbHelper），
    /// 否则在调用者给的连接和事务上执行
    /// </summary>
    public class SQLHelper
    {
        private bool _isAutonomy = true;
        private SqlTransaction _trans = null;
        private SqlConnection _conn = null;

        public SQLHelper()
        {
        }

        /// <summary>
        /// When isAutonomy is false, trans must belong to conn, since a command whose transaction
        /// is on another connection fails to execute.
        /// </summary>
        public SQLHelper(bool isAutonomy, SqlTransaction trans, SqlConnection conn)
        {
            _isAutonomy = isAutonomy;
            _trans = trans;
            _conn = conn;
        }

        /// <summary>
        /// 本对象的连接（每次返回同一个，已释放时换新的）
        /// </summary>
        public SqlConnection GetSqlConnection()
        {
            // a disposed SqlConnection has lost its connection string
            if (null == _conn || string.IsNullOrEmpty(_conn.ConnectionString)) _conn = new SqlConnection(DbHelper.connectionString);
            return _conn;
        }

        private SqlCommand Attach(SqlCommand cmd)
        {
            // A null command stays null, so DBAdapterUpdate can leave any of its commands unset.
            if (null == cmd) return null;
            cmd.Connection = GetSqlConnection();
            if (!_isAutonomy) cmd.Transaction = _trans;
            return cmd;
        }

        public DataSet ExecuteDataSet(string sql, string tableName)
        {
            DataSet ds = new DataSet();
            new SqlDataAdapter(Attach(new SqlCommand(sql))).Fill(ds, tableName);
            return ds;
        }

        public int ExecuteNonQuery(SqlCommand cmd)
        {
            Attach(cmd);
            // Closes only a connection it opened itself, so a caller's open connection and
            // transaction survive the call.
            bool openedHere = cmd.Connection.State != ConnectionState.Open;
            if (openedHere) cmd.Connection.Open();
            try
            {
                return cmd.ExecuteNonQuery();
            }
            finally
            {
                if (openedHere) cmd.Connection.Close();
            }
        }

        /// <summary>
        /// 执行并返回输出参数 outParamName 的值
        /// </summary>
        public string ExecuteNonQuery(SqlCommand cmd, string outParamName)
        {
            ExecuteNonQuery(cmd);
            // The parameter must already be in cmd.Parameters; a missing name throws, and a NULL
            // value comes back as an empty string.
            return Convert.ToString(cmd.Parameters[outParamName].Value);
        }

        public DataSet ConvertToDS(SqlCommand cmd)
        {
            DataSet ds = new DataSet();
            new SqlDataAdapter(Attach(cmd)).Fill(ds);
            return ds;
        }

        /// <summary>
        /// 结果的各个表依次命名为 tableNames
        /// </summary>
        public DataSet SelectDataSet(SqlCommand cmd, string[] tableNames)
        {
            SqlDataAdapter adapter = new SqlDataAdapter(Attach(cmd));
            for (int i = 0; i < tableNames.Length; i++)
            {
                // Example: names {"Head","Lines"} map Table to Head and Table1 to Lines; any
                // further result sets keep their default names.
                adapter.TableMappings.Add(i == 0 ? "Table" : "Table" + i, tableNames[i]);
            }
            DataSet ds = new DataSet();
            adapter.Fill(ds);
            return ds;
        }

        public bool DBAdapterUpdate(DataTable table, SqlCommand insert, SqlCommand update, SqlCommand delete)
        {
            SqlDataAdapter adapter = new SqlDataAdapter();
            adapter.InsertCommand = Attach(insert);
            adapter.UpdateCommand = Attach(update);
            adapter.DeleteCommand = Attach(delete);
            adapter.Update(table);
            return true;
        }
    }
}
