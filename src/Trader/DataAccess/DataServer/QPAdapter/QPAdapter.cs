using System;
using System.Collections;
using System.Collections.Generic;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Messages;
using FrameworkPayloadDataType = QUAREVIA.Framework.Domain.DataContract.Communication.PayloadDataType;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter
{
	/// <summary>
	/// The settings of one <see cref="QPAdapter"/>.
	/// </summary>
	public sealed class QPAdapterInstanceConfiguration
	{
		public QPAdapterInstanceConfiguration(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	/// <summary>
	/// Splits the packets of the data server into messages and hands each to the parser registered for its type
	/// (and sub type); the parsers add what they read to the parsed objects of the packet.
	/// A packet: the header message (<see cref="QUAREVIA2005MsgType.Header"/>, its body the packet time in milliseconds
	/// since 1970-01-01 UTC, eight bytes), then messages. A message: its type (one byte), the length of its body (two
	/// bytes, little-endian), the body; for the types parsed by sub type the sub type is the first byte of the body
	/// (the message length the parsers see is the length of the body, sub type included).
	/// SecBuf messages (<see cref="MessageConstants"/>.SECMSGTYPE, the data server's answers) and pings go whole
	/// to the injected packet parser.
	/// </summary>
	public sealed class QPAdapter : IQPAdapter, ISerializationFactory
	{
		private const int MESSAGE_HEAD_SIZE = 3;
		private const byte PING_MESSAGE_TYPE = 4;
		private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		private readonly object _syncRoot = new object();
		private readonly Dictionary<QUAREVIA2005MsgType, ParseMessageByType> _typeParsers = new Dictionary<QUAREVIA2005MsgType, ParseMessageByType>();
		private readonly Dictionary<QUAREVIA2005MsgType, Dictionary<QUAREVIA2005MsgSubType, ParseMessageBySubType>> _subTypeParsers =
			new Dictionary<QUAREVIA2005MsgType, Dictionary<QUAREVIA2005MsgSubType, ParseMessageBySubType>>();
		private readonly ILogger _logger;
		private ParseMessageByType _injectedPacketParser;

		public QPAdapter(QPAdapterInstanceConfiguration configuration, ILogger logger)
		{
			Configuration = configuration;
			_logger = logger;
		}

		public QPAdapterInstanceConfiguration Configuration { get; private set; }

		public FrameworkPayloadDataType PayloadDataType
		{
			get { return FrameworkPayloadDataType.LegacyPacket; }
		}

		public Type BaseObjectType
		{
			get { return typeof(object); }
		}

		public void RegisterParseMessage(QUAREVIA2005MsgType messageType, ParseMessageByType messageParser)
		{
			lock (_syncRoot)
			{
				// Registering a type again replaces its parser.
				_typeParsers[messageType] = messageParser;
			}
		}

		public void RegisterParseMessage(QUAREVIA2005MsgType messageType, QUAREVIA2005MsgSubType messageSubType, ParseMessageBySubType messageParser)
		{
			lock (_syncRoot)
			{
				Dictionary<QUAREVIA2005MsgSubType, ParseMessageBySubType> parsers;
				if (!_subTypeParsers.TryGetValue(messageType, out parsers))
				{
					parsers = new Dictionary<QUAREVIA2005MsgSubType, ParseMessageBySubType>(QUAREVIA2005MsgSubTypeComparer.Instance);
					_subTypeParsers.Add(messageType, parsers);
				}
				parsers[messageSubType] = messageParser;
			}
		}

		public void UnregisterParseMessage(object owner)
		{
			lock (_syncRoot)
			{
				// The keys are copied because removing entries during enumeration would throw.
				foreach (var type in new List<QUAREVIA2005MsgType>(_typeParsers.Keys))
				{
					// This matches the delegate's target object, so every parser bound to the
					// owner is removed.
					if (_typeParsers[type].Target == owner)
					{
						_typeParsers.Remove(type);
					}
				}
				foreach (var parsers in _subTypeParsers.Values)
				{
					foreach (var subType in new List<QUAREVIA2005MsgSubType>(parsers.Keys))
					{
						if (parsers[subType].Target == owner)
						{
							parsers.Remove(subType);
						}
					}
				}
			}
		}

		public void RegisterParseInjectedPacket(ParseMessageByType messageParser)
		{
			_injectedPacketParser = messageParser;
		}

		public void UnregisterParseInjectedPacket()
		{
			_injectedPacketParser = null;
		}

		public byte[] Serialize(byte serializationVersion, object message)
		{
			throw new NotSupportedException("The data server packets are only read.");
		}

		/// <summary>
		/// Parses a packet: returns what its messages hold (a <see cref="LinkedList{T}"/> of objects, in order).
		/// </summary>
		public object Deserialize(byte[] packet)
		{
			var parsedObjects = new ArrayList();
			var reader = new QUAREVIA2005MessageReader();
			reader.SetMessage(packet);
			// Each packet has one header, shared by all its messages; messages before the header
			// message see the default timestamp.
			var header = new PacketHeader();
			int offset = 0;
			// If fewer than three bytes are left, they cannot hold a message head and are ignored.
			while (offset + MESSAGE_HEAD_SIZE <= packet.Length)
			{
				var messageType = (QUAREVIA2005MsgType)packet[offset];
				// The length is little-endian: bytes 0x10, 0x02 give 0x0210 = 528.
				int length = packet[offset + 1] | packet[offset + 2] << 8;
				// A cut message ends the packet; objects already parsed are still returned.
				if (offset + MESSAGE_HEAD_SIZE + length > packet.Length)
				{
					_logger.Warn(string.Format("{0}: message {1} at {2} is cut ({3} bytes of {4}).", Configuration.Name, messageType, offset, packet.Length - offset - MESSAGE_HEAD_SIZE, length));
					break;
				}
				var args = new ParseMessageArgs(header, reader, parsedObjects) { MessageType = messageType, MessageLength = length };
				try
				{
					parseMessage(args, reader, header, offset, length);
				}
				catch (IndexOutOfRangeException ex)
				{
					_logger.Error(string.Format("{0}: message {1} at {2} could not be parsed.", Configuration.Name, messageType, offset), ex);
				}
				// The offset advances by the declared length, whatever the parser read, so one bad
				// message does not shift the next.
				offset += MESSAGE_HEAD_SIZE + length;
			}
			var result = new LinkedList<object>();
			foreach (object parsedObject in parsedObjects)
			{
				result.AddLast(parsedObject);
			}
			return result;
		}

		private void parseMessage(ParseMessageArgs args, QUAREVIA2005MessageReader reader, PacketHeader header, int offset, int length)
		{
			byte[] packet = reader.InitialPacket;
			if (args.MessageType == QUAREVIA2005MsgType.Header)
			{
				// BitConverter reads in the machine's byte order.
				header.Timestamp = UNIX_EPOCH.AddMilliseconds(BitConverter.ToInt64(packet, offset + MESSAGE_HEAD_SIZE));
				return;
			}
			if ((byte)args.MessageType == Protocol.MessageConstants.SECMSGTYPE || (byte)args.MessageType == PING_MESSAGE_TYPE)
			{
				// The parser is copied once, so a concurrent unregister cannot null it between the
				// check and the call.
				ParseMessageByType injectedPacketParser = _injectedPacketParser;
				if (injectedPacketParser != null)
				{
					// This parser sees the whole message, head included; all other parsers start
					// at the body.
					reader.SetMessageOffset(offset);
					reader.AssignEndOfCurrentMessageOffset(MESSAGE_HEAD_SIZE + length);
					injectedPacketParser(args);
				}
				return;
			}
			reader.SetMessageOffset(offset + MESSAGE_HEAD_SIZE);
			reader.AssignEndOfCurrentMessageOffset(length);
			ParseMessageByType typeParser;
			Dictionary<QUAREVIA2005MsgSubType, ParseMessageBySubType> subTypeParsers;
			ParseMessageBySubType subTypeParser = null;
			// Registrations may change from other threads; the parser itself runs outside the
			// lock.
			lock (_syncRoot)
			{
				_typeParsers.TryGetValue(args.MessageType, out typeParser);
				// A type parser wins over sub type parsers, and a sub type lookup needs at least
				// one body byte.
				if (typeParser == null && length > 0 && _subTypeParsers.TryGetValue(args.MessageType, out subTypeParsers))
				{
					subTypeParsers.TryGetValue((QUAREVIA2005MsgSubType)packet[offset + MESSAGE_HEAD_SIZE], out subTypeParser);
				}
			}
			if (typeParser != null)
			{
				typeParser(args);
			}
			else if (subTypeParser != null)
			{
				// The sub type byte is consumed here, so the sub type parser starts after it.
				args.MsgSubType = reader.ReadByteField();
				subTypeParser(args);
			}
		}

		private sealed class PacketHeader : IPacketHeader
		{
			public DateTime Timestamp { get; set; }
		}
	}
}
