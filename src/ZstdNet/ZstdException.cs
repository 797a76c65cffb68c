using System;

namespace ZstdNet
{
    /// <summary>
    /// Exception type for this Zstandard wrapper; it carries only a message.
    /// </summary>
    public class ZstdException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ZstdException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public ZstdException(string message)
            : base(message)
        {

        }
    }
}
