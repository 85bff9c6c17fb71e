/*
 * Runs a function inside a captured ExecutionContext and returns its result.
 */
namespace Eltador.Remote
{
    using System;
    using System.Threading;

    internal static class ExecutionContextExtensions
    {
        public static T Run<T>(this ExecutionContext? context, Func<T> action)
        {
            // With no context the function runs directly on the caller's current context.
            if (context == null)
                return action();

            var result = default(T);
            ExecutionContext.Run(context, _ => result = action(), null);
            return result!;
        }
    }
}
