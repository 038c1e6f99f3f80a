// Part of the SQL Server stand-in: one client connection. PRELOGIN is answered without encryption,
// LOGIN7 opens the PostgreSQL database named as catalog, SQL batches and RPC calls of stored
// procedures run as calls of the PostgreSQL functions of schema dbo with the same names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Npgsql;

namespace SqlServerStandIn
{
    class Param
    {
        public string Name;
        public bool Output, Default;
        public TdsType Type;
        public object Value;
    }

    partial class TdsSession
    {
        readonly TcpClient client;
        readonly Stream net;
        readonly string pgBase;
        int packetSize = 4096;
        byte packetId;
        NpgsqlConnection db;

        public TdsSession(TcpClient client, string pgBase)
        {
            this.client = client;
            net = client.GetStream();
            this.pgBase = pgBase;
        }

        public void Run()
        {
            try
            {
                byte type;
                for (byte[] msg = Read(out type); msg != null; msg = Read(out type))
                {
                    var w = new TdsWriter();
                    try
                    {
                        switch (type)
                        {
                            // The client's PRELOGIN options are never read: the same fixed reply
                            // goes out whatever the client asks, where SQL Server can agree to
                            // TLS.
                            case 0x12: PreLogin(w); break;
                            case 0x10: Login(msg, w); break;
                            case 0x01: Batch(msg, w); break;
                            case 0x03: Rpc(msg, w); break;
                            case 0x06: w.Done(0xFD, 0x20, 0); break;
                            default: w.Error(40000, 16, "Request type " + type + " is not supported by this stand-in."); w.Done(0xFD, 2, 0); break;
                        }
                    }
                    catch (Exception e) when (!(e is IOException))
                    {
                        w = new TdsWriter();
                        w.Error(50000, 16, e.Message);
                        w.Done(0xFD, 2, 0);
                    }
                    Send(w);
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            finally
            {
                if (db != null) db.Dispose();
                client.Close();
            }
        }

        byte[] Read(out byte type)
        {
            var msg = new MemoryStream();
            var head = new byte[8];
            type = 0;
            while (true)
            {
                if (!Fill(head)) return null;
                type = head[0];
                var body = new byte[(head[2] << 8 | head[3]) - 8];
                if (!Fill(body)) return null;
                msg.Write(body, 0, body.Length);
                if ((head[1] & 1) != 0) return msg.ToArray();
            }
        }

        bool Fill(byte[] buf)
        {
            for (int got = 0, n; got < buf.Length; got += n)
                if ((n = net.Read(buf, got, buf.Length - got)) <= 0) return false;
            return true;
        }

        void Send(TdsWriter w)
        {
            byte[] data = w.Buf.ToArray();
            int chunk = packetSize - 8, at = 0;
            do
            {
                int n = Math.Min(chunk, data.Length - at);
                var packet = new byte[n + 8];
                packet[0] = 4;
                packet[1] = (byte)(at + n >= data.Length ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8); packet[3] = (byte)(n + 8);
                packet[6] = ++packetId;
                Array.Copy(data, at, packet, 8, n);
                net.Write(packet, 0, packet.Length);
                at += n;
            } while (at < data.Length);
        }

        void PreLogin(TdsWriter w)
        {
            // VERSION 11.0, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT ok, THREADID empty, MARS off.
            byte[][] options = { new byte[] { 11, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Byte(i); w.Byte(offset >> 8); w.Byte(offset); w.Byte(0); w.Byte(options[i].Length);
                offset += options[i].Length;
            }
            w.Byte(0xFF);
            foreach (var o in options) w.Bytes(o);
        }

        void Login(byte[] msg, TdsWriter w)
        {
            int size = BitConverter.ToInt32(msg, 8);
            string database = Encoding.Unicode.GetString(msg, BitConverter.ToUInt16(msg, 68), 2 * BitConverter.ToUInt16(msg, 70));
            // An empty catalog opens AudioService here; SQL Server would use the login's default
            // database instead.
            if (database == "") database = "AudioService";
            try
            {
                db = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(pgBase) { Database = database }.ConnectionString);
                db.Open();
            }
            catch (Exception e)
            {
                w.Error(4060, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed. (" + e.Message + ")");
                w.Done(0xFD, 2, 0);
                return;
            }
            w.EnvChange(1, database, "master");
            w.EnvChange(7, TdsWriter.Collation, new byte[0]);
            w.EnvChange(2, "us_english", "");
            w.Token(0xAD, t =>
            {
                t.Byte(1); t.Bytes(new byte[] { 0x74, 0, 0, 4 });
                t.BVarChar("Microsoft SQL Server"); t.Bytes(new byte[] { 11, 0, 0, 0 });
            });
            string oldSize = packetSize.ToString();
            if (size >= 512 && size <= 32767) packetSize = size;
            w.EnvChange(4, packetSize.ToString(), oldSize);
            w.Done(0xFD, 0, 0);
        }

        void Batch(byte[] msg, TdsWriter w)
        {
            int headers = BitConverter.ToInt32(msg, 0);
            string text = Encoding.Unicode.GetString(msg, headers, msg.Length - headers);
            var call = System.Text.RegularExpressions.Regex.Match(text, @"^\s*(exec(ute)?\s+)?((\[[^\]]+\]|\w+)(\.(\[[^\]]+\]|\w+))*)\s*;?\s*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (call.Success && Procedure(ProcName(call.Groups[3].Value)) != null)
                Call(ProcName(call.Groups[3].Value), new List<Param>(), w, false);
            else
                Query(text, new List<Param>(), w, false);
        }

        void Rpc(byte[] msg, TdsWriter w)
        {
            var r = new TdsReader(msg, BitConverter.ToInt32(msg, 0));
            int nameLen = r.UShort();
            int procId = nameLen == 0xFFFF ? r.UShort() : 0;
            string name = nameLen == 0xFFFF ? null : r.Chars(nameLen);
            r.UShort();
            var ps = new List<Param>();
            while (r.More)
            {
                var p = new Param { Name = r.BVarChar().TrimStart('@') };
                byte status = r.Byte();
                p.Output = (status & 1) != 0;
                p.Default = (status & 2) != 0;
                p.Type = r.Type();
                p.Value = r.Value(p.Type);
                ps.Add(p);
            }
            if (name == null && procId == 10)         // sp_executesql: statement, parameter list, parameters
            {
                string sql = (string)ps[0].Value;
                ps.RemoveRange(0, Math.Min(2, ps.Count));
                Query(sql, ps, w, true);
            }
            else if (name == null)
            {
                // Numbered procedures other than 10 get an error here, while SQL Server also runs
                // others by id, such as sp_prepare.
                w.Error(40000, 16, "Procedure id " + procId + " is not supported by this stand-in.");
                w.Done(0xFE, 2, 0);
            }
            else
                Call(ProcName(name), ps, w, true);
        }

        static string ProcName(string name)
        {
            string[] parts = name.Split('.');
            return parts[parts.Length - 1].Trim().Trim('[', ']');
        }
    }
}
