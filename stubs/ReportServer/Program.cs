// Stand-in for the maker's web service: starts it with the settings of ReportServer.exe.config.
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace ReportServerStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            ReportServer server = new ReportServer(Path.Combine(dir, ConfigurationManager.AppSettings["Latest"]), Path.GetFullPath(ConfigurationManager.AppSettings["Log"]));
            int port = server.Start(int.Parse(ConfigurationManager.AppSettings["Port"]));
            Console.WriteLine("Report server stand-in on 127.0.0.1:{0}; the latest version from {1}; reports kept in {2}", port, server.LatestFile, server.LogFile);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
