// Stands in for SQL Server and its Browser service: listens for the TDS 7.4 calls SqlClient makes on
// 127.0.0.1 (appSetting Port, 1433 by default), answers SQL Browser requests on UDP 1434 with that
// port for any instance name, and runs the calls in PostgreSQL through Npgsql (appSetting
// PostgreSQL; the catalog named at login is the PostgreSQL database used).
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    class Program
    {
        static void Main(string[] args)
        {
            int port = int.Parse(ConfigurationManager.AppSettings["Port"] ?? "1433");
            string pg = ConfigurationManager.AppSettings["PostgreSQL"];
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() => Browser(port)) { IsBackground = true }.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + " (browser on UDP 1434)");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new TdsSession(client, pg).Run()) { IsBackground = true }.Start();
            }
        }

        // SSRP: 0x04 + instance name asks for that instance's TCP port; 0x02/0x03 for every instance.
        static void Browser(int port)
        {
            var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434));
            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] req = udp.Receive(ref from);
                if (req.Length == 0 || req[0] < 2 || req[0] > 4) continue;
                string instance = req[0] == 4 ? Encoding.ASCII.GetString(req, 1, req.Length - 1).TrimEnd('\0') : "MSSQLSERVER";
                byte[] text = Encoding.ASCII.GetBytes("ServerName;" + Environment.MachineName + ";InstanceName;" + instance +
                    ";IsClustered;No;Version;11.0.0.0;tcp;" + port + ";;");
                byte[] resp = new byte[3 + text.Length];
                resp[0] = 5; resp[1] = (byte)text.Length; resp[2] = (byte)(text.Length >> 8);
                text.CopyTo(resp, 3);
                udp.Send(resp, resp.Length, from);
            }
        }
    }
}
