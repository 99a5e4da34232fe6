/*
 * Option instrument whose option fields are read from its metadata on each access. Every property
 * goes through getMetadata, which casts the stored metadata to OptionInstrumentMetadata. When the
 * metadata is of another type, getMetadata logs an error and throws InvalidMetadataException, so a
 * mismatched instrument fails on the first option property read, ToString included.
 */
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using System;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    internal sealed class OptionInstrument : DerivedInstrument, IOptionInstrument
    {
        public DateTime ExpirationDate
        {
            // .Date drops the time of day, so callers get midnight of the expiration day.
            get { return getMetadata().ExpirationDate.Date; }
        }

        public ScaledPrice StrikePrice
        {
            get { return getMetadata().StrikePrice; }
        }

        public bool IsPut
        {
            // Any instrument type other than Put, Call included, counts as not a put.
            get { return getMetadata().InstrumentType == InstrumentType.Put; }
        }

        public int RelativeOrder
        {
            get { return getMetadata().RelativeOrder; }
        }

        public OptionInstrument(InstrumentMetadata metadata) : base(metadata)
        {

        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(OptionInstrument))
                .AppendBase(base.ToString())
                .Append("StrikePrice", StrikePrice)
                .Append("ExpirationDate", ExpirationDate)
                .Append("IsPut", IsPut)
                .ToString();
        }

        /// <summary>
        /// Logs before throwing so the mismatch is recorded even if a caller catches the exception;
        /// the message names the instrument and both types.
        /// </summary>
        private OptionInstrumentMetadata getMetadata()
        {
            var result = GetMetadata() as OptionInstrumentMetadata;
            if (result == null)
            {
                var message = string.Format("Metadata for InstrumentId={0} is not of type {1} but is {2}",
                                            InstrumentID, typeof(OptionInstrumentMetadata), GetMetadata().GetType());
                ComponentHome<ILogger>.GetComponent().Error(message);
                throw new InvalidMetadataException(message);
            }

            return result;
        }
    }
}
