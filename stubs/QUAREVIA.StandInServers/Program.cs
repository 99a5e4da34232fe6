// Stand-in servers of the trading platform, as one program: starts them (SOAP, gateway, IMS, data server) on 127.0.0.1 and runs until it is ended.
// Usage: QUAREVIA.StandInServers [soapPort [gatewayPort [imsPort [dataServerPort]]]]
using System;
using System.Globalization;
using System.Threading;

namespace QUAREVIA.StandInServers
{
    public static class Program
    {
        public const int DefaultSoapPort = 18080;
        public const int DefaultGatewayPort = 18081;
        public const int DefaultImsPort = 18082;
        public const int DefaultDataServerPort = 18083;

        public static void Main(string[] args)
        {
            using (var host = new StandInHost(port(args, 0, DefaultSoapPort), port(args, 1, DefaultGatewayPort), port(args, 2, DefaultImsPort),
                port(args, 3, DefaultDataServerPort)))
            {
                host.Start();
                Console.WriteLine("SmartClient: " + host.Soap.SmartClientUrl);
                Console.WriteLine("AuthService: " + host.Soap.AuthServiceUrl);
                Console.WriteLine("Gateway: 127.0.0.1:" + host.Gateway.Port + " subsystem " + host.Settings.GatewaySubsystem);
                Console.WriteLine("IMS: 127.0.0.1:" + host.Ims.Port + " subsystem " + ImsStandIn.Subsystem);
                Console.WriteLine("Data server: 127.0.0.1:" + host.DataServer.Port + " subsystem " + DataServerStandIn.Subsystem);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private static int port(string[] args, int index, int defaultPort)
        {
            return args.Length > index ? int.Parse(args[index], CultureInfo.InvariantCulture) : defaultPort;
        }
    }
}
