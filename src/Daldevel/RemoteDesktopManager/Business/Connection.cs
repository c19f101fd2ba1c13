/*
 * Models one vault entry as an XML-serializable tree. Each Connection carries its kind, folder
 * path, credential links and one settings object per kind, and nests sub connections in Children.
 * The constructor fills every settings object and the Children list, so the kind-dependent
 * accessors do not meet a null part on a new entry. Parent and DataSourceID are runtime links kept
 * out of the XML, so Clone restores them itself after its serialize round trip, and the derived
 * folder and name properties all parse Group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An entry of a vault: a folder, a session, a credential, a document...
    /// </summary>
    [Serializable]
    public class Connection
    {
        /// <summary>
        /// Built once and reused by every Clone, since constructing an XmlSerializer is costly.
        /// </summary>
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(Connection));

        public Connection()
        {
            // A new entry gets a fresh random id. XML deserialization also runs this constructor,
            // then overwrites the id and any other stored property; properties absent from the XML
            // keep these defaults.
            ID = Guid.NewGuid();
            Name = string.Empty;
            Group = string.Empty;
            Children = new List<Connection>();
            Credentials = new CredentialsConnection();
            DataEntry = new DataEntryConnection();
            Document = new DocumentConnection();
            Events = new ConnectionEvents();
            GroupDetails = new GroupDetails();
            IDrac = new IDracConnection();
            ILO = new ILOConnection();
            Jump = new JumpConnection();
            MetaInformation = new MetaInformation();
            ProxyTunnel = new ProxyTunnelConnection();
            Putty = new PuttyConnection();
            Sync = new SyncConnection();
            Template = new TemplateConnection();
            Terminal = new TerminalConnection();
            Tools = new ToolsConnection();
            VPN = new VPNConnection();
            Web = new WebConnection();
        }

        #region Properties

        public Guid ID { get; set; }

        public string Name { get; set; }

        public ConnectionType ConnectionType { get; set; }

        public string ConnectionSubType { get; set; }

        public int SubMode { get; set; }

        /// <summary>
        /// The folder path of the entry; for a folder entry, its own full path.
        /// </summary>
        public string Group { get; set; }

        public string Description { get; set; }

        public byte[] Image { get; set; }

        public bool IsPrivate { get; set; }

        public bool IsFavorite { get; set; }

        public bool OpenCommentPrompt { get; set; }

        public bool OpenCommentRequired { get; set; }

        public bool OpenCommentTicketRequired { get; set; }

        public string CredentialConnectionID { get; set; }

        public string CredentialConnectionSavedPath { get; set; }

        public string CredentialConnectionGroup { get; set; }

        public string CredentialDynamicValue { get; set; }

        public string CredentialDynamicDescription { get; set; }

        public string CredentialPrivateVaultSearchString { get; set; } = string.Empty;

        public CredentialInheritedMode CredentialInheritedMode { get; set; }

        public string PersonalConnectionID { get; set; }

        public string PamCredentialID { get; set; }

        public string PamCredentialName { get; set; }

        /// <summary>
        /// Serialized as an element named Connections. After deserialization the children have no
        /// Parent until something sets it, as Clone does.
        /// </summary>
        [XmlArray("Connections")]
        public List<Connection> Children { get; set; }

        public CredentialsConnection Credentials { get; set; }

        public DataEntryConnection DataEntry { get; set; }

        public DocumentConnection Document { get; set; }

        public ConnectionEvents Events { get; set; }

        public GroupDetails GroupDetails { get; set; }

        public IDracConnection IDrac { get; set; }

        public ILOConnection ILO { get; set; }

        public JumpConnection Jump { get; set; }

        public MetaInformation MetaInformation { get; set; }

        public ProxyTunnelConnection ProxyTunnel { get; set; }

        public PuttyConnection Putty { get; set; }

        public SyncConnection Sync { get; set; }

        public TemplateConnection Template { get; set; }

        public TerminalConnection Terminal { get; set; }

        public ToolsConnection Tools { get; set; }

        public VPNConnection VPN { get; set; }

        public WebConnection Web { get; set; }

        /// <summary>
        /// Kept out of the XML, so a deserialized copy holds an empty Guid until it is assigned
        /// again.
        /// </summary>
        [XmlIgnore]
        public Guid DataSourceID { get; set; }

        /// <summary>
        /// Kept out of the XML, since serializing it would loop from child back to parent.
        /// </summary>
        [XmlIgnore]
        public Connection Parent { get; set; }

        [XmlIgnore]
        public bool IsChild => Parent != null;

        /// <summary>
        /// The main folder of the entry (the first one when several are given).
        /// </summary>
        [XmlIgnore]
        public string GroupMain => (Group ?? string.Empty).Split(';')[0];

        /// <summary>
        /// A folder entry's Group is its own path, so its parent folder is the directory part of
        /// GroupMain as computed by FileService.GetDirectoryName. Any other entry already sits in
        /// GroupMain.
        /// </summary>
        [XmlIgnore]
        public string ParentGroupName => ConnectionType == ConnectionType.Group ? Kernel.FileService.GetDirectoryName(GroupMain) : GroupMain;

        /// <summary>
        /// A folder entry is shown by its own name, and any other entry by its main folder.
        /// </summary>
        [XmlIgnore]
        public string GroupNameFormatted => ConnectionType == ConnectionType.Group ? Name : GroupMain;

        /// <summary>
        /// Recomputed from Name on each read, with variables replaced in the context of this entry.
        /// </summary>
        [XmlIgnore]
        public string NameExpanded => VariableManager.ReplaceVariables(Name, this);

        /// <summary>
        /// Example: an entry named "Web01" with Group "Servers;Shared" gives "Servers\Web01", and
        /// with an empty Group it gives "Web01". A folder entry gives its GroupMain, such as
        /// "Servers", and ignores Name.
        /// </summary>
        [XmlIgnore]
        public string NameFull => ConnectionType == ConnectionType.Group || string.IsNullOrEmpty(GroupMain) ? (ConnectionType == ConnectionType.Group ? GroupMain : Name) : GroupMain + "\\" + Name;

        /// <summary>
        /// True for any Group holding a semicolon, such as "A;B"; IsShortcutRoot below is its plain
        /// negation.
        /// </summary>
        [XmlIgnore]
        public bool IsShortcut => (Group ?? string.Empty).Contains(";");

        [XmlIgnore]
        public bool IsShortcutRoot => !IsShortcut;

        /// <summary>
        /// Resolved through ImageManager on each read, not cached on the entry.
        /// </summary>
        [XmlIgnore]
        public IImage SmallImage => ImageManager.GetSmallImage(ImageManager.GetImageIndex(this));

        [XmlIgnore]
        public IImage LargeImage => ImageManager.GetLargeImage(this);

        /// <summary>
        /// The user name of the host this entry stands for, kept in the part of its kind.
        /// </summary>
        [XmlIgnore]
        public string HostUserName
        {
            get
            {
                // Reads from the settings object of the entry's kind. The getter and setter use
                // the same mapping, so a value written under one ConnectionType is not seen after
                // ConnectionType changes.
                switch (ConnectionType)
                {
                    case ConnectionType.Group: return GroupDetails.UserName;
                    case ConnectionType.Credential: return Credentials.UserName;
                    case ConnectionType.DataEntry: return DataEntry.UserName;
                    case ConnectionType.Web: return Web.UserName;
                    // Every kind not listed, sessions included, uses the Terminal part, whose
                    // property is spelled Username.
                    default: return Terminal.Username;
                }
            }
            set
            {
                // Writes to the same part the getter reads, for the same kinds.
                switch (ConnectionType)
                {
                    case ConnectionType.Group: GroupDetails.UserName = value; break;
                    case ConnectionType.Credential: Credentials.UserName = value; break;
                    case ConnectionType.DataEntry: DataEntry.UserName = value; break;
                    case ConnectionType.Web: Web.UserName = value; break;
                    default: Terminal.Username = value; break;
                }
            }
        }

        [XmlIgnore]
        public string HostPassword
        {
            get
            {
                // Same mapping of kinds to parts as HostUserName.
                switch (ConnectionType)
                {
                    case ConnectionType.Group: return GroupDetails.Password;
                    case ConnectionType.Credential: return Credentials.Password;
                    case ConnectionType.DataEntry: return DataEntry.Password;
                    case ConnectionType.Web: return Web.Password;
                    default: return Terminal.Password;
                }
            }
            set
            {
                switch (ConnectionType)
                {
                    case ConnectionType.Group: GroupDetails.Password = value; break;
                    case ConnectionType.Credential: Credentials.Password = value; break;
                    case ConnectionType.DataEntry: DataEntry.Password = value; break;
                    case ConnectionType.Web: Web.Password = value; break;
                    default: Terminal.Password = value; break;
                }
            }
        }

        [XmlIgnore]
        public string HostDomain
        {
            // Only two parts are used here. Folders keep the domain in GroupDetails, and every
            // other kind, Web and DataEntry included, keeps it in Credentials.
            get { return ConnectionType == ConnectionType.Group ? GroupDetails.Domain : Credentials.Domain; }
            set
            {
                if (ConnectionType == ConnectionType.Group)
                {
                    GroupDetails.Domain = value;
                }
                else
                {
                    Credentials.Domain = value;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Deep copy of the entry.
        /// </summary>
        /// <param name="keepID">Keep the same ID, else a new one is given.</param>
        /// <param name="keepChildren">Keep the sub connections.</param>
        public Connection Clone(bool keepID, bool keepChildren)
        {
            Connection clone;
            using (var stream = new MemoryStream())
            {
                // The XML round trip deep-copies every serialized property, including the whole
                // Children tree. Everything marked XmlIgnore is lost, which is why the next lines
                // reassign it.
                serializer.Serialize(stream, this);
                stream.Position = 0;
                clone = (Connection)serializer.Deserialize(stream);
            }

            // The clone points to the same parent but is not added to that parent's Children.
            clone.Parent = Parent;
            clone.DataSourceID = DataSourceID;
            // With keepID false only the top entry gets a new id; cloned children keep the ids of
            // the originals.
            if (!keepID)
            {
                clone.ID = Guid.NewGuid();
            }

            if (!keepChildren)
            {
                clone.Children.Clear();
            }

            // Direct children come back from the XML without a Parent, so each is pointed at the
            // clone.
            foreach (var child in clone.Children)
            {
                child.Parent = clone;
            }

            return clone;
        }

        public bool IsRemoteApp(string remoteAppName)
        {
            return string.IsNullOrEmpty(remoteAppName);
        }

        public void ResetNameFormatted()
        {
        }

        /// <summary>
        /// Returns the raw Name, not NameExpanded or NameFull.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        #endregion
    }
}
