using System;
using System.Threading;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Utility class for "sanitizing" .NET Framework <see cref="System.Uri" /> instances in order to
    /// mitigate quirks and anomalies encountered in various Framework Uri operations.
    /// </summary>
    /// <threadsafety static="true" instance="true" />
    public static class UriUtil
    {

        /// <summary>
        /// This method is a wrapper around the native <see cref="System.Uri" /> constructor that takes
        /// an absolute URI and relative URI string as input and creates a new Uri instance from those
        /// individual inputs.
        /// </summary>
        /// <param name="absoluteUri">the absolute URI component.</param>
        /// <param name="relativeUri">the relative URI component.</param>
        /// <returns>A new <see cref="System.Uri" /> instance that combines the inputs.</returns>
        /// <exception cref="InvalidOperationException">If the <paramref name="absoluteUri" /> or the <paramref name="relativeUri" />
        /// parameter value cannot be combined for some reason.</exception>
        public static Uri Combine(String absoluteUri, String relativeUri)
        {
            try
            {
                return
                    new Uri(new Uri(EnsureAbsoluteUriEndWithSlash(absoluteUri)), relativeUri);
            }
            catch (Exception e)
            {
                // These are rethrown unwrapped rather than converted.
                if (e is ThreadAbortException || e is StackOverflowException || e is OutOfMemoryException)
                {
                    throw;
                }
                // Every other failure becomes InvalidOperationException with the original as inner
                // exception. This includes a null argument and UriFormatException.
                throw new InvalidOperationException(
                    String.Format("Failed to combine '{0}' and '{1}'.", absoluteUri, relativeUri), e);
            }
        }

        /// <summary>
        /// Ensures the given absolute URI ends with a slash. Does not parse the string.
        /// If the string ends with a slash, the original string is returned.
        /// </summary>
        /// <param name="absoluteUri">Absolute URI to process.</param>
        /// <returns>URI ending with a slash.</returns>
        public static String EnsureAbsoluteUriEndWithSlash(String absoluteUri)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(absoluteUri, "absoluteUri");

            return absoluteUri.EndsWith("/") ? absoluteUri : absoluteUri + "/";
        }
    }
}
