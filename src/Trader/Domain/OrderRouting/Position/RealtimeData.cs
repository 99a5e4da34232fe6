/*
 * Wraps the single instrument a position is priced from and turns its state, tick and best bid/ask
 * notifications into two events, LastTradeChanged and BbaChanged. An owner calls AssignInstrument
 * to attach or swap the instrument, reads LastTrade, BestBid and BestAsk as decimals when handling
 * those events, and calls Release to detach. UpdateMetadata is separate: it only refreshes the
 * three CanHave flags from the instrument's metadata.
 */
using System;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;

namespace QUAREVIA.Trader.Domain.OrderRouting.Position
{
    internal sealed class RealtimeData
    {
        private IInstrument _instrument;

        public event Action<RealtimeData> LastTradeChanged;

        public event Action<RealtimeData> BbaChanged;

        public void AssignInstrument(IInstrument instrument)
        {
            // Handlers move only when the instrument actually changes, so repeated calls with the
            // same instance never subscribe twice; passing null detaches from the old instrument
            // and leaves none attached.
            if(!ReferenceEquals(_instrument, instrument))
            {
                unsubscribeFromInstrument();

                if(instrument != null)
                {
                    instrument.SuspendAdjusting();
                    instrument.StateArrived += processStateArrived;
                    instrument.TickArrived += processTickArrived;
                    instrument.BestBidAskArrived += processBestBidAskArrived;
                    instrument.ResumeAdjusting(true);
                }

                _instrument = instrument;
            }


            // Runs even when the instrument is unchanged, so every call with a loaded instrument
            // pushes both events and listeners refresh from current prices.
            if(_instrument != null && _instrument.HasInstrumentState)
            {
                onLastTradeChanged();
                onBbaChanged();
            }
        }

        public void UpdateMetadata(IInstrument instrument)
        {
            // A missing instrument or missing metadata resets all three flags to false rather than
            // keeping the old values.
            if(instrument != null && instrument.GetMetadata() != null)
            {
                var metadata = instrument.GetMetadata();
                CanHaveMvo = metadata.CanHaveMvo;
                CanHaveOte = metadata.CanHaveOte;
                CanHaveUpl = metadata.CanHaveUpl;
            }
            else
            {
                CanHaveMvo = false;
                CanHaveOte = false;
                CanHaveUpl = false;
            }
        }

        /// <summary>
        /// Each price getter yields null when no instrument is assigned or the instrument has no
        /// such price yet.
        /// </summary>
        internal decimal? LastTrade
        {
            get
            {
                if(_instrument == null || _instrument.LastTrade == null)
                    return null;
                return _instrument.LastTrade.DecimalPrice;
            }
        }

        internal decimal? BestBid
        {
            get
            {
                if(_instrument == null || _instrument.BestBid == null)
                    return null;
                return _instrument.BestBid.DecimalPrice;
            }
        }

        internal decimal? BestAsk
        {
            get
            {
                if(_instrument == null || _instrument.BestAsk == null)
                    return null;
                return _instrument.BestAsk.DecimalPrice;
            }
        }

        public bool CanHaveMvo
        {
            get;
            private set;
        }

        public bool CanHaveOte
        {
            get;
            private set;
        }

        public bool CanHaveUpl
        {
            get;
            private set;
        }

        /// <summary>
        /// Detaches the handlers from the current instrument.
        /// </summary>
        public void Release()
        {
            unsubscribeFromInstrument();
        }

        private void processBestBidAskArrived(BestBidAskArrivedEventArgs eventArgs)
        {
            onBbaChanged();
        }

        private void processTickArrived(TickArrivedEventArgs eventArgs)
        {
            onLastTradeChanged();
        }

        /// <summary>
        /// A full state update may change both prices, so both events fire.
        /// </summary>
        private void processStateArrived(IInstrument instrument)
        {
            onLastTradeChanged();
            onBbaChanged();
        }

        private void onLastTradeChanged()
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot cause a null invocation.
            var handler = LastTradeChanged;
            if (handler != null)
                handler(this);
        }

        private void onBbaChanged()
        {
            var handler = BbaChanged;
            if (handler != null) 
                handler(this);
        }

        private void unsubscribeFromInstrument()
        {
            if(_instrument != null)
            {
                _instrument.StateArrived -= processStateArrived;
                _instrument.TickArrived -= processTickArrived;
                _instrument.BestBidAskArrived -= processBestBidAskArrived;
            }
        }
    }
}
