using System.Collections.Generic;

namespace JalleZo.Common
{
    /// <summary>
    /// Sends log messages to every attached listener
    /// </summary>
    public static class Logger
    {
        private static List<FileLogListener> listeners = new List<FileLogListener>();	///< Attached listeners

        /// <summary>
        /// Attaches listener, so it gets every next message
        /// </summary>
        public static void AttachListener(FileLogListener listener)
        {
            listeners.Add(listener);
        }

        /// <summary>
        /// Detaches listener
        /// </summary>
        public static void DetachListener(FileLogListener listener)
        {
            listeners.Remove(listener);
        }

        /// <summary>
        /// Sends message to all attached listeners
        /// </summary>
        public static void Send(string message)
        {
            foreach (FileLogListener listener in listeners)
                listener.Write(message);
        }
    }
}
