/*
 * An object writes itself to IBitWriter and reads itself back from IBitReader in the same field
 * order.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
  public interface IArchiveSerializable
  {
    void Serialize(IBitWriter archive);
    void Deserialize(IBitReader archive);
  }
}
