/*
 * Exception that carries a method name, set by the thrower, next to the message and an optional
 * inner exception.
 */
using System;

namespace Eltador
{
    public class CommandExecutionException : Exception
    {
        public string Method { get; }

        public CommandExecutionException(string method, string message, Exception innerException = null) : base(message, innerException)
        {
            Method = method;
        }
    }
}
