using System.Globalization;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts
{
  /// <summary>
  /// Extension helper methods for the QLISTType class.
  /// </summary>
  static class QListExtentions
  {
    /// <summary>
    /// Sets the account filter for the message data.
    /// </summary>
    /// <param name="qlist">The qlist.</param>
    /// <param name="accountIds">The account filter ids.</param>
    public static void AddAccountList(this QLISTType qlist, int[] accountIds)
    {
      // Null and empty both clear the filter, so no ACCTID elements are sent instead of an empty
      // array.
      if (accountIds == null || accountIds.Length == 0)
      {
        qlist.ACCTID = null;
        return;
      }

      qlist.ACCTID = new GatewayAccountId[accountIds.Length];
      // Invariant culture keeps each id as plain digits, e.g. 1234 becomes "1234" under any thread
      // culture.
      for (int i = 0; i < accountIds.Length; i++)
        qlist.ACCTID[i] = new GatewayAccountId(){ Value = accountIds[i].ToString(CultureInfo.InvariantCulture) };
    }
  }
}
