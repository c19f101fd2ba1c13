/*
 * Builds a read-only SecureString from a plain string one character at a time; null gives an empty
 * secret rather than an error.
 */
using System.Security;

namespace Daldevel.RemoteDesktopManager
{
    public static class SecretStringUtils
    {
        public static SecureString FromString(string value)
        {
            var secret = new SecureString();
            foreach (var c in value ?? string.Empty)
            {
                secret.AppendChar(c);
            }

            // Once read-only, any later AppendChar on the result throws InvalidOperationException.
            secret.MakeReadOnly();
            return secret;
        }

        public static SecureString ToSecretString(this string value)
        {
            return FromString(value);
        }
    }
}
