using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Provides a simple class for interoperability with Windows INI files.
    /// </summary>
    public class IniFile
    {
        /// <summary>
        /// A <see langword="char"/> array of marker characters used to indicate the begining of a value.
        /// </summary>
        public static readonly char[] DefaultValueMarkers = { DefaultValueMarker };

        private const string Kernel32_DLL_NAME = "kernel32.dll";
        /// <summary>
        /// Counted in characters. GetPrivateProfileString truncates longer values to fit the
        /// buffer.
        /// </summary>
        private const int DefaultMaxReturnValueLength = 255;
        private delegate int GetDataToCharBufferDelegate(char[] retVal, int size, string filePath);

        /// <summary>
        /// A <see langword="char"/> marker for value in an INI file. By default value in INI file must start with the value marker followed
        /// directly by the value itself. Such approach is used for backward compatibility with already existing ini files.
        /// </summary>
        public const char DefaultValueMarker = ':';

        private readonly string _iniFilePath;

        [DllImport(Kernel32_DLL_NAME, CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport(Kernel32_DLL_NAME, CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport(Kernel32_DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern int GetPrivateProfileSectionNames(char[] retVal, int size, string filePath);

        [DllImport(Kernel32_DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern int GetPrivateProfileSection(string section, char[] retVal, int size, string filePath);

        /// <summary>
        /// Initializes a new instance of the <see cref="IniFile"/> class with the specified INI file path.
        /// </summary>
        /// <param name="iniFilePath">The path to the INI file.</param>
        public IniFile(string iniFilePath)
            : this(iniFilePath, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IniFile"/> class with the specified INI file path.
        /// </summary>
        /// <param name="iniFilePath">The path to the INI file.</param>
        /// <param name="createFile">If <see langword="true"/> then the INI file will be created automatically if it does not exist.</param>
        public IniFile(string iniFilePath, bool createFile)
        {
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(iniFilePath, "iniFilePath");
            if (createFile)
            {
                if (!File.Exists(iniFilePath))
                {
                    // The empty file is created and its stream disposed at once, so the file is
                    // not held open.
                    using (File.Create(iniFilePath))
                    {
                    }
                }
            }
            // Throws when the file is missing, whether or not createFile was set.
            QUAREVIAUtils.Verify(new FileInfo(iniFilePath).Exists, "file '{0}' does not exist", iniFilePath);
            _iniFilePath = iniFilePath;
        }

        public string FullName
        {
            get { return _iniFilePath; }
        }

        /// <summary>
        /// Writes a string value to the <see cref="IniFile"/> instance.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <param name="keyName">Key name.</param>
        /// <param name="value">A value to write.</param>
        public void WriteValue(string sectionName, string keyName, string value)
        {
            // In the Win32 call, a null keyName deletes the whole section and a null value deletes
            // the key.
            WritePrivateProfileString(sectionName, keyName, value, _iniFilePath);
        }

        /// <summary>
        /// Reads a string value from the <see cref="IniFile"/> instance.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <param name="keyName">Key name.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <param name="options"> <see cref="IniFileOptions"/> value.</param>
        /// <param name="maxReturnValueLength">Maximum returned string length.</param>
        /// <returns>A <see langword="string"/> value from the instance of <see cref="IniFile"/>.
        /// If the specified key is not found then the specified default value will be returned.</returns>
        public string ReadValue(string sectionName, string keyName, string defaultValue = "", IniFileOptions options = IniFileOptions.None, int maxReturnValueLength = DefaultMaxReturnValueLength)
        {
            var rawValue = new StringBuilder(maxReturnValueLength);
            // When the key is absent the API copies defaultValue into the buffer, so absence shows
            // as valueString equal to defaultValue.
            GetPrivateProfileString(sectionName, keyName, defaultValue, rawValue, maxReturnValueLength, _iniFilePath);
            var valueString = rawValue.ToString();
            // A value that differs from the default and lacks the leading ':' was set by hand and
            // is returned as read.
            if (valueString != defaultValue && !valueString.StartsWith(DefaultValueMarker.ToString()))
            {
                return valueString.TrimStart(DefaultValueMarkers);
            }
            else
            {
                // for backward compatibility with existing INI files
                var defaultToWrite = DefaultValueMarker + defaultValue;
                // Reached when the key is missing, equals the default, or holds a ':'-marked
                // default written earlier. For example, with "Timeout=:30" and a code default of
                // "60", this option rewrites the entry to ":60" and returns "60", while without
                // the option "30" is returned. A hand-written value equal to the default, such as
                // "no", is also rewritten to ":no".
                if (EnumUtil.Contains(options, IniFileOptions.UpdateOrCreateDefaultsInFile) && valueString != defaultToWrite)
                {
                    try
                    {
                        WriteValue(sectionName, keyName, defaultToWrite);
                    }
                    catch (Exception ex)
                    {
                        // A failed write is only logged, and the caller still gets defaultValue.
                        Log.Warn(ex, "Failed to write default value '{0}' to INI file. File path: {1}. Key: {2}.{3}.",
                        defaultValue, _iniFilePath, sectionName, keyName);
                    }
                    return defaultValue;
                }
                return valueString.TrimStart(DefaultValueMarkers);
            }
        }

        /// <summary>
        /// Reads a bool value from the <see cref="IniFile"/> instance.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <param name="keyName">Key name.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <param name="options"> <see cref="IniFileOptions"/> value.</param>
        /// <returns>A <see langword="bool"/> value from the instance of <see cref="IniFile"/>.
        /// If the specified key is not found then the specified default value will be returned.</returns>
        public bool ReadBoolValue(string sectionName, string keyName, bool defaultValue, IniFileOptions options = IniFileOptions.None)
        {
            // The default is passed as "yes" or "no" so that a written default (":yes" or ":no")
            // parses back through StringToBoolean.
            var valueString = ReadValue(sectionName, keyName, defaultValue ? "yes" : "no", options);
            return StringToBoolean(valueString, defaultValue);
        }

        /// <summary>
        /// Gets int value from the ini file with specified key from specified section.
        /// If there is no such value or value cannot be converted to int the default value is
        /// returned.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <param name="keyName">Key name.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>An int value.</returns>
        public int ReadIntValue(string sectionName, string keyName, int defaultValue, IniFileOptions options = IniFileOptions.None)
        {
            var valueString = ReadValue(sectionName, keyName, defaultValue.ToString(), options);
            int value;
            // Text that does not parse as an int, including an empty value, yields defaultValue.
            if (!int.TryParse(valueString, out value))
            {
                return defaultValue;
            }
            return value;
        }

        /// <summary>
        /// Gets all section names for ini file.
        /// </summary>
        /// <returns>All section names, no info about keys withing section.</returns>
        public string[] GetSections()
        {
            return getStringArrayData(GetPrivateProfileSectionNames);
        }

        /// <summary>
        /// Gets all key names and values within specified section.
        /// </summary>
        /// <param name="section">Section name</param>
        /// <returns>All key names and values within specified section.</returns>
        public IDictionary<string, string> GetKeysAndValues(string section)
        {
            var rawData = getStringArrayData((retVal, size, filePath) => GetPrivateProfileSection(section, retVal, size, filePath));
            var result = new Dictionary<string, string>(rawData.Length, StringComparer.InvariantCultureIgnoreCase);
            foreach (var rawString in rawData)
            {
                // The lazy key stops at the first '=', so "a=b=c" gives key "a" and value "b=c". A
                // line without '=' does not match.
                var match = Regex.Match(rawString, @"(?<key>.+?)=(?<value>.*)");
                if(match.Success)
                {
                    var key = match.Groups["key"].Value;
                    // Keys compare case-insensitively and the first entry wins. Later duplicates
                    // are only logged.
                    if (result.ContainsKey(key))
                    {
                        Log.Debug(@"Duplicate entry '{0}' in INI file '{1}' in section '{2}'.", key, _iniFilePath, section);
                    }
                    else
                    {
                        var value = match.Groups["value"].Value;
                        result.Add(key, value);
                    }
                }
                else
                {
                    Log.Debug(@"Incorrect INI file entry: '{0}'.", rawString);
                }
            }
            return result;
        }

        public static bool StringToBoolean(string value, bool defaultValue)
        {
            // Matching ignores case. Null is treated as an empty string and, like any unlisted
            // text, gives defaultValue.
            switch ((value ?? "").ToLowerInvariant())
            {
                case "yes":
                case "1":
                case "true":
                    return true;
                case "no":
                case "0":
                case "false":
                    return false;
            }
            return defaultValue;
        }

        private string[] getStringArrayData(GetDataToCharBufferDelegate getDataDelegate)
        {
            // Starts at 1024 characters and doubles on each retry: 1024, 2048, 4096 and so on.
            var bufferSize = 1024;
            char[] data;
            int charsCopied;
            do
            {
                // 2 unicode chars - for empty string between double nul-terminated sequence.
                data = new char[bufferSize];
                charsCopied = getDataDelegate(data, data.Length, _iniFilePath);
                bufferSize *= 2;
            } while (charsCopied == data.Length - 2); // GetPrivateProfileSection returns (count of chars - 2) when not enough space
            // Only the first charsCopied characters are decoded, and the rest of the buffer is
            // ignored.
            return getNullTerminatedStrings(data, charsCopied);
        }

        /// <summary>
        /// The buffer holds nul-separated strings ending in a double nul, so "a\0b\0\0" yields
        /// ["a", "b"]. Empty entries are dropped, and a charsCopied of 0 gives an empty array.
        /// </summary>
        private static string[] getNullTerminatedStrings(char[] buffer, int charsCopied)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(buffer, "buffer");
            QUAREVIAUtils.VerifyArgument(charsCopied >= 0 && charsCopied <= buffer.Length, "charsCopied value is not valid.");
            var separator = new[] { (char)0 };
            return new string(buffer).Substring(0, charsCopied).Trim(separator).Split(separator, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
