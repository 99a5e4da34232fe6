using System.Xml;
using System.Xml.Serialization;

namespace QUAREVIA.Trader.Core.ComponentFramework
{
  /// <summary>
  /// Interface for configuration elements which require custom deserialization.
  /// </summary>
  public interface ICustomConfigurationElement
  {
    /// <summary>
    /// Read element data in a custom way.
    /// </summary>
    /// <param name="reader">XmlReader instance to read element data from.</param>
    void DeserializeElement(XmlReader reader);
  }
}
