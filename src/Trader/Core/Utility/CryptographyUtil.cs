/*
 * Returns the MD5 digest of the string's UTF-8 bytes as lowercase hex, two digits per byte, so
 * always 32 characters; a null input fails in GetBytes.
 */
namespace QUAREVIA.Trader.Core.Utility {
  using System.Security.Cryptography;
  using System.Text;

  using Microsoft.Practices.ObjectBuilder2;

  public static class CryptographyUtil {
    public static string GetMD5Hash(string input) {
      using (MD5 md5Hash = MD5.Create()) {
        byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));
        StringBuilder sBuilder = new StringBuilder();

        data.ForEach((hashByte) => sBuilder.Append(hashByte.ToString("x2")));
        return sBuilder.ToString();
      }
    }
  }
}
