// Stand-in for SQL Server's client (System.Data.SqlClient), running on SQLite (Mono.Data.Sqlite).
// This file: one open database session. Parses each batch with ScriptDom, runs the control flow and the
// variables itself (IF/WHILE/DECLARE/SET/EXEC/transactions) and each query through SQLite (TSqlTranslator).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    internal sealed class TSqlEngine : IDisposable
    {
        public sealed class Result
        {
            public readonly List<DataTable> Tables = new List<DataTable>();
            public int Affected = -1;
        }

        sealed class Scope
        {
            public readonly Dictionary<string, object> Vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            public readonly Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public List<string> Temps;   // temp tables a procedure creates (dropped when it ends)
            public readonly Result Result;
            public int RowCount;
            public Scope(Result r) { Result = r; }
        }

        enum Flow { Next, Return, Break, Continue }

        static readonly object createLock = new object();
        static readonly Dictionary<string, TSqlFragment> parsedObjects = new Dictionary<string, TSqlFragment>();
        readonly SqliteConnection db;
        readonly Dictionary<string, bool> identityTables = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        int tranCount;
        object identity = DBNull.Value;

        public TSqlEngine(string path)
        {
            TSqlFunctions.Register();
            lock (createLock)
                if (!File.Exists(path)) Create(path);
            db = Open(path);
        }

        TSqlEngine(SqliteConnection db) { this.db = db; }

        static SqliteConnection Open(string path)
        {
            var c = new SqliteConnection("Data Source=" + path);
            c.Open();
            using (var cmd = new SqliteCommand("PRAGMA busy_timeout=30000", c)) cmd.ExecuteNonQuery();
            return c;
        }

        /// <summary>A new database file from the schema scripts (db/*.sql in the program's folder, batches split on GO lines).</summary>
        static void Create(string path)
        {
            string tmp = path + ".creating";
            File.Delete(tmp);
            using (var e = new TSqlEngine(Open(tmp)))
            {
                e.Exec("PRAGMA journal_mode=WAL");
                e.Exec("CREATE TABLE __tsql_objects (name TEXT PRIMARY KEY COLLATE NOCASE, definition TEXT)");
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db");
                foreach (var file in Directory.GetFiles(dir, "*.sql").OrderBy(f => f, StringComparer.Ordinal))
                    foreach (var batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                        if (batch.Trim().Length > 0)
                            try { e.Run(batch, new SqlParameter[0]); }
                            catch (Exception ex) { throw new DataException(Path.GetFileName(file) + ": " + ex.Message + " in batch: " + batch.Trim().Split('\n')[0], ex); }
            }
            File.Move(tmp, path);
        }

        public void Dispose() => db.Dispose();

        // ---- transactions (SqlTransaction and BEGIN/COMMIT/ROLLBACK TRAN share the count) ----

        public void Begin() { if (tranCount++ == 0) Exec("BEGIN IMMEDIATE"); }

        public void Commit() { if (tranCount > 0 && --tranCount == 0) Exec("COMMIT"); }

        public void Rollback() { if (tranCount > 0) { tranCount = 0; Exec("ROLLBACK"); } }

        /// <summary>Like SQL Server, a COMMIT or ROLLBACK statement with no open transaction is an error.</summary>
        void InTransaction(string statement)
        {
            if (tranCount == 0) throw new DataException("The " + statement + " TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        }

        // ---- entry points ----

        public Result Run(string text, IEnumerable<SqlParameter> ps)
        {
            var result = new Result();
            int tran = tranCount;
            try
            {
                IList<ParseError> errors;
                var script = (TSqlScript)new TSql160Parser(true).Parse(new StringReader(text), out errors);
                if (errors.Count > 0) throw new DataException("Incorrect syntax near line " + errors[0].Line + ": " + errors[0].Message);
                foreach (var batch in script.Batches)
                {
                    var sc = new Scope(result);
                    foreach (var p in ps) sc.Vars["@" + p.ParameterName.TrimStart('@')] = TSqlFunctions.ToDb(p.Value);
                    Block(batch.Statements, sc);
                }
            }
            catch
            {
                // When the batch began outside a transaction, any error rolls back whatever
                // transaction it opened. SQL Server, without XACT_ABORT, leaves that transaction
                // open after most statement errors.
                if (tran == 0) Rollback();
                throw;
            }
            return result;
        }

        public Result RunProcedure(string name, IEnumerable<SqlParameter> ps)
        {
            var result = new Result();
            string bare = name.Trim().Split('.').Last().Trim('[', ']');
            ExecProcedure(bare, ps.Select(p => ("@" + p.ParameterName.TrimStart('@'), TSqlFunctions.ToDb(p.Value))).ToList(), result);
            return result;
        }

        // ---- statements ----

        Flow Block(IEnumerable<TSqlStatement> statements, Scope sc)
        {
            foreach (var s in statements)
            {
                var f = Exec(s, sc);
                if (f != Flow.Next) return f;
            }
            return Flow.Next;
        }

        TSqlTranslator Translator() => new TSqlTranslator(FindObject);

        Flow Exec(TSqlStatement st, Scope sc)
        {
            var t = Translator();
            switch (st)
            {
                case BeginEndBlockStatement b: return Block(b.StatementList.Statements, sc);
                case IfStatement i:
                    return Condition(i.Predicate, sc) ? Exec(i.ThenStatement, sc) : i.ElseStatement != null ? Exec(i.ElseStatement, sc) : Flow.Next;
                case WhileStatement w:
                    while (Condition(w.Predicate, sc))
                    {
                        var f = Exec(w.Statement, sc);
                        if (f == Flow.Return) return f;
                        if (f == Flow.Break) break;
                    }
                    return Flow.Next;
                // RETURN ends the batch or procedure, but any return value is dropped, unlike SQL
                // Server, where RETURN n sets the procedure's return code.
                case ReturnStatement _: return Flow.Return;
                case BreakStatement _: return Flow.Break;
                case ContinueStatement _: return Flow.Continue;
                case DeclareVariableStatement d:
                    foreach (var v in d.Declarations)
                    {
                        string type = TSqlTranslator.TypeName(v.DataType);
                        sc.Types[v.VariableName.Value] = type;
                        sc.Vars[v.VariableName.Value] = v.Value == null ? DBNull.Value : TSqlFunctions.ConvertTo(type, Eval(v.Value, sc), null);
                    }
                    break;
                case SetVariableStatement s when s.Expression != null:
                    object value = Eval(s.Expression, sc);
                    if (s.AssignmentKind == AssignmentKind.AddEquals) value = TSqlFunctions.Add(Variable(s.Variable.Name, sc), value);
                    Assign(s.Variable.Name, value, sc);
                    break;
                case SelectStatement s: Select(s, sc); break;
                case InsertStatement s:
                    Dml(t.Insert(s), t, sc);
                    var target = s.InsertSpecification.Target as NamedTableReference;
                    if (target != null && HasIdentity(target.SchemaObject.BaseIdentifier.Value))
                        identity = sc.RowCount > 0 ? Scalar("SELECT last_insert_rowid()", t, sc) : DBNull.Value;
                    break;
                case UpdateStatement s: Dml(t.Update(s), t, sc); break;
                case DeleteStatement s: Dml(t.Delete(s), t, sc); break;
                case CreateTableStatement c:
                    foreach (var sql in t.CreateTable(c)) Exec(sql);
                    Created(c.SchemaObjectName.BaseIdentifier.Value, sc);
                    break;
                case CreateViewStatement v: Exec(t.CreateView(v)); break;
                case CreateIndexStatement c: Exec(t.CreateIndex(c)); break;
                case DropTableStatement d:
                    foreach (var o in d.Objects) Exec("DROP TABLE " + (d.IsIfExists ? "IF EXISTS " : "") + TSqlTranslator.Ident(o.BaseIdentifier.Value));
                    identityTables.Clear();
                    break;
                case DropViewStatement d:
                    foreach (var o in d.Objects) Exec("DROP VIEW " + (d.IsIfExists ? "IF EXISTS " : "") + TSqlTranslator.Ident(o.BaseIdentifier.Value));
                    break;
                case ProcedureStatementBody p: Store(p.ProcedureReference.Name.BaseIdentifier.Value, p); break;
                case FunctionStatementBody f: Store(f.Name.BaseIdentifier.Value, f); break;
                case ExecuteStatement e:
                    var proc = e.ExecuteSpecification.ExecutableEntity as ExecutableProcedureReference;
                    // EXEC of a string throws here, unlike SQL Server, which runs the string as
                    // dynamic SQL.
                    if (proc == null) throw new NotSupportedException("EXEC of a string is not supported.");
                    ExecProcedure(proc.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value,
                        proc.Parameters.Select(p => (p.Variable?.Name, Eval(p.ParameterValue, sc))).ToList(), sc.Result);
                    break;
                case BeginTransactionStatement _: Begin(); break;
                case CommitTransactionStatement _: InTransaction("COMMIT"); Commit(); break;
                case RollbackTransactionStatement _: InTransaction("ROLLBACK"); Rollback(); break;
                // SET options such as NOCOUNT and PRINT are ignored. A PRINT sends nothing, unlike
                // SQL Server, which returns its text to the client as an informational message.
                case PredicateSetStatement _: case PrintStatement _: break;
                default: throw new NotSupportedException("T-SQL statement not supported by the SQLite stand-in: " + st.GetType().Name);
            }
            return Flow.Next;
        }

        void Select(SelectStatement s, Scope sc)
        {
            var t = Translator();
            string sql = t.E(s);
            var sets = (s.QueryExpression as QuerySpecification)?.SelectElements.OfType<SelectSetVariable>().ToList();
            if (sets != null && sets.Count > 0)
            {
                using (var cmd = Command(sql, t, sc))
                using (var r = cmd.ExecuteReader())
                {
                    sc.RowCount = 0;
                    while (r.Read())
                    {
                        sc.RowCount++;
                        for (int i = 0; i < sets.Count; i++) Assign(sets[i].Variable.Name, TSqlFunctions.ToDb(Raw(r, i)), sc);
                    }
                }
                return;
            }
            DataTable table;
            using (var cmd = Command(sql, t, sc)) table = Read(cmd, Hints(s.QueryExpression));
            sc.RowCount = table.Rows.Count;
            if (s.Into == null) sc.Result.Tables.Add(table);
            else SelectInto(table, s.Into.BaseIdentifier.Value, sc);
        }

        /// <summary>Types of the select-list expressions (first SELECT of a UNION); null stands for one * (any number of columns).</summary>
        static List<Type> Hints(QueryExpression q)
        {
            while (!(q is QuerySpecification))
                q = q is BinaryQueryExpression b ? b.FirstQueryExpression : ((QueryParenthesisExpression)q).QueryExpression;
            return ((QuerySpecification)q).SelectElements.Select(e => e is SelectScalarExpression s ? TSqlTranslator.Hint(s.Expression) ?? typeof(object) : null).ToList();
        }

        /// <summary>SELECT ... INTO: a new table typed like the result, filled in result order.</summary>
        void SelectInto(DataTable table, string name, Scope sc)
        {
            var cols = table.Columns.Cast<DataColumn>().Select(c => TSqlTranslator.Ident(c.ColumnName) + " " + SqlType(c.DataType));
            Exec("CREATE " + (name.StartsWith("#") ? "TEMP " : "") + "TABLE " + TSqlTranslator.Ident(name) + " (" + string.Join(", ", cols) + ")");
            Created(name, sc);
            string ps = string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => "@p" + c.Ordinal));
            Insert("INSERT INTO " + TSqlTranslator.Ident(name) + " VALUES (" + ps + ")", table.Rows.Cast<DataRow>().Select(r => r.ItemArray));
        }

        /// <summary>Runs a prepared INSERT (parameters @p0, @p1 ...) once per row, in one savepoint.</summary>
        public void Insert(string sql, IEnumerable<object[]> rows)
        {
            Exec("SAVEPOINT tsql_rows");
            try
            {
                using (var cmd = new SqliteCommand(sql, db))
                    foreach (var row in rows)
                    {
                        cmd.Parameters.Clear();
                        for (int i = 0; i < row.Length; i++) cmd.Parameters.Add(new SqliteParameter("@p" + i, TSqlFunctions.ToDb(row[i])));
                        cmd.ExecuteNonQuery();
                    }
                Exec("RELEASE tsql_rows");
            }
            catch
            {
                Exec("ROLLBACK TO tsql_rows");
                Exec("RELEASE tsql_rows");
                throw;
            }
        }

        static string SqlType(Type t) =>
            t == typeof(int) || t == typeof(short) || t == typeof(byte) ? "int" : t == typeof(long) ? "bigint" : t == typeof(bool) ? "bit"
            : t == typeof(DateTime) ? "datetime" : t == typeof(decimal) ? "decimal" : t == typeof(double) || t == typeof(float) ? "float"
            : t == typeof(Guid) ? "uniqueidentifier COLLATE NOCASE" : "nvarchar COLLATE NOCASE";

        void Created(string table, Scope sc)
        {
            identityTables.Clear();
            if (table.StartsWith("#")) sc.Temps?.Add(table);
        }

        void Dml(string sql, TSqlTranslator t, Scope sc)
        {
            using (var cmd = Command(sql, t, sc)) sc.RowCount = cmd.ExecuteNonQuery();
            sc.Result.Affected = Math.Max(sc.Result.Affected, 0) + sc.RowCount;
        }

        bool HasIdentity(string table)
        {
            if (table.StartsWith("#")) return false;
            if (!identityTables.TryGetValue(table, out bool has))
                using (var cmd = new SqliteCommand("SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @n COLLATE NOCASE", db))
                {
                    cmd.Parameters.Add(new SqliteParameter("@n", table));
                    identityTables[table] = has = (cmd.ExecuteScalar() as string ?? "").Contains("INTEGER PRIMARY KEY");
                }
            return has;
        }

        // ---- stored procedures and functions (kept as their CREATE text in __tsql_objects) ----

        void Store(string name, TSqlStatement st)
        {
            string text = string.Concat(st.ScriptTokenStream.Skip(st.FirstTokenIndex).Take(st.LastTokenIndex - st.FirstTokenIndex + 1).Select(k => k.Text));
            using (var cmd = new SqliteCommand("INSERT OR REPLACE INTO __tsql_objects (name, definition) VALUES (@n, @d)", db))
            {
                cmd.Parameters.Add(new SqliteParameter("@n", name));
                cmd.Parameters.Add(new SqliteParameter("@d", text));
                cmd.ExecuteNonQuery();
            }
        }

        TSqlFragment FindObject(string name)
        {
            string text;
            using (var cmd = new SqliteCommand("SELECT definition FROM __tsql_objects WHERE name = @n", db))
            {
                cmd.Parameters.Add(new SqliteParameter("@n", name));
                text = cmd.ExecuteScalar() as string;
            }
            if (text == null) return null;
            lock (parsedObjects)
            {
                if (!parsedObjects.TryGetValue(text, out TSqlFragment f))
                {
                    IList<ParseError> errors;
                    var script = (TSqlScript)new TSql160Parser(true).Parse(new StringReader(text), out errors);
                    parsedObjects[text] = f = script.Batches[0].Statements[0];
                }
                return f;
            }
        }

        void ExecProcedure(string name, List<(string name, object value)> args, Result result)
        {
            var proc = FindObject(name) as ProcedureStatementBody;
            if (proc == null) throw new DataException("Could not find stored procedure '" + name + "'.");
            var sc = new Scope(result) { Temps = new List<string>() };
            for (int i = 0; i < proc.Parameters.Count; i++)
            {
                var p = proc.Parameters[i];
                string pn = p.VariableName.Value, type = TSqlTranslator.TypeName(p.DataType);
                int k = args.FindIndex(a => pn.Equals(a.name, StringComparison.OrdinalIgnoreCase));
                object v = k >= 0 ? args[k].value : i < args.Count && args[i].name == null ? args[i].value : p.Value != null ? Eval(p.Value, sc) : DBNull.Value;
                sc.Types[pn] = type;
                sc.Vars[pn] = TSqlFunctions.ConvertTo(type, v, null);
            }
            try { Block(proc.StatementList.Statements, sc); }
            finally { foreach (var temp in sc.Temps) Exec("DROP TABLE IF EXISTS " + TSqlTranslator.Ident(temp)); }
        }

        // ---- expressions and variables ----

        object Variable(string name, Scope sc)
        {
            switch (name.ToUpperInvariant())
            {
                // @@ERROR is always 0 here, because a failing statement throws instead of
                // continuing. In SQL Server it holds the error number of the previous statement.
                case "@@ERROR": return 0L;
                // Only SELECT and INSERT/UPDATE/DELETE update this count. A SET assignment, PRINT
                // or BEGIN/COMMIT leaves it unchanged here, while SQL Server sets it to 1 after a
                // simple assignment and to 0 after PRINT or BEGIN/COMMIT.
                case "@@ROWCOUNT": return (long)sc.RowCount;
                case "@@IDENTITY": return identity;
                case "@@TRANCOUNT": return (long)tranCount;
            }
            if (sc.Vars.TryGetValue(name, out object v)) return v;
            throw new DataException("Must declare the scalar variable \"" + name + "\".");
        }

        void Assign(string name, object value, Scope sc)
        {
            Variable(name, sc);
            sc.Vars[name] = sc.Types.TryGetValue(name, out string type) ? TSqlFunctions.ConvertTo(type, value, null) : value;
        }

        object Eval(ScalarExpression e, Scope sc)
        {
            var t = Translator();
            return Scalar("SELECT " + t.E(e), t, sc);
        }

        bool Condition(BooleanExpression e, Scope sc)
        {
            var t = Translator();
            return Convert.ToInt64(Scalar("SELECT CASE WHEN " + t.E(e) + " THEN 1 ELSE 0 END", t, sc)) == 1;
        }

        object Scalar(string sql, TSqlTranslator t, Scope sc)
        {
            using (var cmd = Command(sql, t, sc)) return TSqlFunctions.ToDb(cmd.ExecuteScalar());
        }

        SqliteCommand Command(string sql, TSqlTranslator t, Scope sc)
        {
            var cmd = new SqliteCommand(sql, db);
            foreach (var v in t.Variables) cmd.Parameters.Add(new SqliteParameter(TSqlTranslator.ParamName(v), Variable(v, sc)));
            return cmd;
        }

        void Exec(string sql)
        {
            using (var cmd = new SqliteCommand(sql, db)) cmd.ExecuteNonQuery();
        }

        // ---- results ----

        static object Raw(SqliteDataReader r, int i)
        {
            try { return r.GetValue(i); }
            catch (FormatException) { return r.GetString(i); }
        }

        /// <summary>A result set as SqlClient fills it: columns typed by the declared column types, else by the expressions (hints), else by the values; names made unique.</summary>
        static DataTable Read(SqliteCommand cmd, List<Type> hints)
        {
            using (var r = cmd.ExecuteReader())
            {
                int n = r.FieldCount;
                var names = new string[n];
                var types = new Type[n];
                int star = hints.IndexOf(null), after = hints.Count - star - 1;
                for (int i = 0; i < n; i++)
                {
                    names[i] = r.GetName(i);
                    Type hint = star < 0 ? (i < hints.Count ? hints[i] : null) : i < star ? hints[i] : i >= n - after && hints.LastIndexOf(null) == star ? hints[i - n + hints.Count] : null;
                    types[i] = TSqlTranslator.ClrType(r.GetDataTypeName(i)) ?? (hint == typeof(object) ? null : hint);
                }
                var rows = new List<object[]>();
                while (r.Read())
                {
                    var row = new object[n];
                    for (int i = 0; i < n; i++) row[i] = Raw(r, i);
                    rows.Add(row);
                }
                var table = new DataTable();
                UniqueNames(names);
                for (int i = 0; i < n; i++) table.Columns.Add(names[i], types[i] ?? InferType(rows, i));
                table.BeginLoadData();
                foreach (var row in rows)
                {
                    for (int i = 0; i < n; i++) row[i] = Cast(row[i], table.Columns[i].DataType);
                    table.LoadDataRow(row, true);
                }
                table.EndLoadData();
                return table;
            }
        }

        static readonly Regex IsoDateTime = new Regex(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}(\.\d{1,7})?$");

        /// <summary>Type of an expression column from its values: whole numbers Int32 (Int64 if large), ISO date-time text DateTime.</summary>
        static Type InferType(List<object[]> rows, int i)
        {
            Type t = null;
            foreach (var row in rows)
            {
                var v = row[i];
                if (v == null || v is DBNull) continue;
                var vt = v is long l ? (l >= int.MinValue && l <= int.MaxValue ? typeof(int) : typeof(long))
                    : v is string str && IsoDateTime.IsMatch(str) ? typeof(DateTime) : v.GetType();
                t = t == null || t == vt ? vt
                    : (t == typeof(int) || t == typeof(long)) && (vt == typeof(int) || vt == typeof(long)) ? typeof(long)
                    : (t == typeof(int) || t == typeof(long) || t == typeof(double)) && (vt == typeof(int) || vt == typeof(long) || vt == typeof(double)) ? typeof(double)
                    : typeof(string);
            }
            return t ?? typeof(string);
        }

        static object Cast(object v, Type t)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            if (v.GetType() == t) return v;
            if (t == typeof(string)) return v is DateTime d ? TSqlFunctions.FormatDate(d) : v is double x ? x.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture);
            if (t == typeof(DateTime)) return TSqlFunctions.TryDate(v, out DateTime dt) ? (object)dt : DBNull.Value;
            if (t == typeof(bool)) return TSqlFunctions.Bit(v) is long b ? (object)(b != 0) : DBNull.Value;
            if (t == typeof(Guid)) return Guid.TryParse(Convert.ToString(v), out Guid g) ? (object)g : DBNull.Value;
            try { return Convert.ChangeType(v, t, CultureInfo.InvariantCulture); }
            catch (Exception) { return DBNull.Value; }
        }

        /// <summary>DataAdapter naming: unnamed columns Column1, Column2...; repeated names get 1, 2... appended.</summary>
        static void UniqueNames(string[] names)
        {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var name in names) if (!string.IsNullOrEmpty(name)) seen.Add(name);
            var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            int column = 1;
            for (int i = 0; i < names.Length; i++)
            {
                if (string.IsNullOrEmpty(names[i]))
                {
                    while (seen.Contains("Column" + column)) column++;
                    names[i] = "Column" + column;
                    seen.Add(names[i]);
                }
                else if (!used.Add(names[i]))
                {
                    int k = 1;
                    while (seen.Contains(names[i] + k)) k++;
                    names[i] += k;
                    seen.Add(names[i]);
                }
                used.Add(names[i]);
            }
        }
    }
}
