/*
 * Exception type adding nothing to Exception beyond its name. It offers the three usual
 * constructors: none, message only, and message plus inner exception.
 */
using System;

namespace Ixdalin.Security.Sdk.Exceptions
{
    public class InvalidSdkConnectionProfileException : Exception
    {
        public InvalidSdkConnectionProfileException()
        {
        }

        public InvalidSdkConnectionProfileException(string message) : base(message)
        {
        }

        public InvalidSdkConnectionProfileException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
