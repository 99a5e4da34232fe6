using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using System;

namespace QUAREVIA.Market.Domain.Data.Quote
{
    /// <summary>
    /// Time quote.
    /// </summary>
	public class TimeQuote : ITimeSeriesData
	{
        /// <summary>
        /// Copies only UtcDateTime. The argument check runs before the chained constructor reads
        /// the value.
        /// </summary>
        public TimeQuote(TimeQuote timeQuote)
            : this(QUAREVIAUtils.EnsureArgumentNotNull(timeQuote, "timeQuote").UtcDateTime)
		{
		}

        /// <summary>
        /// Initializes <see cref="TimeQuote"/> instance.
        /// </summary>
        /// <param name="utcDateTime">Quote time (specified in UTC).</param>
        public TimeQuote(DateTime utcDateTime)
		{
            // Truncated the same way as in the setter, but the DateTimeKind check is made only in
            // the setter.
            _utcDateTime = TimeUtilities.Truncate(utcDateTime);
		}

	    /// <summary>
	    /// The version is not used, because the time layout is the same for every version.
	    /// </summary>
	    public TimeQuote(byte serializationVersion, IBitReader reader)
	    {
	        deserialize(reader);
	    }

        /// <summary>
        /// Field initializers run before constructor bodies, so this value holds until a
        /// constructor assigns the time.
        /// </summary>
        private DateTime _utcDateTime = QUAREVIAEpoch.EARLIEST_TIME;

        /// <summary>
        /// Gets quote time
        /// </summary>
        /// <value>Quote time (specified in UTC).</value>
        public DateTime UtcDateTime
		{
			[System.Diagnostics.DebuggerStepThrough]
			get {return _utcDateTime;}
            set
            {
                QUAREVIAUtils.VerifyArgument(DateTimeKind.Utc == value.Kind, "The specified time was not in UTC");
                _utcDateTime = TimeUtilities.Truncate(value);
            }
		}

		#region ISerializable implementation
	    /// <summary>
        /// Serializes <see cref="TimeQuote"/> instance.
        /// </summary>
        /// <param name="version">Serialization version number.</param>
        /// <returns>Reference to <see cref="IBitReader"/> instance.</returns>
		public virtual IBitWriter Serialize(byte version)
		{
			// Start of the serialization chain. This creates the writer that derived types append
			// to after calling base.Serialize.
			IBitWriter writer = new BitWriter();
			writer.WriteQUAREVIADateTime(UtcDateTime);
			return writer;
		}

		/// <summary>
        /// Deserializes <see cref="TimeQuote"/> instance.
        /// </summary>
        /// <param name="version">Serialization version.</param>
        /// <param name="reader"><see cref="IBitReader"/> instance to deserialize from.</param>
		public virtual void Deserialize(byte version, IBitReader reader)
		{
			deserialize(reader);
		}

        public virtual int CompareTo(object obj)
        {
            return TimeSeriesDataComparer.Compare(this, obj);
        }

		#endregion // Implementation of ISerializable

		#region IValueData implementation 
		/// <summary>
		/// Returns a value which represents object as string type. 
		/// </summary>
		/// <param name="format">The string format.</param> 
		/// <returns>A string that represents the current object in required format.</returns>
		public virtual string ToString(string format)
		{
			return string.Format("Quote: ({0})", UtcDateTime);
		}

		/// <summary>
        /// Returns a value which represents object as string type. 
        /// </summary>
        public override string ToString()
        {
            return new QUAREVIA.Framework.Domain.Data.ToStringUtility(GetType()).
                AppendBase(base.ToString()).Append("Time", UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff")).ToString();
        }

	    private void deserialize(IBitReader reader)
	    {
	        // Assigned through the property, so deserialized times also pass the UTC check and are
	        // truncated.
	        UtcDateTime = reader.ReadQUAREVIADateTime();
	    }
        #endregion
    }  
}
