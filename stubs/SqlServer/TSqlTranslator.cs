// Stand-in for SQL Server's client (System.Data.SqlClient), running on SQLite (Mono.Data.Sqlite).
// This file: turns one parsed T-SQL statement (ScriptDom AST) into SQLite SQL. Fragments without a rule
// below are written out token by token, with their child fragments translated in place.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace System.Data.SqlClient
{
    internal sealed class TSqlTranslator
    {
        static readonly Dictionary<Type, PropertyInfo[]> props = new Dictionary<Type, PropertyInfo[]>();
        readonly Func<string, TSqlFragment> findObject;
        Dictionary<string, string> substitutions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>T-SQL variables (@x, @@ERROR) the emitted SQL binds as parameters.</summary>
        public readonly HashSet<string> Variables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public TSqlTranslator(Func<string, TSqlFragment> findObject) { this.findObject = findObject; }

        public static string Ident(string name) =>
            "[" + (name.StartsWith("#") ? name.ToLowerInvariant() : name) + "]";

        public static string Quote(string s) => "'" + s.Replace("'", "''") + "'";

        public static string ParamName(string variable) => variable.StartsWith("@@") ? "@__" + variable.Substring(2).ToLowerInvariant() : variable.ToLowerInvariant();

        public static string TypeName(DataTypeReference t)
        {
            string name = t.Name.BaseIdentifier.Value.ToLowerInvariant();
            var ps = (t as ParameterizedDataTypeReference)?.Parameters.Where(p => !(p is MaxLiteral)).Select(p => p.Value).ToList();
            return ps != null && ps.Count > 0 ? name + "(" + string.Join(",", ps) + ")" : name;
        }

        /// <summary>The CLR type SqlClient gives a select-list expression, where it follows from the expression alone (else null).</summary>
        public static Type Hint(ScalarExpression e)
        {
            switch (e)
            {
                case IntegerLiteral _: return typeof(int);
                case StringLiteral _: return typeof(string);
                case NumericLiteral _: return typeof(decimal);
                case ParenthesisExpression p: return Hint(p.Expression);
                case ConvertCall c: return ClrType(TypeName(c.DataType));
                case CastCall c: return ClrType(TypeName(c.DataType));
                // The type comes from the first THEN branch alone, while SQL Server types a CASE
                // by the highest-precedence type among all its result expressions, so mixed
                // branches such as int and decimal can hint differently.
                case SearchedCaseExpression c: return Hint(c.WhenClauses[0].ThenExpression);
                case SimpleCaseExpression c: return Hint(c.WhenClauses[0].ThenExpression);
                case ScalarSubquery q: return (q.QueryExpression as QuerySpecification)?.SelectElements[0] is SelectScalarExpression s ? Hint(s.Expression) : null;
                case FunctionCall f:
                    switch (f.FunctionName.Value.ToLowerInvariant())
                    {
                        case "count": case "len": case "charindex": case "datediff": case "datepart": case "year": case "month": case "day": return typeof(int);
                        case "count_big": case "row_number": case "rank": case "dense_rank": return typeof(long);
                        case "getdate": case "sysdatetime": case "dateadd": return typeof(DateTime);
                        case "newid": return typeof(Guid);
                        case "isnull": case "coalesce": case "max": case "min": return f.Parameters.Count > 0 ? Hint(f.Parameters[0]) : null;
                        default: return null;
                    }
                default: return null;
            }
        }

        /// <summary>The CLR type of a declared column type, as SqlClient maps the SQL Server type.</summary>
        public static Type ClrType(string declared)
        {
            if (string.IsNullOrEmpty(declared)) return null;
            switch (declared.Split('(')[0].Trim().ToLowerInvariant())
            {
                case "int": case "integer": return typeof(int);
                case "smallint": return typeof(short);
                case "tinyint": return typeof(byte);
                case "bigint": return typeof(long);
                case "bit": return typeof(bool);
                case "date": case "datetime": case "datetime2": case "smalldatetime": return typeof(DateTime);
                case "decimal": case "numeric": case "money": case "smallmoney": return typeof(decimal);
                // float(n) is cut to float before this lookup, so float(1) to float(24) map to
                // double here, though SQL Server stores them as real and SqlClient returns Single.
                case "float": return typeof(double);
                case "real": return typeof(float);
                case "uniqueidentifier": return typeof(Guid);
                // Every type not listed, including binary, varbinary, image, time and
                // datetimeoffset, maps to string, where SqlClient gives byte[], TimeSpan and
                // DateTimeOffset.
                default: return typeof(string);
            }
        }

        public string E(TSqlFragment f)
        {
            switch (f)
            {
                case null: return "";
                case Identifier id: return Ident(id.Value);
                // Only the last part of a multi-part name is kept, so dbo.t, other.t and db.dbo.t
                // all reach one SQLite table, where SQL Server resolves the schema and database
                // parts to distinct objects.
                case SchemaObjectName n: return Ident(n.BaseIdentifier.Value);
                case StringLiteral s: return Quote(s.Value);
                case VariableReference v: return Var(v.Name);
                case GlobalVariableExpression g: return Var(g.Name);
                case BinaryExpression b when b.BinaryExpressionType == BinaryExpressionType.Add:
                    return "tsql_add(" + E(b.FirstExpression) + ", " + E(b.SecondExpression) + ")";
                case FunctionCall fc: return Function(fc);
                case LeftFunctionCall l: return "tsql_left(" + Join(l.Parameters) + ")";
                case RightFunctionCall r: return "tsql_right(" + Join(r.Parameters) + ")";
                case ConvertCall cv: return "tsql_convert(" + Quote(TypeName(cv.DataType)) + ", " + E(cv.Parameter) + ", " + (cv.Style == null ? "NULL" : E(cv.Style)) + ")";
                case CastCall cc: return "tsql_convert(" + Quote(TypeName(cc.DataType)) + ", " + E(cc.Parameter) + ", NULL)";
                case QuerySpecification q: return Query(q);
                case BinaryQueryExpression b:
                    return Branch(b.FirstQueryExpression) + " " + b.BinaryQueryExpressionType.ToString().ToUpperInvariant() + (b.All ? " ALL " : " ")
                        + Branch(b.SecondQueryExpression) + (b.OrderByClause != null ? " " + E(b.OrderByClause) : "");
                case SelectScalarExpression s:
                    string name = s.ColumnName?.Value ?? (s.Expression is ColumnReferenceExpression c && c.ColumnType == ColumnType.Regular
                        ? c.MultiPartIdentifier.Identifiers.Last().Value : "");
                    return E(s.Expression) + " AS " + Ident(name);
                case SelectSetVariable sv: return E(sv.Expression);
                case NamedTableReference t: return E(t.SchemaObject) + Alias(t.Alias);
                case VariableTableReference vt: return Ident(vt.Variable.Name) + Alias(vt.Alias);
                case SchemaObjectFunctionTableReference tf: return TableFunction(tf);
                case UnqualifiedJoin j when j.UnqualifiedJoinType == UnqualifiedJoinType.OuterApply || j.UnqualifiedJoinType == UnqualifiedJoinType.CrossApply:
                    return Apply(j);
                case WithCtesAndXmlNamespaces w: return "WITH RECURSIVE " + Join(w.CommonTableExpressions);
                case SelectStatement s: return (s.WithCtesAndXmlNamespaces != null ? E(s.WithCtesAndXmlNamespaces) + " " : "") + E(Unwrap(s.QueryExpression));
                case QueryDerivedTable d: return "(" + E(Unwrap(d.QueryExpression)) + ")" + Alias(d.Alias);
                default: return Generic(f);
            }
        }

        string Join(IEnumerable<TSqlFragment> fs) => string.Join(", ", fs.Select(E));

        string Alias(Identifier a) => a == null ? "" : " AS " + Ident(a.Value);

        string Var(string name)
        {
            if (substitutions.TryGetValue(name, out string s)) return s;
            Variables.Add(name);
            return ParamName(name);
        }

        static QueryExpression Unwrap(QueryExpression q)
        {
            while (q is QueryParenthesisExpression p) q = p.QueryExpression;
            return q;
        }

        /// <summary>One side of a UNION: SQLite takes no parentheses there and no ORDER BY/LIMIT inside.</summary>
        string Branch(QueryExpression q)
        {
            q = Unwrap(q);
            string s = E(q);
            return q.OrderByClause != null || (q as QuerySpecification)?.TopRowFilter != null ? "SELECT * FROM (" + s + ")" : s;
        }

        /// <summary>Token-by-token copy of a fragment, its children translated.</summary>
        string Generic(TSqlFragment f)
        {
            var kids = Children(f).OrderBy(k => k.FirstTokenIndex).ThenByDescending(k => k.LastTokenIndex);
            var sb = new StringBuilder();
            int i = f.FirstTokenIndex;
            foreach (var k in kids)
            {
                if (k.FirstTokenIndex < i) continue;
                Tokens(f, sb, i, k.FirstTokenIndex - 1);
                sb.Append(" ").Append(E(k)).Append(" ");
                i = k.LastTokenIndex + 1;
            }
            Tokens(f, sb, i, f.LastTokenIndex);
            return sb.ToString().Trim();
        }

        static void Tokens(TSqlFragment f, StringBuilder sb, int from, int to)
        {
            for (int i = from; i <= to; i++)
            {
                var t = f.ScriptTokenStream[i];
                bool space = t.TokenType == TSqlTokenType.WhiteSpace || t.TokenType == TSqlTokenType.SingleLineComment || t.TokenType == TSqlTokenType.MultilineComment;
                sb.Append(space ? " " : t.Text);
            }
        }

        static IEnumerable<TSqlFragment> Children(TSqlFragment f)
        {
            PropertyInfo[] ps;
            lock (props)
                if (!props.TryGetValue(f.GetType(), out ps))
                    props[f.GetType()] = ps = f.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0 && p.Name != "ScriptTokenStream"
                        && (typeof(TSqlFragment).IsAssignableFrom(p.PropertyType) || (typeof(IEnumerable).IsAssignableFrom(p.PropertyType) && p.PropertyType != typeof(string)))).ToArray();
            foreach (var p in ps)
            {
                var v = p.GetValue(f);
                if (v is TSqlFragment c) { if (c.FirstTokenIndex >= 0) yield return c; }
                else if (v is IEnumerable e)
                    foreach (var x in e)
                        if (x is TSqlFragment cx && cx.FirstTokenIndex >= 0) yield return cx;
            }
        }

        string Function(FunctionCall fc)
        {
            string name = fc.FunctionName.Value.ToLowerInvariant();
            var ps = fc.Parameters;
            switch (name)
            {
                case "isnull": name = "ifnull"; break;
                case "getdate": case "sysdatetime": return "tsql_getdate()";
                case "newid": return "tsql_newid()";
                // SCOPE_IDENTITY() reads the same bound value as @@IDENTITY, so the SQL Server
                // distinction between them is not kept: identities made by triggers count only for
                // @@IDENTITY.
                case "scope_identity": return Var("@@IDENTITY");
                case "len": case "charindex": case "stuff": case "concat": name = "tsql_" + name; break;
                case "count_big": name = "count"; break;
                case "year": case "month": case "day": return "tsql_datepart('" + name + "', " + E(ps[0]) + ")";
                case "dateadd": case "datediff": case "datepart":
                    return "tsql_" + name + "(" + Quote(ps[0] is IdentifierLiteral il ? il.Value : ((ColumnReferenceExpression)ps[0]).MultiPartIdentifier.Identifiers[0].Value)
                        + ", " + Join(ps.Skip(1)) + ")";
                case "object_id":
                    string obj = ((StringLiteral)ps[0]).Value;
                    obj = obj.Substring(obj.LastIndexOf('.') + 1).Trim('[', ']');
                    // This yields 1 when a table, view, index or trigger of that name exists, not
                    // the object's id as in SQL Server, and any second (type) argument is ignored.
                    return obj.StartsWith("#") ? "(SELECT 1 FROM temp.sqlite_master WHERE name = " + Quote(obj.ToLowerInvariant()) + ")"
                        : "(SELECT 1 FROM sqlite_master WHERE name = " + Quote(obj) + " COLLATE NOCASE)";
            }
            return name + "(" + (fc.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "") + Join(ps) + ")"
                + (fc.OverClause != null ? " " + E(fc.OverClause) : "");
        }

        /// <summary>SELECT: TOP becomes LIMIT; (select x ... for xml path('')) becomes an ordered tsql_xmlagg.</summary>
        string Query(QuerySpecification q)
        {
            bool xml = q.ForClause != null;
            string list = xml ? E(((SelectScalarExpression)q.SelectElements[0]).Expression) + " AS \"v\"" : Join(q.SelectElements);
            var sb = new StringBuilder("SELECT ");
            if (q.UniqueRowFilter == UniqueRowFilter.Distinct) sb.Append("DISTINCT ");
            sb.Append(list);
            if (q.FromClause != null) sb.Append(" FROM ").Append(Join(q.FromClause.TableReferences));
            foreach (TSqlFragment part in new TSqlFragment[] { q.WhereClause, q.GroupByClause, q.HavingClause, q.OrderByClause })
                if (part != null) sb.Append(" ").Append(E(part));
            // TOP ... PERCENT adds no LIMIT, so every row comes back, unlike SQL Server, which
            // returns that percentage of the rows; WITH TIES is ignored as well.
            if (q.TopRowFilter != null && !q.TopRowFilter.Percent) sb.Append(" LIMIT ").Append(E(q.TopRowFilter.Expression));
            return xml ? "SELECT tsql_xmlagg(\"v\") FROM (" + sb + ")" : sb.ToString();
        }

        /// <summary>An inline table-valued function, its body inlined with the arguments in place of the parameters.</summary>
        string TableFunction(SchemaObjectFunctionTableReference tf)
        {
            string name = tf.SchemaObject.BaseIdentifier.Value;
            var fn = findObject(name) as FunctionStatementBody;
            var body = (fn?.ReturnType as SelectFunctionReturnType)?.SelectStatement;
            if (body == null) throw new DataException("Invalid object name '" + name + "' (not an inline table-valued function).");
            var inner = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < fn.Parameters.Count; i++)
                inner[fn.Parameters[i].VariableName.Value] = i < tf.Parameters.Count ? "(" + E(tf.Parameters[i]) + ")" : "NULL";
            var outer = substitutions;
            substitutions = inner;
            try { return "(" + E(body) + ")" + Alias(tf.Alias ?? tf.SchemaObject.BaseIdentifier); }
            finally { substitutions = outer; }
        }

        /// <summary>OUTER/CROSS APPLY (select top n * from t where ... order by ...) as a: a join on the rowids the subquery picks.</summary>
        string Apply(UnqualifiedJoin j)
        {
            var d = j.SecondTableReference as QueryDerivedTable;
            var q = Unwrap(d?.QueryExpression) as QuerySpecification;
            var t = q?.FromClause?.TableReferences.Count == 1 ? q.FromClause.TableReferences[0] as NamedTableReference : null;
            if (t == null || q.SelectElements.Count != 1 || !(q.SelectElements[0] is SelectStarExpression))
                throw new NotSupportedException("APPLY is supported only over (SELECT [TOP n] * FROM one_table ...).");
            var sb = new StringBuilder("SELECT ").Append(Ident((t.Alias ?? t.SchemaObject.BaseIdentifier).Value)).Append(".rowid FROM ").Append(E(t));
            if (q.WhereClause != null) sb.Append(" ").Append(E(q.WhereClause));
            if (q.OrderByClause != null) sb.Append(" ").Append(E(q.OrderByClause));
            bool one = q.TopRowFilter?.Expression is IntegerLiteral n && n.Value == "1";
            if (q.TopRowFilter != null) sb.Append(" LIMIT ").Append(E(q.TopRowFilter.Expression));
            string alias = Ident(d.Alias.Value);
            return E(j.FirstTableReference) + (j.UnqualifiedJoinType == UnqualifiedJoinType.OuterApply ? " LEFT JOIN " : " JOIN ") + E(t.SchemaObject) + " AS " + alias
                + " ON " + alias + ".rowid " + (one ? "= (" : "IN (") + sb + ")";
        }

        // ---- statements ----

        string With(WithCtesAndXmlNamespaces w) => w == null ? "" : E(w) + " ";

        public string Insert(InsertStatement s)
        {
            var spec = s.InsertSpecification;
            string cols = spec.Columns.Count == 0 ? "" : "(" + string.Join(", ", spec.Columns.Select(c => Ident(c.MultiPartIdentifier.Identifiers.Last().Value))) + ")";
            string src = spec.InsertSource is SelectInsertSource sel ? E(Unwrap(sel.Select)) : E(spec.InsertSource);
            return With(s.WithCtesAndXmlNamespaces) + "INSERT INTO " + TargetName(spec.Target) + cols + " " + src;
        }

        static string TargetName(TableReference t) =>
            t is VariableTableReference v ? Ident(v.Variable.Name) : Ident(((NamedTableReference)t).SchemaObject.BaseIdentifier.Value);

        /// <summary>UPDATE t SET ... [FROM ... JOIN ...] [WHERE ...]; with FROM, the new values come from a subquery keyed by rowid.</summary>
        public string Update(UpdateStatement s)
        {
            var u = s.UpdateSpecification;
            var sets = u.SetClauses.Cast<AssignmentSetClause>().ToList();
            if (sets.Any(c => c.Column == null)) throw new NotSupportedException("UPDATE ... SET @variable is not supported.");
            string Col(AssignmentSetClause c) => Ident(c.Column.MultiPartIdentifier.Identifiers.Last().Value);
            if (u.FromClause == null)
                return With(s.WithCtesAndXmlNamespaces) + "UPDATE " + TargetName(u.Target) + " SET " + string.Join(", ", sets.Select(c => Col(c) + " = " + E(c.NewValue)))
                    + (u.WhereClause != null ? " " + E(u.WhereClause) : "");
            var (table, alias) = FindTarget(u.Target, u.FromClause);
            var sb = new StringBuilder(With(s.WithCtesAndXmlNamespaces)).Append("UPDATE ").Append(table).Append(" SET ")
                .Append(string.Join(", ", sets.Select((c, i) => Col(c) + " = \"__f\".\"c" + i + "\"")))
                .Append(" FROM (SELECT ").Append(alias).Append(".rowid AS \"__rid\"");
            for (int i = 0; i < sets.Count; i++) sb.Append(", ").Append(E(sets[i].NewValue)).Append(" AS \"c").Append(i).Append("\"");
            sb.Append(" FROM ").Append(Join(u.FromClause.TableReferences));
            if (u.WhereClause != null) sb.Append(" ").Append(E(u.WhereClause));
            return sb.Append(") AS \"__f\" WHERE ").Append(table).Append(".rowid = \"__f\".\"__rid\"").ToString();
        }

        public string Delete(DeleteStatement s)
        {
            var d = s.DeleteSpecification;
            string where = d.WhereClause != null ? " " + E(d.WhereClause) : "";
            if (d.FromClause == null) return With(s.WithCtesAndXmlNamespaces) + "DELETE FROM " + TargetName(d.Target) + where;
            var (table, alias) = FindTarget(d.Target, d.FromClause);
            return With(s.WithCtesAndXmlNamespaces) + "DELETE FROM " + table + " WHERE rowid IN (SELECT " + alias + ".rowid FROM " + Join(d.FromClause.TableReferences) + where + ")";
        }

        /// <summary>The table an UPDATE/DELETE ... FROM changes: the FROM item whose alias, else whose name, is the target.</summary>
        static (string table, string alias) FindTarget(TableReference target, FromClause from)
        {
            string name = ((NamedTableReference)target).SchemaObject.BaseIdentifier.Value;
            var all = new List<NamedTableReference>();
            void Walk(TableReference t)
            {
                if (t is NamedTableReference n) all.Add(n);
                else if (t is JoinTableReference j) { Walk(j.FirstTableReference); Walk(j.SecondTableReference); }
                else if (t is JoinParenthesisTableReference p) Walk(p.Join);
            }
            foreach (var t in from.TableReferences) Walk(t);
            var hit = all.FirstOrDefault(n => string.Equals(n.Alias?.Value, name, StringComparison.OrdinalIgnoreCase))
                ?? all.FirstOrDefault(n => string.Equals(n.SchemaObject.BaseIdentifier.Value, name, StringComparison.OrdinalIgnoreCase));
            if (hit == null) return (Ident(name), Ident(name));
            return (Ident(hit.SchemaObject.BaseIdentifier.Value), Ident((hit.Alias ?? hit.SchemaObject.BaseIdentifier).Value));
        }

        static readonly string[] TextTypes = { "char", "varchar", "nchar", "nvarchar", "text", "ntext", "sysname", "uniqueidentifier", "xml" };

        /// <summary>CREATE TABLE: declared type names kept (they type the result columns), identity keys as INTEGER PRIMARY KEY AUTOINCREMENT (never reused),
        /// text compared case-insensitively; returns the statements (table, then triggers normalising dates and bits).</summary>
        public List<string> CreateTable(CreateTableStatement s)
        {
            string name = s.SchemaObjectName.BaseIdentifier.Value, table = Ident(name);
            bool temp = name.StartsWith("#") || name.StartsWith("@");
            var def = s.Definition;
            var pk = def.TableConstraints.OfType<UniqueConstraintDefinition>().FirstOrDefault(c => c.IsPrimaryKey);
            string pkSingle = pk?.Columns.Count == 1 ? pk.Columns[0].Column.MultiPartIdentifier.Identifiers.Last().Value : null;
            bool identityKey = false, otherPk = def.ColumnDefinitions.Any(c => c.IdentityOptions == null && c.Constraints.OfType<UniqueConstraintDefinition>().Any(u => u.IsPrimaryKey));
            var cols = new List<string>();
            var norm = new List<string>();
            foreach (var c in def.ColumnDefinitions)
            {
                string col = Ident(c.ColumnIdentifier.Value), type = c.DataType == null ? "" : TypeName(c.DataType), bare = type.Split('(')[0];
                bool inlinePk = c.Constraints.OfType<UniqueConstraintDefinition>().Any(u => u.IsPrimaryKey);
                // Only an IDENTITY column that is, or may be, the primary key gets generated
                // values; one beside another primary key keeps its plain type, and seed and
                // increment are dropped, so numbering starts at 1 in steps of 1, unlike SQL
                // Server.
                bool key = c.IdentityOptions != null && !identityKey && (inlinePk || (pk == null && !otherPk) || c.ColumnIdentifier.Value.Equals(pkSingle, StringComparison.OrdinalIgnoreCase));
                var sb = new StringBuilder(col).Append(" ").Append(key ? "INTEGER PRIMARY KEY AUTOINCREMENT" : type + (inlinePk ? " PRIMARY KEY" : ""));
                identityKey |= key;
                if (c.Constraints.OfType<NullableConstraintDefinition>().Any(n => !n.Nullable)) sb.Append(" NOT NULL");
                if (c.Constraints.OfType<UniqueConstraintDefinition>().Any(u => !u.IsPrimaryKey)) sb.Append(" UNIQUE");
                if (c.DefaultConstraint != null) sb.Append(" DEFAULT (").Append(E(c.DefaultConstraint.Expression)).Append(")");
                // SQLite's NOCASE folds only ASCII letters, so non-ASCII text compares
                // case-sensitively here, unlike SQL Server's case-insensitive collations.
                if (TextTypes.Contains(bare)) sb.Append(" COLLATE NOCASE");
                cols.Add(sb.ToString());
                if (bare == "bit") norm.Add(col + " = tsql_bit(NEW." + col + ")");
                else if (bare == "date" || bare.StartsWith("datetime") || bare == "smalldatetime") norm.Add(col + " = tsql_dt(NEW." + col + ", '" + (bare == "date" ? "date" : "datetime") + "')");
            }
            // Only PRIMARY KEY and UNIQUE table constraints are carried over; CHECK and FOREIGN
            // KEY constraints, which SQL Server enforces, are dropped, here and on columns.
            foreach (var u in def.TableConstraints.OfType<UniqueConstraintDefinition>())
                if (!(u.IsPrimaryKey && identityKey && pkSingle != null))
                    cols.Add((u.IsPrimaryKey ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", u.Columns.Select(k => Ident(k.Column.MultiPartIdentifier.Identifiers.Last().Value))) + ")");
            var list = new List<string> { "CREATE " + (temp ? "TEMP " : "") + "TABLE " + table + " (" + string.Join(", ", cols) + ")" };
            // Temp tables get no triggers, so their bit and date values are stored as given, while
            // SQL Server converts them on every insert or update.
            if (norm.Count > 0 && !temp)
            {
                string set = " BEGIN UPDATE " + table + " SET " + string.Join(", ", norm) + " WHERE rowid = NEW.rowid; END";
                list.Add("CREATE TRIGGER " + Ident("tsql_ins_" + name) + " AFTER INSERT ON " + table + set);
                list.Add("CREATE TRIGGER " + Ident("tsql_upd_" + name) + " AFTER UPDATE ON " + table + set);
            }
            return list;
        }

        public string CreateView(ViewStatementBody v) =>
            "CREATE VIEW " + E(v.SchemaObjectName) + (v.Columns.Count > 0 ? " (" + Join(v.Columns) + ")" : "") + " AS " + E(v.SelectStatement);

        /// <summary>
        /// A filtered index's WHERE predicate is dropped, so a UNIQUE filtered index enforces
        /// uniqueness over every row here, not only the filtered ones as in SQL Server.
        /// </summary>
        public string CreateIndex(CreateIndexStatement c) =>
            "CREATE " + (c.Unique ? "UNIQUE " : "") + "INDEX " + Ident(c.OnName.BaseIdentifier.Value + "_" + c.Name.Value) + " ON " + E(c.OnName)
            + " (" + string.Join(", ", c.Columns.Select(k => E(k.Column) + (k.SortOrder == Microsoft.SqlServer.TransactSql.ScriptDom.SortOrder.Descending ? " DESC" : ""))) + ")";
    }
}
