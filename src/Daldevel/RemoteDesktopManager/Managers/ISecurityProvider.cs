namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Protects the data of a data source: what is saved is encrypted, what is loaded decrypted.
    /// </summary>
    public interface ISecurityProvider
    {
        string Name { get; }

        /// <summary>
        /// True when the provider needs a master key from the user.
        /// </summary>
        bool RequiresMasterKey { get; }

        string MasterKey { get; set; }

        ISecurityProvider Clone();

        /// <summary>
        /// Decrypt must give back exactly what Encrypt was given, since saved data is read back
        /// through it.
        /// </summary>
        string Encrypt(string data);

        /// <summary>
        /// Decrypts data; throws when the data can't be decrypted (e.g. a wrong master key).
        /// </summary>
        string Decrypt(string data);
    }
}
