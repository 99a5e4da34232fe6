/*
 * Exercises ConsoleProcess on a Unix-like host through /bin/sh and /bin/true. The tests cover
 * captured standard output and error with the exit code, killing a process and its children when
 * the timeout elapses, the message for a missing executable, and rejection of logon credentials.
 * The timeout test reads /proc to see whether the shell's background child outlived the kill.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using QUAREVIA.Framework.Core.Utility.Shell;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    public class ShellTests
    {
        [Fact]
        public void ExecuteReturnsTheOutputsAndExitCodeOfTheProcess()
        {
            ConsoleProcessResult result = ConsoleProcess.Execute("/bin/sh", "-c \"echo quotes; echo no feed >&2; exit 3\"", TimeSpan.FromSeconds(10));

            // Success holds even with exit code 3, so it reports that the process ran to
            // completion, not what exit code it returned.
            Assert.True(result.Success, result.ToString());
            Assert.Equal("quotes\n", result.StandardOutput);
            Assert.Equal("no feed\n", result.StandardError);
            Assert.Equal(3, result.ExitCode);
        }

        [Fact]
        public void TimeoutKillsTheProcessAndTheProcessesItStarted()
        {
            // The shell prints the id of the sleep it starts in the background, then waits for it.
            ConsoleProcessResult result = ConsoleProcess.Execute("/bin/sh", "-c \"sleep 30 & echo $!; wait\"", TimeSpan.FromMilliseconds(500));

            Assert.False(result.Success);
            Assert.IsType<ConsoleProcessException>(result.Exception);
            Assert.Contains("timeout elapsed", result.Exception.Message);
            // Output written before the kill is kept, so the id the shell printed for its child
            // can still be read.
            string childId = result.StandardOutput.Trim();
            Assert.Matches("^[0-9]+$", childId);
            Assert.False(isRunning(childId), "the child process still runs");
        }

        [Fact]
        public void MissingExecutableIsReportedByName()
        {
            var process = new ConsoleProcess("/nonexistent/quotes-tool", "");

            // The missing file is reported when Execute is called, not when the ConsoleProcess is
            // constructed.
            var error = Assert.Throws<InvalidOperationException>(() => process.Execute());

            Assert.Equal("Target executable file '/nonexistent/quotes-tool' not found.", error.Message);
        }

        [Fact]
        public void CredentialsForNetworkLogonAreCheckedBySignIn()
        {
            var startInfo = new ProcessStartInfo("/bin/true") { UserName = "trader", Domain = "QUAREVIA" };
            var process = new ConsoleProcess(startInfo, new ProcessStartParameters(true));

            Assert.Throws<Win32Exception>(() => process.Execute());
        }

        /// <summary>
        /// A process runs while /proc holds it in a state other than zombie (Z).
        /// </summary>
        private static bool isRunning(string processId)
        {
            string stat = "/proc/" + processId + "/stat";
            if (!File.Exists(stat))
            {
                return false;
            }
            string text = File.ReadAllText(stat);
            // The process name in stat is enclosed in parentheses and may contain spaces or ')'.
            // The state letter is therefore taken two characters past the last ')'; for "123
            // (sleep) S ..." that is S.
            return text.Substring(text.LastIndexOf(')') + 2, 1) != "Z";
        }
    }
}
