using System;
using System.Collections.Generic;

namespace Eltador.ExtensionMethods
{
    public static class ExceptionExtensionMethods
    {
        /// <summary>
        /// The messages of the exception and of its inner exceptions, outermost first, one a line.
        /// </summary>
        public static string GetFullMessage(this Exception exception)
        {
            var messages = new List<string>();
            for (var current = exception; current != null; current = current.InnerException)
            {
                messages.Add(current.Message);
            }

            return string.Join(Environment.NewLine, messages);
        }
    }
}
