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
        /// Hosts the stand-ins on the given ports; a port 0 is a free port, the one that the stand-in bound when it started.
        /// </summary>
        public StandInHost(int soapPort = 0, int gatewayPort = 0, int imsPort = 0, int dataServerPort = 0)
        {
            Traders = ListedTrader.Load();
            Settings = new StandInSettings();
            Soap = new SoapStandIn(soapPort, Traders, Settings);
            Gateway = new GatewayStandIn(gatewayPort, Settings.GatewaySubsystem, GatewayTrader.Load(Traders));
            Ims = new ImsStandIn(imsPort, Soap.AuthService);
            DataServer = new DataServerStandIn(dataServerPort);
            Soap.SmartClient.GatewaySession = Gateway.LoggedOnTrader;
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
            DataServer.Start();
            Settings.GatewayPort = Gateway.Port;
            Settings.ImsPort = Ims.Port;
            Settings.DataServerPort = DataServer.Port;
        }

        public void Dispose()
        {
            DataServer.Dispose();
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
    }
}
