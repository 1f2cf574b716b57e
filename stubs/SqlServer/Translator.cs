/*
 * Turns one parsed T-SQL statement into SQLite text while tracking each value's SQL Server type,
 * and builds the column catalog and DDL for created tables. It covers a subset of T-SQL and raises
 * a not-supported error for the rest.
 */
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

sealed class Col
{
    public string Name; public SqlType Type; public bool Ident, NotNull, Pk;
    public Col(string name, SqlType t) { Name = name; Type = t; }
    public Col As(string name) => new(name, Type) { NotNull = NotNull, Ident = Ident };
}

sealed class Tbl
{
    public string Name, Sql, PkName; public List<Col> Cols = new(); public bool View, Sys;
    public Col Find(string n) => Cols.Find(c => Translator.Eq(c.Name, n));
}

sealed class Src { public string Alias; public List<Col> Cols; public Tbl Tbl; }
sealed class Scope { public List<Src> Srcs = new(); public Scope Outer; public bool Values; }

sealed class SqlExpr
{
    public string Sql; public SqlType Type; public Col Column; public string Lit;
    public SqlExpr(string s, SqlType t) { Sql = s; Type = t; }
}

sealed class TranslatedQuery { public string Sql; public List<Col> Cols = new(); public List<SelectSetVariable> Sets = new(); }

// rewrites one T-SQL statement, from its ScriptDom tree, into SQLite; keeps the SQL Server type of every value
sealed class Translator
{
    readonly Schema Sch; readonly Session S; readonly Frame F;
    public readonly List<string> Params = new();
    public Dictionary<string, Tbl> Temp;
    public bool Dry; // only translating (Schema.Check): table functions are not run

    public Translator(Schema sch, Session s, Frame f) { Sch = sch; S = s; F = f; Temp = s?.Temp; }

    public static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    public static string Quote(string n) => "\"" + n.Replace("\"", "\"\"") + "\"";
    static string Lit(string s) => "'" + s.Replace("'", "''") + "'";
    public static SqlErr NotSupported(TSqlFragment f) => new(40000, $"The SQL Server stand-in does not support {f.GetType().Name.Replace("Statement", "")} (line {f.StartLine}): "
        + string.Concat(f.ScriptTokenStream?.Skip(f.FirstTokenIndex).Take(Math.Min(12, f.LastTokenIndex - f.FirstTokenIndex + 1)).Select(t => t.Text) ?? Array.Empty<string>()).Trim());

    string Par(string name)
    {
        int i = Params.FindIndex(p => Eq(p, name));
        if (i < 0) { Params.Add(name); i = Params.Count - 1; }
        return "@p" + i;
    }

    // ---------- queries ----------

    public TranslatedQuery Query(QueryExpression qe, Scope outer)
    {
        switch (qe)
        {
            case QuerySpecification s: return Spec(s, outer);
            case QueryParenthesisExpression p: return Query(p.QueryExpression, outer);
            case BinaryQueryExpression b:
                TranslatedQuery l = Part(b.FirstQueryExpression, outer), r = Part(b.SecondQueryExpression, outer);
                if (l.Cols.Count != r.Cols.Count)
                    throw new SqlErr(205, "All queries combined using a UNION, INTERSECT or EXCEPT operator must have an equal number of expressions in their target lists.");
                string op = b.BinaryQueryExpressionType switch
                {
                    BinaryQueryExpressionType.Union => b.All ? "UNION ALL" : "UNION",
                    BinaryQueryExpressionType.Except => "EXCEPT", _ => "INTERSECT"
                };
                var q = new TranslatedQuery { Sql = l.Sql + " " + op + " " + r.Sql };
                for (int i = 0; i < l.Cols.Count; i++) q.Cols.Add(new Col(l.Cols[i].Name, SqlType.Max(l.Cols[i].Type, r.Cols[i].Type)));
                if (b.OrderByClause != null)
                {
                    var sc = new Scope { Outer = outer };
                    sc.Srcs.Add(new Src { Cols = q.Cols });
                    q.Sql += OrderBy(b.OrderByClause, sc, q.Cols);
                }
                return q;
        }
        throw NotSupported(qe);
    }

    TranslatedQuery Part(QueryExpression qe, Scope outer)
    {
        var q = Query(qe, outer);
        while (qe is QueryParenthesisExpression p) qe = p.QueryExpression;
        if (qe is BinaryQueryExpression || qe is QuerySpecification s && (s.TopRowFilter != null || s.OrderByClause != null))
            q.Sql = "SELECT * FROM (" + q.Sql + ")";
        return q;
    }

    static string NameOf(SelectScalarExpression se) =>
        se.ColumnName?.Value ?? (se.Expression is ColumnReferenceExpression c && c.ColumnType == ColumnType.Regular ? c.MultiPartIdentifier.Identifiers[^1].Value : "");

    TranslatedQuery Spec(QuerySpecification s, Scope outer)
    {
        var sc = new Scope { Outer = outer };
        string from = s.FromClause == null ? "" : " FROM " + string.Join(", ", s.FromClause.TableReferences.Select(t => From(t, sc)));
        string where = s.WhereClause == null ? "" : " WHERE " + Bool(s.WhereClause.SearchCondition, sc);
        var q = new TranslatedQuery();
        var items = new List<string>();
        foreach (var el in s.SelectElements)
        {
            switch (el)
            {
                case SelectStarExpression st:
                    var ids = st.Qualifier?.Identifiers;
                    var srcs = sc.Srcs.Where(x => ids == null || Eq(x.Alias, ids[^1].Value)).ToList();
                    if (sc.Srcs.Count == 0) throw new SqlErr(263, "Must specify table to select from.");
                    if (srcs.Count == 0) throw new SqlErr(4104, $"The multi-part identifier \"{string.Join(".", ids.Select(i => i.Value))}\" could not be bound.");
                    foreach (var src in srcs)
                        foreach (var c in src.Cols) { items.Add(Quote(src.Alias) + "." + Quote(c.Name) + " AS " + Quote(c.Name)); q.Cols.Add(c.As(c.Name)); }
                    break;
                case SelectScalarExpression se:
                    var e = Ex(se.Expression, sc);
                    string name = NameOf(se);
                    items.Add(name == "" ? e.Sql : e.Sql + " AS " + Quote(name));
                    q.Cols.Add(e.Column?.As(name) ?? new Col(name, e.Type));
                    break;
                case SelectSetVariable sv:
                    var ev = Ex(sv.AssignmentKind == AssignmentKind.Equals ? sv.Expression : Compound(sv.Variable, sv.AssignmentKind, sv.Expression), sc);
                    items.Add(ev.Sql); q.Cols.Add(new Col(sv.Variable.Name, ev.Type)); q.Sets.Add(sv);
                    break;
                default: throw NotSupported(el);
            }
        }
        if (q.Sets.Count > 0 && q.Sets.Count != q.Cols.Count)
            throw new SqlErr(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
        // Only plain expressions can be grouped on; ROLLUP, CUBE and GROUPING SETS, which SQL
        // Server runs, are refused.
        string group = s.GroupByClause == null ? "" : " GROUP BY " + string.Join(", ", s.GroupByClause.GroupingSpecifications.Select(g =>
            g is ExpressionGroupingSpecification eg ? Ex(eg.Expression, sc).Sql : throw NotSupported(g)));
        string having = s.HavingClause == null ? "" : " HAVING " + Bool(s.HavingClause.SearchCondition, sc);
        string order = s.OrderByClause == null ? "" : OrderBy(s.OrderByClause, sc, q.Cols);
        string limit = "";
        if (s.TopRowFilter != null)
        {
            // TOP with PERCENT or WITH TIES, and OFFSET just below, are refused here, though SQL
            // Server runs them.
            if (s.TopRowFilter.Percent || s.TopRowFilter.WithTies) throw NotSupported(s.TopRowFilter);
            limit = " LIMIT " + Ex(s.TopRowFilter.Expression, sc).Sql;
        }
        if (s.OffsetClause != null) throw NotSupported(s.OffsetClause);
        string distinct = s.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "";
        if (s.ForClause != null)
        {
            // FOR XML PATH(''): the rows' values concatenated, XML-escaped
            var x = s.ForClause as XmlForClause;
            var path = x?.Options.FirstOrDefault(o => o.OptionKind == XmlForClauseOptions.Path);
            // Only FOR XML PATH over a single column is translated; the other FOR forms that SQL
            // Server accepts are refused.
            if (path == null || x.Options.Count > 1 || q.Cols.Count != 1 || s.SelectElements[0] is not SelectScalarExpression one) throw NotSupported(s.ForClause);
            string v = "xmlesc(" + Ex(one.Expression, sc).Sql + ")", tag = q.Cols[0].Name, row = (path.Value as StringLiteral)?.Value ?? "row";
            if (tag != "") v = $"'<{tag}>' || {v} || '</{tag}>'";
            if (row != "") v = $"'<{row}>' || {v} || '</{row}>'";
            return new TranslatedQuery { Sql = $"SELECT group_concat(v, '') FROM (SELECT {distinct}{v} AS v{from}{where}{group}{having}{order}{limit})", Cols = { new Col("", SqlType.NMax) } };
        }
        q.Sql = "SELECT " + distinct + string.Join(", ", items) + from + where + group + having + order + limit;
        return q;
    }

    string OrderBy(OrderByClause ob, Scope sc, List<Col> outCols) => " ORDER BY " + string.Join(", ", ob.OrderByElements.Select(o =>
    {
        string x;
        if (o.Expression is ColumnReferenceExpression c && c.MultiPartIdentifier.Count == 1 && outCols.Any(k => Eq(k.Name, c.MultiPartIdentifier[0].Value)))
            x = Quote(c.MultiPartIdentifier[0].Value);
        else if (o.Expression is IntegerLiteral il) x = il.Value;
        else x = Ex(o.Expression, sc).Sql;
        return x + (o.SortOrder == SortOrder.Descending ? " DESC" : "");
    }));

    string From(TableReference t, Scope sc)
    {
        switch (t)
        {
            case NamedTableReference n:
            {
                var tb = Table(n.SchemaObject);
                string alias = n.Alias?.Value ?? tb.Name;
                sc.Srcs.Add(new Src { Alias = alias, Cols = tb.Cols, Tbl = tb });
                return tb.Sql + " AS " + Quote(alias);
            }
            case QueryDerivedTable d:
            {
                var q = Query(d.QueryExpression, sc.Outer);
                var cols = q.Cols;
                string sql = q.Sql;
                if (d.Columns.Count > 0)
                {
                    if (d.Columns.Count != cols.Count) throw new SqlErr(8158, $"'{d.Alias.Value}' has more columns than were specified in the column list.");
                    cols = cols.Select((c, i) => c.As(d.Columns[i].Value)).ToList();
                    sql = "SELECT " + string.Join(", ", q.Cols.Select((c, i) => Quote(c.Name) + " AS " + Quote(cols[i].Name))) + " FROM (" + sql + ")";
                }
                for (int i = 0; i < cols.Count; i++)
                    if (cols[i].Name == "") throw new SqlErr(8155, $"No column name was specified for column {i + 1} of '{d.Alias.Value}'.");
                sc.Srcs.Add(new Src { Alias = d.Alias.Value, Cols = cols });
                return "(" + sql + ") AS " + Quote(d.Alias.Value);
            }
            case QualifiedJoin j:
            {
                string a = From(j.FirstTableReference, sc), b = From(j.SecondTableReference, sc);
                string kind = j.QualifiedJoinType switch
                {
                    QualifiedJoinType.LeftOuter => "LEFT JOIN", QualifiedJoinType.RightOuter => "RIGHT JOIN", QualifiedJoinType.FullOuter => "FULL JOIN", _ => "JOIN"
                };
                return a + " " + kind + " " + b + " ON " + Bool(j.SearchCondition, sc);
            }
            // CROSS JOIN is the only unqualified join handled; CROSS APPLY and OUTER APPLY are
            // refused.
            case UnqualifiedJoin u when u.UnqualifiedJoinType == UnqualifiedJoinType.CrossJoin:
                return From(u.FirstTableReference, sc) + " CROSS JOIN " + From(u.SecondTableReference, sc);
            case JoinParenthesisTableReference p: return "(" + From(p.Join, sc) + ")";
            case SchemaObjectFunctionTableReference fn:
            {
                var tb = Dry ? DryTvf(fn) : S?.Tvf(fn, this, sc, F) ?? throw NotSupported(fn);
                string alias = fn.Alias?.Value ?? fn.SchemaObject.BaseIdentifier.Value;
                sc.Srcs.Add(new Src { Alias = alias, Cols = tb.Cols, Tbl = tb });
                return tb.Sql + " AS " + Quote(alias);
            }
            case VariableTableReference v:
            {
                var tb = TableVar(v.Variable.Name);
                string alias = v.Alias?.Value ?? v.Variable.Name;
                sc.Srcs.Add(new Src { Alias = alias, Cols = tb.Cols, Tbl = tb });
                return tb.Sql + " AS " + Quote(alias);
            }
        }
        throw NotSupported(t);
    }

    Tbl Table(SchemaObjectName n)
    {
        string name = n.BaseIdentifier.Value;
        if (name.StartsWith('#') && Temp != null && Temp.TryGetValue(name, out var tt)) return tt;
        return Sch.Tables.TryGetValue(name, out var tb) ? tb : throw new SqlErr(208, $"Invalid object name '{string.Join(".", n.Identifiers.Select(i => i.Value))}'.");
    }

    Tbl DryTvf(SchemaObjectFunctionTableReference r)
    {
        var fn = Sch.Funcs.GetValueOrDefault(r.SchemaObject.BaseIdentifier.Value);
        var f = new Frame();
        foreach (var p in r.Parameters) Ex(p, new Scope());
        if (fn != null) foreach (var p in fn.Parameters) f.Vars[p.VariableName.Value] = new Var { Type = SqlType.From(p.DataType) };
        var tr = new Translator(Sch, null, f) { Dry = true };
        if (fn?.ReturnType is SelectFunctionReturnType inl) return new Tbl { Sql = "x", Cols = tr.Query(inl.SelectStatement.QueryExpression, null).Cols };
        if (fn?.ReturnType is TableValuedFunctionReturnType tv) return tr.CreateTable("x", "x", tv.DeclareTableVariableBody.Definition, new List<string>());
        throw new SqlErr(208, $"Invalid object name '{r.SchemaObject.BaseIdentifier.Value}'.");
    }

    Tbl TableVar(string name) =>
        F != null && F.TVars.TryGetValue(name, out var tb) ? tb : throw new SqlErr(1087, $"Must declare the table variable \"{name}\".");

    // ---------- scalar expressions ----------

    SqlExpr Column(ColumnReferenceExpression c, Scope sc)
    {
        if (c.ColumnType != ColumnType.Regular) throw NotSupported(c);
        var ids = c.MultiPartIdentifier.Identifiers;
        string name = ids[^1].Value, qual = ids.Count > 1 ? ids[^2].Value : null;
        for (var s = sc; s != null; s = s.Outer)
        {
            Src found = null; Col fc = null;
            foreach (var src in s.Srcs)
            {
                if (qual != null && !Eq(src.Alias, qual)) continue;
                var col = src.Cols.Find(x => Eq(x.Name, name));
                if (col == null) continue;
                if (found != null) throw new SqlErr(209, $"Ambiguous column name '{name}'.");
                found = src; fc = col;
            }
            if (found != null) return new SqlExpr(found.Alias == null ? Quote(fc.Name) : Quote(found.Alias) + "." + Quote(fc.Name), fc.Type) { Column = fc };
            if (qual != null && s.Srcs.Any(x => Eq(x.Alias, qual))) break;
        }
        if (sc.Values) throw new SqlErr(128, $"The name \"{name}\" is not permitted in this context. Valid expressions are constants, constant expressions, and (in some contexts) variables. Column names are not permitted.");
        if (qual != null && !FindAlias(sc, qual)) throw new SqlErr(4104, $"The multi-part identifier \"{string.Join(".", ids.Select(i => i.Value))}\" could not be bound.");
        throw new SqlErr(207, $"Invalid column name '{name}'.");
    }

    static bool FindAlias(Scope sc, string a) { for (; sc != null; sc = sc.Outer) if (sc.Srcs.Any(x => Eq(x.Alias, a))) return true; return false; }

    public SqlType VarType(string name)
    {
        if (name.StartsWith("@@")) return GlobalType(name);
        return F != null && F.Vars.TryGetValue(name, out var v) ? v.Type : throw new SqlErr(137, $"Must declare the scalar variable \"{name}\".");
    }

    /// <summary>
    /// Only the global variables listed here are known; any other one is refused, though SQL Server
    /// defines more.
    /// </summary>
    static SqlType GlobalType(string name) => name.ToUpperInvariant() switch
    {
        "@@IDENTITY" => SqlType.Dec(38, 0, "numeric"), "@@ROWCOUNT" or "@@FETCH_STATUS" or "@@TRANCOUNT" or "@@ERROR" or "@@SPID" => SqlType.Int,
        "@@VERSION" or "@@SERVERNAME" => SqlType.Str(128, "nvarchar"),
        _ => throw new SqlErr(40000, $"The SQL Server stand-in does not support {name}.")
    };

    static ScalarExpression Compound(ScalarExpression target, AssignmentKind k, ScalarExpression v) => new BinaryExpression
    {
        FirstExpression = target, SecondExpression = v,
        BinaryExpressionType = k switch
        {
            AssignmentKind.AddEquals => BinaryExpressionType.Add, AssignmentKind.SubtractEquals => BinaryExpressionType.Subtract,
            AssignmentKind.MultiplyEquals => BinaryExpressionType.Multiply, AssignmentKind.DivideEquals => BinaryExpressionType.Divide,
            _ => BinaryExpressionType.Modulo
        }
    };

    public static ScalarExpression Compound(VariableReference v, AssignmentKind k, ScalarExpression e) => Compound((ScalarExpression)v, k, e);

    // a string value meeting a datetime: converted to the stored form
    static SqlExpr CoerceToDate(SqlExpr e, SqlType to)
    {
        if (to.Kind != TypeKind.Date || e.Type.Kind != TypeKind.Str) return e;
        return e.Lit != null ? new SqlExpr(Lit(Values.DateText(e.Lit)), SqlType.Date) : new SqlExpr("dt(" + e.Sql + ")", SqlType.Date);
    }

    public SqlExpr Ex(ScalarExpression x, Scope sc)
    {
        switch (x)
        {
            case ColumnReferenceExpression c: return Column(c, sc);
            case IntegerLiteral i:
                return new SqlExpr(i.Value, long.TryParse(i.Value, out var lv) && lv >= int.MinValue && lv <= int.MaxValue ? SqlType.Int : SqlType.Dec(i.Value.Length, 0, "numeric"));
            case NumericLiteral n:
            {
                var v = n.Value.TrimStart('0');
                int sc2 = v.Contains('.') ? v.Length - v.IndexOf('.') - 1 : 0;
                return new SqlExpr(n.Value.StartsWith('.') ? "0" + n.Value : n.Value, SqlType.Dec(Math.Max(1, v.Replace(".", "").Length), sc2, "numeric"));
            }
            case RealLiteral r: return new SqlExpr(r.Value, SqlType.Float);
            case MoneyLiteral m: return new SqlExpr(m.Value.TrimStart('$'), SqlType.Dec(19, 4, "money"));
            case StringLiteral s: return new SqlExpr(Lit(s.Value), SqlType.Str(Math.Max(1, s.Value.Length), s.IsNational ? "nvarchar" : "varchar")) { Lit = s.Value };
            case NullLiteral: return new SqlExpr("NULL", SqlType.Null);
            case BinaryLiteral b: return new SqlExpr("X'" + b.Value.Substring(2) + "'", SqlType.Bin);
            case VariableReference v: return new SqlExpr(Par(v.Name), VarType(v.Name));
            case GlobalVariableExpression g: return new SqlExpr(Par(g.Name), GlobalType(g.Name));
            case ParenthesisExpression p: { var e = Ex(p.Expression, sc); return new SqlExpr("(" + e.Sql + ")", e.Type) { Column = e.Column, Lit = e.Lit }; }
            case UnaryExpression u:
            {
                var e = Ex(u.Expression, sc);
                return new SqlExpr((u.UnaryExpressionType switch { UnaryExpressionType.Negative => "-", UnaryExpressionType.BitwiseNot => "~", _ => "" }) + e.Sql, e.Type);
            }
            case BinaryExpression b: return Binary(b, sc);
            case FunctionCall f: return Call(f, sc);
            case LeftFunctionCall lf: { var a = Ex(lf.Parameters[0], sc); return new SqlExpr($"tsql_left({a.Sql}, {Ex(lf.Parameters[1], sc).Sql})", StrOf(a.Type)); }
            case RightFunctionCall rf: { var a = Ex(rf.Parameters[0], sc); return new SqlExpr($"tsql_right({a.Sql}, {Ex(rf.Parameters[1], sc).Sql})", StrOf(a.Type)); }
            case ConvertCall cv: return Convert(cv.DataType, Ex(cv.Parameter, sc), cv.Style == null ? null : Ex(cv.Style, sc));
            case CastCall cc: return Convert(cc.DataType, Ex(cc.Parameter, sc), null);
            case CoalesceExpression co:
            {
                var es = co.Expressions.Select(e => Ex(e, sc)).ToList();
                var t = es.Aggregate(SqlType.Null, (a, e) => SqlType.Max(a, e.Type));
                return new SqlExpr("coalesce(" + string.Join(", ", es.Select(e => CoerceToDate(e, t).Sql)) + ")", t);
            }
            case NullIfExpression ni: { var a = Ex(ni.FirstExpression, sc); return new SqlExpr($"nullif({a.Sql}, {CoerceToDate(Ex(ni.SecondExpression, sc), a.Type).Sql})", a.Type); }
            case IIfCall ii:
            {
                SqlExpr a = Ex(ii.ThenExpression, sc), b = Ex(ii.ElseExpression, sc);
                return new SqlExpr($"CASE WHEN {Bool(ii.Predicate, sc)} THEN {a.Sql} ELSE {b.Sql} END", SqlType.Max(a.Type, b.Type));
            }
            case SearchedCaseExpression sce:
            {
                var whens = sce.WhenClauses.Select(w => (Bool(w.WhenExpression, sc), Ex(w.ThenExpression, sc))).ToList();
                var el = sce.ElseExpression == null ? null : Ex(sce.ElseExpression, sc);
                var t = whens.Aggregate(el?.Type ?? SqlType.Null, (a, w) => SqlType.Max(a, w.Item2.Type));
                return new SqlExpr("CASE" + string.Concat(whens.Select(w => $" WHEN {w.Item1} THEN {w.Item2.Sql}")) + (el == null ? "" : " ELSE " + el.Sql) + " END", t);
            }
            case SimpleCaseExpression sce:
            {
                var input = Ex(sce.InputExpression, sc);
                var whens = sce.WhenClauses.Select(w => (CoerceToDate(Ex(w.WhenExpression, sc), input.Type), Ex(w.ThenExpression, sc))).ToList();
                var el = sce.ElseExpression == null ? null : Ex(sce.ElseExpression, sc);
                var t = whens.Aggregate(el?.Type ?? SqlType.Null, (a, w) => SqlType.Max(a, w.Item2.Type));
                string coll = input.Type.IsStr ? " COLLATE NOCASE" : "";
                return new SqlExpr("CASE " + input.Sql + coll + string.Concat(whens.Select(w => $" WHEN {w.Item1.Sql} THEN {w.Item2.Sql}")) + (el == null ? "" : " ELSE " + el.Sql) + " END", t);
            }
            case ScalarSubquery sq:
            {
                var q = Query(sq.QueryExpression, sc);
                if (q.Cols.Count != 1) throw new SqlErr(116, "Only one expression can be specified in the select list when the subquery is not introduced with EXISTS.");
                return new SqlExpr("(" + q.Sql + ")", q.Cols[0].Type);
            }
            case ParameterlessCall pc when pc.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp: return new SqlExpr("getdate()", SqlType.Date);
        }
        throw NotSupported(x);
    }

    static SqlType StrOf(SqlType t) => t.IsStr ? t : SqlType.Str(30);

    SqlExpr Binary(BinaryExpression b, Scope sc)
    {
        SqlExpr l = Ex(b.FirstExpression, sc), r = Ex(b.SecondExpression, sc);
        var k = b.BinaryExpressionType;
        bool ls = l.Type.IsStr || l.Type.Kind == TypeKind.Null, rs = r.Type.IsStr || r.Type.Kind == TypeKind.Null;
        if (k == BinaryExpressionType.Add && ls && rs && (l.Type.IsStr || r.Type.IsStr))
        {
            SqlType a = l.Type.Kind == TypeKind.Null ? r.Type : l.Type, c = r.Type.Kind == TypeKind.Null ? l.Type : r.Type;
            string name = a.Name.StartsWith("n") || c.Name.StartsWith("n") ? "nvarchar" : "varchar";
            return new SqlExpr($"({l.Sql} || {r.Sql})", SqlType.Str(a.Len < 0 || c.Len < 0 ? -1 : Math.Min(8000, a.Len + c.Len), name));
        }
        if ((k == BinaryExpressionType.Add || k == BinaryExpressionType.Subtract) && l.Type.Kind == TypeKind.Date && r.Type.IsNum)
            return new SqlExpr($"dateadd('day', {(k == BinaryExpressionType.Subtract ? "-" : "")}({r.Sql}), {l.Sql})", SqlType.Date);
        SqlType t = SqlType.Max(l.Type, r.Type);
        if (t.IsStr) t = SqlType.Int;
        if (t.Kind == TypeKind.Dec && k != BinaryExpressionType.Modulo)
        {   // SQL Server's precision and scale of decimal arithmetic; past 38 digits the scale gives way
            SqlType x = SqlType.Max(l.Type, SqlType.Dec(1, 0)), y = SqlType.Max(r.Type, SqlType.Dec(1, 0));
            int ip = Math.Max(x.Precision - x.Scale, y.Precision - y.Scale), ds = Math.Max(x.Scale, y.Scale), pr = ip + ds + 1;
            if (k == BinaryExpressionType.Multiply) { ds = x.Scale + y.Scale; pr = x.Precision + y.Precision + 1; }
            if (k == BinaryExpressionType.Divide) { ds = Math.Max(6, x.Scale + y.Precision + 1); pr = x.Precision - x.Scale + y.Scale + ds; }
            if (pr > 38) ds = k != BinaryExpressionType.Multiply && k != BinaryExpressionType.Divide ? Math.Min(ds, 38 - ip)
                : pr - ds < 32 ? Math.Min(ds, 38 - (pr - ds)) : Math.Min(ds, 6);
            t = SqlType.Dec(Math.Min(38, pr), ds);
        }
        string op = k switch
        {
            BinaryExpressionType.Add => "+", BinaryExpressionType.Subtract => "-", BinaryExpressionType.Multiply => "*", BinaryExpressionType.Divide => "/",
            BinaryExpressionType.Modulo => "%", BinaryExpressionType.BitwiseAnd => "&", BinaryExpressionType.BitwiseOr => "|", _ => throw NotSupported(b)
        };
        // Decimal division runs in SQLite floating point, so the result is not the exact decimal
        // SQL Server computes, even though the type still reports that precision and scale.
        if (k == BinaryExpressionType.Divide && (t.Kind == TypeKind.Dec || t.Kind == TypeKind.Float)) return new SqlExpr($"(CAST({l.Sql} AS REAL) / {r.Sql})", t);
        return new SqlExpr($"({l.Sql} {op} {r.Sql})", t);
    }

    SqlExpr Convert(DataTypeReference dt, SqlExpr v, SqlExpr style)
    {
        var t = SqlType.From(dt);
        if (dt is SqlDataTypeReference sd && sd.Parameters.Count == 0 && t.IsStr && sd.SqlDataTypeOption is SqlDataTypeOption.VarChar or SqlDataTypeOption.NVarChar) t = SqlType.Str(30, t.Name);
        switch (t.Kind)
        {
            case TypeKind.Str:
                string s = v.Type.Kind switch
                {
                    TypeKind.Date => style == null ? $"convdate({v.Sql}, 0)" : $"convdate({v.Sql}, {style.Sql})",
                    TypeKind.Dec => $"(CASE WHEN {v.Sql} IS NULL THEN NULL ELSE printf('%.{v.Type.Scale}f', {v.Sql}) END)",
                    TypeKind.Float => $"CAST({v.Sql} AS TEXT)",
                    _ => $"CAST({v.Sql} AS TEXT)"
                };
                return new SqlExpr(t.Len > 0 ? $"substr({s}, 1, {t.Len})" : s, t);
            case TypeKind.Date:
                string d = v.Type.Kind == TypeKind.Date ? v.Sql : v.Lit != null ? Lit(Values.DateText(v.Lit)) : $"dt({v.Sql})";
                return new SqlExpr(t.Name == "date" ? $"(substr({d}, 1, 10) || ' 00:00:00.000')" : d, t);
            // Converting to decimal rounds a floating-point copy, so digits past a double's
            // precision are lost, where SQL Server converts exactly.
            case TypeKind.Dec: return new SqlExpr($"round(CAST({v.Sql} AS REAL), {t.Scale})", t);
            case TypeKind.Float: return new SqlExpr($"CAST({v.Sql} AS REAL)", t);
            case TypeKind.Bin: return new SqlExpr($"CAST({v.Sql} AS BLOB)", t);
            default: return new SqlExpr(v.Type.Kind is TypeKind.Dec or TypeKind.Float ? $"CAST(CAST({v.Sql} AS REAL) AS INTEGER)" : $"CAST({v.Sql} AS INTEGER)", t);
        }
    }

    static string Part(ScalarExpression p) => p switch
    {
        IdentifierLiteral i => i.Value, ColumnReferenceExpression c => c.MultiPartIdentifier[^1].Value, StringLiteral s => s.Value, _ => throw NotSupported(p)
    };

    SqlExpr Call(FunctionCall f, Scope sc)
    {
        string n = f.FunctionName.Value.ToUpperInvariant();
        var a = f.Parameters;
        SqlExpr A(int i) => Ex(a[i], sc);
        string Args(int from = 0) => string.Join(", ", a.Skip(from).Select(p => Ex(p, sc).Sql));
        void Need(int min, int max) { if (a.Count < min || a.Count > max) throw new SqlErr(174, $"The {f.FunctionName.Value} function requires {min} argument(s)."); }
        if (Sch.Funcs.TryGetValue(f.FunctionName.Value, out var udf) && (f.CallTarget == null || f.CallTarget is MultiPartIdentifierCallTarget))
        {
            if (udf.ReturnType is not ScalarFunctionReturnType rt) throw new SqlErr(4121, $"Cannot find either column \"dbo\" or the user-defined function or aggregate \"dbo.{f.FunctionName.Value}\", or the name is ambiguous.");
            return new SqlExpr($"udf_{udf.Name.BaseIdentifier.Value}({Args()})", SqlType.From(rt.DataType));
        }
        if (f.CallTarget != null) throw new SqlErr(4121, $"Cannot find either column or the user-defined function or aggregate \"{f.FunctionName.Value}\", or the name is ambiguous.");
        string distinct = f.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "";
        SqlExpr r;
        switch (n)
        {
            case "COUNT": case "COUNT_BIG":
                Need(1, 1);
                r = new SqlExpr(a[0] is ColumnReferenceExpression { ColumnType: ColumnType.Wildcard } ? "count(*)" : $"count({distinct}{A(0).Sql})", n == "COUNT" ? SqlType.Int : SqlType.BigInt);
                break;
            case "SUM": case "AVG":
            {
                Need(1, 1);
                var e = A(0);
                if (e.Type.IsStr) throw new SqlErr(8117, $"Operand data type {e.Type.Name} is invalid for {n.ToLowerInvariant()} operator.");
                var t = e.Type.Kind switch { TypeKind.BigInt => SqlType.BigInt, TypeKind.Dec => SqlType.Dec(38, n == "AVG" ? Math.Max(6, e.Type.Scale) : e.Type.Scale), TypeKind.Float => SqlType.Float, _ => SqlType.Int };
                r = new SqlExpr($"{n.ToLowerInvariant()}({distinct}{e.Sql})", t);
                break;
            }
            case "MIN": case "MAX": { Need(1, 1); var e = A(0); r = new SqlExpr($"{n.ToLowerInvariant()}({e.Sql})", e.Type); break; }
            case "ROW_NUMBER": case "RANK": case "DENSE_RANK": r = new SqlExpr(n.ToLowerInvariant() + "()", SqlType.BigInt); break;
            case "ISNULL":
            {
                Need(2, 2);
                SqlExpr l = A(0), rr = CoerceToDate(A(1), A(0).Type);
                r = new SqlExpr($"ifnull({l.Sql}, {rr.Sql})", l.Type.Kind == TypeKind.Null ? rr.Type : l.Type);
                break;
            }
            case "GETDATE": case "SYSDATETIME": Need(0, 0); r = new SqlExpr("getdate()", SqlType.Date); break;
            case "GETUTCDATE": case "SYSUTCDATETIME": Need(0, 0); r = new SqlExpr("getutcdate()", SqlType.Date); break;
            case "YEAR": case "MONTH": case "DAY": Need(1, 1); r = new SqlExpr($"{n.ToLowerInvariant()}({A(0).Sql})", SqlType.Int); break;
            case "DATEDIFF": Need(3, 3); r = new SqlExpr($"datediff({Lit(Part(a[0]))}, {Args(1)})", SqlType.Int); break;
            case "DATEADD": Need(3, 3); r = new SqlExpr($"dateadd({Lit(Part(a[0]))}, {Args(1)})", SqlType.Date); break;
            case "DATEPART": Need(2, 2); r = new SqlExpr($"datepart({Lit(Part(a[0]))}, {Args(1)})", SqlType.Int); break;
            case "LEN": Need(1, 1); r = new SqlExpr($"len({A(0).Sql})", SqlType.Int); break;
            case "CHARINDEX": Need(2, 3); r = new SqlExpr($"charindex({Args()})", SqlType.Int); break;
            case "SUBSTRING": Need(3, 3); r = new SqlExpr($"substr({Args()})", StrOf(A(0).Type)); break;
            case "UPPER": case "LOWER": case "LTRIM": case "RTRIM":
                Need(1, 1); r = new SqlExpr($"{n.ToLowerInvariant()}({A(0).Sql})", StrOf(A(0).Type)); break;
            case "REPLACE": Need(3, 3); r = new SqlExpr($"replace({Args()})", SqlType.Str(-1, StrOf(A(0).Type).Name)); break;
            // CONCAT is always typed nvarchar(max) here, whereas SQL Server types its result from
            // the arguments.
            case "CONCAT": r = new SqlExpr($"concat({Args()})", SqlType.NMax); break;
            case "ABS": Need(1, 1); r = new SqlExpr($"abs({A(0).Sql})", A(0).Type); break;
            case "ROUND": Need(2, 2); r = new SqlExpr($"tsql_round({Args()})", A(0).Type); break;
            // SCOPE_IDENTITY reads the same value as @@IDENTITY here, whereas SQL Server limits it
            // to the current scope.
            case "SCOPE_IDENTITY": Need(0, 0); r = new SqlExpr(Par("@@IDENTITY"), SqlType.Dec(38, 0, "numeric")); break;
            // Only the built-ins named above are known; any other built-in, even one SQL Server
            // has, fails with error 195.
            default: throw new SqlErr(195, $"'{f.FunctionName.Value}' is not a recognized built-in function name.");
        }
        if (f.OverClause != null)
        {
            var o = f.OverClause;
            // Window frames with ROWS or RANGE are refused.
            if (o.WindowFrameClause != null) throw NotSupported(o);
            string part = o.Partitions.Count == 0 ? "" : "PARTITION BY " + string.Join(", ", o.Partitions.Select(p => Ex(p, sc).Sql));
            string ord = o.OrderByClause == null ? "" : OrderBy(o.OrderByClause, sc, new List<Col>());
            r.Sql += $" OVER ({part}{ord})";
        }
        return r;
    }

    // ---------- conditions ----------

    public string Bool(BooleanExpression b, Scope sc)
    {
        switch (b)
        {
            case BooleanComparisonExpression c:
            {
                SqlExpr l = Ex(c.FirstExpression, sc), r = Ex(c.SecondExpression, sc);
                l = CoerceToDate(l, r.Type); r = CoerceToDate(r, l.Type);
                string op = c.ComparisonType switch
                {
                    BooleanComparisonType.Equals => "=", BooleanComparisonType.GreaterThan => ">", BooleanComparisonType.LessThan => "<",
                    BooleanComparisonType.GreaterThanOrEqualTo or BooleanComparisonType.NotLessThan => ">=",
                    BooleanComparisonType.LessThanOrEqualTo or BooleanComparisonType.NotGreaterThan => "<=",
                    BooleanComparisonType.NotEqualToBrackets or BooleanComparisonType.NotEqualToExclamation => "<>", _ => throw NotSupported(c)
                };
                // String comparisons use SQLite's NOCASE collation, which folds only ASCII
                // letters, while SQL Server follows the column's collation.
                return $"{l.Sql} {op} {r.Sql}" + (l.Type.IsStr && r.Type.IsStr ? " COLLATE NOCASE" : "");
            }
            case BooleanBinaryExpression bb:
                return "(" + Bool(bb.FirstExpression, sc) + (bb.BinaryExpressionType == BooleanBinaryExpressionType.And ? " AND " : " OR ") + Bool(bb.SecondExpression, sc) + ")";
            case BooleanNotExpression nt: return "NOT (" + Bool(nt.Expression, sc) + ")";
            case BooleanParenthesisExpression p: return "(" + Bool(p.Expression, sc) + ")";
            case BooleanIsNullExpression isn: return Ex(isn.Expression, sc).Sql + (isn.IsNot ? " IS NOT NULL" : " IS NULL");
            case InPredicate ip:
            {
                var l = Ex(ip.Expression, sc);
                string list;
                if (ip.Subquery != null)
                {
                    var q = Query(ip.Subquery.QueryExpression, sc);
                    if (q.Cols.Count != 1) throw new SqlErr(116, "Only one expression can be specified in the select list when the subquery is not introduced with EXISTS.");
                    list = q.Sql;
                }
                else list = string.Join(", ", ip.Values.Select(v => CoerceToDate(Ex(v, sc), l.Type).Sql));
                return $"{l.Sql}{(l.Type.IsStr ? " COLLATE NOCASE" : "")}{(ip.NotDefined ? " NOT" : "")} IN ({list})";
            }
            case LikePredicate lk:
                // Patterns go to SQLite's LIKE, which has no bracket character classes, so SQL
                // Server patterns using them do not match as they would there.
                return $"{Ex(lk.FirstExpression, sc).Sql}{(lk.NotDefined ? " NOT" : "")} LIKE {Ex(lk.SecondExpression, sc).Sql}" +
                       (lk.EscapeExpression == null ? "" : " ESCAPE " + Ex(lk.EscapeExpression, sc).Sql);
            case ExistsPredicate ex: return "EXISTS (" + Query(ex.Subquery.QueryExpression, sc).Sql + ")";
            case BooleanTernaryExpression bt:
            {
                var x = Ex(bt.FirstExpression, sc);
                SqlExpr lo = CoerceToDate(Ex(bt.SecondExpression, sc), x.Type), hi = CoerceToDate(Ex(bt.ThirdExpression, sc), x.Type);
                x = CoerceToDate(x, lo.Type);
                return $"{x.Sql}{(bt.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween ? " NOT" : "")} BETWEEN {lo.Sql} AND {hi.Sql}";
            }
        }
        throw NotSupported(b);
    }

    // ---------- data changes ----------

    Tbl Target(TableReference t, out string alias)
    {
        switch (t)
        {
            case NamedTableReference n:
                var tb = Table(n.SchemaObject);
                if (tb.View || tb.Sys) throw new SqlErr(4406, $"Update or insert of view or function '{tb.Name}' failed because it contains a derived or constant field.");
                alias = n.Alias?.Value ?? tb.Name;
                return tb;
            case VariableTableReference v: alias = v.Alias?.Value ?? v.Variable.Name; return TableVar(v.Variable.Name);
        }
        throw NotSupported(t);
    }

    public string Insert(InsertSpecification i, out Tbl tb)
    {
        // OUTPUT and TOP on INSERT are refused here, though SQL Server supports them; UPDATE and
        // DELETE do the same below.
        if (i.OutputClause != null || i.OutputIntoClause != null || i.TopRowFilter != null) throw NotSupported(i);
        tb = Target(i.Target, out _);
        var t = tb;
        var cols = i.Columns.Count > 0
            ? i.Columns.Select(c => t.Find(c.MultiPartIdentifier[^1].Value) ?? throw new SqlErr(207, $"Invalid column name '{c.MultiPartIdentifier[^1].Value}'.")).ToList()
            : tb.Cols.Where(c => !c.Ident).ToList();
        var id = cols.Find(c => c.Ident);
        if (id != null && !(S?.IdentityInsert?.Equals(tb.Name, StringComparison.OrdinalIgnoreCase) ?? false))
            throw new SqlErr(544, $"Cannot insert explicit value for identity column in table '{tb.Name}' when IDENTITY_INSERT is set to OFF.");
        string src;
        switch (i.InsertSource)
        {
            case ValuesInsertSource vs when vs.IsDefaultValues: src = "DEFAULT VALUES"; break;
            case ValuesInsertSource vs:
                src = "VALUES " + string.Join(", ", vs.RowValues.Select(r =>
                {
                    if (r.ColumnValues.Count != cols.Count)
                        throw r.ColumnValues.Count > cols.Count
                            ? new SqlErr(110, "There are fewer columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.")
                            : new SqlErr(109, "There are more columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.");
                    return "(" + string.Join(", ", r.ColumnValues.Select((v, k) => CoerceToDate(Ex(v, new Scope { Values = true }), cols[k].Type).Sql)) + ")";
                }));
                break;
            case SelectInsertSource ss:
                var q = Query(ss.Select, null);
                if (q.Cols.Count != cols.Count)
                    throw new SqlErr(120, "The select list for the INSERT statement contains fewer items than the insert list. The number of SELECT values must match the number of INSERT columns.");
                src = q.Sql;
                break;
            default: throw NotSupported(i.InsertSource);
        }
        if (src == "DEFAULT VALUES") return $"INSERT INTO {tb.Sql} DEFAULT VALUES";
        return $"INSERT INTO {tb.Sql} ({string.Join(", ", cols.Select(c => Quote(c.Name)))}) {src}";
    }

    // UPDATE/DELETE with a FROM clause become correlated subqueries on the target's rowid
    (Src target, string from, string where) FromTarget(TableReference target, FromClause fc, WhereClause wc, Scope sc)
    {
        string from = string.Join(", ", fc.TableReferences.Select(t => From(t, sc)));
        string name = target switch { NamedTableReference n => n.SchemaObject.BaseIdentifier.Value, VariableTableReference v => v.Variable.Name, _ => throw NotSupported(target) };
        var src = sc.Srcs.Find(s => Eq(s.Alias, name)) ?? sc.Srcs.Find(s => s.Tbl != null && Eq(s.Tbl.Name, name))
                  ?? throw new SqlErr(40000, $"The SQL Server stand-in needs the UPDATE/DELETE target '{name}' to appear in its FROM clause.");
        if (src.Tbl == null || src.Tbl.View || src.Tbl.Sys) throw new SqlErr(4421, $"Derived table '{name}' is not updatable.");
        return (src, from, wc == null ? "" : " WHERE " + Bool(wc.SearchCondition, sc));
    }

    public string Update(UpdateSpecification u, out Tbl tb)
    {
        if (u.OutputClause != null || u.OutputIntoClause != null || u.TopRowFilter != null) throw NotSupported(u);
        var sc = new Scope();
        Src target; string from = null, where;
        if (u.FromClause == null)
        {
            tb = Target(u.Target, out var alias);
            target = new Src { Alias = alias, Cols = tb.Cols, Tbl = tb };
            sc.Srcs.Add(target);
            where = u.WhereClause == null ? "" : " WHERE " + Bool(u.WhereClause.SearchCondition, sc);
        }
        else
        {
            (target, from, where) = FromTarget(u.Target, u.FromClause, u.WhereClause, sc);
            tb = target.Tbl;
        }
        var sets = new List<string>();
        foreach (var sc0 in u.SetClauses)
        {
            // SET clauses that assign a variable, alone or together with a column, are refused
            // here, though SQL Server accepts them.
            if (sc0 is not AssignmentSetClause a || a.Variable != null || a.Column == null) throw NotSupported(sc0);
            string cn = a.Column.MultiPartIdentifier[^1].Value;
            var col = tb.Find(cn) ?? throw new SqlErr(207, $"Invalid column name '{cn}'.");
            if (col.Ident) throw new SqlErr(8102, $"Cannot update identity column '{col.Name}'.");
            var v = CoerceToDate(Ex(a.AssignmentKind == AssignmentKind.Equals ? a.NewValue : Compound(a.Column, a.AssignmentKind, a.NewValue), sc), col.Type);
            sets.Add(Quote(col.Name) + " = " + (from == null ? v.Sql
                : $"(SELECT {v.Sql} FROM {from}{(where == "" ? " WHERE " : where + " AND ")}{Quote(target.Alias)}.rowid = \"__u\".rowid)"));
        }
        if (from == null) return $"UPDATE {tb.Sql} AS {Quote(target.Alias)} SET {string.Join(", ", sets)}{where}";
        return $"UPDATE {tb.Sql} AS \"__u\" SET {string.Join(", ", sets)} WHERE \"__u\".rowid IN (SELECT {Quote(target.Alias)}.rowid FROM {from}{where})";
    }

    public string Delete(DeleteSpecification d, out Tbl tb)
    {
        if (d.OutputClause != null || d.OutputIntoClause != null || d.TopRowFilter != null) throw NotSupported(d);
        var sc = new Scope();
        if (d.FromClause == null)
        {
            tb = Target(d.Target, out var alias);
            sc.Srcs.Add(new Src { Alias = alias, Cols = tb.Cols, Tbl = tb });
            return $"DELETE FROM {tb.Sql} AS {Quote(alias)}" + (d.WhereClause == null ? "" : " WHERE " + Bool(d.WhereClause.SearchCondition, sc));
        }
        var (target, from, where) = FromTarget(d.Target, d.FromClause, d.WhereClause, sc);
        tb = target.Tbl;
        return $"DELETE FROM {tb.Sql} WHERE rowid IN (SELECT {Quote(target.Alias)}.rowid FROM {from}{where})";
    }

    // ---------- tables ----------

    // CREATE TABLE (also table variables and #temp tables): the catalog entry and the SQLite DDL
    public Tbl CreateTable(string name, string sqlName, TableDefinition def, List<string> ddl)
    {
        var tb = new Tbl { Name = name, Sql = sqlName };
        var defaults = new Dictionary<Col, string>();
        List<string> pk = null;
        var uniques = new List<List<string>>();
        long seed = 1;
        foreach (var cd in def.ColumnDefinitions)
        {
            // Computed columns are refused.
            if (cd.ComputedColumnExpression != null) throw NotSupported(cd);
            var col = new Col(cd.ColumnIdentifier.Value, SqlType.From(cd.DataType)) { Ident = cd.IdentityOptions != null };
            // Only the identity seed is read and the increment is ignored, so identity values
            // always step by one, where SQL Server honours the declared increment.
            if (col.Ident && cd.IdentityOptions.IdentitySeed != null) seed = long.Parse(cd.IdentityOptions.IdentitySeed is Literal l ? l.Value : "1");
            var dc = cd.DefaultConstraint;
            foreach (var c in cd.Constraints)
                switch (c)
                {
                    case NullableConstraintDefinition n: col.NotNull = !n.Nullable; break;
                    case UniqueConstraintDefinition u when u.IsPrimaryKey: pk = new List<string> { col.Name }; tb.PkName = u.ConstraintIdentifier?.Value; break;
                    case UniqueConstraintDefinition: uniques.Add(new List<string> { col.Name }); break;
                    case DefaultConstraintDefinition d: dc = d; break;
                }
            if (dc != null) defaults[col] = CoerceToDate(Ex(dc.Expression, new Scope { Values = true }), col.Type).Sql;
            tb.Cols.Add(col);
        }
        foreach (var c in def.TableConstraints)
            if (c is UniqueConstraintDefinition u)
            {
                var cols = u.Columns.Select(x => (tb.Find(x.Column.MultiPartIdentifier[^1].Value) ?? throw new SqlErr(1911, $"Column name '{x.Column.MultiPartIdentifier[^1].Value}' does not exist in the target table or view.")).Name).ToList();
                if (u.IsPrimaryKey) { pk = cols; tb.PkName = u.ConstraintIdentifier?.Value; } else uniques.Add(cols);
            }
        tb.PkName ??= "PK_" + name;
        var ident = tb.Cols.Find(c => c.Ident);
        foreach (var c in tb.Cols) if (pk != null && pk.Contains(c.Name) || c.Ident) { c.Pk = pk != null && pk.Contains(c.Name); c.NotNull = true; }
        var parts = tb.Cols.Select(c => Quote(c.Name) + " " + (c.Ident ? "INTEGER PRIMARY KEY AUTOINCREMENT" : c.Type.Affinity + (c.NotNull ? " NOT NULL" : ""))
                                        + (defaults.TryGetValue(c, out var d) ? $" DEFAULT ({d})" : "")).ToList();
        if (pk != null && !(pk.Count == 1 && ident != null && Eq(pk[0], ident.Name)))
            (ident != null ? uniques : null)?.Add(pk);
        if (pk != null && ident == null) parts.Add("PRIMARY KEY (" + string.Join(", ", pk.Select(Quote)) + ")");
        parts.AddRange(uniques.Select(u => "UNIQUE (" + string.Join(", ", u.Select(Quote)) + ")"));
        ddl.Add($"CREATE TABLE {sqlName} ({string.Join(", ", parts)})");
        // The seed is not applied to temp tables, so their identity starts at one whatever seed
        // was declared.
        if (ident != null && seed != 1 && !sqlName.StartsWith("temp.")) ddl.Add($"INSERT INTO sqlite_sequence (name, seq) VALUES ({Lit(name)}, {seed - 1})");
        return tb;
    }
}
