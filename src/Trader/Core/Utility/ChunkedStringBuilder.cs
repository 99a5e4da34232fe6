using System.Collections.Generic;
using System.Text;

namespace QUAREVIA.Trader.Core.Utility {

  /// <summary>
  /// Provides a chunked string builder. Similar to the StringBuilder, but uses separated chunks which size does not increase
  /// during string appending.
  /// </summary>
  public class ChunkedStringBuilder {
    private const int MAX_CHUNK_SIZE = 8000;

    private List<StringBuilder> _chunks = new List<StringBuilder>();
    private StringBuilder _tail = new StringBuilder(MAX_CHUNK_SIZE);

    private int _fullLength;

    /// <summary>
    /// Initilizes a new instance of the ChunkedStringBuilder.
    /// </summary>
    public ChunkedStringBuilder() {
      // _tail is always the last entry of _chunks. Append writes to it directly, and ToString
      // relies on it being included.
      _chunks.Add(_tail);
    }

    /// <summary>
    /// Appends string to the end of the string being represented by this ChunkedStringBuilder.
    /// </summary>
    /// <param name="value">String to append.</param>
    /// <returns>ChunkedStringBuilder with the string from "value" parameter appended
    /// to the end of the string being represented by this ChunkedStringBuilder. </returns>
    public ChunkedStringBuilder Append(string value) {
      // null and empty values are ignored and leave the length unchanged.
      if (string.IsNullOrEmpty(value)) {
        return this;
      }

      // A value that does not fit starts a new chunk and leaves the old one partly filled.
      // Example: with 7990 chars in the tail, appending 20 starts a chunk holding those 20. A
      // value over 8000 gets its own chunk, which grows past MAX_CHUNK_SIZE.
      if (_tail.Length + value.Length <= MAX_CHUNK_SIZE) {
        _tail.Append(value);
      } else {
        // Notice! We don't split strings larger that MAX_CHUNK_SIZE!
        _tail = new StringBuilder(MAX_CHUNK_SIZE);
        _tail.Append(value);
        _chunks.Add(_tail);
      }

      // Kept exact so ToString can preallocate the whole result.
      _fullLength += value.Length;

      return this;
    }

    /// <summary>
    /// Gets string representation of the string built so far. 
    /// </summary>
    /// <returns>The string (including all string appended so far) represented by this ChunkedStringBuilder.</returns> 
    public override string ToString() {
      // Gather all strings.
      StringBuilder result = new StringBuilder(_fullLength);

      foreach (var chunk in _chunks) {
        result.Append(chunk);
      }

      return result.ToString();
    }
  }
}
