using System;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Only encodes the data (Base64), so that it is not readable at a glance.
    /// </summary>
    public class BasicSecurityProvider : BaseSecurityProvider
    {
        public override string Name => "Basic";

        public override string Encrypt(string data)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
        }

        public override string Decrypt(string data)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(data));
        }
    }
}
