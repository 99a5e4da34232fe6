/*
 * Login message holding a dialect code and, optionally, a gateway trader id plus a major and minor
 * version. Serialize always writes all four values, the dialect as one byte and the rest as
 * var-byte integers. Deserialize also accepts a stream that ends after the dialect byte, and then
 * leaves the three optional values at their sentinel.
 */
using System;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using System.Xml.Serialization;
using QUAREVIA.Framework.Core.Utility;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    public sealed class LoginRequest : ISerializable
    {
        /// <summary>
        /// Int32.MinValue marks a trader id or version that was not supplied, and both constants
        /// share that value.
        /// </summary>
        public const int UNKNOWN_GATEWAYTRADERID = Int32.MinValue;
        public const int UNKNOWN_VERSION = Int32.MinValue;

        private byte _dialectCode;
        private int _gatewayTraderId = UNKNOWN_GATEWAYTRADERID;
        private int _majorVersion = UNKNOWN_VERSION;
        private int _minorVersion = UNKNOWN_VERSION;

        /// <summary>
        /// Only the dialect is known here, so the other three fields get the unknown sentinels.
        /// </summary>
        public LoginRequest(byte dialectCode) : this(dialectCode, UNKNOWN_GATEWAYTRADERID, UNKNOWN_VERSION, UNKNOWN_VERSION)
        {
        }

        public LoginRequest(byte dialectCode, int gatewayTraderId, int majorVersion, int minorVersion)
        {
            _dialectCode = dialectCode;
            _gatewayTraderId = gatewayTraderId;
            _majorVersion = majorVersion;
            _minorVersion = minorVersion;
        }

        /// <summary>
        /// This constructor does not chain to the others, so the field initializers supply the
        /// sentinels that Deserialize keeps when the optional part is absent.
        /// </summary>
        public LoginRequest(byte version, IBitReader protocolObjectReader)
        {
            Deserialize(version, protocolObjectReader);
        }

        public byte DialectCode 
        {
            get { return _dialectCode; }
        }

        public int GatewayTraderId
        {
            get { return _gatewayTraderId; }
        }

        public int MajorVersion
        {
            get { return _majorVersion; }
        }

        public int MinorVersion
        {
            get { return _minorVersion; }
        }

        public void Deserialize(byte version, IBitReader protocolObjectReader)
        {
            _dialectCode = protocolObjectReader.ReadByte();
            // Any remaining bits mean the sender included the three optional values, which are
            // then read together in this order.
            if (protocolObjectReader.AvailableBits > 0)
            {
                _gatewayTraderId = (int) protocolObjectReader.ReadVarByteLong();
                _majorVersion = (int)protocolObjectReader.ReadVarByteLong();
                _minorVersion = (int)protocolObjectReader.ReadVarByteLong();
            }
        }

        public IBitWriter Serialize(byte version)
        {
            BitWriter writer = new BitWriter(); 
            writer.WriteByte(_dialectCode);
            writer.WriteVarByteLong(_gatewayTraderId);
            writer.WriteVarByteLong(_majorVersion);
            writer.WriteVarByteLong(_minorVersion);
            return writer; 
        }



        public override string ToString()
        {
            return new ToStringUtility(typeof(LoginRequest))
                .AppendBase(base.ToString())
                .Append("DialectCode", DialectCode)
                .Append("GatewayTraderId", _gatewayTraderId)
                .Append("MajorVersion", MajorVersion)
                .Append("MinorVersion", MinorVersion)
                .ToString();
        }
        
        public override bool Equals(object obj)
        {
            if (this == obj) return true;

            LoginRequest other = obj as LoginRequest;
            if (other == null)
            {
                return false; 
            }

            // All four values take part, so a request with unknown versions differs from one with
            // versions 1 and 0.
            return DialectCode == other.DialectCode &&
                   GatewayTraderId == other.GatewayTraderId &&
                   MajorVersion == other.MajorVersion && 
                   MinorVersion == other.MinorVersion;
        }
    }
}
