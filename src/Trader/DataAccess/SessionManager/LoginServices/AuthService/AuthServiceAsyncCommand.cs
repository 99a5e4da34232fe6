/*
 * Runs one auth service web call with failover across a list of service URLs, and serves as the
 * base for concrete commands. ExecuteCommand locks the shared proxy component and points the
 * execution strategy at one URL. It then calls the subclass's ExecuteWebMethod. On a failure it
 * logs, waits an interval chosen by the strategy and moves to the next URL. It stops when it comes
 * back to the starting URL or, in infinite mode, keeps going until a critical error occurs. When a
 * completed command was not cancelled, ProcessCommandResult runs before the base completion event.
 */
using System;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Serialization;
using System.Web.Services.Protocols;
using QUAREVIA.Trader.Core.AsyncCommand;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
    public abstract class AuthServiceAsyncCommand<T> : AsyncCommand<T>
    {
        /// <summary>
        /// Shared by every command instance and passed to the strategy when it picks the failover
        /// wait.
        /// </summary>
        private static readonly Random _randomizer = new Random();

        /// <summary>
        /// URL of the latest attempt. It is refreshed before each call so subclasses log against
        /// the address actually used.
        /// </summary>
        private string _executionUrl = string.Empty;
        private readonly IProxyExecutionStrategy _executionStrategy;
        private readonly string _commandName;

        public AuthServiceAsyncCommand(IProxyExecutionStrategy executionStrategy, string commandName)
        {
            _executionStrategy = executionStrategy;
            _commandName = commandName;
        }

        public string CommandName
        {
            [DebuggerStepThrough]
            get { return _commandName; }
        }

        protected string ExecutionUrl
        {
            [DebuggerStepThrough]
            get { return _executionUrl; }
            [DebuggerStepThrough]
            set { _executionUrl = value; }
        }

        protected abstract T ExecuteWebMethod();

        protected abstract void ProcessCommandResult(CommandCompletedEventArgs args);

        protected override T ExecuteCommand()
        {
            bool hasCriticalException = false;
            int attempt = 1;
            FailoverUrlList urls = _executionStrategy.Urls;

            // Commands that lock this same component object run one at a time, since each one
            // rewrites the strategy's current URL. The failover sleep also happens inside the
            // lock, so waiting commands are held back for that time too.
            lock (ComponentHome<IAuthServiceProxy>.GetComponent())
            {
                // The starting index marks the end of one pass, because the loop stops once
                // GetNextUrlIndex returns it again. For example, with a start of 1 and next
                // indexes 2, 0, 1, there are three attempts before the last error is thrown.
                int originalUrlIndex = urls.CurrentUrlIndex;
                int nextUrlIndex = originalUrlIndex;
                Exception exception;
                do
                {
                    try
                    {
                        // Checked at the start of every attempt, including right after a failover
                        // sleep, so a cancelled command makes no further calls.
                        if (CommandState == CommandState.Cancelled)
                        {
                            throw new OperationCanceledException(
                                String.Format(
                                    "{0} command execution was cancelled", _commandName));
                        }

                        _executionStrategy.CurrentUrl = urls[nextUrlIndex].OriginalString;
                        _executionUrl = _executionStrategy.CurrentUrl;
                        _executionStrategy.RenewConnection();
                        T result = ExecuteWebMethod();
                        // The index only moves when a URL other than the current one succeeded, so
                        // later commands start from the address that worked.
                        if (urls.CurrentUrlIndex != nextUrlIndex)
                        {
                            AuthServiceErrorLoggingUtility.LogInfo("Login System has successfully switched from {0} to {1}", urls[urls.CurrentUrlIndex].OriginalString, urls[nextUrlIndex].OriginalString);
                            urls.CurrentUrlIndex = nextUrlIndex;
                        }
                        _executionStrategy.ReportSucessfulCall();
                        return result;
                    }
                    catch (OperationCanceledException ex)
                    {
                        AuthServiceErrorLoggingUtility.LogInfo(ex.Message);
                        throw;
                    }
                    catch (RemotingTimeoutException ex)
                    {
                        // This handler must stay ahead of the RemotingException handler because
                        // the timeout type derives from it. Timeouts count as non-critical.
                        exception = ex;
                    }
                    catch (System.Net.WebException ex)
                    {
                        //see http://support.microsoft.com/default.aspx?kbid=823659 for the details
                        if (ex.Response != null)
                        {
                            ex.Response.Close();
                            AuthServiceErrorLoggingUtility.LogWarn("Closing WebResponse while handling of WebException. This shall free connection.");
                        }

                        exception = ex;
                    }
                    catch (SerializationException ex)
                    {
                        exception = ex;
                    }
                    catch (RemotingException ex)
                    {
                        // A critical error ends the infinite loop, but the remaining URLs of the
                        // current pass are still tried. The flag is never cleared within this
                        // call.
                        exception = ex;
                        hasCriticalException = true;
                    }
                    catch (SoapException ex)
                    {
                        exception = ex;
                        hasCriticalException = true;
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                        hasCriticalException = true;
                    }

                    AuthServiceErrorLoggingUtility.HandleCommandExecutionException(exception, urls[nextUrlIndex].OriginalString, attempt, this);

                    attempt++;
                    int prevUrlIndex = nextUrlIndex;
                    nextUrlIndex = urls.GetNextUrlIndex(nextUrlIndex);

                    bool needFailover = nextUrlIndex != originalUrlIndex || (_executionStrategy.UseInfinitFailoverLoop && !hasCriticalException);
                    if (needFailover)
                    {
                        int failoverIntervalValue = _executionStrategy.GetFailoverInterval(_randomizer);

                        AuthServiceErrorLoggingUtility.LogWarn("Login System will failover in {0} seconds.", failoverIntervalValue);
                        AuthServiceErrorLoggingUtility.LogWarn("Login System switching from {0} to {1}", urls[prevUrlIndex].OriginalString, urls[nextUrlIndex].OriginalString);

                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(failoverIntervalValue));
                    }

                } while (nextUrlIndex != originalUrlIndex || (_executionStrategy.UseInfinitFailoverLoop && !hasCriticalException));

                // Rethrows the last failure once the loop ends. Cancellation has already left
                // through its own handler.
                throw exception;
            }
        }

        /// <summary>
        /// Subclass result processing is skipped for cancelled commands and always runs before the
        /// base event is raised.
        /// </summary>
        protected override void FireCompletedEvent(CommandCompletedEventArgs args)
        {
            if (!args.Cancelled)
            {
                ProcessCommandResult(args);
            }

            base.FireCompletedEvent(args);
        }
    }
}
