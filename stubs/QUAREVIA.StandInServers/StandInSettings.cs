// Stand-in: where the stand-in servers of the trading platform listen, as the login answers give it to the client.
namespace QUAREVIA.StandInServers
{
    public sealed class StandInSettings
    {
        public StandInSettings()
        {
            GatewaySubsystem = 21;
            DataFeedVersion = 1;
        }

        /// <summary>Port of the gateway on 127.0.0.1 (GetTraderLoginInformation_2 gives it).</summary>
        public int GatewayPort { get; set; }

        /// <summary>NETS subsystem of the gateway, the TargetSubsystem of its ServiceInfo.</summary>
        public int GatewaySubsystem { get; set; }

        /// <summary>Port of the instrument metadata server (BalanceClient gives it, as a MetadataServer); 0: none.</summary>
        public int ImsPort { get; set; }

        /// <summary>Port of the market data server (BalanceClient gives it, as a DataServer); 0: none.</summary>
        public int DataServerPort { get; set; }

        /// <summary>Data feed version that the login information gives.</summary>
        public int DataFeedVersion { get; set; }
    }
}
