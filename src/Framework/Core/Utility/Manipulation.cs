using System;
using System.Text;

namespace QUAREVIA.Framework.Core.Utility
{
	/// <summary>
	/// This Class includes several methods to manipulate with objects.
	/// </summary>
	public static class Manipulation
	{
		/// <summary>
		/// Converts an ASCII byte array to a string.
		/// </summary>
		public static String ByteArrayToStr(Byte[] barry)
		{
			// Bytes above 127 decode as '?', and a null array makes GetString throw.
			ASCIIEncoding ascii = new ASCIIEncoding();
			String strReturnValue = ascii.GetString(barry);
			return strReturnValue;
		}
		/// <summary>
		/// Converts a string to an ASCII byte array.
		/// </summary>
		public static Byte[] StrToByteArray(String str)
		{
			// Characters outside ASCII encode as '?', so round trips are lossy for such text.
			ASCIIEncoding ascii = new ASCIIEncoding();
			Byte[] barrReturnValue = ascii.GetBytes(str);
			return barrReturnValue;
		}
	}
}
