// Stand-in for the game's update server and the New Relic Insights collector: the console program.
// Arguments: [port, default 8765] [root folder, default www/ beside the program].
using System;
using System.IO;
using System.Threading;

namespace UpdateServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            string root = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "www");
            using (UpdateServer server = new UpdateServer(root, port))
            {
                Console.WriteLine($"Serving {root} at {server.BaseUrl}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
