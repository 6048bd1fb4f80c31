/*
 * Exception type with no extra members, exposing the three usual constructors: none, message, and
 * message with inner.
 */
using System;

namespace Ixdalin.Security.Sdk.Exceptions
{
    public class SdKException : Exception
    {
        public SdKException()
        {
        }

        public SdKException(string message) : base(message)
        {
        }

        public SdKException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
