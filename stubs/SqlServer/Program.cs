// A small stand-in for Microsoft SQL Server, used for development and tests: it speaks TDS 7.4 on
// 127.0.0.1 to the SqlClient of the project's programs and hands every request on to MariaDB
// (stored procedures by name become CALLs, T-SQL text is rewritten into MariaDB's dialect).
//
//   dotnet SqlServer.dll --port <tdsPort> --mysql-port <mariadbPort>
using System.Net;
using System.Net.Sockets;

namespace SqlServer;

static class Program
{
    static int Main(string[] args)
    {
        int port = 14330, mysqlPort = 33061;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--mysql-port") mysqlPort = int.Parse(args[i + 1]);
            else { Console.Error.WriteLine($"unknown option {args[i]}"); return 2; }
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{port}, MariaDB on 127.0.0.1:{mysqlPort}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            new Thread(() => new Client(client, mysqlPort).Run()) { IsBackground = true }.Start();
        }
    }
}
