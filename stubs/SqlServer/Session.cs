/*
 * Runs one client's TDS requests (SQL batches, RPC calls, transaction manager requests and bulk
 * loads) against a SQLite connection. Each T-SQL batch is parsed with ScriptDom, and Run walks its
 * statements. SELECT and DML text goes through a Translator to SQLite, while variables, control
 * flow, cursors, procedures and functions are handled in this class. Frames hold the variables and
 * table variables of each batch or call, and their tables are dropped when the frame ends. Guard
 * turns failures into error messages, and FinishBatch then closes the reply.
 */
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

sealed class Var { public SqlType Type; public object Value; }
sealed class Arg { public string Name, BoundTo; public object Value; public bool Out, Default; }
sealed class Cursor { public SelectStatement Sel; public List<object[]> Rows; public int Pos; }

sealed class Frame
{
    public readonly Dictionary<string, Var> Vars = new(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, Tbl> TVars = new(StringComparer.OrdinalIgnoreCase);
    public readonly List<string> Drop = new();
    public int Depth; public object Ret; public string Proc;
}

enum Flow { Next, Break, Continue, Return }

// one client connection: its SQLite connection, session state and the interpreter for T-SQL statements
sealed class Session
{
    public readonly Schema Sch; public readonly SqliteConnection Db; readonly string Catalog;
    public TdsOut Out = new();
    public readonly Dictionary<string, Tbl> Temp = new(StringComparer.OrdinalIgnoreCase);
    public string IdentityInsert;
    bool NoCount, FmtOnly;
    int TranCount, tmp;
    long tranId;
    object Identity, Error = 0L, RowCount = 0L, FetchStatus = -1L;
    readonly Dictionary<string, Cursor> cursors = new(StringComparer.OrdinalIgnoreCase);
    readonly List<string> drop = new();
    (Tbl tb, List<Col> cols)? bulk;

    public Session(Schema sch, string catalog, SqliteConnection db)
    {
        Sch = sch; Catalog = catalog; Db = db;
        SqliteFunctions.Register(db);
        db.CreateCollation("NOCASE", (a, b) => string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), StringComparison.OrdinalIgnoreCase));
        foreach (var fn in sch.Funcs.Values.Where(f => f.ReturnType is ScalarFunctionReturnType))
            db.CreateFunction("udf_" + fn.Name.BaseIdentifier.Value, (object[] a) => Values.Bind(CallFunc(fn, a)), false);
        // A locked database makes a statement give up after ten seconds, and Map reports that as
        // error 1222; by default SQL Server's lock timeout waits without limit.
        Exec("PRAGMA busy_timeout=10000");
    }

    public void Close()
    {
        try { if (TranCount > 0) Exec("ROLLBACK"); } catch (Exception) { }
        Db.Dispose();
    }

    // ---------- SQLite access ----------

    public void Exec(string sql, params object[] args)
    {
        using var c = Db.CreateCommand();
        c.CommandText = sql;
        for (int i = 0; i < args.Length; i++) c.Parameters.AddWithValue("@a" + i, Values.Bind(args[i]));
        Sql(() => c.ExecuteNonQuery());
    }

    static readonly bool Trace = Environment.GetEnvironmentVariable("STANDIN_TRACE") == "1";

    SqliteCommand Cmd(string sql, Translator tr, Frame f)
    {
        if (Trace) Console.Error.WriteLine("  sqlite> " + sql);
        var c = Db.CreateCommand();
        c.CommandText = sql;
        for (int i = 0; i < tr.Params.Count; i++) c.Parameters.AddWithValue("@p" + i, Values.Bind(Get(tr.Params[i], f)));
        return c;
    }

    object Get(string name, Frame f)
    {
        if (!name.StartsWith("@@")) return f.Vars.TryGetValue(name, out var v) ? v.Value : throw new SqlErr(137, $"Must declare the scalar variable \"{name}\".");
        // @@SPID is always 51 and @@SERVERNAME is a fixed name in this stub; SQL Server gives the
        // session's own id and the server's name.
        return name.ToUpperInvariant() switch
        {
            "@@IDENTITY" => Identity, "@@ROWCOUNT" => RowCount, "@@FETCH_STATUS" => FetchStatus, "@@TRANCOUNT" => (long)TranCount,
            "@@ERROR" => Error, "@@SPID" => 51L, "@@SERVERNAME" => "STANDIN", _ => "Microsoft SQL Server stand-in (SQLite)"
        };
    }

    X Sql<X>(Func<X> a)
    {
        SqlErr.Last = null;
        try { return a(); }
        catch (SqliteException e) { throw Map(e); }
    }

    SqlErr Map(SqliteException e)
    {
        if (SqlErr.Last != null && e.Message.Contains(SqlErr.Last.Message)) return SqlErr.Last;
        var m = Regex.Match(e.Message, @"UNIQUE constraint failed: (\w+)\.");
        if (m.Success)
            return new SqlErr(2627, $"Violation of PRIMARY KEY constraint '{Sch.Tables.GetValueOrDefault(m.Groups[1].Value)?.PkName}'. Cannot insert duplicate key in object 'dbo.{m.Groups[1].Value}'.", 14);
        m = Regex.Match(e.Message, @"NOT NULL constraint failed: (\w+)\.(\w+)");
        if (m.Success) return new SqlErr(515, $"Cannot insert the value NULL into column '{m.Groups[2].Value}', table '{Catalog}.dbo.{m.Groups[1].Value}'; column does not allow nulls. INSERT fails.");
        if (e.SqliteErrorCode is 5 or 6) return new SqlErr(1222, "Lock request time out period exceeded.");
        return new SqlErr(8180, "SQLite: " + e.Message);
    }

    object Scalar(string sql, Translator tr, Frame f) => Sql(() => { using var c = Cmd(sql, tr, f); return Values.NullIfDbNull(c.ExecuteScalar()); });

    // ---------- requests ----------

    public void Reset()
    {
        if (TranCount > 0) { TranCount = 0; try { Exec("ROLLBACK"); } catch (SqlErr) { } }
        foreach (var t in Temp.Values) Exec("DROP TABLE IF EXISTS " + t.Sql);
        Temp.Clear(); cursors.Clear();
        NoCount = FmtOnly = false; Identity = null; IdentityInsert = null; bulk = null;
    }

    public void Guard(Action a)
    {
        try { a(); }
        catch (SqlErr e) { Out.Msg(true, e.Num, 1, e.Class, e.Message); }
        catch (SqliteException e) { var x = Map(e); Out.Msg(true, x.Num, 1, x.Class, x.Message); }
        catch (Exception e) when (e is not IOException)
        {
            Console.Error.WriteLine(e);
            Out.Msg(true, 50000, 1, 16, "SQL Server stand-in internal error: " + e.Message);
        }
    }

    public void SqlBatch(byte[] p)
    {
        var r = new TdsReader(p);
        r.SkipAllHeaders();
        string sql = Encoding.Unicode.GetString(p, r.Pos, p.Length - r.Pos);
        Guard(() => Batch(sql, new Frame()));
        Out.FinishBatch();
    }

    public void TransactionManager(byte[] p)
    {
        var r = new TdsReader(p);
        r.SkipAllHeaders();
        int t = r.U16();
        Guard(() =>
        {
            // Only begin, commit and rollback requests are served. Other transaction manager
            // requests, savepoints among them, fail with error 40000 in this stub, where SQL
            // Server handles them.
            if (t == 5) Begin(); else if (t == 7) Commit(); else if (t == 8) Rollback();
            else throw new SqlErr(40000, $"The SQL Server stand-in does not support transaction manager request {t}.");
        });
        Out.FinishBatch();
    }

    void Begin()
    {
        if (TranCount == 0) { Exec("BEGIN IMMEDIATE"); tranId++; Out.Env(8, BitConverter.GetBytes(tranId), Array.Empty<byte>()); }
        TranCount++;
    }

    void Commit()
    {
        if (TranCount == 0) throw new SqlErr(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (--TranCount == 0) { Exec("COMMIT"); Out.Env(9, Array.Empty<byte>(), BitConverter.GetBytes(tranId)); }
    }

    void Rollback()
    {
        if (TranCount == 0) throw new SqlErr(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        TranCount = 0;
        Exec("ROLLBACK");
        Out.Env(10, Array.Empty<byte>(), BitConverter.GetBytes(tranId));
    }

    public void Rpc(byte[] p)
    {
        var r = new TdsReader(p);
        r.SkipAllHeaders();
        while (r.More)
        {
            int nl = r.U16(), id = 0;
            string name = null;
            if (nl == 0xFFFF) id = r.U16(); else name = r.Chars(nl);
            r.U16();
            var ps = new List<(string Name, byte Status, object V)>();
            while (r.More && r.Buf[r.Pos] != 0xFF && r.Buf[r.Pos] != 0x80)
            {
                string pn = r.BVar();
                byte st = r.U8();
                ps.Add((pn, st, r.Value(r.TypeInfo(false))));
            }
            if (r.More) r.Pos++;
            int rs = 0;
            var outs = new List<(int, string, SqlType, object)>();
            bool ok = false;
            Guard(() =>
            {
                Frame f;
                // Of the system procedures called by id, only sp_executesql is handled. The others
                // SQL Server offers, such as sp_prepare and sp_execute, fail with error 40000 in
                // this stub.
                if (id == 10 || name != null && Translator.Eq(Base(name), "sp_executesql"))
                {
                    if (ps.Count == 0) throw new SqlErr(201, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
                    var rest = ps.Skip(2).Select(x => new Arg { Name = x.Name, Value = x.V }).ToList();
                    f = ExecSql(Values.Str(ps[0].V), ps.Count > 1 ? Values.Str(ps[1].V) : null, rest, 1);
                    for (int i = 2; i < ps.Count; i++)
                        if ((ps[i].Status & 1) != 0) { var v = f.Vars[ps[i].Name]; outs.Add((i, ps[i].Name, v.Type, v.Value)); }
                }
                else
                {
                    if (name == null) throw new SqlErr(40000, $"The SQL Server stand-in does not support system procedure id {id}.");
                    var proc = Sch.Procs.GetValueOrDefault(Base(name)) ?? throw new SqlErr(2812, $"Could not find stored procedure '{name}'.");
                    var args = ps.Select(x => new Arg { Name = x.Name == "" ? null : x.Name, Value = x.V, Out = (x.Status & 1) != 0, Default = (x.Status & 2) != 0 }).ToList();
                    rs = Call(proc, args, 1, out f);
                    for (int i = 0; i < args.Count; i++)
                        if (args[i].Out && args[i].BoundTo != null) { var v = f.Vars[args[i].BoundTo]; outs.Add((i, ps[i].Name, v.Type, v.Value)); }
                }
                ok = true;
            });
            if (ok)
            {
                Out.ReturnStatus(rs);
                foreach (var (i, n, t, v) in outs) Out.ReturnValue(i, n, t, v);
            }
            Out.Done(TdsOut.DONEPROC, (ushort)((r.More ? 1 : 0) | (Out.Errors ? 2 : 0)), 0xE0, 0);
        }
    }

    static string Base(string name) => name.Split('.')[^1].Trim('[', ']');

    // sp_executesql: the statement runs in a frame holding the declared parameters
    Frame ExecSql(string stmt, string decl, List<Arg> args, int depth)
    {
        var f = new Frame { Depth = depth };
        var names = new List<string>();
        if (!string.IsNullOrWhiteSpace(decl))
        {
            var script = Schema.Parse("DECLARE " + Regex.Replace(decl, @"\b(OUTPUT|OUT|READONLY)\b", "", RegexOptions.IgnoreCase));
            foreach (var e in ((DeclareVariableStatement)script.Batches[0].Statements[0]).Declarations)
            {
                f.Vars[e.VariableName.Value] = new Var { Type = SqlType.From(e.DataType) };
                names.Add(e.VariableName.Value);
            }
        }
        for (int i = 0; i < args.Count; i++)
        {
            string n = args[i].Name is null or "" ? (i < names.Count ? names[i] : null) : args[i].Name;
            if (n == null || !f.Vars.TryGetValue(n, out var v)) throw new SqlErr(8145, $"{n} is not a parameter for procedure sp_executesql.");
            v.Value = Values.To(args[i].Value, v.Type);
            args[i].BoundTo = n;
        }
        if (stmt != null) Batch(stmt, f);
        return f;
    }

    public void BulkLoad(byte[] p)
    {
        Guard(() =>
        {
            if (bulk == null) throw new SqlErr(4804, "While reading current row from host, a premature end-of-message was encountered.");
            var (tb, cols) = bulk.Value;
            bulk = null;
            var r = new TdsReader(p);
            if (r.U8() != 0x81) throw new SqlErr(4804, "Bulk load data was expected but not sent.");
            var tis = new TdsTypeInfo[r.U16()];
            for (int i = 0; i < tis.Length; i++) { r.I32(); r.U16(); tis[i] = r.TypeInfo(true); r.BVar(); }
            if (tis.Length != cols.Count) throw new SqlErr(4804, "The column count of the bulk load data does not match the insert bulk statement.");
            bool own = TranCount == 0;
            if (own) Exec("BEGIN IMMEDIATE");
            long n = 0;
            try
            {
                using var c = Db.CreateCommand();
                while (r.More)
                {
                    byte tok = r.U8();
                    if (tok == TdsOut.DONE) break;
                    if (tok != 0xD1) throw new SqlErr(4804, $"Unexpected token 0x{tok:X2} in bulk load data.");
                    // NULLs are left out, so that the columns' defaults apply (no KEEP_NULLS)
                    var vals = tis.Select((t, i) => Values.To(r.Value(t), cols[i].Type)).ToList();
                    var use = Enumerable.Range(0, vals.Count).Where(i => vals[i] != null).ToList();
                    c.CommandText = use.Count == 0 ? $"INSERT INTO {tb.Sql} DEFAULT VALUES"
                        : $"INSERT INTO {tb.Sql} ({string.Join(", ", use.Select(i => Translator.Quote(cols[i].Name)))}) VALUES ({string.Join(", ", use.Select(i => "@a" + i))})";
                    c.Parameters.Clear();
                    foreach (int i in use) c.Parameters.AddWithValue("@a" + i, Values.Bind(vals[i]));
                    Sql(() => c.ExecuteNonQuery());
                    n++;
                }
                if (own) Exec("COMMIT");
            }
            catch { if (own) Exec("ROLLBACK"); throw; }
            Out.Done(TdsOut.DONE, 0x10, 0xF0, n);
        });
        Out.FinishBatch();
    }

    // ---------- the interpreter ----------

    public void Batch(string sql, Frame f)
    {
        if (Trace) Console.Error.WriteLine("batch> " + sql);
        var script = Schema.Parse(sql);
        try { Run(script.Batches.SelectMany(b => b.Statements), f); }
        finally { EndFrame(f); }
    }

    void EndFrame(Frame f)
    {
        foreach (var t in f.Drop) Exec("DROP TABLE IF EXISTS " + t);
        f.Drop.Clear();
    }

    public Flow Run(IEnumerable<TSqlStatement> list, Frame f)
    {
        foreach (var s in list)
        {
            var r = Run(s, f);
            if (r != Flow.Next) return r;
        }
        return Flow.Next;
    }

    public Flow Run(TSqlStatement st, Frame f)
    {
        int mark = drop.Count;
        try
        {
            var r = Exec(st, f);
            if (st is not (RaiseErrorStatement or IfStatement or WhileStatement or BeginEndBlockStatement)) Error = 0L;
            return r;
        }
        finally
        {
            for (int i = drop.Count - 1; i >= mark; i--) Exec("DROP TABLE IF EXISTS " + drop[i]);
            drop.RemoveRange(mark, drop.Count - mark);
        }
    }

    Translator NewTr(Frame f) => new(Sch, this, f);

    Flow Exec(TSqlStatement st, Frame f)
    {
        switch (st)
        {
            case SelectStatement s: Select(s, f); break;
            case InsertStatement i: Dml(f, 0xC3, tr => (tr.Insert(i.InsertSpecification, out var tb), tb)); break;
            case UpdateStatement u: Dml(f, 0xC5, tr => (tr.Update(u.UpdateSpecification, out var tb), tb)); break;
            case DeleteStatement d: Dml(f, 0xC4, tr => (tr.Delete(d.DeleteSpecification, out var tb), tb)); break;
            case DeclareVariableStatement d:
                foreach (var e in d.Declarations)
                {
                    if (e.DataType is SqlDataTypeReference { SqlDataTypeOption: SqlDataTypeOption.Cursor }) throw Translator.NotSupported(e);
                    var t = SqlType.From(e.DataType);
                    if (e.Value != null || !f.Vars.ContainsKey(e.VariableName.Value))
                        f.Vars[e.VariableName.Value] = new Var { Type = t, Value = e.Value == null ? null : Values.To(Eval(e.Value, f), t) };
                }
                break;
            case DeclareTableVariableStatement dt: TableVar(dt.Body, f); break;
            case SetVariableStatement sv:
                if (sv.CursorDefinition != null || sv.Expression == null) throw Translator.NotSupported(sv);
                Assign(f, sv.Variable.Name, Eval(sv.AssignmentKind == AssignmentKind.Equals ? sv.Expression : Translator.Compound(sv.Variable, sv.AssignmentKind, sv.Expression), f));
                RowCount = 1L;
                break;
            case IfStatement i:
                if (Cond(i.Predicate, f)) return Run(i.ThenStatement, f);
                if (i.ElseStatement != null) return Run(i.ElseStatement, f);
                break;
            case WhileStatement w:
                while (Cond(w.Predicate, f))
                {
                    var r = Run(w.Statement, f);
                    if (r == Flow.Break) break;
                    if (r == Flow.Return) return r;
                }
                break;
            case BeginEndBlockStatement b: return Run(b.StatementList.Statements, f);
            case BreakStatement: return Flow.Break;
            case ContinueStatement: return Flow.Continue;
            case ReturnStatement r:
                f.Ret = r.Expression == null ? null : Eval(r.Expression, f);
                return Flow.Return;
            case DeclareCursorStatement dc: cursors[dc.Name.Value] = new Cursor { Sel = dc.CursorDefinition.Select }; break;
            case OpenCursorStatement oc:
            {
                var c = GetCursor(oc.Cursor);
                var tr = NewTr(f);
                var q = tr.Query(c.Sel.QueryExpression, null);
                c.Rows = new List<object[]>();
                c.Pos = 0;
                Sql(() =>
                {
                    using var rd = Cmd(q.Sql, tr, f).ExecuteReader();
                    while (rd.Read()) { var v = new object[rd.FieldCount]; rd.GetValues(v); c.Rows.Add(v); }
                    return 0;
                });
                break;
            }
            case FetchCursorStatement fc:
            {
                var c = GetCursor(fc.Cursor);
                if (c.Rows == null) throw new SqlErr(16917, "Cursor is not open.");
                // Cursor rows are all read at OPEN, and only FETCH NEXT is served. SQL Server also
                // accepts PRIOR, FIRST, LAST, ABSOLUTE and RELATIVE where the cursor type allows
                // them.
                if (fc.FetchType != null && fc.FetchType.Orientation is not (FetchOrientation.Next or FetchOrientation.None)) throw Translator.NotSupported(fc.FetchType);
                if (c.Pos < c.Rows.Count)
                {
                    var row = c.Rows[c.Pos++];
                    if (fc.IntoVariables.Count != row.Length)
                        throw new SqlErr(16924, "Cursorfetch: The number of variables declared in the INTO list must match that of selected columns.");
                    for (int i = 0; i < row.Length; i++) Assign(f, fc.IntoVariables[i].Name, row[i]);
                    FetchStatus = 0L;
                }
                else FetchStatus = -1L;
                break;
            }
            case CloseCursorStatement cc: GetCursor(cc.Cursor).Rows = null; break;
            case DeallocateCursorStatement dc: GetCursor(dc.Cursor); cursors.Remove(dc.Cursor.Name.Value); break;
            case ExecuteStatement ex: Execute(ex, f); break;
            case RaiseErrorStatement re:
            {
                object m = Eval(re.FirstParameter, f);
                int sev = (int)Values.Lng(Eval(re.SecondParameter, f)), state = (int)Values.Lng(Eval(re.ThirdParameter, f));
                var args = re.OptionalParameters.Select(p => Eval(p, f)).ToList();
                int ai = 0;
                // Flags, width and precision in a format are matched but dropped, so each argument
                // is written as its plain text. SQL Server's RAISERROR pads and truncates by them.
                string msg = Regex.Replace(Values.Str(m) ?? "", @"%%|%[-+ 0#]*(\d+|\*)?(\.(\d+|\*))?(h|l|I64)?[dioxXsu]",
                    x => x.Value == "%%" ? "%" : ai < args.Count ? Values.Str(args[ai++]) ?? "(null)" : "(null)");
                // A numeric first argument becomes the error number, but no message text is looked
                // up for it in sys.messages, as SQL Server would do.
                int num = m is long l ? (int)l : 50000;
                Out.Msg(sev > 10, num, state, sev, msg, f.Proc, re.StartLine);
                if (sev > 10) Error = (long)num;
                break;
            }
            case PrintStatement pr: Out.Msg(false, 0, 1, 0, Values.Str(Eval(pr.Expression, f)) ?? "", f.Proc, pr.StartLine); break;
            case PredicateSetStatement ps:
                if (ps.Options.HasFlag(SetOptions.NoCount)) NoCount = ps.IsOn;
                if (ps.Options.HasFlag(SetOptions.FmtOnly)) FmtOnly = ps.IsOn;
                break;
            // The isolation level is ignored; SQL Server would change it for the session.
            case SetTransactionIsolationLevelStatement: break;
            case SetIdentityInsertStatement si: IdentityInsert = si.IsOn ? si.Table.BaseIdentifier.Value : null; break;
            case BeginTransactionStatement: Begin(); break;
            case CommitTransactionStatement: Commit(); break;
            case RollbackTransactionStatement: Rollback(); break;
            case InsertBulkStatement ib:
            {
                var tb = Sch.Tables.GetValueOrDefault(ib.To.BaseIdentifier.Value) ?? throw new SqlErr(208, $"Invalid object name '{ib.To.BaseIdentifier.Value}'.");
                bulk = (tb, ib.ColumnDefinitions.Select(c => tb.Find(c.Column.ColumnIdentifier.Value)
                    ?? throw new SqlErr(207, $"Invalid column name '{c.Column.ColumnIdentifier.Value}'.")).ToList());
                break;
            }
            // A temp table stays in Temp until DROP TABLE or Reset, even when a procedure made it.
            // SQL Server drops a local temp table when the procedure that created it ends.
            case CreateTableStatement ct when ct.SchemaObjectName.BaseIdentifier.Value.StartsWith('#'):
            {
                string n = ct.SchemaObjectName.BaseIdentifier.Value;
                if (Temp.ContainsKey(n)) throw new SqlErr(2714, $"There is already an object named '{n}' in the database.");
                var ddl = new List<string>();
                Temp[n] = NewTr(f).CreateTable(n, "temp." + Translator.Quote(n), ct.Definition, ddl);
                foreach (var s in ddl) Exec(s);
                break;
            }
            case DropTableStatement dt:
                foreach (var o in dt.Objects)
                {
                    string n = o.BaseIdentifier.Value;
                    if (!Temp.Remove(n, out var t)) { if (dt.IsIfExists) continue; throw new SqlErr(3701, $"Cannot drop the table '{n}', because it does not exist or you do not have permission."); }
                    Exec("DROP TABLE " + t.Sql);
                }
                break;
            default: throw Translator.NotSupported(st);
        }
        return Flow.Next;
    }

    Cursor GetCursor(CursorId id) =>
        cursors.TryGetValue(id.Name.Value, out var c) ? c : throw new SqlErr(16916, $"A cursor with the name '{id.Name.Value}' does not exist.");

    void Done(Frame f, ushort cmd, long n)
    {
        Out.Done(f.Depth == 0 ? TdsOut.DONE : TdsOut.DONEINPROC, (ushort)(1 | (NoCount ? 0 : 0x10)), cmd, n);
    }

    void Select(SelectStatement s, Frame f)
    {
        // SELECT INTO, WITH clauses and COMPUTE are refused in this stub, though SQL Server runs
        // them.
        if (s.Into != null || s.WithCtesAndXmlNamespaces != null || s.ComputeClauses?.Count > 0) throw Translator.NotSupported(s);
        var tr = NewTr(f);
        var q = tr.Query(s.QueryExpression, null);
        if (q.Sets.Count > 0)
        {
            RowCount = Sql(() =>
            {
                long n = 0;
                using var r = Cmd(q.Sql, tr, f).ExecuteReader();
                while (r.Read())
                {
                    n++;
                    for (int i = 0; i < q.Sets.Count; i++) Assign(f, q.Sets[i].Variable.Name, r.GetValue(i));
                }
                return n;
            });
            return;
        }
        Out.ColMeta(q.Cols);
        long rows = FmtOnly ? 0 : Sql(() =>
        {
            long n = 0;
            using var r = Cmd(q.Sql, tr, f).ExecuteReader();
            var vals = new object[q.Cols.Count];
            while (r.Read()) { r.GetValues(vals); Out.Row(q.Cols, vals); n++; }
            return n;
        });
        RowCount = rows;
        Done(f, 0xC1, rows);
    }

    void Dml(Frame f, ushort cmd, Func<Translator, (string, Tbl)> make)
    {
        var tr = NewTr(f);
        var (sql, tb) = make(tr);
        if (FmtOnly) return;
        long n = Sql(() => { using var c = Cmd(sql, tr, f); return c.ExecuteNonQuery(); });
        if (cmd == 0xC3 && n > 0 && tb.Cols.Any(c => c.Ident)) Identity = Scalar("SELECT last_insert_rowid()", tr, f);
        RowCount = n;
        Done(f, cmd, n);
    }

    void Assign(Frame f, string name, object v)
    {
        if (!f.Vars.TryGetValue(name, out var x)) throw new SqlErr(137, $"Must declare the scalar variable \"{name}\".");
        x.Value = Values.To(v, x.Type);
    }

    object Eval(ScalarExpression e, Frame f)
    {
        switch (e)
        {
            case StringLiteral s: return s.Value;
            case IntegerLiteral i when long.TryParse(i.Value, out var l): return l;
            case NullLiteral: return null;
            case VariableReference v: return Get(v.Name, f);
        }
        var tr = NewTr(f);
        return Scalar("SELECT " + tr.Ex(e, new Scope()).Sql, tr, f);
    }

    bool Cond(BooleanExpression b, Frame f)
    {
        var tr = NewTr(f);
        return Scalar("SELECT CASE WHEN " + tr.Bool(b, new Scope()) + " THEN 1 ELSE 0 END", tr, f) is 1L;
    }

    Tbl TableVar(DeclareTableVariableBody body, Frame f)
    {
        var ddl = new List<string>();
        string sqlName = $"temp.\"_tv{++tmp}\"";
        var tb = NewTr(f).CreateTable(body.VariableName.Value, sqlName, body.Definition, ddl);
        foreach (var s in ddl) Exec(s);
        f.TVars[body.VariableName.Value] = tb;
        f.Drop.Add(sqlName);
        return tb;
    }

    void Execute(ExecuteStatement ex, Frame f)
    {
        var spec = ex.ExecuteSpecification;
        if (spec.ExecutableEntity is ExecutableStringList sl)
        {
            if (sl.Parameters.Count > 0) throw Translator.NotSupported(sl);
            var sb = new StringBuilder();
            foreach (var v in sl.Strings)
            {
                string x = Values.Str(Eval(v, f));
                if (x == null) return;
                sb.Append(x);
            }
            Batch(sb.ToString(), new Frame { Depth = f.Depth + 1 });
            return;
        }
        var pr = (ExecutableProcedureReference)spec.ExecutableEntity;
        if (pr.ProcedureReference.ProcedureReference == null) throw Translator.NotSupported(pr);
        string name = pr.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value;
        var args = pr.Parameters.Select(p => new Arg
        {
            Name = p.Variable?.Name, Out = p.IsOutput, Default = p.ParameterValue is DefaultLiteral,
            Value = p.ParameterValue is DefaultLiteral ? null : Eval(p.ParameterValue, f)
        }).ToList();
        if (Translator.Eq(name, "sp_executesql"))
        {
            if (args.Count == 0) throw new SqlErr(201, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
            var ef = ExecSql(Values.Str(args[0].Value), args.Count > 1 ? Values.Str(args[1].Value) : null, args.Skip(2).ToList(), f.Depth + 1);
            for (int i = 2; i < args.Count; i++)
                if (args[i].Out && pr.Parameters[i].ParameterValue is VariableReference vr) Assign(f, vr.Name, ef.Vars[args[i].BoundTo].Value);
            return;
        }
        if (Translator.Eq(name, "sp_tablecollations_100") || Translator.Eq(name, "sp_tablecollations_90"))
        {
            TableCollations(Values.Str(args[0].Value), f);
            return;
        }
        var proc = Sch.Procs.GetValueOrDefault(name) ?? throw new SqlErr(2812, $"Could not find stored procedure '{name}'.");
        int rs = Call(proc, args, f.Depth + 1, out var pf);
        for (int i = 0; i < args.Count; i++)
            if (args[i].Out && args[i].BoundTo != null && pr.Parameters[i].ParameterValue is VariableReference vr) Assign(f, vr.Name, pf.Vars[args[i].BoundTo].Value);
        if (spec.Variable != null) Assign(f, spec.Variable.Name, (long)rs);
    }

    // binds the arguments to the parameters of a procedure or function, in a new frame
    Frame Bind(string name, IList<ProcedureParameter> prms, List<Arg> args, int depth)
    {
        var pf = new Frame { Depth = depth, Proc = name };
        var used = new bool[args.Count];
        for (int i = 0; i < prms.Count; i++)
        {
            var prm = prms[i];
            string n = prm.VariableName.Value;
            var t = SqlType.From(prm.DataType);
            int k = args.FindIndex(a => a.Name != null && Translator.Eq(a.Name, n));
            if (k < 0 && i < args.Count && args[i].Name == null) k = i;
            if (k >= 0) { used[k] = true; args[k].BoundTo = n; }
            object v;
            if (k >= 0 && !args[k].Default) v = args[k].Value;
            else if (prm.Value != null) v = Eval(prm.Value, pf);
            else throw new SqlErr(201, $"Procedure or function '{name}' expects parameter '{n}', which was not supplied.");
            pf.Vars[n] = new Var { Type = t, Value = Values.To(v, t) };
        }
        int bad = Array.IndexOf(used, false);
        if (bad >= 0)
            throw args[bad].Name != null ? new SqlErr(8145, $"{args[bad].Name} is not a parameter for procedure {name}.")
                : new SqlErr(8144, $"Procedure or function {name} has too many arguments specified.");
        return pf;
    }

    int Call(ProcedureStatementBody p, List<Arg> args, int depth, out Frame pf)
    {
        pf = Bind(p.ProcedureReference.Name.BaseIdentifier.Value, p.Parameters, args, depth);
        bool nc = NoCount;
        try { Run(p.StatementList?.Statements ?? Array.Empty<TSqlStatement>(), pf); }
        finally { NoCount = nc; EndFrame(pf); }
        return pf.Ret == null ? 0 : (int)Values.Lng(pf.Ret);
    }

    // runs a function body; nothing it does is sent to the client
    Frame RunFunc(FunctionStatementBody fn, List<object> args, Action<Frame> before)
    {
        string name = fn.Name.BaseIdentifier.Value;
        if (args.Count != fn.Parameters.Count) throw new SqlErr(313, $"An insufficient number of arguments were supplied for the procedure or function {name}.");
        var f = Bind(name, fn.Parameters, args.Select(a => new Arg { Value = a }).ToList(), 99);
        before?.Invoke(f);
        var o = Out;
        Out = new TdsOut();
        try { Run(fn.StatementList?.Statements ?? Array.Empty<TSqlStatement>(), f); }
        finally { Out = o; }
        return f;
    }

    object CallFunc(FunctionStatementBody fn, object[] args)
    {
        var f = RunFunc(fn, args.Select(Values.NullIfDbNull).ToList(), null);
        EndFrame(f);
        return Values.To(f.Ret, SqlType.From(((ScalarFunctionReturnType)fn.ReturnType).DataType));
    }

    // a table-valued function in FROM: its rows are put in a temp table for the statement
    public Tbl Tvf(SchemaObjectFunctionTableReference r, Translator tr, Scope sc, Frame caller)
    {
        string name = r.SchemaObject.BaseIdentifier.Value;
        var fn = Sch.Funcs.GetValueOrDefault(name);
        if (fn == null || fn.ReturnType is ScalarFunctionReturnType) throw new SqlErr(208, $"Invalid object name '{name}'.");
        var args = r.Parameters.Select(p => Eval(p, caller)).ToList();
        Tbl tb;
        if (fn.ReturnType is SelectFunctionReturnType inl)
        {
            var f = Bind(name, fn.Parameters, args.Select(a => new Arg { Value = a }).ToList(), 99);
            var t2 = NewTr(f);
            var q = t2.Query(inl.SelectStatement.QueryExpression, null);
            tb = new Tbl { Name = name, Sql = $"temp.\"_tv{++tmp}\"", Cols = q.Cols.Select(c => new Col(c.Name, c.Type)).ToList() };
            Exec($"CREATE TABLE {tb.Sql} ({string.Join(", ", tb.Cols.Select(c => Translator.Quote(c.Name) + " " + c.Type.Affinity))})");
            drop.Add(tb.Sql);
            Sql(() => { using var c = Cmd($"INSERT INTO {tb.Sql} {q.Sql}", t2, f); return c.ExecuteNonQuery(); });
        }
        else
        {
            var body = ((TableValuedFunctionReturnType)fn.ReturnType).DeclareTableVariableBody;
            Tbl made = null;
            var f = RunFunc(fn, args, fr => { made = TableVar(body, fr); fr.Drop.Remove(made.Sql); drop.Add(made.Sql); });
            EndFrame(f);
            tb = made;
        }
        return tb;
    }

    void TableCollations(string arg, Frame f)
    {
        string name = Base(arg ?? "");
        var tb = (name.StartsWith('#') ? Temp.GetValueOrDefault(name) : Sch.Tables.GetValueOrDefault(name)) ?? throw new SqlErr(208, $"Invalid object name '{name}'.");
        var cols = new List<Col> { new("colid", SqlType.Int), new("name", SqlType.Str(128, "nvarchar")), new("tds_collation", new SqlType(TypeKind.Bin, "binary", 5)), new("collation", SqlType.Str(128, "nvarchar")) };
        Out.ColMeta(cols);
        for (int i = 0; i < tb.Cols.Count; i++)
        {
            bool s = tb.Cols[i].Type.IsStr;
            // Every string column reports the same fixed collation, whatever it was declared with,
            // and other columns report none. SQL Server reports each column's own collation.
            Out.Row(cols, new object[] { (long)(i + 1), tb.Cols[i].Name, s ? TdsOut.Collation : null, s ? "Chinese_PRC_CI_AS" : null });
        }
        Done(f, 0xC1, tb.Cols.Count);
    }
}
