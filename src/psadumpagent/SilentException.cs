using System;

namespace psadumpagent
{
    /// <summary>
    /// Skips an item with a debug message only.
    /// </summary>
    public class SilentException : Exception
    {
        public SilentException(string message) : base(message) { }
    }
}
