using System;
using System.Collections.Generic;

namespace Garsania.Services
{
    /// <summary>
    /// App-wide flags. PostFlag offers a flag to the subscribers in turn until one handles it; a
    /// flag nobody handled stays pending until PopFlag takes it.
    /// </summary>
    public static class MessageService
    {
        public enum Events
        {
            UserSignInChanged,
            StoreInfoChanged,
            DatabaseUpdateReady,
            UserPermissionRequredForDatabaseUpdate,
            DatabaseUpToDate,
            AppUpdateRequired,
            DatabaseUpdateProgress,
            DatabaseUpdateError
        }

        public class FlagRaisedEventArgs : EventArgs
        {
            public bool Handled { get; set; }
        }

        public static event Action<Events, FlagRaisedEventArgs> OnFlagRaised;

        static readonly HashSet<Events> pendingFlags = new HashSet<Events>();

        public static void PostFlag(Events flag)
        {
            var args = new FlagRaisedEventArgs();
            var handlers = OnFlagRaised;
            if (handlers != null)
            {
                foreach (Action<Events, FlagRaisedEventArgs> handler in handlers.GetInvocationList())
                {
                    handler(flag, args);
                    if (args.Handled)
                        return;
                }
            }
            lock (pendingFlags)
                pendingFlags.Add(flag);
        }

        /// <summary>
        /// True if the flag was pending; it is no longer pending afterwards.
        /// </summary>
        public static bool PopFlag(Events flag)
        {
            lock (pendingFlags)
                return pendingFlags.Remove(flag);
        }
    }
}
