// Stand-in servers of the trading platform hosted together on 127.0.0.1 (by the program, and by the tests in-process):
// the SmartClient and AuthService web services, the gateway, the IMS and the data server, sharing the traders of traders.txt.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace QUAREVIA.StandInServers
{
    public sealed class StandInHost : IDisposable
    {
        /// <summary>
        /// Hosts the stand-ins on the given ports; a port 0 is a free port, except for the data server (0: none).
        /// </summary>
        public StandInHost(int soapPort = 0, int gatewayPort = 0, int imsPort = 0, int dataServerPort = 0)
        {
            Traders = ListedTrader.Load();
            Settings = new StandInSettings
            {
                GatewayPort = orFreePort(gatewayPort),
                ImsPort = orFreePort(imsPort),
                DataServerPort = dataServerPort
            };
            Soap = new SoapStandIn(orFreePort(soapPort), Traders, Settings);
            Gateway = new GatewayStandIn(Settings.GatewayPort, Settings.GatewaySubsystem, GatewayTrader.Load(Traders));
            Ims = new ImsStandIn(Settings.ImsPort, Soap.AuthService);
            DataServer = dataServerPort == 0 ? null : new DataServerStandIn(dataServerPort);
        }

        public IList<ListedTrader> Traders { get; private set; }
        public StandInSettings Settings { get; private set; }
        public SoapStandIn Soap { get; private set; }
        public GatewayStandIn Gateway { get; private set; }
        public ImsStandIn Ims { get; private set; }
        public DataServerStandIn DataServer { get; private set; }

        public void Start()
        {
            Soap.Start();
            Gateway.Start();
            Ims.Start();
            if (DataServer != null)
            {
                DataServer.Start();
            }
        }

        public void Dispose()
        {
            if (DataServer != null)
            {
                DataServer.Dispose();
            }
            Ims.Dispose();
            Gateway.Dispose();
            Soap.Dispose();
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static int orFreePort(int port)
        {
            return port == 0 ? FreePort() : port;
        }
    }
}
