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
            Console.WriteLine("Management firmware stand-in, version {0}, on 127.0.0.1:{1}", device.Version, port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
