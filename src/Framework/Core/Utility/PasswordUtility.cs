using System;
using System.Security.Cryptography;
using System.Text;

namespace QUAREVIA.Framework.Core.Utility
{
	/// <summary>
	/// Provides helper methods that can be used for genetation of password's hashed and salt.
	/// </summary>
	public static class PasswordUtility
	{
        /// <summary>
        /// Positions 2 and 5 of the generated password take codes from the digit range, and the
        /// rest are letters.
        /// </summary>
        private const int GENERATED_PASSWORD_LENGTH = 8;
        /// <summary>
		/// Generates the password hash.
		/// </summary>
		/// <param name="salt">Salt.</param>
		/// <param name="password">Password.</param>
		/// <param name="hashAlgorithm">Hash algorithm.</param>
		/// <returns>Returns password hash (that can be retrieved from database).</returns>
		public static string GeneratePasswordHash(string password, string salt, HashAlgorithm hashAlgorithm)
		{
			if (password == null)
				throw new ArgumentNullException("password");
			if (salt == null)
				throw new ArgumentNullException("salt");
			if (hashAlgorithm == null)
				throw new ArgumentNullException("hashAlgorithm");

			// The salt is appended after the password and encoded as UTF-16. Verification must use
			// the same order and encoding, or the hashes will not match.
			byte[] bytes = Encoding.Unicode.GetBytes(password + salt);
			return Convert.ToBase64String(hashAlgorithm.ComputeHash(bytes));
		}

		/// <summary>
		/// Generates the password salt.
		/// </summary>
		/// <returns>Sting that represents password salt.</returns>
		public static string GeneratePasswordSalt()
		{
			RNGCryptoServiceProvider rand = new RNGCryptoServiceProvider();
			// Five random bytes give 8 Base64 characters, the last of which is a single '=' pad.
			byte[] data = new byte[5];
			rand.GetBytes(data);
			return Convert.ToBase64String(data);
		}

        /// <summary>
        /// Generate random password string.
        /// </summary>
        /// <returns>Generated password string.</returns>
        public static string GeneratePassword()
        {
            char[] password = new char[GENERATED_PASSWORD_LENGTH];
            using (RNGCryptoServiceProvider random = new RNGCryptoServiceProvider())
            {
                for (int i = 0; i < password.Length; i++)
                    password[i] = ((i == 2) || (i == 5)) ? (char)nextRandom(random, 50, 57) : (char)nextRandom(random, 'a', 'k');
            }
            return new string(password);
        }

        /// <summary>
        /// Returns a random number within the range [minValue, maxValue).
        /// </summary>
        private static int nextRandom(RandomNumberGenerator random, int minValue, int maxValue)
        {
            byte[] data = new byte[4];
            random.GetBytes(data);
            // The width is maxValue - minValue. For [50, 57) that is 7, so the result is 50 + (u %
            // 7), which falls in 50..56. Equal bounds make the modulo divide by zero.
            return minValue + (int)(BitConverter.ToUInt32(data, 0) % (uint)(maxValue - minValue));
        }

		/// <summary>
		/// Checks the password requirements.
		/// </summary>
		/// <param name="newPassword">New password.</param>
		/// <param name="minimumNumberOfAlphaCharacters">The minimum num of alpha chars.</param>
		/// <param name="minimumNumberOfNumericCharacters">The minimum num of numb chars.</param>
		/// <param name="minimumNumberOfCharacters">The minimum num of chars.</param>
		/// <returns>True in case requirements are fullfilled, otherwise false.</returns>
		public static bool CheckPasswordRequirements(
			string newPassword,
			NullableInt32 minimumNumberOfAlphaCharacters,
			NullableInt32 minimumNumberOfNumericCharacters,
			NullableInt32 minimumNumberOfCharacters)
		{
			// With no limits set, this returns true without touching newPassword, even when it is
			// null.
			if (minimumNumberOfCharacters.HasValue && (newPassword.Length < minimumNumberOfCharacters.Value))
				return false;

			// Char.IsDigit and Char.IsLetter count any Unicode digit or letter, not only ASCII
			// ones.
			if (minimumNumberOfNumericCharacters.HasValue)
			{
				int numberOfNumbers = 0;
				for (int i = 0; i < newPassword.Length; i++)
					if (Char.IsDigit(newPassword, i))
						numberOfNumbers++;

				if (numberOfNumbers < minimumNumberOfNumericCharacters.Value)
					return false;
			}

			if (minimumNumberOfAlphaCharacters.HasValue)
			{
				int numberOfLetters = 0;
				for (int i = 0; i < newPassword.Length; i++)
					if (Char.IsLetter(newPassword, i))
						numberOfLetters++;

				if (numberOfLetters < minimumNumberOfAlphaCharacters.Value)
					return false;
			}

			return true;
		}

        /// <summary>
        /// Check that new password is not the same as old password.
        /// </summary>
        /// <param name="newPassword">New password.</param>
        /// <param name="oldPassword">Old password.</param>
        /// <returns>True in case passwords differ, otherwise false.</returns>
        public static bool CheckPasswordIsActuallyNew(string newPassword, string oldPassword)
        {
            if (newPassword == null)
                throw new ArgumentNullException("New password can't be null.");
            if (oldPassword == null)
                throw new ArgumentNullException("Old password can't be null.");

            // Both values are lowered with the current culture, so "Secret" and "secret" count as
            // the same password.
            return string.Compare(newPassword.ToLower(), oldPassword.ToLower()) != 0;
        }
    }
}
