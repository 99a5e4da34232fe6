/*
 * Wraps a gateway-side integer account id and a comment string, and compares and hashes by the id
 * alone, so two instances with different comments are equal. Instances are built either from an
 * id, with an empty comment, or from an archive. Serialization writes a version byte, the id as
 * Int32 and then the comment string; deserialization reads them back in that order and accepts
 * only version 0.
 */
namespace QUAREVIA.Market.Domain.Data
{
    using System;
    using QUAREVIA.Framework.Core.Utility;
    using QUAREVIA.Framework.Domain.DataContract;

    /// <summary>
    /// Account identifier.
    /// </summary>
    public sealed class AccountId: IEquatable<AccountId>, IArchiveSerializable
    {
        private const byte SERIALIZATION_VERSION = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="AccountId"/> class.
        /// </summary>
        /// <param name="gatewayAccountId">Account identifier on gateway side.</param>
        public AccountId(int gatewayAccountId)
        {
            GatewayAccountId = gatewayAccountId;
            Comment = string.Empty;
        }

        /// <summary>
        /// Chains to the id constructor with 0 so the comment starts empty, then overwrites both
        /// fields from the archive.
        /// </summary>
        public AccountId(IBitReader archive)
            : this(default(int))
        {
            Deserialize(archive);
        }

        /// <summary>
        /// Gets account identifier on gateway side.
        /// </summary>
        public int GatewayAccountId { get; private set; }

        /// <summary>
        /// Gets comment. For 'best match' account only.
        /// </summary>
        public string Comment { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="AccountId"/> is valid.
        /// </summary>
        /// <returns>
        /// <c>true</c> if valid; <c>false</c> otherwise.
        /// </returns>
        public bool IsValid()
        {
            // Only positive ids are valid, so 0 (the value before deserialization fills the id)
            // and negative ids return false.
            return (GatewayAccountId > 0);
        }

        #region Override methods

        public override string ToString()
        {
            return GatewayAccountId.ToString();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AccountId);
        }

        public override int GetHashCode()
        {
            // The hash uses only GatewayAccountId, which matches Equals ignoring Comment.
            return HashCodeUtility.hash(HashCodeUtility.SEED, GatewayAccountId);
        }

        #endregion

        #region Implementation of IEquatable<AccountId>

        public bool Equals(AccountId other)
        {
            if (other == null)
            {
                return false;
            }

            // Reference comparison, so the same instance returns true at once.
            if (this == other)
            {
                return true;
            }

            return other.GatewayAccountId == GatewayAccountId;
        }

        #endregion

        #region IArchiveSerializable Members

        public void Serialize(IBitWriter archive)
        {
            Log.Debug("[AccountId.Serialize] Start. Version: {0}.", SERIALIZATION_VERSION);
            QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");
            archive.WriteByte(SERIALIZATION_VERSION);
            serializeRecentVersion(archive);
            Log.Debug("[AccountId.Serialize] Finish.");
        }

        public void Deserialize(IBitReader archive)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");
            byte deserializationVersion = archive.ReadByte();
            Log.Debug("[AccountId.Deserialize] Start. Version: {0}.", deserializationVersion);

            // Any version other than 0 is passed to Verify with a false condition, and the fields
            // are left as they were.
            if (deserializationVersion == SERIALIZATION_VERSION)
            {
                deserializeVersion0(archive);
            }
            else
            {
                QUAREVIAUtils.Verify(false, "Not supported serialization version {0} of type {1}.",
                                deserializationVersion, GetType());
            }
            Log.Debug("[AccountId.Deserialize] Finish.");
        }

        #endregion

        #region Private methods

        private void serializeRecentVersion(IBitWriter archive)
        {
            // This field order must match deserializeVersion0: the id first, then the comment.
            ArchiveUtils.WriteInt32(archive, GatewayAccountId);
            archive.WriteString(Comment);
        }

        private void deserializeVersion0(IBitReader archive)
        {
            GatewayAccountId = ArchiveUtils.ReadInt32(archive);
            Comment = archive.ReadString();
        }

        #endregion
    }
}
