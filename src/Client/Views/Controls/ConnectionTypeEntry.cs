/*
 * One tile of the add-entry window, held in a FlowBox: an image above a centred, wrapping label.
 * The constructors build the tile and record the item type, plus the category for session types.
 * Name and Image write straight into the label and image widgets. All other properties are plain
 * data set and read by the code that fills the window.
 */
using Daldevel.RemoteDesktopManager.Business;
using Gdk;
using Gtk;
using Image = Gtk.Image;

namespace Client.Views.Controls
{
    /// <summary>
    /// A type of entry in the add-entry window: its image and name.
    /// </summary>
    public class ConnectionTypeEntry : FlowBoxChild
    {
        private readonly Image image = new Image();
        /// <summary>
        /// MaxWidthChars 16 with Wrap keeps the tiles narrow; a longer type name breaks onto
        /// several centred lines.
        /// </summary>
        private readonly Label label = new Label { MaxWidthChars = 16, Wrap = true, Justify = Justification.Center };
        private string name;

        public ConnectionTypeEntry(ItemTypeEnum itemType)
        {
            ItemType = itemType;
            var box = new Box(Orientation.Vertical, 4) { BorderWidth = 4 };
            box.PackStart(image, false, false, 0);
            box.PackStart(label, false, false, 0);
            Add(box);
            ShowAll();
        }

        /// <summary>
        /// Every tile built from a category is given the item type Sessions.
        /// </summary>
        public ConnectionTypeEntry(ConnectionCategory connectionCategory) : this(ItemTypeEnum.Sessions)
        {
            ConnectionCategory = connectionCategory;
        }

        public ItemTypeEnum ItemType { get; }

        public ConnectionCategory ConnectionCategory { get; }

        /// <summary>
        /// "new" hides Widget.Name, so the label changes only through this type. Through a Widget
        /// reference, Name still means GTK's widget name.
        /// </summary>
        public new string Name
        {
            get { return name; }
            set
            {
                name = value;
                label.Text = value;
            }
        }

        /// <summary>
        /// A pass-through to the Gtk.Image's pixbuf; nothing else stores the picture.
        /// </summary>
        public Pixbuf Image
        {
            get { return image.Pixbuf; }
            set { image.Pixbuf = value; }
        }

        public Connection Connection { get; set; }

        public string Keywords { get; set; }

        public string Suffix { get; set; }

        public string DefaultTemplateId { get; set; }

        public bool IsDeprecated { get; set; }

        public bool IsExcludedFromFree { get; set; }

        public bool IsGeneral { get; set; }

        public bool IsMisc { get; set; }

        public bool IsSubTemplate { get; set; }

        public string SubTemplateId { get; set; }

        public SubTemplateDescriptor SubTemplateDescriptor { get; set; }

        public DataEntryTemplate DataEntryTemplate { get; set; }

        public string DataEntryTemplateGroup { get; set; }
    }
}
