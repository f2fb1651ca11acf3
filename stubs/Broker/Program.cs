// Stand-in for the broker web service, which can't be had here: see BrokerServer.
using System;

namespace Broker
{
    class Program
    {
        /// <summary>
        /// Serves at the address given on the command line, else at the one src/App.config names,
        /// until Enter is pressed.
        /// </summary>
        static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:8731/broker/";
            BrokerServer server = new BrokerServer();
            server.Start(prefix);
            Console.WriteLine("Broker stand-in at " + prefix + ", Enter stops it.");
            Console.ReadLine();
            server.Stop();
        }
    }
}
