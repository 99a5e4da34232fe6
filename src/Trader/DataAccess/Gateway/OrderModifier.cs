using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
namespace QUAREVIA.Trader.DataAccess.Gateway {
    /// <summary>
    /// The order modifier immutable struct.
    /// </summary>
    [Serializable]
    public struct OrderModifier: IEquatable<OrderModifier>, IEqualityComparer<OrderModifier>, IXmlSerializable {
        /// <summary>
        /// These bit values are exposed through the int conversions, so changing one changes the
        /// meaning of every stored or transmitted integer.
        /// </summary>
        [Flags]
        private enum Flags {
            NONE = 0x00,
            AON = 0x01,
            ICBRG = 0x02,
            QTS = 0x04,
            TRAIL = 0x08,
            FUNARI = 0x10,
            MIT = 0x20,
            /// <summary>
            /// Set when any instruction type is not recognized; the raw type text is kept in
            /// _unknownInstructionsList.
            /// </summary>
            UNKNOWN = 0x80,
        }
        /// <summary>
        /// Not readonly because ReadXml assigns it after construction.
        /// </summary>
        private Flags _value;
        /// <summary>
        /// Null means no unknown instructions, which is also the state of default(OrderModifier).
        /// </summary>
        private readonly LinkedList<string> _unknownInstructionsList;

        /// <summary>
        /// Initializes a new instance of the <see cref="OrderModifier"/> structure.
        /// </summary>
        /// <param name="value">Modifier value.</param>
        private OrderModifier(Flags value) {
            _value = value;
            _unknownInstructionsList = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OrderModifier"/> structure.
        /// </summary>
        /// <param name="value">Modifier value.</param>
        private OrderModifier(Flags value, IEnumerable<string> unknowns) {
            _value = value;
            // Takes its own copy, so lists handed over by joinUnknowns or by callers are never
            // shared between instances.
            _unknownInstructionsList = unknowns == null ? null : new LinkedList<string>(unknowns);
        }

        #region Predefined OrderModifier fields
        /// <summary>
        /// An empty OrderModifier instance (represents no modifiers).
        /// </summary>
        public static OrderModifier Empty { get { return new OrderModifier(); } }
        /// <summary>
        /// OrderModifier instance that represents unknown modifier.
        /// </summary>
        public static OrderModifier Unknown { get { return new OrderModifier(Flags.UNKNOWN); } }
        /// <summary>
        /// OrderModifier instance that represents AllOrNone modifier.
        /// </summary>
        public static OrderModifier AllOrNone { get { return new OrderModifier(Flags.AON); } }
        /// <summary>
        /// OrderModifier instance that represents Trailing modifier.
        /// </summary>
        public static OrderModifier Trailing { get { return new OrderModifier(Flags.TRAIL); } }
        /// <summary>
        /// OrderModifier instance that represents Iceberg modifier.
        /// </summary>
        public static OrderModifier Iceberg { get { return new OrderModifier(Flags.ICBRG); } }
        /// <summary>
        /// OrderModifier instance that represents Qty Trig modifier.
        /// </summary>
        public static OrderModifier QuantityTriggered { get { return new OrderModifier(Flags.QTS); } }
        /// <summary>
        /// OrderModifier instance that represents Funari modifier.
        /// </summary>
        public static OrderModifier Funari { get { return new OrderModifier(Flags.FUNARI); } }
        /// <summary>
        /// OrderModifier instance that represents MIT modifier.
        /// </summary>
        public static OrderModifier MarketIfTouch { get { return new OrderModifier(Flags.MIT); } }
        #endregion
        #region Variables
        /// <summary>
        /// Returns true if the this OrderModifier instance has got All Or None flag.
        /// </summary>
        public bool HasAllOrNoneFlag {
            get { return isFlagSet(Flags.AON); }
        }

        /// <summary>
        /// Returns true if the this OrderModifier instance has got Trailing price flag flag.
        /// </summary>
        public bool HasTrailingPriceFlag {
            get { return isFlagSet(Flags.TRAIL); }
        }

        /// <summary>
        /// Returns true if the this OrderModifier instance has got Quantity triggered flag.
        /// </summary>
        public bool HasQuantityTriggeredFlag {
            get { return isFlagSet(Flags.QTS); }
        }

        /// <summary>
        /// Returns true if the this OrderModifier instance has got Iceberg flag.
        /// </summary>
        public bool HasIcebergOrderFlag {
            get { return isFlagSet(Flags.ICBRG); }
        }

        /// <summary>
        /// Returns true if the this OrderModifier instance has got Market if Touch flag.
        /// </summary>
        public bool HasMarketIfTouchOrderFlag {
            get { return isFlagSet(Flags.MIT); }
        }

        /// <summary>
        /// Returns true if the this OrderModifier instance has got Funari flag.
        /// </summary>
        public bool HasFunariOrderFlag {
            get { return isFlagSet(Flags.FUNARI); }
        }


        /// <summary>
        /// Enumerates unknown instructions list
        /// </summary>
        /// <returns>Unknown instructions list</returns>
        public IEnumerable<string> GetUnknownInstructionsList() {
            // Callers always get a sequence, never null.
            return _unknownInstructionsList ?? Enumerable.Empty<string>();
        }
        #endregion
        #region Operators

        /// <summary>
        /// Performs an explicit conversion from an array of GatewayExecutionInstructions to OrderModifier.
        /// </summary>
        /// <param name="instructions">An array of execution instructions.</param>
        /// <returns>The OrderModifier that contains the represented order modifiers.</returns>
        public static explicit operator OrderModifier(GatewayExecutionInstructions[] instructions) {
            // A null array gives Empty, with no flags and no unknowns.
            if (instructions == null)
                return Empty;

            var modifier = Flags.NONE;
            var unknownsList = new LinkedList<string>();
            foreach (var item in instructions)
            {
                // Matching is exact and case-sensitive, so "aon" becomes UNKNOWN. A repeated known
                // type sets its bit once, but a repeated unknown type is added to the list each
                // time.
                switch (item.Type)
                {
                    case "AON":
                        modifier |= Flags.AON;
                        break;
                    case "ICBRG":
                        modifier |= Flags.ICBRG;
                        break;
                    case "QT":
                        modifier |= Flags.QTS;
                        break;
                    case "TRAIL":
                        modifier |= Flags.TRAIL;
                        break;
                    case "FUNARI":
                        modifier |= Flags.FUNARI;
                        break;
                    case "MIT":
                        modifier |= Flags.MIT;
                        break;
                    default:
                        modifier |= Flags.UNKNOWN;
                        unknownsList.AddLast(item.Type);
                        break;
                }
            }
            // An empty list is stored as null because areUnknownsEqual treats null and an empty
            // list as unequal.
            return new OrderModifier(modifier, unknownsList.Count == 0 ? null : unknownsList);
        }

        /// <summary>
        /// Performs an explicit conversion from an OrderModifier to array of GatewayExecutionInstructions.
        /// </summary>
        /// <param name="modifier">An order modifier.</param>
        /// <returns>Array of GatewayExecutionInstructions that contains the represented order modifiers.</returns>
        public static explicit operator GatewayExecutionInstructions[](OrderModifier modifier)
        {
            // Output order comes from getAllFlagsAsStrings, not from the input order. The UNKNOWN
            // bit itself produces no entry; only the stored unknown strings are emitted.
            return modifier.getAllFlagsAsStrings().Select(item => new GatewayExecutionInstructions{Type = item}).ToArray();
        }

        /// <summary>
        /// Performs an explicit conversion from an OrderModifier to integer.
        /// </summary>
        /// <param name="modifier">An order modifier.</param>
        /// <returns>Integer that contains the represented order modifiers.</returns>
        public static explicit operator int(OrderModifier modifier)
        {
            // Only the flag bits survive; unknown instruction strings are dropped.
            return (int)modifier._value;
        }

        /// <summary>
        /// Performs an explicit conversion from an integer to OrderModifier.
        /// </summary>
        /// <param name="modifier">A modifier value.</param>
        /// <returns>The OrderModifier that contains the represented order modifiers.</returns>
        public static explicit operator OrderModifier(int modifier)
        {
            // Any integer is accepted as is. Undefined bits stay in _value and affect equality and
            // hashing, but getAllFlagsAsStrings never emits them.
            return new OrderModifier((Flags)modifier);
        }
        
        /// <summary>
        /// Performs an logical OR operation on two instances of OrderModifier.
        /// </summary>
        /// <param name="lhs">An OrderModifier on the left</param>
        /// <param name="rhs">An OrderModifier on the right</param>
        /// <returns>An OrderModifier that contains values of the operands</returns>
        public static OrderModifier operator |(OrderModifier lhs, OrderModifier rhs) {
            // Flags are OR-ed together and unknown strings are merged by joinUnknowns.
            return new OrderModifier(lhs._value | rhs._value, joinUnknowns(lhs, rhs));
        }

        /// <summary>
        /// Compares two OrderModifiers for equality.
        /// </summary>
        /// <param name="lhs">An OrderModifier on the left</param>
        /// <param name="rhs">An OrderModifier on the right</param>
        /// <returns>True if parameters have the same value.</returns>
        public static bool operator ==(OrderModifier lhs, OrderModifier rhs) {
            return equals(lhs, rhs);
        }

        /// <summary>
        /// Compares two OrderModifiers for unequality.
        /// </summary>
        /// <param name="lhs">An OrderModifier on the left</param>
        /// <param name="rhs">An OrderModifier on the right</param>
        /// <returns>True if parameters have different values.</returns>
        public static bool operator !=(OrderModifier lhs, OrderModifier rhs) {
            return !equals(lhs, rhs);
        }
        #endregion
        #region Implemented methods

        /// <summary>
        /// Returns a string value that represents this instance.
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            // Flags formatting gives text such as "AON, TRAIL", or "NONE" when empty; WriteXml and
            // ReadXml depend on this format.
            return _value.ToString();
        }

        /// <summary>
        /// Performs an equality check on two OrderModifier instances.
        /// </summary>
        /// <param name="obj">The OrderModifier instance to compare against this OrderModifier instance</param>
        /// <returns>true if obj is an OrderModifier and has the same value as this instance; otherwise, false.</returns>
        public override bool Equals(object obj) {
            // A null argument or any other runtime type is unequal.
            return obj != null && obj.GetType() == typeof(OrderModifier) && equals(this, (OrderModifier) obj);
        }

        /// <summary>
        /// Returns the hash code for this OrderModifier.
        /// </summary>
        /// <returns>The hash code (Int32) for this object.</returns>
        public override int GetHashCode() {
            // Only the flag bits are hashed. This matches equals, because equal instances always
            // have the same _value.
            return (int) _value;
        }
        #endregion
        #region IEquatable implementation

        /// <summary>
        /// Performs an equality check on two instances of OrderModifier.
        /// </summary>
        /// <param name="other">The OrderModifier instance to compare against this OrderModifier instance</param>
        /// <returns>true if the value of the other parameter is the same as the value of this instance; otherwise, false.</returns>
        public bool Equals(OrderModifier other) {
            return equals(this, other);
        }
        #endregion

        #region IEqualityComparer implementation
        /// <summary>
        /// Performs an equality check on two instances of OrderModifier.
        /// </summary>
        /// <param name="x">OrderModifier to compare with another Modifier object.</param>
        /// <param name="y">OrderModifier to compare with another Modifier object.</param>
        /// <returns>true if the specified objects are equal; otherwise, false.</returns>
        public bool Equals(OrderModifier x, OrderModifier y) {
            return equals(x, y);
        }
        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <param name="obj">OrderModifier for which the hash code is desired.</param>
        /// <returns>A hash code for the specified object.</returns>
        public int GetHashCode(OrderModifier obj) {
            return obj.GetHashCode();
        }
        #endregion
        #region IXmlSerializable implementation
        public XmlSchema GetSchema() {
            // Returns null, as IXmlSerializable implementations normally do.
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader) {
            // Expects a wrapper element whose text is the Flags names. Enum.Parse throws on a name
            // it does not know. Unknown instruction strings are not serialized, so the UNKNOWN bit
            // can come back without its strings.
            reader.ReadStartElement();
            _value = (Flags)Enum.Parse(typeof (Flags), reader.ReadString());
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer) {
            // Writes only the flag names; the enclosing element comes from the serializer.
            writer.WriteString(_value.ToString());
        }
        #endregion
        #region Implementation
        private bool isFlagSet(Flags flag) {
            // Requires every bit of the given flag to be set; it is only called with single-bit
            // values.
            return (_value & flag) == flag;
        }

        /// <summary>
        /// Fixed order: ICBRG, QT, TRAIL, AON, FUNARI, MIT, then the unknown strings in their
        /// stored order.
        /// </summary>
        private IEnumerable<string> getAllFlagsAsStrings() {
            if (HasIcebergOrderFlag)
                yield return "ICBRG";
            if (HasQuantityTriggeredFlag)
                yield return "QT";
            if (HasTrailingPriceFlag)
                yield return "TRAIL";
            if (HasAllOrNoneFlag)
                yield return "AON";
            if (HasFunariOrderFlag)
                yield return "FUNARI";
            if (HasMarketIfTouchOrderFlag)
                yield return "MIT";
            if (_unknownInstructionsList == null)
                yield break;
            foreach (var item in _unknownInstructionsList) {
                yield return item;
            }
        }

        /// <summary>
        /// When only one side has unknowns, its list is returned without copying; the constructor
        /// makes the copy.
        /// </summary>
        private static IEnumerable<string> joinUnknowns(OrderModifier lhs, OrderModifier rhs) {
            if (lhs._unknownInstructionsList == null && rhs._unknownInstructionsList == null)
                return null;
            if (lhs._unknownInstructionsList == null)
                return rhs._unknownInstructionsList;
            if (rhs._unknownInstructionsList == null)
                return lhs._unknownInstructionsList;

            // Union removes duplicates and puts rhs items first, so lhs {X,Y} and rhs {Y,Z} give
            // {Y,Z,X}.
            return new LinkedList<string>(rhs._unknownInstructionsList.Union(lhs._unknownInstructionsList));
        }

        /// <summary>
        /// Compares the lists as sets, ignoring order and duplicates, so {A,A,B} equals {B,A}. A
        /// null list never equals a non-null one, even an empty one.
        /// </summary>
        private static bool areUnknownsEqual(OrderModifier lhs, OrderModifier rhs) {
            if (lhs._unknownInstructionsList == null && rhs._unknownInstructionsList == null)
                return true;
            if (lhs._unknownInstructionsList == null)
                return false;
            if (rhs._unknownInstructionsList == null)
                return false;

            return !rhs._unknownInstructionsList.Except(lhs._unknownInstructionsList).Any()
                && !lhs._unknownInstructionsList.Except(rhs._unknownInstructionsList).Any();
        }

        private static bool equals(OrderModifier lhs, OrderModifier rhs) {
            // The cheap flag comparison runs first; the list comparison runs only when the flags
            // match.
            return lhs._value == rhs._value && areUnknownsEqual(lhs, rhs);
        }

        
        #endregion
    }
}
