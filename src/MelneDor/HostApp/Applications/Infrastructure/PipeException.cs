/*
 * Distinct exception type that callers can catch apart from other exceptions, created with or
 * without a message.
 */
using System;

namespace MelneDor.HostApp.Applications.Infrastructure
{
    public class PipeException : Exception
    {
        public PipeException()
        {
        }

        public PipeException(string message) :base(message)
        {
        }
    }
}
