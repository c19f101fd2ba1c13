using System;
using System.Collections.Generic;
using System.Linq;
using Client.Interfaces;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Hands the option changes of a settings page to the window that holds it. The changes signalled while
    /// the window is being built wait until it says it is ready, so that the pages added later get them too.
    /// </summary>
    public static class OptionChangeManager
    {
        /// <summary>
        /// SignalChanges always sends to the last dispatcher registered, so the most recently
        /// opened window takes the changes.
        /// </summary>
        private static readonly List<IOptionChangeDispatcher> dispatchers = new List<IOptionChangeDispatcher>();
        private static readonly Dictionary<IOptionChangeDispatcher, List<Tuple<object, string, object>>> pending = new Dictionary<IOptionChangeDispatcher, List<Tuple<object, string, object>>>();

        public static void RegisterDispatcher(IOptionChangeDispatcher dispatcher)
        {
            dispatchers.Add(dispatcher);
            // A new dispatcher starts not ready, and its changes queue here. Registering the same
            // dispatcher again drops its queued changes.
            pending[dispatcher] = new List<Tuple<object, string, object>>();
        }

        public static void UnregisterDispatcher(IOptionChangeDispatcher dispatcher)
        {
            dispatchers.Remove(dispatcher);
            pending.Remove(dispatcher);
        }

        public static void SignalDispatcherReady(IOptionChangeDispatcher dispatcher)
        {
            if (pending.TryGetValue(dispatcher, out var signals))
            {
                // Removed before replaying, so a change signalled from inside DispatchSignal goes
                // straight to the dispatcher instead of into a list that nothing replays. A second
                // ready signal does nothing.
                pending.Remove(dispatcher);
                foreach (var signal in signals)
                {
                    dispatcher.DispatchSignal(signal.Item1, signal.Item2, signal.Item3);
                }
            }
        }

        public static void SignalChanges(object sender, string optionName, object option)
        {
            // With no dispatcher registered, the change is dropped.
            var dispatcher = dispatchers.LastOrDefault();
            if (dispatcher == null)
            {
                return;
            }

            if (pending.TryGetValue(dispatcher, out var signals))
            {
                signals.Add(Tuple.Create(sender, optionName, option));
            }
            else
            {
                dispatcher.DispatchSignal(sender, optionName, option);
            }
        }
    }
}
