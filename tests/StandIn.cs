using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Tests
{
    /// <summary>Hosts the API stand-in of stubs/ on a free loopback port with its own data folder.</summary>
    public sealed class StandIn : IDisposable
    {
        public readonly string Prefix;
        public readonly string Data = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
        public ApiStandIn.Server Server;

        public StandIn()
        {
            Prefix = FreePrefix();
            Directory.CreateDirectory(Data);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "users.json"), Path.Combine(Data, "users.json"));
            Restart();
        }

        /// <summary>An http prefix on a loopback port that is free now.</summary>
        public static string FreePrefix()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string prefix = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            return prefix;
        }

        public string OAuth => Prefix + "iooauth/";
        public string FileManager => Prefix + "ioapi/FileManager/";

        /// <summary>A new server on the same port and data: every token handed out before is unknown.</summary>
        public void Restart()
        {
            Server?.Stop();
            Server = new ApiStandIn.Server(Prefix, Data);
            Server.Start();
        }

        public void Dispose()
        {
            Server.Stop();
            try { Directory.Delete(Data, true); } catch (IOException) { }
        }
    }
}
