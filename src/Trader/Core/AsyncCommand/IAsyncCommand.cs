using System;
using System.ComponentModel;

namespace QUAREVIA.Trader.Core.AsyncCommand
{
  /// <summary>
  /// Interface for async command execution.
  /// </summary>
  public interface IAsyncCommand
  {
    /// <summary>
    /// Invokes command's Execute method.
    /// </summary>
    void Execute();

    /// <summary>
    /// Invokes command's Execute method asynchronously.
    /// </summary>
    void ExecuteAsync();

    /// <summary>
    /// Cancels command execution.
    /// </summary>
    /// <returns></returns>
    bool CancelAsync();

    /// <summary>
    /// Represents async operation completed event. Usually raised when either Execute, or Cancel is completed.
    /// </summary>
    event EventHandler<AsyncCompletedEventArgs> Completed;

    /// <summary>
    /// Commands current state.
    /// </summary>
    CommandState CommandState { get; }

    /// <summary>
    /// Command identifier.
    /// </summary>
    Guid CommandId { get; }
  }

  /// <summary>
  /// Represents state of an async command.
  /// </summary>
  public enum CommandState
  {
    /// <summary>
    /// Initialized is 0. Completed and Cancelled are distinct end states, but the Completed event
    /// can follow either, so handlers read CommandState to tell them apart.
    /// </summary>
    Initialized = 0,
    Executing = 1,
    Completed = 2,
    Cancelled = 3
  }
}
