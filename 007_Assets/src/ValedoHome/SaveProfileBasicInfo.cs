/*
 * Holds a profile's name, birth date, gender and timestamps, plus an optional password kept only
 * as a salted PBKDF2 hash string.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ValedoHome
{
	[SerializeAll]
	public class SaveProfileBasicInfo
	{
		public string m_playerName = string.Empty;
		public System.DateTime m_dateOfBirth = System.DateTime.MinValue;
		public enum Gender
		{
			Female,
			Male,
		};
		public Gender m_gender;
		public System.DateTime m_lastUsed = System.DateTime.MinValue;
		public bool m_validated = false;
		private string m_passwordHash = string.Empty;

		public System.DateTime m_lastSelected = System.DateTime.MinValue;

		public void SetPassword(string password)
		{
			if(String.IsNullOrEmpty(password))
			{
				m_passwordHash = string.Empty;
				return;
			}

			// A fresh random 24-byte salt is drawn on each call, so setting the same password
			// twice stores different strings.
			byte[] salt = new byte[24];
			RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider();
			rngCsp.GetBytes(salt);

			Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt);
			const int iterations = 1000;
			pbkdf2.IterationCount = iterations;
			byte[] hash = pbkdf2.GetBytes(24);

			// Stored as iterations:salt:hash, with salt and hash in Base64; IsPassword reads the
			// iteration count back from this string.
			m_passwordHash = iterations + ":" + Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
		}

		public bool HasPassword()
		{
			return !string.IsNullOrEmpty(m_passwordHash);
		}
		
		public bool IsPassword(string password)
		{
			// Expects the three-part string from SetPassword. Call it only when HasPassword is
			// true, because an empty hash has no number to parse.
			string[] split = m_passwordHash.Split(':');
			int iterations = Int32.Parse(split[0]);
			byte[] salt = Convert.FromBase64String(split[1]);
			byte[] hash = Convert.FromBase64String(split[2]);

			Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt);
			pbkdf2.IterationCount = iterations;
			byte[] testHash = pbkdf2.GetBytes(hash.Length);

			// The length difference and every byte pair are folded into diff with no early exit,
			// so the loop runs the same length whether the first or the last byte differs.
			uint diff = (uint)hash.Length ^ (uint)testHash.Length;
			for (int i = 0; i < hash.Length && i < testHash.Length; i++)
			{
				diff |= (uint)hash[i] ^ (uint)testHash[i];
			}

			return diff == 0;
		}
	}
}
