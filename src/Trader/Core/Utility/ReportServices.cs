/*
 * Defines three report levels, ordered Minor, Info, Important by byte value, and the immutable
 * event data that pairs a message with its level.
 */
using System;

namespace QUAREVIA.Trader.Core.Utility {
  public enum ReportLevel : byte {
    Minor, Info, Important
  }

  public sealed class ReportRequestEventArgs : EventArgs {
    public readonly string Message;
    public readonly ReportLevel Level;

    public ReportRequestEventArgs(string message, ReportLevel level) {
      Message = message;
      Level = level;
      
    }
  }
}
