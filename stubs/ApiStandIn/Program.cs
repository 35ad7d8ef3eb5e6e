// Stand-in for the OAuth and FileManager API servers: starts Server until Enter.
using System;
using System.IO;

namespace ApiStandIn
{
    static class Program
    {
        /// <summary>ApiStandIn.exe [prefix, default http://127.0.0.1:8873/] [data folder, default data beside the exe]</summary>
        static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8873/";
            string data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            var server = new Server(prefix, data);
            server.Start();
            Console.WriteLine("Serving " + prefix + "iooauth/ and " + prefix + "ioapi/FileManager/ from " + Path.GetFullPath(data));
            // Enter stops it; with no input (started in the background) it runs until killed.
            if (Console.ReadLine() == null)
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            server.Stop();
        }
    }
}
