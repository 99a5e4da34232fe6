/*
 * Exposes future-contract data (contract month, year, expiration date and relative order) by
 * reading it from the instrument metadata, which must be a FutureInstrumentMetadata. Each property
 * goes through getMetadata, which casts the base metadata on every access. A metadata object of
 * another type is logged as an error and raised as InvalidMetadataException, so any of these
 * property reads, including those made by ToString, can throw.
 */
using QUAREVIA.Framework.Domain.Data;
using System;
using System.Diagnostics;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    internal sealed class FutureInstrument : DerivedInstrument, IFutureInstrument
    {
        public FutureInstrument(InstrumentMetadata metadata)
            : base(metadata)
        {
        }

        public int ContractMonth
        {
            [DebuggerStepThrough]
            get { return getMetadata().ContractMonth; }
        }

        public int ContractYear
        {
            [DebuggerStepThrough]
            get { return getMetadata().ContractYear; }
        }

        public DateTime ExpirationDate
        {
            [DebuggerStepThrough]
            get { return getMetadata().ExpirationDate; }
        }

        public int RelativeOrder
        {
            [DebuggerStepThrough]
            get { return getMetadata().RelativeOrder; }
        }

        /// <summary>
        /// Casts on every call and caches nothing, so each property read repeats the type check.
        /// </summary>
        private FutureInstrumentMetadata getMetadata()
        {
            var ret = GetMetadata() as FutureInstrumentMetadata;
            if (ret == null)
            {
                // Builds a message with the instrument id, the expected type and the actual
                // metadata type, which is logged before the exception is thrown.
                string msg = string.Format("Metadata for InstrumentId={0} is not of type {1} but is {2}", InstrumentID,
                                           typeof(FutureInstrumentMetadata), GetMetadata().GetType());
                ComponentHome<ILogger>.GetComponent().Error(msg);
                throw new InvalidMetadataException(msg);
            }

            return ret;
        }

        public override string ToString()
        {
            // The base description comes first; RelativeOrder is not part of this text.
            return new ToStringUtility(typeof(FutureInstrument))
                .AppendBase(base.ToString())
                .Append("ContractMonth", ContractMonth)
                .Append("ContractYear", ContractYear)
                .Append("ExpirationDate", ExpirationDate)
                .ToString();
        }
    }
}
