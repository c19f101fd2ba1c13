/*
 * Builds the right-click menu for an embedded connection tab from a builder definition and wires
 * it to an IEmbeddedView. The view's special commands become items of a submenu. Activating one of
 * them passes that item's Name back to the view. Close hands the view's connection to
 * ActionManager.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Cairo;
using Client.Utils;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Menus
{
    /// <summary>
    /// Menu shown when right-clicking on an embedded connection tab.
    /// </summary>
    public class EmbeddedMenu : Menu
    {
        [Builder.Object]
        private readonly MenuItem mnuSpecialCommand;
        [Builder.Object]
        private readonly Menu specialCommandSubmenu;

        private readonly IEmbeddedView embeddedView;

        public EmbeddedMenu(IEmbeddedView embedded) : this(embedded, BuilderHelper.CreateBuilder("Menus.EmbeddedMenu")) { }

        private EmbeddedMenu(IEmbeddedView embedded, Builder builder) : base(builder.GetObject("EmbeddedMenu").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            embeddedView = embedded;

            // With no special commands the constructor stops here, leaving mnuSpecialCommand and
            // its submenu as the builder defined them.
            var specialCommands = embedded.GetSpecialCommands();
            if (specialCommands.Length == 0)
                return;

            mnuSpecialCommand.Visible = true;
            foreach (var specialCommand in specialCommands)
            {
                specialCommand.Activated += OnSpecialCommand;
                specialCommandSubmenu.Add(specialCommand);
            }
            // ShowAll makes the added items visible before the submenu is attached to its menu
            // item.
            specialCommandSubmenu.ShowAll();
            mnuSpecialCommand.Submenu = specialCommandSubmenu;
        }

        private void OnClose(object sender, EventArgs args)
        {
            ActionManager.CloseConnection(embeddedView.Connection);
        }

        private void OnSpecialCommand(object sender, EventArgs args)
        {
            // The item's Name is what ExecuteSpecialCommand receives; senders that are not
            // MenuItems are ignored.
            if (!(sender is MenuItem specialCommand))
                return;

            embeddedView.ExecuteSpecialCommand(specialCommand.Name);
        }
    }
}
