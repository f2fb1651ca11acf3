/*
 * Encrypts and decrypts text with AES in CBC mode and PKCS7 padding, using the SHA-256 hash of a
 * key string as the key. encrypt and decrypt take the key string from the caller. encryptData,
 * decryptData, getEncryptedData and getDecryptedData all pass the class constant instead, so text
 * from either encrypting method opens with either decrypting one. createAes turns any string into
 * a 32-byte key, so both ends must hash the same string in UTF-8.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace QuaneVel.Security
{
    /// <summary>
    /// AES-256-CBC of the stored settings and of the broker's JSON_AES bodies. The key is the
    /// SHA-256 of the llaveAES sent in the dynamic key exchange; a random IV stands before the
    /// cipher text, and the whole is Base64 text.
    /// </summary>
    public class AESExchange
    {
        private const string llaveAES = "<AES_KEY_PLACEHOLDER>";

        public static string encryptData(string text)
        {
            return encrypt(text, llaveAES);
        }

        public static string decryptData(string text)
        {
            return decrypt(text, llaveAES);
        }

        public static string getEncryptedData(string text)
        {
            return encrypt(text, llaveAES);
        }

        public static string getDecryptedData(string text)
        {
            return decrypt(text, llaveAES);
        }

        public static string encrypt(string text, string llave)
        {
            using (Aes aes = createAes(llave))
            using (MemoryStream output = new MemoryStream())
            {
                // The IV goes first because decrypt reads the first block as the IV. Aes.Create
                // has already given it a random value.
                output.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    crypto.Write(plain, 0, plain.Length);
                }
                // ToArray runs only after the CryptoStream is disposed, which writes the padded
                // final block; a closed MemoryStream still allows ToArray. For example, 5 bytes of
                // text become 16 IV bytes plus 16 cipher bytes, or 44 Base64 characters.
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string decrypt(string text, string llave)
        {
            // Bad Base64 throws FormatException. Input shorter than 16 bytes, empty text included,
            // makes Array.Copy throw.
            byte[] cipher = Convert.FromBase64String(text);
            using (Aes aes = createAes(llave))
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(cipher, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    // A wrong key usually fails the padding check and throws
                    // CryptographicException rather than returning text.
                    byte[] plain = decryptor.TransformFinalBlock(cipher, iv.Length, cipher.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static Aes createAes(string llave)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(llave));
            }
            return aes;
        }
    }
}
