// SQL Server stand-in for the Libs tests and example: a small server that speaks SqlClient's TDS
// protocol (MS-TDS 7.4) on 127.0.0.1 and runs the SQL on SQLite, one file per database in the data
// folder. Usage: SqlServer <port> <data folder>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: SqlServer <port> <data folder>");
                return 2;
            }
            string dataFolder = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(dataFolder);
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:{0}, data in {1}", port, dataFolder);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread thread = new Thread(() => new TdsSession(client, dataFolder).Run()) { IsBackground = true };
                thread.Start();
            }
        }
    }
}
