using System;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Market.Domain;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data
{
    /// <summary>
    /// ClearData indicates that some number of previously known data pieces 
    /// should be cleared prior to receipt of subsequent updates.
    /// </summary> 
    
    public sealed class ClearData : MTUpdateBase
    {
        #region Enums

        /// <summary>
        /// Flags for controlling which data pieces should be cleared.
        /// </summary>

        [Flags]
        public enum ClearObjectType
        {
            /// <summary>
            /// Unknown (0) clears nothing; every Cleared property is false for it.
            /// </summary>
            Unknown = 0,
            Close = 1,
            Open = 2,
            Trade = 4,
            /// <summary>
            /// All data objects except VIO
            /// </summary>
            ClearData = 71,
            /// <summary>
            /// VIO object
            /// </summary>
            ClearVIO = 128,
        }

        #endregion

        #region Instance Data

        /// <summary>
        /// bit mask - each bit corresponds to data object to be cleared
        /// </summary>
        
        private ClearObjectType _clearFlags;

        #endregion

        /// <summary>
        /// The trading date of the cleared session, when the message carries it.
        /// </summary>
        public DateTime TradingDate { get; set; }

        #region Constructors/Destructors

        /// <summary>
        /// Construct ClearData instance using specified constructor parameters.
        /// </summary>
        /// <param name="instrumentId"></param>
        /// <param name="utcDateTime"></param>
        public ClearData(int instrumentId, DateTime utcDateTime)
            : base(instrumentId, utcDateTime)
        {
        }

        /// <summary>
        /// Construct ClearData instance using specified constructor parameters.
        /// </summary>
        /// <param name="instrumentId"></param>
        /// <param name="utcDateTime"></param>
        /// <param name="dot"></param>
        public ClearData(int instrumentId, DateTime utcDateTime, DayOffsetType dot)
            : base(instrumentId, utcDateTime, dot)
        {
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="copy">Instance of the class to copy from.</param>
        public ClearData(ClearData copy)
            : base(copy)
        {
            // The copy takes the flags and TradingDate; the base copies the rest, explicit update
            // flags included.
            _clearFlags = copy._clearFlags;
            TradingDate = copy.TradingDate;
        }

        #endregion

        #region Updater implementation

        /// <summary>
        /// Writes fields and values in syntax.
        /// </summary>
        public override string ToString()
        {
            // TradingDate is not part of the text.
            return new ToStringUtility(typeof(ClearData))
               .AppendBase(base.ToString())
               .Append("ClearFlags", _clearFlags)
               .ToString();
        }

        /// <summary>
        /// Overridden version of Equals.
        /// </summary>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // The base check compares the runtime type, so obj is a ClearData once it passes.
            if (!base.Equals(obj))
            {
                return false;
            }

            ClearData data = obj as ClearData;
            // Equality covers the base fields and the flags; TradingDate takes no part.
            return null != data && this._clearFlags == data._clearFlags;
        }
        #endregion

        #region publicly available properties and methods
        public void SetClearFlags(byte cf)
        {
            // The byte is taken as is: bits without a name stay in the flags and count for
            // DataCleared. Example: 0xC7 sets every Cleared property.
            _clearFlags = (ClearObjectType)cf;
        }

        public bool TradeCleared
        {
            get
            {
                return (_clearFlags & ClearObjectType.Trade) == ClearObjectType.Trade;
            }
        }

        public bool OpenCleared
        {
            get
            {
                return (_clearFlags & ClearObjectType.Open) == ClearObjectType.Open;
            }
        }

        public bool CloseCleared
        {
            get
            {
                return (_clearFlags & ClearObjectType.Close) == ClearObjectType.Close;
            }
        }

        public bool DataCleared
        {
            get
            {
                // True only when all bits of ClearData (71 = Close | Open | Trade | 64) are set.
                // Example: flags 7 give false here though Close, Open and Trade are each cleared.
                return (_clearFlags & ClearObjectType.ClearData) == ClearObjectType.ClearData;
            }
        }

        public bool VIOCleared
        {
            get
            {
                // Bit 128 lies outside ClearData, so VIOCleared and DataCleared are independent of
                // each other.
                return (_clearFlags & ClearObjectType.ClearVIO) == ClearObjectType.ClearVIO;
            }
        }
        #endregion
    }
}
