// Stand-in for Microsoft SQL Server: serves the valribex database's stored procedures on 127.0.0.1.
// Usage: SqlServerStandIn [port]   (default 14330, the port of the API's "valribex.database" setting)
using System;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var server = new TdsServer(args.Length > 0 ? int.Parse(args[0]) : 14330))
            {
                Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{server.Port}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
