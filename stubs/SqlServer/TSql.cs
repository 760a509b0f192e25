// T-SQL to MariaDB: a tokenizer, a statement splitter, and rewrite passes over a tree of
// parenthesised groups and CASE blocks. String literals are tokens, so no pass can touch their text.
using System.Globalization;
using System.Text;

namespace SqlServer;

/// <summary>
/// Rewriter.Rewrite copies the lexed tokens and runs token-level passes on the flat list. It then
/// nests the tokens with TSql.Tree and rewrites each level children-first: functions, TOP, select
/// items, OFFSET, then '+' into CONCAT. After that it applies the statement-level forms and PIVOT,
/// and renders with TSql.Render, which uses each token's Sp flag for spacing. Each Rewrite call
/// resets Assign and sets Kind, and ctePrefix carries the WITH head into that same call's PIVOT
/// pass. Columns must be set before a statement with PIVOT is rewritten, and the caller fills
/// StringVars so that '+' with those variables becomes CONCAT.
/// </summary>
enum K { Word, Id, Str, Num, Var, Op, Raw }

/// <summary>One token. Sp: whitespace came before it.</summary>
sealed class Tok
{
    public K K;
    public string V;
    public bool Sp;
    public Tok(K k, string v, bool sp = true) { K = k; V = v; Sp = sp; }
    public bool Is(string w) => K == K.Word && V.Equals(w, StringComparison.OrdinalIgnoreCase);
    public bool IsOp(string o) => K == K.Op && V == o;
    public bool IsName => K is K.Word or K.Id;
    public string Sql => K switch
    {
        K.Id => Quote(V),
        K.Str => Lit(V),
        K.Word when V.Contains('#') => Quote(V),
        _ => V,
    };
    public static string Quote(string n) => "`" + n.Replace("`", "``") + "`";
    public static string Lit(string s) => "'" + s.Replace("\\", "\\\\").Replace("'", "''").Replace("\0", "\\0") + "'";
}

/// <summary>A token, a parenthesised group (T is "(") or a CASE ... END block (T is CASE).</summary>
sealed class N
{
    public Tok T;
    public List<N> Kids;
    public N(Tok t, List<N> kids = null) { T = t; Kids = kids; }
    public bool Group => Kids != null && T.K == K.Op;
    public bool Case => Kids != null && T.K == K.Word;
    public bool Is(string w) => Kids == null && T.Is(w);
    public bool IsOp(string o) => Kids == null && T.IsOp(o);
    public bool IsName => Kids == null && T.IsName;
    public N Clone() => new(new Tok(T.K, T.V, T.Sp), Kids?.Select(k => k.Clone()).ToList());
}

static class TSql
{
    static readonly StringComparer IC = StringComparer.OrdinalIgnoreCase;

    public static List<Tok> Lex(string s)
    {
        var r = new List<Tok>();
        int i = 0;
        bool sp = false;
        while (i < s.Length)
        {
            char c = s[i], d = i + 1 < s.Length ? s[i + 1] : '\0';
            if (char.IsWhiteSpace(c)) { sp = true; i++; continue; }
            if (c == '-' && d == '-') { while (i < s.Length && s[i] != '\n') i++; sp = true; continue; }
            if (c == '/' && d == '*')
            {
                int depth = 0;
                do
                {
                    if (i + 1 >= s.Length) throw new SqlError(113, "Missing end comment mark '*/'.");
                    if (s[i] == '/' && s[i + 1] == '*') { depth++; i += 2; }
                    else if (s[i] == '*' && s[i + 1] == '/') { depth--; i += 2; }
                    else i++;
                } while (depth > 0);
                sp = true;
                continue;
            }
            int st = i;
            K k;
            string v;
            if ((c == 'N' || c == 'n') && d == '\'') { i++; v = Quoted(s, ref i, '\''); k = K.Str; }
            else if (c == '\'') { v = Quoted(s, ref i, '\''); k = K.Str; }
            else if (c == '[') { v = Quoted(s, ref i, ']'); k = K.Id; }
            else if (c == '"' || c == '`') { v = Quoted(s, ref i, c); k = K.Id; }
            else if (c == '@')
            {
                i++;
                if (i < s.Length && s[i] == '@') i++;
                while (i < s.Length && IdChar(s[i])) i++;
                v = s[st..i]; k = K.Var;
            }
            else if (c == '0' && (d == 'x' || d == 'X'))
            {
                i += 2;
                while (i < s.Length && Uri.IsHexDigit(s[i])) i++;
                string hex = s[(st + 2)..i];
                v = "X'" + (hex.Length % 2 == 1 ? "0" : "") + hex + "'"; k = K.Raw;
            }
            else if (char.IsDigit(c) || (c == '.' && char.IsDigit(d)))
            {
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && i + 1 < s.Length && (char.IsDigit(s[i + 1]) || s[i + 1] is '+' or '-'))
                {
                    i += 2;
                    while (i < s.Length && char.IsDigit(s[i])) i++;
                }
                v = s[st..i]; k = K.Num;
            }
            else if (char.IsLetter(c) || c == '_' || c == '#')
            {
                while (i < s.Length && IdChar(s[i])) i++;
                v = s[st..i]; k = K.Word;
            }
            else
            {
                string two = s.Substring(i, Math.Min(2, s.Length - i));
                v = two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "+=" or "-=" or "*=" or "/=" or "||" or ":=" ? two : c.ToString();
                i += v.Length; k = K.Op;
                if (v == "!<") v = ">=";
                if (v == "!>") v = "<=";
            }
            r.Add(new Tok(k, v, sp));
            sp = false;
        }
        return r;
    }

    static bool IdChar(char c) => char.IsLetterOrDigit(c) || c is '_' or '#' or '$' or '@';

    static string Quoted(string s, ref int i, char close)
    {
        var sb = new StringBuilder();
        i++;
        while (true)
        {
            if (i >= s.Length) throw new SqlError(105, $"Unclosed quotation mark after the character string '{sb}'.");
            if (s[i] == close)
            {
                if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; }
                i++;
                return sb.ToString();
            }
            sb.Append(s[i++]);
        }
    }

    static readonly HashSet<string> Starters = new(IC)
    {
        "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "EXEC", "EXECUTE", "WITH", "USE", "BEGIN", "COMMIT",
        "ROLLBACK", "PRINT", "RETURN", "CREATE", "DROP", "ALTER", "TRUNCATE", "IF", "WHILE", "RAISERROR", "MERGE",
        "THROW", "SAVE", "OPEN", "CLOSE", "FETCH", "DEALLOCATE", "GRANT", "ELSE",
    };

    /// <summary>Splits a batch into statements: at ';' and where a statement keyword starts a new one.</summary>
    public static List<List<Tok>> Split(List<Tok> t)
    {
        var all = new List<List<Tok>>();
        var cur = new List<Tok>();
        int depth = 0, cases = 0;
        for (int i = 0; i < t.Count; i++)
        {
            var k = t[i];
            if (depth == 0 && k.IsOp(";")) { if (cur.Count > 0) all.Add(cur); cur = new(); continue; }
            if (depth == 0 && cases == 0 && k.Is("END"))
            {
                // the END of a BEGIN ... END block stands alone
                if (cur.Count > 0) all.Add(cur);
                all.Add(new List<Tok> { k });
                cur = new();
                continue;
            }
            if (depth == 0 && k.K == K.Word && cur.Count > 0 && Starters.Contains(k.V) && (cases == 0 || !k.Is("ELSE")) && StartsNew(cur, t, i))
            {
                all.Add(cur);
                cur = new();
            }
            if (k.Is("CASE")) cases++;
            else if (k.Is("END") && cases > 0) cases--;
            if (k.IsOp("(")) depth++;
            else if (k.IsOp(")") && depth > 0) depth--;
            cur.Add(k);
        }
        if (cur.Count > 0) all.Add(cur);
        return all;
    }

    static bool HasTop(List<Tok> cur, params string[] words)
    {
        int depth = 0;
        foreach (var k in cur)
        {
            if (k.IsOp("(")) depth++;
            else if (k.IsOp(")")) depth--;
            else if (depth == 0 && k.K == K.Word && words.Contains(k.V, IC)) return true;
        }
        return false;
    }

    static bool StartsNew(List<Tok> cur, List<Tok> t, int i)
    {
        string first = cur[0].V.ToUpperInvariant(), w = t[i].V.ToUpperInvariant();
        var prev = cur[^1];
        if (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || prev.Is("ON") || prev.Is("FOR")) return false;
        bool cteOpen = first == "WITH" && !HasTop(cur, "SELECT", "INSERT", "UPDATE", "DELETE");
        bool insertOpen = first == "INSERT" && !HasTop(cur, "SELECT", "VALUES", "EXEC", "EXECUTE");
        switch (w)
        {
            case "WITH":
                return i + 2 < t.Count && t[i + 1].IsName && (t[i + 2].Is("AS") || t[i + 2].IsOp("("));
            case "SELECT":
                return !(cteOpen || insertOpen || first is "CREATE" or "ALTER" && !HasTop(cur, "SELECT"));
            case "SET":
                return !(first == "UPDATE" && !HasTop(cur, "SET") || first is "ALTER" or "CREATE");
            case "IF":
                return !(first is "DROP" or "CREATE" or "ALTER");
            case "INSERT": case "UPDATE": case "DELETE":
                return !(cteOpen || first is "CREATE" or "ALTER");
            case "EXEC": case "EXECUTE":
                return !insertOpen;
            case "FETCH":
                return !(prev.Is("ROWS") || prev.Is("ROW"));
            default:
                return true;
        }
    }

    public static List<N> Tree(List<Tok> t)
    {
        int i = 0;
        return Level(t, ref i, null);
    }

    static List<N> Level(List<Tok> t, ref int i, string until)
    {
        var l = new List<N>();
        while (i < t.Count)
        {
            var k = t[i++];
            if (k.IsOp("(")) l.Add(new N(k, Level(t, ref i, ")")));
            else if (k.Is("CASE")) l.Add(new N(k, Level(t, ref i, "END")));
            else if (until == ")" && k.IsOp(")") || until == "END" && k.Is("END")) return l;
            else if (k.IsOp(")")) throw new SqlError(102, "Incorrect syntax near ')'.");
            else l.Add(new N(k));
        }
        if (until != null) throw new SqlError(102, $"Incorrect syntax: '{until}' expected.");
        return l;
    }

    public static string Render(List<N> l)
    {
        var sb = new StringBuilder();
        Render(l, sb);
        return sb.ToString();
    }

    static void Render(List<N> l, StringBuilder sb)
    {
        foreach (var n in l)
        {
            string text = n.Group ? "(" : n.Case ? "CASE " : n.T.Sql;
            if (sb.Length > 0 && sb[^1] != ' ' && (n.T.Sp || Glues(sb[^1]) && Glues(text[0]) || sb[^1] == '-' && text[0] == '-')) sb.Append(' ');
            sb.Append(text);
            if (n.Group) { Render(n.Kids, sb); sb.Append(')'); }
            else if (n.Case) { Render(n.Kids, sb); sb.Append(" END"); }
        }
    }

    /// <summary>Characters that would run two tokens into one.</summary>
    static bool Glues(char c) => char.IsLetterOrDigit(c) || c is '_' or '`' or '\'' or '@' or '#' or '$';

    /// <summary>Splits a list at top-level commas.</summary>
    public static List<List<N>> Args(List<N> l)
    {
        var r = new List<List<N>> { new() };
        foreach (var n in l) { if (n.IsOp(",")) r.Add(new()); else r[^1].Add(n); }
        if (r.Count == 1 && r[0].Count == 0) r.Clear();
        return r;
    }

    /// <summary>Splits flat tokens at commas outside parentheses.</summary>
    public static List<List<Tok>> SplitTop(List<Tok> t, int from)
    {
        var r = new List<List<Tok>> { new() };
        int depth = 0;
        for (int i = from; i < t.Count; i++)
        {
            if (t[i].IsOp("(")) depth++;
            else if (t[i].IsOp(")")) depth--;
            else if (depth == 0 && t[i].IsOp(",")) { r.Add(new()); continue; }
            r[^1].Add(t[i]);
        }
        if (r.Count == 1 && r[0].Count == 0) r.Clear();
        return r;
    }
}

/// <summary>Turns one T-SQL statement into MariaDB text.</summary>
sealed class Rewriter
{
    static readonly StringComparer IC = StringComparer.OrdinalIgnoreCase;

    /// <summary>Column names of a query's result (PIVOT needs its source's columns).</summary>
    public Func<string, List<string>> Columns;
    /// <summary>Variables declared with a character type: '+' with them concatenates.</summary>
    public readonly HashSet<string> StringVars = new(IC);
    /// <summary>The statement was SELECT @v = ...: it sets variables and returns no rows.</summary>
    public bool Assign;
    /// <summary>The statement's main keyword: SELECT, INSERT, UPDATE, DELETE, CREATE, ...</summary>
    public string Kind;
    string ctePrefix = "";

    static readonly HashSet<string> Hints = new(IC)
    {
        "NOLOCK", "READUNCOMMITTED", "UPDLOCK", "HOLDLOCK", "ROWLOCK", "PAGLOCK", "TABLOCK", "TABLOCKX", "READPAST",
        "XLOCK", "NOWAIT", "READCOMMITTED", "REPEATABLEREAD", "SERIALIZABLE",
    };

    // Words that never start an operand; the first group also never names a function.
    static readonly HashSet<string> NonFunc = new(IC)
    {
        "IN", "EXISTS", "VALUES", "AS", "ON", "AND", "OR", "NOT", "WHERE", "SELECT", "FROM", "JOIN", "THEN", "ELSE",
        "WHEN", "IS", "LIKE", "BETWEEN", "INTO", "OVER", "USING", "PIVOT", "WITH", "BY", "HAVING", "SET", "UNION", "ALL",
        "ANY", "SOME", "RETURN", "TOP", "LIMIT", "EXEC", "EXECUTE", "OFFSET", "FETCH", "INTERVAL", "SEPARATOR",
    };
    static readonly HashSet<string> Kw = new(NonFunc.Concat(new[]
    {
        "DISTINCT", "ORDER", "GROUP", "ASC", "DESC", "INNER", "LEFT", "RIGHT", "OUTER", "CROSS", "FULL", "END", "UPDATE",
        "DELETE", "INSERT", "DECLARE", "ESCAPE", "COLLATE", "FOR", "EXCEPT", "INTERSECT", "PARTITION", "ROWS", "ONLY",
    }), IC);
    static readonly HashSet<string> StrFns = new(IC)
    {
        "CONCAT", "CONCAT_WS", "REPLACE", "LTRIM", "RTRIM", "TRIM", "UPPER", "LOWER", "SUBSTRING", "SUBSTR", "LEFT",
        "RIGHT", "CHAR", "SPACE", "REPEAT", "DATE_FORMAT", "INSERT", "REVERSE", "UUID", "GROUP_CONCAT", "LPAD", "RPAD",
        "FORMAT", "MONTHNAME", "DAYNAME", "QUOTE", "DATABASE", "CURRENT_USER",
    };
    static readonly Dictionary<string, string> Renames = new(IC)
    {
        ["ISNULL"] = "IFNULL", ["DATALENGTH"] = "LENGTH", ["CHARINDEX"] = "LOCATE", ["IIF"] = "IF", ["REPLICATE"] = "REPEAT",
        ["STUFF"] = "INSERT", ["COUNT_BIG"] = "COUNT", ["UNICODE"] = "ORD", ["EOMONTH"] = "LAST_DAY", ["CEILING"] = "CEIL",
    };
    /// <summary>
    /// IDENT_CURRENT becomes LAST_INSERT_ID() and its table argument is dropped, so it gives this
    /// connection's last generated id. SQL Server instead returns the last identity value generated
    /// for the named table by any session.
    /// </summary>
    static readonly Dictionary<string, string> Templates = new(IC)
    {
        ["GETDATE"] = "NOW(3)", ["GETUTCDATE"] = "UTC_TIMESTAMP(3)", ["SYSDATETIME"] = "NOW(6)", ["SYSUTCDATETIME"] = "UTC_TIMESTAMP(6)",
        ["NEWID"] = "UUID()", ["SCOPE_IDENTITY"] = "LAST_INSERT_ID()", ["IDENT_CURRENT"] = "LAST_INSERT_ID()", ["DB_NAME"] = "DATABASE()",
        ["SUSER_SNAME"] = "CURRENT_USER()", ["SUSER_NAME"] = "CURRENT_USER()", ["USER_NAME"] = "CURRENT_USER()",
        ["LEN"] = "CHAR_LENGTH(RTRIM(@0))", ["SQUARE"] = "POW(@0, 2)", ["STRING_AGG"] = "GROUP_CONCAT(@0 SEPARATOR @1)",
    };
    static readonly Dictionary<int, string> Styles = new()
    {
        [1] = "%m/%d/%y", [101] = "%m/%d/%Y", [3] = "%d/%m/%y", [103] = "%d/%m/%Y", [10] = "%m-%d-%y", [110] = "%m-%d-%Y",
        [12] = "%y%m%d", [112] = "%Y%m%d", [23] = "%Y-%m-%d", [102] = "%Y.%m.%d", [104] = "%d.%m.%Y", [8] = "%H:%i:%s",
        [108] = "%H:%i:%s", [20] = "%Y-%m-%d %H:%i:%s", [120] = "%Y-%m-%d %H:%i:%s", [21] = "%Y-%m-%d %H:%i:%s.%f",
        [121] = "%Y-%m-%d %H:%i:%s.%f", [126] = "%Y-%m-%dT%H:%i:%s.%f",
    };

    public string Rewrite(List<Tok> toks)
    {
        Assign = false;
        var l = TSql.Tree(Flat(toks));
        Level(l, true);
        Statement(l);
        ctePrefix = l.Count > 0 && l[0].Is("WITH") ? TSql.Render(l.GetRange(0, Math.Max(0, l.FindIndex(IsBody)))) + " " : "";
        Pivot(l);
        return TSql.Render(l);
    }

    static bool IsBody(N n) => n.Is("SELECT") || n.Is("INSERT") || n.Is("UPDATE") || n.Is("DELETE");

    /// <summary>Dates written m/d/yyyy, as SQL Server reads them in us_english; MariaDB needs them ISO.</summary>
    static readonly System.Text.RegularExpressions.Regex UsDate =
        new(@"^\d{1,2}/\d{1,2}/\d{4}( \d{1,2}:\d{2}(:\d{2}(\.\d{1,7})?)?( ?[AaPp][Mm])?)?$");

    /// <summary>Reserved in MariaDB but not in T-SQL, so in T-SQL text they are names (e.g. the alias div).</summary>
    static readonly HashSet<string> MyReserved = new(IC)
    {
        "ACCESSIBLE", "ANALYZE", "CALL", "CHANGE", "CONDITION", "DATABASES", "DAY_HOUR", "DAY_MINUTE", "DAY_SECOND", "DELAYED",
        "DESCRIBE", "DETERMINISTIC", "DISTINCTROW", "DIV", "DUAL", "EACH", "ELSEIF", "ENCLOSED", "ESCAPED", "EXPLAIN", "FORCE",
        "HIGH_PRIORITY", "HOUR_MINUTE", "HOUR_SECOND", "IGNORE", "INFILE", "INOUT", "ITERATE", "KEYS", "LEADING", "LEAVE", "LIMIT",
        "LINEAR", "LINES", "LOCALTIME", "LOCK", "LONG", "LOOP", "LOW_PRIORITY", "MATCH", "MAXVALUE", "MINUTE_SECOND", "MOD",
        "MODIFIES", "OPTIMIZE", "OPTIONALLY", "OUTFILE", "PURGE", "RANGE", "READ", "READS", "RECURSIVE", "REGEXP", "RELEASE",
        "RENAME", "REPEAT", "REQUIRE", "RESIGNAL", "RETURNING", "RLIKE", "SCHEMAS", "SENSITIVE", "SEPARATOR", "SHOW", "SIGNAL",
        "SPATIAL", "SPECIFIC", "SQL", "SSL", "STARTING", "STRAIGHT_JOIN", "TERMINATED", "TRAILING", "UNDO", "UNLOCK", "UNSIGNED",
        "USAGE", "WINDOW", "XOR", "YEAR_MONTH", "ZEROFILL",
    };

    // ---- token passes: names, table hints, @@ functions, dates, names MariaDB reserves ----
    static List<Tok> Flat(List<Tok> src)
    {
        var t = src.Select(k => new Tok(k.K, k.V, k.Sp)).ToList();
        for (int i = 0; i < t.Count; i++)
        {
            var k = t[i];
            bool next(Func<Tok, bool> f, int o = 1) => i + o < t.Count && f(t[i + o]);
            if (k.IsName && k.V.Equals("dbo", StringComparison.OrdinalIgnoreCase) && next(x => x.IsOp(".")))
            {
                t.RemoveRange(i, 2);
                if (i < t.Count) t[i].Sp = k.Sp;
                i--;
                continue;
            }
            if (k.IsOp(".") && next(x => x.IsOp("."))) t.RemoveAt(i + 1);
            if (k.K == K.Str && UsDate.IsMatch(k.V) && DateTime.TryParse(k.V, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
                k.V = dt.ToString(dt.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (k.K == K.Word && (i > 0 && t[i - 1].IsOp(".") || MyReserved.Contains(k.V) && !next(x => x.IsOp("(") || x.Is("BETWEEN")))) k.K = K.Id;
            if (k.K == K.Var && k.V.StartsWith("@@"))
            {
                // @@ERROR always becomes the constant 0 in this stub. In SQL Server it holds the
                // error number raised by the previous statement.
                string rep = k.V.ToUpperInvariant() switch
                {
                    "@@IDENTITY" => "LAST_INSERT_ID()", "@@ROWCOUNT" => "ROW_COUNT()", "@@SPID" => "CONNECTION_ID()",
                    "@@ERROR" => "0", "@@TRANCOUNT" => "@@in_transaction", "@@SERVERNAME" => "@@hostname", _ => null,
                };
                if (rep != null) t[i] = new Tok(K.Raw, rep, k.Sp);
            }
            // Table hints such as NOLOCK, UPDLOCK or HOLDLOCK are removed here and have no effect.
            // SQL Server applies their locking and isolation behaviour to that table.
            if (k.IsOp("(") && next(x => x.K == K.Word && Hints.Contains(x.V)))
            {
                int j = i + 1;
                while (j < t.Count && (t[j].IsOp(",") || t[j].K == K.Word && Hints.Contains(t[j].V))) j++;
                if (j < t.Count && t[j].IsOp(")"))
                {
                    if (i > 0 && t[i - 1].Is("WITH")) { t.RemoveRange(i - 1, j - i + 2); i -= 2; }
                    else if (i > 0 && t[i - 1].IsName) { t.RemoveRange(i, j - i + 1); i--; }
                }
            }
        }
        return t;
    }

    // ---- helpers to build nodes ----
    static N W(string v, bool sp = true) => new(new Tok(K.Word, v, sp));
    static N O(string v, bool sp = false) => new(new Tok(K.Op, v, sp));
    static N Id(string v) => new(new Tok(K.Id, v));
    static N G(List<N> kids, bool sp = false) => new(new Tok(K.Op, "(", sp), kids);

    /// <summary>Builds nodes from MariaDB template text; @0, @1 ... are replaced by copies of the arguments.</summary>
    static List<N> T(string template, bool sp, params List<N>[] a)
    {
        var l = TSql.Tree(TSql.Lex(template));
        Subst(l, a);
        if (l.Count > 0) l[0].T.Sp = sp;
        return l;
    }

    static void Subst(List<N> l, List<N>[] a)
    {
        for (int i = 0; i < l.Count; i++)
        {
            if (l[i].Kids != null) { Subst(l[i].Kids, a); continue; }
            if (l[i].T.K != K.Var || l[i].T.V.Length < 2 || !char.IsDigit(l[i].T.V[1])) continue;
            var rep = a[int.Parse(l[i].T.V[1..])].Select(n => n.Clone()).ToList();
            if (rep.Count > 0) rep[0].T.Sp = l[i].T.Sp;
            l.RemoveAt(i);
            l.InsertRange(i, rep);
            i += rep.Count - 1;
        }
    }

    // ---- one level of the tree (children first) ----
    void Level(List<N> l, bool top)
    {
        foreach (var n in l) if (n.Kids != null) Level(n.Kids, false);
        Functions(l);
        Top(l);
        SelectItems(l, top);
        Offset(l);
        Concat(l);
    }

    void Functions(List<N> l)
    {
        for (int i = 0; i < l.Count; i++)
        {
            var n = l[i];
            if (n.Kids != null || n.T.K != K.Word || i + 1 >= l.Count || !l[i + 1].Group) continue;
            if (i > 0 && l[i - 1].IsOp(".")) continue;
            string f = n.T.V.ToUpperInvariant();
            var args = TSql.Args(l[i + 1].Kids);
            List<N> rep = null;
            if (Renames.TryGetValue(f, out var to)) n.T = new Tok(K.Word, to, n.T.Sp);
            else if (Templates.TryGetValue(f, out var tpl)) rep = T(tpl, n.T.Sp, args.ToArray());
            else if (f is "CAST" or "TRY_CAST")
            {
                var kids = l[i + 1].Kids;
                int a = kids.FindLastIndex(x => x.Is("AS"));
                if (a < 1) throw new SqlError(102, "Incorrect syntax near 'CAST'.");
                rep = CastTo(kids.GetRange(0, a), kids.GetRange(a + 1, kids.Count - a - 1), n.T.Sp);
            }
            else if (f is "CONVERT" or "TRY_CONVERT" && args.Count >= 2) rep = Convert(args, n.T.Sp);
            else if (f == "DATEADD" && args.Count == 3)
            {
                string u = Unit(args[0]);
                rep = u == "MILLISECOND"
                    ? T("DATE_ADD(@1, INTERVAL (@0) * 1000 MICROSECOND)", n.T.Sp, args[2], args[1])
                    : T($"DATE_ADD(@1, INTERVAL (@0) {u})", n.T.Sp, args[1], args[2]);
            }
            else if (f == "DATEDIFF" && args.Count == 3) rep = DateDiff(Unit(args[0]), args[1], args[2], n.T.Sp);
            else if (f == "DATEPART" && args.Count == 2)
            {
                string p = args[0].Count == 1 ? args[0][0].T.V.ToLowerInvariant() : "";
                rep = p is "dw" or "weekday" ? T("DAYOFWEEK(@0)", n.T.Sp, args[1])
                    : p is "dy" or "y" or "dayofyear" ? T("DAYOFYEAR(@0)", n.T.Sp, args[1])
                    : T($"EXTRACT({Unit(args[0])} FROM @0)", n.T.Sp, args[1]);
            }
            else if (f == "DATENAME" && args.Count == 2)
            {
                string p = args[0].Count == 1 ? args[0][0].T.V.ToLowerInvariant() : "";
                rep = T(p is "mm" or "m" or "month" ? "MONTHNAME(@0)" : p is "dw" or "weekday" ? "DAYNAME(@0)" : $"CAST(EXTRACT({Unit(args[0])} FROM @0) AS CHAR)", n.T.Sp, args[1]);
            }
            if (rep == null) continue;
            l.RemoveRange(i, 2);
            l.InsertRange(i, rep);
            i += rep.Count - 1;
        }
    }

    static string Unit(List<N> a) => (a.Count == 1 ? a[0].T.V.ToLowerInvariant() : "") switch
    {
        "yy" or "yyyy" or "year" => "YEAR",
        "qq" or "q" or "quarter" => "QUARTER",
        "mm" or "m" or "month" => "MONTH",
        "dy" or "y" or "dayofyear" or "dd" or "d" or "day" or "dw" or "w" or "weekday" => "DAY",
        "wk" or "ww" or "week" => "WEEK",
        "hh" or "hour" => "HOUR",
        "mi" or "n" or "minute" => "MINUTE",
        "ss" or "s" or "second" => "SECOND",
        "ms" or "millisecond" => "MILLISECOND",
        "mcs" or "microsecond" => "MICROSECOND",
        var s => throw new SqlError(155, $"'{s}' is not a recognized datepart option."),
    };

    /// <summary>T-SQL DATEDIFF counts boundaries crossed; these forms do the same.</summary>
    static List<N> DateDiff(string u, List<N> a, List<N> b, bool sp) => u switch
    {
        "DAY" => T("DATEDIFF(@1, @0)", sp, a, b),
        "YEAR" => T("(YEAR(@1) - YEAR(@0))", sp, a, b),
        "QUARTER" => T("((YEAR(@1) - YEAR(@0)) * 4 + QUARTER(@1) - QUARTER(@0))", sp, a, b),
        "MONTH" => T("((YEAR(@1) - YEAR(@0)) * 12 + MONTH(@1) - MONTH(@0))", sp, a, b),
        "WEEK" => T("FLOOR((DATEDIFF(@1, @0) + DAYOFWEEK(@0) - 1) / 7)", sp, a, b),
        "HOUR" => T("TIMESTAMPDIFF(HOUR, DATE_FORMAT(@0, '%Y-%m-%d %H:00:00'), DATE_FORMAT(@1, '%Y-%m-%d %H:00:00'))", sp, a, b),
        "MINUTE" => T("TIMESTAMPDIFF(MINUTE, DATE_FORMAT(@0, '%Y-%m-%d %H:%i:00'), DATE_FORMAT(@1, '%Y-%m-%d %H:%i:00'))", sp, a, b),
        "SECOND" => T("TIMESTAMPDIFF(SECOND, DATE_FORMAT(@0, '%Y-%m-%d %H:%i:%s'), DATE_FORMAT(@1, '%Y-%m-%d %H:%i:%s'))", sp, a, b),
        "MILLISECOND" => T("(TIMESTAMPDIFF(MICROSECOND, @0, @1) DIV 1000)", sp, a, b),
        _ => T($"TIMESTAMPDIFF({u}, @0, @1)", sp, a, b),
    };

    /// <summary>Maps a T-SQL type to a CAST target; kind: i(nt) b(it) n(umeric) f(loat) s(tring) d(ate) x(binary).</summary>
    static (string sql, char kind) MapType(List<N> t)
    {
        if (t.Count == 0 || !t[0].IsName) throw new SqlError(102, "Incorrect syntax: a type name was expected.");
        var args = t.Count > 1 && t[1].Group ? TSql.Args(t[1].Kids).Select(a => TSql.Render(a).Trim()).ToList() : new List<string>();
        // A character type cast without a numeric length becomes CHAR with no length, so nothing
        // is cut. SQL Server cuts a CAST or CONVERT to varchar or nvarchar without a length at 30
        // characters.
        string len = args.Count > 0 && int.TryParse(args[0], out _) ? $"({args[0]})" : "";
        // DATETIMEOFFSET maps to DATETIME(6), which drops the time-zone offset that SQL Server
        // keeps with the value.
        return t[0].T.V.ToUpperInvariant() switch
        {
            "INT" or "INTEGER" or "BIGINT" or "SMALLINT" or "TINYINT" => ("SIGNED", 'i'),
            "BIT" => ("", 'b'),
            "DECIMAL" or "NUMERIC" or "DEC" => ($"DECIMAL({(args.Count > 0 ? string.Join(",", args) : "18,0")})", 'n'),
            "MONEY" => ("DECIMAL(19,4)", 'n'),
            "SMALLMONEY" => ("DECIMAL(10,4)", 'n'),
            "FLOAT" or "REAL" => ("DOUBLE", 'f'),
            "VARCHAR" or "NVARCHAR" or "CHAR" or "NCHAR" or "TEXT" or "NTEXT" or "SYSNAME" or "XML" => ("CHAR" + len, 's'),
            "DATETIME" or "SMALLDATETIME" => ("DATETIME(3)", 'd'),
            "DATETIME2" or "DATETIMEOFFSET" => ("DATETIME(6)", 'd'),
            "DATE" => ("DATE", 'd'),
            "TIME" => ("TIME", 'd'),
            "UNIQUEIDENTIFIER" => ("CHAR(36)", 's'),
            "VARBINARY" or "BINARY" or "IMAGE" or "ROWVERSION" or "TIMESTAMP" => ("BINARY", 'x'),
            var s => throw new SqlError(243, $"Type {s} is not a defined system type."),
        };
    }

    static List<N> CastTo(List<N> expr, List<N> type, bool sp)
    {
        var (m, kind) = MapType(type);
        return kind switch
        {
            'b' => T("(@0 <> 0)", sp, expr),
            'i' => T("CAST(TRUNCATE(@0, 0) AS SIGNED)", sp, expr),
            _ => T($"CAST(@0 AS {m})", sp, expr),
        };
    }

    static List<N> Convert(List<List<N>> args, bool sp)
    {
        var (_, kind) = MapType(args[0]);
        if (args.Count > 2 && int.TryParse(TSql.Render(args[2]).Trim(), out int style) && Styles.TryGetValue(style, out var fmt))
        {
            var f = new List<N> { new(new Tok(K.Str, fmt)) };
            if (kind == 's') return T("DATE_FORMAT(@0, @1)", sp, args[1], f);
            if (kind == 'd') return T("STR_TO_DATE(@0, @1)", sp, args[1], f);
        }
        return CastTo(args[1], args[0], sp);
    }

    /// <summary>SELECT TOP n ... becomes ... LIMIT n at the end of that SELECT.</summary>
    static void Top(List<N> l)
    {
        for (int i = 0; i < l.Count; i++)
        {
            if (!(l[i].Is("SELECT") || l[i].Is("UPDATE") || l[i].Is("DELETE"))) continue;
            int j = i + 1;
            if (j < l.Count && (l[j].Is("DISTINCT") || l[j].Is("ALL"))) j++;
            if (j + 1 >= l.Count || !l[j].Is("TOP")) continue;
            var n = l[j + 1];
            int cnt = 2;
            // TOP n PERCENT throws error 50000 in this stub. SQL Server returns that percentage of
            // the result rows.
            if (j + 2 < l.Count && l[j + 2].Is("PERCENT")) throw new SqlError(50000, "TOP ... PERCENT is not supported.");
            // WITH TIES is removed, so LIMIT n stops at exactly n rows. SQL Server also returns
            // any further rows that tie with the last row on the ORDER BY values.
            if (j + 3 < l.Count && l[j + 2].Is("WITH") && l[j + 3].Is("TIES")) cnt = 4;
            l.RemoveRange(j, cnt);
            int end = l.FindIndex(i + 1, x => x.Is("UNION") || x.Is("EXCEPT") || x.Is("INTERSECT") || x.Is("FOR") || x.Is("OPTION"));
            if (end < 0) end = l.Count;
            var lim = n.Group ? n.Kids : new List<N> { n };
            l.InsertRange(end, T("LIMIT @0", true, lim));
        }
    }

    static readonly string[] ListEnd = { "FROM", "INTO", "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "EXCEPT", "INTERSECT", "LIMIT", "FOR", "OPTION" };

    /// <summary>Select items "alias = expr" become "expr AS alias"; "@v = expr" becomes "@v := expr".</summary>
    void SelectItems(List<N> l, bool top)
    {
        for (int i = 0; i < l.Count; i++)
        {
            if (!l[i].Is("SELECT")) continue;
            int s = i + 1;
            if (s < l.Count && (l[s].Is("DISTINCT") || l[s].Is("ALL"))) s++;
            int e = s;
            while (e < l.Count && !(l[e].Kids == null && l[e].T.K == K.Word && ListEnd.Contains(l[e].T.V, IC))) e++;
            var starts = new List<int> { s };
            for (int k = s; k < e; k++) if (l[k].IsOp(",")) starts.Add(k + 1);
            for (int x = starts.Count - 1; x >= 0; x--)
            {
                int a = starts[x], b = x + 1 < starts.Count ? starts[x + 1] - 1 : e;
                if (b - a < 3 || !l[a + 1].IsOp("=") || l[a].Kids != null) continue;
                if (l[a].T.K == K.Var) { l[a + 1] = O(":=", true); if (top) Assign = true; continue; }
                if (!(l[a].IsName || l[a].T.K == K.Str)) continue;
                var alias = l[a];
                var expr = l.GetRange(a + 2, b - a - 2);
                expr[0].T.Sp = alias.T.Sp;
                l.RemoveRange(a, b - a);
                l.InsertRange(a, expr.Concat(new[] { W("AS"), Id(alias.T.V) }));
            }
        }
    }

    /// <summary>OFFSET n ROWS FETCH NEXT m ROWS ONLY becomes LIMIT m OFFSET n.</summary>
    static void Offset(List<N> l)
    {
        int o = l.FindIndex(x => x.Is("OFFSET"));
        if (o < 0 || o + 2 >= l.Count || !(l[o + 2].Is("ROWS") || l[o + 2].Is("ROW"))) return;
        var skip = new List<N> { l[o + 1] };
        int end = o + 3;
        List<N> take = new() { new N(new Tok(K.Num, "18446744073709551615")) };
        if (end + 4 < l.Count && l[end].Is("FETCH"))
        {
            take = new() { l[end + 2] };
            end += 5;
        }
        l.RemoveRange(o, Math.Min(end, l.Count) - o);
        l.InsertRange(o, T("LIMIT @0 OFFSET @1", true, take, skip));
    }

    // ---- '+' between strings becomes CONCAT ----
    int Atom(List<N> l, int i)
    {
        if (i >= l.Count) return -1;
        var n = l[i];
        if (n.IsOp("-") || n.IsOp("+") || n.IsOp("~")) return Atom(l, i + 1);
        int k = i + 1;
        if (n.Kids == null)
        {
            if (n.T.K == K.Op) return -1;
            if (n.T.K == K.Word)
            {
                bool call = k < l.Count && l[k].Group;
                if (call ? NonFunc.Contains(n.T.V) : Kw.Contains(n.T.V)) return -1;
                if (call) k++;
            }
        }
        while (k + 1 < l.Count && l[k].IsOp(".") && (l[k + 1].IsName || l[k + 1].IsOp("*")))
        {
            k += 2;
            if (k < l.Count && l[k].Group) k++;
        }
        if (k < l.Count && (l[k].IsOp("*") || l[k].IsOp("/") || l[k].IsOp("%")))
        {
            int e = Atom(l, k + 1);
            if (e > 0) return e;
        }
        return k;
    }

    bool Stringy(List<N> l, int a, int e)
    {
        while (a < e && (l[a].IsOp("-") || l[a].IsOp("+"))) a++;
        if (a >= e) return false;
        var n = l[a];
        if (e - a == 1)
        {
            if (n.Case)
            {
                var c = n.Kids;
                for (int i = 0; i < c.Count; i++)
                {
                    if (!(c[i].Is("THEN") || c[i].Is("ELSE"))) continue;
                    int end = c.FindIndex(i + 1, x => x.Is("WHEN") || x.Is("ELSE"));
                    if (Stringy(c, i + 1, end < 0 ? c.Count : end)) return true;
                }
                return false;
            }
            if (n.Group) return Stringy(n.Kids, 0, n.Kids.Count);
            return n.T.K == K.Str || n.T.K == K.Var && StringVars.Contains(n.T.V);
        }
        if (e - a == 2 && n.Kids == null && n.T.K == K.Word && l[a + 1].Group)
        {
            var kids = l[a + 1].Kids;
            string f = n.T.V.ToUpperInvariant();
            if (StrFns.Contains(f)) return true;
            if (f == "CAST")
            {
                int i = kids.FindLastIndex(x => x.Is("AS"));
                return i >= 0 && i + 1 < kids.Count && kids[i + 1].Is("CHAR");
            }
            if (f is "IFNULL" or "COALESCE" or "IF" or "NULLIF") return TSql.Args(kids).Any(x => Stringy(x, 0, x.Count));
        }
        return false;
    }

    void Concat(List<N> l)
    {
        for (int i = 0; i < l.Count; i++)
        {
            int j = Atom(l, i);
            if (j < 0) continue;
            var ops = new List<(int a, int e)> { (i, j) };
            bool minus = false;
            while (j < l.Count && (l[j].IsOp("+") || l[j].IsOp("-")))
            {
                int k = Atom(l, j + 1);
                if (k < 0) break;
                minus |= l[j].IsOp("-");
                ops.Add((j + 1, k));
                j = k;
            }
            if (ops.Count > 1 && !minus && ops.Any(o => Stringy(l, o.a, o.e)))
            {
                var args = ops.Select(o => l.GetRange(o.a, o.e - o.a)).ToList();
                bool sp = l[i].T.Sp;
                foreach (var a in args) a[0].T.Sp = true;
                args[0][0].T.Sp = false;
                var inner = new List<N>();
                foreach (var a in args) { if (inner.Count > 0) inner.Add(O(",")); inner.AddRange(a); }
                l.RemoveRange(i, j - i);
                l.InsertRange(i, new[] { W("CONCAT", sp), G(inner) });
                i++;
            }
            else i = j - 1;
        }
    }

    // ---- statement-level forms ----
    void Statement(List<N> l)
    {
        if (l.Count == 0) { Kind = ""; return; }
        var body = l[0].Is("WITH") ? l.Find(IsBody) : l[0];
        Kind = body?.Kids == null ? body?.T.V.ToUpperInvariant() ?? "" : "";
        if (l[0].Is("WITH") && l.Count > 1 && !l[1].Is("RECURSIVE")) l.Insert(1, W("RECURSIVE"));
        if (Kind is "CREATE" or "ALTER") Ddl(l);
        if (l.Count > 2 && l[0].Is("CREATE") && l[1].Is("TABLE") && l[2].T.V.StartsWith('#')) l.Insert(1, W("TEMPORARY"));
        if (l[0].Is("UPDATE")) UpdateFrom(l);
        int output = l[0].Is("INSERT") || l[0].Is("DELETE") ? l.FindIndex(x => x.Is("OUTPUT")) : -1;
        if (output > 0)
        {
            // OUTPUT INSERTED.x / DELETED.x becomes MariaDB's RETURNING x at the end
            int end = l.FindIndex(output, x => x.Is("VALUES") || x.Is("SELECT") || x.Is("DEFAULT") || x.Is("WHERE") || x.Is("FROM"));
            if (end < 0) end = l.Count;
            var items = l.GetRange(output + 1, end - output - 1);
            // OUTPUT ... INTO throws here. SQL Server writes the output rows into the named table
            // or table variable.
            if (items.Any(x => x.Is("INTO"))) throw new SqlError(50000, "OUTPUT ... INTO is not supported by this server.");
            l.RemoveRange(output, end - output);
            l.Add(W("RETURNING"));
            for (int i = 0; i < items.Count; i++)
                if (items[i].Is("INSERTED") || items[i].Is("DELETED")) i++; else l.Add(items[i]);
        }
        if (l[0].Is("DELETE"))
        {
            int f2 = l.FindIndex(2, x => x.Is("FROM"));
            if (l.Count > 1 && l[1].Is("FROM") && f2 > 0) l.RemoveAt(1);
            else if (!(l.Count > 1 && l[1].Is("FROM")) && f2 < 0) l.Insert(1, W("FROM"));
        }
        if (l[0].Is("SELECT"))
        {
            int into = l.FindIndex(x => x.Is("INTO")), from = l.FindIndex(x => x.Is("FROM"));
            if (into > 0 && into + 1 < l.Count && (from < 0 || into < from))
            {
                var name = l[into + 1];
                l.RemoveRange(into, 2);
                var head = new List<N> { W("CREATE", false) };
                if (name.T.V.StartsWith('#')) head.Add(W("TEMPORARY"));
                head.AddRange(new[] { W("TABLE"), name, W("AS") });
                l[0].T.Sp = true;
                l.InsertRange(0, head);
                Kind = "CREATE";
            }
        }
    }

    /// <summary>T-SQL column types and options in CREATE/ALTER TABLE.</summary>
    static void Ddl(List<N> l)
    {
        for (int i = 0; i < l.Count; i++)
        {
            var n = l[i];
            if (n.Kids != null) { Ddl(n.Kids); continue; }
            if (n.T.K != K.Word) continue;
            bool g = i + 1 < l.Count && l[i + 1].Group;
            string arg = g ? TSql.Render(l[i + 1].Kids).Trim().ToUpperInvariant() : "", u = n.T.V.ToUpperInvariant();
            string rep = u switch
            {
                "IDENTITY" => "AUTO_INCREMENT", "MONEY" => "DECIMAL(19,4)", "SMALLMONEY" => "DECIMAL(10,4)", "BIT" => "TINYINT(1)",
                "UNIQUEIDENTIFIER" => "CHAR(36)", "NTEXT" or "TEXT" => "LONGTEXT", "IMAGE" => "LONGBLOB", "DATETIME2" => "DATETIME(6)",
                "SMALLDATETIME" => "DATETIME", "DATETIME" when !g => "DATETIME(3)", "REAL" => "FLOAT", "FLOAT" when !g => "DOUBLE",
                "NVARCHAR" or "VARCHAR" when arg == "MAX" => "LONGTEXT", "VARBINARY" when arg == "MAX" => "LONGBLOB",
                "CLUSTERED" or "NONCLUSTERED" => "", _ => null,
            };
            if (rep == null) continue;
            if (g && (u == "IDENTITY" || arg == "MAX")) l.RemoveAt(i + 1);
            // CLUSTERED and NONCLUSTERED are dropped, so the choice they make in SQL Server is
            // lost: whether the index stores the table's rows in key order.
            if (rep == "") l.RemoveAt(i--); else l[i] = new N(new Tok(K.Raw, rep, n.T.Sp));
        }
    }

    /// <summary>UPDATE a SET ... FROM T a JOIN ... WHERE ... becomes UPDATE T a JOIN ... SET a.... WHERE ...</summary>
    static void UpdateFrom(List<N> l)
    {
        int s = l.FindIndex(x => x.Is("SET"));
        int f = s < 0 ? -1 : l.FindIndex(s, x => x.Is("FROM"));
        if (f < 0) return;
        int w = l.FindIndex(f, x => x.Is("WHERE"));
        if (w < 0) w = l.Count;
        var target = l.GetRange(1, s - 1);
        var from = l.GetRange(f + 1, w - f - 1);
        var sets = l.GetRange(s + 1, f - s - 1);
        var rest = l.GetRange(w, l.Count - w);
        if (target.Count == 0 || from.Count == 0) throw new SqlError(102, "Incorrect syntax near 'UPDATE'.");
        string name = target[^1].T.V, qual = name;
        int k = from.FindIndex(x => x.IsName && x.T.V.Equals(name, StringComparison.OrdinalIgnoreCase));
        if (k < 0) from.InsertRange(0, target.Select(x => x.Clone()).Concat(new[] { W("CROSS"), W("JOIN") }));
        else
        {
            int a = k + 1 < from.Count && from[k + 1].Is("AS") ? k + 2 : k + 1;
            if (a < from.Count && from[a].IsName && !Kw.Contains(from[a].T.V)) qual = from[a].T.V;
        }
        for (int i = 0; i < sets.Count; i++)
        {
            bool itemStart = i == 0 || sets[i - 1].IsOp(",");
            if (itemStart && sets[i].IsName && i + 1 < sets.Count && sets[i + 1].IsOp("="))
            {
                sets.InsertRange(i, new[] { Id(qual), O(".") });
                sets[i + 2].T.Sp = false;
                i += 2;
            }
        }
        from[0].T.Sp = true;
        l.Clear();
        l.Add(W("UPDATE", false));
        l.AddRange(from);
        l.Add(W("SET"));
        l.AddRange(sets);
        l.AddRange(rest);
    }

    /// <summary>PIVOT (agg(v) FOR k IN ([a], [b])) AS p becomes a grouped conditional aggregation.</summary>
    void Pivot(List<N> l)
    {
        foreach (var n in l) if (n.Kids != null) Pivot(n.Kids);
        int p = l.FindIndex(x => x.Is("PIVOT"));
        if (p < 0) return;
        int f = l.FindLastIndex(p, x => x.Is("FROM"));
        var k = p + 1 < l.Count && l[p + 1].Group ? l[p + 1].Kids : null;
        int forI = k?.FindIndex(x => x.Is("FOR")) ?? -1, inI = k?.FindIndex(x => x.Is("IN")) ?? -1;
        int ae = p + 2 < l.Count && l[p + 2].Is("AS") ? p + 3 : p + 2;
        if (f < 0 || forI != 2 || !k[1].Group || inI < forI + 2 || inI + 1 >= k.Count || !k[inI + 1].Group || ae >= l.Count || !l[ae].IsName)
            throw new SqlError(102, "Incorrect syntax near 'PIVOT'.");
        var src = l.GetRange(f + 1, p - f - 1);
        var agg = k[0].T.V;
        var val = k[1].Kids;
        var key = k.GetRange(forI + 1, inI - forI - 1);
        var cols = TSql.Args(k[inI + 1].Kids).Select(a => a[0].T.V).ToList();
        var used = new HashSet<string>(val.Where(x => x.IsName).Select(x => x.T.V), IC) { key[^1].T.V };
        var groupCols = Columns(ctePrefix + "SELECT * FROM " + TSql.Render(src) + " LIMIT 0").Where(c => !used.Contains(c)).ToList();
        var inner = new List<N> { W("SELECT", false) };
        foreach (var g in groupCols) { inner.Add(Id(g)); inner.Add(O(",")); }
        foreach (var c in cols)
        {
            var when = new List<N> { W("WHEN", false) };
            when.AddRange(key.Select(x => x.Clone()));
            when.Add(O("=", true));
            when.Add(new N(new Tok(K.Str, c)));
            when.Add(W("THEN"));
            when.AddRange(val.Select(x => x.Clone()));
            inner.AddRange(new[] { W(agg), G(new List<N> { new(new Tok(K.Word, "CASE", false), when) }), W("AS"), Id(c), O(",") });
        }
        inner.RemoveAt(inner.Count - 1);
        inner.Add(W("FROM"));
        inner.AddRange(src);
        if (groupCols.Count > 0)
        {
            inner.AddRange(new[] { W("GROUP"), W("BY") });
            inner.AddRange(groupCols.SelectMany((g, i) => i == 0 ? new[] { Id(g) } : new[] { O(","), Id(g) }));
        }
        var alias = l[ae];
        l.RemoveRange(f + 1, ae - f);
        l.InsertRange(f + 1, new[] { G(inner, true), W("AS"), alias });
    }
}
