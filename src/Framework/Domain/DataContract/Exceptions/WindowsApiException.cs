/*
 * Turns a Win32 error code into message text when the exception is constructed. The default
 * constructor takes the thread's last Win32 error, and the message comes from the system
 * FormatMessageW call. Failures fall back to a plain "Error #code" string.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;


namespace QUAREVIA.Framework.Domain.DataContract.Exceptions
{
    public class WindowsApiException : Exception
    {
        /// <summary>
        /// nSize is passed in UTF-16 characters, and the return value is the number of characters
        /// written, 0 on failure.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "FormatMessageW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int formatMessage(
            FormatMessageFlags dwFlags,
            [MarshalAs(UnmanagedType.AsAny)] object lpSource,
            int dwMessageId, int dwLanguageId,
                byte[] lpBuffer, int nSize, int arguments);

        private string _message;
        private int _errorCode;

        /// <summary>
        /// Must be created right after the failing call, before anything else can overwrite the
        /// last error.
        /// </summary>
        public WindowsApiException()
            :
            this(Marshal.GetLastWin32Error())
        {
        } // ctor()

        public WindowsApiException(int errorCode)
        {
            _errorCode = errorCode;
            // The text is resolved once here, so Message never calls the system again.
            _message = GetWin32ErrorString(errorCode);
        } // ctor()

        public int ErrorCode
        {
            get { return _errorCode; }
        } // prop ErrorCode

        public override string Message
        {
            get { return _message; }
        } // prop Message

        private string TrimNull(string s)
        {
            // Cuts the text at the first NUL character, if any.
            int idx = s.IndexOf('\0');
            if (idx > -1)
            {
                return s.Substring(0, idx);
            }
            return s;
        } // TrimNull()

        /// <summary>
        /// Retrieves system error message from error code
        /// </summary>
        /// <param name="errCode">System error code</param>
        /// <returns>error message</returns>
        private string GetWin32ErrorString(int errCode)
        {
            // 4096 bytes hold 2048 UTF-16 characters, hence Length / 2 as the size, and count * 2
            // bytes are decoded.
            byte[] buffer = new byte[4096];
            int count;
            try
            {

                count = formatMessage(
                    FormatMessageFlags.FromSystem | FormatMessageFlags.IgnoreInserts,
                    0,
                    errCode,
                    0,
                    buffer,
                    buffer.Length / 2,
                    0
                    );
                if (count > 0)
                    return TrimNull(UnicodeEncoding.Unicode.GetString(buffer, 0, count * 2));
                // If formatting failed, the error from FormatMessageW itself is formatted instead,
                // and the original code is added to the text.
                int errCode2 = Marshal.GetLastWin32Error();
                if (errCode2 != errCode)
                {
                    count = formatMessage(
                        FormatMessageFlags.FromSystem | FormatMessageFlags.IgnoreInserts,
                        0,
                        errCode2,
                        0,
                        buffer,
                        buffer.Length / 2,
                        0
                        );
                    if (count > 0)
                        return "Unknown Error: " + TrimNull(UnicodeEncoding.Unicode.GetString(buffer, 0, count * 2)) + " (original error code was #" + errCode + ")";
                }
            }
            catch (Exception)
            {
            }
            return "Error #" + errCode;
        } // GetWin32ErrorString()

    } // class WindowsApiException
} // namespace QUAREVIA.Framework.Domain.DataContract.Exceptions
