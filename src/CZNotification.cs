using System;
using System.Collections.Generic;

namespace WelleTia
{
    /// <summary>
    /// Notifications by name between the pages and the main window. Handlers run on the posting
    /// thread and marshal to the UI themselves.
    /// </summary>
    public static class CZNotification
    {
        private static readonly Dictionary<string, List<Action<dynamic>>> observers = new Dictionary<string, List<Action<dynamic>>>();

        /// <summary>
        /// Registers an observer of name. A handler already registered (same target and method),
        /// as a page adds on every Loaded, is not added twice.
        /// </summary>
        public static void Add(string name, Action<dynamic> handler)
        {
            lock (observers)
            {
                if (!observers.TryGetValue(name, out List<Action<dynamic>> list))
                {
                    list = new List<Action<dynamic>>();
                    observers.Add(name, list);
                }
                if (!list.Contains(handler))
                {
                    list.Add(handler);
                }
            }
        }

        /// <summary>
        /// Calls every observer of name with value, in order of registration.
        /// </summary>
        public static void Post(string name, object value)
        {
            Action<dynamic>[] handlers;
            lock (observers)
            {
                if (!observers.TryGetValue(name, out List<Action<dynamic>> list))
                {
                    return;
                }
                handlers = list.ToArray();
            }
            foreach (var handler in handlers)
            {
                handler(value);
            }
        }
    }
}
