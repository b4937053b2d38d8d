/*
 * Encrypts UTF-8 text to Base64 and back with a key and IV fixed at construction. Encrypt and
 * Decrypt each write through a CryptoStream into a MemoryStream and read the buffer only after
 * that stream is closed. The provider uses its default CBC mode with PKCS7 padding.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BRILEVIO.Addons
{
    /// <summary>
    /// Triple DES (CBC) over UTF-8 text; the cipher text travels and is stored as Base64.
    /// </summary>
    public class cTripleDES
    {
        /// <summary>
        /// Both arrays are kept by reference, so later changes to the caller's arrays change what
        /// this instance uses.
        /// </summary>
        private readonly byte[] _key;
        private readonly byte[] _iv;

        public cTripleDES(byte[] key, byte[] iv)
        {
            _key = key;
            _iv = iv;
        }

        public string Encrypt(string plainText)
        {
            using (var des = new TripleDESCryptoServiceProvider())
            using (var ms = new MemoryStream())
            {
                // Disposing this CryptoStream before ms.ToArray() writes the final padded block;
                // reading the buffer inside this block would miss it.
                using (var cs = new CryptoStream(ms, des.CreateEncryptor(_key, _iv), CryptoStreamMode.Write))
                {
                    byte[] input = Encoding.UTF8.GetBytes(plainText);
                    cs.Write(input, 0, input.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public string Decrypt(string cipherText)
        {
            using (var des = new TripleDESCryptoServiceProvider())
            using (var ms = new MemoryStream())
            {
                // Closing this stream finishes decryption and strips the padding, so a wrong key
                // or damaged input may throw at that point.
                using (var cs = new CryptoStream(ms, des.CreateDecryptor(_key, _iv), CryptoStreamMode.Write))
                {
                    // Text that is not valid Base64 throws a FormatException before any
                    // decryption.
                    byte[] input = Convert.FromBase64String(cipherText);
                    cs.Write(input, 0, input.Length);
                }
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
