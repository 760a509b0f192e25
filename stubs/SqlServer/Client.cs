// One client connection: the login, then SQL batches, RPCs and transaction requests, each handed
// to this connection's own MariaDB connection.
using System.Data.Common;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

namespace SqlServer;

/// <summary>An RPC parameter as the client sent it.</summary>
sealed class Param { public string Name; public bool Output; public TdsType Type; public object Value; }

/// <summary>A procedure argument: its name if given, its MariaDB value text, and where its output goes.</summary>
sealed class CallArg { public string Name, Sql; public bool Output; public Param Rpc; public int Ordinal; }

sealed class Result { public List<string> Names; public List<TdsType> Types; public List<object[]> Rows; }

sealed class Client
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    readonly TcpClient client;
    readonly NetworkStream net;
    readonly int mysqlPort;
    readonly TdsWriter o = new();
    readonly Rewriter rw = new();
    readonly Dictionary<int, string> prepared = new();
    MySqlConnection db;
    int packetSize = 4096, nextHandle = 1;
    string initialDb = "", currentDb = "", lastSql;
    bool fmtOnly, noCount, inProc, inTx, returned;
    long txDesc, nextTx = 1;

    public Client(TcpClient c, int port)
    {
        client = c;
        net = c.GetStream();
        mysqlPort = port;
        rw.Columns = sql => { lastSql = sql; using var c = new MySqlCommand(sql, db); using var r = c.ExecuteReader(); return Buffer(r).Names; };
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, status, msg) = Read();
                if (type < 0) break;
                try { Handle(type, status, msg); }
                catch (SqlError e) { Error(e.Number, e.Message, e.Class); Done(0xFD, 0x02, 0, 0); }
                catch (MySqlException e) { MyError(e); Done(0xFD, 0x02, 0, 0); }
                catch (Exception e) when (e is not IOException)
                {
                    Console.Error.WriteLine(e);
                    Error(50000, $"{e.GetType().Name}: {e.Message} [statement: {lastSql}]");
                    Done(0xFD, 0x02, 0, 0);
                }
                Send();
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally
        {
            db?.Dispose();
            client.Dispose();
        }
    }

    // ---- packets ----
    (int type, int status, byte[] msg) Read()
    {
        var ms = new MemoryStream();
        int type = -1, status = 0;
        var h = new byte[8];
        while (true)
        {
            if (!ReadExact(h)) return (-1, 0, null);
            int len = h[2] << 8 | h[3];
            if (type < 0) { type = h[0]; status = h[1]; }
            var body = new byte[Math.Max(0, len - 8)];
            if (!ReadExact(body)) return (-1, 0, null);
            ms.Write(body);
            if ((h[1] & 0x01) != 0) return (type, status, ms.ToArray());
        }
    }

    bool ReadExact(byte[] b)
    {
        for (int n = 0; n < b.Length;)
        {
            int r = net.Read(b, n, b.Length - n);
            if (r <= 0) return false;
            n += r;
        }
        return true;
    }

    void Send()
    {
        var data = o.ToArray();
        o.Clear();
        int max = packetSize - 8, off = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(max, data.Length - off);
            bool last = off + n >= data.Length;
            var pk = new byte[n + 8];
            pk[0] = 4; pk[1] = (byte)(last ? 1 : 0); pk[2] = (byte)((n + 8) >> 8); pk[3] = (byte)(n + 8); pk[5] = 0x33; pk[6] = id++;
            Array.Copy(data, off, pk, 8, n);
            net.Write(pk);
            off += n;
        } while (off < data.Length);
    }

    void Handle(int type, int status, byte[] msg)
    {
        if (type is not (0x12 or 0x10) && db == null) throw new SqlError(18456, "Login required.", 14);
        if ((status & 0x08) != 0 && db != null) Reset();
        switch (type)
        {
            case 0x12: Prelogin(); break;
            case 0x10: Login(msg); break;
            case 0x01:
                {
                    var r = new TdsReader(msg);
                    r.Pos = (int)r.U32();
                    inProc = false;
                    bool ok = RunBatch(r.Utf16(r.Left / 2));
                    Done(0xFD, ok ? 0 : 0x02, 0, 0);
                    break;
                }
            case 0x03: Rpc(msg); break;
            case 0x0E: Tm(msg); break;
            case 0x06: Done(0xFD, 0x20, 0, 0); break;
            default: throw new SqlError(4002, $"Request type 0x{type:X2} is not supported.");
        }
    }

    void Reset()
    {
        if (inTx) Exec("ROLLBACK");
        inTx = false;
        if (!currentDb.Equals(initialDb, StringComparison.OrdinalIgnoreCase) && initialDb != "") Exec("USE " + Tok.Quote(initialDb.ToLowerInvariant()));
        currentDb = initialDb;
        fmtOnly = noCount = false;
        prepared.Clear();
    }

    // ---- tokens ----
    void Done(int token, int status, int curCmd, long count) { o.U8(token); o.U16(status); o.U16(curCmd); o.I64(count); }

    /// <summary>DONE (or DONEINPROC inside an RPC) after a statement, more tokens to follow.</summary>
    void DoneMore(int curCmd, long count, bool withCount = true) =>
        Done(inProc ? 0xFF : 0xFD, 0x01 | (withCount ? 0x10 : 0), curCmd, withCount ? count : 0);

    void Error(int number, string msg, int cls = 16) =>
        o.Token(0xAA, w => { w.I32(number); w.U8(1); w.U8(cls); w.UsVarChar(msg); w.BVarChar("SqlServer"); w.BVarChar(""); w.I32(1); });

    void MyError(MySqlException e)
    {
        int number = e.Number switch
        {
            1062 => 2627, 1146 => 208, 1054 => 207, 1064 => 102, 1451 or 1452 => 547, 1048 => 515, 1305 => 2812,
            1213 => 1205, 1205 => 1222, 1049 => 911, 1406 => 8152, 1366 or 1292 => 245, _ => 50000,
        };
        string sql = lastSql == null ? "" : lastSql.Length > 2000 ? lastSql[..2000] + " ..." : lastSql;
        Console.Error.WriteLine($"MariaDB error {e.Number}: {e.Message}\n  in: {sql}");
        Error(number, $"{e.Message} [MariaDB {e.Number}; statement: {sql}]");
    }

    void EnvChange(int type, string nv, string ov) => o.Token(0xE3, w => { w.U8(type); w.BVarChar(nv); w.BVarChar(ov); });
    void EnvBytes(int type, byte[] nv, byte[] ov) => o.Token(0xE3, w => { w.U8(type); w.U8(nv.Length); w.Bytes(nv); w.U8(ov.Length); w.Bytes(ov); });

    // ---- login ----
    void Prelogin()
    {
        var opts = new (int tok, byte[] data)[]
        {
            (0, new byte[] { 16, 0, 0x10, 0x7A, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, new byte[4]), (4, new byte[] { 0 }),
        };
        int off = opts.Length * 5 + 1;
        foreach (var (tok, data) in opts)
        {
            o.U8(tok); o.U8(off >> 8); o.U8(off); o.U8(data.Length >> 8); o.U8(data.Length);
            off += data.Length;
        }
        o.U8(0xFF);
        foreach (var (_, data) in opts) o.Bytes(data);
    }

    void Login(byte[] m)
    {
        var r = new TdsReader(m);
        int requested = new TdsReader(m, 8).I32();
        string Field(int at) { var f = new TdsReader(m, at); int off = f.U16(), len = f.U16(); return r.At(off, len); }
        string user = Field(40), database = Field(68);
        var pf = new TdsReader(m, 44);
        int poff = pf.U16(), plen = pf.U16();
        var pw = new byte[plen * 2];
        for (int i = 0; i < pw.Length; i++)
        {
            int b = m[poff + i] ^ 0xA5;
            pw[i] = (byte)((b << 4 | b >> 4) & 0xFF);
        }
        var csb = new MySqlConnectionStringBuilder
        {
            Server = "127.0.0.1", Port = (uint)mysqlPort, UserID = user, Password = Encoding.Unicode.GetString(pw),
            Database = database.ToLowerInvariant(), Pooling = false, AllowUserVariables = true, ConvertZeroDateTime = true,
            DefaultCommandTimeout = 0, CharacterSet = "utf8mb4", IgnoreCommandTransaction = true, SslMode = MySqlSslMode.None,
            AllowPublicKeyRetrieval = true,
        };
        var conn = new MySqlConnection(csb.ConnectionString);
        try { conn.Open(); }
        catch (MySqlException e)
        {
            conn.Dispose();
            Console.Error.WriteLine($"MariaDB refused the login of '{user}': {e.Message}");
            if (e.Number == 1049) Error(4060, $"Cannot open database \"{database}\" requested by the login. The login failed.", 11);
            else Error(18456, $"Login failed for user '{user}'.", 14);
            Done(0xFD, 0x02, 0, 0);
            return;
        }
        db = conn;
        initialDb = currentDb = database;
        packetSize = Math.Clamp(requested, 512, 32767);
        EnvChange(1, database, "master");
        EnvBytes(7, TdsType.Collation, Array.Empty<byte>());
        EnvChange(4, packetSize.ToString(Inv), "4096");
        o.Token(0xAD, w => { w.U8(1); w.Bytes(new byte[] { 0x74, 0, 0, 4 }); w.BVarChar("Microsoft SQL Server"); w.Bytes(new byte[] { 16, 0, 0x10, 0x7A }); });
        Done(0xFD, 0, 0, 0);
    }

    // ---- transactions (TM requests) ----
    void Tm(byte[] m)
    {
        var r = new TdsReader(m);
        r.Pos = (int)r.U32();
        int type = r.U16();
        var desc = BitConverter.GetBytes(txDesc);
        switch (type)
        {
            case 5: // BEGIN
                {
                    int iso = r.U8();
                    string lvl = iso switch { 1 => "READ UNCOMMITTED", 3 or 5 => "REPEATABLE READ", 4 => "SERIALIZABLE", _ => "READ COMMITTED" };
                    Exec($"SET TRANSACTION ISOLATION LEVEL {lvl}; START TRANSACTION");
                    Begun();
                    break;
                }
            case 7: case 8: // COMMIT, ROLLBACK
                {
                    string name = r.More ? r.BVarChar() : "";
                    int flags = r.More ? r.U8() : 0;
                    if (type == 8 && name != "") { Exec("ROLLBACK TO SAVEPOINT " + Tok.Quote(name)); break; }
                    Exec(type == 7 ? "COMMIT" : "ROLLBACK");
                    inTx = false;
                    EnvBytes(type == 7 ? 9 : 10, Array.Empty<byte>(), desc);
                    if ((flags & 1) != 0) { Exec("START TRANSACTION"); Begun(); }
                    break;
                }
            case 9: // SAVE
                Exec("SAVEPOINT " + Tok.Quote(r.BVarChar()));
                break;
            default: throw new SqlError(50000, $"Transaction request {type} is not supported.");
        }
        Done(0xFD, 0, 0, 0);
    }

    void Begun()
    {
        inTx = true;
        txDesc = nextTx++;
        EnvBytes(8, BitConverter.GetBytes(txDesc), Array.Empty<byte>());
    }

    // ---- MariaDB ----
    void Exec(string sql)
    {
        lastSql = sql;
        using var c = new MySqlCommand(sql, db);
        c.ExecuteNonQuery();
    }

    List<object[]> Fetch(string sql)
    {
        lastSql = sql;
        using var c = new MySqlCommand(sql, db);
        using var r = c.ExecuteReader();
        return Buffer(r).Rows;
    }

    /// <summary>Runs MariaDB text; sends its result sets (or drops them) and a count for DML.</summary>
    void Query(string sql, bool send, int curCmd)
    {
        lastSql = sql;
        using var c = new MySqlCommand(sql, db);
        using var r = c.ExecuteReader();
        do
        {
            if (r.FieldCount == 0) continue;
            var res = Buffer(r);
            if (send) SendResult(res);
        } while (r.NextResult());
        r.Close();
        if (!send) return;
        if (curCmd is 0xC3 or 0xC4 or 0xC5) DoneMore(curCmd, Math.Max(0, r.RecordsAffected), !noCount);
        else if (curCmd == 0xE0 && r.RecordsAffected > 0 && !noCount) DoneMore(0xC5, r.RecordsAffected);
        else if (curCmd != 0xC1 && curCmd != 0xE0) DoneMore(curCmd, 0, false);
    }

    static Result Buffer(MySqlDataReader r)
    {
        var schema = r.GetColumnSchema();
        var rows = new List<object[]>();
        while (r.Read())
        {
            var v = new object[r.FieldCount];
            for (int i = 0; i < v.Length; i++) v[i] = r.IsDBNull(i) ? null : r.GetValue(i);
            rows.Add(v);
        }
        return new Result
        {
            Names = schema.Select(c => c.ColumnName).ToList(),
            Types = schema.Select((c, i) => ColType(c, rows, i)).ToList(),
            Rows = rows,
        };
    }

    /// <summary>The TDS type for a MariaDB column. Computed integers that fit are sent as int, as SQL Server types them.</summary>
    static TdsType ColType(DbColumn c, List<object[]> rows, int i)
    {
        var t = c.DataType;
        var vals = rows.Select(r => r[i]).Where(v => v != null).ToList();
        bool computed = string.IsNullOrEmpty(c.BaseTableName) || string.IsNullOrEmpty(c.BaseColumnName);
        bool fitsInt = vals.All(v => v is IConvertible && decimal.TryParse(System.Convert.ToString(v, Inv), NumberStyles.Any, Inv, out var d)
                                      && d == Math.Truncate(d) && d >= int.MinValue && d <= int.MaxValue);
        if (t == typeof(bool) || (c as MySqlDbColumn)?.ProviderType == MySqlDbType.Bit && c.ColumnSize == 1) return new(TdsType.BitN, 1);
        if (t == typeof(sbyte) || t == typeof(byte)) return new(TdsType.IntN, vals.All(v => System.Convert.ToInt64(v) is >= 0 and <= 255) ? 1 : 2);
        if (t == typeof(short)) return new(TdsType.IntN, 2);
        if (t == typeof(ushort) || t == typeof(int)) return new(TdsType.IntN, 4);
        if (t == typeof(uint)) return new(TdsType.IntN, fitsInt ? 4 : 8);
        if (t == typeof(long) || t == typeof(ulong)) return new(TdsType.IntN, computed && fitsInt ? 4 : 8);
        if (t == typeof(decimal))
        {
            int scale = Math.Clamp(c.NumericScale ?? 0, 0, 38);
            if (computed && scale == 0 && fitsInt) return new(TdsType.IntN, 4);
            int prec = Math.Clamp(c.NumericPrecision ?? 38, Math.Max(1, scale), 38);
            return new(TdsType.DecimalN, 17, (byte)prec, (byte)scale);
        }
        if (t == typeof(double)) return new(TdsType.FltN, 8);
        if (t == typeof(float)) return new(TdsType.FltN, 4);
        if (t == typeof(DateTime) || t == typeof(DateOnly)) return new(TdsType.DateTimN, 8);
        if (t == typeof(TimeSpan)) return new(TdsType.TimeN, scale: 7);
        if (t == typeof(Guid)) return new(TdsType.GuidN, 16);
        int declared = c.ColumnSize is > 0 ? c.ColumnSize.Value : int.MaxValue;
        if (t == typeof(byte[]))
        {
            int maxb = vals.Select(v => ((byte[])v).Length).DefaultIfEmpty(0).Max();
            return TdsType.VarBinaryFor(declared <= 8000 ? Math.Max(declared, maxb) : 8001);
        }
        int maxc = vals.Select(v => TdsType.ToText(v).Length).DefaultIfEmpty(0).Max();
        return TdsType.NVarCharFor(declared <= 4000 ? Math.Max(declared, maxc) : 4001);
    }

    /// <summary>COLMETADATA, ROWs and DONE; written aside first so a failing value leaves no half token.</summary>
    void SendResult(Result res)
    {
        var w = new TdsWriter();
        w.U8(0x81);
        w.U16(res.Names.Count);
        for (int i = 0; i < res.Names.Count; i++)
        {
            w.U32(0); w.U16(0x0001);
            res.Types[i].WriteInfo(w);
            w.BVarChar(res.Names[i]);
        }
        var rows = fmtOnly ? new List<object[]>() : res.Rows;
        foreach (var row in rows)
        {
            w.U8(0xD1);
            for (int i = 0; i < row.Length; i++) res.Types[i].WriteValue(w, res.Types[i].Coerce(row[i]));
        }
        o.Bytes(w.ToArray());
        DoneMore(0xC1, rows.Count);
    }

    // ---- batches ----
    bool RunBatch(string text)
    {
        try
        {
            RunStatements(TSql.Lex(text));
            return true;
        }
        catch (SqlError e) { Error(e.Number, e.Message, e.Class); }
        catch (MySqlException e) { MyError(e); }
        return false;
    }

    void RunStatements(List<Tok> toks)
    {
        var sts = TSql.Split(toks);
        returned = false;
        for (int i = 0; i < sts.Count;) Unit(sts, ref i, true);
        returned = false;
    }

    static bool IsBlock(List<Tok> st) => st[0].Is("BEGIN") && !(st.Count > 1 && (st[1].Is("TRAN") || st[1].Is("TRANSACTION")));

    /// <summary>Runs (or, with run false, steps over) one statement, BEGIN ... END block or IF ... ELSE.</summary>
    void Unit(List<List<Tok>> s, ref int i, bool run)
    {
        var st = s[i++];
        run &= !returned;
        if (IsBlock(st))
        {
            if (st.Count > 1) throw new SqlError(50000, $"BEGIN {st[1].V} is not supported by this server.");
            while (i < s.Count && !s[i][0].Is("END")) Unit(s, ref i, run);
            if (i++ >= s.Count) throw new SqlError(102, "Incorrect syntax: END expected.");
        }
        else if (st[0].Is("IF"))
        {
            if (i >= s.Count || st.Count < 2) throw new SqlError(102, "Incorrect syntax near 'IF'.");
            bool cond = false;
            if (run)
            {
                var q = new List<Tok> { new(K.Word, "SELECT"), new(K.Word, "CASE"), new(K.Word, "WHEN") };
                q.AddRange(st.Skip(1));
                q.AddRange(TSql.Lex("THEN 1 ELSE 0 END"));
                cond = System.Convert.ToInt32(Fetch(rw.Rewrite(q))[0][0], Inv) == 1;
            }
            Unit(s, ref i, run && cond);
            if (i < s.Count && s[i][0].Is("ELSE"))
            {
                if (s[i].Count > 1) s[i].RemoveAt(0); else i++;
                if (i >= s.Count) throw new SqlError(102, "Incorrect syntax near 'ELSE'.");
                Unit(s, ref i, run && !cond);
            }
        }
        else if (st[0].Is("ELSE") || st[0].Is("END")) throw new SqlError(156, $"Incorrect syntax near the keyword '{st[0].V}'.");
        else if (run && !Statement(st)) returned = true;
    }

    static int CurCmd(string kind) => kind switch
    {
        "SELECT" => 0xC1, "INSERT" => 0xC3, "UPDATE" => 0xC5, "DELETE" => 0xC4, "CALL" => 0xE0, _ => 0xC6,
    };

    /// <summary>Runs one statement; false stops the batch (RETURN).</summary>
    bool Statement(List<Tok> st)
    {
        string w = st[0].K == K.Word ? st[0].V.ToUpperInvariant() : "";
        switch (w)
        {
            case "DECLARE": Declare(st); return true;
            case "SET": SetStatement(st); return true;
            case "USE": Use(st); return true;
            case "EXEC": case "EXECUTE": ExecStatement(st); return true;
            // PRINT is accepted and dropped, so no message reaches the client, unlike SQL Server,
            // which sends the text as an informational message.
            case "PRINT": return true;
            case "RETURN": return false;
            case "COMMIT": Exec("COMMIT"); return true;
            case "ROLLBACK": Exec("ROLLBACK"); return true;
            case "BEGIN" when st.Count > 1 && (st[1].Is("TRAN") || st[1].Is("TRANSACTION")): Exec("START TRANSACTION"); return true;
            // RAISERROR with a literal message always fails the batch as error 50000 at severity
            // 16. It ignores the severity and state arguments, unlike SQL Server, where a severity
            // of 10 or less only informs and lets the batch go on.
            case "RAISERROR" when st.Count > 2 && st[1].IsOp("(") && st[2].K == K.Str: throw new SqlError(50000, st[2].V);
            // These forms raise error 50000 here, while SQL Server runs them.
            case "WHILE": case "MERGE": case "THROW": case "RAISERROR": case "GOTO": case "OPEN": case "FETCH": case "TRY": case "CATCH":
                throw new SqlError(50000, $"The T-SQL statement form '{w}' is not supported by this server.");
        }
        string sql = rw.Rewrite(st);
        if (fmtOnly && rw.Kind != "SELECT") return true;
        Query(sql, !rw.Assign, CurCmd(rw.Kind));
        return true;
    }

    static readonly string[] TextTypes = { "CHAR", "VARCHAR", "NCHAR", "NVARCHAR", "TEXT", "NTEXT", "SYSNAME", "UNIQUEIDENTIFIER", "XML" };

    /// <summary>DECLARE @v type [= x]: a MariaDB user variable, reset to NULL as T-SQL does.</summary>
    void Declare(List<Tok> st)
    {
        foreach (var part in TSql.SplitTop(st, 1))
        {
            if (part.Count < 2 || part[0].K != K.Var) throw new SqlError(102, "Incorrect syntax near 'DECLARE'.");
            int i = part[1].Is("AS") ? 2 : 1;
            string type = i < part.Count ? part[i].V.ToUpperInvariant() : "";
            // Table and cursor variables raise an error here, whereas SQL Server supports both.
            if (type is "TABLE" or "CURSOR") throw new SqlError(50000, $"DECLARE ... {type} is not supported by this server.");
            if (TextTypes.Contains(type)) rw.StringVars.Add(part[0].V); else rw.StringVars.Remove(part[0].V);
            int eq = part.FindIndex(x => x.IsOp("="));
            var set = new List<Tok> { new(K.Word, "SET", false), part[0], new(K.Op, "=") };
            if (eq > 0) set.AddRange(part.Skip(eq + 1)); else set.Add(new Tok(K.Word, "NULL"));
            Query(rw.Rewrite(set), false, 0);
        }
    }

    void SetStatement(List<Tok> st)
    {
        if (st.Count > 2 && st[1].K == K.Var)
        {
            var t = new List<Tok>(st);
            if (t[2].V is "+=" or "-=" or "*=" or "/=")
            {
                string op = t[2].V[..1];
                t[2] = new Tok(K.Op, "=");
                t.InsertRange(3, new[] { new Tok(K.Var, t[1].V), new Tok(K.Op, op), new Tok(K.Op, "(") });
                t.Add(new Tok(K.Op, ")"));
            }
            Query(rw.Rewrite(t), false, 0);
            return;
        }
        string opt = st.Count > 1 ? st[1].V.ToUpperInvariant() : "";
        if (opt == "FMTONLY") fmtOnly = st.Count > 2 && st[2].Is("ON");
        else if (opt == "NOCOUNT") noCount = st.Count > 2 && st[2].Is("ON");
        else if (opt == "TRANSACTION") Exec(string.Join(" ", st.Select(t => t.V)).Replace("SNAPSHOT", "REPEATABLE READ", StringComparison.OrdinalIgnoreCase));
        // NOCOUNT, NO_BROWSETABLE, ANSI_*, ARITHABORT, XACT_ABORT, DATEFORMAT ... have no MariaDB counterpart to set.
    }

    void Use(List<Tok> st)
    {
        if (st.Count < 2 || !st[1].IsName) throw new SqlError(102, "Incorrect syntax near 'USE'.");
        string name = st[1].V;
        Exec("USE " + Tok.Quote(name.ToLowerInvariant()));
        EnvChange(1, name, currentDb);
        currentDb = name;
    }

    /// <summary>Reads a procedure name such as dbo.X, [dbo].[X], Db..X or Db.dbo.X.</summary>
    static (string db, string proc) ProcName(List<Tok> t, ref int i)
    {
        if (i >= t.Count || !t[i].IsName) throw new SqlError(102, "Incorrect syntax: a procedure name was expected.");
        var parts = new List<string> { t[i++].V };
        while (i < t.Count && t[i].IsOp("."))
        {
            i++;
            if (i < t.Count && t[i].IsName) parts.Add(t[i++].V); else parts.Add("");
        }
        var prefix = parts.Take(parts.Count - 1).Where(p => p != "" && !p.Equals("dbo", StringComparison.OrdinalIgnoreCase)).ToList();
        return (prefix.Count > 0 ? prefix[0] : null, parts[^1]);
    }

    void ExecStatement(List<Tok> st)
    {
        if (st.Count > 1 && st[1].IsOp("("))
        {
            RunStatements(TSql.Lex(Scalar(st.GetRange(1, st.Count - 1)) ?? ""));
            return;
        }
        int i = 1;
        if (i + 1 < st.Count && st[i].K == K.Var && st[i + 1].IsOp("=")) i += 2;
        // EXEC with a variable holding the procedure name raises an error, unlike SQL Server,
        // which runs the procedure whose name the variable holds.
        if (i < st.Count && st[i].K == K.Var) throw new SqlError(50000, "EXEC @procedure_name is not supported by this server.");
        var (dbName, proc) = ProcName(st, ref i);
        var args = new List<CallArg>();
        foreach (var part in TSql.SplitTop(st, i))
        {
            var a = new CallArg();
            var v = part;
            if (v.Count > 2 && v[0].K == K.Var && v[1].IsOp("=")) { a.Name = v[0].V; v = v.GetRange(2, v.Count - 2); }
            if (v.Count > 1 && (v[^1].Is("OUTPUT") || v[^1].Is("OUT"))) { a.Output = true; v = v.GetRange(0, v.Count - 1); }
            if (v.Count == 0) throw new SqlError(102, $"Incorrect syntax near '{proc}'.");
            a.Sql = v.Count == 1 && v[0].Is("DEFAULT") ? "NULL" : rw.Rewrite(v);
            args.Add(a);
        }
        if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            if (args.Count == 0) throw new SqlError(102, "sp_executesql needs a statement.");
            string text = Fetch("SELECT " + args[0].Sql)[0][0] is { } x ? TdsType.ToText(x) : "";
            foreach (var a in args.Skip(2).Where(a => a.Name != null)) Exec($"SET {a.Name} = {a.Sql}");
            RunStatements(TSql.Lex(text));
            return;
        }
        CallProc(dbName, proc, args, false);
    }

    /// <summary>Evaluates a T-SQL expression to text (EXEC (@sql)).</summary>
    string Scalar(List<Tok> expr)
    {
        var rows = Fetch("SELECT " + rw.Rewrite(expr));
        return rows.Count == 0 || rows[0][0] == null ? null : TdsType.ToText(rows[0][0]);
    }

    List<(string name, string mode)> ProcParams(string dbName, string proc)
    {
        lastSql = "information_schema lookup of " + proc;
        using var c = new MySqlCommand(
            "SELECT p.PARAMETER_NAME, p.PARAMETER_MODE FROM information_schema.ROUTINES r " +
            "LEFT JOIN information_schema.PARAMETERS p ON p.SPECIFIC_SCHEMA = r.ROUTINE_SCHEMA AND p.SPECIFIC_NAME = r.ROUTINE_NAME " +
            "AND p.ROUTINE_TYPE = 'PROCEDURE' WHERE r.ROUTINE_TYPE = 'PROCEDURE' AND r.ROUTINE_SCHEMA = IFNULL(@db, DATABASE()) " +
            "AND r.ROUTINE_NAME = @name ORDER BY p.ORDINAL_POSITION", db);
        c.Parameters.AddWithValue("@db", dbName?.ToLowerInvariant());
        c.Parameters.AddWithValue("@name", proc);
        using var r = c.ExecuteReader();
        List<(string, string)> list = null;
        while (r.Read())
        {
            list ??= new();
            if (!r.IsDBNull(0)) list.Add((r.GetString(0), r.GetString(1)));
        }
        return list;
    }

    /// <summary>CALL of the MariaDB procedure, arguments matched by name (or position); missing ones are NULL.</summary>
    List<(CallArg arg, object value)> CallProc(string dbName, string proc, List<CallArg> args, bool rpc)
    {
        var pars = ProcParams(dbName, proc) ?? throw new SqlError(2812, $"Could not find stored procedure '{proc}'.");
        var call = new string[pars.Count];
        var pre = new StringBuilder();
        var outs = new List<(CallArg a, string v)>();
        int pos = 0;
        foreach (var a in args)
        {
            int pi = a.Name == null ? pos++ : pars.FindIndex(p => p.name.Equals(a.Name.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
            if (a.Name == null && pi >= pars.Count) throw new SqlError(8144, $"Procedure or function {proc} has too many arguments specified.");
            if (pi < 0) throw new SqlError(8145, $"{a.Name} is not a parameter for procedure {proc}.");
            if (call[pi] != null) throw new SqlError(8143, $"Parameter '{pars[pi].name}' was supplied multiple times.");
            if (pars[pi].mode == "IN")
            {
                call[pi] = a.Sql;
                if (a.Output) outs.Add((a, a.Sql));
                continue;
            }
            if (!rpc && a.Output && a.Sql.StartsWith('@')) { call[pi] = a.Sql; continue; }
            call[pi] = "@__p" + pi;
            pre.Append($"SET {call[pi]} = {(pars[pi].mode == "OUT" ? "NULL" : a.Sql)}; ");
            if (a.Output) outs.Add((a, call[pi]));
        }
        for (int i = 0; i < call.Length; i++)
        {
            if (call[i] != null) continue;
            // An IN parameter with no argument gets NULL, unlike SQL Server, which fails with
            // error 201 when a parameter without a default is not supplied.
            if (pars[i].mode == "IN") { call[i] = "NULL"; continue; }
            call[i] = "@__p" + i;
            pre.Append($"SET {call[i]} = NULL; ");
        }
        string target = (dbName != null ? Tok.Quote(dbName.ToLowerInvariant()) + "." : "") + Tok.Quote(proc);
        Query($"{pre}CALL {target}({string.Join(", ", call)})", true, 0xE0);
        if (outs.Count == 0) return new();
        var row = Fetch("SELECT " + string.Join(", ", outs.Select(x => x.v)))[0];
        return outs.Select((x, k) => (x.a, row[k])).ToList();
    }

    // ---- RPC ----
    void Rpc(byte[] m)
    {
        var r = new TdsReader(m);
        r.Pos = (int)r.U32();
        while (r.More)
        {
            string name = null;
            int procId = 0, nl = r.U16();
            if (nl == 0xFFFF) procId = r.U16(); else name = r.Utf16(nl);
            r.U16();
            var ps = new List<Param>();
            while (r.More)
            {
                if (r.Peek() is 0x80 or 0xFF or 0xFE) { r.U8(); break; }
                var p = new Param { Name = r.BVarChar() };
                p.Output = (r.U8() & 0x01) != 0;
                p.Type = TdsType.ReadInfo(r);
                p.Value = p.Type.ReadValue(r);
                ps.Add(p);
            }
            OneRpc(name, procId, ps, r.More);
        }
    }

    void OneRpc(string name, int procId, List<Param> ps, bool more)
    {
        inProc = true;
        var outs = new List<(CallArg arg, object value)>();
        bool ok = false;
        try
        {
            string sys = name == null ? "" : name.Split('.')[^1].Trim('[', ']').ToLowerInvariant();
            if (procId == 10 || sys == "sp_executesql") ExecuteSql(Text(ps, 0), ps, 2, outs);
            else if (procId == 13 || sys == "sp_prepexec")
            {
                int h = nextHandle++;
                prepared[h] = Text(ps, 2);
                outs.Add((new CallArg { Rpc = ps[0], Ordinal = 0 }, h));
                ExecuteSql(prepared[h], ps, 3, outs);
            }
            else if (procId == 12 || sys == "sp_execute")
            {
                int h = System.Convert.ToInt32(ps[0].Value, Inv);
                if (!prepared.TryGetValue(h, out var text)) throw new SqlError(8179, $"Could not find prepared statement with handle {h}.");
                ExecuteSql(text, ps, 1, outs);
            }
            else if (procId == 11 || sys == "sp_prepare")
            {
                int h = nextHandle++;
                prepared[h] = Text(ps, 2);
                outs.Add((new CallArg { Rpc = ps[0], Ordinal = 0 }, h));
            }
            else if (procId == 15 || sys == "sp_unprepare") prepared.Remove(System.Convert.ToInt32(ps[0].Value, Inv));
            else if (procId != 0) throw new SqlError(50000, $"System procedure {procId} is not supported by this server.");
            else
            {
                var toks = TSql.Lex(name);
                int i = 0;
                var (dbName, proc) = ProcName(toks, ref i);
                var args = ps.Select((p, k) => new CallArg
                {
                    Name = string.IsNullOrEmpty(p.Name) ? null : p.Name, Sql = Literal(p.Value), Output = p.Output, Rpc = p, Ordinal = k,
                }).ToList();
                outs = CallProc(dbName, proc, args, true);
            }
            ok = true;
        }
        catch (SqlError e) { Error(e.Number, e.Message, e.Class); }
        catch (MySqlException e) { MyError(e); }
        if (ok)
        {
            o.U8(0x79); o.I32(0);
            try { foreach (var (a, v) in outs) ReturnValue(a.Rpc, a.Ordinal, v); }
            catch (SqlError e) { Error(e.Number, e.Message, e.Class); ok = false; }
        }
        Done(0xFE, (ok ? 0 : 0x02) | (more ? 0x01 : 0), 0xE0, 0);
        inProc = false;
    }

    static string Text(List<Param> ps, int i) =>
        i < ps.Count && ps[i].Value != null ? TdsType.ToText(ps[i].Value) : throw new SqlError(201, "The statement parameter was not supplied.");

    /// <summary>sp_executesql: parameters become literals, or user variables where they are assigned or output.</summary>
    void ExecuteSql(string text, List<Param> ps, int first, List<(CallArg, object)> outs)
    {
        var toks = TSql.Lex(text);
        var byName = new Dictionary<string, Param>(StringComparer.OrdinalIgnoreCase);
        var asVars = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var pre = new List<string>();
        for (int k = first; k < ps.Count; k++)
        {
            var p = ps[k];
            if (string.IsNullOrEmpty(p.Name)) continue;
            byName[p.Name] = p;
            bool assigned = toks.Where((t, i) => t.K == K.Var && t.V.Equals(p.Name, StringComparison.OrdinalIgnoreCase) && i > 0 && i + 1 < toks.Count
                && toks[i + 1].K == K.Op && toks[i + 1].V is "=" or "+=" or "-=" or ":=" && (toks[i - 1].Is("SET") || toks[i - 1].Is("SELECT") || toks[i - 1].IsOp(",") || toks[i - 1].Is("DISTINCT"))).Any();
            if (!p.Output && !assigned) continue;
            asVars.Add(p.Name);
            pre.Add($"SET {p.Name} = {Literal(p.Value)}");
            if (p.Type.IsText) rw.StringVars.Add(p.Name); else rw.StringVars.Remove(p.Name);
        }
        for (int i = 0; i < toks.Count; i++)
            if (toks[i].K == K.Var && !asVars.Contains(toks[i].V) && byName.TryGetValue(toks[i].V, out var p))
                toks[i] = p.Value is string s ? new Tok(K.Str, s, toks[i].Sp) : new Tok(K.Raw, Literal(p.Value), toks[i].Sp);
        if (pre.Count > 0) Exec(string.Join("; ", pre));
        RunStatements(toks);
        var outParams = ps.Select((p, k) => (p, k)).Where(x => x.k >= first && x.p.Output && !string.IsNullOrEmpty(x.p.Name)).ToList();
        if (outParams.Count == 0) return;
        var row = Fetch("SELECT " + string.Join(", ", outParams.Select(x => x.p.Name)))[0];
        for (int k = 0; k < outParams.Count; k++) outs.Add((new CallArg { Rpc = outParams[k].p, Ordinal = outParams[k].k }, row[k]));
    }

    void ReturnValue(Param p, int ordinal, object value)
    {
        var t = p.Type.ForReply();
        var v = t.Coerce(value);
        int size = v is string s ? (t.IsUnicode ? s.Length * 2 : Encoding.Latin1.GetByteCount(s)) : v is byte[] b ? b.Length : 0;
        if ((t.IsText || t.IsBinary) && !t.Plp && size > t.Len)
        {
            if (size <= 8000) t.Len = size; else { t.Plp = true; t.Len = 0xFFFF; }
        }
        o.U8(0xAC); o.U16(ordinal); o.BVarChar(p.Name); o.U8(1); o.U32(0); o.U16(0);
        t.WriteInfo(o);
        t.WriteValue(o, v);
    }

    /// <summary>A .NET value as a MariaDB literal.</summary>
    static string Literal(object v) => v switch
    {
        null or DBNull => "NULL",
        string s => Tok.Lit(s),
        bool b => b ? "1" : "0",
        DateTime d => "TIMESTAMP'" + d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", Inv) + "'",
        byte[] a => "X'" + System.Convert.ToHexString(a) + "'",
        Guid g => "'" + g.ToString() + "'",
        TimeSpan ts => "'" + ts.ToString("c", Inv) + "'",
        double d => d.ToString("R", Inv) is var r && r.Contains('E') ? r : r + "E0",
        IFormattable f => f.ToString(null, Inv),
        _ => Tok.Lit(v.ToString()),
    };
}
