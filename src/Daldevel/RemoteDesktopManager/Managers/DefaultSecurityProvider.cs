/*
 * Encrypts with the base AES helper under a key hashed once from a fixed string when the class is
 * first used. No prefix is written, which is why Decrypt reads the IV from offset 0.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Encrypts the data with AES under the application's own key.
    /// </summary>
    public class DefaultSecurityProvider : BaseSecurityProvider
    {
        private static readonly byte[] applicationKey = Sha256("Daldevel.RemoteDesktopManager.DefaultSecurityProvider");

        public override string Name => "Default";

        public override string Encrypt(string data)
        {
            return AesEncrypt(data, applicationKey, new byte[0]);
        }

        public override string Decrypt(string data)
        {
            return AesDecrypt(Convert.FromBase64String(data), 0, applicationKey);
        }
    }
}
