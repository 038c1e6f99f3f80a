// Part of the SQL Server stand-in: runs a stored-procedure call as the PostgreSQL function dbo."name"
// (named arguments, values cast to the function's argument types; a table-valued parameter becomes an
// array of the function's row type) and writes its answer as TDS: a function with OUT arguments
// answers the output parameters, one returning SETOF refcursor answers one result set per cursor,
// any other its rows. PostgreSQL errors (RAISE EXCEPTION) go back as TDS errors.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn
{
    partial class TdsSession
    {
        class Proc
        {
            public string Name;
            public string[] Args, Modes, Types;
            public bool Cursors, Void;
            public int Defaults;
        }

        Proc Procedure(string name)
        {
            const string sql = @"SELECT p.proname, coalesce(p.proargnames, '{}'::text[]), coalesce(p.proargmodes::text[], '{}'::text[]),
  array(SELECT format_type(u.t, NULL) FROM unnest(coalesce(p.proallargtypes, p.proargtypes::oid[])) WITH ORDINALITY u(t, n) ORDER BY u.n),
  p.prorettype = 'refcursor'::regtype, p.prorettype = 'void'::regtype, p.pronargdefaults::int
FROM pg_proc p JOIN pg_namespace s ON s.oid = p.pronamespace
WHERE s.nspname = 'dbo' AND lower(p.proname) = lower(@n) ORDER BY p.proname = @n DESC LIMIT 1";
            using (var cmd = new NpgsqlCommand(sql, db))
            {
                cmd.Parameters.AddWithValue("n", name);
                using (var r = cmd.ExecuteReader())
                {
                    if (!r.Read()) return null;
                    var p = new Proc { Name = r.GetString(0), Args = (string[])r[1], Modes = (string[])r[2], Types = (string[])r[3], Cursors = r.GetBoolean(4), Void = r.GetBoolean(5), Defaults = r.GetInt32(6) };
                    if (p.Modes.Length == 0) p.Modes = p.Types.Select(t => "i").ToArray();
                    if (p.Args.Length == 0) p.Args = p.Types.Select(t => "").ToArray();
                    return p;
                }
            }
        }

        void Call(string name, List<Param> ps, TdsWriter w, bool rpc)
        {
            int done = rpc ? 0xFE : 0xFD;
            Proc proc = Procedure(name);
            if (proc == null)
            {
                w.Error(2812, 16, "Could not find stored procedure '" + name + "'.");
                w.Done(done, 2, 0);
                return;
            }
            var args = new List<string>();
            var outs = new List<Param>();
            var cmd = new NpgsqlCommand();
            foreach (Param p in ps)
            {
                int i = Array.FindIndex(proc.Args, a => string.Equals(a, p.Name, StringComparison.OrdinalIgnoreCase));
                if (i < 0 || proc.Modes[i] == "t")
                {
                    w.Error(8145, 16, "@" + p.Name + " is not a parameter for procedure " + name + ".");
                    w.Done(done, 2, 0);
                    return;
                }
                if (p.Output) outs.Add(p);
                if (proc.Modes[i] == "o" || p.Default) continue;
                string pn = "p" + args.Count;
                args.Add("\"" + proc.Args[i] + "\" => CAST(@" + pn + " AS " + proc.Types[i] + ")");
                cmd.Parameters.Add(new NpgsqlParameter(pn, NpgsqlDbType.Text) { Value = (object)Empty(Text(p.Value), proc.Types[i]) ?? DBNull.Value });
            }
            // Input arguments without a default must be given, as SQL Server asks for its parameters.
            var inputs = Enumerable.Range(0, proc.Args.Length).Where(i => proc.Modes[i] != "o" && proc.Modes[i] != "t").ToList();
            foreach (int i in inputs.Take(inputs.Count - proc.Defaults))
                if (!ps.Any(p => !p.Default && string.Equals(p.Name, proc.Args[i], StringComparison.OrdinalIgnoreCase)))
                {
                    w.Error(201, 16, "Procedure or function '" + name + "' expects parameter '@" + proc.Args[i] + "', which was not supplied.");
                    w.Done(done, 2, 0);
                    return;
                }
            cmd.CommandText = "SELECT * FROM dbo.\"" + proc.Name + "\"(" + string.Join(", ", args) + ")";
            var returns = new TdsWriter();
            int status = 0;
            using (var tx = db.BeginTransaction())
            {
                try
                {
                    cmd.Connection = db;
                    cmd.Transaction = tx;
                    if (proc.Void)
                        cmd.ExecuteNonQuery();
                    else if (proc.Cursors)
                    {
                        var cursors = new List<string>();
                        using (var r = cmd.ExecuteReader())
                            while (r.Read()) cursors.Add(r.GetString(0));
                        foreach (string c in cursors)
                            using (var fetch = new NpgsqlCommand("FETCH ALL FROM \"" + c.Replace("\"", "\"\"") + "\"", db, tx))
                            using (var r = fetch.ExecuteReader())
                                Result(r, w, rpc);
                    }
                    else if (proc.Modes.Any(m => m == "o" || m == "b"))
                    {
                        using (var r = cmd.ExecuteReader())
                        {
                            bool row = r.Read();
                            foreach (Param p in outs)
                            {
                                int col = Enumerable.Range(0, r.FieldCount).First(c => string.Equals(r.GetName(c), p.Name, StringComparison.OrdinalIgnoreCase));
                                Type t = r.GetFieldType(col);
                                object v = row && !r.IsDBNull(col) ? r.GetValue(col) : null;
                                returns.Byte(0xAC); returns.UShort(ps.IndexOf(p)); returns.BVarChar("@" + p.Name); returns.Byte(1);
                                returns.Int(0); returns.UShort(1); returns.TypeInfo(t, Scale(v)); returns.Value(t, Scale(v), v);
                            }
                        }
                    }
                    else
                        using (var r = cmd.ExecuteReader())
                            Result(r, w, rpc);
                    tx.Commit();
                }
                catch (PostgresException e)
                {
                    // Every PostgreSQL error goes back as number 50000, with the whole call rolled
                    // back and no output parameters. SQL Server instead sends the error's own
                    // number, such as 2627 for a duplicate key, and keeps the statements it has
                    // already committed.
                    w.Error(50000, 16, e.MessageText);
                    status = 2;
                    returns = new TdsWriter();
                }
            }
            if (rpc)
            {
                w.Byte(0x79); w.Int(status == 0 ? 0 : -6);
                w.Bytes(returns.Buf.ToArray());
            }
            w.Done(done, status, 0);
        }

        /// <summary>A SQL batch that is not a bare procedure name, or sp_executesql: run as PostgreSQL SQL.</summary>
        void Query(string sql, List<Param> ps, TdsWriter w, bool rpc)
        {
            using (var cmd = new NpgsqlCommand(sql, db))
            {
                foreach (Param p in ps) cmd.Parameters.AddWithValue(p.Name, p.Value ?? DBNull.Value);
                try
                {
                    int affected;
                    using (var r = cmd.ExecuteReader())
                    {
                        do { if (r.FieldCount > 0) Result(r, w, rpc); } while (r.NextResult());
                        affected = r.RecordsAffected;
                    }
                    if (rpc) { w.Byte(0x79); w.Int(0); }
                    w.Done(rpc ? 0xFE : 0xFD, affected >= 0 ? 0x10 : 0, Math.Max(affected, 0));
                }
                catch (PostgresException e)
                {
                    w.Error(50000, 16, e.MessageText);
                    w.Done(rpc ? 0xFE : 0xFD, 2, 0);
                }
            }
        }

        /// <summary>One result set: COLMETADATA, its rows and a DONE(INPROC) with the row count.</summary>
        static void Result(NpgsqlDataReader r, TdsWriter w, bool rpc)
        {
            int n = r.FieldCount;
            var types = new Type[n];
            for (int i = 0; i < n; i++) types[i] = r.GetFieldType(i);
            var rows = new List<object[]>();
            while (r.Read())
            {
                var row = new object[n];
                for (int i = 0; i < n; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                rows.Add(row);
            }
            var scales = new int[n];
            // The scale sent for a decimal column is the largest scale among its returned values,
            // or 0 when no rows come back. SQL Server sends the column's declared scale instead.
            // With values 1.5 and 2.25 the column goes out with scale 2.
            for (int i = 0; i < n; i++) scales[i] = rows.Count == 0 ? 0 : rows.Max(x => Scale(x[i]));
            w.Byte(0x81); w.UShort(n);
            for (int i = 0; i < n; i++)
            {
                // Every column is sent with user type 0 and flagged nullable (flags 1), whereas
                // SQL Server sets the nullable flag from the column's definition.
                w.Int(0); w.UShort(1); w.TypeInfo(types[i], scales[i]); w.BVarChar(r.GetName(i));
            }
            foreach (object[] row in rows)
            {
                w.Byte(0xD1);
                for (int i = 0; i < n; i++) w.Value(types[i], scales[i], row[i]);
            }
            w.Done(rpc ? 0xFF : 0xFD, 0x11, rows.Count);
        }

        static int Scale(object v)
        {
            return v is decimal ? (decimal.GetBits((decimal)v)[3] >> 16) & 0xFF : 0;
        }

        /// <summary>A value as PostgreSQL's input text for it; a table-valued parameter as an array of rows.</summary>
        static string Text(object v)
        {
            if (v == null) return null;
            if (v is bool) return (bool)v ? "true" : "false";
            if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (v is byte[]) return "\\x" + BitConverter.ToString((byte[])v).Replace("-", "");
            var rows = v as List<object[]>;
            if (rows != null)
                return "{" + string.Join(",", rows.Select(row => Quote("(" + string.Join(",", row.Select(f => f == null ? "" : Quote(Text(f)))) + ")"))) + "}";
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        /// <summary>An empty string converts to a number, bit or date as SQL Server converts it: 0, false, 1900-01-01.</summary>
        static string Empty(string v, string type)
        {
            if (v == null || v.Trim() != "") return v;
            if (type == "boolean") return "false";
            if (type.StartsWith("timestamp") || type == "date") return "1900-01-01";
            return new[] { "integer", "smallint", "bigint", "real", "double precision" }.Contains(type) || type.StartsWith("numeric") ? "0" : v;
        }

        static string Quote(string s) { return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""; }
    }
}
