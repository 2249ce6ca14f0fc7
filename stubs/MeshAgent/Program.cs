// Stand-in for the local mesh agent: starts it with the settings of MeshAgent.exe.config.
using System;
using System.Configuration;
using System.Threading;
using MeshServerStandIn;

namespace MeshAgentStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            int port = int.Parse(ConfigurationManager.AppSettings["Port"]);
            MeshAgent agent = new MeshAgent(MeshServerData.Load(System.IO.Path.Combine(dir, ConfigurationManager.AppSettings["Data"])), ConfigurationManager.AppSettings["Self"]);
            agent.Start(port);
            Console.WriteLine("Mesh agent stand-in ({0}) on 127.0.0.1:{1}", ConfigurationManager.AppSettings["Self"], port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
