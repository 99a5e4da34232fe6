/*
 * Converts between raw OS version strings (a platform id, a space, then version digits) and
 * display names, in both directions. It also keeps a lazily built system culture from the user
 * default LCID, suppresses Windows error dialogs, backs up an event log through native handles,
 * and reads command-line arguments in name=value form. SystemCulture and the locale-change handler
 * share _systemCulture under _syncObj: the getter fills the cache, and the handler clears it so
 * the next read rebuilds it. The static constructor wires up that handler before any member is
 * used.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Provides utility methods for operating system specific calls.
    /// </summary>
    public static class EnvironmentUtil
    {
        #region Fields
        /// <summary>
        /// Separates the platform id from the version digits in a raw version string;
        /// GetOSDisplayName also strips every occurrence of it from the version part.
        /// </summary>
        private const char DELIMITER = ' ';
        private const string WIN32_S_PLATFORM_ID = "VER_PLATFORM_WIN32s";
        private const string WIN32_WINDOWS_PLATFORM_ID = "VER_PLATFORM_WIN32_WINDOWS";
        private const string WIN32_NT_PLATFORM_ID = "VER_PLATFORM_WIN32_NT";

        /// <summary>
        /// Platform id, major and minor version, as used by GetFullOSName, e.g.
        /// "VER_PLATFORM_WIN32_NT 5 1".
        /// </summary>
        private const string FULL_OS_NAME_FORMAT = "{0} {1} {2}";

        private const string WIN_32_S_DISPLAY_NAME = "Win32s on Windows 3.1";
        private const string WIN_95_DISPLAY_NAME = "Windows 95";
        private const string WIN_98_DISPLAY_NAME = "Windows 98";
        private const string WIN_ME_DISPLAY_NAME = "Windows ME";
        private const string WIN_NT_30_DISPLAY_NAME = "Windows NT 3.0";
        private const string WIN_NT_31_DISPLAY_NAME = "Windows NT 3.1";
        private const string WIN_NT_35_DISPLAY_NAME = "Windows NT 3.5";
        private const string WIN_NT_40_DISPLAY_NAME = "Windows NT 4.0";
        private const string WIN_2000_DISPLAY_NAME = "Windows 2000";
        private const string WIN_XP_DISPLAY_NAME = "Windows XP";
        private const string WIN_SERVER_2003_DISPLAY_NAME = "Windows .NET Server 2003";
        private const string WIN_VISTA_DISPLAY_NAME = "Windows Vista";
        private const string WIN_7_DISPLAY_NAME = "Windows 7";
        private const string OS_DISPLAY_NAME_WITH_BUILD_FORMAT = "{0} (build {1})";

        /// <summary>
        /// Null means the culture must be rebuilt on the next SystemCulture read; the locale-change
        /// handler resets it to null.
        /// </summary>
        private static CultureInfo _systemCulture;
        private static readonly object _syncObj = new object();
        #endregion

        #region Constructors
        static EnvironmentUtil()
        {
            // Subscribing here ties cache invalidation to the first use of the class, so a user
            // locale change always forces SystemCulture to be rebuilt afterwards.
            SystemEvents.UserPreferenceChanged += onSystemEventsUserPreferenceChanged;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets culture from system (not thread) settings
        /// </summary>
        public static CultureInfo SystemCulture
        {
            get
            {
                // The field is read once into a local so the null check and the return on this
                // fast path see the same value.
                var result = _systemCulture;
                if (result != null)
                {
                    return result;
                }
                // Double-checked locking: the field is tested again inside the lock so only one
                // thread builds the culture when several arrive while it is null.
                lock (_syncObj)
                {
                    if (_systemCulture == null)
                    {
                        _systemCulture = new CultureInfo(GetUserDefaultLCID());
                    }
                }
                return _systemCulture;
            }
        }
        #endregion

        /// <summary>
        /// Gets the windows 32 culture lcid.
        /// </summary>
        /// <returns>LCID code</returns>
        [DllImport("kernel32.dll")]
        public static extern int GetUserDefaultLCID();

        /// <summary>
        /// Gets the display name of the given version.
        /// </summary>
        /// <param name="versionString">The version string to search for.
        /// If not found than given string is returned as the result.</param>
        /// <param name="displayBuild">If true then value in result string will be
        /// appended with information in brackets - (build xxxxx).</param>
        /// <returns>Display name.</returns>
        public static string GetOSDisplayName(string versionString, bool displayBuild)
        {
            // Null or empty input yields an empty string rather than null.
            if (string.IsNullOrEmpty(versionString))
            {
                return String.Empty;
            }
            var indexOfDelimiter = versionString.IndexOf(DELIMITER);
            // Without a space there is no platform id to look up, so the input is returned
            // unchanged.
            if (indexOfDelimiter < 0)
            {
                return versionString;
            }
            var version = versionString.Substring(indexOfDelimiter + 1);
            // Example: "VER_PLATFORM_WIN32_NT 5 1 2600" gives version "5 1 2600" and buildNumber
            // "512600". The first two characters are the major and minor digits, and the rest is
            // the build.
            var buildNumber = version.Replace(DELIMITER.ToString(CultureInfo.InvariantCulture), string.Empty);

            // getOsName returns null for unknown platforms or versions, in which case the whole
            // raw string becomes the display name.
            var osName = getOsName(versionString.Substring(0, indexOfDelimiter), buildNumber) ?? versionString;
            // A build is shown only when something follows the two version digits and the result
            // is longer than four characters. "512600" becomes "Windows XP (build 2600)", while
            // "51" from GetFullOSName output gets no suffix.
            if (displayBuild && buildNumber.Length > 4)
            {
                return string.Format(OS_DISPLAY_NAME_WITH_BUILD_FORMAT, osName, buildNumber.Substring(2));
            }
            return osName;
        }

        /// <summary>
        /// Tries to suppress "Windows XP(Vista) firewall" message boxes (like "COM has blocked this app...") and similar dialogs for the current process (fails with win98).
        /// See http://blogs.msdn.com/larryosterman/archive/2004/05/11/130293.aspx and http://support.microsoft.com/kb/842242.
        /// </summary>
        public static void SuppressWindowsErrorDialogsForCurrentProcess()
        {
            // SetErrorMode returns the previous mode. The inner call sets the two flags and yields
            // the old mode, and the outer call ORs that old mode back in with the flags, so any
            // flags set earlier are kept.
            NativeMethods.SetErrorMode(NativeMethods.SetErrorMode(
                NativeMethods.SetErrorModes.SEM_FAILCRITICALERRORS | NativeMethods.SetErrorModes.SEM_NOOPENFILEERRORBOX)
                | NativeMethods.SetErrorModes.SEM_FAILCRITICALERRORS | NativeMethods.SetErrorModes.SEM_NOOPENFILEERRORBOX);
        }

        ///<summary>
        /// Returns full name for given OS raw data.
        /// </summary>
        ///<param name="osName">The os name.</param>
        public static string GetFullOSName(string osName)
        {
            // Reverse of getOsName: "Windows XP" becomes "VER_PLATFORM_WIN32_NT 5 1". Win32s maps
            // to the bare platform id with no version numbers, and any unrecognised name is
            // returned as given.
            switch (osName)
            {
                case WIN_32_S_DISPLAY_NAME:
                    return WIN32_S_PLATFORM_ID;
                case WIN_95_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_WINDOWS_PLATFORM_ID, 4, 0);
                case WIN_98_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_WINDOWS_PLATFORM_ID, 4, 1);
                case WIN_ME_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_WINDOWS_PLATFORM_ID, 4, 9);
                case WIN_NT_30_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_NT_PLATFORM_ID, 3, 0);
                case WIN_NT_31_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_NT_PLATFORM_ID, 3, 1);
                case WIN_NT_35_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_NT_PLATFORM_ID, 3, 5);
                case WIN_NT_40_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_NT_PLATFORM_ID, 4, 0);
                case WIN_2000_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_NT_PLATFORM_ID, 5, 0);
                case WIN_XP_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_NT_PLATFORM_ID, 5, 1);
                case WIN_SERVER_2003_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_NT_PLATFORM_ID, 5, 2);
                case WIN_VISTA_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_NT_PLATFORM_ID, 6, 0);
                case WIN_7_DISPLAY_NAME:
                    return string.Format(FULL_OS_NAME_FORMAT, WIN32_NT_PLATFORM_ID, 6, 1);
            }
            return osName;
        }

        /// <summary>
        /// Opens the named event log on the local machine (null server name), writes a backup to
        /// the given path, and always closes the handle in finally. A failed open or backup throws
        /// a Win32Exception built from the last Win32 error.
        /// </summary>
        public static void BackupEventLog(string logName, string backupFilePath)
        {
            var eventLogHandle = IntPtr.Zero;
            try
            {
                eventLogHandle = NativeMethods.OpenEventLog(null, logName);
                if (eventLogHandle == IntPtr.Zero || !NativeMethods.BackupEventLog(eventLogHandle, backupFilePath))
                {
                    throw new System.ComponentModel.Win32Exception();
                }
            }
            finally
            {
                // The handle stays IntPtr.Zero if the open failed, and closing is skipped in that
                // case.
                if (eventLogHandle != IntPtr.Zero)
                {
                    NativeMethods.CloseEventLog(eventLogHandle);
                }
            }
        }

        /// <summary>
        /// Gets a string array of the command-line arguments.
        /// </summary>
        /// <returns>
        /// If <paramref name="includeProgramName"/> is <see langword="true"/> then the first element is the program name i.e. 
        /// the name of the entry-point executable, otherwise this element will not be in the array.
        /// </returns>
        public static string[] GetCommandLineArgs(bool includeProgramName = false)
        {
            // Environment.GetCommandLineArgs puts the program name first. It is copied into a list
            // so that element can be removed.
            var args = new List<string>(Environment.GetCommandLineArgs());
            // The emptiness guard keeps RemoveAt(0) from throwing when the array has no elements.
            if (!includeProgramName && !CollectionsUtil.IsEmpty(args))
            {
                args.RemoveAt(0);
            }
            return args.ToArray();
        }

        /// <summary>
        /// Checks and tries to get the ValueOf argument name in command line.
        /// Assumes "ArgName=Value" format.
        /// </summary>
        public static bool TryGetCommandLineArgumentValue(string argumentName, out string argumentValue, string nameValueDelimiter = "=")
        {
            // Searches the current process arguments with the program name already removed.
            return TryGetCommandLineArgumentValue(GetCommandLineArgs(), argumentName, out argumentValue, nameValueDelimiter);
        }

        /// <summary>
        /// Checks and tries to get the ValueOf argument name in command line.
        /// Assumes "ArgName=Value" format.
        /// </summary>
        public static bool TryGetCommandLineArgumentValue(string[] args, string argumentName, out string argumentValue, string nameValueDelimiter = "=")
        {
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(argumentName, "argumentName");
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(nameValueDelimiter, "nameValueDelimiter");

            var argumentStart = argumentName + nameValueDelimiter;
            // This is a case-insensitive prefix match on name plus delimiter, the first match
            // wins, and null entries are skipped. With argumentName "mode", the argument
            // "Mode=fast" yields "fast", and "mode=" yields an empty value but still returns true.
            var foundArgument = Array.Find(args, s => s != null && s.StartsWith(argumentStart, StringComparison.InvariantCultureIgnoreCase));
            // No matching argument gives false and an empty string, never null.
            if (string.IsNullOrEmpty(foundArgument) || foundArgument.Length < argumentStart.Length)
            {
                argumentValue = string.Empty;
                return false;
            }

            argumentValue = foundArgument.Substring(argumentStart.Length);
            return true;
        }

        private static void onSystemEventsUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            // Only locale changes invalidate the cached culture; other preference categories leave
            // it in place.
            if (e.Category == UserPreferenceCategory.Locale)
            {
                lock (_syncObj)
                {
                    _systemCulture = null;
                }
            }
        }

        /// <summary>
        /// version holds the digits with spaces removed. Its first character is the major version
        /// and its second the minor, so "51" means 5.1. Null signals an unknown combination so the
        /// caller can fall back to the raw string.
        /// </summary>
        private static string getOsName(string platformId, string version)
        {
            switch (platformId)
            {
                case WIN32_S_PLATFORM_ID:
                    return WIN_32_S_DISPLAY_NAME;
                case WIN32_WINDOWS_PLATFORM_ID:
                    // At least two characters are needed to read both digits, otherwise null is
                    // returned.
                    if (String.IsNullOrEmpty(version) || version.Length < 2)
                    {
                        return null;
                    }
                    // Only major version 4 with minor 0, 1 or 9 is recognised for this platform.
                    switch (version[0])
                    {
                        case '4':
                            switch (version[1])
                            {
                                case '0':
                                    return WIN_95_DISPLAY_NAME;
                                case '1':
                                    return WIN_98_DISPLAY_NAME;
                                case '9':
                                    return WIN_ME_DISPLAY_NAME;
                            }
                            return null;
                    }
                    return null;
                case WIN32_NT_PLATFORM_ID:
                    if (String.IsNullOrEmpty(version) || version.Length < 2)
                    {
                        return null;
                    }
                    switch (version[0])
                    {
                        case '3':
                            // Minor '0' breaks out to the NT 3.0 result below, which is also where
                            // any other minor digit ends up, e.g. "37" gives Windows NT 3.0.
                            switch (version[1])
                            {
                                case '0':
                                    break;
                                case '1':
                                    return WIN_NT_31_DISPLAY_NAME;
                                case '5':
                                    return WIN_NT_35_DISPLAY_NAME;
                            }
                            return WIN_NT_30_DISPLAY_NAME;
                        case '4':
                            // Major version 4 on NT ignores the minor digit.
                            return WIN_NT_40_DISPLAY_NAME;
                        case '5':
                            switch (version[1])
                            {
                                case '0':
                                    return WIN_2000_DISPLAY_NAME;
                                case '1':
                                    return WIN_XP_DISPLAY_NAME;
                                case '2':
                                    return WIN_SERVER_2003_DISPLAY_NAME;
                            }
                            return null;
                        case '6':
                            switch (version[1])
                            {
                                case '0':
                                    return WIN_VISTA_DISPLAY_NAME;
                                case '1':
                                    return WIN_7_DISPLAY_NAME;
                            }
                            return null;
                    }
                    return null;
            }
            // Any platform id other than the three known ones yields null.
            return null;
        }
    }
}
