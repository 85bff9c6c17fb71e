using System;
using System.Threading;

namespace Eltador.Async
{
    public static class ExecutionContextExtensions
    {
        /// <summary>
        /// Runs the specified action within the specified execution context, or directly if the context is null.
        /// </summary>
        public static T Run<T>(this ExecutionContext context, Func<T> action)
        {
            if (context == null)
            {
                return action();
            }

            var result = default(T);
            // Run gives no return value, so the result leaves through the captured local;
            // exceptions from action propagate.
            ExecutionContext.Run(context, _ => { result = action(); }, null);
            return result;
        }
    }
}
