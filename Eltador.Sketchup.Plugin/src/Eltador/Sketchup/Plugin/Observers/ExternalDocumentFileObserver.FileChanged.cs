using System;
using System.IO;
using Eltador.Cad.CustomObjects;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.Observers
{
    public partial class ExternalDocumentFileObserver
    {
        /// <summary>
        /// The watcher reports on a thread of its own; the definition's proxy geometry is rebuilt from the
        /// changed file on the CAD thread, as one transparent operation, so the model observers re-export it.
        /// </summary>
        private void OnFileChanged(IComponentDefinition definition, FileSystemEventArgs args)
        {
            _cadDispatcher.InvokeAsync(() =>
            {
                try
                {
                    // The definition may have gone while the event was on its way.
                    if (definition.IsDeleted)
                    {
                        return;
                    }

                    _logger.LogDebug($"External document changed: {args.FullPath}");
                    var document = new ExternalDocument { Filepath = _externalDocumentAttributesSerializer.ReadFrom(definition) };
                    definition.Model.RunTransparentOperation(() => _customObjectSerializer.RewriteExternalDocumentDefinition(definition, document));
                }
                catch (Exception exception)
                {
                    _logger.LogException(exception);
                }
            });
        }
    }
}
