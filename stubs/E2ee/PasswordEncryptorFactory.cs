// Stand-in for the e2ee password encryption library (QUAREVIA.e2ee), which cannot be had. The gateway offers
// password encodings at logon; this stand-in supports one, KeyedEncoding: the password's UTF-8 bytes XORed with
// the SHA-256 of the "key" parameter the gateway sent with the encoding, in Base64 (an old and a new password
// are two such texts joined by ':'). It is no protection: the stand-in gateway reverses it with Decrypt.
// Compiled into the library.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace QUAREVIA.e2ee
{
    public sealed class EncryptionResult
    {
        public string EncryptedPassword;
        public string FailureDetails;
    }

    public interface IPasswordEncryptor
    {
        EncryptionResult EncryptPassword(string password, Dictionary<string, string> parameters);
        EncryptionResult EncryptPasswords(string oldPassword, string newPassword, Dictionary<string, string> parameters);
    }

    public static class PasswordEncryptorFactory
    {
        public const string FactoryVersion = "1.0 (stand-in)";
        public const string KeyedEncoding = "KEYEDXOR";
        public const string KeyParameter = "key";

        /// <summary>
        /// The encryptor of an encoding, or null when the encoding is not supported.
        /// </summary>
        public static IPasswordEncryptor Create(string encodingType)
        {
            return encodingType == KeyedEncoding ? new KeyedPasswordEncryptor() : null;
        }

        /// <summary>
        /// The password(s) that a KeyedEncoding text carries, as the gateway reads them.
        /// </summary>
        public static string[] Decrypt(string encryptedPassword, string key)
        {
            return Array.ConvertAll(encryptedPassword.Split(':'), text => Encoding.UTF8.GetString(transform(Convert.FromBase64String(text), key)));
        }

        private static byte[] transform(byte[] data, string key)
        {
            byte[] pad;
            using (var sha = SHA256.Create())
            {
                pad = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            var result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                result[i] = (byte)(data[i] ^ pad[i % pad.Length]);
            }
            return result;
        }

        private sealed class KeyedPasswordEncryptor : IPasswordEncryptor
        {
            public EncryptionResult EncryptPassword(string password, Dictionary<string, string> parameters)
            {
                return EncryptPasswords(password, null, parameters);
            }

            public EncryptionResult EncryptPasswords(string oldPassword, string newPassword, Dictionary<string, string> parameters)
            {
                string key;
                if (!parameters.TryGetValue(KeyParameter, out key) || string.IsNullOrEmpty(key))
                {
                    return new EncryptionResult { FailureDetails = "The encoding has no '" + KeyParameter + "' parameter. " };
                }
                string text = encrypt(oldPassword, key);
                return new EncryptionResult { EncryptedPassword = newPassword == null ? text : text + ":" + encrypt(newPassword, key) };
            }

            private static string encrypt(string password, string key)
            {
                return Convert.ToBase64String(transform(Encoding.UTF8.GetBytes(password), key));
            }
        }
    }
}
