namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
  /// <summary>
  /// Chained (split among several chunks) response.
  /// </summary>
  public interface IChainedResponse
  {
    /// <summary>
    /// Number of the current response chunk (zero-based).
    /// </summary>
    int ChunkNumber { get; }

    /// <summary>
    /// Count of response chunks.
    /// </summary>
    int ChunkCount { get; }
  }
}
