/*
 * Exception type that carries only a message, passed to the base Exception.
 */
using System;

namespace ComToMSCRMOffLine
{
    public class IncompatibleException : Exception
    {
        public IncompatibleException(string message)
            : base(message)
        {
        }
    }

}
