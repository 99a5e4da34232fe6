using System;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
    /// <summary>
    /// Defines an contract for a class that performs subscription processing and resolution requests.
    /// <para />
    /// All resolutions are being sent through the parent container Instrument Manager.
    /// </summary>
    [ComponentName("SubscriptionManager")]
    public interface ISubscriptionManager
    {
        /// <summary>
        /// Processes a the subscription request for a specific instrument.
        /// </summary>
        /// <param name="instrument">A <see cref="IInstrument"/> object which should be subscribed to.</param>
        /// <param name="subscriptionLevel">An enumerated value that specifies the <see cref="IInstrument"/> data subscription level should be set into.</param>
        /// <seealso cref="InstrumentSubscriptionLevel"/>
        void ProcessSubscriptionRequest(
            IInstrument instrument,
            InstrumentSubscriptionLevel subscriptionLevel);

        /// <summary>
        /// Processes a metadata resolution request
        /// </summary>
        /// <param name="proposedSymbol">Requested symbol name.</param>
        /// <param name="callback">Response containing requested symbol metadata</param>
        /// <param name="format"> Symbol name format</param>
        /// <remarks>callback will requested data or null</remarks>
        void ProcessInstrumentResolutionRequest(
            string proposedSymbol,
            Action<InstrumentResolutionResponseEventArgs> callback, SymbolNameFormat format);

        /// <summary>
        /// Repeat requests for unresolved instrument
        /// </summary>
        void ReprocessResolutionRequests();

        /// <summary>
        /// Reset accumulated in the subscription manager resolution errors 
        /// </summary>
        void ResetResolutionExceptionsList();

        /// <summary>
        /// Gets master table to use in this application
        /// </summary>
        MasterTable MasterTable { get; }

        /// <summary>
        /// Implements cover for Home Page option instruments data
        /// <para>For example: VIX:CBOE:159171599</para>
        /// <para>Method allows to get option by CustomName and CurrentPrice.CBOE options are resolved only be instrument ID
        /// It is phantom option - to get masterTable data we need to update original instr by current price</para>
        /// <para>The method was implemented as temporary solution for working with options on home page</para>
        /// </summary>
        /// <param name="proposedSymbol"></param>
        /// <param name="currentPrice"></param>
        /// <param name="callback"></param>
        void ResolveOptionInstrumentByCustomNameAndCurrentPrice(string proposedSymbol,
                                                                ScaledPrice currentPrice,
                                                                Action<InstrumentResolutionResponseEventArgs> callback);

        /// <summary>
        /// Allows to process sequence ID mismatch errors for unsubscribed instruments
        /// <para>It is required since some actions are initiated by IMSDatafeed for instruments which are not subscribed yet</para>
        /// </summary>
        /// <param name="contractNumber"></param>
        void ProcessUnexpectedQuote(uint contractNumber);

        /// <summary>
        /// Gets ContractStatus  by contractNumber from the subscription manager.
        /// <para/>
        /// The contract is created, if it is not found.
        /// </summary>
        ContractStatus GetOrCreateContractStatus(uint contractNumber);
        /// <summary>
        /// Updates contractNumber by old and resubscribe it 
        /// </summary>
        /// <param name="oldContractNumber"></param>
        /// <param name="newContractNumber"></param>
        void UpdateContractNumber(uint oldContractNumber, uint newContractNumber);

        /// <summary>
        /// Expires ContractStatus by contractNumber
        /// </summary>
        /// <param name="contractNumber"></param>
        void ExpireContractStatus(uint contractNumber);
    }


    #region shouldBE internal or implementation subparts

    /// <summary>
    /// Specifies DataServer subscription instructions
    /// </summary>
    internal enum SubscriptionInstruction : byte
    {
        /// <summary>
        /// Tells DataSever to accept new orders to the filter list.
        /// </summary>
        FilterListSubscribe = 0,
        /// <summary>
        /// Tells DataSever to remove orders from the filter list.
        /// </summary>
        FilterListUnsubscribe = 1,
        /// <summary>
        /// Tells DataSever to turn DataServer to replacing of old instrument data BestBidAsk/LastTrade DataServer default 
        /// </summary>
        TurnOffFlatQuotes = 2,
        /// <summary>
        /// Tells DataSever to not resend the Instrument's Best Bid, Best Ask, and Last Trade when updated. Only updates for Md (DOM) data is sent.
        /// </summary>
        /// <remarks>
        /// &gt; Logic is oposite to <seealso cref="TurnOffFlatQuotes"/>
        /// </remarks>
        TurnOnFlatQuotes = 3,
        /// <summary>
        /// Sends request to subscribe DoM data.
        /// </summary>
        SubscribeDOMData = 4,
        /// <summary>
        /// Sends request to unsubscribe DoM data.
        /// </summary>
        UnsubscribeDOMData = 5,
    }

    /// <summary>
    /// Defined a possible ways to Proposed Symbol Name Format
    /// </summary>
    public enum SymbolNameFormat
    {
        /// <summary>
        /// Defined as 'Custom'.
        /// </summary>
        /// <remarks>Provides numeric custom periods that allow integer from 1 to 255.
        /// <para>I.e.: <code>@HO:7</code>
        /// </para></remarks>
        Custom = 0,
        /// <summary>
        /// Defined as 'Gateway'.
        /// </summary>
        /// <example>For example:
        /// Send LeadMonth request: TPROD@GC:2#
        /// DS returns LeadMonth names as GCQ5, GCS5, GCZ5, GCQ6, GCX6
        /// </example>
        /// <remarks>
        /// Provides a formatted string commanded by a specific numeiric period value.
        /// <para><code>Symbol + A-P = 1-16</code>
        /// </para>
        /// </remarks>
        Gateway = 1,
        /// <summary>
        /// Defined as 'Prefix'.
        /// </summary>
        /// <remarks>
        /// <para>* for Prompt Day</para>
        /// <para>+ for No. 2</para>
        /// <para>- for No. 3</para>
        /// <para>Symbol + [character] = # for [number].</para>
        /// <para><code>Symbol + [@!#$%^_-+? = +&lt;{ ] =sequential [1...16]</code>
        /// </para>
        /// </remarks>
        Prefix = 2,
    }
    #endregion
}
