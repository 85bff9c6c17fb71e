/*
 * Base for Revit external commands that get their services from the plugin container. Execute
 * first fills each public instance property marked with DependencyAttribute from the container and
 * then runs the command. By default the command starts ExecuteAsync on the thread pool and returns
 * at once, logging any later failure, so Revit gets Succeeded as soon as the task is started.
 * Exceptions thrown synchronously by Execute(IServiceProvider) are logged and reported as Failed.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Eltador.Async;
using Eltador.Bootstrapping;
using Microsoft.Extensions.DependencyInjection;

namespace Eltador.Revit.Plugin.UserInterface
{
    public abstract class SimpleExternalBaseCommand : IExternalCommand
    {
        [AttributeUsage(AttributeTargets.Property)]
        public class DependencyAttribute : Attribute
        {
        }

        public Result Execute(
            ExternalCommandData commandData,
            ref string message,
            ElementSet elements
        )
        {
            var serviceProvider = EltadorRevitPlugin.Instance.Container;
            // This runs before the try block, so an error while resolving dependencies is not
            // caught or logged here.
            Initialize(serviceProvider);

            try
            {
                Execute(serviceProvider);

                return Result.Succeeded;
            } 
            catch (Exception ex)
            {
                serviceProvider
                    .Resolve<ILoggerFactory>()
                    .CreateLogger<SimpleExternalBaseCommand>()
                    .LogException(ex);

                return Result.Failed;
            }
        }

        protected virtual void Execute(IServiceProvider serviceProvider)
        {
            // ExecuteAsync runs on a thread-pool thread. Its exceptions go to the logger passed to
            // FireAndForget, not to the catch in Execute.
            Task
                .Run(() => ExecuteAsync())
                .FireAndForget(exception => 
                    serviceProvider
                        .Resolve<ILoggerFactory>()
                        .CreateLogger<SimpleExternalBaseCommand>()
                        .LogException(exception),
                    true
                );
        }

        protected virtual Task ExecuteAsync()
        {
            // Subclasses must override this or Execute. With the default Execute, this exception
            // reaches only the fire-and-forget logger, and Revit still sees Succeeded.
            throw new NotImplementedException("Must override virtual method ExecuteAsync");
        }

        private void Initialize(IServiceProvider serviceProvider)
        {
            foreach (var property in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (property.GetCustomAttributes(typeof(DependencyAttribute)).Any())
                {
                    // Each property is resolved by its declared type, and a service that is not
                    // registered makes GetRequiredService throw.
                    var dependency = serviceProvider.GetRequiredService(property.PropertyType);
                    property.SetValue(this, dependency);
                }
            }
        }
    }
}
