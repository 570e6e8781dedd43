using System;

namespace Gardabex.Exceptions
{
    /// <summary>
    /// Expression evaluation failure; handlers for GardabexException also catch this type.
    /// </summary>
    public class GardabexExpressionEvaluationException : GardabexException
    {
        public GardabexExpressionEvaluationException() : base() {}
        public GardabexExpressionEvaluationException(string message) : base(message) { }
        public GardabexExpressionEvaluationException(string message, Exception inner)
            : base(message, inner) { }
    }
}
