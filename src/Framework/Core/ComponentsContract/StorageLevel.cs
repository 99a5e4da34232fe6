/*
 * Explicit numeric levels, not marked Flags; SystemType is zero, the default value.
 */
namespace QUAREVIA.Framework.Core.ComponentsContract
{
  public enum StorageLevel
  {
    SystemType = 0x00,
    Versioning = 0x01,
    System = 0x02,
    UserSystemType = 0x04,
    User = 0x06,
    Service = 0x08
  }
}
