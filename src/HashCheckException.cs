/*
 * An Exception subclass adding only a message-taking constructor.
 */
using System;

namespace Libs
{
    public class HashCheckException : Exception
    {
        public HashCheckException(string message) : base(message)
        {
        }
    }
}
