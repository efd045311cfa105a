/*
 * An Exception subclass adding only a message-taking constructor.
 */
using System;

namespace Libs
{
    public class OpenedDocumentNotFoundException : Exception
    {
        public OpenedDocumentNotFoundException(string message) : base(message)
        {
        }
    }
}
