// Stands in for the monitoring service: serves its HTTP requests on 127.0.0.1 from a data file and,
// with --helper, starts the helper program (BraviRa) the way the service does.
using System;
using System.Threading;

namespace MonitorService
{
    public class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2 && !(args.Length == 4 && args[2] == "--helper"))
            {
                Console.Error.WriteLine("usage: mono MonitorService.exe <port> <datafile> [--helper <path to BraviRa.exe>]");
                return 2;
            }
            int port = Convert.ToInt32(args[0]);
            Server server = new Server(port, args[1]);
            server.Start();
            Server.Print("LISTENING http://127.0.0.1:{0}/", port);
            if (args.Length == 4)
            {
                int rc = HelperLauncher.Run(args[3], port);
                server.Stop();
                Environment.Exit(rc);
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
