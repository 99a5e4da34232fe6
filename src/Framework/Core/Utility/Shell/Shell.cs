/*
 * Runs a console program with no window and with redirected output, waits for it with an optional
 * timeout, and collects its output, exit code and timing into a result object. ConsoleProcess
 * prepares the ProcessStartInfo, picks a start strategy from ProcessStartParameters and starts the
 * process. Creating a ConsoleProcessResult then does all the waiting: it reads both pipes on two
 * threads and polls every 100 ms until the process and both readers finish, the timeout runs out,
 * or Terminate sets the flag the loop watches. Failures during that wait are stored on the result
 * rather than thrown. NetworkImpersonationContext separately impersonates a logon token built from
 * network credentials until it is disposed.
 */
using System;
using System.Threading;
using System.IO;
using System.Net;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace QUAREVIA.Framework.Core.Utility.Shell
{
    /// <summary>
    /// Represents a console application process.
    /// </summary>
    public sealed class ConsoleProcess
    {
        /// <summary>
        /// Strategy that owns the real process; every process query and action of this class is
        /// forwarded to it.
        /// </summary>
        private readonly ProcessStrategyBase _process;
        /// <summary>
        /// Set by Terminate and polled by the wait loop in ConsoleProcessResult; Execute clears it
        /// before each start, so an earlier Terminate does not kill a new run.
        /// </summary>
        private bool _isTerminating;

        public ConsoleProcess(string application, string arguments) : this(createProcessStartInfo(application, arguments))
        {
        }

        public ConsoleProcess(ProcessStartInfo processStartInfo): this(processStartInfo, ProcessStartParameters.Standard)
        {
        }

        public ConsoleProcess(ProcessStartInfo processStartInfo, ProcessStartParameters parameters)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(processStartInfo, "processStartInfo");
            QUAREVIAUtils.VerifyArgumentNotNull(parameters, "parameters");

            // Parameters marked as network-logon-only select AdvancedProcessStrategy; every other
            // case, including ProcessStartParameters.Standard, uses StandardProcessStrategy.
            if (parameters.CredentialsSpecifiedForNetworkLogonOnly)
            {
                _process = new AdvancedProcessStrategy();
            }
            else
            {
                _process = new StandardProcessStrategy();
            }

            // Start parameters are assigned before StartInfo. The given StartInfo is changed in
            // place, so the caller's object also ends up with the settings from
            // adjustProcessStartInfo.
            _process.StartParameters = parameters;
            _process.StartInfo = adjustProcessStartInfo(processStartInfo);
        }

        private static ProcessStartInfo createProcessStartInfo(string application, string arguments)
        {
            // A null or empty application name is rejected here; a null argument string is passed
            // through unchanged.
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(application, "application");

            ProcessStartInfo processStartInfo = new ProcessStartInfo
            {
                FileName = application,
                Arguments = arguments
            };

            return processStartInfo;
        }

        private static ProcessStartInfo adjustProcessStartInfo(ProcessStartInfo processStartInfo)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(processStartInfo, "processStartInfo");

            // The same instance is modified and returned. Output and error must be redirected
            // because ConsoleProcessResult reads both streams, and .NET allows redirection only
            // when UseShellExecute is false.
            processStartInfo.CreateNoWindow = true;
            processStartInfo.RedirectStandardOutput = true;
            processStartInfo.RedirectStandardError = true;
            processStartInfo.UseShellExecute = false;
            processStartInfo.ErrorDialog = false;

            return processStartInfo;
        }

        public bool IsTerminating
        {
            get
            {
                return _isTerminating;
            }
        }

        ///<summary>
        /// Terminates process
        ///</summary>
        public void Terminate()
        {
            // Only raises a flag. The process keeps running until the wait loop in
            // ConsoleProcessResult sees the flag on its next 100 ms poll, kills the process tree
            // and records a ConsoleProcessException.
            _isTerminating = true;
        }

        public void Kill()
        {
            // Kills the process and its child processes by the strategy's process id, cast to uint
            // for ProcessUtil.
            ProcessUtil.KillProcessTree((uint)_process.Id);
        }

        /// <summary>
        /// Executes process execution with timeout equals infinity (don't wait timeout )
        /// </summary>
        /// <returns>Execution result</returns>
        public ConsoleProcessResult Execute()
        {
            // ConsoleProcessResult treats a TimeSpan of -1 ms as no timeout, so this call waits
            // until the process and both output readers finish.
            return Execute(TimeSpan.FromMilliseconds(-1));
        }

        public bool HasExited
        {
            get
            {
                return _process.HasExited;
            }
        }

        public int ExitCode
        {
            get { return _process.ExitCode; }
        }

        public StreamReader StandardOutput
        {
            get { return _process.StandardOutput; }
        }

        public StreamReader StandardError
        {
            get { return _process.StandardError; }
        }

        public bool WaitForExit(int timeout)
        {
            return _process.WaitForExit(timeout);
        }

        public ConsoleProcessResult Execute(TimeSpan timeout)
        {
            return Execute(timeout, true);
        }

        public ConsoleProcessResult Execute(TimeSpan timeout, bool throwTimeoutException)
        {
            // Clears a stale Terminate request left over from a previous run of this same
            // instance.
            _isTerminating = false;

            try
            {
                _process.Start();
            }
            catch (System.ComponentModel.Win32Exception winEx)
            {
                // Native error 2 is the Win32 file-not-found code. It becomes an
                // InvalidOperationException that names the executable; any other start failure is
                // rethrown unchanged.
                if (winEx.NativeErrorCode == 0x0002)
                {
                    throw new InvalidOperationException(
                        string.Format("Target executable file '{0}' not found.",
                        _process.StartInfo.FileName),
                        winEx);
                }

                throw;
            }

            // The result constructor blocks until the run ends, so Execute returns only after
            // completion, timeout or termination.
            return new ConsoleProcessResult(this, timeout, throwTimeoutException);
        }

        ///<summary>
        /// Execute process with waiting exit timeout equals infinity sxecution
        ///</summary>
        public static ConsoleProcessResult Execute(string application, string arguments)
        {
            return Execute(application, arguments, TimeSpan.FromMilliseconds(-1));
        }

        public static ConsoleProcessResult Execute(string application, string arguments, TimeSpan waitForExit)
        {
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(application, "application");

            // Each call creates a new ConsoleProcess that the caller never holds, so it cannot be
            // reached for Terminate or Kill during the run.
            return new ConsoleProcess(application, arguments).Execute(waitForExit);
        }

        public static ConsoleProcessResult Execute(ProcessStartInfo processStartInfo, TimeSpan waitForExit)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(processStartInfo, "processStartInfo");
            
            return new ConsoleProcess(processStartInfo, ProcessStartParameters.Standard).Execute(waitForExit);
        }

        public static void WriteOutputsToConsole(ConsoleProcessResult result)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(result, "result");

            // Writes the captured text after the run has ended; nothing is streamed while the
            // process is running.
            Console.Write(result.StandardOutput);
            Console.Error.Write(result.StandardError);
        }

        public override string ToString()
        {
            // This text identifies the process in the log and exception messages built by
            // ConsoleProcessResult.
            return string.Format("Application: [{0}]; Arguments: [{1}]", _process.StartInfo.FileName,
                _process.StartInfo.Arguments);
        }
    }

    [Serializable]
    public class ConsoleProcessException : ApplicationException
    {
        public ConsoleProcessException()
        {
        }

        public ConsoleProcessException(string message) : base(message)
        {
        }

        public ConsoleProcessException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor that goes with the Serializable attribute.
        /// </summary>
        public ConsoleProcessException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Represents console application process execution results.
    /// </summary>
    [Serializable]
    public sealed class ConsoleProcessResult
    {
        /// <summary>
        /// Limit for each reader-thread join after the wait: 3 seconds apiece, so the joins can add
        /// up to 6 seconds.
        /// </summary>
        public readonly TimeSpan ConsoleOutputReadTimeout = new TimeSpan(0, 0, 3);

        /// <summary>
        /// Starts empty, so a reader that has not finished leaves an empty string rather than null;
        /// each field is written by its own reader thread.
        /// </summary>
        private string _standardOutput = string.Empty;
        private string _standardError = string.Empty;
        private readonly int _exitCode;
        private readonly DateTime? _startTimeStamp;
        private readonly DateTime? _endTimeStamp;
        private readonly bool _success;
        private readonly Exception _exception;

        public ConsoleProcessResult(ConsoleProcess process, TimeSpan waitForExit) : this(process, waitForExit, true)
        {
        }

        public ConsoleProcessResult(ConsoleProcess process, TimeSpan waitForExit, bool throwTimeoutException)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(process, "process");

            // Start of the timeout window. ConsoleProcess.Execute has already started the process
            // before this constructor runs.
            _startTimeStamp = DateTime.Now;

            // Each pipe is drained on its own thread, so a child that fills one pipe buffer is not
            // left blocked while only the other pipe is being read.
            Thread standardOutputReader = new Thread(readStandardOutput);
            Thread standardErrorReader = new Thread(readStandardError);

            try
            {
                //start process output  threads
                standardOutputReader.Start(process.StandardOutput);
                standardErrorReader.Start(process.StandardError);

                // Keeps looping while time remains (or the timeout is -1 ms) and anything is still
                // running. Example: with a 5 s timeout and a process that exits after 2 s, the
                // loop stops at the first poll after exit once both readers are done. With a
                // process that keeps running, the loop stops after about 5 s and falls into the
                // timeout branch below.
                while ((waitForExit > (DateTime.Now - _startTimeStamp) ||
                        waitForExit == TimeSpan.FromMilliseconds(-1)) &&
                       (!process.HasExited || standardOutputReader.IsAlive || standardErrorReader.IsAlive))
                {
                    if (process.IsTerminating)
                    {
                        process.Kill();
                        // This throw is caught by the generic catch below, so the result ends with
                        // Success false and this exception stored, and the constructor itself does
                        // not throw.
                        throw new ConsoleProcessException(string.Format("Process '{0}' has been terminated", process));
                    }

                    Thread.Sleep(100);
                }

                // Because this follows the loop, it is true only when the time ran out while
                // something was still running.
                if (!process.HasExited || standardOutputReader.IsAlive || standardErrorReader.IsAlive)
                {
                    process.Kill();
                    // Waits up to 10 seconds for the killed process to exit.
                    process.WaitForExit(10000);

                    // When throwTimeoutException is false, a run that timed out still ends with
                    // Success true.
                    if (throwTimeoutException)
                    {
                        throw new ConsoleProcessException(string.Format("Process '{0}' has been terminated because timeout elapsed", process));
                    }
                }

                _success = true;
            }
            catch (ThreadAbortException e)
            {
                // Recorded like any other failure; the runtime raises a ThreadAbortException again
                // at the end of this catch block.
                Log.Warn(e, "Console process terminated: {0}.", process);
                _success = false;
                _exception = e;
            } 
            catch (Exception e)
            {
                Log.Warn(e, "Exception during console process execution: {0}.", process);
                _success = false;
                _exception = e;
            }
            
            _endTimeStamp = DateTime.Now;

            // Read outside the try, so it runs for every outcome, including the failures recorded
            // above.
            _exitCode = process.ExitCode;

            // Gives the readers a last chance to store their output; a reader still blocked after
            // 3 s may leave its text empty when the constructor returns.
            standardOutputReader.Join(ConsoleOutputReadTimeout);
            standardErrorReader.Join(ConsoleOutputReadTimeout);
        }

        public Exception Exception
        {
            get { return _exception; }
        }

        public bool Success
        {
            get { return _success; }
        }

        public DateTime? StartTimeStamp
        {
            get { return _startTimeStamp; }
        }

        public DateTime? EndTimeStamp
        {
            get {return _endTimeStamp;}
        }

        public int ExitCode
        {
            get {return _exitCode;}
        }

        public string StandardOutput
        {
            get {return _standardOutput;}
        }

        public string StandardError
        {
            get { return _standardError; }
        }

        private void readStandardOutput(object streamReader)
        {
            StreamReader reader = streamReader as StreamReader;

            // The thread start argument arrives as an object, so its type is checked first.
            // ReadToEnd returns only when the pipe's writing end is closed.
            QUAREVIAUtils.Verify(reader !=null, "'streamReader' must be an instance of '{0}' type!", typeof(StreamReader));

            _standardOutput = reader.ReadToEnd();
        }

        private void readStandardError(object streamReader)
        {
            StreamReader reader = streamReader as StreamReader;
                            
            QUAREVIAUtils.Verify(reader != null, "'streamReader' must be an instance of '{0}' type!", typeof(StreamReader));

            _standardError = reader.ReadToEnd();
        }

        public override string ToString()
        {
            return string.Format("Start Time: [{0}]\nEnd Time: [{1}]\nExit Code: [{2}]\nStandard output: [{3}]\nError output: [{4}]",
                StartTimeStamp, EndTimeStamp, ExitCode, StandardOutput, StandardError);            
        }
    }

    /// <summary>
    /// Represents network account credential to use during process execution impersonation.
    /// </summary>
    public class NetworkImpersonationContext : IDisposable
    {
        private readonly WindowsImpersonationContext _context;
        private bool _disposed;
        /// <summary>
        /// Stays zero when no user name is given, which tells Dispose that there is no token to
        /// close.
        /// </summary>
        private readonly IntPtr _tokenHandle = IntPtr.Zero;

        public NetworkImpersonationContext(NetworkCredential credential)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(credential, "credential");

            // An empty user name means no impersonation: the constructor returns with no token and
            // no context, and Dispose then only marks the object disposed.
            if (string.IsNullOrEmpty(credential.UserName))
            {
                return;
            }

            // An empty domain is passed to LogonUserW as null.
            string domain = string.IsNullOrEmpty(credential.Domain) ? null : credential.Domain;

            // The new-credentials logon type creates a token whose credentials are used for
            // outbound network access while the local identity stays the same; a return of zero
            // means the logon failed.
            if (UnsafeNativeMethods.LogonUserW(credential.UserName, domain, credential.Password,
                UnsafeNativeMethods.LOGON32_LOGON_NEW_CREDENTIALS, UnsafeNativeMethods.LOGON32_PROVIDER_WINNT50,
                ref _tokenHandle) == 0)
            {
                // The error code is read straight after the failing call, then logged and thrown
                // as a Win32Exception.
                int logonErrorCode = Marshal.GetLastWin32Error();
                Log.Warn("Logon failed with error code: {0}", logonErrorCode);
                throw new System.ComponentModel.Win32Exception(logonErrorCode);
            }

            WindowsIdentity identity = new WindowsIdentity(_tokenHandle);
            // Impersonation starts here and lasts for the current thread until Dispose.
            _context = identity.Impersonate();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Does its work only on the first call with isDisposing true; later calls and calls with
        /// false return at once.
        /// </summary>
        public virtual void Dispose(bool isDisposing)
        {
            if (_disposed || !isDisposing)
            {
                return;
            }

            if (_context != null)
            {
                // Ending the impersonation context reverts the thread before the token it was
                // built from is closed.
                _context.Dispose();
            }
            if (_tokenHandle != IntPtr.Zero)
            {
                SafeNativeMethods.CloseHandle(_tokenHandle);
            }
            _disposed = true;
        }
    }

    public class ProcessStartParameters
    {
        private readonly bool _credentialsSpecifiedForNetworkLogonOnly;

        /// <summary>
        /// Shared instance with network-logon-only turned off; ConsoleProcess uses it when no
        /// parameters are given. Instances cannot change after construction, so one instance serves
        /// every caller.
        /// </summary>
        public static readonly  ProcessStartParameters Standard = new ProcessStartParameters(false);

        public ProcessStartParameters(bool credentialsSpecifiedNetworkLogonOnly)
        {
            _credentialsSpecifiedForNetworkLogonOnly = credentialsSpecifiedNetworkLogonOnly;
        }
        
        public bool CredentialsSpecifiedForNetworkLogonOnly
        {
            get { return _credentialsSpecifiedForNetworkLogonOnly; }
        }
    }

    /// <summary>
    /// Contract that ConsoleProcess forwards to; the concrete strategies decide how the process is
    /// started.
    /// </summary>
    abstract class ProcessStrategyBase
    {
        private ProcessStartParameters _startParameters;

        protected ProcessStrategyBase( )
        {
        }

        public abstract int Id
        {
            get;
        }

        public abstract bool HasExited
        {
            get;
        }

        public abstract int ExitCode
        {
            get;
        }

        public abstract StreamReader StandardOutput
        {
            get;
        }

        public abstract StreamReader StandardError
        {
            get;
        }

        public abstract ProcessStartInfo StartInfo
        {
            get;
            set;
        }

        public virtual ProcessStartParameters StartParameters
        {
            get
            {
                return _startParameters;
            }
            set
            {
                _startParameters = value;
            }
        }

        /// <summary>
        /// Called by ConsoleProcess.Execute after StartParameters and StartInfo are both set; a
        /// Win32Exception thrown here is translated there when its code is 2.
        /// </summary>
        public abstract bool Start();

        public abstract bool WaitForExit(int timeout);
    }
}
