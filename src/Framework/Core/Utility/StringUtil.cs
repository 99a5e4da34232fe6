using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System.Security;
using System.Runtime.InteropServices;
using System.Globalization;

namespace QUAREVIA.Framework.Core.Utility
{
    public static class StringUtil
    {
        #region Fields
        /// <summary>
        /// This is public and writable. GetFadeSubstring uses its length both as the threshold and
        /// as the number of characters it cuts, so changing it changes every faded result.
        /// </summary>
        public static string FadeTerminator = "...";

        public const string NullStringCaption = "(null)";
        public const string EmptyStringCaption = "(empty)";
        /// <summary>
        /// ArgumentsToString quotes any argument that contains one of these characters.
        /// </summary>
        public static readonly char[] WhitespaceChars = {
                                                            '\u0009', // CHARACTER TABULATION
                                                            '\u000A', // LINE FEED (LF)
                                                            '\u000B', // LINE TABULATION
                                                            '\u000C', // FORM FEED (FF)
                                                            '\u000D', // CARRIAGE RETURN (CR)
                                                            '\u0020', // SPACE
                                                            '\u0085', // NEXT LINE (NEL)
                                                            '\u00A0', // NO-BREAK SPACE
                                                            '\u1680', // OGHAM SPACE MARK
                                                            '\u2000', // EN QUAD
                                                            '\u2001', // EM QUAD
                                                            '\u2002', // EN SPACE
                                                            '\u2003', // EM SPACE
                                                            '\u2004', // THREE-PER-EM SPACE
                                                            '\u2005', // FOUR-PER-EM SPACE
                                                            '\u2006', // SIX-PER-EM SPACE
                                                            '\u2007', // FIGURE SPACE
                                                            '\u2008', //PUNCTUATION SPACE
                                                            '\u2009', // THIN SPACE
                                                            '\u200A', // HAIR SPACE
                                                            '\u200B', // ZERO WIDTH SPACE
                                                            '\u2028', // LINE SEPARATOR
                                                            '\u2029', // PARAGRAPH SEPARATOR
                                                            '\u3000', // IDEOGRAPHIC SPACE
                                                            '\uFEFF', // ZERO WIDTH NO-BREAK SPACE
                                                        };
        #endregion Fields

        /// <summary>
        /// Retrieves substring from the given string safely returning part of the string that really exists if the
        /// substring to extract is shorter than the given length.
        /// </summary>
        public static string SafeSubstring(string source, int index, int length)
        {
            index = index < 0 ? 0 : index; // index shall be not negative

            // Every bound is clamped, so this never throws for a non-null source. With "abc",
            // index 5 gives "", index 1 with length 10 gives "bc", and a negative length gives "".
            return source == null ? null : source.Substring(Math.Min(index, source.Length), Math.Max(0, Math.Min(length, source.Length - Math.Min(index, source.Length))));
        }

        /// <summary>
        /// Decodes string of hexadecimal digits (without 0x prefix) to the byte array.
        /// Example: "FFFF0001" will be coded to the array {0xFF, 0xFF, 0x00, 0x01}
        /// </summary>
        public static byte[] HexStringToByteArray(string hex)
        {
            // Each byte takes two digits. Null input throws, and an odd length makes the final
            // Substring(i, 2) run past the end and throw. Non-hex digits make Convert.ToByte
            // throw.
            int hexLen = hex.Length;
            byte[] bytes = new byte[hexLen / 2];

            for (int i = 0; i < hexLen; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }

            return bytes;
        }

        /// <summary>
        ///  Returns the string representation of the specified object. 
        ///  For collection's instances special formatting will be used. 
        ///  For null object will be returned string "(null)", 
        ///  For empty string object will be returned string "(empty)".
        /// </summary>   
        public static string ToDisplayString(object obj)
        {
            if (obj == null)
            {
                return NullStringCaption;
            }

            // This test must come before the IEnumerable test, which any string also matches.
            if (obj is string && String.IsNullOrEmpty((string)obj))
            {
                return EmptyStringCaption;
            }

            if (obj is IEnumerable)
            {
                return DumpToStringUtil.DumpItems((IEnumerable)obj);
            }

            return String.Format("{0}", obj);
        }

        /// <summary>
        /// Quotes a string.
        /// </summary>
        public static string Quote(string s)
        {
            // A null s yields "\"\"" because String.Format writes null as empty.
            return String.Format("\"{0}\"", s);
        }

        /// <summary>
        /// Converts the given string to secure string.
        /// </summary>
        public static SecureString GetSecureString(string aString)
        {
            // The caller owns the returned SecureString and should dispose it.
            QUAREVIAUtils.VerifyArgumentNotNull(aString, "aString");

            SecureString result = new SecureString();
            foreach (char c in aString)
            {
                result.AppendChar(c);
            }
            return result;
        }

        /// <summary>
        /// Converts the given secureString into simple string.
        /// </summary>
        public static string GetStringFromSecureString(SecureString secureString)
        {
            // Note: SecureString class is richer by additional features, than just securing password
            // characters. We only use it for providing passwords/account IDs/etc to CG API properties.

            if (secureString == null)
            {
                return null;
            }

            IntPtr ptr = IntPtr.Zero;
            try
            {
                // The unmanaged copy is zeroed and freed in the finally even if conversion throws.
                // The returned managed string still holds the plain text.
                ptr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringAuto(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        /// <summary>
        /// Retrieves substring of the specified string that has exactly the specified length.
        ///  - if (source.Length == length), returns source
        ///  - if (source.Length < length), returns source
        ///  - if (source.Length > length), returns source.SubString(0, length) but the last 
        ///    3 characters are replaced in this case by "...".
        /// </summary>
        public static string GetFadeSubstring(string value, int targetLength)
        {
            // Null and empty values return before the range check, so a negative targetLength is
            // only rejected for non-empty values.
            if (String.IsNullOrEmpty(value))
            {
                return value;
            }

            if (targetLength < 0)
            {
                throw new ArgumentOutOfRangeException("targetLength");
            }

            if (value.Length <= targetLength)
            {
                return value;
            }

            // The terminator is used only when targetLength exceeds its length. "abcdefgh" at 6
            // gives "abc...", but at 3 gives plain "abc".
            if (value.Length > FadeTerminator.Length && targetLength > FadeTerminator.Length)
            {
                return String.Format("{0}{1}", value.Substring(0, targetLength - FadeTerminator.Length), FadeTerminator);
            }

            return value.Substring(0, targetLength);
        }

        /// <summary>
        /// Checks if the value of the given string looks like guid.
        /// </summary>
        public static bool IsGuid(string s)
        {
            Int32 l0;
            Int16 c1;
            Int16 c2;
            Int16 c3;
            UInt64 l4;


            // The 8-4-4-4-12 layout is checked first so that the Substring calls below stay in
            // range.
            if (s == null || s.Length != 36 ||
                s[8] != '-' ||
                s[13] != '-' ||
                s[18] != '-' ||
                s[23] != '-')
            {
                return false;
            }

            // No field can fail on range. Four hex digits always fit Int16 because HexNumber reads
            // "FFFF" as -1, and the same holds for 8 and 12 digits. The parsed values are
            // discarded.
            if (Int32.TryParse(s.Substring(0, 8), NumberStyles.HexNumber, null, out l0) == false ||
                Int16.TryParse(s.Substring(9, 4), NumberStyles.HexNumber, null, out c1) == false ||
                Int16.TryParse(s.Substring(14, 4), NumberStyles.HexNumber, null, out c2) == false ||
                Int16.TryParse(s.Substring(19, 4), NumberStyles.HexNumber, null, out c3) == false ||
                UInt64.TryParse(s.Substring(24, 12), NumberStyles.HexNumber, null, out l4) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces "\n" with Environment.NewLine.
        /// </summary>
        public static string FixNewLineCharacters(string input)
        {
            // The lookbehind leaves an existing "\r\n" alone, so "a\nb\r\nc" changes only the
            // first break.
            return string.IsNullOrEmpty(input) ? input : Regex.Replace(input, @"(?<!\r)\n", Environment.NewLine);
        }

        /// <summary>
        /// Splits this instance of the compare with lines' separator characters and removes duplicates if needed. 
        /// </summary>
        public static string[] SplitAndTrimLines(string s)
        {
            return SplitAndTrimLines(s, true);
        }

        /// <summary>
        /// Splits this instance of the compare with lines' separator characters and removes duplicates if needed. 
        /// </summary>
        public static string[] SplitAndTrimLines(string s, bool removeDuplicates)
        {
            // A lone "\r" is not a separator, though Trim removes a "\r" left at the end of a
            // line. Duplicates here are compared ignoring case.
            return SplitAndTrim(s, new[] { "\n", "\r\n" }, true, removeDuplicates);
        }

        /// <summary>
        /// Splits this instance of the compare
        /// </summary>
        public static string[] SplitAndTrim(string s, string[] separators, bool ignoreCase)
        {
            return SplitAndTrim(s, separators, ignoreCase, true);
        }

        /// <summary>
        /// Splits this instance of the compare and removes duplicates if needed.
        /// </summary>
        public static string[] SplitAndTrim(string s, string[] separators, bool ignoreCase, bool removeDuplicates)
        {
            StringComparer comparer = ignoreCase ? StringComparer.InvariantCultureIgnoreCase : StringComparer.InvariantCulture;

            List<string> result = new List<string>();
            // Appending "" turns a null s into "", so null yields an empty array.
            string[] lines = (s + "").Split(separators, StringSplitOptions.RemoveEmptyEntries);

            foreach (string str in lines)
            {
                string trimmedLine = str.Trim();
                // Lines that trim to empty are dropped. With removeDuplicates, the first spelling
                // of a line is kept. The linear FindIndex makes this quadratic in the number of
                // lines.
                if (!string.IsNullOrEmpty(trimmedLine) && (!removeDuplicates || result.FindIndex(s1 => comparer.Compare(s1, trimmedLine) == 0) < 0))
                {
                    result.Add(trimmedLine);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Removes double-quotes from the given string if it is wrapped into 
        /// double quotes (e.g. typical filename of file under Windows).
        /// </summary>
        public static string StripQuotes(string filename)
        {
            // Trim removes every leading and trailing quote, not one pair. "\"\"a\"" becomes "a",
            // and a single unbalanced quote is removed too.
            return filename == null ? null : filename.Trim('"');
        }

        /// <summary>
        /// Converts the array of arguments back to command line as was supplied to application
        /// by operating system (NOTE: normalizes multiple consequent whitespaces just into single
        /// space character).
        /// </summary>
        public static string ArgumentsToString(string[] args)
        {
            if (args == null)
            {
                return null;
            }

            List<string> converted = new List<string>(args.Length);
            foreach (string s in args)
            {
                // Null and empty arguments are dropped entirely rather than kept as "".
                if (string.IsNullOrEmpty(s))
                {
                    continue;
                }

                string convertedArg;
                if (s.IndexOfAny(WhitespaceChars) != -1)
                {
                    // A trailing backslash is doubled so the closing quote is not read as escaped
                    // under the usual Windows command-line rule. C:\my dir\ becomes "C:\my dir\\".
                    convertedArg = Quote(s.EndsWith("\\") ? s + "\\" : s);
                }
                else
                {
                    convertedArg = s;
                }

                converted.Add(convertedArg);
            }

            return string.Join(" ", converted.ToArray());
        }

        /// <summary>
        /// Concatenates the string representation of the elements in the specified IList, using the specified separator between each element.
        /// </summary>
        public static string Join<T>(string separator, IList<T> collection)
        {
            // Unlike the List and params overloads, this one keeps null and empty items and writes
            // null as an empty string between separators. Array and List<T> arguments bind to
            // those overloads, not this one.
            if (CollectionsUtil.IsEmpty(collection))
            {
                return string.Empty;
            }

            var formattedText = new StringBuilder(string.Format("{0}", collection[0]));

            for (var i = 1; i < collection.Count; i++)
            {
                formattedText.Append(separator);
                formattedText.AppendFormat("{0}", collection[i]);
            }

            return formattedText.ToString();
        }

        /// <summary>
        /// Concatenates the string representation of the elements in the specified array, 
        /// using the specified separator between each element.
        /// </summary>
        public static string Join<T>(string separator, List<T> listItems)
        {
            // Null items, and items whose ToString is null or empty, are dropped along with their
            // separators. {"a", null, "", "b"} joined with "," gives "a,b".
            return listItems == null || listItems.Count == 0 ? string.Empty 
                : string.Join(separator, Array.FindAll(Array.ConvertAll(listItems.ToArray(), delegate(T item) { return item == null ? null : item.ToString(); }), delegate(string item) { return !string.IsNullOrEmpty(item); }));
        }

        /// <summary>
        /// Concatenates the string representation of the elements in the specified array, 
        /// using the specified separator between each element.
        /// </summary>
        public static string Join<T>(string separator, params T[] items)
        {
            return Join(separator, new List<T>(items));
        }

        /// <summary>
        /// Indicates whether any of strings has value: "(null)" or "(empty)"
        /// </summary>
        public static bool IsNullOrEmpty(string s)
        {
            // This is also true for the captions ToDisplayString produces, compared ordinally and
            // case-sensitively.
            return String.IsNullOrEmpty(s) || s.Equals(NullStringCaption) || s.Equals(EmptyStringCaption);
        }

        /// <summary>
        /// Removes all leading and trailing white-space characters from the 
        /// current System.String object.
        /// </summary>
        public static string Trim(string s)
        {
            return (s ?? string.Empty).Trim();
        }

        public static string CapitalizeFirstLetter(string s)
        {
            if (!String.IsNullOrEmpty(s))
            {
                // ToUpper uses the current culture, so the first letter can map differently per
                // locale.
                return s.Substring(0, 1).ToUpper() + s.Substring(1);
            }

            return s;
        }

        /// <summary>
        /// Returns a new string in which all occurrences of a specified string in the current instance 
        /// are replaced with another specified string.
        /// </summary>
        /// <param name="source">
        /// The string to processed. 
        /// </param>
        /// <param name="oldValue">
        /// The string to be replaced.
        /// </param>
        /// <param name="newValue">
        /// A string to replace all occurrences of <paramref name="oldValue"/>.
        /// </param>
        /// <param name="ignoreCase">
        /// Whether to ignore the case or not.
        /// </param>
        public static string Replace(string source, string oldValue, string newValue, Boolean ignoreCase)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(source, "source");
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(oldValue, "oldValue");

            RegexOptions options = ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None;
            // Only oldValue is escaped. newValue is still a replacement pattern, so "$1" or "$$"
            // in it are substituted.
            return Regex.Replace(source, Regex.Escape(oldValue), newValue, options);
        }

        /// <summary>
        /// Replaces all escape symbols and symbols that are required to encode according to <see cref="StringUtil.Unescape"/> algorithm.
        /// </summary>
        public static string Escape(string input, params char[] symbolsToEscape)
        {
            string result = input.Replace(@"\", @"\u" + ((ushort)'\\').ToString("X4"));
            if (symbolsToEscape != null)
            {
                foreach (char c in symbolsToEscape)
                {
                    result = result.Replace(c.ToString(), @"\u" + ((ushort)c).ToString("X4"));
                }
            }

            return result;
        }

        /// <summary>
        /// Unescapes all symbols by algorithm "\u" + hex 2-byte value.
        /// </summary>
        public static string Unescape(string escapedString)
        {
            return Regex.Replace(escapedString, @"\\u(?<Value>[a-zA-Z0-9]{4})",
            m =>
                    {
                        return ((char)int.Parse(m.Groups["Value"].Value, NumberStyles.HexNumber)).ToString();
                    });
        }

    }
}
