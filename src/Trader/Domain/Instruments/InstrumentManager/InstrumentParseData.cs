using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Subscription;

namespace QUAREVIA.Trader.Domain.Instruments.InstrumentManager
{
    /// <summary>
    /// Contains instrument data necessary for quotes parsing.
    /// </summary>
    internal sealed class InstrumentParseData : IInstrumentParseData
    {
        /// <summary>
        /// Left at its default when the instrument has no subscription events receiver; see the
        /// check in the constructor.
        /// </summary>
        private readonly ContractStatus _contractStatus;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="instrument">instrument that will be registered in <see cref="InstrumentManager"/></param>
        public InstrumentParseData(IInstrumentInternal instrument)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(instrument, "instrument");

            // Metadata is verified non-null so that all the property reads below can go ahead
            // without null checks.
            Data.Metadata.InstrumentMetadata instrumentMetadata = instrument.GetMetadata();
            QUAREVIAUtils.VerifyArgumentNotNull(instrumentMetadata, "instrumentMetadata");

            // An instrument without a subscription events receiver keeps the contract status at
            // its default value.
            if (instrument.SubscriptionEventsReceiver != null)
            {
                _contractStatus = instrument.SubscriptionEventsReceiver.ContractStatus;
            }

            // Values are copied once here, so later metadata changes are not seen. ContractNumber
            // and InvariantId still have public setters and can be reassigned after construction.
            InstrumentId = instrument.InstrumentID;
            ContractNumber = instrumentMetadata.ContractNumber;
            InvariantId = instrumentMetadata.InvariantID;
            DisplayScale = instrumentMetadata.PriceScaleInMetadataFormat;
            PriceCanBeNegative = instrumentMetadata.PriceCanBeNegative;
            ContractVolumeForToday = instrumentMetadata.ContractVolumeForToday;
            FullName = instrumentMetadata.FullNameInGatewayFormat;
        }

        /// <summary>
        /// Instrument internal id.
        /// </summary>
        public int InstrumentId { get; private set; }

        /// <summary>
        /// Instrument contract number. <see cref="Instruments.Data.Metadata.InstrumentMetadata.ContractNumber"/>.
        /// </summary>
        public uint ContractNumber { get; set; }

        /// <summary>
        /// Instrument invariant id. <see cref="Instruments.Data.Metadata.InstrumentMetadata.InvariantID"/>.
        /// </summary>
        public int InvariantId { get; set; }

        /// <summary>
        /// Instrument display scale. 
        /// </summary>
        public DisplayScale DisplayScale { get; private set; }

        /// <summary>
        /// Value for bin coder, indicates if negative prices are possible or not.
        /// </summary>
        public bool PriceCanBeNegative { get; private set; }

        /// <summary>
        /// Indicates if bin coder should multiply contract volume on contract lot. 
        /// </summary>
        public bool ContractVolumeForToday { get; private set; }

        /// <summary>
        /// Instrument name.
        /// </summary>
        public string FullName { get; private set; }

        /// <summary>
        /// Indicate that instrument has subscription state <see cref="SubscriptionState.State.Subscribed"/> or <see cref="SubscriptionState.State.SubscriptionInProgress"/>.
        /// </summary>
        public bool AreQuotesExpected
        {
            get
            {
                // A subscription still in progress also counts, so quotes that arrive before the
                // server confirms the subscription are expected.
                return _contractStatus.IsSubscribed ||
                       _contractStatus.IsSubscriptionInProgress;
            }
        }
    }
}
