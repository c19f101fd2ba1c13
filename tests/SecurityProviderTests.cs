/*
 * Checks the vault encryption providers picked by name: each round-trips a small connection XML
 * without leaving its text readable, the shared-password ones fail with another master key and
 * salt each encryption, an unknown name throws, and the current provider follows the data source
 * settings.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace RemoteDesktopManager.Tests
{
    public class SecurityProviderTests
    {
        /// <summary>
        /// Holds the word "web", which must not appear in the encrypted text.
        /// </summary>
        private const string Data = "<ArrayOfConnection><Connection><Name>web</Name></Connection></ArrayOfConnection>";

        [Theory]
        [InlineData("Basic")]
        [InlineData("Default")]
        [InlineData("SharedPassword")]
        [InlineData("SharedPasswordLegacy")]
        public void Encrypt_ThenDecrypt_GivesTheDataBack_WithoutShowingIt(string name)
        {
            var provider = SecurityProviderManager.CreateSecurityProvider(name);
            provider.MasterKey = "right key";

            var encrypted = provider.Encrypt(Data);

            Assert.DoesNotContain("web", encrypted);
            Assert.Equal(Data, provider.Decrypt(encrypted));
        }

        [Theory]
        [InlineData("SharedPassword")]
        [InlineData("SharedPasswordLegacy")]
        public void Decrypt_WithAnotherMasterKey_DoesNotGiveTheDataBack(string name)
        {
            var provider = SecurityProviderManager.CreateSecurityProvider(name);
            provider.MasterKey = "right key";
            var encrypted = provider.Encrypt(Data);

            // The same provider instance with its master key changed, so only the key differs from
            // the encryption.
            provider.MasterKey = "wrong key";

            // AES-CBC finds a wrong key by its padding, which a wrong key still passes about once in 256 tries:
            // then the text is garbage (and the vault's XML does not load), never the data.
            string decrypted = null;
            try
            {
                decrypted = provider.Decrypt(encrypted);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
            }

            Assert.NotEqual(Data, decrypted);
        }

        [Fact]
        public void SharedPassword_UsesANewSaltEachTime()
        {
            var provider = SecurityProviderManager.CreateSecurityProvider("SharedPassword");
            provider.MasterKey = "key";

            // Two encryptions of the same data under the same key must differ.
            Assert.NotEqual(provider.Encrypt(Data), provider.Encrypt(Data));
        }

        [Fact]
        public void UnknownProvider_Throws_TheConfiguredProviderMessage()
        {
            // The factory and the lookup both throw a plain Exception with the same message.
            var create = Assert.Throws<Exception>(() => SecurityProviderManager.CreateSecurityProvider("Nope"));
            var find = Assert.Throws<Exception>(() => SecurityProviderManager.FindSecurityProvider("Nope"));

            Assert.Equal("Unable to find the configured security provider: Nope", create.Message);
            Assert.Equal(create.Message, find.Message);
        }

        [Fact]
        public void Provider_FollowsTheDataSourceSettings()
        {
            TestEnvironment.Reset();
            // After a reset the current provider is None.
            Assert.Equal("None", SecurityProviderManager.Provider.Name);

            DataSourceManager.DataSourceSettings.SecurityProviderName = "Basic";
            // Clear makes the next read of Provider take the new setting.
            SecurityProviderManager.Clear();

            Assert.Equal("Basic", SecurityProviderManager.Provider.Name);
            // Providers lists exactly these five, in this order.
            Assert.Equal(new[] { "None", "Basic", "Default", "SharedPassword", "SharedPasswordLegacy" }, SecurityProviderManager.Providers.Select(p => p.Name));
        }
    }
}
