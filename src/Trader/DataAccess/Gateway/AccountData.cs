using System;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
namespace QUAREVIA.Trader.DataAccess.Gateway {
    /// <summary>
    /// Immutable class that contains information about an account.
    /// </summary>
    public sealed class AccountData {
        /// <summary>
        /// An account ID.
        /// </summary>
        public readonly int AccountID;

        /// <summary>
        /// An account ID in FCM
        /// </summary>
        public readonly string FCMAccountID;

        /// <summary>
        /// An account name.
        /// </summary>
        public readonly string AccountName;

        /// <summary>
        /// An ID of an Exchange intermediary.
        /// </summary>
        public readonly string FCMID;

        /// <summary>
        /// An Exchange intermediary that carries the account (Futures Commission Merchant (FCM), Introducing Broker (IB) or GIVE-UP)
        /// </summary>
        public readonly string FCM;

        /// <summary>
        /// A type of the FCM.
        /// </summary>
        public readonly GatewayFcmType FCMType;

        /// <summary>
        /// A class of FCM.
        /// </summary>
        public readonly GatewayFcmClass FcmClass;

        /// <summary>
        /// CME Settlement session ended datetime
        /// </summary>
        public readonly DateTime PreviousCloseDate;

        /// <summary>
        /// Overload for callers with no class information; FcmClass is set to
        /// GatewayFcmClass.NoInfo.
        /// </summary>
        internal AccountData(int acctID, string fcmAcctID, string acctName, DateTime prevCloseDate, string fcmID, string fcm, GatewayFcmType fcmType): this(acctID, fcmAcctID, acctName, prevCloseDate, fcmID, fcm, fcmType, GatewayFcmClass.NoInfo) {}

        /// <summary>
        /// Initializes a new instance of the AccountData class.
        /// </summary>
        /// <param name="acctID">An account ID.</param>
        /// <param name="fcmAcctID">An account ID in FCM</param>
        /// <param name="acctName">An account name.</param>
        /// <param name="prevCloseDate">An account previous close date</param>
        /// <param name="fcmID">An ID of an Exchange intermediary.</param>
        /// <param name="fcm">An Exchange intermediary that carries the account (Futures Commission Merchant (FCM), Introducing Broker (IB) or GIVE-UP)</param>
        /// <param name="fcmType">A type of the FCM</param>
        /// <param name="fcmClass">A class of FCM</param>
        public AccountData(int acctID, string fcmAcctID, string acctName, DateTime prevCloseDate, string fcmID, string fcm, GatewayFcmType fcmType, GatewayFcmClass fcmClass) {
            AccountID = acctID;
            AccountName = acctName;
            // Only the calendar date is kept, so a close time of 17:30 is stored as midnight of
            // the same day.
            PreviousCloseDate = prevCloseDate.Date;
            FCMAccountID = fcmAcctID;
            FCMID = fcmID;
            FCM = fcm;
            FCMType = fcmType;
            FcmClass = fcmClass;
        }

        /// <summary>
        /// Returns a string that represents the current AccountData object.
        /// </summary>
        /// <returns>A string that represents the current AccountData object.</returns>
        public override string ToString() {
            // Produces "Name (FCM: FcmAccountId)", for example "Main (Broker: 1234)"; null fields
            // print as empty text.
            return string.Format("{0} ({1}: {2})", AccountName, FCM, FCMAccountID);
        }

        /// <summary>
        /// Performs an equality check on a provided object and the current AccountData object.
        /// </summary>
        /// <param name="obj">The object to compare with the current AccountData object.</param>
        /// <returns>true if the specified is equals to the current AccountData object; otherwise false.</returns>
        public override bool Equals(object obj) {
            if (obj == null || GetType() != obj.GetType()) {
                return false;
            }
            var d = (AccountData)obj;
            // Identity is the AccountID alone, so two instances that differ in name, FCM or close
            // date still compare equal.
            return AccountID == d.AccountID;
        }

        /// <summary>
        /// Returns the hash code for this AccountData object.
        /// </summary>
        /// <returns>The hash code for this AccountData object.</returns>
        public override int GetHashCode() {
            // Hashes the same single field that Equals compares, so instances that are equal
            // always hash alike in dictionaries and sets.
            return AccountID.GetHashCode();
        }
    }
}
