/*
 * Reports whether an int names an accepted sales sub-property: Regular, Spread,
 * ExchangeForPhysical and StrategyLeg give true, while Drop and every other value give false.
 */
using System;
using QUAREVIA.Framework.Domain.Data;

namespace QUAREVIA.Market.Domain.Data.Quote
{
    public class SalesSubPropertySearcher
    {
        public static Boolean IsDefined(int number)
        {
            switch ((SalesSubProperty) (byte) number)
            {
                case SalesSubProperty.Regular:
                case SalesSubProperty.Spread:
                case SalesSubProperty.ExchangeForPhysical:
                case SalesSubProperty.StrategyLeg:
                    return true;
                case SalesSubProperty.Drop:
                default:
                    return false;
            }
        }
    }
}
