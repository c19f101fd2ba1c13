/*
 * Builds and runs a modal picker for choosing what kind of item to add. The constructor loads the
 * dialog from a builder definition, restores two filter options, and then calls AddTypes. AddTypes
 * fills a category tree with integer ids in its third column and a flow box with one
 * ConnectionTypeEntry tile per descriptor or template. Selecting a tree row stores its id in
 * currentFilter and refilters the tiles. FilterConnections combines that id with the search text
 * and the two check boxes to decide which tiles are visible, and SortConnections orders the
 * visible tiles by name. Selecting a tile stores its Connection in SelectedConnection, which the
 * caller reads after the dialog returns Accept.
 */
using System;
using System.Linq;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;
using Daldevel.RemoteDesktopManager.Kernel;
using Action = System.Action;

namespace Client.Windows
{
    public class AddConnectionWindow : BaseModalDialog
    {
        #region Fields

        [Builder.Object]
        private readonly Gtk.Button butOk;

        [Builder.Object]
        private readonly Gtk.CheckButton chkShowDeprecatedEntry;

        [Builder.Object]
        private readonly Gtk.CheckButton chkShowSubTypes;

        [Builder.Object]
        private readonly Gtk.Entry txtSearchFilter;

        [Builder.Object]
        private readonly Gtk.TreeView tvFilters;

        [Builder.Object]
        private readonly Gtk.FlowBox fbConnectionTypes;

        /// <summary>
        /// Id of the selected category row, read from the tree's third column. The value 0 means
        /// "All", and it is also the value used when no row is selected.
        /// </summary>
        private int currentFilter;
        /// <summary>
        /// When true, credential, document, group, sync and VPN types are not offered, and
        /// document, sync and group templates are skipped in AddTemplates.
        /// </summary>
        private bool isChild;

        #endregion

        #region Properties

        /// <summary>
        /// The Connection held by the last selected tile. It is the same object the tile holds, not
        /// a copy, so the caller gets the instance built in the Add* methods, or the template
        /// object itself for template tiles.
        /// </summary>
        public Connection SelectedConnection { get; private set; }
        #endregion

        #region Configure Methods

        /// <summary>
        /// Offers every category by passing ItemTypeEnum.All, using the same builder resource as
        /// the other constructor.
        /// </summary>
        public AddConnectionWindow(bool isChild = false)
            :this(new[] { ItemTypeEnum.All }, isChild, BuilderHelper.CreateBuilder("Windows.AddConnectionWindow")) { }

        public AddConnectionWindow(ItemTypeEnum[] supportedConnectionTypes, bool isChild = false)
            : this(supportedConnectionTypes, isChild, BuilderHelper.CreateBuilder("Windows.AddConnectionWindow")) { }

        /// <summary>
        /// The builder passed in must define an object named "AddConnectionWindow"; its handle
        /// becomes this dialog.
        /// </summary>
        AddConnectionWindow(ItemTypeEnum[] supportedConnectionTypes, bool isChild, Builder builder)
            : base(builder.GetObject("AddConnectionWindow").Handle)
        {
            // Autoconnect fills the [Builder.Object] fields and hooks up the handlers. It must run
            // before any field is touched, or the check boxes and tree below would still be null.
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);
            this.isChild = isChild;

            // Both check boxes are restored from saved options before AddTypes runs, so the first
            // filtering pass already respects them.
            this.chkShowDeprecatedEntry.Active = OptionManager.Options.ShowDeprecatedEntry;
            this.chkShowSubTypes.Active = OptionManager.Options.IncludeSubConnectionsInFilter;

            AddTypes(supportedConnectionTypes);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Populates the category tree and the tile box from the requested item types, then
        /// installs the filter and sort callbacks. Each category's tiles are added before its tree
        /// row, and each row stores its id in column 2: 0 All, 1 Sessions, 2 Information, 3
        /// Contact, 4 Credentials, 5 Document, 6 Folder, 7 Synchronizer, 8 VPN, 9
        /// Macro/Script/Tool, 10 Miscellaneous, 11 Template.
        /// </summary>
        private void AddTypes(ItemTypeEnum[] supportedConnectionTypes)
        {
            var treeStore = this.tvFilters.Model as TreeStore;
            var allTypes = TreeIter.Zero;

            // With no types requested, nothing is added and no filter or sort function is
            // installed, so the tree and the tile box stay empty.
            if (ExtensionUtils.IsEmpty(supportedConnectionTypes))
            {
                return;
            }

            var addAll = supportedConnectionTypes.Contains(ItemTypeEnum.All);

            // An "All" root row is created when more than one category can appear. For example,
            // [Contact, Document] produces an "All" root with two child rows, while [Contact]
            // alone places the contact row at the top level. Sessions always forces the root
            // because it contributes both the Sessions and the Miscellaneous rows.
            var showRootSeparator = addAll || supportedConnectionTypes.Length > 1 ||
                                    supportedConnectionTypes.Contains(ItemTypeEnum.Sessions);
            if (showRootSeparator)
            {
                // If the model is not a TreeStore, allTypes stays TreeIter.Zero and each later
                // AppendValues is skipped by the null-conditional.
                allTypes = treeStore?.AppendValues(ImageResources.NavAllSmall.ToPixbuf(), UIResources.lblAll, 0) ?? TreeIter.Zero;
            }
            
            if (addAll || supportedConnectionTypes.Contains(ItemTypeEnum.Sessions))
            {
                AddSessionTypes();
                // This row and the Miscellaneous row are always appended under allTypes without
                // checking showRootSeparator. That is consistent because including Sessions always
                // makes showRootSeparator true.
                treeStore?.AppendValues(allTypes, ImageResources.NavSessionSmall.ToPixbuf(), UIResources.lblSessions, 1);
            }

            if (addAll || supportedConnectionTypes.Contains(ItemTypeEnum.DataEntry))
            {
                AddDataEntryTypes();
                AddDataEntryTemplates();

                if (showRootSeparator)
                {
                    treeStore?.AppendValues(allTypes, ImageResources.NavDataEntrySmall.ToPixbuf(), UIResources.lblInformation, 2);
                }
                else
                {
                    treeStore?.AppendValues(ImageResources.NavDataEntrySmall.ToPixbuf(), UIResources.lblInformation, 2);
                }
            }

            if (addAll || supportedConnectionTypes.Contains(ItemTypeEnum.Contact))
            {
                AddContactTypes();

                if (showRootSeparator)
                {
                    treeStore?.AppendValues(allTypes, ImageResources.NavContactSmall.ToPixbuf(), UIResources.lblContact, 3);
                }
                else
                {
                    treeStore?.AppendValues(ImageResources.NavContactSmall.ToPixbuf(), UIResources.lblContact, 3);
                }
            }

            // Child dialogs stop here, so the credential, document, folder, synchronizer and VPN
            // rows and tiles never appear for them.
            if (!isChild)
            {
                if (addAll || supportedConnectionTypes.Contains(ItemTypeEnum.Credentials))
                {
                    AddCredentialTypes();

                    if (showRootSeparator)
                    {
                        treeStore?.AppendValues(allTypes, ImageResources.NavCredentialsSmall.ToPixbuf(), UIResources.lblCredentials, 4);
                    }
                    else
                    {
                        treeStore?.AppendValues(ImageResources.NavCredentialsSmall.ToPixbuf(), UIResources.lblCredentials, 4);
                    }
                }

                if (addAll || supportedConnectionTypes.Contains(ItemTypeEnum.Document))
                {
                    AddDocumentTypes();

                    if (showRootSeparator)
                    {
                        treeStore?.AppendValues(allTypes, ImageResources.NavDocumentSmall.ToPixbuf(), UIResources.lblDocument, 5);
                    }
                    else
                    {
                        treeStore?.AppendValues(ImageResources.NavDocumentSmall.ToPixbuf(), UIResources.lblDocument, 5);
                    }
                }

                if (addAll || supportedConnectionTypes.Contains(ItemTypeEnum.Group))
                {
                    AddGroupTypes();

                    if (showRootSeparator)
                    {
                        treeStore?.AppendValues(allTypes, ImageResources.NavGroupSmall.ToPixbuf(), UIResources.lblFolder, 6);
                    }
                    else
                    {
                        treeStore?.AppendValues(ImageResources.NavGroupSmall.ToPixbuf(), UIResources.lblFolder, 6);
                    }
                }

                if (addAll || supportedConnectionTypes.Contains(ItemTypeEnum.SyncSession))
                {
                    // Synchronizer types are only offered outside the free edition. Both the tiles
                    // and the row are skipped, so no row with id 7 exists there.
                    if (!RegistrationService.IsFreeEdition)
                    {
                        AddSyncTypes();

                        if (showRootSeparator)
                        {
                            treeStore?.AppendValues(allTypes, ImageResources.NavSyncSmall.ToPixbuf(), UIResources.lblSynchronizer, 7);
                        }
                        else
                        {
                            treeStore?.AppendValues(ImageResources.NavSyncSmall.ToPixbuf(), UIResources.lblSynchronizer, 7);
                        }
                    }
                }

                if (addAll || supportedConnectionTypes.Contains(ItemTypeEnum.VPN))
                {
                    AddVPNTypes();

                    if (showRootSeparator)
                    {
                        treeStore?.AppendValues(allTypes, ImageResources.NavVPNSmall.ToPixbuf(), UIResources.lblVPN, 8);
                    }
                    else
                    {
                        treeStore?.AppendValues(ImageResources.NavVPNSmall.ToPixbuf(), UIResources.lblVPN, 8);
                    }
                }
            }

            if (addAll || supportedConnectionTypes.Contains(ItemTypeEnum.SessionScriptTool))
            {
                AddSessionScriptToolTypes();

                if (showRootSeparator)
                {
                    treeStore?.AppendValues(allTypes, ImageResources.NavSessionToolSmall.ToPixbuf(), UIResources.lblMacroScriptTool, 9);
                }
                else
                {
                    treeStore?.AppendValues(ImageResources.NavSessionToolSmall.ToPixbuf(), UIResources.lblMacroScriptTool, 9);
                }
            }

            if (addAll || supportedConnectionTypes.Contains(ItemTypeEnum.Sessions))
            {
                // Miscellaneous adds no tiles of its own. Selecting it (id 10) makes
                // FilterConnections show the session tiles whose IsMisc is set.
                treeStore?.AppendValues(allTypes, ImageResources.NavCategorySmall.ToPixbuf(), UIResources.lblMiscellaneous, 10);
            }

            if (addAll || supportedConnectionTypes.Contains(ItemTypeEnum.Templates))
            {
                AddTemplates();

                if (showRootSeparator)
                {
                    treeStore?.AppendValues(allTypes, ImageResources.NavTemplateSmall.ToPixbuf(), UIResources.lblTemplate, 11);
                }
                else
                {
                    treeStore?.AppendValues(ImageResources.NavTemplateSmall.ToPixbuf(), UIResources.lblTemplate, 11);
                }
            }

            // Only the root row is expanded; without a root the rows are already at the top level.
            if (showRootSeparator)
            {
                this.tvFilters.ExpandRow(this.tvFilters.Model.GetPath(allTypes), false);
            }

            // The filter and sort functions read currentFilter and the widgets on every pass, so
            // later changes only need InvalidateFilter to take effect. InvalidateSort applies the
            // name order to the tiles added above.
            this.fbConnectionTypes.FilterFunc = this.FilterConnections;
            this.fbConnectionTypes.SortFunc = this.SortConnections;
            this.fbConnectionTypes.InvalidateSort();
        }

        /// <summary>
        /// Adds one tile per supported, non-excluded session descriptor, skipping the Database
        /// category, plus one tile per supported sub-template. A single Connection instance is
        /// created per descriptor and shared by all of that descriptor's tiles, so any of those
        /// tiles yields the same object.
        /// </summary>
        private void AddSessionTypes()
        {
            foreach (var descriptor in ConnectionTypeService.Descriptors)
            {
                if (descriptor.ConnectionCategory != ConnectionCategory.Database &&
                    SupportService.IsSupported(descriptor) && !ConnectionManager.IsExcludedType(descriptor))
                {
                    var connection = ConnectionManager.CreateConnectionInstance(descriptor.ConnectionType, false);

                    // Sub-template tiles are marked IsSubTemplate, so FilterConnections hides them
                    // unless the "show sub types" box is checked. A sub-template counts as
                    // deprecated if either it or its parent is.
                    if (!ArrayUtils.IsNullOrEmpty(descriptor.SubTemplateDescriptors))
                    {
                        foreach (var subDescriptor in descriptor.SubTemplateDescriptors)
                        {
                            if (SupportService.IsSubTypeSupported(subDescriptor.SubTemplateID))
                            {
                                var entryType = new ConnectionTypeEntry(descriptor.ConnectionCategory)
                                {
                                    Name = subDescriptor.Name,
                                    Connection = connection,
                                    Keywords = descriptor.Keywords,
                                    DefaultTemplateId = descriptor.TypeID,
                                    IsDeprecated = descriptor.IsDeprecated || subDescriptor.IsDeprecated,
                                    IsExcludedFromFree = descriptor.IsExcludedFromFree,
                                    IsGeneral = descriptor.IsGeneral,
                                    IsMisc = descriptor.IsMisc,
                                    SubTemplateId = subDescriptor.SubTemplateID,
                                    SubTemplateDescriptor = subDescriptor,
                                    IsSubTemplate = true,
                                    Image = descriptor.GetLargeImage().ToPixbuf()
                                };
                                // This writes to the shared connection, so it is set to the same
                                // descriptor SubType for every tile of this descriptor.
                                entryType.Connection.ConnectionSubType = descriptor.SubType;

                                this.fbConnectionTypes.Add(entryType);
                            }
                        }
                    }

                    // The plain descriptor tile is added only when add support is reported. A
                    // descriptor can therefore appear only through its sub-templates.
                    if (SupportService.IsAddSupport(descriptor))
                    {
                        var entryType = new ConnectionTypeEntry(descriptor.ConnectionCategory)
                        {
                            Name = descriptor.Name,
                            Connection = connection,
                            Keywords = descriptor.Keywords,
                            IsDeprecated = descriptor.IsDeprecated,
                            IsGeneral = descriptor.IsGeneral,
                            IsMisc = descriptor.IsMisc,
                            IsExcludedFromFree = descriptor.IsExcludedFromFree,
                            DefaultTemplateId = descriptor.TypeID,
                            Image = descriptor.DefaultLargeImage.ToPixbuf()
                        };
                        entryType.Connection.ConnectionSubType = descriptor.SubType;

                        this.fbConnectionTypes.Add(entryType);
                    }
                }
            }
        }
        
        /// <summary>
        /// Each supported contact descriptor gets a new Contact connection whose MetaInformation
        /// records the contact type and subtype, and one tile tagged ItemTypeEnum.Contact.
        /// </summary>
        private void AddContactTypes()
        {
            foreach (var descriptor in ContactTypeService.Descriptors)
            {
                if (SupportService.IsSupported(descriptor) && !ConnectionManager.IsExcludedType(descriptor))
                {
                    var connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Contact, false);
                    connection.MetaInformation.ContactType = descriptor.ConnectionType;
                    connection.MetaInformation.ConnectionSubType = descriptor.SubType;

                    var entryType = new ConnectionTypeEntry(ItemTypeEnum.Contact)
                    {
                        Name = descriptor.Name,
                        Connection = connection,
                        Keywords = descriptor.Keywords,
                        IsDeprecated = descriptor.IsDeprecated,
                        IsExcludedFromFree = descriptor.IsExcludedFromFree,
                        IsMisc = descriptor.IsMisc,
                        IsGeneral = descriptor.IsGeneral,
                        Suffix = UIResources.lblContact,
                        DefaultTemplateId = descriptor.TypeID,
                        Image = descriptor.DefaultLargeImage.ToPixbuf()
                    };

                    this.fbConnectionTypes.Add(entryType);
                }
            }
        }

        /// <summary>
        /// Same pattern as contacts: a new Credential connection per descriptor, with the
        /// credential type and subtype copied onto its Credentials part.
        /// </summary>
        private void AddCredentialTypes()
        {
            foreach (var descriptor in CredentialTypeManager.Descriptors)
            {
                if (SupportService.IsSupported(descriptor) && !ConnectionManager.IsExcludedType(descriptor))
                {
                    var connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Credential, false);
                    connection.Credentials.CredentialType = descriptor.ConnectionType;
                    connection.Credentials.ConnectionSubType = descriptor.SubType;

                    var entryType = new ConnectionTypeEntry(ItemTypeEnum.Credentials)
                    {
                        Name = descriptor.Name,
                        Connection = connection,
                        Keywords = descriptor.Keywords,
                        IsDeprecated = descriptor.IsDeprecated,
                        IsGeneral = descriptor.IsGeneral,
                        IsMisc = descriptor.IsMisc,
                        IsExcludedFromFree = descriptor.IsExcludedFromFree,
                        Suffix = UIResources.lblCredentials,
                        DefaultTemplateId = descriptor.TypeID,
                        Image = descriptor.DefaultLargeImage.ToPixbuf()
                    };

                    this.fbConnectionTypes.Add(entryType);
                }
            }
        }

        /// <summary>
        /// A new Group connection per descriptor, with the group type and subtype on GroupDetails.
        /// The tile is labelled with the group suffix, while its tree row uses the folder label.
        /// </summary>
        private void AddGroupTypes()
        {
            foreach (var descriptor in GroupConnectionTypeManager.Descriptors)
            {
                if (SupportService.IsSupported(descriptor) && !ConnectionManager.IsExcludedType(descriptor))
                {
                    var connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Group, false);
                    connection.GroupDetails.GroupType = descriptor.ConnectionType;
                    connection.GroupDetails.ConnectionSubType = descriptor.SubType;

                    var entryType = new ConnectionTypeEntry(ItemTypeEnum.Group)
                    {
                        Name = descriptor.Name,
                        Connection = connection,
                        Keywords = descriptor.Keywords,
                        IsDeprecated = descriptor.IsDeprecated,
                        IsExcludedFromFree = descriptor.IsExcludedFromFree,
                        IsGeneral = descriptor.IsGeneral,
                        IsMisc = descriptor.IsMisc,
                        Suffix = UIResources.lblGroup,
                        DefaultTemplateId = descriptor.TypeID,
                        Image = descriptor.DefaultLargeImage.ToPixbuf()
                    };

                    this.fbConnectionTypes.Add(entryType);
                }
            }
        }

        /// <summary>
        /// Each data entry connection starts with one type entry in its ConnectionTypes list, built
        /// from the descriptor's type and subtype. No suffix is set for these tiles.
        /// </summary>
        private void AddDataEntryTypes()
        {
            foreach (var descriptor in DataEntryConnectionTypeService.Descriptors)
            {
                if (SupportService.IsSupported(descriptor) && !ConnectionManager.IsExcludedType(descriptor))
                {
                    var connection = ConnectionManager.CreateConnectionInstance(ConnectionType.DataEntry, false);
                    connection.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo(descriptor.ConnectionType, descriptor.SubType));

                    var entryType = new ConnectionTypeEntry(ItemTypeEnum.DataEntry)
                    {
                        Name = descriptor.Name,
                        Connection = connection,
                        Keywords = descriptor.Keywords,
                        IsMisc = descriptor.IsMisc,
                        IsGeneral = descriptor.IsGeneral,
                        IsDeprecated = descriptor.IsDeprecated,
                        IsExcludedFromFree = descriptor.IsExcludedFromFree,
                        Image = descriptor.DefaultLargeImage.ToPixbuf()
                    };

                    this.fbConnectionTypes.Add(entryType);
                }
            }
        }

        /// <summary>
        /// Adds one web-logon tile per data entry template that has a name; unnamed templates are
        /// skipped. Each tile gets its own default Web template connection. The tile is tagged
        /// DataEntryWebLogon, but it shares category id 2 with ordinary data entries in
        /// FilterConnections.
        /// </summary>
        private void AddDataEntryTemplates()
        {
            var templates = DataEntryConnectionTypeManager.Templates;

            foreach (var template in templates)
            {
                string name = template.Name;

                if (!string.IsNullOrEmpty(name))
                {
                    var entryType = new ConnectionTypeEntry(ItemTypeEnum.DataEntryWebLogon)
                    {
                        Name = name,
                        Connection = TemplateService.CreateDefaultTypeTemplate(DataEntryConnectionType.Web),
                        DataEntryTemplate = template,
                        DataEntryTemplateGroup = template.Group,
                        Suffix = UIResources.lblWeb,
                        Image = template.Image.ToPixbuf()
                    };

                    this.fbConnectionTypes.Add(entryType);
                }
            }
        }

        /// <summary>
        /// A new Document connection per descriptor, with the document type and subtype copied onto
        /// its Document part.
        /// </summary>
        private void AddDocumentTypes()
        {
            foreach (var descriptor in DocumentTypeService.Descriptors)
            {
                if (SupportService.IsSupported(descriptor) && !ConnectionManager.IsExcludedType(descriptor))
                {
                    var connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Document, false);
                    connection.Document.DocumentType = descriptor.ConnectionType;
                    connection.Document.ConnectionSubType = descriptor.SubType;

                    var entryType = new ConnectionTypeEntry(ItemTypeEnum.Document)
                    {
                        Name = descriptor.Name,
                        Connection = connection,
                        Keywords = descriptor.Keywords,
                        DefaultTemplateId = descriptor.TypeID,
                        Suffix = UIResources.lblDocument,
                        IsDeprecated = descriptor.IsDeprecated,
                        IsExcludedFromFree = descriptor.IsExcludedFromFree,
                        IsGeneral = descriptor.IsGeneral,
                        IsMisc = descriptor.IsMisc,
                        Image = descriptor.DefaultLargeImage.ToPixbuf()
                    };

                    this.fbConnectionTypes.Add(entryType);
                }
            }
        }

        /// <summary>
        /// A new SessionTool connection per descriptor, with the tool type and subtype set on its
        /// Tools part.
        /// </summary>
        private void AddSessionScriptToolTypes()
        {
            foreach (var descriptor in SessionToolTypeManager.Descriptors)
            {
                if (SupportService.IsSupported(descriptor) && !ConnectionManager.IsExcludedType(descriptor))
                {
                    var connection = ConnectionManager.CreateConnectionInstance(ConnectionType.SessionTool, false);
                    connection.Tools.ConnectionType = descriptor.ConnectionType;
                    connection.Tools.ConnectionSubType = descriptor.SubType;

                    var entryType = new ConnectionTypeEntry(ItemTypeEnum.SessionScriptTool)
                    {
                        Name = descriptor.Name,
                        Connection = connection,
                        Keywords = descriptor.Keywords,
                        IsDeprecated = descriptor.IsDeprecated,
                        IsExcludedFromFree = descriptor.IsExcludedFromFree,
                        IsGeneral = descriptor.IsGeneral,
                        IsMisc = descriptor.IsMisc,
                        DefaultTemplateId = descriptor.TypeID,
                        Suffix = UIResources.lblMacroScriptTool,
                        Image = descriptor.DefaultLargeImage.ToPixbuf()
                    };

                    this.fbConnectionTypes.Add(entryType);
                }
            }
        }

        /// <summary>
        /// Only reached outside the free edition. Each descriptor gets a new Sync connection with
        /// its sync type and subtype.
        /// </summary>
        private void AddSyncTypes()
        {
            foreach (var descriptor in SyncTypeService.Descriptors)
            {
                if (SupportService.IsSupported(descriptor) && !ConnectionManager.IsExcludedType(descriptor))
                {
                    var connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Sync, false);
                    connection.Sync.SyncType = descriptor.ConnectionType;
                    connection.Sync.ConnectionSubType = descriptor.SubType;

                    var entryType = new ConnectionTypeEntry(ItemTypeEnum.SyncSession)
                    {
                        Name = descriptor.Name,
                        Connection = connection,
                        Keywords = descriptor.Keywords,
                        IsDeprecated = descriptor.IsDeprecated,
                        IsExcludedFromFree = descriptor.IsExcludedFromFree,
                        IsGeneral = descriptor.IsGeneral,
                        IsMisc = descriptor.IsMisc,
                        DefaultTemplateId = descriptor.TypeID,
                        Suffix = UIResources.lblSynchronizer,
                        Image = descriptor.DefaultLargeImage.ToPixbuf()
                    };

                    this.fbConnectionTypes.Add(entryType);
                }
            }
        }

        private void AddVPNTypes()
        {
            foreach (var descriptor in VPNService.Descriptors)
            {
                // Embedded-only VPN descriptors and those excluded by either the VPN service or
                // the connection manager are left out. IsGeneral, IsMisc and IsExcludedFromFree
                // are not copied onto these tiles.
                if ( !descriptor.IsEmbeddedOnly && !VPNService.IsExcludedType(descriptor) && SupportService.IsSupported(descriptor) && !ConnectionManager.IsExcludedType(descriptor))
                {
                    var connection = ConnectionManager.CreateConnectionInstance(ConnectionType.VPN, false);
                    connection.VPN.Application = descriptor.Application;
                    connection.VPN.ApplicationSubType = descriptor.ApplicationSubType;

                    // Unlike the other types, the VPN connection is described by an application
                    // and application subtype rather than a type/subtype pair.
                    var entryType = new ConnectionTypeEntry(ItemTypeEnum.VPN)
                    {
                        Name = descriptor.Name,
                        Connection = connection,
                        Keywords = descriptor.Keywords,
                        DefaultTemplateId = descriptor.TypeID,
                        Suffix = UIResources.lblVPN,
                        IsDeprecated = descriptor.IsDeprecated,
                        Image = descriptor.DefaultLargeImage.ToPixbuf()
                    };

                    this.fbConnectionTypes.Add(entryType);
                }
            }
        }

        /// <summary>
        /// Offers stored templates whose UseInAdd flag is set. The tile's Connection is the
        /// template object from TemplateManager.Templates itself. In a child dialog, document, sync
        /// and group templates are skipped, matching the categories AddTypes hides for children.
        /// </summary>
        private void AddTemplates()
        {
            foreach (var connection in TemplateManager.Templates)
            {
                if (isChild)
                {
                    if (ConnectionDefinitionManager.IsDocumentType(connection, false)
                        || ConnectionDefinitionManager.IsSyncType(connection, false)
                        || ConnectionDefinitionManager.IsGroupType(connection, false))
                    {
                        continue;
                    }
                }

                if (connection.Template.UseInAdd)
                {
                    string name = TemplateManager.GetTemplateName(connection);

                    var entryType = new ConnectionTypeEntry(ItemTypeEnum.Templates)
                    {
                        Name = name,
                        Connection = connection,
                        Suffix = UIResources.lblTemplate,
                        Image = ImageManager.GetLargeImage(connection).ToPixbuf()
                    };

                    this.fbConnectionTypes.Add(entryType);
                }
            }
        }

        /// <summary>
        /// Reads the integer id from column 2 of the selected tree row. It returns 0, which
        /// FilterConnections treats as "All", when nothing is selected.
        /// </summary>
        private int GetSelectedCategory()
        {
            if (this.tvFilters.Selection.GetSelected(out var treeModel, out var treeIter))
            {
                return (int)treeModel.GetValue(treeIter, 2);
            }

            return 0;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Answers Accept so the caller can read SelectedConnection.
        /// </summary>
        private void OnOK(object sender, EventArgs args)
        {
            Respond(ResponseType.Accept);
            Hide();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        /// <summary>
        /// Activating a tile clicks the OK button in code, so it goes through the same path as a
        /// manual click.
        /// </summary>
        private void OnChildActivated(object sender, ChildActivatedArgs args)
        {
            this.butOk.Click();
        }

        /// <summary>
        /// Storing the id before InvalidateFilter matters because the filter callback reads
        /// currentFilter rather than the tree.
        /// </summary>
        private void OnCategoryChanged(object sender, EventArgs args)
        {
            this.currentFilter = this.GetSelectedCategory();
            this.fbConnectionTypes.InvalidateFilter();
        }

        /// <summary>
        /// An empty selection returns early, so SelectedConnection and the OK button keep their
        /// previous state. Only the first selected child is used.
        /// </summary>
        private void OnConnectionTypeChanged(object sender, EventArgs args)
        {
            var selectedChildren = fbConnectionTypes.SelectedChildren;
            if (selectedChildren.Count == 0)
            {
                return;
            }

            var item = selectedChildren[0] as ConnectionTypeEntry;
            if (item == null)
            {
                return;
            }

            this.butOk.Sensitive = true;
            this.SelectedConnection = item.Connection;
        }

        private void OnSearchChanged(object sender, EventArgs args)
        {
            this.fbConnectionTypes.InvalidateFilter();
        }

        /// <summary>
        /// The option is saved as soon as the box is toggled, not when the dialog closes.
        /// </summary>
        private void OnShowDeprecatedToggled(object sender, EventArgs args)
        {
            OptionManager.Options.ShowDeprecatedEntry = this.chkShowDeprecatedEntry.Active;
            OptionManager.SaveOptions();

            this.fbConnectionTypes.InvalidateFilter();
        }

        /// <summary>
        /// Also saved immediately. It controls whether sub-template tiles pass the filter.
        /// </summary>
        private void OnShowSubTypes(object sender, EventArgs args)
        {
            OptionManager.Options.IncludeSubConnectionsInFilter = this.chkShowSubTypes.Active;
            OptionManager.SaveOptions();

            this.fbConnectionTypes.InvalidateFilter();
        }

        /// <summary>
        /// Checks run in order: the free-edition exclusion, a case-insensitive substring match of
        /// the search text on Name only (keywords are not searched, and empty text matches
        /// everything), the deprecated flag, the sub-template flag, and finally the category. For
        /// example, the search "ssh" with filter 4 shows only credential tiles whose name contains
        /// "SSH".
        /// </summary>
        private bool FilterConnections(FlowBoxChild child)
        {
            var connectionType = child as ConnectionTypeEntry;
            if (connectionType == null)
            {
                return false;
            }

            // Hides tiles marked IsExcludedFromFree in the free edition. This is checked here as
            // well, because only synchronizer types are skipped at build time.
            if (connectionType.IsExcludedFromFree && RegistrationManager.IsFreeEdition)
            {
                return false;
            }

            if (!connectionType.Name.ToUpper().Contains(this.txtSearchFilter?.Text.ToUpper() ?? string.Empty))
            {
                return false;
            }

            if (connectionType.IsDeprecated && !this.chkShowDeprecatedEntry.Active)
            {
                return false;
            }

            if (connectionType.IsSubTemplate && !this.chkShowSubTypes.Active)
            {
                return false;
            }

            var allEntries = this.currentFilter == 0;

            // Most item types pass under "All" (0) or under their own row id. Types not listed,
            // including any tile with another ItemType, are always hidden.
            switch(connectionType.ItemType)
            {
                case ItemTypeEnum.Sessions:
                {
                    // Session tiles use their connection category rather than a row id. Under 0 or
                    // 1 only Remote, Virtual, Web and Terminal categories show, so session tiles
                    // of other categories appear only under Miscellaneous (10), and only if IsMisc
                    // is set.
                    switch (this.currentFilter)
                    {
                        case 0:
                        case 1:
                            return connectionType.ConnectionCategory == ConnectionCategory.Remote
                                   || connectionType.ConnectionCategory == ConnectionCategory.Virtual
                                   || connectionType.ConnectionCategory == ConnectionCategory.Web
                                   || connectionType.ConnectionCategory == ConnectionCategory.Terminal;
                        case 10:
                            return connectionType.IsMisc;
                        default:
                            return false;
                    }
                }
                case ItemTypeEnum.DataEntry:
                case ItemTypeEnum.DataEntryWebLogon:
                    return allEntries || this.currentFilter == 2;

                case ItemTypeEnum.Contact:
                    return allEntries || this.currentFilter == 3;

                case ItemTypeEnum.Credentials:
                    return allEntries || this.currentFilter == 4;

                case ItemTypeEnum.Document:
                    return allEntries || this.currentFilter == 5;

                case ItemTypeEnum.Group:
                    return allEntries || this.currentFilter == 6;

                case ItemTypeEnum.SyncSession:
                    return allEntries || this.currentFilter == 7;

                case ItemTypeEnum.VPN:
                    return allEntries || this.currentFilter == 8;

                case ItemTypeEnum.SessionScriptTool:
                    return allEntries || this.currentFilter == 9;

                case ItemTypeEnum.Templates:
                    return allEntries || this.currentFilter == 11;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Orders tiles by an ordinal, case-sensitive comparison of Name. Children that are not
        /// ConnectionTypeEntry sort after entries.
        /// </summary>
        private int SortConnections(FlowBoxChild child1, FlowBoxChild child2)
        {
            var connectionType1 = child1 as ConnectionTypeEntry;
            var connectionType2 = child2 as ConnectionTypeEntry;

            if (connectionType1 == null)
            {
                return 1;
            }

            if (connectionType2 == null)
            {
                return -1;
            }

            return string.Compare(connectionType1.Name, connectionType2.Name, StringComparison.Ordinal);
        }

        #endregion
        
    }
}
