/*
 * Logs custom object selection changes from the host at debug level: a null CustomObjectData logs
 * a cleared selection, otherwise the object is written as JSON followed by whether its edit tool
 * can be activated.
 */
using System.IO;
using Eltador.Cad.CustomObjects;
using Newtonsoft.Json;

namespace Eltador.Proxy.Plugin
{

    public class CustomObjectDebugLogger
    {
        /// <summary>
        /// TypeNameHandling.Auto writes $type only where the runtime type differs from the declared
        /// CustomObject, so subclasses stay identifiable in the log.
        /// </summary>
        private static readonly JsonSerializer JsonSerializer = new JsonSerializer
        {
            TypeNameHandling = TypeNameHandling.Auto
        };

        public CustomObjectDebugLogger(ICadCustomObjects customObjects, ILogger logger)
        {
            customObjects.SelectedObjectChanged += (sender, args) =>
            {
                if (args.CustomObjectData == null)
                {
                    logger.LogDebug("Custom object selection cleared");
                }
                else
                {
                    logger.LogDebug("Custom object selected: " + Format(args.CustomObjectData) + $"\n  {(args.CanActivateEditTool ? "edit tool possible" : "edit tool not possible")}");
                }
            };
        }

        private static string Format(CustomObject data)
        {
            using (var sw = new StringWriter())
            using (var writer = new JsonTextWriter(sw))
            {
                JsonSerializer.Serialize(writer, data, typeof(CustomObject));
                return sw.ToString();
            }
        }

    }

}
