/*
 * Runs a delegate inside a SketchUp model operation, committing when it succeeds and aborting when
 * the delegate throws or the commit fails. The Action overloads wrap the delegate as a Func that
 * returns null, so every path goes through one private helper. Transparent operations use an empty
 * name.
 */
using System;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin
{
    public static class ModelExtensions
    {
        private static readonly string DefaultTransparentOperationName = string.Empty;

        public static void RunOperation(this IModel model, string name, Action modelOperationMethod)
        {
            model.RunOperation<object>(name, () =>
            {
                modelOperationMethod();
                return null;
            });
        }

        public static T RunOperation<T>(this IModel model, string name, Func<T> modelOperationMethod)
        {
            return RunOperation(model, name, modelOperationMethod, false);
        }

        public static void RunTransparentOperation(this IModel model, Action modelOperationMethod)
        {
            model.RunTransparentOperation<object>(() =>
            {
                modelOperationMethod();
                return null;
            });
        }

        public static T RunTransparentOperation<T>(this IModel model, Func<T> modelOperationMethod)
        {
            return RunOperation(model, DefaultTransparentOperationName, modelOperationMethod, true);
        }

        private static T RunOperation<T>(IModel model, string name, Func<T> modelOperationMethod, bool isTransparent)
        {
            // A failed start throws before the delegate runs, so there is no open operation to
            // abort.
            if (!model.StartOperation(name, isTransparent))
            {
                throw new InvalidOperationException("StartOperation failed");
            }

            T result;

            try
            {
                result = modelOperationMethod();
            }
            catch
            {
                // Aborts the open operation, then rethrows the original exception unchanged.
                model.AbortOperation();
                throw;
            }

            // The result is returned only after a successful commit; a failed commit is aborted
            // and then throws.
            if (!model.CommitOperation())
            {
                model.AbortOperation();
                throw new InvalidOperationException("CommitOperation failed");
            }

            return result;
        }
    }
}
