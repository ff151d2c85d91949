// Stands in for SQL Server: runs T-SQL batches and RPC calls of one connection against its SQLite
// file. Queries and DML are translated to SQLite (Translator.cs); procedural T-SQL (variables,
// IF / WHILE, EXEC, cursors, transactions) is interpreted here. Procedures and functions are kept
// as their CREATE text in the table __sis_objects of the database file and parsed on use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    class Var { public SqlType Type; public object Value; }

    class Cursor { public SelectStatement Select; public List<object[]> Rows; public int Pos; }

    /// <summary>Variables, table variables, temp tables and cursors of one batch or procedure call.</summary>
    class Frame
    {
        public readonly Dictionary<string, Var> Vars = new Dictionary<string, Var>();
        public readonly Dictionary<string, string> Tables = new Dictionary<string, string>();
        public readonly Dictionary<string, Cursor> Cursors = new Dictionary<string, Cursor>(StringComparer.OrdinalIgnoreCase);
        public readonly List<string> Drop = new List<string>();
        public bool InProc, IsFunction; public long? Return; public object FnReturn; public string Proc;

        static string Key(string name) => name.TrimStart('@').TrimEnd().ToLowerInvariant(); // SQL Server ignores trailing spaces in names
        public Var Lookup(string name) => Vars.TryGetValue(Key(name), out var v) ? v : null;
        public void Declare(string name, SqlType t, object value) => Vars[Key(name)] = new Var { Type = t, Value = value == null ? null : t.ToStore(value) };
        public string TableVar(string name) =>
            Tables.TryGetValue(Key(name), out var t) ? t : throw new SqlError(1087, "Must declare the table variable \"" + name + "\".");
    }

    class ReturnSignal : Exception { }
    class BreakSignal : Exception { }
    class ContinueSignal : Exception { }

    class Engine : IDisposable
    {
        public readonly string Db;
        readonly SqliteConnection _c;
        long _identity, _rowCount, _tranId, _seq;
        int _tranCount, _fetchStatus = -1;
        bool _noCount, _fmtOnly;
        string _errorMessage; long _errorNumber;
        readonly Dictionary<string, bool> _identityTables = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Cursor> _globalCursors = new Dictionary<string, Cursor>(StringComparer.OrdinalIgnoreCase);
        TdsWriter _w;
        BulkTarget _bulk;

        public Engine(string db)
        {
            Db = db;
            foreach (var ch in Path.GetInvalidFileNameChars()) if (db.IndexOf(ch) >= 0) throw new IOException("bad database name");
            _c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path.Combine(Program.DataDir, db + ".db"), Pooling = false, DefaultTimeout = 30 }.ToString());
            _c.Open();
            Functions.Register(_c, this);
            Run("PRAGMA journal_mode=WAL");
            Run("PRAGMA busy_timeout=30000");
            // Only the first session writes these, so a login does not wait on another session's open transaction.
            bool made; using (var cmd = _c.CreateCommand()) { cmd.CommandText = "SELECT count(*) FROM sqlite_master WHERE name = '__sis_params'"; made = Convert.ToInt64(cmd.ExecuteScalar()) > 0; }
            if (!made)
            {
                Run("CREATE TABLE IF NOT EXISTS __sis_objects(name TEXT COLLATE NOCASE PRIMARY KEY, type TEXT, body TEXT, created TEXT)");
                Run("CREATE TABLE IF NOT EXISTS __sis_rowversion(v INTEGER)");
                Run("INSERT INTO __sis_rowversion SELECT 2000 WHERE NOT EXISTS (SELECT 1 FROM __sis_rowversion)");
                Run("CREATE TABLE IF NOT EXISTS __sis_params(proc TEXT COLLATE NOCASE, name TEXT, ord INT, type TEXT, length INT)");
            }
            Run(@"CREATE TEMP VIEW sysobjects AS
                SELECT name, rowid AS id, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS xtype, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS type, 1 AS uid, 0 AS parent_obj, '2000-01-01 00:00:00.000' AS crdate
                  FROM main.sqlite_master WHERE type IN ('table','view') AND name NOT LIKE 'sqlite_%' AND name NOT LIKE '__sis_%'
                UNION ALL SELECT name, 1000000 + rowid, type, type, 1, 0, created FROM main.__sis_objects
                UNION ALL SELECT name, 2000000 + rowid, 'U', 'U', 1, 0, '2000-01-01 00:00:00.000' FROM temp.sqlite_master WHERE type = 'table' AND name LIKE '#%'");
            Run(@"CREATE TEMP VIEW syscolumns AS
                SELECT p.name AS name, o.id AS id, p.cid + 1 AS colid, p.type AS typename, 8 AS length, CASE p.""notnull"" WHEN 0 THEN 1 ELSE 0 END AS isnullable
                  FROM sysobjects o JOIN pragma_table_info(o.name) p WHERE o.xtype IN ('U','V')
                UNION ALL SELECT pa.name, o.id, pa.ord, pa.type, pa.length, 1 FROM sysobjects o JOIN main.__sis_params pa ON pa.proc = o.name");
            Run(@"CREATE TEMP VIEW sysindexes AS SELECT il.name AS name, o.id AS id, il.seq + 2 AS indid FROM sysobjects o JOIN pragma_index_list(o.name) il WHERE o.xtype = 'U'");
            Run(@"CREATE TEMP VIEW information_schema_tables AS SELECT " + Translator.Lit(db) + @" AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME,
                CASE xtype WHEN 'U' THEN 'BASE TABLE' ELSE 'VIEW' END AS TABLE_TYPE FROM sysobjects WHERE xtype IN ('U','V')");
            Run(@"CREATE TEMP VIEW information_schema_columns AS SELECT " + Translator.Lit(db) + @" AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, o.name AS TABLE_NAME,
                p.name AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, p.dflt_value AS COLUMN_DEFAULT, CASE p.""notnull"" WHEN 0 THEN 'YES' ELSE 'NO' END AS IS_NULLABLE,
                lower(CASE WHEN p.type = 'INTEGER' THEN 'int' WHEN instr(p.type, '(') > 0 THEN substr(p.type, 1, instr(p.type, '(') - 1) WHEN p.type LIKE 'decimal_%' THEN 'decimal' WHEN p.type = 'money_real' THEN 'money' ELSE p.type END) AS DATA_TYPE
                FROM sysobjects o JOIN pragma_table_info(o.name) p WHERE o.xtype IN ('U','V')");
            Run(@"CREATE TEMP VIEW information_schema_routines AS SELECT name AS ROUTINE_NAME, 'dbo' AS ROUTINE_SCHEMA, CASE type WHEN 'P' THEN 'PROCEDURE' ELSE 'FUNCTION' END AS ROUTINE_TYPE FROM main.__sis_objects");
            Run(@"CREATE TEMP VIEW sys_objects AS SELECT name, id AS object_id, xtype AS type, 1 AS schema_id FROM sysobjects");
            Run(@"CREATE TEMP VIEW sys_tables AS SELECT name, id AS object_id, 1 AS schema_id FROM sysobjects WHERE xtype = 'U'");
            Run(@"CREATE TEMP VIEW sys_views AS SELECT name, id AS object_id, 1 AS schema_id FROM sysobjects WHERE xtype = 'V'");
            Run(@"CREATE TEMP VIEW sys_procedures AS SELECT name, id AS object_id, 1 AS schema_id FROM sysobjects WHERE xtype = 'P'");
            Run(@"CREATE TEMP VIEW sys_indexes AS SELECT id AS object_id, name, indid AS index_id FROM sysindexes");
            Run(@"CREATE TEMP VIEW sys_columns AS SELECT o.id AS object_id, p.name AS name, p.cid + 1 AS column_id, CASE p.""notnull"" WHEN 0 THEN 1 ELSE 0 END AS is_nullable,
                CASE WHEN p.pk = 1 AND p.type = 'INTEGER' THEN 1 ELSE 0 END AS is_identity FROM sysobjects o JOIN pragma_table_info(o.name) p WHERE o.xtype IN ('U','V')");
            Run(@"CREATE TEMP VIEW information_schema_table_constraints AS SELECT 'PK_' || o.name AS CONSTRAINT_NAME, o.name AS TABLE_NAME, 'dbo' AS TABLE_SCHEMA, 'PRIMARY KEY' AS CONSTRAINT_TYPE
                FROM sysobjects o WHERE o.xtype = 'U' AND EXISTS (SELECT 1 FROM pragma_table_info(o.name) p WHERE p.pk > 0)");
            Run(@"CREATE TEMP VIEW information_schema_key_column_usage AS SELECT 'PK_' || o.name AS CONSTRAINT_NAME, o.name AS TABLE_NAME, 'dbo' AS TABLE_SCHEMA, p.name AS COLUMN_NAME, p.pk AS ORDINAL_POSITION
                FROM sysobjects o JOIN pragma_table_info(o.name) p WHERE o.xtype = 'U' AND p.pk > 0
                  AND NOT EXISTS (SELECT 1 FROM pragma_index_list(o.name) il WHERE il.origin = 'c' AND il.""unique"" = 1 AND il.name LIKE 'PK!_%' ESCAPE '!')
                UNION ALL SELECT 'PK_' || o.name, o.name, 'dbo', ii.name, ii.seqno + 1
                FROM sysobjects o JOIN pragma_index_list(o.name) il JOIN pragma_index_info(il.name) ii WHERE o.xtype = 'U' AND il.origin = 'c' AND il.""unique"" = 1 AND il.name LIKE 'PK!_%' ESCAPE '!'");
        }

        /// <summary>A pooled connection is handed out again: session settings, temp tables and open work go.</summary>
        public void Reset()
        {
            _noCount = false; _fmtOnly = false; _bulk = null; _globalCursors.Clear();
            if (_tranCount > 0) { _tranCount = 0; try { Run("ROLLBACK"); } catch (SqliteException) { } }
            var temps = new List<string>();
            using (var cmd = Cmd("SELECT name FROM temp.sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite!_%' ESCAPE '!'", null, null))
            using (var r = cmd.ExecuteReader()) while (r.Read()) temps.Add(r.GetString(0));
            foreach (var t in temps) Run("DROP TABLE temp." + Translator.Q(t));
        }

        public void Dispose() { try { _c.Dispose(); } catch { } }

        void Run(string sql) { using (var cmd = _c.CreateCommand()) { cmd.CommandText = sql; cmd.ExecuteNonQuery(); } }

        // ---------- requests ----------

        public void Batch(TdsWriter w, byte[] body)
        {
            var r = new TdsReader(body); r.SkipAllHeaders();
            var text = Encoding.Unicode.GetString(body, r.Pos, body.Length - r.Pos);
            if (_bulk == null && text.TrimStart().StartsWith("insert bulk", StringComparison.OrdinalIgnoreCase)) { StartBulk(w, text); return; }
            var f = new Frame();
            Guard(w, Token.Done, () => { try { RunText(text, f); } catch (ReturnSignal) { } finally { EndFrame(f); } }); // RETURN ends the batch
        }

        void Guard(TdsWriter w, byte doneToken, Action a)
        {
            _w = w;
            try
            {
                a();
                w.Done(doneToken, 0, 0, 0);
            }
            catch (Exception e)
            {
                var err = ToSqlError(e);
                Console.Error.WriteLine("error " + err.Number + ": " + err.Message);
                w.Error(err, Session.ServerName);
                w.Done(doneToken, 0x02, 0, 0);
            }
        }

        public SqlError FunctionError;

        SqlError ToSqlError(Exception e)
        {
            if (e is SqlError s) return s;
            if (e is SqliteException && FunctionError != null) { var fe = FunctionError; FunctionError = null; return fe; }
            if (e is SqliteException se)
            {
                var m = se.Message; int q = m.IndexOf('\''); if (q >= 0) m = m.Substring(q + 1).TrimEnd('.', '\'');
                if (m.StartsWith("no such table: ")) return new SqlError(208, "Invalid object name '" + m.Substring(15).Replace("main.", "").Replace("temp.", "") + "'.");
                if (m.StartsWith("no such column: ")) return new SqlError(207, "Invalid column name '" + m.Substring(16) + "'.");
                if (m.StartsWith("UNIQUE constraint failed: ")) return new SqlError(2627, "Violation of PRIMARY KEY constraint. Cannot insert duplicate key (" + m.Substring(26) + ").");
                if (m.StartsWith("NOT NULL constraint failed: ")) return new SqlError(515, "Cannot insert the value NULL into column '" + m.Substring(28) + "'; column does not allow nulls.");
                if (m.Contains("already exists")) return new SqlError(2714, "There is already an object named '" + m.Split('"', '`').Skip(1).FirstOrDefault() + "' in the database.");
                return new SqlError(50000, m);
            }
            if (e is ReturnSignal || e is BreakSignal || e is ContinueSignal) return new SqlError(50000, "Misplaced RETURN / BREAK / CONTINUE.");
            return new SqlError(50000, "Stand-in failure: " + e.Message);
        }

        public void Rpc(TdsWriter w, byte[] body)
        {
            _w = w;
            var r = new TdsReader(body); r.SkipAllHeaders();
            while (!r.Eof)
            {
                int nameLen = r.U16();
                string name = nameLen == 0xFFFF ? "#" + r.U16() : r.Unicode(nameLen);
                r.U16();
                var ps = new List<(string Name, byte Status, TdsType Type, object Value)>();
                while (!r.Eof && r.B[r.Pos] != 0x80 && r.B[r.Pos] != 0xFF)
                {
                    var pn = r.BVarChar(); var st = r.U8(); var ti = TdsType.ReadInfo(r);
                    ps.Add((pn, st, ti, ti.ReadValue(r)));
                }
                if (!r.Eof) r.U8();
                var f = new Frame { InProc = true };
                bool ok = true;
                var rets = new List<(int Ord, string Name, TdsType Type, object Value)>();
                try
                {
                    if (name == "#10" || name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                    {
                        var text = ps.Count > 0 ? Values.AsString(ps[0].Value) : "";
                        for (int i = 2; i < ps.Count; i++) f.Declare(ps[i].Name, ps[i].Type.ToSqlType(), ps[i].Value);
                        try { RunText(text, f); } catch (ReturnSignal) { } finally { EndFrame(f); }
                        for (int i = 2; i < ps.Count; i++)
                            if ((ps[i].Status & 1) != 0) rets.Add((i, ps[i].Name, ps[i].Type, f.Lookup(ps[i].Name)?.Value));
                    }
                    else if (name.StartsWith("#")) throw new SqlError(2812, "The stand-in does not take RPC procedure id " + name.Substring(1) + ".");
                    else
                    {
                        var args = ps.Select(p => new Arg { Name = p.Name, Value = p.Value, Output = (p.Status & 1) != 0 }).ToList();
                        f.Return = CallProc(Functions.ObjName(name), args, f);
                        for (int i = 0; i < ps.Count; i++)
                            if ((ps[i].Status & 1) != 0) rets.Add((i, ps[i].Name, ps[i].Type, args[i].Value));
                    }
                }
                catch (Exception e)
                {
                    ok = false;
                    var err = ToSqlError(e);
                    Console.Error.WriteLine("error " + err.Number + ": " + err.Message);
                    w.Error(err, Session.ServerName);
                }
                w.U8(Token.ReturnStatus); w.I32((int)(f.Return ?? 0));
                foreach (var rv in rets)
                {
                    w.U8(Token.ReturnValue); w.U16(rv.Ord); w.BVarChar(rv.Name); w.U8(1); w.I32(0); w.U16(1);
                    rv.Type.WriteInfo(w);
                    rv.Type.WriteValue(w, rv.Type.ToSqlType().ToClr(rv.Value));
                }
                w.Done(Token.DoneProc, (ok ? 0 : 0x02) | (r.Eof ? 0 : 1), 0, 0);
            }
        }

        public void TransactionRequest(TdsWriter w, byte[] body)
        {
            _w = w;
            var r = new TdsReader(body); r.SkipAllHeaders();
            int type = r.U16();
            Guard(w, Token.Done, () =>
            {
                switch (type)
                {
                    case 5: Begin(); break;
                    case 7: Commit(); break;
                    case 8: Rollback(); break;
                    case 9: break;
                    default: throw new SqlError(50000, "The stand-in does not take transaction request " + type + ".");
                }
            });
        }

        byte[] TranDescriptor => BitConverter.GetBytes(_tranId);

        void Begin()
        {
            if (_tranCount++ == 0)
            {
                Run("BEGIN IMMEDIATE");
                _tranId++;
                _w.EnvChange(8, TranDescriptor, new byte[0]);
            }
        }

        void Commit()
        {
            if (_tranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (--_tranCount == 0) { Run("COMMIT"); _w.EnvChange(9, new byte[0], TranDescriptor); }
        }

        void Rollback()
        {
            if (_tranCount == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            _tranCount = 0;
            Run("ROLLBACK");
            _w.EnvChange(10, new byte[0], TranDescriptor);
        }

        // ---------- scripts and statements ----------

        static TSqlFragment Parse(string text)
        {
            var parser = new TSql160Parser(true);
            var frag = parser.Parse(new StringReader(text), out var errors);
            if (errors.Count > 0)
            {
                var e = errors[0];
                throw new SqlError(102, "Incorrect syntax near line " + e.Line + ": " + e.Message) { Line = e.Line };
            }
            return frag;
        }

        void RunText(string text, Frame f)
        {
            var script = (TSqlScript)Parse(text);
            foreach (var b in script.Batches)
                foreach (var s in b.Statements) Exec(s, f, text);
        }

        void EndFrame(Frame f)
        {
            foreach (var t in f.Drop) try { Run("DROP TABLE IF EXISTS temp." + Translator.Q(t)); } catch { }
            f.Drop.Clear();
        }

        void Done(int curCmd, long count)
        {
            _rowCount = count;
            _w.Done(Frame_InProc ? Token.DoneInProc : Token.Done, 0x01 | (_noCount ? 0 : 0x10), curCmd, _noCount ? 0 : count);
        }

        bool Frame_InProc;

        void Exec(TSqlStatement s, Frame f, string text)
        {
            Frame_InProc = f.InProc;
            switch (s)
            {
                case SelectStatement ss: Select(ss, f); return;
                case InsertStatement ins: Insert(ins, f); return;
                case UpdateStatement up: Update(up, f); return;
                case DeleteStatement del: Delete(del, f); return;
                case DeclareVariableStatement dv:
                    foreach (var d in dv.Declarations)
                    {
                        if (d.Nullable != null) throw Translator.NotSupported(d);
                        var t = SqlType.From(d.DataType);
                        f.Declare(d.VariableName.Value, t, null);
                        if (d.Value != null) f.Lookup(d.VariableName.Value).Value = t.ToStore(Eval(d.Value, f));
                    }
                    return;
                case DeclareTableVariableStatement dt:
                    {
                        var name = dt.Body.VariableName.Value;
                        var phys = name + "_" + (++_seq);
                        f.Tables[name.TrimStart('@').ToLowerInvariant()] = phys;
                        f.Drop.Add(phys);
                        CreateTable(phys, dt.Body.Definition, true, f);
                        return;
                    }
                case SetVariableStatement sv:
                    {
                        if (sv.CursorDefinition != null || sv.Variable == null) throw Translator.NotSupported(sv);
                        var v = f.Lookup(sv.Variable.Name) ?? throw new SqlError(137, "Must declare the scalar variable \"" + sv.Variable.Name + "\".");
                        object val = Eval(sv.Expression, f);
                        if (sv.AssignmentKind == AssignmentKind.AddEquals) val = Functions.Add(v.Value, val);
                        else if (sv.AssignmentKind == AssignmentKind.SubtractEquals) val = Functions.Sub(v.Value, val);
                        else if (sv.AssignmentKind != AssignmentKind.Equals) throw Translator.NotSupported(sv);
                        v.Value = v.Type.ToStore(val);
                        _rowCount = 1;
                        return;
                    }
                case IfStatement ifs:
                    if (EvalBool(ifs.Predicate, f)) Exec(ifs.ThenStatement, f, text);
                    else if (ifs.ElseStatement != null) Exec(ifs.ElseStatement, f, text);
                    return;
                case WhileStatement ws:
                    while (EvalBool(ws.Predicate, f))
                    {
                        try { Exec(ws.Statement, f, text); }
                        catch (BreakSignal) { break; }
                        catch (ContinueSignal) { }
                    }
                    return;
                case BeginEndBlockStatement be:
                    foreach (var st in be.StatementList.Statements) Exec(st, f, text);
                    return;
                case ReturnStatement rs:
                    if (f.IsFunction) { f.FnReturn = Eval(rs.Expression, f); throw new ReturnSignal(); }
                    if (rs.Expression != null) f.Return = Convert.ToInt64(new SqlType(K.Int).ToStore(Eval(rs.Expression, f)) ?? 0L);
                    throw new ReturnSignal();
                case BreakStatement _: throw new BreakSignal();
                case ContinueStatement _: throw new ContinueSignal();
                case ExecuteStatement es: Execute(es, f); return;
                case PrintStatement _: return;
                case PredicateSetStatement ps:
                    if ((ps.Options & SetOptions.NoCount) != 0) _noCount = ps.IsOn;
                    if ((ps.Options & SetOptions.FmtOnly) != 0) _fmtOnly = ps.IsOn;
                    return;
                case SetIdentityInsertStatement _: case SetTransactionIsolationLevelStatement _: case SetTextSizeStatement _:
                case SetCommandStatement _: case SetErrorLevelStatement _:
                    return;
                case BeginTransactionStatement _: Begin(); return;
                case CommitTransactionStatement _: Commit(); return;
                case RollbackTransactionStatement _: Rollback(); return;
                case SaveTransactionStatement _: return;
                case TryCatchStatement tc:
                    try { foreach (var st in tc.TryStatements.Statements) Exec(st, f, text); }
                    catch (Exception e) when (!(e is ReturnSignal || e is BreakSignal || e is ContinueSignal))
                    {
                        var err = ToSqlError(e);
                        _errorMessage = err.Message; _errorNumber = err.Number;
                        foreach (var st in tc.CatchStatements.Statements) Exec(st, f, text);
                    }
                    return;
                case RaiseErrorStatement re:
                    {
                        var msg = Values.AsString(Eval(re.FirstParameter, f)) ?? "";
                        int i = 0;
                        msg = System.Text.RegularExpressions.Regex.Replace(msg, "%[-+ 0#]*\\d*(\\.\\d+)?[dislouxX]", m => i < re.OptionalParameters.Count ? Values.AsString(Eval(re.OptionalParameters[i++], f)) : m.Value);
                        int sev = Convert.ToInt32(Eval(re.SecondParameter, f) ?? 16L);
                        if (sev > 10) throw new SqlError(50000, msg) { Class = (byte)sev };
                        _w.Error(new SqlError(50000, msg) { Class = 0 }, Session.ServerName);
                        return;
                    }
                case ThrowStatement th:
                    if (th.ErrorNumber == null) throw new SqlError((int)_errorNumber, _errorMessage ?? "");
                    throw new SqlError(Convert.ToInt32(Eval(th.ErrorNumber, f)), Values.AsString(Eval(th.Message, f)));
                case CreateTableStatement ct:
                    {
                        var name = ct.SchemaObjectName.BaseIdentifier.Value;
                        CreateTable(name, ct.Definition, name.StartsWith("#"), f);
                        if (f.InProc && name.StartsWith("#") && !name.StartsWith("##")) f.Drop.Add(name); // a ##global table outlives the procedure
                        return;
                    }
                case AlterTableAddTableElementStatement at: AlterAdd(at, f); return;
                case AlterTableAlterColumnStatement _: return;
                case AlterTableDropTableElementStatement ad:
                    foreach (var el in ad.AlterTableDropTableElements)
                    {
                        if (el.TableElementType != TableElementType.Column) throw Translator.NotSupported(ad);
                        RunSql("ALTER TABLE " + new Translator(this, f).TableName(ad.SchemaObjectName) + " DROP COLUMN " + Translator.Q(el.Name.Value), null, f);
                    }
                    return;
                case DropTableStatement dt:
                    foreach (var o in dt.Objects)
                    {
                        var tn = new Translator(this, f).TableName(o);
                        if (dt.IsIfExists) RunSql("DROP TABLE IF EXISTS " + tn, null, f);
                        else RunSql("DROP TABLE " + tn, null, f);
                        _identityTables.Remove(o.BaseIdentifier.Value);
                    }
                    return;
                case TruncateTableStatement tt: RunSql("DELETE FROM " + new Translator(this, f).TableName(tt.TableName), null, f); return;
                case CreateIndexStatement ci:
                    {
                        var tn = ci.OnName.BaseIdentifier.Value;
                        RunSql("CREATE " + (ci.Unique ? "UNIQUE " : "") + "INDEX " + Translator.Q(ci.Name.Value) + " ON " + Translator.Q(tn) + " ("
                            + string.Join(", ", ci.Columns.Select(c => Translator.Q(c.Column.MultiPartIdentifier.Identifiers.Last().Value))) + ")", null, f);
                        return;
                    }
                case DropIndexStatement di:
                    foreach (var c in di.DropIndexClauses)
                        if (c is DropIndexClause dc) RunSql("DROP INDEX " + (di.IsIfExists ? "IF EXISTS " : "") + Translator.Q(dc.Index.Value), null, f);
                    return;
                case CreateViewStatement cv:
                    {
                        var tr = new Translator(this, f);
                        RunSql("CREATE VIEW " + Translator.Q(cv.SchemaObjectName.BaseIdentifier.Value)
                            + (cv.Columns.Count > 0 ? "(" + string.Join(", ", cv.Columns.Select(c => Translator.Q(c.Value))) + ")" : "")
                            + " AS " + tr.Query(cv.SelectStatement.QueryExpression), tr, f);
                        return;
                    }
                case AlterViewStatement av:
                    {
                        var tr = new Translator(this, f);
                        var vn = Translator.Q(av.SchemaObjectName.BaseIdentifier.Value);
                        var q = tr.Query(av.SelectStatement.QueryExpression);
                        RunSql("DROP VIEW IF EXISTS " + vn, null, f);
                        RunSql("CREATE VIEW " + vn + " AS " + q, tr, f);
                        return;
                    }
                case ProcedureStatementBody pb: StoreRoutine(pb, text, f); return;
                case FunctionStatementBody fb: StoreRoutine(fb, text, f); return;
                case DropProcedureStatement dp: DropRoutines(dp.Objects, dp.IsIfExists, "procedure"); return;
                case DropFunctionStatement df: DropRoutines(df.Objects, df.IsIfExists, "function"); return;
                case DropViewStatement dvw:
                    foreach (var o in dvw.Objects) RunSql("DROP VIEW " + (dvw.IsIfExists ? "IF EXISTS " : "") + Translator.Q(o.BaseIdentifier.Value), null, f);
                    return;
                case DeclareCursorStatement dc:
                    f.Cursors[dc.Name.Value] = new Cursor { Select = dc.CursorDefinition.Select };
                    return;
                case OpenCursorStatement oc:
                    {
                        var cur = FindCursor(oc.Cursor, f);
                        var tr = new Translator(this, f);
                        var sql = tr.Query(cur.Select.QueryExpression);
                        cur.Rows = ReadRows(sql, tr, f, out _, out _);
                        cur.Pos = -1;
                        return;
                    }
                case FetchCursorStatement fc:
                    {
                        var cur = FindCursor(fc.Cursor, f);
                        if (fc.FetchType != null && fc.FetchType.Orientation != FetchOrientation.Next && fc.FetchType.Orientation != FetchOrientation.None) throw Translator.NotSupported(fc);
                        if (cur.Rows == null) throw new SqlError(16917, "Cursor is not open.");
                        cur.Pos++;
                        if (cur.Pos >= cur.Rows.Count) { _fetchStatus = -1; return; }
                        _fetchStatus = 0;
                        for (int i = 0; i < fc.IntoVariables.Count; i++)
                        {
                            var v = f.Lookup(fc.IntoVariables[i].Name) ?? throw new SqlError(137, "Must declare the scalar variable \"" + fc.IntoVariables[i].Name + "\".");
                            v.Value = v.Type.ToStore(cur.Rows[cur.Pos][i]);
                        }
                        return;
                    }
                case CloseCursorStatement cc: FindCursor(cc.Cursor, f).Rows = null; return;
                case DeallocateCursorStatement dac: f.Cursors.Remove(dac.Cursor.Name.Value); _globalCursors.Remove(dac.Cursor.Name.Value); return;
            }
            throw Translator.NotSupported(s);
        }

        Cursor FindCursor(CursorId id, Frame f)
        {
            if (f.Cursors.TryGetValue(id.Name.Value, out var c)) return c;
            throw new SqlError(16916, "A cursor with the name '" + id.Name.Value + "' does not exist.");
        }

        // ---------- evaluation ----------

        SqliteCommand Cmd(string sql, Translator tr, Frame f)
        {
            var cmd = _c.CreateCommand();
            cmd.CommandText = sql;
            if (tr != null)
                foreach (var n in tr.Vars)
                {
                    object v = n == "__error_message" ? _errorMessage : n == "__error_number" ? (object)_errorNumber : f.Lookup(n)?.Value;
                    cmd.Parameters.AddWithValue("@" + n, v ?? DBNull.Value);
                }
            if (sql.Contains("@__"))
            {
                cmd.Parameters.AddWithValue("@__identity", _identity == 0 ? (object)DBNull.Value : _identity);
                cmd.Parameters.AddWithValue("@__rowcount", _rowCount);
                cmd.Parameters.AddWithValue("@__error", 0L);
                cmd.Parameters.AddWithValue("@__trancount", (long)_tranCount);
                cmd.Parameters.AddWithValue("@__fetch_status", (long)_fetchStatus);
            }
            return cmd;
        }

        int RunSql(string sql, Translator tr, Frame f)
        {
            if (sql.StartsWith("ALTER") || sql.StartsWith("DROP") || sql.StartsWith("CREATE")) { _columns.Clear(); _identityTables.Clear(); }
            using (var cmd = Cmd(sql, tr, f)) return cmd.ExecuteNonQuery();
        }

        object Eval(ScalarExpression e, Frame f)
        {
            switch (e)
            {
                case null: return null;
                case IntegerLiteral i: return long.Parse(i.Value);
                case StringLiteral s: return s.Value;
                case NullLiteral _: return null;
                case VariableReference v: return (f.Lookup(v.Name) ?? throw new SqlError(137, "Must declare the scalar variable \"" + v.Name + "\".")).Value;
            }
            var tr = new Translator(this, f);
            var sql = "SELECT " + tr.Expr(e);
            using (var cmd = Cmd(sql, tr, f))
            {
                var r = cmd.ExecuteScalar();
                return r is DBNull ? null : r;
            }
        }

        bool EvalBool(BooleanExpression b, Frame f)
        {
            var tr = new Translator(this, f);
            var sql = "SELECT CASE WHEN " + tr.Bool(b) + " THEN 1 ELSE 0 END";
            using (var cmd = Cmd(sql, tr, f)) return Convert.ToInt64(cmd.ExecuteScalar()) == 1;
        }

        List<object[]> ReadRows(string sql, Translator tr, Frame f, out string[] names, out string[] decls)
        {
            using (var cmd = Cmd(sql, tr, f))
            using (var rd = cmd.ExecuteReader())
            {
                names = new string[rd.FieldCount]; decls = new string[rd.FieldCount];
                for (int i = 0; i < rd.FieldCount; i++)
                {
                    names[i] = rd.GetName(i);
                    try { decls[i] = rd.GetDataTypeName(i); } catch { }
                }
                var rows = new List<object[]>();
                while (rd.Read())
                {
                    var row = new object[rd.FieldCount];
                    for (int i = 0; i < row.Length; i++) { var v = rd.GetValue(i); row[i] = v is DBNull ? null : v; }
                    rows.Add(row);
                }
                return rows;
            }
        }

        static SqlType Infer(List<object[]> rows, int i)
        {
            bool anyLong = false, anyDouble = false, big = false; int scale = 0;
            foreach (var r in rows)
            {
                switch (r[i])
                {
                    case null: break;
                    case string _: return new SqlType(K.String);
                    case byte[] _: return new SqlType(K.Binary);
                    case long l: anyLong = true; if (l > int.MaxValue || l < int.MinValue) big = true; break;
                    case double d:
                        anyDouble = true;
                        var s = d.ToString("0.##########", System.Globalization.CultureInfo.InvariantCulture);
                        int dot = s.IndexOf('.'); if (dot >= 0) scale = Math.Max(scale, s.Length - dot - 1);
                        break;
                }
            }
            if (anyDouble) return new SqlType(K.Decimal) { Prec = 38, Scale = Math.Max(scale, 2) };
            if (anyLong) return new SqlType(big ? K.BigInt : K.Int);
            return new SqlType(K.String);
        }

        /// <summary>Runs a query and writes its rows to the client as one result set.</summary>
        void SendQuery(string sql, Translator tr, Frame f)
        {
            var cols = tr.Cols;
            var rows = ReadRows(sql, tr, f, out var names, out var decls);
            if (_capture != null) { _capture.AddRange(rows); _rowCount = rows.Count; return; }
            if (_fmtOnly) rows.Clear();
            var types = new SqlType[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                var ci = cols != null && i < cols.Count ? cols[i] : null;
                if (ci != null) names[i] = ci.Name;
                types[i] = ci?.Type ?? SqlType.DeclTypeOf(decls[i]) ?? Infer(rows, i);
                if (types[i].Kind == K.String && rows.Any(r => r[i] is byte[])) types[i] = new SqlType(K.Binary);
                if (types[i].Kind == K.Int && rows.Any(r => r[i] is long l && (l > int.MaxValue || l < int.MinValue))) types[i] = new SqlType(K.BigInt);
                if ((types[i].Kind == K.Int || types[i].Kind == K.BigInt) && rows.Any(r => r[i] is double)) types[i] = Infer(rows, i);
            }
            var tds = types.Select(TdsType.For).ToArray();
            var conv = new List<object[]>();
            foreach (var r in rows) conv.Add(r.Select((v, i) => types[i].ToClr(v)).ToArray());
            _w.U8(Token.ColMetadata); _w.U16(names.Length);
            for (int i = 0; i < names.Length; i++) { _w.I32(0); _w.U16(0x0001 | 0x0008); tds[i].WriteInfo(_w); _w.BVarChar(names[i]); }
            foreach (var r in conv)
            {
                _w.U8(Token.Row);
                for (int i = 0; i < r.Length; i++) tds[i].WriteValue(_w, r[i]);
            }
            Done(0xC1, rows.Count);
        }

        // ---------- queries and DML ----------

        string With(WithCtesAndXmlNamespaces w, Translator tr)
        {
            if (w == null) return "";
            return "WITH " + string.Join(", ", w.CommonTableExpressions.Select(c => Translator.Q(c.ExpressionName.Value)
                + (c.Columns.Count > 0 ? "(" + string.Join(", ", c.Columns.Select(x => Translator.Q(x.Value))) + ")" : "")
                + " AS (" + tr.Query(c.QueryExpression) + ")")) + " ";
        }

        void Select(SelectStatement ss, Frame f)
        {
            var tr = new Translator(this, f);
            var with = With(ss.WithCtesAndXmlNamespaces, tr);
            var sql = with + tr.Query(ss.QueryExpression, true);
            if (ss.Into != null)
            {
                var name = ss.Into.BaseIdentifier.Value;
                bool temp = name.StartsWith("#");
                RunSql("CREATE " + (temp ? "TEMP " : "") + "TABLE " + Translator.Q(name) + " AS " + sql, tr, f);
                if (temp && f.InProc && !name.StartsWith("##")) f.Drop.Add(name);
                using (var cmd = Cmd("SELECT count(*) FROM " + Translator.Q(name), null, f)) Done(0xC3, Convert.ToInt64(cmd.ExecuteScalar()));
                return;
            }
            if (ss.QueryExpression is QuerySpecification qs && qs.SelectElements.Any(e => e is SelectSetVariable))
            {
                if (!qs.SelectElements.All(e => e is SelectSetVariable)) throw new SqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
                var rows = ReadRows(sql, tr, f, out _, out _);
                var targets = qs.SelectElements.Cast<SelectSetVariable>().Select(e => f.Lookup(e.Variable.Name) ?? throw new SqlError(137, "Must declare the scalar variable \"" + e.Variable.Name + "\".")).ToList();
                bool reads = tr.Vars.Any(n => targets.Contains(f.Lookup(n))); // @c = @c + col: each assignment, row by row in order, sees those before it
                for (int r = 0; r < rows.Count; r++)
                    for (int i = 0; i < targets.Count; i++) targets[i].Value = targets[i].Type.ToStore((reads && r + i > 0 ? ReadRows(sql, tr, f, out _, out _)[r] : rows[r])[i]);
                _rowCount = rows.Count;
                return;
            }
            SendQuery(sql, tr, f);
        }

        string Target(TableReference t, Frame f, out string plain)
        {
            switch (t)
            {
                case NamedTableReference n: plain = n.SchemaObject.BaseIdentifier.Value; return new Translator(this, f).TableName(n.SchemaObject);
                case VariableTableReference v: plain = f.TableVar(v.Variable.Name); return Translator.Q(plain);
            }
            throw Translator.NotSupported(t);
        }

        readonly Dictionary<string, Dictionary<string, string>> _columns = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Declared type of a table's column (as kept in the SQLite schema), or null.</summary>
        public string ColumnDecl(string table, string column)
        {
            if (!_columns.TryGetValue(table, out var cols))
            {
                cols = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                using (var cmd = Cmd("SELECT name, type FROM pragma_table_info(@n)", null, null))
                {
                    cmd.Parameters.AddWithValue("@n", table);
                    using (var r = cmd.ExecuteReader()) while (r.Read()) cols[r.GetString(0)] = r.GetString(1);
                }
                if (cols.Count == 0 || table.StartsWith("#") || table.StartsWith("@")) return cols.TryGetValue(column, out var d0) ? d0 : null;
                _columns[table] = cols;
            }
            return cols.TryGetValue(column, out var d) ? d : null;
        }

        bool HasIdentity(string table)
        {
            if (_identityTables.TryGetValue(table, out var b)) return b;
            using (var cmd = Cmd("SELECT sql FROM sqlite_master WHERE name = @n COLLATE NOCASE UNION ALL SELECT sql FROM temp.sqlite_master WHERE name = @n COLLATE NOCASE", null, null))
            {
                cmd.Parameters.AddWithValue("@n", table);
                var sql = cmd.ExecuteScalar() as string;
                b = sql != null && sql.Contains("AUTOINCREMENT");
            }
            return _identityTables[table] = b;
        }

        List<string> InsertableColumns(string table)
        {
            var cols = new List<string>();
            bool skipped = false;
            using (var cmd = Cmd("SELECT name, type, pk FROM pragma_table_info(@n)", null, null))
            {
                cmd.Parameters.AddWithValue("@n", table);
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        var type = r.GetString(1);
                        if (type == "timestamp" || (type == "INTEGER" && r.GetInt64(2) == 1 && HasIdentity(table))) { skipped = true; continue; }
                        cols.Add(r.GetString(0));
                    }
            }
            if (cols.Count == 0 && !skipped) throw new SqlError(208, "Invalid object name '" + table + "'.");
            return skipped ? cols : null;
        }

        void Insert(InsertStatement ins, Frame f)
        {
            var spec = ins.InsertSpecification;
            if (spec.OutputClause != null || spec.OutputIntoClause != null || spec.TopRowFilter != null) throw Translator.NotSupported(spec);
            var table = Target(spec.Target, f, out var plain);
            var tr = new Translator(this, f);
            List<string> cols = spec.Columns.Count > 0 ? spec.Columns.Select(c => c.MultiPartIdentifier.Identifiers.Last().Value).ToList() : InsertableColumns(plain);
            string colList = cols == null ? "" : " (" + string.Join(", ", cols.Select(Translator.Q)) + ")";
            string sql;
            switch (spec.InsertSource)
            {
                case ValuesInsertSource vs when vs.IsDefaultValues: sql = "INSERT INTO " + table + " DEFAULT VALUES"; break;
                case ValuesInsertSource vs:
                    sql = "INSERT INTO " + table + colList + " VALUES " + string.Join(", ", vs.RowValues.Select(r => "(" + string.Join(", ", r.ColumnValues.Select(tr.Expr)) + ")"));
                    break;
                case SelectInsertSource sel:
                    sql = With(ins.WithCtesAndXmlNamespaces, tr) + "INSERT INTO " + table + colList + " " + tr.Query(sel.Select);
                    break;
                case ExecuteInsertSource ex:
                    {
                        var saved = _w; var sink = new TdsWriter(); _w = sink;
                        List<object[]> rows;
                        try { rows = CaptureRows(() => Execute(new ExecuteStatement { ExecuteSpecification = ex.Execute }, f)); }
                        finally { _w = saved; }
                        long n = 0;
                        foreach (var row in rows)
                        {
                            using (var cmd = Cmd("INSERT INTO " + table + colList + " VALUES (" + string.Join(", ", row.Select((v, i) => "@p" + i)) + ")", null, f))
                            {
                                for (int i = 0; i < row.Length; i++) cmd.Parameters.AddWithValue("@p" + i, row[i] ?? DBNull.Value);
                                n += cmd.ExecuteNonQuery();
                            }
                        }
                        AfterInsert(plain);
                        Done(0xC3, n);
                        return;
                    }
                default: throw Translator.NotSupported(spec.InsertSource);
            }
            int count = RunSql(sql, tr, f);
            AfterInsert(plain);
            Done(0xC3, count);
        }

        List<object[]> _capture;

        List<object[]> CaptureRows(Action a)
        {
            var prev = _capture; _capture = new List<object[]>();
            try { a(); return _capture; } finally { _capture = prev; }
        }

        void AfterInsert(string table)
        {
            if (!HasIdentity(table)) return;
            using (var cmd = Cmd("SELECT last_insert_rowid()", null, null)) _identity = Convert.ToInt64(cmd.ExecuteScalar());
        }

        /// <summary>Finds the FROM entry an UPDATE / DELETE target names (by alias or table name).</summary>
        static NamedTableReference FindInFrom(TableReference t, string name)
        {
            switch (t)
            {
                case NamedTableReference n:
                    if (n.Alias != null ? n.Alias.Value.Equals(name, StringComparison.OrdinalIgnoreCase) : n.SchemaObject.BaseIdentifier.Value.Equals(name, StringComparison.OrdinalIgnoreCase)) return n;
                    return null;
                case JoinTableReference j: return FindInFrom(j.FirstTableReference, name) ?? FindInFrom(j.SecondTableReference, name);
                case JoinParenthesisTableReference p: return FindInFrom(p.Join, name);
            }
            return null;
        }

        void Update(UpdateStatement up, Frame f)
        {
            var spec = up.UpdateSpecification;
            if (spec.OutputClause != null || spec.OutputIntoClause != null) throw Translator.NotSupported(spec);
            var tr = new Translator(this, f);
            string with = With(up.WithCtesAndXmlNamespaces, tr);
            NamedTableReference inFrom = null;
            if (spec.FromClause != null && spec.Target is NamedTableReference nt)
                foreach (var t in spec.FromClause.TableReferences) inFrom = inFrom ?? FindInFrom(t, nt.SchemaObject.BaseIdentifier.Value);
            string table;
            if (inFrom != null) table = tr.TableName(inFrom.SchemaObject);
            else table = Target(spec.Target, f, out _);
            var sets = new List<(string Col, ScalarExpression Val)>();
            foreach (var sc in spec.SetClauses)
            {
                if (!(sc is AssignmentSetClause a) || a.Variable != null || a.Column == null) throw Translator.NotSupported(sc);
                ScalarExpression val = a.NewValue;
                if (a.AssignmentKind != AssignmentKind.Equals)
                {
                    var bt = a.AssignmentKind == AssignmentKind.AddEquals ? BinaryExpressionType.Add : a.AssignmentKind == AssignmentKind.SubtractEquals ? BinaryExpressionType.Subtract
                        : a.AssignmentKind == AssignmentKind.MultiplyEquals ? BinaryExpressionType.Multiply : BinaryExpressionType.Divide;
                    val = new BinaryExpression { BinaryExpressionType = bt, FirstExpression = a.Column, SecondExpression = a.NewValue };
                }
                sets.Add((Translator.Q(a.Column.MultiPartIdentifier.Identifiers.Last().Value), val));
            }
            string where = spec.WhereClause != null ? tr.Where(spec.WhereClause) : "";
            string top = spec.TopRowFilter != null ? " LIMIT " + tr.Expr(spec.TopRowFilter.Expression) : "";
            string sql;
            if (inFrom != null)
            {
                var exposed = Translator.Q(inFrom.Alias?.Value ?? inFrom.SchemaObject.BaseIdentifier.Value);
                var from = tr.From(spec.FromClause);
                var match = (where == "" ? " WHERE " : where + " AND ") + exposed + ".rowid = \"__upd\".rowid";
                sql = with + "UPDATE " + table + " AS \"__upd\" SET " + string.Join(", ", sets.Select(s => s.Col + " = (SELECT " + tr.Expr(s.Val) + from + match + ")"))
                    + " WHERE \"__upd\".rowid IN (SELECT " + exposed + ".rowid" + from + where + top + ")";
            }
            else
            {
                sql = with + "UPDATE " + table + " SET " + string.Join(", ", sets.Select(s => s.Col + " = " + tr.Expr(s.Val)));
                if (spec.FromClause != null) sql += tr.From(spec.FromClause);
                if (top != "") sql += " WHERE rowid IN (SELECT rowid FROM " + table + where + top + ")";
                else sql += where;
            }
            Done(0xC5, RunSql(sql, tr, f));
        }

        void Delete(DeleteStatement del, Frame f)
        {
            var spec = del.DeleteSpecification;
            if (spec.OutputClause != null || spec.OutputIntoClause != null) throw Translator.NotSupported(spec);
            var tr = new Translator(this, f);
            string with = With(del.WithCtesAndXmlNamespaces, tr);
            string where = spec.WhereClause != null ? tr.Where(spec.WhereClause) : "";
            string top = spec.TopRowFilter != null ? " LIMIT " + tr.Expr(spec.TopRowFilter.Expression) : "";
            string sql;
            if (spec.FromClause != null)
            {
                NamedTableReference inFrom = null;
                if (spec.Target is NamedTableReference nt)
                    foreach (var t in spec.FromClause.TableReferences) inFrom = inFrom ?? FindInFrom(t, nt.SchemaObject.BaseIdentifier.Value);
                string table, exposed, from = tr.From(spec.FromClause);
                if (inFrom != null) { table = tr.TableName(inFrom.SchemaObject); exposed = Translator.Q(inFrom.Alias?.Value ?? inFrom.SchemaObject.BaseIdentifier.Value); }
                else { table = Target(spec.Target, f, out _); exposed = table; from += ", " + table; }
                sql = with + "DELETE FROM " + table + " WHERE rowid IN (SELECT " + exposed + ".rowid" + from + where + top + ")";
            }
            else
            {
                var table = Target(spec.Target, f, out _);
                sql = with + "DELETE FROM " + table + (top != "" ? " WHERE rowid IN (SELECT rowid FROM " + table + where + top + ")" : where);
            }
            Done(0xC4, RunSql(sql, tr, f));
        }

        // ---------- DDL ----------

        string ColumnSql(ColumnDefinition cd, Translator tr, bool forAdd, out bool identity, out SqlType type, bool inKey = false)
        {
            if (cd.DataType == null) throw Translator.NotSupported(cd);
            type = SqlType.From(cd.DataType);
            identity = cd.IdentityOptions != null;
            var sb = new StringBuilder(Translator.Q(cd.ColumnIdentifier.Value) + " ");
            if (identity) return sb.Append("INTEGER PRIMARY KEY AUTOINCREMENT").ToString();
            sb.Append(type.DeclName);
            if (type.Kind == K.String) sb.Append(" COLLATE NOCASE");
            bool notNull = cd.Constraints.OfType<NullableConstraintDefinition>().Any(n => !n.Nullable) || cd.Constraints.OfType<UniqueConstraintDefinition>().Any(u => u.IsPrimaryKey && u.Columns.Count == 0) || inKey;
            string def = null;
            if (type.Timestamp) notNull = false;
            else if (cd.DefaultConstraint != null)
            {
                var e = cd.DefaultConstraint.Expression;
                while (e is ParenthesisExpression p) e = p.Expression;
                if (e is FunctionCall fc && (fc.FunctionName.Value.Equals("getdate", StringComparison.OrdinalIgnoreCase) || fc.FunctionName.Value.Equals("sysdatetime", StringComparison.OrdinalIgnoreCase)))
                    def = forAdd ? null : "(strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime'))";
                else if (e is Literal || e is UnaryExpression) def = tr.Expr(e);
                else if (!forAdd) def = "(" + tr.Expr(e) + ")";
            }
            if (notNull && !(forAdd && (def == null || def == "NULL"))) sb.Append(" NOT NULL");
            if (def != null) sb.Append(" DEFAULT " + def);
            return sb.ToString();
        }

        void CreateTable(string name, TableDefinition def, bool temp, Frame f)
        {
            var tr = new Translator(this, f);
            var parts = new List<string>();
            bool hasIdentity = false; long seed = 1;
            // A key with a column list written after a column (no comma between) is a table constraint, as in SQL Server.
            var tableKeys = def.TableConstraints.OfType<UniqueConstraintDefinition>()
                .Concat(def.ColumnDefinitions.SelectMany(c => c.Constraints.OfType<UniqueConstraintDefinition>()).Where(u => u.Columns.Count > 0)).ToList();
            var keyCols = new HashSet<string>(tableKeys.Where(u => u.IsPrimaryKey)
                .SelectMany(u => u.Columns.Select(c => c.Column.MultiPartIdentifier.Identifiers.Last().Value)), StringComparer.OrdinalIgnoreCase);
            foreach (var cd in def.ColumnDefinitions)
            {
                parts.Add(ColumnSql(cd, tr, false, out var id, out _, keyCols.Contains(cd.ColumnIdentifier.Value)));
                if (id) { hasIdentity = true; if (cd.IdentityOptions.IdentitySeed != null) seed = Convert.ToInt64(Eval(cd.IdentityOptions.IdentitySeed, f)); }
            }
            // Beside an identity column (the SQLite primary key) the declared key is a unique index named PK_..., which INFORMATION_SCHEMA reports.
            string pkIndex = null;
            void Key(UniqueConstraintDefinition u, List<string> cols)
            {
                if (u.IsPrimaryKey && hasIdentity) pkIndex = "CREATE UNIQUE INDEX " + Translator.Q(u.ConstraintIdentifier?.Value ?? "PK_" + name) + " ON " + Translator.Q(name) + " (" + string.Join(", ", cols.Select(Translator.Q)) + ")";
                else parts.Add((u.IsPrimaryKey ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", cols.Select(Translator.Q)) + ")");
            }
            foreach (var cd in def.ColumnDefinitions)
                foreach (var u in cd.Constraints.OfType<UniqueConstraintDefinition>().Where(u => u.Columns.Count == 0))
                    if (!(cd.IdentityOptions != null && u.IsPrimaryKey)) Key(u, new List<string> { cd.ColumnIdentifier.Value });
            foreach (var u in tableKeys)
            {
                var cols = u.Columns.Select(c => c.Column.MultiPartIdentifier.Identifiers.Last().Value).ToList();
                bool onIdentity = cols.Count == 1 && def.ColumnDefinitions.Any(c => c.IdentityOptions != null && c.ColumnIdentifier.Value.Equals(cols[0], StringComparison.OrdinalIgnoreCase));
                if (onIdentity) continue;
                Key(u, cols);
            }
            RunSql("CREATE " + (temp ? "TEMP " : "") + "TABLE " + Translator.Q(name) + " (" + string.Join(", ", parts) + ")", tr, f);
            if (pkIndex != null) RunSql(pkIndex, tr, f);
            _identityTables.Remove(name);
            // A timestamp (rowversion) column takes the next database-wide version on every insert and update.
            foreach (var cd in def.ColumnDefinitions)
                if (!temp && cd.DataType != null && SqlType.From(cd.DataType).Timestamp)
                    foreach (var ev in new[] { "INSERT", "UPDATE" })
                        RunSql("CREATE TRIGGER " + Translator.Q("__sis_rv_" + ev + "_" + name) + " AFTER " + ev + " ON " + Translator.Q(name)
                            + " BEGIN UPDATE __sis_rowversion SET v = v + 1; UPDATE " + Translator.Q(name) + " SET " + Translator.Q(cd.ColumnIdentifier.Value)
                            + " = tsql_rv((SELECT v FROM __sis_rowversion)) WHERE rowid = NEW.rowid; END", null, f);
            if (hasIdentity && seed != 1)
                using (var cmd = Cmd("INSERT INTO " + (temp ? "temp." : "") + "sqlite_sequence(name, seq) VALUES (@n, @s)", null, f))
                {
                    cmd.Parameters.AddWithValue("@n", name); cmd.Parameters.AddWithValue("@s", seed - 1); cmd.ExecuteNonQuery();
                }
        }

        void AlterAdd(AlterTableAddTableElementStatement at, Frame f)
        {
            var tr = new Translator(this, f);
            var table = tr.TableName(at.SchemaObjectName);
            if (at.Definition.TableConstraints.Count > 0) throw Translator.NotSupported(at);
            foreach (var cd in at.Definition.ColumnDefinitions)
            {
                var col = ColumnSql(cd, tr, true, out var id, out _);
                if (id) throw Translator.NotSupported(cd);
                RunSql("ALTER TABLE " + table + " ADD COLUMN " + col, tr, f);
            }
        }

        void StoreRoutine(TSqlStatement s, string text, Frame f)
        {
            string name, type; IList<ProcedureParameter> ps;
            bool replace = s is AlterProcedureStatement || s is AlterFunctionStatement || s is CreateOrAlterProcedureStatement || s is CreateOrAlterFunctionStatement;
            if (s is ProcedureStatementBody pb) { name = pb.ProcedureReference.Name.BaseIdentifier.Value; type = "P"; ps = pb.Parameters; }
            else
            {
                var fb = (FunctionStatementBody)s;
                name = fb.Name.BaseIdentifier.Value; ps = fb.Parameters;
                type = fb.ReturnType is ScalarFunctionReturnType ? "FN" : fb.ReturnType is SelectFunctionReturnType ? "IF" : "TF";
            }
            var body = text.Substring(s.StartOffset, s.FragmentLength);
            using (var cmd = Cmd("SELECT count(*) FROM sysobjects WHERE name = @n COLLATE NOCASE", null, f))
            {
                cmd.Parameters.AddWithValue("@n", name);
                if (!replace && Convert.ToInt64(cmd.ExecuteScalar()) > 0) throw new SqlError(2714, "There is already an object named '" + name + "' in the database.");
            }
            using (var cmd = Cmd("DELETE FROM __sis_params WHERE proc = @n; ", null, f)) { cmd.Parameters.AddWithValue("@n", name); cmd.ExecuteNonQuery(); }
            using (var cmd = Cmd("INSERT OR REPLACE INTO __sis_objects(name, type, body, created) VALUES (@n, @t, @b, @c)", null, f))
            {
                cmd.Parameters.AddWithValue("@n", name); cmd.Parameters.AddWithValue("@t", type); cmd.Parameters.AddWithValue("@b", body);
                cmd.Parameters.AddWithValue("@c", DateTime.Now.ToString(SqlType.DateFormat)); cmd.ExecuteNonQuery();
            }
            int ord = 1;
            foreach (var p in ps)
                using (var cmd = Cmd("INSERT INTO __sis_params(proc, name, ord, type, length) VALUES (@n, @p, @o, @t, @l)", null, f))
                {
                    var pt = SqlType.From(p.DataType);
                    cmd.Parameters.AddWithValue("@n", name); cmd.Parameters.AddWithValue("@p", p.VariableName.Value); cmd.Parameters.AddWithValue("@o", ord++);
                    cmd.Parameters.AddWithValue("@t", pt.DeclName); cmd.Parameters.AddWithValue("@l", pt.Len > 0 ? pt.Len : 8); cmd.ExecuteNonQuery();
                }
            _parsed.Clear();
        }

        void DropRoutines(IList<SchemaObjectName> names, bool ifExists, string kind)
        {
            foreach (var o in names)
                using (var cmd = Cmd("DELETE FROM __sis_objects WHERE name = @n; ", null, null))
                {
                    cmd.Parameters.AddWithValue("@n", o.BaseIdentifier.Value);
                    if (cmd.ExecuteNonQuery() == 0 && !ifExists)
                        throw new SqlError(3701, "Cannot drop the " + kind + " '" + o.BaseIdentifier.Value + "', because it does not exist or you do not have permission.");
                    cmd.CommandText = "DELETE FROM __sis_params WHERE proc = @n"; cmd.ExecuteNonQuery();
                }
            _parsed.Clear();
        }

        // ---------- procedures and functions ----------

        readonly Dictionary<string, TSqlStatement> _parsed = new Dictionary<string, TSqlStatement>(StringComparer.OrdinalIgnoreCase);

        TSqlStatement Routine(string name, string type)
        {
            if (_parsed.TryGetValue(type + ":" + name, out var s)) return s;
            using (var cmd = Cmd("SELECT body FROM __sis_objects WHERE name = @n AND type LIKE @t", null, null))
            {
                cmd.Parameters.AddWithValue("@n", name); cmd.Parameters.AddWithValue("@t", type);
                if (!(cmd.ExecuteScalar() is string body)) return null;
                s = ((TSqlScript)Parse(body)).Batches[0].Statements[0];
            }
            return _parsed[type + ":" + name] = s;
        }

        public bool HasFunction(string name) => Routine(name, "FN") != null;

        class Arg { public string Name; public object Value; public bool Output; public bool Default; }

        /// <summary>Runs a stored procedure; returns its RETURN value and leaves output values in the args.</summary>
        long CallProc(string name, List<Arg> args, Frame caller)
        {
            if (name.StartsWith("sp_tablecollations", StringComparison.OrdinalIgnoreCase))
            {
                // SqlBulkCopy asks for the collation of each column of its target; none are kept.
                var tr = new Translator(this, caller);
                var table = Functions.ObjName(Values.AsString(args[0].Value));
                tr.Cols = new List<ColInfo> { new ColInfo { Name = "colid", Type = new SqlType(K.Int) }, new ColInfo { Name = "name", Type = new SqlType(K.String) },
                    new ColInfo { Name = "tds_collation", Type = new SqlType(K.Binary) }, new ColInfo { Name = "collation_name", Type = new SqlType(K.String) } };
                SendQuery("SELECT cid + 1, name, NULL, NULL FROM pragma_table_info(" + Translator.Lit(table) + ") ORDER BY cid", tr, caller);
                return 0;
            }
            var proc = Routine(name, "P") as ProcedureStatementBody
                ?? throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            var f = new Frame { InProc = true, Proc = name };
            var bound = new Dictionary<ProcedureParameter, Arg>();
            for (int i = 0; i < args.Count; i++)
            {
                ProcedureParameter p;
                if (string.IsNullOrEmpty(args[i].Name))
                {
                    if (i >= proc.Parameters.Count) throw new SqlError(8144, "Procedure or function " + name + " has too many arguments specified.");
                    p = proc.Parameters[i];
                }
                else p = proc.Parameters.FirstOrDefault(x => x.VariableName.Value.Equals(args[i].Name, StringComparison.OrdinalIgnoreCase))
                        ?? throw new SqlError(8145, args[i].Name + " is not a parameter for procedure " + name + ".");
                bound[p] = args[i];
            }
            foreach (var p in proc.Parameters)
            {
                var t = SqlType.From(p.DataType);
                if (bound.TryGetValue(p, out var a) && !a.Default) f.Declare(p.VariableName.Value, t, a.Value);
                else if (p.Value != null) f.Declare(p.VariableName.Value, t, Eval(p.Value, f));
                else throw new SqlError(201, "Procedure or function '" + name + "' expects parameter '" + p.VariableName.Value + "', which was not supplied.");
            }
            try
            {
                foreach (var st in proc.StatementList.Statements) Exec(st, f, null);
            }
            catch (ReturnSignal) { }
            finally { EndFrame(f); Frame_InProc = caller.InProc; }
            foreach (var kv in bound) if (kv.Value.Output) kv.Value.Value = f.Lookup(kv.Key.VariableName.Value).Value;
            return f.Return ?? 0;
        }

        void Execute(ExecuteStatement es, Frame f)
        {
            var spec = es.ExecuteSpecification;
            switch (spec.ExecutableEntity)
            {
                case ExecutableProcedureReference pr:
                    {
                        var pname = pr.ProcedureReference.ProcedureReference?.Name?.BaseIdentifier?.Value
                            ?? Values.AsString(Eval(pr.ProcedureReference.ProcedureVariable, f));
                        if (pname.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                        {
                            var nf = new Frame { InProc = true };
                            var stmt = Values.AsString(Eval(pr.Parameters[0].ParameterValue, f));
                            if (pr.Parameters.Count > 1)
                            {
                                var decl = Values.AsString(Eval(pr.Parameters[1].ParameterValue, f));
                                var ds = (DeclareVariableStatement)((TSqlScript)Parse("DECLARE " + System.Text.RegularExpressions.Regex.Replace(decl, @"\b(out|output)\b", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase))).Batches[0].Statements[0];
                                for (int i = 0; i < ds.Declarations.Count; i++)
                                {
                                    var d = ds.Declarations[i];
                                    var p = pr.Parameters.Skip(2).FirstOrDefault(x => x.Variable != null && x.Variable.Name.Equals(d.VariableName.Value, StringComparison.OrdinalIgnoreCase))
                                        ?? (i + 2 < pr.Parameters.Count && pr.Parameters[i + 2].Variable == null ? pr.Parameters[i + 2] : null);
                                    nf.Declare(d.VariableName.Value, SqlType.From(d.DataType), p == null ? null : Eval(p.ParameterValue, f));
                                }
                            }
                            try { RunText(stmt, nf); } finally { EndFrame(nf); Frame_InProc = f.InProc; }
                            foreach (var p in pr.Parameters.Skip(2).Where(x => x.IsOutput && x.Variable != null))
                            {
                                var target = f.Lookup(((VariableReference)p.ParameterValue).Name);
                                target.Value = target.Type.ToStore(nf.Lookup(p.Variable.Name)?.Value);
                            }
                            return;
                        }
                        var args = pr.Parameters.Select(p => new Arg
                        {
                            Name = p.Variable?.Name,
                            Value = p.ParameterValue is DefaultLiteral ? null : Eval(p.ParameterValue, f),
                            Default = p.ParameterValue is DefaultLiteral,
                            Output = p.IsOutput
                        }).ToList();
                        long ret = CallProc(Functions.ObjName(pname), args, f);
                        for (int i = 0; i < args.Count; i++)
                            if (args[i].Output && pr.Parameters[i].ParameterValue is VariableReference vr)
                            {
                                var target = f.Lookup(vr.Name); target.Value = target.Type.ToStore(args[i].Value);
                            }
                        if (spec.Variable != null) f.Lookup(spec.Variable.Name).Value = ret;
                        if (!f.InProc) _w.Done(Token.DoneProc, 0x01, 0xE0, 0);
                        return;
                    }
                case ExecutableStringList sl:
                    {
                        var sb = new StringBuilder();
                        foreach (var s in sl.Strings) sb.Append(Values.AsString(Eval(s, f)));
                        var nf = new Frame { InProc = f.InProc };
                        try { RunText(sb.ToString(), nf); } finally { EndFrame(nf); Frame_InProc = f.InProc; }
                        return;
                    }
            }
            throw Translator.NotSupported(spec);
        }

        /// <summary>Called from SQLite (tsql_udf) to run a scalar user function.</summary>
        public object CallFunction(string name, object[] args)
        {
            var fn = Routine(name, "FN") as FunctionStatementBody ?? throw new SqlError(4121, "Cannot find the user-defined function '" + name + "'.");
            var f = new Frame { InProc = true, Proc = name, IsFunction = true };
            for (int i = 0; i < fn.Parameters.Count; i++)
            {
                var p = fn.Parameters[i];
                var v = i + 1 < args.Length ? args[i + 1] : null;
                f.Declare(p.VariableName.Value, SqlType.From(p.DataType), v is DBNull ? null : v);
            }
            var rt = SqlType.From(((ScalarFunctionReturnType)fn.ReturnType).DataType);
            var saved = _w; _w = new TdsWriter();
            bool inProc = Frame_InProc;
            try
            {
                foreach (var st in fn.StatementList.Statements) Exec(st, f, null);
            }
            catch (ReturnSignal) { return rt.ToStore(f.FnReturn); }
            finally { _w = saved; EndFrame(f); Frame_InProc = inProc; }
            return null;
        }

        /// <summary>Runs a table-valued function into a temp table that lives as long as the caller's frame; returns its name.</summary>
        public string TableFunction(string name, IList<ScalarExpression> args, Frame caller)
        {
            var fn = Routine(name, "_F") as FunctionStatementBody ?? throw new SqlError(208, "Invalid object name '" + name + "'.");
            var f = new Frame { InProc = true, Proc = name };
            for (int i = 0; i < fn.Parameters.Count; i++)
                f.Declare(fn.Parameters[i].VariableName.Value, SqlType.From(fn.Parameters[i].DataType), i < args.Count ? Eval(args[i], caller) : null);
            var phys = "@" + name + "_" + (++_seq);
            caller.Drop.Add(phys);
            var saved = _w; _w = new TdsWriter();
            try
            {
                if (fn.ReturnType is SelectFunctionReturnType sel)
                {
                    var tr = new Translator(this, f);
                    RunSql("CREATE TEMP TABLE " + Translator.Q(phys) + " AS " + tr.Query(sel.SelectStatement.QueryExpression), tr, f);
                    return phys;
                }
                var ret = ((TableValuedFunctionReturnType)fn.ReturnType).DeclareTableVariableBody;
                CreateTable(phys, ret.Definition, true, f);
                f.Tables[ret.VariableName.Value.TrimStart('@').ToLowerInvariant()] = phys;
                try { foreach (var st in fn.StatementList.Statements) Exec(st, f, null); }
                catch (ReturnSignal) { }
                return phys;
            }
            finally { _w = saved; EndFrame(f); Frame_InProc = caller.InProc; }
        }

        // ---------- bulk copy ----------

        class BulkTarget { public string Table; public List<string> Cols; }

        void StartBulk(TdsWriter w, string text)
        {
            Guard(w, Token.Done, () =>
            {
                var m = System.Text.RegularExpressions.Regex.Match(text, @"insert\s+bulk\s+(\S+)\s*\((.*)\)", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
                if (!m.Success) throw new SqlError(102, "Incorrect syntax near 'insert bulk'.");
                var cols = System.Text.RegularExpressions.Regex.Matches(m.Groups[2].Value, @"\[([^\]]+)\]\s+[A-Za-z]").Select(x => x.Groups[1].Value).ToList();
                _bulk = new BulkTarget { Table = Functions.ObjName(m.Groups[1].Value), Cols = cols };
            });
        }

        public void BulkLoad(TdsWriter w, byte[] body)
        {
            var target = _bulk; _bulk = null;
            Guard(w, Token.Done, () =>
            {
                if (target == null) throw new SqlError(4804, "Bulk load data without a preceding INSERT BULK.");
                var r = new TdsReader(body);
                if (r.U8() != Token.ColMetadata) throw new SqlError(4804, "Bulk load data does not start with column metadata.");
                int n = r.U16();
                var types = new TdsType[n]; var names = new string[n];
                for (int i = 0; i < n; i++) { r.U32(); r.U16(); types[i] = TdsType.ReadInfo(r); names[i] = r.BVarChar(); }
                long count = 0;
                var sql = "INSERT INTO " + Translator.Q(target.Table) + " (" + string.Join(", ", names.Select(Translator.Q)) + ") VALUES (" + string.Join(", ", names.Select((x, i) => "@p" + i)) + ")";
                while (!r.Eof && r.B[r.Pos] == Token.Row)
                {
                    r.U8();
                    using (var cmd = Cmd(sql, null, null))
                    {
                        for (int i = 0; i < n; i++) cmd.Parameters.AddWithValue("@p" + i, types[i].ToSqlType().ToStore(types[i].ReadValue(r)) ?? DBNull.Value);
                        count += cmd.ExecuteNonQuery();
                    }
                }
                _w.Done(Token.Done, 0x11, 0xC3, count);
            });
        }
    }
}
