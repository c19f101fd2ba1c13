/*
 * Edits a private key with the row helpers of the SSH shell settings base. The DataPrivateKey
 * given to the constructor fills the widgets. GetPrivateKey builds a fresh key from the widgets
 * and leaves the given one unchanged. Save uses GetPrivateKey and copies its values into the
 * connection's terminal settings.
 */
using Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections
{
    /// <summary>
    /// A private key: its type, file or data, passphrase and whether the passphrase is asked.
    /// </summary>
    public class PrivateKeySettingsView : BaseSshShellConnectionSettingsView
    {
        /// <summary>
        /// Kept only to supply the values shown at construction and the linked entry id that
        /// GetPrivateKey carries over.
        /// </summary>
        private readonly DataPrivateKey privateKey;
        private readonly ComboBox cbType;
        private readonly Entry txtFileName;
        private readonly TextView txtData = new TextView();
        private readonly Entry txtPassPhrase;
        private readonly CheckButton chkPromptForPassPhrase;

        public PrivateKeySettingsView(DataPrivateKey privateKey)
        {
            this.privateKey = privateKey;
            cbType = AddCombo("Private key", privateKey.PrivateKeyType, PrivateKeyType.Keepass, PrivateKeyType.Private);
            txtFileName = AddEntry("File", privateKey.PrivateKeyFileName);
            // Null key data is shown as an empty text.
            txtData.Buffer.Text = privateKey.PrivateKeyData ?? string.Empty;
            AddRow("Data", new ScrolledWindow { txtData });
            txtPassPhrase = AddEntry("Passphrase", privateKey.PrivateKeyPassPhrase, true);
            chkPromptForPassPhrase = AddCheck("Prompt for the passphrase", privateKey.PrivateKeyPromptForPassPhrase);
        }

        /// <summary>
        /// The key as the fields give it (the linked entry, if any, is kept).
        /// </summary>
        public DataPrivateKey GetPrivateKey()
        {
            // Returns a new object instead of changing privateKey, so a caller can compare the
            // edited key with the original or throw it away. Only the linked entry id comes from
            // the original, because no widget edits it.
            return new DataPrivateKey
            {
                PrivateKeyType = GetValue<PrivateKeyType>(cbType),
                PrivateKeyFileName = txtFileName.Text,
                PrivateKeyData = txtData.Buffer.Text,
                PrivateKeyPassPhrase = txtPassPhrase.Text,
                PrivateKeyPromptForPassPhrase = chkPromptForPassPhrase.Active,
                PrivateKeyConnectionID = privateKey.PrivateKeyConnectionID
            };
        }

        /// <summary>
        /// Writes the key back into the terminal settings.
        /// </summary>
        public override bool Save(Connection connection)
        {
            // Only the five edited values reach connection.Terminal. The linked entry id that
            // GetPrivateKey carries is not written here.
            var key = GetPrivateKey();
            var terminal = connection.Terminal;
            terminal.PrivateKeyType = key.PrivateKeyType;
            terminal.PrivateKeyFileName = key.PrivateKeyFileName;
            terminal.PrivateKeyData = key.PrivateKeyData;
            terminal.PrivateKeyPassPhrase = key.PrivateKeyPassPhrase;
            terminal.PrivateKeyPromptForPassPhrase = key.PrivateKeyPromptForPassPhrase;
            return true;
        }
    }
}
