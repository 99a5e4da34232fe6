namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    /// <summary>
    /// Progress of the initialization of a newly authorized account: it waits for the trading interface
    /// enablements of its FCM and for its order and instrument enablements.
    /// </summary>
    internal sealed class AuthorizationProcessData
    {
        public AuthorizationProcessData(IAccountInternal account)
        {
            Account = account;
        }

        public IAccountInternal Account { get; private set; }

        public bool IsTradingInterfaceEnablementsReceived { get; private set; }

        public bool IsOrderInstrumentEnablementsReceived { get; private set; }

        /// <summary>
        /// True only once both kinds of enablements have arrived, in either order; the setters
        /// never turn a flag back to false, so this stays true afterwards.
        /// </summary>
        public bool AreAllEnablementsReceived
        {
            get { return IsTradingInterfaceEnablementsReceived && IsOrderInstrumentEnablementsReceived; }
        }

        public void SetTradingInterfaceEnablementsReceived()
        {
            IsTradingInterfaceEnablementsReceived = true;
        }

        public void SetOrderInstrumentEnablementsReceived()
        {
            IsOrderInstrumentEnablementsReceived = true;
        }
    }
}
