// Stand-in for SQL Server's client (System.Data.SqlClient), running on SQLite (Mono.Data.Sqlite).
// This file: the SqlClient types and members SqlServerHelper and the BLL use. The connection string's
// "Data Source" names the SQLite file (relative to the program's folder); a missing file is created
// from the schema scripts in the program's db folder.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : IDisposable
    {
        readonly string path;
        internal TSqlEngine Engine;

        public SqlConnection(string connectionString)
        {
            string source = (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"];
            path = Path.IsPathRooted(source) ? source : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, source);
        }

        public ConnectionState State => Engine == null ? ConnectionState.Closed : ConnectionState.Open;

        /// <summary>
        /// Opening an open connection keeps its session in this stub, unlike SqlClient, which
        /// throws InvalidOperationException.
        /// </summary>
        public void Open() => Engine = Engine ?? new TSqlEngine(path);

        /// <summary>Ends the session: its temp tables go, an open transaction is rolled back.</summary>
        public void Close()
        {
            Engine?.Dispose();
            Engine = null;
        }

        public void Dispose() => Close();

        public SqlTransaction BeginTransaction()
        {
            Engine.Begin();
            return new SqlTransaction(Engine);
        }
    }

    public sealed class SqlTransaction : IDisposable
    {
        readonly TSqlEngine engine;
        bool done;

        internal SqlTransaction(TSqlEngine engine) { this.engine = engine; }

        public void Commit() { done = true; engine.Commit(); }

        public void Rollback() { done = true; engine.Rollback(); }

        public void Dispose() { if (!done) Rollback(); }
    }

    public sealed class SqlParameter
    {
        public SqlParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
    }

    public sealed class SqlParameterCollection : List<SqlParameter>
    {
        /// <summary>Like SqlClient, refuses a null parameter (ArgumentNullException).</summary>
        public new void AddRange(IEnumerable<SqlParameter> values)
        {
            foreach (var p in values ?? throw new ArgumentNullException(nameof(values))) if (p == null) throw new ArgumentNullException(nameof(values));
            base.AddRange(values);
        }
    }

    public sealed class SqlCommand : IDisposable
    {
        public SqlCommand() { }

        public SqlCommand(string cmdText, SqlConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public SqlConnection Connection { get; set; }
        public SqlTransaction Transaction { get; set; }
        public SqlParameterCollection Parameters { get; } = new SqlParameterCollection();

        /// <summary>Runs the batch or procedure; SQLite's "no such column" is answered as SQL Server's "Invalid column name".</summary>
        internal TSqlEngine.Result Run()
        {
            try
            {
                return CommandType == CommandType.StoredProcedure ? Connection.Engine.RunProcedure(CommandText, Parameters) : Connection.Engine.Run(CommandText, Parameters);
            }
            catch (Exception ex)
            {
                var column = System.Text.RegularExpressions.Regex.Match(ex.Message, @"no such column: (?:\S+\.)?\[?([^\s\]]+)");
                if (!column.Success) throw;
                // This stub throws a DataException, where SqlClient raises a SqlException for the
                // same message.
                throw new DataException("Invalid column name '" + column.Groups[1].Value + "'.", ex);
            }
        }

        /// <summary>Rows affected by the batch's INSERT/UPDATE/DELETE statements, -1 when it ran none.</summary>
        public int ExecuteNonQuery() => Run().Affected;

        /// <summary>First column of the first row of the first result set; null when there is none.</summary>
        public object ExecuteScalar()
        {
            var tables = Run().Tables;
            return tables.Count > 0 && tables[0].Rows.Count > 0 && tables[0].Columns.Count > 0 ? tables[0].Rows[0][0] : null;
        }

        public void Dispose() { }
    }

    public sealed class SqlDataAdapter : IDisposable
    {
        public SqlDataAdapter(string selectCommandText, SqlConnection selectConnection)
        {
            SelectCommand = new SqlCommand(selectCommandText, selectConnection);
        }

        public SqlCommand SelectCommand { get; set; }
        public DataTableMappingCollection TableMappings { get; } = new DataTableMappingCollection();

        /// <summary>Like SqlClient, opens a closed connection for the command and closes it again.</summary>
        TSqlEngine.Result Run()
        {
            bool closed = SelectCommand.Connection.State == ConnectionState.Closed;
            if (closed) SelectCommand.Connection.Open();
            try { return SelectCommand.Run(); }
            finally { if (closed) SelectCommand.Connection.Close(); }
        }

        /// <summary>Fills the table with the first result set.</summary>
        public int Fill(DataTable dataTable)
        {
            var tables = Run().Tables;
            if (tables.Count == 0) return 0;
            dataTable.Merge(tables[0]);
            return tables[0].Rows.Count;
        }

        /// <summary>One table per result set, named Table, Table1, ...</summary>
        public int Fill(DataSet dataSet) => Fill(dataSet, "Table");

        /// <summary>One table per result set, named srcTable, srcTable1, ... or what TableMappings maps those names to.</summary>
        public int Fill(DataSet dataSet, string srcTable)
        {
            var tables = Run().Tables;
            for (int i = 0; i < tables.Count; i++)
            {
                string name = srcTable + (i == 0 ? "" : i.ToString());
                tables[i].TableName = TableMappings.Contains(name) ? TableMappings[name].DataSetTable : name;
                dataSet.Tables.Add(tables[i]);
            }
            return tables.Sum(t => t.Rows.Count);
        }

        public void Dispose() { }
    }

    /// <summary>Bulk insert as one INSERT per row.</summary>
    public sealed class SqlBulkCopy : IDisposable
    {
        readonly SqlConnection connection;

        public SqlBulkCopy(SqlConnection connection) { this.connection = connection; }

        /// <summary>
        /// BatchSize, BulkCopyTimeout and NotifyAfter are stored but ignored by this stub, while
        /// SqlClient applies them.
        /// </summary>
        public int BatchSize { get; set; }
        public int BulkCopyTimeout { get; set; }
        public int NotifyAfter { get; set; }
        public string DestinationTableName { get; set; }
        public Dictionary<string, string> ColumnMappings { get; } = new Dictionary<string, string>();

        public void WriteToServer(DataTable table)
        {
            // With no mappings this stub lists no columns, unlike SqlClient, which maps columns by
            // position.
            var maps = ColumnMappings.ToList();
            string sql = "INSERT INTO " + TSqlTranslator.Ident(DestinationTableName.Split('.').Last().Trim('[', ']'))
                + " (" + string.Join(", ", maps.Select(m => TSqlTranslator.Ident(m.Value))) + ") VALUES (" + string.Join(", ", maps.Select((m, i) => "@p" + i)) + ")";
            connection.Engine.Insert(sql, table.Rows.Cast<DataRow>().Select(r => maps.Select(m => r[m.Key]).ToArray()));
        }

        public void Dispose() { }
    }

    public sealed class SqlDataReader
    {
    }
}
