/*
 * An exception type that only passes its message on to the base Exception.
 */
using System;

namespace SeltaVo.Sync
{
    public class ParseException : Exception
    {
        public ParseException(string message) : base(message)
        {

        }
    }
}
