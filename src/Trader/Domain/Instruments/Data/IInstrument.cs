using System;
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Trader.DataAccess.DataServer.DoM;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.Subscription;
using System.Collections.Generic;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// Defines the signature and supported events for an Instrument.
    /// <para />
    /// Each Instrument is defined by Level and set of Listeners.
    /// <para/>
    /// BestBidAsk listener are called if a Best Bid or an Ask of an Instrument have changed.<br/>
    /// Quotes listeners are called if DoM state of an Instrument contains new information.<br/>
    /// Tick listeners are called if a Last Trade price or volume have been changed.
    /// State listeners and subscription event listeners are always notified as Instrument receives any info.
    /// <para/>
    /// All DataServer requests for data for this instrument are being sent through the parent container: InstrumentManager.
    /// <para/>
    /// Changes of listeners conditions doesn't affect the Sets of listeners set during actual reading of Data Adapter notification.
    /// <para/>
    /// You should <see cref="Resubscribe"/> for a new settings to activate, otherwise they don't become effective untill you re-subscribe manually, or a new requests for TSE or BBA are made.
    /// </summary>
    /// <remarks><note>You deal with copies of <see cref="IInstrument"/> objects managed by the <see cref="IInstrumentManager"/>, instead of the objects themselves. This way <see cref="IInstrumentManager"/> is always able to update the object's state with any new data.</note></remarks>
    public interface IInstrument
    {
        /// <summary>
        /// Gets the instrument's subscription level
        /// </summary>
        InstrumentSubscriptionLevel SubscriptionLevel { get; }

        /// <summary>
        /// Gets the Best Bid volume for a specific Instrument if exists, or <code>null</code>.
        /// </summary>
        int? BestBidVolume { get; }

        /// <summary>
        /// Gets the best Bid update date and time for a specific Instrument if exists, or <code>null</code>.
        /// </summary>
        DateTime? BestBidTime { get; }

        /// <summary>
        /// Gets the Best Ask volume for a specific Instrument if exists, or <code>null</code>.
        /// </summary>
        int? BestAskVolume { get; }

        /// <summary>
        /// Gets the best Ask update date and time for a specific Instrument if exists, or <code>null</code>.
        /// </summary>
        DateTime? BestAskTime { get; }

        /// <summary>
        /// Gets the lastTrade volume for a specific Instrument if exists, or <code>null</code>.
        /// </summary>
        int? LastTradeVolume { get; }

        /// <summary>
        /// Gets the lastTrade update date and time for a specific Instrument if exists, or <code>null</code>.
        /// </summary>
        DateTime? LastTradeTime { get; }

        /// <summary>
        /// Gets the Best Bid price for a specific Instrument if exists, or <see cref="ScaledPrice.EmptyPrice"/>
        /// </summary>
        /// <remarks>Property is available regardless of instrument subscription. <see cref="SubscriptionLevel"/></remarks>
        ScaledPrice BestBid { get; }

        /// <summary>
        /// Gets the Best Ask price for a specific Instrument if exists, or <see cref="ScaledPrice.EmptyPrice"/>
        /// </summary>
        /// <remarks>Property is available regardless of instrument subscription. <see cref="SubscriptionLevel"/></remarks>
        ScaledPrice BestAsk { get; }

        /// <summary>
        /// Gets the Best Bid price and volume.
        /// </summary>
        PriceVolumePair Bid { get; }

        /// <summary>
        /// Gets the Best Ask price and volume.
        /// </summary>
        PriceVolumePair Ask { get; }

        /// <summary>
        /// Gets the CurrentPrice for a specific Instrument is got from bids and asks with specific logic (look at the method definition for details).
        /// </summary>
        /// <remarks>Property is available regardless of instrument subscription. <see cref="SubscriptionLevel"/></remarks>
        ScaledPrice CurrentPrice { get; }

        /// <summary>
        /// Gets the last Trade price for a specific Instrument if exists, or <see cref="ScaledPrice.EmptyPrice"/>
        /// </summary>
        ScaledPrice LastTrade { get; }

        /// <summary>
        /// Gets the last available Trade price for a specific Instrument if exists, or <see cref="ScaledPrice.EmptyPrice"/>
        /// </summary>
        ScaledPrice LastAvailableTrade { get; }

        /// <summary>
        /// Gets the last available Quote price for a specific Instrument if exists, or <see cref="ScaledPrice.EmptyPrice"/>
        /// </summary>
        ScaledPrice LastAvailableQuote { get; }

        /// <summary>
        /// Gets the last available Settlement price for a specific Instrument if exists, or <see cref="ScaledPrice.EmptyPrice"/>
        /// </summary>
        ScaledPrice LastAvailableSettlement { get; }

        /// <summary>
        /// Gets the yesterday Settlement price for a specific Instrument if exists, or <see cref="ScaledPrice.EmptyPrice"/>
        /// </summary>
        ScaledPrice YesterdaySettlement { get; }
        
        /// <summary>
        /// Indicates Instrument Settled status
        /// </summary>
        bool IsSettled { get; }

        /// <summary>
        /// Gets the Last Trade price change direction for specific Instrument
        /// </summary>
        PriceDirection LastTradePriceChangeDirection { get; }

        /// <summary>
        /// Gets the Net Change Trade price value for a specific Instrument if exists, or <see cref="ScaledPrice.EmptyPrice"/>.
        /// </summary>
        ScaledPrice NetChangeByTrade { get; }

        /// <summary>
        /// Gets the Net Change of Last Available Quote price value for a specific Instrument if exists, or <see cref="ScaledPrice.EmptyPrice"/>.
        /// </summary>
        ScaledPrice NetChangeByLastQuote { get; }

        /// <summary>
        /// Gets the Net Change Trade price direction value for a specific Instrument if exists, or <see cref="PriceDirection.NoChange"/>.
        /// </summary>
        PriceDirection NetChangeTradeDirection { get; }

        /// <summary>
        /// Gets the DoM Snapshot for a specific Instrument.
        /// </summary>
        /// <remarks>
        /// <para>DoM snapshot won't contain any quotes when No quotes are received</para><para></para>
        /// Property is available regardless of instrument subscription.
        /// <see cref="SubscriptionLevel"/>
        /// </remarks>
        DoM DomSnapshot { get; }

        /// <summary>
        /// Indicates whether the Snapshot filter for this instrument is in Indicative Mode.
        /// </summary>
        bool IsIndicative { get; }

        /// <summary>
        /// Gets the Indicative Open Price for the symbol.
        /// </summary>
        ScaledPrice IndicativeOpenPrice { get; }

        /// <summary>
        /// Gets the Indicative Open Volume for the symbol.
        /// </summary>
        int? IndicativeOpenVolume { get; }

        /// <summary>
        /// Indicates resoblem in progress
        /// </summary>
        bool ReresolveInProgress { get; }

        /// <summary>
        /// Indicates whether the instrument has Realtime quotes enabled
        /// </summary>
        bool EnabledForRealtimeQuotes { get; }
        /// <summary>
        /// Indicates whether the instrument has realtime DoM enabled
        /// </summary>
        bool EnabledForDom { get; }

        /// <summary>
        /// Indicates whether the instrument has state message from DS
        /// </summary>
        bool HasInstrumentState { get; }

        /// <summary>
        /// Collection of strategy leg prints for a multi-leg strategy instrument
        /// </summary>
        IEnumerable<IStrategyLegInfo> Legs { get; }

        /// <summary>
        /// Request quickquote for requesting strategy leg prints.
        /// </summary>
        void RequestLegs();
        
        /// <summary>
        /// QUAREVIA internal Instrument ID property 
        /// for an Instrument known by either resolved full name or a proposed symbol
        /// </summary>
        /// <see cref="IInstrumentManager"/>
        int InstrumentID { get; }

        /// <summary>
        /// Format of FullNameInGatewayFormat: <![CDATA[<ExchangeMarket>@<Symbol>:<DelayId>#]]>
        /// </summary>
        string FullNameInGatewayFormat { get; }

        /// <summary>
        /// Gets display name of the Instrument in a proposed symbol format which is set by the user
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets the instrument's currency
        /// </summary>
        string Currency { get; }

        /// <summary>
        /// Gets the instrument's minimum tick size in decimal notation
        /// </summary>
        ScaledPrice MinTickSize { get; }

        /// <summary>
        /// Gets the instrument's tick value in decimal notation
        /// </summary>
        ScaledPrice TickValue { get; }

        /// <summary>
        /// Description of instrument <para />
        /// Untill the metadata received will contain <see cref="FullNameInGatewayFormat"/> as name.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Indicates if a future's/option's expiration has passed via current utc time. 
        /// </summary>
        bool IsExpired { get; }

        /// <summary>
        /// Gets the Type of the instrument. 
        /// </summary>
        InstrumentType InstrumentType { get; }

        /// <summary>
        /// Gets the instrument's Name for sorting. 
        /// <para/>
        /// The value may be not defined, because it is not included (by eith having trouble for getting the property) in the metadata object serving the instrument.
        /// <para/>
        /// Returns empty strings if there is no metadata yet received for an instrument.
        /// </summary>
        string NameForSorting { get; }
        
        /// <summary>
        /// Gets the Type of an instruement's price multiplier. 
        /// </summary>
        decimal PriceMultiplier { get; }

        /// <summary>
        /// Indicates if the last quote contains some new High (e.g. High or New High)
        /// </summary>
        bool IsLastQuoteContainsNewHigh { get; }

        /// <summary>
        /// Indicates if the last quote contains some new Low (e.g. Low or New Low)
        /// </summary>
        bool IsLastQuoteContainsNewLow { get; }
        
        /// <summary>
        /// Gets the settlement info
        /// </summary>
        SettlementInfo SettlementInfo { get; }
        
        /// <summary>
        /// Metadata Changed Event
        /// </summary>
        event Action<MetadataChangedEventArgs> MetadataChanged; 

        /// <summary>
        /// Request details and resubscribe to Instruments
        /// </summary>
        void Resubscribe();

        #region OLD

        /// <summary>
        /// Tick Arrived Event
        /// </summary>
        /// <remarks>
        /// <sup><b>*</b></sup><b>TickArrivedListener</b> host's <see cref="InstrumentManager"/> is going to send TSE request to <see cref="DataServer"/>, check this using <see cref="SubscriptionLevel"/> and other properties as indicator
        /// </remarks>
        /// <description>
        /// An event <b>TickArrived</b>is fired when LastTrade is arrived; <b>BestBidAskArrived</b>When Best Bid, or Best Ask, or inficative price has arrived.<para/>
        /// The events are independent, so the Tick may arrive without Bid-Ask.
        /// </description>
        event Action<TickArrivedEventArgs> TickArrived;

        /// <summary>
        /// Dom Arrived Event.<para />
        /// </summary>
        /// <remarks>**DomArrived listener host's instrumentManager is going to send DOM request to gateway, check this using <see cref="SubscriptionLevel"/> and other properties as indicator. <para />
        /// No guaranties where it'll be called if you don't have all the tick data</remarks>
        /// <description>An event <b>DoMArrived</b> is fired when the DoM snapshot arrives.
        /// <para />
        /// There are 3 events: TickArrived, BestBidAsk, DomArrived.
        /// When a Last price (a trade) comes the Last Price, Bid, Ask values in the DoM are changed. The TickArrived event fires only if its listeners set manually, otherwise only the DomArrived is fired.
        /// <para />
        /// If the BBA filter is set (bid/ask/bid+ask) and a trade arrives its BestBidAsk and DomArrived events are fired.
        /// <para />
        /// Therefore, the DomArrived event is fired more often than BestBidAsk or Tick event. However sometimes the DomArrived event is more optimal to refresh the UI information, while the dom snapshot havn't new depth and transactions, which do not affect the TimeAndSales.</description>
        event Action<DoMArrivedEventArgs> DoMArrived;

        /// <summary>
        /// BestBidAsk Arrived Event.<para />
        /// </summary>
        /// <remarks>**<b>BestBidAsk Listener</b> host's instrumentManager is going to send BBA request to gateway, check this using SubscriptionLevel and other properties as indicator<para />
        /// No guarantee where it'll called if we don't have any of bid-ask data. Price, volume or times may be empty</remarks>
        /// <description>An event <b>BestBidAsk</b> occurs when the best bid or ask changed.<para />
        /// Can contain invalid data. Check <see cref="IInstrument.BestBid"/> and <see cref="IInstrument.BestAsk"/> for ScaledPrice.IsEmpty
        /// </description>
        event Action<BestBidAskArrivedEventArgs> BestBidAskArrived;

        /// <summary>
        /// BestBidAsk And Volume Arrived Event.<para />
        /// </summary>
        /// <remarks>**<b>**</b> host's instrumentManager is going to send BBA request to gateway, check this using <see cref="SubscriptionLevel"/> and other properties as indicator<para />
        /// Can contain invalid data. <seealso cref="IInstrument.BestBid"/> and <seealso cref="IInstrument.BestAsk"/> for <see cref="ScaledPrice.IsEmpty"/></remarks>
        event Action<BestBidAskArrivedEventArgs> BestBidAskWithVolumeArrived;

        /// <summary>
        /// State Arrived Event.<para />
        /// </summary>
        /// <remarks>**There is no special StateArrivedListeners host's to set subscription status. All needed listeners derived from other lists!</remarks>
        /// <description>An event <b>State</b>is when State into Data Adapter arrives.</description>
        event Action<IInstrument> StateArrived;

        /// <summary>
        /// Special Arrived Executions And Rejections.<para />
        /// </summary>
        /// <remarks>**There is no special SpecialArrivedListeners host's to set subscription status. All needed listeners derived from other lists!</remarks>
        event Action<Special> SpecialArrived;

        #endregion

        /// <summary>
        /// Property Changed Event
        /// </summary>
        event System.Action<InstrumentPropertyChangedEventArgs> PropertyChanged;

        /// <summary>
        /// Subscription Failed Event
        /// </summary>
        event System.Action<SubscriptionResponseEventArgs> SubscriptionFailed;
        
        /// <summary>
        /// Subscription Response Recieved Event
        /// </summary>
        event System.Action<SubscriptionResponseEventArgs> SubscriptionResponseRecieved;


        /// <summary>
        /// Gets instrument's metadata
        /// </summary>
        /// <returns>Includes metadata with all available information from the dataAdapter.</returns>
        InstrumentMetadata GetMetadata();

        /// <summary>
        /// Suspends notifications and trigger logic associated with an Metadata
        /// </summary>
        void SuspendAdjusting();

        /// <summary>
        /// Resumes notifications and trigger logic associated with an Metadata
        /// </summary>
        /// <param name="adjustLevels">Flag indicating whether to trigger <see cref="MetadataChanged">
        /// if notifications and trigger logic were suspended by calling the <see cref="SuspendAdjusting"/> method.
        /// </see>
        /// </param>
        void ResumeAdjusting(bool adjustLevels);


        /// <summary>
        /// Get cloned object of data source
        /// </summary>
        SnakeDataSource GetSnakeDataSource();

        /// <summary>
        /// Gets instrument's last updated day bar
        /// </summary>
        InstrumentDayBar TodayBar { get; }

        /// <summary>
        /// Gets instrument's previous day bar
        /// </summary>
        InstrumentDayBar YesterdayBar { get; }
    }

    /// <summary>
    /// Internal view used to push data into an instrument; outside callers only see IInstrument.
    /// </summary>
    internal interface IInstrumentInternal : IInstrument
    {
        /// <summary>
        /// Gets the corresponding InstrumentState object this Instrument uses as DataSource
        /// </summary>
        InstrumentState InstrumentState { get; }

        /// <summary>
        /// Processes instrument metadata changed
        /// </summary>
        /// <param name="instrumentMetadata">instrument metadata changed</param>
        void ProcessMetadataChanged(InstrumentMetadata instrumentMetadata);

        /// <summary>
        /// Entry point for subscription responses, DoM book data and master table data for this
        /// instrument.
        /// </summary>
        ISubscriptionEventsReceiver SubscriptionEventsReceiver { get; }

        /// <summary>
        /// Entry point for live market data messages; see IQuoteReceiver.
        /// </summary>
        IQuoteReceiver QuoteReceiver { get; }

        #region OLD

        /// <summary>
        /// Subscriber counts for each legacy event. The event remarks say that TickArrived
        /// listeners lead to a TSE request, DoMArrived listeners to a DOM request, and the
        /// BestBidAsk events to a BBA request.
        /// </summary>
        int TickArrivedListenersCount { get; }
        int DoMArrivedListenersCount { get; }
        int BestBidAskArrivedListenersCount { get; }
        int BestBidAskWithVolumeArrivedListenersCount { get; }
        /// <summary>
        /// The remarks say that SpecialArrived and StateArrived have no subscription of their own.
        /// Their listeners depend on the other lists.
        /// </summary>
        int SpecialArrivedListenersCount { get; }
        int StateArrivedListenersCount { get; }

        #endregion
    }

    /// <summary>
    /// One Apply method for each kind of incoming data message.
    /// </summary>
    internal interface IQuoteReceiver
    {
        void ApplyDomQuote(DomQuote dom);
        void ApplyBestBidAsk(BestBidAsk bestBidAsk);
        void ApplyTrade(Trade trade);
        void ApplySpecial(Special special);
        void ApplyMasterTableUpdate(MTUpdateBase mtUpdate);
        /// <summary>
        /// Corrections come in on their own method, separate from ApplyTrade.
        /// </summary>
        void ApplyCorrection(QPCorrection correction);
        void ApplyIndicativeOpen(IndicativeOpen indicativeOpen);
    }

    /// <summary>
    /// GetMetadata has the same signature as IInstrument.GetMetadata, so a class that implements
    /// both interfaces can satisfy both with one method.
    /// </summary>
    internal interface ISubscriptionEventsReceiver
    {
        /// <summary>
        /// The contract status is read from here. The subscription manager creates one on demand in
        /// GetOrCreateContractStatus.
        /// </summary>
        ContractStatus ContractStatus { get; }
        InstrumentMetadata GetMetadata();

        void ApplyDoMBookRawData(DoMBookRawData domBook);
        void ApplyMasterTableData(IContractData masterTableData);
        /// <summary>
        /// Subscription outcomes come through here, in addition to the SubscriptionFailed and
        /// SubscriptionResponseRecieved events.
        /// </summary>
        void ProcessSubscriptionResponse(SubscriptionResponseEventArgs subscriptionResponse);
    }

    /// <summary>
    /// Option instrument api
    /// </summary>
    public interface IOptionInstrument
    {
        /// <summary>
        /// Expiration date of option.
        /// </summary>
        System.DateTime ExpirationDate { get; }

        /// <summary>
        /// Strike price of option.
        /// </summary>
        ScaledPrice StrikePrice { get; }

        /// <summary>
        /// Indicates whether option is put or call.
        /// </summary>
        bool IsPut { get; }

        /// <summary>
        /// Relative order value is integer where lower number is earlier and higher number is later.
        /// <para/>Field is availabe from API_12_REL_5_1 action group.
        /// </summary>
        int RelativeOrder { get; }

        /// <summary>
        /// Underlying instrument id
        /// <para>For example: EuroDollar instrument corresponds EDU8(CME:159301532)</para>
        /// </summary>
        int UnderlyingInstrumentId { get; }
    }
}
