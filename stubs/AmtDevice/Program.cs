// Stand-in for a managed computer's management firmware: starts it with the settings of
// AmtDevice.exe.config.
using System;
using System.Configuration;
using System.Threading;

namespace AmtDeviceStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            AmtDevice device = new AmtDevice(ConfigurationManager.AppSettings["User"], ConfigurationManager.AppSettings["Password"], ConfigurationManager.AppSettings["Version"]);
            int port = int.Parse(ConfigurationManager.AppSettings["Port"]);
            device.Start(port);
            device.Redirection.VncPort = int.Parse(ConfigurationManager.AppSettings["VncPort"]);
            device.Redirection.Start(int.Parse(ConfigurationManager.AppSettings["RedirectionPort"]));
            Console.WriteLine("Management firmware stand-in, version {0}, on 127.0.0.1:{1} (redirection {2})", device.Version, port, ConfigurationManager.AppSettings["RedirectionPort"]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
