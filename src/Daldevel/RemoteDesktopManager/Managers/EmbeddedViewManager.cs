/*
 * Keeps the main window's notebook of tabs: OpenDashboard adds the dashboard, Add adds one tab per
 * session and selects it, and Close disconnects a session and removes its tab. TabContainer must
 * be set before OpenDashboard, Add or Close runs, because they use it without a null check; the
 * read-only members fall back to null or an empty array instead.
 */
using System.Linq;
using Client.Interfaces;
using Client.Menus;
using Client.Views;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Gtk;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The tabs of the main window: the dashboard, then one per embedded session.
    /// </summary>
    public static class EmbeddedViewManager
    {
        private static DashboardView dashboard;

        public static Notebook TabContainer { get; set; }

        /// <summary>
        /// This is null when the selected tab is not a connection container.
        /// </summary>
        public static IEmbeddedView CurrentView => (TabContainer?.CurrentPageWidget as IFormConnectionContainer)?.EmbeddedView;

        public static IEmbeddedView[] Views => TabContainer?.Children.OfType<IFormConnectionContainer>().Select(c => c.EmbeddedView).ToArray() ?? new IEmbeddedView[0];

        public static void OpenDashboard()
        {
            dashboard = new DashboardView();
            TabContainer.AppendPage(dashboard, new Label("Dashboard"));
        }

        public static void RefreshDashboard(IMainForm mainForm)
        {
            // When the root is selected, the dashboard gets null instead of an entry.
            dashboard?.ShowConnection(mainForm?.TreeSource?.IsConnectionRootSelected == true ? null : mainForm?.CurrentConnectionWithGroup);
        }

        public static void SetControlStates()
        {
            RefreshDashboard(UIService.FrmMain);
        }

        /// <summary>
        /// Shows a session in a new tab and selects it.
        /// </summary>
        public static void Add(IEmbeddedView view)
        {
            var widget = (Widget)view;
            widget.ShowAll();
            TabContainer.CurrentPage = TabContainer.AppendPage(widget, new Label(view.Title));
        }

        public static bool IsConnectionFocused(Connection connection)
        {
            return connection != null && CurrentView?.Connection.ID == connection.ID;
        }

        public static void OpenEmbeddedMenu()
        {
            if (CurrentView != null)
            {
                new EmbeddedMenu(CurrentView).Popup();
            }
        }

        /// <summary>
        /// Ends the session of the form (a tab, or the embedded connection it shows) and removes its tab.
        /// </summary>
        public static void Close(IForm form)
        {
            var connection = (form as IEmbeddedConnectionConnected)?.Connection ?? (form as IEmbeddedView)?.Connection;
            // A view matches when it is the form itself or shows the same connection ID; only the
            // first match is closed.
            var view = Views.FirstOrDefault(v => v == form || v.Connection.ID == connection?.ID);
            if (view == null)
            {
                return;
            }

            // The session is disconnected first. Its page is then found by its widget and removed
            // while it is still in the notebook, and only after that is the widget destroyed.
            view.Disconnect();
            TabContainer.RemovePage(TabContainer.PageNum((Widget)view));
            ((Widget)view).Destroy();
        }
    }
}
