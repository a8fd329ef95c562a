/*
 * Encrypts and decrypts strings with Rijndael, using a key and IV derived from a password. Text is
 * UTF-8 encoded, encrypted in memory and stored as Base64. Every call derives the same key and IV
 * for the same password, so Decrypt reverses Encrypt. Null or empty input gives "".
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace FenreRa.dataproxy
{
    internal static class Crypto
    {
        /// <summary>
        /// Every key derivation uses this fixed salt. Changing it breaks decryption of existing
        /// data.
        /// </summary>
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes ("Xamarin.iOS Version: 7.0.6.168");

		internal static string Encrypt(string textToEncrypt, string encryptionPassword)
		{
			RijndaelManaged algorithm = GetAlgorithm(encryptionPassword);
		    // The algorithm is built before this check, so even empty input pays for the key
		    // derivation.
		    if (textToEncrypt == null || textToEncrypt == "") return "";
            byte[] finalBytes;
            using (var transform = algorithm.CreateEncryptor(algorithm.Key, algorithm.IV))
            {
                finalBytes = InMemoryCrypt(Encoding.UTF8.GetBytes(textToEncrypt), transform);
            }

            // With the default PKCS7 padding, 5 bytes of text become one 16-byte block, which is
            // 24 Base64 characters.
            return Convert.ToBase64String(finalBytes);
        }

        internal static string Decrypt(string encryptedText, string encryptionPassword) 
        {
            RijndaelManaged algorithm = GetAlgorithm(encryptionPassword);
            if (encryptedText == null || encryptedText == "") return "";

            byte[] finalBytes;
            using (var transform = algorithm.CreateDecryptor(algorithm.Key, algorithm.IV))
            {
                finalBytes = InMemoryCrypt(Convert.FromBase64String(encryptedText), transform);
            }

            return Encoding.UTF8.GetString(finalBytes);
        }

        private static byte[] InMemoryCrypt(byte[] data, ICryptoTransform transform)
        {
            var memory = new MemoryStream();

            // Disposing the CryptoStream flushes the final padded block. ToArray must therefore
            // run after the using block, and it still works after the MemoryStream is closed.
            using (Stream stream = new CryptoStream (memory, transform, CryptoStreamMode.Write))
            {
                stream.Write(data, 0, data.Length);
            }

            return memory.ToArray();
        }

        private static RijndaelManaged GetAlgorithm(string encryptionPassword)
		{
			// This is PBKDF2 with the default iteration count. The key and IV are taken in this
			// order from one output stream.
			var key = new Rfc2898DeriveBytes(encryptionPassword, Salt);
		    var algorithm = new RijndaelManaged();

			// The default RijndaelManaged sizes of 256-bit key and 128-bit block give 32 key bytes
			// and then 16 IV bytes.
			int bytesForKey = algorithm.KeySize / 8;
			int bytesForIV = algorithm.BlockSize / 8;
			algorithm.Key = key.GetBytes(bytesForKey);
		    algorithm.IV = key.GetBytes(bytesForIV);

			return algorithm;
		}
    }
}
