/*
 * Represents a selection of accounts as either a flag meaning every account or an explicit list of
 * AccountId values. Instances are built only through the static factories because the constructor
 * is private. Equality and hashing combine the flag with the id sequence, so two collections match
 * only when both agree. Serialization writes a version byte, the flag, and then the ids packed
 * into a nested bit buffer stored as a counted byte array. Deserialize reads the same fields in
 * the same order and builds each id from the nested reader.
 */
namespace QUAREVIA.Market.Domain.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using QUAREVIA.Framework.Core.Utility;
    using QUAREVIA.Framework.Domain.Data;
    using QUAREVIA.Framework.Domain.DataContract;

    /// <summary>
    /// Collection of <see cref="AccountId"/>s.
    /// </summary>
    public sealed class AccountCollection: IEquatable<AccountCollection>, IArchiveSerializable
    {
        /// <summary>
        /// Shared instance created once by FromAllAccounts; its flag is set and its id list is
        /// empty.
        /// </summary>
        public static AccountCollection AllAccounts = FromAllAccounts();

        private const byte SERIALIZATION_VERSION = 0;

        private AccountCollection()
        {
        }

        public static AccountCollection FromAllAccounts()
        {
            return new AccountCollection
            {
                AccountIds = new List<AccountId>(),
                AreAllAccounts = true
            };
        }

        /// <summary>
        /// A null sequence becomes an empty list; otherwise the given sequence is stored as
        /// AccountIds without copying. The flag is cleared, so FromAccounts with an empty list does
        /// not equal AllAccounts, even though neither holds any ids.
        /// </summary>
        public static AccountCollection FromAccounts(IEnumerable<AccountId> accountIds)
        {
            return new AccountCollection
            {
                AccountIds = accountIds ?? new List<AccountId>(),
                AreAllAccounts = false
            };
        }

        public static AccountCollection FromAccount(AccountId accountId)
        {
            return FromAccounts(new[] { accountId });
        }

        /// <summary>
        /// Starts from the private constructor with no ids and a cleared flag, then lets
        /// Deserialize fill both properties from the archive.
        /// </summary>
        public static AccountCollection FromArchive(IBitReader archive)
        {
            var result = new AccountCollection();
            result.Deserialize(archive);
            return result;
        }

        /// <summary>
        /// Gets a value indicating whether the collection describes all user's accounts.
        /// </summary>
        public bool AreAllAccounts { get; private set; }

        /// <summary>
        /// Gets list of user <see cref="AccountId"/>s.
        /// </summary>
        public IEnumerable<AccountId> AccountIds { get; private set; }

        #region Override methods

        public override bool Equals(object other)
        {
            return Equals(other as AccountCollection);
        }

        public override int GetHashCode()
        {
            return HashCodeUtility.hash(HashCodeUtility.hash(HashCodeUtility.SEED, AreAllAccounts), AccountIds);
        }

        public override string ToString()
        {
            var result = new ToStringUtility(typeof(AccountCollection));
            // With the flag set only the flag is printed, since the id list then holds nothing.
            if (AreAllAccounts)
            {
                result.Append("All", AreAllAccounts);
            }
            else
            {
                result.Append("AccountIds", ArrayUtil.EnumerableToString(AccountIds));
            }
            return result.ToString();
        }

        #endregion

        #region Implementation of IEquatable<AccountCollection>

        public bool Equals(AccountCollection other)
        {
            if (other == null)
            {
                return false;
            }

            // Reference comparison, so the same instance is equal without walking the ids.
            if (this == other)
            {
                return true;
            }

            return AreAllAccounts == other.AreAllAccounts
                   && ArrayUtil.EnumerableEquals(AccountIds, other.AccountIds);
        }

        #endregion

        #region IArchiveSerializable Members

        public void Serialize(IBitWriter archive)
        {
            Log.Debug("[AccountCollection.Serialize] Start. Version: {0}.", SERIALIZATION_VERSION);
            QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");
            archive.WriteByte(SERIALIZATION_VERSION);
            serializeRecentVersion(archive);
            Log.Debug("[AccountCollection.Serialize] Finish.");
        }

        public void Deserialize(IBitReader archive)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");
            byte deserializationVersion = archive.ReadByte();
            Log.Debug("[AccountCollection.Deserialize] Start. Version: {0}.", deserializationVersion);

            // Only version 0 is readable; any other version byte is passed to Verify with a false
            // condition and no fields are read.
            if (deserializationVersion == SERIALIZATION_VERSION)
            {
                deserializeVersion0(archive);
            }
            else
            {
                QUAREVIAUtils.Verify(false, "Not supported serialization version {0} of type {1}.",
                                deserializationVersion, GetType());
            }
            Log.Debug("[AccountCollection.Deserialize] Finish.");
        }

        #endregion

        #region Private methods

        private void serializeRecentVersion(IBitWriter archive)
        {
            archive.WriteBool(AreAllAccounts);
            // The ids are written to a separate writer first, so the whole list can be embedded
            // after the flag as one length-prefixed byte array.
            IBitWriter accountIdsArchive = new Framework.Domain.Data.BitWriter();
            ArchiveUtils.WriteListOfT(accountIdsArchive, AccountIds.ToList());
            archive.WriteCountedByteArray(accountIdsArchive.Bytes);
        }

        private void deserializeVersion0(IBitReader archive)
        {
            AreAllAccounts = archive.ReadBool();
            byte[] accountIdsBytes = archive.ReadCountedByteArray();
            IBitReader accountIdsArchive = new Framework.Domain.Data.BitReader(accountIdsBytes);
            // The lambda ignores its argument and builds each AccountId from the nested reader,
            // which advances through the embedded bytes one id at a time.
            AccountIds = ArchiveUtils.ReadListOfT(accountIdsArchive,
                accountId => new AccountId(accountIdsArchive));
        }

        #endregion
    }
}
