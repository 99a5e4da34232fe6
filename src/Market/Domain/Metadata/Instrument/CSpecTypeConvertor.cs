/*
 * Maps a CSpecType value to the matching SupportedCSpecType member, one case per type, and returns
 * null for any value outside the seven handled cases, so callers must check for a missing mapping.
 */
using System;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;

namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
    public class CSpecTypeConvertor
    {
        public static SupportedCSpecType? Convert(CSpecType cSpecType)
        {
            switch (cSpecType)
            {
                case CSpecType.Cash:
                    return SupportedCSpecType.HasCashes;
                case CSpecType.Currencies:
                    return SupportedCSpecType.HasCurrencies;
                case CSpecType.Futures:
                    return SupportedCSpecType.HasFutures;
                case CSpecType.Indices:
                    return SupportedCSpecType.HasIndices;
                case CSpecType.Reports:
                    return SupportedCSpecType.HasReports;
                case CSpecType.Stocks:
                    return SupportedCSpecType.HasStocks;
                case CSpecType.FixedIncome:
                    return SupportedCSpecType.HasFixedIncomes;
            }
            // Reached for enum values with no case above, including integers cast to CSpecType
            // that name no member; null means there is no supported counterpart.
            return null;
        }
    }
}
