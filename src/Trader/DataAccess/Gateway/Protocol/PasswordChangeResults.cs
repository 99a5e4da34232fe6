using System.Globalization;
using QUAREVIA.Trader.DataAccess.Resources;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
  /// <summary>
  /// Class to hold the information returned from a password change.
  /// </summary>
  public sealed class PasswordChangeResults
  {
    /// <summary>
    /// Success flag.
    /// </summary>
    public readonly bool Success;

    /// <summary>
    /// Failure message. (Only valid when Success is false)
    /// </summary>
    public readonly string FailureMessage;

    /// <summary>
    /// localizable Failure Message
    /// </summary>
    public readonly string LocalizableFailureMessage;

    /// <summary>
    /// Internal constructor.
    /// </summary>
    /// <param name="data">request</param>
    internal PasswordChangeResults(GatewayPasswordChangeResult data)
    {
      // On success, both failure messages stay null.
      Success = data.Success.ToBoolean();
      if (!Success)
      {
        // A missing message becomes an empty string, so the localized lookup always gets non-null
        // text.
        FailureMessage = data.Message ?? string.Empty;
        LocalizableFailureMessage =
          GatewayMessagesResourceUtility.GetLocalizedMessageForPasswordChangeAckFailureMessage(FailureMessage);
      }
    }

    /// <summary>
    /// private constructor of PasswordChangeResults based on results
    /// </summary>
    /// <param name="invariant">invariant message</param>
    /// <param name="localized">localized message</param>
    private PasswordChangeResults(string invariant, string localized)
    {
      // Results built by the factory methods always report failure.
      Success = false;
      FailureMessage = invariant;
      LocalizableFailureMessage = localized;
    }

    /// <summary>
    /// Creates PasswordChangeResults based on results
    /// </summary>
    public static PasswordChangeResults CreateForPasswordChangeUnsupportedProtocol()
    {
      // The same resource key is read twice. The InvariantCulture copy fills FailureMessage, and
      // the call without a culture fills LocalizableFailureMessage.
      string invariant = ResourceUtility.GetString("PasswordChangeResults.Unsupported",
                                                   CultureInfo.InvariantCulture);
      string localized = ResourceUtility.GetString("PasswordChangeResults.Unsupported");
      return new PasswordChangeResults(invariant, localized);
    }

    /// <summary>
    /// Creates PasswordChangeResults based on results
    /// </summary>
    public static PasswordChangeResults CreateForPasswordChangeCanceled()
    {
      // Follows the same two-lookup pattern as the unsupported-protocol result, using the Canceled
      // key.
      string invariant = ResourceUtility.GetString("PasswordChangeResults.Canceled",
                                                   CultureInfo.InvariantCulture);
      string localized = ResourceUtility.GetString("PasswordChangeResults.Canceled");
      return new PasswordChangeResults(invariant, localized);
    }
  }
}
