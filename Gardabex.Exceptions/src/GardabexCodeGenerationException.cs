/*
 * Declares an exception type deriving from GardabexException; its three constructors pass the
 * message and inner exception unchanged to the base.
 */
using System;

namespace Gardabex.Exceptions
{
    public class GardabexCodeGenerationException : GardabexException
    {
        public GardabexCodeGenerationException() : base() { }
        public GardabexCodeGenerationException(string message) : base(message) { }
        public GardabexCodeGenerationException(string message, Exception inner)
            : base(message, inner) { }
    }
}
