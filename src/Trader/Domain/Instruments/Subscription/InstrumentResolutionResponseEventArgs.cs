/*
 * Carries the outcome of an instrument resolution to its callback, as either a success or a
 * failure. Success constructors require a resolved instrument and the proposed symbol. Failure
 * constructors hand the exception to the base event args and may also store a display name and
 * description. Either kind can carry a list of further responses of the same type. Instrument,
 * ProposedSymbol and InstrumentId call CheckValid before returning; the remaining accessors return
 * their field directly.
 */
using System;
using System.Collections.Generic;

using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Core.Events;
using QUAREVIA.Trader.Core.Utility;


namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
    public sealed class InstrumentResolutionResponseEventArgs : QUAREVIAEventArgs
    {
        private readonly IInstrument _instrument;
        /// <summary>
        /// Nested responses of this same type. The field stays null when a constructor without a
        /// list argument is used.
        /// </summary>
        private readonly IList<InstrumentResolutionResponseEventArgs> _instrumentsList;
        private readonly string _proposedSymbol;
        private readonly string _displayName;
        private readonly string _instrumentDescription;

        public InstrumentResolutionResponseEventArgs(IInstrument instrument, string proposedSymbol) : 
            this(instrument, null, proposedSymbol)
        {
        }

        /// <summary>
        /// Success path: a null instrument is rejected with ArgumentException, because unresolved
        /// results must use the exception constructors. proposedSymbol must also be non-null.
        /// DisplayName and InstrumentDescription stay null on this path.
        /// </summary>
        public InstrumentResolutionResponseEventArgs(IInstrument instrument, List<InstrumentResolutionResponseEventArgs> instrumentsList, string proposedSymbol)
        {
            if (instrument == null)
            {
                throw new ArgumentException("instrument cannot be null, construct with an exception if it didn't resolve");
            }

            QUAREVIAUtils.VerifyArgumentNotNull(proposedSymbol, "proposedSymbol");
            _instrument = instrument;
            _proposedSymbol = proposedSymbol;
            _instrumentsList = instrumentsList;
        }

        public InstrumentResolutionResponseEventArgs(Exception exception, string proposedSymbol, string displayName, string instrumentDescription) :
            this(exception, null, proposedSymbol, displayName, instrumentDescription)
        {
        }

        /// <summary>
        /// Failure path: the exception goes to the base class, and proposedSymbol is still verified
        /// as non-null. displayName and instrumentDescription are stored without checks and may be
        /// null. _instrument is never set here.
        /// </summary>
        public InstrumentResolutionResponseEventArgs(Exception exception, List<InstrumentResolutionResponseEventArgs> instrumentsList, string proposedSymbol, string displayName, string instrumentDescription)
            : base(exception)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(proposedSymbol, "proposedSymbol");
            _proposedSymbol = proposedSymbol;
            _instrumentsList = instrumentsList;
            _displayName = displayName;
            _instrumentDescription = instrumentDescription;
        }

        /// <summary>
        /// Guarded by CheckValid before the field is returned, like ProposedSymbol and
        /// InstrumentId.
        /// </summary>
        public IInstrument Instrument
        {
            get 
            {
                CheckValid();
                return _instrument; 
            }
        }
 
        public string ProposedSymbol
        {
            get 
            {
                CheckValid();
                return _proposedSymbol; 
            }
        }
        
        /// <summary>
        /// Returns the same field as ProposedSymbol but skips CheckValid, for callers that must
        /// read the symbol without that check.
        /// </summary>
        public string SafeProposedSymbol
        {
            get { return _proposedSymbol; }
        }

        /// <summary>
        /// Reads the ID from the stored instrument after CheckValid.
        /// </summary>
        public int InstrumentId
        {
            get 
            {
                CheckValid();
                return _instrument.InstrumentID; 
            }
        }

        /// <summary>
        /// No CheckValid guard. The value is set only by the exception constructors.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
        }

        public string InstrumentDescription
        {
            get { return _instrumentDescription; }
        }

        /// <summary>
        /// Exposes the list passed to a four- or five-argument constructor, or null when none was
        /// given.
        /// </summary>
        public IList<InstrumentResolutionResponseEventArgs> InstrumentsList
        {
            get { return _instrumentsList; }
        }
    }
}
