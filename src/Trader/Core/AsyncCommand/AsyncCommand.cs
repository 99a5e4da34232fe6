using System;
using System.ComponentModel;
using System.Threading;

namespace QUAREVIA.Trader.Core.AsyncCommand
{
  /// <summary>
  /// Base of a command that runs either on the caller's thread (Execute) or on a pool thread (ExecuteAsync),
  /// and reports its result through the Completed event (UserState is the command id).
  /// </summary>
  /// <typeparam name="T">Type of the command result.</typeparam>
  public abstract class AsyncCommand<T> : IAsyncCommand
  {
    /// <summary>
    /// A new id for each instance. It is passed as UserState, so one handler shared by several
    /// commands can tell which command completed.
    /// </summary>
    private readonly Guid _commandId = Guid.NewGuid();
    private readonly object _stateLock = new object();
    private CommandState _commandState = CommandState.Initialized;

    /// <summary>
    /// Raised when the command has executed or was cancelled.
    /// </summary>
    public event EventHandler<AsyncCompletedEventArgs> Completed;

    public CommandState CommandState
    {
      get { lock (_stateLock) { return _commandState; } }
    }

    public Guid CommandId
    {
      get { return _commandId; }
    }

    /// <summary>
    /// Executes the command and raises Completed before it returns, on the caller's thread.
    /// </summary>
    public void Execute()
    {
      run();
    }

    /// <summary>
    /// Executes the command on a pool thread and returns at once.
    /// </summary>
    public virtual void ExecuteAsync()
    {
      // Completed is raised on the pool thread, not on the thread that called ExecuteAsync.
      ThreadPool.QueueUserWorkItem(state => run());
    }

    /// <summary>
    /// Marks the command cancelled; a command that has completed can no longer be cancelled.
    /// </summary>
    public bool CancelAsync()
    {
      lock (_stateLock)
      {
        if (_commandState == CommandState.Completed)
        {
          return false;
        }
        // Cancelling a command that is executing does not stop ExecuteCommand. run only sees the
        // new state when ExecuteCommand returns.
        _commandState = CommandState.Cancelled;
        return true;
      }
    }

    /// <summary>
    /// Does the work of the command.
    /// </summary>
    protected abstract T ExecuteCommand();

    protected virtual void FireCompletedEvent(CommandCompletedEventArgs args)
    {
      // Copying the delegate first means an unsubscribe on another thread, between the check and
      // the call, cannot cause a NullReferenceException.
      var handler = Completed;
      if (handler != null)
      {
        handler(this, args);
      }
    }

    private void run()
    {
      T result = default(T);
      Exception error = null;
      // Only the first run gets past this check. A second Execute or ExecuteAsync, or a cancel
      // before the start, finds the state changed. It then reports cancelled with a default result
      // and never calls ExecuteCommand.
      if (!setState(CommandState.Initialized, CommandState.Executing))
      {
        FireCompletedEvent(new CommandCompletedEventArgs(result, null, true, _commandId));
        return;
      }

      // An exception from ExecuteCommand reaches the handlers as Error instead of being thrown.
      try
      {
        result = ExecuteCommand();
      }
      catch (Exception ex)
      {
        error = ex;
      }

      // If a cancel arrived during ExecuteCommand, the state is Cancelled. This transition then
      // fails, and the computed result is reported as cancelled.
      bool cancelled = !setState(CommandState.Executing, CommandState.Completed);
      FireCompletedEvent(new CommandCompletedEventArgs(result, error, cancelled, _commandId));
    }

    private bool setState(CommandState expected, CommandState next)
    {
      lock (_stateLock)
      {
        if (_commandState != expected)
        {
          return false;
        }
        _commandState = next;
        return true;
      }
    }

    /// <summary>
    /// Completion arguments carrying the command result.
    /// </summary>
    public class CommandCompletedEventArgs : AsyncCompletedEventArgs
    {
      private readonly T _commandResult;

      public CommandCompletedEventArgs(T commandResult, Exception error, bool cancelled, object userState)
        : base(error, cancelled, userState)
      {
        _commandResult = commandResult;
      }

      public T CommandResult
      {
        get { return _commandResult; }
      }
    }
  }
}
