// Stand-in for the mesh server: starts it with the settings of MeshServer.exe.config.
// With --register it also adds itself to the custom mesh services that the program lists.
using System;
using System.Configuration;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using MeshInterface;

namespace MeshServerStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            int port = int.Parse(ConfigurationManager.AppSettings["Port"]);
            X509Certificate2 cert = new X509Certificate2(System.IO.Path.Combine(dir, ConfigurationManager.AppSettings["Certificate"]), ConfigurationManager.AppSettings["CertificatePassword"]);
            MeshServer server = new MeshServer(MeshServerData.Load(System.IO.Path.Combine(dir, ConfigurationManager.AppSettings["Data"])), cert);
            server.Start(port);
            MeshAccountsService web = new MeshAccountsService(server);
            web.Start(int.Parse(ConfigurationManager.AppSettings["WebPort"]));
            Console.WriteLine("Mesh server stand-in on 127.0.0.1:{0}, key hash {1}; account web service on 127.0.0.1:{2}", server.Port, server.KeyHash, web.Port);
            if (Array.IndexOf(args, "--register") >= 0)
            {
                MeshServiceInfo.AddCustomService(new MeshServiceInfo("Mesh server stand-in", "127.0.0.1", server.Port, server.KeyHash, new Uri("https://127.0.0.1:" + server.Port + "/"), false, null));
                Console.WriteLine("Added to the custom mesh services.");
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
