// The transport contracts as CQGAPIClasses.cs declares them (lines 429-540 and ConnectionQuality).
// CQGAPIClasses.cs also holds gateway and logon types that cannot be built yet; this file
// leaves the build when CQGAPIClasses.cs comes in.
namespace QUAREVIA.Trader.DataAccess.Network {
public enum PayloadDataType : short
{
	LegacyPacket,
	PackedBinary,
	Dialogue,
	TimeSeries,
	Gateway,
	Monologue,
}
}
namespace QUAREVIA.Trader.DataAccess.Network.Unicaster {
public enum ConnectionStatus : byte
{
	Uninitialized,
	Connected,
	Disconnected,
	ForcedClosed,
	NetworkUnavailable,
	RequiresReconfiguration,
}
public interface IClientChannel : System.IDisposable
{
	bool HasValidSession
	{
		get;
	}
	bool Send(PayloadDataType payloadType, byte[] payloadData);
	void Subscribe(PayloadDataType payloadDataType, System.Action<PayloadBase> subscriber);
	void Unsubscribe(PayloadDataType payloadDataType, System.Action<PayloadBase> subscriber);
}
public interface IInboundChannel : IClientChannel, System.IDisposable
{
	System.Boolean IsIpcChannel { get; }
	System.UInt32 ChannelId { get; }
	void Close(QUAREVIA.DotNets.NetsDisconnectCode code);
	event System.Action<IInboundChannel> ChannelClosed;
}
public interface INetworkAvailabilityChangeMediator
{
	event System.Net.NetworkInformation.NetworkAvailabilityChangedEventHandler NetworkAvailabilityChanged;
}
public interface IOutboundChannel : IClientChannel, System.IDisposable
{
	event System.Action<ChannelFailoverEventArgs> ChannelFailover;
	event System.Action<ConnectionQualityEstimatedEventArgs> ConnectionQualityEstimated;
	System.Boolean IsConnectedAndHasValidSession { get; }
	void SetFailoverStrategy(FailoverStrategy.IFailoverStrategyFactory failoverStrategyFactory);
}
internal interface IOutboundChannelInternal : IOutboundChannel, IClientChannel, System.IDisposable
{
	void SetConfiguration(Configuration.ChannelConfiguration configuration);
	void ForceChannelFailover(bool emulateConnectionTimeout);
	void StopReconnectingChannel();
}
public interface IServerChannel : System.IDisposable
{
	void Start(ServerChannelConfiguration configuration);
	void Stop();
	event System.Action<IInboundChannel> NewChannelAccepted;
}
[QUAREVIA.Trader.Core.ComponentFramework.ComponentName("Unicaster")]
public interface IUnicasterFramework : System.IDisposable, QUAREVIA.Trader.Core.ComponentFramework.IRunnableComponent
{
	IOutboundChannel GetChannel(UnicasterChannels channel);
	IOutboundChannel GetChannel(UnicasterChannels channel, bool autoCreate);
	void ConfigureChannel(UnicasterChannels channel, System.Collections.Generic.IList<Configuration.TargetConfiguration> targetConfigurations, uint securityId, byte[] securityToken);
	void ConfigureChannel(UnicasterChannels channel, System.Collections.Generic.IList<Configuration.TargetConfiguration> targetConfigurations, uint securityId, byte[] securityToken, int subsystemId);
	IServerChannel CreateServerChannel();
	void StopReconnectingChannels();
	bool IsRunning { get; }
}
public enum UnicasterChannels : byte
{
	/// <summary>
	/// Gateway request/answer channel (within cluster)
	/// </summary>
	Gateway = 0,
	/// <summary>
	/// Requests go to Instrument service (live updates/etc)
	/// </summary>
	InstrumentMetadataServer = 1,
	/// <summary>
	/// Channel for requesting instrument data
	/// </summary>
	DataServer = 2,
	/// <summary>
	/// SecBuf channel (outside clusters)
	/// </summary>
	SecBuf = 3,
	/// <summary>
	/// Channel for requesting Login
	/// </summary>
	LoginServer = 4,
}
}
namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy {
public interface IFailoverStrategy : System.IDisposable
{
	bool AllowReconnection { get; }
	bool NetworkAvailable { get; set; }
	int GetNextAddressIndex();
	void StartChannelTracking();
	void StopChannelTracking();
	void ReportFailoverEvent(string eventName);
	bool RequiresConfiguration { get; }
}
public interface IFailoverStrategyFactory
{
	IFailoverStrategy CreateFailoverStrategy(int addressListCount, string channelName, System.Action<NextAddressEventArgs> callback);
}
}
namespace QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState {
public enum ConnectionQuality
{
	None,
	Normal,
	Slow,
	Unavailable,
}
}
