using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.Gateway {
namespace GatewayAuthentificationManager {
public interface IPasswordChangeCallback
{
	void ChangePassword(System.Security.SecureString oldPassword, System.Security.SecureString newPassword, System.Action<Protocol.PasswordChangeResults> callback);
	void Discard();
}
public interface IPasswordChangeProvider
{
	void RequestPasswordChange(IPasswordChangeCallback callback);
}
public interface ITraderAgreementAcceptanceProvider
{
	void RequestAcceptance(string url, System.Action<bool> callback);
	void CancelAndCloseDialog();
}
public interface IAuthenticationPasswordProvider
{
	void RequestPasswords(RequestPasswordInfo[] requests, System.Action<ResponsePasswordInfo[]> passwordsCallback);
	void CancelRequest();
}
[QUAREVIA.Trader.Core.ComponentFramework.ComponentName("GatewayAuthentificationManager")]
public interface IGatewayAuthentificationManager
{
	void RequestPasswordChange(IPasswordChangeCallback passwordChangeCallback);
	void RequestTextPasswords(RequestPasswordInfo[] requests, System.Action<ResponsePasswordInfo[]> callback);
	void RequestTraderAgreementAcceptance(string url, System.Action<bool> processTraderAgreementAcceptance);
	void RegisterProvider(IPasswordChangeProvider passwordChangeProvider);
	void RegisterProvider(IAuthenticationPasswordProvider authenticationPasswordProvider);
	void RegisterProvider(ITraderAgreementAcceptanceProvider traderAgreementAcceptanceProvider);
	void CancelAll();
}
}
}
namespace QUAREVIA.Trader.DataAccess.Gateway {
namespace Protocol {
public enum GatewayGuidType
{
	CompoundOrder,
	Order,
}
public enum LogonServerTypes
{
	PasswordRequest,
	TraderAgreementRequest,
	LogonResult,
	PasswordChangeResult,
}
public enum MessageSeverity
{
	Log,
	Info,
	Warning,
	Error,
}
}
namespace Protocol.Accounts {
public static class AccountBalanceXMLColumns
{
	public const string RequestName = "getpreviousbalances";
	public const string GWAccountID_columnName = "gwacctid";
	public const string StatementDate_columnName = "stmtdate";
	public const string Currency_columnName = "currency";
	public const string Balance_columnName = "balance";
	public const string TotalValue_columnName = "totalvalue";
	public const string OTE_columnName = "ote";
	public const string UPL_columnName = "upl";
	public const string MVO_columnName = "mvo";
	public const string CashExcess_columnName = "cashexcess";
	public const string Collaterals_columnName = "collaterals";
	public const string InitMargin_columnName = "initmargin";
	public const string MaintMargin_columnName = "maintmargin";
}
public static class AccountInstrumentsXMLColumns
{
	public const string RequestName = "allowedinstruments";
	public const string AccountID_columnName = "acctid";
	public const string Instrument_columnName = "instrument";
	public const string DisplayScale_columnName = "displaypricescale";
}
public static class AllowedMarketDataXMLColumns
{
	public const string RequestName = "getallowedmarketdata";
	public const string IsExchange_columnName = "is_exchange";
	public const string Identifier_columnName = "identifier";
	public const string EntitlementType_columnName = "entitlement_type";
}
public static class ContractRootSettingsXMLColumns
{
	public const string RequestName = "getcontractrootsettings";
	public const string ContractRootName_columnName = "ContractRootName";
	public const string PositionTrackingTypeId_columnName = "PositionTrackingTypeID";
	public const string SpeculationTypeAllowed_columnName = "SpeculationTypeAllowed";
}
public static class CurrentDayFillsXMLColumns
{
	public const string RequestName = "getcurrentdayfills";
	public const string GWAccountID_columnName = "gwacctid";
	public const string Contract_columnName = "contract";
	public const string FutOpt_columnName = "ctype";
	public const string Currency_columnName = "currency";
	public const string Quantity_columnName = "qty";
	public const string Side_columnName = "side";
	public const string TradeDate_columnName = "gmttime";
	public const string Price_columnName = "price";
	public const string TradeID_columnName = "gwtradeid";
	public const string OrderID_columnName = "gworderid";
	public const string TransactionID_columnName = "gwtransid";
	public const string StatementDate_columnName = "stmtdate";
	public const string DisplayPrice_columnName = "dprice";
	public const string LegNumber_columnName = "legnum";
	public const string ExchangeContractName_columnName = "unmapped_contract";
	public const string TraderFullName_columnName = "trader_name";
	public const string SpeculationType_columnName = "speculationtype";
}
public static class OpenPositionsXMLColumns
{
	public const string RequestName = "getpreviousclosepositions";
	public const string GWAccountID_columnName = "gwacctid";
	public const string StatementDate_columnName = "stmtdate";
	public const string Contract_columnName = "contract";
	public const string FutOpt_columnName = "ctype";
	public const string Currency_columnName = "currency";
	public const string Quantity_columnName = "qty";
	public const string Side_columnName = "side";
	public const string TradeDate_columnName = "tradedate";
	public const string Price_columnName = "price";
	public const string DisplayPrice_columnName = "dprice";
	public const string PositionPriceStyleId_columnName = "positionpricestyleid";
	public const string SpeculationType_columnName = "speculationtype";
}
public static class OrderEnablementsXMLColumns
{
	public const string RequestName = "orderenablements";
	public const string FCMID_columnName = "fcmid";
	public const string Instrument_columnName = "instrument";
	public const string Enablements_columnName = "enablement";
}
public static class TraderFeatureEnablementsXMLColumns
{
	public const string RequestName = "traderfeatureenablements";
	public const string EnablementId_columnName = "enablementid";
}
}
namespace Protocol.Enablements {
[System.Flags]
public enum EnablementsOrderDuration
{
	NONE = 0,
	DAY = 1,
	GTC = 2,
	GTD = 4,
	OO = 8,
	FAK = 16,
	FOK = 32,
	OC = 64,
	GTT = 128,
}
[System.Flags]
public enum EnablementsOrderModifier
{
	WITHOUTINSTRUCTIONS = 0,
	AON = 1,
	ICBRG = 2,
	QTS = 4,
	TRAIL = 8,
	RESERVED10 = 16,
	FUNARI = 32,
	MIT = 64,
}
public enum EnablementsOrderType
{
	Market = 1,
	Limit = 2,
	Stop = 3,
	StopLimit = 4,
	SyntheticMarket = 5,
	SyntheticStop = 6,
	SyntheticStopLimit = 7,
	SyntheticLimit = 10,
}
[System.Flags]
public enum TradingInterfaceEnablements : ushort
{
	None = 0,
	Obsolete0 = 1,
	Obsolete1 = 2,
	Obsolete2 = 4,
	SkipNonFastClickConfirmations = 8,
	SkipNonDDTFastClickConfirmations = 16,
	HeadsUp = 32,
	OrderView = 64,
	Obsolete7 = 128,
	ResponsiveDOMTrader = 256,
	DynamicDOMTrader = 512,
	PriceFastClick = 1024,
	BuySellFastClick = 2048,
	SkipDDTFastClickConfirmations = 4096,
	Obsolete13 = 8192,
	Obsolete14 = 16384,
	Obsolete15 = 32768,
	All = 8056,
}
}
namespace Protocol.Enablements.Responses {
[System.Flags]
public enum EntitlementType
{
	None = 0,
	ExchangePrimaryService = 1,
	ExchangeDelayedData = 2,
	ExchangeDOMData = 4,
	TimeAndSalesData = 8,
	IntradayBars = 16,
	DailyWeeklyMonthlyBars = 32,
}
public enum PositionTrackingType
{
	NetPosition,
	LongShortWithImpliedClose,
	LongShortWithExplicitClose,
}
}
namespace Protocol.EventArgs {
public enum EnvironmentChangeType
{
	UNSUPPORTED = -1,
	STATEMENT_EVENT = 0,
	CURRENT_DAY_STATEMENT = 1,
	CURRENT_DAY_POSITION = 2,
	CURRENT_DAY_BALANCE = 3,
	CURRENT_DAY_CURRENCY = 4,
	STATEMENT_EVENT_EX = 5,
	ACCOUNT_AUTHORIZATION = 6,
}
public enum GatewayErrors
{
	/// <summary>
	/// 116 + 550
	/// </summary>
	SM_BASE_ERROR = 666,
	/// <summary>
	/// Symbol Manager error (n is a symbol id)
	/// '666' ERR_Q_BROKEN = SM_BASE_ERROR;
	/// </summary>
	ERROR_Q_BROKEN = 666,
	/// <summary>
	/// Bad query format. See the Vender Gateway API help desktop application for further information
	/// </summary>
	ERROR_Q_BAD_FORMED_XML = 667,
	/// <summary>
	/// Message ID field should be unique
	/// Query format should be consistent with DB structure.
	/// </summary>
	ERROR_Q_NOT_UNIQUE = 668,
	/// <summary>
	/// Service error - failed to create IPC message
	/// '669' ERR_QP_IPC_MESSAGE_CREATION_PROBLEM
	/// </summary>
	ERROR_QP_IPC_MESSAGE_CREATION_PROBLEM = 669,
	/// <summary>
	/// Trader not authorized to access data
	/// '670' ERR_QP_ACCESS_NOT_AUTHORIZED
	/// </summary>
	ERROR_QP_ACCESS_NOT_AUTHORIZED = 670,
	/// <summary>
	/// [Order Processor] Revised Not Ready (RNR) broken
	/// '676' ERROR_OP_RNR_BROKEN
	/// </summary>
	ERROR_OP_RNR_BROKEN = 676,
	/// <summary>
	/// The order Driver is not subscribed to Reliable Multicast Server. Please check the status of Reliable Multicast Server.
	/// If the Reliable Multicast Server is down, there is a built-in re-connect retry logic. After reopening Order Driver, you will resume the session manually.
	/// '677' ERROR_OP_NOT_SUBSCRIBED
	/// </summary>
	ERROR_OP_NOT_SUBSCRIBED = 677,
	/// <summary>
	/// Order Processor Service error - failed to create IPC message
	/// '678' ERROR_OP_IPC_MESSAGE_CREATION_PROBLEM
	/// </summary>
	ERROR_OP_IPC_MESSAGE_CREATION_PROBLEM = 678,
	/// <summary>
	/// Order Processor Service general IPC error
	/// '679' ERROR_OP_IPC_PROBLEM
	/// </summary>
	ERROR_OP_IPC_PROBLEM = 679,
	/// <summary>
	/// Service error - No IPC connection
	/// '680' ERROR_OP_IPC_CONNECTION_PROBLEM
	/// </summary>
	ERROR_OP_IPC_CONNECTION_PROBLEM = 680,
	/// <summary>
	/// [Order Processor] Revised Already Rejected (RAR). Your order has been rejected.
	/// '681' ERROR_OP_RAR_ORDER_PROCESSING_FAILURE
	/// </summary>
	ERROR_OP_RAR_ORDER_PROCESSING_FAILURE = 681,
	/// <summary>
	/// A compound order includes legs of different accounts
	/// '682' ERROR_OP_MULTIPLE_ACCOUNTS_IN_COMPOUND_ORDER
	/// </summary>
	ERROR_OP_MULTIPLE_ACCOUNTS_IN_COMPOUND_ORDER = 682,
	/// <summary>
	/// Order timeout has occured waiting for RM/or sender.
	/// </summary>
	ERROR_OP_PENDING_ORDER_TIMED_OUT = 683,
	/// <summary>
	/// Gateway order rate exceeded.
	/// </summary>
	ERROR_OP_ORDER_RATE_EXCEEDED = 684,
	/// <summary>
	/// Problem with transaction user request. May indicate an order function error such as modifying an order that already filled.
	/// </summary>
	ERROR_OP_ORDER_USER_REQUEST_PROBLEM = 685,
	/// <summary>
	/// Gateway - not authorized to access data
	/// '707' ERROR_G_ACCESS_NOT_AUTHORIZED
	/// </summary>
	ERROR_G_ACCESS_NOT_AUTHORIZED = 707,
	/// <summary>
	/// Gateway - encountered error while trying to read from stream
	/// '708' ERROR_G_FAILED_TO_PARSE
	/// </summary>
	ERROR_G_FAILED_TO_PARSE = 708,
	/// <summary>
	/// Server received A MarketData performance structure, which it doesn't recognize.
	/// '709' ERROR_MD_NOT_RECOGNIZABLE
	/// </summary>
	ERROR_MD_NOT_RECOGNIZABLE = 709,
	/// <summary>
	/// Trader has received an exception (transparently propagated from Query, Symbol server) from the server
	/// '710' ERROR_G_EXCEPTION
	/// </summary>
	ERROR_G_EXCEPTION = 710,
}
public enum QueryManagerErrors
{
	QM_S_OK = 0,
	/// <summary>
	/// QM_E_INTERNAL - Internal system error
	/// </summary>
	QM_E_INTERNAL = 1,
	/// <summary>
	/// QM_E_INTERNAL_DB - Internal system error: DataBase Method Call failed
	/// </summary>
	QM_E_INTERNAL_DB = 2,
	/// <summary>
	/// QM_E_OLEDB - Internal system error: OLE-DB call failed
	/// </summary>
	QM_E_OLEDB = 3,
	/// <summary>
	/// QM_E_BAD_QUERY - Bad SQL-query got into the queue
	/// </summary>
	QM_E_BAD_QUERY = 4,
	/// <summary>
	/// QM_E_SHUTDOWN - QFW is shutting down
	/// </summary>
	QM_E_SHUTDOWN = 5,
	/// <summary>
	/// QM_E_DELIVERY - Error while delivering answer
	/// </summary>
	QM_E_DELIVERY = 6,
	/// <summary>
	/// QM_E_INVALID_PARAMS - Invalid parameters specified to the SQL-call
	/// </summary>
	QM_E_INVALID_PARAMS = 7,
}
}
}
namespace QUAREVIA.Trader.DataAccess.Gateway {
namespace Protocol.OrderAction {
#if CQGAPICLASSES_DUPLICATES // built from the fuller copy, QUAREVIA.Trader.CoreComponents/Gateway.Protocol/OrderAction/AllOrdersFilter.cs
public enum AllOrderFilterSide
{
	Buy,
	Sell,
	All,
}
public enum AllOrderFilterWhich
{
	Mine,
	All,
}
#endif
public interface ICompoundOrderMessage
{
	System.Guid CompoundGuidFromClient
	{
		get;
	}
	GatewayId CompoundOrderIdFromClient
	{
		get;
	}
	CompoundOrderType CompoundType
	{
		get;
	}
	System.Collections.IEnumerable AllMessages
	{
		get;
	}
}
interface IOrderMessage
{
	object XMLItem
	{
		get;
	}
}
}
}
namespace QUAREVIA.Trader.DataAccess.Gateway {
namespace Protocol.UEName {
[QUAREVIA.Trader.Core.ComponentFramework.ComponentName("UENameProvider")]
public interface IUENameProvider
{
	string GetNewOrderName(OrderMetrics metrics);
	string GetModifyOrderName(OrderMetrics metrics);
	string GetCancelationOrderName(OrderMetrics metrics);
	string GetCancelationAllOrderName(OrderMetrics metrics);
	string GetDeliveryTypeLetter();
}
}
}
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
namespace QUAREVIA.Trader.DataAccess.SCWebService {
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2114.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://quarevia.com/webservices/")]
public enum UpdateStatus
{
	Unavailable,
	Available,
	Required,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2053.0")]
public delegate void CheckForUpdateCompletedEventHandler(object sender, CheckForUpdateCompletedEventArgs e);
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2053.0")]
public delegate void GetFeatureEnablementsCompletedEventHandler(object sender, GetFeatureEnablementsCompletedEventArgs e);
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2053.0")]
public delegate void GetFeatureEnablements_2CompletedEventHandler(object sender, GetFeatureEnablements_2CompletedEventArgs e);
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2053.0")]
public delegate void GetFeatureEnablements_4_1CompletedEventHandler(object sender, GetFeatureEnablements_4_1CompletedEventArgs e);
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2053.0")]
public delegate void GetTraderLoginInformationCompletedEventHandler(object sender, GetTraderLoginInformationCompletedEventArgs e);
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2053.0")]
public delegate void GetTraderLoginInformation_2CompletedEventHandler(object sender, GetTraderLoginInformation_2CompletedEventArgs e);
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2053.0")]
public delegate void ParseOrdersCompletedEventHandler(object sender, ParseOrdersCompletedEventArgs e);
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2053.0")]
public delegate void ParseOrdersExtCompletedEventHandler(object sender, ParseOrdersExtCompletedEventArgs e);
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2053.0")]
public delegate void ParseOrdersExt_4_1CompletedEventHandler(object sender, ParseOrdersExt_4_1CompletedEventArgs e);
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2053.0")]
public delegate void ParseOrdersExt_4_9CompletedEventHandler(object sender, ParseOrdersExt_4_9CompletedEventArgs e);
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2053.0")]
public delegate void ParseOrders_4_1CompletedEventHandler(object sender, ParseOrders_4_1CompletedEventArgs e);
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2053.0")]
public delegate void ReportQUAREVIATraderErrorCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2053.0")]
public delegate void ReportSCErrorCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2053.0")]
public delegate void RequestDemoLoginCompletedEventHandler(object sender, RequestDemoLoginCompletedEventArgs e);
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2053.0")]
public delegate void RequestDemoLogin_4_1CompletedEventHandler(object sender, RequestDemoLogin_4_1CompletedEventArgs e);
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2053.0")]
public delegate void SetTraderAcceptanceCompletedEventHandler(object sender, SetTraderAcceptanceCompletedEventArgs e);
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2053.0")]
public delegate void SetTraderAcceptance_4_1CompletedEventHandler(object sender, SetTraderAcceptance_4_1CompletedEventArgs e);
}
namespace QUAREVIA.Trader.DataAccess.SessionManager {
public enum LoggingState
{
	LoggedOn,
	LoggedOff
}
public enum RTDEnablements
{
	None = 0,
	RtdEnabled = 1,
}
public enum TCAEnablements
{
	None = 0,
	Limit3Dom = 1,
	Limit10Dom = 2,
}
}
namespace QUAREVIA.Trader.DataAccess.Gateway {
/// <summary>
/// Logical session with the gateway.
/// </summary>
/// <remarks>
/// <para>
/// The IGatewaySession methods are usually non-blocking. A client may use <see cref="ExecuteCommand"/>
/// to perform requests without blocking the calling thread.
///</para>
/// </remarks>
[ComponentName("GatewaySession")]
public interface IGatewaySession : QUAREVIA.Trader.DataAccess.SessionManager.Session.ILogicalSession
{
	event Action<Core.Exceptions.QUAREVIALocalizableException> ForcedLogoffEvent;
	event Action<Protocol.GatewayOrderStatus[], Protocol.GatewayTrailingPrice[]> OrderEvent;
	event Action<Byte[]> OrderEventMessageReceived;
	event Action<Protocol.CMessageMessage> CMessageEvent;
	event Action<Protocol.RejectMessage> RejectMessage;
	event Action<AccountData[]> AccountsReceived;
	event Action ConnectStarted;
	event Action ReLoginStarted;
	event Action<QUAREVIA.Trader.DataAccess.Gateway.Protocol.EnvironmentChangeMessage> EnvironmentEventReceived;

	int SessionId { get; }
	string SessionToken { get; }
	int LocationId { get; }
	int GatewayTraderId { get; }
	int InactivityTimeout { get; }
		
	/// <summary>
	/// Executes a gateway command.
	/// </summary>
	/// <param name="gatewayCommand">gateway command executer</param>
	void ExecuteCommand(IGatewayCommand gatewayCommand);
	
	/// <summary>
	/// Sends a message to the gateway.
	/// </summary>
	/// <param name="message">Gateway message</param>
	void SendMessageToGateway(Protocol.GatewayRequestMessage message);

	/// <summary>
	/// Requests changing of user's password.
	/// </summary>
	/// <param name="oldPassword">gateway account password</param>
	/// <param name="newPassword">new password</param>
	/// <param name="callback">is called to notify when an operation is finished.
	/// Keep in mind the situation if the operation wasn't completed by some reason. In this case callback is called with null value.
	/// </param>
	void ChangePassword(SecureString oldPassword, SecureString newPassword, Action<Protocol.PasswordChangeResults> callback);
		
	/// <summary>
	/// Sends a logon message to the gateway.
	/// </summary>
	/// <param name="message">Gateway message</param>
	/// <param name="callback">is called to notify when an operation is finished.
	/// Keep in mind the situation if the operation wasn't completed by some reason. In this case callback is called with null value. 
	/// </param>
	void SendLogonMessage(Protocol.LogonMessage message, Action<Protocol.GatewayResponseMessage> callback);

	/// <summary>
	/// Sends a logoff message to the gateway.
	/// Response could be null if an error occurred.
	/// </summary>
	void SendLogoffMessage(Action<Protocol.GatewayResponseMessage> callback);
		
	/// <summary>
	/// Sends a C2SQuery message to the gateway.
	/// </summary>
	/// <param name="queryMessage">Gateway message</param>
	/// <param name="callback">is called to notify when a query execution is finished.
	/// Keep in mind the situation if the operation wasn't completed by some reason. In this case callback is called with null value. 
	/// </param>
	void Query(Protocol.C2SQueryMessage queryMessage, Action<Protocol.S2CQueryResponse> callback);

	/// <summary>
	/// Sends a raw message to the gateway.
	/// </summary>
	/// <param name="xmlGatewayMessage">XML gateway message</param>
	void SendRawXmlMessage(string xmlGatewayMessage);

	/// <summary>
	/// Sends a raw message to the gateway.
	/// </summary>
	/// <param name="messageId">message identifier</param>
	/// <param name="xmlGatewayMessage">XML gateway message</param>
	/// <param name="callback">is called to notify when a S2CQueryResponse message is received.
	/// Keep in mind the situation if the operation wasn't completed by some reason. In this case callback is called with null value.
	/// </param>
	void SendRawXmlMessageWithCallback(Guid messageId, string xmlGatewayMessage, Action<Protocol.S2CQueryResponse> callback);

	/// <summary>
	/// Notifies that all account's data requests (last account order requests) are executed. 
	/// When accounts data are ready to be processed.
	/// BE CAREFUL IT IS INTERNAL GATEWAY SESSION METOD
	/// </summary>
	/// <param name="isSussessfull">if false an error occured while requests execution.</param>
	void NotifyAccountsDataIsReady(bool isSussessfull);
}

/// <summary>
/// Serializes and decodes gateway XML messages.
/// </summary>
[ComponentName("GatewayTransformer")]
public interface IGatewayTransformer
{
	System.Xml.Serialization.XmlSerializer Serializer
	{
		get;
	}

	string	SerializeGatewayXmlRoot	(Protocol.GatewayXmlRoot	message	);
	Protocol.GatewayXmlRoot DeserializeGatewayXmlRoot(System.IO.Stream dataStream);
	Protocol.GatewayResponseMessage DecodeGatewayXmlRoot(Protocol.GatewayXmlRoot gatewayXmlRoot);
	Protocol.GatewayResponseMessage GetMessage(string xmlMessage);
}
}
namespace QUAREVIA.Trader.DataAccess.Gateway {
public interface IStrategyLegInfo
{
	int Index
	{
		get;
	}
	int Quantity
	{
		get;
	}
	string FullGatewayName
	{
		get;
	}
	string DisplayName
	{
		get;
		set;
	}
}
public enum OrderActionType
{
	PlaceOrder,
	ModifyOrder,
	CancelOrder,
	ActivateOrder,
	CancellAllOrders,
	ActivateAllOrders,
	ModifyCompoundOrder,
	SetUserAttribute
}
public enum OrderAggressive
{
	Yes,
	No
}
// This duration field can be used to retrieve Orders based on the orders duration
public enum OrderDuration
{
	Day,
	GoodTillCancelled,
	GoodTillDate,
	FillAndKill, 
	FillOrKill,
	GoodTillTime, 
	AtTheOpen, 
	AtTheClose,
	DayOrSession
}
public enum OrderSide
{
	Buy,
	Sell,
}
public enum OrderSortCriterion
{
	Trader,
	CQGID,
	Symbol,
	PlaceTime,
	OrderState,
	OrderType,
	OrderSide,
	Quantity,
	QuantityUnits,
	PrimaryPrice,
	AccountID,
	AccountName,
	DisplayName,
	FillTime,
	Checked,
	SymbolWithExpirationDate
}
public enum OrderState
{
	InClientOnly,
	InTransit,
	RejectedByGateway,
	InOrderBook,
	InTransitTimeout,
	RejectedByFCM,
	Expired,
	InCancel,
	InModify,
	Cancelled,
	Filled,
	ParkedByGateway,
	LiffeDisconnect,
	Contingent,
	Busted,
	ActiveAt,
	ParkedBracketOrder,
	None,
	Unknown,
}
/// <summary>
/// Used to categorize and identify information
/// about your orders
/// </summary>
public enum OrderTransactionType
{
	InTransit,
	RejectedByGateway,
	AckPlaced,
	InTransitTimeout,
	RejectedByFCM,
	Expired,
	InCancel,
	InModify,
	AckModified,
	AckCancelled,
	Fill,
	ModifyRejected,
	CancelRejected,
	InCancelTimeout,
	InModifyTimeout,
	ParkedByGateway,
	LinkedOrderChange,
	FillModified,
	DisconnectedLiffeDisconnect,
	FillCancelled,
	FillBusted,
	AckActiveAt,
	SyntheticActivated,
	LinkedChangeRejected,
	SpecialFixServiceStatusResponse,
	NotOperational,
	SyntheticFailed,
	SyntheticHang,
	SyntheticOverfill,
	SetUserAttributes,
	InformationChanged,
	InformationMessage,
	Undefined 
}
public enum OrderType
{
	Limit,
	Market,
	Stop,
	StopLimit
}
public enum SortOrder
{
	Ascend,
	Descend
}
public enum SpeculationType
{
	Speculation,
	Hedge,
	Arbitrage
}
// This type field can be used to specify where to retrieve trade data from
public enum TradeType
{
	Today,
	Historical
}
public enum TrailingPeg
{
	BestBid,
	BestAsk,
	LastTrade,
	Undefined
}
public enum TransactionLegSortCriterion
{
	Symbol,
	TimeOfTransaction,
	LegNumber
}
public enum TransactionSortCriterion
{
	OrderGuid,
	TransactionID,
	TimeOfTransaction,
	Type,
	ReferenceTransactionID,
	FillSize,
	FillPrice,
	PreviousFillSize,
	PreviousFillPrice,
	PreviousOrderSize,
	NewOrderSize,
	PreviousStopPrice,
	NewStopPrice,
	PreviousLimitPrice,
	NewLimitPrice,
	PreviousOrderType,
	NewOrderType,
	Message,
	StatementDate,
	FutureOrOption,
	Currency,
	TradeID,
	TradeDate,
	AccountID,
	Symbol
}
public enum TransactionType
{
	Fill,
	Exception,
	Acknowledgement,
	NewFill
}
}
namespace QUAREVIA.Trader.DataAccess.IMS {
[ComponentName("ImsSession")]
public interface IImsSession : QUAREVIA.Trader.DataAccess.SessionManager.Session.ILogicalSession
{
	void RegisterImsMessageHandler(Type messageType, Action<QUAREVIA.Framework.Domain.DataContract.ISerializable> handler);
	void UnregisterImsMessageHandler(Type messageType, Action<QUAREVIA.Framework.Domain.DataContract.ISerializable> handler);
	void SendRequest<TRequestData>(QUAREVIA.Framework.Domain.Data.Communication.Request<TRequestData> request) where TRequestData: QUAREVIA.Framework.Domain.DataContract.ISerializable;
	event Action Relogon;
}
}
namespace QUAREVIA.Trader.DataAccess.SessionManager {
/// <summary>
/// Accomplishes encapsulation of Session's inactivity tracking.
/// Realizes events and properties for communication with consumers.
/// </summary>
[ComponentName("InactivityMonitor")]
public interface IInactivityMonitor
{
	/// <summary>
	/// Occurs when Notification timeout elapsed.
	/// </summary>
	event System.Action NotificationTimeoutElapsed;

	/// <summary>
	/// Occurs when Inactivity timeout elapsed.
	/// </summary>
	event System.Action InactivityTimeoutElapsed;

	/// <summary>
	/// Gets the time of last non-inactive action.
	/// </summary>
	System.DateTime LastActionTime { get; }

	/// <summary>
	/// Gets the Session's inactivity timeout.
	/// </summary>
	System.TimeSpan InactivityTimeoutPeriod { get; }

	/// <summary>
	/// Continues Session's activity/inactivity monitoring.
	/// The method should be called by a user who handles <see cref="NotificationTimeoutElapsed"/> event
	/// in order to restart monitoring.
	/// </summary>
	void ContinueMonitoring();
}
/// <summary>
/// The interface provides control over session login state for higher levels.
/// </summary>
[ComponentName("SessionManager")]
public interface ISessionManager
{
	/// <summary>
	/// Gets the current user name. 
	/// Null is returned in case if a user isn't logged.
	/// </summary>
	string UserName { get; } 
		
	SecureString Password { get; set; }

	/// <summary>
	/// Gateway trader's id.
	/// </summary>
	int GatewayTraderId { get; }

	/// <summary>
	/// Inactivity timeout.
	/// </summary>
	int InactivityTimeout { get; }

	/// <summary>
	/// News servers received on login.
	/// </summary>
	IEnumerable<string> NewsServers { get; }

	string ClientId { get; set; }

	bool DemoMode { get; }

	/// <summary>
	/// Authentication result as it returned by authentication service 
	/// </summary>
	QUAREVIA.Trader.DataAccess.AuthServiceWebReference.AuthenticationResult AuthResult { get; }

	/// <summary>
	/// If user is authenticated
	/// </summary>
	bool IsAuthenticated { get; }

	/// <summary>
	/// Connects to the server and logs into the system using userId and password.
	/// </summary>
	/// <param name="userName">user name</param>
	/// <param name="password">password </param>
	/// <param name="demo">demo mode</param>
	void Logon(string userName, string password, bool demo, Action<SessionManagerResponseArgs> processLogOnFinished);
		
	/// <summary>
	/// Logs user off from the system.
	/// </summary>
	void Logoff(Action processLogOffFinished);

	/// <summary>
	/// Log off or cancel login.
	/// </summary>
	void LogoffAndCloseChannels(Action logoffCompleted);

	/// <summary>
	/// Logs user off from the system.
	/// </summary>
	void LogoffFromAuthService();

	/// <summary>
	/// Sets SellSide communication url
	/// </summary>
	/// <param name="urls">url list</param>
	/// <param name="demoUrls">demo url list</param>
	void SetSCWebService(ICollection<string> urls, ICollection<string> demoUrls);

	/// <summary>
	/// Occurs when an error condition is occurred during reauthentication.
	/// </summary>
	event Action<CancelEventArgs> OnReauthenticationError;

	/// <summary>
	/// Is fired when the forced logoff event is received from gateway
	/// </summary>
	event Action<Core.Exceptions.QUAREVIALocalizableException> ForcedLogoffEvent;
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
[ComponentName("ConnectionStatusMonitor")]
public interface IConnectionStatusMonitor
{
	event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;
	ConnectionQualityInfo[] ConnectionsQualityInfo { get; }
	bool HasApplicationLevelCommunicationErrors { get; set; }
	ConnectionQuality WorstQuality { get; }
	void ReportStatus(string serviceName, string hostName, ConnectionQuality quality);
	ConnectionQualityInfo GetConnectionQualityForService(string serviceName);
}
}
