using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription {
	/// <summary>
	/// Resolves an option symbol through the subscription manager, using the underlying's current
	/// price. Without a price it waits for the underlying's StateArrived or a timeout, whichever
	/// comes first. Each path detaches the handler.
	/// </summary>
	internal sealed class OptionResolveCommand {
		/// <summary>
		/// The wait handed to PendingCalls before the timeout path runs.
		/// </summary>
		private const int STATE_ARRIVED_TIMEOUT = 60;
		private static readonly object[] _empty = new object[] {};

		private readonly IInstrument _underlyingInstrument;
		private readonly InstrumentResolutionRequestItem _originalRequest;
		/// <summary>
		/// One pending call per command, removed when the state arrives.
		/// </summary>
		private readonly Guid _stateArrivedPendingCallKey = Guid.NewGuid();

		// we need this constructor to resolve Options using underlying instrument created previously
		//        we need to store underlyings in static fashion 
		//        because not every underlying instrument should be enabled 
		//        (in standing data for example, and we want to have the ability to resolve them)
		public OptionResolveCommand(IInstrument resolvedUnderlyingInstrument, InstrumentResolutionRequestItem originalRequest) {
			_originalRequest = originalRequest;
			_underlyingInstrument = resolvedUnderlyingInstrument;
		}

		public OptionResolveCommand(InstrumentMetadata metadata, InstrumentResolutionRequestItem originalRequest) {
			_originalRequest = originalRequest;
			// get underlying instrument from cache or create it using his metadata
			Instrument instrument;
			_notEnabledInstrumentByContractNumber.TryGetValue(metadata.ContractNumber, out instrument);
			// A cached instrument is reused only while its metadata equals the new metadata;
			// otherwise it is replaced.
			if((null == instrument) || !metadata.Equals(instrument.GetMetadata())) {
				instrument = createUnderlyingInstrument(metadata);
				_notEnabledInstrumentByContractNumber[metadata.ContractNumber] = instrument;
			}
			_underlyingInstrument = instrument;
		}

		public static Instrument GetInstrumentByContractNumber(uint contractNumber) {
			Instrument instrument;
			// Null when the contract number is not cached.
			_notEnabledInstrumentByContractNumber.TryGetValue(contractNumber, out instrument);
			return instrument;
		}

		public void Execute() {
			if(null != _underlyingInstrument.CurrentPrice) {
				sendResolveOptionRequest();
			}else {
				// we need to resolve instrument in order to resolve Option on it
				// by attaching to StateArrived event we may resolve option instrument even we haven't enabled symbol currently
				PendingCalls.Add(_stateArrivedPendingCallKey, processInstrumentStateArrivedTimeout, Synchronizer.Context, _empty, STATE_ARRIVED_TIMEOUT);
				_underlyingInstrument.StateArrived += processStateArrived;
			}
		}

		private static Instrument createUnderlyingInstrument(InstrumentMetadata metadata) {
			InstrumentType instrumentTypeEnum = metadata.InstrumentType;
			Instrument instrument;
			switch(instrumentTypeEnum) {
				case InstrumentType.Cash:
					instrument = new CashSpotInstrument(metadata); break;
				case InstrumentType.Future:
					instrument = new FutureInstrument(metadata); break;
				default:
					// Types other than Cash and Future still get an instrument, which is cached
					// and used, with a warning.
					instrument = new UnknownInstrument(metadata);
					string message = string.Format("Unexpected underlying instrument {0} of type {1}", metadata.FullNameInGatewayFormat, metadata.InstrumentType);
					ComponentHome< ILogger >.GetComponent().Warn(message); break;
			}
			return instrument;
		}

		// We guaranteed to have CurrentPrice while executing method
		//			If price is badly scaled, exception will be thrown by the gate, but we assume that  we receive InstrumentState message and it is impossible
		private void sendResolveOptionRequest() {
			ComponentHome< ISubscriptionManager >.GetComponent().ResolveOptionInstrumentByCustomNameAndCurrentPrice(_originalRequest.ProposedString, _underlyingInstrument.CurrentPrice, _originalRequest.Callback);
		}

		private void processStateArrived(IInstrument instrument) {
			// The timeout is cancelled first, so the callback is not called twice.
			PendingCalls.Remove(_stateArrivedPendingCallKey);
			_underlyingInstrument.StateArrived -= processStateArrived;
			if(null != _underlyingInstrument.CurrentPrice) {
				sendResolveOptionRequest();
			}else {
				_originalRequest.Callback(new InstrumentResolutionResponseEventArgs(
						new UnderlyingPriceIsNotValidException(_originalRequest.ProposedString),
						_originalRequest.ProposedString, string.Empty, string.Empty));
			}
		}

		private void processInstrumentStateArrivedTimeout() {
			_underlyingInstrument.StateArrived -= processStateArrived;
			_originalRequest.Callback(new InstrumentResolutionResponseEventArgs(
					QUAREVIATimeoutException.CreateSymbolResolutionTimeoutException(_originalRequest.ProposedString),
					_originalRequest.ProposedString, string.Empty, string.Empty));
		}

		/// <summary>
		/// Shared by all commands and keyed by contract number.
		/// </summary>
		private static readonly IDictionary< uint, Instrument > _notEnabledInstrumentByContractNumber = new SortedList< uint, Instrument >();
	}
}
