/*
 * Relays error reports from anywhere in the application to the handlers subscribed to the single
 * shared Instance. Unhandled exceptions, abnormal-state notices, report requests and localized
 * messages each have their own event. Raising an event does nothing when no handler is attached.
 * Exception notification guards against a failing handler: it logs the handler's exception through
 * the component-provided logger and swallows even a failure of that logging, so a report never
 * throws back into the caller.
 */
namespace QUAREVIA.Trader.Core.Utility {
  using System;
  using System.Text;

  using QUAREVIA.Trader.Core.ComponentFramework;
  using QUAREVIA.Trader.Core.Logger;

  public sealed class ExceptionOccurredEventArgs : EventArgs {
    public readonly Exception Exception;
    public readonly string LastMessage;

    public ExceptionOccurredEventArgs(Exception exception, string lastMessage) {
      Exception = exception;
      LastMessage = lastMessage;
    }
  }

  public sealed class AbnormalApplicationStateEventArgs : EventArgs {
    public readonly string UserExplanation;
    public readonly string DeveloperExplanation;
    public readonly bool DoSendCrashReport;

    public AbnormalApplicationStateEventArgs(
        string userExplanation, string developerExplanation, bool doSendCrashReport) {
      UserExplanation = userExplanation;
      DeveloperExplanation = developerExplanation;
      DoSendCrashReport = doSendCrashReport;
    }
  }
  
  public sealed class ExceptionProcessor {
    /// <summary>
    /// A public static field created when the type loads; the private constructor keeps outside
    /// code from creating other instances.
    /// </summary>
    public static ExceptionProcessor Instance = new ExceptionProcessor();

    private ExceptionProcessor() {}

    public delegate void ExceptionOccurredEventHandler(
        object sender, ExceptionOccurredEventArgs ea);

    public delegate void AbnormalApplicationStateEventHandler(
        object sender, AbnormalApplicationStateEventArgs ea);

    public event ExceptionOccurredEventHandler UnhandledExceptionOccurred;
    public event AbnormalApplicationStateEventHandler AbnormalApplicationState;

    public event Action<ReportRequestEventArgs> SendReportRequest;
    public event Action<String> LocalizedExceptionOccurred;

    public void ExceptionOccurred(Exception e, string lastMessage) {
      if (UnhandledExceptionOccurred == null) {
        return;
      }

      try {
        ExceptionOccurredEventArgs ea = new ExceptionOccurredEventArgs(e, lastMessage);

        UnhandledExceptionOccurred(this, ea);
      } catch (Exception innerException) {
        // Here we steel the last chance to report exception.
        try {
          ComponentHome<ILogger>.GetComponent().Error(
              "Caught exception in ExceptionOccurred", innerException);
        } catch {}
      }       
    }

    public void ReportException(Exception e, string message) {
      ExceptionOccurred(e, message);
    }

    public void AbnormalApplicationStateOccured(
        string userExplanation, string developerExplanation) {
      // This overload always requests a crash report.
      AbnormalApplicationStateOccured(userExplanation, developerExplanation, true);
    }

    public void AbnormalApplicationStateOccured(string userExplanation,
        string developerExplanation, bool doSendCrashReport) {
      // The logger is called before any handler runs, so the notice is logged even when nobody
      // subscribes.
      string message = "Abnormal application state occured: " + developerExplanation;

      ComponentHome<ILogger>.GetComponent().Error(message);

      if (AbnormalApplicationState != null) {
        AbnormalApplicationState(
            this, new AbnormalApplicationStateEventArgs(userExplanation, developerExplanation,
            doSendCrashReport));
      }
    }

    public void ExceptionOccurred(Exception e, byte[] lastMessageBytes) {
      StringBuilder sb = new StringBuilder();

      if (lastMessageBytes != null) {
        foreach (byte b in lastMessageBytes) {
          // Each byte is written as a decimal number followed by a comma and a space, e.g. {10,
          // 255} becomes "10, 255, "; null or empty input gives an empty string.
          sb.AppendFormat("{0}, ", b);
        }
      }

      string lastMessage = sb.ToString();

      ExceptionOccurred(e, lastMessage);
    }

    public void SendReport(string message) {
      // Reports from this overload go out at the Important level.
      SendReport(message, ReportLevel.Important);
    }

    public void SendReport(string message, ReportLevel reportLevel) { 
      // Because the event is copied to a local first, a handler removed between the null check and
      // the call cannot cause a NullReferenceException.
      var handler = SendReportRequest;

      if (handler != null) {
        handler(new ReportRequestEventArgs(message, reportLevel));
      }    
    }

    public void ReportLocalizedMessage(string localizedMessage) {      
      var handler = LocalizedExceptionOccurred;

      if (handler != null) {
        handler(localizedMessage);
      }
    }
  }
}
