/*
 * Byte result codes for a metadata request, with 0 meaning success.
 */
namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
  public enum MetadataRequestProcessingResultCode : byte
  {

    /// <summary>
    /// 
    /// </summary>
    SuccessfullyDone = 0x00,

    /// <summary>
    /// 
    /// </summary>
    InvalidRequest = 0x01,

    /// <summary>
    /// 
    /// </summary>
    SystemError  = 0x02,

    /// <summary>
    /// 
    /// </summary>
    NoRequestedMetadata = 0x03,

    /// <summary>
    /// 0x07 and 0x08 match the same-named codes in the resolution and subscription error enums.
    /// </summary>
    NotAllDependenciesSatisfied = 0x07,

    DataTruncated = 0x08

  }
}
