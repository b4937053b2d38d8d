// STAND-IN: replacement for the outside library `crypt` (class crypt.Crypt), which is not part of
// this code base. Only the member the code calls is here: Decrypt(cipherText, key), as
// LicenseController uses it. It really decrypts: Triple DES (ECB, PKCS7) with a key made from the
// key text (MD5 of its UTF-8 bytes), cipher text in Base64, plain text in UTF-8. It has no
// Encrypt: nothing here makes licence keys.
using System;
using System.Security.Cryptography;
using System.Text;

namespace crypt
{
    public class Crypt
    {
        /// <summary>
        /// Returns the plain text of a Base64 cipher text. Throws FormatException when the text
        /// is not Base64 and CryptographicException when it does not decrypt with the key.
        /// </summary>
        public string Decrypt(string cipherText, string key)
        {
            byte[] cipher = Convert.FromBase64String(cipherText);
            using (var md5 = new MD5CryptoServiceProvider())
            using (var des = new TripleDESCryptoServiceProvider())
            {
                des.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform decryptor = des.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(cipher, 0, cipher.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
