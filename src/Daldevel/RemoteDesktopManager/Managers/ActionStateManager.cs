/*
 * Pairs each main-window action with a test of whether it may run and the delegate that runs it,
 * and keeps them as shared static instances. Both instances here ignore the control states they
 * are passed: they are enabled only while LockService reports the application unlocked, and they
 * run LockService.Lock or the quick-connect prompt.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// An action of the main window: when it can run and what it does.
    /// </summary>
    public class ActionState
    {
        public ActionState(Func<ConnectionControlStates, bool> canExecute, Action execute)
        {
            CanExecute = canExecute;
            Execute = execute;
        }

        public Func<ConnectionControlStates, bool> CanExecute { get; }

        public Action Execute { get; }
    }

    public static class ActionStateManager
    {
        public static ActionState LockApplicationState { get; } = new ActionState(states => !LockService.IsLocked, LockService.Lock);

        public static ActionState ShowQuickConnectState { get; } = new ActionState(states => !LockService.IsLocked, ActionManager.QuickConnect);
    }
}
