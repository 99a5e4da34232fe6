/*
 * Record that pairs an integer key and a byte code with a modification time and a raw byte
 * payload; the constructor only copies its arguments into read-only fields.
 */
using System;

using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
    public class DialectUserInterfaceMetadata
    {
        public readonly int DialectUserInterfaceKey;
        public readonly byte DialectCode;
        public readonly DateTime ModifiedDateTime;
        /// <summary>
        /// Holds the caller's array reference, so readonly stops the field being reassigned but not
        /// the bytes being changed through either reference.
        /// </summary>
        public readonly byte[] DialectUserInterfaceData;

        public DialectUserInterfaceMetadata(int dialectUserInterfaceKey, byte dialectCode,
                                                DateTime modifiedDateTime, byte[] dialectUserInterfaceData)
        {
            DialectUserInterfaceKey = dialectUserInterfaceKey;
            DialectCode = dialectCode;
            ModifiedDateTime = modifiedDateTime;
            DialectUserInterfaceData = dialectUserInterfaceData;
        }
    }
}
