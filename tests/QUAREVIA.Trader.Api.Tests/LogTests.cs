/*
 * Checks that the static Log writes into a file in the application base folder through an
 * asynchronous appender, and that Log.Shutdown flushes the lines still queued.
 * LogFiles.WaitForText polls the folder for a text, because an asynchronous write lands some time
 * after Log.Info returns.
 */
using System;
using System.IO;
using System.Threading;
using QUAREVIA.Framework.Core.Utility;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    public class LogTests
    {
        [Fact]
        public void StaticLogWritesThroughTheAsyncRollingFileAppender()
        {
            // A fresh Guid makes the line unique, so a match can only come from this run and not
            // from an older log file.
            string line = "static log line " + Guid.NewGuid();

            Log.Info("{0}", line);

            string file = Log.CurrentLogFileName;
            // ApplicationBase may end in a separator while GetDirectoryName returns none, so the
            // trailing separator is trimmed before the two are compared.
            Assert.Equal(AppDomain.CurrentDomain.SetupInformation.ApplicationBase.TrimEnd(Path.DirectorySeparatorChar),
                         Path.GetDirectoryName(file));
            Assert.True(LogFiles.WaitForText(Path.GetDirectoryName(file), Path.GetFileName(file), line), "the line did not reach " + file);

            // Log.Shutdown writes the lines logged before it
            for (int i = 1; i <= 2000; i++)
                Log.Info("{0} #{1}", line, i);
            Log.Shutdown();
            // The file is read once, right after Shutdown and with no polling, so the last of the
            // 2000 lines must already be in it when Shutdown returns.
            Assert.Contains(line + " #2000", File.ReadAllText(file));
        }
    }
}

namespace QUAREVIA.Trader.Api.Tests
{
    internal static class LogFiles
    {
        /// <summary>
        /// Waits up to five seconds for the text to appear in one of the files of the folder that match the pattern.
        /// </summary>
        public static bool WaitForText(string folder, string pattern, string text)
        {
            // 50 attempts with a 100 ms sleep after each make the five seconds; false comes only
            // after the last sleep.
            for (int attempt = 0; attempt < 50; attempt++)
            {
                foreach (string path in Directory.GetFiles(folder, pattern))
                {
                    // FileShare.ReadWrite lets the file open while the logger still holds it for
                    // writing; without it the open can fail with an IOException.
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var reader = new StreamReader(stream))
                    {
                        if (reader.ReadToEnd().Contains(text))
                        {
                            return true;
                        }
                    }
                }
                Thread.Sleep(100);
            }
            return false;
        }
    }
}
