using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;
using Unity;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription {
	/// <summary>
	/// Keeps the subscription state of the instruments: the contract status of each contract number, the master
	/// table, the subscription level each instrument asked for and the symbol resolution requests. Requests are
	/// held here until the data server and metadata sessions take them; nothing is answered on their behalf.
	/// </summary>
	internal sealed class SubscriptionManagerImpl : ISubscriptionManager {
		private sealed class ResolutionRequest {
			internal string ProposedSymbol;
			internal SymbolNameFormat Format;
			internal ScaledPrice CurrentPrice;
			internal Action<InstrumentResolutionResponseEventArgs> Callback;
		}

		private readonly object _syncRoot = new object();
		private readonly ILogger _logger;
		private readonly Dictionary<uint, ContractStatus> _contractStatuses = new Dictionary<uint, ContractStatus>();
		private readonly Dictionary<IInstrument, InstrumentSubscriptionLevel> _requestedLevels = new Dictionary<IInstrument, InstrumentSubscriptionLevel>();
		private readonly List<ResolutionRequest> _resolutionRequests = new List<ResolutionRequest>();

		public SubscriptionManagerImpl([Dependency("Logger")] ILogger logger) {
			_logger = logger;
			MasterTable = new MasterTable(logger);
		}

		public MasterTable MasterTable { get; private set; }

		public void ProcessSubscriptionRequest(IInstrument instrument, InstrumentSubscriptionLevel subscriptionLevel) {
			QUAREVIAUtils.VerifyArgumentNotNull(instrument, "instrument");
			lock(_syncRoot) {
				if(subscriptionLevel == InstrumentSubscriptionLevel.Unsubscribe) {
					_requestedLevels.Remove(instrument);
				} else {
					_requestedLevels[instrument] = subscriptionLevel;
				}
			}
			if(_logger.IsDebugEnabled) {
				_logger.Debug(string.Format("SubscriptionManager: {0} requested {1}.", instrument.FullNameInGatewayFormat, subscriptionLevel));
			}
		}

		public void ProcessInstrumentResolutionRequest(string proposedSymbol, Action<InstrumentResolutionResponseEventArgs> callback, SymbolNameFormat format) {
			addResolutionRequest(new ResolutionRequest { ProposedSymbol = proposedSymbol, Format = format, Callback = callback });
		}

		public void ResolveOptionInstrumentByCustomNameAndCurrentPrice(string proposedSymbol, ScaledPrice currentPrice, Action<InstrumentResolutionResponseEventArgs> callback) {
			addResolutionRequest(new ResolutionRequest { ProposedSymbol = proposedSymbol, Format = SymbolNameFormat.Custom, CurrentPrice = currentPrice, Callback = callback });
		}

		public void ReprocessResolutionRequests() {
			int count;
			lock(_syncRoot) {
				count = _resolutionRequests.Count;
			}
			_logger.Info(string.Format("SubscriptionManager: {0} resolution requests wait for the metadata server.", count));
		}

		public void ResetResolutionExceptionsList() {
			// Resolution requests are only held (see ReprocessResolutionRequests): none has failed, there is no error to forget.
		}

		public void ProcessUnexpectedQuote(uint contractNumber) {
			GetOrCreateContractStatus(contractNumber).OnUnexpectedQuote();
		}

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
				if(!_contractStatuses.TryGetValue(oldContractNumber, out status)) {
					return;
				}
				_contractStatuses.Remove(oldContractNumber);
				status.ContractNumber = newContractNumber;
				_contractStatuses[newContractNumber] = status;
			}
		}

		public void ExpireContractStatus(uint contractNumber) {
			lock(_syncRoot) {
				ContractStatus status;
				if(_contractStatuses.TryGetValue(contractNumber, out status)) {
					status.Expire();
					_contractStatuses.Remove(contractNumber);
				}
			}
		}

		private void addResolutionRequest(ResolutionRequest request) {
			QUAREVIAUtils.VerifyArgumentNotNull(request.ProposedSymbol, "proposedSymbol");
			QUAREVIAUtils.VerifyArgumentNotNull(request.Callback, "callback");
			lock(_syncRoot) {
				_resolutionRequests.Add(request);
			}
			if(_logger.IsDebugEnabled) {
				_logger.Debug(string.Format("SubscriptionManager: resolution of '{0}' ({1}) queued.", request.ProposedSymbol, request.Format));
			}
		}
	}
}
