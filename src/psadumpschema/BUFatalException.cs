using System;

namespace psadumpschema.exceptions
{
    /// <summary>
    /// An error after which the backup cannot go on.
    /// </summary>
    public class BUFatalException : Exception
    {
        public BUFatalException(string message) : base(message) { }
    }
}
