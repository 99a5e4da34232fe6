/*
 * Keeps the client's cache of instrument metadata behind IMetadataAccess, and runs as a component
 * whose Stop empties that cache. A resolution response is checked, then stored under its proposed
 * symbol, its gateway full name and its instrument ID. Later updates replace a cached entry only
 * when the new one differs, and a commodity update is split into one update per affected
 * instrument. Each stored response and each accepted update raises MetadataChanged after the cache
 * already holds the new value, so handlers see the new value through the lookups. Lookups return
 * null or 0 when nothing is cached.
 */
using System;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using Unity;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
    /// <summary>
    ///	Client implementation of the IMetadataAccess. 
    /// </summary>
    internal sealed class ClientMetadataAccessImpl : IMetadataAccess, IRunnableComponent
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Holds all cached state. This instance is never replaced, so ClearMetadataCache, which
        /// Stop also calls, is the only way to reset it.
        /// </summary>
        private readonly InstrumentMetadataCache _instrumentMetadataCache = new InstrumentMetadataCache();

        #region ctor

        /// <summary>
        /// Unity uses this constructor and resolves the logger registered under the name "Logger".
        /// A null logger throws before any field is set.
        /// </summary>
        [InjectionConstructor]
        public ClientMetadataAccessImpl([Dependency("Logger")]ILogger logger)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");

            _logger = logger;
            _logger.Debug("ClientMetadataAccessImpl Instance Created");
        }

        #endregion

        #region Impl

        [System.Diagnostics.DebuggerStepThrough]
        public InstrumentMetadata GetInstrumentMetadataByInstrumentId(int instrumentId)
        {
            // Returns null, rather than throwing, when no entry has this ID.
            return _instrumentMetadataCache[instrumentId];
        }

        [System.Diagnostics.DebuggerStepThrough]
        public InstrumentMetadata GetInstrumentMetadataByFullGatewayName(string fullGatewayName)
        {
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(fullGatewayName, "fullGatewayName");

            // Returns null when this name was never stored. The name match ignores case.
            return _instrumentMetadataCache.GetInstrumentMetadataByFullGatewayName(fullGatewayName);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public int GetInstrumentIdByFullGatewayName(string fullGatewayName)
        {
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(fullGatewayName, "fullGatewayName");

            // Returns 0 when the name is unknown. A stored ID can't be 0, because
            // checkInstrumentMetadataCommonFields rejects ID 0 before anything reaches the cache.
            return _instrumentMetadataCache.GetInstrumentIdByFullGatewayName(fullGatewayName);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public int GetInstrumentIdByProposedSymbol(string proposedSymbol)
        {
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(proposedSymbol, "proposedSymbol");

            // Also returns 0 after UpdateInstrumentMetadata or an expired resolution has dropped
            // this symbol's mapping, until a new resolution response maps the symbol again.
            return _instrumentMetadataCache.GetInstrumentIdByProposedSymbol(proposedSymbol);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public void ApplyResolutionResponse(string proposedSymbol, InstrumentMetadata instrumentMetadata)
        {
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(proposedSymbol, "proposedSymbol");
            QUAREVIAUtils.VerifyArgumentNotNull(instrumentMetadata, "instrumentMetadata");

            // The check runs before the cache is touched, so a rejected response leaves the cache
            // unchanged and no event is raised. The proposed symbol is only used in the exception
            // message.
            checkInstrumentMetadataCommonFields(proposedSymbol, instrumentMetadata);

            _instrumentMetadataCache.AddOrUpdateInstrumentMetadata(proposedSymbol, instrumentMetadata);
            // Raised after the store, so handlers can already look up the new value.
            onMetadataChanged(instrumentMetadata);
        }

        public void ApplyMetadataUpdate(InstrumentMetadata instrumentMetadata)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(instrumentMetadata, "instrumentMetadata");

            // An update can only replace an entry that a resolution response stored earlier. This
            // lookup returns null for unknown IDs, and such an update is only logged.
            InstrumentMetadata oldInstrumentMetadata = _instrumentMetadataCache[instrumentMetadata.InstrumentID];
            if (oldInstrumentMetadata == null)
            {
                _logger.Warn(string.Format("ApplyMetadataUpdate for Instrument [ID={0}, ContractNumber={1}, Name={2}]. Ignored. There was no such instrument metadata in cache.", instrumentMetadata.InstrumentID, instrumentMetadata.ContractNumber, instrumentMetadata.FullNameInGatewayFormat));
                return;
            }

            // Equals also requires the same runtime type. For example, a plain InstrumentMetadata
            // whose base fields match a cached option still counts as a change.
            if (instrumentMetadata.Equals(oldInstrumentMetadata))
            {
                // The guard means the format strings are built only when debug logging is on.
                if (_logger.IsDebugEnabled)
                {
                    _logger.Debug(string.Format("ApplyMetadataUpdate for Instrument [ID={0}, ContractNumber={1}, Name={2}]. Ignored. No changes in metadata detected.", instrumentMetadata.InstrumentID, instrumentMetadata.ContractNumber, instrumentMetadata.FullNameInGatewayFormat));
                }
                return;
            }

            if (_logger.IsDebugEnabled)
            {
                _logger.Debug(string.Format("ApplyMetadataUpdate for Instrument [ID={0}, ContractNumber={1}, Name={2}]", instrumentMetadata.InstrumentID, instrumentMetadata.ContractNumber, instrumentMetadata.FullNameInGatewayFormat));
                _logger.Debug(string.Format("ApplyMetadataUpdate - old: {0}", oldInstrumentMetadata));
                _logger.Debug(string.Format("ApplyMetadataUpdate - new: {0}", instrumentMetadata));
            }

            // This check runs only after the unknown and unchanged cases have returned, so those
            // cases never throw. The gateway name is passed as the symbol shown in the error
            // message.
            checkInstrumentMetadataCommonFields(instrumentMetadata.FullNameInGatewayFormat, instrumentMetadata);

            // Replacing the entry also removes every proposed-symbol mapping to this ID. After
            // this, GetInstrumentIdByProposedSymbol returns 0 for those symbols.
            _instrumentMetadataCache.UpdateInstrumentMetadata(instrumentMetadata);
            onMetadataChanged(instrumentMetadata);
        }

        public void ApplyMetadataUpdate(ICommodityMetadata commodityMetadata)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(commodityMetadata, "commodityMetadata");
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug(string.Format("ApplyMetadataUpdate for Commodity [Name={0}, CommodityId={1}]", commodityMetadata.Name, commodityMetadata.CommodityId)); 
            }

            // The cache builds the full list of changed copies before this loop starts. That
            // matters because each ApplyMetadataUpdate removes and re-adds an entry, which would
            // break a live enumeration of the collection. Each copy then goes through the same
            // compare, check and notify path as a direct update.
            foreach (var metadata in _instrumentMetadataCache.GetChangedInstumentMetadata(commodityMetadata))
            {
                ApplyMetadataUpdate(metadata);
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public void ClearMetadataCache()
        {
            // Clearing raises no MetadataChanged event.
            _instrumentMetadataCache.Clear();
        }

        public InstrumentMetadata GetInstrumentMetadataByGatewayFamilyName(string gatewayFamilyName)
        {
            // Unlike the other lookups, this one has no argument check. An empty family name
            // matches the first cached entry.
            return _instrumentMetadataCache.GetInstrumentMetadataByGatewayFamilyName(gatewayFamilyName);
        }

        public event Action<InstrumentMetadata> MetadataChanged;
        private void onMetadataChanged(InstrumentMetadata instrumentMetadata)
        {
            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call can't leave a null delegate to invoke.
            var handler = MetadataChanged;
            if (handler != null) handler(instrumentMetadata);
        }

        #endregion

        #region Utility

        /// <summary>
        /// Throws on the first failing field, in this order: gateway name, display name, ID 0,
        /// missing tick size, missing tick value, then contract number 0. The proposedSymbol
        /// argument is only passed into the exception.
        /// </summary>
        private static void checkInstrumentMetadataCommonFields(string proposedSymbol,
            InstrumentMetadata instrumentMetadata)
        {
            if (string.IsNullOrEmpty(instrumentMetadata.FullNameInGatewayFormat))
            {
                throw InvalidInstrumentMetadataException.InvalidFullNameInGatewayFormatMetadata(proposedSymbol);
            }

            if (string.IsNullOrEmpty(instrumentMetadata.DisplayName))
            {
                throw InvalidInstrumentMetadataException.InvalidDisplayNameMetadata(proposedSymbol);
            }

            if (instrumentMetadata.InstrumentID == 0)
            {
                throw InvalidInstrumentMetadataException.InvalidInstrumentIdMetadata(proposedSymbol);
            }

            if (instrumentMetadata.MinTickSize == null)
            {
                throw InvalidInstrumentMetadataException.InvalidMinTickSizeMetadata(proposedSymbol);
            }

            if (instrumentMetadata.TickValue == null)
            {
                throw InvalidInstrumentMetadataException.InvalidTickValueMetadata(proposedSymbol);
            }

            // ContractNumber is unsigned, so this test only catches 0.
            if (instrumentMetadata.ContractNumber <= 0)
            {
                throw InvalidInstrumentMetadataException.InvalidContractNumberMetadata(proposedSymbol);
            }
        }

        #endregion

        #region IRunnableComponent

        public void Start() { }

        /// <summary>
        /// Because Stop empties the cache and Start loads nothing, a restarted component begins
        /// with nothing cached.
        /// </summary>
        public void Stop()
        {
            ClearMetadataCache();
        }

        #endregion
    }
}
