using System;
using System.IO;

using QUAREVIA.Framework.Core.Utility;

namespace QUAREVIA.Framework.Core.Utility {

    /// <summary>
    /// Utilities for performing common stream operations.
    /// </summary>
    public static class StreamUtil {

        public const int DEFAULT_BUFFER_LENGTH = 4 * 1024;

        /// <summary>
        /// Writes the contents from the input stream to the output stream
        /// in chunks of 4 * 1024 bytes.
        /// </summary>
        public static void Copy(Stream input, Stream output) {
            Copy(input, output, DEFAULT_BUFFER_LENGTH);
        }

        /// <summary>
        /// Writes the contents from the input stream to the output stream
        /// in chunks of specified bytes. The amount of bytes to copy will be input.Length bytes
        /// </summary>
        /// <param name="bufferLength">The length of the write buffer</param>
        public static void Copy(Stream input, Stream output, Int32 bufferLength) {
            // The byte count comes from input.Length, so input must support Length. If its
            // position is not at the start, the copy simply ends when Read returns 0.
            Copy(input, output, bufferLength, QUAREVIAUtils.EnsureArgumentNotNull(input, "input").Length);
        }

        /// <summary>
        /// Writes the specified number of bytes from the input stream to the output stream
        /// in chunks of specified bytes.
        /// </summary>
        /// <param name="bufferLength">The length of the write buffer</param>
        /// <param name="bytesToCopy">The number of bytes to copy</param>
        public static void Copy(Stream input, Stream output, Int32 bufferLength, Int64 bytesToCopy) {
            if (input == null) {
                throw new ArgumentNullException("input", "Input stream cannot be null");
            }
            if (output == null) {
                throw new ArgumentNullException("output", "Output stream cannot be null");
            }
            Int64 bytesCopied = 0;
            // A bufferLength of zero makes every Read ask for 0 bytes, which returns 0 and ends
            // the copy at once.
            Byte[] buffer = new Byte[bufferLength];
            Int32 bytesRead;
            // Each Read asks for at most the bytes still owed. For example, 10,000 bytes with a
            // 4,096 buffer reads 4,096, 4,096, then 1,808. The Int32 cast is bounded by
            // buffer.Length. A stream shorter than bytesToCopy stops early without error.
            while (bytesCopied < bytesToCopy && (bytesRead = input.Read(buffer, 0, (Int32)Math.Min(buffer.Length, bytesToCopy - bytesCopied))) != 0) {
                Int64 bytesCopying;
                if (bytesCopied + bytesRead <= bytesToCopy) {
                    bytesCopying = bytesRead;
                } else {
                    bytesCopying = bytesToCopy - bytesCopied;
                }
                output.Write(buffer, 0, (Int32)bytesCopying);
                bytesCopied += bytesCopying;
            }
        }
    }
}
