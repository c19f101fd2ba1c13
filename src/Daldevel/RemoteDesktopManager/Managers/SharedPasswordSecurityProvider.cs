/*
 * Encrypts data with a 256-bit AES key derived by PBKDF2 with SHA-256 from the master key and a
 * fresh random salt. Decrypt expects Base64 text whose first 16 bytes are that salt.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Encrypts the data with AES under a key derived (PBKDF2) from the master key the user gives.
    /// </summary>
    public class SharedPasswordSecurityProvider : BaseSecurityProvider
    {
        private const int SaltSize = 16;
        /// <summary>
        /// Changing the iteration count or the salt size makes data saved earlier impossible to
        /// decrypt.
        /// </summary>
        private const int Iterations = 10000;

        public override string Name => "SharedPassword";

        public override bool RequiresMasterKey => true;

        public override string Encrypt(string data)
        {
            var salt = new byte[SaltSize];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            // A new salt per call means the same text encrypts differently each time.
            return AesEncrypt(data, DeriveKey(salt), salt);
        }

        public override string Decrypt(string data)
        {
            var input = Convert.FromBase64String(data);
            // Reads the salt back from the head of the decoded bytes to derive the same key, then
            // decrypts what follows the first SaltSize bytes.
            return AesDecrypt(input, SaltSize, DeriveKey(input.Take(SaltSize).ToArray()));
        }

        private byte[] DeriveKey(byte[] salt)
        {
            // A null master key is treated as an empty password.
            using (var pbkdf2 = new Rfc2898DeriveBytes(MasterKey ?? string.Empty, salt, Iterations, HashAlgorithmName.SHA256))
            {
                return pbkdf2.GetBytes(32);
            }
        }
    }
}
