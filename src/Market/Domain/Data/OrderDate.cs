/*
 * Describes an order date as either a flag meaning the current date or an explicit DateTime,
 * created only through the static factories. Equality and hashing use both the flag and the date.
 * Serialization writes a version byte, the flag and then the date; deserialization reads them back
 * in that order and accepts only version 0.
 */
namespace QUAREVIA.Market.Domain.Data
{
    using System;
    using QUAREVIA.Framework.Core.Utility;
    using QUAREVIA.Framework.Domain.Data;
    using QUAREVIA.Framework.Domain.DataContract;

    /// <summary>
    /// Order date.
    /// </summary>
    public sealed class OrderDate : IEquatable<OrderDate>, IArchiveSerializable
    {
        private const byte SERIALIZATION_VERSION = 0;

        /// <summary>
        /// Shared current-date instance; its Date stays at default(DateTime), which still takes
        /// part in equality and serialization.
        /// </summary>
        public static OrderDate CurrentDate = FromCurrentDate();

        private OrderDate()
        {
            
        }

        public static OrderDate FromCurrentDate()
        {
            return new OrderDate
            {
                IsCurrentDate = true
            };
        }

        /// <summary>
        /// Clears the flag, so FromDate never equals CurrentDate, even when the given date is
        /// today.
        /// </summary>
        public static OrderDate FromDate(DateTime date)
        {
            return new OrderDate
            {
                Date = date,
                IsCurrentDate = false
            };
        }

        /// <summary>
        /// Private construction followed by Deserialize, which sets both properties from the
        /// archive.
        /// </summary>
        public static OrderDate FromArchive(IBitReader archive)
        {
            var result = new OrderDate();
            result.Deserialize(archive);
            return result;
        }

        /// <summary>
        /// Gets a value indicating whether the order date is the current date.
        /// </summary>
        public bool IsCurrentDate { get; private set; }

        /// <summary>
        /// Gets order date.
        /// </summary>
        public DateTime Date { get; private set; }

        #region Override methods

        public override bool Equals(object other)
        {
            return Equals(other as OrderDate);
        }

        public override int GetHashCode()
        {
            return HashCodeUtility.hash(HashCodeUtility.hash(HashCodeUtility.SEED, IsCurrentDate), Date);
        }

        public override string ToString()
        {
            var result = new ToStringUtility(typeof(OrderDate));
            // For the current date only the flag is printed, since Date then holds just its
            // default.
            if (IsCurrentDate)
            {
                result.Append("CurrentDate", IsCurrentDate);
            }
            else
            {
                result.Append("Date", Date);
            }
            return result.ToString();
        }

        #endregion

        #region Implementation of IEquatable<OrderDate>

        public bool Equals(OrderDate other)
        {
            if (other == null)
            {
                return false;
            }

            if (this == other)
            {
                return true;
            }

            // Date is compared even when the flag is set. Instances from FromCurrentDate all keep
            // the default Date and so compare equal.
            return IsCurrentDate == other.IsCurrentDate && Date == other.Date;
        }

        #endregion

        #region IArchiveSerializable Members

        public void Serialize(IBitWriter archive)
        {
            Log.Debug("[OrderDate.Serialize] Start. Version: {0}.", SERIALIZATION_VERSION);
            QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");
            archive.WriteByte(SERIALIZATION_VERSION);
            serializeRecentVersion(archive);
            Log.Debug("[OrderDate.Serialize] Finish.");
        }

        public void Deserialize(IBitReader archive)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");
            byte deserializationVersion = archive.ReadByte();
            Log.Debug("[OrderDate.Deserialize] Start. Version: {0}.", deserializationVersion);

            // Any other version byte is passed to Verify with a false condition, and no fields are
            // read.
            if (deserializationVersion == SERIALIZATION_VERSION)
            {
                deserializeVersion0(archive);
            }
            else
            {
                QUAREVIAUtils.Verify(false, "Not supported serialization version {0} of type {1}.",
                                deserializationVersion, GetType());
            }
            Log.Debug("[OrderDate.Deserialize] Finish.");
        }

        #endregion

        #region Private methods

        private void serializeRecentVersion(IBitWriter archive)
        {
            // The date is written even for the current date, so both kinds share one layout;
            // deserializeVersion0 relies on this fixed order.
            archive.WriteBool(IsCurrentDate);
            archive.WriteQUAREVIADate(Date);
        }

        private void deserializeVersion0(IBitReader archive)
        {
            IsCurrentDate = archive.ReadBool();
            Date = archive.ReadQUAREVIADate();
        }

        #endregion
    }
}
