/*
 * Sends metadata requests through the IMS session after a logon made in the constructor, and
 * checks the answers against the instruments the in-process IMS serves. The ask helper wraps each
 * payload in a request from the session manager, listens for responses of the matching type and
 * message id, gathers the chunks of a chained response until ChunkCount is reached, and removes
 * its handler afterwards. The tests of pushed updates register their own handlers before asking
 * and then add instruments to the IMS, which makes it send the changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.Data.Communication;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Market.Domain.Metadata.Protocol;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;
using QUAREVIA.Trader.DataAccess.IMS;
using QUAREVIA.Trader.DataAccess.SessionManager;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    /// <summary>
    /// After a logon to the stand-in servers (in-process), the library's metadata requests sent through the IMS
    /// session come back with what the stand-in's instruments.txt holds.
    /// </summary>
    public sealed class MetadataRequestsTests : IDisposable
    {
        private readonly StandInLogon _logon = new StandInLogon();

        public MetadataRequestsTests()
        {
            // xUnit makes a new instance for each test, so every test gets its own logged-on
            // session.
            Assert.Null(_logon.Logon("trader1", "secret1").Exception);
        }

        public void Dispose()
        {
            _logon.Dispose();
        }

        [Fact]
        public void ABatchResolutionAnswersEachSymbolWithOneMetadataContainer()
        {
            // Three symbols in one request: a legacy future, an unknown legacy symbol and a
            // data-distribution option symbol. The answer must be a single response, which Single
            // checks.
            var response = ask<BatchInstrumentResolutionRequest, BatchInstrumentResolutionResponse>(new BatchInstrumentResolutionRequest(new[]
            {
                new ResolutionRequestItem("F.US.CLF27", SymbolType.Legacy, InstrumentResolutionMode.ResolveInstrument, null, DialectCodes.QUAREVIA_DIALECT),
                new ResolutionRequestItem("F.US.NOSUCH", SymbolType.Legacy, InstrumentResolutionMode.ResolveInstrument, null, DialectCodes.QUAREVIA_DIALECT),
                new ResolutionRequestItem("EPZ26P4900", SymbolType.DataDistribution, InstrumentResolutionMode.ResolveInstrument, null, DialectCodes.QUAREVIA_DIALECT),
            })).Single();

            // Items keep the order of the request; the unknown symbol gets id 0 and InvalidSymbol,
            // and the batch still succeeds for the other two.
            Assert.Equal(new[] { 1003, 0, 2002 }, response.ResponseItems.Select(i => i.InstrumentId));
            Assert.Equal(new[] { "None", "InvalidSymbol", "None" }, response.ResponseItems.Select(i => i.ResolutionErrorLevel.ToString()));
            // The container also holds 1001, which was not asked for, and the commodities 10, 11
            // and 12.
            Assert.Equal(new[] { 1001, 1003, 2002 }, response.Metadata.Instruments.Keys.OrderBy(k => k));
            Assert.Equal(new[] { 10, 11, 12 }, response.Metadata.Commodities.Keys.OrderBy(k => k));
            // 2002 is an option, so the cast to IOptionInstrumentMetadata gives its strike price,
            // 4900.
            Assert.Equal(4900, ((IOptionInstrumentMetadata)response.Metadata.Instruments[2002]).StrikePrice);
        }

        [Fact]
        public void OtherMetadataOfAnExchangeAndMetadataOfAnInstrumentTypeComeInOneChunk()
        {
            // Commodity and currency metadata are asked for exchanges 1 and 2, and instrument
            // metadata for the Put type; Single checks that each answer comes in one chunk.
            var commodities = ask<MetadataRequest, MetadataResponse>(new MetadataRequest(1, MetadataType.CommodityMetadata, CSpecType.None, true)).Single();
            var currencies = ask<MetadataRequest, MetadataResponse>(new MetadataRequest(2, MetadataType.CurrencyMetadata, CSpecType.None, true)).Single();
            var puts = ask<MetadataRequest, MetadataResponse>(new MetadataRequest(InstrumentTickerPlantType.Put, true, ReturnMetadataFor.Default)).Single();

            // Exchange 1 has only the commodities 10 and 12, and a commodity request brings no
            // instruments.
            Assert.Equal(new[] { 10, 12 }, commodities.Metadata.Commodities.Keys.OrderBy(k => k));
            Assert.Empty(commodities.Metadata.Instruments);
            Assert.Equal(new[] { "USD" }, currencies.Metadata.Currencies.Values.Select(c => c.CurrencyName));
            Assert.Equal(new[] { 1001, 2002 }, puts.Metadata.Instruments.Keys.OrderBy(k => k));
        }

        [Fact]
        public void ASymbolSearchReturnsTheMatchingRows()
        {
            // The search text is lower case, yet the EPZ26 rows come back, so the match ignores
            // case.
            var byName = ask<SymbolSearchRequest, SymbolSearchResponse>(new SymbolSearchRequest("epz26", null, null)).Single();

            Assert.Equal(SymbolSearchStatus.NoError, byName.Status);
            // The metadata names the columns in order, so row[0] is the Symbol column.
            Assert.Equal(new[] { "Symbol", "Name", "Description", "Exchange" }, byName.Metadata.Select(p => p.Name));
            Assert.Equal(new[] { "F.US.EPZ26", "C.US.EPZ265000", "P.US.EPZ264900" }, byName.Symbols.Select(row => (string)row[0]));
        }

        [Fact]
        public void AnInstrumentListComesWithTheLaterUpdatesOfTheListFollowed()
        {
            var updates = new List<InstrumentListItemUpdate>();
            var updated = new ManualResetEventSlim();
            // Registered before the list request, so an update pushed right after the subscription
            // cannot be missed.
            ImsSessionHome.GetComponent().RegisterImsMessageHandler(typeof(InstrumentListItemUpdate), message =>
            {
                lock (updates) { updates.Add((InstrumentListItemUpdate)message); }
                updated.Set();
            });

            // GetMetadata together with SubscribeToMetadataUpdate returns the current list and
            // subscribes to its later changes; 7 is the client info, which the response echoes.
            var futures = ask<InstrumentListRequest, InstrumentListResponse>(new InstrumentListRequest("EP", "US", InstrumentListType.Future,
                RequestActionType.GetMetadata | RequestActionType.SubscribeToMetadataUpdate, 7, false, ReturnMetadataFor.Default)).Single();
            // Of the two added lines, only the future with id 1004 belongs to the EP futures list;
            // updates.Single() below fails if the option also produced a list update.
            _logon.Servers.Ims.AddInstrument("option 2003 500 C.US.EPZ265100 EPZ26C5100 C 5100");
            _logon.Servers.Ims.AddInstrument("future 1004 10 F.US.EPM27 EPM27 20270618 2027 6");

            Assert.Equal(new[] { 1001, 1002 }, futures.InstrumentList.OrderBy(i => i));
            // The same key 10 comes again as the update's NewSymbolPrefixKey.
            Assert.Equal(10, futures.SymbolPrefixKey);
            Assert.Equal(7, futures.ClientInfo);
            Assert.True(updated.Wait(StandInLogon.Wait), "no list update");
            var update = updates.Single();
            Assert.Equal(1004, update.UpdatedInstrumentId);
            Assert.Equal(10, update.NewSymbolPrefixKey);
            Assert.Equal("F.US.EPM27", update.MetadataContainer.Instruments[1004].GatewayInstrumentName);
        }

        [Fact]
        public void AMetadataSubscriptionGetsTheChangesOfItsInstrument()
        {
            var changes = new List<MetadataUpdate<MetadataContainer>>();
            var changed = new ManualResetEventSlim();
            ImsSessionHome.GetComponent().RegisterImsMessageHandler(typeof(MetadataUpdate<MetadataContainer>), message =>
            {
                lock (changes) { changes.Add((MetadataUpdate<MetadataContainer>)message); }
                changed.Set();
            });

            // The MetadataUpdates level on instrument 1002 returns its current metadata and
            // subscribes to its changes.
            var subscribed = ask<SubscriptionRequest, SubscriptionResponse>(new SubscriptionRequest(1002, SubscriptionLevel.MetadataUpdates, MetadataType.InstrumentMetadata, ReturnMetadataFor.Default)).Single();
            // A line with the existing id 1002 replaces that instrument's metadata, which pushes a
            // MetadataUpdate to the subscriber.
            _logon.Servers.Ims.AddInstrument("future 1002 10 F.US.EPH27 EPH27 20270320 2027 3");

            Assert.Equal(SubscriptionErrorLevel.None, subscribed.ErrorLevel);
            Assert.Equal("F.US.EPH27", subscribed.Metadata.Instruments[1002].GatewayInstrumentName);
            Assert.True(changed.Wait(StandInLogon.Wait), "no metadata update");
            // The pushed metadata carries the expiration date of the added line.
            Assert.Equal(new DateTime(2027, 3, 20), ((IFutureInstrumentMetadata)changes.Single().NewMetadata.Instruments[1002]).ExpirationDate);
        }

        [Fact]
        public void SearchConditionsListTheExchangesUntilTheClientHasThem()
        {
            // DateTime.MinValue as the client's known time makes it out of date, so the categories
            // come; sending back the returned CategoriesModificationTime gets
            // CategoriesAreUpToDate and no categories.
            var conditions = ask<SearchConditionsRequest, SearchConditionsResponse>(new SearchConditionsRequest(DateTime.MinValue)).Single();
            var again = ask<SearchConditionsRequest, SearchConditionsResponse>(new SearchConditionsRequest(conditions.CategoriesModificationTime)).Single();

            Assert.False(conditions.CategoriesAreUpToDate);
            Assert.Equal(new[] { "CME", "NYMEX" }, conditions.Categories.Select(c => c.Name).OrderBy(n => n));
            Assert.Equal(new[] { "Futures", "Options" }, conditions.Filters.Select(f => f.Name));
            Assert.True(again.CategoriesAreUpToDate);
            Assert.Null(again.Categories);
        }

        [Fact]
        public void TheDialectUserInterfaceBlobComes()
        {
            var blob = ask<DialectUserInterfaceRequest, DialectUserInterfaceResponse>(new DialectUserInterfaceRequest(DialectCodes.QUAREVIA_DIALECT, string.Empty)).Single();

            Assert.Equal("2026.1", blob.Revision);
            // The blob is raw bytes, so it is decoded as UTF-8 to check how its text begins.
            Assert.StartsWith("Symbol names", System.Text.Encoding.UTF8.GetString(blob.DialectUserInterfaceData));
        }

        [Fact]
        public void TheSessionsAndHolidaysOfACommodityComeForTheTimeRangeAsked()
        {
            // Sessions of commodity 10 are asked once for a range of one year and once with no
            // range; the range keeps one session group out of 100 and 101, and one holiday out of
            // two.
            var in2027 = ask<CommoditySessionMetadataRequest, MetadataResponse>(new CommoditySessionMetadataRequest(10,
                new TimeRange(new DateTime(2027, 1, 1), new DateTime(2027, 12, 31)), RequestActionType.GetMetadata)).Single();
            var always = ask<CommoditySessionMetadataRequest, MetadataResponse>(new CommoditySessionMetadataRequest(10, RequestActionType.GetMetadata)).Single();

            // Single fails unless the range leaves exactly one group.
            var group = in2027.Metadata.Sessions[10].SessionGroups.Single();
            Assert.Equal(new DateTime(2027, 1, 1), group.EffectiveTimeRange.Start);
            Assert.Equal(new[] { "Day", "Evening" }, group.Sessions.Select(s => s.SessionLabel));
            Assert.Equal(new TimeSpan(15, 0, 0), group.Sessions[0].SessionDOWs.First().NominalCloseTimeSpan);
            Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday },
                group.SessionGroupDows.Select(d => d.Dow).ToArray());
            Assert.Equal(new[] { "New Year" }, in2027.Metadata.CommodityHolidays[10].CommodityHolidays.Select(h => h.Holiday.HolidayName));
            Assert.Equal(new[] { 100, 101 }, always.Metadata.Sessions[10].SessionGroups.Select(g => g.SessionGroupId));
            Assert.Equal(new[] { new DateTime(2026, 12, 25), new DateTime(2027, 1, 1) },
                always.Metadata.CommodityHolidays[10].CommodityHolidays.Select(h => h.Holiday.HolidayDate));
            Assert.Equal(MetadataRequestProcessingResultCode.SuccessfullyDone, in2027.ProcessingResult.ProcessingCode);
        }

        /// <summary>
        /// Sends one request through the IMS session and blocks until its whole answer is in, or
        /// fails the test after StandInLogon.Wait.
        /// </summary>
        private static List<TResponse> ask<TRequest, TResponse>(TRequest data)
            where TRequest : ISerializable where TResponse : ISerializable
        {
            IImsSession ims = ImsSessionHome.GetComponent();
            Request<TRequest> request = SessionManagerHome.GetComponent().MakeRequestMessage(data);
            var responses = new List<TResponse>();
            var done = new ManualResetEventSlim();
            Action<ISerializable> handler = message =>
            {
                var response = (Response<TResponse>)message;
                // The handler sees every response of this type, so answers to other requests are
                // skipped by their RequestMessageId.
                if (response.RequestMessageId != request.MessageId)
                {
                    return;
                }
                lock (responses)
                {
                    responses.Add(response.ResponseResult);
                    var chained = response.ResponseResult as IChainedResponse;
                    // A response that is not an IChainedResponse is complete with its first
                    // message; one with a ChunkCount of 3 sets the event on its third chunk.
                    if (chained == null || responses.Count == chained.ChunkCount)
                    {
                        done.Set();
                    }
                }
            };
            // Registered before SendRequest, so even a fast answer finds the handler.
            ims.RegisterImsMessageHandler(typeof(Response<TResponse>), handler);
            try
            {
                ims.SendRequest(request);
                Assert.True(done.Wait(StandInLogon.Wait), "the IMS did not answer " + typeof(TRequest).Name);
                return responses;
            }
            finally
            {
                // Unregistered in finally, so the handler does not outlive the call even when the
                // wait's assert throws.
                ims.UnregisterImsMessageHandler(typeof(Response<TResponse>), handler);
            }
        }
    }
}
