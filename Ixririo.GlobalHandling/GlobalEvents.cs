using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ixririo.GlobalHandling
{
    /// <summary>
    /// A plug-in that registers its handlers with GlobalEvents.
    /// </summary>
    public interface IGlobalEventHandler
    {
        void RegisterEventHandlers();
    }

    /// <summary>
    /// The handlers of the global events, by event name.
    /// </summary>
    public static class GlobalEvents
    {
        private static readonly Dictionary<string, EventHandler<GlobalEventArgs>> m_handlers = new Dictionary<string, EventHandler<GlobalEventArgs>>();
        private static readonly HashSet<Type> m_registeredTypes = new HashSet<Type>();

        public static void Register(string eventName, EventHandler<GlobalEventArgs> handler)
        {
            lock (m_handlers)
            {
                EventHandler<GlobalEventArgs> handlers;
                m_handlers.TryGetValue(eventName, out handlers);
                m_handlers[eventName] = handlers + handler;
            }
        }

        /// <summary>
        /// Calls every handler registered for the event, in the order they registered.
        /// </summary>
        public static void Raise(string eventName, object sender, GlobalEventArgs e)
        {
            EventHandler<GlobalEventArgs> handlers;
            lock (m_handlers)
                m_handlers.TryGetValue(eventName, out handlers);
            if (handlers != null)
                handlers(sender, e);
        }

        /// <summary>
        /// Has each concrete IGlobalEventHandler of the loaded assemblies register its handlers,
        /// once for each type however often this is called.
        /// </summary>
        public static void RegisterAll()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                foreach (Type type in types)
                {
                    if (type.IsAbstract || !typeof(IGlobalEventHandler).IsAssignableFrom(type))
                        continue;
                    lock (m_registeredTypes)
                        if (!m_registeredTypes.Add(type))
                            continue;
                    ((IGlobalEventHandler)Activator.CreateInstance(type)).RegisterEventHandlers();
                }
            }
        }
    }
}
