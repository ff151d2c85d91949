// Stands in for SQL Server: turns T-SQL queries and expressions (parsed by ScriptDom) into SQLite
// SQL. Variables become SQLite parameters; T-SQL functions map to SQLite ones or to the tsql_*
// functions in Functions.cs. Anything it does not know raises a SQL error.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    class ColInfo { public string Name; public SqlType Type; }

    class Translator
    {
        readonly Engine _e;
        readonly Frame _f;
        public readonly HashSet<string> Vars = new HashSet<string>();
        public List<ColInfo> Cols;

        public Translator(Engine e, Frame f) { _e = e; _f = f; }

        public static SqlError NotSupported(TSqlFragment f) =>
            new SqlError(40517, "The SQL Server stand-in does not support " + (f == null ? "this statement" : f.GetType().Name + " near line " + f.StartLine + ": " + Text(f)));

        public static string Text(TSqlFragment f)
        {
            if (f?.ScriptTokenStream == null || f.FirstTokenIndex < 0) return "";
            var sb = new StringBuilder();
            for (int i = f.FirstTokenIndex; i <= f.LastTokenIndex && sb.Length < 200; i++) sb.Append(f.ScriptTokenStream[i].Text);
            return sb.ToString();
        }

        public static string Q(string id) => "`" + id.Replace("`", "``") + "`"; // not "…": SQLite reads an unknown "name" as a string
        public static string Lit(string s) => s == null ? "NULL" : "'" + s.Replace("'", "''") + "'";

        public string Param(string name)
        {
            var n = name.TrimStart('@').ToLowerInvariant();
            Vars.Add(n);
            return "@" + n;
        }

        // ---------- tables ----------

        public string TableName(SchemaObjectName n)
        {
            string b = n.BaseIdentifier.Value;
            string schema = n.SchemaIdentifier?.Value?.ToLowerInvariant();
            if (schema == "information_schema") return Q("information_schema_" + b.ToLowerInvariant());
            if (schema == "sys") return Q("sys_" + b.ToLowerInvariant());
            return Q(b);
        }

        public string TableVar(string name) => Q(_f.TableVar(name));

        string TableRef(TableReference t)
        {
            switch (t)
            {
                case NamedTableReference n:
                    return TableName(n.SchemaObject) + Alias(n.Alias);
                case VariableTableReference v:
                    return TableVar(v.Variable.Name) + Alias(v.Alias);
                case QueryDerivedTable d:
                    if (d.Columns.Count > 0) throw NotSupported(d);
                    return "(" + Query(d.QueryExpression) + ")" + Alias(d.Alias);
                case QualifiedJoin j:
                    {
                        string kind;
                        switch (j.QualifiedJoinType)
                        {
                            case QualifiedJoinType.Inner: kind = " JOIN "; break;
                            case QualifiedJoinType.LeftOuter: kind = " LEFT JOIN "; break;
                            case QualifiedJoinType.RightOuter: kind = " RIGHT JOIN "; break;
                            default: kind = " FULL JOIN "; break;
                        }
                        return TableRef(j.FirstTableReference) + kind + TableRef(j.SecondTableReference) + " ON " + Bool(j.SearchCondition);
                    }
                case UnqualifiedJoin u when u.UnqualifiedJoinType == UnqualifiedJoinType.CrossJoin:
                    return TableRef(u.FirstTableReference) + " CROSS JOIN " + TableRef(u.SecondTableReference);
                case JoinParenthesisTableReference p:
                    return "(" + TableRef(p.Join) + ")";
                case SchemaObjectFunctionTableReference tf:
                    if (tf.Columns.Count > 0) throw NotSupported(tf);
                    return Q(_e.TableFunction(tf.SchemaObject.BaseIdentifier.Value, tf.Parameters, _f)) + Alias(tf.Alias ?? tf.SchemaObject.BaseIdentifier);
            }
            throw NotSupported(t);
        }

        static string Alias(Identifier a) => a == null ? "" : " AS " + Q(a.Value);

        public string From(FromClause f) => f == null ? "" : " FROM " + string.Join(", ", f.TableReferences.Select(TableRef));

        // ---------- queries ----------

        public string Query(QueryExpression q, bool top = false, bool inCompound = false)
        {
            string sql;
            switch (q)
            {
                case QuerySpecification s:
                    sql = Spec(s, inCompound);
                    break;
                case BinaryQueryExpression b:
                    {
                        string op = b.BinaryQueryExpressionType == BinaryQueryExpressionType.Union ? (b.All ? " UNION ALL " : " UNION ")
                            : b.BinaryQueryExpressionType == BinaryQueryExpressionType.Except ? " EXCEPT " : " INTERSECT ";
                        var left = Query(b.FirstQueryExpression, top, true);
                        var cols = Cols;
                        sql = left + op + Query(b.SecondQueryExpression, false, true);
                        Cols = cols;
                        break;
                    }
                case QueryParenthesisExpression p:
                    sql = Query(p.QueryExpression, top);
                    if (inCompound) sql = "SELECT * FROM (" + sql + ")";
                    break;
                default: throw NotSupported(q);
            }
            if (!(q is QuerySpecification))
            {
                sql += OrderBy(q.OrderByClause);
                if (q.OffsetClause != null) sql += " LIMIT " + Expr(q.OffsetClause.FetchExpression) + " OFFSET " + Expr(q.OffsetClause.OffsetExpression);
            }
            return sql;
        }

        string OrderBy(OrderByClause o) => o == null ? "" :
            " ORDER BY " + string.Join(", ", o.OrderByElements.Select(e => Expr(e.Expression) + (e.SortOrder == SortOrder.Descending ? " DESC" : "")));

        string Spec(QuerySpecification s, bool inCompound)
        {
            var sb = new StringBuilder("SELECT ");
            if (s.UniqueRowFilter == UniqueRowFilter.Distinct) sb.Append("DISTINCT ");
            var cols = new List<ColInfo>();
            var items = new List<string>();
            var outerOrder = _order; _order = s.OrderByClause;
            var outerScope = _scope; _scope = new List<(string Alias, string Table)>();
            if (s.FromClause != null) foreach (var t in s.FromClause.TableReferences) Scope(t);
            foreach (var el in s.SelectElements)
            {
                switch (el)
                {
                    case SelectScalarExpression se:
                        {
                            var ex = Expr(se.Expression);
                            string name = se.ColumnName?.Value;
                            if (name == null && se.Expression is ColumnReferenceExpression cr && cr.MultiPartIdentifier != null) name = cr.MultiPartIdentifier.Identifiers.Last().Value;
                            cols.Add(new ColInfo { Name = name ?? "", Type = Hint(se.Expression) });
                            items.Add(ex + " AS " + Q(name ?? ("__col" + items.Count)));
                            break;
                        }
                    case SelectStarExpression st:
                        items.Add(st.Qualifier == null ? "*" : string.Join(".", st.Qualifier.Identifiers.Skip(Math.Max(0, st.Qualifier.Identifiers.Count - 1)).Select(i => Q(i.Value))) + ".*");
                        cols = null;
                        break;
                    case SelectSetVariable sv:
                        items.Add(Expr(sv.Expression));
                        if (sv.AssignmentKind != AssignmentKind.Equals) throw NotSupported(sv);
                        break;
                    default: throw NotSupported(el);
                }
                if (cols == null) { cols = new List<ColInfo>(); cols.Add(null); }
            }
            if (cols.Contains(null)) cols = null;
            sb.Append(string.Join(", ", items));
            sb.Append(From(s.FromClause));
            if (s.WhereClause != null) sb.Append(Where(s.WhereClause));
            if (s.GroupByClause != null)
            {
                if (s.GroupByClause.GroupByOption != GroupByOption.None) throw NotSupported(s.GroupByClause);
                sb.Append(" GROUP BY " + string.Join(", ", s.GroupByClause.GroupingSpecifications.Select(g =>
                    g is ExpressionGroupingSpecification eg ? Expr(eg.Expression) : throw NotSupported(g))));
            }
            if (s.HavingClause != null) sb.Append(" HAVING " + Bool(s.HavingClause.SearchCondition));
            sb.Append(OrderBy(s.OrderByClause));
            if (s.TopRowFilter != null)
            {
                if (s.TopRowFilter.Percent) throw NotSupported(s.TopRowFilter);
                sb.Append(" LIMIT " + Expr(s.TopRowFilter.Expression));
            }
            if (s.OffsetClause != null) sb.Append(" LIMIT " + Expr(s.OffsetClause.FetchExpression) + " OFFSET " + Expr(s.OffsetClause.OffsetExpression));
            if (s.ForClause != null) throw NotSupported(s.ForClause);
            Cols = cols;
            _order = outerOrder; _scope = outerScope;
            var sql = sb.ToString();
            if (inCompound && (s.TopRowFilter != null || s.OrderByClause != null)) sql = "SELECT * FROM (" + sql + ")";
            return sql;
        }

        OrderByClause _order;
        List<(string Alias, string Table)> _scope;

        void Scope(TableReference t)
        {
            switch (t)
            {
                case NamedTableReference n: _scope.Add((n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value, n.SchemaObject.BaseIdentifier.Value)); break;
                case VariableTableReference v: _scope.Add((v.Alias?.Value ?? v.Variable.Name, _f.TableVar(v.Variable.Name))); break;
                case JoinTableReference j: Scope(j.FirstTableReference); Scope(j.SecondTableReference); break;
                case JoinParenthesisTableReference p: Scope(p.Join); break;
            }
        }

        /// <summary>The declared type of a column of a table named in the current FROM clause.</summary>
        SqlType ColumnHint(ColumnReferenceExpression c)
        {
            if (_scope == null || c.ColumnType != ColumnType.Regular) return null;
            var ids = c.MultiPartIdentifier.Identifiers;
            var col = ids[ids.Count - 1].Value;
            foreach (var (alias, table) in _scope)
                if (ids.Count < 2 || ids[ids.Count - 2].Value.Equals(alias, StringComparison.OrdinalIgnoreCase))
                {
                    var decl = _e.ColumnDecl(table, col);
                    if (decl != null) return SqlType.DeclTypeOf(decl);
                }
            return null;
        }

        public string Where(WhereClause w)
        {
            if (w.Cursor != null) throw NotSupported(w);
            return " WHERE " + Bool(w.SearchCondition);
        }

        /// <summary>The T-SQL type an expression has, where the expression alone tells it.</summary>
        public SqlType Hint(ScalarExpression e)
        {
            switch (e)
            {
                case ColumnReferenceExpression cr: return ColumnHint(cr);
                case CastCall c: return SqlType.From(c.DataType);
                case ConvertCall c: return SqlType.From(c.DataType);
                case VariableReference v: return _f.Lookup(v.Name)?.Type;
                case ParenthesisExpression p: return Hint(p.Expression);
                case StringLiteral _: return new SqlType(K.String);
                case IntegerLiteral _: return new SqlType(K.Int);
                case GlobalVariableExpression g: return g.Name.Equals("@@identity", StringComparison.OrdinalIgnoreCase) ? new SqlType(K.Decimal) { Prec = 38 } : g.Name.Equals("@@version", StringComparison.OrdinalIgnoreCase) || g.Name.Equals("@@servername", StringComparison.OrdinalIgnoreCase) ? new SqlType(K.String) : new SqlType(K.Int);
                case FunctionCall f:
                    switch (f.FunctionName.Value.ToLowerInvariant())
                    {
                        case "getdate": case "dateadd": case "sysdatetime": case "getutcdate": return new SqlType(K.DateTime);
                        case "count": case "row_number": case "rank": case "dense_rank": case "len": case "charindex": case "datediff": case "datepart": case "year": case "month": case "day": return new SqlType(K.Int);
                        case "scope_identity": case "ident_current": return new SqlType(K.Decimal) { Prec = 38 };
                        case "isnull": case "max": case "min": return Hint(f.Parameters[0]);
                        case "sum": case "avg":
                            {
                                var h = Hint(f.Parameters[0]);
                                if (h != null && h.Kind == K.Decimal) h = new SqlType(K.Decimal) { Prec = 38, Scale = h.Scale };
                                return h;
                            }
                    }
                    break;
            }
            return null;
        }

        // ---------- scalar expressions ----------

        public string Expr(ScalarExpression e)
        {
            switch (e)
            {
                case null: return "NULL";
                case ColumnReferenceExpression c:
                    if (c.ColumnType == ColumnType.Wildcard) return "*";
                    if (c.ColumnType != ColumnType.Regular) throw NotSupported(c);
                    {
                        var ids = c.MultiPartIdentifier.Identifiers;
                        return string.Join(".", ids.Skip(Math.Max(0, ids.Count - 2)).Select(i => Q(i.Value)));
                    }
                case IntegerLiteral i: return i.Value;
                case NumericLiteral n: return n.Value;
                case RealLiteral r: return r.Value;
                case MoneyLiteral m: return m.Value.TrimStart('$');
                case StringLiteral s: return Lit(s.Value);
                case NullLiteral _: return "NULL";
                case BinaryLiteral b: return "X'" + b.Value.Substring(2) + "'";
                case VariableReference v:
                    if (_f.Lookup(v.Name) == null) throw new SqlError(137, "Must declare the scalar variable \"" + v.Name + "\".");
                    return Param(v.Name);
                case GlobalVariableExpression g:
                    {
                        var n = g.Name.TrimStart('@').ToLowerInvariant();
                        switch (n)
                        {
                            case "identity": case "rowcount": case "error": case "trancount": case "fetch_status": return "@__" + n;
                            case "spid": return "1";
                            case "version": return Lit("Microsoft SQL Server 2012 (stand-in over SQLite)");
                            case "servername": return Lit(Session.ServerName);
                            case "datefirst": return "7";
                        }
                        throw NotSupported(g);
                    }
                case ParenthesisExpression p: return "(" + Expr(p.Expression) + ")";
                case UnaryExpression u:
                    return u.UnaryExpressionType == UnaryExpressionType.Negative ? "(-" + Expr(u.Expression) + ")"
                        : u.UnaryExpressionType == UnaryExpressionType.Positive ? Expr(u.Expression) : "(~" + Expr(u.Expression) + ")";
                case BinaryExpression b:
                    {
                        string l = Expr(b.FirstExpression), r = Expr(b.SecondExpression);
                        switch (b.BinaryExpressionType)
                        {
                            case BinaryExpressionType.Add: return "tsql_add(" + l + ", " + r + ")";
                            case BinaryExpressionType.Subtract: return "tsql_sub(" + l + ", " + r + ")";
                            case BinaryExpressionType.Multiply: return "(" + l + " * " + r + ")";
                            case BinaryExpressionType.Divide: return "(" + l + " / " + r + ")";
                            case BinaryExpressionType.Modulo: return "(" + l + " % " + r + ")";
                            case BinaryExpressionType.BitwiseAnd: return "(" + l + " & " + r + ")";
                            case BinaryExpressionType.BitwiseOr: return "(" + l + " | " + r + ")";
                        }
                        throw NotSupported(b);
                    }
                case ScalarSubquery sq: return "(" + Query(sq.QueryExpression) + ")";
                case CastCall c: return "tsql_convert(" + Expr(c.Parameter) + ", " + TypeSpec(c.DataType) + ")";
                case ConvertCall c: return "tsql_convert(" + Expr(c.Parameter) + ", " + TypeSpec(c.DataType) + (c.Style != null ? ", " + Expr(c.Style) : "") + ")";
                case SearchedCaseExpression sc:
                    return "CASE" + string.Concat(sc.WhenClauses.Select(w => " WHEN " + Bool(w.WhenExpression) + " THEN " + Expr(w.ThenExpression)))
                        + (sc.ElseExpression != null ? " ELSE " + Expr(sc.ElseExpression) : "") + " END";
                case SimpleCaseExpression sc:
                    {
                        var input = Expr(sc.InputExpression);
                        return "CASE" + string.Concat(sc.WhenClauses.Select(w => " WHEN tsql_cmp(" + input + ", " + Expr(w.WhenExpression) + ") = 0 THEN " + Expr(w.ThenExpression)))
                            + (sc.ElseExpression != null ? " ELSE " + Expr(sc.ElseExpression) : "") + " END";
                    }
                case CoalesceExpression co: return "coalesce(" + string.Join(", ", co.Expressions.Select(Expr)) + ")";
                case NullIfExpression ni:
                    {
                        var a = Expr(ni.FirstExpression);
                        return "CASE WHEN tsql_cmp(" + a + ", " + Expr(ni.SecondExpression) + ") = 0 THEN NULL ELSE " + a + " END";
                    }
                case IIfCall ii: return "CASE WHEN " + Bool(ii.Predicate) + " THEN " + Expr(ii.ThenExpression) + " ELSE " + Expr(ii.ElseExpression) + " END";
                case LeftFunctionCall lf: return "tsql_left(" + string.Join(", ", lf.Parameters.Select(Expr)) + ")";
                case RightFunctionCall rf: return "tsql_right(" + string.Join(", ", rf.Parameters.Select(Expr)) + ")";
                case ParameterlessCall pc:
                    switch (pc.ParameterlessCallType)
                    {
                        case ParameterlessCallType.CurrentTimestamp: return "tsql_now()";
                        default: return Lit("dbo");
                    }
                case FunctionCall f: return Function(f);
                case IdentityFunctionCall idf: return "(row_number() OVER (" + OrderBy(_order).Trim() + ")" + (idf.Seed != null ? " - 1 + " + Expr(idf.Seed) : "") + ")";
            }
            throw NotSupported(e);
        }

        static string TypeSpec(DataTypeReference dt)
        {
            var s = dt.Name.BaseIdentifier.Value.ToLowerInvariant();
            if (dt is ParameterizedDataTypeReference p)
                foreach (var a in p.Parameters) s += "|" + (a is MaxLiteral ? "-1" : a.Value);
            SqlType.FromName(dt.Name.BaseIdentifier.Value);
            return Lit(s);
        }

        static string DatePartName(ScalarExpression e)
        {
            if (e is ColumnReferenceExpression c) return Lit(c.MultiPartIdentifier.Identifiers.Last().Value);
            if (e is StringLiteral s) return Lit(s.Value);
            if (e is IdentifierLiteral il) return Lit(il.Value);
            throw NotSupported(e);
        }

        string Function(FunctionCall f)
        {
            var name = f.FunctionName.Value.ToLowerInvariant();
            var ps = f.Parameters;
            string A(int i) => Expr(ps[i]);
            string All() => string.Join(", ", ps.Select(Expr));
            if (f.CallTarget != null)
            {
                if (_e.HasFunction(name)) return "tsql_udf(" + Lit(name) + (ps.Count > 0 ? ", " + All() : "") + ")";
                throw new SqlError(4121, "Cannot find either column \"dbo\" or the user-defined function or aggregate \"dbo." + f.FunctionName.Value + "\", or the name is ambiguous.");
            }
            if (f.OverClause != null)
            {
                var oc = f.OverClause;
                if (oc.WindowFrameClause != null) throw NotSupported(oc);
                var over = " OVER (" + (oc.Partitions.Count > 0 ? "PARTITION BY " + string.Join(", ", oc.Partitions.Select(Expr)) : "") + OrderBy(oc.OrderByClause) + ")";
                switch (name)
                {
                    case "row_number": case "rank": case "dense_rank": return name + "()" + over;
                    case "sum": case "count": case "max": case "min": case "avg": return name + "(" + (ps.Count == 0 ? "*" : All()) + ")" + over;
                }
                throw NotSupported(f);
            }
            switch (name)
            {
                case "count":
                case "sum": case "max": case "min": case "avg":
                    return name + "(" + (f.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "") + (ps.Count == 0 ? "*" : All()) + ")";
                case "isnull": return "ifnull(" + All() + ")";
                case "getdate": case "sysdatetime": case "current_timestamp": return "tsql_now()";
                case "getutcdate": case "sysutcdatetime": return "tsql_utcnow()";
                case "len": return "tsql_len(" + A(0) + ")";
                case "datalength": return "length(" + A(0) + ")";
                case "substring": return "tsql_substring(" + All() + ")";
                case "charindex": return "tsql_charindex(" + All() + ")";
                case "upper": case "lower": case "abs": case "replace": case "coalesce": case "nullif": case "unicode":
                    return name + "(" + All() + ")";
                case "ltrim": case "rtrim": case "replicate": case "space": case "str": case "stuff": case "round": case "ceiling": case "floor":
                case "power": case "isnumeric": case "isdate": case "newid": case "reverse":
                    return "tsql_" + name + "(" + All() + ")";
                case "char": case "nchar": return "char(" + A(0) + ")";
                case "ascii": return "unicode(" + A(0) + ")";
                case "sign": return "sign(" + A(0) + ")";
                case "sqrt": return "sqrt(" + A(0) + ")";
                case "dateadd": return "tsql_dateadd(" + DatePartName(ps[0]) + ", " + A(1) + ", " + A(2) + ")";
                case "datediff": return "tsql_datediff(" + DatePartName(ps[0]) + ", " + A(1) + ", " + A(2) + ")";
                case "datepart": return "tsql_datepart(" + DatePartName(ps[0]) + ", " + A(1) + ")";
                case "datename": return "tsql_datename(" + DatePartName(ps[0]) + ", " + A(1) + ")";
                case "year": case "month": case "day": return "tsql_datepart(" + Lit(name) + ", " + A(0) + ")";
                case "scope_identity": return "@__identity";
                case "ident_current": return "(SELECT seq FROM sqlite_sequence WHERE name = tsql_objname(" + A(0) + ") COLLATE NOCASE)";
                case "object_id":
                    return "(SELECT id FROM sysobjects WHERE name = tsql_objname(" + A(0) + ") COLLATE NOCASE" + (ps.Count > 1 ? " AND type = trim(" + A(1) + ") COLLATE NOCASE" : "") + ")";
                case "col_length":
                    return "(SELECT length FROM syscolumns WHERE id = (SELECT id FROM sysobjects WHERE name = tsql_objname(" + A(0) + ") COLLATE NOCASE) AND name = " + A(1) + " COLLATE NOCASE)";
                case "objectproperty":
                    return "(SELECT CASE lower(" + A(1) + ") WHEN 'isusertable' THEN xtype = 'U' WHEN 'isprocedure' THEN xtype = 'P' WHEN 'isview' THEN xtype = 'V' "
                        + "WHEN 'istable' THEN xtype = 'U' ELSE xtype IN ('FN', 'TF', 'IF') END FROM sysobjects WHERE id = " + A(0) + ")";
                case "columnproperty":
                    return "(SELECT CASE lower(" + A(2) + ") WHEN 'isidentity' THEN (p.pk = 1 AND p.type = 'INTEGER') WHEN 'allowsnull' THEN (p.\"notnull\" = 0) END"
                        + " FROM sysobjects o JOIN pragma_table_info(o.name) p WHERE o.id = " + A(0) + " AND p.name = " + A(1) + " COLLATE NOCASE)";
                case "object_name": return "(SELECT name FROM sysobjects WHERE id = " + A(0) + ")";
                case "db_name": return Lit(_e.Db);
                case "user_name": case "suser_sname": case "suser_name": case "current_user": return Lit("dbo");
                case "host_name": return Lit(Environment.MachineName);
                case "error_message": return Param("__error_message");
                case "error_number": return Param("__error_number");
                case "error_severity": return "16";
                case "error_state": return "1";
                case "error_line": return "1";
                case "error_procedure": return "NULL";
                case "concat": return "(" + string.Join(" || ", ps.Select(p => "ifnull(tsql_convert(" + Expr(p) + ", 'nvarchar|-1'), '')")) + ")";
            }
            if (_e.HasFunction(name)) return "tsql_udf(" + Lit(name) + (ps.Count > 0 ? ", " + All() : "") + ")";
            throw new SqlError(195, "'" + f.FunctionName.Value + "' is not a recognized built-in function name.");
        }

        // ---------- predicates ----------

        static string Cmp(BooleanComparisonType t)
        {
            switch (t)
            {
                case BooleanComparisonType.Equals: return "=";
                case BooleanComparisonType.NotEqualToBrackets: case BooleanComparisonType.NotEqualToExclamation: return "<>";
                case BooleanComparisonType.GreaterThan: return ">";
                case BooleanComparisonType.LessThan: return "<";
                case BooleanComparisonType.GreaterThanOrEqualTo: case BooleanComparisonType.NotLessThan: return ">=";
                case BooleanComparisonType.LessThanOrEqualTo: case BooleanComparisonType.NotGreaterThan: return "<=";
            }
            throw new SqlError(102, "Incorrect syntax near comparison.");
        }

        public string Bool(BooleanExpression b)
        {
            switch (b)
            {
                case BooleanComparisonExpression c:
                    if (c.FirstExpression is ColumnReferenceExpression && c.SecondExpression is ColumnReferenceExpression)
                        return Expr(c.FirstExpression) + " " + Cmp(c.ComparisonType) + " " + Expr(c.SecondExpression);
                    return "tsql_cmp(" + Expr(c.FirstExpression) + ", " + Expr(c.SecondExpression) + ") " + Cmp(c.ComparisonType) + " 0";
                case BooleanBinaryExpression bb:
                    return Bool(bb.FirstExpression) + (bb.BinaryExpressionType == BooleanBinaryExpressionType.And ? " AND " : " OR ") + Bool(bb.SecondExpression);
                case BooleanNotExpression n: return "NOT (" + Bool(n.Expression) + ")";
                case BooleanParenthesisExpression p: return "(" + Bool(p.Expression) + ")";
                case BooleanIsNullExpression isn: return Expr(isn.Expression) + (isn.IsNot ? " IS NOT NULL" : " IS NULL");
                case InPredicate ip:
                    {
                        var x = Expr(ip.Expression);
                        if (ip.Subquery != null) return x + (ip.NotDefined ? " NOT IN (" : " IN (") + Query(ip.Subquery.QueryExpression) + ")";
                        var ors = "(" + string.Join(" OR ", ip.Values.Select(v => "tsql_cmp(" + x + ", " + Expr(v) + ") = 0")) + ")";
                        return ip.NotDefined ? "NOT " + ors : ors;
                    }
                case LikePredicate lp:
                    return Expr(lp.FirstExpression) + (lp.NotDefined ? " NOT LIKE " : " LIKE ") + Expr(lp.SecondExpression)
                        + (lp.EscapeExpression != null ? " ESCAPE " + Expr(lp.EscapeExpression) : "");
                case ExistsPredicate ep: return "EXISTS (" + Query(ep.Subquery.QueryExpression) + ")";
                case BooleanTernaryExpression t:
                    {
                        var x = Expr(t.FirstExpression);
                        var s = "(tsql_cmp(" + x + ", " + Expr(t.SecondExpression) + ") >= 0 AND tsql_cmp(" + x + ", " + Expr(t.ThirdExpression) + ") <= 0)";
                        return t.TernaryExpressionType == BooleanTernaryExpressionType.Between ? s : "NOT " + s;
                    }
            }
            throw NotSupported(b);
        }
    }
}
