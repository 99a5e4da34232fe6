using System;
using System.Text;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Provides method to safely format an array of parameters.
    /// 
    /// For copious, imperformat tracing message it happens that trace 
    /// formatString does not match to array of parameters.
    /// This is confirmed when parameters are supplied from Exception.ToString.
    /// It is written in the documentation that we should never pass 
    /// Exception.ToString() because this is not reliable source.
    /// The only solution we have now is CGC2-2448.
    /// This class just contains temporary hotfix.
    /// </summary>
    public static class SafeFormatter
    {
        /// <summary>
        /// Returns a string using <see cref="string.Format"/> and arguments passed.
        /// It will try to catch exeptions and mask it with safe output.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The args.</param>
        /// <returns></returns>
        public static string SafeFormat(string format, params object[] args)
        {
            // Without args the format is returned as is, so escaped braces such as "{{" are not
            // unescaped, and a null format comes back as null.
            if (null == args || 0 == args.Length)
            {
                return format;
            }
            try
            {
                return string.Format(format, args);
            }
            catch (Exception e)
            {
                // The args go through the safe helpers so that a throwing ToString or Message
                // cannot raise a second exception out of this catch.
                return string.Format(
                    "Unable to format \"{0}\" with args: {1}, reason: {2}",
                    format, arrayToCsvString(args), safeMessage(e));
            }
        }

        private static string arrayToCsvString(params object[] args)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < args.Length; ++i)
            {
                if (0 != i)
                {
                    sb.Append(", ");
                }
                sb.Append(safeToString(args[i]));
            }
            // The "{{" and "}}" escapes wrap the list in literal braces, e.g. "{1, abc}".
            return string.Format("{{{0}}}", sb);
        }

        private static string safeToString(object obj)
        {
            try
            {
                // A null element throws here and is reported through the catch below.
                return obj.ToString();
            }
            catch (Exception e)
            {
                return "<error: " + safeMessage(e) + ">";
            }
        }

        private static string safeMessage(Exception e)
        {
            try
            {
                // Message is virtual and may itself throw.
                return e.Message;
            }
            catch
            {
                return "unknown exception message";
            }
        }
    }
}
