/*
 * Checks the type descriptors: the API key credential resolver and its clipboard and HTML export,
 * and the lists of registered document, folder and credential descriptors.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace RemoteDesktopManager.Tests
{
    public class DescriptorTests
    {
        /// <summary>
        /// Builds an unsaved API key credential entry with an ID, a key and a URL.
        /// </summary>
        private static Connection ApiKeyEntry()
        {
            var connection = new Connection { ConnectionType = ConnectionType.Credential, Name = "api" };
            connection.Credentials.APIID = "id-1";
            connection.Credentials.APIKey = "secret-key";
            connection.Credentials.APIUrl = "https://api.example.test/";
            return connection;
        }

        [Fact]
        public void ApiKeyResolver_GivesTheApiIdAndKey_UnlessNoResolution()
        {
            var connection = ApiKeyEntry();
            var resolver = new ApiKeyCredentialResolverConnectionTypeDescriptor().CreateResolver(connection.Credentials);

            // For the host destination, the resolver gives the API ID as the user name and the API
            // key as the password.
            Assert.True(resolver.Execute(connection, null, CredentialRepositoryDestination.Host));
            Assert.Equal("id-1", resolver.UserName);
            Assert.Equal("secret-key", resolver.Password);

            // In NoResolution mode, Execute returns false.
            resolver.CredentialResolveMode = CredentialResolveMode.NoResolution;
            Assert.False(resolver.Execute(connection, null, CredentialRepositoryDestination.Host));
        }

        [Fact]
        public void ApiKeyDescriptor_CopiesTheKey_AndExportsRowsWithTheKeyMasked()
        {
            TestEnvironment.Reset();
            var descriptor = new ApiKeyCredentialResolverConnectionTypeDescriptor();
            var connection = ApiKeyEntry();

            // Clipboard index 0 copies the API key.
            descriptor.ExecuteCustomClipboard(connection, 0);
            var html = descriptor.ExportToHtml(connection, new HtmlExportParameters());

            Assert.Equal("secret-key", Gtk.Clipboard.Get(Gdk.Selection.Clipboard).WaitForText());
            Assert.Contains("id-1", html);
            Assert.Contains("href=\"https://api.example.test/\"", html);
            // The key is left out of the HTML unless IncludePasswords is set, while the URL is
            // written as a link.
            Assert.DoesNotContain("secret-key", html);
            Assert.Contains("secret-key", descriptor.ExportToHtml(connection, new HtmlExportParameters { IncludePasswords = true }));
            // Index 1 has no clipboard text.
            Assert.Null(descriptor.GetCustomClipboardText(connection, 1));
        }

        [Fact]
        public void Registries_ListTheirDescriptors()
        {
            // Document descriptors are listed in this order.
            Assert.Equal(new[] { typeof(TextPlainDocumentTypeDescriptor), typeof(TextRtfDocumentTypeDescriptor), typeof(VisioDocumentTypeDescriptor), typeof(WordDocumentTypeDescriptor) },
                DocumentTypeService.Descriptors.Select(d => d.GetType()));
            Assert.Contains(GroupConnectionTypeManager.Descriptors, d => d is GroupCompanyConnectionTypeDescriptor && d.VariablePrefix == "COMPANY");
            Assert.IsType<ApiKeyCredentialResolverConnectionTypeDescriptor>(CredentialTypeManager.Find(CredentialResolverConnectionType.ApiKey, null));
            Assert.True(new WordDocumentTypeDescriptor().IsDeprecated);
            Assert.Equal(".txt", new TextPlainDocumentTypeDescriptor().DefaultExtension);
        }
    }
}
