/*
 * Keeps the per-instrument subscriptions, contract statuses by contract number and pending symbol
 * resolutions under one lock. Resolution items with an equal key are grouped, so only the first is
 * sent to the IMS session. Each sent message id maps back to its key, and the response is resolved
 * once and handed to every grouped callback. A state change that leaves the IMS connected resends
 * one item per pending key. Data server answers reach, by token, the subscription that sent the
 * request; error, not-available, DOM book and filtering answers first take that subscription out
 * of the collection.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Domain.Data.Communication;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Protocol;
using InstrumentResolutionErrorLevel = QUAREVIA.Market.Domain.Metadata.Protocol.Enums.InstrumentResolutionErrorLevel;
using DialectCodes = QUAREVIA.Market.Domain.Metadata.Instrument.Enums.DialectCodes;
using ReturnMetadataFor = QUAREVIA.Market.Domain.Metadata.Protocol.Enums.ReturnMetadataFor;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer;
using QUAREVIA.Trader.DataAccess.DataServer.MasterTable;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;
using QUAREVIA.Trader.DataAccess.IMS;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.InstrumentManager;
using Unity;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription {
	/// <summary>
	/// Keeps the subscription state of the instruments: the contract status of each contract number and the master
	/// table; resolves symbols through the metadata server
	/// (IMS): a request of each symbol is sent once the IMS session is connected (again after a relogon), its
	/// answer goes to the metadata access and the instrument manager, then to the callbacks of the symbol.
	/// A subscription level an instrument asks for runs as the instrument's InstrumentSubscription: its tasks send the
	/// data server requests, whose answers (by token) go back to it.
	/// </summary>
	internal sealed class SubscriptionManagerImpl : ISubscriptionManager {
		/// <summary>
		/// Guards the contract statuses, both resolution maps, the subscriptions and the lazily
		/// fetched sessions. IMS sends and resolution callbacks run outside it, while data server
		/// answers are handled inside it.
		/// </summary>
		private readonly object _syncRoot = new object();
		private readonly ILogger _logger;
		/// <summary>
		/// Maps a contract number to its status. Entries are created on demand, moved when the
		/// number changes and removed when expired.
		/// </summary>
		private readonly Dictionary<uint, ContractStatus> _contractStatuses = new Dictionary<uint, ContractStatus>();
		/// <summary>
		/// Pending resolutions by key. The first item of each list is the one sent to the IMS, and
		/// every item in the list receives the answer.
		/// </summary>
		private readonly Dictionary<InstrumentResolutionRequestItemKey, List<InstrumentResolutionRequestItem>> _resolutionRequests = new Dictionary<InstrumentResolutionRequestItemKey, List<InstrumentResolutionRequestItem>>();
		/// <summary>
		/// Maps an IMS message id to a resolution key, so a response's RequestMessageId finds its
		/// pending list.
		/// </summary>
		private readonly Dictionary<uint, InstrumentResolutionRequestItemKey> _sentRequests = new Dictionary<uint, InstrumentResolutionRequestItemKey>();
		/// <summary>
		/// Subscriptions are looked up by instrument when a request comes in and by token when an
		/// answer arrives.
		/// </summary>
		private readonly InstrumentSubscriptionCollection _subscriptions = new InstrumentSubscriptionCollection();
		/// <summary>
		/// Fetched on first use by getImsSession, which registers the response handler and the
		/// state listener only at that point.
		/// </summary>
		private IImsSession _imsSession;
		/// <summary>
		/// Fetched on the first subscription request; its message event is hooked only once.
		/// </summary>
		private IDataServerSession _dataServerSession;

		public SubscriptionManagerImpl([Dependency("Logger")] ILogger logger) {
			_logger = logger;
			MasterTable = new MasterTable(logger);
		}

		public MasterTable MasterTable { get; private set; }

		public void ProcessSubscriptionRequest(IInstrument instrument, InstrumentSubscriptionLevel subscriptionLevel) {
			QUAREVIAUtils.VerifyArgumentNotNull(instrument, "instrument");
			if(_logger.IsDebugEnabled) {
				_logger.Debug(string.Format("SubscriptionManager: {0} requested {1}.", instrument.FullNameInGatewayFormat, subscriptionLevel));
			}
			// Makes sure the data server event is hooked before a request is queued, so answers to
			// it reach processDataServerMessage.
			getDataServerSession();
			lock(_syncRoot) {
				// GetOrCreate gives one subscription per instrument, and the level is queued on it
				// rather than applied here.
				_subscriptions.GetOrCreate(instrument).EnqueueSubscriptionRequest(subscriptionLevel);
				// An unsubscribe also triggers processing of the delayed group unsubscriptions.
				if(subscriptionLevel == InstrumentSubscriptionLevel.Unsubscribe) {
					_subscriptions.ProcessGroupDelayedUnsubscription();
				}
			}
		}

		public void ProcessInstrumentResolutionRequest(string proposedSymbol, Action<InstrumentResolutionResponseEventArgs> callback, SymbolNameFormat format) {
			QUAREVIAUtils.VerifyArgumentNotNull(proposedSymbol, "proposedSymbol");
			// Gateway names and custom names build different items. Either way, an item whose key
			// is already pending shares that key's IMS request.
			addResolutionRequest(format == SymbolNameFormat.Gateway
				? InstrumentResolutionRequestItem.CreateRequestForGatewayName(proposedSymbol, callback)
				: InstrumentResolutionRequestItem.CreateRequestForCustomName(proposedSymbol, callback, null));
		}

		public void ResolveOptionInstrumentByCustomNameAndCurrentPrice(string proposedSymbol, ScaledPrice currentPrice, Action<InstrumentResolutionResponseEventArgs> callback) {
			QUAREVIAUtils.VerifyArgumentNotNull(proposedSymbol, "proposedSymbol");
			// Unlike the plain custom-name request, which passes null, this one passes the current
			// price into the item.
			addResolutionRequest(InstrumentResolutionRequestItem.CreateRequestForCustomName(proposedSymbol, callback, currentPrice));
		}

		/// <summary>
		/// Sends again the request of each symbol not resolved yet (the IMS forgets them when it logs on again).
		/// </summary>
		public void ReprocessResolutionRequests() {
			var items = new List<InstrumentResolutionRequestItem>();
			lock(_syncRoot) {
				// Old message ids are dropped, so late answers to them find no key and are
				// ignored.
				_sentRequests.Clear();
				foreach(var requests in _resolutionRequests.Values) {
					// Only the first item per key is resent; the others stay in the list and wait
					// for the same answer.
					items.Add(requests[0]);
				}
			}
			// Sent after the lock is released, so the IMS sends do not hold it.
			items.ForEach(sendResolutionRequest);
		}

		public void ResetResolutionExceptionsList() {
			// Failed resolutions are not remembered (each request goes to the IMS): there is no error to forget.
		}

		public void ProcessUnexpectedQuote(uint contractNumber) {
			// Creates the status first if the contract number was not yet known.
			GetOrCreateContractStatus(contractNumber).OnUnexpectedQuote();
		}

		/// <summary>
		/// Returns the same status object for a number until that number is expired or moved.
		/// </summary>
		public ContractStatus GetOrCreateContractStatus(uint contractNumber) {
			lock(_syncRoot) {
				ContractStatus status;
				if(!_contractStatuses.TryGetValue(contractNumber, out status)) {
					status = new ContractStatus(contractNumber);
					_contractStatuses.Add(contractNumber, status);
				}
				return status;
			}
		}

		public void UpdateContractNumber(uint oldContractNumber, uint newContractNumber) {
			lock(_syncRoot) {
				ContractStatus status;
				// An unknown old number is ignored.
				if(!_contractStatuses.TryGetValue(oldContractNumber, out status)) {
					return;
				}
				_contractStatuses.Remove(oldContractNumber);
				status.ContractNumber = newContractNumber;
				// The indexer overwrites any status already stored under the new number.
				_contractStatuses[newContractNumber] = status;
			}
		}

		public void ExpireContractStatus(uint contractNumber) {
			lock(_syncRoot) {
				ContractStatus status;
				if(_contractStatuses.TryGetValue(contractNumber, out status)) {
					// The status is told it expired before removal, and a later call with this
					// number creates a fresh status.
					status.Expire();
					_contractStatuses.Remove(contractNumber);
				}
			}
		}

		private void addResolutionRequest(InstrumentResolutionRequestItem item) {
			// A null callback throws before anything is stored.
			QUAREVIAUtils.VerifyArgumentNotNull(item.Callback, "callback");
			bool first;
			lock(_syncRoot) {
				List<InstrumentResolutionRequestItem> requests;
				// first is true only when no item with this key is pending. For example, if two
				// items with an equal key arrive, the second is only appended to the list.
				first = !_resolutionRequests.TryGetValue(item.Key, out requests);
				if(first) {
					requests = new List<InstrumentResolutionRequestItem>();
					_resolutionRequests.Add(item.Key, requests);
				}
				requests.Add(item);
			}
			if(first) {
				// Sent outside the lock. If the IMS session is not connected, the item just waits
				// in the map until the reconnect resend.
				sendResolutionRequest(item);
			}
		}

		private IImsSession getImsSession() {
			lock(_syncRoot) {
				if(_imsSession == null) {
					_imsSession = ComponentHome<IImsSession>.GetComponent();
					_imsSession.RegisterImsMessageHandler(typeof(Response<InstrumentResolutionResponse>), processResolutionResponse);
					_imsSession.StateChanged += processImsStateChanged;
				}
				return _imsSession;
			}
		}

		private void getDataServerSession() {
			lock(_syncRoot) {
				if(_dataServerSession == null) {
					_dataServerSession = ComponentHome<IDataServerSession>.GetComponent();
					_dataServerSession.DataServerMessage += processDataServerMessage;
				}
			}
		}

		private void processDataServerMessage(object sender, ClientResponseEventArgs<IDataServerData[]> e) {
			lock(_syncRoot) {
				if(e.Exception != null) {
					// A failed request takes its subscription out of the collection by token and
					// hands it the exception. Without request data there is no token, so nothing
					// is told.
					InstrumentSubscription subscription = e.RequestData == null ? null : _subscriptions.Remove(e.RequestData.Token);
					if(subscription != null) {
						subscription.HandleException(e.Exception);
					}
					return;
				}
				// A message with no error and no data carries nothing to dispatch.
				if(e.Data == null) {
					return;
				}
				// One visitor is made per message, and each data item calls the Visit method for
				// its own kind, still under the lock.
				var visitor = new SubscriptionAnswerVisitor(this);
				foreach(IDataServerData data in e.Data) {
					data.AcceptDataServerDataVisitor(visitor);
				}
			}
		}

		private void processImsStateChanged(object sender, StateChangedEventArgs e) {
			// Any state change that leaves the IMS connected resends the pending requests, so a
			// relogon restores them.
			if(_imsSession.IsConnected) {
				ReprocessResolutionRequests();
			}
		}

		private void sendResolutionRequest(InstrumentResolutionRequestItem item) {
			var imsSession = getImsSession();
			// While the session is not connected, the item stays pending and is sent by
			// ReprocessResolutionRequests after the session connects.
			if(!imsSession.IsConnected) {
				if(_logger.IsDebugEnabled) {
					_logger.Debug(string.Format("SubscriptionManager: resolution of '{0}' waits for the metadata server.", item.ProposedString));
				}
				return;
			}
			var request = ComponentHome<ISessionManager>.GetComponent().MakeRequestMessage(new InstrumentResolutionRequest(item.ProposedString,
				item.SymbolType, item.ResolutionMode, item.UnderlyingPrice, DialectCodes.QUAREVIA_DIALECT, ReturnMetadataFor.Default));
			lock(_syncRoot) {
				// Recorded before sending, so even an immediate response finds its key.
				_sentRequests[request.MessageId] = item.Key;
			}
			imsSession.SendRequest(request);
		}

		private void processResolutionResponse(ISerializable message) {
			var response = (Response<InstrumentResolutionResponse>)message;
			var result = response.ResponseResult;
			List<InstrumentResolutionRequestItem> requests;
			lock(_syncRoot) {
				InstrumentResolutionRequestItemKey key;
				// Unknown ids, such as answers to requests cleared by a resend, are ignored.
				if(!_sentRequests.TryGetValue(response.RequestMessageId, out key) || !_resolutionRequests.TryGetValue(key, out requests)) {
					return;
				}
				_sentRequests.Remove(response.RequestMessageId);
				// Both entries are removed before the callbacks run, so a callback that asks for
				// the same symbol again starts a new request.
				_resolutionRequests.Remove(key);
			}
			var proposedSymbol = requests[0].ProposedString;
			InstrumentResolutionResponseEventArgs args;
			// The symbol is resolved once. A resolution exception becomes an exception-carrying
			// argument, and every callback gets that same object.
			try {
				args = new InstrumentResolutionResponseEventArgs(resolve(proposedSymbol, result), proposedSymbol);
			} catch(InstrumentResolutionException ex) {
				args = new InstrumentResolutionResponseEventArgs(ex, proposedSymbol, string.Empty, string.Empty);
			}
			foreach(var request in requests) {
				request.Callback(args);
			}
		}

		private IInstrument resolve(string proposedSymbol, InstrumentResolutionResponse result) {
			// Only ErrorLevel None goes on to metadata. InvalidSymbol and UnderlyingIsNotTrading
			// throw their own exceptions, and any other level is logged as a warning and throws
			// UnexpectedResolveException.
			switch(result.ErrorLevel) {
				case InstrumentResolutionErrorLevel.None:
					break;
				case InstrumentResolutionErrorLevel.InvalidSymbol:
					throw InvalidSymbolException.CreateInstanceForProposedSymbol(proposedSymbol);
				case InstrumentResolutionErrorLevel.UnderlyingIsNotTrading:
					throw new UnderlyingIsNotTradingException(proposedSymbol);
				default:
					_logger.Warn(string.Format("SubscriptionManager: resolution of '{0}' failed: {1}.", proposedSymbol, result.ErrorLevel));
					throw new UnexpectedResolveException(proposedSymbol);
			}
			var metadata = MetadataTransformationUtil.ConvertToCQGTFormat(result.Metadata, result.Instrument, result.DialectCode);
			// A null conversion result is reported as having no metadata for the proposed symbol.
			if(metadata == null) {
				throw NoMetadataForInstrumentIDException.NoMetadataForInstrument(proposedSymbol);
			}
			// The metadata access receives the metadata before the instrument manager is asked for
			// the instrument by its id.
			ComponentHome<IMetadataAccess>.GetComponent().ApplyResolutionResponse(proposedSymbol, metadata);
			return ComponentHome<IInstrumentManager>.GetComponent().GetOrCreateInstrument(metadata.InstrumentID);
		}

		/// <summary>
		/// Hands the data server's answers to the subscriptions that sent the requests.
		/// </summary>
		private sealed class SubscriptionAnswerVisitor : BaseDataServerDataVisitor {
			private readonly SubscriptionManagerImpl _owner;

			public SubscriptionAnswerVisitor(SubscriptionManagerImpl owner) {
				_owner = owner;
			}

			public override void VisitMasterTableDataResponse(MasterTableDataResponse response) {
				// The master table takes every data response, even one whose token matches no
				// subscription.
				_owner.MasterTable.ApplyMasterTableDataResponse(response);
				InstrumentSubscription subscription = _owner._subscriptions.Find(response.Token);
				if(subscription == null) {
					return;
				}
				foreach(IMasterTableData data in response.MasterTableData) {
					var contractData = data as IContractData;
					// Only contract data that the subscription accepts marks that contract's
					// status as having received master table data.
					if(contractData != null && subscription.ApplyMasterTableData(contractData)) {
						_owner.GetOrCreateContractStatus(contractData.CommonContractInfo.ContractNumber).OnMasterTableDataReceived();
					}
				}
			}

			public override void VisitMasterTableCompleteResponse(MasterTableDataCompleteResponse response) {
				// Completion goes to the collection by token, unlike the other answers, which
				// first Find or Remove the subscription here.
				_owner._subscriptions.CompleteMasterTable(response.Token);
			}

			public override void VisitMasterTableNotAvailableResponse(MasterTableNotAvailableResponse response) {
				// This answer, and the DOM book and filtering answers below, take the subscription
				// out of the collection by token before it handles the answer.
				InstrumentSubscription subscription = _owner._subscriptions.Remove(response.Token);
				if(subscription != null) {
					subscription.HandleException(new MasterTableNotAvailableException());
				}
			}

			public override void VisitDoMBookInfoResponse(DoMBookInfoResponse response) {
				InstrumentSubscription subscription = _owner._subscriptions.Remove(response.Token);
				if(subscription != null) {
					subscription.ProcessDOMBookInfoResponse(response);
				}
			}

			public override void VisitRealTimeDataFilteringResponse(RealTimeDataFilteringResponse response) {
				InstrumentSubscription subscription = _owner._subscriptions.Remove(response.Token);
				if(subscription != null) {
					subscription.ProcessRealTimeDataFilteringResponse(response);
				}
			}
		}
	}
}
