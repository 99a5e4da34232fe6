/*
 * Converts instrument metadata from the market metadata model into the trader's own metadata
 * classes for one dialect. ConvertToCQGTFormat checks its inputs and finds the instrument's
 * commodity in the container. It attaches the commodity's currency when missing, attaches the
 * commodity to the instrument, then dispatches on instrument type. Every type-specific builder
 * starts from getInstrumentMetadata, which gathers the shared fields: dialect display name and
 * description, price scale, smallest tick size and tick value, currency name and converted
 * high/low rule. The inputs are modified on the way, as commodity, currency and option series are
 * set on them.
 */
using QUAREVIA.Market.Domain.Metadata.Instrument;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Market.Domain.Metadata.Protocol;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using System.Collections.Generic;
using InstrumentMetadata = QUAREVIA.Trader.Domain.Instruments.Data.Metadata.InstrumentMetadata;
using DerivedInstrumentMetadata = QUAREVIA.Trader.Domain.Instruments.Data.Metadata.DerivedInstrumentMetadata;
using FutureInstrumentMetadata = QUAREVIA.Trader.Domain.Instruments.Data.Metadata.FutureInstrumentMetadata;
using OptionInstrumentMetadata = QUAREVIA.Trader.Domain.Instruments.Data.Metadata.OptionInstrumentMetadata;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Communication
{
    public static class MetadataTransformationUtil
    {
        /// <summary>
        /// Returns null without logging when the container or instrument is null or the container
        /// holds no commodities. It returns null and logs an error when the instrument's commodity
        /// id is not in the container.
        /// </summary>
        public static InstrumentMetadata ConvertToCQGTFormat(MetadataContainer metadataContainer, IInstrumentMetadata instrument, byte dialectCode)
        {
            if (metadataContainer == null || instrument == null || metadataContainer.Commodities.Count == 0)
            {
                return null;
            }

            var commodity = getInstrumentCommodityMetadata(metadataContainer, instrument);

            if (commodity == null)
            {
                ComponentHome<ILogger>.GetComponent().Error(string.Format("IMS: Metadata container contains instrument #{0} without related commodity #{1}",
                                                                            instrument.InstrumentId, instrument.CommodityId));
                return null;
            }

            // The commodity must be attached before conversion, because getInstrumentMetadata
            // reads the high/low rule, negative-price flag, DOM permission and exchange from
            // instrumentMetadata.Commodity.
            instrument.SetCommodity(commodity);
            return convertToCQGTFormat(metadataContainer, instrument, dialectCode);
        }

        private static InstrumentMetadata convertToCQGTFormat(MetadataContainer metadataContainer, IInstrumentMetadata metadata, byte dialectCode)
        {
            // Futures and options are wrapped in their derived types, and fixed income, forward
            // and foreign exchange in TradableInstrumentMetadata. Any other type becomes plain
            // metadata tagged Cash.
            switch (metadata.InstrumentType)
            {
                case Market.Domain.Metadata.Instrument.Enums.InstrumentType.Future:
                    return getFutureInstrumentMetadata(metadata as IFutureInstrumentMetadata, metadataContainer, dialectCode);
                case Market.Domain.Metadata.Instrument.Enums.InstrumentType.Put:
                    return getOptionInstrumentMetadata(metadata as IOptionInstrumentMetadata, Metadata.InstrumentType.Put, metadataContainer, dialectCode);
                case Market.Domain.Metadata.Instrument.Enums.InstrumentType.Call:
                    return getOptionInstrumentMetadata(metadata as IOptionInstrumentMetadata, Metadata.InstrumentType.Call, metadataContainer, dialectCode);
                case Market.Domain.Metadata.Instrument.Enums.InstrumentType.FixedIncome:
                    return getTradableInstrumentMetadata(metadata, Metadata.InstrumentType.FixedIncome, metadataContainer, dialectCode);
                case Market.Domain.Metadata.Instrument.Enums.InstrumentType.Forward:
                    return getTradableInstrumentMetadata(metadata, Metadata.InstrumentType.Forward, metadataContainer, dialectCode);
                case Market.Domain.Metadata.Instrument.Enums.InstrumentType.ForeignExchange:
                    return getTradableInstrumentMetadata(metadata, Metadata.InstrumentType.ForeignExchange, metadataContainer, dialectCode);
                default:
                    return getInstrumentMetadata(metadata, Metadata.InstrumentType.Cash, metadataContainer, dialectCode);
            }
        }

        /// <summary>
        /// Combines the shared fields with the future's underlying id, expiration date, relative
        /// order and transmit flag, then adds contract year and month.
        /// </summary>
        private static FutureInstrumentMetadata getFutureInstrumentMetadata(IFutureInstrumentMetadata metadata, MetadataContainer metadataContainer, byte dialectCode)
        {
            return new FutureInstrumentMetadata(
                new DerivedInstrumentMetadata(
                    getInstrumentMetadata(metadata, Metadata.InstrumentType.Future, metadataContainer, dialectCode),
                    metadata.UnderlyingInstrumentId,
                    metadata.ExpirationDate,
                    metadata.RelativeOrder,
                    metadata.CanTransmit),
                metadata.ContractYear,
                metadata.ContractMonth);
        }

        /// <summary>
        /// Looks up the option series by the instrument's series id and the commodity by the
        /// series' commodity id, so the future-style flag follows the series' commodity rather than
        /// the instrument's own CommodityId.
        /// </summary>
        private static OptionInstrumentMetadata getOptionInstrumentMetadata(IOptionInstrumentMetadata metadata, Metadata.InstrumentType instrumentType, MetadataContainer metadataContainer, byte dialectCode)
        {
            var optionSeries = metadataContainer.OptionSeries[metadata.OptionSeriesId];
            var commodity = metadataContainer.Commodities[optionSeries.CommodityId];
            // The series must be set first, because the expiration date and relative order below
            // are read through metadata.OptionSeries.
            metadata.SetOptionSeries(optionSeries);
            return new OptionInstrumentMetadata(
                new DerivedInstrumentMetadata(
                    getInstrumentMetadata(metadata, instrumentType, metadataContainer, dialectCode),
                    metadata.UnderlyingInstrumentId,
                    metadata.OptionSeries.ExpirationDate,
                    metadata.OptionSeries.RelativeOrder,
                    metadata.CanTransmit),
                ScaledPrice.CreateScaledPriceSafeFromDouble(metadata.StrikePrice),
                commodity.IsFutureStyleOption());
        }

        private static InstrumentMetadata getInstrumentMetadata(IInstrumentMetadata instrumentMetadata, Metadata.InstrumentType instrumentType, MetadataContainer metadataContainer, byte dialectCode)
        {
            // When the instrument has no entry for the requested dialect, a dialect built from the
            // instrument's own display name and description is used, so the name fields are always
            // filled.
            var dialect = instrumentMetadata.GetDialectMetadata(dialectCode);
            if (dialect == null)
            {
                dialect = new DialectMetadata(dialectCode, instrumentMetadata.DisplayName, instrumentMetadata.Description);
            }
            var priceScaleHelper = new PriceScaleHelper(instrumentMetadata);
            var tick = getValidTickSizeAndTickValue(instrumentMetadata);
            // The currency is looked up by the instrument's trading currency, not the commodity's
            // CurrencyId. An unknown id still yields an object, so CurrencyName can be read
            // without a null check.
            var currency = getCurrencyMetadata(metadataContainer, instrumentMetadata.TradingCurrency);
            return new InstrumentMetadata(instrumentMetadata.InstrumentId,
                                          instrumentMetadata.InvariantId,
                                          (uint)instrumentMetadata.ContractNumber,
                                          instrumentMetadata.GatewayInstrumentName,
                                          dialect.DisplayName,
                                          dialect.InstrumentDescription,
                                          ScaledPrice.CreateScaledPriceSafeFromDouble(tick.TickSize),
                                          ScaledPrice.CreateScaledPriceSafeFromDouble(tick.TickValue),
                                          currency.CurrencyName,
                                          convertHighLowRule(instrumentMetadata.Commodity.HighLowRule),
                                          instrumentType,
                                          instrumentMetadata.Commodity.PriceCanBeNegative,
                                          instrumentMetadata.Commodity.ContractVolumeForToday,
                                          priceScaleHelper.PriceScaleInGatewayFormat,
                                          priceScaleHelper.PriceScaleInMetadataFormat,
                                          instrumentMetadata.Commodity.IsDomAllowed,
                                          instrumentMetadata.Commodity.ExchangeId,
                                          instrumentMetadata.CommodityId);
        }

        /// <summary>
        /// Only wraps the shared fields, so the result reports CanHaveOte as true.
        /// </summary>
        private static InstrumentMetadata getTradableInstrumentMetadata(IInstrumentMetadata metadata, Metadata.InstrumentType instrumentType, MetadataContainer metadataContainer, byte dialectCode)
        {
            return new TradableInstrumentMetadata(getInstrumentMetadata(metadata, instrumentType, metadataContainer, dialectCode));
        }

        /// <summary>
        /// Returns null when the instrument's CommodityId is not a key of the container's
        /// commodities.
        /// </summary>
        private static ICommodityMetadata getInstrumentCommodityMetadata(MetadataContainer metadataContainer, IInstrumentMetadata instrument)
        {
            ICommodityMetadata commodityMetadata;
            if (!metadataContainer.Commodities.TryGetValue(instrument.CommodityId, out commodityMetadata))
            {
                return null;
            }

            // The lookup runs on every call, but its result is stored only when the commodity has
            // no currency yet, so a currency already attached is kept.
            var currency = getCurrencyMetadata(metadataContainer, commodityMetadata.CurrencyId);
            if (commodityMetadata.Currency == null)
            {
                commodityMetadata.SetCurrency(currency);
            }

            return commodityMetadata;
        }

        private static ICurrencyMetadata getCurrencyMetadata(MetadataContainer metadataContainer, int currencyId)
        {
            ICurrencyMetadata result;
            if (!metadataContainer.Currencies.TryGetValue(currencyId, out result))
            {
                // An unknown id gives a new CurrencyMetadata with id int.MinValue and an empty
                // name instead of null.
                ICurrencyMetadata fakeCurrency = new CurrencyMetadata(int.MinValue, string.Empty);
                return fakeCurrency;
            }
            return result;
        }

        /// <summary>
        /// Picks the entry with the smallest TickSize from the commodity's TickSizeByPrice list
        /// using TickSizeComparer; for tick sizes 0.25 and 0.05 it picks 0.05. When MinOrDefault
        /// yields null, a new entry is built from the instrument's calculated tick size, calculated
        /// daily settlement tick size and tick value.
        /// </summary>
        private static TickSizeByPrice getValidTickSizeAndTickValue(IInstrumentMetadata metadata)
        {
            return metadata.Commodity.TickSizeByPrice.MinOrDefault(TickSizeComparer.Instance)
                ?? new TickSizeByPrice(metadata.CommodityId, metadata.CalculatedTickSize, metadata.CalculatedDailySettlementTickSize, metadata.TickValue, 0, false);
        }

        /// <summary>
        /// Maps the market high/low rule to the trader enum. Most names match, but
        /// TradeOrBBASetsHighLowLast becomes BidOrAskHighOrLow, and both TradesOnly and any value
        /// not listed become NoBidHighOrAskLow.
        /// </summary>
        private static Metadata.HighLowRule convertHighLowRule(Market.Domain.Metadata.Instrument.Enums.HighLowRule highLowRule)
        {
            switch (highLowRule)
            {
                case Market.Domain.Metadata.Instrument.Enums.HighLowRule.BidHighAskLowButNotFirst:
                    return Metadata.HighLowRule.BidHighAskLowButNotFirst;
                case Market.Domain.Metadata.Instrument.Enums.HighLowRule.BidHighAskLowCanBeFirst:
                    return Metadata.HighLowRule.BidHighAskLowCanBeFirst;
                case Market.Domain.Metadata.Instrument.Enums.HighLowRule.TradeOrBBASetsHighLowLast:
                    return Metadata.HighLowRule.BidOrAskHighOrLow;
                case Market.Domain.Metadata.Instrument.Enums.HighLowRule.TradesOnly:
                    return Metadata.HighLowRule.NoBidHighOrAskLow;
                case Market.Domain.Metadata.Instrument.Enums.HighLowRule.BidOnly:
                    return Metadata.HighLowRule.BidOnly;
                case Market.Domain.Metadata.Instrument.Enums.HighLowRule.AskOnly:
                    return Metadata.HighLowRule.AskOnly;
                case Market.Domain.Metadata.Instrument.Enums.HighLowRule.BTS:
                    return Metadata.HighLowRule.BTS;
                case Market.Domain.Metadata.Instrument.Enums.HighLowRule.ATS:
                    return Metadata.HighLowRule.ATS;
                default:
                    return Metadata.HighLowRule.NoBidHighOrAskLow;
            }
        }

        /// <summary>
        /// Orders tick entries by TickSize alone. The same reference, including two nulls, compares
        /// equal, and a null sorts before any entry.
        /// </summary>
        private sealed class TickSizeComparer : Comparer<TickSizeByPrice>
        {
            /// <summary>
            /// A single shared instance, exposed through Instance, since the comparer holds no
            /// state.
            /// </summary>
            private static readonly IComparer<TickSizeByPrice> _instance = new TickSizeComparer();

            public override int Compare(TickSizeByPrice lhs, TickSizeByPrice rhs)
            {
                if (object.ReferenceEquals(lhs, rhs))
                {
                    return 0;
                }

                if (lhs == null)
                {
                    return -1;
                }

                if (rhs == null)
                {
                    return 1;
                }

                return lhs.TickSize.CompareTo(rhs.TickSize);
            }

            public static IComparer<TickSizeByPrice> Instance
            {
                get { return _instance; }
            }
        }
    }
}
