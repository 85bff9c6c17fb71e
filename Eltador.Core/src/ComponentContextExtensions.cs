using Autofac;

namespace Eltador
{
    /// <summary>
    /// Extension methods for the <see cref="IComponentContext" /> interface.
    /// </summary>
    public static class ComponentContextExtensions
    {
        /// <summary>
        /// Resolves the specified component.
        /// </summary>
#pragma warning disable IDE0060 // Remove unused parameter
        public static void Resolve<T>(this IComponentContext context, out T target)
#pragma warning restore IDE0060 // Remove unused parameter
        {
            // The out parameter lets T be inferred from the target variable. Autofac's Resolve
            // throws if T is not registered.
            target = context.Resolve<T>();
        }

        /// <summary>
        /// Resolves the optional the specified component.
        /// </summary>
        public static bool ResolveOptional<T>(this IComponentContext context, out T target) where T : class
        {
            // Returns false and sets target to null when T is not registered.
            return (target = context.ResolveOptional<T>()) != null;
        }
    }
}
