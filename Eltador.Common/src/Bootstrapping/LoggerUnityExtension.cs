using Unity;
using Unity.Builder;
using Unity.Extension;
using Unity.Policy;
using Unity.Resolution;

namespace Eltador.Bootstrapping
{
    /// <summary>
    ///     Implicitly adds the ability to inject an instance of <see cref="ILogger" /> into any constructor, as long as
    ///     any instance of <see cref="ILoggerFactory" /> is also registered.
    /// </summary>
    public class LoggerUnityExtension : UnityContainerExtension
    {
        /// <summary>
        /// Registers a resolver factory for ILogger, so no explicit ILogger registration is needed.
        /// </summary>
        protected override void Initialize()
        {
            Context.Policies.Set(typeof(ILogger), typeof(ResolveDelegateFactory), new ResolveDelegateFactory(GetResolver));
        }

        public ResolveDelegate<BuilderContext> GetResolver(ref BuilderContext context)
        {
            // Each resolution asks the container for ILoggerFactory and names the logger after the
            // type being built, so every class gets its own category.
            return (ref BuilderContext c) =>
                c.Container.Resolve<ILoggerFactory>()
                    .CreateLogger(c.DeclaringType.FullName);
        }
    }
}
