using System;

namespace JalleZo.Common
{
    /// <summary>
    /// Simple exeption, that logs it's creation
    /// </summary>
    public class ZennerixException : Exception
    {
        /// <summary>
        /// Simple exception constructor
        /// </summary>
        /// <param name="message"></param>
        public ZennerixException(string message) : base(message)
        {
            // Every construction is logged, even if the exception is caught later.
            Logger.Send("Exception thrown: " + message);
        }
    }
}
