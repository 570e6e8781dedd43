/*
 * Another GardabexException subtype with no added state or behavior, so any handler catching
 * GardabexException also catches this one.
 */
using System;

namespace Gardabex.Exceptions
{
    public class GardabexCustomControlNotFoundException : GardabexException
    {
        public GardabexCustomControlNotFoundException() : base() {}
        public GardabexCustomControlNotFoundException(string message) : base(message) { }
        public GardabexCustomControlNotFoundException(string message, Exception inner)
            : base(message, inner) { }
    }
}
