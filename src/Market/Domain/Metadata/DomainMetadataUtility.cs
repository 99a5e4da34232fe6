/*
 * Static helpers that compare an old and a new metadata snapshot and decide whether the change
 * must be sent to clients again, plus a check for whether an instrument belongs in a symbol-prefix
 * list. The option-series comparison counts a missing old snapshot as a change. The two ISIN
 * comparisons report a change only when both snapshots exist. The list check combines a sentinel
 * prefix id, the instrument's list type, its transmit flag and, for calls and puts, the
 * tradability of their series.
 */
using System;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;
using QUAREVIA.Framework.Core.Utility;

using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Market.Domain.Metadata.Protocol;
using QUAREVIA.Market.Domain.Metadata.SymbolSearch;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;

using QUAREVIA.Market.Domain.Metadata.Instrument;
using QUAREVIA.Market.Domain.Metadata.Sessions;
using QUAREVIA.Market.Domain.Metadata.Sessions.Interfaces;
using MetaClasses = QUAREVIA.Market.Domain.Metadata.Instrument;

namespace QUAREVIA.Market.Domain.Metadata
{
    public class DomainMetadataUtility
    {
        public const int NO_DOUBLEQUOTE_SOURCE_KEY = 0;

        /// <summary>
        /// Sentinel SymbolPrefixId. IsInstrumentInSymbolPrefixList reports any instrument carrying
        /// it as not in a list.
        /// </summary>
        public const int FAKELISTKEY_INSTRUMENT_NOT_IN_LIST = int.MinValue;

        public const int FAKELISTKEY_INSTRUMENT_NOT_CHANGED_LIST = -1;

        /// <summary>
        /// true - if some metadata field is changed that should be resend for option instruments
        ///        from lists (metadata for field should be treat as new from client view)
        /// </summary>
        /// <param name="oldOptionSeriesMetadata"></param>
        /// <param name="newOptionSeriesMetadata"></param>
        /// <returns></returns>
        public static bool OptionSeriesChangeAffectsOptionInstruments(IOptionSeriesMetadata oldOptionSeriesMetadata,
                                                                      IOptionSeriesMetadata newOptionSeriesMetadata)
        {
            // A null old snapshot (for example a series seen for the first time) counts as a
            // change. Each later check runs only while nothing has been found yet.
            bool isChosen = oldOptionSeriesMetadata == null;
            // A new snapshot of null counts as a change when an old one exists. Because of this
            // check, every later comparison can dereference newOptionSeriesMetadata without a null
            // check.
            if (!isChosen && (newOptionSeriesMetadata == null ||
                              oldOptionSeriesMetadata.StrikePriceScale !=
                              newOptionSeriesMetadata.StrikePriceScale))
                isChosen = true;
            if (!isChosen &&
                oldOptionSeriesMetadata.DerivedFromInstrumentKey !=
                newOptionSeriesMetadata.DerivedFromInstrumentKey)
                isChosen = true;
            if (!isChosen &&
                oldOptionSeriesMetadata.ExpirationDate !=
                newOptionSeriesMetadata.ExpirationDate)
                isChosen = true;
            if (!isChosen &&
                oldOptionSeriesMetadata.SymbolPrefixKey !=
                newOptionSeriesMetadata.SymbolPrefixKey)
                isChosen = true;
            // The static object.Equals is used here, so prefix and exchange names that are null on
            // one or both sides compare without throwing. Two nulls count as equal.
            if (!isChosen &&
                (!Equals(oldOptionSeriesMetadata.QUAREVIASymbolPrefix, newOptionSeriesMetadata.QUAREVIASymbolPrefix) ||
                 !Equals(oldOptionSeriesMetadata.ExchangePutsName, newOptionSeriesMetadata.ExchangePutsName) ||
                 !Equals(oldOptionSeriesMetadata.ExchangeCallsName, newOptionSeriesMetadata.ExchangeCallsName)))
                isChosen = true;
            // A change in tradability alone is enough, which matches
            // IsInstrumentInSymbolPrefixList hiding options of a non-tradable series.
            if (!isChosen &&
                oldOptionSeriesMetadata.IsTradable != newOptionSeriesMetadata.IsTradable)
                isChosen = true;
            return isChosen;
        }

        public static bool OptionSeriesISINChanged(IOptionSeriesMetadata oldOptionSeriesMetadata,
                                                     IOptionSeriesMetadata newOptionSeriesMetadata)
        {
            // If either snapshot is null the result is false, so an ISIN appearing together with a
            // new series is not reported by this method.
            if (oldOptionSeriesMetadata != null && newOptionSeriesMetadata != null)
                if (oldOptionSeriesMetadata.ISIN != newOptionSeriesMetadata.ISIN)
                    return true;

            return false;
        }

        /// <summary>
        /// true - if some metadata field is changed that should be resend for instruments
        ///        (metadata for field of instrument should be treat as new from client view)
        /// </summary>
        /// <param name="oldCommodityMetadata"></param>
        /// <param name="newCommodityMetadata"></param>
        /// <returns></returns>
        public static bool CommodityMetadataChangeAffectsInstruments(ICommodityMetadata oldCommodityMetadata,
                                                                     ICommodityMetadata newCommodityMetadata)
        {
            // Same rule as OptionSeriesISINChanged: only the ISIN is compared, and only when both
            // snapshots exist.
            if (oldCommodityMetadata != null && newCommodityMetadata != null)
            {
                if (oldCommodityMetadata.ISIN != newCommodityMetadata.ISIN)
                    return true;                
            }
            return false;
        }

        public static bool IsInstrumentInSymbolPrefixList(IInstrumentMetadata instrumentMetadata)
        {
            if (instrumentMetadata == null)
                return false;

            // The sentinel check runs before the list-type lookup, so such instruments never reach
            // the converter's result test.
            if (instrumentMetadata.SymbolPrefixId == FAKELISTKEY_INSTRUMENT_NOT_IN_LIST)
                return false;

            // Instruments whose ticker plant type converts to the Opr list type are always
            // excluded, whatever their transmit flag.
            if (InstrumentListTypeConvertor.Convert(instrumentMetadata.InstrumentTickerPlantType) == InstrumentListType.Opr)
                return false;

            // For Call and Put the instrument is cast directly, so it must implement
            // IOptionInstrumentMetadata. Any other implementation throws InvalidCastException
            // here.
            if (instrumentMetadata.InstrumentTickerPlantType == InstrumentTickerPlantType.Call ||
                instrumentMetadata.InstrumentTickerPlantType == InstrumentTickerPlantType.Put)
            {
                IOptionInstrumentMetadata optionInstrumentMetadata = (IOptionInstrumentMetadata)instrumentMetadata;
                // An option is listed only if it may be transmitted, has a series attached and
                // that series is tradable. A null series yields false.
                return optionInstrumentMetadata.CanTransmit && optionInstrumentMetadata.OptionSeries != null &&
                       optionInstrumentMetadata.OptionSeries.IsTradable;
            }

            // All other instrument types depend only on CanTransmit.
            return instrumentMetadata.CanTransmit;
        }
    }
}
