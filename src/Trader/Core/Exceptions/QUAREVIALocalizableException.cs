using System;
using System.Globalization;
using System.Resources;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Trader.Core.Exceptions
{
  /// <summary>
  /// Exception with two texts: the invariant Message (for logs) and the LocalizedMessage shown to the user.
  /// </summary>
  [Serializable]
  public class QUAREVIALocalizableException : QUAREVIAException
  {
    private readonly string _localizedMessage;

    public QUAREVIALocalizableException(string message, string localizedMessage)
      : this(message, localizedMessage, null)
    {
    }

    public QUAREVIALocalizableException(string message, string localizedMessage, Exception innerException)
      : base(message, innerException)
    {
      _localizedMessage = localizedMessage;
    }

    /// <summary>
    /// Reads both texts from the resource <paramref name="messageId"/> (invariant and current UI culture)
    /// and formats them with <paramref name="args"/>.
    /// </summary>
    public QUAREVIALocalizableException(string messageId, ResourceManager rm, params string[] args)
      : this(format(rm.GetString(messageId, CultureInfo.InvariantCulture), args), format(rm.GetString(messageId), args))
    {
    }

    public string LocalizedMessage
    {
      get { return _localizedMessage; }
    }

    private static string format(string text, string[] args)
    {
      // With no arguments the text is used as it is, so braces in it need no escaping. With
      // arguments, {0}, {1} and so on are filled in order: args ["X"] replace {0} with X. A
      // placeholder beyond the last argument throws FormatException.
      return args.Length == 0 ? text : string.Format(text, args);
    }
  }
}
