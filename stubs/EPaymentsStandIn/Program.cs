// Stand-in, not the real service: starts StandInServer on its own (see StandInServer.cs).
using System;

namespace EPaymentsStandIn
{
    public static class Program
    {
        /// <summary>
        /// mono EPaymentsStandIn.exe [prefix] [username] [password]
        /// </summary>
        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : StandInServer.DefaultPrefix;
            var username = args.Length > 1 ? args[1] : "standin";
            var password = args.Length > 2 ? args[2] : "standin";
            using (var server = new StandInServer(prefix, username, password))
            {
                server.Start();
                Console.WriteLine("Listening on " + prefix + ", sign-in " + username + ". Press Enter to stop.");
                Console.ReadLine();
            }
        }
    }
}
