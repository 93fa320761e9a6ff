// Stand-in for the notification (e-mail) service: takes its SOAP calls on 127.0.0.1 and writes each
// message to an outbox folder and to the console.
// Usage: NotificationServiceStandIn [port] [outbox folder]   (defaults 5080, the port of the API's
// NotificationServiceUrl setting, and ./outbox)
using System;
using System.Threading;

namespace NotificationServiceStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var server = new NotificationServer(args.Length > 0 ? int.Parse(args[0]) : 5080, args.Length > 1 ? args[1] : "outbox"))
            {
                Console.WriteLine($"Notification service stand-in listening on 127.0.0.1:{server.Port}, outbox {server.Outbox}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
