/*
 * An Exception subclass adding only a message-taking constructor.
 */
using System;

namespace Libs
{
    public class CannotQueryException : Exception
    {
        public CannotQueryException(string message) : base(message)
        {
        }
    }
}
