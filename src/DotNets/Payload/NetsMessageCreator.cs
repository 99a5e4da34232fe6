using System;

namespace QUAREVIA.DotNets.Payload
{
    /// <summary>
    /// Creates the system messages a session sends to the NETS library.
    /// </summary>
    public static class NetsMessageCreator
    {
        /// <summary>
        /// What GET_CONN_INFO asks for.
        /// </summary>
        public enum ConnInfoMode
        {
            /// <summary>One CONN_INFO answer.</summary>
            Request = 0,
            /// <summary>A CONN_INFO answer now, then periodically and on every change of the connection.</summary>
            Subscribe = 1,
        }

        public static NetsMessage CreateGetConnInfoMessage(ConnInfoMode mode)
        {
            // The mode goes as a 4-byte int in machine byte order, so Subscribe on a little-endian
            // host is 01 00 00 00. The message has normal priority and no flags.
            return new NetsMessage(NetsMsgType.GET_CONN_INFO, BitConverter.GetBytes((int)mode));
        }
    }
}
