using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The older shared password provider: the AES key is a single SHA-256 of the master key.
    /// </summary>
    public class SharedPasswordSecurityProviderLegacy : BaseSecurityProvider
    {
        public override string Name => "SharedPasswordLegacy";

        public override bool RequiresMasterKey => true;

        public override string Encrypt(string data)
        {
            // No salt: a given master key always yields the same key, and the offset of 0 in
            // Decrypt matches this empty salt.
            return AesEncrypt(data, Sha256(MasterKey), new byte[0]);
        }

        public override string Decrypt(string data)
        {
            return AesDecrypt(Convert.FromBase64String(data), 0, Sha256(MasterKey));
        }
    }
}
