/*
 * Writes a debug log entry each time the custom object selection changes, showing the selected
 * object serialized as JSON.
 */
using Eltador.Cad.CustomObjects;
using Newtonsoft.Json;

namespace Eltador.Logging;

public class CustomObjectDebugLogger
{
  /// <summary>
  /// With TypeNameHandling.Auto a $type entry is written whenever the runtime type differs from the
  /// declared CustomObject, so the log shows which subclass was selected.
  /// </summary>
  private static readonly JsonSerializer JsonSerializer = new() { TypeNameHandling = TypeNameHandling.Auto };

  public CustomObjectDebugLogger(ICadCustomObjects customObjects, ILogger logger)
  {
    customObjects.SelectedObjectChanged += (_, args) => {
      if (args.CustomObjectData is null)
      {
        logger.LogDebug("Custom object selection cleared");
      }
      else
      {
        logger.LogDebug("Custom object selected: " + Format(args.CustomObjectData) + "\n  " +
                        (args.CanActivateEditTool ? "edit tool possible" : "edit tool not possible"));
      }
    };
  }

  private static string Format(CustomObject data)
  {
    using StringWriter s = new();
    using JsonTextWriter w = new(s);
    // The declared type passed here is the one Auto compares against when it decides to emit
    // $type.
    JsonSerializer.Serialize(w, data, typeof(CustomObject));
    return s.ToString();
  }
}
