using System;

namespace Gardabex.Exceptions
{
    /// <summary>
    /// Database listing failure; any handler catching GardabexException also catches this.
    /// </summary>
    public class GardabexSqlEnumerationException : GardabexException
    {
        public GardabexSqlEnumerationException() : base() { }
        public GardabexSqlEnumerationException(string message) : base(message) { }
        /// <summary>
        /// inner becomes InnerException, keeping the original failure and its stack trace.
        /// </summary>
        public GardabexSqlEnumerationException(string message, Exception inner)
            : base(message, inner)
        { }
    }
}
