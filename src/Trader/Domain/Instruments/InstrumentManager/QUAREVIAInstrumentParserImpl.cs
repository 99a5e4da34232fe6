using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
using Unity;

namespace QUAREVIA.Trader.Domain.Instruments.InstrumentManager
{
    /// <summary>
    /// Default implementation of <see cref="IInstrumentParser"/>.
    /// </summary>
    /// <remarks>Is thread safe</remarks>
    internal sealed class InstrumentParserImpl : IInstrumentParser
    {
        private readonly ILogger _logger;
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Two indexes over the same parse data objects, one by contract number and one by
        /// invariant id. Both are touched only under _syncRoot.
        /// </summary>
        private readonly Dictionary<uint, IInstrumentParseData> _contractNumberInstrumentDictionary =
            new Dictionary<uint, IInstrumentParseData>();
        private readonly Dictionary<int, IInstrumentParseData> _invariantIdInstrumentDictionary =
            new Dictionary<int, IInstrumentParseData>();

        /// <summary>
        /// Constructor.
        /// </summary>
        [InjectionConstructor]
        public InstrumentParserImpl([Dependency("Logger")]ILogger logger)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");
            _logger = logger;
        }

        #region access to instruments' parsing records
        /// <summary>
        /// Registers <see cref="IInstrumentParseData"/> with contract number as key and invariant id as a second key.
        /// If data with such contract number was previously added - it will be rewritten.
        /// The same case is for the invariant id.
        /// </summary>
        /// <param name="instrumentData"><see cref="IInstrumentParseData"/> instance.</param>
        public void AddInstrumentData(IInstrumentParseData instrumentData)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(instrumentData, "instrumentData");

            lock (_syncRoot)
            {
                // The last write wins for each key.
                _contractNumberInstrumentDictionary[instrumentData.ContractNumber] = instrumentData;
                _invariantIdInstrumentDictionary[instrumentData.InvariantId] = instrumentData;
            }
        }

        /// <summary>
        /// Finds <see cref="IInstrumentParseData"/> for provided contact number.
        /// </summary>
        /// <param name="contractNumber">instrument cotract number.</param>
        /// <returns>See <see cref="Dictionary{TKey,TValue}.TryGetValue"/>.</returns>
        public IInstrumentParseData GetInstrumentByContractNumber(uint contractNumber)
        {
            lock (_syncRoot)
            {
                IInstrumentParseData instrument;
                _contractNumberInstrumentDictionary.TryGetValue(contractNumber,
                                                                out instrument);
                return instrument;
            }
        }

        /// <summary>
        /// <see cref="GetInstrumentByContractNumber"/>.
        /// </summary>
        /// <param name="contractNumber"><see cref="IInstrumentParseData.ContractNumber"/></param>
        /// <returns><see cref="GetInstrumentByContractNumber"/></returns>
        /// <remarks>implementation of the method may cause a long-standing network operation to be performed.</remarks>
        public IInstrumentParseData GetInstrumentByContractNumberWithProcessingUnexpectedQuote(
            uint contractNumber)
        {
            IInstrumentParseData instrumentData =
                GetInstrumentByContractNumber(contractNumber);

            // ProcessUnexpectedQuote runs after the lookup has released the lock, so the possibly
            // long operation does not block the parser. It fires both for unknown numbers and for
            // known ones whose quotes are not expected. The data is still returned, and may be
            // null.
            if (instrumentData == null || !instrumentData.AreQuotesExpected)
            {
                ComponentHome<Subscription.ISubscriptionManager>.GetComponent().ProcessUnexpectedQuote(contractNumber);
            }

            return instrumentData;
        }

        /// <summary>
        /// Finds <see cref="IInstrumentParseData"/> for specified <see cref="IInstrumentParseData.InvariantId"/>.
        /// </summary>
        /// <param name="invariantId"><see cref="IInstrumentParseData.InvariantId"/>.</param>
        /// <returns>See <see cref="Dictionary{TKey,TValue}.TryGetValue"/>.</returns>
        public IInstrumentParseData GetInstrumentByInvariantId(int invariantId)
        {
            lock (_syncRoot)
            {
                IInstrumentParseData instrument;
                _invariantIdInstrumentDictionary.TryGetValue(invariantId, out instrument);
                return instrument;
            }
        }

        /// <summary>
        /// Processes invariant id update data - updates dictionaries if data is valid.
        /// </summary>
        /// <param name="updateData"><see cref="InvariantIdUpdateData"/>.</param>
        public void ProcessInvariantIdUpdate(InvariantIdUpdateData updateData)
        {
            if (!updateData.IsValid)
            {
                return;
            }

            lock (_syncRoot)
            {
                IInstrumentParseData instrumentData;
                // Unknown contract numbers are ignored. The old invariant-id key is removed before
                // the id changes, because afterwards the entry could no longer be found by it.
                if (_contractNumberInstrumentDictionary.TryGetValue(updateData.ContractNumber,
                                                                    out instrumentData))
                {
                    _invariantIdInstrumentDictionary.Remove(instrumentData.InvariantId);
                    instrumentData.InvariantId = updateData.InvariantId;
                    _invariantIdInstrumentDictionary[instrumentData.InvariantId] = instrumentData;
                }
            }
        }
        #endregion

        #region NWayMove processing

        /// <summary>
        /// Processes NWayMove initiated by real time data server or data archive server.
        /// Contract number chain is the list of contract numbers that represents with which
        /// other contract numbers current contract number was replaced. 
        /// </summary>
        /// <param name="data">NWayMove data.</param>
        public void ProcessContractNumberMove(NWayMoveData data)
        {
            // An empty chain is a no-op.
            if (data.ContractNumberChain.Count == 0)
            {
                return;
            }

            lock (_syncRoot)
            {
                // chain[0] is dropped outright, and each later element is moved onto the one
                // before it. Example: chain [3, 5, 7] drops 3, files the data of 5 under 3 and the
                // data of 7 under 5. Chain [0, 5, 7] drops 5 (destination zero) and files 7 under
                // 5.
                uint sourceContractNumber = data.ContractNumberChain[0];
                if (sourceContractNumber > 0)
                {
                    removeInstrumentData(sourceContractNumber);
                }
                // Ascending order matters because each step frees the key that the next step
                // writes. In reverse, 7 would overwrite 5 before 5 had moved.
                for (int i = 1; i < data.ContractNumberChain.Count; i++)
                {
                    processContractNumberMovePair(data.ContractNumberChain[i],
                                                  data.ContractNumberChain[i - 1]);
                }
            }
        }

        /// <summary>
        /// Realize iteration in contract number chain.
        /// Pair <code>[source, destination]</code> means that source contract number
        /// must be substituted for destination contract number. If destination equals 
        /// to zero - source is not valid.
        /// </summary>
        /// <param name="source">source, may be zero.</param>
        /// <param name="destination">destination, can't be zero.</param>
        private void processContractNumberMovePair(uint source, uint destination)
        {
            IInstrumentParseData instrument;
            // Zero or unknown sources are skipped.
            if (source == 0
                || !_contractNumberInstrumentDictionary.TryGetValue(source,
                                                                    out instrument))
            {
                return;
            }

            if (destination == 0)
            {
                removeInstrumentData(source);
                return;
            }

            _logger.Info(string.Format("NWayMove for [Name={0}, Id={1}]: {2} <- {3}",
                                       instrument.FullName,
                                       instrument.InstrumentId,
                                       destination,
                                       source));
            // The entry is removed under the old number before ContractNumber changes, since the
            // new key is taken from the data. The invariant-id index keeps pointing at the same
            // object.
            _contractNumberInstrumentDictionary.Remove(source);
            instrument.ContractNumber = destination;
            _contractNumberInstrumentDictionary[instrument.ContractNumber] = instrument;
        }

        /// <summary>
        /// Removes instrument data for specified contract number.
        /// </summary>
        /// <param name="contractNumber">specified contract number.</param>
        private void removeInstrumentData(uint contractNumber)
        {
            IInstrumentParseData instrument;
            if (_contractNumberInstrumentDictionary.TryGetValue(contractNumber,
                                                               out instrument))
            {
                _logger.Info(string.Format("NWayMove for [Name={0}, Id={1}]: 0 <- {2}",
                                           instrument.FullName,
                                           instrument.InstrumentId,
                                           contractNumber));
                // The data is dropped from both indexes, so a lookup by invariant id no longer
                // finds it either.
                _invariantIdInstrumentDictionary.Remove(instrument.InvariantId);
                _contractNumberInstrumentDictionary.Remove(instrument.ContractNumber);
            }
        }
        #endregion
    }
}
