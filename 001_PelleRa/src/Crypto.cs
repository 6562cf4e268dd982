/*
 * Encrypts and decrypts strings with Rijndael through the ICPDev_CryptoProvider interface, using a
 * 32-byte key derived from a password and salt by PasswordDeriveBytes. Text is turned into UTF-16
 * bytes, and the cipher text travels as Base64. Decryption needs the same password, salt and IV
 * that were used to encrypt.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using PelleRa.Public;

namespace PelleRa
{
    static class Crypto
    {
        /// <summary>
        /// Adapts RijndaelManaged to the provider interface so the two string methods only depend
        /// on ICPDev_CryptoProvider.
        /// </summary>
        class RijndaelProvider : ICPDev_CryptoProvider
        {
            RijndaelManaged mem;
            public RijndaelProvider() { mem = new RijndaelManaged(); }
            ICryptoTransform PelleRa.Public.ICPDev_CryptoProvider.CreateEncryptor(byte[] p, byte[] iv) { return mem.CreateEncryptor(p, iv); }
            ICryptoTransform PelleRa.Public.ICPDev_CryptoProvider.CreateDecryptor(byte[] p, byte[] iv) { return mem.CreateDecryptor(p, iv); }
        }
        internal static string EncryptString(string in_t, string pwd, byte[] iv, byte[] salt)
        {
            ICPDev_CryptoProvider rm = CreateProvider();
            byte[] inputByteArray = Encoding.Unicode.GetBytes(in_t);
            PasswordDeriveBytes derivedKey = new PasswordDeriveBytes(pwd, salt);
            using (ICryptoTransform desencrypt = rm.CreateEncryptor(derivedKey.GetBytes(32), iv))
            using (MemoryStream ms = new MemoryStream())
            using (CryptoStream cs = new CryptoStream(ms, desencrypt, CryptoStreamMode.Write))
            {
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // Writes the final padded block; without it the last part of the data would be
                // missing from the stream.
                cs.FlushFinalBlock();
                return Convert.ToBase64String(ms.ToArray());
            }
        }
        internal static string DecryptString(string in_t, string key, byte[] iv, byte[] salt)
        {
            ICPDev_CryptoProvider rm = CreateProvider();
            byte[] inputByteArray = Convert.FromBase64String(in_t);
            PasswordDeriveBytes derivedKey = new PasswordDeriveBytes(key, salt);
            using (ICryptoTransform desdecrypt = rm.CreateDecryptor(derivedKey.GetBytes(32), iv))
            using (MemoryStream ms = new MemoryStream(inputByteArray))
            using (CryptoStream cs = new CryptoStream(ms, desdecrypt, CryptoStreamMode.Read))
            {
                // The buffer is sized to the cipher text, which is never shorter than the unpadded
                // plain text.
                byte[] poin = new byte[inputByteArray.Length];
                int readed = 0, n;
                while ((n = cs.Read(poin, readed, poin.Length - readed)) > 0) readed += n;
                return Encoding.Unicode.GetString(poin, 0, readed);
            }
        }
        private static ICPDev_CryptoProvider CreateProvider()
        {
            return new RijndaelProvider();
        }
    }
}
