/*
 * Guard helpers that throw when a condition fails: Verify raises InvalidOperationException,
 * VerifyArgument raises ArgumentException, and the not-null checks raise ArgumentNullException
 * named after the argument.
 */
namespace QUAREVIA.Trader.Core.Utility {
  using System;
  using System.Diagnostics;

  public static class QUAREVIAUtils {
    [DebuggerStepThrough]
    public static void Verify(bool condition, string message) {
      if (!condition) {
        throw new InvalidOperationException(message);
      }
    }

    [DebuggerStepThrough]
    public static void Verify(
        bool condition, string messageWithInsertables, params object[] args) {
      // The message template is formatted only when the check fails, so passing checks pay no
      // formatting cost.
      if (!condition) {
        throw new InvalidOperationException(buildMessageText(messageWithInsertables, args));
      }
    }

    [DebuggerStepThrough]
    public static void VerifyArgument(
        bool argumentCondition, string messageWithInsertables, params object[] args) {
      if (!argumentCondition) {
        throw new ArgumentException(buildMessageText(messageWithInsertables, args));
      }
    }

    [DebuggerStepThrough]
    public static void VerifyArgument(bool argumentCondition, string message) {
      if (!argumentCondition) {
        throw new ArgumentException(message);
      }
    }

    [DebuggerStepThrough]
    public static void VerifyArgumentNotNull(object argument, string argumentName) {
      if (argument == null) {
        throw new ArgumentNullException(argumentName);
      }
    }

    [DebuggerStepThrough]
    public static void VerifyArgumentNotNullOrEmpty(string argument, string argumentName) {
      if (string.IsNullOrEmpty(argument)) {
        // An empty string is also reported as ArgumentNullException, not ArgumentException.
        throw new ArgumentNullException(argumentName, "Value cannot be null or empty.");
      }
    }

    /// <summary>
    /// Calls to this method take effect only in callers built with DEBUG defined; in other builds
    /// they are dropped together with the evaluation of their arguments.
    /// </summary>
    [Conditional("DEBUG")]
    private static void debugVerifyArgumentName(string argumentName) {
      if (string.IsNullOrEmpty(argumentName)) {
        throw new ArgumentNullException(
            "argumentName", "The argumentName parameter must not be null or empty.");
      }
    }

    private static string buildMessageText(
        string messageWithInsertables, object[] args) {
      // An empty template throws ArgumentException in place of the intended error; otherwise
      // string.Format fills the placeholders, e.g. "Cannot cast {0} to {1}" with (A, B) gives
      // "Cannot cast A to B".
      if (string.IsNullOrEmpty(messageWithInsertables)) {
        throw new ArgumentException(
            "The error message parameter should describe the problem if the condition is not met.");
      }

      return string.Format(
          messageWithInsertables, args);
    }
  }
}
