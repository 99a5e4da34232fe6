namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Shared format constants; the ffffff specifier keeps six digits of fractional seconds.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Date and time with microseconds.
        /// </summary>
        public const string DateTimeFormatSpecMicrosec = "yyyy-MM-dd HH:mm:ss.ffffff";
    }
}
