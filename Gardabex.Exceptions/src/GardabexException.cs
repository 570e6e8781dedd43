using System;

namespace Gardabex.Exceptions
{
    /// <summary>
    /// Common base, so one catch of GardabexException handles every error type in this suite.
    /// </summary>
    public class GardabexException : ApplicationException
    {
        public GardabexException() : base() {}
        public GardabexException(string message) : base(message) {}
        public GardabexException(string message, Exception inner) : base(message, inner) { }
    }
}
