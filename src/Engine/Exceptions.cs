/*
 * Two exception types that only pass their message on to Exception.
 */
using System;

namespace SignalStudio.Engine
{
    public class CoarseSyncFailException : Exception
    {
        public CoarseSyncFailException(string m) : base(m)
        {
        }
    }

    public class InvalidFileException : Exception
    {
        public InvalidFileException(string m) : base(m)
        {
        }
    }
}
