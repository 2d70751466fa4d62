/*
 * An exception type that carries a message and an optional inner cause, built through the three
 * standard base constructors.
 */
using System;

namespace SolbeZo.Core
{
    public class ExecutionException : Exception
    {
        public ExecutionException()
            : base()
        {
        }

        public ExecutionException(string message)
            : base(message)
        {
        }

        public ExecutionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
