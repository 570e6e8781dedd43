// Stand-in for SQL Server: a small TDS 7.4 server on 127.0.0.1 that System.Data.SqlClient logs into;
// every SQL batch, sp_executesql call and stored-procedure RPC is forwarded to MariaDB (MySqlConnector).
// Written from the MS-TDS specification.
//
// Usage:  dotnet SqlServerStandIn.dll [port] [mysql-connection-string]
//   port        TCP port on 127.0.0.1 (default: env STANDIN_PORT, else 14330)
//   connection  MySqlConnector connection string (default: env STANDIN_MYSQL, else
//               "Server=127.0.0.1;Port=3307;User ID=standin;Password=standin;Database=Gardabex")
//   STANDIN_TRACE=1 in the environment logs every statement to standard output.
// No authentication: any login is accepted; the login's Initial Catalog becomes the MariaDB database.
// No TLS (PRELOGIN answers ENCRYPT_NOT_SUP). One thread and one MySqlConnection per client connection.
// T-SQL translation: only "SELECT [DISTINCT] TOP n ..." becomes "SELECT ... LIMIT n"; MariaDB runs with
// sql_mode=MSSQL and lower_case_table_names=1, and @name parameters are bound as MySqlConnector parameters.
// Stored procedures run as CALL name(...) with arguments in the declared order; their row count is the
// change in Handler_write + Handler_update + Handler_delete across the CALL (SQL Server sums statements).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MySqlConnector;

/// <summary>
/// Main hands each accepted connection to its own Session. A Session reads one whole TDS message,
/// builds the full reply in a fresh TdsWriter and only then sends it in packets. So no row reaches
/// the client before the statement has finished, unlike SQL Server, which streams results.
/// </summary>
static class Program
{
    static void Main(string[] args)
    {
        int port = int.Parse(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("STANDIN_PORT") ?? "14330");
        string cs = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("STANDIN_MYSQL")
            ?? "Server=127.0.0.1;Port=3307;User ID=standin;Password=standin;Database=Gardabex";
        var csb = new MySqlConnectionStringBuilder(cs) { AllowUserVariables = true, ConvertZeroDateTime = true, UseAffectedRows = false };
        bool trace = Environment.GetEnvironmentVariable("STANDIN_TRACE") == "1";
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
        while (true)
        {
            var session = new Session(listener.AcceptTcpClient(), csb.ConnectionString, trace);
            new Thread(session.Run) { IsBackground = true }.Start();
        }
    }
}

class Session
{
    const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    const int More = 0x01, Error = 0x02, Count = 0x10, Attention = 0x20, SelectCmd = 0xC1;
    static readonly Regex Top = new Regex(@"\bSELECT(\s+DISTINCT)?\s+TOP\s*(\(\s*)?(\d+|@\w+)(\s*\))?\s+", RegexOptions.IgnoreCase);

    readonly TcpClient client;
    readonly Stream net;
    readonly string connString;
    readonly bool trace;
    MySqlConnection db;
    string database = "";
    int packetSize = 4096, nextPacketSize = 4096;
    TdsWriter w;

    public Session(TcpClient client, string connString, bool trace)
    {
        this.client = client; this.connString = connString; this.trace = trace;
        client.NoDelay = true;
        net = client.GetStream();
    }

    public void Run()
    {
        try
        {
            byte type;
            byte[] msg;
            while ((msg = ReadMessage(out type)) != null)
            {
                w = new TdsWriter();
                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: Login(msg); break;
                    case 0x01: Batch(msg); break;
                    case 0x03: Rpc(msg); break;
                    case 0x06: w.Done(Done, Attention, 0, 0); break;   // attention: work is already finished, acknowledge
                    default: Fail(new NotSupportedException("TDS message type " + type + " is not supported by the stand-in"), Done); break;
                }
                Send(w.ToArray());
                packetSize = nextPacketSize;
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.WriteLine("connection failed: " + e); }
        finally
        {
            client.Close();
            if (db != null) db.Dispose();
        }
    }

    // Reads one message (packets up to end-of-message). Status flags 0x08/0x10 (reset connection) need no action here.
    byte[] ReadMessage(out byte type)
    {
        var body = new MemoryStream();
        var header = new byte[8];
        type = 0;
        while (true)
        {
            if (!ReadFull(header)) return null;
            type = header[0];
            var part = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadFull(part)) return null;
            body.Write(part, 0, part.Length);
            if ((header[1] & 0x01) != 0) return body.ToArray();
        }
    }

    bool ReadFull(byte[] buf)
    {
        for (int off = 0, n; off < buf.Length; off += n)
            if ((n = net.Read(buf, off, buf.Length - off)) <= 0) return false;
        return true;
    }

    void Send(byte[] data)
    {
        int max = packetSize - 8, off = 0, id = 1;
        do
        {
            int n = Math.Min(max, data.Length - off);
            bool last = off + n >= data.Length;
            var h = new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id++, 0 };
            net.Write(h, 0, 8);
            net.Write(data, off, n);
            off += n;
        } while (off < data.Length);
        net.Flush();
    }

    void PreLogin()
    {
        // Options VERSION (6 bytes at 21), ENCRYPTION=ENCRYPT_NOT_SUP (at 27), INSTOPT=0 (at 28), MARS=0 (at 29).
        w.Bytes(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 11, 0, 0x08, 0x34, 0, 0, 2, 0, 0 });
    }

    void Login(byte[] m)
    {
        int size = BitConverter.ToInt32(m, 8);
        database = Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, 68), BitConverter.ToUInt16(m, 70) * 2);
        try
        {
            db = new MySqlConnection(connString);
            db.Open();
            if (database != "") db.ChangeDatabase(database); else database = db.Database;
        }
        catch (Exception e) { Fail(e, Done, 4060); return; }
        nextPacketSize = size >= 512 && size <= 32767 ? size : 4096;
        w.EnvChange(1, database, "master");
        w.EnvCollation();
        w.LoginAck();
        w.EnvChange(4, nextPacketSize.ToString(), "4096");
        w.Done(Done, 0, 0, 0);
    }

    void Batch(byte[] m)
    {
        int p = BitConverter.ToInt32(m, 0);   // skip ALL_HEADERS
        RunSql(Encoding.Unicode.GetString(m, p, m.Length - p), new List<KeyValuePair<string, object>>(), false);
    }

    void Rpc(byte[] m)
    {
        try
        {
            int p = BitConverter.ToInt32(m, 0);   // skip ALL_HEADERS
            while (p < m.Length)
            {
                int nameLen = BitConverter.ToUInt16(m, p), procId = 0;
                string name = null;
                if (nameLen == 0xFFFF) procId = BitConverter.ToUInt16(m, p + 2);
                else name = Encoding.Unicode.GetString(m, p + 2, nameLen * 2);
                p += 2 + (name == null ? 2 : nameLen * 2) + 2;   // name or ProcID, OptionFlags
                var pars = new List<KeyValuePair<string, object>>();
                while (p < m.Length && m[p] != 0xFF && m[p] != 0xFE)
                {
                    string pn = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
                    p += 1 + m[p] * 2 + 1;   // name, status flags (OUTPUT parameters are passed in only)
                    pars.Add(new KeyValuePair<string, object>(pn, TdsReader.Value(m, ref p)));
                }
                p++;   // batch separator
                if (name != null) name = name.Substring(name.LastIndexOf('.') + 1).Trim('[', ']');
                if (procId == 10 || string.Equals(name, "sp_executesql", StringComparison.OrdinalIgnoreCase))
                    RunSql(pars.Count > 0 ? (string)pars[0].Value : "", pars.GetRange(Math.Min(2, pars.Count), Math.Max(0, pars.Count - 2)), true);
                else if (name != null) RunProc(name, pars);
                else throw new NotSupportedException("system procedure id " + procId + " is not supported by the stand-in");
            }
        }
        catch (Exception e) { Fail(e, DoneProc); }
    }

    void RunSql(string sql, List<KeyValuePair<string, object>> pars, bool rpc)
    {
        try
        {
            Open();
            using (var cmd = new MySqlCommand(RewriteTop(sql), db))
            {
                foreach (var p in pars) cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
                if (trace) Console.WriteLine("SQL: " + cmd.CommandText);
                int n;
                using (var r = cmd.ExecuteReader())
                {
                    WriteResults(r, rpc ? DoneInProc : Done);
                    r.Close();
                    n = r.RecordsAffected;
                }
                if (rpc) w.ReturnStatus(0);
                // One DONE closes the whole batch with its total count, where SQL Server sends a
                // DONE for each statement.
                w.Done(rpc ? DoneProc : Done, n >= 0 ? Count : 0, 0, Math.Max(n, 0));
            }
        }
        catch (Exception e) { Fail(e, rpc ? DoneProc : Done); }
    }

    void RunProc(string name, List<KeyValuePair<string, object>> pars)
    {
        try
        {
            Open();
            var declared = new List<string>();
            using (var q = new MySqlCommand("SELECT PARAMETER_NAME FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() " +
                "AND SPECIFIC_NAME = @n AND ROUTINE_TYPE = 'PROCEDURE' AND ORDINAL_POSITION > 0 ORDER BY ORDINAL_POSITION", db))
            {
                q.Parameters.AddWithValue("@n", name);
                using (var r = q.ExecuteReader()) while (r.Read()) declared.Add(r.GetString(0));
            }
            var args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in pars)
            {
                string pn = p.Key.TrimStart('@');
                if (!declared.Exists(d => string.Equals(d, pn, StringComparison.OrdinalIgnoreCase)))
                    throw new ArgumentException("@" + pn + " is not a parameter for procedure " + name + ".");
                args[pn] = p.Value;
            }
            var sql = new StringBuilder("CALL `" + name.Replace("`", "``") + "`(");
            using (var cmd = new MySqlCommand("", db))
            {
                for (int i = 0; i < declared.Count; i++)
                {
                    object v;
                    sql.Append(i > 0 ? ", " : "").Append("@__p" + i);
                    // A declared parameter the call leaves out is passed as NULL, where SQL Server
                    // uses its declared default or raises an error if it has none.
                    cmd.Parameters.AddWithValue("@__p" + i, args.TryGetValue(declared[i], out v) && v != null ? v : DBNull.Value);
                }
                cmd.CommandText = sql.Append(")").ToString();
                if (trace) Console.WriteLine("SQL: " + cmd.CommandText);
                long before = HandlerCount();
                using (var r = cmd.ExecuteReader()) WriteResults(r, DoneInProc);
                long n = HandlerCount() - before;
                // Always 0, where SQL Server sends the value of the procedure's RETURN.
                w.ReturnStatus(0);
                w.Done(DoneProc, n > 0 ? Count : 0, 0, n);
            }
        }
        catch (Exception e) { Fail(e, DoneProc); }
    }

    long HandlerCount()
    {
        long sum = 0;
        using (var c = new MySqlCommand("SHOW SESSION STATUS WHERE Variable_name IN ('Handler_write', 'Handler_update', 'Handler_delete')", db))
        using (var r = c.ExecuteReader())
            while (r.Read()) sum += long.Parse(r.GetString(1));
        return sum;
    }

    void WriteResults(MySqlDataReader r, byte doneToken)
    {
        do
        {
            if (r.FieldCount == 0) continue;
            var cols = TdsColumn.Describe(r);
            w.ColMetadata(cols);
            long rows = 0;
            for (; r.Read(); rows++) w.Row(cols, r);
            w.Done(doneToken, More | Count, SelectCmd, rows);
        } while (r.NextResult());
    }

    void Open()
    {
        if (db.State == ConnectionState.Open) return;
        db.Close();
        db.Open();
        if (database != "") db.ChangeDatabase(database);
    }

    void Fail(Exception e, byte doneToken, int number = 50000)
    {
        var me = e as MySqlException;
        // SqlException.Number then carries MariaDB's error codes rather than SQL Server's, and
        // other failures get 50000 unless the caller passes a number.
        if (me != null && me.Number != 0) number = me.Number;
        Console.WriteLine("error " + number + ": " + e.Message);
        w.Error(number, e.Message);
        w.Done(doneToken, Error, 0, 0);
    }

    // SELECT [DISTINCT] TOP n rest  ->  SELECT [DISTINCT] rest LIMIT n  (at the end of that statement or subquery)
    static string RewriteTop(string sql)
    {
        for (Match m; (m = Top.Match(sql)).Success; )
        {
            int start = m.Index + m.Length, end = StatementEnd(sql, start);
            sql = sql.Substring(0, m.Index) + "SELECT" + m.Groups[1].Value + " " + sql.Substring(start, end - start).TrimEnd()
                + " LIMIT " + m.Groups[3].Value + sql.Substring(end);
        }
        return sql;
    }

    static int StatementEnd(string sql, int i)
    {
        for (int depth = 0; i < sql.Length; i++)
        {
            char c = sql[i];
            if (c == '\'' || c == '"' || c == '`' || c == '[')
            {
                char close = c == '[' ? ']' : c;
                i = sql.IndexOf(close, i + 1);
                if (i < 0) return sql.Length;
            }
            else if (c == '(') depth++;
            else if (c == ')' && depth-- == 0) return i;
            else if (c == ';' && depth == 0) return i;
        }
        return sql.Length;
    }
}
