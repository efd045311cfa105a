/*
 * An Exception subclass adding only a message-taking constructor.
 */
using System;

namespace Libs
{
    public class RegisteredStoreException : Exception
    {
        public RegisteredStoreException(string message) : base(message)
        {
        }
    }
}
