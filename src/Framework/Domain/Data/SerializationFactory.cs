using System;
using System.Collections.Generic;
using System.Reflection;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.DataContract.Communication;

namespace QUAREVIA.Framework.Domain.Data {
  /// <summary>
  /// ISerializationFactory implementation that assumes bytes are serialized using BitWriter
  /// </summary>
  /// <remarks>
  /// <para>Serialized Messages are distinguished by their MessageType (and MessageSubType,
  /// where applicable).  Each message class must be registered with the factory before it
  /// can be serialized or deserialized.</para>
  ///
  /// <note>
  /// Objects deriving from ISerializable that are registered with the serialization factory must
  /// provide a public constructor with the following signature:
  ///
  /// <code>NewObject(byte serializationVersion, IBitReader reader);</code>
  ///
  /// Where serializationVersion is the version number of the specific serialization schema, and
  /// reader is an IBitReader containing the bits of a serialized object.
  /// </note>
  /// </remarks>
  public class SerializationFactory : ISerializationFactory {
    /// <summary>
    /// Header: 6-bit message type, a subtype byte only for types registered with subtypes, then the
    /// version. Versions 0–2 take 2 bits; others write 3 in 2 bits and then the version in 8.
    /// Example: version 5 becomes 11 followed by 00000101.
    /// </summary>
    private const int MESSAGE_TYPE_WIDTH = 6;
    private const int VERSION_OLD_WIDTH = 2;
    private const int VERSION_NEW_WIDTH = 8;
    private const uint VERSION_OLD_DELIM_VALUE = 3;

    //message type id followed by transport version, then actual message
    private static IDictionary<MessageType, MessageRegistrationInfo> _registeredTypes
        = new Dictionary<MessageType, MessageRegistrationInfo>();

    /// <summary>
    /// Static, so registrations are shared by every factory instance and last until UnregisterAll.
    /// </summary>
    private static IDictionary<Type, ObjectTypeMap> _registeredTypesByObjectType
        = new Dictionary<Type, ObjectTypeMap>();

    /// <summary>
    /// Returns whether or not a particular MessageType is registered with the factory
    /// </summary>
    /// <param name="type">MessageType being checked for registration.</param>
    /// <returns>True if <paramref name="type"/> is registered.</returns>
    public static bool IsRegistered( MessageType type ) {
      return _registeredTypes.ContainsKey( type );
    }

    /// <summary>
    /// Returns whether or not a particular MessageType and MessageSubtype pairing is registered with the factory
    /// </summary>
    /// <param name="type">MessageType being checked for registration.</param>
    /// <param name="subtype">MessageSubtype being checked for registration.</param>
    /// <returns>True if the <paramref name="type"/> and <paramref name="subtype"/> pairing is registered.</returns>
    public static bool IsRegistered(MessageType type, byte subtype) {
      // ContainsSubtype returns false for types registered without subtypes.
      return _registeredTypes.ContainsKey(type) && _registeredTypes[type].ContainsSubtype(subtype);
    }

    /// <summary>
    /// Associates an ISerializable .NET message object with a message type.
    /// </summary>
    /// <param name="messageType">Which message type is being registered.</param>
    /// <param name="objectType">The C# object type that will contain the serialized message data.</param>
    public static void RegisterMessage( MessageType messageType, Type objectType ) {
      // DeserializeObject invokes this constructor through reflection, so a type without it cannot
      // be registered.
      ConstructorInfo objectTypeConstructor = objectType.GetConstructor(
          new Type[] { typeof( byte ), typeof( IBitReader ) }
      );
      QUAREVIAUtils.Verify(
          objectTypeConstructor != null,
          "Specified message {0} does not have a valid constructor (byte, IBitReader).",
          objectType
      );

      MessageRegistrationInfo regInfo;
      // Registering the same class again is a no-op; a different class throws. This also throws if
      // the type was registered with subtypes, since its single constructor is null.
      if( _registeredTypes.ContainsKey( messageType ) ) {
        regInfo = _registeredTypes[ messageType ];
        if( !objectTypeConstructor.Equals( regInfo.GetConstructor() ) ) {
          throw new InvalidOperationException(
              String.Format(
                  "Unable to register message {0} with type {1} that has already been registered with a different message type.",
                  objectType.Name,
                  messageType
              )
          );
        }
        return;
      }

      regInfo = new MessageRegistrationInfo( messageType, objectTypeConstructor );
      _registeredTypes.Add( messageType, regInfo );

      // Dictionary.Add throws if this class is already mapped to another message type.
      _registeredTypesByObjectType.Add( objectType, new ObjectTypeMap( messageType, 0 ) );
    }

    /// <summary>
    /// Associates an ISerializable .NET message object with a message type and subtype.
    /// </summary>
    /// <param name="messageType">Which MessageType is being registered.</param>
    /// <param name="subtype">Which MessageSubtype is being registered.</param>
    /// <param name="objectType">The C# object type that will contain the serialized message data.</param>
    public static void RegisterMessage( MessageType messageType, byte subtype, Type objectType ) {
      ConstructorInfo objectTypeConstructor = objectType.GetConstructor(
          new Type[] { typeof( byte ), typeof( IBitReader ) }
      );
      QUAREVIAUtils.Verify(
          objectTypeConstructor != null,
          "Specified message {0} does not have a valid constructor (byte, IBitReader).",
          objectType
      );

      // A type is either always subtyped or never; the two forms cannot be mixed.
      if( _registeredTypes.ContainsKey( messageType ) ) {
        MessageRegistrationInfo regInfo = _registeredTypes[ messageType ];

        if( !regInfo.HasSubtypes ) {
          throw new InvalidOperationException(
              String.Format(
                  "Unable to register message {0} with type {1} and subtype {2} that has already been registered without a subtype.",
                  objectType.Name,
                  messageType,
                  subtype
              )
          );
        }
        // Same class for the same subtype is a no-op; a different class throws.
        if( regInfo.ContainsSubtype( subtype ) ) {
          ConstructorInfo ctor = regInfo.GetConstructor( subtype );
          if( ctor != null && !objectTypeConstructor.Equals( ctor ) ) {
            throw new InvalidOperationException(
                String.Format(
                    "Unable to register message {0} with type {1} and subtype {2} that has already been registered with a different message type.",
                    objectType.Name,
                    messageType,
                    subtype
                )
            );
          }
          return;
        }
        regInfo.AddSubtype( subtype, objectTypeConstructor );
      }
      else {
        MessageRegistrationInfo regInfo = new MessageRegistrationInfo(
            messageType,
            subtype,
            objectTypeConstructor
        );
        _registeredTypes.Add( messageType, regInfo );
      }

      // The indexer overwrites, so a class registered under several subtypes serializes with the
      // last one registered.
      _registeredTypesByObjectType[ objectType ] = new ObjectTypeMap( messageType, subtype );
    }

    /// <summary>
    /// Unregisters all registered message types.
    /// </summary>
    public static void UnregisterAll() {
      _registeredTypes.Clear();
      _registeredTypesByObjectType.Clear();
    }

    public PayloadDataType PayloadDataType {
      get { return PayloadDataType.PackedBinary; }
    }

    public Type BaseObjectType {
      get { return typeof( ISerializable ); }
    }

    /// <summary>
    /// Looks up the exact runtime type, so subclasses of a registered class are not found.
    /// </summary>
    byte[] ISerializationFactory.Serialize( byte serializationVersion, object message ) {
      QUAREVIAUtils.Verify(
          _registeredTypesByObjectType.ContainsKey( message.GetType() ),
          "The SerializationFactory cannot serialize {0} messages, as there is no ObjectInfo registered for that type",
          message.GetType()
      );

      ObjectTypeMap info = _registeredTypesByObjectType[ message.GetType() ];
      ISerializable isMessage = (ISerializable)message;

      IBitWriter bitWriter = serializeObject(serializationVersion, info.MessageType, info.Subtype, isMessage);
      return bitWriter.Bytes;
    }

    object ISerializationFactory.Deserialize( byte[] byteArray ) {
      return DeserializeObject( new BitReader( byteArray ) ).SerializationData;
    }

    /// <summary>
    /// Convenience method to create an instance of <c>ISerializationObject</c> that wraps an instance of a serializable structure.
    /// </summary>
    /// <typeparam name="T"> Type of the serializable structure</typeparam>
    /// <returns>A new ISerializationObject whose contained T is a newly constructed T with default values set.</returns>
    /// <remarks>MessageType and Subtype, if applicable, of the ISerializationObject is automatically set.</remarks>
    public static ISerializationObject NewSerializationObject<T>() where T : ISerializable, new() {
      QUAREVIAUtils.Verify(
          _registeredTypesByObjectType.ContainsKey( typeof( T ) ),
          "SerializationFactory does not have an ObjectType registered for {0}.",
          typeof( T )
      );

      ObjectTypeMap typeMap = _registeredTypesByObjectType[ typeof( T ) ];

      // Subtype is 0 for types without subtypes; serializeObject does not write it then.
      return new SerializationObject( typeMap.MessageType, typeMap.Subtype, new T() );
    }

    /// <summary>
    /// Convenience method to create an instance of <c>ISerializationObject</c> that wraps an instance of a serializable structure.
    /// </summary>
    /// <typeparam name="T"> Type of the serializable structure</typeparam>
    /// <param name="serializationData">The instance of a serializable structure to be wrapped in an ISerializationObject</param>
    /// <returns>An ISerializationObject containing the specified serializationData</returns>
    /// <remarks>MessageType and Subtype, if applicable, of the ISerializationObject is automatically set.</remarks>
    public static ISerializationObject NewSerializationObject<T>( T serializationData ) where T : ISerializable {
      QUAREVIAUtils.Verify(
          _registeredTypesByObjectType.ContainsKey( serializationData.GetType() ),
          "SerializationFactory does not have an ObjectType registered for {0}.",
          serializationData.GetType()
      );

      ObjectTypeMap typeMap = _registeredTypesByObjectType[ serializationData.GetType() ];

      return new SerializationObject( typeMap.MessageType, typeMap.Subtype, serializationData );
    }

    /// <summary>
    /// Serializes the given object into a stream of bytes
    /// </summary>
    /// <param name="serializationVersion">The version of the serialization.</param>
    /// <param name="serializationObject">The object whose data is to be serialized.</param>
    /// <returns>A stream of bytes that represent the given object.</returns>
    public static IBitWriter SerializeObject( byte serializationVersion, ISerializationObject serializationObject ) {
      return serializeObject( serializationVersion, serializationObject.MessageType, serializationObject.MessageSubtype, serializationObject.SerializationData );
    }

    /// <summary>
    /// The type is written in 6 bits, so only values below 64 fit the field.
    /// </summary>
    private static IBitWriter serializeObject(byte serializationVersion, MessageType messageType, byte messageSubtype, ISerializable message) {
      IBitWriter writer = new BitWriter();
      writer.WriteUInt((byte)messageType, MESSAGE_TYPE_WIDTH);
      QUAREVIAUtils.Verify(
          _registeredTypes.ContainsKey(messageType),
          "The SerializationFactory cannot serialize {0} messages, as there is no MessageRegistrationInfo registered for that type",
          messageType
      );

      // Must match DeserializeObject, which reads the subtype byte only for subtyped
      // registrations.
      if (_registeredTypes[messageType].HasSubtypes)
        writer.WriteByte(messageSubtype);

      writeSerializationVersion(writer, serializationVersion);
      writer.WriteByteArray(message.Serialize(serializationVersion).Bytes);
      return writer;
    }

    private static void writeSerializationVersion(IBitWriter messageWriter, byte serializationVersion) {
      if (isOldSerializationVersion(serializationVersion))
        messageWriter.WriteUInt(serializationVersion, VERSION_OLD_WIDTH);
      else {
        messageWriter.WriteUInt(VERSION_OLD_DELIM_VALUE, VERSION_OLD_WIDTH);
        messageWriter.WriteUInt(serializationVersion, VERSION_NEW_WIDTH);
      }
    }

    /// <summary>
    /// Values 0, 1 and 2 fit the 2-bit field; 3 is reserved as the escape to the 8-bit form.
    /// </summary>
    private static bool isOldSerializationVersion(byte serializationVersion) {
      return serializationVersion < VERSION_OLD_DELIM_VALUE;
    }

    /// <summary>
    /// Deserializes the given bit stream into a new ISerializationObject.
    /// </summary>
    ///  <param name="reader">A BitReader containing bits of a serialized object to deserialize.</param>
    /// <returns>An object containing the deserialized message</returns>
    public static ISerializationObject DeserializeObject( IBitReader reader ) {
      QUAREVIAUtils.VerifyArgumentNotNull( reader,  "BitReader messageReader" );

      MessageType messageType = (MessageType)(byte)reader.ReadUInt( MESSAGE_TYPE_WIDTH );
      QUAREVIAUtils.Verify(
          _registeredTypes.ContainsKey( messageType ),
          "SerializationFactory cannot deserialize an object of {0}, that MessageType is not registered",
          messageType
      );

      MessageRegistrationInfo regInfo = _registeredTypes[ messageType ];

      byte subtype = 0;
      ConstructorInfo ctor;
      // The subtype is read only for types registered with subtypes, mirroring serializeObject.
      if( regInfo.HasSubtypes ) {
        subtype = reader.ReadByte();
        QUAREVIAUtils.Verify(
            regInfo.ContainsSubtype( subtype ),
            "Unregistered message type/subtype for factory: {0}/{1}.",
            messageType,
            subtype
        );
        ctor = regInfo.GetConstructor( subtype );
      }
      else {
        ctor = regInfo.GetConstructor();
      }

      // The version sits between the header and the body; the constructor then reads the body from
      // the same reader.
      byte serializationVersion = readSerializationVersion(reader);

      ISerializable serializationObject;
      // ConstructorInfo.Invoke wraps exceptions thrown by the constructor in
      // TargetInvocationException; that wrapper is what gets logged and rethrown.
      try {
        serializationObject = (ISerializable)ctor.Invoke( new object[] { serializationVersion, reader } );
      }
      catch( Exception ex ) {
        Log.Error( ex, "Error occurred during deserializing message type {0}", messageType );
        throw;
      }

      return new SerializationObject( messageType, subtype, serializationObject );
    }

    private static byte readSerializationVersion(IBitReader messageReader) {
      // Example: bits 01 give version 1; bits 11 followed by 00000111 give version 7.
      byte serializationVersion = (byte)messageReader.ReadUInt(VERSION_OLD_WIDTH);
      if (!isOldSerializationVersion(serializationVersion))
        serializationVersion = (byte)messageReader.ReadUInt(VERSION_NEW_WIDTH);
      return serializationVersion;
    }

    /// <summary>
    /// Width of the short form only; escaped versions take 10 bits.
    /// </summary>
    public static int SerializationVersionWidth {
      get { return VERSION_OLD_WIDTH; }
    }

    #region Optional fields

    public delegate bool OptionalFieldHandler( uint fieldId, IBitReader fieldReader );

    /// <summary>
    /// Extracts optional tagged fields from the <paramref name="fieldReader"/> and calls the corresponding
    /// delegate handlers to process these fields.
    /// </summary>
    /// <param name="fieldHandler">Delegate registered to handle particular type of field.</param>
    /// <param name="fieldIdBits">Number of bits written to identify field.</param>
    /// <param name="fieldReader">
    /// Bitfield containing the list of optional fields. Each optional field is preceded
    /// by an id number written using <paramref name="fieldIdBits"/> bits.
    /// </param>
    public static void HandleOptionalFields(OptionalFieldHandler fieldHandler,
                                            byte fieldIdBits,
                                            IBitReader fieldReader) {

      bool continueProcessing = true;
      // Needs more bits than an id to continue. With fieldIdBits 4 and 4 bits left, it stops. A
      // handler returning false also stops it, and each handler must consume its own field's bits.
      while (fieldReader.AvailableBits > fieldIdBits && continueProcessing) {
        uint id = fieldReader.ReadUInt(fieldIdBits);
        continueProcessing = fieldHandler(id, fieldReader);
      }
    }

    #endregion

    public override string ToString() {
      return new ToStringUtility( typeof( SerializationFactory ) )
          .Append( "PayloadDataType", PayloadDataType )
          .Append( "BaseObjectType", BaseObjectType )
          .ToString();
    }

    #region RegistrationInfo
    private struct ObjectTypeMap {
      public readonly MessageType MessageType;
      public readonly byte Subtype;

      public ObjectTypeMap( MessageType messageType, byte subtype ) {
        MessageType = messageType;
        Subtype = subtype;
      }
    }

    /// <summary>
    /// Holds either one constructor or a subtype map, fixed at construction and never both.
    /// </summary>
    private class MessageRegistrationInfo {
      public readonly MessageType MessageType;
      public readonly bool HasSubtypes;
      //if supports subtypes, otherwise
      private readonly Dictionary<byte, ConstructorInfo> _messageConstructors;
      private readonly ConstructorInfo _messageConstructor;

      public MessageRegistrationInfo( MessageType type, byte subtype, ConstructorInfo constructor ) {
        MessageType = type;
        HasSubtypes = true;
        _messageConstructors = new Dictionary<byte, ConstructorInfo>();
        _messageConstructors.Add( subtype, constructor );
        _messageConstructor = null;
      }

      public MessageRegistrationInfo( MessageType type, ConstructorInfo constructor ) {
        MessageType = type;
        HasSubtypes = false;
        _messageConstructors = null;
        _messageConstructor = constructor;
      }

      /// <summary>
      /// Dictionary.Add throws on a subtype that is already present.
      /// </summary>
      public void AddSubtype( byte subtype, ConstructorInfo constructor ) {
        QUAREVIAUtils.Verify(
            HasSubtypes,
            "Unable to register a message type/subtype pair ({0}/{1}) for a type that has already been registered without subtypes.",
            MessageType, subtype
        );
        _messageConstructors.Add( subtype, constructor );
      }

      public bool ContainsSubtype( byte subtype ) {
        if( !HasSubtypes )
          return false;
        return _messageConstructors.ContainsKey( subtype );
      }

      public ConstructorInfo GetConstructor() {
        return _messageConstructor;
      }

      /// <summary>
      /// The indexer throws KeyNotFoundException for an unknown subtype, so callers check
      /// ContainsSubtype first.
      /// </summary>
      public ConstructorInfo GetConstructor( byte subtype ) {
        if( !HasSubtypes )
          return null;
        return _messageConstructors[ subtype ];
      }
    }
    #endregion
  }
}
