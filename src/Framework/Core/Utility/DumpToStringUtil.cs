using System;
using System.Collections;
using System.Reflection;
using System.Text;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// ToString() helper class that may be used for debug output.
    /// </summary>
    public static class DumpToStringUtil
    {
        /// <summary>
        /// Dumps public members using reflection
        /// </summary>
        /// <param name="o">Object to dump</param>
        /// <returns>Dumped object</returns>
        public static string DumpPublicMembers(object o)
        {
            if (o == null)
                throw new ArgumentNullException("o");

            try
            {
                var builder = new StringBuilder();
                builder.Append(o.GetType().Name + ": ");
                foreach (var field in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    // Only public instance fields are listed, not properties. The output keeps a
                    // trailing ", ", for example "Point: X:1, Y:2, ".
                    builder.AppendFormat("{0}:{1}, ", field.Name, field.GetValue(o));
                }

                return builder.ToString();
            }
            catch (Exception e)
            {
                // Any failure while reading fields produces this message instead of throwing.
                return string.Format("Unable to dump members for {0} : {1}", o.GetType(), e.Message);
            }
        }

        public static string DumpDelegates(MulticastDelegate dlgt)
        {
            var builder = new StringBuilder();

            foreach (var @delegate in dlgt.GetInvocationList())
            {
                // The length check puts ";" only between entries. A static method has a null
                // Target, so its entry begins with ".".
                builder.AppendFormat("{0}{1}.{2}", builder.Length > 0 ? ";" : "",
                                     @delegate.Target, @delegate.Method);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Gets string representations of items in collection separated by ", "
        /// Example: string items = DumpToStringUtil.DumpItems(items);
        /// </summary>
        /// <param name="collection">Collection to dump</param>
        /// <returns>String representation.</returns>
        public static string DumpItems(IEnumerable collection)
        {
            return DumpItems(collection, "{0}", ", ");
        }

        /// <summary>
        /// Gets string representations of items in collection separated by "separator"
        /// Example: string items = DumpToStringUtil.DumpItems(items, "; ");
        /// </summary>
        /// <param name="collection">Collection to dump</param>
        /// <param name="separator">Separator</param>
        /// <returns>String representation.</returns>
        public static string DumpItems(IEnumerable collection, string separator)
        {
            return DumpItems(collection, "{0}", separator);
        }

        /// <summary>
        /// Gets string representations of items in collection separated by "separator"
        /// Example: string items = DumpToStringUtil.DumpItems(items, "{0:X}", "; ");
        /// </summary>
        /// <param name="collection">Collection to dump</param>
        /// <param name="format">Format of single item. For example, "{0:X}", or "0x{0:X}"</param>
        /// <param name="separator">Separator</param>
        /// <returns>String representation.</returns>
        public static string DumpItems(IEnumerable collection, string format, string separator)
        {
            var builder = new StringBuilder();

            foreach (var item in collection)
            {
                // The separator depends on the builder length, so if leading items format to empty
                // text, no separator precedes the next item.
                if (builder.Length > 0)
                    builder.Append(separator);
                // A null item formats as empty text.
                builder.AppendFormat(format, item);
            }

            return builder.ToString();
        }
    }
}
