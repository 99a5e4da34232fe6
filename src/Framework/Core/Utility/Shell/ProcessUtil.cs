using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace QUAREVIA.Framework.Core.Utility.Shell
{
    /// <summary>
    /// Process helpers. Child processes are found in the /proc file system (Linux).
    /// </summary>
    public static class ProcessUtil
    {
        private const string PROC_FOLDER = "/proc";

        /// <summary>
        /// Kills the process and all the processes it started, their children included.
        /// </summary>
        public static void KillProcessTree(uint processId)
        {
            // The children are listed before the parent is killed: afterwards they no longer name it as their parent.
            List<uint> childIds = getChildProcessIds(processId);
            killProcess(processId);
            foreach (uint childId in childIds)
            {
                KillProcessTree(childId);
            }
        }

        private static void killProcess(uint processId)
        {
            try
            {
                // GetProcessById throws ArgumentException for an id with no process, and Kill
                // throws InvalidOperationException once the process has exited.
                using (Process process = Process.GetProcessById((int)processId))
                {
                    process.Kill();
                }
            }
            catch (ArgumentException)
            {
                // The process has already exited.
            }
            catch (InvalidOperationException)
            {
                // The process has already exited.
            }
        }

        private static List<uint> getChildProcessIds(uint parentId)
        {
            var childIds = new List<uint>();
            // Without /proc, as on systems other than Linux, no children are found and only the
            // given process is killed.
            if (!Directory.Exists(PROC_FOLDER))
            {
                return childIds;
            }
            foreach (string folder in Directory.GetDirectories(PROC_FOLDER))
            {
                uint processId;
                uint parentProcessId;
                // NumberStyles.None accepts only digits, so entries that are not process ids, such
                // as "self", are skipped.
                if (uint.TryParse(Path.GetFileName(folder), NumberStyles.None, CultureInfo.InvariantCulture, out processId) &&
                    tryGetParentProcessId(folder, out parentProcessId) && parentProcessId == parentId)
                {
                    childIds.Add(processId);
                }
            }
            return childIds;
        }

        /// <summary>
        /// Reads the parent process id from /proc/&lt;pid&gt;/stat: "pid (command) state ppid ...".
        /// </summary>
        private static bool tryGetParentProcessId(string processFolder, out uint parentProcessId)
        {
            parentProcessId = 0;
            string stat;
            try
            {
                // A process that is gone after the listing surfaces as FileNotFoundException or
                // DirectoryNotFoundException, both of which are IOException.
                stat = File.ReadAllText(Path.Combine(processFolder, "stat"));
            }
            catch (IOException)
            {
                return false; // The process has exited meanwhile.
            }
            // The command may contain spaces and ')', so the split starts after the last ')'.
            // There, fields[0] is the state and fields[1] the parent id; for example, "42 (my app)
            // S 1 ..." gives parent id 1.
            string[] fields = stat.Substring(stat.LastIndexOf(')') + 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return fields.Length > 1 && uint.TryParse(fields[1], NumberStyles.None, CultureInfo.InvariantCulture, out parentProcessId);
        }
    }
}
