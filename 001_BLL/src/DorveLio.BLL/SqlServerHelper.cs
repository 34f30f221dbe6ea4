/*
 * Wraps ADO.NET access to one SQL Server database. The constructor decrypts the "ConnectionString"
 * app setting with Security.DESDecrypt and keeps one SqlConnection per instance. Command-based
 * methods open that connection through GetConn and close it through OutConn in a finally block,
 * while the adapter-based query methods pass it straight to SqlDataAdapter, whose Fill opens and
 * closes it when it starts out closed. The transactional helpers run a set of statements on one
 * SqlTransaction, commit at the end or roll back on the first exception, and report the outcome as
 * a return value ("OK", a count, an id, or the error text) instead of throwing. Calls on one
 * instance share the connection and the cmd and daa fields, so they must run one at a time.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using DorveLio.Help;
using System.Collections.Generic;

namespace DorveLio.BLL
{
    public class SqlServerHelper
    {
        //创建连接
        private SqlConnection conn;
        /// <summary>
        /// Reassigned by ExecuteNonQuery, ExecuteScalar and ExecuteSqlTran, so it always holds the
        /// command of the latest such call.
        /// </summary>
        private SqlCommand cmd;
        private SqlDataReader sdr;
        /// <summary>
        /// Set by each adapter-based query. It is disposed at the end of that call's using block,
        /// so the object left here is not reusable.
        /// </summary>
        private SqlDataAdapter daa;
        public SqlServerHelper()
        {
            // The setting must exist: if it is missing, ToString on null throws a
            // NullReferenceException while the helper is being constructed. The connection is only
            // created here, not opened.
            string sqlcon = Security.DESDecrypt(ConfigurationManager.AppSettings["ConnectionString"].ToString());

            conn = new SqlConnection(sqlcon);
        }

        private SqlConnection GetConn()
        {

            // Opens the connection only from the Closed state, so nested calls within one
            // operation reuse the already open connection.
            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }
            return conn;
        }

        private void OutConn()
        {
            // Closes only an open connection, so calling it twice, or after an adapter has already
            // closed it, does nothing.
            if (conn.State == ConnectionState.Open)
            {
                conn.Close();
            }
        }
        #region 单表保存操作
#region 单表多数据源保存
        /// <summary>
        /// 单表多数据源保存
        /// </summary>
        /// <param name="sqlPrimary">单表保存SQL,当需要返回标识时返回SCOPE_IDENTITY（）</param>
        /// <param name="ParaPrimary">参数</param>
        /// <param name="EntrySQL_Para">多数据源（单表明细）[Guid,子表保存Sql,当需要add标识时返回FKID=' {0}'] ,[参数]</param>
        public object ActionSaveData(string sqlPrimary, SqlParameter[] ParaPrimary, Dictionary<object[], SqlParameter[]> EntrySQL_Para)
        {
            // The header statement must return the new key as its first column, for example
            // through SELECT SCOPE_IDENTITY(), or return the existing id on update.
            using (SqlTransaction trans = this.GetConn().BeginTransaction())
            {
                //准备command对象
                SqlCommand com = new SqlCommand();
                try
                {
                    com = new SqlCommand(sqlPrimary, this.GetConn());
                    //添加参数
                    if (ParaPrimary != null)
                    {
                        com.Parameters.AddRange(ParaPrimary);
                    }
                    //挂到事务上去
                    com.Transaction = trans;
                    // The scalar result becomes FID, which is both the return value on success and
                    // the value inserted into every detail statement.
                    int FID = Convert.ToInt32(com.ExecuteScalar());
                    // Clears the header parameters so that the reused command carries only each
                    // detail statement's own parameters. A SqlParameter can belong to one
                    // collection at a time.
                    com.Parameters.Clear();
                    string EntrySql = "";
                    foreach (var item in EntrySQL_Para)
                    {
                        // Key index 1 holds the detail SQL as a format string, and key index 0
                        // only keeps the dictionary keys distinct. With FID 42, "select
                        // {0},FBillID" becomes "select 42,FBillID". Any other brace in the SQL
                        // makes string.Format throw, which rolls back the whole save.
                        EntrySql = string.Format(item.Key[1].ToString(), FID);
                        SqlParameter[] EntryPara = item.Value;
                        PrepareCommand(com, this.GetConn(), trans, EntrySql, EntryPara);
                        com.ExecuteNonQuery();
                        com.Parameters.Clear();
                    }

                    trans.Commit();

                    // The return type is object: an int id on success or the trimmed error text on
                    // failure, so callers must check which type they received.
                    return FID;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    return ex.Message.Trim();
                }
                finally
                {
                    this.OutConn();
                }
            }


        }
#endregion
        #endregion


        #region 原有connection数据库操作，不建议使用
        /// <summary>
        /// With no parameters, the command type alone selects plain SQL text or a stored procedure.
        /// Exceptions reach the caller after the finally block has closed the connection.
        /// </summary>
        public int ExecuteNonQuery(string cmdText, CommandType ct)//CommandType 参数选择StoredProcedure执行存储过程，选择Text执行sql语句
        {
            try
            {
                cmd = new SqlCommand(cmdText, GetConn());

                cmd.CommandType = ct;

                return cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {

                throw ex;
            }
            finally
            {
                this.OutConn();
            }
        }
        public int ExecuteScalar(string cmdText, SqlParameter[] SqlPara = null)
        {
            try
            {
                cmd = new SqlCommand(cmdText, GetConn());
                if (SqlPara != null)
                {
                    cmd.Parameters.AddRange(SqlPara);
                }
                // The first column of the first row is converted to int. With no rows, the scalar
                // is null and Convert.ToInt32 yields 0.
                return Convert.ToInt32(cmd.ExecuteScalar());

            }
            catch (Exception ex)
            {
                // Any failure, including a scalar that cannot be converted to int, is reported as
                // -999. Callers must therefore treat -999 as an error rather than a value.
                return -999;
            }
            finally
            {
                this.OutConn();
            }
        }
        //让方法带参数化
        public int ExecuteNonQuery(string cmdText, SqlParameter[] paras, CommandType ct = CommandType.Text)//CommandType 参数选择StoredProcedure执行存储过程，选择Text执行sql语句,带参数化
        {
            try
            {
                cmd = new SqlCommand(cmdText, GetConn());

                cmd.CommandType = ct;
                // Unlike the other overloads, paras must not be null here: AddRange(null) throws,
                // and the exception is rethrown after the connection is closed.
                cmd.Parameters.AddRange(paras);
                return cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {

                throw ex;
            }
            finally
            {
                this.OutConn();
            }
        }
        //返回DataTable不带参数，支持SQL，存储过
        public DataTable ExecuteQuery(string cmdText, CommandType ct)
        {
            DataTable dt = new DataTable();
            // Uses the conn field directly, not GetConn. Fill opens a closed connection and closes
            // it again, but leaves an already open connection open.
            using (SqlDataAdapter da = daa = new SqlDataAdapter(cmdText, conn))
            {
                daa.SelectCommand.CommandType = ct;
                da.Fill(dt);
                
            }
            // The result table is always named DataTable1, whatever the query is.
            dt.TableName = "DataTable1";
            return dt;
        }
        //返回DataTable带参数，支持SQL，存储过
        public DataTable ExecuteQuery(string cmdText, SqlParameter[] paras = null, CommandType ct = CommandType.Text)
        {
            DataTable dt = new DataTable();
            using (SqlDataAdapter da = daa = new SqlDataAdapter(cmdText, conn))
            {
                daa.SelectCommand.CommandType = ct;
                if (paras != null)
                {
                    daa.SelectCommand.Parameters.AddRange(paras);
                }
                da.Fill(dt);

            }
            dt.TableName = "DataTable1";
            return dt;
        }

        //返回DataSet
        public DataSet GetDataSet(string cmdText, SqlParameter[] paras = null, CommandType ct = CommandType.Text)
        {
            DataSet ds = new DataSet();
            using (SqlDataAdapter da = daa = new SqlDataAdapter(cmdText, conn))
            {
                da.SelectCommand.CommandType = ct;
                if (paras != null)
                {
                    da.SelectCommand.Parameters.AddRange(paras);
                }
                // Each result set of a multi-statement batch becomes its own table, named Table,
                // Table1, Table2 and so on in order. Exceptions from Fill propagate to the caller.
                da.Fill(ds);
            }
            return ds;
        }

        //返回DataSet
        public DataSet GetDataSet(Dictionary<string, string> TableName_sql, SqlParameter[] paras, CommandType ct)
        {
            DataSet ds = new DataSet();
            string cmdtxt = "";
            foreach (var item in TableName_sql.Keys)
            {
                // The SQL values are concatenated into one batch in key order, so the position of
                // each SELECT must match the position of its key.
                cmdtxt += TableName_sql[item] + Environment.NewLine;
            }
            using (SqlDataAdapter da = daa = new SqlDataAdapter(cmdtxt, conn))
            {
                int y=0;
                foreach (var item in TableName_sql.Keys)
                {
                    // Fill with source name "srcTable" names the result sets srcTable, srcTable1,
                    // srcTable2, and so on, and these mappings rename them to the keys. For
                    // example, keys "Head" and "Entry" produce tables Head and Entry, provided
                    // each SQL returns exactly one result set.
                    if(y==0)
                        da.TableMappings.Add("srcTable",item);
                    else
                        da.TableMappings.Add("srcTable"+y.ToString(),item);
                    y++;
                }
                da.SelectCommand.CommandType = ct;
                if (paras != null)
                {
                    da.SelectCommand.Parameters.AddRange(paras);
                }
                da.Fill(ds, "srcTable");
            }
            return ds;
        }

        //批量执行SQL语句(不带参数)
        public string ExecuteSqlTran(List<string> SQLStringList)
        {
            SqlConnection conn = GetConn();
            try
            {
                SqlTransaction tx = conn.BeginTransaction();
                cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = tx;
                try
                {
                    for (int n = 0; n < SQLStringList.Count; n++)
                    {
                        string strsql = SQLStringList[n];
                        // Entries whose trimmed length is 0 or 1 are skipped, so blank list items
                        // do not run.
                        if (strsql.Trim().Length > 1)
                        {
                            cmd.CommandText = strsql;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    tx.Commit();
                    // "OK" is returned only after every statement ran and the commit succeeded.
                    // Otherwise the trimmed error text is returned after rollback. If
                    // BeginTransaction itself throws, the exception propagates.
                    return "OK";
                }
                catch (Exception ex)
                {
                    tx.Rollback();
                    return ex.Message.Trim();
                }
            }
            finally
            {
                this.OutConn();
            }
        }

        //批量执行SQL语句(包含参数)
        public string ExecuteSqlTranParas(Dictionary<object[], SqlParameter[]> SQLStringList)
        {
            using (SqlTransaction trans = this.GetConn().BeginTransaction())
            {
                //准备command对象
                SqlCommand com = new SqlCommand();
                try
                {
                    foreach (var item in SQLStringList)
                    {
                        // Only key index 1, the SQL text, is read. Key index 0 only keeps keys
                        // distinct, so the same SQL can appear more than once.
                        string strsql = item.Key[1].ToString();
                        SqlParameter[] sp = item.Value;
                        PrepareCommand(com, this.GetConn(), trans, strsql, sp);
                        com.ExecuteNonQuery();
                        com.Parameters.Clear();
                    }
                    trans.Commit();
                    // An empty dictionary commits an empty transaction and still returns "OK".
                    return "OK";
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    return ex.Message.Trim();
                }
                finally
                {
                    this.OutConn();
                }
            }


        }
        //批量执行SQL语句.并返回影响行序
        public int ExecuteSqlTranParasInt(Dictionary<string[], object> SQLStringList)
        {
            using (SqlTransaction trans = this.GetConn().BeginTransaction())
            {
                //准备command对象
                SqlCommand com = new SqlCommand();
                int count = 0;
                try
                {
                    foreach (var item in SQLStringList)
                    {
                        string strsql = item.Key[1];
                        SqlParameter[] sp = (SqlParameter[])item.Value;
                        PrepareCommand(com, this.GetConn(), trans, strsql, sp);
                        // This counts statements that affected at least one row, not total rows:
                        // statements affecting 2, 0 and 5 rows give 2. A statement run under SET
                        // NOCOUNT ON reports -1 and is not counted.
                        if (com.ExecuteNonQuery() > 0)
                        {
                            count++;
                        }
                        com.Parameters.Clear();
                    }
                    trans.Commit();
                    
                    return count;

                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    // Any failure, including a dictionary value that is not a SqlParameter[],
                    // rolls everything back and returns -1.
                    return -1;
                }
                finally
                {
                    this.OutConn();
                }
            }
        }

        private static void PrepareCommand(SqlCommand cmd, SqlConnection conn, SqlTransaction trans, string cmdText, SqlParameter[] cmdParms)
        {
            cmd.Connection = conn;
            cmd.CommandText = cmdText;

            if (trans != null)
            {
                //挂到事务上
                cmd.Transaction = trans;
            }

            cmd.CommandType = CommandType.Text;

            if (cmdParms != null)
            {
                foreach (SqlParameter parameter in cmdParms)
                {
                    // A parameter whose Value is null is sent as SQL NULL through DBNull.Value.
                    // Otherwise ADO.NET leaves the parameter out and the server reports it as
                    // missing.
                    if ((parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Input) && (parameter.Value == null))
                    {
                        parameter.Value = DBNull.Value;
                    }
                    // The parameter objects themselves are attached to this command, so callers
                    // clear the collection after each execution before the command is reused.
                    cmd.Parameters.Add(parameter);
                }
            }

        }
        #region 海量数据插入
        /// <summary>
        /// 海量数据插入(数目大于1000)
        /// </summary>
        /// <param name="dt">目标插入数据</param>
        /// <param name="TabelName">目标表名</param>
        public string InsertTable100(DataTable dt, string TabelName)
        {
            DataColumnCollection dc = dt.Columns;
            try
            {
                using (SqlBulkCopy bulkCopy = new SqlBulkCopy
                 (GetConn()))
                {
                    bulkCopy.BatchSize = 1000; //每批处理的行数
                    bulkCopy.BulkCopyTimeout =
                   60; //超时之前操作完成所允许的秒数,如果超时则事务不会提交
                    bulkCopy.NotifyAfter = 10000; //在插入10000行之后调用
                    bulkCopy.DestinationTableName = TabelName;
                    for (int i = 0; i < dc.Count; i++)
                    {
                        // Columns are mapped by identical name, so every DataTable column name
                        // must exist in the destination table.
                        bulkCopy.ColumnMappings.Add(dc[i].ColumnName, dc[i].ColumnName);
                    }
                    // Rows are sent in batches of 1000 with a 60-second timeout. The result is
                    // "OK" or the exception message, and the connection is closed in either case.
                    bulkCopy.WriteToServer(dt);

                    
                }
                return "OK";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            finally
            {
                this.OutConn();
            }
        }

         //单数据源大数据插入
        public string InsertTable1001(DataTable dt, string TabelName)
        {
            DataColumnCollection dc = dt.Columns;
            try
            {
                // Same bulk copy as InsertTable100, with the same name mapping, batch size,
                // timeout and return values.
                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(GetConn()))
                {
                    bulkCopy.BatchSize = 1000; //每批处理的行数
                    bulkCopy.BulkCopyTimeout = 60; //超时之前操作完成所允许的秒数,如果超时则事务不会提交
                    bulkCopy.NotifyAfter = 10000; //在插入10000行之后调用
                    bulkCopy.DestinationTableName = TabelName;
                    for (int i = 0; i < dc.Count; i++)
                    {
                        bulkCopy.ColumnMappings.Add(dc[i].ColumnName, dc[i].ColumnName);
                    }
                    bulkCopy.WriteToServer(dt);

                }
                return "OK";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            finally
            {
                this.OutConn();
            }
        }
        #endregion
        #endregion
    }
}
