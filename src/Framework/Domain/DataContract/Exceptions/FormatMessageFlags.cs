using System;

namespace QUAREVIA.Framework.Domain.DataContract.Exceptions
{
	/// <summary>
	/// Controls message format flow.
	/// </summary>
	[Flags]
	public enum FormatMessageFlags
	{
		/// <summary>
		/// Nehalem bits - specifies that the <b>FORMAT_MESSAGE_ALLOCATE_BUFFER</b> flag is not set, so the <i>fagLPMessageBuffer</i> parameter will be ignored. IN this case, should be specified in 7 rightmost bits. If greater than this value - the behaviour is unpredictable.
		/// </summary>
		MaxWidthMask = 0xFF,
		/// <summary>
		/// Specifies, that function should allocate buffer and put pointer to allocated buffer as value of the <i>flagLPMessageBuffer</i> argument <seealso cref="http://msdn.microsoft.com/en-us/library/ms679351(VS.85).aspx"/>
		/// </summary>
		AllocateBuffer = 0x100,

		/// <summary>
		/// Insert sequences in the message definition are ignored and passed through to the output buffer. Should no be specified with <see cref="ArgumentArray"/>.
		/// </summary>
		IgnoreInserts = 0x200,
		/// <summary>
		/// <i>lpSource</i> parameter is a pointer to a null-terminated message definition. The message definition may contain insert sequences, just as the message text in a message table resource may. This precludes situations where the inserts themselves contain percent signs, like file paths, from being processed as insert characters.
		/// </summary>
		FromString = 0x400,
		/// <summary>
		/// <i>lpSource</i> is a module handle containing the message-table resource(s) to search. If this parameter is <b>null</b>, the current process's application image file will be searched. This flag cannot be used with <b>FORMAT_MESSAGE_FROM_STRING</b>. The lpSource handle must be loaded as an image resource module via LoadLibrary or
		/// CreateFile/CreateFileMapping/MapViewOfFile. If you do not use one of these methods, the function will fail.
		/// </summary>
		FromHModule = 0x800,


		/// <summary>
		/// Be default - reads from internal system message tables.
		/// </summary>
		FromSystem = 0x1000,

		/// <summary>
		/// With this flag, the arguments parameter is an array of values rather than a va_list. All
		/// members equal the Win32 FORMAT_MESSAGE_* constants, so a combined value goes to
		/// FormatMessage unchanged. The low byte is the line width: FromSystem with a width of 80
		/// gives 0x1000 | 0x50 = 0x1050.
		/// </summary>
		ArgumentArray = 0x2000


	}
}
