/*
 * Wraps a gateway id string in a value type. A null id and the default struct both read as empty,
 * are invalid and compare equal to Empty. Strings convert implicitly; a separate comparer orders
 * ids by zero-padding the shorter one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace QUAREVIA.Trader.DataAccess.Gateway {
    public struct GatewayId: IEquatable<GatewayId> {

        public static implicit operator GatewayId(string gatewayId) {
            return new GatewayId(gatewayId);
        }

        public static explicit operator string(GatewayId gatewayId) {
            return gatewayId.ToString();
        }

        public static bool operator ==(GatewayId left, GatewayId right) {
            return left.equals(right);
        }

        public static bool operator !=(GatewayId left, GatewayId right) {
            return !left.equals(right);
        }

        public static GatewayId Empty {get {return new GatewayId();}}

        private GatewayId(string id) {
            // Maps null to empty. The default struct still holds null, which ToString covers.
            _id = id ?? string.Empty;
        }

        public bool IsValid {
            [DebuggerStepThrough]
            get {return !string.IsNullOrEmpty(_id);}
        }

        /// <summary>
        /// An invalid id yields the text of int.MinValue in place of an empty string.
        /// </summary>
        public string GetValidStringId() {
            if (!IsValid)
                return int.MinValue.ToString();
            return _id;
        }

        [DebuggerStepThrough]
        public override string ToString() {
            return _id ?? string.Empty;
        }

        public bool Equals(GatewayId gatewayId) {
            return equals(gatewayId);
        }

        public override bool Equals(object obj) {
            if (!(obj is GatewayId))
                return false;
            return equals((GatewayId) obj);
        }

        public override int GetHashCode() {
            // Returns 0 for both null and empty, which keeps the hash consistent with equals
            // treating them as equal.
            if (string.IsNullOrEmpty(_id))
                return 0;
            return _id.GetHashCode();
        }

        private bool equals(GatewayId gatewayId) {
            // Compares the ToString texts with string ==, so the match is ordinal and
            // case-sensitive.
            return ToString() == gatewayId.ToString();
        }
        
        private readonly string _id;
    }

    public sealed class GatewayIdComparer: IComparer<GatewayId> {
        public static IComparer<GatewayId> Instance {
            get {return _instance;}
        }

        int IComparer<GatewayId>.Compare(GatewayId left, GatewayId right) {
            var leftStr = (string) left;
            var rightStr = (string) right;
            // Example: "9" against "10" becomes "09" against "10", so 9 sorts first. Unpadded, "9"
            // sorts after "10". An empty id pads to all zeros.
            if (leftStr.Length > rightStr.Length)
                rightStr = rightStr.PadLeft(leftStr.Length, '0');
            else if (leftStr.Length < rightStr.Length)
                leftStr = leftStr.PadLeft(rightStr.Length, '0');
            return leftStr.CompareTo(rightStr);
        }

        private GatewayIdComparer() {}

        /// <summary>
        /// Shared single instance. The constructor is private, so Instance is the only way to get
        /// it.
        /// </summary>
        private static readonly GatewayIdComparer _instance = new GatewayIdComparer();
    }
}
