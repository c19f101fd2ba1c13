/*
 * Builds a menu bar of two menus whose items hand their work to ActionManager or to the main
 * window's tree. The add, edit and rename items are kept as fields so that SetControlStates can
 * later enable or grey them from the current selection. The item texts are fixed strings, not
 * passed through the translation helper, and the bar shows itself once it is built.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Menus
{
    /// <summary>
    /// The menu bar of the main window.
    /// </summary>
    public class MainMenu : MenuBar
    {
        /// <summary>
        /// These three are fields, unlike the account settings item, because SetControlStates
        /// changes their sensitivity after construction.
        /// </summary>
        private readonly MenuItem mnuAddEntry = new MenuItem("Add entry...");
        private readonly MenuItem mnuEditEntry = new MenuItem("Edit entry...");
        private readonly MenuItem mnuRename = new MenuItem("Rename...");

        public MainMenu()
        {
            mnuAddEntry.Activated += (sender, args) => ActionManager.AddConnection();
            mnuEditEntry.Activated += (sender, args) => ActionManager.EditConnection();
            // Both null-conditionals make this item do nothing when there is no main window or no
            // tree source.
            mnuRename.Activated += (sender, args) => UIService.FrmMain?.TreeSource?.BeginRename();

            var cyberArk = new MenuItem("CyberArk...");
            cyberArk.Activated += (sender, args) => ActionManager.EditCyberArkMyAccountSettings();

            Append(CreateMenu("_Entry", mnuAddEntry, mnuEditEntry, mnuRename));
            Append(CreateMenu("_My account settings", cyberArk));
            ShowAll();
        }

        /// <summary>
        /// Enables the items from the selection of the current tree.
        /// </summary>
        public void SetControlStates()
        {
            // When FrmMain is null, the states are built from a null tree source.
            var states = new ConnectionControlStates(UIService.FrmMain?.TreeSource);
            mnuAddEntry.Sensitive = states.CanAdd;
            mnuEditEntry.Sensitive = states.CanEdit;
            mnuRename.Sensitive = states.CanRename;
        }

        private static MenuItem CreateMenu(string label, params MenuItem[] items)
        {
            var menu = new Menu();
            foreach (var item in items)
            {
                menu.Append(item);
            }

            // Each top-level entry is a plain item that carries the built menu as its submenu.
            return new MenuItem(label) { Submenu = menu };
        }
    }
}
