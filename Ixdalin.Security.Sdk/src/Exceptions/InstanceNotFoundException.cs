/*
 * Exception type with no members of its own, offering the three usual constructors: none, message
 * only, and message with inner exception.
 */
using System;

namespace Ixdalin.Security.Sdk.Exceptions
{
    public class InstanceNotFoundException : Exception
    {
        public InstanceNotFoundException()
        {
        }

        public InstanceNotFoundException(string message) : base(message)
        {
        }

        public InstanceNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
