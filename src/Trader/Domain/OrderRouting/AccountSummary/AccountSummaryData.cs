/*
 * Holds one set of nullable money figures together with the currency they are in, and adds other
 * sets into it as a running total. The constructor seeds every figure with one value. AddAndAssign
 * multiplies another set by that set's CurrencyRate and adds it in place, while a set without a
 * rate clears the total. Equality compares the figures field by field, but the hash uses only the
 * currency symbol.
 */
using System;
using QUAREVIA.Trader.Domain.OrderRouting.Position;

namespace QUAREVIA.Trader.Domain.OrderRouting.AccountSummary
{
    /// <summary>
    /// This is a mutable struct, so it is copied on assignment, and AddAndAssign on a copy leaves
    /// the original unchanged.
    /// </summary>
    public struct AccountSummaryData
    {
        #region readonly public members

        public AccountSummaryData(string currencySymbol, decimal? initialAttrsValue)
        {
            // Only this constructor enforces a symbol; default(AccountSummaryData) has a null one.
            if (currencySymbol == null)
                throw new ArgumentNullException(nameof(currencySymbol));

            // Passing 0m makes a zero-based accumulator, and passing null marks every figure as
            // unknown.
            Balance = initialAttrsValue;
            PreviousDayBalance = initialAttrsValue;
            NetLiquidity = initialAttrsValue;
            OTE = initialAttrsValue;
            GatewayBasedOTE = initialAttrsValue;
            TotalOTEAndPL = initialAttrsValue;
            TotalOteUplAndPl = initialAttrsValue;
            OteUpl = initialAttrsValue;
            MVO = initialAttrsValue;
            GatewayBasedMVO = initialAttrsValue;
            UPL = initialAttrsValue;
            ProfitLoss = initialAttrsValue;
            GatewayBasedProfitLoss = initialAttrsValue;
            CashExcess = initialAttrsValue;
            Collateral = initialAttrsValue;
            CurrencyRate = initialAttrsValue;
            PurchasingPower = initialAttrsValue;
            TotalMarginValue = initialAttrsValue;
            YesterdayBasedOte = initialAttrsValue;

            CurrencySymbol = currencySymbol;
            HasManualFills = false;
            InstrumentError = InstrumentError.NoError;
        }

        public void AddAndAssign(AccountSummaryData summ)
        {
            // The rate comes from the added set. Nullable arithmetic gives null whenever either
            // side is null: Balance 10 plus 50 at rate 2 gives 110, but Balance 10 plus a null
            // Balance stays null.
            if (summ.CurrencyRate != null)
            {
                Balance = Balance + summ.Balance * summ.CurrencyRate;
                PreviousDayBalance = PreviousDayBalance + summ.PreviousDayBalance * summ.CurrencyRate;
                NetLiquidity = NetLiquidity + summ.NetLiquidity * summ.CurrencyRate;
                OTE = OTE + summ.OTE * summ.CurrencyRate;
                GatewayBasedOTE = GatewayBasedOTE + summ.GatewayBasedOTE * summ.CurrencyRate;
                TotalOTEAndPL = TotalOTEAndPL + summ.TotalOTEAndPL * summ.CurrencyRate;
                MVO = MVO + summ.MVO * summ.CurrencyRate;
                GatewayBasedMVO = GatewayBasedMVO + summ.GatewayBasedMVO * summ.CurrencyRate;
                TotalOteUplAndPl = TotalOteUplAndPl + summ.TotalOteUplAndPl * summ.CurrencyRate;
                OteUpl = OteUpl + summ.OteUpl * summ.CurrencyRate;
                UPL = UPL + summ.UPL * summ.CurrencyRate;
                ProfitLoss = ProfitLoss + summ.ProfitLoss * summ.CurrencyRate;
                GatewayBasedProfitLoss = GatewayBasedProfitLoss + summ.GatewayBasedProfitLoss * summ.CurrencyRate;
                CashExcess = CashExcess + summ.CashExcess * summ.CurrencyRate;
                Collateral = Collateral + summ.Collateral * summ.CurrencyRate;
                YesterdayBasedOte = YesterdayBasedOte + summ.YesterdayBasedOte * summ.CurrencyRate;

                // Manual fills are reported if any part has them, and the instrument error bits of
                // all parts are OR-ed together.
                HasManualFills = HasManualFills || summ.HasManualFills;
                InstrumentError |= summ.InstrumentError;
            }
            else
            {
                // A set without a rate cannot be converted, so every summed figure becomes null
                // and the flags reset; CurrencySymbol, CurrencyRate, PurchasingPower and
                // TotalMarginValue are left as they are.
                Balance = null;
                PreviousDayBalance = null;
                NetLiquidity = null;
                OTE = null;
                GatewayBasedOTE = null;
                TotalOTEAndPL = null;
                TotalOteUplAndPl = null;
                OteUpl = null;
                MVO = null;
                GatewayBasedMVO = null;
                UPL = null;
                ProfitLoss = null;
                GatewayBasedProfitLoss = null;
                CashExcess = null;
                Collateral = null;
                YesterdayBasedOte = null;

                HasManualFills = false;
                InstrumentError = InstrumentError.NoError;
            }
        }

        public override bool Equals(object obj)
        {
            // Null, or any object of another type, compares unequal.
            return (obj is AccountSummaryData) ? Equals((AccountSummaryData) obj) : false;
        }

        public bool Equals(AccountSummaryData data)
        {
            // Nullable == is true when both sides are null. PurchasingPower and TotalMarginValue
            // are not part of the comparison.
            return Balance == data.Balance &&
                PreviousDayBalance == data.PreviousDayBalance &&
                NetLiquidity == data.NetLiquidity &&
                OTE == data.OTE &&
                GatewayBasedOTE == data.GatewayBasedOTE &&
                TotalOTEAndPL == data.TotalOTEAndPL &&
                TotalOteUplAndPl == data.TotalOteUplAndPl &&
                OteUpl == data.OteUpl &&
                MVO == data.MVO &&
                GatewayBasedMVO == data.GatewayBasedMVO &&
                UPL == data.UPL &&
                ProfitLoss == data.ProfitLoss &&
                GatewayBasedProfitLoss == data.GatewayBasedProfitLoss &&
                CashExcess == data.CashExcess &&
                Collateral == data.Collateral &&
                CurrencyRate == data.CurrencyRate &&
                CurrencySymbol == data.CurrencySymbol &&
                HasManualFills == data.HasManualFills &&
                YesterdayBasedOte == data.YesterdayBasedOte &&
                InstrumentError == data.InstrumentError;
        }

        public override int GetHashCode()
        {
            // The hash uses only the symbol, which stays consistent with Equals because equal sets
            // share a symbol.
            return CurrencySymbol.GetHashCode();
        }

        /// <summary>
        /// CurrencySymbol is fixed at construction; it is the struct's only readonly field.
        /// </summary>
        public readonly string CurrencySymbol;

        #endregion readonly public members

        #region public members

        #region Values in main currency
        public decimal? Balance;

        public decimal? PreviousDayBalance;

        public decimal? NetLiquidity;

        public decimal? OTE;

        public decimal? GatewayBasedOTE;

        public decimal? TotalOTEAndPL;

        public decimal? OteUpl;

        public decimal? TotalOteUplAndPl;

        public decimal? MVO;

        public decimal? GatewayBasedMVO;

        public decimal? UPL;

        public decimal? ProfitLoss;

        public decimal? GatewayBasedProfitLoss;

        public decimal? CashExcess;

        public decimal? Collateral;

        /// <summary>
        /// CurrencyRate is the multiplier that converts this set's figures into the units of the
        /// set it is added to; it is never summed.
        /// </summary>
        public decimal? CurrencyRate;

        public bool HasManualFills;

        public decimal? YesterdayBasedOte;

        /// <summary>
        /// AddAndAssign never sums PurchasingPower or TotalMarginValue; in totals they come from
        /// the margin provider or remain at their seed value.
        /// </summary>
        public decimal? PurchasingPower;

        public decimal? TotalMarginValue;
        #endregion
        #endregion

        /// <summary>
        /// Several errors are combined with |= when sets are added.
        /// </summary>
        public InstrumentError InstrumentError;
    }
}
