/*
 * Pairs a message body with its PayloadDataType; ClientChannelBase builds one for each received
 * message it hands to subscribers.
 */
using System;
using System.Diagnostics;

namespace QUAREVIA.Trader.DataAccess.Network
{
    public sealed class PayloadBase
    {
        private readonly PayloadDataType _payloadDataType;
        private readonly byte[] _payloadData;

        public PayloadDataType PayloadDataType
        {
            [DebuggerStepThrough]
            get { return _payloadDataType; }
        }

        public byte[] Data
        {
            [DebuggerStepThrough]
            get { return _payloadData; }
        }

        public PayloadBase(PayloadDataType payloadDataType, byte[] payloadData)
        {
            // Null data is rejected, so every instance holds an array, though possibly an empty
            // one; the array is stored by reference, not copied.
            if (payloadData == null)
            {
                throw new ArgumentNullException("payloadData");
            }

            _payloadDataType = payloadDataType;
            _payloadData = payloadData;
        }
    }
}
