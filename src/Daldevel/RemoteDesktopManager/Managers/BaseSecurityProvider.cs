/*
 * Base for the security providers: subclasses supply a name and Encrypt/Decrypt, and can build on
 * the shared AES and SHA-256 helpers. AES output is Base64 of a caller-chosen prefix, then a fresh
 * 16-byte IV, then the cipher text. Decryption reads the IV at a given offset, so the offset
 * passed to AesDecrypt must equal the length of the prefix used when encrypting.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public abstract class BaseSecurityProvider : ISecurityProvider
    {
        public abstract string Name { get; }

        public virtual bool RequiresMasterKey => false;

        public string MasterKey { get; set; }

        /// <summary>
        /// MemberwiseClone gives a shallow copy, so the clone starts with the same MasterKey, but
        /// setting its MasterKey later leaves the original unchanged.
        /// </summary>
        public ISecurityProvider Clone()
        {
            return (ISecurityProvider)MemberwiseClone();
        }

        public abstract string Encrypt(string data);

        public abstract string Decrypt(string data);

        /// <summary>
        /// AES-256-CBC: the prefix and a random IV come before the cipher text, all in Base64.
        /// </summary>
        protected static string AesEncrypt(string data, byte[] key, byte[] prefix)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                // A new IV on every call makes two encryptions of the same text differ; the IV is
                // carried in the output so that AesDecrypt can recover it.
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plain = Encoding.UTF8.GetBytes(data);
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    // Example with an empty prefix: 5 bytes of text pad to one 16-byte block under
                    // the default PKCS7 padding, giving 16 IV bytes plus 16 cipher bytes, 32 in
                    // all, which is 44 Base64 characters.
                    return Convert.ToBase64String(prefix.Concat(aes.IV).Concat(cipher).ToArray());
                }
            }
        }

        protected static string AesDecrypt(byte[] input, int offset, byte[] key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                // The 16 bytes right after the prefix are the IV; every byte after them is cipher
                // text.
                aes.IV = input.Skip(offset).Take(16).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plain = decryptor.TransformFinalBlock(input, offset + 16, input.Length - offset - 16);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        protected static byte[] Sha256(string value)
        {
            using (var sha = SHA256.Create())
            {
                // A null value is hashed as the empty string; the 32-byte result is the right size
                // for an AES-256 key.
                return sha.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty));
            }
        }
    }
}
