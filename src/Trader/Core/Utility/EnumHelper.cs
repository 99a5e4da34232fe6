using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Xml.Serialization;

namespace QUAREVIA.Trader.Core.Utility {
  /// <summary>
  /// Per-enum caches are built once in the static constructor and only read afterwards.
  /// </summary>
  public class EnumHelper<TEnum> {
    // These members are initialized at class-load time and are thread-safe after that
    private static Dictionary<TEnum, string> _stringDictionary;
    private static Dictionary<string, TEnum> _xmlValuesDictionary;
    protected static readonly TEnum[] _values;

    static EnumHelper() {      
      Type t = typeof(TEnum);

      _values = (TEnum[]) Enum.GetValues(typeof(TEnum));
      _stringDictionary = new Dictionary<TEnum, string>();
      _xmlValuesDictionary = new Dictionary<string, TEnum>();

      foreach (TEnum member in _values) {
        // Enum.GetValues repeats a value once for each name that aliases it, so the first entry
        // wins.
        if (!_stringDictionary.ContainsKey(member)) {
          _stringDictionary.Add(member, member.ToString());
        }
      }

      // XML names are collected only for enums marked [Serializable]. For any other enum,
      // FromXmlValue always returns default(TEnum).
      if (t.IsDefined(typeof(SerializableAttribute), false)) {
        // it is serializable
        foreach (TEnum member in _values) {
          FieldInfo fieldInfo = t.GetField(member.ToString());
          Type attributeType = typeof(XmlEnumAttribute);

          if (fieldInfo.IsDefined(attributeType, false)) {
            XmlEnumAttribute attr = (XmlEnumAttribute) fieldInfo.GetCustomAttributes(
                attributeType, false)[0];
            
            // Written through the indexer, so if two members share an XmlEnum name the later one
            // wins.
            _xmlValuesDictionary[attr.Name] = member;
          }
        }
      }
    }

    /// <summary>
    /// for internal use. Disable constructor invocation
    /// </summary>
    protected EnumHelper() {}

    /// <summary>
    ///  number of members
    /// </summary>
    public static int Size {
      [DebuggerStepThrough]
      get { return _values.Length; }
    }

    /// <summary>
    ///  getter of inner enum values accessor
    /// </summary>
    public static IEnumerable<TEnum> Values {
      [DebuggerStepThrough]
      get { return _values; }
    }

    /// <summary>
    ///  it gets a string value for the enum value
    /// </summary>
    /// <param name="value"></param>
    ///   the enum value for which the string value needs to be obtained
    /// <returns>
    ///   the string value for the enum value that is passed in if such value exists, otherwise an empty string
    /// </returns>
    public static string ToString(TEnum value) {
      string result;

      // thread-safety concerns are mitigated, because dictionary is only being read
      if (_stringDictionary.TryGetValue(value, out result)) {
        return result;
      }

      return string.Empty;
    }

    /// <summary>
    /// An unknown name returns default(TEnum), the zero value. A null name throws
    /// ArgumentNullException from the dictionary.
    /// </summary>
    public static TEnum FromXmlValue(string value) {
      TEnum result;

      if (_xmlValuesDictionary.TryGetValue(value, out result)) {
        return result;
      }

      return default(TEnum);
    }
  }

  /// <summary>
  /// TBase has to be the enum's underlying type. Unboxing an enum value into any other type throws.
  /// </summary>
  public sealed class EnumHelper<TEnum, TBase> : EnumHelper<TEnum>
      where TBase : IComparable<TBase>, IConvertible {
    private static readonly TBase _enumMinValue;
    private static readonly TBase _enumMaxValue;

    static EnumHelper() {
      int lastMemberIndex = _values.Length - 1;

      // GetValues sorts by the unsigned binary value, so with negative members these are not the
      // numeric minimum and maximum. An enum with no members fails here with
      // TypeInitializationException.
      _enumMinValue = (TBase) _values.GetValue(0);
      _enumMaxValue = (TBase) _values.GetValue(lastMemberIndex);
    }

    /// <summary>
    ///  Disable constructor invocation
    /// </summary>
    private EnumHelper() {}

    /// <summary>
    ///  validates that value belong to enumeration
    /// </summary>
    /// <param name="value">testing value</param>
    /// <returns>true if value belongs to enumeration otherwise false</returns>
    [DebuggerStepThrough]
    public static bool IsValidValue(TBase value) {
      // Enum.IsDefined throws ArgumentException when the value's type differs from the underlying
      // type.
      return Enum.IsDefined(typeof(TEnum), value);
    }
  }
}
