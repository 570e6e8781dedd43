using System;

namespace Gardabex.Exceptions
{
    /// <summary>
    /// Ticket lookup found nothing; a GardabexException, so base handlers catch it too.
    /// </summary>
    public class GardabexTicketNotFoundException : GardabexException
    {
        public GardabexTicketNotFoundException() : base() {}
        public GardabexTicketNotFoundException(string message) : base(message) { }
        public GardabexTicketNotFoundException(string message, Exception inner)
            : base(message, inner)
        { }
    }
}
