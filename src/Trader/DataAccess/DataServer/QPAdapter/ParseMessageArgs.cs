/*
 * Bundles what parsing a single message needs and yields. The packet header, message reader and
 * result list are fixed at construction, while message type, subtype and length start at zero and
 * are filled in later through internal setters. The list is stored by reference, so objects added
 * through ParsedObjectList go into the caller's own list.
 */
using System.Collections;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Messages;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter
{
    internal class ParseMessageArgs : IParseMessageArgs
    {
        private readonly IPacketHeader _packetHeader;
        private readonly IMessageReader _messageReader;
        /// <summary>
        /// The list is an untyped ArrayList, so entries come back as object and must be cast by
        /// whoever reads them.
        /// </summary>
        private readonly ArrayList _parsedObjectList;
        /// <summary>
        /// These three fields hold zero (the default) until a setter assigns them.
        /// </summary>
        private QUAREVIA2005MsgType _messageType;
        private int _msgSubType;
        private int _messageLength;

        public ParseMessageArgs(
            IPacketHeader packetHeader,
            IMessageReader messageReader,
            ArrayList parsedObjectList)
        {
            this._packetHeader = packetHeader;
            this._messageReader = messageReader;
            this._parsedObjectList = parsedObjectList;
        }

        public IPacketHeader PacketHeader
        {
            get
            {
                return this._packetHeader;
            }
        }

        public IMessageReader MessageReader
        {
            get
            {
                return this._messageReader;
            }
        }

        public ArrayList ParsedObjectList
        {
            get
            {
                return this._parsedObjectList;
            }
        }

        public QUAREVIA2005MsgType MessageType
        {
            get
            {
                return this._messageType;
            }

            // Only code in the same assembly can assign this; other callers can only read it.
            internal set
            {
                this._messageType = value;
            }
        }

        public int MsgSubType
        {
            get
            {
                return this._msgSubType;
            }

            internal set
            {
                this._msgSubType = value;
            }
        }

        public int MessageLength
        {
            get
            {
                return this._messageLength;
            }

            internal set
            {
                this._messageLength = value;
            }

        }
    }
}
